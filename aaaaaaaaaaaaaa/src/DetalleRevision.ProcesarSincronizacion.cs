/*
 * Runs two revision workflows for the revision detail screen, each as a background task whose
 * continuation updates the UI through RunOnUiThread. ProcesarSincronizacion gathers each zone's
 * local changes and sends them to the server in one batch. It then downloads server changes for
 * the zones the server flags, saves everything and refreshes a fixed set of general tables.
 * btnReAbrir_Click resets the stored revision rows of every zone so the revision is open again,
 * and saves them. Both workflows pass their results from the background part to the UI part
 * through fields such as mensaje_error, mensaje, guardado and oRevision, which the continuation
 * reads only after the task ends.
 */
using System;
using System.Threading.Tasks;
using System.Collections.Generic;
using System.Linq;
using System.Data;
using Android.App;
using Android.Content;
using Android.Graphics;
using Android.Locations;
using Android.OS;
using Android.Text;
using Android.Util;
using Android.Views;
using Android.Views.InputMethods;
using Android.Webkit;
using Android.Widget;
using Android.Runtime;
using Plugin.Media;
using Plugin.Media.Abstractions;
using Newtonsoft.Json.Linq;
using Firebase.Messaging;
using Firebase.Perf.Metrics;
using Datos;
using Negocio;
using Entidades;
using Sincronizacion;

