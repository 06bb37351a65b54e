/*
 * Drives the screen that lists a technician's planned revisions. It also offers a filter dialog, a
 * centre search dialog and a long-press route into a single revision. OnCreate loads the
 * revisions, takes the starting date range from them, wires every button and builds the list. The
 * filter dialog writes its choices straight into static fields (state, date type, date range,
 * centres), and SincronizarListadoRevisiones reads those fields when it filters the list again; a
 * static one-slot semaphore lets only one such run happen at a time. Long-running work takes a
 * cancellation token from IniciarTarea, which first cancels the token issued before it.
 */
using Android.Content;
//No borreis estos dos "using" o no os compilara la aplicación
using Android.Content.PM;
using Android.Locations;
using Android.OS;
using Android.Provider;
using Android.Widget;
using Entidades;
using Negocio;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using FlatUI;
using Android.Views;
using Plugin.Media;
using System.Threading.Tasks;
using Android.Views.InputMethods;
using Android.Runtime;
using Datos;
using Android.Graphics;
using System.Data;
using Newtonsoft.Json;
using Plugin.Media.Abstractions;
using Xamarin.Essentials;

namespace aaaaaaaaaaaaaa
{
    public partial class Revisiones : Android.App.Activity, ILocationListener
    {

        /// <summary>
        /// Locks rotation, shows a progress bar and waits for the global sync slot. It then runs a
        /// task under a fresh token and, in its continuation, undoes each of those steps on the UI
        /// thread before closing the activity.
        /// </summary>
        public async void RegistrarReservaEquiposAlmacen(int IdCentro, int IdAlmacen, int IdTipoEquipamiento, IList<string> pListIds)
        {
            try
            {
                Global.FijarRotacion(this);

                // A maximum of 0 is passed, so no count of items is shown.
                CrearProgressBar("Telrator", "Registrando reserva de equipos. Por favor espere...", 0);
                // Waits for the global sync task before doing anything. The continuation below
                // calls Global.FinalizarTareaSincronizacion, so along this path the two calls come
                // in pairs.
                await Global.EsperarTareaSincronizacion();
                // IniciarTarea cancels the previous token and sets tokenTask, which both StartNew
                // and ContinueWith below receive. If that token is cancelled before the
                // continuation runs, the continuation does not run, and its cleanup does not
                // happen on that path.
                IniciarTarea();
                await Task.Factory.StartNew(() =>
                {

                }, tokenTask).ContinueWith(task2 =>
                {
                    // ContinueWith runs on a pool thread, but the progress bar, rotation and
                    // Finish need the UI thread.
                    RunOnUiThread(() =>
                    {
                        FinalizarProgressBar();
                        Global.FinalizarTareaSincronizacion();
                        Global.QuitarFijacionRotacion(this);
                        // Finish comes last, after the progress bar is closed and rotation is
                        // unlocked.
                        Finish();
                    });
                }, tokenTask);

            }
            catch (System.Exception)
            {
            }
        }

        /*Arrancar buscador para el filtro*/
        public void BuscarCentro(object sender, EventArgs e)
        {
                // dialogBuscar stays set while a search dialog is open, so a second press does
                // nothing. The Cancel button and a selection both set it back to null.
                if (dialogBuscar == null)
                {
                    // Rotation stays locked while the dialog is up; both ways of closing it unlock
                    // it again.
                    Global.FijarRotacion(this);
                    dialogBuscar = new TelratorDialogCustom(this);
                    dialogBuscar.SetTitle("Buscar Centro");
                    dialogBuscar.SetCancelable(false);
                    dialogBuscar.SetContentView(Resource.Layout.wdiagbuscarel);

                    TextView descripcion = (global::Android.Widget.TextView)dialogBuscar.FindViewById(Resource.Id.textView1);
                    descripcion.Text = "Introduzca descripcion:";
                    descripcion.Visibility = ViewStates.Visible;

                    AutoCompleteTextView autotextView = (global::Android.Widget.AutoCompleteTextView)dialogBuscar.FindViewById(Resource.Id.autoCompleteTextView1);
                    Android.Widget.ProgressBar pb = (global::Android.Widget.ProgressBar)dialogBuscar.FindViewById(Resource.Id.pbbusq);

                    // Searches the Centro rows by descripcion, only among those matching
                    // esInventarioSustitucion=1, sorted ascending by descripcion.
                    SearchAdapter sa = new SearchAdapter(this, autotextView, "descripcion", "Centro", 30, " esInventarioSustitucion=1 ", "descripcion", "ASC", "", "");
                    sa.LoadingIndicator = pb;
                    // A chosen row goes to ManejadorSelectItem, which fills the combo and closes
                    // this dialog.
                    sa.SelectItemEvent += ManejadorSelectItem;

                    Button btnCancelar = (global::Android.Widget.Button)dialogBuscar.FindViewById(Resource.Id.btncancelar);
                    // Cancel path: closes the dialog, clears the field so the button works again,
                    // and unlocks rotation.
                    btnCancelar.Click += (se, ev) =>
                    {
                        dialogBuscar.Dismiss();
                        dialogBuscar = null;
                        Global.QuitarFijacionRotacion(this);
                    };

                    dialogBuscar.Show();
                }
            
        }

