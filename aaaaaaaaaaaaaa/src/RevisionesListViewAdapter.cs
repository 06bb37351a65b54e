/*
 * Binds a list of planned technician revisions to list rows and opens a chosen revision's detail
 * screen. GetView reuses row views through a ViewHolder and works out each revision's status from
 * its closed flags and progress. It caches that status, along with systems, zones, clients and
 * equipment totals, in dictionaries, then fills texts, colors and icons. Tapping a row's enter
 * icon may first ask in a dialog whether automatic activity tracking should be on, and then starts
 * DetalleRevision through EntrarARevision. Callers refresh rows with ActualizarLista, but
 * recomputed states only appear after LimpiarDiccionarios or ActualiarFilasEstado.
 * ExpandAdapterFiltros is a grouped adapter whose child rows each host a ListView fed by a new
 * RevisionesListViewAdapter.
 */
using Android.App;
using Android.Content;
using Android.Graphics;
using Android.Views;
using Android.Widget;
using Entidades;
using System;
using System.Collections.Generic;
using Android.Views.InputMethods;
using Datos;
using Android.Text;
using Android.Util;
using Android.Content.PM;
using System.Collections;
using Negocio;
using System.Linq;
using System.Data;
using static Negocio.Global;
using BaseNegocio;


namespace aaaaaaaaaaaaaa
{

    /// <summary>
    /// Row adapter for planned revisions. The status, equipment and client caches belong to the
    /// instance and last as long as it does. The systems and zones caches are static, so every
    /// instance shares them, keyed by revision code.
    /// </summary>
    public class RevisionesListViewAdapter : BaseAdapter
    {
        internal Context _context;
        /// <summary>
        /// Inflater taken from the constructor's context; both the normal path of GetView and its
        /// error path inflate lyRevision with it.
        /// </summary>
        private LayoutInflater li;

        private readonly Activity _activity;
        private List<RevisionPlanificadaTecnico> _listRevisiones;
        /// <summary>
        /// Set from the parent on each GetView call, so it stays null until the first row is drawn;
        /// ActualizarLista checks for that before using it.
        /// </summary>
        private ListView oListView;
        private Color[] colors = new Color[] { Color.Aqua, Color.AntiqueWhite };
        public Dictionary<int, int> oDicEventosRevisiones = new Dictionary<int, int>();
        /// <summary>
        /// Status cache keyed by revision IdObjeto, decoded in GetView as 0 for neither closed
        /// flag, 1 for PreCerrado, 2 for Cerrado and 3 for in progress. Once an id is in it,
        /// GetView stops recomputing that revision's status.
        /// </summary>
        private Dictionary<int, int> dicEstadoRevision = new Dictionary<int, int>();
        /// <summary>
        /// Equipment totals keyed by IdObjeto, filled by callers through CantEquiposRevisiones;
        /// GetView overrides TotalEquipos only for ids present here.
        /// </summary>
        private Dictionary<int, int> dicCantEquiposRevisiones = new Dictionary<int, int>();
        private ZonaDetalleRevisionNE oZonaDetalle = new ZonaDetalleRevisionNE();
        private RevisionPlanificadaTecnicoNE oRevisionPlanificadaNE = new RevisionPlanificadaTecnicoNE();
        /// <summary>
        /// Static caches keyed by revision Codigo, holding the text shown for systems and zones; an
        /// entry is loaded from the data layer once and then reused by every adapter instance.
        /// </summary>
        public static Dictionary<string, string> oDicZonasRevision = new Dictionary<string, string>();
        public static Dictionary<string, string> oDicSistemasRevision = new Dictionary<string, string>();

        /// <summary>
        /// Client cache keyed by the centre's IdObjCliente, so each client is fetched once per
        /// adapter.
        /// </summary>
        private Dictionary<string, Cliente> oDicClientes = new Dictionary<string, Cliente>();
        private ConfigNE oConfigNE = new ConfigNE();
        private ConfigApp oConfig;

        /// <summary>
        /// Re-entry guard for the enter icon's click handler, so a second tap while the first is
        /// still being handled is ignored.
        /// </summary>
        private bool click = false;
        
        /// <summary>
        /// Holds a row's child views, found once when the row is inflated and kept in the row's Tag
        /// so recycled rows skip FindViewById. It derives from Java.Lang.Object because View.Tag
        /// takes a Java object.
        /// </summary>
        private class ViewHolder : Java.Lang.Object
        {
            private readonly RevisionesListViewAdapter outerInstance;
            internal ImageView imgEntrarRevision;
            internal TextView txtCodigoRevision;
            internal TextView txtCliente;
            internal TextView txtCentro;
            internal TextView txtPeriodicidad;
            internal TextView txtFechaPrevista;
            internal TextView txtSistemas;
            internal TextView txtZonas;
            internal TextView txtTotalEquipos;
            internal TextView txtTotalEquiposRevisados;
            internal TextView txtDireccionCentro;
            internal ImageView imgEstadoTaller;
            internal TextView txtReferenciaExterna;
            internal TextView txtPedidoCliente;

