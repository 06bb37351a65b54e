using Android.App;
using Android.Content;
using Android.Views;
using Android.Widget;
using Datos;
using Entidades;
using Negocio;
using Sincronizacion;
using System;
using System.Collections.Generic;
using System.Linq;

namespace aaaaaaaaaaaaaa
{
    /// <summary>
    /// The rest of the revision-detail list that ActualizarLista fills: group 0 is the revision header,
    /// each other group a zone whose children are its systems (ZonaDetalleRevision). Tapping a system
    /// opens its equipment (RevisionEquipos).
    /// </summary>
    partial class DetalleRevisionListViewAdapter
    {
        /// <summary>Group to expand after a refresh (-1: none), the zone last refreshed, and the flags the screens share.</summary>
        public static int GrupoExpandir = -1;
        public static int idZonaActual = 0;
        public static bool TieneCambios = false;
        public static bool TieneCambiosGeneral = false;
        public static bool bSacaFoto = false;
        public static Dictionary<int, int> dicGruposExpandidos = new Dictionary<int, int>();

        public bool Editable { get; set; } = true;
        public int ZonaFiltro { get; set; }
        public int Conjuntofiltro { get; set; }
        public List<Zona> Zonas
        {
            get { return oListZonas; }
            set { oListZonas = value; }
        }

        /// <summary>Equipment type of the corrective job (its family); its description names the systems in corrective mode.</summary>
        public int IdObjFamilia
        {
            get { return oTipoEquipamientoTrabajo?.IdObjeto ?? 0; }
            set { oTipoEquipamientoTrabajo = value == 0 ? null : oTipoEquipamientoNE.GetByID(value.ToString()); }
        }

        readonly Activity _activity;
        readonly LayoutInflater li;
        List<Zona> oListZonas;
        List<Zona> oListZonasFinal;
        readonly Dictionary<int, GrupoZona> _dictGroup;
        List<int> _lstGroupID;
        RevisionPlanificadaTecnico _revisionplanificada;
        readonly bool _bModoEquiposInstalacion;
        readonly bool _bModoEquiposCorrectivo;
        bool filtrado_por_zona = false;
        int idConjunto = 0;
        GrupoEquipamiento _conjunto = null;
        TipoEquipamiento oTipoEquipamientoTrabajo = null;
        System.Data.DataRow oAccionCorrectiva = null;
        ExpandableListView oListView;
        Dictionary<long, string> dictEstadoItemZona = new Dictionary<long, string>();
        Dictionary<long, string> dictTipoEstadoItemZona = new Dictionary<long, string>();
        Dictionary<string, ViewHolder> _dictHolder = new Dictionary<string, ViewHolder>();
        Dictionary<string, View> _dictView = new Dictionary<string, View>();
        Dictionary<int, View> _dictViewGrupos = new Dictionary<int, View>();

        ZonaDetalleRevisionNE oZonaDetalleRevisionNE = new ZonaDetalleRevisionNE();
        ZonaNE oZonaNE = new ZonaNE();
        RevisionNE oRevisionNE = new RevisionNE();
        TipoEquipamientoNE oTipoEquipamientoNE = new TipoEquipamientoNE();
        ResultadoRevisionNE oResultadoRevisionNE = new ResultadoRevisionNE();
        GrupoEquipamientoNE oGrupoEquipamientoNE = new GrupoEquipamientoNE();
        AccionCorrectivaNE oAccionCorrectivaNE = new AccionCorrectivaNE();
        RevisionPlanificadaTecnicoNE oRevisionPlanificadaNE = new RevisionPlanificadaTecnicoNE();

        /// <summary>The two text lines of a system row.</summary>
        class ViewHolder : Java.Lang.Object
        {
            public TextView Sistema;
            public TextView Estado;
            public ZonaDetalleRevision Detalle;
        }

