/*
 * Synchronizes the jobs list with the server in two phases, then reports the result on screen.
 * IniciarActualizarLista first uploads the pending change file of each downloaded preventive
 * revision shown in the list, for both its zone-less part and each zone, when the server answers.
 * It then opens the general offline repository and pushes its pending changes. Only when that push
 * reports exactly 100 does it download a list of tables. Texts and a percentage go back through
 * ref arguments, and FinIniciarActualizarLista shows them on the UI thread.
 * DataProvider.SincronizarAlSalirRevision is restored on every path, DataService.PermitirGuardar
 * is true only around each save, and each GestorArchivos revision file is closed before the next
 * is opened; the rest opens correctives, notices and pickups, and drives one progress dialog.
 */
using Android.Content;
using System;
using System.Collections.Generic;
using System.Linq;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using Android.App;
using BaseNegocio;
using Entidades;
using Negocio;
using Data;
using Android.OS;
using System.Threading.Tasks;
using Android.Locations;
using Android.Graphics;
using System.Security.Cryptography;
using Color = Android.Graphics.Color;
using System.Net.Http;
using Newtonsoft.Json;
using System.Data;
using Datos;
using Plugin.Media;
using Plugin.Media.Abstractions;
using static Android.Resource;
using static Xamarin.Essentials.Permissions;
using System.Drawing;
using System.Web;
using static Android.Views.View;

using Android.Net;
using Android.Content.Res;

using Environment = System.Environment;
using File = System.IO.File;
using Xamarin.Essentials;

namespace aaaaaaaaaaaaaa
{
    public partial class Trabajos : Activity, ILocationListener
    {
        // Fields of Trabajos.
        private ProgressDialog _progressDialog;
        private string mensaje_sincronizacion = "";
        private string mensaje_privolor = "";
        private double pPorcSincro;
        private bool todo;
        /// <summary>
        /// Counts pending ZonaDetalleRevision rows through filter strings in the upload loop. It
        /// has to be assigned before a sync reaches that loop, or GetCount throws a
        /// NullReferenceException that the inner catch only logs.
        /// </summary>
        private ZonaDetalleRevisionNE oZonaDetalleRevisionNE;
        /// <summary>
        /// Built with the parameterless constructor while the activity is created, so posted
        /// actions run on that thread's looper; FinIniciarActualizarLista posts its delayed reset
        /// of StopLoading here.
        /// </summary>
        private Handler mHandler = new Handler();
        /// <summary>
        /// True only while IniciarActualizarLista runs; the outer finally sets it back to false
        /// whether the method returns or throws.
        /// </summary>
        private bool sincronizando;

