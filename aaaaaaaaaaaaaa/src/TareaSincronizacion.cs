namespace aaaaaaaaaaaaaa
{
    /// <summary>
    /// The sync a list's refresh icon launches (after waiting for the sync slot): the general sync
    /// of Global.LlamadaSincronizacion; then, on the UI thread, the progress bar is closed and the
    /// sync slot freed.
    /// </summary>
    public class TareaSincronizacion
    {
        public void Activar()
        {
            Global.LlamadaSincronizacion();
            new Android.OS.Handler(Android.OS.Looper.MainLooper).Post(() =>
            {
                UIHelper.FinalizarProgressBar();
                Global.FinalizarTareaSincronizacion();
            });
        }
    }
}
