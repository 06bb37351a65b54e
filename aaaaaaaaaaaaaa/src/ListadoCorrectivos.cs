/*
 * Lists corrective-action or installation work orders, chosen by FichasCorrectivo.tipoOrdenTrabajo
 * (1 or any other value). The technician can filter them by client, center, area, location text,
 * state and date range, open one for editing, and run a sync with the server. OnCreate loads the
 * rows from AccionCorrectivaNE and derives a default date range. Without required technician
 * planning that range comes from the rows' FechaPrevista; with it, from the planning table. It
 * then builds the adapter and row handlers on the UI thread. Every filter path ends in
 * FiltrarListaCorrectivos, which re-reads all rows and hands the result to the adapter. Filter
 * state sits partly in static fields, so it outlives a recreated activity in the same process, and
 * is also written to the saved-instance bundle.
 */
using Android.Graphics;
using Android.OS;
using Android.Text;
using Android.Widget;
using System;
using System.Collections.Generic;
using Datos;
using System.Threading;
using System.Reflection;
using System.Data;
using System.Linq;
using Negocio;
using System.Threading.Tasks;
using Android.Runtime;
using Android.Content.PM;
using Android.Views;
using Entidades;
using Android.App;
using Android.Content;
using Android.Content.Res;
using Android.Net;
using FlatUI;
using static Negocio.Global;
using aaaaaaaaaaaaaa;

namespace aaaaaaaaaaaaaa
{
    /// <summary>
    /// ConfigurationChanges for orientation and screen size keeps the activity alive across a
    /// rotation, so Android calls OnConfigurationChanged instead of destroying and recreating it.
    /// The saved-bundle path in OnCreate therefore runs only when the activity is rebuilt for other
    /// reasons, such as the process being reclaimed.
    /// </summary>
    [Activity(Label = "Listado de Acciones Correctivas"
        , WindowSoftInputMode = SoftInput.AdjustPan
    , ConfigurationChanges = Android.Content.PM.ConfigChanges.Orientation | Android.Content.PM.ConfigChanges.ScreenSize
    )]
    public class ListadoCorrectivos<T> : Activity
    {
        #region Variables
        // Clases de Negocio que se necesitan en formularios principales se instancian en la definición de variable en los formularios  //
        AccionCorrectivaNE oAccionCorrectivaNE = new AccionCorrectivaNE();
        /// <summary>
        /// Rows currently shown. Every FiltrarListaCorrectivos call replaces them, and the options
        /// menu passes them to ControlActividad, so the menu works on the filtered set rather than
        /// on every row.
        /// </summary>
        List<DataRow> oListCorrectivos;
        /// <summary>
        /// First full row list, set in OnCreate or after a successful sync. CargarComboCentro
        /// builds the center combo from it, so the choices do not shrink when a filter narrows
        /// oListCorrectivos.
        /// </summary>
        List<DataRow> oListCorrectivosInicial;
        ZonaNE oZonaNE = new ZonaNE();
        CentroNE oCentroNE = new CentroNE();
        ClienteNE oClienteNE = new ClienteNE();
        private Android.Views.IMenu oMenuConfig;
        AreaNE oAreaNE = new AreaNE();
        /// <summary>
        /// True while IniciarActualizarLista runs; the sync icon ignores taps while it is set, and
        /// both the worker's finally and the UI continuation clear it.
        /// </summary>
        bool sincronizando = false;
        /// <summary>
        /// Date strings of the default range, in the form produced by ToShortDateString2. fechamin
        /// stays empty when OnCreate found no rows, and the filter dialog then falls back to the
        /// whole current year.
        /// </summary>
        private string fechamin = "";
        private string fechamax = "";
        /// <summary>
        /// Text shown after the title in the action bar, always written as "[ from - to ]" and
        /// redrawn by configureActionBar whenever it changes.
        /// </summary>
        private string titulofiltro = "";
        /// <summary>
        /// Center condition text that the apply handler of the filter dialog writes.
        /// </summary>
        private string strFiltroCorrectivos = "";
        /// <summary>
        /// Static, so the adapter and list view are shared by every instance of this activity in
        /// the process. FiltrarListaCorrectivos does nothing while adapter is null, and Dispose
        /// clears both.
        /// </summary>
        static CorrectivosListViewAdapter adapter = null;

        static Android.Widget.ListView lstCorrectivos = null;
        /// <summary>
        /// Last applied center ids and state index. OnSaveInstanceState writes them, and
        /// OnActivityResult and FinIniciarActualizarLista reapply them. A null or empty centros
        /// means all centers, and estadoAux 0 means Creados.
        /// </summary>
        static int[] centros = null;
        static int[] areas = null;
        static int estadoAux = 0;


        /// <summary>
        /// Registry of cancellation sources keyed by the hash code of their token. tokenTask is the
        /// token of the most recent source created by IniciarTarea; both are static and shared
        /// across instances.
        /// </summary>
        static Dictionary<int, CancellationTokenSource> oDicSource = new Dictionary<int, CancellationTokenSource>();
        static CancellationToken tokenTask;
        private string idCteSeleccionado = "";
        private string idCentroSeleccionado = "";
        /// <summary>
        /// Centers and areas found for the loaded rows, sorted by description by
        /// CargarListasFiltrosAsync. The filter dialog builds its initial IdObjeto lists from them.
        /// </summary>
        List<Centro> oListCentros = new List<Centro>();
        List<Area> oListAreas = new List<Area>();
        /// <summary>
        /// Centers and areas behind the spinner positions: position p greater than 0 in the center
        /// or area spinner maps to index p - 1 in these lists. The search handlers can replace
        /// oListCentrosFiltros.
        /// </summary>
        List<Centro> oListCentrosFiltros = new List<Centro>();
        List<Area> oListAreaFiltros = new List<Area>();

        /// <summary>
        /// Seed date for the picker built by OnCreateDialog. It is set to today when the filter
        /// dialog opens and then keeps the last pick.
        /// </summary>
        DateTime date = new DateTime();
        const int DATE_DIALOG_ID = 0;
        /// <summary>
        /// Which filter label OnDateSet writes: 1 for the start date and 2 for the end date. The
        /// date buttons set it before opening the picker.
        /// </summary>
        int tipoFecha = 0;
        /// <summary>
        /// Current filter bounds used whenever the list is refiltered. The end bound normally
        /// carries 23:59:59, so the whole last day is included.
        /// </summary>
        static DateTime dFechaDesdeActual;
        static DateTime dFechaHastaActual;
        /// <summary>
        /// Clients found for the loaded rows, sorted by RazonSocial. It stays null until
        /// CargarListasFiltrosAsync first runs, and the client search handler can replace it.
        /// </summary>
        List<Cliente> oListClientes;
        Dialog dialogFiltros;
        ConfigNE oConfigNE = new ConfigNE();
        PlanificacionTrabajoTecnicoNE oPlanificarTrabajoTecnicoNE = new PlanificacionTrabajoTecnicoNE();
        static int filtroEstado = 0;
        static int filtroTipoFecha = 1;
        /// <summary>
        /// Config read once in OnCreate. Its RequierePlanificacionTrabajoTecnico value chooses
        /// between the date-based and the planning-based path in every list and filter method.
        /// </summary>
        ConfigApp oConfig;

        /// <summary>
        /// Date strings written to the saved-instance bundle and read back in OnCreate; the apply
        /// handler and the range computations keep them in step with the static bounds.
        /// </summary>
        string dFechaDesdeAux;
        string dFechaHastaAux;

        private static readonly SemaphoreSlim _semaphoreSlimSincronizarListadoCorrectivos = new SemaphoreSlim(1, 1);
        #endregion


        /// <summary>
        /// Back is routed through the exit icon's click handler, so it follows the same
        /// save-before-finish path. If the icon is not found, back does nothing, because
        /// base.OnBackPressed is never called.
        /// </summary>
        public override void OnBackPressed()
        {
            try
            {
                ImageView imgOtros = (ImageView)FindViewById(Resource.Id.ImgExitIndex);

                if (imgOtros != null)
                {
                    imgOtros.PerformClick();
                }
            }
            catch (Exception ex)
            {
            }
        }

