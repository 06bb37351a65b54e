/*
 * Binds a list of DataRow work-order records to ListView rows, and opens the tabbed detail screen
 * for a chosen order. GetView looks up each row's centre, severity and zone through the
 * business-layer classes and inflates one of two row layouts, chosen by the static
 * FichasCorrectivo.tipoOrdenTrabajo. It caches the child views in a ViewHolder kept in the view's
 * Tag and fills them. The dicItemsImg map ties each row view's enter image to the row it shows
 * now, so the single click handler attached at inflation raises CorrectivoClickEvent for the
 * current record. Configuration read in the constructor decides whether the customer-order field
 * is shown and where the planned date comes from.
 */
using System;
using System.Collections.Generic;
using System.Data;
using Android.Content;
using Android.Views;
using Android.App;
using Android.Graphics.Drawables;
using Android.Graphics;
using Entidades;
using Negocio;
using Datos;
using Android.Widget;
using BaseNegocio;

namespace aaaaaaaaaaaaaa
{
    /// <summary>
    /// Rows come from _listCorrectivos by position; the ListView itself is captured from GetView's
    /// parent argument and reused by ActualizarLista.
    /// </summary>
    public class CorrectivosListViewAdapter : BaseAdapter
    {
        // Fields
        internal Context _context;
        private LayoutInflater li;
        /// <summary>
        /// Exposed through EstadosCorrectivos; LimpiarDiccionarios empties it.
        /// </summary>
        private Dictionary<int, int> dicEstadoCorrectivo = new Dictionary<int, int>();
        /// <summary>
        /// Exposed through CantEquiposCorrectivos; LimpiarDiccionarios does not clear it.
        /// </summary>
        private Dictionary<int, int> dicCantEquiposCorrectivos = new Dictionary<int, int>();
        private Activity _activity;

        private AccionCorrectivaNE oAccionCorrectivaNE = new AccionCorrectivaNE();
        private CentroNE oCentroNE = new CentroNE();
        private SeveridadNE oSeveridadNE = new SeveridadNE();
        private ZonaNE oZonaNE = new ZonaNE();
        private ConfigNE oConfigNE = new ConfigNE();
        PlanificacionTrabajoTecnicoNE oPlanificarTrabajosNE = new PlanificacionTrabajoTecnicoNE();

        private List<DataRow> _listCorrectivos;
        /// <summary>
        /// Replaced with the parent of every GetView call, so it stays null until the first row is
        /// drawn, and ActualizarLista only logs in that case.
        /// </summary>
        private ListView oListView;
        /// <summary>
        /// Set while a row's enter-image click is handled, so a second click arriving meanwhile is
        /// ignored; the handler's finally block always resets it.
        /// </summary>
        private bool click = false;
        public Dictionary<int, int> oDicEventosRevisiones = new Dictionary<int, int>();
        /// <summary>
        /// Keyed by image view instance, so there is one entry per inflated row view; each bind
        /// replaces the value with the row that view now shows.
        /// </summary>
        private Dictionary<Android.Widget.ImageView, DataRow> dicItemsImg = new Dictionary<Android.Widget.ImageView, DataRow>();
        Android.Graphics.Color[] colors = new Android.Graphics.Color[2] { Android.Graphics.Color.Aqua, Android.Graphics.Color.AntiqueWhite };

        /// <summary>
        /// Read once in the constructor; its RequierePlanificacionTrabajoTecnico value decides
        /// whether GetView replaces the planned date with the planning range.
        /// </summary>
        ConfigApp oConfig;
        /// <summary>
        /// When this is null, GetView hides the customer-order row instead of filling it.
        /// </summary>
        SAP_Config oSAPConfig;
        NAVISION_MasterMind_Config oMasterMindConfig;

        protected override void Dispose(bool disposing)
        {
            try
            {
                base.Dispose(disposing);
            }
            catch (Exception ex)
            {
            }
        }

