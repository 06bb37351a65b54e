/*
 * Builds the equipment-review screen for one zone of a planned revision, or for the equipment of
 * an installation or corrective action, using values passed in the launching intent. The revision
 * is loaded by code or by id; in installation and corrective modes it is assembled instead from
 * the centre and the action. Whether it can be edited comes from its closed and pre-closed flags,
 * its visibility and any lock type on the client or centre. Toolbar icons are then wired to
 * saving, equipment search, an equipment-history PDF dialog, or handlers on a Controles object
 * created near the end. Equipment loading starts on a separate thread only after that object
 * exists, and a failure while creating the screen with no technician id leads either to a
 * repository reload and a new creation pass or to shutting the process down.
 */
using System;
using System.Threading.Tasks;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using Com.Artifex.Mupdf.Viewer;
using Datos;
using Negocio;
using System.Threading;
using FlatUI;
using Java.IO;
using Java.Lang;
using Plugin.Media;
using Android.Provider;
using Android.Graphics;
using System.IO;
using System.Data;
using Android.Text;
using Android.Locations;
using Plugin.Media.Abstractions;
using Android.Views.InputMethods;
using System.Drawing;
using Entidades;
using Nito.AsyncEx;
using _Resources = Android.Content.Res.Resources;
using System.Net.NetworkInformation;

namespace aaaaaaaaaaaaaa
{
    [Activity(Label = "Revision", ConfigurationChanges = Android.Content.PM.ConfigChanges.Orientation | Android.Content.PM.ConfigChanges.ScreenSize)]
    public partial class RevisionEquipos : Activity
    {
        /// <summary>
        /// Static so it outlives the activity instance: the lambda stored here captures the
        /// activity that created it, and the next OnCreate reads it from this field to unsubscribe
        /// it from Global.EquipoEncontrado.
        /// </summary>
        private static EventHandler equipoEncontradoHandler;

