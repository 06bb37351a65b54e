/*
 * Builds the technician's jobs screen. Creation wires the toolbar icons and menu buttons to their
 * screens and loads revisions, correctives, installations, avisos, pickups and deliveries. It
 * groups them into one GrupoFecha per calendar day in dictGroup, and the flat list of all grouped
 * jobs feeds the list adapter. RequierePlanificacionTrabajoTecnico chooses whether grouping
 * follows the jobs' own dates or the technician's planning rows. The default date filter comes
 * from the same data unless a saved bundle restores the user's filter. An empty technician id
 * makes creation reload the repository and start over, and location fixes go to GPSNE.
 */
using Android.Widget;
using Android.OS;
using System;
using System.Collections.Generic;
using System.Linq;
using Entidades;
using Negocio;
using System.Text;
using Android.Content.PM;
using Android.Content;
using Android.App;
using Android.Net;
using AndroidX.Core.Content;
using System.Data;
using Android.Provider;
using AndroidX.Core.App;
using DataTable = System.Data.DataTable;
using Log = Datos.Log;
using Android.Views;
using Android;
using Android.Util;
using FlatUI;
using System.Threading.Tasks;

namespace aaaaaaaaaaaaaa
{
    [Activity(Label = "Trabajos", WindowSoftInputMode = SoftInput.StateHidden, ConfigurationChanges = ConfigChanges.Orientation | ConfigChanges.ScreenSize)]
    public partial class Trabajos : Activity, Android.Locations.ILocationListener
    {
        // Fields of Trabajos.
        private List<Trabajo> oListTrabajos;
        /// <summary>
        /// Set on a fresh start, or while still null, to the list this creation built. It is the
        /// same list object as oListTrabajos at that moment, not a copy, so it keeps every grouped
        /// job from that creation.
        /// </summary>
        private List<Trabajo> oListTrabajosInicial;
        /// <summary>
        /// Holds the calendar days the grouping loops walk, sorted and without duplicates once
        /// built. In planned mode it can keep days that received no group, so a position in this
        /// list does not always match a dictGroup key.
        /// </summary>
        private List<DateTime> oListFechas = new List<DateTime>();
        /// <summary>
        /// Holds the day groups in ascending day order. Each group carries its jobs as objects,
        /// already sorted for display within that day.
        /// </summary>
        private Dictionary<int, GrupoFecha> dictGroup = new Dictionary<int, GrupoFecha>();
        /// <summary>
        /// Read from ConfigNE once per creation. The workshop flag, the closed-revisions flag, the
        /// stock sync setting and the planning mode all come from it, and the icon checks allow it
        /// to be null.
        /// </summary>
        private ConfigApp oConfig;
        /// <summary>
        /// Static, so the active date range outlives this instance and is shared with any later
        /// Trabajos instance in the same process. When it is derived from job or planning dates,
        /// the end is pushed to 23:59:59 of its day.
        /// </summary>
        private static DateTime dFechaDesdeActual;
        private static DateTime dFechaHastaActual;
        /// <summary>
        /// Static text forms of the range, as shown in the filter title. The rotation path parses
        /// them back into the DateTime fields, and an empty saved value leaves them unchanged.
        /// </summary>
        private static string dFechaDesdeAux = "";
        private static string dFechaHastaAux = "";
        /// <summary>
        /// Center ids of the last restored filter. A recreation assigns the bundle's array, which
        /// Bundle.GetIntArray returns as null when none was saved.
        /// </summary>
        private static int[] centros;
        /// <summary>
        /// Static event, so its subscribers are held by the type rather than by an instance. Each
        /// creation subscribes its own Trabajos_FinSincronizarTodo, whose cast needs the arguments
        /// to be Revisiones.FinSincronizarArgs.
        /// </summary>
        public static event EventHandler FinSincronizarTodo;
        /// <summary>
        /// The default range as text: dd/MM/yyyy in own-date mode and ToShortDateString2 in planned
        /// mode. Both keep their previous values when no jobs were found.
        /// </summary>
        private string fechamin = "";
        private string fechamax = "";
        /// <summary>
        /// The filter title, built as "[ " + start + " - " + end + " ]" from the range texts.
        /// </summary>
        private string titulofiltro = "";
        /// <summary>
        /// Condition text passed to the revisions query. It stays empty unless a configuration
        /// exists with MostrarRevisionesCerradas at 0.
        /// </summary>
        private string strFiltroRevisiones = "";
        private ZonaNE oZonaNE;
        private ClienteNE oClienteNE;
        private ProgRevisionEqNE oProgRevisionEqNE;
        private RevisionPlanificadaTecnicoNE oRevisionPlanificadaNE;
        private NAVISION_MasterMind_ConfigNE oConfigMasterMindNE;
        /// <summary>
        /// When this is null, planned mode joins revisions to the technician's planning rows only.
        /// When it is present, they must also have an uncompleted MasterMind planning row.
        /// </summary>
        private NAVISION_MasterMind_Config oConfigMasterMind;
        private PlanificacionTrabajoTecnicoNE oPlanificarTrabajoTecnicoNE;
        private AccionCorrectivaNE oAccionCorrectivaNE;
        private AvisoNE oAvisoNE;
        private RecogidaNE oRecogidaNE;
        private EntregaNE oEntregaNE;
        private ConfigNE oConfigNE;
        /// <summary>
        /// Holds the state filter restored from the bundle. It is copied to filtroEstado at the
        /// same time.
        /// </summary>
        private int estadoAux;
        private bool primer_acceso;
        /// <summary>
        /// bRestaurada starts from the "restaurada" extra and is forced true after a repository
        /// reload. While it is true, creation opens no loading progress bar before filling the
        /// list.
        /// </summary>
        private bool bRestaurada;
        private bool bRestaura;
        private bool bRestauradaPregunta;
        /// <summary>
        /// Cleared at each creation and set true only when a saved bundle was present and the
        /// restore path ran.
        /// </summary>
        private bool bTienebundle;
        /// <summary>
        /// Set true only on a fresh start. A new instance created from a saved bundle keeps the
        /// default false.
        /// </summary>
        private bool logueado;
        private bool bOnCreate;
        private bool bOnResult;
        private bool bSincronizando;
        private bool bSincronizandoForzado;
        private bool bRecrearActivityTrasSincronizar;
        private bool FiltroLocal;
        /// <summary>
        /// Records whether the last automatic full sync completed, as reported through
        /// FinSincronizarTodo. The failure path sets it true before reloading the repository.
        /// </summary>
        private bool sincronizacion_automatica_completada;