            public ViewHolder(RevisionesListViewAdapter outerInstance)
            {
                this.outerInstance = outerInstance;
            }
        }
        /// <summary>
        /// Zone-detail status rows loaded in the constructor and again by ActualiarFilasEstado;
        /// GetView passes them to GetCantidadEstadoZonaRevision to count changes per revision
        /// without a new query.
        /// </summary>
        IEnumerable<DataRow> filasZonaDetalleRevision;
        PlanificacionTrabajoTecnicoNE oPlanificarTrabajosNE = new PlanificacionTrabajoTecnicoNE();

        /// <summary>
        /// Revision table loaded in the constructor; GetView writes the computed EstadoAvance into
        /// the row found by IdObjeto, and Rows.Find works only when this table has a primary key.
        /// </summary>
        private DataTable oDtRevisiones;
        private ClienteNE oClienteNE = new ClienteNE();

        /// <summary>
        /// When true, GetView skips the equipment check that can override computed progress, just
        /// as it does while DataProvider reports a sync.
        /// </summary>
        private bool _sincronizando_automatica = false;

        /// <summary>
        /// Exceptions from the base disposal are swallowed, so disposing the adapter does not
        /// throw.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            try
            {
                base.Dispose(disposing);
            }
            catch (Exception ex)
            {
                //EXCEPCION CAPTURADA PARA EVITAR QUE SALTE EL ERROR POR DISPOSED OBJECT AL QUITAR EL BASE.DISPOSE
            }
        }

        public bool SincronizandoAutomatica
        {
            get { return _sincronizando_automatica; }
            set { _sincronizando_automatica = value; }
        }

        private NAVISION_MasterMind_Config oMasterMindConfig;
        private SAP_Config oSAPConfig;

        /// <summary>
        /// Loads configuration, the zone status rows and the revision table, gets the layout
        /// inflater and reads the two integration configurations. Whether oMasterMindConfig and
        /// oSAPConfig are present later decides the code label and the customer-order row. Any
        /// exception is swallowed, so fields set after the failing step stay null.
        /// </summary>
        public RevisionesListViewAdapter(Context context, Activity activity, List<RevisionPlanificadaTecnico> items)
        {
            try
            {
                // oConfig is read in GetView's date block; if it is null there, the resulting
                // exception sends that block to its plain-date fallback.
                oConfig = oConfigNE.Get();

                _context = context;
                _activity = activity;
                this._listRevisiones = items;
                filasZonaDetalleRevision = oZonaDetalle.GetRegistrosEstado();
                oDtRevisiones = oRevisionPlanificadaNE.GetDataTable();

                li = (LayoutInflater)context.GetSystemService(Context.LayoutInflaterService);

                NAVISION_MasterMind_ConfigNE nav_config_ne = new NAVISION_MasterMind_ConfigNE();
                oMasterMindConfig = nav_config_ne.Get();

                SAP_ConfigNE sap_config_ne = new SAP_ConfigNE();
                oSAPConfig = sap_config_ne.Get();

            }
            catch (Exception ex)
            {
            }
        }