        // Methods
        public CorrectivosListViewAdapter(Context context, Activity activity, List<DataRow> items)
        {
            try
            {
                // Configuration is read before the context, activity, list and inflater are
                // stored, so an exception here, swallowed below, leaves all of those fields
                // unassigned.
                oConfig = oConfigNE.Get();

                _context = context;
                _activity = activity;
                _listCorrectivos = items;
                // "layout_inflater" is the value of Context.LayoutInflaterService; the inflater is
                // reused for every row view.
                this.li = (LayoutInflater)context.GetSystemService("layout_inflater");

                NAVISION_MasterMind_ConfigNE oMasterMindNE = new NAVISION_MasterMind_ConfigNE();
                oMasterMindConfig = oMasterMindNE.Get();

                SAP_ConfigNE oSAPConfigNE = new SAP_ConfigNE();
                oSAPConfig = oSAPConfigNE.Get();
            }
            catch (Exception ex)
            {
            }
        }

        /// <summary>
        /// Starts MainTabsCorrectivos for the given order, passing content type 1, the order's
        /// IdObjeto and a label. It also passes layout and image resource ids for each tab button.
        /// The layouts depend on whether the current order type is a preventive action. Any
        /// exception is shown as an error message.
        /// </summary>
        public void EntrarAccionCorrectiva(AccionCorrectiva pAccionCorrectiva)
        {
            try
            {
                Intent acti = new Intent();
                acti = new Intent(_activity.BaseContext, typeof(MainTabsCorrectivos));
                acti.PutExtra("intTipoContenido", 1);
                // A null order is passed as id 0 rather than skipping the screen.
                if (pAccionCorrectiva == null) {
                    acti.PutExtra("intIDContenido", 0);
                }
                else {
                    acti.PutExtra("intIDContenido", pAccionCorrectiva.IdObjeto);
                }

                // Label and button layouts are both chosen from the same static order type, read
                // at call time.
                if (FichasCorrectivo.tipoOrdenTrabajo == (int)TipoOrdenTrabajoEnum.AccionPreventiva)
                {
                    acti.PutExtra("strLblCodigoContenido", "Accion Correctiva:");
                }
                else
                {
                    acti.PutExtra("strLblCodigoContenido", "Instalación:");
                }

                if (FichasCorrectivo.tipoOrdenTrabajo == (int)TipoOrdenTrabajoEnum.AccionPreventiva)
                {
                    // Only preventive-action orders get a layout for button three; no layout is
                    // passed for button two in either case, only its image.
                    acti.PutExtra("intIdLayoutBotonUno", Resource.Layout.layFichaFichaCorrectivoIntervencionTecnico);
                    acti.PutExtra("intIdLayoutBotonTres", Resource.Layout.layFichaFichaCorrectivoPendienteMaterial);

                }
                else
                {
                    acti.PutExtra("intIdLayoutBotonUno", Resource.Layout.layFichaInstalacion);
                }
                // Buttons four to seven get the same layouts whatever the order type.
                acti.PutExtra("intIdLayoutBotonCuatro", Resource.Layout.LayFichaEquiposPermanentesListView);
                acti.PutExtra("intIdLayoutBotonCinco", Resource.Layout.layFichaEvento);
                acti.PutExtra("intIdLayoutBotonSeis", Resource.Layout.layFichaRevision);
                acti.PutExtra("intIdLayoutBotonSiete", Resource.Layout.layFichaMaterial);

                acti.PutExtra("BotonUnoImg", Resource.Drawable.btn_menu_form);
                acti.PutExtra("BotonDosImg", Resource.Drawable.btn_menu_eqp);
                acti.PutExtra("BotonTresImg", Resource.Drawable.btn_menu_material_pendiente);
                acti.PutExtra("BotonCuatroImg", Resource.Drawable.btn_menu_globe);
                acti.PutExtra("BotonCincoImg", Resource.Drawable.btn_menu_evento_negro);
                acti.PutExtra("BotonSeisImg", Resource.Drawable.btn_menu_revision_negro);
                acti.PutExtra("BotonSieteImg", Resource.Drawable.btn_menu_material_color_negro);

                // BroughtToFront reuses an existing instance of the activity in the task instead
                // of stacking a new one where possible.
                acti.AddFlags(ActivityFlags.BroughtToFront);
                _activity.StartActivity(acti);
            }
            catch (Exception ex)
            {
                Consola.MostrarMensaje(ex.Message, "Telrator", (int)TipoIconoMensaje.Error, true, false, false, false);
            }
        }

