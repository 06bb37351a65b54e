/*
 * Drives the time, image, stock and web-page tabs of a corrective-action record identified by
 * IDPrincipal. The two loaders fetch rows through oAccionCorrectivaNE, build list adapters on a
 * worker thread and attach them on the UI thread, then wire the add and remove buttons. They
 * enable those buttons from the record's closed flag, its state and bBloqueado. The click handlers
 * open confirmation or entry dialogs; on success they write through oAccionCorrectivaNE, call
 * EstablecerFechaPrimeraAtencion, persist with Global.GuardarCambiosLocalesGeneralDirecto and
 * reload the list from the store. CargarFichaTiempos has to run before clickQuitarAccion or the
 * add dialog's accept button, because both use oAccionesTiemposAdapter.
 */
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.Locations;
using Android.OS;
using Android.Views;
using Android.Views.InputMethods;
using Android.Webkit;
using Android.Widget;
using Datos;
using Entidades;
using Sincronizacion;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using AlertDialog = Android.App.AlertDialog;
using Task = System.Threading.Tasks.Task;
using Android.Provider;
using System.Net.Http;
using Android.Text;
using Android.Util;
using Android.Text.Method;
using Negocio;
using Exception = System.Exception;
using Environment = Android.OS.Environment;
using Boolean = System.Boolean;
using Object = Java.Lang.Object;
using Uri = Android.Net.Uri;
using Plugin.FirebaseCrashlytics;

namespace aaaaaaaaaaaaaa
{
    public partial class FichasCorrectivo
    {
        /// <summary>
        /// The add-time dialog that is currently open. It is set to null after a successful save or
        /// a cancel, and the accept handler checks it before doing anything.
        /// </summary>
        private TelratorDialog dialogAgregarTrabajo;
        /// <summary>
        /// Adapter for the image list. CargarFichaImagenes assigns it on a worker thread, so it is
        /// null until the first load has finished building it.
        /// </summary>
        private GeneralListViewAdapter<DataRow> oAccionesImagenesAdapter;
        /// <summary>
        /// Chosen action type for the add-time dialog. Zero counts as "no type chosen", and the
        /// accept handler refuses to save with it.
        /// </summary>
        private int idTipoAccion;
        /// <summary>
        /// Schedule type saved with a time entry. It takes oTipoHorario's id when a schedule is
        /// chosen and otherwise keeps its earlier value. When SyncroprivoLor is 1, zero blocks the
        /// save.
        /// </summary>
        private int idTipoHorario;

