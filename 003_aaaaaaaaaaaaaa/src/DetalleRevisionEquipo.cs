using System.Collections.Generic;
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

        DetalleRevisionEquipoListViewAdapter oAdapter;
        ExpandableListView lstDetalle;

        protected override void OnCreate(Bundle bundle)
        {
            base.OnCreate(bundle);
            Consola.SetContext(this);

            Equipamiento oEquipo = new EquipamientoNE().GetByID(Intent.GetIntExtra("IdEquipo", 0).ToString());
            int idRevision = Intent.GetIntExtra("IdRevision", Intent.GetIntExtra("IdRevisionPlanificada", 0));
            Revision oRevision = new RevisionNE().GetByID(idRevision.ToString());
            Zona oZona = new ZonaNE().GetByID(Intent.GetIntExtra("IdZona", 0).ToString());

            // Group 0 the equipment's data, 1 its set, 2 its pickup, 3 the attributes to review;
            // the adapter fills the attribute lists of groups 0 and 3.
            Dictionary<int, GrupoEquipo> oGrupos = new Dictionary<int, GrupoEquipo>();
            for (int i = 0; i < 4; i++)
            {
                oGrupos.Add(i, new GrupoEquipo { ID = i, Equipamiento = oEquipo, Revision = oRevision });
            }

            oAdapter = new DetalleRevisionEquipoListViewAdapter(this, oGrupos, Intent.GetBooleanExtra("ModoCorrectivos", false), Intent.GetStringExtra("CodigoRevision") ?? "", oZona, Intent.GetIntExtra("idTipoEquipamientoSistema", 0));
            lstDetalle = new ExpandableListView(this);
            lstDetalle.SetAdapter(oAdapter);
            SetContentView(lstDetalle);
            HacerEditable(!Intent.GetBooleanExtra("revision_cerrada", false));
        }

        /// <summary>Lets the technician change the review, or shows it read-only.</summary>
        public void HacerEditable(bool pEditable)
        {
            oAdapter.Editable = pEditable;
            oAdapter.NotifyDataSetChanged();
        }
    }
}