        public delegate void CorrectivoClickEventHandler(object sender, CorrectivoClickEventArgs e);

        /// <summary>
        /// Raised from a row's enter image with the record's AccionCorrectiva as Objeto; nothing
        /// happens when no handler is subscribed.
        /// </summary>
        public event CorrectivoClickEventHandler CorrectivoClickEvent;

        /// <summary>
        /// Binds the row at position into a new or recycled view. A new view is inflated and its
        /// child views cached in a ViewHolder; a recycled one reuses the holder from its Tag. Every
        /// field is then set again, so no text from a previously shown row remains. On an exception
        /// it returns whatever view it has.
        /// </summary>
        public override View GetView(int position, View convertView, ViewGroup parent)
        {
            ViewHolder holder;
            try
            {
                // The parent must be a ListView; a cast failure goes to the catch below.
                oListView = (ListView)parent;
                holder = null;

                // Null for an empty list or an out-of-range position; then nothing is bound and
                // convertView is returned as passed in.
                DataRow item = GetItemDataRow(position);

                if (item != null)
                {
                    // The centre is always looked up, while severity and zone ids of 0 mean none,
                    // so those objects stay null and their fields are later left blank.
                    Entidades.Centro oCentro = oCentroNE.GetByID(item.Field<int>("IdObjCentro").ToString());

                    Entidades.Severidad oSeveridad = null;
                    if (item.Field<int>("IdObjNivelUrgencia") != 0) {
                        oSeveridad = oSeveridadNE.GetByID(item.Field<int>("IdObjNivelUrgencia").ToString());
                    }

                    Entidades.Zona oZonaCentro = null;
                    if (item.Field<int>("IdObjZona_Centro") != 0) {
                        oZonaCentro = oZonaNE.GetByID(item.Field<int>("IdObjZona_Centro").ToString());
                    }

                    if (convertView == null)
                    {
                        // A recycled view keeps the layout it was first inflated with, so both
                        // layouts share the same child view ids.
                        if (FichasCorrectivo.tipoOrdenTrabajo == (int)TipoOrdenTrabajoEnum.AccionPreventiva)
                        {
                            convertView = li.Inflate(Resource.Layout.layLstFragmentCorrectivos_Lista, null);
                        }
                        else
                        {
                            convertView = li.Inflate(Resource.Layout.layLstFragmentInstalaciones_Lista, null);
                        }

                        holder = new ViewHolder(this);
                        holder.txtCodigoCorrectivo = convertView.FindViewById<TextView>(Resource.Id.txtCodigoCorrectivoFLC);
                        holder.txtFechaPrevista = convertView.FindViewById<TextView>(Resource.Id.txtFechaPrevistaFLC);

                        holder.txtCliente = convertView.FindViewById<TextView>(Resource.Id.txtClienteFLC);
                        holder.txtCentro = convertView.FindViewById<TextView>(Resource.Id.txtCentroFLC);

                        holder.txtUrgencia = convertView.FindViewById<TextView>(Resource.Id.txtUrgenciaFLC);

                        holder.imgEntrarCorrectivo = convertView.FindViewById<ImageView>(Resource.Id.imgBtnEntrarCorrectivoFLC);

                        holder.txtDescripcion = convertView.FindViewById<TextView>(Resource.Id.txtDescripcionFLC);

                        holder.txtDireccionCentro = convertView.FindViewById<TextView>(Resource.Id.txtDireccionCentroFLC);

                        holder.txtReferenciaExterna = convertView.FindViewById<TextView>(Resource.Id.txtReferenciaExternaFLC);
                        holder.txtPedidoCliente = convertView.FindViewById<TextView>(Resource.Id.txtPedidoClienteFLC);

                        // Zone and equipment-count views exist only in the preventive-action
                        // layout; for installations they stay null and later code touches them
                        // only under the same condition.
                        if (FichasCorrectivo.tipoOrdenTrabajo == (int)TipoOrdenTrabajoEnum.AccionPreventiva)
                        {    
                            holder.txtZonas = convertView.FindViewById<TextView>(Resource.Id.txtZonasFLC);

                            holder.txtTotalEquipos = convertView.FindViewById<TextView>(Resource.Id.txtTotalEquiposFLC);
                        }

                        // A non-focusable child lets the ListView still handle row clicks while
                        // the image itself stays clickable.
                        holder.imgEntrarCorrectivo.Focusable = false;
                        holder.imgEntrarCorrectivo.FocusableInTouchMode = false;
                        holder.imgEntrarCorrectivo.Clickable = true;

                        if (holder.imgEntrarCorrectivo != null)
                        {
                            // Dictionary.Add throws on an existing key, so any previous entry for
                            // this image is removed first.
                            dicItemsImg.Remove(holder.imgEntrarCorrectivo);
                            dicItemsImg.Add(holder.imgEntrarCorrectivo, item);

                            // Hooked only when the view is inflated, so each image gets the
                            // highlight handler once.
                            holder.imgEntrarCorrectivo.Touch += Global.TouchIconHighLight;

                            // Together with the inflation branch, this ensures one click handler
                            // per image view even though views are recycled.
                            if (!holder.imgEntrarCorrectivo.HasOnClickListeners)
                            {
                                // The closure captures the holder, not the row, so it reads
                                // dicItemsImg at click time and raises the event for whatever row
                                // the recycled view shows then.
                                holder.imgEntrarCorrectivo.Click += delegate {
                                    try
                                    {
                                        if (!click)
                                        {
                                            click = true;

                                            DataRow o = dicItemsImg[holder.imgEntrarCorrectivo];
                                            if (o != null)
                                            {
                                                int id = o.Field<int>("IdObjeto");
                                                // The order is loaded fresh by its IdObjeto,
                                                // converted to a string for GetByID.
                                                CorrectivoClickEventArgs args = new CorrectivoClickEventArgs(oAccionCorrectivaNE.GetByID(id.ToString()));
                                                if (CorrectivoClickEvent != null)
                                                {
                                                    CorrectivoClickEvent(holder.imgEntrarCorrectivo, args);
                                                }
                                            }

                                            click = false;
                                        }
                                    }
                                    catch (Exception ex)
                                    {
                                        Consola.MostrarMensaje(ex.Message, "Telrator", (int)TipoIconoMensaje.Error, true, false, false, false);
                                    }
                                    finally
                                    {
                                        click = false;
                                    }
                                };
                            }
                        }

                        // Storing the holder in the Tag lets later calls for this recycled view
                        // skip FindViewById.
                        convertView.Tag = holder;
                    }
                    else
                    {
                        holder = (ViewHolder)convertView.Tag;
                    }

                    // Rebinding happens on every call, so a recycled image now maps to the row at
                    // this position.
                    dicItemsImg.Remove(holder.imgEntrarCorrectivo);
                    dicItemsImg.Add(holder.imgEntrarCorrectivo, item);

                    ImageView im_aux = holder.imgEntrarCorrectivo;
                    if (im_aux != null)
                    {
                        // The Tag holds the boxed IdObjeto of the current row.
                        im_aux.Tag = item.Field<int>("IdObjeto");
                    }

                    // With no SAP order, or an empty one, only the code is shown; otherwise two
                    // line breaks separate it from the SAP order, e.g. Codigo "C1" and OrdenSAP
                    // "400" give "C1", a blank line, then "O. SAP: 400".
                    if(item["OrdenSAP"] != DBNull.Value)
                    {
                        if(item.Field<string>("OrdenSAP") == "")
                        {
                            holder.txtCodigoCorrectivo.Text = item.Field<string>("Codigo");
                        }
                        else
                        {
                            holder.txtCodigoCorrectivo.Text = item.Field<string>("Codigo") + Environment.NewLine + Environment.NewLine + "O. SAP: " + item.Field<string>("OrdenSAP");
                        }
                    }
                    else
                    {
                        holder.txtCodigoCorrectivo.Text = item.Field<string>("Codigo");
                    }
                    
                    // The centre and its client must be found; otherwise the exception sends the
                    // method to its catch and the remaining fields keep the previous row's values.
                    holder.txtCliente.Text = oCentro.Cliente.IdObjeto + " - " + oCentro.Cliente.RazonSocial;

                    string direccionCompleta = CentroNE.GetDireccionCompleta(oCentro);
                    
                    holder.txtCentro.Text = oCentro.Codigo + " - " + oCentro.Descripcion;
                    holder.txtDireccionCentro.Text = direccionCompleta;

                    // Cleared first so a recycled view does not keep the previous row's reference.
                    holder.txtReferenciaExterna.Text = "";
                    if (item["ReferenciaExterna"] != DBNull.Value && holder.txtReferenciaExterna != null)
                    {
                        holder.txtReferenciaExterna.Text = (string)item["ReferenciaExterna"];
                    }

                    if (oSeveridad != null) {
                        holder.txtUrgencia.Text = oSeveridad.Descripcion ;
                    }
                    else {
                        holder.txtUrgencia.Text = "";
                    }

                    holder.txtDescripcion.Text = item.Field<string>("Descripcion");

                    // When SAP configuration exists, the customer-order row is shown; otherwise it
                    // is hidden. Either way the field's parent must be a LinearLayout.
                    if (oSAPConfig != null)
                    {
                        if (holder.txtPedidoCliente != null)
                        {
                            // Cleared before the conditional fill so recycled views do not show
                            // another row's order.
                            holder.txtPedidoCliente.Text = "";
                            ((LinearLayout)holder.txtPedidoCliente.Parent).Visibility = ViewStates.Visible;
                            if (item["PedidoCliente"] != DBNull.Value && item["PedidoCliente"] != (object)"")
                            {
                                holder.txtPedidoCliente.Text = item.Field<string>("PedidoCliente");
                            }
                        }
                    }
                    else
                    {
                        if (holder.txtPedidoCliente != null)
                        {
                            ((LinearLayout)holder.txtPedidoCliente.Parent).Visibility = ViewStates.Gone;
                        }
                    }

                    //ESQUINA SUPERIOR IZQUIERDA: ESTADO
                    LinearLayout oLinearLayoutColorEstado = convertView.FindViewById<LinearLayout>(Resource.Id.lilayEsqSupIzqFLC);
                    // Maps the order state to a coloured background: pending orange, pending
                    // material purple, execution green, closed red. Any other state value also
                    // gets orange.
                    if (oLinearLayoutColorEstado != null)
                    {
                        int estadoCorrectivo = item.Field<int>("IdObjEstadoCorrectivo");

                        switch (estadoCorrectivo)
                        {
                            case (int)Global.EstadoCorrectivoEnum.Pendiente:
                                oLinearLayoutColorEstado.SetBackgroundDrawable(_activity.Resources.GetDrawable(Resource.Drawable.tab_indicator_holo_orange));
                                break;
                            case (int)Global.EstadoCorrectivoEnum.PendienteMaterial:
                                oLinearLayoutColorEstado.SetBackgroundDrawable(_activity.Resources.GetDrawable(Resource.Drawable.tab_indicator_holo_action_bar_purple));
                                break;
                            case (int)Global.EstadoCorrectivoEnum.Ejecucion:
                                oLinearLayoutColorEstado.SetBackgroundDrawable(_activity.Resources.GetDrawable(Resource.Drawable.tab_indicator_holo_action_bar_green));
                                break;
                            case (int)Global.EstadoCorrectivoEnum.Cerrado:
                                oLinearLayoutColorEstado.SetBackgroundDrawable(_activity.Resources.GetDrawable(Resource.Drawable.tab_indicator_holo_action_bar_red));
                                break;
                            default:
                                oLinearLayoutColorEstado.SetBackgroundDrawable(_activity.Resources.GetDrawable(Resource.Drawable.tab_indicator_holo_orange));
                                break;
                        }
                    }

                    // Zone and equipment total are filled only in the preventive-action layout,
                    // the only one that has these views.
                    if (FichasCorrectivo.tipoOrdenTrabajo == (int)TipoOrdenTrabajoEnum.AccionPreventiva)
                    {
                        if (oZonaCentro != null)
                        {
                            holder.txtZonas.Text = oZonaCentro.Descripcion;
                        }
                        else
                        {
                            holder.txtZonas.Text = "";
                        }

                        // A failure reading TotalEquipos is swallowed here so the date and
                        // planning fields below are still bound.
                        try
                        {
                            if (item["TotalEquipos"] != DBNull.Value)
                            {
                                int intCount = item.Field<int>("TotalEquipos");

                                // Negative totals are shown as zero, e.g. -3 displays "0".
                                if (intCount < 0)
                                {
                                    intCount = 0;
                                }
                                holder.txtTotalEquipos.Text = intCount.ToString();

                            }

                        }
                        catch (Exception ex)
                        { }
                    }

                    // A null value or DateTime.MinValue both mean no planned date and give an
                    // empty field.
                    if (item["FechaPrevista"] != DBNull.Value && item["FechaPrevista"] != null)
                    {
                        if ((DateTime)item["FechaPrevista"] != DateTime.MinValue)
                        {
                            holder.txtFechaPrevista.Text = item.Field<DateTime>("FechaPrevista").ToDateTimeString();
                        }
                        else
                        {
                            holder.txtFechaPrevista.Text = "";
                        }
                    }
                    else
                    {
                        holder.txtFechaPrevista.Text = "";
                    }

                    // When technician planning is required, the planned date set above is
                    // overwritten. The new text comes from GetMinMaxFechaPlan for the order code,
                    // with maintenance-order type for preventive actions and work-order type
                    // otherwise.
                    if(oConfig.RequierePlanificacionTrabajoTecnico == (int)Global.Booleano.Verdadero)
                    {
                        int tipoOrdenTrabajo = (int)Global.TipoObraEnum.OrdenMantenimiento;
                        
                        if (FichasCorrectivo.tipoOrdenTrabajo != (int)TipoOrdenTrabajoEnum.AccionPreventiva)
                        {
                            tipoOrdenTrabajo = (int)Global.TipoObraEnum.OrdenTrabajo;
                        }

                        holder.txtFechaPrevista.Text = oPlanificarTrabajosNE.GetMinMaxFechaPlan(item.Field<string>("Codigo"), tipoOrdenTrabajo);
                    }
                }
                return convertView;
            }
            catch (Exception ex)
            {
                // On any exception the passed view is returned, possibly partly filled; without
                // one, a fresh unbound correctivos-layout view is returned.
                if (convertView != null)
                {
                    return convertView;
                }
                else
                {
                    convertView = li.Inflate(Resource.Layout.layLstFragmentCorrectivos_Lista, null);
                    return convertView;
                }
            }
        }