        public DetalleRevisionListViewAdapter(Activity activity, List<Zona> pListZonas, Dictionary<int, GrupoZona> pDictGroup, RevisionPlanificadaTecnico pRevision, List<Zona> pListZonasFinal, bool pModoEquiposInstalacion, bool pModoEquiposCorrectivo)
        {
            _activity = activity;
            li = activity.LayoutInflater;
            oListZonas = pListZonas;
            _dictGroup = pDictGroup;
            _revisionplanificada = pRevision;
            oListZonasFinal = pListZonasFinal;
            _bModoEquiposInstalacion = pModoEquiposInstalacion;
            _bModoEquiposCorrectivo = pModoEquiposCorrectivo;
            _lstGroupID = _dictGroup.Keys.ToList();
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

        /// <summary>Group 0 shows the revision (code and centre); a zone group its name and its systems' count.</summary>
        public override View GetGroupView(int groupPosition, bool isExpanded, View convertView, ViewGroup parent)
        {
            oListView = parent as ExpandableListView;
            GrupoZona oGrupo = _dictGroup[_lstGroupID[groupPosition]];
            View vista = convertView ?? li.Inflate(Android.Resource.Layout.SimpleListItem1, null);
            vista.FindViewById<TextView>(Android.Resource.Id.Text1).Text = oGrupo.Zona == null
                ? oGrupo.Cabecera.Codigo + " - " + oGrupo.Cabecera.Centro?.Descripcion
                : oGrupo.Zona.Descripcion + " (" + (oGrupo.ListDetalle?.Count ?? 0) + ")";
            _dictViewGrupos[groupPosition] = vista;
            return vista;
        }

        /// <summary>A system row: its name and state; tapping it opens the equipment of that system in RevisionEquipos.</summary>
        public override View GetChildView(int groupPosition, int childPosition, bool isLastChild, View convertView, ViewGroup parent)
        {
            ZonaDetalleRevision oDetalle = _dictGroup[_lstGroupID[groupPosition]].ListDetalle[childPosition];
            View vista = convertView;
            if (vista == null)
            {
                vista = li.Inflate(Android.Resource.Layout.SimpleListItem2, null);
                vista.Tag = new ViewHolder { Sistema = vista.FindViewById<TextView>(Android.Resource.Id.Text1), Estado = vista.FindViewById<TextView>(Android.Resource.Id.Text2) };
                vista.Click += (s, e) => AbrirEquipos(((ViewHolder)((View)s).Tag).Detalle);
            }
            ViewHolder holder = (ViewHolder)vista.Tag;
            holder.Sistema.Text = oDetalle.Sistema;
            holder.Estado.Text = oDetalle.TipoEstadoItem + " " + oDetalle.EstadoItem;
            holder.Detalle = oDetalle;
            return vista;
        }

        /// <summary>Opens the equipment of one system of a zone (its revision file first, downloaded when missing), as the equipment search of DetalleRevision does.</summary>
        void AbrirEquipos(ZonaDetalleRevision oDetalle)
        {
            idZonaActual = oDetalle.IdObjZona;
            bool bSeDescarga = false;
            DescargarRevision(oDetalle.EsZona == 0 ? 0 : oDetalle.IdObjZona, _revisionplanificada.FechaPrevista.ToUniversalTime().ToShortDateString2(), oDetalle.IdObjCentro, oDetalle.IdObjPeriodicidad, _revisionplanificada.Codigo, ref bSeDescarga, DataProvider.CurrentToken);
            Intent oIntent = new Intent(_activity, typeof(RevisionEquipos));
            oIntent.PutExtra("IdZonaDetalle", oDetalle.IdObjeto.ToString());
            oIntent.PutExtra("IdRevision", oDetalle.IdRevisionPlanificada);
            oIntent.PutExtra("CodigoRevision", _revisionplanificada.Codigo);
            oIntent.PutExtra("IdConjunto", idConjunto);
            oIntent.PutExtra("IdZona", oDetalle.IdObjZona);
            oIntent.PutExtra("IdObjCentro", oDetalle.IdObjCentro);
            oIntent.PutExtra("IdObjTipoEquipamientoSistema", oDetalle.IdObjTipoEquipamientoSistema);
            oIntent.PutExtra("ModoEquiposInstalacion", _bModoEquiposInstalacion);
            oIntent.PutExtra("ModoEquiposCorrectivo", _bModoEquiposCorrectivo);
            _activity.StartActivityForResult(oIntent, 0);
        }

        /// <summary>Empties the groups the list shows.</summary>
        public void Clear()
        {
            _dictGroup.Clear();
            _lstGroupID = new List<int>();
            NotifyDataSetChanged();
        }

        /// <summary>Highest group key in use (0 when only the header is there).</summary>
        int GetMaxIndiceGrupoZona()
        {
            return _dictGroup.Count == 0 ? 0 : _dictGroup.Keys.Max();
        }

        /// <summary>Redraws the group row of the zone just refreshed with its new count of systems.</summary>
        void ActualizarGrupoZona(int idZona, int intCantidad)
        {
            foreach (KeyValuePair<int, GrupoZona> par in _dictGroup)
                if (par.Value.Zona != null && par.Value.Zona.IdObjeto == idZona && _dictViewGrupos.TryGetValue(_lstGroupID?.IndexOf(par.Key) ?? -1, out View vista))
                    vista.FindViewById<TextView>(Android.Resource.Id.Text1).Text = par.Value.Zona.Descripcion + " (" + intCantidad + ")";
        }

        /// <summary>Total and revised equipment of a zone (and group) of the listed revision.</summary>
        internal void GetCantEquipos(int idZona, int idConjuntoZona, ref int pTotal, ref int pRevisados)
        {
            int intAnomalias = 0;
            foreach (ZonaDetalleRevision oDetalle in _dictGroup.Values.Where(g => g.Zona != null && g.Zona.IdObjeto == idZona && g.ListDetalle != null).SelectMany(g => g.ListDetalle))
            {
                int intTotales = 0, intRevisados = 0;
                oResultadoRevisionNE.GetCantidadesEquiposSistema(_revisionplanificada.FechaPrevista.ToUniversalTime(), oDetalle.IdObjCentro, oDetalle.IdObjPeriodicidad, oDetalle.IdObjTipoEquipamientoSistema, ref intTotales, ref intRevisados, ref intAnomalias, oDetalle.EsZona == 0 ? 0 : oDetalle.IdObjZona, idConjuntoZona, _revisionplanificada.Codigo);
                pTotal += intTotales;
                pRevisados += intRevisados;
            }
        }

        /// <summary>Refreshes the zone's systems and its group row (pRefrescar: also redraws the list).</summary>
        public void ActualizarIconoZona(int idZona, bool pRefrescar = true)
        {
            ActualizarLista(_revisionplanificada, ZonaFiltro, Conjuntofiltro, pRefrescar, idZona);
        }

        /// <summary>Downloads the revision file of one zone when the device has none yet (DataProvider.DescargarRevision,
        /// under the token the caller set as DataProvider.CurrentToken); pSeDescarga tells whether it had to be downloaded.</summary>
        public bool DescargarRevision(int pIdZona, string pFecha, int pIdCentro, int pIdPeriodicidad, string pCodigoRevision, ref bool pSeDescarga, string pToken)
        {
            pSeDescarga = !oRevisionNE.ExisteRevision(pIdCentro, pFecha.ToDateTime(), pIdPeriodicidad, pIdZona, pCodigoRevision);
            DataProvider.DescargarRevision(pIdZona, pFecha, pIdCentro, pIdPeriodicidad, pCodigoRevision);
            return true;
        }

        /// <summary>The same for every zone of the list (a forced full download has had its local files removed by the caller);
        /// a zone the device already has and whose data changed is synced instead (its changes sent, SincronizarZonaProceso).</summary>
        public bool DescargarRevision(List<Zona> pZonas, DateTime pFechaPrevista, int pIdPeriodicidad, int pIdCentro, string pCodigoRevision, ref bool pResultado, bool pForzarDescargaCompleta)
        {
            bool bSeDescarga = false;
            foreach (Zona oZona in pZonas)
            {
                DescargarRevision(oZona.IdObjeto, pFechaPrevista.ToUniversalTime().ToShortDateString2(), pIdCentro, pIdPeriodicidad, pCodigoRevision, ref bSeDescarga, DataProvider.CurrentToken);
                if (!bSeDescarga && GestorArchivos.ArchivoDatRevision.Ds != null && GestorArchivos.ArchivoDatRevision.Ds.HasChanges())
                {
                    // As DetalleRevision.ActualizarRevisiones does: sending is forced for this one sync.
                    bool vlSA = DataProvider.SincronizarAlSalirRevision;
                    DataProvider.SincronizarAlSalirRevision = true;
                    Data.DataService.PermitirGuardar = true;
                    SincronizarZonaProceso(oZona, false, false, false, false, false, false, false);
                    DataProvider.SincronizarAlSalirRevision = vlSA;
                }
            }
            return pResultado = true;
        }

        /// <summary>Downloads the zones of the list, each with the periodicity at the same index; pSeDescarga: whether any had to be.</summary>
        public bool DescargarRevisionMultiple(List<int> pZonas, string pFecha, int pIdCentro, List<int> pPeriodicidades, string pCodigoRevision, ref bool pSeDescarga, string pToken)
        {
            for (int i = 0; i < pZonas.Count; i++)
            {
                bool bSeDescarga = false;
                DescargarRevision(pZonas[i], pFecha, pIdCentro, pPeriodicidades[i], pCodigoRevision, ref bSeDescarga, pToken);
                pSeDescarga |= bSeDescarga;
            }
            return true;
        }

        /// <summary>After a zone's download: its systems and states are read again (the list is redrawn by the caller);
        /// the three flags the callers pass change nothing in that.</summary>
        public void FinDescargarRevision(ZonaDetalleRevision pZonaDetalle, bool pFlag1, bool pFlag2, bool pFlag3)
        {
            ActualizarLista(_revisionplanificada, ZonaFiltro, Conjuntofiltro, false, pZonaDetalle.IdObjZona);
        }

        /// <summary>Sends the zones' changes to the server in one go (DataProvider.UpdateSincroClienteServidorMultiple);
        /// pMensajeError gets the server's answer for the zones it did not take.</summary>
        public bool SincronizarRevisionProceso(ref List<DataSyncroZona> pDatosZonas, ref string pMensajeError)
        {
            bool bCorrecto = DataProvider.UpdateSincroClienteServidorMultiple(ref pDatosZonas, _revisionplanificada);
            foreach (DataSyncroZona oDatos in pDatosZonas.Where(d => d.MensajeServidor != "OK" && d.MensajeServidor != "" && d.MensajeServidor != "revision_cerrada"))
                pMensajeError += oDatos.MensajeServidor + " Zona: " + oDatos.DescripcionZona + " ";
            return bCorrecto;
        }

        /// <summary>Sends one zone's changes to the server (DataProvider.UpdateSincroClienteServidor); "" when it took them,
        /// else its answer. The flags the callers pass change nothing in that.</summary>
        public string SincronizarZonaProceso(Zona pZona, bool p1, bool p2, bool p3, bool p4, bool p5, bool p6, bool p7)
        {
            DateTimeOffset? dFechaUltimaSincronizacion = null;
            bool bRequiereSincronizarZona = false;
            double porc = 0, porcGeneral = 0;
            string mensaje = "", mensajePrivolor = "";
            bool bCorrecto = DataProvider.UpdateSincroClienteServidor(_revisionplanificada.Codigo, pZona.IdObjeto, ref dFechaUltimaSincronizacion, ref bRequiereSincronizarZona, false, ref porc, ref porcGeneral, ref mensaje, ref mensajePrivolor);
            return bCorrecto ? "" : mensaje;
        }

        /// <summary>Adds the equipment's type (pTipoEquipoPadre) to the revision in the zone, as the screen adds the
        /// types it lists, and links the equipment to the corrective action or installation IdAccionCorrectiva.</summary>
        public void AgregarTipoEquipamientoYVincularEquipoInstalacionCorrectivo(System.Data.DataRow drEquipo, int IdAccionCorrectiva, TipoEquipamiento pTipoEquipoPadre, Zona pZona)
        {
            RevisionPlanificadaTecnico r = _revisionplanificada;
            oRevisionNE.AgregarTipoEquipamientoRevision(pTipoEquipoPadre, r.FechaPrevista.ToUniversalTime(), r.IdObjPeriodicidad, r.IdObjCentro, pZona.IdObjeto, r.Codigo, r, _bModoEquiposInstalacion, _bModoEquiposCorrectivo);
            AccionCorrectivaEquipamiento oVinculo = new AccionCorrectivaEquipamiento { IdObjAccionCorrectiva = IdAccionCorrectiva, IdObjEquipamiento = (int)drEquipo["IdObjeto"] };
            new AccionCorrectivaEquipamientoNE().Guardar(ref oVinculo);
            Global.GuardarCambiosLocalesGeneralDirecto(false);
            NotifyDataSetChanged();
        }
    }
}
