using Android.App;

namespace aaaaaaaaaaaaaa
{
    public class ListadoSistemasSeleccionMultiple : Activity
    {
    }
}
