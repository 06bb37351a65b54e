using System;
using System.Data;
using Android.App;
using Android.Content;
using Android.Provider;
using Android.Widget;
using Entidades;
using Negocio;

namespace aaaaaaaaaaaaaa
{
    /// <summary>
    /// Captures for a revision result: a photo taken with the camera app, or a note typed in a
    /// dialog (as the equipment list's own comment dialog does).
    /// </summary>
    public static class FormularioCaptura
    {
        /// <summary>
        /// Opens the camera app for a photo of the attribute pAtributo (may be null) of the
        /// equipment. The shot comes back to pActivity's OnActivityResult under
        /// Constantes.IMAGEN_EQUIPO_CAMARA, with these values as extras.
        /// </summary>
        public static void LaunchActionCapturarFoto(Activity pActivity, AtributoRevision pAtributo, Equipamiento pEquipamiento, string pTitulo, string pAccion, string pCampo, RevisionPlanificadaTecnico pRevisionPlan, int pIdGrupoDetalleView)
        {
            Intent intent = new Intent(MediaStore.ActionImageCapture);
            intent.PutExtra("Titulo", pTitulo);
            intent.PutExtra("Accion", pAccion);
            intent.PutExtra("Campo", pCampo);
            intent.PutExtra("IdAtributoRevision", pAtributo != null ? pAtributo.IdObjeto : 0);
            intent.PutExtra("IdEquipo", pEquipamiento != null ? pEquipamiento.IdObjeto : 0);
            intent.PutExtra("IdRevisionPlanificada", pRevisionPlan != null ? pRevisionPlan.IdObjeto : 0);
            intent.PutExtra("IdGrupoDetalleView", pIdGrupoDetalleView);
            pActivity.StartActivityForResult(intent, Constantes.IMAGEN_EQUIPO_CAMARA);
        }

        /// <summary>
        /// Shows the note (Observacion) of the result row pIdObjResultadoRevision in a dialog
        /// titled pTitulo; Accept stores the trimmed text and saves locally.
        /// </summary>
        public static void LaunchActionCapturarValorResultadoEditText(Activity pActivity, int pIdObjResultadoRevision, string pCampo, string pTitulo, int pIdObjRevision, AtributoRevision pAtributo, int pIdGrupo)
        {
            DataRow oFila = new ResultadoRevisionNE().GetDataTable().Rows.Find(pIdObjResultadoRevision);
            if (oFila == null)
                return;

            Dialog dialogTexto = new TelratorDialog(pActivity, 1);
            dialogTexto.SetTitle(pTitulo);
            dialogTexto.SetCancelable(true);
            dialogTexto.SetContentView(Resource.Layout.DialogIngresoTextoRevisionEquipo);
            TextView edValor = (TextView)dialogTexto.FindViewById(Resource.Id.edValor);
            edValor.Text = oFila[Constantes.DB_FIELD_RESULTADO_REVISION_OBSERVACION] as string ?? "";
            ((Button)dialogTexto.FindViewById(Resource.Id.btAceptar)).Click += (a, b) =>
            {
                oFila.SetField(Constantes.DB_FIELD_RESULTADO_REVISION_OBSERVACION, (edValor.Text ?? "").Trim());
                Global.GuardarCambiosLocales();
                dialogTexto.Dismiss();
            };
            dialogTexto.Show();
        }
    }
}