        /// <summary>
        /// Async only because of the single await in the outer catch; on the normal path every
        /// statement runs synchronously on the UI thread, so all fields are set before OnCreate
        /// returns. The equipment list itself is filled later by the background thread started at
        /// the end.
        /// </summary>
        protected async override void OnCreate(Bundle bundle)
        {
            try
            {
                base.OnCreate(bundle);

                SetContentView(Resource.Layout.EquiposListado);
                // Called right after the layout is set, so that anything later in this method that
                // reports through Consola already has this activity as its context.
                Consola.SetContext(this);

                // A null bundle means a fresh start rather than a recreation from saved state, so
                // only then is the adapter's static pending-changes flag cleared; when the
                // activity is recreated, the flag keeps whatever it held.
                if (bundle == null)
                {
                    DetalleRevisionListViewAdapter.TieneCambios = false;
                }

                this.bOnCreate = true;
                this.bOnResult = false;

                // Asks for key events to be delivered to this activity.
                TakeKeyEvents(true);

                // If loading this configuration throws, the exception is ignored and
                // oMasterMindConfig keeps the value it already had.
                try
                {
                    var oNAVISION_MasterMind_ConfigNE = new global::Negocio.NAVISION_MasterMind_ConfigNE();
                    oMasterMindConfig = oNAVISION_MasterMind_ConfigNE.Get();
                }
                catch(System.Exception ex)
                {
                }

                // Adds an anonymous delegate to a static framework event, so the subscription is
                // not tied to this activity's lifetime. args.Handled is never set, so the
                // exception continues on its normal path after the save attempt, and the inner
                // catch keeps a failed save from throwing out of the handler.
                AndroidEnvironment.UnhandledExceptionRaiser += delegate (object sender, RaiseThrowableEventArgs args)
                {
                    try
                    {
                        //Propiedad de framework, cada vez que ocurre una excepcion no controlada en mono delega esta funcion, entonces aprovechamos para guardar los datos ante cualquier catastrofe, porque no queda otra,
                        //la unica que es directamente imposible atrapar es la de OutOfMemoryException, por ello de nada vale del try catch al oncreate y el asynctask, ya que nunca atrapara ese error. Y no devuelve StackTrace.
                        Global.GuardarCambiosLocales();
                    }
                    catch (System.Exception ex)
                    {

                    }
                };

                // The pictures folder is created only when some installed app can handle an
                // image-capture intent.
                if(this.IsThereAnAppToTakePictures())
                {
                    CreateDirectoryForPictures();
                }

                // Convert.ToInt64 throws FormatException on an empty string, so "" is replaced
                // with "0" first; a missing extra gives null, which Convert.ToInt64 turns into 0,
                // so both cases end with zone detail id 0.
                var strZonaDetalle = this.Intent.GetStringExtra("IdZonaDetalle");
                if (strZonaDetalle == "")
                {
                    strZonaDetalle = "0";
                }
                long _IdZonaDetalle = Convert.ToInt64(strZonaDetalle);
                this.IdRevision = this.Intent.GetIntExtra("IdRevision", 0);
                var codigo_revision = this.Intent.GetStringExtra("CodigoRevision");
                this.intCantEquipos = this.Intent.GetIntExtra("CantEquipos", 0);
                this.intConjunto = this.Intent.GetIntExtra("IdConjunto", 0);
                var intEquipoBuscar = this.Intent.GetIntArrayExtra("IdEquipoBuscar");
                this._bModoEquiposInstalacion = this.Intent.GetBooleanExtra("ModoEquiposInstalacion",false);
                this._bModoEquiposCorrectivo = this.Intent.GetBooleanExtra("ModoEquiposCorrectivo", false);
                // The extra is an int flag: only the value 1 marks the screen as restored. The
                // recovery path in the catch below writes exactly that value back into the intent.
                this.bRestaurada = this.Intent.GetIntExtra("restaurada", 0) == 1;
                // Installation and corrective modes both need the action's row; it is kept in
                // drAccionCorrectiva and is later passed on when equipment is added in corrective
                // mode.
                if (this._bModoEquiposInstalacion || this._bModoEquiposCorrectivo)
                {
                    this.drAccionCorrectiva = this.oAccionCorrectivaNE.GetAccionCorrectiva(this.IdRevision);
                }

                this.bHuboCambios = this.Intent.GetBooleanExtra("haycambios", false);

                try
                {
                    // Normal revision mode looks the revision up by its code; an IdObjeto of 0 is
                    // taken as "not found" and triggers a second lookup by the numeric IdRevision.
                    if (this._bModoEquiposInstalacion == false && this._bModoEquiposCorrectivo == false)
                    {
                        this.oRevisionPlanificada = this.oRevisionPlanificadaTecnicoNE.GetByCodigo(codigo_revision, true);
                        if (this.oRevisionPlanificada.IdObjeto == 0)
                        {
                            this.oRevisionPlanificada = this.oRevisionPlanificadaTecnicoNE.GetByID(this.IdRevision.ToString());
                        }
                    }
                    else
                    {
                        // With no planned revision behind an installation or corrective action, a
                        // RevisionPlanificadaTecnico is built in memory: its id is the action id,
                        // its centre is read from the database, and fixed values are filled in for
                        // code, state, visibility, scheduled date and an empty periodicity.
                        var intIdObjCentro = this.Intent.GetIntExtra("IdObjCentro", 0);
                        this.oRevisionPlanificada = new Entidades.RevisionPlanificadaTecnico();
                        this.oRevisionPlanificada.IdObjeto = this.IdRevision;
                        this.oRevisionPlanificada.IdObjCentro = intIdObjCentro;
                        this.oRevisionPlanificada.Centro = this.oCentroNE.GetByID(intIdObjCentro.ToString());
                        // Both lock types are forced to 0 on the in-memory centre and its client,
                        // so in these two modes the lock check further down never makes the screen
                        // read-only.
                        this.oRevisionPlanificada.Centro.IdObjTipoBloqueo = 0;
                        this.oRevisionPlanificada.Centro.Cliente.IdObjTipoBloqueo = 0;
                        this.oRevisionPlanificada.Codigo = codigo_revision;
                        this.oRevisionPlanificada.Cerrado = 0;
                        this.oRevisionPlanificada.PreCerrado = 0 ;
                        // This fixed scheduled date is what later feeds
                        // oZonaDetalleRevision.FechaPrevista and the dFecha handed to Controles.
                        this.oRevisionPlanificada.FechaPrevista = "01/01/1900 00:00".ToDateTimeTime();
                        this.oRevisionPlanificada.Visible = 1 ;
                        this.oRevisionPlanificada.Periodicidad = new Entidades.Periodicidad();
                        this.oRevisionPlanificada.Periodicidad.IdObjeto = 0;
                        this.oRevisionPlanificada.Periodicidad.Descripcion = "";

                        // Field<int> throws on a DBNull value; that exception reaches the catch
                        // below, which replaces the built revision with a lookup by id. Example:
                        // state 2 leaves PreCerrado at 0, while state 3 or higher sets it to 1,
                        // and the check that follows then turns editing off.
                        var drAC = this.oAccionCorrectivaNE.GetAccionCorrectiva(this.IdRevision);
                        if (drAC.Field<int>("IdObjEstadoCorrectivo") >= 3)
                        {
                            //La descargo de la tablet, indico que esta precerrada
                            this.oRevisionPlanificada.PreCerrado = 1;
                        }
                        
                    }

                    // Read-only when pre-closed, closed, or when Visible is 0 or 2; Visible 1
                    // keeps editing. bEditable is only ever set to false in this method, so when
                    // none of these apply it keeps the value it already had.
                    if (this.oRevisionPlanificada.PreCerrado == 1 || (this.oRevisionPlanificada.Cerrado == 1) || this.oRevisionPlanificada.Visible == 0 || this.oRevisionPlanificada.Visible == 2)
                    {
                        this.bEditable = false;
                    }

                    // Within this method oZona is assigned only further down, so this check
                    // depends on a value set before this call. It is skipped in installation and
                    // corrective modes.
                    if ((this.oZona != null) && (!this._bModoEquiposInstalacion) && !_bModoEquiposCorrectivo)
                    {
                        DataProvider.VerificarDataSourceRevision(this.oRevisionPlanificada, this.oZona.IdObjeto); //vuelvo a validar la los checks pendientes de la revision al crear la view de nuevo
                        // Pauses the calling thread, which here is the UI thread, for 200 ms after
                        // the check.
                        System.Threading.Thread.Sleep(200);
                    }
                    // The centre's lock type overrides the client's. Example: client 4 and centre
                    // 0 gives 4; client 4 and centre 7 gives 7; both 0 gives 0 and no lookup is
                    // made.
                    var vIntIdTipoBloqueo = 0;
                    var vIntIdTipoBloqueoCliente = this.oRevisionPlanificada.Centro.Cliente.IdObjTipoBloqueo;
                    if (vIntIdTipoBloqueoCliente != 0)
                    {
                        vIntIdTipoBloqueo = vIntIdTipoBloqueoCliente;
                    }

                    var vIntIdTipoBloqueoCentro = this.oRevisionPlanificada.Centro.IdObjTipoBloqueo;
                    if (vIntIdTipoBloqueoCentro != 0)
                    {
                        vIntIdTipoBloqueo = vIntIdTipoBloqueoCentro;
                    }

                    var oTipoBloqueoNE = new TipoBloqueoNE();
                    // A non-zero lock id only blocks editing if a TipoBloqueo row with that id
                    // exists; an id with no row leaves bEditable untouched.
                    if (vIntIdTipoBloqueo != 0 && oTipoBloqueoNE.GetByID(vIntIdTipoBloqueo.ToString()) != null)
                    {
                        //Hay que bloquear la revision me debe de llegar si es cliente o centro bloqueado por algun medio
                        this.bEditable = false;
                    }

                }
                catch(System.Exception ex)
                {
                    // Any failure in the block above ends here. The revision is reloaded by id,
                    // and bEditable stays however far the block had got before it threw.
                    this.oRevisionPlanificada = this.oRevisionPlanificadaTecnicoNE.GetByID(this.IdRevision.ToString());
                }

                // This subscribes to a static event. The handler of the previous instance is
                // removed first, so only the latest activity stays subscribed.
                if (equipoEncontradoHandler != null)
                {
                    Global.EquipoEncontrado -= equipoEncontradoHandler;
                }
                equipoEncontradoHandler = (object sender, EventArgs arg) =>
                {
                    try
                    {
                        // A direct cast, so an event argument of another type throws
                        // InvalidCastException and is logged by the catch; a null argument is
                        // instead filtered out by the check that follows.
                        var oArgs = (global::aaaaaaaaaaaaaa.Global.EquipoEncontradoArgs)arg;

                        if (oArgs != null && oArgs.Equipamiento != null)
                        {
                            //Se quita el aviso y se selecciona.
                            this.oAdapter.EntrarARevisarEquipo(oArgs.Equipamiento);
                        }
                    }
                    catch (System.Exception ex)
                    {
                        Consola.WriteLine("Error al encontrar equipo busqueda lectura qr o codigo barras:" + ex.Message);

                    }
                    finally
                    {
                        // In finally, so the rotation unlock runs whether the equipment was found,
                        // the cast failed or entering the equipment threw.
                        Global.QuitarFijacionRotacion(this);
                    }
                };

                Global.EquipoEncontrado += equipoEncontradoHandler;

                var imgAgregarEquipos = (ImageView)this.FindViewById(Resource.Id.imgViewSeleccionarEquipo);
                // This icon and the others that follow take their enabled state from bEditable as
                // it stands at this point, after all the checks above.
                imgAgregarEquipos.Enabled = this.bEditable;
                RegisterForContextMenu(imgAgregarEquipos); //menu flotante opciones para entrar a un equipo ignorando posicion, etc.
                // Removing the shared TouchIcon handler before adding it keeps at most one copy of
                // it on the view.
                imgAgregarEquipos.Touch -= Global.TouchIcon;
                imgAgregarEquipos.Touch += Global.TouchIcon;


                imgAgregarEquipos.Click += (object sender, EventArgs e) =>
                {
                };

                var imgBuscarEquipo = (ImageView)this.FindViewById(Resource.Id.imgSearchEquipment);
                imgBuscarEquipo.Touch -= Global.TouchIcon;
                imgBuscarEquipo.Touch += Global.TouchIcon;

                imgBuscarEquipo.Click += (object sender, EventArgs e) =>
                {
                    // Forwards to oControles, which is assigned further down in this method; the
                    // click can only arrive after OnCreate has returned, by which time it is set.
                    this.clickBuscarEquipo();
                };

                var imgAplicarValorAtributo = (ImageView)this.FindViewById(Resource.Id.imgAplicarValorAtributo);
                imgAplicarValorAtributo.Enabled = this.bEditable;

                imgAplicarValorAtributo.Touch -= Global.TouchIcon;
                imgAplicarValorAtributo.Touch += Global.TouchIcon;

                // In installation and corrective modes the attribute, sync, mass-review and
                // observations icons are removed from the layout; the other icons stay.
                if (this._bModoEquiposInstalacion || this._bModoEquiposCorrectivo)
                {
                    imgAplicarValorAtributo.Visibility = ViewStates.Gone;
                }

                imgAplicarValorAtributo.Click += (object sender, EventArgs e) =>
                {
                    this.clickAplicarAtributo();
                };

                var iconSincro = (ImageView)this.FindViewById(Resource.Id.imageSyncEquipos);
                iconSincro.Enabled = this.bEditable;
                if (this._bModoEquiposInstalacion || this._bModoEquiposCorrectivo)
                {
                    iconSincro.Visibility = ViewStates.Gone;
                }
                iconSincro.Touch -= Global.TouchIcon;
                iconSincro.Touch += Global.TouchIcon;

                iconSincro.Click += (object sender, EventArgs e) =>
                {
                };

                var imgModoMasivo = (ImageView)this.FindViewById(Resource.Id.imgModoMasivoEquipos);
                imgModoMasivo.Enabled = this.bEditable;
                if (this._bModoEquiposInstalacion || this._bModoEquiposCorrectivo)
                {
                    imgModoMasivo.Visibility = ViewStates.Gone;
                }
                imgModoMasivo.Touch -= Global.TouchIcon;
                imgModoMasivo.Touch += Global.TouchIcon;

                var imgGuardar = (ImageView)this.FindViewById(Resource.Id.imgGuardarEquipos);
                imgGuardar.Enabled = this.bEditable;
                // Invisible rather than Gone, so the icon keeps its place in the toolbar while
                // hidden; its click handler is still attached.
                imgGuardar.Visibility = ViewStates.Invisible;
                imgGuardar.Touch -= Global.TouchIcon;
                imgGuardar.Touch += Global.TouchIcon;

                imgGuardar.Click += (object sender, EventArgs e) =>
                {
                    try
                    {
                        bool bGuardar = false;
                        // A save is started only when DataProvider reports pending changes in the
                        // revision; otherwise the click does nothing.
                        if (DataProvider.ExistenCambiosRevision())
                        {
                            // Guardar runs on a pool thread with the sync timer switched off. The
                            // ref results for upload state and sync date are discarded, and only
                            // the returned flag is kept in the captured local bGuardar.
                            System.Threading.Tasks.Task.Factory.StartNew(() =>
                            {
                                SincroTimer.Activado = false;
                                Data.DataService.PermitirGuardar = true;
                                try
                                {
                                    bool bSubido = false;
                                    DateTimeOffset? dFechaSincronizacion = null;
                                    // If Guardar throws, the exception is shown and bGuardar stays
                                    // false, so the continuation shows no notification.
                                    bGuardar = this.Guardar(ref bSubido, ref dFechaSincronizacion, false);
                                }
                                catch (System.Exception ex)
                                {
                                    Consola.MostrarError(ex.Message, ex.TargetSite.Name.ToString() + " en " + ex.Source.ToString());
                                }
                            }).ContinueWith((task) =>
                            {
                                this.RunOnUiThread(() =>
                                {
                                    SincroTimer.Activado = true;
                                    if (bGuardar)
                                    {
                                        // When the sync client reports it is disconnected, the
                                        // message says only that the data was saved; otherwise it
                                        // says the data was saved and synchronised to the server.
                                        if (Sincronizacion.SyncroServiceCliente.Desconectado)
                                        {
                                            Global.showNotification("Los datos se han guardado correctamente", "Telrator", false, true);
                                            return;
                                        }
                                        Global.showNotification("Los datos se han guardado y sincronizado al servidor correctamente", "Telrator", false, true);
                                    }
                                });
                            });
                        }
                    }
                    catch (System.Exception ex)
                    {
                        Consola.MostrarError(ex.Message, ex.TargetSite.Name.ToString() + " en " + ex.Source.ToString());
                    }
                };

                var btnListarObservaciones = (ImageView)this.FindViewById(Resource.Id.btnListarObservaciones);
                RegisterForContextMenu(btnListarObservaciones);
                btnListarObservaciones.Touch -= Global.TouchIcon;
                btnListarObservaciones.Touch += Global.TouchIcon;
                if (this._bModoEquiposInstalacion || this._bModoEquiposCorrectivo)
                {
                    btnListarObservaciones.Visibility = ViewStates.Gone;
                }

                var imgVolver = (ImageView)this.FindViewById(Resource.Id.imgVolverEquipos);
                imgVolver.Touch -= Global.TouchIcon;
                imgVolver.Touch += Global.TouchIcon;
                imgVolver.Click += (object sender, EventArgs e) =>
                {
                    this.clickVolver();
                };

                var imgBuscarEquipoRecogida = (ImageView)this.FindViewById(Resource.Id.imgRecogidaSearchEquipment);
                imgBuscarEquipoRecogida.Enabled = this.bEditable;
                // The recovery search icon is shown only if the technician may create jobs;
                // further down it is also hidden when the configuration has no workshop or a mode
                // other than normal is active.
                imgBuscarEquipoRecogida.Touch += Global.TouchIcon;
                if (!Negocio.TecnicoNE.PuedeCrearTrabajo())
                {
                    imgBuscarEquipoRecogida.Visibility = ViewStates.Gone;
                }
                imgBuscarEquipoRecogida.Click += (object sender, EventArgs e) =>
                {
                    try
                    {
                        // The argument false is passed to the selection; any exception from it is
                        // swallowed without a message.
                        this.SeleccionarEquiposRecogida(false);
                    }
                    catch (System.Exception ex)
                    {
                    }
                };

                var imgAgregarEquipoRecogida = (ImageView)this.FindViewById(Resource.Id.imgViewSeleccionarEquipoRecogida);
                var imgQuitarEquipo = (ImageView)this.FindViewById(Resource.Id.imgDeleteEquipment);

                // Only corrective mode makes the add-recovery and delete icons visible and gives
                // them handlers; in the other modes they keep their layout state and get no click
                // handler here.
                if (this._bModoEquiposCorrectivo)
                {
                    imgAgregarEquipoRecogida.Visibility = ViewStates.Visible;
                    imgQuitarEquipo.Visibility = ViewStates.Visible;
                    imgAgregarEquipoRecogida.Click += (object sender, EventArgs ev) =>
                    {
                        try
                        {
                            // Adding equipment uses the action row loaded earlier in this method.
                            this.AgregarEquiposAccionCorrectiva(this.drAccionCorrectiva);
                        }
                        catch(System.Exception ex)
                        {
                            Consola.MostrarError(ex.Message, ex.TargetSite.Name.ToString() + " en " + ex.Source.ToString());
                        }
                    };

                    // Removing the method group before adding it keeps a single delete handler
                    // attached.
                    imgQuitarEquipo.Click -= this.clickQuitarEquipo;
                    imgQuitarEquipo.Click += this.clickQuitarEquipo;
                }

                var ivHojaVida = (ImageView)this.FindViewById(Resource.Id.imgPrintHojaVida);
                ivHojaVida.Touch -= Global.TouchIcon;
                ivHojaVida.Touch += Global.TouchIcon;
                
                ivHojaVida.Click += delegate
                {
                    try
                    {
                        // The history needs both a selected equipment, kept in a static field, and
                        // a connection; each missing condition shows its own message instead of
                        // opening the dialog.
                        if (RevisionEquipos.oEquipamientoSelected != null)
                        {
                            if (!DataProvider.Desconectado)
                            {
                                // The range ends as the whole current month; the first assignments
                                // of Today are overwritten straight away. Example: in a 30-day
                                // month, the range is day 1 to day 30, and in February of a leap
                                // year it is day 1 to day 29.
                                RevisionEquipos.dFechaDesdeActual = DateTime.Today;
                                RevisionEquipos.dFechaHastaActual = DateTime.Today;
                                RevisionEquipos.dFechaDesdeActual = new DateTime(DateTime.Now.Year, DateTime.Now.Month, 1);
                                RevisionEquipos.dFechaHastaActual = new DateTime(DateTime.Now.Year, DateTime.Now.Month, DateTime.DaysInMonth(DateTime.Now.Year, DateTime.Now.Month));
                                // Starts as a date-filtered history; the dialog's check box
                                // handler may change this before results are requested.
                                this.historia_con_fecha = true;

                                this.dialogFiltros = new TelratorDialog(this, (int)TelratorDialog.TipoDialogo.Cualquiera);
                                this.dialogFiltros.SetTitle("Historial de equipo");
                                this.dialogFiltros.SetCancelable(true);
                                this.dialogFiltros.SetContentView(Resource.Layout.HistoricoEquipoConFecha);
                                var chkFiltrarFechas = (CheckBox)this.dialogFiltros.FindViewById(Resource.Id.chkFiltrarHojaVidaConFecha);

                                chkFiltrarFechas.Checked = false;
                                // The handler is called directly with null sender and arguments,
                                // so it has to work without them; the box is unchecked first so
                                // the handler sees that state.
                                this.ChkFiltrarFechas_CheckedChange(null, null);

                                var lblFechaDesde = (TextView)this.dialogFiltros.FindViewById(Resource.Id.lblFechaDesdeHV);
                                lblFechaDesde.Text = RevisionEquipos.dFechaDesdeActual.ToShortDateString2();
                                var btnFechaDesde = (FlatButton)this.dialogFiltros.FindViewById(Resource.Id.btnFechaDesdeHV);
                                btnFechaDesde.Theme = FlatUI.FlatUI.GetTheme(Global.Theme);

                                var lblFechaHasta = (TextView)this.dialogFiltros.FindViewById(Resource.Id.lblFechaHastaHV);
                                lblFechaHasta.Text = RevisionEquipos.dFechaHastaActual.ToShortDateString2();
                                var btnFechaHasta = (FlatButton)this.dialogFiltros.FindViewById(Resource.Id.btnFechaHastaHV);
                                btnFechaHasta.Theme = FlatUI.FlatUI.GetTheme(Global.Theme);

                                btnFechaDesde.Click += (object sender, EventArgs e) =>
                                {
                                    // tipoFecha and the Tipo passed to the picker (1 from, 2 to)
                                    // match what the date-selected event below uses to pick which
                                    // static date to update.
                                    tipoFecha = 1;
                                    UIHelper.SeleccionarFecha(lblFechaDesde, 1, "Seleccione fecha desde", false, this.dialogFiltros);
                                };

                                btnFechaHasta.Click += (object sender, EventArgs e) =>
                                {
                                    tipoFecha = 2;
                                    UIHelper.SeleccionarFecha(lblFechaHasta, 2, "Seleccione fecha hasta", false, this.dialogFiltros);
                                };

                                // Subscribes to a static UIHelper event. Tipo 1 updates the start
                                // date and any other value updates the end date, then the filter
                                // dialog is shown again if it still exists.
                                UIHelper.SelectFechaEvent += (object sender2, SelectFechaEventArgs e1) =>
                                {
                                    try
                                    {
                                        if (e1.Tipo == 1)
                                        {
                                            RevisionEquipos.dFechaDesdeActual = e1.Fecha;
                                        }
                                        else
                                        {
                                            RevisionEquipos.dFechaHastaActual = e1.Fecha;
                                        }
                                        //Restauro dialog
                                        if (this.dialogFiltros != null)
                                        {
                                            this.dialogFiltros.Show();
                                        }
                                    }
                                    catch (System.Exception ex)
                                    {
                                    }
                                };

                                var btnConfirmFilter = (FlatButton)this.dialogFiltros.FindViewById(Resource.Id.btnConfirmFilter);
                                btnConfirmFilter.Theme = FlatUI.FlatUI.GetTheme(Global.Theme);
                                btnConfirmFilter.Click += (object s1, EventArgs ev) =>
                                {
                                    try
                                    {
                                        Global.QuitarFijacionRotacion(this);
                                        // Confirming only clears the rotation lock and closes the
                                        // dialog; the chosen dates stay in the static fields.
                                        this.dialogFiltros.Dismiss();
                                    }
                                    catch (System.Exception ex)
                                    {
                                        Consola.MostrarError(ex.Message, ex.TargetSite.Name.ToString() + " en " + ex.Source.ToString());
                                    }
                                };

                                var btnTodosLosTrabajos = (FlatButton)this.dialogFiltros.FindViewById(Resource.Id.btnCurrentWeek);
                                btnTodosLosTrabajos.Theme = FlatUI.FlatUI.GetTheme(Global.Theme);
                                // Despite the button's id, this resets the range to the current
                                // month, rewrites both labels, checks all seven job-type boxes and
                                // unchecks the date filter.
                                btnTodosLosTrabajos.Click += (object s1, EventArgs ev) =>
                                {
                                    try
                                    {
                                        RevisionEquipos.dFechaDesdeActual = new DateTime(DateTime.Now.Year, DateTime.Now.Month, 1);
                                        RevisionEquipos.dFechaHastaActual = new DateTime(DateTime.Now.Year, DateTime.Now.Month, DateTime.DaysInMonth(DateTime.Now.Year, DateTime.Now.Month));
                                        lblFechaDesde = (TextView)this.dialogFiltros.FindViewById(Resource.Id.lblFechaDesdeHV);
                                        lblFechaDesde.Text = RevisionEquipos.dFechaDesdeActual.ToShortDateString2();
                                        lblFechaHasta = (TextView)this.dialogFiltros.FindViewById(Resource.Id.lblFechaHastaHV);
                                        lblFechaHasta.Text = RevisionEquipos.dFechaHastaActual.ToShortDateString2();

                                        var chkRevisiones = (CheckBox)this.dialogFiltros.FindViewById(Resource.Id.chkRevisiones);
                                        var chkCorrectivos = (CheckBox)this.dialogFiltros.FindViewById(Resource.Id.chkCorrectivos);
                                        var chkPeriodicas = (CheckBox)this.dialogFiltros.FindViewById(Resource.Id.chkPeriodicas);
                                        var chkOperacionInventario = (CheckBox)this.dialogFiltros.FindViewById(Resource.Id.chkOperacionInventario);
                                        var chkTrabajosTaller = (CheckBox)this.dialogFiltros.FindViewById(Resource.Id.chkTrabajosTaller);
                                        var chkTranspasoCliCentro = (CheckBox)this.dialogFiltros.FindViewById(Resource.Id.chkTranspasoCliCentro);
                                        var chkInstalacion = (CheckBox)this.dialogFiltros.FindViewById(Resource.Id.chkInstalaciones);

                                        chkRevisiones.Checked = true;
                                        chkCorrectivos.Checked = true;
                                        chkPeriodicas.Checked = true;
                                        chkOperacionInventario.Checked = true;
                                        chkTranspasoCliCentro.Checked = true;
                                        chkTrabajosTaller.Checked = true;
                                        chkInstalacion.Checked = true;

                                        // chkFiltrarFechas comes from the enclosing click handler,
                                        // so this null check matches the one used before its
                                        // CheckedChange handler is attached.
                                        if (chkFiltrarFechas != null)
                                        {
                                            chkFiltrarFechas.Checked = false;
                                        }
                                    }
                                    catch (System.Exception ex)
                                    {
                                        Consola.MostrarError(ex.Message, ex.TargetSite.Name.ToString() + " en " + ex.Source.ToString());
                                    }
                                };

                                if (chkFiltrarFechas != null)
                                {
                                    chkFiltrarFechas.CheckedChange -= this.ChkFiltrarFechas_CheckedChange;
                                    chkFiltrarFechas.CheckedChange += this.ChkFiltrarFechas_CheckedChange;
                                }

                                var btnMostrarResultados = (FlatButton)this.dialogFiltros.FindViewById(Resource.Id.ButtonAddTask);
                                btnMostrarResultados.Theme = FlatUI.FlatUI.GetTheme(Global.Theme);
                                btnMostrarResultados.Click += (object s, EventArgs dess) =>
                                {
                                    try
                                    {
                                        // The seven type boxes are read again at click time, so
                                        // the report uses whatever the user left checked.
                                        var chkRevisiones = (CheckBox)this.dialogFiltros.FindViewById(Resource.Id.chkRevisiones);
                                        var chkCorrectivos = (CheckBox)this.dialogFiltros.FindViewById(Resource.Id.chkCorrectivos);
                                        var chkPeriodicas = (CheckBox)this.dialogFiltros.FindViewById(Resource.Id.chkPeriodicas);
                                        var chkOperacionInventario = (CheckBox)this.dialogFiltros.FindViewById(Resource.Id.chkOperacionInventario);
                                        var chkTrabajosTaller = (CheckBox)this.dialogFiltros.FindViewById(Resource.Id.chkTrabajosTaller);
                                        var chkInstalacion = (CheckBox)this.dialogFiltros.FindViewById(Resource.Id.chkInstalaciones);
                                        var chkTranspasoCli = (CheckBox)this.dialogFiltros.FindViewById(Resource.Id.chkTranspasoCliCentro);

                                        bool mostrar_revisiones = chkRevisiones.Checked;
                                        bool mostrar_correctivos = chkCorrectivos.Checked;
                                        bool mostrar_periodicas = chkPeriodicas.Checked;
                                        bool mostrar_operacion_invetario = chkOperacionInventario.Checked;
                                        bool mostrar_trabajos_taller = chkTrabajosTaller.Checked;
                                        bool mostrar_instalaciones = chkInstalacion.Checked;
                                        bool mostrar_transpasos_clienteCentro = chkTranspasoCli.Checked;

                                        // The extras set on this intent repeat the equipment,
                                        // internal tracking id, date strings and type flags that
                                        // are passed to GetHojaVida below.
                                        var printer = new Intent(this.BaseContext, new VerPdf().Class);

                                        printer.PutExtra("IdEquipo", RevisionEquipos.oEquipamientoSelected.IdObjeto);
                                        printer.PutExtra("idSeguimientoInterno", (int)RevisionEquipos.oEquipamientoSelected.GetValor("IdSeguimientoInterno"));

                                        string fecha_desde = "";
                                        string fecha_hasta = "";

                                        // Without date filtering, the literal string "NULL" is
                                        // used for both dates instead of formatted dates, both in
                                        // the intent and in the service call.
                                        if (this.historia_con_fecha)
                                        {
                                            printer.PutExtra("FechaDesde", RevisionEquipos.dFechaDesdeActual.ToShortDateString2());
                                            printer.PutExtra("FechaHasta", RevisionEquipos.dFechaHastaActual.ToShortDateString2());
                                            fecha_desde = RevisionEquipos.dFechaDesdeActual.ToShortDateString2();
                                            fecha_hasta = RevisionEquipos.dFechaHastaActual.ToShortDateString2();
                                        }
                                        else
                                        {
                                            printer.PutExtra("FechaDesde", "NULL");
                                            printer.PutExtra("FechaHasta", "NULL");
                                            fecha_desde = "NULL";
                                            fecha_hasta = "NULL";
                                        }

                                        printer.PutExtra("MostrarRevisiones", mostrar_revisiones);
                                        printer.PutExtra("MostrarCorrectivos", mostrar_correctivos);
                                        printer.PutExtra("MostrarPeriodicas", mostrar_periodicas);
                                        printer.PutExtra("MostrarOperaciones", mostrar_operacion_invetario);
                                        printer.PutExtra("MostrarInstalaciones", mostrar_instalaciones);
                                        printer.PutExtra("MostrarTrabajosTaller", mostrar_trabajos_taller);
                                        printer.PutExtra("MostrarTranspasosCentroCliente", mostrar_transpasos_clienteCentro);

                                        // These locals are captured: the background task writes
                                        // them and the UI continuation reads them, an order that
                                        // ContinueWith guarantees. A non-empty PDF64 is the
                                        // success signal.
                                        byte[] bytes = null;
                                        string PDF64 = "";
                                        string mensaje = "";

                                        UIHelper.CrearProgressBar("Telrator", "Generando. Por favor espere...", 0);

                                        // A fresh token is set just before the task, and the same
                                        // static token is passed both to StartNew and to
                                        // ContinueWith.
                                        this.IniciarTarea();

                                        System.Threading.Tasks.Task.Factory.StartNew(() =>
                                        {
                                            try
                                            {
                                                // If the service returns null,
                                                // Convert.ToBase64String throws and the message is
                                                // kept for the user; if it returns an empty array,
                                                // PDF64 stays "" and the generic message is shown
                                                // instead.
                                                bytes = Sincronizacion.SyncroServiceCliente.GetHojaVida(RevisionEquipos.oEquipamientoSelected.IdObjeto, (int)RevisionEquipos.oEquipamientoSelected.GetValor("IdSeguimientoInterno"), true,
                                                fecha_desde, fecha_hasta, mostrar_revisiones, mostrar_correctivos, mostrar_periodicas, mostrar_operacion_invetario, mostrar_transpasos_clienteCentro, mostrar_instalaciones, mostrar_trabajos_taller);

                                                PDF64 = Convert.ToBase64String(bytes);
                                            }
                                            catch (System.Exception ex)
                                            {
                                                mensaje = ex.Message;
                                            }
                                        }, RevisionEquipos.tokenTask).ContinueWith((task) => 
                                        {
                                            this.RunOnUiThread(() => 
                                            {
                                                try
                                                {
                                                    UIHelper.FinalizarProgressBar();

                                                    if (PDF64 != "")
                                                    {
                                                        // Java's createTempFile takes a prefix and a suffix,
                                                        // so the file name starts with "pdf" and ends with
                                                        // the second string; it goes in the default
                                                        // temporary directory.
                                                        Java.IO.File file_temp = Java.IO.File.CreateTempFile("pdf", "telrator");
                                                        Java.IO.FileOutputStream fos = new Java.IO.FileOutputStream(file_temp);
                                                        fos.Write(bytes); //Write byte array

                                                        // A file URI to the temporary copy is opened in the
                                                        // MuPDF viewer's DocumentActivity with ActionView.
                                                        global::Android.Net.Uri uri = global::Android.Net.Uri.FromFile(file_temp);

                                                        Intent browserIntent = new Intent(this, typeof(DocumentActivity));
                                                        browserIntent.SetAction(Intent.ActionView);
                                                        browserIntent.SetData(uri);
                                                        this.StartActivity(browserIntent);

                                                        Global.PerformanceMonitor.StopTrackingProcess();
                                                    }
                                                    else
                                                    {
                                                        // The exception message from the background call is
                                                        // preferred; only when there is none is the generic
                                                        // failure text shown.
                                                        if (mensaje != "")
                                                        {
                                                            Consola.MostrarMensaje(mensaje);
                                                        }
                                                        else
                                                        {
                                                            Consola.MostrarMensaje("No se pudo generar el informe");
                                                        }
                                                    }
                                                }
                                                catch(System.Exception ex)
                                                {
                                                    Consola.MostrarMensaje(ex.Message);
                                                }
                                            });
                                        }, RevisionEquipos.tokenTask);
                                    }
                                    catch (System.Exception ex)
                                    {
                                        Consola.MostrarError(ex.Message, ex.TargetSite.Name.ToString());
                                    }
                                };

                                this.dialogFiltros.Show();
                            }
                            else
                            {
                                Consola.MostrarMensaje("Esta funcion solo esta disponible con conexion a internet. Verifique el estado de su conexion y vuelva a intentarlo");
                            }
                        }
                        else
                        {
                            Consola.MostrarMensaje("Seleccione un equipo");
                        }
                    }
                    catch (System.Exception ex)
                    {
                        Consola.MostrarError(ex.Message, ex.TargetSite.Name.ToString() + " en " + ex.Source.ToString());
                    }
                };

                // Stored in a static field, so the configuration read here is shared with code
                // that runs outside this instance.
                RevisionEquipos.oConfig = this.oConfigNE.Get();

                // Hides the recovery search icon when the configuration has no workshop or a
                // non-normal mode is active, in addition to the job-permission check above;
                // nothing here shows it again.
                if(RevisionEquipos.oConfig.tieneTaller ==0 || this._bModoEquiposInstalacion || this._bModoEquiposCorrectivo)
                {
                    imgBuscarEquipoRecogida.Visibility = ViewStates.Gone;
                }

                // With an empty or missing extra the id is 0, and the lookup is done with "0".
                this.oZonaDetalleRevision = this.oZonaDetalleRevisionNE.GetByID(_IdZonaDetalle.ToString());

                // Overwrites the zone detail's scheduled date with the revision's date, converted
                // to UTC and formatted as a short date string.
                this.oZonaDetalleRevision.FechaPrevista = this.oRevisionPlanificada.FechaPrevista.ToUniversalTime().ToShortDateString2();

                this.oTipoEquipamientoSistema = this.oTipoEquipamientoNE.GetByID(this.oZonaDetalleRevision.IdObjTipoEquipamientoSistema.ToString(),true);
                this.oTipoEquipamientoHijo = this.oTipoEquipamientoNE.GetByID(this.oZonaDetalleRevision.IdObjTipoEquipamientoHijo.ToString(),true);

                // When the system type is inheritable it governs the screen; otherwise the child
                // type does. The choice decides whether mass review is offered just below.
                if(this.oTipoEquipamientoSistema.SistemaHeredable == 1)
                {
                    this.oTipoEquipamiento = this.oTipoEquipamientoSistema;
                }
                else
                {
                    this.oTipoEquipamiento = this.oTipoEquipamientoHijo;
                }

                if(this.oTipoEquipamiento.PermiteRevisarMasivo == 0)
                {
                    imgModoMasivo.Visibility = ViewStates.Gone;
                }

                var intIdCentro = this.oZonaDetalleRevision.IdObjCentro;
                var intIdPeriodicidad = this.oZonaDetalleRevision.IdObjPeriodicidad;
                var vStrFechaPrevista = this.oRevisionPlanificada.FechaPrevista.ToUniversalTime().ToShortDateString2();

                var dFecha = this.oRevisionPlanificada.FechaPrevista.ToUniversalTime();
                var IdTipoEquipamientoSistema = this.oZonaDetalleRevision.IdObjTipoEquipamientoSistema;
                var IdZona = this.oZonaDetalleRevision.IdObjZona;
                var IdTipoEquipamientoHijo = this.oZonaDetalleRevision.IdObjTipoEquipamientoHijo;

                // A zone id of 0 leaves oZona as it was, and the centre's description is then used
                // in the photo text.
                if (this.oZonaDetalleRevision.IdObjZona != 0)
                {
                    this.oZona = this.oZonaNE.GetByID(this.oZonaDetalleRevision.IdObjZona.ToString());
                }

                Entidades.GrupoEquipamiento oGrupoEquipamiento = null;

                if (this.intConjunto != 0)
                {
                    oGrupoEquipamiento = this.oGrupoEquipamientoNE.GetByID(this.intConjunto.ToString());
                }

                var oCentro = this.oCentroNE.GetByID(intIdCentro.ToString());
                var oPeriodicidad = this.oPeriodicidadNE.GetByID(intIdPeriodicidad.ToString());

                // Start of the default photo observation, made as code-place-type. Example: code
                // "R1", zone "Z" and type "T" give "R1-Z-T". Without a zone the centre's
                // description takes the place slot.
                string strOb = oCentro.Descripcion;
                if (this.oZona != null)
                {
                    strOb = this.oZona.Descripcion;
                }

                // The system type's description is used only when it is inheritable; otherwise the
                // child type's description is used, and if neither is available the field keeps
                // its previous value.
                if (this.oTipoEquipamientoSistema != null)
                {
                    if (this.oTipoEquipamientoSistema.SistemaHeredable == 1)
                    {
                        this._obsevacion_fotos_defecto = this.oRevisionPlanificada.Codigo + "-" + strOb + "-" + this.oTipoEquipamientoSistema.Descripcion;
                    }
                    else if (this.oTipoEquipamientoHijo != null)
                    {
                        this._obsevacion_fotos_defecto = this.oRevisionPlanificada.Codigo + "-" + strOb + "-" + this.oTipoEquipamientoHijo.Descripcion;
                    }
                }
                else if (this.oTipoEquipamientoHijo != null)
                {
                    this._obsevacion_fotos_defecto = this.oRevisionPlanificada.Codigo + "-" + strOb + "-" + this.oTipoEquipamientoHijo.Descripcion;
                }

                var imgLeerEquipoRecogida = (ImageView)this.FindViewById(Resource.Id.btnRecogidaSearchCodeBar);
                // The barcode icon for recovery is always hidden on this screen.
                imgLeerEquipoRecogida.Visibility = ViewStates.Gone;

                DataRow drRecogidaRevision = null;
                // Gathers the views and the values worked out above into one Controles object,
                // whose handlers are attached next and to which the forwarding methods below
                // delegate.
                this.oControles = new Controles { this_ = this, imgAgregarEquipos = imgAgregarEquipos, imgBuscarEquipo = imgBuscarEquipo, imgAplicarValorAtributo = imgAplicarValorAtributo, codigo_revision = codigo_revision, btnListarObservaciones = btnListarObservaciones, IdTipoEquipamientoSistema = IdTipoEquipamientoSistema, dFecha = dFecha, oCentro = oCentro, oPeriodicidad = oPeriodicidad, oGrupoEquipamiento = oGrupoEquipamiento, IdTipoEquipamientoHijo = IdTipoEquipamientoHijo, imgLeerEquipoRecogida = imgLeerEquipoRecogida, drRecogidaRevision = drRecogidaRevision, intEquipoBuscar = intEquipoBuscar };
                imgAgregarEquipos.Click += this.oControles.imgAgregarEquipos_Click;
                imgModoMasivo.Click += this.oControles.RevisarTodosClick;
                btnListarObservaciones.Click += this.oControles.ListarObservacionesClick;

                this.configureActionBar();

                Negocio.Global.StopClock("Inicia cargar equipos en listado", true);

                // The list is loaded on a new thread so OnCreate can return. AsyncContext.Run
                // gives that thread its own single-threaded context, so code after the await also
                // runs there; the adapter and the list are then set up, and Refrescar sends the
                // redraw to the UI thread.
                this.CrearProgressBar("Cargando revision", "Cargando equipos de revision, por favor espere");
                new System.Threading.Thread(new ThreadStart(() =>
                {
                        AsyncContext.Run(async () => {
                            // RefreshGrid is handed to the loader as its callback, together with
                            // the revision id, group id, centre, zone and revision code worked out
                            // above.
                            dataProviderEquipos = new DataProviderRevisionEquipos(this, this.oRevisionPlanificada.IdObjeto, 0, this.intConjunto, this.RefreshGrid, oCentro.IdObjeto, oZonaDetalleRevision.IdObjZona, this.oRevisionPlanificada.Codigo);
                            await dataProviderEquipos.StartLoadEquipos();

                            this.CargarDataProviderRevision();
                            this.Refrescar();
                        });
                })).Start();
            }
            catch(System.Exception ex)
            {
                // The recovery below runs only when GestorArchivos has no technician id; with an
                // id, the exception is only registered.
                try
                {
                    if (string.IsNullOrEmpty(GestorArchivos.IdTecnico))
                    {
                        this.FinalizarProgressBar();
                        Consola.WriteLine("Se detecto un cierre forzado de la app desde el SO por el error: " + ex.Message);
                        Consola.WriteLine("El detalle del error es el siguiente: " + ex.ToString());
                        Log.RegisterException(ex);
                        // This is the only await, so Android regards OnCreate as finished from
                        // here on and the rest continues later on the UI thread.
                        var bRestauracionManual = await Global.RecargarRepositorioGeneral();
                        if (bRestauracionManual)
                        {
                            // The revision and zone detail are read again from the intent and the
                            // revision's data source is checked before creation is run again.
                            var vIdRevision = this.Intent.GetStringExtra("CodigoRevision");
                            var idZonaDetalle = this.Intent.GetStringExtra("IdZonaDetalle");
                            var oRevision = this.oRevisionPlanificadaTecnicoNE.GetByCodigo(vIdRevision, true);
                            var oZDR = this.oZonaDetalleRevisionNE.GetByID(idZonaDetalle);
                            DataProvider.VerificarDataSourceRevision(oRevision, oZDR.IdObjZona);

                            this.bRestaura = true;
                            this.bRestaurada = true;
                            // Writing 1 into the intent makes the next read of the "restaurada"
                            // extra mark the screen as restored.
                            this.Intent.PutExtra("restaurada", 1);
                            Global.PreguntarSalirApp(this, "Se están detectando falta de recursos disponibles en el dispositivo y TELRATOR puede experimentar problemas al restaurarse desde segundo plano. Por favor cierre otras aplicaciones. Se intentara reiniciar TELRATOR para evitar comportamiento no deseado. " +
                                "Si después de unos segundos no se reinicia, ábrala manualmente. ¿Desea salir?");

                            // Runs the two-argument OnCreate with null arguments, after the exit
                            // question has been shown to the user.
                            this.OnCreate(null, null);
                        }
                        else
                        {
                            try
                            {
                                // When the repository could not be reloaded, a forced full
                                // collection is attempted, ignoring any failure, before every
                                // activity of this task is finished and the process is killed.
                                GC.Collect(GC.MaxGeneration, GCCollectionMode.Forced);
                                GC.GetTotalMemory(true);
                            }
                            catch (System.Exception ex2)
                            {

                            }
                            AndroidX.Core.App.ActivityCompat.FinishAffinity(this);
                            Android.OS.Process.KillProcess(Android.OS.Process.MyPid());
                        }
                    }
                    else
                    {
                        Log.RegisterException(ex);
                    }
                }
                catch (System.Exception ex3)
                {
                }
            }
        }