        /// <summary>
        /// Returns true only when the general push reports 100 and the table download runs without
        /// an exception, even if a revision file kept changes or the download text is not "OK".
        /// Every other path returns false and leaves the reason in mensaje_sincronizacion. The ref
        /// parameters mensaje_sincronizacion and pPorcSincro hide the fields with the same names,
        /// so assignments go to whatever the caller passed.
        /// </summary>
        bool IniciarActualizarLista(bool pCompleta, bool pTodo, ref string mensaje_sincronizacion, ref string mensajeprivoLor, ref double pPorcSincro, bool pPuedeSincronizar = false, List<string> pListaTablas = null, bool pForzarDescargaCompleta = false)
        {
            // Saved before anything changes, so the outer finally can put back the caller's value
            // on success, early return or exception.
            bool bOldValueSincronizarAlSalirRevision = DataProvider.SincronizarAlSalirRevision;
                 
            try
            {   double dPorc = 0, dPorcSincroRevision = 0;
                int iCount = 0;
                // When set, the general phase is skipped completely and the method ends with
                // sincro_revisiones as the message and false as the result.
                bool HuboErrorSincro = false;
                string sincro_revisiones = "";
                // Non-empty once a revision file still has changes after its save. It does not
                // stop the general phase, but later it becomes mensaje_revisiones and blocks the
                // final GuardarCambiosLocalesGeneralDirecto.
                string errorOffLine = "";
                // Cleared on each run, so a message from an earlier sync never survives into this
                // one.
                mensaje_revisiones = "";

                Global.PerformanceMonitor.StartTrackingProcess("");
               
                // Activando esta variable permitimos guardar cuando esta inmerso en ArchivoDat que es donde estamos superponiendo el archivo de cambios revisiones
                // para despues restaurarlo
                DataProvider.SincronizarAlSalirRevision = true;

                try
                {
                    // DataProvider.Sincronizando is forced off while this activity's own flag goes
                    // on for the whole run.
                    DataProvider.Sincronizando = false;
                    sincronizando = true;

                    #region Sincronizar Datos de Revisiones
                    // Builds the adapter's list from oListTrabajos when the adapter exists but
                    // never got one, so the count below sees the jobs on screen. If both lists are
                    // null, the next line throws and the inner catch only logs, so the flow goes
                    // straight on to the general phase.
                    if (adapter != null && adapter.ListaTrabajos == null && oListTrabajos != null)
                    {
                        adapter.ListaTrabajos = new List<object>();
                        foreach (var trabajo in oListTrabajos)
                            adapter.ListaTrabajos.Add(trabajo);
                    }

                    // The upload phase runs only with an adapter holding at least one job; with an
                    // empty list the method goes directly to the general phase.
                    if (adapter != null && adapter.ListaTrabajos.Count > 0)
                    {
                        // After this connection attempt, Desconectado tells whether the server can
                        // be reached for the rest of the phase.
                        Sincronizacion.SyncroServiceCliente.Conectar(false, 6000, true);

                        if (!Sincronizacion.SyncroServiceCliente.Desconectado)  // hay conexion
                        {
                            // The sync timer is switched off for the upload; this method does not
                            // switch it back on.
                            SincroTimer.Activado = false;

                            List<RevisionPlanificadaTecnico> oListaPreventivos = new List<RevisionPlanificadaTecnico>();
                            // Compares the runtime type name exactly, so only items whose type is
                            // exactly RevisionPlanificadaTecnico are picked; items of any other
                            // type, derived ones included, stay out.
                            oListaPreventivos = oListTrabajos.Where(t => t.Item.GetType().Name == "RevisionPlanificadaTecnico").Select(t => t.Item).Cast<RevisionPlanificadaTecnico>().ToList();

                            // Debido a que los preventivos pueden realizar traspasos y añadir equipamiento si se realiza una sincronizacion todo
                            // solo a los trabajos mostrados en el listado, se corre el peligro de subir un cambio en el traspaso sin haber creado previamente el equipamiento en el destino
                            // es por ello que sincronizamos primero los preventivos en su totalidad(por si alguno pidio equipamiento nuevo en otro destino, al traspasar no
                            // produzca un error al no tener asignado el centro todavia al tecnico).
                            // Por ello sincronizo igual los los preventivos aqui antes de continuar con la carga de todos los cambios pendientes

                            List<RevisionPlanificadaTecnico> oListaRevisiones = new List<RevisionPlanificadaTecnico>();

                            // Maps a revision Codigo to the zones of its centre for which that
                            // revision is already stored locally; the second loop reads it back by
                            // code.
                            Dictionary<string, List<Zona>> oDicZonaCodigoRevision = new Dictionary<string, List<Zona>>();

                            Negocio.Global.StopClock("Fin Obtener Preventivos en los trabajos");

                            // All zones are read once, sorted by description, and then filtered in
                            // memory for each revision, so storage is not queried again per
                            // preventive.
                            List<Zona> oListaZonasAll = oZonaNE.GetAll("", "descripcion ASC");
                            Negocio.Global.StopClock("Fin Obtener Zonas");

                            foreach (RevisionPlanificadaTecnico oRevisionAux in oListaPreventivos)
                            {
                                // Confeccionar posibles idZonas
                                List<Zona> oListaZonas = new List<Zona>();

                                // Keeps only the zones of the revision's own centre; a centre
                                // without zones leaves the revision out of the upload.
                                List<Zona> oListaZonas2 = oListaZonasAll.AsEnumerable().Where(z => z.IdObjCentro == oRevisionAux.IdObjCentro).ToList();
                                if (oListaZonas2.Count > 0)
                                {

                                    foreach (Zona oZonaAux in oListaZonas2)
                                    {

                                        // The ID this returns is not kept; the IDs used for
                                        // opening files are built again in the second loop.
                                        GestorArchivos.GenerateIDArchivoRevision(oRevisionAux.IdObjCentro, oRevisionAux.Periodicidad.IdObjeto, oRevisionAux.FechaPrevista.ToUniversalTime().ToShortDateString2(), oZonaAux.IdObjeto, oRevisionAux.Codigo);

                                        // A zone counts only when the revision exists locally for
                                        // that centre, date, periodicity, zone and code, so zones
                                        // that were never downloaded are not opened.
                                        if (oRevisionNE.ExisteRevision(oZonaAux.IdObjCentro, oRevisionAux.FechaPrevista, oRevisionAux.Periodicidad.IdObjeto, oZonaAux.IdObjeto, oRevisionAux.Codigo))
                                        {
                                            oListaZonas.Add(oZonaAux);
                                        }
                                    }

                                    // A revision with no matching zone is not added, so neither
                                    // its zone-less part nor any zone is uploaded.
                                    if (oListaZonas.Count > 0)
                                    {
                                        oListaRevisiones.Add(oRevisionAux);

                                        // On a duplicate Codigo the later zone list replaces the
                                        // earlier one, but both revisions stay in
                                        // oListaRevisiones. With two preventives coded "A", the
                                        // second loop runs twice over the same zone list.
                                        if (oDicZonaCodigoRevision.ContainsKey(oRevisionAux.Codigo))
                                            oDicZonaCodigoRevision.Remove(oRevisionAux.Codigo);
                                        oDicZonaCodigoRevision.Add(oRevisionAux.Codigo, oListaZonas);
                                    }
                                }

                            }
                            Negocio.Global.StopClock("Fin Buscar Zonas de Preventivos que ya fueron descargados");

                            // Second pass. For each revision, the zone-less part is sent first,
                            // then every zone still listed as pending.
                            foreach (RevisionPlanificadaTecnico oRevisionAux in oListaRevisiones)
                            {
                                if (oDicZonaCodigoRevision.ContainsKey(oRevisionAux.Codigo))
                                {
                                    List<Zona> oListaZonas = oDicZonaCodigoRevision[oRevisionAux.Codigo];

                                    // 1. Revision sin zona
                                    if (oZonaDetalleRevisionNE.GetCount("CodigoRevision='" + oRevisionAux.Codigo.Replace("'", "''") + "' AND FechaPrevista ='" + oRevisionAux.FechaPrevista.ToUniversalTime().ToShortDateString2() + "' AND EsZona=0 " +
                                                   " AND IdObjCentro=" + oRevisionAux.IdObjCentro.ToString()) > 0)
                                    {
                                        // Zone 0 identifies the part of the revision that has no
                                        // zone.
                                        string idRevisionGeneral = GestorArchivos.GenerateIDArchivoRevision(oRevisionAux.IdObjCentro, oRevisionAux.IdObjPeriodicidad, oRevisionAux.FechaPrevista.ToUniversalTime().ToShortDateString2(), 0, oRevisionAux.Codigo);

                                        // Goes ahead only when a change file exists; otherwise
                                        // nothing is sent and neither counter moves.
                                        if (GestorArchivos.ExisteArchivoCambiosRevision())
                                        {
                                            //Abrir el archivo de Cambios de Zona
                                            if (GestorArchivos.dicArchivosRevision.ContainsKey(idRevisionGeneral ))
                                            {
                                                GestorArchivos.ArchivoDatRevision.Ds = GestorArchivos.dicArchivosRevision[idRevisionGeneral];
                                                GestorArchivos.CargarArchivoCambiosRevision(idRevisionGeneral, false, "", false);
                                            }
                                            else
                                            {
                                                DataProvider.Open(oRevisionAux.IdObjCentro, oRevisionAux.IdObjPeriodicidad, oRevisionAux.FechaPrevista, 0, oRevisionAux.Codigo, true);

                                            }

                                            // Saving is allowed only around the upload call and
                                            // switched off right after, so nothing else can write
                                            // while the flag is off.
                                            Data.DataService.PermitirGuardar = true;

                                            bool bDescargando = false;
                                            DateTimeOffset? oFechaZonaServer = null;
                                            // The save fills sincro_revisiones, the privoLor text
                                            // and dPorcSincroRevision through ref; the two local
                                            // values only satisfy its signature.
                                            Global.GuardarRevision("", 0, ref oFechaZonaServer, ref bDescargando, ref sincro_revisiones, ref mensajeprivoLor, ref dPorcSincroRevision, false, false);

                                            Data.DataService.PermitirGuardar = false;

                                            // Rows still changed after the save were not accepted
                                            // by the server. The message is set, but the loop goes
                                            // on with the next file.
                                            if (GestorArchivos.ArchivoDatRevision.Ds.HasChanges())
                                            {
                                                errorOffLine = "Hubo un problema para enviar los datos pendientes al servidor. Intente nuevamente";
                                            }

                                            // Example: two files reported 100 and 50, so dPorc
                                            // ends at 150 and iCount at 2, which gives an average
                                            // of 75.
                                            dPorc += dPorcSincroRevision;
                                            iCount++;

                                            //Se cierra el archivo de Zona 
                                            GestorArchivos.CloseZonaRevision(true);
                                        }
                                    }


                                    //////////////////////////// Revisiones  con zona
                                    if (oListaZonas.Count > 0)
                                    {
                                        // Each zone is sent only when ZonaDetalleRevision still
                                        // lists it as pending (EsZona=1), so zones with nothing to
                                        // send are never opened.
                                        foreach (Zona oZonaAux in oListaZonas)
                                        {
                                            //  Existe esta revision con esta zona como pendiente de sincronizar ?
                                            if (oZonaDetalleRevisionNE.GetCount("CodigoRevision='" + oRevisionAux.Codigo.Replace("'", "''") + "' AND EsZona=1 AND IdObjZona=" + oZonaAux.IdObjeto + " AND IdObjCentro=" +
                                                                                 oRevisionAux.IdObjCentro + " AND FechaPrevista='" + oRevisionAux.FechaPrevista.ToUniversalTime().ToShortDateString2() + "'") > 0)
                                            {
                                                // Built with the real zone ID, so each zone has its
                                                // own change file, apart from the zone-less one.
                                                string idZona = GestorArchivos.GenerateIDArchivoRevision(oRevisionAux.IdObjCentro, oRevisionAux.IdObjPeriodicidad, oRevisionAux.FechaPrevista.ToUniversalTime().ToShortDateString2(), oZonaAux.IdObjeto, oRevisionAux.Codigo);

                                                if (GestorArchivos.ExisteArchivoCambiosRevision())
                                                {
                                                    // Abrir el archivo de Cambios de Zona que ya se abrio antes durante el barrido inicial de Batch
                                                    if (GestorArchivos.dicArchivosRevision.ContainsKey(idZona))
                                                    {
                                                        GestorArchivos.ArchivoDatRevision.Ds = GestorArchivos.dicArchivosRevision[idZona];
                                                        GestorArchivos.CargarArchivoCambiosRevision(idZona, false, "", false);
                                                        Negocio.Global.StopClock("Fin cargar cambios de la revision " + oRevisionAux.Codigo );
                                                    }
                                                    else
                                                    {
                                                        DataProvider.Open(oRevisionAux.IdObjCentro, oRevisionAux.IdObjPeriodicidad, oRevisionAux.FechaPrevista, oZonaAux.IdObjeto, oRevisionAux.Codigo, true);
                                                        Negocio.Global.StopClock("Fin abrir repositorio de revision " + oRevisionAux.Codigo);
                                                    }

                                                    //Se abre la Zona correspondiente e intenta sincronizar al servidor los datos pendientes de esa Zona 

                                                    Data.DataService.PermitirGuardar = true;
                                                    // Unlike the zone-less part, zones go through
                                                    // Guardar. When that upload is skipped, it reports
                                                    // 0, which still counts as one file in the average.
                                                    Guardar(ref dPorcSincroRevision);

                                                    Data.DataService.PermitirGuardar = false;

                                                    // Checks for null first, since after Guardar the
                                                    // dataset may be missing; a dataset that still has
                                                    // changes marks the run as having pending data.
                                                    if (GestorArchivos.ArchivoDatRevision.Ds != null && GestorArchivos.ArchivoDatRevision.Ds.HasChanges())
                                                    {
                                                        errorOffLine = "Hubo un problema para conectarse al servidor al enviar los datos. Por favor intente nuevamente";
                                                    }
                                                    dPorc += dPorcSincroRevision;
                                                    iCount++;

                                                    // Se cierra la Zona correspondiente
                                                    GestorArchivos.CloseZonaRevision(true);
                                                }

                                            } // if ExisteCambios

                                        } // foreach  Zonas

                                    }
                                }


                            }

                            Negocio.Global.StopClock("Fin Buscar todos los cambios pendientes de todas las zonas ya descargadas de revisiones y enviar al servidor");
                        }  // Fin Si hay conexion
                        else
                        {
                            // Without a connection, both texts carry the same advice and
                            // HuboErrorSincro ends the run after the finally, without touching
                            // general data.
                            sincro_revisiones = "No se puede conectar con el servidor. Verifique su conexion a internet e intente nuevamente. Si el problema persiste verifique el estado del servidor";
                            errorOffLine = "No se puede conectar con el servidor. Verifique su conexion a internet e intente nuevamente. Si el problema persiste verifique el estado del servidor";
                            HuboErrorSincro = true;
                        }
                    }

                    #endregion
                }
                catch (OutOfMemoryException exo)
                {
                    // After telling the user about memory, the general ArchivoDat is reloaded.
                    // HuboErrorSincro stays false, so the general phase still runs.
                    Consola.MostrarMensaje("Memoria insuficiente, el volumen de Datos Local supera lo que puede manejar su Dispositivo.Si ha Sincronizado todo correctamente pruebe a Borrar los Datos de la APP para reducir su volumen de Datos Local.Si persiste el problema hable con Oficina para reducir el Volumen de Trabajos asignados a su Técnico");

                    // A failed reload is swallowed so that the general phase can still try to run.
                    try
                    {
                        GestorArchivos.CargarArchivoDat(false, "");
                    }
                    catch (Exception exf)
                    {

                    }

                }
                catch (System.Exception ex)
                {
                    Consola.WriteLine(ex.Message);
                    // Only this exact text, after trimming, counts as a connection failure. Any
                    // other exception is only logged and the flow goes on to the general phase.
                    if (ex.Message.Trim() == "No se ha podido sincronizar. Por favor Intente nuevamente")  // forzando un error offLine de conexion en  Listado
                    {
                        errorOffLine = "Hubo un problema para conectarse al servidor al enviar los datos. Por favor intente nuevamente";
                        HuboErrorSincro = true;
                    }
                }
                finally
                {
                      // Closes any revision file that an exception left open, before the general
                      // repository is used.
                      GestorArchivos.CloseZonaRevision(true);
                }
            

                // Convert.ToInt32 rounds halves to even, so an average of 74.5 gives 74 and 75.5
                // gives 76. With no file sent, the caller's value is kept.
                if (iCount > 0)
                    pPorcSincro = Convert.ToInt32(dPorc / iCount);

                if (HuboErrorSincro == false)
                {
                    // Per the comment below, 1 means unsynced local changes from the last save;
                    // any other state writes nothing here.
                    int iEstado = Data.DataService.AbrirModoOffLineGeneral();

                    Negocio.Global.StopClock("Fin abrir y cargar datos desde repositorio general desde fichero");

                    if (iEstado == 1)   // hay cambios locales del ultimo guardado que no se ha sincronizado
                    {
                        Global.GuardarCambiosLocalesGeneralDirecto();
                    }

                    try
                    {
                        // Closed again so that no revision file is open while the general data is
                        // pushed.
                        GestorArchivos.CloseZonaRevision(true);

                        double dPorcSincro = 0;
                        string mensaje_sincro = "";

                        // Intenta sincronizar los cambios existentes en XML local general de Config, Acc Correctivas, Avisos, Recogidas Entregas y Reparaciones
                        Datos.Consola.WriteLine("intentando sincronizar datos generales pendientes");

                        // The device ID is filled from this activity only when it is empty, before
                        // the general push needs it.
                        if (Sincronizacion.SyncroServiceCliente.DeviceID == "")
                        {
                            Sincronizacion.SyncroServiceCliente.DeviceID = Global.getDeviceID(this);
                        }

                        // The push fills dPorcSincro: 100 means everything was sent, a value
                        // between 0 and 100 a partial send, and 0 nothing sent.
                        DataProvider.GuardarGeneral(ref dPorcSincro, ref mensaje_sincro, ref mensajeprivoLor); // Sincronizar los cambios AddChanges del archivo Dat solo de las tablas acc Correc, Avisos.,etc


                        // The comparison is exact, so only a full 100 leads to the table download.
                        if (dPorcSincro == 100) // todo ok conexion-sincro
                        {
                            Datos.Consola.WriteLine("Enviandos cambios generales correcto");


                            List<string> lstTablas = new List<string>();

                            // When the caller gives no list, this default set is used. When a list
                            // is given, it replaces the set completely, and pTodo, the privoLor
                            // config and the warehouse checks do not apply.
                            if (pListaTablas == null)
                            {
                                #region lista de tablas
                                // Tables go into the list in the order added here, and
                                // SincronizarRevisiones gets them in that order.
                                lstTablas.Add("TablaSincronizar");
                                lstTablas.Add("RegistroEliminado");

                                lstTablas.Add("Cliente");
                                lstTablas.Add("Centro");
                                lstTablas.Add("Periodicidad");
                                lstTablas.Add("AtributoRevision");
                                lstTablas.Add("RevisionesPlanificadasTecnico");
                                lstTablas.Add("TipoEquipamiento");
                                lstTablas.Add("ConfTipoEq");
                                lstTablas.Add("ValorPredefinidoAtrib");
                                lstTablas.Add("TecnicoGrupoTecnico");
                                lstTablas.Add("ConfValor");
                                lstTablas.Add("Config");
                                lstTablas.Add("Tecnico");
                                lstTablas.Add("Zona");
                                lstTablas.Add("GrupoEquipamiento");
                                lstTablas.Add("ZonaDetalleRevision");
                                lstTablas.Add("GrupoTecnico");
                                lstTablas.Add("ResultadoRevisionAnomalia");
                                lstTablas.Add("ProgramacionCentro");
                                lstTablas.Add("MotivoBajaEquipamiento");
                                lstTablas.Add("ZonaDetalleAnomalia");
                                lstTablas.Add("Serie");
                                lstTablas.Add("TipoAccionIncidencia");
                                lstTablas.Add("TipoFallo");
                                lstTablas.Add("TipoEquipamientoZona");
                                lstTablas.Add("EquipamientoGeneral");
                                lstTablas.Add("ProcesoPeriodico");
                                lstTablas.Add("Correccion");
                                lstTablas.Add("CorreccionAtributoRevision");
                                lstTablas.Add("Almacen");
                                lstTablas.Add("TrackingEquipamiento");
                                lstTablas.Add("Recogida");
                                lstTablas.Add("RecogidaEquipamiento");
                                lstTablas.Add("RecogidaEquipamientoPropio");
                                lstTablas.Add("Taller");
                                lstTablas.Add("TallerEquipamiento");
                                lstTablas.Add("Entrega");
                                lstTablas.Add("EntregaEquipamiento");
                                lstTablas.Add("EntregaEquipamientoPropio");
                                lstTablas.Add("Servicio");
                                lstTablas.Add("ServicioTrabajo");
                                // With pTodo, the corrective-action and notice tables are
                                // downloaded as well.
                                if (pTodo)
                                {
                                    lstTablas.Add("AccionCorrectiva");
                                    lstTablas.Add("AccionCorrectivaEquipamiento");
                                    lstTablas.Add("AccionCorrectivaTiempo");
                                    lstTablas.Add("AccionCorrectivaMaterial");
                                    lstTablas.Add("AccionCorrectivaImagen");
                                    lstTablas.Add("Producto");
                                    lstTablas.Add("AccionCorrectivaEquipamientoImagen");
                                    lstTablas.Add("Aviso");
                                    lstTablas.Add("AvisoActividad");
                                    lstTablas.Add("AvisoDocumento");
                                    lstTablas.Add("Severidad");

                                }
                                lstTablas.Add("GastoActividad");
                                lstTablas.Add("GastoActividadDocumento");
                                lstTablas.Add("TipoGastoActividad");
                                lstTablas.Add("ParteDiarioAsistencia");
                                lstTablas.Add("ParteDiarioAsistenciaTecnico");
                                lstTablas.Add("ParteDiarioAsistenciaTecnicoHorario");
                                lstTablas.Add("ParteDiarioAsistenciaMaterial");
                                lstTablas.Add("ZALLENEX_Averia");

                                // The config is loaded lazily, only the first time. If it is still
                                // null, the privoLor and stock tables are left out.
                                if (oConfig == null)
                                    oConfig = oConfigNE.Get();
                                if (oConfig != null && oConfig.SyncroprivoLor == 1)
                                {
                                    lstTablas.Add("SyncprivoLor");
                                }

                                bool bTieneAlmacen = false;
                                // Asked every time, but it only matters when privoLor sync is
                                // turned on in the config.
                                bTieneAlmacen = Negocio.TecnicoNE.TieneAlmacen();
                                // Stock tables need both privoLor sync turned on and a technician
                                // with a warehouse.
                                if (oConfig != null && oConfig.SyncroprivoLor == 1 && bTieneAlmacen)
                                {
                                    lstTablas.Add("StockMovil");
                                    lstTablas.Add("StockMovilLotes");
                                    lstTablas.Add("StockMovilAsignado");
                                }




                                lstTablas.Add("CentroHorario");
                                lstTablas.Add("TipoBloqueo");
                                lstTablas.Add("RegistroTiempoTrabajo");
                                lstTablas.Add("RegistroTiempoTrabajoDetalle");
                                lstTablas.Add("MaterialTipoFallo");
                                lstTablas.Add("PlanificacionTrabajoTecnico");
                                lstTablas.Add("TipoTrabajoRegistroTiempoTrabajo");
                                lstTablas.Add("SubTipoTrabajoRegistroTiempoTrabajo");
                                lstTablas.Add("SAP_Config");
                                lstTablas.Add("ZALLENEX_Config");
                                lstTablas.Add("Empresa");
                                lstTablas.Add("MaterialRevisionGeneral");
                                lstTablas.Add("ConfiguracionAccionCorrectiva");
                                lstTablas.Add("ResultadoRevisionAccionCorrectiva");
                                lstTablas.Add("TipoHorario");
                                lstTablas.Add("NAVISION_MasterMind_Config");
                                // The planning table is requested only when the MasterMind config
                                // object is already loaded.
                                if (oConfigMasterMind != null)
                                {
                                    lstTablas.Add("NAVISION_MasterMind_Planificacion");
                                }
                                lstTablas.Add("GraficoPunto");
                                lstTablas.Add("GraficoPuntoTabla");

                                lstTablas.Add("ActividadTecnicoTrabajando");
                                lstTablas.Add("MaterialPrevisionEntidadListado");
                                lstTablas.Add("MaterialPrevisionEntidad");
                                lstTablas.Add("DocumentoGlobal");
                                lstTablas.Add("CategoriaDocumento");
                                #endregion
                            }
                            else
                            {
                                // The caller's own list is passed on as it is, not a copy.
                                lstTablas = pListaTablas;
                            }

                            // Cleared so that a text left from the upload phase cannot be mistaken
                            // for the result of the download.
                            sincro_revisiones = "";
                            DataProvider.SincronizarRevisiones(ref sincro_revisiones, ref mensajeprivoLor, DataProvider.GetUser(), DataProvider.GetPass(), lstTablas, true, false, pForzarDescargaCompleta);
                            Negocio.Global.StopClock("Fin SincronizarRevisiones");
                            // Whatever the download reports becomes the caller's message, even
                            // when errorOffLine is set.
                            mensaje_sincronizacion = sincro_revisiones;
                            // A revision file that kept changes takes priority: it becomes
                            // mensaje_revisiones, and local general changes are not saved
                            // directly.
                            if (errorOffLine != "")
                            {
                                mensaje_revisiones = errorOffLine;
                            }
                            else if (mensaje_sincronizacion == "OK" || mensaje_sincronizacion == "")
                            {
                                // Local general changes are written directly only after a download
                                // reported "OK" or nothing.
                                Global.GuardarCambiosLocalesGeneralDirecto();
                            }
                            
                            // Returned even when the download text is an error, as long as no
                            // exception was thrown.
                            return true;
                        }
                        else
                        {
                            // Example: a push at 40 sends the user "Se han enviado un 40%..." and
                            // asks them to sync again.
                            if (dPorcSincro > 0 && dPorcSincro < 100) // Cambios Sincronizados con exito parciales
                            {
                                mensaje_sincronizacion = "Se han enviado un " + dPorcSincro.ToString() + "% de los datos pendientes. Vuelva a oprimir el icono de sincronizar para intentar enviar los datos restantes ";
                            }
                            else // Cambios No sincronizados
                            {
                                // The push's own message, when there is one, replaces the text
                                // left by the upload phase.
                                if (mensaje_sincro != "")
                                    sincro_revisiones = mensaje_sincro;


                                // "KO" stands for a sync already in progress and is turned into a
                                // wait-and-retry message.
                                if (sincro_revisiones == "KO")
                                {
                                    sincro_revisiones = "Existe una sincronizacion en curso sin completar. Espere un momento y vuelva a intentarlo";
                                    mensaje_sincronizacion = "Existe una sincronizacion en curso sin completar. Espere un momento y vuelva a intentarlo";
                                }
                                else
                                {
                                    // Texts mentioning "object" (checked case-insensitively) are
                                    // replaced by the generic connection message, as is an empty
                                    // text.
                                    if (mensaje_sincro != "" && !mensaje_sincro.ToLower().Contains("object"))
                                        mensaje_sincronizacion = mensaje_sincro;
                                    else
                                        mensaje_sincronizacion = "No se ha podido conectar al servidor para sincronizar. Por favor Intente nuevamente";

                                    // Checked last so that a text mentioning "xml" always ends up
                                    // as the connection-cut message, whatever was chosen above.
                                    if (sincro_revisiones.ToLower().Contains("xml"))
                                    {
                                        mensaje_sincronizacion = "Ha ocurrido un error producido por un corte de conexion durante la descarga de los datos desde el servidor. Por favor vuelva a intentarlo";
                                    }
                                }

                            }
                            return false;
                        }
                    }
                    catch (System.Exception ex)
                    {
                        // The exception text is mapped the same way as the push results: "KO" and
                        // any text mentioning "xml" get user messages.
                        mensaje_sincronizacion = ex.Message;
                        if (mensaje_sincronizacion == "KO")
                            mensaje_sincronizacion = "Existe una sincronizacion en curso sin completar. Espere un momento y vuelva a intentarlo";

                        if (mensaje_sincronizacion.ToLower().Contains("xml"))
                        {
                            mensaje_sincronizacion = "Ha ocurrido un error producido por un corte de conexion durante la descarga de los datos desde el servidor. Por favor vuelva a intentarlo";
                        }

                        return false;
                    }
                }

                // Reached only when HuboErrorSincro is set, so the message is the no-connection
                // text or the offline error.
                mensaje_sincronizacion = sincro_revisiones;
                return false;

            }
            catch (System.Exception ex)
            {
                // Exceptions outside the inner blocks end here and always return false.
                mensaje_sincronizacion = ex.Message;

                if (mensaje_sincronizacion.ToLower().Contains("xml"))
                {
                    mensaje_sincronizacion = "Ha ocurrido un error producido por un corte de conexion durante la descarga de los datos desde el servidor. Por favor vuelva a intentarlo";
                }

                Consola.WriteLine("Error al sincronizar desde el listado " + ex.Message);

                // Checked after the "xml" mapping, so a text holding both "xml" and
                // ERROR_APP_PROCESS has already been replaced and does not get this message.
                if (mensaje_sincronizacion.Contains("ERROR_APP_PROCESS"))
                {
                    mensaje_sincronizacion = "Se ha producido un error de ejecución debido a un cierre repentino del proceso de la App Telrator que fue originado por Android. Reinicie la App y verifique los ultimos datos registrados";
                }

                return false;

            }
            finally
            {
                try
                {
                    // Forces a collection after a sync that loaded whole datasets; any exception
                    // from it is swallowed so that the restores below still run.
                    GC.Collect();
                }
                catch (Exception ext) { }

                // Puts back the value saved at the start, on every path out of the method.
                DataProvider.SincronizarAlSalirRevision = bOldValueSincronizarAlSalirRevision;

                sincronizando = false;
            }



        }
        