namespace aaaaaaaaaaaaaa
{
    public partial class DetalleRevision : Activity
    {
        /// <summary>
        /// Sends local changes, downloads server changes and saves, in that order. Problems build
        /// up in the mensaje_error field as text. The value "revision_cerrada" is not treated as a
        /// failure: it lets the save go ahead but makes the view read-only afterwards.
        /// </summary>
        public void ProcesarSincronizacion(string pFechaInicio)
        {
            // Everything inside this lambda runs off the UI thread and catches its own exceptions
            // into mensaje_error, so the continuation below always finds a message to read.
            Task.Factory.StartNew(() =>
            {
                try
                {
                    GestorArchivos.CloseZonaRevision(true);

                    // These three lists are parallel: position n in each describes the same zone,
                    // and all three are passed together to the batched download call.
                    List<int> lIdZonasLlamadas = new List<int>();
                    List<int> lIdPeriodicidadesLlamadas = new List<int>();
                    List<DateTimeOffset?> lFechaUltimaSincronizacion = new List<DateTimeOffset?>();
                    // The Express list holds zones with local data to send. The NoExiste list
                    // holds placeholder entries for zones with nothing to send; their empty
                    // MensajeServidor later counts as success.
                    List<DataSyncroZona> LDataSincroZonaExpress = new List<DataSyncroZona>();
                    List<DataSyncroZona> LDataSincroZonaNoExiste = new List<DataSyncroZona>();

                    foreach (Zona oZona in oListZonasFinal)
                    {
                        // A zone with no local revision gets a placeholder with a null
                        // FechaUltimaSincro instead of being loaded.
                        if (oRevisionNE.ExisteRevision(oRevision.IdObjCentro, oRevision.FechaPrevista.ToUniversalTime(), oRevision.IdObjPeriodicidad, oZona.IdObjeto, oRevision.Codigo))
                        {
                            try
                            {
                                // The && means changes are saved only if the dataset loaded. If
                                // either call returns false, the zone is added to neither list and
                                // is not reported later.
                                if (Global.CargarDataSetRevision(oRevision, oZona, false) && Global.GuardarCambiosLocales())
                                {
                                    // Takes no zone argument, so it relies on the dataset loaded
                                    // just above. The last sync date is read at the same point.
                                    DataSyncroZona oDataSyncroZona = SyncroServiceCliente.GetDatosSincronizacionZona();
                                    Negocio.Global.StopClock("Fin obtener datos y cambios de zona:" + oZona.Descripcion + " para enviar al servidor", true);
                                    DateTimeOffset? fechaUltimaSincro = Negocio.Global.GetFechaUltimaSincronizacionZonaRevision();
                                    Negocio.Global.StopClock("Fin obtener fecha de ultima sincronizacion de zona:" + oZona.Descripcion, true);

                                    // A null result still produces an entry, in the NoExiste list,
                                    // keeping the zone's last sync date.
                                    if (oDataSyncroZona != null)
                                    {
                                        oDataSyncroZona.IdZona = oZona.IdObjeto;
                                        oDataSyncroZona.DescripcionZona = oZona.Descripcion;
                                        oDataSyncroZona.CodigoRevision = oRevision.Codigo;
                                        oDataSyncroZona.FechaUltimaSincro = fechaUltimaSincro;
                                        LDataSincroZonaExpress.Add(oDataSyncroZona);
                                    }
                                    else
                                    {
                                        DataSyncroZona oDataSyncroZonaVacia = new DataSyncroZona();
                                        oDataSyncroZonaVacia.IdZona = oZona.IdObjeto;
                                        oDataSyncroZonaVacia.DescripcionZona = oZona.Descripcion;
                                        oDataSyncroZonaVacia.CodigoRevision = oRevision.Codigo;
                                        oDataSyncroZonaVacia.MensajeServidor = "";
                                        oDataSyncroZonaVacia.MensajeprivoLor = "";
                                        oDataSyncroZonaVacia.FechaUltimaSincro = fechaUltimaSincro;
                                        LDataSincroZonaNoExiste.Add(oDataSyncroZonaVacia);
                                    }
                                }
                            }
                            catch (Exception)
                            {
                                // A failure on one zone is only logged; the loop moves on and that
                                // zone appears in neither list.
                                Datos.Consola.WriteLine("Error al intentar obtener los datos de la zona: " + oZona.Descripcion + " para sincronizar la revision completa");
                            }
                            finally
                            {
                                // Runs on success or failure, so the next zone starts with no zone
                                // file open.
                                GestorArchivos.CloseZonaRevision(false);
                            }
                        }
                        else
                        {
                            DataSyncroZona oDataSyncroZonaNueva = new DataSyncroZona();
                            oDataSyncroZonaNueva.IdZona = oZona.IdObjeto;
                            oDataSyncroZonaNueva.DescripcionZona = oZona.Descripcion;
                            oDataSyncroZonaNueva.CodigoRevision = oRevision.Codigo;
                            oDataSyncroZonaNueva.MensajeServidor = "";
                            oDataSyncroZonaNueva.MensajeprivoLor = "";
                            oDataSyncroZonaNueva.FechaUltimaSincro = null;
                            LDataSincroZonaNoExiste.Add(oDataSyncroZonaNueva);
                        }

                        // Advances once for every zone, including skipped and failed ones.
                        AvanzarProgressBar();
                    }

                    // Only zones with data are sent. Both arguments are passed by ref, so the
                    // adapter can replace the list and set mensaje_error; each entry's
                    // MensajeServidor is read below as the server's answer.
                    oAdapter.SincronizarRevisionProceso(ref LDataSincroZonaExpress, ref mensaje_error);

                    Negocio.Global.StopClock(string.Format("Fin enviar datos completos de revision {0} al servidor", oRevision.Codigo), true);
                    AvanzarProgressBar();

                    // Placeholders are appended only after sending, so they were not sent but
                    // still pass through the result loop.
                    LDataSincroZonaExpress.AddRange(LDataSincroZonaNoExiste);

                    // Example: zones A and B both answer "Fallo" and mensaje_error starts empty,
                    // giving " \n\n * Fallo Zona: - A \n\n * Fallo Zona: - B". Once any zone
                    // answers "revision_cerrada", mensaje_error becomes exactly that, replacing
                    // earlier text, and the guard stops any further appends.
                    foreach (DataSyncroZona item in LDataSincroZonaExpress)
                    {
                        if (item.MensajeServidor != "" && item.MensajeServidor != "OK" && mensaje_error != "revision_cerrada")
                        {
                            if (item.MensajeServidor != "revision_cerrada")
                                mensaje_error = mensaje_error + " \n\n * " + item.MensajeServidor + " Zona: - " + item.DescripcionZona;
                            else
                                mensaje_error = item.MensajeServidor;
                        }

                        // Zones that succeeded, had nothing to send, or reported the revision
                        // closed are queued for download only if the server set
                        // RequiereSincronizarZona. Any queued zone sets bRequiereReiniciar.
                        if (item.MensajeServidor == "OK" || item.MensajeServidor == "" || item.MensajeServidor == "revision_cerrada")
                        {
                            if (item.RequiereSincronizarZona)
                            {
                                Zona zona = oZonaNE.GetByID(item.IdZona.ToString());
                                lIdZonasLlamadas.Add(zona.IdObjeto);
                                lIdPeriodicidadesLlamadas.Add(oRevision.IdObjPeriodicidad);
                                lFechaUltimaSincronizacion.Add(item.FechaUltimaSincro);
                                bRequiereReiniciar = true;
                            }
                        }
                    }

                    // The same fresh GUID is set as CurrentToken and passed to the download call
                    // below, so both share one value for this run.
                    string str_frame_modulo = Guid.NewGuid().ToString();
                    DataProvider.CurrentToken = str_frame_modulo;
                    Data.DataService.PermitirGuardar = true;
                    RevisionHistoricoCentroNE oRevisionHistoricoNE = new RevisionHistoricoCentroNE();

                    bool completado_bloque = false;

                    // A single batched call downloads the server changes for every queued zone.
                    // The result replaces mensaje_error_zona.
                    mensaje_error_zona = oRevisionHistoricoNE.GetDatosResultadoRevisionAnteriorMultiple(oRevision.IdObjCentro, oRevision.FechaPrevista.ToUniversalTime(), lIdPeriodicidadesLlamadas,
                        lIdZonasLlamadas, lFechaUltimaSincronizacion, ref completado_bloque, oRevision.Codigo, str_frame_modulo
                        , true, pForzarDescargaCompleta);

                    Negocio.Global.StopClock(string.Format("Fin buscar los cambios en el servidor para la revision {0}", oRevision.Codigo), true);
                    AvanzarProgressBar();

                    // Download errors are appended in the same " \n\n * " form as zone errors; ""
                    // and "OK" count as success.
                    if (mensaje_error_zona != "" && mensaje_error_zona != "OK")
                    {
                        mensaje_error = mensaje_error + " \n\n * " + mensaje_error_zona;
                    }

                    // Saving goes ahead only when nothing failed or the only message is
                    // "revision_cerrada". Trim makes a whitespace-only message count as empty.
                    if (mensaje_error.Trim() == "" || mensaje_error.Trim() == "revision_cerrada")
                    {

                        double porc_guardado = 0;
                        string error_muestra_datos = "";
                        string errorEliminadoVacio = "";

                        // GuardarGeneral reports how much of the pending data it saved, as a
                        // percentage, through porc_guardado.
                        DataProvider.GuardarGeneral(ref porc_guardado, ref error_muestra_datos, ref errorEliminadoVacio);

                        UIHelper.AvanzarProgressBar();

                        // Only an exact 100 goes on to refresh the general tables. For example, 40
                        // sets a retry message. A value of 0 sets no message, so the continuation
                        // shows nothing.
                        if (porc_guardado == 100)
                        {
                            // Table names are passed to SincronizarRevisions in the order added;
                            // the stock tables and SyncprivoLor are appended below depending on
                            // configuration.
                            List<string> lTables = new List<string>();
                            lTables.Add("TablaSincronizar");
                            lTables.Add("RegistroEliminado");
                            lTables.Add("Centro");
                            lTables.Add("Zona");
                            lTables.Add("ProgramacionCentro");
                            lTables.Add("ProcesoPeriodico");
                            lTables.Add("MaterialRevisionGeneral");
                            lTables.Add("ZonaDetalleRevision");
                            lTables.Add("ZonaDetalleAnomalia");
                            lTables.Add("ResultadoRevisionAnomalia");
                            lTables.Add("EquipamientoGeneral");
                            lTables.Add("GrupoEquipamiento");
                            lTables.Add("ValorPredefinidoAtrib");

                            // Si el tecnico no posee almacen, se omite la sincronizacion de stock de privoLor
                            ConfigNE oConfigNE = new ConfigNE();
                            ConfigApp oConfig = oConfigNE.Get();

                            // Checked on every run; the result decides, together with the
                            // configuration flag, whether stock tables are added.
                            bool TieneAlmacen = false;
                            TieneAlmacen = TecnicoNE.TieneAlmacen();
                            Negocio.Global.StopClock("Fin verificar si tiene almacen vinculado el tecnico", true);


                            // Uses a non-short-circuit &, but both operands are plain bools, so
                            // the result matches &&. The stock tables are added only when privoLor
                            // sync is on and the technician has a warehouse. SyncprivoLor is added
                            // whenever privoLor sync is on.
                            if (oConfig.SyncroprivoLor == 1 & TieneAlmacen)
                            {
                                lTables.Add("StockMovil");
                                lTables.Add("StockMovilLotes");
                                lTables.Add("StockMovilAsignado");
                            }
                            if (oConfig.SyncroprivoLor == 1)
                            {
                                lTables.Add("SyncprivoLor");
                            }

                            // Writes its outcome into the mensaje field. Exactly "OK" is full
                            // success. Empty, or any text containing "OK2", goes to the
                            // cache-clearing branch. Anything else is a failure.
                            DataProvider.SincronizarRevisiones(ref mensaje, ref errorEliminadoVacio, DataProvider.GetUser(), DataProvider.GetPass(), lTables, true, true);
                            Negocio.Global.StopClock("Fin obtener datos de tablas de repositorio general", true);

                            // On failure, Conectar(false, 6000) is called first, and
                            // DataProvider.Desconectado, read after it, picks which message to
                            // show.
                            if (mensaje != "" && mensaje != "OK" && !mensaje.Contains("OK2"))
                            {
                                SyncroServiceCliente.Conectar(false, 6000);
                                if (!DataProvider.Desconectado)
                                    mensaje_error = "No se ha completado la sincronización de la revision completa. Vuelva a intentarlo";
                                else
                                    mensaje_error = "No se ha completado la sincronización por desconexion con el servidor. Vuelva a intentarlo";
                            }
                            else
                                if (mensaje == "OK")
                            {
                                // A centre check that returns false, or throws an exception whose
                                // message is exactly "ErrorCentro", starts SincronizarRevision
                                // again with the same final action. Any other exception is
                                // swallowed here.
                                try
                                {
                                    if (!oCentroNE.VerificacionCentro())
                                        SincronizarRevision(operacion_al_finalizar, null, false);
                                }
                                catch(Exception exp)
                                {
                                    if(exp.Message == "ErrorCentro")
                                        SincronizarRevision(operacion_al_finalizar, null, false);
                                }

                                Negocio.Global.StopClock("Fin sincronizar revision completa", true);
                            }
                            else
                            {
                                // Borramos caché de datos de zona.
                                oZonaNE.ClearCache();
                                // Reached when mensaje is empty or contains "OK2" without being
                                // exactly "OK".
                                oValorPredefinidoAtribNE.ClearCache();
                            }
                        }
                        else
                        {
                            // porc_guardado below 100 only sets a message when some data was sent;
                            // the percentage is printed as is, e.g. "Se han enviado un 40% ...".
                            if (porc_guardado > 0 && porc_guardado < 100)
                            {
                                mensaje_error = "Se han enviado un " + porc_guardado.ToString() + "% de los datos pendientes al servidor. Vuelva a oprimir el icono de sincronizar la revision completa para intentar enviar los datos restantes.";
                            }
                        }

                    }
                    else
                    {
                        // Any "KO" substring (matched case-sensitively) replaces the whole text.
                        // The "xml" check then runs on the result, and matches in any letter case.
                        if (mensaje_error.IndexOf("KO") != -1)
                            mensaje_error = "Existe una sincronizacion en curso sin completar. Espere un momento y vuelva a intentarlo";

                        if (mensaje_error.ToLower().Contains("xml"))
                            mensaje_error = "Ha ocurrido un error producido por un corte de conexion durante la descarga de los datos desde el servidor. Por favor vuelva a intentarlo";
                    }


                }
                catch (Exception exception)
                {
                    // Replaces any text built up so far with the exception message.
                    mensaje_error = exception.Message;
                }
            }).ContinueWith((task) => RunOnUiThread(() =>
            {
                // Runs on the UI thread after the background task. esta_precerrada2 later keeps
                // the pre-closed state read from the repository, to detect a reopen done
                // elsewhere.
                byte esta_precerrada2 = 0;
                FinalizarProgressBar();
                if (pDialog != null)
                {
                    pDialog.NoQuitarFijacion = true;
                    pDialog.Dismiss();
                }


                // The "KO" and "xml" checks are repeated here because a message set by the catch
                // above skipped the rewriting done in the background part. "revision_cerrada" is
                // never shown; it only makes the view read-only.
                if (mensaje_error.Trim() != "")
                {
                    if (mensaje_error != "revision_cerrada")
                    {
                        if (mensaje_error.IndexOf("KO") != -1)
                        {
                            Consola.MostrarMensaje("Existe una sincronizacion en curso sin completar. Espere un momento y vuelva a intentarlo", "");
                        }
                        else
                        {
                            if (mensaje_error.ToLower().Contains("xml"))
                                mensaje_error = "Ha ocurrido un error producido por un corte de conexion durante la descarga de los datos desde el servidor. Por favor vuelva a intentarlo";

                            Consola.MostrarMensaje(mensaje_error);
                        }
                    }
                    else
                    {
                        bEditable = false;
                    }
                }

                // Runs whatever the outcome of the sync.
                SincroTimerGPS.Activado = true;
                try
                {
                    oAdapter.NotifyDataSetChanged();
                    // Errors from refreshing the list view are swallowed, so the revision state
                    // update below still runs.
                    try
                    {
                        lstDetalleRevision.RefreshDrawableState();
                        lstDetalleRevision.Invalidate();
                    }
                    catch (Exception exn) { }

                    if (mensaje_error.Trim() == "" || mensaje_error.Trim() == "revision_cerrada")
                    {
                        // On success, the in-memory revision is replaced with the stored copy, so
                        // the checks below use repository values.
                        oRevision = oRevisionPlanificadaNE.GetByCodigo(oRevision.Codigo, true);
                        // Forces Cerrado back to 0 in the general repository and saves it
                        // directly, unless the server reported the revision as closed.
                        if (oRevision.Cerrado != 0 && mensaje_error.Trim() != "revision_cerrada")
                        {
                            oRevision.Cerrado = 0;
                            oRevisionPlanificadaNE.Guardar(ref oRevision, false, false);
                            Negocio.Global.StopClock("Fin guardar el estado de la revision en el repositorio general", true);

                            Global.GuardarCambiosLocalesGeneralDirecto(false);
                        }

                        // Example: stored PreCerrado is 1 but the zone data says not pre-closed,
                        // so PreCerrado is set to 0. Because 1 differs from 0, the reopen message
                        // is shown.
                        esta_precerrada2 = oRevision.PreCerrado;

                        try
                        {
                            // Only the first zone's dataset is checked. It is loaded, queried and
                            // closed again before the stored state is changed.
                            if (oListZonasFinal.Count > 0)
                            {
                                GestorArchivos.CloseZonaRevision(true);
                                Global.CargarDataSetRevision(oRevision, oListZonasFinal[0]);
                                // With no dataset loaded, the check is skipped and PreCerrado
                                // keeps its stored value.
                                if (GestorArchivos.ArchivoDatRevision.Ds != null)
                                {
                                    esta_precerrada = oRevisionNE.EstaPreCerradaRevision(oRevision.FechaPrevista,
                                        oRevision.IdObjCentro, oRevision.Periodicidad.IdObjeto, oRevision.Codigo);
                                    GestorArchivos.CloseZonaRevision(true);

                                    if (!esta_precerrada)
                                    {
                                        oRevision.PreCerrado = 0;
                                        oRevisionPlanificadaNE.Guardar(ref oRevision, false, false);
                                        Global.GuardarCambiosLocalesGeneralDirecto(false);
                                        if (esta_precerrada2 != oRevision.PreCerrado)
                                            Consola.MostrarMensaje("La revision ha sido reabierta desde otro dispositivo");

                                    }
                                }
                            }
                        }
                        catch (Exception exn) { Datos.Consola.WriteLine("No se pudo actualizar el estado de revision: " + exn.Message); }

                        // A locked (bBloqueada) view, or a revision the server reported as closed,
                        // stays read-only whatever the pre-closed state is.
                        if (!bBloqueada && mensaje_error.Trim() != "revision_cerrada")
                        {
                            // PreCerrado of 1 makes the view read-only; any other value allows
                            // editing.
                            if (oRevision.PreCerrado == 1)
                                bEditable = false;
                            else
                                bEditable = true;
                        }
                        else
                        {
                            bEditable = false;
                        }
                    }
                    // Checked on error paths too, where oRevision was not reloaded and keeps its
                    // earlier values.
                    if (oRevision.Cerrado == 1)
                    {
                        Consola.MostrarMensaje("La revision ya se encuentra cerrada");
                    }

                    // For SincronizarCompletoYPrecerrar, an open revision that is not pre-closed
                    // is pre-closed, and the flag passed says whether the sync succeeded. Any
                    // other action reopens an open revision that is pre-closed.
                    if (operacion_al_finalizar == (int)Global.AccionSincronizacionCierreRevision.SincronizarCompletoYPrecerrar)
                    {

                        if (oRevision.PreCerrado == 1)
                        {
                            Consola.MostrarMensaje("La revision ya se encuentra precerrada desde otro dispositivo. Si necesita volver a precerrarla, proceder a reabrirla e intentar de nuevo la operación", "");
                        }

                        if (oRevision.Cerrado == 0 && oRevision.PreCerrado == 0)
                            PreCerrarRevision(mensaje_error == "" || mensaje_error == "revision_cerrada");
                    }
                    else
                    {
                        if (oRevision.Cerrado == 0 && oRevision.PreCerrado == 1)
                            ReAbrirRevision();
                    }
                    // FinishClock returns the timing trace gathered by the StopClock calls; it is
                    // shown only when non-empty.
                    string previousTrack = Negocio.Global.FinishClock();
                    if (!string.IsNullOrEmpty(previousTrack))
                    { Consola.MostrarMensaje(previousTrack, ""); }

                }
                catch (Exception exc)
                {
                    // Any failure in this UI step is only logged; no message reaches the user.
                    Consola.WriteLine(exc.ToString());
                }
            }));

        }