        /// <summary>
        /// Opens the stock query screen. When a connection can be made, it first syncs only the
        /// stock-related tables in the background and opens the screen after that sync ends,
        /// whatever the outcome. Offline, it opens the screen at once over local data.
        /// </summary>
        public void BuscarConStock(object sender, EventArgs e)
        {

            try
            {
                // This connection attempt decides, through DataProvider.Desconectado, whether the
                // sync branch or the offline branch runs.
                SyncroServiceCliente.Conectar(false, 6000, true);
                if (!DataProvider.Desconectado)
                {
                    // The GPS sync timer is switched off before the stock sync begins.
                    SincroTimerGPS.Activado = false;

                    // The worker fills these through ref parameters. Because they are captured
                    // locals, the continuation reads the values the worker wrote and passes them
                    // to FinIniciarSincronizar.
                    string mensaje_sincronizacion = "", mensaje_privolor = "";
                    Double dPorcSincro = 0;

                    IniciarTarea();
                    // Only the tables named here are sent to IniciarActualizarLista, so the
                    // refresh is limited to deletions, stock, lots, assignments and documents.
                    List<string> oLista = new List<string>();
                    oLista.Add("TablaSincronizar");
                    oLista.Add("RegistroEliminado");
                    oLista.Add("StockMovil");
                    oLista.Add("StockMovilLotes");
                    oLista.Add("StockMovilAsignado");
                    oLista.Add("DocumentosprivoLor");

                    Global.FijarRotacion(this.oActivity);

                    UIHelper.CrearProgressBar("Telrator", "Sincronizando stock. Por favor espere...", 0, false, false, "Ocultar", false);

                    // The sync runs as a task on tokenTask. By default, ContinueWith runs even
                    // when the sync task faults, so the screen still opens after a failed sync. A
                    // cancelled token skips the continuation.
                    Task.Factory.StartNew(() => {
                          return Global.IniciarActualizarLista(true, false, ref mensaje_sincronizacion, ref mensaje_privolor, ref dPorcSincro, false, oLista);
                    }, tokenTask).ContinueWith((task) => {
                        // The continuation runs on a pool thread, so closing the progress bar and
                        // starting the activity are marshalled to the UI thread.
                        this.oActivity.RunOnUiThread(() => {
                            try
                            {
                                // An exception from closing the sync or the progress bar is
                                // swallowed. The finally block below still builds the intent and
                                // opens the screen.
                                Global.FinIniciarSincronizar(mensaje_sincronizacion, mensaje_privolor, dPorcSincro);
                                UIHelper.FinalizarProgressBar();
                            }
                            catch (Exception ex)
                            {
                            }
                            finally
                            {
                                var intent = new Intent();
                                intent = new Intent(this.oActivity, typeof(ConsultaStock));
          
                                // Columnas and ColumnasAlias are parallel lists: the alias at
                                // index i is the header for the column at index i. Both must keep
                                // the same order and count.
                                List<string> columnas = new List<string>();
                                List<string> columnasalias = new List<string>();
                                columnas.Add("CodigoArticulo");
                                columnas.Add("DescripcionArticulo");
                                columnas.Add("Stock");
                                columnas.Add("Reservas");
                                columnasalias.Add("Código");
                                columnasalias.Add("Descripción");
                                columnasalias.Add("Stock");
                                columnasalias.Add("Reservas");

                                intent.PutExtra("Filtro", "");
                                intent.PutExtra("Titulo", "Existencias");
                                intent.PutExtra("TituloBarra", "Existencias");
                                intent.PutExtra("EsBusqueda", false);
                                intent.PutStringArrayListExtra("Columnas", columnas);
                                intent.PutStringArrayListExtra("ColumnasAlias", columnasalias);
                                // GetAccionCorrectiva can give back null. In that case the
                                // screen does not open.
                                var oAC = oAccionCorrectivaNE.GetAccionCorrectiva(IDPrincipal);
                                // The null-conditional puts a null code into the intent when the
                                // record is missing.
                                intent.PutExtra("CodigoTrabajo", oAC?.Field<string>("Codigo"));
                                intent.PutExtra("IdArticulo", this.IdObjProductoPrevision);

                                // SingleTop combined with ClearTop reuses a ConsultaStock instance
                                // already in the task instead of stacking a new one. Activities
                                // above that instance are cleared.
                                intent.AddFlags(ActivityFlags.SingleTop);
                                intent.AddFlags(ActivityFlags.BroughtToFront);
                                intent.AddFlags(ActivityFlags.ClearTop);

                                // 5001 is the request code that the activity's result handler
                                // receives when ConsultaStock returns.
                                if (oAC != null)
                                    this.oActivity.StartActivityForResult(intent, 5001);
                            }
                        });
                    }, tokenTask);
                }
                else
                {
                    // Offline path: builds the same intent as the sync path and starts the screen
                    // straight away, with no progress bar and no sync.
                    var intent = new Intent();
                    intent = new Intent(this.oActivity, typeof(ConsultaStock));

                    List<string> columnas = new List<string>();
                    List<string> columnasalias = new List<string>();
                    columnas.Add("CodigoArticulo");
                    columnas.Add("DescripcionArticulo");
                    columnas.Add("Stock");
                    columnas.Add("Reservas");
                    columnasalias.Add("Código");
                    columnasalias.Add("Descripción");
                    columnasalias.Add("Stock");
                    columnasalias.Add("Reservas");

                    intent.PutExtra("Filtro", "");
                    intent.PutExtra("Titulo", "Existencias");
                    intent.PutExtra("TituloBarra", "Existencias");
                    intent.PutExtra("EsBusqueda", false);
                    intent.PutStringArrayListExtra("Columnas", columnas);
                    intent.PutStringArrayListExtra("ColumnasAlias", columnasalias);
                    var oAC = oAccionCorrectivaNE.GetAccionCorrectiva(IDPrincipal);
                    intent.PutExtra("CodigoTrabajo", oAC.Field<string>("Codigo"));
                    intent.PutExtra("IdArticulo", this.IdObjProductoPrevision);

                    intent.AddFlags(ActivityFlags.SingleTop);
                    intent.AddFlags(ActivityFlags.BroughtToFront);
                    intent.AddFlags(ActivityFlags.ClearTop);

                    this.oActivity.StartActivityForResult(intent, 5001);
                }
            }
            catch (Exception ex)
            {
                // An exception raised before the task is scheduled is only logged, and no screen
                // opens.
                Consola.WriteLine(ex.Message);
            }
        }



