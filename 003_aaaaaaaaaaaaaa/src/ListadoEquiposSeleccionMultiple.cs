using Android.App;

namespace aaaaaaaaaaaaaa
{
    public class ListadoEquiposSeleccionMultiple<T> : Activity
    {
    }
}