        /// <summary>
        /// Because this is async void, the framework regains control at the first await that does
        /// not finish at once. The rest of creation, including the list setup, may therefore run
        /// after OnCreate has returned. Exceptions thrown after that await are still caught by this
        /// method's own catch blocks.
        /// </summary>
        protected override async void OnCreate(Bundle bundle)
        {
            try
            {
                // This must come first, because the layout and every view looked up below only
                // exist once base creation and SetContentView have run.
                base.OnCreate(bundle);
                // Create your application here
                
                SetContentView(Resource.Layout.ListadoTrabajos);
                m_oHeaderTrabajosListView = new HeaderTrabajosListView(this);
                corountineManager = new CorountineManager(this);
                Consola.SetContext(this);
                bOnCreate = true;
                bOnResult = false;
                int restaurada;

                // Only the value 1 counts as restored. A missing extra reads as 0, and any other
                // number also leaves bRestaurada false.
                restaurada = Intent.GetIntExtra("restaurada", 0);

                bRestaurada = restaurada == 1;

                // A true "reiniciado" extra only shows a message, and creation then continues as
                // usual.
                if (Intent.GetBooleanExtra("reiniciado", false)) {
                    Consola.MostrarMensaje("La aplicación se ha reiniciado", "", 0, true);
                }

                // This handler is added on every creation and never removed. Each creation adds
                // another attempt to save local changes when an unhandled exception occurs, and a
                // failure while saving is only logged and reported.
                Android.Runtime.AndroidEnvironment.UnhandledExceptionRaiser += (sender, args) =>
                {
                    try
                    {
                        Global.GuardarCambiosLocalesGeneralDirecto(false);
                    }
                    catch (System.Exception ex)
                    {
                        Datos.Consola.WriteLine("Error no controlado: "+ ex.Message);
                        Plugin.FirebaseCrashlytics.CrossFirebaseCrashlytics.Current.RecordException(ex);
                    }
                };

                // Registers this activity as the location listener. A failure there is shown as an
                // error inside InitializeLocationManager, and creation goes on without location
                // updates.
                InitializeLocationManager();
                SincroTimerGPS.TStart(this);

                Global.FijarRotacion(this);

                // Closes both progress bars, this activity's and UIHelper's, before any recovery
                // question or new loading bar appears.
                FinalizarProgressBar();
                UIHelper.FinalizarProgressBar();

                // Read from the launching Intent here. The recovery path below may still force it
                // to true.
                primer_acceso = Intent.GetBooleanExtra("primer_acceso", false);

                // These instances serve every query made during this creation. The failure path
                // replaces them after a successful reload, so the restarted creation uses fresh
                // ones.
                oZonaNE = new ZonaNE();
                oCentroNE = new CentroNE();
                oClienteNE = new ClienteNE();
                oProgRevisionEqNE = new ProgRevisionEqNE();
                oRevisionPlanificadaNE = new RevisionPlanificadaTecnicoNE();
                oZonaDetalleRevisionNE = new ZonaDetalleRevisionNE();
                oConfigMasterMindNE = new NAVISION_MasterMind_ConfigNE();
                oPlanificarTrabajoTecnicoNE = new PlanificacionTrabajoTecnicoNE();
                oAccionCorrectivaNE = new AccionCorrectivaNE();
                oAvisoNE = new AvisoNE();
                oRecogidaNE = new RecogidaNE();
                oEntregaNE = new EntregaNE();
                oConfigNE = new ConfigNE();



                try
                {
                    // An empty technician id means static state was lost, for example after the
                    // system killed the app in the background. Only a successful reload triggers
                    // the restart below; otherwise creation continues and any exception is
                    // swallowed.
                    if (string.IsNullOrEmpty(GestorArchivos.IdTecnico))
                    {
                        UIHelper.FinalizarProgressBar();
                        FinalizarProgressBar();                        

                        // Control can return to the framework here while the repository reloads. A
                        // false result skips the restart and lets creation continue with the
                        // technician id still empty.
                        if (await Global.RecargarRepositorioGeneral())
                        {
                            bRestaurada = true;
                            primer_acceso = true;
                            bRestaura = true;

                            // These extras are written back into the launching Intent so the
                            // restarted creation, and any later read of the Intent, treats this
                            // start as a restored first access.
                            Intent.PutExtra("restaurada", 1);
                            Intent.PutExtra("restaurar", 1);
                            Intent.PutExtra("primer_acceso", true);

                            // bRestauradaPregunta is set only by the outer recovery path. When it
                            // is already true, the exit question has been asked once and is not
                            // asked again here.
                            if (!bRestauradaPregunta)
                            {
                                Global.PreguntarSalirApp(this, "Se están detectando falta de recursos disponibles en el dispositivo y TELRATOR puede experimentar problemas al restaurarse desde segundo plano. Por favor cierre otras aplicaciones. Se intentara reiniciar TELRATOR para evitar comportamiento no deseado. Si después de unos segundos no se reinicia, ábrala manualmente. ¿Desea salir?");
                            }


                            // The process lost the technician's identity, so after the repository
                            // reloads, creation restarts from scratch. The return keeps this pass
                            // from building lists with the pre-reload business objects.
                            OnCreate(null, null);
                            return;
                        }
                    }
                }
                catch (System.Exception) { }       


                // The plain refresh image is always hidden. imgActualizarTodoIcono below is the
                // one the user taps for a full refresh.
                FindViewById<ImageView>(Resource.Id.imgActualizarTodo).Visibility = ViewStates.Gone;

                var imgActualizarTodoIcono = FindViewById<ImageView>(Resource.Id.imgActualizarTodoIcono);
                imgActualizarTodoIcono.LongClick += ImgActualizarTodoIcono_LongClick;
                imgActualizarTodoIcono.Click += delegate
                {
                    // The progress bar opened here is closed by FinLlamadaSincronizacion once the
                    // sync ends. ControlActividad.bActualizandoTodo is cleared there at the same
                    // point.
                    CrearProgressBar("Telrator", "Cargando listado de trabajos, por favor espere", 0, false, true);
                    ControlActividad.bActualizandoTodo = true;

                    FiltroLocal = false;
                    bSincronizando = true;
                    bSincronizandoForzado = true;

                    // A sync is started only when none is running. The flags above are set either
                    // way, so a running sync still sees the forced-refresh request.
                    if (!Querys.bSincronizando)
                    {
                        // Task.Run keeps the sync off the UI thread. Its end reaches this screen
                        // through Global.FinLlamadaSincronizacion, which this creation subscribes
                        // to further down.
                        Task.Run(Global.LlamadaSincronizacion);
                    }
                };

                var icoHojaRuta = FindViewById<ImageView>(Resource.Id.imgHojaRuta);
                icoHojaRuta.Touch += Global.TouchIcon;
                icoHojaRuta.Click += delegate
                {
                    // Each navigation icon starts its target activity and only then calls
                    // Overridependingtransition. OverridePendingTransition acts on the transition
                    // just started, so the order of these two calls matters.
                    Intent myIntent = new Intent(this, typeof (CalcularRuta));
                    StartActivity(myIntent);
                    Overridependingtransition();
                };

                var icoFirmas = FindViewById<ImageView>(Resource.Id.imgFirmas);
                icoFirmas.Touch += Global.TouchIcon;
                icoFirmas.Click += delegate
                {
                    Intent myIntent = new Intent(this, typeof (Firmas));
                    StartActivity(myIntent);
                    Overridependingtransition();

                };

                var imgCorrectivos = FindViewById<ImageView>(Resource.Id.imgCorrectivos);
                imgCorrectivos.Touch += Global.TouchIcon;

                // The list stays null until all jobs are grouped. It is then filled with the
                // DataRows of every AccionCorrectiva job, which decides whether the correctives
                // and installations icons stay.
                List<DataRow> oCorrectivosList = null;
                bool bTieneCorrectivos = true;
                bool bTieneInstalaciones = true;

                imgCorrectivos.Click += delegate
                {
                    // The icon calls the menu button's handler directly with a null sender and
                    // null arguments, so the icon and the button run the same code.
                    onClickBtnAccionesCorrectivas(null, null);
                };

                var imgInstalaciones = FindViewById<ImageView>(Resource.Id.imgInstalaciones);


                // bTieneInstalaciones is still its initial true at this point, so this only makes
                // the icon visible. The real decision is made after the jobs are loaded.
                if (!TecnicoNE.PuedeCrearTrabajo())
                {
                    if (!bTieneInstalaciones)
                        imgInstalaciones.Visibility = ViewStates.Gone;
                    else
                        imgInstalaciones.Visibility = ViewStates.Visible;
                }
                imgInstalaciones.Touch += Global.TouchIcon;
                imgInstalaciones.Click += delegate
                {
                    onClickBtnPorAverias(null, null);
                };

                var imgAvisos = FindViewById<ImageView>(Resource.Id.imgAvisos);
                imgAvisos.Touch += Global.TouchIcon;
                imgAvisos.Click += delegate
                {
                    Intent myIntent = new Intent(this, typeof(ListadoAvisos1));
                    StartActivity(myIntent);
                    Overridependingtransition();
                };

                var imgReservarAlmacen = FindViewById<ImageView>(Resource.Id.imgReservarAlmacen);
                imgReservarAlmacen.Touch += Global.TouchIcon;
                imgReservarAlmacen.Click += delegate
                {
                    Intent myIntent = new Intent(this, typeof(ReservaAlmacen));
                    StartActivity(myIntent);
                    Overridependingtransition();
                };

                var imgRecogidas = FindViewById<ImageView>(Resource.Id.imgRecogidas);
                imgRecogidas.Touch += Global.TouchIcon;
                imgRecogidas.Click += delegate
                {
                    // FichasRecogidaEntrega.tipoTrabajo is static and shared by both lists. It is
                    // set to 1 before opening pickups and to 2 before deliveries, so it holds the
                    // kind of list opened last from this screen.
                    FichasRecogidaEntrega.tipoTrabajo = 1;
                    Intent myIntent = new Intent(this, typeof(ListadoRecogidas));
                    StartActivity(myIntent);
                    Overridependingtransition();
                };

                var imgEntregas = FindViewById<ImageView>(Resource.Id.imgEntregas);
                imgEntregas.Touch += Global.TouchIcon;
                imgEntregas.Click += delegate
                {
                    FichasRecogidaEntrega.tipoTrabajo = 2;
                    Intent myIntent = new Intent(this, typeof(ListadoEntregas));
                    StartActivity(myIntent);
                    Overridependingtransition();
                };

                var imgTaller = FindViewById<ImageView>(Resource.Id.imgTaller);
                imgTaller.Touch += Global.TouchIcon;
                imgTaller.Click += delegate
                {
                    Intent myIntent = new Intent(this, typeof(ListadoTaller));
                    StartActivity(myIntent);
                    Overridependingtransition();
                };

                var icoAbmOperario = FindViewById<ImageView>(Resource.Id.imgABMOperario);
                icoAbmOperario.Touch += Global.TouchIcon;
                icoAbmOperario.Click += delegate
                {
                    Intent myIntent = new Intent(this, typeof(AbmOperario));
                    StartActivity(myIntent);
                    Overridependingtransition();
                };

                // Both configurations are read once per creation. The visibility checks below
                // allow oConfig to be null, and whether oConfigMasterMind is null later decides
                // which revision join planned mode uses.
                oConfig = oConfigNE.Get();
                oConfigMasterMind = oConfigMasterMindNE.Get();

                bool tenemosAlmacen = false;
                // Read once here, and used only for the stock icon's visibility.
                tenemosAlmacen = TecnicoNE.TieneAlmacen();

                var imgStock = FindViewById<ImageView>(Resource.Id.imgStock);
                // The stock icon is hidden when stock sync is off (SyncroprivoLor 0) or the
                // technician has no warehouse. Without a config, it keeps its layout visibility.
                if(oConfig!=null){
                    if (oConfig.SyncroprivoLor == 0)
                        imgStock.Visibility = ViewStates.Gone;
                    if (!tenemosAlmacen)
                        imgStock.Visibility = ViewStates.Gone;
                }
                imgStock.Touch += Global.TouchIcon;
                imgStock.Click += delegate
                {
                    // Unlike the neighbouring icons, the stock icon goes through
                    // ReservarAlmacenClick instead of starting an activity itself.
                    ReservarAlmacenClick();
                };

                var icoStockSerie = FindViewById<ImageView>(Resource.Id.imgStockSerie);
                icoStockSerie.Touch += Global.TouchIcon;
                icoStockSerie.Click += delegate
                {
                    Intent myIntent = new Intent(this, typeof(StockSerie));
                    StartActivity(myIntent);
                    Overridependingtransition();
                };

                var imgReplanificar = FindViewById<ImageView>(Resource.Id.imgReplanificar);
                imgReplanificar.Touch += Global.TouchIcon;

                // Hidden for technicians without replanning permission. Its click handler is still
                // attached, so the handler stays ready if the icon becomes visible again.
                if (!TecnicoNE.PuedeRePlanificar())
                    imgReplanificar.Visibility = ViewStates.Gone;


                imgReplanificar.Click += delegate
                {
                    Intent myIntent = new Intent(this, typeof(ListadoReplanificarTrabajos));
                    StartActivity(myIntent);
                    Overridependingtransition();
                };

                // Read only for the hour-entry icon. A missing configuration leaves the icon as
                // the layout defines it.
                SAP_Config oSapConfig = new SAP_ConfigNE().Get();
                var imgImputarHoras = FindViewById<ImageView>(Resource.Id.imgImpHora);
                imgImputarHoras.Touch += Global.TouchIcon;
                // Hour entry is shown only when a SAP configuration with a non-empty URL exists.
                // Otherwise the icon keeps its layout visibility.
                if (oSapConfig != null && oSapConfig.UrlApiImputarHora != "")
                {
                    imgImputarHoras.Visibility = ViewStates.Visible;
                }

                imgImputarHoras.Click += delegate
                {
                    Intent myIntent = new Intent(this, typeof(ImputarHora));
                    StartActivity(myIntent);
                    Overridependingtransition();
                };

                // The list screen's buttons and their handlers.
                FindViewById(Resource.Id.btnRevisiones).Click += onClickbtnRevisiones;
                FindViewById(Resource.Id.btnMenuAccionesCorrectivas).Click += onClickBtnAccionesCorrectivas;
                FindViewById(Resource.Id.btnMenuSyncPVL).Click += onClickBtnPorAverias;
                FindViewById(Resource.Id.btnMenuIssueForReturn).Click += onClickBtnAvisos;
                FindViewById(Resource.Id.btnRecogidaEntrega).Click += onClickbtnRecogidas;
                FindViewById(Resource.Id.btnEntregas).Click += onClickbtnEntregas;
                FindViewById(Resource.Id.btnTaller).Click += onClickbtnTaller;
                FindViewById(Resource.Id.btnReplanificarTrabajos).Click += onClickbtnReplanificarTrabajos;
                FindViewById(Resource.Id.btnGastosAsistencia).Click += OnClickActualizarData;
                // The click arguments are discarded, because IrRegistroTiemposClick is called
                // without any.
                FindViewById(Resource.Id.btnMenuTrabajoPorHoras).Click += (s, e) => IrRegistroTiemposClick();
                FindViewById(Resource.Id.btnCambiarRutaOperario).Click += onClickBtnCambiarRutaOperario;
                FindViewById(Resource.Id.btnModificarPassword).Click += onClickbtnModificarPassword;
                FindViewById(Resource.Id.btnFiltrar).Click += onClickActualizar;
                FindViewById(Resource.Id.btnSalir).Click += OnClickSalir;

                // This subscription and the FinSincronizarTodo one below are added without a prior
                // removal, unlike FinLlamadaSincronizacion. Each instance that runs OnCreate
                // therefore stays subscribed to both.
                ControlActividad.ActivityChangeEvent += Trabajos_ChangeActivity;
                

                FinSincronizarTodo += Trabajos_FinSincronizarTodo;
                // Removing and then adding leaves this instance's handler subscribed exactly once.
                // Delegates match on both target and method, so this line does not remove a
                // handler that an earlier Trabajos instance added.
                Global.FinLlamadaSincronizacion -= FinLlamadaSincronizacion;
                Global.FinLlamadaSincronizacion += FinLlamadaSincronizacion;

                // GPSNE.Init runs before intTipoActividad and oTrabajo are read from it.
                Negocio.GPSNE.Init();
                int tActActual = (Int32)Negocio.GPSNE.intTipoActividad;

                // Type 99 from GPSNE is stored as -1 here. Any other value also restores the
                // current job from GPSNE.
                if (tActActual == 99)
                {
                    ControlActividad.ActividadActual = -1;
                } else {
                    // Cuando es la primera carga se hace en el oncreate, el resto de veces va por onresume
                    ControlActividad.ActividadActual = tActActual;
                    ControlActividad.TrabajoActual = Negocio.GPSNE.oTrabajo;
                }

                // Cleared before grouping because Dictionary.Add throws on a key that is already
                // present. That would happen if creation ran again on this same instance with
                // groups left from the previous pass.
                dictGroup.Clear();
                // Comprobar si mostrar cerrados

                if(oConfig != null) { 
                    // When closed revisions are not to be shown, they are filtered out in the
                    // query itself rather than afterwards.
                    if (oConfig.MostrarRevisionesCerradas == 0){
                        // The text is a condition for the revisions query. With no configuration,
                        // or with MostrarRevisionesCerradas at any value other than 0, it stays
                        // empty.
                        strFiltroRevisiones = "Cerrado <> 1";
                    }
                }

                if (oConfig != null)
                {
                    // Without a workshop (tieneTaller 0), the pickups, deliveries, workshop and
                    // warehouse reservation icons are hidden. Pickups and deliveries are also left
                    // out of the job lists by the tieneTaller checks below.
                    if (oConfig.tieneTaller == 0)
                    {
                        imgRecogidas.Visibility = ViewStates.Gone;
                        imgEntregas.Visibility = ViewStates.Gone;
                        imgTaller.Visibility = ViewStates.Gone;
                        imgReservarAlmacen.Visibility = ViewStates.Gone;
                    }
                }

                // A placeholder list. The grouping loops replace it with one list per day, and the
                // combined list is assigned once grouping ends.
                oListTrabajos = new List<Trabajo>();


                List<Entidades.RevisionPlanificadaTecnico> listRev = null;


                try {
                    // If reading the preventive revisions fails and no sync is running, a full
                    // sync is forced through the refresh icon's click handler, and
                    // bRecrearActivityTrasSincronizar asks for this screen to be rebuilt once it
                    // ends. Creation stops here because listRev would be null.
                    listRev = oRevisionPlanificadaNE.GetAll(strFiltroRevisiones, "FechaPlanificada DESC", 0);
                    Negocio.Global.StopClock("Fin obtener revisiones preventivas", true);
                } catch (Exception) { 
                
                    try
                    {
                        // While a sync is already running, the exception is swallowed and creation
                        // continues past this block with listRev still null.
                        if (!sincronizando)
                        {
                            bRecrearActivityTrasSincronizar = true;
                            // PerformClick runs the refresh icon's click handler synchronously.
                            // The progress bar, the sync flags and the background sync are all in
                            // place before this creation returns.
                            FindViewById<ImageView>(Resource.Id.imgActualizarTodoIcono).PerformClick();
                            // The action bar is configured before this early return, because the
                            // normal call further down is not reached on this path.
                            configureActionBar();                            
                            return;
                        }
                    }
                    catch (Exception) { }
                }

                // All source lists are read once here, and both grouping modes work from them.
                // Pickups and deliveries only reach the groups when tieneTaller is 1.
                List<DataRow>? listCor = oAccionCorrectivaNE.GetAll(1, false);

                List<DataRow>? listIns = oAccionCorrectivaNE.GetAll(2, false);
                List<DataRow>? listAvi = oAvisoNE.GetAll(1);
                List<DataRow>? listReco = oRecogidaNE.GetAllDataRow(false, false);
                List<DataRow>? listEnt = oEntregaNE.GetAllDataRow(false, false);

                // Group IDs start at 1. The counter grows only when a group is actually added, so
                // IDs stay consecutive.
                int intId = 1;
                

                List<Trabajo> oListTrabajosFull = new List<Trabajo>(); //lista de trabajos para grupo todos

                // There are two grouping modes. When planning is not required (0), jobs are
                // grouped by their own dates. Otherwise only avisos use their own dates, and every
                // other job appears on the days its technician planning rows cover.
                if(oConfig.RequierePlanificacionTrabajoTecnico == 0)
                {
                    // Reused by every per-day loop in this mode to hold the date currently being
                    // compared.
                    DateTime dFecha;

                    // Each source gives its own date list. Their individual order does not matter,
                    // because the merged list is sorted again once all sources are added.
                    oListFechas = (from r in listRev.AsEnumerable()
                                   where r.FechaPlanificada != null
                                   orderby r.FechaPlanificada
                                   select r.FechaPlanificada).ToList();

                    // Rows whose FechaPrevista is DBNull contribute no date, and the per-day loops
                    // skip them too. Such rows never appear in any group in this mode.
                    var listFechaInst = (from c in listCor.AsEnumerable()
                                         where c["FechaPrevista"] != DBNull.Value
                                         orderby c.Field<DateTime>("FechaPrevista")
                                         select c.Field<DateTime>("FechaPrevista")).ToList();

                    var listFechaCorr = (from c in listIns.AsEnumerable()
                                         where c["FechaPrevista"] != DBNull.Value
                                         orderby c.Field<DateTime>("FechaPrevista")
                                         select c.Field<DateTime>("FechaPrevista")).ToList();

                    var listFechAvisos = (from av in listAvi.AsEnumerable()
                                          where av["fechaUltimaModificacion"] != DBNull.Value
                                          orderby av.Field<DateTime>("fechaUltimaModificacion")
                                          select av.Field<DateTime>("fechaUltimaModificacion")).ToList();

                    // Avisos without a last-modification date fall back to their registration
                    // date. The two queries are disjoint, so each aviso contributes exactly one
                    // date.
                    var listFechAvisosReg = (from av in listAvi.AsEnumerable()
                                             where av["fechaRegistro"] != DBNull.Value && av["fechaUltimaModificacion"] == DBNull.Value
                                             orderby av.Field<DateTime>("fechaRegistro")
                                             select av.Field<DateTime>("fechaRegistro")).ToList();

                    var listFechaRecogidas = (from re in listReco.AsEnumerable()
                                              where re["FechaPrevista"] != DBNull.Value
                                              orderby re.Field<DateTime>("FechaPrevista")
                                              select re.Field<DateTime>("FechaPrevista")).ToList();

                    var listFechaEntregas = (from en in listEnt.AsEnumerable()
                                             where en["FechaPrevista"] != DBNull.Value
                                             orderby en.Field<DateTime>("FechaPrevista")
                                             select en.Field<DateTime>("FechaPrevista")).ToList();

                    oListFechas.AddRange(listFechaInst);
                    oListFechas.AddRange(listFechaCorr);
                    oListFechas.AddRange(listFechAvisos);
                    oListFechas.AddRange(listFechAvisosReg);

                    // Any tieneTaller value other than 1 keeps pickup and delivery dates out of
                    // the groups. At 0 the matching icons are also hidden.
                    if (oConfig.tieneTaller == 1)
                    {
                        oListFechas.AddRange(listFechaRecogidas);
                        oListFechas.AddRange(listFechaEntregas);
                    }

                    // Dates are cut to the day and deduplicated, so each calendar day gets one
                    // group. For example, jobs at 10:30 and 16:00 on the same day both land in a
                    // single group for that day.
                    oListFechas = (from f in oListFechas.AsEnumerable()
                                   orderby f
                                   select f.Date).Distinct().ToList();


                    // Every source list is scanned once per day, so the work grows with the number
                    // of days times the number of rows. Each row lands only in the group of its
                    // own calendar day.
                    foreach (DateTime oFecha in oListFechas)
                    {
                        GrupoFecha oGF = new GrupoFecha();
                        oGF.ID = intId;
                        oGF.Fecha = oFecha;
                        // A fresh list per day keeps each day's jobs apart. The group gets its own
                        // copy of them only at the end of the iteration.
                        oListTrabajos = new List<Trabajo>();
                        foreach (var oRev in listRev)
                        {
                            if (oRev.FechaPlanificada != null)
                            {
                                dFecha = oRev.FechaPlanificada;
                                // Only the calendar day is compared. For example, a revision
                                // planned at 14:20 on the 3rd matches the group dated the 3rd at
                                // 00:00.
                                if (dFecha.Date == oFecha.Date)
                                {
                                    Trabajo oTrabajo = new Trabajo();
                                    oTrabajo.Item = oRev;
                                    oListTrabajos.Add(oTrabajo);
                                }
                            }
                        }

                        // Rows from GetAll(1) and GetAll(2) are handled the same way: each
                        // matching DataRow is wrapped in a new Trabajo as its Item.
                        foreach (DataRow oInstalacion in listCor)
                        {
                            if (!oInstalacion["FechaPrevista"].Equals(DBNull.Value))
                            {
                                dFecha = oInstalacion.Field<DateTime>("FechaPrevista");

                                if (dFecha.Date == oFecha.Date)
                                {
                                    Trabajo oTrabajo = new Trabajo();
                                    oTrabajo.Item = oInstalacion;
                                    oListTrabajos.Add(oTrabajo);
                                }
                            }
                        }

                        foreach (DataRow oInstalacion in listIns)
                        {
                            if (!oInstalacion["FechaPrevista"].Equals(DBNull.Value))
                            {
                                dFecha = oInstalacion.Field<DateTime>("FechaPrevista");

                                if (dFecha.Date == oFecha.Date)
                                {
                                    Trabajo oTrabajo = new Trabajo();
                                    oTrabajo.Item = oInstalacion;
                                    oListTrabajos.Add(oTrabajo);
                                }
                            }
                        }

                        // This uses the same rule as the date lists above: the last-modification
                        // date if present, otherwise the registration date. An aviso therefore
                        // shows in exactly one day group.
                        foreach (DataRow oAviso in listAvi)
                        {
                            if (!oAviso["fechaUltimaModificacion"].Equals(DBNull.Value))
                            {
                                dFecha = oAviso.Field<DateTime>("fechaUltimaModificacion");

                                if (dFecha.Date == oFecha.Date)
                                {
                                    Trabajo oTrabajo = new Trabajo();
                                    oTrabajo.Item = oAviso;
                                    oListTrabajos.Add(oTrabajo);
                                }
                            }
                            if (oAviso["fechaUltimaModificacion"].Equals(DBNull.Value))
                            {
                                dFecha = oAviso.Field<DateTime>("fechaRegistro");

                                if (dFecha.Date == oFecha.Date)
                                {
                                    Trabajo oTrabajo = new Trabajo();
                                    oTrabajo.Item = oAviso;
                                    oListTrabajos.Add(oTrabajo);
                                }
                            }
                        }

                        if (oConfig.tieneTaller == 1)
                        {

                            foreach (DataRow oRecogida in listReco)
                            {
                                if (!oRecogida["FechaPrevista"].Equals(DBNull.Value))
                                {
                                    dFecha = oRecogida.Field<DateTime>("FechaPrevista");

                                    if (dFecha.Date == oFecha.Date)
                                    {
                                        bool MostrarRecoVincRevSiFechas = true;

                                        // A pickup linked to a revision is hidden when that
                                        // revision is planned for the same day, because the
                                        // revision already represents that visit.
                                        // MostrarRecogidasVinculadasRevision forces it to show
                                        // anyway. If the linked revision is not in listRev, the
                                        // pickup is shown.
                                        if (oRecogida["codigorevision"] != DBNull.Value && oRecogida["codigorevision"] != "")
                                        {
                                            // The linked revision is looked up in listRev, which
                                            // already excludes closed revisions when the
                                            // configuration hides them. A pickup linked to such a
                                            // revision finds no match and is shown.
                                            string codigorevision = oRecogida.Field<string>("codigorevision");

                                            Entidades.RevisionPlanificadaTecnico oModelRevisionElse = listRev.Where(r => r.Codigo.Equals(codigorevision)).FirstOrDefault();

                                            if (oModelRevisionElse != null) { 

                                                // The same-day test compares the ToShortDateString2
                                                // texts of both dates, so only the day counts and
                                                // the time is ignored.
                                                if (oRecogida["FechaPrevista"] != DBNull.Value && Entidades.DateTimeExtensions.ToShortDateString2(oModelRevisionElse.FechaPlanificada) == Entidades.DateTimeExtensions.ToShortDateString2(oRecogida.Field<DateTime>("FechaPrevista")))
                                                {
                                                    MostrarRecoVincRevSiFechas = false;
                                                }

                                            }

                                        }

                                        // Taller General
                                        if (MostrarRecoVincRevSiFechas || DataProvider.MostrarRecogidasVinculadasRevision) {

                                            Trabajo oTrabajo = new Trabajo();
                                            oTrabajo.Item = oRecogida;
                                            oListTrabajos.Add(oTrabajo);
                                        }
                                    }
                                }
                            }

                            // Deliveries have no revision-link check. Every delivery whose
                            // FechaPrevista falls on this day is listed.
                            foreach (DataRow oEntrega in listEnt)
                            {
                                if (!oEntrega["FechaPrevista"].Equals(DBNull.Value))
                                {
                                    dFecha = oEntrega.Field<DateTime>("FechaPrevista");

                                    if (dFecha.Date == oFecha.Date)
                                    {
                                        Trabajo oTrabajo = new Trabajo();
                                        oTrabajo.Item = oEntrega;
                                        oListTrabajos.Add(oTrabajo);
                                    }
                                }
                            }


                        }

                        // OrderBy is stable, so jobs with equal Fecha keep the order they were
                        // added in: revisions, the two GetAll lists, avisos, pickups, then
                        // deliveries.
                        oListTrabajos = (from t in oListTrabajos.AsEnumerable()
                                         orderby t.Fecha //Esto es que tal vez puedo evitarmelo, porque con el order by Fecha del SQL
                                         select t).ToList();

                        // The group stores its jobs as objects. These are the same Trabajo
                        // instances that are appended to the full list.
                        List<object> oLoG = new List<object>();
                        oLoG.AddRange(oListTrabajos);

                        oGF.ListTrabajos = oLoG;

                        // Appending day by day keeps the full list ordered by group first and then
                        // by each day's own order.
                        oListTrabajosFull.AddRange(oListTrabajos);

                        // Dictionary keys are zero-based while group IDs start at 1. Key n always
                        // holds the group with ID n+1.
                        dictGroup.Add(intId - 1, oGF);
                        intId++;


                    }

                }else
                {
                    //PLANIFICADOS

                    var listFechAvisos = (from av in listAvi.AsEnumerable()
                                          where av["fechaUltimaModificacion"] != DBNull.Value
                                          orderby av.Field<DateTime>("fechaUltimaModificacion")
                                          select av.Field<DateTime>("fechaUltimaModificacion")).ToList();

                    var listFechAvisosReg = (from av in listAvi.AsEnumerable()
                                             where av["fechaRegistro"] != DBNull.Value && av["fechaUltimaModificacion"] == DBNull.Value
                                             orderby av.Field<DateTime>("fechaRegistro")
                                             select av.Field<DateTime>("fechaRegistro")).ToList();

                    oListFechas.AddRange(listFechAvisos);
                    oListFechas.AddRange(listFechAvisosReg);

                    foreach (DateTime oFechaAviso in oListFechas)
                    {
                        foreach (DataRow oAviso in listAvi)
                        {
                            if (!oAviso["fechaUltimaModificacion"].Equals(DBNull.Value))
                            {
                                DateTime dFechaAviso = oAviso.Field<DateTime>("fechaUltimaModificacion");

                                if (dFechaAviso.Date == oFechaAviso)
                                {
                                    Trabajo oTrabajo = new Trabajo();
                                    oTrabajo.Item = oAviso;
                                    oTrabajo.FechaPlanificador = oTrabajo.Fecha;
                                    oListTrabajos.Add(oTrabajo);
                                }
                            }
                            if (oAviso["fechaUltimaModificacion"].Equals(DBNull.Value))
                            {
                                DateTime dFechaAviso = oAviso.Field<DateTime>("fechaRegistro");

                                if (dFechaAviso.Date == oFechaAviso)
                                {
                                    Trabajo oTrabajo = new Trabajo();
                                    oTrabajo.Item = oAviso;
                                    oTrabajo.FechaPlanificador = oTrabajo.Fecha;
                                    oListTrabajos.Add(oTrabajo);
                                }
                            }
                        }
                    }

                    // The table can hold planning rows of any technician. Every query on it below
                    // filters on DataProvider.IdObjTecnico.
                    DataTable dtPlanTrab = oPlanificarTrabajoTecnicoNE.GetDataTable();

                    //Añadir fechas de planificacion
                    if (dtPlanTrab != null && dtPlanTrab.Rows.Count > 0)
                    {
                        // Any guards the Min and Max below, which throw on an empty sequence. A
                        // technician with no planning rows therefore adds no days here.
                        if (dtPlanTrab.AsEnumerable().Where(f => f.Field<int>("IdObjTecnico").Equals(DataProvider.IdObjTecnico)).Any())
                        {
                            // For example, one row from the 3rd 09:00 to the 3rd 17:00 and another
                            // from the 6th 08:00 to the 7th 10:00 give the range from the 3rd to
                            // the 7th.
                            DateTime dPlanDesde = (from f in dtPlanTrab.AsEnumerable()
                                                   where f.Field<int>("IdObjTecnico").Equals(DataProvider.IdObjTecnico)
                                                   select f.Field<DateTime>("fechahorainicio").Date).Min();
                            DateTime dPlanHasta = (from f in dtPlanTrab.AsEnumerable()
                                                   where f.Field<int>("IdObjTecnico").Equals(DataProvider.IdObjTecnico)
                                                   select f.Field<DateTime>("fechahorafin").Date).Max();

                            // Every day from the earliest planned start to the latest planned end
                            // is added, including days with no planning row. Days that end up with
                            // no jobs are dropped at the count check below.
                            for (DateTime dDia = dPlanDesde.Date; dDia.Date <= dPlanHasta.Date; dDia = dDia.AddDays(1))
                            {
                                oListFechas.Add(dDia.Date);
                            }
                        }
                    }

                    // Aviso timestamps and planning days are cut to the day and deduplicated
                    // together. Each calendar day is then walked once.
                    oListFechas = (from f in oListFechas.AsEnumerable()
                                   orderby f
                                   select f.Date).Distinct().ToList();


                    // Read once for all days, and used only when oConfigMasterMind is not null.
                    DataTable dtPlanMasterMind = new Negocio.NAVISION_MasterMind_PlanificacionNE().GetDataTable();



                    // Each day is built from scratch. Avisos come by their own date, revisions,
                    // correctives and installations by covering planning rows, and pickups and
                    // deliveries follow when a workshop exists.
                    foreach (DateTime dFecha in oListFechas)
                    {
                        GrupoFecha oGF = new GrupoFecha();
                        oGF.ID = intId;
                        oGF.Fecha = dFecha;
                        oListTrabajos = new List<Trabajo>();

                        foreach (DataRow oAviso in listAvi)
                        {
                            // This is the same fallback to fechaRegistro as in own-date mode,
                            // written as a single expression.
                            DateTime dFechaAviso = oAviso["fechaUltimaModificacion"].Equals(DBNull.Value)
                                ? oAviso.Field<DateTime>("fechaRegistro")
                                : oAviso.Field<DateTime>("fechaUltimaModificacion");

                            if (dFechaAviso.Date == dFecha)
                            {
                                Trabajo oTrabajo = new Trabajo();
                                oTrabajo.Item = oAviso;
                                // An aviso has no planning row, so its own Fecha is used as its
                                // position within the day.
                                oTrabajo.FechaPlanificador = oTrabajo.Fecha;
                                oListTrabajos.Add(oTrabajo);
                            }
                        }

                        List<Entidades.RevisionPlanificadaTecnico> oListRevisionesReg = new List<Entidades.RevisionPlanificadaTecnico>();
                        if (oConfigMasterMind == null)
                        {
                            // A day matches a planning row when it falls between the start's date
                            // and the full end timestamp. For example, a row from the 3rd 09:00 to
                            // the 5th 12:00 covers the 3rd, 4th and 5th, because the 5th at 00:00
                            // is not later than 12:00.
                            oListRevisionesReg = (from c in listRev.AsEnumerable()
                                                  join p in dtPlanTrab.AsEnumerable()
                                                  on c.Codigo equals p.Field<string>("CodigoDocumentoVinculado")
                                                  where p.Field<int>("IdObjTecnico").Equals(DataProvider.IdObjTecnico)
                                                  && dFecha >= p.Field<DateTime>("fechahorainicio").Date
                                                  && dFecha <= p.Field<DateTime>("fechahorafin")
                                                  select c).ToList();
                        } else {
                            // With a MasterMind configuration present, revisions are also joined
                            // to their MasterMind planning, and only those with
                            // completadoMasterMind equal to 0 are kept.
                            oListRevisionesReg = (from c in listRev.AsEnumerable()
                                                  join p in dtPlanTrab.AsEnumerable()
                                                  on c.Codigo equals p.Field<string>("CodigoDocumentoVinculado")
                                                  join pm in dtPlanMasterMind.AsEnumerable()
                                                  on p.Field<int>("IdObjeto") equals pm.Field<int>("idObjPlanificacionTrabajoTecnico")
                                                  where p.Field<int>("IdObjTecnico").Equals(DataProvider.IdObjTecnico)
                                                  && dFecha >= p.Field<DateTime>("fechahorainicio").Date
                                                  && dFecha <= p.Field<DateTime>("fechahorafin")
                                                  && pm.Field<byte>("completadoMasterMind").Equals(0)
                                                  select c).ToList();
                        }


                        foreach (Entidades.RevisionPlanificadaTecnico oRevision in oListRevisionesReg)
                        {

                            // A revision can have several planning rows covering this day. The
                            // earliest start among them is used for ordering within the day. The
                            // join above guarantees at least one such row, so Min has input.
                            DateTime dateRevision_inicioFirst = (from f in dtPlanTrab.AsEnumerable()
                                                                 where f.Field<int>("IdObjTecnico").Equals(DataProvider.IdObjTecnico)
                                                                       && f.Field<string>("CodigoDocumentoVinculado").Equals(oRevision.Codigo)
                                                                       && dFecha >= f.Field<DateTime>("fechahorainicio").Date && dFecha <= f.Field<DateTime>("fechahorafin")
                                                                 select f.Field<DateTime>("fechahorainicio")).Min();

                                // For example, if covering rows start at 11:00 and 08:30 on this
                                // day, the revision is ordered at 08:30.
                                Trabajo oTrabajo = new Trabajo();
                                oTrabajo.Item = oRevision;
                                oTrabajo.FechaPlanificador = dateRevision_inicioFirst;
                                oListTrabajos.Add(oTrabajo);

                        }

                        // Correctives are matched to planning rows by Codigo against
                        // CodigoDocumentoVinculado. They use the same day-coverage test as
                        // revisions.
                        foreach (DataRow oCorrectivo in (from c in listCor.AsEnumerable()
                                                         join p in dtPlanTrab.AsEnumerable()
                                                         on c.Field<string>("Codigo") equals p.Field<string>("CodigoDocumentoVinculado")
                                                         where p.Field<int>("IdObjTecnico").Equals(DataProvider.IdObjTecnico)
                                                         && dFecha >= p.Field<DateTime>("fechahorainicio").Date
                                                         && dFecha <= p.Field<DateTime>("fechahorafin")
                                                         select c).ToList())
                        {
                            DateTime dateCorrectivo_IFirst = (from f in dtPlanTrab.AsEnumerable()
                                                              where f.Field<int>("IdObjTecnico").Equals(DataProvider.IdObjTecnico)
                                                                     && f.Field<string>("CodigoDocumentoVinculado").Equals(oCorrectivo.Field<string>("Codigo"))
                                                                     && dFecha >= f.Field<DateTime>("fechahorainicio").Date && dFecha <= f.Field<DateTime>("fechahorafin")
                                                              select f.Field<DateTime>("fechahorainicio")).Min();

                            Trabajo oTrabajo = new Trabajo();
                            oTrabajo.Item = oCorrectivo;
                            oTrabajo.FechaPlanificador = dateCorrectivo_IFirst;
                            oListTrabajos.Add(oTrabajo);
                        }

                        foreach (DataRow oInstalacion in (from c in listIns.AsEnumerable()
                                                          join p in dtPlanTrab.AsEnumerable()
                                                          on c.Field<string>("Codigo") equals p.Field<string>("CodigoDocumentoVinculado")
                                                          where p.Field<int>("IdObjTecnico").Equals(DataProvider.IdObjTecnico) && dFecha >= p.Field<DateTime>("fechahorainicio").Date
                                                          && dFecha <= p.Field<DateTime>("fechahorafin")
                                                          select c).ToList())
                        {
                            DateTime dateInstalacion_IFirst = (from f in dtPlanTrab.AsEnumerable()
                                                              where f.Field<int>("IdObjTecnico").Equals(DataProvider.IdObjTecnico)
                                                                     && f.Field<string>("CodigoDocumentoVinculado").Equals(oInstalacion.Field<string>("Codigo"))
                                                                     && dFecha >= f.Field<DateTime>("fechahorainicio").Date && dFecha <= f.Field<DateTime>("fechahorafin")
                                                              select f.Field<DateTime>("fechahorainicio")).Min();

                            Trabajo oTrabajo = new Trabajo();
                            oTrabajo.Item = oInstalacion;
                            oTrabajo.FechaPlanificador = dateInstalacion_IFirst;
                            oListTrabajos.Add(oTrabajo);
                        }


                        // As in own-date mode, pickups and deliveries are placed only when
                        // tieneTaller is 1.
                        if (oConfig.tieneTaller == 1)
                        {
                            // One pickup can join several planning rows on the same day, so
                            // Distinct keeps it from being listed twice.
                            foreach (DataRow oRecogida in (from f in dtPlanTrab.AsEnumerable()
                                                           join r in listReco.AsEnumerable()
                                                              on f.Field<string>("CodigoDocumentoVinculado") equals r.Field<string>("Codigo")
                                                           where f.Field<int>("IdObjTecnico").Equals(DataProvider.IdObjTecnico) &&
                                                              dFecha >= f.Field<DateTime>("fechahorainicio").Date
                                                              && dFecha <= f.Field<DateTime>("fechahorafin")
                                                           select r).Distinct().ToList())
                            {

                                bool MostrarRecoVincRevSiFechas = true;

                                // The revision-link check runs only for a pickup whose
                                // codigorevision holds a value.
                                if (oRecogida["codigorevision"] != DBNull.Value && oRecogida["codigorevision"] != "") { 
                                    string codigorevision = oRecogida.Field<string>("codigorevision");

                                    // As in own-date mode, a revision that is missing from listRev
                                    // leaves the pickup shown.
                                    var oModelRevision = (from r in listRev.AsEnumerable()
                                                          where r.Codigo.Equals(codigorevision)
                                                          select r).FirstOrDefault();

                                    if (oModelRevision != null) { 

                                        // The same-day check here compares the first planning
                                        // start of the revision and of the pickup, taken over all
                                        // of their planning rows rather than only the rows for
                                        // this day.
                                        DateTime dateRevision_I = (from f in dtPlanTrab.AsEnumerable()
                                                                    where f.Field<int>("IdObjTecnico").Equals(DataProvider.IdObjTecnico)
                                                                        && f.Field<string>("CodigoDocumentoVinculado").Equals(codigorevision)
                                                                    select f.Field<DateTime>("fechahorainicio")).FirstOrDefault();


                                        // FirstOrDefault takes the first matching row in table
                                        // order, not the earliest one. It yields DateTime.MinValue
                                        // when the revision has no planning row for this
                                        // technician.
                                        DateTime dateReco_I = (from f in dtPlanTrab.AsEnumerable()
                                                                where f.Field<int>("IdObjTecnico").Equals(DataProvider.IdObjTecnico) 
                                                                && f.Field<string>("CodigoDocumentoVinculado").Equals(oRecogida["Codigo"])
                                                                select f.Field<DateTime>("fechahorainicio")).FirstOrDefault();

                                        if (Entidades.DateTimeExtensions.ToShortDateString2(dateRevision_I) == Entidades.DateTimeExtensions.ToShortDateString2(dateReco_I))
                                        {
                                            MostrarRecoVincRevSiFechas = false;
                                        }
                                    }
                                }


                                // The pickup is listed unless the same-day rule hid it, and
                                // MostrarRecogidasVinculadasRevision lists it even then.
                                if (MostrarRecoVincRevSiFechas || DataProvider.MostrarRecogidasVinculadasRevision) { 

                                    // Only rows covering this day count for the ordering value,
                                    // unlike the same-day check above, which looks at all rows.
                                    DateTime dateRecogida_IFirst = (from f in dtPlanTrab.AsEnumerable()
                                                                    where f.Field<int>("IdObjTecnico").Equals(DataProvider.IdObjTecnico)
                                                                           && f.Field<string>("CodigoDocumentoVinculado").Equals(oRecogida.Field<string>("Codigo"))
                                                                           && dFecha >= f.Field<DateTime>("fechahorainicio").Date && dFecha <= f.Field<DateTime>("fechahorafin")
                                                                    select f.Field<DateTime>("fechahorainicio")).Min();

                                    Trabajo oTrabajo = new Trabajo();
                                    oTrabajo.Item = oRecogida;
                                    oTrabajo.FechaPlanificador = dateRecogida_IFirst;
                                    oListTrabajos.Add(oTrabajo);
                                }
                            }

                            // Deliveries skip the revision-link check. They are listed on every
                            // day that one of their planning rows covers.
                            foreach (DataRow oEntrega in (from f in dtPlanTrab.AsEnumerable()
                                                          join e in listEnt.AsEnumerable()
                                                             on f.Field<string>("CodigoDocumentoVinculado") equals e.Field<string>("Codigo")
                                                          where f.Field<int>("IdObjTecnico").Equals(DataProvider.IdObjTecnico)
                                                             && dFecha >= f.Field<DateTime>("fechahorainicio").Date && dFecha <= f.Field<DateTime>("fechahorafin")
                                                          select e).Distinct().ToList())
                            {
                                DateTime dateEntrega_IFirst = (from f in dtPlanTrab.AsEnumerable()
                                                                where f.Field<int>("IdObjTecnico").Equals(DataProvider.IdObjTecnico)
                                                                       && f.Field<string>("CodigoDocumentoVinculado").Equals(oEntrega.Field<string>("Codigo"))
                                                                       && dFecha >= f.Field<DateTime>("fechahorainicio").Date && dFecha <= f.Field<DateTime>("fechahorafin")
                                                                select f.Field<DateTime>("fechahorainicio")).Min();

                                Trabajo oTrabajo = new Trabajo();
                                oTrabajo.Item = oEntrega;
                                oTrabajo.FechaPlanificador = dateEntrega_IFirst;
                                oListTrabajos.Add(oTrabajo);
                            }
                        }


                        // Unlike the other mode, a group is created only when the day has jobs.
                        // Group IDs therefore stay consecutive with no empty days.
                        if (oListTrabajos.Count > 0) { 
                            // Jobs are ordered by their earliest planned start within the day.
                            // Avisos join the same order through their own timestamp.
                            oListTrabajos = (from t in oListTrabajos.AsEnumerable()
                                             orderby t.FechaPlanificador
                                             select t).ToList();

                            List<object> oLoG = new List<object>();
                            oLoG.AddRange(oListTrabajos);

                            oGF.ListTrabajos = oLoG;

                            oListTrabajosFull.AddRange(oListTrabajos);

                            dictGroup.Add(intId - 1, oGF);
                            intId++;
                        }

                    }
                }


                // From here on, oListTrabajos is the combined list of all groups. The per-day list
                // from the last iteration is dropped.
                oListTrabajos = oListTrabajosFull;


                // The initial list is captured on a fresh start, or whenever none exists yet, and
                // queued notifications are processed only then.
                if (bundle == null || oListTrabajosInicial == null) { 
                    oListTrabajosInicial = oListTrabajos;
                    Notifications.ProcesarColaNotificaciones();
                }

                if (bundle == null)
                {
                    // Only a fresh start sets this. A recreated instance keeps the default false.
                    logueado = true;
                }                



                // The default date filter is set only when there are jobs. With an empty list,
                // fechamin and fechamax keep whatever they held before.
                if (oListTrabajos.Count > 0)
                {               // Fechas activas por defecto

                    // In this mode every job's day is in oListFechas, so the list is not empty
                    // whenever jobs exist, and Min and Max have input.
                    if (oConfig.RequierePlanificacionTrabajoTecnico == 0)
                    {
                        DateTime datemin = (from f in oListFechas.AsEnumerable()
                                            orderby f
                                            select f.Date).Min();

                        DateTime datemax = (from f in oListFechas.AsEnumerable()
                                            orderby f
                                            select f.Date).Max();

                        // dFechaHastaActual is assigned twice. The second value, after the
                        // end-of-day shift, is the one that stays.
                        dFechaDesdeActual = datemin;
                        dFechaHastaActual = datemax;


                        // datemax comes from a value already cut to the day, so it is always
                        // midnight. It is moved to 23:59:59 so that jobs later on the last day
                        // still fall inside the range. For example, the 12th at 00:00 becomes the
                        // 12th at 23:59:59.
                        if (datemax.Hour == 0 && datemax.Minute == 0 && datemax.Second == 0)
                        {
                            datemax = datemax.AddHours(23);
                            datemax = datemax.AddMinutes(59);
                            datemax = datemax.AddSeconds(59);
                        }

                        dFechaHastaActual = datemax;




                        // The quoted slashes stay literal. An unquoted / in a .NET format string
                        // would be replaced by the culture's date separator.
                        fechamin = datemin.ToString("dd'/'MM'/'yyyy");
                        fechamax = datemax.ToString("dd'/'MM'/'yyyy");

                        // The static text copies are what the rotation path keeps when the bundle
                        // holds an empty value.
                        dFechaDesdeAux = fechamin;
                        dFechaHastaAux = fechamax;
                    } else
                    {
                        // The planning table is read again here instead of reusing the one from
                        // the grouping branch.
                        DataTable dtPlanTrab = oPlanificarTrabajoTecnicoNE.GetDataTable();

                        if(dtPlanTrab != null)
                        {
                            if (dtPlanTrab.AsEnumerable().Where(f => f.Field<int>("IdObjTecnico").Equals(DataProvider.IdObjTecnico)).Any())
                            {
                                
                                // In planned mode, the filter range spans this technician's
                                // planning rows, from the earliest start day to the latest end
                                // day. The same end-of-day extension is applied as in the other
                                // mode.
                                DateTime dateRevision_I = (from f in dtPlanTrab.AsEnumerable()
                                                                 where f.Field<int>("IdObjTecnico").Equals(DataProvider.IdObjTecnico)
                                                                 select f.Field<DateTime>("fechahorainicio").Date).Min();
                                DateTime dateCorrectivo_IFirst = (from f in dtPlanTrab.AsEnumerable()
                                                                    where f.Field<int>("IdObjTecnico").Equals(DataProvider.IdObjTecnico)
                                                                    select f.Field<DateTime>("fechahorafin").Date).Max();

                                fechamin = Entidades.DateTimeExtensions.ToShortDateString2(dateRevision_I);
                                fechamax = Entidades.DateTimeExtensions.ToShortDateString2(dateCorrectivo_IFirst);

                                // For example, a latest end on the 5th at 12:00 is cut to the 5th
                                // at 00:00 and then shifted to 23:59:59. fechamax was already
                                // taken from the unshifted day.
                                if (dateCorrectivo_IFirst.Hour == 0 && dateCorrectivo_IFirst.Minute == 0 && dateCorrectivo_IFirst.Second == 0)
                                {
                                    dateCorrectivo_IFirst = dateCorrectivo_IFirst.AddHours(23);
                                    dateCorrectivo_IFirst = dateCorrectivo_IFirst.AddMinutes(59);
                                    dateCorrectivo_IFirst = dateCorrectivo_IFirst.AddSeconds(59);
                                }

                                dFechaDesdeActual = dateRevision_I;
                                dFechaHastaActual = dateCorrectivo_IFirst;


                                dFechaDesdeAux = fechamin;
                                dFechaHastaAux = fechamax;

                                titulofiltro = "[ " + fechamin + " - " + fechamax + " ]";
                            }
                        }

                    }



                    // In planned mode without planning rows for this technician, the texts are not
                    // set above. The title then shows whatever they held before, which is empty on
                    // a fresh instance.
                    titulofiltro = "[ " + fechamin + " - " + fechamax + " ]";
                }

                // Called here for the default range, and called again after a saved filter has
                // been restored.
                configureActionBar();

                bTienebundle = false;
                // A saved bundle means the activity is being recreated, for example after a
                // rotation. The filter the user had is reapplied from the saved values in place of
                // the defaults computed above.
                if (bundle != null)
                {
                    bTienebundle = true;
                    string dFechaDesde = "";
                    string dFechaHasta = "";
                    // Filtra si viene de la rotacion
                    CancelarTareaPrevia();
                    // Any background task from before and its progress bar are stopped before the
                    // saved filter is applied.
                    FinalizarProgressBar();



                    try
                    {
                        // Missing saved dates default to today. A saved value that cannot be
                        // parsed also falls back to today.
                        dFechaDesde = bundle.GetString("dFechaDesde", Entidades.DateTimeExtensions.ToShortDateString2(DateTime.Today));
                        dFechaHasta = bundle.GetString("dFechaHasta", Entidades.DateTimeExtensions.ToShortDateString2(DateTime.Today));
                        // This local shadows the static field of the same name, which is why the
                        // later assignment is written Trabajos.centros. It is null when no array
                        // was saved.
                        int[] centros = bundle.GetIntArray("centros");
                        // GetInt returns 0 for a missing key, so a bundle without a saved state
                        // gives state 0.
                        int estado = bundle.GetInt("estado");

                        // An empty saved text leaves the static value unchanged. That value may be
                        // the default computed above or one kept from an earlier instance.
                        if (dFechaDesde != "")
                        {
                            dFechaDesdeAux = dFechaDesde.Trim();
                        }

                        if (dFechaHasta != "")
                        {
                            dFechaHastaAux = dFechaHasta.Trim();
                        }

                        try
                        {
                            dFechaDesdeActual = dFechaDesdeAux.ToDateTime();
                        }
                        catch (System.Exception)
                        {
                            dFechaDesdeActual = DateTime.Today;
                            dFechaDesde = DateTime.Today.ToShortDateString2();
                        }

                        try
                        {
                            dFechaHastaActual = dFechaHastaAux.ToDateTime();
                        }
                        catch (System.Exception)
                        {
                            dFechaHastaActual = DateTime.Today;
                            dFechaHasta = DateTime.Today.ToShortDateString2();
                        }

                        Trabajos.centros = centros;
                        estadoAux = estado;
                        filtroEstado = estadoAux;

                        // The restored range and state replace the defaults. The saved end date is
                        // used as parsed, without the end-of-day shift applied to computed ranges.
                        FiltrarListaTrabajos(centros, Trabajos.dFechaDesdeActual, Trabajos.dFechaHastaActual, estado, true);

                        titulofiltro = "[ " + dFechaDesdeAux + " - " + dFechaHastaAux + " ]";
                        configureActionBar();
                    }
                    catch (System.Exception ex)
                    {
                        // A failure while restoring is only logged. Creation keeps whatever range
                        // and title were already set.
                        Datos.Consola.WriteLine("Error en rotacion: " + ex.Message + " desde:" + dFechaDesde + " hasta:" + dFechaHasta);
                    }

                }
                

                if (oListTrabajos != null)
                {     

                    // The cast assumes that every job with TipoEntidad "AccionCorrectiva" holds a
                    // DataRow. tipoOrdenTrabajo 1 and 2 match the GetAll(1) and GetAll(2) lists
                    // loaded above.
                    oCorrectivosList = oListTrabajos.Where(x => x.TipoEntidad == "AccionCorrectiva").Select(t => t.Item).Cast<DataRow>().ToList();

                    // The column value is boxed, and object.Equals compares type as well as value.
                    // A stored value matches only when it is an int equal to 1, or to 2 in the
                    // next query.
                    bTieneCorrectivos = (from x in oCorrectivosList.AsEnumerable()
                                         where x["tipoOrdenTrabajo"].Equals(1)
                                         select x).Any();

                    bTieneInstalaciones = (from x in oCorrectivosList.AsEnumerable()
                                           where x["tipoOrdenTrabajo"].Equals(2)
                                           select x).Any();
                }

                // Icon visibility is recomputed here, because at the earlier check both flags were
                // still their initial true. Technicians who cannot create jobs see the correctives
                // and installations icons only when they actually have such jobs.
                if (!TecnicoNE.PuedeCrearTrabajo())
                {
                    if (imgInstalaciones != null)
                    {
                        if (!bTieneInstalaciones)
                            imgInstalaciones.Visibility = ViewStates.Gone;
                        else
                            imgInstalaciones.Visibility = ViewStates.Visible;
                    }


                    if (imgCorrectivos != null)
                    {
                        if (!bTieneCorrectivos)
                            imgCorrectivos.Visibility = ViewStates.Gone;
                        else
                            imgCorrectivos.Visibility = ViewStates.Visible;
                    }

                    if (imgAvisos != null)
                    {
                        imgAvisos.Visibility = ViewStates.Visible;
                    }
                }
                else {
                    // Technicians who can create jobs always see the correctives and installations
                    // icons, whether or not they have such jobs. The avisos icon is shown in both
                    // cases.
                    if (imgInstalaciones != null)
                    {
                            imgInstalaciones.Visibility = ViewStates.Visible;
                    }


                    if (imgCorrectivos != null)
                    {
                            imgCorrectivos.Visibility = ViewStates.Visible;
                    }

                    if (imgAvisos != null)
                    {
                        imgAvisos.Visibility = ViewStates.Visible;
                    }
                }





                if (!bRestaurada)
                {
                    // This bar is closed inside the UI callback below, right after the adapter is
                    // set.
                    CrearProgressBar("Telrator", "Cargando listado de trabajos, por favor espere", 0, false, true);
                }

                // The thread only posts work back. RunOnUiThread called from a non-UI thread
                // queues the action, so the list is filled after the current pass on the UI thread
                // finishes.
                new System.Threading.Thread(new System.Threading.ThreadStart(delegate
                {
                    RunOnUiThread(() =>
                    {

                        ListView oListView = FindViewById<ListView>(Resource.Id.list);
                        lvItems = oListView;
                        // The lambda reads oListTrabajos when it runs, not when the thread starts.
                        // The adapter receives a new list that holds the same job objects.
                        adapter = new AdaptadorTrabajos.AdaptadorRevisionesSincro(this, oListTrabajos.Cast<object>().ToList());
                        // Taps on a job's images reach these handlers through the adapter's
                        // events.
                        adapter.CorrectivoClickEvent += ImagenCorrectivoClick;
                        adapter.AvisoClickEvent += ImagenAvisoClick;
                        adapter.RecogidaClickEvent += ImagenRecogidaClick;
                        adapter.EntregaClickEvent += ImagenEntregaClick;
                        lvItems.Adapter = adapter;
                        lvItems.ItemLongClick += lvItems_ItemLongClick;
                        FinalizarProgressBar();

                    });

                    
                })).Start();

                // Removing the handler before adding it keeps repeated creations from subscribing
                // Notifications.PushAction more than once.
                MyFireMessagingService.PushAction -= Notifications.PushAction;
                MyFireMessagingService.PushAction += Notifications.PushAction;

            }
            catch (Java.Lang.SecurityException)
            {
                // A missing permission shows this message and opens the app's details page in
                // system settings, where permissions can be granted. Creation does not continue
                // after that.
                Consola.MostrarMensaje("Se ha producido un error porque faltan establecer permisos a la aplicación. Verifique desde la sección Ajustes -> Aplicaciones -> Telrator", "Telrator", 0, true);
                StartActivity(new Intent(
                    Android.Provider.Settings.ActionApplicationDetailsSettings,
                    Android.Net.Uri.Parse("package:" + Android.App.Application.Context.PackageName)));
            }
            catch (System.Exception ex)
            {
                // This is the same recovery as at the start of creation, reached when anything
                // above throws while the technician id is empty. The business objects are
                // recreated first so the restarted creation reads from the reloaded repository.
                try
                {
                    if (string.IsNullOrEmpty(GestorArchivos.IdTecnico))
                    {
                        // This is reset before asking and set after asking, so the question in
                        // this path is always shown, and the early path at the top then skips it.
                        bRestauradaPregunta = false;
                        UIHelper.FinalizarProgressBar();
                        FinalizarProgressBar();
                        sincronizacion_automatica_completada = true;

                        // Only a successful reload replaces the business objects and restarts
                        // creation. A failed one falls through to the shutdown below.
                        if (await Global.RecargarRepositorioGeneral())
                        {
                            oZonaNE = new ZonaNE();
                            oCentroNE = new CentroNE();
                            oClienteNE = new ClienteNE();
                            oProgRevisionEqNE = new ProgRevisionEqNE();
                            oRevisionPlanificadaNE = new RevisionPlanificadaTecnicoNE();
                            oZonaDetalleRevisionNE = new ZonaDetalleRevisionNE();
                            oConfigMasterMindNE = new NAVISION_MasterMind_ConfigNE();
                            oPlanificarTrabajoTecnicoNE = new PlanificacionTrabajoTecnicoNE();
                            oAccionCorrectivaNE = new AccionCorrectivaNE();
                            oAvisoNE = new AvisoNE();
                            oRecogidaNE = new RecogidaNE();
                            oEntregaNE = new EntregaNE();
                            oConfigNE = new ConfigNE();

                            bRestaura = true;

                            Intent.PutExtra("restaurada", 1);
                            Intent.PutExtra("restaurar", 1);
                            Intent.PutExtra("primer_acceso", true);

                            Global.PreguntarSalirApp(this, "Se están detectando falta de recursos disponibles en el dispositivo y TELRATOR puede experimentar problemas al restaurarse desde segundo plano. Por favor cierre otras aplicaciones. Se intentara reiniciar TELRATOR para evitar comportamiento no deseado. Si después de unos segundos no se reinicia, ábrala manualmente. ¿Desea salir?");
                            bRestauradaPregunta = true;

                            OnCreate(null, null);
                            return;
                        }

                        // The reload failed, so the app is shut down. The error is logged, memory
                        // is forcibly collected, the service is stopped and the whole task
                        // affinity is finished. Each step swallows its own failure so the next one
                        // still runs.
                        Datos.Consola.WriteLine("Se detecto un cierre forzado de la app desde el SO por el error: " + ex.Message);
                        Datos.Consola.WriteLine("El detalle del error es el siguiente: " + ex.ToString());
                        Datos.Log.RegisterException(ex);

                        try
                        {
                            System.GC.Collect(System.GC.MaxGeneration, System.GCCollectionMode.Forced);
                            System.GC.GetTotalMemory(true);
                        }
                        catch (Exception)
                        {
                        }

                        try
                        {
                            Intent myIntent = Global.GetItentService(this);
                            StopService(myIntent);
                        }
                        catch (Exception)
                        {
                        }
                        // Finish ends this activity. FinishAffinity also finishes the activities
                        // below it in the current task that share its affinity.
                        Finish();
                        ActivityCompat.FinishAffinity(this);
                    }
                }
                catch (Exception)
                {
                }

                // This runs for every general exception, including after the recovery branches
                // that did not return.
                Datos.Log.RegisterException(ex);
                Plugin.FirebaseCrashlytics.CrossFirebaseCrashlytics.Current.RecordException(ex);
            }
        }