        // Buscador , seleccionar centro, manejo del evento
        private void ManejadorSelectItem(object sen, SelectItemEventArgs ev)
        {
            try
            {
                DataRow item = ev.Parameter;

                // Field<int> throws when IdObjeto is DBNull, and the catch above handles it.
                String idseleccionado = item.Field<int>("IdObjeto").ToString();
                oCentro = oCentroNE.GetByID(idseleccionado);
                // The combo is filled with GetInventariosSustitucion, so the centre just picked
                // can be found in it by IdObjeto.
                List<Centro> centros = oCentroNE.GetInventariosSustitucion();

                Global.CargarComboListaItems<Centro>("Centro", cmbCentro, centros, "Descripcion", false, true, Resource.Layout.spinner_item_tipo_equipamiento);
                // Selects the entry whose IdObjeto matches the chosen row, comparing it as text.
                UIHelper.SeleccionarItemCombo<Centro>(cmbCentro, item.Field<int>("IdObjeto").ToString(),centros,"IdObjeto",1);


                dialogBuscar.Dismiss(); 
                dialogBuscar = null;
                Global.QuitarFijacionRotacion(this);


            }
            catch (System.Exception)
            {
            }
        }
        public override void OnRequestPermissionsResult(int requestCode, string[] permissions, [GeneratedEnum] Permission[] grantResults)
        {
            if (requestCode == REQUEST_CAMERA && grantResults.Length == 1)//CAMERA
            {
            }
        }



        /// <summary>
        /// Business-layer helpers owned by this activity instance; the ones marked static further
        /// down are shared by every instance.
        /// </summary>
        ZonaNE oZonaNE = new ZonaNE();
        CentroNE oCentroNE = new CentroNE();
        ClienteNE oClienteNE = new ClienteNE();
        ProgRevisionEqNE oProgRevisionEqNE = new ProgRevisionEqNE();
        PlanificacionTrabajoTecnicoNE oPlanificarTrabajoTecnicoNE = new PlanificacionTrabajoTecnicoNE();
        NAVISION_MasterMind_ConfigNE oConfigMasterMindNE = new NAVISION_MasterMind_ConfigNE();
        List<String> lstKeys = new List<string>();
        RevisionPlanificadaTecnicoNE oRevisionPlanificadaNE = new RevisionPlanificadaTecnicoNE();
        RevisionNE oRevisionNE = new RevisionNE();

        /// <summary>
        /// Static, with one slot: it is shared by every Revisiones instance, so two instances
        /// cannot filter the list at the same time.
        /// </summary>
        static readonly SemaphoreSlim _semaphoreSlimSincronizarListadoRevisiones = new SemaphoreSlim(1, 1);

        static AreaNE oAreaNE = new AreaNE();
        /// <summary>
        /// Static, so after the activity is recreated OnCreate finds the old adapter and only
        /// reassigns the ListView.
        /// </summary>
        static ListView lstRevisiones = null;
        static RevisionesListViewAdapter adapter = null;

        string mensaje_revisiones = "";


        /// <summary>
        /// Row condition passed to GetAll. It becomes "Cerrado &lt;&gt; 1" when the configuration
        /// hides closed revisions, and stays empty otherwise.
        /// </summary>
        string strFiltroRevisiones = "";

        /// <summary>
        /// Static lists that the ManejadorBuscar*Update handlers replace whenever a search returns
        /// a non-empty list.
        /// </summary>
        static List<Cliente> oListClientes = new List<Cliente>();
        static List<Centro> oListCentros = new List<Centro>();
        static List<Area> oListAreas = new List<Area>();

        /// <summary>
        /// Empty text means no client is chosen; ActualizarFiltros relies on that to choose between
        /// "all centres" and "this client's centres".
        /// </summary>
        String idCteSeleccionado = "";
        String idCentroSeleccionado = "";

        List<RevisionPlanificadaTecnico> oListRevisiones = new List<RevisionPlanificadaTecnico>();
        List<Area> oListAreaFiltros = new List<Area>();
        static ZonaDetalleRevisionNE oZonaDetalleRevisionNE = new ZonaDetalleRevisionNE();
        static Android.App.Dialog dialogFiltros = null;

        /// <summary>
        /// Index of the checked child of rgEstado. The filter dialog maps 0 to rbTodos, 1 to
        /// rbPendientes, 2 to rbCerradas, 3 to rbEnviadas, 4 to rbIniciadas and 5 to rbCorrectivo.
        /// </summary>
        static int filtroEstado = 0;
        /// <summary>
        /// Index of the checked child of rgTipoFiltroFecha: 0 is no date filter, 1 is planned
        /// dates. The date buttons are enabled only at 1, which is the starting value.
        /// </summary>
        static int filtroTipoFecha = 1;
        /// <summary>
        /// Centre ids the list is filtered by; null means every centre.
        /// </summary>
        static int[] centros = null;

        /// <summary>
        /// Day/month/year text of the first loaded date range, set in OnCreate.
        /// </summary>
        static String dFechaDesdeAux = null;
        static String dFechaHastaAux = null;

        /// <summary>
        /// fechamin stays empty when no revisions were loaded; the filter dialog then shows the
        /// whole current year.
        /// </summary>
        string fechamin = "";
        string fechamax = "";

        static Boolean primer_acceso = false;

        /// <summary>
        /// Action bar text in the form "[ desde - hasta ]"; it is rebuilt whenever a date changes.
        /// </summary>
        string titulofiltro = "";

        public Revisiones() : base()
        {

        }

        /// <summary>
        /// Event data with a single completado flag for the end of a sync.
        /// </summary>
        public class FinSincronizarArgs : System.EventArgs
        {
            public bool completado { get; set; }

            public FinSincronizarArgs()
            {
            }
        }

        ConfigNE oConfigNE = new ConfigNE();
        List<Centro> oListCentrosFiltros = new List<Centro>();

        Android.Widget.Button btnSincronizar;