        /// <summary>
        /// Removes the selected material after confirmation. It then reloads the materials list and
        /// recomputes the consumed and planned units for IdObjProducto under the record's code. If
        /// both are zero, it deletes the planned-list entry. The search button and textView65 stay
        /// enabled only while nothing is consumed.
        /// </summary>
        public void clickQuitarMaterial(object sender, EventArgs ev)
        {
            Android.App.Dialog dialogConfirmacion;
            try
            {
                // With an empty materials list the click does nothing, not even the warehouse
                // check.
                if (oMaterialesAdapter.GetItems().Count > 0)
                {
                    ConfigApp oConfig = new ConfigNE().Get();
                    // When back-office sync is on (SyncroprivoLor == 1), a technician without a
                    // warehouse may not change consumption, because material use is booked against
                    // that warehouse.
                    if (!TecnicoNE.TieneAlmacen() && oConfig.SyncroprivoLor == 1)
                    {
                        Consola.MostrarMensaje("No dispone de Almacén definido para realizar Consumos de Material");
                        return;
                    }

                    // Registers the technician as working on this record before the dialog is
                    // shown, even if the user then cancels.
                    var oAC = oAccionCorrectivaNE.GetAccionCorrectiva(IDPrincipal);
                    if (oAC != null)
                    {
                        ControlActividad.RegistrarTrabajandoAutomatico(oActivity, oAC.Field<string>("Codigo"));
                    }

                    dialogConfirmacion = new TelratorDialog(this.oActivity, (int)TelratorDialog.TipoDialogo.Cualquiera);
                    dialogConfirmacion.SetTitle("Quitar material");
                    dialogConfirmacion.SetCancelable(true);
                    dialogConfirmacion.SetContentView(Resource.Layout.dialog_confirmacion);
                    dialogConfirmacion.FindViewById<TextView>(Resource.Id.txt_mensaje_confirmacion).Text = "¿Seguro quiere quitar el material seleccionado?";
                    ((Button)dialogConfirmacion.FindViewById(Resource.Id.btn_confirmacion_aceptar)).Click += (a, b) =>
                    {
                        try
                        {
                            // The selected id is read when Accept is pressed, not when the dialog
                            // opened. The row selected at that moment is the one removed.
                            var selectedItemId = oMaterialesAdapter.getSelectedId();
                            if (EliminarMaterialAccionCorrectiva(selectedItemId))
                            {
                                // The first-attention date is set only after a successful removal,
                                // and it is persisted by the save that follows.
                                oAccionCorrectivaNE.EstablecerFechaPrimeraAtencion(IDPrincipal);
                                Global.GuardarCambiosLocalesGeneralDirecto(false);
                                // After the reload the first row is selected, so a later removal
                                // acts on row 0 unless the user picks another.
                                var newItems = oAccionCorrectivaNE.GetAccionMateriales(IDPrincipal, this.IdObjProductoPrevision);
                                oMaterialesAdapter.ActualizarListaItems(newItems);
                                oMaterialesAdapter.SetSelectedItem(0);
                                MaterialPrevisionEntidadListadoNE oMPENE = new MaterialPrevisionEntidadListadoNE();
                                // Example: with 0 consumed and 2 planned, the controls are enabled
                                // and the planned entry is kept. With 0 consumed and 0 planned,
                                // the planned entry is deleted and saved again. With 1 consumed,
                                // the controls are disabled.
                                Double dConsumida = oMPENE.GetUnidadesConsumidas(this.IdObjProducto, oAccionCorrectiva.Field<string>("Codigo"));
                                Double dPrevista = oMPENE.GetUnidadesPrevistas(this.IdObjProducto, oAccionCorrectiva.Field<string>("Codigo"));
                                ((TextView)oView.FindViewById(Resource.Id.textView65)).Enabled = dConsumida == 0;
                                if (dConsumida == 0 && dPrevista == 0)
                                {
                                    oMPENE.EliminarPrevisionListado(this.IdObjProducto, oAccionCorrectiva.Field<string>("Codigo"));
                                    // A second save is needed because the planned-entry deletion
                                    // happens after the earlier save.
                                    Global.GuardarCambiosLocalesGeneralDirecto(false);
                                }
                                var btnBuscar = (Button)oView.FindViewById(Resource.Id.btnBuscar);
                                if (btnBuscar != null)
                                {
                                    btnBuscar.Enabled = dConsumida == 0;
                                }
                            }
                            // The dialog closes whether or not the removal succeeded. If an
                            // exception is thrown, it stays open after the error is shown.
                            dialogConfirmacion.Dismiss();
                        }
                        catch (Exception ex)
                        {
                            Consola.MostrarError(ex.Message, ex.TargetSite.Name.ToString(), "");
                        }
                    };
                    ((Button)dialogConfirmacion.FindViewById(Resource.Id.btn_confirmacion_cancelar)).Click += (a, b) =>
                    {
                        dialogConfirmacion.Dismiss();
                    };
                    dialogConfirmacion.Show();
                }
            }
            catch (Exception ex)
            {
                Consola.MostrarError(ex.Message, ex.TargetSite.Name.ToString(), "");
            }
        }


