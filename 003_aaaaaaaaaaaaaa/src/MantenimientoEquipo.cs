using Android.App;

namespace aaaaaaaaaaaaaa
{
    public class MantenimientoEquipo : Activity
    {
    }
}