        // The location listener, as the other job screens have it (Revisiones): each fix goes to
        // GPSNE, and is registered when five minutes have passed since the previous registered one.
        private Android.Locations.LocationManager _locationManager;
        private string _locationProvider;
        /// <summary>
        /// Null until the first registration, so the first fix is always registered.
        /// </summary>
        private DateTime? dUltimaFechaHoraGPS = null;

        public void OnLocationChanged(Android.Locations.Location location)
        {
            try
            {
                GPSNE.Latitud = location.Latitude;
                GPSNE.Longitud = location.Longitude;
                // For example, after a registration at 10:00, a fix at 10:03 only updates the
                // coordinates. A fix at 10:05 is registered, because the test accepts exactly five
                // minutes.
                if (!dUltimaFechaHoraGPS.HasValue || (DateTime.Now - (DateTime)dUltimaFechaHoraGPS).TotalMinutes >= 5)
                {
                    GPSNE.RegistrarGPS();
                    dUltimaFechaHoraGPS = DateTime.Now;
                }
            }
            catch (Exception)
            {
            }
        }

        public void OnProviderDisabled(string provider)
        {
            Toast.MakeText(this, "Se desactivo la detección de ubicación", ToastLength.Short).Show();
        }

        public void OnProviderEnabled(string provider)
        {
            Toast.MakeText(this, "Se activo la detección de ubicación", ToastLength.Short).Show();
        }