        /// <summary>
        /// Reopens the revision: every zone with detail rows gets its revision rows reset and
        /// saved, then the revision record itself is reset and saved. The screen is restarted only
        /// on success.
        /// </summary>
        private void btnReAbrir_Click(object sender, EventArgs e)
        {
            string fechainicioreal = "";
            // Start date taken from the revision. If this is empty, the first valid start date
            // found in a zone's rows is used instead.
            fechainicioreal = Negocio.DateTimeExtensions.ToFullDateString(oRevision.FechaRealInicio);
            List<Zona> oListZonasFinalReAbrir = new List<Zona>();

            // Zones are visited in ascending description order. A zone is included only when at
            // least one ZonaDetalleRevision row matches this revision's code, date, centre and
            // zone with EsZona=1; the date is written in ToShortDateString2 format.
            foreach (Zona oZona in oZonaNE.GetAll("IdObjCentro=" + oRevision.IdObjCentro, "descripcion ASC"))
            {
                if (oZonaDetalleRevisionNE.GetCount("CodigoRevision='" + oRevision.Codigo + "' AND EsZona=1 AND FechaPrevista='" + oRevision.FechaPrevista.ToUniversalTime().ToShortDateString2() + "' AND IdObjCentro=" + oRevision.IdObjCentro + " AND IdObjZona=" + oZona.IdObjeto) > 0)
                {
                    oListZonasFinalReAbrir.Add(oZona);
                }
            }

            IniciarTarea();


            // indice counts zones and decides which ones are saved. i counts rows across all zones
            // and is never reset per zone, so only the very first row overall is treated as i ==
            // 0.
            int indice = 0;
            bool reabierto_offline = false;

            // Locks screen rotation for the length of the operation; the success branch below
            // removes the lock.
            Global.FijarRotacion(this);

            // The maximum equals the zone count, matching one advance per zone.
            UIHelper.CrearProgressBar("Telrator", "Reabriendo revision...", oListZonasFinalReAbrir.Count, true, false);

            Task.Factory.StartNew(() =>
            {

                try
                {
                    ProgRevisionEqNE oProgRevisionEqNE = new ProgRevisionEqNE();
                    // Set while the rows are rewritten; the continuation resets it on both
                    // branches.
                    DataProvider.cerrando_revision = true;
                    int i = 0;

                    foreach (Zona z in oListZonasFinalReAbrir)
                    {
                        GestorArchivos.CloseZonaRevision(true);
                        // Clearing Ds first means the dataset for this zone comes only from the
                        // cache or from Open, never from the previous zone.
                        GestorArchivos.ArchivoDatRevision.Ds = null;

                        string id = GestorArchivos.GenerateIDArchivoRevision(oRevision.IdObjCentro, oRevision.IdObjPeriodicidad, oRevision.FechaPrevista.ToUniversalTime().ToShortDateString2(), z.IdObjeto, oRevision.Codigo, true);

                        // A cached dataset for this zone is reused by its generated id; otherwise
                        // the zone's file is opened.
                        if (GestorArchivos.dicArchivosRevision.ContainsKey(id))
                        {
                            GestorArchivos.ArchivoDatRevision.Ds = GestorArchivos.dicArchivosRevision[id];
                        }
                        else
                        {
                            DataProvider.Open(oRevision.IdObjCentro, oRevision.IdObjPeriodicidad, oRevision.FechaPrevista, z.IdObjeto, oRevision.Codigo, false);
                        }


                        // Both tables are read after this zone's dataset is chosen above.
                        DataTable dtRevisiones = oRevisionNE.GetDataTable();
                        DataTable dtProgRevisionEq = oProgRevisionEqNE.GetDataTable();

                        // Taken before any row is edited, so it shows only changes that were
                        // already pending. It decides below whether this zone is saved.
                        bool bcambios_anteriores = GestorArchivos.ArchivoDatRevision.Ds.HasChanges();
                        // solo modificar registros que no esten borrados

                        var objrevisions = from revisions in dtRevisiones.AsEnumerable().Where(dataRow => dataRow.RowState != DataRowState.Deleted && dataRow.RowState != DataRowState.Detached)
                                           join progrevison in dtProgRevisionEq.AsEnumerable().Where(dataRow => dataRow.RowState != DataRowState.Deleted && dataRow.RowState != DataRowState.Detached)
                                           on revisions.Field<int>("IdObjProgRevisionEq") equals progrevison.Field<int>("IdObjeto")
                                           where progrevison.Field<int>("IdObjCentro").Equals(oRevision.IdObjCentro)
                                           && revisions.Field<string>("FechaPrevista").Equals(oRevision.FechaPrevista.ToUniversalTime().ToShortDateString2())
                                           && revisions.Field<string>("Codigo").Equals(oRevision.Codigo)
                                           select revisions;

                        int intmin = 0;

                        // A LINQ query is never null and is deferred, so it runs again each time
                        // it is enumerated below.
                        if (objrevisions != null)
                        {
                            // Picks the first row whose start date is present, non-empty and not
                            // 01/01/1900 or 01/01/0001.
                            if (fechainicioreal == "")
                                fechainicioreal = objrevisions.Where(dataRow => dataRow.RowState != DataRowState.Deleted && dataRow.RowState != DataRowState.Detached).
                              Where(datarow => !(datarow["fechainicioreal"] is DBNull)).Where(r => r["fechainicioreal"].ToString() != "" && r["fechainicioreal"].ToString() != "01/01/1900"
                              && r["fechainicioreal"].ToString() != "01/01/0001").Select(r => r["fechainicioreal"].ToString()).FirstOrDefault();


                            foreach (DataRow row in objrevisions)
                            {
                                // poner a cero revision, ponerlo como si estuviera sin consolidar y quitarle fecha revision
                                bool Guardado = false;

                                // Deleted and Detached rows were already excluded, so Guardado is
                                // true only for Unchanged rows, which have no pending local edits.
                                if (row.RowState != DataRowState.Added && row.RowState != DataRowState.Modified)
                                    Guardado = true;
                                Global.GenerarIDSincroModificacion(row);
                                row.SetField("Cerrado", (byte)0);
                                // Example: the first row overall gets PreCerrado 2. A later row
                                // that already had pending edits also gets 2. A later Unchanged
                                // row gets 0, and then AcceptChanges below makes its new values
                                // current with no pending change.
                                if (i == 0 || !Guardado)
                                    row.SetField("PreCerrado", (byte)2);
                                else
                                    row.SetField("PreCerrado", (byte)0);
                                row.SetField("IdObjTecnico", DataProvider.IdObjTecnico);
                                row.SetField("FechaRevision", "");

                                // A start date is written only where the row has none or holds one
                                // of the two placeholder dates.
                                if (fechainicioreal != "")
                                {
                                    if (row["fechainicioreal"] is DBNull)
                                    {
                                        row.SetField("fechainicioreal", fechainicioreal);
                                    }
                                    else if ((string)row["fechainicioreal"] == "01/01/1900" || (string)row["fechainicioreal"] == "01/01/0001")
                                    {
                                        row.SetField("fechainicioreal", fechainicioreal);
                                    }
                                }
                                row.SetField("fechafinreal", "");

                                // Clears both signatures and the client's identity, so they must
                                // be captured again.
                                row.SetField("Firma", (byte[])null);
                                row.SetField("FirmaCliente", (byte[])null);
                                row.SetField("dnicliente", "");
                                row.SetField("nombreapellidoscliente", "");
                                {
                                    if (i > 0)
                                    {
                                        if (Guardado)
                                        {
                                            // quitar modificado 
                                            row.AcceptChanges();
                                        }
                                    }
                                }

                                i++;
                            }

                            intmin++;
                        }

                        // The first zone, and any zone that already had pending changes, is saved
                        // and ActualizarRevisiones sets guardado. Other zones are saved only when
                        // disconnected, and saving is switched off again afterwards.
                        if (indice == 0 || bcambios_anteriores)
                        {
                            Data.DataService.PermitirGuardar = true;
                            Data.DataService.SaveDataSourceChangesRevision(ref mensaje, 0, true);
                            guardado = ActualizarRevisiones();
                        }
                        else
                        {
                            Data.DataService.PermitirGuardar = true;
                            if (DataProvider.Desconectado)
                                Data.DataService.SaveDataSourceChangesRevision(ref mensaje, 0, true);
                            Data.DataService.PermitirGuardar = false;
                        }


                        // One step per zone, whatever the save outcome.
                        UIHelper.AvanzarProgressBar();

                        indice++;
                    }
                    // Reached only if every zone was handled without an exception. The revision
                    // record is then reset, saved, and reabierto_offline is set.
                    oRevision.Cerrado = 0;
                    oRevision.PreCerrado = 0;
                    oRevision.FechaRevision = DateTime.MinValue;

                    oRevisionPlanificadaNE.Guardar(ref oRevision, false, false);

                    Global.GuardarCambiosLocalesGeneralDirecto(false);
                    GestorArchivos.ArchivoDatRevision.Cerrada = false;
                    reabierto_offline = true;
                }
                catch (Exception ex)
                {
                    // The error is shown and reabierto_offline stays false, so the continuation
                    // takes the failure branch unless guardado or Desconectado is set.
                    Consola.MostrarError(ex.Message, ex.TargetSite.Name.ToString());
                }


            }, tokenTask).ContinueWith((task) => RunOnUiThread(() =>
            {
                // Runs on the UI thread and is tied to the same tokenTask. Success means the
                // server save worked, the app is disconnected, or the local reopen completed.
                if (guardado || DataProvider.Desconectado || reabierto_offline)
                {
                    if (dialogConfirmacion != null)
                        dialogConfirmacion.Dismiss();
                    if (_progressDialog != null)
                    {
                        _progressDialog.Dismiss();
                        _progressDialog = null;
                    }
                    UIHelper.FinalizarProgressBar();


                    // Icons are refreshed for the screen's own zone list, not for the zones
                    // collected for the reopen.
                    if (oListZonasFinal != null)
                    {
                        foreach (Zona z in oListZonasFinal)
                        {
                            oAdapter.ActualizarIconoZona(z.IdObjeto);
                        }
                    }

                    Toast oToast = Toast.MakeText(this, "El proceso se ha completado correctamente", ToastLength.Long);
                    oToast.Show();

                    // A second toast follows the success toast when the data stayed local, for
                    // example when the reopen completed offline but guardado is false.
                    if (DataProvider.Desconectado || !guardado)
                    {
                        oToast = Toast.MakeText(this, "Los datos no se pudieron enviar al servidor. Intente sincronizar la revision cuando disponga de conexion", ToastLength.Long);
                        oToast.Show();
                    }

                    GestorArchivos.CloseZonaRevision(true);

                    // The reopened revision becomes editable, and the send-all-zones button
                    // follows the same flag.
                    bEditable = true;
                    oAdapter.Editable = bEditable;
                    FindViewById<ImageView>(Resource.Id.cmdEnviarDatosTodasZonas).Enabled = bEditable;
                    Global.QuitarFijacionRotacion(this);
                    DataProvider.cerrando_revision = false;

                    // The activity is restarted before the sync timer is turned back on and work
                    // is recorded for codigo_revision.
                    RestartActivity();

                    SincroTimer.Activado = true;
                    ControlActividad.RegistrarTrabajandoAutomatico(this, codigo_revision);
                }
                else
                {
                    UIHelper.FinalizarProgressBar();

                    // On failure only the progress bar is closed, and mensaje is shown when it is
                    // non-empty.
                    if (mensaje != "")
                    {
                        Consola.MostrarMensaje(mensaje);
                    }
                }
                // Reset on both branches, so a failed reopen does not leave the flag set.
                DataProvider.cerrando_revision = false;

            }), tokenTask);
        }
    }

    /// <summary>
    /// The [Activity] attribute registers this list screen for RevisionHistoricoCentro records with
    /// Android; its constructor adds nothing, so all behaviour comes from ListadoGeneral.
    /// </summary>
    [Activity]
    internal class ListadoRevisionesAnteriores : ListadoGeneral<RevisionHistoricoCentro>
    {
        public ListadoRevisionesAnteriores()
        {
        }
    }
}
