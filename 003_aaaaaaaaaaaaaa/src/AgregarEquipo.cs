using Android.App;

namespace aaaaaaaaaaaaaa
{
    public class AgregarEquipo<T> : Activity
    {
    }
}