        public void OnStatusChanged(string provider, Android.Locations.Availability status, Bundle extras)
        {
        }

        private void InitializeLocationManager()
        {
            try
            {
                _locationManager = (Android.Locations.LocationManager)GetSystemService(Android.Content.Context.LocationService);
                // The true argument limits the list to providers that are currently enabled and
                // meet coarse accuracy.
                var acceptableLocationProviders = _locationManager.GetProviders(new Android.Locations.Criteria { Accuracy = Android.Locations.Accuracy.Coarse }, true);
                // The first acceptable provider is used, and updates are then asked with a minimum
                // distance of 1 metre. With no provider, nothing is requested and this screen
                // sends no fix to GPSNE.
                _locationProvider = acceptableLocationProviders.Any() ? acceptableLocationProviders.First() : string.Empty;
                // The screen hears the position as Revisiones asks for it: at most every 60000 ms.
                if (_locationProvider != string.Empty)
                    _locationManager.RequestLocationUpdates(_locationProvider, 60000, 1, this);
            }
            catch (Exception ex)
            {
                // The error is shown together with the name of the method that threw it.
                Consola.MostrarError(ex.Message, ex.TargetSite.Name.ToString(), "");
            }
        }

        /// <summary>Opens the next screen without the transition animation.</summary>
        private void Overridependingtransition()
        {
            try
            {
                // Zero for both resources means no enter or exit animation. Any failure is
                // ignored, so the navigation that called it carries on.
                OverridePendingTransition(0, 0);
            }
            catch (Exception)
            {
            }
        }

