using Android.App;
using Android.Content.PM;
using Android.OS;

namespace aaaaaaaaaaaaaa
{
    /// <summary>
    /// Reopens a pre-closed revision (DetalleRevision.ReAbrirRevision): after the technician confirms,
    /// the revision CodigoRevision is marked open again and saved locally for the next sync.
    /// </summary>
    [Activity(Label = "Telrator", ConfigurationChanges = ConfigChanges.Orientation | ConfigChanges.ScreenSize)]
    public class ReAbrirRevision : Activity
    {
        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            string codigo = Intent.GetStringExtra("CodigoRevision");
            new AlertDialog.Builder(this)
                .SetTitle("Reabrir revision")
                .SetMessage("¿Desea reabrir la revision " + codigo + "?")
                .SetCancelable(false)
                .SetPositiveButton("Si", (s, e) => CierreRevision.CambiarEstado(this, codigo, 0))
                .SetNegativeButton("No", (s, e) => Finish())
                .Show();
        }
    }
}
