using Android.App;
using Android.Widget;

namespace aaaaaaaaaaaaaa
{
    /// <summary>
    /// The head of the job list: the last sync's message and progress, the open question dialog
    /// of the inspection service, and the note that the jobs were already synced.
    /// </summary>
    public class HeaderTrabajosListView
    {
        public HeaderTrabajosListView(Activity pActivity)
        {
            Notificacion = pActivity.FindViewById<TextView>(Resource.Id.lblMensajeSincro);
            ProgressBar = pActivity.FindViewById<ProgressBar>(Resource.Id.progress);
        }

        public TextView Notificacion { get; }
        public ProgressBar ProgressBar { get; }
        public AlertDialog DialogoPrivolor { get; set; }
        public string mensajeYaFueSincronizado { get; set; } = "";
    }

    /// <summary>The job list's loading state: while StopLoading the list isn't reloaded.</summary>
    public class TablaListView
    {
        public bool StopLoading { get; set; }
    }
}