        /// <summary>
        /// Pushes the current revision data through UpdateSincroClienteServidor and returns its
        /// Terminado flag. pPorc gets the client-server percentage, and the revision percentage and
        /// the message texts are dropped. If the timer is busy, nothing is sent, pPorc becomes 0
        /// and the result is false.
        /// </summary>
        public bool Guardar(ref double pPorc)
        {
            try
            {

                double dPorcServidorCliente = 0;
                double dPorcRevision = 0;

                // The GPS timer is paused during the upload and turned back on only after a normal
                // return.
                SincroTimerGPS.Activado = false;
                bool Terminado = false;
                bool bDescargando = false;
                // Guardar el resto de tablas aparte de las de Revisiones en ServidorCliente
                if (SincroTimer.Proceso == false)
                {
                    string mensaje_sincronizacion = "";
                    string mensajeprivoLor = "";
                    DateTimeOffset? oFechaZonaServer = null;

                    Terminado = DataProvider.UpdateSincroClienteServidor("", 0, ref oFechaZonaServer, ref bDescargando, false, ref dPorcServidorCliente, ref dPorcRevision, ref mensaje_sincronizacion, ref mensajeprivoLor, true);
                }
                pPorc = dPorcServidorCliente;

                SincroTimerGPS.Activado = true;

                return Terminado;
            }
            catch (System.Exception ex)
            {
                Consola.WriteLine("Error al guardar " + ex.ToString());
                // Rethrown, so IniciarActualizarLista's inner catch sees it and, on the exact "No
                // se ha podido sincronizar" text, marks the run offline.
                throw ex;
            }



        }

       