        /// <summary>
        /// Loads the time-entry tab for the current record. It reads the entries, sets the column
        /// names and headers, builds the adapter on a worker thread behind a progress bar, rewires
        /// the add and remove buttons and sets their enabled state. Nothing happens when the record
        /// is missing.
        /// </summary>
        public void CargarFichaTiempos()
        {
            var oAccionCorrectiva = oAccionCorrectivaNE.GetAccionCorrectiva(IDPrincipal);
            if (oAccionCorrectiva != null)
            {
                ControlActividad.RegistrarTrabajandoAutomatico(oActivity, (string)oAccionCorrectiva["Codigo"]);
                // Unlike the image tab, the entries and the column lists go into fields rather
                // than locals. All of them are set before the worker thread starts.
                oListAccionesTiempos = oAccionCorrectivaNE.GetAccionTiempos(IDPrincipal);

                oColumnas = new List<string>();
                // The '<' and '^' prefixes are part of the column names the adapter receives. They
                // are kept as written and must match the four aliases below by position.
                oColumnas.Add("<fecha");
                oColumnas.Add("<descripciontrabajo");
                oColumnas.Add("^horasnormales");
                oColumnas.Add("^horasextra");

                oColumnasAlias = new List<string>();
                oColumnasAlias.Add("Fecha");
                oColumnasAlias.Add("Descripción del Trabajo");
                oColumnasAlias.Add("Horas Normales");
                oColumnasAlias.Add("Horas Extra");
                UIHelper.CrearProgressBar("Cargando...", "Cargando acciones realizadas, por favor espere", 0, false, false, "Ocultar", false);
                // The adapter is built off the UI thread; the list is shown and the progress bar
                // closed on the UI thread once it is built.
                new Thread(() =>
                {
                    CrearAdaptadorAccionesTiempos();
                }).Start();

                var btnAgregarAccion = ((ImageView)oView.FindViewById(Resource.Id.iv_agregar));
                // Removing and then adding the handler keeps exactly one subscription, even when
                // this loader runs again for the same view.
                btnAgregarAccion.Click -= this.clickAgregarAccion;
                btnAgregarAccion.Click += this.clickAgregarAccion;
                var btnQuitarAccion = ((ImageView)oView.FindViewById(Resource.Id.iv_quitar));
                btnQuitarAccion.Click -= this.clickQuitarAccion;
                btnQuitarAccion.Click += this.clickQuitarAccion;
                try
                {
                    // Editability rule. State 3 or 4 forces closed (1). A closed flag of 3 is
                    // treated as 0. Zero and 2 are editable, and any other value is not.
                    // bBloqueado overrides everything. Example: closed 2 in state 1 is editable,
                    // but closed 2 in state 4 becomes 1 and is locked.
                    Byte horaCerrada = oAccionCorrectiva.Field<Byte>("cerrada");
                    int IdObjEstado = oAccionCorrectiva.Field<int>("IdObjEstadoCorrectivo");
                    if (IdObjEstado == 3 || IdObjEstado == 4)
                        horaCerrada = 1;
                    if (horaCerrada == 3)
                        horaCerrada = 0;
                    Boolean hEditable = !Convert.ToBoolean(horaCerrada);
                    if (horaCerrada == 2)
                    {
                        hEditable = true;
                    }
                    if (bBloqueado)
                        hEditable = false;

                    btnAgregarAccion.Enabled = hEditable;
                    btnQuitarAccion.Enabled = hEditable;

                    // The Editable flag is applied only when an adapter object exists at this
                    // moment. The buttons get the state in every case.
                    if (oAccionesTiemposAdapter != null)
                        oAccionesTiemposAdapter.Editable = hEditable;
                }
                catch (System.Exception ex)
                {

                }
            }
        }
        /// <summary>
        /// Loads a server page into the WebView. The page is chosen by the Tag of the current tab
        /// button: "precios" gives the price query and "presupuesto" gives a new quote. Offline, it
        /// shows a message and loads nothing.
        /// </summary>
        public void CargarVisorWeb()
        {
            try
            {
                String IdEmpresa = "";
                String IdCentro = "";
        
                // The company and center ids come from oCentro only when the record exists.
                // Otherwise empty strings are passed to GetUrlprivoLor.
                if (oAccionCorrectivaNE.GetAccionCorrectiva(IDPrincipal) != null)
                {
                    IdCentro = oCentro.IdObjeto.ToString();
                    IdEmpresa = oCentro.IdObjCliente;
                }

                WebView mWebView = oView.FindViewById<WebView>(Resource.Id.webView);

                String tarea = (String)MainTabsCorrectivos.CurrentButton.Tag;

                String url = "";
                    
                // The chrome client set here is replaced by the CustomWebChromeClient set further
                // down. The custom one is the client in effect.
                mWebView.SetWebViewClient(new WebViewClient());
                mWebView.SetWebChromeClient(new WebChromeClient());
                mWebView.Settings.JavaScriptEnabled = true;
                mWebView.Settings.BuiltInZoomControls = true;
                mWebView.Settings.SetSupportZoom(true);
                mWebView.ScrollBarStyle = ScrollbarStyles.OutsideOverlay;
                mWebView.ScrollbarFadingEnabled = false;
                mWebView.Settings.UseWideViewPort = true;
                mWebView.Settings.LoadWithOverviewMode = true;
                mWebView.SetWebChromeClient(new CustomWebChromeClient(this.oActivity));
                // Devices below API level 19 render the WebView with a software layer; newer ones
                // use a hardware layer.
                if ((int)Build.VERSION.SdkInt < 19)
                {
                    mWebView.SetLayerType(LayerType.Software, null);
                }
                else {
                    mWebView.SetLayerType(LayerType.Hardware, null);
                }

                if (!DataProvider.Desconectado)
                {
                    switch (tarea)
                    {
                        case "precios":
                            url = SyncroServiceCliente.GetUrlprivoLor("", "", "ven_consulta_rapida_precios", 0, IdEmpresa, IdCentro);
                            // The view's Tag carries a loading message that depends on the page
                            // chosen.
                            mWebView.Tag = "Cargando consulta de precios...";
                            break;

                        case "presupuesto":
                            url = SyncroServiceCliente.GetUrlprivoLor("", "", "ven_presupuesto_cab", 0, IdEmpresa, IdCentro);
                            mWebView.Tag = "Cargando crear nuevo presupuesto...";
                            break;
                    }

                    if (url != null)
                        mWebView.LoadUrl(url);
                }
                else
                {
                    Consola.MostrarMensaje("Esta funcion solo es disponible con conexion a internet", "", 0);
                }
            }
            catch (Exception ex)
            {
                // Failures are logged and also reported to Crashlytics as a non-fatal exception.
                Datos.Consola.WriteLine(ex.Message);
                CrossFirebaseCrashlytics.Current.RecordException(ex);
            }
        }

