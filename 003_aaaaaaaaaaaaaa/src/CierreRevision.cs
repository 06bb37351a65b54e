using Android.App;
using Android.Content.PM;
using Android.OS;
using Entidades;
using Negocio;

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

        /// <summary>Pre-closes (1) or reopens (0, closed flag and revision date cleared, as DetalleRevision's
        /// reopen does) the revision, saves it locally and closes the screen with Ok.</summary>
        internal static void CambiarEstado(Activity pActivity, string pCodigoRevision, byte pPreCerrado)
        {
            RevisionPlanificadaTecnicoNE oRevisionPlanificadaNE = new RevisionPlanificadaTecnicoNE();
            RevisionPlanificadaTecnico oRevision = oRevisionPlanificadaNE.GetByCodigo(pCodigoRevision, true);
            oRevision.PreCerrado = pPreCerrado;
            if (pPreCerrado == 0)
                oRevision.Cerrado = 0;
            oRevision.FechaRevision = pPreCerrado == 0 ? System.DateTime.MinValue : System.DateTime.Now;
            oRevisionPlanificadaNE.Guardar(ref oRevision);
            Global.GuardarCambiosLocalesGeneralDirecto(false);
            pActivity.SetResult(Result.Ok);
            pActivity.Finish();
        }
    }
}
