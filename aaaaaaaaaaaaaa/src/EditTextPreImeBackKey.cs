using Android.Content;
using Android.Util;
using Android.Widget;

namespace aaaaaaaaaaaaaa
{
    /// <summary>A text field used in the app's dialogs (named in their layouts).</summary>
    public class EditTextPreImeBackKey : EditText
    {
        public EditTextPreImeBackKey(Context context, IAttributeSet attrs) : base(context, attrs) { }
    }
}