        /// <summary>
        /// Opens the dialog for adding a time entry. On Accept, checks run in this order: at least
        /// one hours field filled, a description, a nonzero action type, total hours above zero,
        /// and a schedule type when SyncroprivoLor is 1. After that it saves, sets the
        /// first-attention date, reloads the list and persists. Each failed check shows a toast and
        /// leaves the dialog open.
        /// </summary>
        public void clickAgregarAccion(object sender, EventArgs ev)
        {
            try
            {
                var oAccionCorrectiva = oAccionCorrectivaNE.GetAccionCorrectiva(IDPrincipal);
                if (oAccionCorrectiva != null)
                {
                    // The record is cached in the field only if none is cached yet, so an existing
                    // cached row is not replaced.
                    if (this.oAccionCorrectiva == null)
                    {
                        this.oAccionCorrectiva = oAccionCorrectiva;
                    }
                    ControlActividad.RegistrarTrabajandoAutomatico(oActivity, oAccionCorrectiva.Field<string>("Codigo"));
                }
                TipoAccionIncidenciaNE oTipoAccionIncidenciaNE = new TipoAccionIncidenciaNE();
                ConfigApp oConfig = new ConfigNE().Get();
                // The sync flag is read once when the dialog opens. The accept handler and the
                // schedule combo both use this captured value.
                Byte privolor = oConfig.SyncroprivoLor;
                TipoAccionIncidencia oDefecto = null;
                Global.FijarRotacion(this.oActivity);
                dialogAgregarTrabajo = new TelratorDialog(oActivity, (int)TelratorDialog.TipoDialogo.Cualquiera);
                try
                {
                    // Places the dialog at the top of the screen without dimming what lies behind
                    // it. Failures here are ignored and the dialog keeps its defaults.
                    Android.Views.Window window = dialogAgregarTrabajo.Window;
                    WindowManagerLayoutParams wlp = window.Attributes;
                    wlp.Gravity = GravityFlags.Top;
                    wlp.Flags &= ~WindowManagerFlags.DimBehind;
                    window.Attributes = wlp;
                }
                catch { }
                dialogAgregarTrabajo.SetTitle("Agregar accion");
                dialogAgregarTrabajo.SetContentView(Resource.Layout.agregar_tiempo_accion);

                if (dialogAgregarTrabajo != null)
                {
                    // Clears any schedule left from an earlier dialog, so that choice is not
                    // reused here.
                    oTipoHorario = null;
                    try
                    {
                        // If the default action type cannot be read, oDefecto stays null and is
                        // passed that way to CargarComboTipoAccion.
                        oDefecto = oTipoAccionIncidenciaNE.GetTipoPorDefecto();
                    }
                    catch (Exception ex)
                    {
                    }
                    var txt_horas = (EditText)dialogAgregarTrabajo.FindViewById(Resource.Id.txt_horas);
                    var txt_horas_extra = (EditText)dialogAgregarTrabajo.FindViewById(Resource.Id.txt_horas_extra);
                    // Both hours fields accept digits, '.', ',' and '-'. A comma is turned into a
                    // point before parsing.
                    txt_horas.InputType = Android.Text.InputTypes.ClassNumber | Android.Text.InputTypes.NumberFlagDecimal | Android.Text.InputTypes.NumberFlagSigned;
                    txt_horas.KeyListener = DigitsKeyListener.GetInstance("0123456789.,-");
                    txt_horas_extra.InputType = Android.Text.InputTypes.ClassNumber | Android.Text.InputTypes.NumberFlagDecimal | Android.Text.InputTypes.NumberFlagSigned;
                    txt_horas_extra.KeyListener = DigitsKeyListener.GetInstance("0123456789.,-");
                    var tipoAccion = (TextView)dialogAgregarTrabajo.FindViewById(Resource.Id.txt_tipo_accion);
                    var descripcion = (TextView)dialogAgregarTrabajo.FindViewById(Resource.Id.txt_descripcion);
                    // The description is capped at 4000 characters and also passes through
                    // TextInputFilter.
                    descripcion.SetFilters(new Android.Text.IInputFilter[]
                        {
                            new Android.Text.InputFilterLengthFilter(4000),
                            new TextInputFilter()
                        });
                    var dtFecha = ((TextView)dialogAgregarTrabajo.FindViewById(Resource.Id.txt_fecha));
                    if (dtFecha != null)
                    {
                        // The date defaults to today. Tapping it opens a date dialog that writes
                        // back into dtFecha.
                        dtFecha.Text = DateTime.Now.ToShortDateString2();
                        dtFecha.Click += (sender2, e2) =>
                        {
                            Android.App.Dialog dialogFecha = new TelratorDialog(this.oActivity, (int)TelratorDialog.TipoDialogo.Cualquiera);
                            dialogFecha.SetContentView(Resource.Layout.insertar_fecha);
                            dialogFecha.SetCancelable(true);
                            dialogFecha.SetTitle("Fecha");
                            AbrirDialogFecha(dialogFecha, dtFecha, dialogAgregarTrabajo);
                        };
                    }
                    ((Button)dialogAgregarTrabajo.FindViewById(Resource.Id.btn_confirmacion_aceptar)).Click += (a, b) =>
                    {
                        try
                        {
                            if (dialogAgregarTrabajo != null)
                            {
                                // Only one hours field has to be filled. The empty one counts as 0
                                // below.
                                if(txt_horas.Text != "" || txt_horas_extra.Text != "")
                                {
                                    if (descripcion.Text != "")
                                    {
                                        Double dHoras = 0;
                                        Boolean bVal = true;
                                        if(txt_horas.Text.Trim() != "")
                                        {
                                            // Example: "1,5" becomes "1.5" and parses as 1.5 under
                                            // the invariant culture. Text such as "-" or "1.2.3"
                                            // throws FormatException, which the catch below shows
                                            // as an error.
                                            dHoras = System.Convert.ToDouble(txt_horas.Text.Replace(",", "."), System.Globalization.CultureInfo.InvariantCulture);
                                        }
                                        Double dHorasExtra = 0;
                                        if (txt_horas_extra.Text.Trim() != "")
                                        {
                                            dHorasExtra = System.Convert.ToDouble(txt_horas_extra.Text.Replace(",", "."), System.Globalization.CultureInfo.InvariantCulture);
                                        }
                                        // The date text replaces today's date unless it is empty
                                        // or equal to one of the two placeholder dates listed.
                                        DateTime dInicio = DateTime.Now.ToDMY();
                                        if (dtFecha.Text != "" && dtFecha.Text != "01/01/0001" && dtFecha.Text != "01/01/1900")
                                        {
                                            dInicio = dtFecha.Text.ToDateTime();
                                        }
                                        TipoAccionIncidenciaNE oTipoAccionNE = new TipoAccionIncidenciaNE();
                                        if (idTipoAccion != 0)
                                        {
                                            // Only the sum is checked. For example, 2 normal and
                                            // -1 extra gives 1 and passes, while 0 and 0 are
                                            // rejected.
                                            if (dHoras + dHorasExtra > 0)
                                            {
                                                // A schedule picked in the combo overwrites
                                                // idTipoHorario. Otherwise the field keeps its
                                                // previous value, which can satisfy the check below.
                                                if (oTipoHorario != null)
                                                    idTipoHorario = oTipoHorario.IdObjeto;
                                                if(privolor == 1 && idTipoHorario == 0)
                                                { bVal = false; Toast.MakeText(oView.Context, "Seleccione un tipo de horario", ToastLength.Short).Show(); }

                                                if (bVal)
                                                {
                                                    var oTipoAccion = oTipoAccionNE.GetByID(idTipoAccion.ToString());
                                                    if (GuardarTiempoAccionCorrectiva(dInicio, idTipoAccion, descripcion.Text, dHoras, dHorasExtra, IdObjTecnico, 0, idTipoHorario))
                                                    {
                                                        oAccionCorrectivaNE.EstablecerFechaPrimeraAtencion(IDPrincipal);
                                                        oAccionesTiemposAdapter.ActualizarListaItems(this.oAccionCorrectivaNE.GetAccionTiempos(IDPrincipal));
                                                        Global.GuardarCambiosLocalesGeneralDirecto(false);
                                                        // The dialog closes and the field is cleared only
                                                        // after a successful save. A failed save leaves the
                                                        // dialog open for correction.
                                                        dialogAgregarTrabajo.Dismiss();
                                                        dialogAgregarTrabajo = null;
                                                    }
                                                }
                                            }
                                            else
                                                Toast.MakeText(oView.Context, "Introduzca la cantidad de horas mayor que 0", ToastLength.Short).Show();
                                        }
                                        else
                                            Toast.MakeText(oView.Context, "Seleccione un tipo de acción", ToastLength.Short).Show();
                                    }
                                    else
                                        Toast.MakeText(oView.Context, "Introduzca una descripción para el trabajo", ToastLength.Short).Show();
                                }
                                else
                                    Toast.MakeText(oView.Context, "Introduzca la cantidad de horas", ToastLength.Short).Show();
                            }
                            // Runs after every Accept press, including presses that fail
                            // validation and leave the dialog open.
                            Global.QuitarFijacionRotacion(this.oActivity);
                        }
                        catch (Exception ex)
                        {
                            Consola.MostrarError(ex.Message, ex.TargetSite.Name.ToString(), "");
                        }
                    };
                    ((Button)dialogAgregarTrabajo.FindViewById(Resource.Id.btn_confirmacion_cancelar)).Click += (a, b) =>
                    {
                        // Cancel closes the dialog only if it is still open and releases the
                        // rotation lock in either case.
                        if (dialogAgregarTrabajo != null)
                        {
                            dialogAgregarTrabajo.Dismiss();
                            dialogAgregarTrabajo = null;
                        }
                        Global.QuitarFijacionRotacion(this.oActivity);
                    };
                }
                // The action-type combo is filled after the handlers are attached, starting from
                // oDefecto when there is one.
                CargarComboTipoAccion(oDefecto);

                var btnTipoHorario = (Spinner)dialogAgregarTrabajo.FindViewById(Resource.Id.cmb_lstTipoHorario);
                // The schedule label and combo appear only when the sync flag is 1, the same case
                // in which Accept requires a schedule.
                if(privolor == 1)
                {
                    ((TextView)dialogAgregarTrabajo.FindViewById(Resource.Id.txt_tipo_horario)).Visibility = ViewStates.Visible;
                    btnTipoHorario.Visibility = ViewStates.Visible;
                    TipoHorarioNE oTipoHorarioNE = new TipoHorarioNE();
                    List<TipoHorario> oLista = oTipoHorarioNE.GetAll();
                    CargarComboLista<TipoHorario>("Tipo de Horario", btnTipoHorario, oLista, "Descripcion");
                }

                try
                {
                    // If loading the technician combo fails, the dialog still opens without it.
                    Tecnico oTecnico = oTecnicoNE.GetByID(DataProvider.IdObjTecnico.ToString());
                    CargarComboTecnicos(oTecnico);
                }
                catch (Exception ex)
                {

                }
                dialogAgregarTrabajo.Show();
            }
            catch (Exception ex)
            {
                Consola.MostrarError(ex.Message, ex.TargetSite.Name.ToString(), "");
            }
        }


