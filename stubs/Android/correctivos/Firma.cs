// Stands in for what the corrective-action screens call beyond the UI stand-in: SignaturePad's image of
// the pad (the device draws no strokes, so a signed pad gives a blank white 1x1 PNG, which BitmapFactory
// reads back as an image) and Resources' name of an id.
namespace SignaturePad
{
    public partial class SignaturePadView
    {
        static readonly byte[] ImagenEnBlanco = { 137, 80, 78, 71, 13, 10, 26, 10, 0, 0, 0, 13, 73, 72, 68, 82, 0, 0, 0, 1, 0, 0, 0, 1, 8, 0, 0, 0, 0, 58, 126, 155, 85, 0, 0, 0, 10, 73, 68, 65, 84, 120, 156, 99, 248, 15, 0, 1, 1, 1, 0, 177, 56, 246, 20, 0, 0, 0, 0, 73, 69, 78, 68, 174, 66, 96, 130 };

        public Android.Graphics.Bitmap GetImage(bool shouldCrop, bool keepAspectRatio)
        {
            return Android.Graphics.BitmapFactory.DecodeByteArray(ImagenEnBlanco, 0, ImagenEnBlanco.Length);
        }
    }
}

// Stands in for Resources' lookup of an id's name (the name the app's layout XML gives it).
namespace Android.Content.Res
{
    public partial class Resources
    {
        public string GetResourceEntryName(int resid) => Android.StandIn.Phone.NombreId(resid);
    }
}

// Stands in for the dialog kind the material form opens its dialog with (the plain kind, 1).
namespace Android.App
{
    public partial class Dialog
    {
        public const int Alert = 1;
    }
}