        /// <summary>
        /// Builds or reuses the row for a position and fills it. For a null item it returns
        /// convertView unchanged. On any exception it returns the current view, or a freshly
        /// inflated unbound layout when there is none.
        /// </summary>
        public override View GetView(
            int position, View convertView, ViewGroup parent)
        {
            // reuse views
            ViewHolder holder;
            try
            {
                // The parent is cast to ListView and kept for ActualizarLista, so this adapter
                // expects to be attached to a ListView.
                oListView = (ListView)parent;
                holder = null;
                RevisionPlanificadaTecnico oRevisionPlanificada = (RevisionPlanificadaTecnico)GetItem(position);

                if (oRevisionPlanificada != null)
                {
                    // Only a newly inflated row looks up its child views and wires the click
                    // handler; a recycled row gets its holder back from Tag, so the handler is
                    // attached once per row view.
                    if (convertView == null)
                    {
                        convertView = li.Inflate(Resource.Layout.lyRevision, null);

                        holder = new ViewHolder(this);
                        holder.txtCodigoRevision = (TextView)convertView.FindViewById(Resource.Id.txtCodigoRevision);
                        holder.txtFechaPrevista = (TextView)convertView.FindViewById(Resource.Id.txtFechaPrevista);
                        holder.txtCliente = (TextView)convertView.FindViewById(Resource.Id.txtCliente);
                        holder.txtCentro = (TextView)convertView.FindViewById(Resource.Id.txtCentro);
                        holder.txtPeriodicidad = (TextView)convertView.FindViewById(Resource.Id.txtPeriodicidad);
                        holder.imgEntrarRevision = (ImageView)convertView.FindViewById(Resource.Id.imgEntrarRevision);
                        holder.txtSistemas = (TextView)convertView.FindViewById(Resource.Id.txtSistemas);
                        holder.txtZonas = (TextView)convertView.FindViewById(Resource.Id.txtZonas);
                        holder.txtTotalEquipos = (TextView)convertView.FindViewById(Resource.Id.txtTotalEquipos);
                        holder.txtTotalEquiposRevisados = (TextView)convertView.FindViewById(Resource.Id.txtTotalEquiposRevisados);
                        holder.txtDireccionCentro = (TextView)convertView.FindViewById(Resource.Id.txtDireccionCentro);
                        holder.imgEstadoTaller = (ImageView) convertView.FindViewById(Resource.Id.imgEstadoTaller);
                        holder.txtReferenciaExterna = (TextView)convertView.FindViewById(Resource.Id.txtReferenciaExterna);
                        holder.txtPedidoCliente = (TextView)convertView.FindViewById(Resource.Id.txtPedidoCliente);

                        //Evitar que se active el listview y solo responda a los botones de la revision
                        holder.imgEntrarRevision.Focusable = false;
                        holder.imgEntrarRevision.FocusableInTouchMode = false;
                        holder.imgEntrarRevision.Clickable = true;

                        if (holder.imgEntrarRevision != null)
                        {
                            holder.imgEntrarRevision.Tag = oRevisionPlanificada;
                            holder.imgEntrarRevision.Touch += Global.TouchIconHighLight;
                            if (!holder.imgEntrarRevision.HasOnClickListeners)
                            {
                                // The handler reads the revision from the icon's Tag at tap time
                                // instead of capturing it, because GetView re-tags the icon on
                                // every bind; a recycled row therefore opens the revision it
                                // currently shows.
                                holder.imgEntrarRevision.Click += (a, b) =>
                                {
                                    try
                                    {
                                        // The flag is set before any work and cleared both at the
                                        // end and in finally. Because Dialog.Show does not block,
                                        // the flag is cleared as soon as the dialog is shown, not
                                        // when it is answered.
                                        if (!this.click)
                                        {
                                            this.click = true;
                                            
                                            RevisionPlanificadaTecnico oRevisionSeleccionada = (RevisionPlanificadaTecnico)holder.imgEntrarRevision.Tag;
                                            if (oRevisionSeleccionada != null)
                                            {
                                                // When tracking is still to be asked about, the
                                                // revision opens only from one of the dialog's
                                                // buttons; otherwise it opens at once.
                                                if (Global.PreguntarSeguimiento())
                                                {
                                                    Dialog dialogConfirmacion = new TelratorDialog(_activity, (int)TIPO_ORIENTACION.HORIZONTAL);
                                                    dialogConfirmacion.SetTitle("Seguimiento de Actividad");
                                                    dialogConfirmacion.SetCancelable(true);
                                                    dialogConfirmacion.SetContentView(Resource.Layout.dialog_seguimiento_activ);

                                                    TextView txtSeguimActividad = (TextView)dialogConfirmacion.FindViewById(Resource.Id.txtSeguimActividad);
                                                    txtSeguimActividad.Text = "¿Quiere activar el seguimiento de actividad automático?";

                                                    ((Button)dialogConfirmacion.FindViewById(Resource.Id.btnSeguimActividadSI)).Click += (c, g) =>
                                                    {
                                                        try
                                                        {
                                                            // Yes stores 0 under preguntar_seguimiento and 1
                                                            // under seguimiento_automatico, mirrors both in
                                                            // DataProvider and then opens the revision.
                                                            GestorArchivos.GuardarArchivoConfigValor("preguntar_seguimiento", (byte)0);
                                                            DataProvider.PreguntarSeguimiento = false;
                                                            GestorArchivos.GuardarArchivoConfigValor("seguimiento_automatico", (byte)1);
                                                            DataProvider.SeguimientoAutomatico = true;
                                                            dialogConfirmacion.Dismiss();
                                                            EntrarARevision(oRevisionSeleccionada);
                                                        }
                                                        catch (Exception ex)
                                                        {
                                                            Consola.MostrarError(ex.Message, ex.TargetSite.Name.ToString() + " en " + ex.Source.ToString(), "");
                                                        }
                                                    };

                                                    ((Button)dialogConfirmacion.FindViewById(Resource.Id.btnSeguimActividadNO)).Click += (l, m) =>
                                                    {
                                                        try
                                                        {
                                                            // No stores the same 0 under preguntar_seguimiento
                                                            // but 0 for seguimiento_automatico, so the two
                                                            // answers differ only in the tracking value.
                                                            GestorArchivos.GuardarArchivoConfigValor("preguntar_seguimiento", (byte)0);
                                                            DataProvider.PreguntarSeguimiento = false;
                                                            GestorArchivos.GuardarArchivoConfigValor("seguimiento_automatico", (byte)0);
                                                            DataProvider.SeguimientoAutomatico = false;
                                                            dialogConfirmacion.Dismiss();
                                                            EntrarARevision(oRevisionSeleccionada);
                                                        }
                                                        catch (Exception ex)
                                                        {
                                                            Consola.MostrarError(ex.Message, ex.TargetSite.Name.ToString() + " en " + ex.Source.ToString(), "");
                                                        }
                                                        dialogConfirmacion.Dismiss();
                                                    };

                                                    dialogConfirmacion.Show();
                                                }
                                                else
                                                {
                                                    try
                                                    {
                                                        EntrarARevision(oRevisionSeleccionada);
                                                    }
                                                    catch (Exception ex)
                                                    {
                                                        Consola.MostrarError(ex.Message, ex.TargetSite.Name.ToString() + " en " + ex.Source.ToString(), "");
                                                    }
                                                }
                                            }                                            

                                            this.click = false;
                                        }
                                    }
                                    catch (Exception ex)
                                    {
                                        Consola.MostrarMensaje(ex.Message, "Telrator", 0, true, false, false, false);
                                    }
                                    finally
                                    {
                                        this.click = false;
                                    }
                                };
                            }
                        }

                        // Storing the holder in Tag is what lets the else branch recover it when
                        // the row is reused.
                        convertView.Tag = holder;
                    }
                    else
                    {
                        holder = (ViewHolder)convertView.Tag;
                    }

                    #region estado revisión
                    //inicio código
                    
                    if (dicEstadoRevision.ContainsKey(oRevisionPlanificada.IdObjeto))
                    {
                        // A cached status is decoded back onto the revision. 0 clears both closed
                        // flags, 1 sets PreCerrado, 2 sets Cerrado and 3 sets EstadoAvance. Values
                        // 1 to 3 leave the other flags as they are.
                        switch (dicEstadoRevision[oRevisionPlanificada.IdObjeto])
                        {
                            case 0: { oRevisionPlanificada.PreCerrado = 0; oRevisionPlanificada.Cerrado = 0; break; }
                            case 1: { oRevisionPlanificada.PreCerrado = 1; break; }
                            case 2: { oRevisionPlanificada.Cerrado = 1; break; }
                            case 3: { oRevisionPlanificada.EstadoAvance = 1; break; }
                        }
                    }
                    else
                    {
                        // With no cached status, one is computed. Progress is worked out only
                        // while EstadoAvance is 0; a revision already marked in progress starts
                        // from state 3.
                        int estado = 0;
                        if (oRevisionPlanificada.EstadoAvance == 0)
                        {
                            int cantidad_cambios = oZonaDetalle.GetCantidadEstadoZonaRevision(oRevisionPlanificada, filasZonaDetalleRevision);
                            int avance = 0;

                            // Changes normally mean in progress and no changes mean not started.
                            // When no sync is running, the equipment check can flip this: a return
                            // of 2 cancels progress and a return of 1 grants it. Example: 3
                            // changes, no sync and a return of 2 give avance 0 and state 0. 0
                            // changes with a return of 1 give avance 1 and state 3.
                            if (cantidad_cambios > 0)
                            {
                                avance = 1;
                                if (!DataProvider.Sincronizando && !DataProvider.SincronizandoGeneral && !_sincronizando_automatica && Negocio.Global.ExisteEquiposRevisadosRevision(oRevisionPlanificada) == 2)
                                {
                                    avance = 0;
                                }
                            }
                            else
                            {
                                avance = 0;
                                if (!DataProvider.Sincronizando && !DataProvider.SincronizandoGeneral && !_sincronizando_automatica && Negocio.Global.ExisteEquiposRevisadosRevision(oRevisionPlanificada) == 1)
                                {
                                    avance = 1;
                                }
                            }
                            oRevisionPlanificada.EstadoAvance = avance;


                            if (avance == 0)
                            {
                                estado = 0; //avance = 0
                            }
                            if (avance == 1)
                            {
                                estado = 3; //avance = 1
                            }
                            // The computed progress is also written into the in-memory revision
                            // table, so later reads of that row see it.
                            if (oDtRevisiones != null)
                            {
                                DataRow row = oDtRevisiones.Rows.Find(oRevisionPlanificada.IdObjeto);
                                if (row != null)
                                {
                                    row["EstadoAvance"] = oRevisionPlanificada.EstadoAvance;
                                }
                            }

                        }
                        else
                        {
                            estado = 3;
                        }
                        // Closed flags outrank progress, and Cerrado outranks PreCerrado because
                        // it is applied last; a revision with both set is cached as 2. Removing
                        // before Add keeps Add from throwing on an existing key.
                        dicEstadoRevision.Remove(oRevisionPlanificada.IdObjeto);
                        if (oRevisionPlanificada.PreCerrado == 1)
                        {
                            estado = 1;
                        }
                        if (oRevisionPlanificada.Cerrado == 1)
                        {
                            estado = 2;
                        }
                        dicEstadoRevision.Add(oRevisionPlanificada.IdObjeto, estado);
                    }
                    
                    //fin código
                    #endregion

                    #region Sistemas y zonas
                    if (!oDicSistemasRevision.ContainsKey(oRevisionPlanificada.Codigo))
                    {
                        // Systems and zones text is fetched once per revision code and afterwards
                        // served from the static caches.
                        oRevisionPlanificada.Sistemas = oRevisionPlanificadaNE.GetSistemasRevision(oRevisionPlanificada);
                        oDicSistemasRevision.Add(oRevisionPlanificada.Codigo, oRevisionPlanificada.Sistemas);
                    }
                    else
                    {
                        oRevisionPlanificada.Sistemas = oDicSistemasRevision[oRevisionPlanificada.Codigo];
                    }

                    if (!oDicZonasRevision.ContainsKey(oRevisionPlanificada.Codigo))
                    {
                        oRevisionPlanificada.Zonas = oRevisionPlanificadaNE.GetZonasRevision(oRevisionPlanificada);
                        oDicZonasRevision.Add(oRevisionPlanificada.Codigo, oRevisionPlanificada.Zonas);
                    }
                    else
                    {
                        oRevisionPlanificada.Zonas = oDicZonasRevision[oRevisionPlanificada.Codigo];
                    }

                    // TotalEquipos is replaced only when a caller supplied a total for this id;
                    // otherwise the revision keeps the value it already has.
                    if (dicCantEquiposRevisiones.ContainsKey(oRevisionPlanificada.IdObjeto))
                    {
                        int total = dicCantEquiposRevisiones[oRevisionPlanificada.IdObjeto];
                        oRevisionPlanificada.TotalEquipos = total;
                    }
                    #endregion

                    LinearLayout empty_view = (LinearLayout)convertView.FindViewById(Resource.Id.empty_view1);



                    // The background follows the flags in order. PreCerrado gives amber, and
                    // Cerrado then overrides it with green. When neither is set, it uses dark blue
                    // if the revision is in progress or has a real start date, and dark amber
                    // otherwise. A FechaRealInicio of DateTime.MinValue counts as no start date.
                    if (empty_view != null)
                    {
                        if (oRevisionPlanificada.PreCerrado == 1)
                        {
                            empty_view.SetBackgroundDrawable(_activity.Resources.GetDrawable(Resource.Color.dark_amber400));
                        }

                        if (oRevisionPlanificada.Cerrado == 1)
                        {
                            empty_view.SetBackgroundDrawable(_activity.Resources.GetDrawable(Resource.Color.dark_green400));
                        }

                        if (oRevisionPlanificada.Cerrado == 0 && oRevisionPlanificada.PreCerrado == 0)
                        {
                            if (oRevisionPlanificada.EstadoAvance == 1 || oRevisionPlanificada.FechaRealInicio != DateTime.MinValue)
                            {
                                empty_view.SetBackgroundDrawable(_activity.Resources.GetDrawable(Resource.Color.dark_blue_900));
                            }
                            else
                            {
                                empty_view.SetBackgroundDrawable(_activity.Resources.GetDrawable(Resource.Color.dark_amber900));
                            }
                        }
                    }


                    holder.imgEntrarRevision.Tag = oRevisionPlanificada;

                    ImageView btnEntrarRevision = holder.imgEntrarRevision;
                    if (btnEntrarRevision != null)
                    {
                        btnEntrarRevision.Tag = oRevisionPlanificada;
                    }
                    // An OrdenSAP that is empty or "0" shows only the code. Any other value, null
                    // included, adds two line breaks and a labelled order number, and the label
                    // depends on whether oMasterMindConfig was loaded.
                    if (oRevisionPlanificada.OrdenSAP == "" || oRevisionPlanificada.OrdenSAP == "0")
                    {
                        holder.txtCodigoRevision.Text = oRevisionPlanificada.Codigo;
                    }
                    else
                    {
                        if (oMasterMindConfig == null)
                        { 
                            holder.txtCodigoRevision.Text = oRevisionPlanificada.Codigo + Environment.NewLine + Environment.NewLine + "O. SAP: " + oRevisionPlanificada.OrdenSAP;
                        }
                        else
                        {
                            holder.txtCodigoRevision.Text = oRevisionPlanificada.Codigo + Environment.NewLine + Environment.NewLine + "Job MasterMind: " + oRevisionPlanificada.OrdenSAP;
                        }
                        
                    }

                    //Pedido de Cliente
                    if (oSAPConfig != null)
                    {
                        // The customer-order row shows only when oSAPConfig was loaded, and its
                        // text is reset first so a recycled row does not keep the previous
                        // revision's order. The cast expects the text's parent to be a
                        // LinearLayout.
                        holder.txtPedidoCliente.Text = "";
                        ((LinearLayout)holder.txtPedidoCliente.Parent).Visibility = ViewStates.Visible;
                        if (!string.IsNullOrEmpty(oRevisionPlanificada.PedidoCliente))
                        {
                            holder.txtPedidoCliente.Text += oRevisionPlanificada.PedidoCliente;
                        }
                    }
                    else
                    {
                        ((LinearLayout)holder.txtPedidoCliente.Parent).Visibility = ViewStates.Gone;
                    }

                    //Cliente
                    if (!oDicClientes.ContainsKey(oRevisionPlanificada.Centro.IdObjCliente))
                    {
                        // Clients are fetched once per IdObjCliente; afterwards the line below
                        // reads them from oDicClientes.
                        var oCliente = oClienteNE.GetByID(oRevisionPlanificada.Centro.IdObjCliente);
                        oDicClientes.Add(oRevisionPlanificada.Centro.IdObjCliente, oCliente);
                    }
                    oRevisionPlanificada.Centro.Cliente = oDicClientes[oRevisionPlanificada.Centro.IdObjCliente];
                    //Fin Cliente
                    holder.txtCliente.Text = oRevisionPlanificada.Centro.Cliente.IdObjeto + " - " + oRevisionPlanificada.Centro.Cliente.RazonSocial;
                    var direccion_completa = CentroNE.GetDireccionCompleta(oRevisionPlanificada.Centro);
                    holder.txtCentro.Text = oRevisionPlanificada.Centro.Codigo + " - " + oRevisionPlanificada.Centro.Descripcion;
                    holder.txtDireccionCentro.Text = direccion_completa;

                    //Referencia Externa
                    holder.txtReferenciaExterna.Text = "";
                    // The text was cleared just above, so a revision without an external reference
                    // shows empty text even on a recycled row.
                    if (!string.IsNullOrEmpty(oRevisionPlanificada.ReferenciaExterna))
                    {
                        holder.txtReferenciaExterna.Text = oRevisionPlanificada.ReferenciaExterna;
                    }
                    //Fin Referencia Externa

                    //Mostramos si la revisión es de taller o no
                    byte requiere_taller = oRevisionPlanificada.RequiereTaller;
                    string requiere_taller_text = "";
                    // A RequiereTaller of 1 appends a workshop suffix to the periodicity text and
                    // shows the workshop icon. The icon is tinted white with Multiply when
                    // PreCerrado is 1 and dark gray otherwise. Any other value hides the icon.
                    if (requiere_taller == 1)
                    {
                        requiere_taller_text = " - EN TALLER";
                        if (holder.imgEstadoTaller != null)
                        {
                            holder.imgEstadoTaller.Visibility = ViewStates.Visible;
                            if (oRevisionPlanificada.PreCerrado == 1)
                            {
                                holder.imgEstadoTaller.Visibility = ViewStates.Visible;
                                holder.imgEstadoTaller.SetColorFilter(Color.White, PorterDuff.Mode.Multiply);
                            }
                            else
                            {
                                holder.imgEstadoTaller.Visibility = ViewStates.Visible;
                                holder.imgEstadoTaller.SetColorFilter(Color.DarkGray, PorterDuff.Mode.Multiply);
                            }
                            
                        }
                    }
                    else
                    {
                        if (holder.imgEstadoTaller != null)
                        {
                            holder.imgEstadoTaller.Visibility = ViewStates.Gone;
                        }
                    }
                    
                    holder.txtPeriodicidad.Text = oRevisionPlanificada.Periodicidad.Descripcion + requiere_taller_text;
                    holder.txtSistemas.Text = oRevisionPlanificada.Sistemas;
                    holder.txtZonas.Text = oRevisionPlanificada.Zonas;
                    holder.txtTotalEquipos.Text = oRevisionPlanificada.TotalEquipos.ToString();
                    holder.txtTotalEquiposRevisados.Text = oRevisionPlanificada.TotalEquiposRevisados.ToString();

                    // Visible values of 0 and 2 hide the row. Other values show it again, so a
                    // recycled view that was hidden is shown for the next item.
                    // This line also assumes empty_view was found.
                    if (oRevisionPlanificada.Visible == 0 || oRevisionPlanificada.Visible == 2)
                    {
                        empty_view.Visibility = ViewStates.Gone;
                        convertView.Visibility = ViewStates.Gone;
                    }
                    else
                    {
                        if (empty_view != null)
                        {
                            empty_view.Visibility = ViewStates.Visible;
                        }
                        convertView.Visibility = ViewStates.Visible;
                    }

                    // The date text is built in its own try, so a failure only affects the date
                    // line. The quoted slashes in the format keep '/' literal instead of the
                    // culture's date separator.
                    try
                    {
                        //planificado
                        string fechaPrev = String.Format("{0:dd'/'MM'/'yyyy}", oRevisionPlanificada.FechaPrevista);

                        string fproximareal = oRevisionPlanificada.FechaPlanificada.ToDateTimeString();

                        holder.txtFechaPrevista.Text = fechaPrev + " - " + fproximareal;

                        // When the configuration requires technician work planning, the whole date
                        // text is replaced by the string GetMinMaxFechaPlan returns for this
                        // revision code.
                        if (oConfig.RequierePlanificacionTrabajoTecnico == 1) { 
                        string fechaMinimaRevision = oPlanificarTrabajosNE.GetMinMaxFechaPlan(oRevisionPlanificada.Codigo, 100);
                        holder.txtFechaPrevista.Text = fechaMinimaRevision;
                        }
                        
                    }
                    catch (Exception ex)
                    {
                        // The fallback shows only FechaPrevista as a short date, after converting
                        // it to UTC.
                        holder.txtFechaPrevista.Text = oRevisionPlanificada.FechaPrevista.ToUniversalTime().ToShortDateString2();
                    }
                }
                return convertView;
            }
            catch (Exception ex)
            {
                if(convertView != null)
                {
                    return convertView;
                } else
                {
                    convertView = li.Inflate(Resource.Layout.lyRevision, null);
                    return convertView;
                }
            }
        }

