using Android.App;
using Android.Views;
using Android.Widget;
using Entidades;
using Negocio;
using System.Collections.Generic;
using System.Linq;

namespace aaaaaaaaaaaaaa
{
    /// <summary>
    /// The anomalies of a revision by zone (DetalleAnomaliasRevision): group 0 is the revision, each
    /// other group a zone whose children are the anomalies found in its systems.
    /// </summary>
    public class DetalleRevisionAnomaliasListViewAdapter : BaseExpandableListAdapter
    {
        /// <summary>Group to expand after a refresh (-1: none).</summary>
        public static int GrupoExpandir = -1;

        public bool Editable { get; set; } = true;

        readonly Activity _activity;
        List<Zona> _listZonas;
        readonly Dictionary<int, GrupoZonaAnomalia> _dictGroup;
        List<int> _lstGroupID;
        RevisionPlanificadaTecnico _revision;
        ZonaDetalleAnomaliaNE oZonaDetalleAnomaliaNE = new ZonaDetalleAnomaliaNE();

        public DetalleRevisionAnomaliasListViewAdapter(Activity activity, List<Zona> pListZonas, Dictionary<int, GrupoZonaAnomalia> pDictGroup, RevisionPlanificadaTecnico pRevision)
        {
            _activity = activity;
            _listZonas = pListZonas;
            _dictGroup = pDictGroup;
            _revision = pRevision;
            _lstGroupID = _dictGroup.Keys.ToList();
        }

        /// <summary>
        /// Reads the anomalies of the listed zones again (only of zone idZonaActualizar when not 0;
        /// intConjunto: only those of that equipment group). pEstadoRevision is not used by anomalies.
        /// Returns whether the list is to stay closed (never, here).
        /// </summary>
        public bool ActualizarLista(RevisionPlanificadaTecnico oRevision, int intZona = 0, int intConjunto = 0, bool pRefrescarDisenio = true, int idZonaActualizar = 0, int idSistemaActualizar = 0, string pEstadoRevision = "")
        {
            _revision = oRevision;
            GrupoExpandir = -1;
            foreach (KeyValuePair<int, GrupoZonaAnomalia> par in _dictGroup)
            {
                Zona oZona = par.Value.Zona;
                if (oZona == null || (intZona > 0 && oZona.IdObjeto != intZona) || (idZonaActualizar != 0 && oZona.IdObjeto != idZonaActualizar) || (int)oZona.Tag == 2)
                    continue;
                string filtro = "CodigoRevision='" + oRevision.Codigo + "' AND IdObjCentro=" + oRevision.Centro.IdObjeto + (intConjunto == 0 ? "" : " AND IdObjGrupoEquipamiento=" + intConjunto) + " AND EsZona=" + oZona.Tag + " AND IdObjZona=" + oZona.IdObjeto;
                par.Value.ListDetalle = oZonaDetalleAnomaliaNE.GetDetalleAnomalias(filtro, "IdObjTipoEquipamientoSistema ASC, IdObjTipoEquipamientoHijo ASC");
                if (idZonaActualizar != 0)
                    GrupoExpandir = _lstGroupID.IndexOf(par.Key);
            }
            _lstGroupID = _dictGroup.Keys.ToList();
            if (pRefrescarDisenio)
                NotifyDataSetChanged();
            return false;
        }

        public override int GroupCount
        {
            get { return _lstGroupID.Count; }
        }

        public override bool HasStableIds
        {
            get { return false; }
        }

        public override Java.Lang.Object GetGroup(int groupPosition)
        {
            return _dictGroup[_lstGroupID[groupPosition]];
        }

        public override long GetGroupId(int groupPosition)
        {
            return groupPosition;
        }

        public override int GetChildrenCount(int groupPosition)
        {
            return _dictGroup[_lstGroupID[groupPosition]].ListDetalle?.Count ?? 0;
        }

        public override Java.Lang.Object GetChild(int groupPosition, int childPosition)
        {
            return _dictGroup[_lstGroupID[groupPosition]].ListDetalle[childPosition];
        }

        public override long GetChildId(int groupPosition, int childPosition)
        {
            return childPosition;
        }

        public override bool IsChildSelectable(int groupPosition, int childPosition)
        {
            return true;
        }

        /// <summary>Group 0 shows the revision (code and centre); a zone group its name and its anomalies' count.</summary>
        public override View GetGroupView(int groupPosition, bool isExpanded, View convertView, ViewGroup parent)
        {
            GrupoZonaAnomalia oGrupo = _dictGroup[_lstGroupID[groupPosition]];
            View vista = convertView ?? _activity.LayoutInflater.Inflate(Android.Resource.Layout.SimpleListItem1, null);
            vista.FindViewById<TextView>(Android.Resource.Id.Text1).Text = oGrupo.Zona == null
                ? oGrupo.Cabecera.Codigo + " - " + oGrupo.Cabecera.Centro?.Descripcion
                : oGrupo.Zona.Descripcion + " (" + (oGrupo.ListDetalle?.Count ?? 0) + ")";
            return vista;
        }

        /// <summary>An anomaly: its system and attribute, and how many equipments have it (and how many are already in a corrective action).</summary>
        public override View GetChildView(int groupPosition, int childPosition, bool isLastChild, View convertView, ViewGroup parent)
        {
            ZonaGrupoDetalleAnomalia oAnomalia = _dictGroup[_lstGroupID[groupPosition]].ListDetalle[childPosition];
            View vista = convertView ?? _activity.LayoutInflater.Inflate(Android.Resource.Layout.SimpleListItem2, null);
            vista.FindViewById<TextView>(Android.Resource.Id.Text1).Text = oAnomalia.Sistema + " - " + oAnomalia.Atributo + ": " + oAnomalia.ValorRevision;
            vista.FindViewById<TextView>(Android.Resource.Id.Text2).Text = "Equipos: " + oAnomalia.CantEquiposAnomalia + "  En correctivo: " + oAnomalia.CantEquiposEnCorrectivo;
            return vista;
        }
    }
}
