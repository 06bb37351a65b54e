/*
 * Builds the Android list rows of a revision screen: one row per equipment, showing its order
 * number and reviewed state. In installation or corrective mode the equipment comes from the
 * planned corrective action. Otherwise it comes from the system revision query, which also fills
 * the map from equipment id to revision id that every later lookup relies on. The reviewed state
 * is read from the store lazily and cached per equipment until ActualizarLista or a reload clears
 * it. The selected position drives the row highlight. Opening the review screen marks that changes
 * may have happened.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using Android.App;
using Android.Content;
using Android.Graphics;
using Android.Views;
using Android.Widget;
using Entidades;
using Negocio;

namespace aaaaaaaaaaaaaa
{
    /// <summary>
    /// The equipment of one zone of a revision, as RevisionEquipos lists it: one row per equipment
    /// (its order number and review state). It keeps the revision of each equipment, its reviewed
    /// state, the selected row, and the attributes of the equipment being reviewed.
    /// </summary>
    public class RevisionListViewAdapter : BaseAdapter
    {
        readonly RevisionEquipos _activity;
        readonly int _idTipoEquipamientoSistema, _idTipoEquipamientoHijo, _idRevisionPlanificada;
        readonly DateTime _fecha;
        readonly Entidades.Centro _centro;
        readonly Zona _zona;
        readonly Periodicidad _periodicidad;
        readonly GrupoEquipamiento _grupo;
        readonly string _codigoRevision;
        readonly bool _bCorrectivo;

        /// <summary>
        /// Indexed by list position: Count, GetItem, GetItemId, GetView and GetSeletectId all read
        /// it by index, so it is only ever replaced whole by CargarEquipos.
        /// </summary>
        List<Equipamiento> _equipos = new List<Equipamiento>();
        /// <summary>
        /// Maps equipment id to its revision id. Only the system-revision branch of CargarEquipos
        /// rebuilds it; the other branch leaves it as it was, empty from the start, so ids there
        /// resolve to revision 0.
        /// </summary>
        Dictionary<int, int> _dicRevisiones = new Dictionary<int, int>();
        /// <summary>
        /// Cache of the reviewed state per equipment id. GetRevisado fills it on first display, and
        /// clearing it makes the next GetView ask the store again.
        /// </summary>
        readonly Dictionary<int, byte> _dicRevisado = new Dictionary<int, byte>();
        List<DataRow> _atributosRevision = new List<DataRow>();
        readonly Dictionary<int, ValorPredefinidoAtrib> _valoresDefecto = new Dictionary<int, ValorPredefinidoAtrib>();
        /// <summary>
        /// -1 means no row is selected; GetSeletectId turns any value outside the list into id 0.
        /// </summary>
        int _seleccionado = -1;
        /// <summary>
        /// Becomes true once the review screen has been opened; nothing here sets it back to false.
        /// </summary>
        bool _huboCambios;

        readonly EquipamientoNE oEquipamientoNE = new EquipamientoNE();
        readonly ConfTipoEqNE oConfTipoEqNE = new ConfTipoEqNE();
        readonly AtributoRevisionNE oAtributoRevisionNE = new AtributoRevisionNE();
        readonly ValorPredefinidoAtribNE oValorPredefinidoAtribNE = new ValorPredefinidoAtribNE();

        /// <summary>Raised when the list was reloaded (the screen refreshes its counters).</summary>
        public event Action RefreshEvent;

        /// <summary>
        /// Sent negated to the review screen as revision_cerrada, so false opens the review closed.
        /// </summary>
        public bool Editable { get; set; } = true;
        public bool ModoEquiposInstalacion { get; set; }
        public long IdDetalleZonaRevision { get; set; }

        public RevisionListViewAdapter(RevisionEquipos pActivity, Context pContext, int pIdTipoEquipamientoSistema, DateTime pFecha, Entidades.Centro pCentro, Zona pZona, Periodicidad pPeriodicidad, GrupoEquipamiento pGrupo, int pIdTipoEquipamientoHijo, int pIdRevisionPlanificada, string pCodigoRevision, bool pModoInstalacion, bool pModoCorrectivo)
        {
            _activity = pActivity;
            _idTipoEquipamientoSistema = pIdTipoEquipamientoSistema;
            _fecha = pFecha;
            _centro = pCentro;
            _zona = pZona;
            _periodicidad = pPeriodicidad;
            _grupo = pGrupo;
            _idTipoEquipamientoHijo = pIdTipoEquipamientoHijo;
            _idRevisionPlanificada = pIdRevisionPlanificada;
            _codigoRevision = pCodigoRevision;
            ModoEquiposInstalacion = pModoInstalacion;
            _bCorrectivo = pModoCorrectivo;
            // Loads at once, so Count is already valid when the ListView first asks.
            CargarEquipos();
        }

        /// <summary>The equipment of the zone: those of the corrective action in installation or
        /// corrective mode, else those of the revisions the system made for this centre and type.</summary>
        void CargarEquipos()
        {
            _dicRevisado.Clear();
            if (ModoEquiposInstalacion || _bCorrectivo)
            {
                // Each row's IdObjeto is looked up as an equipment, and ids that GetByID returns
                // null for are dropped from the list.
                _equipos = new AccionCorrectivaNE().GetEquipamientos(_idRevisionPlanificada)
                    .Select(dr => oEquipamientoNE.GetByID(dr["IdObjeto"].ToString())).Where(e => e != null).ToList();
                return;
            }
            int[] ids = null;
            // A fresh map is needed because revisions from an earlier load would otherwise stay
            // mapped to equipment no longer listed.
            _dicRevisiones = new Dictionary<int, int>();
            // The query fills ids and the revision map through ref. A missing periodicity, zone or
            // group is sent as 0, and a null result becomes an empty list so Count never fails.
            _equipos = oEquipamientoNE.GetEquipamientosSistemaRevision(_fecha, _centro.IdObjeto, _periodicidad?.IdObjeto ?? 0, _idTipoEquipamientoSistema, ref ids, ref _dicRevisiones,
                pZona: _zona?.IdObjeto ?? 0, pConjunto: _grupo?.IdObjeto ?? 0, pCodigoRevision: _codigoRevision) ?? new List<Equipamiento>();
        }

        public override int Count
        {
            get { return _equipos.Count; }
        }

        public override Java.Lang.Object GetItem(int position)
        {
            return _equipos[position];
        }

        public override long GetItemId(int position)
        {
            return _equipos[position].IdObjeto;
        }

        public override View GetView(int position, View convertView, ViewGroup parent)
        {
            Equipamiento oEquipo = _equipos[position];
            // Records on the equipment the row position it is shown at.
            oEquipo.Tag = position;
            // Recycled rows are reused as they are; built rows always have the image at child 0
            // and the text at child 1, which the lines below rely on.
            LinearLayout fila = convertView as LinearLayout;
            if (fila == null)
            {
                fila = new LinearLayout(_activity) { Orientation = Orientation.Horizontal };
                fila.AddView(new ImageView(_activity) { Id = Resource.Id.imgIconCamera });
                fila.AddView(new TextView(_activity));
            }
            // Set on every call because a recycled row may have shown another equipment before.
            fila.GetChildAt(0).Tag = oEquipo;
            byte revisado = GetRevisado(oEquipo);
            // Reviewed state as the store keeps it: 2 reviewed, 1 partly reviewed, 0 not reviewed.
            ((TextView)fila.GetChildAt(1)).Text = Convert.ToString(oEquipo.GetValor("Nroorden")) + " - " + (revisado == 2 ? "Revisado" : revisado == 1 ? "Revisado parcial" : "No revisado");
            // With _seleccionado at 3, only row 3 turns light blue. Every other row is set back to
            // transparent, since a recycled view may still carry an old highlight.
            fila.SetBackgroundColor(position == _seleccionado ? Color.LightBlue : Color.Transparent);
            return fila;
        }

        byte GetRevisado(Equipamiento pEquipo)
        {
            // The store is asked once per equipment id until the cache is cleared, with revision 0
            // when the equipment has no mapped revision.
            if (!_dicRevisado.ContainsKey(pEquipo.IdObjeto))
                _dicRevisado[pEquipo.IdObjeto] = oEquipamientoNE.EquipoRevisado(GetIdRevisionEquipamiento(pEquipo), pEquipo.IdObjeto);
            return _dicRevisado[pEquipo.IdObjeto];
        }

        public List<Equipamiento> GetEquipamientos()
        {
            return _equipos;
        }

        public List<Equipamiento> GetData()
        {
            return _equipos;
        }

        public Dictionary<int, int> GetDicRevisiones()
        {
            return _dicRevisiones;
        }

        public Dictionary<int, byte> GetDicRevisadoEquipos()
        {
            return _dicRevisado;
        }

        public int GetIdRevisionEquipamiento(Equipamiento pEquipo)
        {
            // With the map {15: 7}, equipment 15 gives 7, while equipment 16 or null gives 0.
            return pEquipo != null && _dicRevisiones.ContainsKey(pEquipo.IdObjeto) ? _dicRevisiones[pEquipo.IdObjeto] : 0;
        }

        public int GetSeletectId()
        {
            return _seleccionado >= 0 && _seleccionado < _equipos.Count ? _equipos[_seleccionado].IdObjeto : 0;
        }

        public bool HuboCambios()
        {
            return _huboCambios;
        }

        public void SetSelectedItem(int pPosicion, bool pMostrar = false, bool pNotificar = false)
        {
            // Accepts any value unchecked; GetSeletectId and GetView tolerate out-of-range
            // positions.
            _seleccionado = pPosicion;
            if (pMostrar)
                _activity.FindViewById<ListView>(Resource.Id.lstEquipos)?.SetSelection(pPosicion);
            // Redraws so the highlight moves to the new row.
            NotifyDataSetChanged();
        }

        /// <summary>The attributes of the equipment type that are not reviewed (its data).</summary>
        public List<ConfTipoEq> GetAtributosNoRevisables()
        {
            // The child type wins when it is set: with hijo 0 and sistema 12, the attributes of
            // type 12 are read.
            return oConfTipoEqNE.GetAtributosNoRevisables(_idTipoEquipamientoHijo != 0 ? _idTipoEquipamientoHijo : _idTipoEquipamientoSistema);
        }

        /// <summary>The data attributes an equipment can be searched by.</summary>
        public List<ConfTipoEq> GetAtributosNoRevisablesBusqueda()
        {
            return GetAtributosNoRevisables().Where(a => !string.IsNullOrEmpty(a.NombreAtributo)).ToList();
        }

        public List<DataRow> GetAtributosRevision()
        {
            return _atributosRevision;
        }

        public List<DataRow> GetAtributosRevisionRevision(int pIdRevision, int pIdTipoEquipamiento)
        {
            return oAtributoRevisionNE.GetAllByRevisionDataRow(pIdRevision, pIdTipoEquipamiento, "Orden Asc");
        }

        public Dictionary<int, ValorPredefinidoAtrib> GetDicValoresPredefinidosDefecto()
        {
            return _valoresDefecto;
        }

        /// <summary>Loads the review attributes of pEquipo and the default value of each.</summary>
        public void UpdateDiccionariosAtributosYValores(Equipamiento pEquipo)
        {
            // Replaces the list with the attributes of this equipment's revision, ordered by Orden
            // ascending.
            _atributosRevision = oAtributoRevisionNE.GetAllEquipoRevisionDataRow(GetIdRevisionEquipamiento(pEquipo), pEquipo.IdObjeto, "Orden Asc");
            // Cleared so defaults of the previously loaded equipment don't stay behind.
            _valoresDefecto.Clear();
            foreach (DataRow drAtributo in _atributosRevision)
            {
                int idAtributo = drAtributo.Field<int>("IdObjeto");
                // Only the first default is kept, and attributes without one get no entry in the
                // map.
                ValorPredefinidoAtrib oDefecto = oValorPredefinidoAtribNE.GetAll("Defecto=True And IdObjAtributoRevision=" + idAtributo).FirstOrDefault();
                if (oDefecto != null)
                    _valoresDefecto[idAtributo] = oDefecto;
            }
        }

        /// <summary>Opens the review of pEquipo's attributes (DetalleRevisionEquipo).</summary>
        public void EntrarARevisarEquipo(Equipamiento pEquipo)
        {
            Intent oIntent = new Intent(_activity, typeof(DetalleRevisionEquipo));
            oIntent.PutExtra("IdEquipo", pEquipo.IdObjeto);
            oIntent.PutExtra("IdRevision", GetIdRevisionEquipamiento(pEquipo));
            oIntent.PutExtra("IdRevisionPlanificada", _idRevisionPlanificada);
            oIntent.PutExtra("CodigoRevision", _codigoRevision);
            oIntent.PutExtra("IdCentro", _centro?.IdObjeto ?? 0);
            oIntent.PutExtra("IdPeriodicidad", _periodicidad?.IdObjeto ?? 0);
            oIntent.PutExtra("IdZona", _zona?.IdObjeto ?? 0);
            oIntent.PutExtra("IdZonaDetalle", IdDetalleZonaRevision);
            oIntent.PutExtra("idTipoEquipamientoSistema", _idTipoEquipamientoSistema);
            oIntent.PutExtra("idTipoEquipamientoHijo", _idTipoEquipamientoHijo);
            oIntent.PutExtra("revision_cerrada", !Editable);
            oIntent.PutExtra("ModoCorrectivos", _bCorrectivo ? 1 : 0);
            // Set before the review screen returns, whether or not anything is saved there.
            _huboCambios = true;
            // Request code 1030 is what the activity sees in OnActivityResult for this screen.
            _activity.StartActivityForResult(oIntent, 1030);
        }

        /// <summary>Opens the edit screen of pEquipo (MantenimientoEquipo).</summary>
        public void AbrirPantallaEditarEquipo(Equipamiento pEquipo)
        {
            Intent oIntent = new Intent(_activity, typeof(MantenimientoEquipo));
            oIntent.PutExtra("EsNuevo", false);
            oIntent.PutExtra("IdEquipo", pEquipo.IdObjeto);
            _activity.StartActivityForResult(oIntent, (int)ActivityResult.EditAgregarEquipo);
        }

        /// <summary>Writes the column titles in the layout's header above the list, when it has one.</summary>
        public void CreateFixedHeader(View pDecorView)
        {
            TextView cabecera = pDecorView.FindViewById<TextView>(Resource.Id.txtCabecera1);
            if (cabecera != null)
                cabecera.Text = "Nº orden - Estado (" + _equipos.Count + ")";
        }

        /// <summary>Shows the list again with the review state read again from the store.</summary>
        public void ActualizarLista()
        {
            // Run on the UI thread because Android expects adapter changes to be notified there.
            _activity.RunOnUiThread(() =>
            {
                _dicRevisado.Clear();
                NotifyDataSetChanged();
            });
        }

        /// <summary>Reloads the equipment from the store (and the count over the list) and tells the screen.</summary>
        public void ActualizarListaEquipos()
        {
            // Reload first, so the header count, the redraw and the RefreshEvent listeners all see
            // the new list.
            CargarEquipos();
            CreateFixedHeader(_activity.Window.DecorView);
            NotifyDataSetChanged();
            RefreshEvent?.Invoke();
        }
    }
}
