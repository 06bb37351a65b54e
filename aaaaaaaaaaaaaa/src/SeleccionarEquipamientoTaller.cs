/*
 * An Android activity that declares no members, so all of its behaviour comes from Activity.
 */
using Android.App;

namespace aaaaaaaaaaaaaa
{
    public class SeleccionarEquipamientoTaller : Activity
    {
    }
}
