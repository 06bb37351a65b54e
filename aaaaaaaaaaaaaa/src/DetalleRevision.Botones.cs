/*
 * Click handlers for the revision detail screen. Each one checks its preconditions, such as a live
 * connection, edit mode, a permission, or a started work record when the revision carries an order
 * number. It then either launches another activity with Intent extras, opens a dialog, or runs a
 * sync or download in the background. They share activity state: oRevision supplies codes, dates
 * and ids, codigo_revision links child screens to the document, oAdapter gives edit mode and the
 * download logic, and tokenTask is handed to every background task. Long operations follow one
 * order: wait for any running sync, call IniciarTarea, lock rotation, show progress, do the work
 * off the UI thread, then on the UI thread end the sync task, close the progress bar and release
 * rotation. Each handler body sits in try/catch, but delegates attached to dialog buttons run
 * later, outside those blocks.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using Entidades;
using Negocio;
using Datos;

namespace aaaaaaaaaaaaaa
{
    public partial class DetalleRevision : Activity, IDisposable
    {
        /// <summary>
        /// Opens the web viewer on the URL returned by GetUrlprivoLor for "ven_presupuesto_cab",
        /// built from the revision's client object id and centre id. bUsandoVisor guards against a
        /// second viewer: while it is true the tap does nothing at all. This method only ever sets
        /// it to true, so something else has to set it back to false before another tap can open
        /// the viewer.
        /// </summary>
        void btnNuevoPresupuesto_Click(object sender, EventArgs e)
        {
            try
            {
                if (!bUsandoVisor)
                {
                    if (!DataProvider.Desconectado)
                    {
                        bUsandoVisor = true;
                        string url = Sincronizacion.SyncroServiceCliente.GetUrlprivoLor("", "", "ven_presupuesto_cab", 0, oRevision.Centro.IdObjCliente, oRevision.IdObjCentro.ToString());

                        Intent intent = new Intent(this, typeof(VisorWeb));
                        intent.PutExtra("url", url);
                        intent.PutExtra("borrar_cache", false);
                        intent.PutExtra("titulo", "TELRATOR - Nuevo presupuesto");
                        intent.AddFlags(ActivityFlags.NewTask);

                        // Request code 5000 tags this launch, so the activity can tell its result
                        // apart from those of the other screens started here.
                        StartActivityForResult(intent, 5000);
                    }
                    else
                    {
                        // When DataProvider.Desconectado is set, no URL is built and no viewer is
                        // opened; the user only sees a message that the function needs an internet
                        // connection.
                        Consola.MostrarMensaje("Esta funcion solo esta disponible con conexion a internet");
                    }
                }
            }
            catch (Exception ex)
            {
                Consola.WriteLine(ex.Message);
            }
        }

        /// <summary>
        /// Opens the anomalies screen for this revision. The first check is a guard shared by
        /// several handlers. When OrdenSAP is neither null, empty nor "0", the action is refused
        /// unless VerificarTrabajando confirms that work on oRevision.Codigo has been started in
        /// activity tracking. A revision without an order number skips the check entirely.
        /// </summary>
        void btnAnomalias_Click(object sender, EventArgs e)
        {
            try
            {
                if (!string.IsNullOrEmpty(oRevision.OrdenSAP) && oRevision.OrdenSAP != "0" && !NAVISION_MasterMind_PlanificacionNE.VerificarTrabajando(oRevision.Codigo))
                {
                    Consola.MostrarMensaje("La operacion seleccionada no se puede realizar hasta que se registre el inicio del trabajo actual en el seguimiento de actividad");

                    return;
                }

                // Marks the technician as working on codigo_revision before leaving for the child
                // screen, so the activity record is written even if the user backs out of that
                // screen at once.
                ControlActividad.RegistrarTrabajandoAutomatico(this, codigo_revision);

                Intent intent = new Intent(this.BaseContext, typeof(DetalleAnomaliasRevision));
                intent.PutExtra("IdRevision", oRevision.IdObjeto);
                // With ClearTop, an existing DetalleAnomaliasRevision in the task is brought
                // forward and any activities above it are closed, instead of stacking a second
                // copy.
                intent.AddFlags(ActivityFlags.ClearWhenTaskReset);
                intent.AddFlags(ActivityFlags.NewTask);
                intent.AddFlags(ActivityFlags.ClearTop);

                // Request code 1000 identifies the anomalies screen when it returns.
                StartActivityForResult(intent, 1000);

                // OverridePendingTransition(0, 0) turns off the switch animation. Any exception
                // from it is dropped, so the launch that has already happened is not reported as
                // an error by the outer catch.
                try { OverridePendingTransition(0, 0); } catch (Exception ex) { };
            }
            catch (Exception ex)
            {
                Consola.MostrarMensaje(ex.Message, "Telrator");
            }
        }

        /// <summary>
        /// Offers two ways to add a zone, through a small dialog. The checks run in order: the
        /// adapter must be editable, the technician must be allowed to edit equipment, the
        /// order-number guard must pass, and the device must be online. When oAdapter.Editable is
        /// false the tap does nothing and shows no message.
        /// </summary>
        void btnAgregarZona_Click(object sender, EventArgs e)
        {
            try
            {
                if (oAdapter.Editable)
                {
                    if (TecnicoNE.SePermiteEdicionEquipos())
                    {
                        if (!string.IsNullOrEmpty(oRevision.OrdenSAP) && oRevision.OrdenSAP != "0" && !NAVISION_MasterMind_PlanificacionNE.VerificarTrabajando(oRevision.Codigo))
                        {
                            Consola.MostrarMensaje("La operacion seleccionada no se puede realizar hasta que se registre el inicio del trabajo actual en el seguimiento de actividad");

                            return;
                        }
                        // The connection is re-established before Desconectado is read, so the
                        // online check below follows that attempt and not an older state.
                        DataProvider.ResstablecerConexion(true);
                        if (!DataProvider.Desconectado)
                        {
                            ControlActividad.RegistrarTrabajandoAutomatico(this, codigo_revision);

                            TelratorDialog dialogAgregarZona = new TelratorDialog(this);

                            dialogAgregarZona.SetTitle("Nueva zona");
                            dialogAgregarZona.SetCancelable(true);
                            // The agregarzona layout supplies the btnGuardar and btnUnPeriodo
                            // buttons wired below; the albaran handler further down reuses the
                            // same layout.
                            dialogAgregarZona.SetContentView(Resource.Layout.agregarzona);

                            FlatUI.FlatButton boton_guardar = (FlatUI.FlatButton)dialogAgregarZona.FindViewById(Resource.Id.btnGuardar);
                            boton_guardar.Theme = FlatUI.FlatUI.GetTheme(Global.Theme);
                            // The first option opens the application list for this revision, with
                            // request code 1500.
                            boton_guardar.Click += delegate
                            {
                                Intent intent = new Intent(this, typeof(ListadoAplicaciones));
                                intent.PutExtra("codigo_revision", codigo_revision);
                                intent.AddFlags(ActivityFlags.NewTask);
                                StartActivityForResult(intent, 1500);
                                // The dialog reference is kept in dialogNuevaZona before being
                                // dismissed, so it stays reachable from the activity after this
                                // delegate returns.
                                dialogNuevaZona = dialogAgregarZona;
                                dialogAgregarZona.Dismiss();
                            };

                            FlatUI.FlatButton boton_un_periodo = (FlatUI.FlatButton)dialogAgregarZona.FindViewById(Resource.Id.btnUnPeriodo);
                            boton_un_periodo.Theme = FlatUI.FlatUI.GetTheme(Global.Theme);
                            boton_un_periodo.Click += delegate
                            {
                                // The second option opens the period list with edicioncompleta
                                // "1", with request code 1600. It also stores the dialog before
                                // dismissing it.
                                Intent intent = new Intent(this, typeof(ListadoPeriodosAgregarZona));
                                intent.PutExtra("codigo_revision", codigo_revision);
                                intent.PutExtra("edicioncompleta", "1");
                                intent.AddFlags(ActivityFlags.NewTask);
                                StartActivityForResult(intent, 1600);
                                dialogNuevaZona = dialogAgregarZona;
                                dialogAgregarZona.Dismiss();
                            };

                            dialogAgregarZona.Show();
                        }
                        else
                        {
                            Consola.MostrarMensaje("Se requiere conexion a internet para poder agregar una zona nueva", "Telrator");
                        }
                    }
                    else
                    {
                        // Reached when the technician lacks the equipment-editing permission; the
                        // order and connection checks are then not evaluated at all.
                        Consola.MostrarMensaje("No se encuentra activado el acceso a esta función para el usuario actual", "Telrator");
                    }
                }
            }
            catch (Exception ex)
            {
            }
        }

        /// <summary>
        /// Opens the list of earlier revisions for the same centre and periodicity, only in edit
        /// mode.
        /// </summary>
        void btnRevisionesAnteriores_Click(object sender, EventArgs e)
        {
            try
            {
                if (oAdapter.Editable)
                {
                    Intent intent = new Intent();

                    List<string> listlancolum = new List<string>();

                    intent = new Intent(this.BaseContext, typeof(ListadoRevisionesAnteriores));

                    // These names go to the listing screen as the "Columnas" string array list, in
                    // the order they are added.
                    listlancolum.Add("Codigo");
                    listlancolum.Add("Centro");
                    listlancolum.Add("Periodicidad");
                    listlancolum.Add("FechaPrevista");
                    intent.PutStringArrayListExtra("Columnas", listlancolum);
                    intent.PutExtra("IdTipoListado", 3);
                    intent.PutExtra("IdRevision", oRevision.IdObjeto);
                    intent.PutExtra("IdZonaDetalle", oRevision.IdObjeto.ToString());
                    // Filtro joins centre id, planned date and periodicity id with dots. For
                    // centre 12 and periodicity 4 it gives "12.<date text>.4". The date text is
                    // FechaPrevista.ToString(), so its format follows the current culture.
                    intent.PutExtra("Filtro", oRevision.IdObjCentro.ToString() + "." + oRevision.FechaPrevista.ToString() + "." + oRevision.IdObjPeriodicidad.ToString());
                    intent.PutExtra("Orden", "personal");
                    intent.PutExtra("Titulo", "Revisiones Anteriores");

                    // Started with StartActivity rather than StartActivityForResult, so no result
                    // comes back from this screen.
                    this.StartActivity(intent);

                    try { OverridePendingTransition(0, 0); } catch (Exception ex) { };
                }
            }
            catch (Exception ex)
            {
            }
        }

        /// <summary>
        /// After the user confirms, downloads every zone of this revision that has no local data
        /// yet, and reports one of three outcomes: downloaded, already complete, or failed.
        /// </summary>
        void btnDescargarRevision_Click(object sender, EventArgs e)
        {
            try
            {
                // A connection attempt is made before Desconectado is read, so the confirmation
                // dialog only opens when that attempt leaves the device online.
                Sincronizacion.SyncroServiceCliente.Conectar(false, 6000, true);
                if (!DataProvider.Desconectado)
                {
                    ControlActividad.RegistrarTrabajandoAutomatico(this, codigo_revision);

                    Android.App.Dialog dialogConfirmacion = new TelratorDialog(this);

                    dialogConfirmacion.SetTitle("Telrator");
                    dialogConfirmacion.SetCancelable(true);
                    dialogConfirmacion.SetContentView(Resource.Layout.confirmacion);

                    TextView txtMensajeConfirmacion = (TextView)dialogConfirmacion.FindViewById(Resource.Id.txtMensajeConfirmacion);
                    txtMensajeConfirmacion.Text = "¿Seguro quiere descargar la revision completa?";

                    Button btnSi = (Button)dialogConfirmacion.FindViewById(Resource.Id.btnSi);
                    btnSi.Click += async delegate
                    {
                        // Loads the detail rows matching this revision code, the planned date
                        // (converted to UTC and formatted with ToShortDateString2) and the centre,
                        // ordered by IdObjZona. Single quotes in the code are doubled so the value
                        // stays inside its quoted literal, and a null code becomes an empty
                        // string. If no rows match, tapping Yes does nothing and the dialog stays
                        // open.
                        List<ZonaDetalleRevision> oListDetalle = oZonaDetalleRevisionNE.GetAll("CodigoRevision='" + (oRevision.Codigo ?? "").Replace("'", "''") + "' AND FechaPrevista='" + oRevision.FechaPrevista.ToUniversalTime().ToShortDateString2() + "' AND IdObjCentro=" + oRevision.Centro.IdObjeto.ToString(), "IdObjZona ASC");

                        if (oListDetalle.Count > 0)
                        {
                            // A new GUID token is stored in DataProvider.CurrentToken and also
                            // passed to DescargarRevisionMultiple, tying this download to one
                            // token value.
                            var token = System.Guid.NewGuid().ToString();
                            DataProvider.CurrentToken = token;

                            // These locals are written by the worker and read by the UI
                            // continuation. A non-empty mensaje_error means the worker threw.
                            // descargado true means zones were fetched. correcto false with no
                            // error means the download call reported failure.
                            bool descargado = false;
                            bool correcto = true;
                            string mensaje_error = "";
                            bool bSeDescargaRevision = false;

                            // Any running sync is awaited first; only then is this task marked
                            // started and rotation locked, so two sync jobs never overlap.
                            await Global.EsperarTareaSincronizacion();
                            IniciarTarea();
                            Global.FijarRotacion(this);

                            // The dialog is closed before the progress bar appears, so the two are
                            // never shown together.
                            dialogConfirmacion.Dismiss();
                            CrearProgressBar("Telrator", "Descargando revision completa, por favor espere");
                            // The work runs on a pool thread under tokenTask. Because the worker
                            // catches its own exceptions, the continuation still sees a finished
                            // task and reads the outcome from the captured flags.
                            await System.Threading.Tasks.Task.Factory.StartNew(() =>
                            {
                                try
                                {
                                    // The GPS timer is paused for the length of the download. It
                                    // is switched back on after the download, also when it
                                    // throws.
                                    SincroTimerGPS.Activado = false;

                                    //Creamos la lista con ficheros .dat
                                    List<int> listZonas = new List<int>();
                                    List<int> listPeriodicidad = new List<int>();

                                    int centro = 0;

                                    // Each row is checked against local data with ExisteRevision,
                                    // and only rows with nothing stored are queued. A zone id is
                                    // added at most once, and its periodicity goes to the same
                                    // index, keeping both lists aligned. Example: rows (zone 3,
                                    // per 1), (zone 3, per 2) and (zone 5, per 1), all missing,
                                    // give listZonas [3,5] and listPeriodicidad [1,1].
                                    foreach (ZonaDetalleRevision item in oListDetalle)
                                    {
                                        // The row's date is rewritten to the same UTC short-date
                                        // string used in the filter, so ExisteRevision parses it
                                        // back with ToDateTime in one consistent format.
                                        item.FechaPrevista = oRevision.FechaPrevista.ToUniversalTime().ToShortDateString2();
                                        //Si no existe el .dat, se añade a la lista de descarga
                                        if (!oRevisionNE.ExisteRevision(item.IdObjCentro, item.FechaPrevista.ToDateTime(), item.IdObjPeriodicidad, item.IdObjZona, oRevision.Codigo))
                                        {
                                            int zona = item.IdObjZona;
                                            string fecha = oRevision.FechaPrevista.ToUniversalTime().ToShortDateString2();
                                            int per = item.IdObjPeriodicidad;
                                            // centro ends up holding the centre of the last
                                            // missing row; it stays 0 when no zone is missing.
                                            centro = item.IdObjCentro;

                                            if (!listZonas.Contains(item.IdObjZona))
                                            {
                                                listZonas.Add(item.IdObjZona);
                                                listPeriodicidad.Add(per);
                                            }
                                        }
                                    }

                                    // The general sync timer is switched off before the download
                                    // begins.
                                    SincroTimer.Activado = false;

                                    string fecha_sincro = oRevision.FechaPrevista.ToUniversalTime().ToShortDateString2();
                                    // DescargarRevisionMultiple is called even when listZonas is
                                    // empty. bSeDescargaRevision is passed by ref, so the call can
                                    // set it.
                                    correcto = oAdapter.DescargarRevisionMultiple(listZonas, fecha_sincro, centro, listPeriodicidad, oRevision.Codigo, ref bSeDescargaRevision, token);
                                    // With nothing to download, the outcome is forced to "already
                                    // complete" (correcto true, descargado false), whatever the
                                    // call returned. Otherwise descargado simply mirrors correcto.
                                    if (listZonas.Count == 0)
                                    {
                                        correcto = true;
                                        descargado = false;
                                    }
                                    else
                                    {
                                        descargado = correcto;
                                    }

                                    SincroTimerGPS.Activado = true;
                                }
                                catch (Exception ex)
                                {
                                    // Only the message is kept; its being non-empty is what routes
                                    // the UI to the error text below.
                                    mensaje_error = ex.Message;
                                    SincroTimerGPS.Activado = true;
                                }
                            }, tokenTask).ContinueWith((task) =>
                            {
                                // UI work has to run on the main thread. The sync task and the
                                // progress bar are closed before any message is shown.
                                RunOnUiThread(() =>
                                {
                                    Global.FinalizarTareaSincronizacion();
                                    FinalizarProgressBar();

                                    try
                                    {
                                        // An empty mensaje_error means no exception. The adapter
                                        // and list are then refreshed, and the message is chosen:
                                        // descargado gives "completed", correcto alone gives
                                        // "already fully downloaded", and anything else asks the
                                        // user to retry.
                                        if (mensaje_error == "")
                                        {
                                            oAdapter.NotifyDataSetChanged();
                                            lstDetalleRevision.RefreshDrawableState();
                                            lstDetalleRevision.Invalidate();

                                            if (descargado)
                                            {
                                                Consola.MostrarMensaje("La descarga de la revision se ha completado", "Telrator");
                                                
                                            }
                                            else if (correcto)
                                                Consola.MostrarMensaje("La revision ya se encuentra completamente descargada", "Telrator");
                                            else
                                                Consola.MostrarMensaje("Ocurrio un error al descargar la revision. Intentelo nuevamente", "Telrator");
                                        }
                                        else
                                        {
                                            // Shown when the worker threw; the exception message
                                            // is appended to the generic error text.
                                            Consola.MostrarMensaje("Ocurrio un error al descargar la revision: " + mensaje_error, "Telrator");
                                        }
                                    }
                                    catch (Exception ex)
                                    {
                                        Consola.WriteLine(ex.ToString());
                                    }
                                    finally
                                    {
                                        // Rotation is released in finally, so the screen is
                                        // unlocked even if refreshing the list or showing a
                                        // message throws.
                                        Global.QuitarFijacionRotacion(this);
                                    }
                                });
                            }, tokenTask);
                        }
                    };

                    Button btnNo = (Button)dialogConfirmacion.FindViewById(Resource.Id.btnNo);
                    btnNo.Click += delegate
                    {
                        // No only closes the dialog; activity tracking was already updated when
                        // the dialog opened.
                        dialogConfirmacion.Dismiss();
                    };

                    dialogConfirmacion.Show();
                }
                else
                {
                    Consola.MostrarMensaje("No se puede realizar la operacion porque el dispositivo no se encuentra conectado a internet", "Telrator");
                }
            }
            catch (Exception ex)
            {
            }
        }

        /// <summary>
        /// Leaves the screen with Result.Ok. An automatic stop is recorded only when neither the
        /// equipment-installation mode nor the corrective-equipment mode is on.
        /// </summary>
        void btnVolver_Click(object sender, EventArgs e)
        {
            try
            {
                if (!_bModoEquiposInstalacion && !_bModoEquiposCorrectivo)
                {
                    ControlActividad.RegistrarParadaAutomatico(this);
                }

                // SetearParametrosActualizarLista runs before the result is built, so whatever it
                // prepares is in place when the previous screen resumes.
                SetearParametrosActualizarLista();

                Intent resultIntent = new Intent();
                // Intent here is the activity's own starting intent. Its "restaurada" int, or 0
                // when absent, is passed back as "restaurar".
                resultIntent.PutExtra("restaurar", Intent.GetIntExtra("restaurada", 0));
                SetResult(Result.Ok, resultIntent);

                // The adapter is cleared and the activity disposed before Finish. A null adapter
                // is skipped instead of throwing.
                if (oAdapter != null)
                {
                    oAdapter.Clear();
                }

                Dispose();
                Finish();
            }
            catch (Exception ex)
            {

            }
        }

        /// <summary>
        /// Records work on codigo_revision first, then hands the revision's Centro to the shared
        /// observation editor.
        /// </summary>
        void btnObservacionCentro_Click(object sender, EventArgs e)
        {
            try
            {
                ControlActividad.RegistrarTrabajandoAutomatico(this, codigo_revision);
                Global.EditarObservacionCentro(this, oRevision.Centro);
            }
            catch (Exception ex)
            {
            }
        }

        /// <summary>
        /// Passes the planned start and end dates to the shared date editor. Since objeto_completo
        /// is passed by ref, the editor may assign it a different object; oRevision itself is never
        /// reassigned here.
        /// </summary>
        void btnEditarFecha_Click(object sender, EventArgs e)
        {
            try
            {
                DateTime inicio_planificado = oRevision.FechaPlanificada;
                DateTime fin_planificado = oRevision.FechaPlanificadaFin;

                object objeto_completo = oRevision;

                bool bEditadaFecha = Global.EditarFechaInicioFechaFin(this, inicio_planificado, fin_planificado, ref objeto_completo);
            }
            catch (Exception ex)
            {
                Consola.WriteLine(ex.Message);
            }
        }

        /// <summary>
        /// Equipment search is allowed only when every zone in oListZonasFinal already has local
        /// data. One missing zone is enough to block it and show the download-first message. An
        /// empty zone list lets the search run.
        /// </summary>
        void btnBuscarEquipo_Click(object sender, EventArgs e)
        {
            try
            {
                // Connects before the checks, using different arguments from the other handlers.
                Sincronizacion.SyncroServiceCliente.Conectar(true, 3000, true);

                bool bDescargar = false;

                foreach (Zona oZonaDetalle in oListZonasFinal)
                {
                    // The Ds value is cleared before each existence check, so no zone's check
                    // starts with whatever the previous check left there.
                    GestorArchivos.ArchivoDatRevision.Ds = null;
                    if (!oRevisionNE.ExisteRevision(oZonaDetalle.IdObjCentro, oRevision.FechaPrevista, oRevision.Periodicidad.IdObjeto, oZonaDetalle.IdObjeto, oRevision.Codigo))
                    { 
                      bDescargar = true;  
                    }
                }

                if (!bDescargar)
                    BuscarEquipoGeneral();
                else
                {
                    Consola.MostrarMensaje("Para poder buscar un equipo es necesario primero descargar toda la revision");
                }

            }
            catch (Exception ex)
            {
                Consola.MostrarMensaje(ex.Message, "Telrator");
            }
        }

        /// <summary>
        /// Opens the expenses screen linked to this revision, after the same order-number guard as
        /// the anomalies handler.
        /// </summary>
        void btnGastos_Click(object sender, EventArgs e)
        {
            try
            {
                if (!string.IsNullOrEmpty(oRevision.OrdenSAP) && oRevision.OrdenSAP != "0" && !NAVISION_MasterMind_PlanificacionNE.VerificarTrabajando(oRevision.Codigo))
                {
                    Consola.MostrarMensaje("La operacion seleccionada no se puede realizar hasta que se registre el inicio del trabajo actual en el seguimiento de actividad");

                    return;
                }

                Intent intent = new Intent();

                intent = new Intent(this, typeof(GastosActividad));

                List<string> listColumn = new List<string>();
                List<string> listColumnN = new List<string>();
                // Columns and aliases are matched by index: "TipoGasto" is shown as "Tipo Gasto"
                // and "Codigo" as "Código". Both lists must keep the same length and order.
                listColumn.Add("TipoGasto");
                listColumn.Add("Codigo");
                listColumn.Add("FechaGasto");
                listColumn.Add("Importe");
                listColumn.Add("Descripcion");

                listColumnN.Add("Tipo Gasto");
                listColumnN.Add("Código");
                listColumnN.Add("FechaGasto");
                listColumnN.Add("Importe");
                listColumnN.Add("Descripción");

                intent.PutExtra("Filtro", "");
                intent.PutExtra("Titulo", "Gastos");
                intent.PutExtra("TituloBarra", "Gastos");
                intent.PutStringArrayListExtra("Columnas", listColumn);
                intent.PutStringArrayListExtra("ColumnasAlias", listColumnN);
                // An empty codigo_revision leaves the click without effect; the intent is built
                // but never launched.
                if (codigo_revision != "")
                {
                    intent.PutExtra("IdObjDocumentoVinculado", codigo_revision);
                    // TipoTrabajo 100 is the same value the attendance and time-record handlers
                    // pass for this document.
                    intent.PutExtra("TipoTrabajo", 100);

                    intent.AddFlags(ActivityFlags.ClearWhenTaskReset);
                    intent.AddFlags(ActivityFlags.NewTask);
                    intent.AddFlags(ActivityFlags.ClearTop);

                    // Request code 2005 is also used by the attendance handler, so the code alone
                    // does not say which of the two screens returned.
                    StartActivityForResult(intent, 2005);

                    try { OverridePendingTransition(0, 0); } catch (Exception ex) { };
                }
            }
            catch (Exception ex)
            {
            }
        }

        /// <summary>
        /// Opens the daily attendance reports for this revision, after the order-number guard.
        /// Fields and display names are paired by index, as in the expenses handler.
        /// </summary>
        void btnPartesAsistencia_Click(object sender, EventArgs e)
        {
            try
            {
                if (!string.IsNullOrEmpty(oRevision.OrdenSAP) && oRevision.OrdenSAP != "0" && !NAVISION_MasterMind_PlanificacionNE.VerificarTrabajando(oRevision.Codigo))
                {
                    Consola.MostrarMensaje("La operacion seleccionada no se puede realizar hasta que se registre el inicio del trabajo actual en el seguimiento de actividad");

                    return;
                }

                Intent intent = new Intent();

                intent = new Intent(this, typeof(ParteDiarioAsistencia));

                List<string> listColumn = new List<string>();
                List<string> listColumnN = new List<string>();
                listColumn.Add("fechaRegistro");
                listColumn.Add("Trabajadores");
                listColumn.Add("HorasTotales");
                listColumn.Add("Observaciones");
                listColumn.Add("FirmadoCliente");

                listColumnN.Add("Fecha");
                listColumnN.Add("Trabajadores");
                listColumnN.Add("HorasTotales");
                listColumnN.Add("Observaciones");
                listColumnN.Add("Firmado Cliente");

                intent.PutExtra("Filtro", "");
                intent.PutExtra("Titulo", "Partes de Asistencia");
                intent.PutExtra("TituloBarra", "Partes de Asistencia");
                intent.PutStringArrayListExtra("Columnas", listColumn);
                intent.PutStringArrayListExtra("ColumnasAlias", listColumnN);

                // The reports stay editable unless the revision is pre-closed (PreCerrado == 1)
                // and its FechaRevision falls before today. A pre-closed revision dated yesterday
                // opens read-only; one dated today stays editable.
                bool bEditable = true;

                if (oRevision.PreCerrado == 1)
                {
                    if (oRevision.FechaRevision.Date < DateTime.Today)
                        bEditable = false;
                }

                intent.PutExtra("editable", bEditable);

                if (codigo_revision != "")
                {
                    intent.PutExtra("IdObjDocumentoVinculado", codigo_revision);
                    intent.PutExtra("TipoTrabajo", 100);
                    // Besides the document link, the attendance screen gets the centre and the
                    // technician group of the revision.
                    intent.PutExtra("IdCentro", oRevision.IdObjCentro);
                    intent.PutExtra("IdGrupoTecnico", oRevision.IdObjGrupoTecnico);

                    intent.AddFlags(ActivityFlags.ClearWhenTaskReset);
                    intent.AddFlags(ActivityFlags.NewTask);
                    intent.AddFlags(ActivityFlags.ClearTop);

                    StartActivityForResult(intent, 2005);

                    try { OverridePendingTransition(0, 0); } catch (Exception ex) { };
                }
            }
            catch (Exception ex)
            {
            }
        }

        /// <summary>
        /// Opens the time-record screen. The time-record header is saved first. When online, four
        /// tables are synced in the background before the screen opens. When offline, the screen
        /// opens on local data with DatosActualizados false.
        /// </summary>
        async void btnRegistroTiempos_Click(object sender, EventArgs e)
        {
            try
            {
                if (!string.IsNullOrEmpty(oRevision.OrdenSAP) && oRevision.OrdenSAP != "0" && !NAVISION_MasterMind_PlanificacionNE.VerificarTrabajando(oRevision.Codigo))
                {
                    Consola.MostrarMensaje("La operacion seleccionada no se puede realizar hasta que se registre el inicio del trabajo actual en el seguimiento de actividad");

                    return;
                }

                RegistroTiempoTrabajoNE oRegistroTiempoTrabajoNE = new RegistroTiempoTrabajoNE();
                // The header is saved before the connection check, so both the online and the
                // offline branch can find it through ExisteRegistroTiempos.
                oRegistroTiempoTrabajoNE.GuardarCabeceraRegistroTiempos(oRevision.Codigo, 100, oRevision.IdObjCentro);

                // The intent is created here, but its Estado and linking extras are added only
                // once a record is known to exist.
                Intent oRegistroTiempos = new Intent();
                oRegistroTiempos = new Intent(this, typeof(RegistroTiemposTrabajo));
                oRegistroTiempos.PutExtra("Titulo", "Cuadro de tiempos imputados y productividad");
                oRegistroTiempos.PutExtra("TituloBarra", "Cuadro de tiempos imputados y productividad");

                int intTipoTrabajo = 0;

                intTipoTrabajo = 100;

                // The connection is re-established first, so the branch taken depends on that
                // attempt.
                DataProvider.ResstablecerConexion(true);
                if (!DataProvider.Desconectado)
                {
                    // A sync that is already running is awaited before the GPS timer is paused and
                    // this task is marked started.
                    await Global.EsperarTareaSincronizacion();

                    SincroTimerGPS.Activado = false;
                    string mensaje_sincronizacion = "";
                    string mensaje_privolor = "";
                    double dPorcSincro = 0;

                    IniciarTarea();

                    // Only these four tables are handed to the sync, in this order.
                    List<string> oLista = new List<string>();
                    oLista.Add("TablaSincronizar");
                    oLista.Add("RegistroEliminado");
                    oLista.Add("RegistroTiempoTrabajo");
                    oLista.Add("RegistroTiempoTrabajoDetalle");

                    Global.FijarRotacion(this);
                    UIHelper.CrearProgressBar("Telrator", "Sincronizando registro de tiempos. Por favor espere...", 0, false, false, "Ocultar");


                    await System.Threading.Tasks.Task.Factory.StartNew(() =>
                    {
                        // The sync runs on a pool thread and is retried once if the message is not
                        // exactly "OK". Only the second attempt's message, when there is one,
                        // decides the outcome. For example, an error followed by "OK" yields
                        // DatosActualizados true.
                        Global.IniciarActualizarLista(true, false, ref mensaje_sincronizacion, ref mensaje_privolor, ref dPorcSincro, false, oLista);
                        if (mensaje_sincronizacion != "OK")
                        {
                            Global.IniciarActualizarLista(true, false, ref mensaje_sincronizacion, ref mensaje_privolor, ref dPorcSincro, false, oLista);
                        }
                    }, tokenTask).ContinueWith((task) =>
                    {
                        RunOnUiThread(() =>
                        {
                            try
                            {
                                // Failures while finishing the sync or closing progress are
                                // caught, so the finally block still ends the sync task and tries
                                // to open the screen.
                                Global.FinIniciarSincronizar(mensaje_sincronizacion, mensaje_privolor, dPorcSincro);
                                UIHelper.FinalizarProgressBar();
                            }
                            catch (Exception ex)
                            { }
                            finally
                            {
                                try
                                {
                                    Global.FinalizarTareaSincronizacion();

                                    RegistroTiempoTrabajoNE oRegistroTiempoTrabajoNE1 = new RegistroTiempoTrabajoNE();

                                    // The screen opens only if a time record exists for this
                                    // revision code and TipoTrabajo 100. Otherwise the user sees
                                    // "no records found".
                                    if (oRegistroTiempoTrabajoNE1.ExisteRegistroTiempos(codigo_revision, intTipoTrabajo, 0))
                                    {
                                        // Estado is "Precerrada" when PreCerrado == 1. Otherwise
                                        // it is "Sin comenzar" when EstadoAvance == 0, and
                                        // "Comenzada" for any other value.
                                        if (oRevision.PreCerrado == 1)
                                        {
                                            oRegistroTiempos.PutExtra("Estado", "Precerrada");
                                        }
                                        else
                                        {

                                            if (oRevision.EstadoAvance == 0)
                                            {
                                                oRegistroTiempos.PutExtra("Estado", "Sin comenzar");
                                            }
                                            else
                                            {
                                                oRegistroTiempos.PutExtra("Estado", "Comenzada");
                                            }
                                        }

                                        oRegistroTiempos.AddFlags(ActivityFlags.ClearWhenTaskReset);
                                        oRegistroTiempos.AddFlags(ActivityFlags.NewTask);
                                        oRegistroTiempos.AddFlags(ActivityFlags.ClearTop);
                                        oRegistroTiempos.PutExtra("IdObjDocumentoVinculado", codigo_revision);
                                        oRegistroTiempos.PutExtra("TipoTrabajo", intTipoTrabajo);
                                        // DatosActualizados is true only when the final sync
                                        // message was "OK".
                                        oRegistroTiempos.PutExtra("DatosActualizados", (mensaje_sincronizacion == "OK"));
                                        oRegistroTiempos.PutExtra("IdGrupoTecnico", oRevision.IdObjGrupoTecnico);
                                        StartActivityForResult(oRegistroTiempos, 2007);

                                        try { OverridePendingTransition(0, 0); } catch (Exception ex) { };
                                    }
                                    else
                                    {
                                        Consola.MostrarMensaje("No se encontraron registros de tiempos para el documento actual");
                                    }
                                }
                                catch (Exception ex)
                                {
                                    // Any failure while opening is logged and then reported to the
                                    // user as "no records found".
                                    Datos.Consola.WriteLine("Error al abrir registro de tiempos: " + ex.Message);
                                    Consola.MostrarMensaje("No se encontraron registros de tiempos para el documento actual");
                                }
                            }
                        });
                    }, tokenTask);
                }
                else
                {
                    // Offline path: no sync is attempted, and the same Estado rules apply to local
                    // data.
                    RegistroTiempoTrabajoNE oRegistroTiempoTrabajoNE2 = new RegistroTiempoTrabajoNE();

                    if (oRegistroTiempoTrabajoNE2.ExisteRegistroTiempos(codigo_revision, intTipoTrabajo, 0))
                    {
                        if (oRevision.PreCerrado == 1)
                        {
                            oRegistroTiempos.PutExtra("Estado", "Precerrada");
                        }
                        else
                        {

                            if (oRevision.EstadoAvance == 0)
                            {
                                oRegistroTiempos.PutExtra("Estado", "Sin comenzar");
                            }
                            else
                            {
                                oRegistroTiempos.PutExtra("Estado", "Comenzada");
                            }
                        }

                        oRegistroTiempos.AddFlags(ActivityFlags.ClearWhenTaskReset);
                        oRegistroTiempos.AddFlags(ActivityFlags.NewTask);
                        oRegistroTiempos.AddFlags(ActivityFlags.ClearTop);
                        oRegistroTiempos.PutExtra("IdObjDocumentoVinculado", codigo_revision);
                        oRegistroTiempos.PutExtra("TipoTrabajo", intTipoTrabajo);
                        oRegistroTiempos.PutExtra("DatosActualizados", false);
                        // Request code 2007 marks the time-record screen in both branches.
                        StartActivityForResult(oRegistroTiempos, 2007);
                    }
                    else
                    {
                        Consola.MostrarMensaje("No se encontraron registros de tiempos para el documento actual");
                    }
                }
            } 
            catch (Exception ex)
            {
            }
        }

        /// <summary>
        /// Opens the preventive documents list keyed by the revision code. No result is expected
        /// back.
        /// </summary>
        void btnDocumentos_Click(object sender, EventArgs e)
        {
            try
            {
                Intent intent = new Intent();

                intent = new Intent(this.BaseContext, typeof(ListadoDocumentosPreventivo));

                intent.PutExtra("CodigoRevision", oRevision.Codigo);

                this.StartActivity(intent);

                try { OverridePendingTransition(0, 0); } catch (Exception ex) { };
            } catch (Exception ex)
            {

            }
        }

        /// <summary>
        /// Generates a delivery note (albaran) for the revision in three steps. First the device
        /// must be online and the order-number guard must pass. Then a confirmation dialog is
        /// shown. Finally an options dialog offers generating the note, a second path, or cancel.
        /// </summary>
        void btnGenerarAlbaran_Click(object sender, EventArgs e)
        {
            try
            {
                Sincronizacion.SyncroServiceCliente.Conectar(false, 6000, true);
                if (!DataProvider.Desconectado)
                {
                    if (!string.IsNullOrEmpty(oRevision.OrdenSAP) && oRevision.OrdenSAP != "0" && !NAVISION_MasterMind_PlanificacionNE.VerificarTrabajando(oRevision.Codigo))
                    {
                        Consola.MostrarMensaje("La operacion seleccionada no se puede realizar hasta que se registre el inicio del trabajo actual en el seguimiento de actividad");

                        return;
                    }

                    Android.App.Dialog dialogConfirmacion = new TelratorDialog(this);

                    dialogConfirmacion.SetTitle("Telrator");
                    dialogConfirmacion.SetCancelable(true);
                    dialogConfirmacion.SetContentView(Resource.Layout.confirmacion);

                    TextView txtMensajeConfirmacion = (TextView)dialogConfirmacion.FindViewById(Resource.Id.txtMensajeConfirmacion);

                    // The wording depends on the pre-close state. PreCerrado 0 warns that the
                    // revision is not closed yet; any other value asks a plain confirmation.
                    if (oRevision.PreCerrado == 0) {
                        txtMensajeConfirmacion.Text = "La Revisión no esta cerrada. ¿Seguro quiere generar el albaran para la revision " + codigo_revision + " de todas formas?";
                    } else {
                        txtMensajeConfirmacion.Text = "¿Seguro quiere generar el albaran para la revision " + codigo_revision + "?";
                    }

                    Button btnSi = (Button)dialogConfirmacion.FindViewById(Resource.Id.btnSi);
                    btnSi.Click += delegate
                    {
                        // The connection is checked again on Yes, because time may have passed
                        // since the dialog opened.
                        DataProvider.ResstablecerConexion(true);
                        if (!DataProvider.Desconectado)
                        {
                            ControlActividad.RegistrarTrabajandoAutomatico(this, codigo_revision);

                            TelratorDialog dialogAgregarZona = new TelratorDialog(this);

                            dialogAgregarZona.SetTitle("Opciones");
                            dialogAgregarZona.SetCancelable(true);
                            dialogAgregarZona.SetContentView(Resource.Layout.agregarzona);

                            FlatUI.FlatButton btnGuardar = (FlatUI.FlatButton)dialogAgregarZona.FindViewById(Resource.Id.btnGuardar);
                            btnGuardar.Theme = FlatUI.FlatUI.GetTheme(Global.Theme);
                            // bGenerandoAlbaran is captured by the delegate and stops repeated
                            // taps from starting parallel generations. After a failure it is
                            // cleared on the UI thread so the user can retry. On success both
                            // dialogs close and the flag stays set.
                            bool bGenerandoAlbaran = false;
                            btnGuardar.Click += delegate
                            {
                                if (bGenerandoAlbaran)
                                    return;
                                bGenerandoAlbaran = true;
                                // Generation runs on a dedicated thread, and every UI update goes
                                // back through RunOnUiThread.
                                new Thread(new ThreadStart(delegate
                                {
                                    try
                                    {

                                        RevisionNE oRevisionNE = new RevisionNE();

                                        // The returned code decides the outcome. When it is null
                                        // or empty, both dialogs close and no success message
                                        // appears.
                                        string strCodigoAlbaran = oRevisionNE.GenerarAlbaranRevision(oRevision.Codigo);

                                        RunOnUiThread(() =>
                                        {
                                            dialogConfirmacion.Dismiss();

                                            dialogAgregarZona.Dismiss();
                                            if (!string.IsNullOrEmpty(strCodigoAlbaran))
                                            {
                                                Consola.MostrarMensaje("El albaran de tipo PARTE TRABAJO  " + strCodigoAlbaran + " ha sido generado correctamente");

                                                // After a successful generation, a connection and a
                                                // list update are started, but only while the
                                                // general sync timer is on.
                                                if (SincroTimer.Activado)
                                                {
                                                    Sincronizacion.SyncroServiceCliente.Conectar(false, 3000);
                                                    Global.IniciarActualizarLista();
                                                }
                                            }
                                        });
                                    }
                                    catch (Exception ex)
                                    {
                                        RunOnUiThread(() =>
                                        {
                                            bGenerandoAlbaran = false;
                                            Consola.MostrarMensaje(ex.Message);
                                        });
                                    }
                                    finally
                                    {
                                        Global.QuitarFijacionRotacion(this);
                                    }
                                })).Start();
                            };


                            FlatUI.FlatButton btnGuardarEnviar = (FlatUI.FlatButton)dialogAgregarZona.FindViewById(Resource.Id.btnUnPeriodo);
                            btnGuardarEnviar.Theme = FlatUI.FlatUI.GetTheme(Global.Theme);
                            // The second option rechecks the connection, connects, and calls
                            // GetIdObjetoByIdObjeto with the revision id on its own thread. Only
                            // an exception produces visible feedback.
                            btnGuardarEnviar.Click += delegate
                            {
                                DataProvider.ResstablecerConexion(true);
                                if (!DataProvider.Desconectado)
                                {
                                    Sincronizacion.SyncroServiceCliente.Conectar(false, 5000);
                                    new Thread(new ThreadStart(delegate
                                    {
                                        try
                                        {
                                            ActividadNE oActividadNE = new ActividadNE();
                                            int IdObjeto = oActividadNE.GetIdObjetoByIdObjeto(this, oRevision.IdObjeto);
                                        }
                                        catch (Exception ex)
                                        {
                                            RunOnUiThread(() =>
                                            {
                                                Consola.MostrarMensaje(ex.Message);
                                            });
                                        }
                                        finally
                                        {
                                            Global.QuitarFijacionRotacion(this);
                                        }
                                    })).Start();
                                }
                                else
                                {
                                    Consola.MostrarMensaje("No se puede generar el albaran de gestion operativa por no haber conexion a internet");
                                }
                            };

                            FlatUI.FlatButton btnCancelar = (FlatUI.FlatButton)dialogAgregarZona.FindViewById(Resource.Id.btnCancelar);
                            btnCancelar.Theme = FlatUI.FlatUI.GetTheme(Global.Theme);
                            // Cancel closes the options dialog and the confirmation underneath it.
                            btnCancelar.Click += delegate
                            {
                                dialogConfirmacion.Dismiss();

                                dialogAgregarZona.Dismiss();
                            };

                            dialogAgregarZona.Show();
                        }
                        else
                        {
                           Consola.MostrarMensaje("No se puede realizar la operacion porque el dispositivo no se encuentra conectado a internet");
                        }

                    };

                    Button btnNo = (Button)dialogConfirmacion.FindViewById(Resource.Id.btnNo);
                    btnNo.Click += delegate
                    {
                        // No closes only the confirmation; the options dialog has not been created
                        // at that point.
                        dialogConfirmacion.Dismiss();
                    };

                    dialogConfirmacion.Show();
                }
                else
                {
                    // Shown when the first connection attempt leaves the device offline; neither
                    // dialog is opened.
                    Consola.MostrarMensaje("No se puede realizar la operacion porque el dispositivo no se encuentra conectado a internet", "Telrator");
                }
            } catch (Exception ex)
            {
            }
        }
    }
}
