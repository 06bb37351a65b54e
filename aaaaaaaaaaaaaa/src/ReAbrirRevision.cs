using Android.App;
using Android.Content.PM;
using Android.OS;
using Entidades;
using Negocio;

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
                .SetPositiveButton("Si", (s, e) => Reabrir(codigo))
                .SetNegativeButton("No", (s, e) => Finish())
                .Show();
        }

        /// <summary>Reopens the revision (pre-closed and closed flags and revision date cleared, as
        /// DetalleRevision's reopen does), saves it locally and closes the screen with Ok.</summary>
        void Reabrir(string pCodigoRevision)
        {
            RevisionPlanificadaTecnicoNE oRevisionPlanificadaNE = new RevisionPlanificadaTecnicoNE();
            RevisionPlanificadaTecnico oRevision = oRevisionPlanificadaNE.GetByCodigo(pCodigoRevision, true);
            oRevision.PreCerrado = 0;
            oRevision.Cerrado = 0;
            oRevision.FechaRevision = System.DateTime.MinValue;
            oRevisionPlanificadaNE.Guardar(ref oRevision);
            Global.GuardarCambiosLocalesGeneralDirecto(false);
            SetResult(Result.Ok);
            Finish();
        }
    }
}