        /// <summary>
        /// The id is the item's index as found by IndexOf, which equals position for a list of
        /// distinct items. For an empty list GetItem gives null and IndexOf gives -1. If the same
        /// object appears twice, both positions get the first index.
        /// </summary>
        public override long GetItemId(int position)
        {
            RevisionPlanificadaTecnico item = null;

            item = (RevisionPlanificadaTecnico)GetItem(position);

            return _listRevisiones.IndexOf(item);
        }

        public override int Count
        {
            get { return _listRevisiones.Count; }
        }

        /// <summary>
        /// Returns null for an empty list and, through the catch, for a position out of range;
        /// GetView handles that null by binding nothing.
        /// </summary>
        public override Java.Lang.Object GetItem(int position)
        {
            try
            {
                if (_listRevisiones.Count > 0)
                {
                    return _listRevisiones[position];
                }
                return null;
            }
            catch (Exception ex)
            {
                return null;
            }
        }

        /// <summary>
        /// Shows a fixed message; its signature matches EventHandler so it can be attached to a
        /// click event.
        /// </summary>
        void AbrirRevision(object sender, EventArgs eventArgs)
        {
            Consola.MostrarMensaje("Abrimos la revision", "Telrator");
        }
        
        /// <summary>
        /// NotifyDataSetChanged makes the list call GetView again. Revisions already in
        /// dicEstadoRevision keep their cached status, so new states only show after
        /// LimpiarDiccionarios has run.
        /// </summary>
        public void ActualizarLista()
        {
            try
            {
                this.NotifyDataSetChanged();

                if (this.oListView == null)
                {
                    Consola.WriteLine("La lista es nula");
                }
                else
                {
                    try
                    {
                        this.oListView.RefreshDrawableState();
                    }
                    catch (Exception ex)
                    {
                        //EXCEPCION CAPTURADA PARA EVITAR QUE SALTE EL ERROR POR DISPOSED OBJECT AL QUITAR EL BASE.DISPOSE
                    }
                }

                // Invalidate requests a redraw whenever a list has been bound, even if
                // RefreshDrawableState failed.
                if (this.oListView != null)
                {
                    this.oListView.Invalidate();
                }
            }
            catch (Exception ex)
            {
                Consola.WriteLine("Error actualizacion lista " + ex.Message);
            }
        }