        /// <summary>
        /// Runs after a sync. It refreshes the list, shows the result and progress in the header,
        /// and may open the privoLor dialog or a failure dialog. It is async void, so its exceptions
        /// never reach the caller.
        /// </summary>
        private async void FinIniciarActualizarLista(string mensaje_sincronizacion, string mensaje_privolor, Dictionary<string, int> oEstadosRevisionAnterior, double pPorcSincro, bool todo = false, bool pSincroAutomatica = false)
        {
            // The background task only posts work to the UI thread, so the await ends once that
            // work has been queued.
            await Task.Factory.StartNew(() =>
            {

                RunOnUiThread(() =>
            {
                CancelarProgreso(null, null);
                // The header's text is saved and written back around the refresh, so it ends as it
                // was whatever the refresh does to it.
                string mensajeYaFueSincronizado = m_oHeaderTrabajosListView.mensajeYaFueSincronizado;
                RefreshListView(todo,false);
                m_oHeaderTrabajosListView.mensajeYaFueSincronizado = mensajeYaFueSincronizado;
                //mostramos y ocultamos la barra de progreso durante un intervalo
                int interval = 4000; // 1000 = 1 seg.

                Handler oHandler = mHandler;
                Action myAction = () =>
                {
                    m_oTablaListView.StopLoading = false;
                };

                m_oHeaderTrabajosListView.Notificacion.Text = mensaje_sincronizacion;
                m_oHeaderTrabajosListView.ProgressBar.Max = 100;
                // The cast truncates, so 75.9 shows as 75.
                m_oHeaderTrabajosListView.ProgressBar.Progress = (int)pPorcSincro;
                oHandler.PostDelayed(myAction, interval);
                // Only one privoLor dialog at a time. A non-null DialogoPrivolor blocks both
                // dialogs.
                if (mensaje_privolor != null && mensaje_privolor.ToLower().StartsWith("sincronizacion_ok") && m_oHeaderTrabajosListView.DialogoPrivolor == null)
                {
                    // Non-breaking-space entities are turned into plain spaces before showing,
                    // since the dialog text is plain, not HTML.
                    mensaje_privolor = mensaje_privolor.Replace("&nbsp;", " ");
                    // This already runs on the UI thread, so Android runs this block right away
                    // instead of queuing it.
                    RunOnUiThread(() =>
                    {
                        AlertDialog.Builder oBuilderPrivolor = new AlertDialog.Builder(this);
                        oBuilderPrivolor.SetView(Resource.Layout.privoLorDialogo);
                        m_oHeaderTrabajosListView.DialogoPrivolor = oBuilderPrivolor.Create();
                        m_oHeaderTrabajosListView.DialogoPrivolor.Show();

                        // 45/50 of the screen width in integer math, for example 1080 × 45 / 50 =
                        // 972 pixels.
                        int available = m_oHeaderTrabajosListView.DialogoPrivolor.Window.WindowManager.DefaultDisplay.Width * 45 / 50;
                        m_oHeaderTrabajosListView.DialogoPrivolor.Window.SetLayout(available, ViewGroup.LayoutParams.WrapContent);
                        TextView pregunta = m_oHeaderTrabajosListView.DialogoPrivolor.Window.FindViewById<TextView>(Resource.Id.titulo_dialogo_privolor);
                        string txt = "";
                        txt = mensaje_privolor;
                        pregunta.TextAlignment = TextAlignment.Center;
                        pregunta.Text = txt;
                        DatosStockServer datosStock = new DatosStockServer();

                        // The box height is 30 percent of that width, truncated: 972 × 0.3 =
                        // 291.6, so 291 pixels.
                        m_oHeaderTrabajosListView.DialogoPrivolor.Window.FindViewById<LinearLayout>(Resource.Id.layout_caja_dialogo_privolor).LayoutParameters.Height = (int)(available * 0.3);

                        ListView lista = m_oHeaderTrabajosListView.DialogoPrivolor.Window.FindViewById<ListView>(Resource.Id.listview_preguntas_privolor);
                        Button botonAceptar = m_oHeaderTrabajosListView.DialogoPrivolor.Window.FindViewById<Button>(Resource.Id.dialogo_privolor_aceptar);
                        botonAceptar.Text = "OK";
                        Button botonComunicacion = m_oHeaderTrabajosListView.DialogoPrivolor.Window.FindViewById<Button>(Resource.Id.dialogo_privolor_comunicacion);
                        botonComunicacion.Visibility = ViewStates.Gone;


                        botonAceptar.Visibility = ViewStates.Visible;


                        // Clearing the reference on OK is what lets a later sync open a dialog
                        // again.
                        botonAceptar.Click += (per, es) =>
                        {

                            m_oHeaderTrabajosListView.DialogoPrivolor.Dismiss();
                            m_oHeaderTrabajosListView.DialogoPrivolor = null;
                        };

                    });
                }
                else if (mensaje_privolor != null && mensaje_privolor.ToLower().StartsWith("sincronizacion_ok") == false && m_oHeaderTrabajosListView.DialogoPrivolor == null && pSincroAutomatica == false)
                {
                        // Joins both texts, for example "A" and "B" become "A. B"; with no sync
                        // text, the privoLor text is shown alone.
                        if (mensaje_sincronizacion != "" && mensaje_privolor != "")
                        {
                            mensaje_sincronizacion = mensaje_sincronizacion + ". " + mensaje_privolor;
                        }
                        else if (mensaje_privolor != "")
                        {
                            mensaje_sincronizacion = mensaje_privolor;
                        }

                        AlertDialog.Builder oDialogoFallo = new AlertDialog.Builder(this);
                        oDialogoFallo.SetTitle("Atencion");
                        oDialogoFallo.SetMessage(mensaje_sincronizacion);
                        oDialogoFallo.SetIcon(Android.Resource.Drawable.IcDialogAlert);

                        // Not cancelable, so it closes only through Aceptar. It is never stored in
                        // DialogoPrivolor, so it does not block later dialogs.
                        oDialogoFallo.SetCancelable(false);
                        oDialogoFallo.SetPositiveButton("Aceptar", (senderAlert, args) =>
                        {
                            if (m_oHeaderTrabajosListView.DialogoPrivolor != null)
                            {
                                m_oHeaderTrabajosListView.DialogoPrivolor.Dismiss();
                                m_oHeaderTrabajosListView.DialogoPrivolor = null;
                            }

                        });
                        oDialogoFallo.Show();
                    }
                });
            });
        }

