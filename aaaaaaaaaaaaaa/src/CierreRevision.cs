using Android.App;
using Android.Content.PM;
using Android.OS;

namespace aaaaaaaaaaaaaa
{
    /// <summary>
    /// The close of a revision (DetalleRevision.PreCerrarRevision, request 3000): the technician confirms
    /// that the revision CodigoRevision is to be pre-closed. The result is Ok when confirmed; the revision
    /// then takes both signatures and is pre-closed and sent (DetalleRevision's dialogTextoFirmar).
    /// </summary>
    [Activity(Label = "Telrator", ConfigurationChanges = ConfigChanges.Orientation | ConfigChanges.ScreenSize)]
    public class CierreRevision : Activity
    {
        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            string codigo = Intent.GetStringExtra("CodigoRevision");
            new AlertDialog.Builder(this)
                .SetTitle("Cierre de revision")
                .SetMessage("¿Desea precerrar la revision " + codigo + "?")
                .SetCancelable(false)
                .SetPositiveButton("Si", (s, e) => { SetResult(Result.Ok); Finish(); })
                .SetNegativeButton("No", (s, e) => { SetResult(Result.Canceled); Finish(); })
                .Show();
        }
    }
}