        /// <summary>
        /// Deletes the selected time entry after confirmation, following the same pattern as
        /// material removal: warehouse check, activity registration, then a confirmation dialog.
        /// </summary>
        public void clickQuitarAccion(object sender, EventArgs ev)
        {
            Android.App.Dialog dialogConfirmacion;
            try
            {
                // With an empty time list the click does nothing.
                if (oAccionesTiemposAdapter.GetItems().Count > 0)
                {
                    ConfigApp oConfig = new ConfigNE().Get();
                    // Uses the same warehouse rule and message as material removal. Without a
                    // warehouse, and with SyncroprivoLor at 1, time entries cannot be deleted
                    // either.
                    if (!TecnicoNE.TieneAlmacen() && oConfig.SyncroprivoLor == 1)
                    {
                        Consola.MostrarMensaje("No dispone de Almacén definido para realizar Consumos de Material");
                        return;
                    }

                    var oAC = oAccionCorrectivaNE.GetAccionCorrectiva(IDPrincipal);
                    if (oAC != null)
                    {
                        ControlActividad.RegistrarTrabajandoAutomatico(oActivity, oAC.Field<string>("Codigo"));
                    }

                    dialogConfirmacion = new TelratorDialog(this.oActivity, (int)TelratorDialog.TipoDialogo.Cualquiera);
                    dialogConfirmacion.SetTitle("Eliminar accion");
                    dialogConfirmacion.SetCancelable(true);
                    dialogConfirmacion.SetContentView(Resource.Layout.dialog_confirmacion);
                    dialogConfirmacion.FindViewById<TextView>(Resource.Id.txt_mensaje_confirmacion).Text = "¿Seguro quiere eliminar la accion seleccionada?";
                    ((Button)dialogConfirmacion.FindViewById(Resource.Id.btn_confirmacion_aceptar)).Click += (a, b) =>
                    {
                        try
                        {
                            // The selected id is read when Accept is pressed. On success the
                            // record is saved before the list is reloaded from the store.
                            if (EliminarTiempoAccionCorrectiva(oAccionesTiemposAdapter.getSelectedId()))
                            {
                                oAccionCorrectivaNE.EstablecerFechaPrimeraAtencion(IDPrincipal);
                                Global.GuardarCambiosLocalesGeneralDirecto(false);
                                oAccionesTiemposAdapter.ActualizarListaItems(this.oAccionCorrectivaNE.GetAccionTiempos(IDPrincipal));
                            }
                            // Closes after any outcome that throws no exception. After an error
                            // the dialog stays open.
                            dialogConfirmacion.Dismiss();
                        }
                        catch (Exception ex)
                        {
                            Consola.MostrarError(ex.Message, ex.TargetSite.Name.ToString(), "");
                        }
                    };
                    ((Button)dialogConfirmacion.FindViewById(Resource.Id.btn_confirmacion_cancelar)).Click += (a, b) =>
                    {
                        dialogConfirmacion.Dismiss();
                    };
                    dialogConfirmacion.Show();
                }
            }
            catch (Exception ex)
            {
                Consola.MostrarError(ex.Message, ex.TargetSite.Name.ToString(), "");
            }
        }