        /// <summary>
        /// Carries the clicked order as an untyped object; subscribers cast Objeto to
        /// AccionCorrectiva.
        /// </summary>
        public class CorrectivoClickEventArgs : EventArgs
        {
            object _objeto;

            public CorrectivoClickEventArgs(object o)
            {
                _objeto = o;
            }

            public object Objeto { get { return _objeto; } }
        }

        /// <summary>
        /// Returns the index of the row's first occurrence in the list, so distinct rows give their
        /// position. A row repeated at 0 and 2 gives 0 for position 2. An out-of-range position
        /// yields IndexOf(null), which is -1 unless the list contains null. Exceptions give 0.
        /// </summary>
        public override long GetItemId(int position)
        {
            try
            {
                DataRow oCodigo = null;
                oCodigo = GetItemDataRow(position);
                return _listCorrectivos.IndexOf(oCodigo);
            }
            catch (Exception ex)
            {
                return 0;
            }

        }

        /// <summary>
        /// Asks the ListView to rebind its rows after the list has changed, then invalidates it for
        /// redrawing.
        /// </summary>
        public void ActualizarLista()
        {
            try
            {
                NotifyDataSetChanged();
                if (oListView != null)
                {
                    try
                    {
                        oListView.RefreshDrawableState();
                    }
                    catch (Exception e)
                    { }
                }
                else
                {
                    Consola.WriteLine("La lista es nula");
                }
                if (oListView != null)
                {
                    // With exactly one row, the list is selected and scrolled to the top so that
                    // row is visible.
                    if (_listCorrectivos.Count == 1)
                    {
                        oListView.SetSelection(0);
                        oListView.SmoothScrollToPosition(0);
                    }
                    oListView.Invalidate();
                }
            }
            catch (Exception ex)
            {
                Consola.WriteLine("Error repintado: " + ex.Message);
            }
        }

