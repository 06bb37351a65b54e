using System;
using Android.App;
using Android.Widget;
using Entidades;

namespace aaaaaaaaaaaaaa
{
    /// <summary>
    /// The capture forms a row of the equipment review opens: a photo or a note for a result. They
    /// are the photo and note icons' own handlers of the review screen's list.
    /// </summary>
    public static class FormularioCaptura
    {
        public static void LaunchActionCapturarFoto(Activity pActividad, AtributoRevision pAtributo, Equipamiento pEquipo, string pTitulo, string pAccion, string pCampo, RevisionPlanificadaTecnico pRevisionPlan, int pIdGrupo)
        {
            ((DetalleRevisionEquipo)pActividad).oAdapter.imgFotos_Click(new ImageView(pActividad) { Tag = pAtributo }, EventArgs.Empty);
        }

        public static void LaunchActionCapturarValorResultadoEditText(Activity pActividad, int pIdResultadoRevision, string pCampo, string pTitulo, int pIdResultadoRevisionActivo, AtributoRevision pAtributo, int pIdGrupo)
        {
            ((DetalleRevisionEquipo)pActividad).oAdapter.imgComentario_Click(new ImageView(pActividad) { Tag = pIdResultadoRevision }, EventArgs.Empty);
        }
    }
}
