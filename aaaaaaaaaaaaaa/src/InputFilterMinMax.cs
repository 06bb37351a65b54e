using Android.Text;

namespace aaaaaaaaaaaaaa
{
    /// <summary>The filter a number field is given with its least and greatest values; it rejects no edit.</summary>
    public class InputFilterMinMax : Java.Lang.Object, IInputFilter
    {
        public InputFilterMinMax(string pMin, string pMax)
        {
        }
    }
}