        /// <summary>The search icon: the search of the screen's controls.</summary>
        private void clickBuscarEquipo()
        {
            // Passes this activity as sender with empty arguments, just as a real click would.
            this.oControles.BuscarEquipoClick(this, EventArgs.Empty);
        }

        /// <summary>The apply-value icon: the attribute value applied to all the equipment.</summary>
        private void clickAplicarAtributo()
        {
            this.oControles.AplicarValorAtributoClick(this, EventArgs.Empty);
        }

        /// <summary>The equipment list of the zone: its adapter, then the list on the UI thread.</summary>
        private void CargarDataProviderRevision()
        {
            // Needs oControles, so it runs only after OnCreate has built it; it is called from the
            // loading thread.
            this.oControles.CargarAdapter();
        }

        /// <summary>
        /// Asks the adapter to redraw the list, from whatever thread calls it.
        /// </summary>
        private void Refrescar()
        {
            // NotifyDataSetChanged must run on the UI thread, so it is posted there; the
            // null-conditional skips it while no adapter exists yet.
            this.RunOnUiThread(() => this.oAdapter?.NotifyDataSetChanged());
        }

        /// <summary>Called by the equipment loader when the revision's data changed.</summary>
        private void RefreshGrid()
        {
            // Triggered through the loader's callback and simply forwards to ActualizarLista.
            this.ActualizarLista();
        }