        /// <summary>
        /// Loads the image tab for the current record. The rows are read on the calling thread, the
        /// adapter is built on a worker thread and attached to lstImagenes on the UI thread, and
        /// then the add and remove buttons are rewired and enabled by the same rule as the time
        /// tab.
        /// </summary>
        public void CargarFichaImagenes()
        {
            var oAccionCorrectiva = oAccionCorrectivaNE.GetAccionCorrectiva(IDPrincipal);
            if (oAccionCorrectiva != null)
            {
                ControlActividad.RegistrarTrabajandoAutomatico(oActivity, (string)oAccionCorrectiva["Codigo"]);
                // Rows are fetched before the worker starts. The worker only builds the adapter
                // from this captured list.
                List<DataRow> oListImagenes = this.oAccionCorrectivaNE.GetImagenes(IDPrincipal);

                List<string> oColumnas = new List<string>();
                // The column names and the headers below are parallel lists, so the preview image
                // column is headed "Vista Previa".
                oColumnas.Add("imgImagen");
                oColumnas.Add("fecha");
                oColumnas.Add("observaciones");

                List<string> oColumnasAlias = new List<string>();
                oColumnasAlias.Add("Vista Previa");
                oColumnasAlias.Add("Fecha");
                oColumnasAlias.Add("Observaciones");
                UIHelper.CrearProgressBar("Cargando...", "Cargando imagenes, por favor espere", 0, false, false, "Ocultar", false);
                // The adapter is created off the UI thread. Everything that touches views happens
                // inside RunOnUiThread.
                new Thread(() =>
                {
                    oAccionesImagenesAdapter = new GeneralListViewAdapter<DataRow>(this.oActivity.BaseContext, this.oActivity, oColumnas, "", "", "Listado de Imagenes", oListImagenes, false, oColumnasAlias);
                    this.oActivity.RunOnUiThread(() =>
                    {
                        try
                        {
                            this.lstImagenes = (ListView)oView.FindViewById(Resource.Id.lstImagenes);

                            // Hides all three row icons, so rows show only the image, date and
                            // remarks.
                            this.oAccionesImagenesAdapter.MostrarIcono1 = false;
                            this.oAccionesImagenesAdapter.MostrarIcono2 = false;
                            this.oAccionesImagenesAdapter.MostrarIcono3 = false;
                            // Builds a fixed header with one cell per column inside lyt_cabecera.
                            this.oAccionesImagenesAdapter.CreateFixedHeader(oColumnas.Count, oView, Resource.Id.lyt_cabecera);
                            // The delete handler only casts its arguments and performs no
                            // deletion.
                            this.oAccionesImagenesAdapter.DeleteEvent += delegate (object sender, EventArgs e) {
                                ListadoEventArgs a = (ListadoEventArgs)e;
                            };
                            // A tap marks the row as selected in the adapter, which keeps track of
                            // the current row.
                            this.lstImagenes.ItemClick += delegate (object sender, AdapterView.ItemClickEventArgs e) {
                                if (this.oAccionesImagenesAdapter != null && e.View != null)
                                    this.oAccionesImagenesAdapter.SetSelectedItem(e.Position, true);
                            };
                            // Long presses are handled but do nothing.
                            this.lstImagenes.ItemLongClick += delegate (object sender, AdapterView.ItemLongClickEventArgs e) {
                            };
                            this.lstImagenes.Adapter = this.oAccionesImagenesAdapter;
                            this.oAccionesImagenesAdapter.NotifyDataSetChanged();
                         }
                        catch { }
                        finally
                        {
                            // The progress bar is closed even when attaching the adapter fails,
                            // because that failure is swallowed.
                            UIHelper.FinalizarProgressBar();
                        }
                    });
                }).Start();

                // Removing and then adding the handlers keeps a single subscription per button
                // when the tab is reloaded.
                var btnAgregarImagen = ((ImageView)oView.FindViewById(Resource.Id.iv_agregar));
                btnAgregarImagen.Click -= this.clickAgregarImagen;
                btnAgregarImagen.Click += this.clickAgregarImagen;
                var btnQuitarImagen = ((ImageView)oView.FindViewById(Resource.Id.iv_quitar));
                btnQuitarImagen.Click -= this.clickQuitarImagen;
                btnQuitarImagen.Click += this.clickQuitarImagen;

                try
                {
                    // Same rule as the time tab: state 3 or 4 locks, a closed flag of 3 counts as
                    // 0, 0 and 2 are editable, and bBloqueado overrides everything.
                    Byte horaCerrada = oAccionCorrectiva.Field<Byte>("cerrada");
                    int IdObjEstado = oAccionCorrectiva.Field<int>("IdObjEstadoCorrectivo");
                    if (IdObjEstado == 3 || IdObjEstado == 4)
                        horaCerrada = 1;
                    if (horaCerrada == 3)
                        horaCerrada = 0;
                    Boolean hEditable = !Convert.ToBoolean(horaCerrada);
                    if (horaCerrada == 2)
                    {
                        hEditable = true;
                    }
                    if (bBloqueado)
                        hEditable = false;

                    btnAgregarImagen.Enabled = hEditable;
                    btnQuitarImagen.Enabled = hEditable;

                    // This reads the field the worker thread assigns. The null check covers the
                    // case where no adapter has been assigned yet.
                    if (oAccionesImagenesAdapter != null)
                        oAccionesImagenesAdapter.Editable = hEditable;
                }
                catch (System.Exception ex)
                {

                }
            }

        }


    }


}