        public List<RevisionPlanificadaTecnico> ListaRevisiones
        {
            get { return _listRevisiones; }
            set { _listRevisiones = value; }
        }

        /// <summary>
        /// Replacing or editing these dictionaries from outside changes what GetView shows on the
        /// next bind; both are keyed by revision IdObjeto.
        /// </summary>
        public Dictionary<int, int> EstadosRevisiones
        {
            get { return dicEstadoRevision; }
            set { dicEstadoRevision = value; }
        }
        public Dictionary<int, int> CantEquiposRevisiones
        {
            get { return dicCantEquiposRevisiones; }
            set { dicCantEquiposRevisiones = value; }
        }

        /// <summary>
        /// Reloads the zone status rows through a new data object, so the next uncached status
        /// computation counts current changes. Revisions already in dicEstadoRevision are
        /// unaffected, and errors are only logged.
        /// </summary>
        public void ActualiarFilasEstado()
        {
            try
            {
                oZonaDetalle = new ZonaDetalleRevisionNE();
                filasZonaDetalleRevision = oZonaDetalle.GetRegistrosEstado();
            }
            catch (Exception ex)
            {
                Datos.Consola.WriteLine("Error al actualizar Registros Estado");
            }

        }

        /// <summary>
        /// Clears the status and equipment caches, so the next GetView recomputes every status and
        /// stops overriding totals; the static systems and zones caches and the client cache are
        /// kept.
        /// </summary>
        public void LimpiarDiccionarios()
        {
            try
            {
                dicEstadoRevision.Clear();

                dicCantEquiposRevisiones.Clear();
            }
            catch (Exception ex)
            {
            }
        }