        /// <summary>Asks the device for the permissions the screen works with (camera, location, storage).</summary>
        private void DialogActivarPermisos()
        {
            // All three permissions are asked for in one call under the REQUEST_CAMERA code.
            RequestPermissions(new[] { "android.permission.CAMERA", "android.permission.ACCESS_FINE_LOCATION", "android.permission.WRITE_EXTERNAL_STORAGE" }, REQUEST_CAMERA);
        }

        /// <summary>
        /// Delegates to UIHelper; by default the bar shows progress and can be cancelled.
        /// </summary>
        public void CrearProgressBar(string pTitulo, string pMensaje, int pMax, bool pMostrarAvance = true, bool pCancelable = true)
        {
            UIHelper.CrearProgressBar(pTitulo, pMensaje, pMax, pMostrarAvance, pCancelable);
        }

        public void FinalizarProgressBar()
        {
            UIHelper.FinalizarProgressBar();
        }

        /// <summary>Cancels the previous task of this screen and gives tokenTask a new source.</summary>
        public CancellationTokenSource IniciarTarea()
        {
            try
            {
                CancelarTareaPrevia();
                CancellationTokenSource oSource = new CancellationTokenSource();
                tokenTask = oSource.Token;
                // The source is stored under the token's hash code, which is the key
                // CancelarTareaPrevia looks up to cancel it later.
                oDicSource.Add(tokenTask.GetHashCode(), oSource);
                return oSource;
            }
            catch (Exception ex)
            {
                // Returns null when setup fails; tokenTask may already hold the new token at that
                // point.
                return null;
            }
        }
        /// <summary>
        /// Cancels the source behind the current tokenTask and drops it from the dictionary. A
        /// default token has CanBeCanceled false, so the first call ever does nothing.
        /// </summary>
        public void CancelarTareaPrevia()
        {
            try
            {
                if (tokenTask.CanBeCanceled)
                {
                    if (oDicSource.ContainsKey(tokenTask.GetHashCode()))
                    {
                        oDicSource[tokenTask.GetHashCode()].Cancel();
                        oDicSource.Remove(tokenTask.GetHashCode());
                    }
                }
            }
            catch (Exception ex)
            {
            }
        }

        /// <summary>After a sync: shows its message and filters the list again.</summary>
        private void FinIniciarActualizarLista(string mensaje_sincronizacion, string mensaje_privolor, Dictionary<string, int> oEstadosRevisionAnterior, double pPorcSincro, bool todo = false)
        {
            // A privolor message starting with "sincronizacion_ok" in any letter case is dropped.
            // Any other message is appended: "" plus "Error" gives " Error", and Trim makes it
            // "Error".
            if (!string.IsNullOrEmpty(mensaje_privolor) && !mensaje_privolor.ToLower().StartsWith("sincronizacion_ok"))
                mensaje_sincronizacion = (mensaje_sincronizacion + " " + mensaje_privolor).Trim();
            SincronizarListadoRevisiones();
            // A toast appears only when some message remains after the merge.
            if (mensaje_sincronizacion != "")
                Toast.MakeText(this, mensaje_sincronizacion, ToastLength.Long).Show();
        }

        /// <summary>Fills the filter dialog's centre spinner with the centres of client pIdCliente ("0": every client).</summary>
        private void CargarComboCentro(string pIdCliente, Android.App.Dialog pContexto)
        {
            // "0" keeps every centre. Otherwise only centres whose IdObjCliente equals the given
            // id, compared as text, are kept.
            oListCentrosFiltros = oListCentros.FindAll(c => pIdCliente == "0" || c.IdObjCliente == pIdCliente);
            Global.CargarComboListaItems("Todos", (Spinner)pContexto.FindViewById(Resource.Id.spinnerCentroReal), oListCentrosFiltros, "Descripcion");
        }

        /// <summary>Fills the client spinner; choosing a client narrows the centre spinner to its centres.</summary>
        private void CargarComboCliente(Android.App.Dialog pContexto)
        {
            Spinner sCliente = (Spinner)pContexto.FindViewById(Resource.Id.spinnerCliente);
            Global.CargarComboListaItems("Todos", sCliente, oListClientes, "RazonSocial");
            sCliente.ItemSelected += (s, e) =>
            {
                idCteSeleccionado = e.Position > 0 ? oListClientes[e.Position - 1].IdObjeto : "";
                CargarComboCentro(e.Position > 0 ? idCteSeleccionado : "0", pContexto);
            };
        }

        /// <summary>Takes the filter dialog's client and centre into the centres the list is filtered by (null: all).</summary>
        private void ActualizarFiltros()
        {
            int posCentro = ((Spinner)dialogFiltros.FindViewById(Resource.Id.spinnerCentroReal)).SelectedItemPosition;
            // Position 3 gives just the id of oListCentrosFiltros[2]. Position 0 with a client
            // chosen gives the ids of every centre that client has. Position 0 with no client
            // gives null, meaning all centres.
            if (posCentro > 0)
                centros = new int[] { oListCentrosFiltros[posCentro - 1].IdObjeto };
            else
                centros = idCteSeleccionado != "" ? oListCentrosFiltros.ConvertAll(c => c.IdObjeto).ToArray() : null;
        }

        /// <summary>Lists the revisions again with the current filters, one run at a time.</summary>
        private void SincronizarListadoRevisiones()
        {
            // Wait(0) returns false at once if another run holds the slot; that call is then
            // dropped, not queued.
            if (!_semaphoreSlimSincronizarListadoRevisiones.Wait(0))
                return;
            try
            {
                // The adapter is built only once, from the full loaded list; later calls only
                // filter it.
                if (adapter == null)
                    FiltrarRevisionesEnListBox(oListRevisiones);
                // Reads the static filter fields written by the filter dialog and
                // ActualizarFiltros.
                FiltrarListaRevisiones(centros, dFechaDesdeActual, dFechaHastaActual, filtroEstado);
            }
            finally
            {
                // Released in finally, so a throwing filter run cannot keep later runs out.
                _semaphoreSlimSincronizarListadoRevisiones.Release();
            }
        }