        /// <summary>
        /// Used as an event handler; unlike FinalizarProgressBar it only dismisses and forgets the
        /// dialog, without disposing it.
        /// </summary>
        public void CancelarProgreso(object sender, EventArgs e)
        {
            try
            {
                if (_progressDialog != null)
                {
                    _progressDialog.Dismiss();
                    _progressDialog = null;
                }
            }
            catch (Exception ex) { }
        }

        /// <summary>
        /// Shows a new progress dialog. With pMostrarAvance it is horizontal, running from 0 to
        /// pMax; without it, the default style is kept. Any exception while building it is
        /// swallowed.
        /// </summary>
        public void CrearProgressBar(string pTitulo, string pMensaje, int pMax, bool pMostrarAvance = true, bool pCancelable = true)
        {
            try
            {
                _progressDialog = new ProgressDialog(this);
                _progressDialog.Indeterminate = false;
                _progressDialog.SetTitle(pTitulo);
                _progressDialog.SetMessage(pMensaje);
                _progressDialog.SetCancelable(pCancelable);
                // Without this user can hide loader by tapping outside screen
                _progressDialog.SetCanceledOnTouchOutside(false);
                _progressDialog.SetIcon(Resource.Drawable.logout);
                if (pMostrarAvance)
                {
                    _progressDialog.Max = pMax;
                    _progressDialog.Progress = 0;
                    _progressDialog.SetProgressStyle(ProgressDialogStyle.Horizontal);
                }
                _progressDialog.Show();
            } catch (Exception ex) { }
        }