        /// <summary>Cancels the background task this screen started (IniciarTarea), if any.</summary>
        private void CancelarTareaPrevia()
        {
            source?.Cancel();
        }

        /// <summary>A long press on the refresh icon: its click with the view's Tag at 1, as the
        /// other lists do.</summary>
        private void ImgActualizarTodoIcono_LongClick(object sender, View.LongClickEventArgs e)
        {
            // The Tag is 1 only while the synchronous PerformClick runs, and it is cleared right
            // after. Only code run inside that click can see it.
            View view = (View)sender;
            view.Tag = 1;
            view.PerformClick();
            view.Tag = null;
        }

        /// <summary>The sync the refresh icon asked for ended: its message decides, as after any
        /// sync (GetTrabajos), whether the jobs are loaded again.</summary>
        private async void FinLlamadaSincronizacion(string pMensaje)
        {
            // The message is stored before GetTrabajos is awaited. The flag and the progress bar
            // are reset only after GetTrabajos completes.
            mensaje_sincronizacion = pMensaje;
            await GetTrabajos();
            ControlActividad.bActualizandoTodo = false;
            FinalizarProgressBar();
        }

        /// <summary>An automatic sync of all the jobs ended.</summary>
        private void Trabajos_FinSincronizarTodo(object sender, EventArgs e)
        {
            // The cast requires the raised arguments to be Revisiones.FinSincronizarArgs. Any
            // other EventArgs type throws InvalidCastException here.
            sincronizacion_automatica_completada = ((Revisiones.FinSincronizarArgs)e).completado;
        }
    }
}