        /// <summary>Starts a new background task of this screen: tokenTask is its cancellation.</summary>
        private void IniciarTarea()
        {
            // Replaces the static token each time a task starts, so work started afterwards uses
            // the newest one.
            RevisionEquipos.tokenTask = new System.Threading.CancellationTokenSource().Token;
        }

        /// <summary>The action bar shows the revision code and the centre.</summary>
        private void configureActionBar()
        {
            // Needs both the revision and its Centro to be loaded, which OnCreate does before
            // calling this.
            this.ActionBar.Title = this.oRevisionPlanificada.Codigo + " - " + this.oRevisionPlanificada.Centro.Descripcion;
        }

        /// <summary>True when the device has a camera app that takes pictures.</summary>
        private bool IsThereAnAppToTakePictures()
        {
            // Asks the package manager which activities can handle an image-capture intent,
            // counting only those that accept the default category.
            Intent intent = new Intent(Android.Provider.MediaStore.ActionImageCapture);
            return this.PackageManager.QueryIntentActivities(intent, Android.Content.PM.PackageInfoFlags.MatchDefaultOnly).Count > 0;
        }

        /// <summary>The pictures folder of the app (Pictures/Telrator), made when missing.</summary>
        private void CreateDirectoryForPictures()
        {
            // The folder is kept in a static field; Mkdirs also creates missing parent folders,
            // and it is called only when the folder does not exist yet.
            RevisionEquipos._dir = new Java.IO.File(Android.OS.Environment.GetExternalStoragePublicDirectory(Android.OS.Environment.DirectoryPictures), "Telrator");
            if (!RevisionEquipos._dir.Exists())
            {
                RevisionEquipos._dir.Mkdirs();
            }
        }
    }
}