        /// <summary>
        /// Each call adds one, so pMax calls fill the bar; with no dialog shown, the call does
        /// nothing.
        /// </summary>
        public void AvanzarProgressBar()
        {
            try
            {
                if (_progressDialog != null)
                    _progressDialog.Progress += 1;
            }
            catch (Exception ex) { }
        }
        /// <summary>
        /// Dismisses, disposes and forgets the dialog, so a later CrearProgressBar starts from a
        /// clean field.
        /// </summary>
        public void FinalizarProgressBar()
        {
            try
            {
                if (_progressDialog != null)
                {
                    _progressDialog.Dismiss();
                    _progressDialog.Dispose();
                    _progressDialog = null;
                }
            }
            catch (Exception ex) { }
        }

        /// <summary>
        /// Opens the corrective-action screen for the given action, or for a new one when it is
        /// null. The tabs' static layout and current button are reset first so the screen starts on
        /// its first tab.
        /// </summary>
        public void EntrarAccionCorrectiva(AccionCorrectiva pAccionCorrectiva)
        {

            try
            {
                // Correctivo
                Intent intent = new Intent();
                MainTabsCorrectivos.intCurrentLayout = 0;
                MainTabsCorrectivos.CurrentButton = null;
                intent = new Intent(this.BaseContext, typeof(MainTabsCorrectivos));
                intent.PutExtra("intTipoContenido", 1);
                if (pAccionCorrectiva == null)
                {
                    // A null action clears the corrective sheet and sends ID 0. This happens
                    // before tipoOrdenTrabajo is read below, so the label and buttons follow the
                    // cleared state.
                    FichasCorrectivo.Limpiar();
                    intent.PutExtra("intIDContenido", 0);
                }
                else
                {
                    intent.PutExtra("intIDContenido", (pAccionCorrectiva).IdObjeto);
                }
                // Type 1 gets the corrective label and equipment button; every other type gets the
                // installation versions.
                if (FichasCorrectivo.tipoOrdenTrabajo == 1)
                {
                    intent.PutExtra("strLblCodigoContenido", "Accion Correctiva:");
                }
                else
                {
                    intent.PutExtra("strLblCodigoContenido", "Instalación:");
                }

                if (FichasCorrectivo.tipoOrdenTrabajo == 1)
                {
                    intent.PutExtra("intIdLayoutBotonUno", Resource.Layout.BtnCorrectivoEquipamiento);
                    intent.PutExtra("intIdLayoutBotonTres", Resource.Layout.BtnCorrectivoEntregaMaterial);
                }
                else
                {
                    intent.PutExtra("intIdLayoutBotonUno", Resource.Layout.BtnCorrectivoEquipamientoInstalacion);
                    intent.PutExtra("intIdLayoutBotonTres", Resource.Layout.BtnCorrectivoEntregaMaterial);
                }

                intent.PutExtra("intIdLayoutBotonCuatro", Resource.Layout.BtnCorrectivoTiempo);
                intent.PutExtra("intIdLayoutBotonCinco", Resource.Layout.BtnCorrectivoImagen);
                intent.PutExtra("intIdLayoutBotonSiete", Resource.Layout.BtnCorrectivoPreview);
                intent.PutExtra("intIdLayoutBotonSeis", Resource.Layout.BtnCorrectivoFirma);

                intent.PutExtra("BotonUnoImg", Resource.Drawable.Eq32h);
                intent.PutExtra("BotonDosImg", Resource.Drawable.general_32);
                intent.PutExtra("BotonTresImg", Resource.Drawable.MateriautilizadoB);
                intent.PutExtra("BotonCuatroImg", Resource.Drawable.reloj_32h);
                intent.PutExtra("BotonCincoImg", Resource.Drawable.ImgBotonBlack);
                intent.PutExtra("BotonSeisImg", Resource.Drawable.firmageneric);
                intent.PutExtra("BotonSieteImg", Resource.Drawable.pdfh);





                // Together these flags reuse the screen if it already exists and clear the screens
                // above it, instead of stacking a new copy.
                intent.AddFlags(ActivityFlags.SingleTop);
                intent.AddFlags(ActivityFlags.BroughtToFront);
                intent.AddFlags(ActivityFlags.ClearTop);
                // Request code 1000 is also used by EntrarAviso, so the result handler cannot tell
                // the two screens apart by code alone.
                StartActivityForResult(intent, 1000);
                try
                {
                    // Turns off the transition animation; failures are ignored because the screen
                    // has already been started.
                    OverridePendingTransition(0, 0);
                }
                catch (Exception exo) { }
            }
            catch (Exception ex)
            {
                Consola.MostrarMensaje(ex.Message, "Telrator");
            }
        }