        /// <summary>
        /// Calls Iniciar on each business object in turn; the first failure is rethrown to the
        /// caller, and the objects after it are not started.
        /// </summary>
        public void IniciarClases()
        {
            try
            {
                oZonaNE.Iniciar();
                oCentroNE.Iniciar();
                oClienteNE.Iniciar();
                oConfigNE.Iniciar();
                oAreaNE.Iniciar();
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        #region CanceletationTokenSource //
        /// <summary>
        /// Cancels the source of the previous token, creates a new one, stores its token in the
        /// static tokenTask and registers the source under that token's hash code. Returns the new
        /// source, or null if anything throws.
        /// </summary>
        public CancellationTokenSource IniciarTarea()
        {
            try
            {
                CancelarTareaPrevia();
                CancellationTokenSource oSource = new CancellationTokenSource();
                tokenTask = oSource.Token;
                oDicSource.Add(tokenTask.GetHashCode(), oSource);
                return oSource;
            }
            catch (Exception ex)
            {
                return null;
            }
        }
        public void CancelarTareaPrevia()
        {
            try
            {
                // A default token, as before the first IniciarTarea call, cannot be cancelled, so
                // the first call finds nothing to cancel and only registers.
                if (tokenTask.CanBeCanceled)
                {
                    if (oDicSource.ContainsKey(tokenTask.GetHashCode()))
                    {
                        // The source is cancelled and then removed, so each source is cancelled at
                        // most once. After a successful IniciarTarea the dictionary holds only the
                        // latest source.
                        oDicSource[tokenTask.GetHashCode()].Cancel();
                        oDicSource.Remove(tokenTask.GetHashCode());
                    }
                }
            }
            catch (Exception ex)
            {
            }
        }
        #endregion

        /// <summary>
        /// Drops the static adapter and list view and empties the lists, so nothing keeps the rows
        /// alive after the activity is gone. The parameter is not read.
        /// </summary>
        public void Dispose(bool dispose = true)
        {
            try
            {
                lstCorrectivos = null;
                adapter = null;
                // Lists become empty rather than null, so handlers still running after destruction
                // iterate no items; oListCorrectivosInicial alone becomes null and is rebuilt by
                // CargarComboCentro if needed.
                oListClientes = new List<Cliente>();
                oListCentros = new List<Centro>();
                oListAreas = new List<Area>();
                oListCorrectivos = new List<DataRow>();
                oListCorrectivosInicial = null;
                oPlanificarTrabajoTecnicoNE = null;
                oConfigNE = null;
            }
            catch (Exception ex)
            {
                Datos.Consola.WriteLine("Error al liberar memoria: " + ex.Message);
            }
        }
        protected override void OnDestroy()
        {
            try
            {
                // Drawables are unbound from the view tree before Dispose and base.OnDestroy, then
                // a forced full collection runs. GetTotalMemory(true) waits for that collection to
                // finish.
                UIHelper.UnbindDrawables(this.Window.DecorView);
                Dispose();
                base.OnDestroy();
                System.GC.Collect(System.GC.MaxGeneration, GCCollectionMode.Forced);
                System.GC.GetTotalMemory(true);
            }
            catch (Exception ex)
            {
            }
        }

        public override void OnConfigurationChanged(Configuration newConfig)
        {
            try
            {
                base.OnConfigurationChanged(newConfig);
                var orientation = newConfig.Orientation;
                if (orientation == Android.Content.Res.Orientation.Portrait)
                {

                }
                else
                {

                }
            }
            catch (Exception ex)
            {
            }
        }

        /// <summary>
        /// Saves the last applied filter so OnCreate can rebuild it when Android recreates the
        /// activity with a bundle. The area and client choices and the date-type option are not
        /// included.
        /// </summary>
        protected override void OnSaveInstanceState(Bundle outState)
        {
            outState.PutString("dFechaDesde", dFechaDesdeAux);
            outState.PutString("dFechaHasta", dFechaHastaAux);
            // A null centros is stored as null and read back as null, which
            // FiltrarListaCorrectivos treats as all centers.
            outState.PutIntArray("centros", centros);
            outState.PutInt("estado", estadoAux);
            base.OnSaveInstanceState(outState);
        }

        protected override void OnResume()
        {
            // Consola and UIHelper are pointed back at this activity, because another activity may
            // have taken them while this one was paused.
            Consola.SetContext(this);
            UIHelper.Init(this, oMenuConfig);
            //Estamos devolviendo de una activity donde pudo estar logeado el usuario, y debemos garantizar la correcta asignación de las propiedades de conexión a datos
            DataProvider.VerificarDataSourcePrincipal();
            base.OnResume();
        }

        #region DATEPICKER //

        /// <summary>
        /// Answers only DATE_DIALOG_ID; any other id, or a failure while building the dialog,
        /// returns null.
        /// </summary>
        protected override Dialog OnCreateDialog(int id)
        {
            try
            {

                if (id == DATE_DIALOG_ID)
                {
                    // DatePickerDialog counts months from zero, hence date.Month - 1; the picker
                    // opens on the last date kept in date.
                    var oDialogDatePicker = new DatePickerDialog(this, OnDateSet, date.Year, date.Month - 1, date.Day);
                    // The dialog itself is the listener of both buttons, which are only relabelled
                    // "Aceptar" and "Cancelar"; the pick reaches OnDateSet through its DateSet
                    // event.
                    oDialogDatePicker.SetButton("Aceptar", (IDialogInterfaceOnClickListener)oDialogDatePicker);
                    oDialogDatePicker.SetButton2("Cancelar", (IDialogInterfaceOnClickListener)oDialogDatePicker);
                    return oDialogDatePicker;
                }
            }
            catch (Exception ex)
            {
                Consola.MostrarError(ex.Message, ex.TargetSite.Name.ToString(), "");
            }
            return null;
        }

        /// <summary>
        /// Writes the picked date into the filter dialog label chosen by tipoFecha and redraws the
        /// title from both labels. It needs dialogFiltros to exist; otherwise the lookup throws and
        /// the catch drops the call.
        /// </summary>
        void OnDateSet(object sender, DatePickerDialog.DateSetEventArgs e)
        {
            //Asignación de fechas para los filtros
            try
            {
                date = e.Date;

                TextView lblFechaDesde = (TextView)dialogFiltros.FindViewById(Resource.Id.lblFechaDesde);
                TextView lblFechaHasta = (TextView)dialogFiltros.FindViewById(Resource.Id.lblFechaHasta);
                if (tipoFecha == 1)
                {
                    lblFechaDesde.Text = date.ToShortDateString2();
                }

                if (tipoFecha == 2)
                {
                    lblFechaHasta.Text = date.ToShortDateString2();
                }

                // The title is built from the label texts as displayed, so a start label and an
                // end label give "[ start - end ]" even before the filter is applied.
                titulofiltro = "[ " + lblFechaDesde.Text + " - " + lblFechaHasta.Text + " ]";
                configureActionBar();
            }
            catch (Exception ex)
            {
            }

        }

        #endregion

        /// <summary>
        /// Handles the result of the work-order screen opened by EntrarAccionCorrectiva with
        /// request code 1000 and action "actualizar". A new order ("nuevo" extra true) reloads the
        /// rows and widens the date range to cover all of them before refiltering. An edited order
        /// only makes the adapter redraw.
        /// </summary>
        protected override async void OnActivityResult(int requestCode, [GeneratedEnum] Result resultCode, Intent data)
        {
            try
            {
                base.OnActivityResult(requestCode, resultCode, data);

                if (resultCode == Result.Ok && requestCode == 1000 && data.Action == "actualizar")
                {
                    try
                    {
                        var id = data.GetIntExtra("ID", 0);
                        var isNuevo = data.GetBooleanExtra("nuevo", false);
                        if (isNuevo)
                        {
                            // The rows are reloaded before the background task, which walks this
                            // list to widen the range.
                            oListCorrectivos = oAccionCorrectivaNE.GetAll(FichasCorrectivo.tipoOrdenTrabajo, false);
                            // The progress bar is opened here and closed in the continuation's
                            // finally, whatever happens to the range or the filter.
                            UIHelper.CrearProgressBar("Telrator", "Actualizando. Por favor espere...", 0, false, true);
                            await Task.Factory.StartNew(() =>
                            {
                                try
                                {
                                    // The first row that has FechaPrevista and matches the current
                                    // tipoOrdenTrabajo seeds both bounds; when there is none,
                                    // default(DateTime) is used.
                                    DateTime dFechaDesde = oAccionCorrectivaNE.GetAll(FichasCorrectivo.tipoOrdenTrabajo, false).AsEnumerable().Where(x => x["FechaPrevista"] != DBNull.Value && x.Field<int>("tipoOrdenTrabajo").Equals(FichasCorrectivo.tipoOrdenTrabajo)).Select(c => c.Field<DateTime>("FechaPrevista")).FirstOrDefault();
                                    DateTime? dFechaHasta = dFechaDesde;
                                    // Widens the bounds over every dated row, comparing with the
                                    // bound's Date. With rows on days 3, 10 and 7 of a month, the
                                    // range ends as day 3 to day 10.
                                    foreach (var oCorrectivo in oListCorrectivos.Where(x => x["FechaPrevista"] != DBNull.Value))
                                    {
                                        if (oCorrectivo.Field<DateTime>("FechaPrevista") > dFechaHasta.Value.Date)
                                        {
                                            dFechaHasta = oCorrectivo.Field<DateTime>("FechaPrevista");
                                        }

                                        if (oCorrectivo.Field<DateTime>("FechaPrevista") < dFechaDesde.Date)
                                        {
                                            dFechaDesde = oCorrectivo.Field<DateTime>("FechaPrevista");
                                        }
                                    }

                                    // The widened range goes into the static bounds, which the UI
                                    // continuation and later refilters read.
                                    dFechaDesdeActual = dFechaDesde;
                                    dFechaHastaActual = dFechaHasta.Value;
                                }
                                catch (Exception ex)
                                {
                                }
                            }).ContinueWith((task) =>
                            {
                                // The continuation runs on a pool thread, so the menu, title and
                                // adapter updates are posted to the UI thread; the progress bar is
                                // closed even if they fail.
                                RunOnUiThread(() =>
                                {
                                    try
                                    {
                                        if (oMenuConfig != null)
                                        {
                                            // Item 1 of the menu is the activity-control entry;
                                            // its state is reset after returning from the
                                            // work-order screen.
                                            ControlActividad.ConfigurarEstadoInicial(oMenuConfig.GetItem(1));
                                        }
                                        titulofiltro = "[ " + dFechaDesdeActual.ToShortDateString2() + " - " + dFechaHastaActual.ToShortDateString2() + " ]";
                                        configureActionBar();
                                        // Refilters with the saved centers and state but the new
                                        // dates, so the new order appears when its center is among
                                        // the saved ones.
                                        FiltrarListaCorrectivos(centros, dFechaDesdeActual, dFechaHastaActual, estadoAux);
                                    }
                                    catch (Exception ex)
                                    {
                                    }
                                    finally
                                    {
                                        UIHelper.FinalizarProgressBar();
                                    }
                                });
                            });
                        }
                        else
                        {
                            // For an edited order the filter is kept; the menu entry is reset and
                            // the adapter redraws its current rows.
                            if (oMenuConfig != null)
                            {
                                ControlActividad.ConfigurarEstadoInicial(oMenuConfig.GetItem(1));
                            }
                            if (adapter != null)
                            {
                                adapter.ActualizarLista();
                            }
                        }


                    }
                    catch (Exception ex)
                    {
                        Datos.Consola.WriteLine("Error al actualizar el listado:" + ex.Message);
                    }
                }
            }
            catch (Exception ex)
            {
                Consola.MostrarError(ex.Message, ex.TargetSite.Name.ToString() + " en " + ex.Source, "");
            }

        }

        public Android.Views.SurfaceOrientation getRotation()
        {
            Display d = this.WindowManager.DefaultDisplay;
            Android.Util.DisplayMetrics dm = new Android.Util.DisplayMetrics();
            var rotation = d.Rotation;
            return d.Rotation;
        }
        /// <summary>
        /// Builds the list screen. It wires the add, filter, sync and exit icons, loads the rows
        /// and derives the default date range. It then restores a saved filter and creates the
        /// adapter and row handlers on a background thread. A SecurityException sends the user to
        /// the app's settings page; any other exception is handled in the last catch.
        /// </summary>
        protected override async void OnCreate(Bundle bundle)
        {
            try
            {
                base.OnCreate(bundle);
                SetContentView(Resource.Layout.LayoutLista);
                Consola.SetContext(this);

                AndroidEnvironment.UnhandledExceptionRaiser += delegate (object sender, RaiseThrowableEventArgs args)
                {
                };

                // UIHelper is bound before the options menu exists, so oMenuConfig is still null
                // here; OnCreateOptionsMenu binds it again with the menu.
                UIHelper.Init(this, oMenuConfig);
                UIHelper.StartMonitorConnection();
                // Clears the revision dataset and its id kept in GestorArchivos before the list is
                // shown.
                GestorArchivos.ArchivoDatRevision.Ds = null;
                GestorArchivos.IDArchivoRevision = "";

                ImageView imgActualizarIcono;
                // The config is read once here; every later test of
                // RequierePlanificacionTrabajoTecnico uses this object.
                oConfig = oConfigNE.Get();
                Intent.GetStringArrayListExtra("Columnas");
                //Identificar en la cabecera que se trata tanto de Accion Correctiva como de Instalacion

                TextView txtTitulo = (TextView)FindViewById(Resource.Id.txtTitulo);



                if (txtTitulo != null)
                {
                    // tipoOrdenTrabajo 1 lists corrective actions and any other value
                    // installations; the same test picks every title and message in this class.
                    if (FichasCorrectivo.tipoOrdenTrabajo == 1)
                    {
                        txtTitulo.Text = "Listado de Acciones Correctivas";
                    }
                    else
                    {
                        txtTitulo.Text = "Listado de Instalaciones";
                    }
                }

                ImageView imgAdd = (ImageView)FindViewById(Resource.Id.ImgAdd);

                // The add icon is hidden when the technician may not create work orders; its
                // handlers are attached either way.
                if (!TecnicoNE.PuedeCrearTrabajo())
                {
                    imgAdd.Visibility = ViewStates.Gone;
                }

                imgAdd.Touch += Global.TouchIcon;

                imgAdd.Click += delegate
                {
                    try
                    {
                        // A null order opens the work-order screen in create mode.
                        EntrarAccionCorrectiva(null);
                    }
                    catch (Exception ex)
                    {
                    }
                };

                ImageView imgBuscar = (ImageView)FindViewById(Resource.Id.imgBuscarFiltros);

                imgBuscar.Touch += Global.TouchIcon;

                // The filter dialog is rebuilt from scratch on every tap. All handlers below
                // attach to fresh views, and the dialog reflects the current static filter state.
                imgBuscar.Click += delegate
                {
                    try
                    {
                        // dialogFiltros is replaced on each tap; OnDateSet, the date event and the
                        // apply handler look their views up through this field.
                        dialogFiltros = new TelratorDialog(this, (int)TelratorDialog.TipoDialogo.Cualquiera);

                        if (FichasCorrectivo.tipoOrdenTrabajo == 1)
                        {
                            dialogFiltros.SetTitle("Filtrar correctivos");
                        }
                        else
                        {
                            dialogFiltros.SetTitle("Filtrar instalaciones");
                        }

                        dialogFiltros.SetCancelable(true);
                        dialogFiltros.SetContentView(Resource.Layout.ModalFiltrosListadoCorrectivos);

                        var lblFechaDesde = (TextView)dialogFiltros.FindViewById(Resource.Id.lblFechaDesde);
                        var btnFechaDesde = (FlatButton)dialogFiltros.FindViewById(Resource.Id.btnFechaDesde);

                        btnFechaDesde.Theme = FlatUI.FlatUI.GetTheme(Global.Theme);

                        var lblFechaHasta = (TextView)dialogFiltros.FindViewById(Resource.Id.lblFechaHasta);
                        var btnFechaHasta = (FlatButton)dialogFiltros.FindViewById(Resource.Id.btnFechaHasta);

                        btnFechaHasta.Theme = FlatUI.FlatUI.GetTheme(Global.Theme);

                        // tipoFecha records which label is being picked. The number passed to
                        // SeleccionarFecha comes back as e1.Tipo in the SelectFechaEvent handler
                        // below.
                        btnFechaDesde.Click += (a, b) =>
                        {
                            tipoFecha = 1;
                            UIHelper.SeleccionarFecha(lblFechaDesde, 1, "Seleccione fecha desde",false,dialogFiltros);
                        };

                        btnFechaHasta.Click += (a, b) =>
                        {
                            tipoFecha = 2;
                            UIHelper.SeleccionarFecha(lblFechaHasta, 2, "Seleccione fecha hasta",false, dialogFiltros);
                        };

                        date = DateTime.Today;

                        RadioGroup rgTipoFiltroFecha = (RadioGroup)dialogFiltros.FindViewById(Resource.Id.rgTipoFiltroFecha);

                        if (rgTipoFiltroFecha != null)
                        {
                            // The stored value is an index rather than a view id. After clearing
                            // the group, the switch checks the matching radio button and enables
                            // the date buttons only for the period option.
                            rgTipoFiltroFecha.Check(filtroTipoFecha);
                            rgTipoFiltroFecha.ClearCheck();
                            switch (filtroTipoFecha)
                            {
                                case 0:
                                    ((RadioButton)rgTipoFiltroFecha.FindViewById(Resource.Id.rbToda)).Checked = true;
                                    btnFechaDesde.Enabled = false;
                                    btnFechaHasta.Enabled = false;
                                    break;
                                case 1:
                                    ((RadioButton)rgTipoFiltroFecha.FindViewById(Resource.Id.rbPeriodo)).Checked = true;
                                    btnFechaDesde.Enabled = true;
                                    btnFechaHasta.Enabled = true;
                                    break;
                            }
                            rgTipoFiltroFecha.RefreshDrawableState();


                            rgTipoFiltroFecha.CheckedChange += (s, p) =>
                            {
                                try
                                {
                                    var idx = p.CheckedId;
                                    var radioButton = rgTipoFiltroFecha.FindViewById(idx);

                                    // The choice is stored as the child index, so the radio
                                    // buttons in the layout must stay in the order all-dates then
                                    // period.
                                    filtroTipoFecha = rgTipoFiltroFecha.IndexOfChild(radioButton);

                                    btnFechaDesde.Enabled = filtroTipoFecha == 1;
                                    btnFechaHasta.Enabled = filtroTipoFecha == 1;

                                }
                                catch (Exception ex)
                                {
                                    Consola.MostrarError(ex.Message, ex.TargetSite.Name.ToString() + " en " + ex.Source, "");
                                }
                            };
                        }

                        // Without required planning the date-type choice is hidden, and
                        // filtroTipoFecha keeps whatever value it already had.
                        if (oConfig.RequierePlanificacionTrabajoTecnico == 0)
                        {
                            rgTipoFiltroFecha.Visibility = ViewStates.Gone;
                        }
                        // Subscribers from a previous dialog are removed first, so only this
                        // dialog's handler updates the bounds.
                        UIHelper.ResetDateEvents();
                        UIHelper.SelectFechaEvent += delegate (object sender2, SelectFechaEventArgs e1)
                        {
                            try
                            {
                                // Tipo 1 comes from the start-date button; any other value is
                                // taken as the end date.
                                if (e1.Tipo == 1)
                                {
                                    dFechaDesdeActual = e1.Fecha;
                                }
                                else
                                {
                                    dFechaHastaActual = e1.Fecha;
                                }

                                // The filter dialog is shown again after a date is picked, then
                                // the title is redrawn from the static bounds.
                                if (dialogFiltros != null)
                                {
                                    dialogFiltros.Show();
                                }

                                titulofiltro = "[ " + dFechaDesdeActual.ToShortDateString2() + " - " + dFechaHastaActual.ToShortDateString2() + " ]";
                                configureActionBar();
                            }
                            catch (Exception ex)
                            {

                            }
                        };

                        date = DateTime.Today;
                        // With no computed range the labels default to the whole current year, in
                        // the day/month/year form that the apply handler parses.
                        if (fechamin == "")
                        {

                            lblFechaDesde.Text = "01/01/" + date.Year;
                            lblFechaHasta.Text = "31/12/" + date.Year;
                        }
                        else
                        {
                            // Otherwise the labels show the current static bounds, so the dialog
                            // reopens on the last applied range.
                            lblFechaDesde.Text = dFechaDesdeActual.ToShortDateString2();
                            lblFechaHasta.Text = dFechaHastaActual.ToShortDateString2();
                        }

                        var btnCancelarFiltros = (FlatButton)dialogFiltros.FindViewById(Resource.Id.btnCancelarFiltro);
                        btnCancelarFiltros.Theme = FlatUI.FlatUI.GetTheme(Global.Theme);
                        btnCancelarFiltros.Click += (s, ev) =>
                        {
                            try
                            {
                                // Releases the rotation lock and closes the dialog without
                                // changing the filter.
                                Global.QuitarFijacionRotacion(this);
                                dialogFiltros.Dismiss();
                            }
                            catch (Exception ex)
                            {
                                Consola.MostrarError(ex.Message, ex.TargetSite.Name.ToString() + " en " + ex.Source, "");
                            }
                        };

                        RadioGroup rgEstado = (RadioGroup)dialogFiltros.FindViewById(Resource.Id.rgEstado);
                        if (rgEstado != null)
                        {
                            // Same index-to-radio mapping as the date type; the indices are the
                            // state values handled by EnFiltroEstado and FiltrarListaCorrectivos.
                            rgEstado.Check(filtroEstado);
                            rgEstado.ClearCheck();

                            switch (filtroEstado)
                            {
                                case 0:
                                    ((RadioButton)rgEstado.FindViewById(Resource.Id.rbCreado)).Checked = true;
                                    break;
                                case 1:
                                    ((RadioButton)rgEstado.FindViewById(Resource.Id.rbFinalizado)).Checked = true;
                                    break;
                                case 2:
                                    ((RadioButton)rgEstado.FindViewById(Resource.Id.rbTodos)).Checked = true;
                                    break;
                                case 3:
                                    ((RadioButton)rgEstado.FindViewById(Resource.Id.rbFirmado)).Checked = true;
                                    break;
                                case 4:
                                    ((RadioButton)rgEstado.FindViewById(Resource.Id.rbEnviado)).Checked = true;
                                    break;
                            }

                            rgEstado.RefreshDrawableState();
                            rgEstado.CheckedChange += (s, p) =>
                            {
                                try
                                {
                                    var idx = p.CheckedId;
                                    var radioButton = rgEstado.FindViewById(idx);

                                    filtroEstado = rgEstado.IndexOfChild(radioButton);

                                }
                                catch (Exception ex)
                                {
                                    Consola.MostrarError(ex.Message, ex.TargetSite.Name.ToString() + " en " + ex.Source, "");
                                }
                            };
                        }

                        // The combos are filled only after CargarListasFiltrosAsync has found
                        // clients. The center combo starts with the first client's centers, the
                        // area combo with the first center's areas, and then the client combo is
                        // filled.
                        if (oListClientes.Count > 0)
                        {
                            CargarComboCentro(oListClientes[0].IdObjeto, dialogFiltros);

                            if (oListCentros.Count > 0)
                            {
                                var idCentros = new int[] { oListCentros[0].IdObjeto };
                                // CargarComboArea fills oListAreaFiltros by reference; the apply
                                // handler later indexes that list by the area spinner position.
                                UIHelper.CargarComboArea(oListCorrectivos, idCentros, oListCentros, ref oListAreaFiltros, dialogFiltros);
                            }

                            CargarComboCliente(dialogFiltros);
                        }

                        var idCentroFiltrar = "";
                        var idClienteFiltrar = "";
                        var idAreaFiltrar = "";

                        // Builds comma-separated IdObjeto lists for the search handlers: client
                        // ids quoted, center and area ids bare. With clients 7 and 9 the client
                        // filter becomes "  IdObjeto in ('7','9')". An empty list leaves an empty
                        // string.
                        foreach (var item in oListClientes)
                        {
                            if (idClienteFiltrar == "")
                            {
                                idClienteFiltrar = "'" + item.IdObjeto.ToString() + "'";
                            }
                            else
                            {
                                idClienteFiltrar += ",'" + item.IdObjeto.ToString() + "'";
                            }
                        }

                        foreach (var item in oListCentros)
                        {
                            if (idCentroFiltrar == "")
                            {
                                idCentroFiltrar = item.IdObjeto.ToString();
                            }
                            else
                            {
                                idCentroFiltrar += "," + item.IdObjeto.ToString();
                            }
                        }

                        foreach (var item in oListAreas)
                        {
                            if (idAreaFiltrar == "")
                            {
                                idAreaFiltrar = item.IdObjeto.ToString();
                            }
                            else
                            {
                                idAreaFiltrar += "," + item.IdObjeto.ToString();
                            }
                        }

                        if (idAreaFiltrar != "")
                        {
                            idAreaFiltrar = "  IdObjeto in (" + idAreaFiltrar + ")";
                        }

                        if (idCentroFiltrar != "")
                        {
                            idCentroFiltrar = "  IdObjeto in (" + idCentroFiltrar + ")";
                        }

                        if (idClienteFiltrar != "")
                        {
                            idClienteFiltrar = "  IdObjeto in (" + idClienteFiltrar + ")";
                        }


                        ImageView imgbuscarcliente, imgBuscarCentro, imgBuscarArea;
                        Spinner spnCliente, spnCentro, spnArea;
                        imgbuscarcliente = (ImageView)dialogFiltros.FindViewById(Resource.Id.imgBuscarCliente);

                        imgBuscarCentro = (ImageView)dialogFiltros.FindViewById(Resource.Id.imgBuscarCentro);

                        imgBuscarArea = (ImageView)dialogFiltros.FindViewById(Resource.Id.imgBuscarArea);

                        spnCentro = (Spinner)dialogFiltros.FindViewById(Resource.Id.spCentro);
                        // Each spinner carries its IdObjeto filter in Tag, and each search icon
                        // carries its spinner in Tag, for the UIHelper.Buscar handlers wired next.
                        spnCentro.Tag = idCentroFiltrar;

                        imgBuscarCentro.Tag = spnCentro;
                        // Removing before adding leaves a single subscription, even when the same
                        // handler was attached earlier.
                        imgBuscarCentro.Click -= UIHelper.BuscarCentro;
                        imgBuscarCentro.Click += UIHelper.BuscarCentro;

                        spnCliente = (Spinner)dialogFiltros.FindViewById(Resource.Id.spCliente);
                        spnCliente.Tag = idClienteFiltrar;

                        imgbuscarcliente.Tag = spnCliente;
                        imgbuscarcliente.Click -= UIHelper.BuscarCliente;
                        imgbuscarcliente.Click += UIHelper.BuscarCliente;

                        spnArea = (Spinner)dialogFiltros.FindViewById(Resource.Id.spArea);
                        spnArea.Tag = idAreaFiltrar;
                        imgBuscarArea.Tag = spnArea;
                        imgBuscarArea.Click -= UIHelper.BuscarArea;
                        imgBuscarArea.Click += UIHelper.BuscarArea;


                        // Clears previous filter-update subscribers, then attaches this activity's
                        // handlers, which replace oListClientes and oListCentrosFiltros with
                        // non-empty search results.
                        UIHelper.ResetFilterEvents();

                        UIHelper.BuscarClienteUpdateEvent -= ManejadorBuscarClienteUpdate;
                        UIHelper.BuscarClienteUpdateEvent += ManejadorBuscarClienteUpdate;

                        UIHelper.BuscarCentroUpdateEvent -= ManejadorBuscarCentroUpdate;
                        UIHelper.BuscarCentroUpdateEvent += ManejadorBuscarCentroUpdate;

                        var btnAplicarFiltros = (FlatButton)dialogFiltros.FindViewById(Resource.Id.btnAplicarFiltro);
                        btnAplicarFiltros.Theme = FlatUI.FlatUI.GetTheme(Global.Theme);
                        btnAplicarFiltros.Click += delegate
                        {
                            try
                            {
                                // The wording of the progress message follows the order type, as
                                // everywhere in this class.
                                if (FichasCorrectivo.tipoOrdenTrabajo == 1)
                                {
                                    UIHelper.CrearProgressBar("Filtro", "Actualizando listado de acciones correctivas, por favor espere");
                                }
                                else
                                {
                                    UIHelper.CrearProgressBar("Filtro", "Actualizando listado de instalaciones, por favor espere");
                                }
                                // Set when a location, province or postal-code filter leaves no
                                // centers; the list is then emptied instead of refiltered.
                                bool no_hay_datos = false;
                                // The thread only posts the work back to the UI thread, so the
                                // filtering itself runs on the UI thread after the progress bar is
                                // requested.
                                new Thread(new ThreadStart(delegate
                                {
                                    RunOnUiThread(() =>
                                    {
                                        try
                                        {

                                            Spinner spCentro = (Spinner)dialogFiltros.FindViewById(Resource.Id.spCentro);
                                            int IdCentro = (int)spCentro.SelectedItemId;
                                            string nombreCentro = (string)spCentro.SelectedItem;
                                            // Single quotes in the center name are doubled, so the
                                            // name can sit inside the quoted literal of the filter
                                            // expressions below.
                                            string nombreCentroFiltro = (nombreCentro ?? "").Replace("'", "''");
                                            //Guardamos el valor de la fecha en funcion del id seleccionado en el combobox
                                            TextView lblDesde = (TextView)dialogFiltros.FindViewById(Resource.Id.lblFechaDesde);
                                            TextView lblHasta = (TextView)dialogFiltros.FindViewById(Resource.Id.lblFechaHasta);
                                            // With the all-dates option both labels are set to
                                            // today, so the parse below always finds a date.
                                            if (filtroTipoFecha == 0)
                                            {
                                                lblDesde.Text = DateTime.Today.ToShortDateString2();
                                                lblHasta.Text = DateTime.Today.ToShortDateString2();
                                            }
                                            string[] values;
                                            values = lblDesde.Text.Split(new char[] { '/' });
                                            // Labels are day/month/year split on '/', so values[2]
                                            // is the year, values[1] the month and values[0] the
                                            // day.
                                            DateTime dFechaDesde = new DateTime(Int32.Parse(values[2]), Int32.Parse(values[1]), Int32.Parse(values[0]));
                                            var day = dFechaDesde.Day;
                                            var month = dFechaDesde.Month;
                                            var year = dFechaDesde.Year;

                                            var dFechaDesdeFormateada = month + "/" + day + "/" + year;

                                            values = lblHasta.Text.Split(new char[] { '/' });
                                            DateTime dFechaHasta = new DateTime(Int32.Parse(values[2]), Int32.Parse(values[1]), Int32.Parse(values[0]));
                                            day = dFechaHasta.Day;
                                            month = dFechaHasta.Month;
                                            year = dFechaHasta.Year;
                                            var dFechaHastaFormateada = month + "/" + day + "/" + year;

                                            // Start of the first day and last second of the last
                                            // day, so the range includes both days.
                                            dFechaDesdeFormateada = dFechaDesde.ToShortDateString2() + " 00:00:00";
                                            dFechaHastaFormateada = dFechaHasta.ToShortDateString2() + " 23:59:59";

                                            dFechaDesdeFormateada = dFechaDesde.ToShortDateString2() + " 00:00:00";
                                            dFechaHastaFormateada = dFechaHasta.ToShortDateString2() + " 23:59:59";

                                            List<int> lstIdCentros = new List<int>();
                                            // A specific center was picked, and its IdObjeto
                                            // becomes the only entry in lstIdCentros.
                                            if (IdCentro != 0)
                                            {

                                                List<Centro> oListCentros1 = new List<Centro>();

                                                // With a client picked, the center is looked up by
                                                // client and name. Otherwise the spinner position is
                                                // mapped into oListCentrosFiltros; position 2 takes
                                                // oListCentrosFiltros[1], for example. Only if that
                                                // list is too short is the center looked up by name
                                                // alone.
                                                if (idCteSeleccionado != "")
                                                {
                                                    oListCentros1 = oCentroNE.GetAll("IdObjCliente='" + idCteSeleccionado + "' and  Descripcion='" + nombreCentroFiltro + "'", "", false);
                                                }
                                                else
                                                {
                                                    List<Centro> lstCentros = new List<Centro>();
                                                    if (oListCentrosFiltros.Count >= IdCentro)
                                                    {
                                                        lstCentros.Add(oListCentrosFiltros[IdCentro - 1]);
                                                    }

                                                    oListCentros1 = lstCentros;

                                                    if (oListCentros1.Count == 0)
                                                    {
                                                        oListCentros1 = oCentroNE.GetAll("Descripcion='" + nombreCentroFiltro + "'", "", false);
                                                    }

                                                }

                                                Centro oCentro = oListCentros1[0];

                                                if (oCentro != null)
                                                {
                                                    // The found center's id is what
                                                    // FiltrarListaCorrectivos will filter on through
                                                    // centros.
                                                    lstIdCentros.Add(oCentro.IdObjeto);

                                                    if (oConfig.RequierePlanificacionTrabajoTecnico == 0)
                                                    {
                                                        strFiltroCorrectivos = "IdObjCentro = " + oCentro.IdObjeto + " AND FechaPrevista >= '" + dFechaDesdeFormateada + "' AND FechaPrevista <= '" + dFechaHastaFormateada + "'";
                                                    }
                                                    else
                                                    {
                                                        strFiltroCorrectivos = "IdObjCentro = " + oCentro.IdObjeto;
                                                    }
                                                }
                                                else
                                                {
                                                    if (oConfig.RequierePlanificacionTrabajoTecnico == 0)
                                                    {
                                                        strFiltroCorrectivos = "FechaPrevista >= '" + dFechaDesdeFormateada + "' AND FechaPrevista <= '" + dFechaHastaFormateada + "'";
                                                    }
                                                }

                                            }
                                            else
                                            {
                                                int idArea = 0;
                                                Spinner spArea = (Spinner)dialogFiltros.FindViewById(Resource.Id.spArea);
                                                int pos = (int)spArea.SelectedItemId;
                                                string nombreArea = (string)spArea.SelectedItem;

                                                if (pos != 0)
                                                {
                                                    DataTable oTablaArea = oAreaNE.GetDataTable();
                                                    List<Area> oListArea = new List<Area>();
                                                    // Area position pos maps to oListAreaFiltros[pos -
                                                    // 1], the list CargarComboArea fills. If that gives
                                                    // no id, the area is looked up by its description in
                                                    // the area table.
                                                    if (oListAreaFiltros.Count >= pos)
                                                    {
                                                        idArea = oListAreaFiltros[pos - 1].IdObjeto;
                                                    }

                                                    if (idArea == 0)
                                                    {
                                                        idArea = oTablaArea.AsEnumerable().Where(c => c.Field<string>("Descripcion").Equals(nombreArea)).Select(c => c.Field<int>("IdObjeto")).FirstOrDefault();
                                                    }

                                                }

                                                List<Centro> oListCentros = new List<Centro>();

                                                // Centers are read with client and area, client
                                                // only, area only, or no condition, depending on
                                                // which of the two were picked.
                                                if (idCteSeleccionado != "")
                                                {
                                                    if (idArea != 0)
                                                    {
                                                        oListCentros = oCentroNE.GetAll("IdObjCliente = '" + idCteSeleccionado + "' and IdObjArea=" + idArea, "", false);
                                                    }
                                                    else
                                                    {
                                                        oListCentros = oCentroNE.GetAll("IdObjCliente = '" + idCteSeleccionado + "'", "", false);
                                                    }

                                                }
                                                else
                                                    if (idArea != 0)
                                                {
                                                    oListCentros = oCentroNE.GetAll("IdObjArea=" + idArea, "", false);
                                                }
                                                else
                                                {
                                                    oListCentros = oCentroNE.GetAll("", "", false);
                                                }

                                                // The three text fields filter the centers in the
                                                // order postal code, locality, province, each on the
                                                // result of the previous one.
                                                if (oListCentros != null)
                                                {

                                                    EditText txtLocalidad = (EditText)dialogFiltros.FindViewById(Resource.Id.txtLocalidad);
                                                    EditText txtProvincia = (EditText)dialogFiltros.FindViewById(Resource.Id.txtProvincia);
                                                    EditText txtCodPostal = (EditText)dialogFiltros.FindViewById(Resource.Id.txtCodPostal);

                                                    string localidad = "";
                                                    string provincia = "";
                                                    string codpostal = "";

                                                    if (txtLocalidad.Text != "")
                                                    {
                                                        localidad = txtLocalidad.Text;
                                                    }

                                                    if (txtProvincia.Text != "")
                                                    {
                                                        provincia = txtProvincia.Text;
                                                    }

                                                    if (txtCodPostal.Text != "")
                                                    {
                                                        codpostal = txtCodPostal.Text;
                                                    }

                                                    // Each non-empty field narrows the centers by a
                                                    // case-insensitive, trimmed substring match. Centers
                                                    // with a null value in that field are dropped, and
                                                    // any step that leaves none sets no_hay_datos.
                                                    if (codpostal != "")
                                                    {
                                                        oListCentros = oListCentros.Where(x => x.Codpostal != null).Where(c => (c.Codpostal.ToUpper().Trim().Contains(codpostal.ToUpper().Trim()))).ToList();
                                                        if (oListCentros.Count == 0)
                                                        {
                                                            no_hay_datos = true;
                                                        }
                                                    }

                                                    if (localidad != "")
                                                    {

                                                        oListCentros = oListCentros.Where(x => x.Localidad != null).Where(c => (c.Localidad.ToUpper().Trim().Contains(localidad.ToUpper().Trim()))).ToList();
                                                        if (oListCentros.Count == 0)
                                                        {
                                                            no_hay_datos = true;
                                                        }
                                                    }

                                                    if (provincia != "")
                                                    {
                                                        oListCentros = oListCentros.Where(x => x.Provincia != null).Where(c => (c.Provincia.ToUpper().Trim().Contains(provincia.ToUpper().Trim()))).ToList();
                                                        if (oListCentros.Count == 0)
                                                        {
                                                            no_hay_datos = true;
                                                        }
                                                    }

                                                }
                                                string strFiltroCentro1 = "";
                                                string strFiltroCentro2 = "";
                                                // strFiltroCentro2 is empty before the first center
                                                // and " OR " after it, so centers 5 and 8 give
                                                // "IdObjCentro = 5 OR IdObjCentro = 8". Every kept
                                                // center also goes into lstIdCentros.
                                                foreach (Centro item in oListCentros)
                                                {
                                                    lstIdCentros.Add(item.IdObjeto);
                                                    strFiltroCentro1 = strFiltroCentro1 + strFiltroCentro2 + "IdObjCentro = " + item.IdObjeto;
                                                    strFiltroCentro2 = " OR ";
                                                }
                                                if (strFiltroCentro1.Trim() == "")
                                                {
                                                    if (oConfig.RequierePlanificacionTrabajoTecnico == 0)
                                                    {
                                                        strFiltroCorrectivos = "FechaPrevista >= '" + dFechaDesdeFormateada + "' AND FechaPrevista <= '" + dFechaHastaFormateada + "'";
                                                    }
                                                }
                                                else
                                                {
                                                    if (oConfig.RequierePlanificacionTrabajoTecnico == 0)
                                                    {
                                                        strFiltroCorrectivos = "(" + strFiltroCentro1 + ") AND FechaPrevista >= '" + dFechaDesdeFormateada + "' AND FechaPrevista <= '" + dFechaHastaFormateada + "'";
                                                    }
                                                    else
                                                    {
                                                        strFiltroCorrectivos = "(" + strFiltroCentro1 + ")";
                                                    }
                                                }
                                            }

                                            // Only an applied filter is remembered. The center
                                            // ids, date strings and state are stored for the saved
                                            // bundle and later refilters, then the list is
                                            // refiltered.
                                            if (no_hay_datos == false)
                                            {
                                                // An empty lstIdCentros gives an empty array, which
                                                // FiltrarListaCorrectivos treats as all centers.
                                                centros = lstIdCentros.ToArray();
                                                dFechaDesdeAux = dFechaDesde.ToShortDateString2();
                                                dFechaHastaAux = dFechaHasta.ToShortDateString2();
                                                estadoAux = filtroEstado;
                                                FiltrarListaCorrectivos(centros, dFechaDesde, dFechaHasta, filtroEstado);
                                            }
                                            else
                                            {
                                                // On no match the adapter is emptied directly, and
                                                // the remembered filter stays as it was.
                                                adapter.ListaCorrectivos = new List<DataRow>();
                                                adapter.ActualizarLista();
                                                if (FichasCorrectivo.tipoOrdenTrabajo == 1)
                                                {
                                                    Consola.MostrarMensaje("No se encontraron acciones correctivas para los criterios especificados", "Telrator");
                                                }
                                                else
                                                {
                                                    Consola.MostrarMensaje("No se encontraron instalaciones para los criterios especificados", "Telrator");
                                                }

                                            }
                                        }
                                        catch (Exception ex)
                                        {
                                            Consola.MostrarError(ex.Message, ex.TargetSite.Name.ToString() + " en " + ex.Source, "");
                                        }
                                        finally
                                        {
                                            // Runs whether the filter succeeded or failed, so the
                                            // progress bar and the dialog are always closed.
                                            UIHelper.FinalizarProgressBar();
                                            if (dialogFiltros != null)
                                            {
                                                dialogFiltros.Dismiss();
                                            }
                                        }
                                    });
                                })).Start();
                            }
                            catch (Exception ex)
                            {
                                Consola.MostrarError(ex.Message, ex.TargetSite.Name.ToString(), "");
                            }
                        };

                        // The dialog is shown only after every view and handler has been set up.
                        dialogFiltros.Show();
                    }
                    catch (Exception ex)
                    {
                        Consola.MostrarError(ex.Message, ex.TargetSite.Name.ToString() + " en " + ex.Source, "");
                    }
                };

                // A long click runs the same click handler with a marker in Tag that requests a
                // full download.
                imgActualizarIcono = (ImageView)FindViewById(Resource.Id.ImgActualizarIcono);
                imgActualizarIcono.LongClick += ImgActualizarIcono_LongClick;
                // Sync icon: connects, checks the connection, then runs IniciarActualizarLista on
                // a pool thread and reports the outcome on the UI thread. Taps are ignored while
                // sincronizando is set.
                imgActualizarIcono.Click += async delegate
                {
                    try
                    {
                        if (!sincronizando)
                        {
                            string mensaje_sincronizacion = "";
                            string mensaje_privolor = "";
                            double dPorciSincro = 0;

                            Sincronizacion.SyncroServiceCliente.Conectar(true, 6000, true);

                            // Desconectado is read after Conectar, so it reflects this attempt;
                            // when offline only a message is shown and nothing is locked.
                            if (!DataProvider.Desconectado)
                            {
                                // The GPS timer is paused for the whole sync and turned back on
                                // first thing in the continuation.
                                SincroTimerGPS.Activado = false;

                                // A non-null Tag means a long click asked for a full download. The
                                // Tag is read before the first await, so the long-click handler
                                // resetting it right after PerformClick does not lose the flag.
                                object tag = imgActualizarIcono.Tag;
                                var bForzarDescargaCompleta = tag != null;

                                // The screen rotation is fixed until the finally of the
                                // continuation releases it.
                                Global.FijarRotacion(this);
                                if (!bForzarDescargaCompleta)
                                {
                                    UIHelper.CrearProgressBar("Telrator", "Sincronizando...");
                                }
                                else
                                {
                                    UIHelper.CrearProgressBar("Telrator", "Sincronizando en modo total...");
                                }

                                // Waits for any other sync to finish; FinalizarTareaSincronizacion
                                // in the finally below releases the slot.
                                await Global.EsperarTareaSincronizacion();

                                // Both the work and its continuation take tokenTask, so a later
                                // IniciarTarea call cancels them if they have not started yet.
                                IniciarTarea();
                                await Task.Factory.StartNew(() =>
                                {
                                    UIHelper.isOnline(true);
                                    // mensaje_sincronizacion, mensaje_privolor and dPorciSincro
                                    // are captured locals filled by reference, and the
                                    // continuation reads them once the work ends.
                                    IniciarActualizarLista(true, ref mensaje_sincronizacion, ref mensaje_privolor, ref dPorciSincro, bForzarDescargaCompleta);
                                }, tokenTask).ContinueWith((task) =>
                                {
                                    RunOnUiThread(() =>
                                    {
                                        try
                                        {
                                            SincroTimerGPS.Activado = true;
                                            // The list is refreshed before the progress bar closes
                                            // and sincronizando is cleared, so a new tap cannot
                                            // start before the refresh.
                                            FinIniciarActualizarLista(mensaje_sincronizacion, mensaje_privolor);
                                            UIHelper.FinalizarProgressBar();
                                            sincronizando = false;

                                            // A partial upload, such as 40, means the rest of the
                                            // data is still pending and the user must tap again.
                                            if (dPorciSincro > 0 && dPorciSincro < 100)
                                            {
                                                Consola.MostrarMensaje("Se han enviado un " + dPorciSincro.ToString() + "% de los datos. Vuelva a oprimir el icono de sincronizar para intentar enviar los datos restantes ", "TELRATOR");
                                            }

                                            // An exact "OK" deletes the downloaded-equipment file
                                            // and clears the cached client, center and
                                            // equipment-type lists in FichasCorrectivo and the
                                            // data cache, so later screens reload them.
                                            if (mensaje_sincronizacion.Trim() == "OK")
                                            {
                                                GestorArchivos.EliminarArchivoEquiposDescargados();
                                                FichasCorrectivo.oListCliente = null;
                                                FichasCorrectivo.oListCentro = null;
                                                FichasCorrectivo.oListTipoEquipamiento = null;

                                                if (FichasCorrectivo.tipoOrdenTrabajo == 1)
                                                {
                                                    Consola.MostrarMensaje("Sincronizacion de correctivos completada correctamente", "TELRATOR");
                                                }
                                                else
                                                {
                                                    Consola.MostrarMensaje("Sincronizacion de instalaciones completada correctamente", "TELRATOR");
                                                }
                                                Data.Cache.ClearCache();
                                            }

                                            // "OK2" means the sync worked but the app is outdated.
                                            // With "##", the part after it is taken as the
                                            // download address, shown as a link and opened in a
                                            // view intent; without it, the user is told to ask for
                                            // the package.
                                            if (mensaje_sincronizacion.Trim().Contains("OK2"))
                                            {
                                                string urlApk = "";
                                                if (mensaje_sincronizacion.Contains("##"))
                                                {
                                                    // "OK2##address" splits into the message part and
                                                    // the address; the message part is then replaced by
                                                    // a fixed text.
                                                    string[] partesMensaje = mensaje_sincronizacion.Split("##", StringSplitOptions.None);
                                                    string textoMensaje = partesMensaje[0];
                                                    urlApk = partesMensaje[1];
                                                    textoMensaje = "Sincronizacion completada correctamente.\n\nLa aplicación que esta utilizando no esta actualizada respecto a la ultima version suministrada. Descargue el apk desde el siguiente link:";
                                                    Consola.MostrarMensajeUrl(Android.Text.Html.FromHtml(textoMensaje + "<a href='" + urlApk + "'><br>" + urlApk + "</a><br><p>Cuando termine de instalar el nuevo apk recuerde borrar los datos de la aplicación</p>"), "TELRATOR", 0, true, false);
                                                    Intent oIntentDescarga = new Intent("android.intent.action.VIEW", Android.Net.Uri.Parse(urlApk));
                                                    StartActivity(oIntentDescarga);
                                                }
                                                else
                                                {
                                                    Consola.MostrarMensaje("Sincronizacion completada correctamente.\n\nLa aplicación que esta utilizando no esta actualizada respecto a la ultima version suministrada. Solicite el ultimo APK disponible a su administrador", "TELRATOR");
                                                }
                                            }

                                            // Any "KO" in the message reports a sync already in
                                            // progress. Otherwise, when the result is not "OK" and
                                            // the second message is not empty, that message is
                                            // shown.
                                            if (mensaje_sincronizacion.Trim().IndexOf("KO") != -1)
                                            {
                                                Consola.MostrarMensaje("Existe una sincronizacion en curso sin completar. Espere un momento y vuelva a intentarlo", "TELRATOR");
                                            }
                                            else if (mensaje_sincronizacion.Trim() != "OK" && !string.IsNullOrEmpty(mensaje_privolor))
                                            {
                                                Consola.MostrarMensaje("Se presento el siguiente problema al intentar enviar los datos a privoLor: " + System.Environment.NewLine + System.Environment.NewLine + mensaje_privolor, "TELRATOR");
                                            }
                                        }
                                        catch (Exception ex)
                                        {
                                        }
                                        finally
                                        {
                                            // The sync slot is released in its own try, so the
                                            // rotation lock is released even if that throws.
                                            try
                                            {
                                                Global.FinalizarTareaSincronizacion();
                                            }
                                            catch (Exception ex)
                                            {
                                            }
                                            Global.QuitarFijacionRotacion(this);
                                        }
                                    });
                                }, tokenTask);
                            }
                            else
                            {
                                // Offline: nothing is locked and no flags change.
                                Consola.MostrarMensaje("No se puede realizar la operacion porque el dispositivo no se encuentra conectado a internet", "Telrator");
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        Consola.MostrarError(ex.Message, ex.TargetSite.Name.ToString() + " en " + ex.Source, "");
                    }
                };

                //---------------------------------------------- 
                ImageView imgExit = (ImageView)FindViewById(Resource.Id.ImgExitIndex);

                imgExit.Touch += Global.TouchIcon;

                // Exit icon: unsubscribes the client-search handler. If the main dataset has
                // unsaved changes and saving on exit is enabled, it uploads them on a pool thread
                // before finishing; otherwise it finishes at once.
                imgExit.Click += async delegate
                {
                    try
                    {

                        UIHelper.BuscarClienteUpdateEvent -= ManejadorBuscarClienteUpdate;
                        // HasChanges is true when any row of the dataset was added, changed or
                        // deleted since the last AcceptChanges.
                        if (GestorArchivos.ArchivoDat.Ds.HasChanges())
                        {
                            // The progress bar and rotation lock are shown only when connected;
                            // the save below runs whenever SincronizarAlSalirRevision is set.
                            if (!Sincronizacion.SyncroServiceCliente.Desconectado && DataProvider.SincronizarAlSalirRevision)
                            {
                                Global.FijarRotacion(this);

                                UIHelper.CrearProgressBar("Guardando...", "Por favor espere, se estan enviando los cambios al servidor...");

                            }

                            if (DataProvider.SincronizarAlSalirRevision)
                            {
                                // StartClock here is paired with FinishClock in the continuation.
                                Negocio.Global.StartClock("Iniciar salir de listado de correctivos");
                                string mensaje_guardar = "";
                                await Global.EsperarTareaSincronizacion();
                                await System.Threading.Tasks.Task.Factory.StartNew(() =>
                                {
                                    // The upload is skipped while SincroTimer.Proceso is set; the
                                    // activity still finishes.
                                    if (!SincroTimer.Proceso)
                                    {
                                        try
                                        {
                                            double dPorciSincro = 0;
                                            string mensaje_sincronizacion = "";
                                            string mensaje_privolor = "";
                                            DataProvider.GuardarGeneral(ref dPorciSincro, ref mensaje_sincronizacion, ref mensaje_privolor);
                                        }
                                        catch (Exception ex)
                                        {
                                            mensaje_guardar = ex.Message;
                                        }
                                    }
                                }).ContinueWith((task) =>
                                {
                                    RunOnUiThread(() =>
                                    {
                                        UIHelper.FinalizarProgressBar();
                                        Global.FinalizarTareaSincronizacion();
                                        Global.QuitarFijacionRotacion(this);

                                        Negocio.Global.FinishClock();
                                        // Finish runs on the UI thread only after the upload
                                        // attempt ended and the sync slot and rotation lock were
                                        // released.
                                        this.Finish();

                                    });
                                });
                            }
                            else
                            {
                                this.Finish();
                            }
                        }
                        else
                        {
                            this.Finish();
                        }
                   }
                    catch(Exception ex)
                    {

                    }

                };

                // Initial load of every row of the current type; the default date range is derived
                // only when there is at least one row.
                oListCorrectivos = oAccionCorrectivaNE.GetAll(FichasCorrectivo.tipoOrdenTrabajo, false);

                if (oListCorrectivos.Count > 0)
                {
                    if (oConfig.RequierePlanificacionTrabajoTecnico == 0)
                    {
                        // Without planning the range spans the rows' FechaPrevista, seeded by the
                        // first dated row and widened by the loop.
                        DateTime dFechaDesde = oListCorrectivos.AsEnumerable().Where(x => x["FechaPrevista"] != DBNull.Value).Select(c => c.Field<DateTime>("FechaPrevista")).FirstOrDefault();
                        DateTime? dFechaHasta = dFechaDesde;
                        foreach (var oCorrectivo in oListCorrectivos.Where(x => x["FechaPrevista"] != DBNull.Value))
                        {
                            if (oCorrectivo.Field<DateTime>("FechaPrevista") > dFechaHasta.Value)
                            {
                                dFechaHasta = oCorrectivo.Field<DateTime>("FechaPrevista");
                            }

                            if (oCorrectivo.Field<DateTime>("FechaPrevista") < dFechaDesde)
                            {
                                dFechaDesde = oCorrectivo.Field<DateTime>("FechaPrevista");
                            }
                        }

                        // fechamin and fechamax are taken before the end is moved to 23:59:59, so
                        // they hold the plain dates used in the title and the bundle.
                        fechamin = dFechaDesde.ToShortDateString2();
                        fechamax = dFechaHasta.Value.ToShortDateString2();
                        dFechaDesdeActual = dFechaDesde;
                        // An end at midnight is moved to 23:59:59 of the same day, so the last day
                        // is fully included.
                        if (dFechaHasta.Value.Hour == 0 && dFechaHasta.Value.Minute == 0 && dFechaHasta.Value.Second == 0)
                        {
                            dFechaHasta = dFechaHasta.Value.AddHours(23);
                            dFechaHasta = dFechaHasta.Value.AddMinutes(59);
                            dFechaHasta = dFechaHasta.Value.AddSeconds(59);
                        }
                        dFechaHastaActual = dFechaHasta.Value;
                        dFechaDesdeAux = fechamin;
                        dFechaHastaAux = fechamax;
                    }
                    else
                    {
                        DateTime fechaMin = DateTime.Today;
                        DateTime fechaMax = DateTime.Today;

                        // Planning rows are matched by document type: 101 for tipoOrdenTrabajo 1
                        // and 102 when it is 2.
                        var tipotrabajo = 101;
                        if(FichasCorrectivo.tipoOrdenTrabajo== 2)
                        {
                            tipotrabajo = 102;
                        }                    


                        DataTable dtPlanificacion = oPlanificarTrabajoTecnicoNE.GetDataTable();
                        if (dtPlanificacion != null)
                        {
                            List<DataRow> lstDr = new List<DataRow>();
                            // With planning, only orders that have a planning row for the logged
                            // technician are kept, matched by CodigoDocumentoVinculado equal to
                            // the order's Codigo.
                            foreach(var oCorrectivo in oListCorrectivos)
                            {
                                if (dtPlanificacion.AsEnumerable().Where(f => f.Field<int>("IdObjTecnico").Equals(DataProvider.IdObjTecnico)).Where(f => f.Field<string>("CodigoDocumentoVinculado").Equals(oCorrectivo.Field<string>("Codigo"))).Any())
                                {
                                    lstDr.Add(oCorrectivo);
                                }
                            }

                            List<Trabajo> workedRows = new List<Trabajo>();

                            // Each kept order is tagged with its earliest planned start, and the
                            // list is rebuilt in that order, so the earliest planned work comes
                            // first.
                            foreach (var oCorrectivoInstalacion in lstDr)
                            {
                                // The kept orders all passed the same technician and code test, so
                                // Min always has at least one planning row.
                                DateTime fecha1 = dtPlanificacion.AsEnumerable().Where(f => f.Field<int>("IdObjTecnico").Equals(DataProvider.IdObjTecnico) && f.Field<string>("CodigoDocumentoVinculado").Equals(oCorrectivoInstalacion.Field<string>("Codigo"))).Select(f => f.Field<DateTime>("fechahorainicio")).Min();
                                Trabajo oTrabajo = new Trabajo();
                                oTrabajo.Item = oCorrectivoInstalacion;
                                oTrabajo.FechaPlanificador = fecha1;
                                workedRows.Add(oTrabajo);
                            }
                            lstDr.Clear();
                            var _sortedData= workedRows.AsEnumerable().OrderBy(t => t.FechaPlanificador).ToList();
                            foreach(var oTrabajo in _sortedData)
                            {
                                lstDr.Add((DataRow)oTrabajo.Item);
                            }
                            oListCorrectivos = lstDr;
                            

                            // The range runs from the earliest planned start day to the latest
                            // planned end day of the technician's planning of this type; without
                            // such rows both bounds stay today.
                            if (dtPlanificacion.AsEnumerable().Where(f => f.Field<int>("IdObjTipoDocumentoVinculado").Equals(tipotrabajo)).Where(f => f.Field<int>("IdObjTecnico").Equals(DataProvider.IdObjTecnico)).Any())
                            {
                                fechaMin = dtPlanificacion.AsEnumerable().Where(f => f.Field<int>("IdObjTipoDocumentoVinculado").Equals(tipotrabajo)).Where(f => f.Field<int>("IdObjTecnico").Equals(DataProvider.IdObjTecnico)).Select(f => f.Field<DateTime>("fechahorainicio").Date).Min();
                                fechaMax = dtPlanificacion.AsEnumerable().Where(f => f.Field<int>("IdObjTipoDocumentoVinculado").Equals(tipotrabajo)).Where(f => f.Field<int>("IdObjTecnico").Equals(DataProvider.IdObjTecnico)).Select(f => f.Field<DateTime>("fechahorafin").Date).Max();
                            }

                             fechamin = fechaMin.ToShortDateString2();
                             fechamax = fechaMax.ToShortDateString2();

                            // fechaMax holds a date at midnight here, so it is moved to 23:59:59
                            // of that day.
                            if (fechaMax.Hour == 0 && fechaMax.Minute == 0 && fechaMax.Second == 0)
                            {
                                fechaMax = fechaMax.AddHours(23);
                                fechaMax = fechaMax.AddMinutes(59);
                                fechaMax = fechaMax.AddSeconds(59);
                            }

                            dFechaDesdeActual = fechaMin;
                            dFechaHastaActual = fechaMax;
                            dFechaDesdeAux = fechamin;
                            dFechaHastaAux = fechamax;
                            titulofiltro = "[ " + fechamin + " - " + fechamax + " ]";
                        }          

                    }


                    // The title is built from fechamin and fechamax in both branches, after the
                    // range was chosen.
                    titulofiltro = "[ " + fechamin + " - " + fechamax + " ]";
                }
                configureActionBar();



                // A bundle means Android recreated the activity. The saved dates, centers and
                // state replace the defaults, and the list is refiltered with them; dates that
                // fail to parse fall back to today.
                if (bundle != null)
                {
                    // Mantener Query y filtros
                    var dFechaDesde = bundle.GetString("dFechaDesde", DateTime.Today.ToShortDateString2());
                    var dFechaHasta = bundle.GetString("dFechaHasta", DateTime.Today.ToShortDateString2());
                    var centro = bundle.GetIntArray("centros");
                    // A missing state reads as 0, which is Creados.
                    var estado = bundle.GetInt("estado");

                    dFechaDesdeAux = dFechaDesde;
                    dFechaHastaAux = dFechaHasta;
                    centros = centro;
                    estadoAux = estado;

                    try
                    {
                        dFechaDesdeActual = dFechaDesde.ToDateTime();
                    }
                    catch (Exception ex)
                    {
                        dFechaDesdeActual = DateTime.Today;
                        dFechaDesde = DateTime.Today.ToShortDateString2();
                    }

                    try
                    {
                        // The saved end date has no time, so 23:59:59 is appended before parsing,
                        // to include the whole day.
                        dFechaHastaAux = dFechaHastaAux + " 23:59:59";
                        dFechaHastaActual = dFechaHastaAux.ToDateTime();

                    }
                    catch (Exception ex)
                    {
                        dFechaHastaActual = DateTime.Today;
                        dFechaHasta = DateTime.Today.ToShortDateString2() + " 23:59:59";
                    }


                    // FiltrarListaCorrectivos only works once the static adapter exists in this
                    // process; otherwise the restored values apply on the next refilter.
                    FiltrarListaCorrectivos(centro, dFechaDesdeActual, dFechaHastaActual, estado);
                    titulofiltro = "[ " + dFechaDesdeAux + " - " + dFechaHastaAux + " ]";
                    configureActionBar();
                }

                // Keeps the first full list for the center combo; a recreated activity keeps a
                // list that is already set.
                if (bundle == null || oListCorrectivosInicial == null)
                {
                    oListCorrectivosInicial = oListCorrectivos;
                }

                //Mostrar popup espera
                Global.FijarRotacion(this);

                if (FichasCorrectivo.tipoOrdenTrabajo == 1)
                {
                    UIHelper.CrearProgressBar("Telrator", "Cargando listado de correctivos, por favor espere");
                }
                else
                {
                    UIHelper.CrearProgressBar("Telrator", "Cargando listado de instalaciones, por favor espere");
                }
                new Thread(new ThreadStart(delegate
                {
                    // The adapter is built on the background thread with the full list. It is then
                    // bound to the list view on the UI thread, where the filter lists are loaded
                    // and the row handlers are attached.
                    adapter = new CorrectivosListViewAdapter(this, this, oListCorrectivos);
                    RunOnUiThread(() =>
                    {
                        try
                        {
                            // Not awaited: the filter lists fill in as their queries finish, while
                            // the rest of this block continues.
                            CargarListasFiltrosAsync(oListCorrectivos);

                            lstCorrectivos = (Android.Widget.ListView)FindViewById(Resource.Id.lstCorrectivo);

                            lstCorrectivos.Adapter = adapter;

                            // A long click on a row opens the order whose IdObjeto is stored in
                            // the row's edit-image Tag; 0 means no order and is ignored.
                            lstCorrectivos.ItemLongClick += (sender, e) =>
                            {
                                try
                                {
                                    ImageView imgOrdenTrabajoEditar = (ImageView)e.View.FindViewById(Resource.Id.imgOrdenTrabajoEditar);
                                    if (imgOrdenTrabajoEditar != null)
                                    {
                                        int IdObjeto = (int)imgOrdenTrabajoEditar.Tag;
                                        if (IdObjeto != 0)
                                        {
                                            // The user is asked about automatic activity tracking
                                            // only while PreguntarSeguimiento holds. Either answer
                                            // stores preguntar_seguimiento as 0, so the question
                                            // is not repeated, and seguimiento_automatico as 1 or
                                            // 0, before the order opens.
                                            if (Global.PreguntarSeguimiento())
                                            {
                                                Dialog dialogConfirmacion;
                                                dialogConfirmacion = new TelratorDialog(this, (int)TelratorDialog.TipoDialogo.Cualquiera);
                                                dialogConfirmacion.SetTitle("Seguimiento de Actividad");
                                                dialogConfirmacion.SetCancelable(true);
                                                dialogConfirmacion.SetContentView(Resource.Layout.ComunModalMsgConfirmacionYesNo);

                                                ((TextView)dialogConfirmacion.FindViewById(Resource.Id.txtConfirmacion)).Text = "¿Quiere activar el seguimiento de actividad automático?";
                                                ((Button)dialogConfirmacion.FindViewById(Resource.Id.btnModalSi)).Click += (a, b) =>
                                                {
                                                    try
                                                    {
                                                        dialogConfirmacion.Dismiss();
                                                        GestorArchivos.GuardarArchivoConfigValor("preguntar_seguimiento", ((byte)0));
                                                        DataProvider.PreguntarSeguimiento = false;
                                                        GestorArchivos.GuardarArchivoConfigValor("seguimiento_automatico", ((byte)1));
                                                        DataProvider.SeguimientoAutomatico = true;
                                                        // The order is read by id only after the choice is
                                                        // saved, so the saved setting applies when the
                                                        // work-order screen opens.
                                                        var accionCorrectiva = oAccionCorrectivaNE.GetByID(IdObjeto.ToString());
                                                        EntrarAccionCorrectiva(accionCorrectiva);
                                                    }
                                                    catch (Exception ex)
                                                    {
                                                        Consola.MostrarError(ex.Message, ex.TargetSite.Name.ToString() + " en " + ex.Source, "");
                                                    }
                                                };
                                                ((Button)dialogConfirmacion.FindViewById(Resource.Id.btnModalNo)).Click += (a, b) =>
                                                {
                                                    try
                                                    {
                                                        dialogConfirmacion.Dismiss();
                                                        GestorArchivos.GuardarArchivoConfigValor("preguntar_seguimiento", ((byte)0));
                                                        DataProvider.PreguntarSeguimiento = false;
                                                        GestorArchivos.GuardarArchivoConfigValor("seguimiento_automatico", ((byte)0));
                                                        DataProvider.SeguimientoAutomatico = false;
                                                        var accionCorrectiva = oAccionCorrectivaNE.GetByID(IdObjeto.ToString());
                                                        EntrarAccionCorrectiva(accionCorrectiva);
                                                    }
                                                    catch (Exception ex)
                                                    {
                                                        Consola.MostrarError(ex.Message, ex.TargetSite.Name.ToString() + " en " + ex.Source, "");
                                                    }
                                                };
                                                dialogConfirmacion.Show();
                                            }
                                            else
                                            {
                                                try
                                                {
                                                    var accionCorrectiva = oAccionCorrectivaNE.GetByID(IdObjeto.ToString());
                                                    EntrarAccionCorrectiva(accionCorrectiva);
                                                }
                                                catch (Exception ex)
                                                {
                                                    Consola.MostrarError(ex.Message, ex.TargetSite.Name.ToString() + " en " + ex.Source, "");
                                                }
                                            }
                                        }
                                    }
                                }
                                catch (Exception ex)
                                {
                                }
                            };


                            // A tap on a row comes through the adapter's event with the order
                            // already built, so no lookup by id is needed.
                            adapter.CorrectivoClickEvent += delegate (object sender, CorrectivosListViewAdapter.CorrectivoClickEventArgs e)
                            {
                                if (Global.PreguntarSeguimiento())
                                {
                                    Dialog dialogConfirmacion;
                                    dialogConfirmacion = new TelratorDialog(this, (int)TelratorDialog.TipoDialogo.Cualquiera);
                                    dialogConfirmacion.SetTitle("Seguimiento de Actividad");
                                    dialogConfirmacion.SetCancelable(true);
                                    dialogConfirmacion.SetContentView(Resource.Layout.ComunModalMsgConfirmacionYesNo);

                                    ((TextView)dialogConfirmacion.FindViewById(Resource.Id.txtConfirmacion)).Text = "¿Quiere activar el seguimiento de actividad automático?";
                                    ((Button)dialogConfirmacion.FindViewById(Resource.Id.btnModalSi)).Click += (a, b) =>
                                    {
                                        try
                                        {
                                            dialogConfirmacion.Dismiss();
                                            GestorArchivos.GuardarArchivoConfigValor("preguntar_seguimiento", ((byte)0));
                                            DataProvider.PreguntarSeguimiento = false;
                                            GestorArchivos.GuardarArchivoConfigValor("seguimiento_automatico", ((byte)1));
                                            DataProvider.SeguimientoAutomatico = true;
                                            AccionCorrectiva accionCorrectiva = (AccionCorrectiva)e.Objeto;
                                            EntrarAccionCorrectiva(accionCorrectiva);
                                        }
                                        catch (Exception ex)
                                        {
                                            Consola.MostrarError(ex.Message, ex.TargetSite.Name.ToString() + " en " + ex.Source, "");
                                        }
                                    };
                                    ((Button)dialogConfirmacion.FindViewById(Resource.Id.btnModalNo)).Click += (a, b) =>
                                    {
                                        try
                                        {
                                            dialogConfirmacion.Dismiss();
                                            GestorArchivos.GuardarArchivoConfigValor("preguntar_seguimiento", ((byte)0));
                                            DataProvider.PreguntarSeguimiento = false;
                                            GestorArchivos.GuardarArchivoConfigValor("seguimiento_automatico", ((byte)0));
                                            DataProvider.SeguimientoAutomatico = false;
                                            AccionCorrectiva accionCorrectiva = (AccionCorrectiva)e.Objeto;
                                            EntrarAccionCorrectiva(accionCorrectiva);
                                        }
                                        catch (Exception ex)
                                        {
                                            Consola.MostrarError(ex.Message, ex.TargetSite.Name.ToString() + " en " + ex.Source, "");
                                        }
                                        dialogConfirmacion.Dismiss();
                                    };
                                    dialogConfirmacion.Show();
                                }
                                else
                                {
                                    try
                                    {
                                        AccionCorrectiva accionCorrectiva = (AccionCorrectiva)e.Objeto;
                                        EntrarAccionCorrectiva(accionCorrectiva);
                                    }
                                    catch (Exception ex)
                                    {
                                        Consola.MostrarError(ex.Message, ex.TargetSite.Name.ToString() + " en " + ex.Source, "");
                                    }
                                }
                            };
                            // Redraws the list once the adapter is bound and every handler is
                            // attached.
                            adapter.NotifyDataSetChanged();
                        }
                        catch (Exception ex)
                        {
                            Consola.MostrarError(ex.Message, ex.TargetSite.Name.ToString() + " en " + ex.Source, "");
                        }
                        finally
                        {
                            // The progress bar and rotation lock opened before the thread are
                            // released here, even if binding failed.
                            UIHelper.FinalizarProgressBar();
                            Global.QuitarFijacionRotacion(this);
                        }
                    });
                })).Start();
            }
            catch (Java.Lang.SecurityException)
            {
                Consola.MostrarMensaje("Se ha producido un error porque faltan establecer permisos a la aplicación. Verifique desde la sección Ajustes -> Aplicaciones -> Telrator", "Telrator");
                StartActivity(new Intent("android.settings.APPLICATION_DETAILS_SETTINGS", Android.Net.Uri.Parse("package:" + Android.App.Application.Context.PackageName)));
            }
            catch (Exception ex)
            {
                try
                {
                    // An empty technician id is taken as a sign that the process was restored
                    // without its data. The error is logged. If the general repository reloads,
                    // the activity runs OnCreate again; otherwise the app closes itself and kills
                    // its process.
                    if (string.IsNullOrEmpty(GestorArchivos.IdTecnico))
                    {
                        Datos.Consola.WriteLine("Se detecto un cierre forzado de la app desde el SO por el error: " + ex.Message);
                        Datos.Consola.WriteLine("El detalle del error es el siguiente: " + ex.ToString());
                        Datos.Log.RegisterException(ex);

                        if (await Global.RecargarRepositorioGeneral())
                        {
                            // The "restaurada" extra marks the intent before the screen is
                            // rebuilt.
                            Intent.PutExtra("restaurada", 1);
                            Global.PreguntarSalirApp(this, "Se están detectando falta de recursos disponibles en el dispositivo y TELRATOR puede experimentar problemas al restaurarse desde segundo plano. Por favor cierre otras aplicaciones. Se intentara reiniciar TELRATOR para evitar comportamiento no deseado. Si después de unos segundos no se reinicia, ábrala manualmente. ¿Desea salir?");
                            // The two-argument overload is used; its base implementation calls
                            // OnCreate(Bundle) with the null bundle, so the screen is rebuilt as
                            // on a fresh start.
                            OnCreate((Bundle)null, (PersistableBundle)null);
                            return;
                        }

                        try
                        {
                            System.GC.Collect(System.GC.MaxGeneration, GCCollectionMode.Forced);
                            System.GC.GetTotalMemory(true);
                        }
                        catch (Exception)
                        {
                        }

                        // All activities of the task are finished before the process is killed.
                        FinishAffinity();
                        Android.OS.Process.KillProcess(Android.OS.Process.MyPid());
                    }
                    else
                    {
                        // With a technician loaded the exception is only logged, and the screen
                        // stays as far as it was built.
                        Datos.Log.RegisterException(ex);
                    }
                }
                catch (Exception)
                {
                }
            }
        }

        /// <summary>
        /// Whether an order is in the state the list's filter asks for (the index of its radio
        /// button): Creados (0) and Todos (2) take every state, Finalizados (1) and Firmados (3)
        /// the orders the technician finished (3), Enviados (4) those closed in the office (4),
        /// which AccionCorrectivaNE.GetAll leaves out of the list.
        /// </summary>
        private static bool EnFiltroEstado(DataRow oCorrectivo, int estado)
        {
            // The state is read as int, so a DBNull state makes Field<int> throw.
            int estadoCorrectivo = oCorrectivo.Field<int>("IdObjEstadoCorrectivo");
            switch (estado)
            {
                case 1:
                case 3:
                    return estadoCorrectivo == (int)CorrectivoEstados.Completado;
                case 4:
                    return estadoCorrectivo == (int)CorrectivoEstados.CompletadoOFI;
                default:
                    return true;
            }
        }

        /// <summary>
        /// Whether an order has no planned date: none, or DateTime.MinValue, which the data page
        /// stores for an order saved without one.
        /// </summary>
        private static bool SinFechaPrevista(DataRow oCorrectivo)
        {
            // The DBNull test comes first, so Field<DateTime> is read only on a non-null value.
            return oCorrectivo["FechaPrevista"] == DBNull.Value || oCorrectivo.Field<DateTime>("FechaPrevista") == DateTime.MinValue;
        }

        #region Pruebas
        /// <summary>
        /// A long click forces a full download: it sets Tag to 1, runs the normal click handler,
        /// then clears the Tag so ordinary taps stay incremental.
        /// </summary>
        private void ImgActualizarIcono_LongClick(object sender, Android.Views.View.LongClickEventArgs e)
        {
            ImageView imgActualizarIcono = (ImageView)sender;
            View v = imgActualizarIcono;
            v.Tag = 1;

            v.PerformClick();

            v.Tag = null;

        }


        #endregion

        /// <summary>
        /// Refilters from a fresh AccionCorrectivaNE.GetAll read rather than from the shown rows,
        /// so each call starts from every order of the current type. The given bounds first become
        /// the static range, and an unset bound is replaced by the range of the data.
        /// </summary>
        private void FiltrarListaCorrectivos(int[] idCentro, DateTime dFechaDesde, DateTime dFechaHasta, int estado)
        {
            try
            {

                if (adapter != null)
                {
                    dFechaDesdeActual = dFechaDesde;
                    dFechaHastaActual = dFechaHasta;

                    List<DataRow> ListaCorrectivosNuevaFuente = oAccionCorrectivaNE.GetAll(FichasCorrectivo.tipoOrdenTrabajo, false);

                    try
                    {
                        // Either bound printing as "01/01/0001" counts as unset, and both are
                        // recomputed: from FechaPrevista without planning, or from the planning
                        // rows of type 101 or 102 with planning. The new range goes into every
                        // range field and the title.
                        if (dFechaDesde.ToShortDateString2() == "01/01/0001" || dFechaHasta.ToShortDateString2() == "01/01/0001")
                        {
                            if (ListaCorrectivosNuevaFuente.Count > 0)
                            {
                                DateTime fechaMin = DateTime.Today;
                                DateTime fechaMax = DateTime.Today;
                                if (oConfig.RequierePlanificacionTrabajoTecnico == 0)
                                {
                                    fechaMin = ListaCorrectivosNuevaFuente.AsEnumerable().Where(x => x["FechaPrevista"] != DBNull.Value).Select(c => c.Field<DateTime>("FechaPrevista")).FirstOrDefault();
                                    fechaMax = fechaMin;
                                    foreach (var oCorrectivo in ListaCorrectivosNuevaFuente.Where(x => x["FechaPrevista"] != DBNull.Value))
                                    {
                                        if (oCorrectivo.Field<DateTime>("FechaPrevista") > fechaMax.Date)
                                        {
                                            fechaMax = oCorrectivo.Field<DateTime>("FechaPrevista");
                                        }

                                        if (oCorrectivo.Field<DateTime>("FechaPrevista") < fechaMin.Date)
                                        {
                                            fechaMin = oCorrectivo.Field<DateTime>("FechaPrevista");
                                        }
                                    }
                                }
                                else
                                {
                                    var tipotrabajo = 101;
                                    if (FichasCorrectivo.tipoOrdenTrabajo == 2)
                                    {
                                        tipotrabajo = 102;
                                    }

                                    DataTable dtPlanificacion = oPlanificarTrabajoTecnicoNE.GetDataTable();

                                    if (dtPlanificacion != null)
                                    {
                                        // Min and Max throw on an empty sequence; the catch below
                                        // then logs the error, and the bounds stay as they were
                                        // given.
                                        var planificacionfiltrofecha = dtPlanificacion.AsEnumerable().Where(x => x.Field<int>("IdObjTipoDocumentoVinculado").Equals(tipotrabajo)).Where(f => f.Field<int>("IdObjTecnico").Equals(DataProvider.IdObjTecnico));
                                        fechaMin = planificacionfiltrofecha.Min(f => f.Field<DateTime>("fechahorainicio").Date);
                                        fechaMax = planificacionfiltrofecha.Max(f => f.Field<DateTime>("fechahorafin").Date);
                                    }
                                }

                                dFechaDesde = fechaMin;
                                dFechaHasta = fechaMax;
                                this.fechamin = fechaMin.ToShortDateString2();
                                this.fechamax = fechaMax.ToShortDateString2();

                                dFechaDesdeActual = fechaMin;
                                dFechaHastaActual = fechaMax;
                                dFechaDesdeAux = fechamin;
                                dFechaHastaAux = fechamax;
                                titulofiltro = "[ " + fechamin + " - " + fechamax + " ]";
                                configureActionBar();
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        Datos.Consola.WriteLine("Error al buscar fecha min y max en filtrarcorrectivo: " + ex.Message);
                    }




                    List<DataRow> results = new List<DataRow>();
                    IEnumerable<DataRow> query = null;
                    // An empty center array is treated like null, meaning every center.
                    if (idCentro != null && idCentro.Length == 0)
                    {
                        idCentro = null;
                    }

                    if (idCentro != null)
                    {
                        // Without planning, the query keeps dated rows whose FechaPrevista day
                        // lies in the range and whose center is in the list. For states other than
                        // 0 the row must also pass EnFiltroEstado. Both sides compare by Date, so
                        // the times of the bounds do not matter.
                        if (oConfig.RequierePlanificacionTrabajoTecnico == 0)
                        {
                            switch (estado)
                            {
                                case 0: //creados
                                    query = ListaCorrectivosNuevaFuente.AsEnumerable().Where(x => !SinFechaPrevista(x)).Where(oCorrectivo => idCentro.Contains(oCorrectivo.Field<int>("IdObjCentro")) && oCorrectivo.Field<DateTime>("FechaPrevista").Date >= dFechaDesde.Date && oCorrectivo.Field<DateTime>("FechaPrevista").Date <= dFechaHasta.Date && idCentro.Contains(oCorrectivo.Field<int>("IdObjCentro")));
                                    break;
                                case 1://finalizados
                                case 2://todos
                                case 3://firmado
                                case 4://enviado
                                    query = ListaCorrectivosNuevaFuente.AsEnumerable().Where(x => !SinFechaPrevista(x)).Where(oCorrectivo => oCorrectivo.Field<DateTime>("FechaPrevista").Date >= dFechaDesde.Date && oCorrectivo.Field<DateTime>("FechaPrevista").Date <= dFechaHasta.Date && EnFiltroEstado(oCorrectivo, estado) && idCentro.Contains(oCorrectivo.Field<int>("IdObjCentro")));
                                    break;
                            }
                        }
                        else
                        {
                            // With planning, the filtering is left to FiltrarTrabajosPlan and
                            // query stays null, so its result is taken as it is below.
                            ListaCorrectivosNuevaFuente = oPlanificarTrabajoTecnicoNE.FiltrarTrabajosPlan<DataRow>(ListaCorrectivosNuevaFuente, idCentro, estado, dFechaDesde, dFechaHasta);
                        }
                    }
                    else
                    {
                        // Same date and state tests as above, without the center condition.
                        if (oConfig.RequierePlanificacionTrabajoTecnico == 0)
                        {
                            switch (estado)
                            {
                                case 0: //creados
                                    query = ListaCorrectivosNuevaFuente.AsEnumerable().Where(x => !SinFechaPrevista(x)).Where(oCorrectivo => oCorrectivo.Field<DateTime>("FechaPrevista").Date >= dFechaDesde.Date && oCorrectivo.Field<DateTime>("FechaPrevista").Date <= dFechaHasta.Date);
                                    break;
                                case 1://finalizados
                                case 2://todos
                                case 3://firmado
                                case 4://enviados
                                    query = ListaCorrectivosNuevaFuente.AsEnumerable().Where(x => !SinFechaPrevista(x)).Where(oCorrectivo => oCorrectivo.Field<DateTime>("FechaPrevista").Date >= dFechaDesde.Date && oCorrectivo.Field<DateTime>("FechaPrevista").Date <= dFechaHasta.Date && EnFiltroEstado(oCorrectivo, estado));
                                    break;
                            }
                        }
                        else
                        {
                            ListaCorrectivosNuevaFuente = oPlanificarTrabajoTecnicoNE.FiltrarTrabajosPlan<DataRow>(ListaCorrectivosNuevaFuente, idCentro, estado, dFechaDesde, dFechaHasta);
                        }                        
                    }

                    if (query != null)
                    {
                        foreach (var q in query)
                        {
                            results.Add(q);
                        }
                    }

                    else
                    {
                        {
                            results = ListaCorrectivosNuevaFuente.ToList();
                        }
                    }

                    // Undated rows never pass the date range, so they are appended here, subject
                    // to the center list and to EnFiltroEstado.
                    if (estado == 0)
                    {
                        if (idCentro != null)
                        {
                            foreach (DataRow oCorrectivo in ListaCorrectivosNuevaFuente)
                            {
                                if (SinFechaPrevista(oCorrectivo))
                                {
                                    if (idCentro.Contains(oCorrectivo.Field<int>("IdObjCentro")))
                                    {
                                        if (EnFiltroEstado(oCorrectivo, estado))
                                        {
                                            results.Add(oCorrectivo);
                                        }
                                    }

                                }
                            }
                        }
                        else
                        {
                            foreach (DataRow oCorrectivo in ListaCorrectivosNuevaFuente)
                            {
                                if (SinFechaPrevista(oCorrectivo))
                                {
                                    if (EnFiltroEstado(oCorrectivo, estado))
                                    {
                                        results.Add(oCorrectivo);
                                    }
                                }
                            }
                        }


                    }
                    else
                    {

                        if (idCentro != null)
                        {
                            foreach (DataRow oCorrectivo in ListaCorrectivosNuevaFuente)
                            {
                                if (SinFechaPrevista(oCorrectivo))
                                {
                                    if (idCentro.Contains(oCorrectivo.Field<int>("IdObjCentro")) && EnFiltroEstado(oCorrectivo, estado))
                                    {
                                        results.Add(oCorrectivo);
                                    }

                                }
                            }
                        }
                        else
                        {
                            foreach (DataRow oCorrectivo in ListaCorrectivosNuevaFuente)
                            {
                                if (SinFechaPrevista(oCorrectivo) && EnFiltroEstado(oCorrectivo, estado))
                                {
                                    results.Add(oCorrectivo);
                                }
                            }
                        }


                    }

                    // Without planning, rows are first ordered by IdObjeto. Dated, non-deleted
                    // rows whose IdObjEstadoCorrectivo is not 4 are then ordered by date and by
                    // the ToFullDateHHMMString text. Undated rows follow at the end in IdObjeto
                    // order, and rows in state 4 are dropped.
                    if (oConfig.RequierePlanificacionTrabajoTecnico == 0)
                    {
                        results = results.Select(oCorrectivo => oCorrectivo).
                            OrderBy(x => x.Field<int>("IdObjeto")).ToList();

                        List<DataRow> lstTrabajosConFechaYEnHora = null;

                        lstTrabajosConFechaYEnHora = results.Where(dataRow => dataRow.RowState != DataRowState.Deleted && !SinFechaPrevista(dataRow)).
                               Where(a => a.Field<int>("IdObjEstadoCorrectivo") != 4).OrderBy(x => x.Field<DateTime>("FechaPrevista").Date).
                               ThenBy(x => x.Field<DateTime>("FechaPrevista").ToFullDateHHMMString()).ToList();

                        foreach (var ac in results.Where(dataRow => dataRow.RowState != DataRowState.Deleted).Where(a => a.Field<int>("IdObjEstadoCorrectivo") != 4).ToList())
                        {
                            if (SinFechaPrevista(ac))
                            {
                                lstTrabajosConFechaYEnHora.Add(ac);
                            }
                        }

                        results = lstTrabajosConFechaYEnHora;
                    }
                    else
                    {
                        // With planning, the same ordering as in OnCreate applies: only orders
                        // planned for the logged technician, sorted by earliest planned start. If
                        // the planning table is null, the list keeps its order.
                        DataTable dtPlanificacion = oPlanificarTrabajoTecnicoNE.GetDataTable();
                        if (dtPlanificacion != null)
                        {
                            List<DataRow> lstDr = new List<DataRow>();
                            foreach (var oCorrectivo in results)
                            {
                                if (dtPlanificacion.AsEnumerable().Where(f => f.Field<int>("IdObjTecnico").Equals(DataProvider.IdObjTecnico)).Where(f => f.Field<string>("CodigoDocumentoVinculado").Equals(oCorrectivo.Field<string>("Codigo"))).Any())
                                {
                                    lstDr.Add(oCorrectivo);
                                }
                            }


                            List<Trabajo> workedRows = new List<Trabajo>();

                            foreach (var oCorrectivoInstalacion in lstDr)
                            {
                                DateTime fecha1 = dtPlanificacion.AsEnumerable().Where(f => f.Field<int>("IdObjTecnico").Equals(DataProvider.IdObjTecnico) && f.Field<string>("CodigoDocumentoVinculado").Equals(oCorrectivoInstalacion.Field<string>("Codigo"))).Select(f => f.Field<DateTime>("fechahorainicio")).Min();
                                Trabajo oTrabajo = new Trabajo();
                                oTrabajo.Item = oCorrectivoInstalacion;
                                oTrabajo.FechaPlanificador = fecha1;
                                workedRows.Add(oTrabajo);
                            }
                            lstDr.Clear();
                            var _sortedData = workedRows.AsEnumerable().OrderBy(t => t.FechaPlanificador).ToList();
                            foreach (var oTrabajo in _sortedData)
                            {
                                lstDr.Add((DataRow)oTrabajo.Item);
                            }
                            results = lstDr;
                        }
                    }

                    // Both branches hand the result to the adapter; an empty result also shows a
                    // message.
                    if (results.Count == 0)
                    {
                        if (FichasCorrectivo.tipoOrdenTrabajo == 1)
                        {
                            Consola.MostrarMensaje("No se encontraron acciones correctivas para los criterios especificados", "Telrator");
                        }
                        else
                        {
                            Consola.MostrarMensaje("No se encontraron instalaciones para los criterios especificados", "Telrator");
                        }
                        adapter.ListaCorrectivos = results;
                        adapter.ActualizarLista();
                    }
                    else
                    {
                        adapter.ListaCorrectivos = results;
                        adapter.ActualizarLista();
                    }
                    // The shown rows become oListCorrectivos, which the options menu reads.
                    oListCorrectivos = results;
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }
        /// <summary>
        /// Metodo que sirve para cargar los datos de los combos del filtro.
        /// </summary>
        /// <param name="pListCorrectivos"></param>
        public async void CargarListasFiltrosAsync(List<DataRow> pListCorrectivos)
        {
            try
            {
                // Collects the distinct center ids of the given rows as quoted strings, such as
                // "'5'" and "'8'", joined into " IdObjeto in ('5','8')". Areas other than 0 and
                // clients are then taken from those centers and loaded the same way.
                Dictionary<String, String> oDicCentros = new Dictionary<string, string>();
                Dictionary<String, String> oDicClientes = new Dictionary<string, string>();
                Dictionary<String, String> oDicAreas = new Dictionary<string, string>();

                oListCentros.Clear();
                oListAreas.Clear();

                // oListClientes is replaced before the first await, so callers see an empty client
                // list until the client query finishes. The method is async void, and its failures
                // are swallowed.
                oListClientes = new List<Cliente>();

                foreach (var item in pListCorrectivos)
                {
                    if (!oDicCentros.ContainsKey("'" + item.Field<int>("IdObjCentro").ToString() + "'"))
                    {
                        oDicCentros.Add("'" + item.Field<int>("IdObjCentro").ToString() + "'", "'" + item.Field<int>("IdObjCentro").ToString() + "'");
                    }                   
                }

                if (oDicCentros.Count > 0)
                {
                    var strIdCentros = string.Join(",", oDicCentros.Values);
                    if (strIdCentros != "")
                    {
                        oListCentros = await oCentroNE.GetAllAsync(" IdObjeto in (" + strIdCentros + ")", "", true);
                    }
                }

                foreach (var oCentro in oListCentros)
                {
                    if (!oDicAreas.ContainsKey("'" + oCentro.IdObjArea.ToString() + "'"))
                    {
                        // Centers with area 0 add no area to the query.
                        if (oCentro.IdObjArea.ToString()!="0")
                        {
                            oDicAreas.Add("'" + oCentro.IdObjArea.ToString() + "'", "'" + oCentro.IdObjArea.ToString() + "'");
                        }                        
                    }
                }

                foreach (var oCentro in oListCentros)
                {
                    if (!oDicClientes.ContainsKey("'" + oCentro.IdObjCliente.ToString() + "'"))
                    {
                        oDicClientes.Add("'" + oCentro.IdObjCliente.ToString() + "'", "'" + oCentro.IdObjCliente.ToString() + "'");
                    }
                }
                if (oDicAreas.Count > 0)
                {
                    var strIdareas = string.Join(",", oDicAreas.Values);

                    if (strIdareas != "")
                    {
                        oListAreas = await oAreaNE.GetAllAsync(" IdObjeto in (" + strIdareas + ")", "",true);
                    }
                }

                if (oDicClientes.Count > 0)
                {
                    var strIdClientes = string.Join(",", oDicClientes.Values);
                    if (strIdClientes != "")
                    {
                        oListClientes = await oClienteNE.GetAllAsync(" IdObjeto in (" + strIdClientes + ")","",0);
                    }
                }


                // The lists are sorted by reading RazonSocial or Descripcion through reflection;
                // if the property did not exist, the list would come out empty.
                var prop = typeof(Cliente).GetProperty("RazonSocial");
                List<Cliente> _oListClientes = new List<Cliente>();

                if (prop != null)
                {
                    foreach (var i in oListClientes.OrderBy(x => prop.GetValue(x, null)))
                    {
                        _oListClientes.Add(i);
                    }
                }

                oListClientes.Clear();
                oListClientes = _oListClientes;

                var propCentro = typeof(Centro).GetProperty("Descripcion");
                List<Centro> _oListCentros = new List<Centro>();

                if (propCentro != null)
                {
                    foreach (var i in oListCentros.OrderBy(x => propCentro.GetValue(x, null)))
                    {
                        _oListCentros.Add(i);
                    }
                }

                oListCentros.Clear();
                oListCentros = _oListCentros;

                var propArea = typeof(Area).GetProperty("Descripcion");
                List<Area> _oListAreas = new List<Area>();

                if (propArea != null)
                {
                    foreach (var i in oListAreas.OrderBy(x => propArea.GetValue(x, null)))
                    {
                        _oListAreas.Add(i);
                    }
                }

                oListAreas.Clear();
                oListAreas = _oListAreas;
            }
            catch (Exception ex)
            {
            }
        }
        /// <summary>
        /// Metodo que sirve para cargar de forma sincrona los centros y clientes de los combos del filtro.
        /// </summary>
        /// <param name="pListCorrectivos"></param>
        public void CargarListasFiltros(List<DataRow> pListCorrectivos)
        {
            try
            {
                // Synchronous variant: reads each distinct center by id, collects their clients,
                // keeps the clients that are found, and sorts both lists like the async version;
                // areas are not loaded.
                Dictionary<String, String> oDicCentros = new Dictionary<string, string>();
                Dictionary<String, String> oDicClientes = new Dictionary<string, string>();

                oListCentros.Clear();

                oListClientes = new List<Cliente>();

                foreach (var item in pListCorrectivos)
                {
                    if (!oDicCentros.ContainsKey(item.Field<int>("IdObjCentro").ToString()))
                    {
                        oDicCentros.Add(item.Field<int>("IdObjCentro").ToString(), item.Field<int>("IdObjCentro").ToString());
                    }
                }

                foreach (var strIdCentro in oDicCentros.Values)
                {
                    Centro oCentro = oCentroNE.GetByID(strIdCentro);
                    oListCentros.Add(oCentro);

                    if (!oDicClientes.ContainsKey(oCentro.IdObjCliente.ToString()))
                    {
                        oDicClientes.Add(oCentro.IdObjCliente.ToString(), oCentro.IdObjCliente.ToString());
                    }
                }

                foreach (var strIdCliente in oDicClientes.Values)
                {
                    Cliente oCliente = oClienteNE.GetByID(strIdCliente);
                    if (oCliente != null)
                    {
                        oListClientes.Add(oCliente);
                    }
                }

                var prop = typeof(Cliente).GetProperty("RazonSocial");
                List<Cliente> _oListClientes = new List<Cliente>();

                if (prop != null)
                {
                    foreach (var i in oListClientes.OrderBy(x => prop.GetValue(x, null)))
                    {
                        _oListClientes.Add(i);
                    }
                }

                oListClientes.Clear();
                oListClientes = _oListClientes;

                var propCentro = typeof(Centro).GetProperty("Descripcion");
                List<Centro> _oListCentros = new List<Centro>();

                if (propCentro != null)
                {
                    foreach (var i in oListCentros.OrderBy(x => propCentro.GetValue(x, null)))
                    {
                        _oListCentros.Add(i);
                    }
                }

                oListCentros.Clear();
                oListCentros = _oListCentros;
            }
            catch (Exception ex)
            {
            }
        }
        /// <summary>
        /// Metodo que sirve para sincronizar los datos del dispositivo con el servidor.
        /// </summary>
        /// <returns>True si terminó de sincronizar.</returns>
        private bool IniciarActualizarLista(bool pCompleta, ref string mensaje, ref string pMensajeprivoLor, ref double pPorcGeneral, bool pForzarDescargaCompleta = false)
        {
            try
            {
                // Uploads pending data with GuardarGeneral after saving local changes and making
                // sure a device id is set. Only a complete upload (100) leads to downloading the
                // listed tables with SincronizarParcial. Otherwise mensaje explains the partial
                // upload, the running sync ("KO") or the error. Returns true only after
                // SincronizarParcial returns.
                sincronizando = true;
                // Local changes are saved first, so GuardarGeneral uploads the latest edits.
                Global.GuardarCambiosLocalesGeneralDirecto(guardadosincronizando: true);
                try
                {

                    double dPorciSincro = 0;
                    string mensaje_sincronizacion = "";
                    string mensaje_privolor = "";

                    // An empty DeviceID is filled from the device before the upload.
                    if (Sincronizacion.SyncroServiceCliente.DeviceID == "")
                    {
                        Sincronizacion.SyncroServiceCliente.DeviceID = Global.getDeviceID(this);
                    }
                    DataProvider.GuardarGeneral(ref dPorciSincro, ref mensaje_sincronizacion, ref mensaje_privolor);
                    // The upload percentage goes back to the caller, which warns about a partial
                    // upload.
                    pPorcGeneral = dPorciSincro;

                    // An upload that stops at 40 skips the download, and mensaje asks the user to
                    // tap again.
                    if (dPorciSincro == 100)
                    {
                        // Table names passed to SincronizarParcial; the config is read again here
                        // if it is not loaded.
                        List<string> oListaTablas = new List<string>();
                        oListaTablas.Add("TablaSincronizar");
                        oListaTablas.Add("RegistroEliminado");
                    
                        oListaTablas.Add("AccionCorrectiva");
                        oListaTablas.Add("AccionCorrectivaEquipamiento");
                        oListaTablas.Add("AccionCorrectivaTiempo");
                        oListaTablas.Add("AccionCorrectivaMaterial");
                        oListaTablas.Add("AccionCorrectivaImagen");
                        oListaTablas.Add("Producto");
                        oListaTablas.Add("AccionCorrectivaEquipamientoImagen");
                        oListaTablas.Add("ResultadoRevisionAccionCorrectiva");
                        oListaTablas.Add("TipoEquipamiento");
                        oListaTablas.Add("EquipamientoGeneral");

                        oListaTablas.Add("ZonaDetalleAnomalia");
                        oListaTablas.Add("TipoAccionIncidencia");
                        oListaTablas.Add("ResultadoRevisionAnomalia");
                        oListaTablas.Add("TipoFallo");
                        oListaTablas.Add("Severidad");
                        oListaTablas.Add("Config");
                        oListaTablas.Add("TipoHorario");
                        oListaTablas.Add("TipoEquipamientoZona");
                        oListaTablas.Add("Cliente"); 
                        oListaTablas.Add("Centro");
                        oListaTablas.Add("Zona");
                        oListaTablas.Add("GastoActividad");
                        oListaTablas.Add("GastoActividadDocumento");
                        oListaTablas.Add("TipoGastoActividad");
                        oListaTablas.Add("ParteDiarioAsistencia");
                        oListaTablas.Add("ParteDiarioAsistenciaTecnico");
                        oListaTablas.Add("ParteDiarioAsistenciaTecnicoHorario");
                        oListaTablas.Add("ParteDiarioAsistenciaMaterial");
                        oListaTablas.Add("RegistroTiempoTrabajo");
                        oListaTablas.Add("RegistroTiempoTrabajoDetalle");
                        oListaTablas.Add("MaterialTipoFallo");
                        oListaTablas.Add("PlanificacionTrabajoTecnico");
                        oListaTablas.Add("SAP_Config");
                        oListaTablas.Add("ZALLENEX_Config");
                        oListaTablas.Add("TipoTrabajoRegistroTiempoTrabajo");
                        oListaTablas.Add("SubTipoTrabajoRegistroTiempoTrabajo");
                        oListaTablas.Add("Empresa");
                        oListaTablas.Add("ConfiguracionAccionCorrectiva");
                        oListaTablas.Add("Tecnico");
                        oListaTablas.Add("Periodicidad");
                        oListaTablas.Add("MaterialPrevisionEntidadListado");
                        oListaTablas.Add("MaterialPrevisionEntidad");

                        if (oConfig == null)
                        {
                            oConfig=oConfigNE.Get();
                        }

                        if(oConfig != null)
                        {
                            // The extra sync table is added only when that config flag is 1; the
                            // stock tables also need the technician to have a warehouse.
                            if (oConfig.SyncroprivoLor == 1)
                            {
                                oListaTablas.Add("SyncprivoLor");
                            }
                        }

                        //Añadir en lotes en funcion del stock asignado
                        bool tieneAlmacen = false;
                        tieneAlmacen = TecnicoNE.TieneAlmacen();
                        if (oConfig.SyncroprivoLor == 1 && tieneAlmacen)
                        {
                            oListaTablas.Add("StockMovil");
                            oListaTablas.Add("StockMovilLotes");
                            oListaTablas.Add("StockMovilAsignado");
                        }

                        oListaTablas.Add("CentroHorario");
                        oListaTablas.Add("TipoBloqueo");
                        oListaTablas.Add("GrupoEquipamiento");

                        // User and password come from DataProvider; pForzarDescargaCompleta
                        // carries the long-click request for a full download.
                        DataProvider.SincronizarParcial(ref mensaje, ref pMensajeprivoLor, DataProvider.GetUser(), DataProvider.GetPass(), oListaTablas, true, pForzarDescargaCompleta);

                        return true;

                    }
                    else
                    {
                        if (dPorciSincro > 0 && dPorciSincro < 100)
                        {
                            mensaje = "Se han enviado un " + dPorciSincro.ToString() + "% de los datos pendientes. Vuelva a oprimir el icono de sincronizar para intentar enviar los datos restantes ";
                        }
                        else
                        {
                            if (mensaje_sincronizacion == "KO")
                            {
                                mensaje = "Existe una sincronizacion en curso sin completar. Espere un momento y vuelva a intentarlo";
                            }
                            else
                            {
                                mensaje = mensaje_sincronizacion;
                                // Any message mentioning "xml" is replaced by the connection-cut
                                // message, the same mapping the catch below applies to exception
                                // texts.
                                if (mensaje.ToLower().Contains("xml"))
                                {
                                    mensaje = "Ha ocurrido un error producido por un corte de conexion durante la descarga de los datos desde el servidor. Por favor vuelva a intentarlo";
                                }
                            }
                        }

                        return false;
                    }
                }
                catch (Exception ex)
                {
                    mensaje = ex.Message;
                    if (mensaje == "KO")
                    {
                        mensaje = "Existe una sincronizacion en curso sin completar. Espere un momento y vuelva a intentarlo";
                    }
                    else
                    {
                        if (mensaje.ToLower().Contains("xml"))
                        {
                            mensaje = "Ha ocurrido un error producido por un corte de conexion durante la descarga de los datos desde el servidor. Por favor vuelva a intentarlo";
                        }
                    }

                    return false;
                }
            }
            catch (Exception ex)
            {
                Consola.WriteLine("Error al sincronizar desde el listado " + ex.ToString());

                // ERROR_APP_PROCESS in the error text is mapped to a message about the process
                // being closed by the system.
                if (ex.Message.Contains("ERROR_APP_PROCESS"))
                {
                    mensaje = "Se ha producido un error de ejecución debido a un cierre repentino del proceso de la App Telrator que fue originado por Android. Reinicie la App y verifique los ultimos datos registrados";
                }

                return false;
            }
            finally
            {
                sincronizando = false;
            }
        }

        private void FinIniciarActualizarLista(string mensaje_sincronizacion, string mensaje_privolor)
        {
            try
            {
                // Runs on the UI thread after a sync. "OK", or any message containing "OK2",
                // reloads the rows with a new AccionCorrectivaNE, resets the initial list, reloads
                // the filter lists and reapplies the remembered filter. Other non-empty messages,
                // except "OKWaitLogin", are shown after mapping known error texts. The rotation
                // lock is released in every case.
                if (mensaje_sincronizacion == "OK" || mensaje_sincronizacion.Contains("OK2"))
                {
                    Global.IsOnline(this, oMenuConfig);
                    if (adapter != null)
                    {
                        oAccionCorrectivaNE = new AccionCorrectivaNE();
                        oListCorrectivos = oAccionCorrectivaNE.GetAll(FichasCorrectivo.tipoOrdenTrabajo, false);

                        oListCorrectivosInicial = oListCorrectivos;
                        CargarListasFiltrosAsync(oListCorrectivos);

                        // The remembered centers, bounds and state are reapplied, so the user
                        // keeps the same view with the downloaded data.
                        FiltrarListaCorrectivos(centros, dFechaDesdeActual, dFechaHastaActual, estadoAux);
                    }
                }
                else
                {
                    if (mensaje_sincronizacion.Trim() != "" && mensaje_sincronizacion.Trim() != "OKWaitLogin")
                    {
                        if (mensaje_sincronizacion.Trim().IndexOf("KO") != -1)
                        {
                            Consola.MostrarMensaje("Existe una sincronizacion en curso sin completar. Espere un momento y vuelva a intentarlo", "TELRATOR");
                        }
                        else
                        {
                            if (mensaje_sincronizacion.ToLower().Contains("xml"))
                            {
                                mensaje_sincronizacion = "Ha ocurrido un error producido por un corte de conexion durante la descarga de los datos desde el servidor. Por favor vuelva a intentarlo";
                            }

                            // This text is mapped to a message saying the server could not be
                            // reached.
                            if (mensaje_sincronizacion.ToLower().Contains("object synchronization method was called"))
                            {
                                mensaje_sincronizacion = "No se pudo acceder al servidor para sincronizar. Vuelva a intentarlo";
                                Consola.MostrarMensaje(mensaje_sincronizacion, "TELRATOR");
                            }
                            else
                            {
                                Consola.MostrarMensaje(mensaje_sincronizacion, "TELRATOR");
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
            }
            finally
            {
                Global.QuitarFijacionRotacion(this);
            }
        }


        #region Imagenes

        /// <summary>
        /// Metodo que sirve para entrar en una accion correctiva.
        /// </summary>
        /// <param name="pAccionCorrectiva">Accion Correctiva.</param>
        public void EntrarAccionCorrectiva(AccionCorrectiva pAccionCorrectiva)
        {
            // Opens MainTabsCorrectivos for the given order, or for a new one when null;
            // FichasCorrectivo is then cleared and the id extra is 0. The tab layouts and icons
            // travel as extras, and the first tab's layout depends on tipoOrdenTrabajo.
            try
            {
                Intent oPasoParametros = new Intent();
                // Resets the target's static tab state, so it opens on its first layout.
                MainTabsCorrectivos.intCurrentLayout = 0;
                MainTabsCorrectivos.CurrentButton = null;
                oPasoParametros = new Intent(this.BaseContext, typeof(MainTabsCorrectivos));

                oPasoParametros.PutExtra("intTipoContenido", 1);
                if (pAccionCorrectiva == null)
                {
                    FichasCorrectivo.Limpiar();
                    oPasoParametros.PutExtra("intIDContenido", 0);
                }
                else
                {
                    oPasoParametros.PutExtra("intIDContenido", pAccionCorrectiva.IdObjeto);
                }

                if (FichasCorrectivo.tipoOrdenTrabajo == 1)
                {
                    oPasoParametros.PutExtra("strLblCodigoContenido", "Accion Correctiva:");
                }
                else
                {
                    oPasoParametros.PutExtra("strLblCodigoContenido", "Instalación:");
                }



                if (FichasCorrectivo.tipoOrdenTrabajo == 1)
                {
                    oPasoParametros.PutExtra("intIdLayoutBotonUno", Resource.Layout.ComunIncButtonBase1);
                    oPasoParametros.PutExtra("intIdLayoutBotonTres", Resource.Layout.ComunIncButtonBase3);
                }
                else
                {
                    oPasoParametros.PutExtra("intIdLayoutBotonUno", Resource.Layout.ComunIncButtonBase4);
                    oPasoParametros.PutExtra("intIdLayoutBotonTres", Resource.Layout.ComunIncButtonBase3);
                }


                oPasoParametros.PutExtra("intIdLayoutBotonCuatro", Resource.Layout.Tecnico_LayoutTrabajoTiempos);
                oPasoParametros.PutExtra("intIdLayoutBotonCinco", Resource.Layout.ComunIncButtonBase5);
                oPasoParametros.PutExtra("intIdLayoutBotonSiete", Resource.Layout.ComunIncButtonBase7);
                oPasoParametros.PutExtra("intIdLayoutBotonSeis", Resource.Layout.Tecnico_LayoutTrabajoReferenciasCliente);

                oPasoParametros.PutExtra("BotonUnoImg", Resource.Mipmap.ic_documentos);
                oPasoParametros.PutExtra("BotonDosImg", Resource.Mipmap.ic_camara);
                oPasoParametros.PutExtra("BotonTresImg", Resource.Mipmap.ic_list);
                oPasoParametros.PutExtra("BotonCuatroImg", Resource.Mipmap.ic_timer);
                oPasoParametros.PutExtra("BotonCincoImg", Resource.Mipmap.ic_firma);
                oPasoParametros.PutExtra("BotonSeisImg", Resource.Mipmap.ic_community);
                oPasoParametros.PutExtra("BotonSieteImg", Resource.Mipmap.ic_otros);

                // Creating a new installation (type 2, null order) is refused when the
                // configuration has a non-empty UrlApiCrearOrden; opening an existing order is
                // always allowed.
                bool bPuedeCrear = true;
                var oSAP_Config = new SAP_ConfigNE().Get();
                if (FichasCorrectivo.tipoOrdenTrabajo == 2 && oSAP_Config != null)
                {
                    if (pAccionCorrectiva == null && oSAP_Config.UrlApiCrearOrden != "")
                    {
                        bPuedeCrear = false;
                    }
                }

                if (bPuedeCrear)
                {
                    // ClearTop with SingleTop reuses an existing instance above this one. Request
                    // code 1000 is the one OnActivityResult checks.
                    oPasoParametros.AddFlags(ActivityFlags.ClearTop | ActivityFlags.SingleTop);

                    StartActivityForResult(oPasoParametros, 1000);

                    try
                    {
                        // Zero resources turn off the transition animation.
                        OverridePendingTransition(0, 0);
                    }
                    catch (Exception ex)
                    {
                    }
                }
                else
                {
                    Consola.MostrarMensaje("No esta permitido crear este tipo de trabajo", "");
                }
            }
            catch (Exception ex)
            {
                Consola.MostrarMensaje(ex.Message, "Telrator");
            }
        }
        #endregion


        private void CargarComboCentro(string pIdCliente, Dialog pContexto)
        {
            try
            {
                // Fills the center spinner of the filter dialog with the centers that appear in
                // the initial rows, limited to pIdCliente unless it is "0". The local oCentroNE
                // and oListCentros hide the fields of the same name, so the result leaves the
                // method only through oListCentrosFiltros.
                CentroNE oCentroNE = new CentroNE();


                List<Centro> oListCentros = new List<Centro>();

                if (oListCorrectivosInicial == null)
                {
                    oListCorrectivosInicial = oListCorrectivos;
                }

                List<String> oListIdObjCentro= new List<string>();
                // Distinct center ids of the initial rows; rows without a center are skipped.
                foreach (var oFicha in oListCorrectivosInicial)
                {
                    if (oFicha["IdObjCentro"] != DBNull.Value)
                    {
                        if (!oListIdObjCentro.Contains(oFicha.Field<int>("IdObjCentro").ToString()))
                        {
                            oListIdObjCentro.Add(oFicha.Field<int>("IdObjCentro").ToString());
                        }
                    }
                }

                foreach (var oIdObjCentro in oListIdObjCentro)
                {
                    Centro oFicha = oCentroNE.GetByID(oIdObjCentro);

                    if (pIdCliente != "0")
                    {
                        if (oFicha.IdObjCliente == pIdCliente)
                        {
                            oListCentros.Add(oFicha);
                        }
                    }
                    else
                    {
                        oListCentros.Add(oFicha);
                    }
                }


                // When the rows give no center for the client, a connected device first asks the
                // server for that client's centers; they are then read locally.
                if (oListCentros.Count == 0)//si no tenemos datos en el objeto busco en la bd
                {

                    if (!DataProvider.Desconectado)
                    { 
                        Sincronizacion.SyncroServiceCliente.Search(pIdCliente, "Centro", "IdObjCliente");
                    }
                    oListCentros = oCentroNE.GetAll("IdObjCliente='" + pIdCliente + "'", "",true);

                }

                var propCentro = typeof(Centro).GetProperty("Descripcion");
                List<Centro> _oListCentros = new List<Centro>();

                if (propCentro != null)
                {
                    foreach (var i in oListCentros.OrderBy(x => propCentro.GetValue(x, null)))
                    {
                        _oListCentros.Add(i);
                    }
                }

                oListCentros.Clear();
                oListCentros = _oListCentros;

                oListCentros = oListCentros.AsEnumerable().OrderBy(c => c.Descripcion).ToList();

                Spinner spCentro = (Spinner)pContexto.FindViewById(Resource.Id.spCentro);
                ArrayAdapter adapter = new ArrayAdapter<String>(this, Android.Resource.Layout.SimpleSpinnerItem);

                if (oListCentros.Count > 0)
                {
                    adapter.Insert("Todos", 0);
                }

                for (int al = 1; al <= oListCentros.Count; al++)
                {
                    if (oListCentros[al - 1] != null)
                    {
                            Centro oCentroCorrectivo = new Centro();
                            oCentroCorrectivo = oListCentros[al - 1];
                            adapter.Insert(oCentroCorrectivo.Descripcion, al);                       
                    }
                }

                adapter.SetDropDownViewResource(Android.Resource.Layout.SimpleSpinnerDropDownItem);
                spCentro.Adapter = adapter;
                spCentro.Prompt = "Seleccione un centro";
                spCentro.SetSelection(0);
                spCentro.ItemSelected += (sender, e) =>
                {
                    try
                    {
                        List<Cliente> lstClientes = new List<Cliente>();

                        if ((int)e.Id != 0)
                        {
                            int[] idCentros = new int[] { oListCentros[(int)e.Id - 1].IdObjeto };
                            UIHelper.CargarComboArea(oListCorrectivosInicial, idCentros, oListCentros, ref oListAreaFiltros, pContexto);

                            idCentroSeleccionado = oListCentros[(int)e.Id - 1].IdObjeto.ToString();

                            lstClientes = oListClientes.AsEnumerable().Where(c => c.IdObjeto.Equals(oListCentros[(int)e.Id - 1].IdObjCliente)).ToList();
                           
                        }
                        else
                        {
                            int[] idCentros = oListCentrosFiltros.AsEnumerable().Select(c => c.IdObjeto).ToArray();

                            if (idCentros.Length == 0)
                            {
                                idCentros = null;
                            }

                            UIHelper.CargarComboArea(oListCorrectivosInicial, idCentros, oListCentros, ref oListAreaFiltros, pContexto);
                            idCentroSeleccionado = "";
                            lstClientes = oListClientes;
                        }



                        var idCliente = "";
                        var idArea = "";
                        var idCentro = "";

                        //Vamos a crear los filtros adecuados para que se puedan complementar con los que se quieran establecer y formar 
                        //la condicion de un where comple global
                        //La unica restriccion es que el campo id de cada tabla en el dataset tenga el mismo nombre de campo de cada una de las 
                        //combos de donde se sique el criterio. Por otro lado hay que tener guardado en el tag de cada spinner el campo que 
                        //necesitamos de cada tabla que sea de reuerencia para la busqueda.

                        Global.GenerarFiltrosClienteCentro(lstClientes, oListCentrosFiltros, oListAreas, ref idCliente, ref idCentro, ref idArea);

                        // The filters built for the chosen clients, centers and areas go into the
                        // spinner Tags for the search handlers.
                        Spinner spCentroFiltro = (Spinner)pContexto.FindViewById(Resource.Id.spCentro);
                        spCentroFiltro.Tag = idCentro;

                        Spinner spArea = (Spinner)pContexto.FindViewById(Resource.Id.spArea);
                        spArea.Tag = idArea;
                    }
                    catch (Exception ex)
                    {
                        Consola.WriteLine(ex.Message);
                    }
                };
                // The filter centers become this list, which the apply handler indexes by spinner
                // position.
                oListCentrosFiltros = oListCentros;
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        private void CargarComboCliente(Dialog pContext)
        {
            try
            {
                Spinner spCliente = (Spinner)pContext.FindViewById(Resource.Id.spCliente);

                ArrayAdapter adapter = new ArrayAdapter<String>(this, Android.Resource.Layout.SimpleSpinnerItem);

                if (oListClientes.Count > 0)
                {
                    adapter.Insert("Todos", 0);
                }

                for (int k = 1; k <= oListClientes.Count; k++)
                {
                    if (oListClientes[k - 1] != null)
                    {
                        Cliente oCliente = new Cliente();
                        oCliente = oListClientes[k - 1];
                        adapter.Insert(oCliente.RazonSocial, k);
                    }
                }

                adapter.SetDropDownViewResource(Android.Resource.Layout.SimpleSpinnerDropDownItem);
                spCliente.Adapter = adapter;
                spCliente.SetSelection(0);
                spCliente.ItemSelected += (sender, e) =>
                {
                    try
                    {
                        if ((int)e.Id != 0)
                        {
                            CargarComboCentro(oListClientes[(int)e.Id - 1].IdObjeto.ToString(), pContext);
                            idCteSeleccionado = oListClientes[(int)e.Id - 1].IdObjeto;
                        }
                        else
                        {
                            CargarComboCentro("0", pContext);
                            idCteSeleccionado = "";
                        }


                        var idCliente = "";
                        var idArea = "";
                        var idCentro = "";

                        //Vamos a crear los filtros adecuados para que se puedan complementar con los que se quieran establecer y formar 
                        //la condicion de un where comple global
                        //La unica restriccion es que el campo id de cada tabla en el dataset tenga el mismo nombre de campo de cada una de las 
                        //combos de donde se sique el criterio. Por otro lado hay que tener guardado en el tag de cada spinner el campo que 
                        //necesitamos de cada tabla que sea de reuerencia para la busqueda.

                        Global.GenerarFiltrosClienteCentro(oListClientes, oListCentrosFiltros, oListAreas, ref idCliente, ref idCentro, ref idArea);

                        Spinner spCentroFiltro = (Spinner)pContext.FindViewById(Resource.Id.spCentro);
                        Spinner spArea = (Spinner)pContext.FindViewById(Resource.Id.spArea);
                        spArea.Tag = idArea;

                        // With a client picked and no center filter, the center Tag is set to the
                        // client condition followed by "##".
                        if (idCteSeleccionado == "")
                        {
                            spCentroFiltro.Tag = idCentro;
                        }
                        else
                        {
                            spCentroFiltro.Tag = idCentro;

                            if (string.IsNullOrEmpty(idCentro))
                            {
                                spCentroFiltro.Tag = "IdObjCliente ='" + idCteSeleccionado.ToString() + "'##";
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        Consola.WriteLine(ex.Message);
                    }
                };
                spCliente.Prompt = "Seleccione un cliente";
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        public override bool OnOptionsItemSelected(IMenuItem item)
        {
            try
            {
                switch (item.ItemId)
                {
                    case Resource.Id.mnuListadoActividadCorrectivos:
                        List<Centro> lstCentros = new List<Centro>();

                        var lstIdCentroAux = new List<string>();
                        foreach (var item1 in oListCorrectivos)
                        {
                            int estadoCorrectivo = 0;

                            if (item1["IdObjEstadoCorrectivo"] != DBNull.Value)
                            {
                                estadoCorrectivo = (int)item1["IdObjEstadoCorrectivo"];
                                if ((estadoCorrectivo != 3) && (estadoCorrectivo != 4))
                                {
                                    if (!lstIdCentroAux.Contains(item1.Field<int>("IdObjCentro").ToString()))
                                    {
                                        lstIdCentroAux.Add(item1.Field<int>("IdObjCentro").ToString());
                                        Centro oCentro = oCentroNE.GetByID(item1.Field<int>("IdObjCentro").ToString());

                                        if (oCentro != null)
                                        {
                                            lstCentros.Add(oCentro);
                                        }
                                    }
                                }
                            }
                        } //creados y finalizados

                        {
                            // Opens the activity control with the current rows; tipoOrdenTrabajo
                            // decides which argument slot receives them.
                            if (FichasCorrectivo.tipoOrdenTrabajo == 1)
                            {
                                ControlActividad oControlActividad = new ControlActividad(this, item, null, oListCentros, null, oListCorrectivos, null, null, null, null, null);
                            }
                            else
                            {
                                ControlActividad oControlActividad = new ControlActividad(this, item, null, oListCentros, null, null, oListCorrectivos, null, null, null, null);
                            }
                        }

                        break;
                    // Exit asks for confirmation. On yes it tries a final upload with
                    // GuardarGeneral, stops the service, finishes every activity of the task and
                    // kills the process, whatever the upload result.
                    case Resource.Id.mnuSalir:
                        try
                        {
                            Dialog dialogConfirmacion;
                            dialogConfirmacion = new TelratorDialog(this, (int)TelratorDialog.TipoDialogo.Cualquiera);
                            dialogConfirmacion.SetTitle("Salir de Telrator");
                            dialogConfirmacion.SetCancelable(true);
                            dialogConfirmacion.SetContentView(Resource.Layout.ComunModalMsgConfirmacionYesNo);

                            ((TextView)dialogConfirmacion.FindViewById(Resource.Id.txtConfirmacion)).Text = "¿Seguro quiere salir de la aplicación?";
                            ((Button)dialogConfirmacion.FindViewById(Resource.Id.btnModalSi)).Click += (a, b) =>
                            {
                                try
                                {
                                    double dPorciSincro = 0;
                                    string mensaje_sincronizacion = "";
                                    string mensaje_privolor = "";
                                    if (Sincronizacion.SyncroServiceCliente.DeviceID == "")
                                    {
                                        Sincronizacion.SyncroServiceCliente.DeviceID = Global.getDeviceID(this);
                                    }
                                    DataProvider.GuardarGeneral(ref dPorciSincro, ref mensaje_sincronizacion, ref mensaje_privolor);
                                }
                                catch (Exception ex)
                                {
                                }

                                dialogConfirmacion.Dismiss();
                                try
                                {
                                    var i = Global.GetItentService(this);
                                    this.StopService(i);
                                }
                                catch (Exception ex)
                                {
                                }
                                FinishAffinity();

                                Android.OS.Process.KillProcess(Android.OS.Process.MyPid());
                            };
                            ((Button)dialogConfirmacion.FindViewById(Resource.Id.btnModalNo)).Click += (a, b) =>
                            {
                                dialogConfirmacion.Dismiss();
                            };
                            dialogConfirmacion.Show();
                        }
                        catch (Exception ex)
                        {
                            Consola.MostrarError(ex.Message, ex.TargetSite.Name.ToString() + " en " + ex.Source, "");
                        }
                        break;
                    default:

                        // Other items go to the base class; handled items return true.
                        return base.OnOptionsItemSelected(item);

                }
                return true;
            }
            catch (Exception ex)
            {
                Consola.WriteLine(ex.Message);
                return false;
            }
        }

        public override bool OnCreateOptionsMenu(IMenu menu)
        {
            try
            {
                // The menu is kept in oMenuConfig for OnActivityResult and UIHelper. Item 1 is the
                // activity control, and item 2, exit, starts disabled.
                MenuInflater.Inflate(Resource.Menu.LaMenuList, menu);
                oMenuConfig = menu;
                UIHelper.Init(this, oMenuConfig);

                menu.GetItem(0).SetVisible(false);    //Ocultamos el acceso al panel de actividad     

                //Visualizar y permitir el acceso al control de actividad
                IMenuItem imnuPanelActividad = oMenuConfig.GetItem(1);
                ControlActividad.ConfigurarEstadoInicial(imnuPanelActividad);

                IMenuItem imnuSalir = oMenuConfig.GetItem(2);
                imnuSalir.SetEnabled(false);

                return true;
            }
            catch (Exception ex)
            {
                return false;
            }

        }

        public void configureActionBar()
        {
            // The action bar exists from API 11, so older versions skip the custom header.
            if (Convert.ToInt32(Android.OS.Build.VERSION.SdkInt) > 10)
            {
                try
                {
                    ActionBar bar = ActionBar;
                    bar.SetDisplayHomeAsUpEnabled(false);
                    bar.SetDisplayShowHomeEnabled(false);
                    bar.SetHomeButtonEnabled(false);
                    bar.SetDisplayShowTitleEnabled(false);
                    bar.SetDisplayShowCustomEnabled(true);
                    bar.SetBackgroundDrawable(Resources.GetDrawable(Resource.Color.Corporativo));
                    // A fresh header is inflated on every call, so the title always shows the
                    // latest titulofiltro.
                    var customheader = LayoutInflater.Inflate(Resource.Layout.LayoutVaciaAccion, null);

                    TextView txtTitulo = (TextView)customheader.FindViewById(Resource.Id.txtTitulo);

                    if (FichasCorrectivo.tipoOrdenTrabajo == 1)
                    {
                        txtTitulo.Text = "Listado de Acciones Correctivas - " + titulofiltro;
                    }
                    else
                    {
                        txtTitulo.Text = "Listado de Instalaciones - " + titulofiltro;
                    }

                    txtTitulo.SetTextSize(Android.Util.ComplexUnitType.Dip, 16);

                    ((TextView)customheader.FindViewById(Resource.Id.txtTxtAccion)).Visibility = ViewStates.Invisible;

                    ((ImageView)customheader.FindViewById(Resource.Id.imgActualiza)).Visibility = ViewStates.Invisible;

                    bar.SetCustomView(customheader, new ActionBar.LayoutParams(ViewGroup.LayoutParams.WrapContent, ViewGroup.LayoutParams.WrapContent));
                    bar.Show();
                    // From API 20 the header's parent is cast to a Toolbar and its content insets
                    // are set to 0, so the header starts at the edge.
                    if (Convert.ToInt32(Android.OS.Build.VERSION.SdkInt) > 19)
                    {
                        ((Android.Widget.Toolbar)customheader.Parent).SetContentInsetsAbsolute(0, 0);
                    }
                }
                catch (Exception ex)
                {
                }
            }
        }

        public void ActualizarEstadoIconoSincronizacion()
        {
            try
            {
                ImageView imgActualizarIcono = (ImageView)FindViewById(Resource.Id.ImgActualizarIcono);
                if (imgActualizarIcono != null)
                {
                    // The icon is tinted salmon while there are unsynced corrective changes and
                    // cleared otherwise.
                    if (AccionCorrectivaNE.HayCambiosCorrectivos())
                    {
                        imgActualizarIcono.SetColorFilter(Android.Graphics.Color.Salmon, Android.Graphics.PorterDuff.Mode.Multiply);
                    }
                    else
                    {
                        imgActualizarIcono.SetColorFilter(null);
                    }
                }
            }
            catch (Exception ex)
            {
            }
        }

        #region Metodos para actualizar Filtros
        public void ManejadorBuscarClienteUpdate(List<Cliente> pListaClientes)
        {
            try
            {
                // Null or empty search results leave the current list as it was.
                if (pListaClientes != null && pListaClientes.Count > 0)
                {
                    oListClientes = pListaClientes;
                }
            }
            catch (Exception ex)
            {
            }
        }

        public void ManejadorBuscarCentroUpdate(List<Centro> pListaCentros)
        {
            try
            {
                // Null or empty search results leave the filter centers as they were, so the
                // spinner positions still match the list.
                if (pListaCentros != null && pListaCentros.Count > 0)
                {
                    oListCentrosFiltros = pListaCentros;
                }
            }
            catch (Exception ex)
            {
            }
        }

        #endregion
    }
}
