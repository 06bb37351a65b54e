using Android.Text;

namespace aaaaaaaaaaaaaa
{
    /// <summary>A number field's filter: an edit is kept only when the resulting number lies
    /// between min and max.</summary>
    public class InputFilterMinMax : Java.Lang.Object, IInputFilter
    {
        readonly long _min, _max;

        public InputFilterMinMax(string pMin, string pMax)
        {
            _min = long.Parse(pMin);
            _max = long.Parse(pMax);
        }

        public Java.Lang.ICharSequence FilterFormatted(Java.Lang.ICharSequence source, int start, int end, ISpanned dest, int dstart, int dend)
        {
            string actual = dest.ToString();
            string nuevo = actual.Substring(0, dstart) + source.ToString().Substring(start, end - start) + actual.Substring(dend);
            if (nuevo == "" || nuevo == "-" || (long.TryParse(nuevo, out long valor) && valor >= _min && valor <= _max))
                return null;
            return new Java.Lang.String("");
        }
    }
}
