using System.Threading.Tasks;
using Android.App;
using Android.Content;
using Android.Provider;

namespace aaaaaaaaaaaaaa
{
    /// <summary>
    /// A photo for a record, taken with the phone's camera app into the file RutaCaptura. The camera
    /// answers the activity's OnActivityResult under the request code given to Capturar.
    /// </summary>
    public class Foto
    {
        /// <summary>The file the camera writes the last shot into.</summary>
        public static string RutaCaptura;

        private Activity _activity;

        /// <summary>pDirectorio and pNombre (the one caller passes both empty) are not used.</summary>
        public Foto(Activity pActivity, string pDirectorio, string pNombre)
        {
            _activity = pActivity;
        }

        public Task Capturar(int pCodigoPeticion, int pIdObjeto)
        {
            Intent intent = new Intent(MediaStore.ActionImageCapture);
            System.IO.Directory.CreateDirectory(_activity.CacheDir.AbsolutePath);
            RutaCaptura = System.IO.Path.Combine(_activity.CacheDir.AbsolutePath, "foto_" + pIdObjeto + "_" + System.DateTime.Now.Ticks + ".jpg");
            intent.PutExtra(MediaStore.ExtraOutput, Android.Net.Uri.FromFile(new Java.IO.File(RutaCaptura)));
            _activity.StartActivityForResult(intent, pCodigoPeticion);
            return Task.CompletedTask;
        }
    }
}
