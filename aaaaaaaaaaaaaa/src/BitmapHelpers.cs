using Android.Graphics;
using Android.Widget;

namespace aaaaaaaaaaaaaa
{
    /// <summary>A photo file read at the size it is shown, and letting go of an image view's bitmap.</summary>
    public static class BitmapHelpers
    {
        public static Bitmap LoadAndResizeBitmap(string pRuta, int pAncho, int pAlto)
        {
            using (var archivo = System.IO.File.OpenRead(pRuta))
                return Bitmap.CreateScaledBitmap(BitmapFactory.DecodeStream(archivo), pAncho, pAlto, true);
        }

        public static void RecycleBitmap(ImageView pImagen)
        {
            UIHelper.RecycleBitmap(pImagen);
        }
    }
}
