// Stands in for the Android members the equipment screens (RevisionEquipos, VerPdf,
// DetalleRevisionEquipoListViewAdapter) call: a temp file in the cache folder and a file output
// stream (Java.IO), a view's content description, the theme attribute ids and a check mark drawable.
namespace Java.IO
{
    public partial class File
    {
        /// <summary>A new empty file in the app's cache folder.</summary>
        public static File CreateTempFile(string prefix, string suffix) => CreateTempFile(prefix, suffix, null);

        public string Name => System.IO.Path.GetFileName(Path);
    }

    /// <summary>Writes bytes to a file of the device (a file of this machine).</summary>
    public partial class FileOutputStream : Java.Lang.Object
    {
        readonly System.IO.FileStream _flujo;

        public FileOutputStream(File file) => _flujo = new System.IO.FileStream(file.Path, System.IO.FileMode.Create);

        public void Write(byte[] buffer)
        {
            _flujo.Write(buffer, 0, buffer.Length);
            _flujo.Flush();
        }
    }
}

namespace Android.Views
{
    public partial class View
    {
        /// <summary>The text that describes the view (an icon's badge count, for instance).</summary>
        public string ContentDescription { get; set; }
    }
}

namespace Android
{
    public partial class Resource
    {
        public partial class Attribute
        {
            public const int CheckMark = 16843016, StateEnabled = 16842910, StateChecked = 16842912, StatePressed = 16842919;
        }
    }
}

namespace Android.Widget
{
    public partial class CheckedTextView
    {
        public void SetCheckMarkDrawable(Android.Graphics.Drawables.Drawable d) { }
    }
}

namespace Android.App
{
    public partial class Activity
    {
        /// <summary>The screen asks for the key events (a barcode reader types like a keyboard); the
        /// device's keys reach its fields either way.</summary>
        public void TakeKeyEvents(bool get) { }
    }
}
