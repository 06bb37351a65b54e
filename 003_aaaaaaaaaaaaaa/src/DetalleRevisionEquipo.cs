using Android.App;

namespace aaaaaaaaaaaaaa
{
    public class DetalleRevisionEquipo : Activity
    {
    }
}