        public void ManejadorBuscarClienteUpdate(List<Cliente> pListaClientes)
        {
            try
            {
                // A null or empty search result leaves the previous client list in place.
                if (pListaClientes != null)
                {
                    if (pListaClientes.Count > 0)
                    {
                        oListClientes = pListaClientes;
                    }
                }
            }
            catch (Exception)
            {
            }
        }
        public void ManejadorBuscarCentroUpdate(List<Centro> pListaCentros)
        {
            try
            {
                if (pListaCentros != null)
                {
                    if (pListaCentros.Count > 0)
                    {
                        // Both fields end up pointing at the same list, so the centre filter goes
                        // back to every centre found.
                        oListCentros = pListaCentros;
                        oListCentrosFiltros = oListCentros;
                    }
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Request codes for permission requests; DialogActivarPermisos sends REQUEST_CAMERA.
        /// </summary>
        private static readonly int REQUEST_CAMERA = 0;
        private static readonly int REQUEST_LOCATION = 1;
        private static readonly int REQUEST_INTERNET = 2;
        private static readonly int REQUEST_STORAGE = 3;
        private static readonly int REQUEST_STORAGE2 = 4;
        private static readonly int REQUEST_LOCATION2 = 5;

        /// <summary>
        /// Token hash code to the source that can cancel that token. Static, so it is shared across
        /// instances.
        /// </summary>
        static Dictionary<int, CancellationTokenSource> oDicSource = new Dictionary<int, CancellationTokenSource>();
        /// <summary>
        /// These handlers are kept in static fields so the next OnCreate can unsubscribe the
        /// previous instance's handler before subscribing its own. Without that, handlers would
        /// pile up with every recreation.
        /// </summary>
        static EventHandler<RaiseThrowableEventArgs> manejadorExcepcionesNoControladas = null;
        static ControlActividad.ActivityChangeEventHandler manejadorCambioActividad = null;
        #region activity_revision_planificada
        /// <summary>
        /// Sets up the whole screen in order: the crash handler, the layout and name, the
        /// configuration, the loaded revisions and their date range, the button handlers, the
        /// activity-change handler, and then the list itself on the UI thread.
        /// </summary>
        protected override async void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            try
            {
                //Nuevo detector de excepciones
                Android.Runtime.AndroidEnvironment.UnhandledExceptionRaiser -= manejadorExcepcionesNoControladas;
                // The previous handler was removed just above, before this field is overwritten;
                // once overwritten, the old delegate could no longer be removed. The new handler
                // saves local changes and restarts the activity.
                manejadorExcepcionesNoControladas = (sender, args) =>
                {
                    try
                    {
                        Global.GuardarCambiosLocalesGeneralDirecto(false);
                        this.RestartActivity();
                    }
                    catch (Exception)
                    {
                    }
                };
                Android.Runtime.AndroidEnvironment.UnhandledExceptionRaiser += manejadorExcepcionesNoControladas;

                SetContentView(Resource.Layout.wActivity_RevisionesTec);
                var lblNombre = FindViewById<TextView>(Resource.Id.lblNombre);
                // Reading with "as" gives null when the "Name" property is not a string.
                lblNombre.Text = App.Current.Properties["Name"] as string;

                configureActionBar();
                oConfig = oConfigNE.Get();
                // With no configuration, closed revisions are not filtered out.
                if (oConfig != null && oConfig.MostrarRevisionesCerradas == 0)
                    strFiltroRevisiones = "Cerrado <> 1";
                // Sorted by planned date, ascending.
                oListRevisiones = oRevisionPlanificadaNE.GetAll(strFiltroRevisiones, "FechaPlanificada ASC");
                if (oListRevisiones.Count > 0)
                {
                    // The range shown starts as the planned dates of the revisions loaded.
                    dFechaDesdeActual = oListRevisiones.Min(r => r.FechaPlanificada);
                    dFechaHastaActual = oListRevisiones.Max(r => r.FechaPlanificada);
                    // The quoted slashes stay literal whatever the culture's date separator, so
                    // the text is always two-digit day, two-digit month and four-digit year.
                    fechamin = dFechaDesdeAux = dFechaDesdeActual.ToString("dd'/'MM'/'yyyy");
                    fechamax = dFechaHastaAux = dFechaHastaActual.ToString("dd'/'MM'/'yyyy");
                    titulofiltro = "[ " + fechamin + " - " + fechamax + " ]";
                    // Called again so the action bar shows the title that now holds the range.
                    configureActionBar();
                }

                btnSincronizar = FindViewById<Android.Widget.Button>(Resource.Id.btnsincro);
                // The sync button only asks for the permissions.
                btnSincronizar.Click += (sender, e) =>
                {
                    try
                    {
                        DialogActivarPermisos();
                    }
                    catch (Exception)
                    {

                    }
                };

                FlatButton btnFiltrar = FindViewById<FlatButton>(Resource.Id.btnFiltrar);
                btnFiltrar.Theme = FlatUI.FlatUI.GetTheme(Global.Theme);
                btnFiltrar.Click += (sender, args) =>
                {
                    try
                    {
                        // A new dialog is built on every press. It is kept in the static field so
                        // the date-picked handler and the accept button can reach it.
                        dialogFiltros = new TelratorDialog(this, (int)TIPO_ORIENTACION.HORIZONTAL);
                        dialogFiltros.SetTitle("Filtrar revisiones");
                        dialogFiltros.SetCancelable(true);
                        dialogFiltros.SetContentView(Resource.Layout.wfiltrorevisiones);

                        TextView lblFechaDesde = (TextView)dialogFiltros.FindViewById(Resource.Id.lblFechaDesdeF);

                        //Botones
                        FlatButton btnFechaDesde = (FlatButton)dialogFiltros.FindViewById(Resource.Id.btnFechaDesdeF);
                        btnFechaDesde.Theme = FlatUI.FlatUI.GetTheme(Global.Theme);

                        TextView lblFechaHasta = (TextView)dialogFiltros.FindViewById(Resource.Id.lblFechaHastaF);

                        //Botones
                        FlatButton btnFechaHasta = (FlatButton)dialogFiltros.FindViewById(Resource.Id.btnFechaHastaF);
                        btnFechaHasta.Theme = FlatUI.FlatUI.GetTheme(Global.Theme);

                        btnFechaDesde.Click += (a, b) =>
                        {
                            // tipoFecha records which end of the range is being picked before the
                            // picker opens.
                            tipoFecha = 1;
                            UIHelper.SeleccionarFecha(lblFechaDesde, (int)TIPO_FECHA.DESDE, "Seleccione fecha desde", false, dialogFiltros);
                        };

                        btnFechaHasta.Click += (a, b) =>
                        {
                            tipoFecha = 2;
                            UIHelper.SeleccionarFecha(lblFechaHasta, (int)TIPO_FECHA.HASTA, "Seleccione fecha hasta", false, dialogFiltros);
                        };

                        // Today's date gives the year for the default range when no revisions were
                        // loaded.
                        date = DateTime.Today;

                        RadioGroup rgTipoFiltroFecha = (RadioGroup)dialogFiltros.FindViewById(Resource.Id.rgTipoFiltroFecha);
                        if (rgTipoFiltroFecha != null)
                        {
                            // Check followed by ClearCheck leaves no button checked; the switch
                            // below then checks the button that matches the stored index.
                            rgTipoFiltroFecha.Check(filtroTipoFecha);
                            rgTipoFiltroFecha.ClearCheck();

                            switch (filtroTipoFecha)
                            {
                                // With no date filter, both date buttons are disabled.
                                case 0:
                                    ((RadioButton)rgTipoFiltroFecha.FindViewById(Resource.Id.rbNoFiltrarFecha)).Checked = true;
                                    btnFechaDesde.Enabled = false;
                                    btnFechaHasta.Enabled = false;
                                    break;
                                case 1:
                                    ((RadioButton)rgTipoFiltroFecha.FindViewById(Resource.Id.rbPlanificados)).Checked = true;
                                    btnFechaDesde.Enabled = true;
                                    btnFechaHasta.Enabled = true;
                                    break;
                                default:
                                    break;
                            }
                            rgTipoFiltroFecha.RefreshDrawableState();

                            // Stores the index of the checked child in the static field right
                            // away, so the choice holds even if the dialog is later cancelled. The
                            // date buttons are enabled only for index 1.
                            rgTipoFiltroFecha.CheckedChange += (s, p) =>
                            {
                                try
                                {
                                    int chkedId = p.CheckedId;
                                    View chkedRadioButton = rgTipoFiltroFecha.FindViewById(chkedId);
                                    filtroTipoFecha = rgTipoFiltroFecha.IndexOfChild(chkedRadioButton);
                                    btnFechaDesde.Enabled = filtroTipoFecha == 1 ? true : false;
                                    btnFechaHasta.Enabled = filtroTipoFecha == 1 ? true : false;
                                }
                                catch (Exception e)
                                {
                                    Consola.MostrarError(e.Message, e.TargetSite.Name + " en " + e.Source.ToString());
                                }
                            };
                        }

                        // When the configuration needs no technician planning, the date-type group
                        // is hidden and filtroTipoFecha keeps its stored value.
                        if (oConfig.RequierePlanificacionTrabajoTecnico == 0)
                        {
                            rgTipoFiltroFecha.Visibility = ViewStates.Gone;
                        }

                        UIHelper.ResetDateEvents();
                        UIHelper.SelectFechaEvent += (sender2, e1) =>
                            {
                                try
                                {
                                    // Any Tipo other than DESDE is taken as the end of the range.
                                    if (e1.Tipo == (int)TIPO_FECHA.DESDE)
                                    {
                                        dFechaDesdeActual = e1.Fecha;
                                    }
                                    else
                                    {
                                        dFechaHastaActual = e1.Fecha;
                                    }

                                    // Shows the filter dialog again once a date is picked.
                                    if (dialogFiltros != null)
                                    {
                                        dialogFiltros.Show();
                                    }

                                    //Actualizamos la fecha de la cabecera
                                    titulofiltro = "[ " + dFechaDesdeActual.ToShortDateString2() + " - " + dFechaHastaActual.ToShortDateString2() + " ]";
                                    configureActionBar();
                                }
                                catch (Exception)
                                {
                                }
                            };

                        // Empty only when no revisions were loaded. The labels then show 1 January
                        // to 31 December of the current year; the date fields themselves do not
                        // change.
                        if (fechamin == "")
                        {
                            lblFechaDesde.Text = "01/01/" + date.Year;
                            lblFechaHasta.Text = "31/12/" + date.Year;
                        }
                        else
                        {
                            // Otherwise the labels show the current range, including dates picked
                            // in an earlier opening of the dialog.
                            lblFechaDesde.Text = dFechaDesdeActual.ToString("dd'/'MM'/'yyyy");
                            lblFechaHasta.Text = dFechaHastaActual.ToString("dd'/'MM'/'yyyy");
                        }

                        //Botones 
                        FlatButton bntCancelarFiltro = (FlatButton)dialogFiltros.FindViewById(Resource.Id.btncancelarfiltrorev);
                        bntCancelarFiltro.Theme = FlatUI.FlatUI.GetTheme(Global.Theme);
                        // Cancel only closes the dialog. Radio choices and picked dates were
                        // already written to the static fields, so they stay in place for the next
                        // accept.
                        bntCancelarFiltro.Click += (s, ev) =>
                        {
                            try
                            {
                                Global.QuitarFijacionRotacion(this);
                                dialogFiltros.Dismiss();
                            }
                            catch (Exception e)
                            {
                                Consola.MostrarError(e.Message, e.TargetSite.Name + " en " + e.Source.ToString());
                            }
                        };
                        RadioGroup rgEstado = (RadioGroup)dialogFiltros.FindViewById(Resource.Id.rgEstado);
                        if (rgEstado != null)
                        {
                            // Same pattern as the date-type group: clear the check, then check the
                            // button for the stored index.
                            rgEstado.Check(filtroEstado);
                            rgEstado.ClearCheck();

                            switch (filtroEstado)
                            {
                                case 0:
                                    ((RadioButton)rgEstado.FindViewById(Resource.Id.rbTodos)).Checked = true;
                                    break;
                                case 1:
                                    ((RadioButton)rgEstado.FindViewById(Resource.Id.rbPendientes)).Checked = true;
                                    break;
                                case 2:
                                    ((RadioButton)rgEstado.FindViewById(Resource.Id.rbCerradas)).Checked = true;
                                    break;
                                case 3:
                                    ((RadioButton)rgEstado.FindViewById(Resource.Id.rbEnviadas)).Checked = true;
                                    break;
                                case 4:
                                    ((RadioButton)rgEstado.FindViewById(Resource.Id.rbIniciadas)).Checked = true;
                                    break;
                                case 5:
                                    ((RadioButton)rgEstado.FindViewById(Resource.Id.rbCorrectivo)).Checked = true;
                                    break;

                                default:
                                    break;
                            }
                            rgEstado.RefreshDrawableState();

                            // Stores the index of the checked child. For example, checking the
                            // third child gives 2, which the switch above maps to rbCerradas.
                            rgEstado.CheckedChange += (s, p) =>
                            {
                                try
                                {
                                    int chkedId = p.CheckedId;
                                    View chkedRadioButton = rgEstado.FindViewById(chkedId);
                                    filtroEstado = rgEstado.IndexOfChild(chkedRadioButton);
                                }
                                catch (Exception e)
                                {
                                    Consola.MostrarError(e.Message, e.TargetSite.Name + " en " + e.Source.ToString());
                                }
                            };
                        }

                        // Runs only when clients are known. It loads centres for the first client
                        // and areas for the first centre, then the client spinner, whose selection
                        // handler refills the centres.
                        if (oListClientes.Count > 0)
                        {
                            CargarComboCentro(oListClientes[0].IdObjeto, dialogFiltros);
                            if (oListCentros.Count > 0)
                            {
                                // The area combo is built for the first centre only.
                                int[] centrosreales = { oListCentros[0].IdObjeto };
                                UIHelper.CargarComboArea(oListRevisiones, centrosreales, oListCentros, ref oListAreaFiltros, dialogFiltros);
                            }
                            CargarComboCliente(dialogFiltros);
                        }
                        string tipoElemento = "";
                        string tipoElemento2 = "";
                        string tipoElemento3 = "";
                        // The outputs go to the spinners by argument position: the first ref
                        // string tags the client spinner, the second the centre spinner, the third
                        // the area spinner.
                        Global.GenerarFiltrosClienteCentro(oListClientes, oListCentros, oListAreas, ref tipoElemento2, ref tipoElemento, ref tipoElemento3);

                        ImageView btnBuscarAreas = (ImageView)dialogFiltros.FindViewById(Resource.Id.btnBuscarArea);
                        ImageView btnBuscarCentro = (ImageView)dialogFiltros.FindViewById(Resource.Id.btnBuscarCentroReal);
                        ImageView btnBuscarCliente = (ImageView)dialogFiltros.FindViewById(Resource.Id.btnBuscarClienteFacturacion);

                        Spinner sCentro = (Spinner)dialogFiltros.FindViewById(Resource.Id.spinnerCentroReal);
                        sCentro.Tag = tipoElemento;

                        // Each search button carries its spinner in Tag, and each spinner carries
                        // its string from GenerarFiltrosClienteCentro, so the shared static
                        // handlers receive them through sender.
                        btnBuscarCentro.Tag = sCentro;
                        // Removing before adding leaves the static handler subscribed once on this
                        // button.
                        btnBuscarCentro.Click -= UIHelper.BuscarCentro;
                        btnBuscarCentro.Click += UIHelper.BuscarCentro;

                        Spinner sCliente = (Spinner)dialogFiltros.FindViewById(Resource.Id.spinnerCliente);
                        sCliente.Tag = tipoElemento2;
                        btnBuscarCliente.Tag = sCliente;
                        btnBuscarCliente.Click -= UIHelper.BuscarCliente;
                        btnBuscarCliente.Click += UIHelper.BuscarCliente;

                        Spinner sArea = (Spinner)dialogFiltros.FindViewById(Resource.Id.spinnerArea);
                        sArea.Tag = tipoElemento3;
                        btnBuscarAreas.Tag = sArea;

                        btnBuscarAreas.Click -= UIHelper.BuscarArea;
                        btnBuscarAreas.Click += UIHelper.BuscarArea;

                        UIHelper.ResetFilterEvents();
                        UIHelper.ResetFilterEvents();
                        // Removing and then adding the method group leaves exactly one
                        // subscription for this instance on each static event.
                        UIHelper.BuscarClienteUpdateEvent -= ManejadorBuscarClienteUpdate;
                        UIHelper.BuscarClienteUpdateEvent += ManejadorBuscarClienteUpdate;
                        UIHelper.BuscarCentroUpdateEvent -= ManejadorBuscarCentroUpdate;
                        UIHelper.BuscarCentroUpdateEvent += ManejadorBuscarCentroUpdate;

                        FlatButton btnAceptarFiltro = (FlatButton)dialogFiltros.FindViewById(Resource.Id.btnAceptarFiltroRevisiones);
                        btnAceptarFiltro.Theme = FlatUI.FlatUI.GetTheme(Global.Theme);
                        // Accept shows a progress bar, then starts a thread whose only work is to
                        // post the filtering back to the UI thread. The click therefore returns
                        // before the filtering runs.
                        btnAceptarFiltro.Click += (s, ev) =>
                        {
                            try
                            {
                                bool no_hay_datos = false;
                                CrearProgressBar("Filtro", "Actualizando listado de revisiones, por favor espere", 0, false, true);
                                ThreadStart ts = new ThreadStart(() =>
                                {
                                    try
                                    {
                                        RunOnUiThread(() =>
                                        {
                                            UIHelper.TickProgressBar();

                                            // Both choices are saved to the configuration file and
                                            // mirrored in the DataProvider flags.
                                            GestorArchivos.GuardarArchivoConfigValor("preguntar_filtro_tempo", (byte)0);
                                            GestorArchivos.GuardarArchivoConfigValor("con_vd_filtro_automatico", (byte)1);

                                            DataProvider.PreguntarFiltroTempo = false;
                                            DataProvider.ConVDFiltroAutomatico = true;

                                            // Message for an empty result, set before the list is
                                            // filtered again.
                                            mensaje_revisiones = "No hay trabajos para los filtros seleccionados.";
                                            UIHelper.TickProgressBar();
                                            //actualizar filtros
                                            ActualizarFiltros();
                                            UIHelper.TickProgressBar();

                                            SincronizarListadoRevisiones();
                                            FinalizarProgressBar();
                                            Global.QuitarFijacionRotacion(this);
                                            dialogFiltros.Dismiss();
                                        });
                                    }
                                    catch (Exception e)
                                    {
                                        Consola.MostrarError(e.Message, e.TargetSite.Name.ToString());
                                    }
                                });
                                new Thread(ts).Start();
                            }
                            catch (Exception e)
                            {
                                Consola.MostrarError(e.Message, e.TargetSite.Name.ToString());
                            }
                        };

                        dialogFiltros.Show();
                    }
                    catch (Exception e)
                    {
                        Consola.MostrarError(e.Message, e.TargetSite.Name.ToString() + " en " + e.Source.ToString());
                    }
                };

                ControlActividad.ActivityChangeEvent -= manejadorCambioActividad;
                // Changes the icon of the second item in the options menu and shows a toast when
                // work starts, stops or a trip is recorded. Nothing happens before the menu
                // exists, or for any other TipoActividad.
                manejadorCambioActividad = (object sender, EventArgs args) =>
                {
                    try
                    {
                        // An EventArgs of any other type fails this cast, and the catch absorbs
                        // it.
                        ActivityChangeEventArgs result = (ActivityChangeEventArgs)args;
                        if (oMenuConfig != null)
                        {
                            IMenuItem oSubMenu = oMenuConfig.GetItem(1);

                            switch (result.TipoActividad)
                            {
                                case "trabajando":
                                    oSubMenu.SetIcon(Resource.Drawable.icono_play1);
                                    Android.Widget.Toast.MakeText(this, "Se registro el inicio de un trabajo " + result.TextoMensaje, Android.Widget.ToastLength.Long).Show();
                                    break;
                                case "parada":
                                    oSubMenu.SetIcon(Resource.Drawable.icono_stop);
                                    Android.Widget.Toast.MakeText(this, "Se registro la parada del trabajo", Android.Widget.ToastLength.Long).Show();
                                    break;
                                case "desplazamiento":
                                    oSubMenu.SetIcon(Resource.Drawable.icono_desplazamiento);
                                    Android.Widget.Toast.MakeText(this, "Se registro el desplazamiento al centro: " + result.TextoMensaje, Android.Widget.ToastLength.Long).Show();
                                    break;
                                default:
                                    break;
                            }
                        }


                    }
                    catch (Exception)
                    {
                    }
                };
                ControlActividad.ActivityChangeEvent += manejadorCambioActividad;



                // OnCreate already runs on the UI thread, so RunOnUiThread runs this block at
                // once, not later.
                RunOnUiThread(() =>
                {
                    try
                    {
                        // Filter lists are loaded only on a fresh start; after a recreation the
                        // static lists are kept.
                        if (savedInstanceState == null)
                        {
                            CargarListasFiltrosAsync(oListRevisiones);
                        }

                        lstRevisiones = FindViewById<ListView>(Resource.Id.listRevisions);
                        lstRevisiones.ViewTreeObserver.GlobalLayout += Global.OnGlobalLayoutWithPosition;
                        SincronizarListadoRevisiones();
                        // The adapter is static: SincronizarListadoRevisiones above builds it when
                        // missing and fills it with the revisions the current filters select.
                        lstRevisiones.Adapter = adapter;

                        // On a long press, the revision is read from the Tag of the row's edit
                        // image. Rows without that image, or with a null Tag, do nothing.
                        lstRevisiones.ItemLongClick += (sender, e) =>
                            {
                                try
                                {
                                    //llamar a la pantalla de revision
                                    ImageView imgEdit = (ImageView)e.View.FindViewById(Resource.Id.IMGeditRevision);

                                    if (imgEdit != null)
                                    {
                                        RevisionPlanificadaTecnico selected = (RevisionPlanificadaTecnico)imgEdit.Tag;

                                        if (selected != null)
                                        {
                                            Android.App.Dialog dialogConfirmacion;
                                            // When follow-up still has to be asked about, both
                                            // answers save the choice, stop the question from
                                            // coming back, and then open the revision. Otherwise
                                            // the revision opens directly.
                                            if (Global.PreguntarSeguimiento())
                                            {
                                                dialogConfirmacion = new TelratorDialog(this, (int)TIPO_ORIENTACION.HORIZONTAL);
                                               dialogConfirmacion.SetTitle("Seguimiento de Actividad");
                                                dialogConfirmacion.SetCancelable(true);
                                                dialogConfirmacion.SetContentView(Resource.Layout.wavisoswitch);

                                                TextView avisolbl = (TextView)dialogConfirmacion.FindViewById(Resource.Id.textView1);
                                                avisolbl.Text = "¿Quiere activar el seguimiento de actividad automático?";

                                                Button btnAceptar = (Button)dialogConfirmacion.FindViewById(Resource.Id.btnaceptara);
                                                btnAceptar.Click += (a, b) =>
                                                {
                                                    try
                                                    {
                                                        // Accepting turns on automatic follow-up, both in
                                                        // the configuration file and in DataProvider.
                                                        GestorArchivos.GuardarArchivoConfigValor("preguntar_seguimiento", (byte)0);
                                                        DataProvider.PreguntarSeguimiento = false;

                                                        GestorArchivos.GuardarArchivoConfigValor("seguimiento_automatico", (byte)1);
                                                        DataProvider.SeguimientoAutomatico = true;

                                                        dialogConfirmacion.Dismiss();
                                                        EntrarARevision(selected);
                                                    }
                                                    catch (Exception exi)
                                                    {
                                                        Consola.MostrarError(exi.Message, exi.TargetSite.Name + " en " + exi.Source.ToString());
                                                    }
                                                };

                                                Button btnCancelar = (Button)dialogConfirmacion.FindViewById(Resource.Id.btnCancelar);
                                                btnCancelar.Click += (a, b) =>
                                                {
                                                    try
                                                    {
                                                        // Declining saves automatic follow-up as off, and
                                                        // the question is not asked again.
                                                        GestorArchivos.GuardarArchivoConfigValor("preguntar_seguimiento", (byte)0);
                                                        DataProvider.PreguntarSeguimiento = false;

                                                        GestorArchivos.GuardarArchivoConfigValor("seguimiento_automatico", (byte)0);
                                                        DataProvider.SeguimientoAutomatico = false;

                                                        dialogConfirmacion.Dismiss();
                                                        EntrarARevision(selected);
                                                    }
                                                    catch (Exception exi)
                                                    {
                                                        Consola.MostrarError(exi.Message, exi.TargetSite.Name + " en " + exi.Source.ToString());
                                                    }
                                                    dialogConfirmacion.Dismiss();
                                                };

                                                dialogConfirmacion.Show();
                                            }
                                            else
                                            {
                                                try
                                                {
                                                    EntrarARevision(selected);
                                                }
                                                catch (Exception exi)
                                                {
                                                    Consola.MostrarError(exi.Message, exi.TargetSite.Name + " en " + exi.Source.ToString());
                                                }
                                            }
                                        }
                                    }
                                }
                                catch (Exception)
                                {
                                }
                            };

                        // The adapter is assumed non-null here; a null would be caught below and
                        // logged.
                        adapter.NotifyDataSetChanged();
                    }
                    catch (Exception ex)
                    {
                        Consola.MostrarError(ex.Message, ex.TargetSite.Name + " en " + ex.Source.ToString());
                    }
                    finally
                    {
                        // Rotation is unlocked and the progress bar closed even when the setup
                        // above throws.
                        Global.QuitarFijacionRotacion(this);
                        FinalizarProgressBar();
                    }
                });



                FindViewById(Resource.Id.btnResponderAvisos).Click += btnResponderAvisos_Click;
                FlatButton btnFormulario = FindViewById<FlatButton>(Resource.Id.btnFormulario);
                btnFormulario.Theme = FlatUI.FlatUI.GetTheme(Global.Theme);

                btnFormulario.Click += (sender, e) =>
                {
                    try
                    {
                        // The static order type is set before the list of corrective actions is
                        // started.
                        FichasCorrectivo.tipoOrdenTrabajo = (int)TipoOrdenTrabajo.HOJA_TRABAJO;

                        Android.Content.Intent intent = new Android.Content.Intent();
                        intent = new Intent(this.BaseContext, typeof(ListadoAccionesCorrectivas));
                        List<String> columnas = new List<string>();
                        columnas.Add("Codigo");
                        columnas.Add("FechaRegistro");
                        // The list receives the Codigo and FechaRegistro column names under
                        // "Columnas", and its result comes back under the
                        // LISTADO_ACCIONES_CORRECTIVAS request code.
                        intent.PutStringArrayListExtra("Columnas", columnas);
                        StartActivityForResult(intent, (int)MenuActivityRequestCode.LISTADO_ACCIONES_CORRECTIVAS);
                    }
                    catch (Exception ex)
                    {
                        Consola.MostrarError(ex.Message, ex.TargetSite.Name.ToString());
                    }
                };
            }
            catch (Exception)
            {
            }
        }
        #endregion
    }
}