        /// <summary>
        /// Derives from Java.Lang.Object because Android's View.Tag only holds Java objects.
        /// </summary>
        private class ViewHolder : Java.Lang.Object
        {
            // Fields
            private readonly CorrectivosListViewAdapter outerInstance;
            internal ImageView imgEntrarCorrectivo;           
            internal TextView txtCodigoCorrectivo;
            internal TextView txtCliente;
            internal TextView txtCentro;
            internal TextView txtUrgencia;
            internal TextView txtFechaPrevista;
            internal TextView txtDescripcion;
            /// <summary>
            /// Null when the row was inflated from the installation layout.
            /// </summary>
            internal TextView txtZonas, txtTotalEquipos;
            internal TextView txtDireccionCentro;
            internal TextView txtReferenciaExterna;
            internal TextView txtPedidoCliente;

            public ViewHolder(CorrectivosListViewAdapter outerInstance)
            {
                this.outerInstance = outerInstance;
            }
        }

        public Dictionary<int, int> EstadosCorrectivos
        {
            get
            {
                return dicEstadoCorrectivo;
            }
            set
            {
                dicEstadoCorrectivo = value;
            }
        }

        public Dictionary<int, int> CantEquiposCorrectivos
        {
            get
            {
                return dicCantEquiposCorrectivos;
            }
            set
            {
                dicCantEquiposCorrectivos = value;
            }
        }

