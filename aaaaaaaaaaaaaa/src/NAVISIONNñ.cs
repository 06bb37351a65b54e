using Android.App;
using Android.Content;

namespace aaaaaaaaaaaaaa
{
    /// <summary>The entry data of the sync with the server: the server's change code at the last sync (0: never synced),
    /// kept in the app's preferences.</summary>
    public class NAVISIONNñ
    {
        static ISharedPreferences Preferencias
        {
            get { return Application.Context.GetSharedPreferences("NAVISIONNñ", FileCreationMode.Private); }
        }
        public long CodServidorUltimoSincro { get; set; } = Preferencias.GetLong("CodServidorUltimoSincro", 0);
        public void GrabarDatosEntrada()
        {
            Preferencias.Edit().PutLong("CodServidorUltimoSincro", CodServidorUltimoSincro).Commit();
        }
    }
}