        /// <summary>
        /// Records activity for the revision code through ControlActividad, then starts
        /// DetalleRevision with the revision's id and code and Recargada set to "0". ClearTop with
        /// SingleTop reuses an existing DetalleRevision in the task and clears the activities above
        /// it. Request code 1000 routes the result to the hosting activity's OnActivityResult.
        /// Exceptions go back to the click handler, which reports them.
        /// </summary>
        private void EntrarARevision(RevisionPlanificadaTecnico pRevisionPlanificada)
        {
            try
            {    
                ControlActividad.RegistrarTrabajandoAutomatico(_activity, pRevisionPlanificada.Codigo);
                                    
                Intent intent = new Intent(this._activity.BaseContext, typeof(DetalleRevision));
                intent.PutExtra("IdRevision", pRevisionPlanificada.IdObjeto);
                intent.PutExtra("CodigoRevision", pRevisionPlanificada.Codigo);
                intent.PutExtra("Recargada", "0");
                intent.AddFlags(ActivityFlags.SingleTop);
                intent.AddFlags(ActivityFlags.BroughtToFront);
                intent.AddFlags(ActivityFlags.ClearTop);

                this._activity.StartActivityForResult(intent, 1000);
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }
        
    }

    /// <summary>
    /// Expandable adapter whose groups are the keys of the given dictionary and whose children are
    /// the strings stored under each key.
    /// </summary>
    internal class ExpandAdapterFiltros : BaseExpandableListAdapter
    {
        private Dictionary<string, List<string>> _dictGroup;
        private List<string> _lstGroupID;
        private Activity _activity;
        private List<RevisionPlanificadaTecnico> _listRevisiones;

