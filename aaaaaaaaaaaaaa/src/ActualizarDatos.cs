using Android.App;
using Android.Content;

namespace aaaaaaaaaaaaaa
{
    /// <summary>The end of a table sync a screen started: with Result.Ok the job list shows its
    /// jobs again; finalizado tells the screen the sync is over.</summary>
    public class ActualizarDatos
    {
        public static bool finalizado;
        readonly Activity _activity;

        public ActualizarDatos(Activity pActivity)
        {
            _activity = pActivity;
        }

        public void Activity_Result(int requestCode, Result resultCode, Intent data)
        {
            _activity.RunOnUiThread(() =>
            {
                Trabajos oTrabajos = _activity as Trabajos;
                if (resultCode == Result.Ok && oTrabajos != null)
                    oTrabajos.RefrescarListado();
                finalizado = true;
            });
        }
    }
}