        /// <summary>
        /// Replacing the list does not refresh the view; ActualizarLista must be called afterwards
        /// for the ListView to redraw.
        /// </summary>
        public List<DataRow> ListaCorrectivos
        {
            get
            {
                return _listCorrectivos;
            }

            set
            {
                _listCorrectivos = value;
            }
        }

        /// <summary>
        /// The number of rows the ListView asks GetView for.
        /// </summary>
        public override int Count
        {
            get
            {
                return _listCorrectivos.Count;
            }
        }

        /// <summary>
        /// Rows are read through GetItemDataRow; this override returns null for every position.
        /// </summary>
        public override Java.Lang.Object GetItem(int position)
        {
            int oListCount = _listCorrectivos.Count;
            return null;
        }

        /// <summary>
        /// Returns null for an empty list, and the catch turns an out-of-range position or a null
        /// list into null as well.
        /// </summary>
        public DataRow GetItemDataRow(int position)
        {
            try
            {
                if (_listCorrectivos.Count > 0)
                {
                    return _listCorrectivos[position];
                }
                else
                {
                    return null;
                }
            }
            catch (Exception ex)
            {
                return null;
            }
        }

        /// <summary>
        /// Only the state dictionary is cleared; the equipment-count dictionary keeps its entries.
        /// </summary>
        public void LimpiarDiccionarios()
        {
            dicEstadoCorrectivo.Clear();                    
        }
    }

}