        public ExpandAdapterFiltros(Activity activity, Dictionary<string, List<string>> dictGroup, List<RevisionPlanificadaTecnico> items)
        {
            _dictGroup = dictGroup;
            _activity = activity;
            // Keys are copied once, in the dictionary's enumeration order at construction, and
            // group positions map through this copy.
            _lstGroupID = dictGroup.Keys.ToList<string>();
            this._listRevisiones = items;
        }

        public override Java.Lang.Object GetChild(int groupPosition, int childPosition)
        {
            return _dictGroup[_lstGroupID[groupPosition]][childPosition];
        }

        public override long GetChildId(int groupPosition, int childPosition)
        {
            return childPosition;
        }

        public override int GetChildrenCount(int groupPosition)
        {
            return _dictGroup[_lstGroupID[groupPosition]].Count;
        }

        /// <summary>
        /// Each child row hosts a ListView and gets a new RevisionesListViewAdapter over the whole
        /// revision list given to this constructor. A new adapter is created on every call, and
        /// each one loads configuration and data in its own constructor.
        /// </summary>
        public override View GetChildView(int groupPosition, int childPosition, bool isLastChild, View convertView, ViewGroup parent)
        {
            string strChild = _dictGroup[_lstGroupID[groupPosition]][childPosition];

            if (convertView == null)
            {
                convertView = _activity.LayoutInflater.Inflate(Resource.Layout.ExpListgvRevisiones, null);
            }

            ListView lvRevisiones = (ListView)convertView.FindViewById(Resource.Id.ExplvRevisiones);

            RevisionesListViewAdapter adapter = new RevisionesListViewAdapter(this._activity, this._activity, this._listRevisiones);
            lvRevisiones.Adapter = adapter;

            return convertView;
        }

        public override Java.Lang.Object GetGroup(int groupPosition)
        {
            return _lstGroupID[groupPosition];
        }

        public override long GetGroupId(int groupPosition)
        {
            return groupPosition;
        }

        public override View GetGroupView(int groupPosition, bool isExpanded, View convertView, ViewGroup parent)
        {
            string strGroup = _lstGroupID[groupPosition];

            if (convertView == null)
            {
                convertView = _activity.LayoutInflater.Inflate(Resource.Layout.ExptvGroupID, null);
            }

            return convertView;
        }

        public override bool IsChildSelectable(int groupPosition, int childPosition)
        {
            return true;
        }

        public override int GroupCount
        {
            get { return _dictGroup.Count; }
        }

        /// <summary>
        /// Group ids are group positions and child ids are child positions.
        /// </summary>
        public override bool HasStableIds
        {
            get { return true; }
        }

    }
}