        /// <summary>
        /// Opens the notice screen for the given notice, or an empty one when it is null. The
        /// signature button is added only when the config enables the web portal and the notice has
        /// a web user.
        /// </summary>
        public void EntrarAviso(Aviso pAviso)
        {

            try
            {
                Negocio.AvisoNE oAvisoNE = new Negocio.AvisoNE();
                Intent intent = new Intent();
                MainTabsAvisos.intCurrentLayout = 0;
                MainTabsAvisos.CurrentButton = null;
                intent = new Intent(this.BaseContext, typeof(MainTabsAvisos));
                intent.PutExtra("intTipoContenido", 1);
                if (pAviso == null)
                {
                    // A null notice clears the corrective sheet, the same one used for corrective
                    // actions, and sends ID 0.
                    FichasCorrectivo.Limpiar();
                    intent.PutExtra("intIDContenido", 0);
                }
                else
                {
                    intent.PutExtra("intIDContenido", (pAviso).IdObjeto);

                }
                intent.PutExtra("strLblCodigoContenido", "Aviso:");

                intent.PutExtra("intIdLayoutBotonUno", Resource.Layout.BtnAvisoEquipamiento);
                intent.PutExtra("intIdLayoutBotonDos", Resource.Layout.BtnAvisoActividad);
                

                ConfigApp oConfig = oConfigNE.Get();
                int tienePortalWeb = 0;
                int yaEnviadomail = 0;
                DataRow dr = null;
                if (pAviso != null)
                {
                    // Reads the notice row to check its web user. A null row makes the indexer
                    // throw, and the catch below only shows the message.
                    dr = oAvisoNE.GetAviso(pAviso.IdObjeto);
                    // A DBNull or 0 web user leaves yaEnviadomail at 0, so the signature button is
                    // not added.
                    if (dr["IdObjUsuarioWeb"] != DBNull.Value && dr.Field<int>("IdObjUsuarioWeb") != 0)
                    {
                        yaEnviadomail = 1;

                    }
                }
                if (oConfig != null)
                {
                    tienePortalWeb = oConfig.tienePortalWeb;

                }
                // Both conditions must hold; without them no third layout is passed, although an
                // image for that button is still set.
                if (tienePortalWeb == 1 && yaEnviadomail == 1)
                {
                    intent.PutExtra("intIdLayoutBotonTres", Resource.Layout.BtnAvisoFirma);
                }
                intent.PutExtra("intIdLayoutBotonCuatro", Resource.Layout.BtnAvisoMaterial);
                intent.PutExtra("intIdLayoutBotonCinco", Resource.Layout.BtnCorrectivoPreview);

                intent.PutExtra("BotonUnoImg", Resource.Drawable.Eq32h);
                intent.PutExtra("BotonDosImg", 17301623);
                intent.PutExtra("BotonTresImg", 17301545);
                intent.PutExtra("BotonCuatroImg", Resource.Drawable.documentos);
                intent.PutExtra("BotonCincoImg", Resource.Drawable.pdfh);



                intent.AddFlags(ActivityFlags.SingleTop);
                intent.AddFlags(ActivityFlags.ClearTop);
                StartActivityForResult(intent, 1000);
                try
                {
                    OverridePendingTransition(0, 0);
                }
                catch (Exception exo) { }
            }
            catch (Exception ex)
            {
                Consola.MostrarMensaje(ex.Message, "Telrator");
            }
        }

       

