using System;
using System.Collections.Generic;
using System.Data;
using Data;
using Android.App;
using Android.OS;
using Android.Widget;
using Entidades;
using Negocio;

namespace aaaaaaaaaaaaaa
{
    /// <summary>
    /// The review of one equipment: its data, set, pickup and the attributes to review, in the
    /// groups of DetalleRevisionEquipoListViewAdapter. Extras: IdEquipo, IdRevision (or
    /// IdRevisionPlanificada), CodigoRevision, IdZona, ModoCorrectivos, revision_cerrada,
    /// idTipoEquipamientoSistema.
    /// </summary>
    [Activity(Label = "Telrator")]
    public class DetalleRevisionEquipo : Activity
    {
        /// <summary>Photos stored from this screen; the adapter saves a photo only while it is 0.</summary>
        public int intSacandoFoto;

        internal DetalleRevisionEquipoListViewAdapter oAdapter;
        ExpandableListView lstDetalle;

        protected override void OnCreate(Bundle bundle)
        {
            base.OnCreate(bundle);
            Consola.SetContext(this);

            Equipamiento oEquipo = new EquipamientoNE().GetByID(Intent.GetIntExtra("IdEquipo", 0).ToString());
            int idRevision = Intent.GetIntExtra("IdRevision", Intent.GetIntExtra("IdRevisionPlanificada", 0));
            Revision oRevision = new RevisionNE().GetByID(idRevision.ToString());
            Zona oZona = new ZonaNE().GetByID(Intent.GetIntExtra("IdZona", 0).ToString());
            // ModoCorrectivos 1 is the corrective mode, where the adapter takes the equipment's type from its Tag.
            bool bModoCorrectivos = Intent.GetIntExtra("ModoCorrectivos", 0) == 1;
            if (bModoCorrectivos)
            {
                oEquipo.Tag = Intent.GetIntExtra("idTipoEquipamientoHijo", 0);
            }

            // Group 0 the equipment's data, 1 its set, 2 its pickup, 3 the attributes to review;
            // the adapter fills the attribute lists of groups 0 and 3.
            Dictionary<int, GrupoEquipo> oGrupos = new Dictionary<int, GrupoEquipo>();
            for (int i = 0; i < 4; i++)
            {
                oGrupos.Add(i, new GrupoEquipo { ID = i, Equipamiento = oEquipo, Revision = oRevision });
            }

            oAdapter = new DetalleRevisionEquipoListViewAdapter(this, oGrupos, bModoCorrectivos, Intent.GetStringExtra("CodigoRevision") ?? "", oZona, Intent.GetIntExtra("idTipoEquipamientoSistema", 0));
            // The revision code the rated anomalies are written under (the constructor keeps it only in corrective mode).
            oAdapter.CodigoRevision = Intent.GetStringExtra("CodigoRevision") ?? "";
            lstDetalle = new ExpandableListView(this) { Id = Resource.Id.lstDetalleRevisionEquipo };
            lstDetalle.SetAdapter(oAdapter);
            SetContentView(lstDetalle);
            HacerEditable(!Intent.GetBooleanExtra("revision_cerrada", false));
        }

        // What the rows of the list ask of the screen: its revision data and the editors they open.
        /// <summary>The value field of the result icon last tapped.</summary>
        public TextView _oTextViewTemp;
        public DataTable _dtAtributoRevisionTecnico;
        /// <summary>The planned revision (extra CodigoRevision), its centre, and the revision's data.</summary>
        public RevisionPlanificadaTecnico _oRevisionPlan
        {
            get { return new RevisionPlanificadaTecnicoNE().GetByCodigo(Intent.GetStringExtra("CodigoRevision") ?? "", true); }
        }

        public Centro _oBaseDatosInstituto
        {
            get { return _oRevisionPlan.Centro; }
        }

        public DataSet _oBaseDatos
        {
            get { return DataService.DataSourceRevision; }
        }

        public Revision _oResultadoRevisionActivo
        {
            get { return oAdapter._oResultadoRevisionActivo; }
        }

        public void inicializarEditorCaracteristicaEquipamiento(ConfTipoEq pCampo, Activity pActividad, int pPosicion, Equipamiento pEquipo)
        {
            oAdapter.editarValorEquipamiento(oAdapter.GetEditorAtributoNoRevisable(pCampo.IdObjeto), pCampo);
        }

        public void inicializarEditorResultadoAtributoRevision(AtributoRevision pAtributo, Activity pActividad, int pPosicion, ValorPredefinidoAtrib pValor, int pIdGrupo)
        {
            oAdapter.EditarResultadoAtributoRevision(pAtributo, pPosicion);
        }

        /// <summary>The result icon of an attribute: the editor of its result, from the value shown
        /// in the field the icon holds (_oTextViewTemp).</summary>
        public void inicializarEditorResultadoAtributoRevisionProposal(AtributoRevision pAtributo, Activity pActividad, int pPosicion, string pValor, string pComentario, Equipamiento pEquipo, int pIdAtributoRevision, DataTable pAtributosTecnico)
        {
            oAdapter.EditarResultadoAtributoRevision(pAtributo, pPosicion, _oTextViewTemp);
        }

        /// <summary>Offers the note of the previous revision for the result (as its copy icon does).</summary>
        public void ProposeObservacionAnteriorResultadoRevision(int pIdResultadoRevision)
        {
            oAdapter.imgComentarioCopiarRevAnterior_Click(new ImageView(this) { Tag = pIdResultadoRevision }, EventArgs.Empty);
        }

        /// <summary>Lets the technician change the review, or shows it read-only.</summary>
        public void HacerEditable(bool pEditable)
        {
            oAdapter.Editable = pEditable;
            oAdapter.NotifyDataSetChanged();
        }
    }
}
