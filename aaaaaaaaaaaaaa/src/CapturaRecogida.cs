/*
 * Declares an Activity subclass that adds no behaviour of its own.
 */
using Android.App;

namespace aaaaaaaaaaaaaa
{
    public class CapturaRecogida : Activity
    {
    }
}
