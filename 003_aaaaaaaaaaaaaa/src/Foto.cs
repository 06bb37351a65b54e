using System.Threading.Tasks;
using Android.App;
using Android.Content;
using Android.Provider;

namespace aaaaaaaaaaaaaa
{
    /// <summary>
    /// A photo for a record, taken with the phone's camera app. The shot comes back to the
    /// activity's OnActivityResult under the request code given to Capturar, with the record's id
    /// as the extra "IdObjeto".
    /// </summary>
    public class Foto
    {
        private Activity _activity;

        /// <summary>pDirectorio and pNombre (the one caller passes both empty) are not used.</summary>
        public Foto(Activity pActivity, string pDirectorio, string pNombre)
        {
            _activity = pActivity;
        }

        public Task Capturar(int pCodigoPeticion, int pIdObjeto)
        {
            Intent intent = new Intent(MediaStore.ActionImageCapture);
            intent.PutExtra("IdObjeto", pIdObjeto);
            _activity.StartActivityForResult(intent, pCodigoPeticion);
            return Task.CompletedTask;
        }
    }
}