        /// <summary>
        /// Static so any activity can open a pickup; the screen starts from the given activity. A
        /// null pickup or one with IdObjeto 0 opens nothing.
        /// </summary>
        public static void EntrarRecogida(Recogida pRecogida, Activity pActivity)
        {

            try
            {
                // Recogida
                Intent intent = new Intent();
                MainTabsRecogidasEntregas.intCurrentLayout = 0;
                MainTabsRecogidasEntregas.CurrentButton = null;
                intent = new Intent(pActivity.BaseContext, typeof(MainTabsRecogidasEntregas));
                intent.PutExtra("intTipoContenido", 1);
                if (pRecogida != null)
                {
                    if (pRecogida.IdObjeto != 0)
                    {
                        intent.PutExtra("intIDContenido", pRecogida.IdObjeto);
                        // The static type is set together with the extra, so the pickup screen
                        // sees type 1 by either route.
                        FichasRecogidaEntrega.tipoTrabajo = 1;
                        intent.PutExtra("tipoTrabajo", 1);
                        intent.PutExtra("intCurrentLayout", 0);
                        intent.PutExtra("strLblCodigoContenido", "Recogida:");
                        intent.PutExtra("intIdLayoutBotonUno", Resource.Layout.RecogidaDetalles);
                        intent.PutExtra("intIdLayoutBotonDos", Resource.Layout.RecogidaEquipamiento);
                        intent.PutExtra("intIdLayoutBotonTres", Resource.Layout.RecogidaEquipamientoPropio);
                        intent.PutExtra("intIdLayoutBotonCuatro", Resource.Layout.FotoRecogidaEntrega);
                        intent.PutExtra("BotonUnoImg", Resource.Drawable.Eq32h);
                        intent.PutExtra("BotonDosImg", Resource.Drawable.MateriautilizadoB);
                        intent.PutExtra("BotonTresImg", Resource.Drawable.MateriautilizadoB);
                        intent.PutExtra("BotonCuatroImg", Resource.Drawable.pdfh);

                        // The user and password are read from DataProvider and passed to the
                        // pickup screen as extras.
                        intent.PutExtra("usuario", DataProvider.GetUser());
                        intent.PutExtra("pass", DataProvider.GetPass());
                        intent.PutExtra("tipoTrabajo", 1);
                        intent.AddFlags(ActivityFlags.SingleTop);
                        intent.AddFlags(ActivityFlags.ClearTop);
                        // Request code 1001, different from the 1000 used by the corrective and
                        // notice screens.
                        pActivity.StartActivityForResult(intent, 1001);
                        try
                        {
                            pActivity.OverridePendingTransition(0, 0);
                        }
                        catch (Exception exo) { }
                    }
                }

            }
            catch (Exception ex)
            {
                Consola.MostrarMensaje(ex.Message, "Telrator");
            }
        }

        /// <summary>
        /// Header of the list. Its notification text, progress bar and DialogoPrivolor reference
        /// are the state FinIniciarActualizarLista reads and writes; a non-null DialogoPrivolor
        /// keeps any other privoLor dialog from opening.
        /// </summary>
        private HeaderTrabajosListView m_oHeaderTrabajosListView;
        /// <summary>
        /// Table view whose StopLoading flag is reset four seconds after a sync result is shown.
        /// </summary>
        private TablaListView m_oTablaListView = new TablaListView();

        /// <summary>Shows the jobs again after a sync (reloaded from the local data).</summary>
        private void RefreshListView(bool pTodo, bool pRotando)
        {
            RefrescarListado();
        }
    }
}
