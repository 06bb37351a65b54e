using Android.App;

namespace aaaaaaaaaaaaaa
{
    public class AgregarEquipoInstalacion<T> : Activity
    {
    }
}
