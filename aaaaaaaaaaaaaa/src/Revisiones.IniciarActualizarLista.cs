/*
 * Pushes each planned revision's pending local changes to the server, then sends the general
 * changes, and, only when those are fully sent, downloads a fixed list of general tables.
 * IniciarActualizarLista walks the planned revisions, and each one has a part without a zone and
 * one part per zone. The part without a zone is sent through Global.GuardarRevision, and each zone
 * part is sent through Guardar. Every part shares the one open revision file in
 * GestorArchivos.ArchivoDatRevision and the dicArchivosRevision cache, which must be opened before
 * the save and closed after it. Results reach the caller only through the ref message and
 * percentage parameters and the boolean return value.
 */
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using Android.App;
using Android.Content;
using Android.Content.Res;
using Android.Locations;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using BaseNegocio;
using Datos;
using Entidades;
using Negocio;
using Sincronizacion;

namespace aaaaaaaaaaaaaa
{
    public partial class Revisiones : Activity, ILocationListener
    {
        /// <summary>
        /// Returns true only when the general send reports 100 percent and the download step
        /// finishes without throwing. Every other outcome returns false, and mensaje_sincronizacion
        /// carries the text to show. pPorcSincro is written only when at least one revision part
        /// was sent; otherwise the caller's value is left unchanged.
        /// </summary>
        private bool IniciarActualizarLista(Boolean pCompleta, Boolean pTodo, ref String mensaje_sincronizacion, ref string pMensajePrivolor, ref double pPorcSincro, Boolean pPuedeSincronizar = false, Boolean pForzarDescargaCompleta = false)
        {

            // Keeps the caller's SincronizarAlSalirRevision value so the outer finally can restore
            // it after the flag is forced to true for the run.
            Boolean bAnt = DataProvider.SincronizarAlSalirRevision;

            try
            {
                double dPorc = 0;
                double dSuma = 0;
                int iCuantos = 0;
                bool bHayError = false;
                string sErrorDesDeRevisiones = "";
                // mensaje_revisiones is a class field that collects upload problems. It is cleared
                // here so a message from an earlier run cannot win over the download result later
                // on.
                mensaje_revisiones = "";
                // Comprobar si hay registros pendientes

                DataProvider.SincronizarAlSalirRevision = true;

                try
                {

                    // The local sincronizando flag marks this activity as busy for the whole run,
                    // and the outer finally sets it back to false on every exit path.
                    DataProvider.Sincronizando = false;
                    sincronizando = true;

                    // With an empty list nothing is uploaded and bHayError stays false, so the
                    // method still moves on to the general send and download.
                    if (adapter.ListaRevisiones.Count > 0)
                    {
                        // Primero comprobar si hay conexion con el servidor
                        SyncroServiceCliente.Conectar();


                        // Conectar runs first, so Desconectado reflects a fresh connection
                        // attempt. When it fails, the else branch sets bHayError, which skips the
                        // whole general stage.
                        if (SyncroServiceCliente.Desconectado == false)
                        {

                            // Paramos el timer durante la sincronizacion
                            SincroTimer.Activado = false;

                            // Cargar las revisiones planificadas

                            foreach (var oItem in oRevisionPlanificadaNE.GetAll(dFechaDesdeActual, dFechaHastaActual, oConfig.RequierePlanificacionTrabajoTecnico, strFiltroRevisiones, "FechaPlanificada ASC"))
                            {
                                // Obtener las zonas
                                var oZonas = oZonaNE.GetAll("IdObjCentro=" + oItem.IdObjCentro.ToString(), "descripcion ASC");

                                // Primero comprobar si hay revision sin zonas (EsZona=0)
                                if (oZonaDetalleRevisionNE.GetCount("CodigoRevision='" + oItem.Codigo.ToString().Replace("'", "''") + "' AND FechaPrevista='" + oItem.FechaPrevista.ToUniversalTime().ToShortDateString2() + "' AND EsZona=0  AND IdObjCentro=" + oItem.Centro.IdObjeto.ToString()) > 0)
                                {
                                    // Hay que sincronizar la revision sin zona
                                    string sClaveArchivoRevision = GestorArchivos.GenerateIDArchivoRevision(oItem.IdObjCentro, oItem.IdObjPeriodicidad, oItem.FechaPrevista.ToUniversalTime().ToShortDateString2(), 0, oItem.Codigo, true);

                                    // Comprobar que haya archivo de cambios pendientes
                                    if (GestorArchivos.ExisteArchivoCambiosRevision())
                                    {

                                        // The key was built with zone 0 and the final flag set to
                                        // true, so it names this revision's part without a zone. A
                                        // cached dataset is reused as Ds before its changes file
                                        // is loaded.
                                        if (GestorArchivos.dicArchivosRevision.ContainsKey(sClaveArchivoRevision))
                                        {
                                            // Vamos a coger el archivo desde el diccionario pq sino no me sincroniza las liquidaciones pendientes
                                            GestorArchivos.ArchivoDatRevision.Ds = (GestorArchivos.dicArchivosRevision[sClaveArchivoRevision]);
                                            // Loads the pending changes file for the same key into
                                            // the dataset that was just assigned.
                                            GestorArchivos.CargarArchivoCambiosRevision(sClaveArchivoRevision);
                                        }
                                        else
                                        {
                                            // With no cached dataset, the revision is opened from
                                            // storage with zone 0, which matches the key generated
                                            // above.
                                            DataProvider.Open(oItem.IdObjCentro, oItem.IdObjPeriodicidad, oItem.FechaPrevista, 0, oItem.Codigo, true);
                                        }

                                        // Saving is allowed only around this single call and is
                                        // switched off again right after it.
                                        Data.DataService.PermitirGuardar = true;
                                        bool bHaCambiado = false;
                                        DateTimeOffset? dDTOInicioActExt = null;
                                        // GuardarRevision writes the sent percentage into dPorc by
                                        // ref, and that value is added to the running average
                                        // below.
                                        Global.GuardarRevision("", 0, ref dDTOInicioActExt, ref bHaCambiado, ref sErrorDesDeRevisiones, ref pMensajePrivolor, ref dPorc, false, false);
                                        Data.DataService.PermitirGuardar = false;

                                        // Changes still pending after the save mean the send did
                                        // not take everything. This records a message but does not
                                        // set bHayError, so the general stage still runs.
                                        if (GestorArchivos.ArchivoDatRevision.Ds.HasChanges())
                                        {
                                            mensaje_revisiones = "Hubo un problema para enviar los datos pendientes al servidor. Intente nuevamente";
                                        }
                                        // Sums the percentage for each part that was sent. For
                                        // example, parts at 100, 50 and 25 give dSuma 175 and
                                        // iCuantos 3.
                                        dSuma = dSuma + dPorc;
                                        iCuantos = iCuantos + 1;
                                        // Closes this part's revision file before the zone loop
                                        // opens the next one, because all parts share the single
                                        // ArchivoDatRevision.
                                        GestorArchivos.CloseZonaRevision(true);
                                    }

                                }

                                // Zones come from the centre of the planned revision, so this loop
                                // runs whether or not the part without a zone was found above.
                                if (oZonas.Count > 0)
                                {
                                    // Si tiene zonas hay que sincronizarlas                                    
                                    foreach (var oZona in oZonas)
                                    {
                                        // Comprobar si tiene cambios pendientes
                                        if (oZonaDetalleRevisionNE.GetCount("CodigoRevision='" + oItem.Codigo.ToString().Replace("'", "''") + "' AND EsZona=1 AND IdObjZona=" + oZona.IdObjeto.ToString() + " AND IdObjCentro=" + oItem.Centro.IdObjeto.ToString() + " AND FechaPrevista='" + oItem.FechaPrevista.ToUniversalTime().ToShortDateString2() + "'") > 0)
                                        {

                                            // Hay que sincronizar la revision de la zona
                                            string sClaveArchivoRevision = GestorArchivos.GenerateIDArchivoRevision(oItem.IdObjCentro, oItem.IdObjPeriodicidad, oItem.FechaPrevista.ToUniversalTime().ToShortDateString2(), oZona.IdObjeto, oItem.Codigo, true);

                                            // Comprobar que haya archivo de cambios pendientes
                                            if (GestorArchivos.ExisteArchivoCambiosRevision())
                                            {

                                                // The same cache check as the part without a zone,
                                                // but the key now carries the zone id, so each zone
                                                // has its own cached dataset.
                                                if (GestorArchivos.dicArchivosRevision.ContainsKey(sClaveArchivoRevision))
                                                {
                                                    // Vamos a coger el archivo desde el diccionario pq sino no me sincroniza las liquidaciones pendientes
                                                    GestorArchivos.ArchivoDatRevision.Ds = (GestorArchivos.dicArchivosRevision[sClaveArchivoRevision]);
                                                    // Loads the changes file for this zone's key into
                                                    // the dataset taken from the cache.
                                                    GestorArchivos.CargarArchivoCambiosRevision(sClaveArchivoRevision);
                                                }
                                                else
                                                {
                                                    // Opens the zone's revision directly when no cached
                                                    // dataset exists for its key.
                                                    DataProvider.Open(oItem.IdObjCentro, oItem.IdObjPeriodicidad, oItem.FechaPrevista, oZona.IdObjeto, oItem.Codigo, true);
                                                }

                                                // Saving is switched on only for the Guardar call,
                                                // as in the branch without a zone.
                                                Data.DataService.PermitirGuardar = true;
                                                // Guardar reports the revision percentage through
                                                // dPorc. If a timer sync is already running it sends
                                                // nothing and writes 0.
                                                Guardar(ref dPorc);
                                                Data.DataService.PermitirGuardar = false;           


                                                // Here Ds is checked for null before HasChanges is
                                                // called. A leftover change again only sets the
                                                // message and does not stop the run.
                                                if (GestorArchivos.ArchivoDatRevision.Ds != null && GestorArchivos.ArchivoDatRevision.Ds.HasChanges())
                                                {
                                                    mensaje_revisiones = "Hubo un problema para conectarse al servidor al enviar los datos. Por favor intente nuevamente";
                                                }
                                                // Counts the zone part in the same average as the
                                                // part without a zone.
                                                dSuma = dSuma + dPorc;
                                                iCuantos = iCuantos + 1;
                                                // The cached dataset for this zone is removed once
                                                // it has been sent, so a later run reads it again
                                                // instead of reusing this copy. Any error from the
                                                // removal is swallowed.
                                                try
                                                {
                                                    // The key is checked first because the dataset may
                                                    // have been opened through DataProvider.Open and
                                                    // never cached.
                                                    if (GestorArchivos.dicArchivosRevision.ContainsKey(sClaveArchivoRevision))
                                                    {
                                                        GestorArchivos.dicArchivosRevision.Remove(sClaveArchivoRevision);
                                                    }
                                                }
                                                catch (Exception ex)
                                                {
                                                }
                                                // Closes the zone's revision file before the next
                                                // zone or revision is opened.
                                                GestorArchivos.CloseZonaRevision(true);
                                            }

                                        }

                                    }

                                }


                            }


                        }
                        else
                        {
                            // No hay conexion
                            sErrorDesDeRevisiones = "No se puede conectar con el servidor. Verifique su conexion a internet e intente nuevamente. Si el problema persiste verifique el estado del servidor...";
                            // The same text is stored in both variables. sErrorDesDeRevisiones is
                            // the one copied to the caller in the bHayError branch further down.
                            mensaje_revisiones = "No se puede conectar con el servidor. Verifique su conexion a internet e intente nuevamente. Si el problema persiste verifique el estado del servidor...";
                            // Marks a connection failure so that neither the general send nor the
                            // download is tried.
                            bHayError = true;
                        }
                    }

                }
                catch (Exception ex)
                {
                    // Only one exact exception text counts as a send failure. Any other exception
                    // is logged and leaves bHayError false, so the general stage still runs.
                    Consola.WriteLine(ex.Message);
                    if (ex.Message.Trim() == "No se ha podido sincronizar. Por favor Intente nuevamente")
                    {
                        // This message goes into mensaje_revisiones, but the bHayError branch
                        // later copies sErrorDesDeRevisiones, not this field.
                        mensaje_revisiones = "Hubo un problema para conectarse al servidor al enviar los datos. Por favor intente nuevamente";
                        bHayError = true;
                    }
                }
                finally
                {
                    // Closes any revision file left open by an exception in the middle of the
                    // loop, so the general stage starts with nothing open.
                    GestorArchivos.CloseZonaRevision(true);
                }

                // The guard avoids dividing by zero when no part was sent.
                if (iCuantos > 0)
                {
                    // Convert.ToInt32 rounds to the nearest integer, with ties going to the even
                    // number. For example, 175 / 3 = 58.33 gives 58, and 62.5 gives 62.
                    pPorcSincro = Convert.ToInt32(dSuma / iCuantos);
                }

                // The general send and the download run only when the connection check and the
                // send-failure text check both passed.
                if (bHayError == false)
                {

                    // When the general offline mode opens with result 1, local general changes are
                    // written before they are sent.
                    if (Data.DataService.AbrirModoOffLineGeneral() == 1)
                    {

                        Datos.Consola.WriteLine("Guardando cambios generales...");
                        Global.GuardarCambiosLocalesGeneralDirecto();
                        Datos.Consola.WriteLine("Cambios guardados correctamente...");
                    }
                    // Exceptions from the general stage are caught here. They return false with a
                    // user message and never reach the outer catch.
                    try

                    {
                        // Cerrar la revision abierta
                        GestorArchivos.CloseZonaRevision(true);

                        // Sincronizar General
                        double dPorcG = 0;
                        string strMensajeError = "";

                        Datos.Consola.WriteLine("intentando sincronizar datos generales pendientes");
                        // The device id is filled in before GuardarGeneral so that the send
                        // carries one.
                        if (SyncroServiceCliente.DeviceID == "")
                        {
                            SyncroServiceCliente.DeviceID = Global.getDeviceID(this);
                        }

                        // GuardarGeneral reports the share of general changes sent in dPorcG and
                        // any error in strMensajeError. Those two values pick the branch below.
                        DataProvider.GuardarGeneral(ref dPorcG, ref strMensajeError, ref pMensajePrivolor);

                        // Comprobar que los cambios generales se hayan enviado correctmaente
                        if (dPorcG == 100)
                        {
                            Datos.Consola.WriteLine("Enviandos cambios generales correcto");
                            // Los cambios generales se han guardado correctamente
                            #region Tablas Sincronizar
                            System.Collections.Generic.List<string> lTablas = new System.Collections.Generic.List<string>();

                            // The list names every table to download in the general step. Entries
                            // added under conditions depend on configuration flags and on the
                            // technician having a warehouse.
                            lTablas.Add("TablaSincronizar");
                            lTablas.Add("RegistroEliminado");

                            lTablas.Add("Cliente");
                            lTablas.Add("Centro");

                            lTablas.Add("Periodicidad");
                            lTablas.Add("AtributoRevision");


                            lTablas.Add("RevisionesPlanificadasTecnico");

                            lTablas.Add("TipoEquipamiento");
                            lTablas.Add("ConfTipoEq");
                            lTablas.Add("ValorPredefinidoAtrib");

                            lTablas.Add("TecnicoGrupoTecnico");


                            lTablas.Add("ConfValor");


                            lTablas.Add("Config");
                            lTablas.Add("Tecnico");
                            lTablas.Add("Zona");
                            lTablas.Add("GrupoEquipamiento");

                            lTablas.Add("ZonaDetalleRevision");

                            lTablas.Add("GrupoTecnico");
                            lTablas.Add("ResultadoRevisionAnomalia");

                            lTablas.Add("ProgramacionCentro");

                            lTablas.Add("MotivoBajaEquipamiento");

                            lTablas.Add("ZonaDetalleAnomalia");

                            lTablas.Add("Serie");
                            lTablas.Add("TipoAccionIncidencia");

                            lTablas.Add("TipoFallo");

                            lTablas.Add("TipoEquipamientoZona");

                            // EquipamientoGeneral is requested only when ActivacionNuevaVersion is
                            // on.
                            if (APP_Config.ActivacionNuevaVersion)
                            {
                                lTablas.Add("EquipamientoGeneral");
                            }

                            lTablas.Add("ProcesoPeriodico");
                            lTablas.Add("Correccion");


                            lTablas.Add("CorreccionAtributoRevision");

                            lTablas.Add("Almacen");
                            lTablas.Add("TrackingEquipamiento");
                            lTablas.Add("Recogida");
                            lTablas.Add("RecogidaEquipamiento");
                            lTablas.Add("RecogidaEquipamientoPropio");
                            lTablas.Add("Taller");
                            lTablas.Add("TallerEquipamiento");
                            lTablas.Add("Entrega");
                            lTablas.Add("EntregaEquipamiento");
                            lTablas.Add("EntregaEquipamientoPropio");

                            lTablas.Add("Servicio");
                            lTablas.Add("ServicioTrabajo");

                            lTablas.Add("GastoActividad");
                            lTablas.Add("GastoActividadDocumento");
                            lTablas.Add("TipoGastoActividad");

                            lTablas.Add("ParteDiarioAsistencia");
                            lTablas.Add("ParteDiarioAsistenciaTecnico");
                            lTablas.Add("ParteDiarioAsistenciaTecnicoHorario");
                            lTablas.Add("ParteDiarioAsistenciaMaterial");

                            lTablas.Add("RegistroTiempoTrabajo");
                            lTablas.Add("RegistroTiempoTrabajoDetalle");

                            lTablas.Add("PlanificacionTrabajoTecnico");

                            lTablas.Add("SAP_Config");
                            lTablas.Add("ZALLENEX_Config");
                            lTablas.Add("TipoTrabajoRegistroTiempoTrabajo");
                            lTablas.Add("SubTipoTrabajoRegistroTiempoTrabajo");

                            lTablas.Add("Empresa");

                            lTablas.Add("MaterialRevisionGeneral");
                            lTablas.Add("ConfiguracionAccionCorrectiva");

                            lTablas.Add("NAVISION_MasterMind_Config");
                            // The planning table is requested only when a MasterMind configuration
                            // object is loaded. The config table itself is always requested.
                            if (oConfigMasterMind != null)
                                lTablas.Add("NAVISION_MasterMind_Planificacion");

                            lTablas.Add("ActividadTecnicoTrabajando");
                            lTablas.Add("GraficoPunto");

                            // The configuration is loaded on demand because the SyncprivoLor and
                            // stock checks below read it.
                            if (oConfig == null)
                            {
                                oConfig = oConfigNE.Get();
                            }

                            // SyncprivoLor is downloaded only when the configuration setting
                            // equals 1.
                            if (oConfig != null && oConfig.SyncroprivoLor == 1)
                            {
                                lTablas.Add("SyncprivoLor");
                            }


                            bool bPuedeBajarseStockMovil = false;
                            // TieneAlmacen reports whether the technician has a warehouse, and
                            // that decides below whether the mobile stock tables are requested.
                            bPuedeBajarseStockMovil = TecnicoNE.TieneAlmacen();

                            // The mobile stock tables need both the SyncprivoLor setting and a
                            // warehouse assigned to the technician. With the non-short-circuit &,
                            // TieneAlmacen has already been called either way.
                            if (oConfig.SyncroprivoLor == 1 & bPuedeBajarseStockMovil)
                            {
                                // The three stock tables are added together, so either all of them
                                // are requested or none are.
                                lTablas.Add("StockMovil");
                                lTablas.Add("StockMovilLotes");
                                lTablas.Add("StockMovilAsignado");

                            }

                            lTablas.Add("CentroHorario");

                            lTablas.Add("TipoBloqueo");

                            // The tables for graphics, material forecasts and documents join the
                            // list only under ActivacionNuevaVersion.
                            if (APP_Config.ActivacionNuevaVersion)
                            {
                                lTablas.Add("GraficoPuntoTabla");
                                lTablas.Add("MaterialPrevisionEntidadListado");
                                lTablas.Add("MaterialPrevisionEntidad");
                                lTablas.Add("DocumentoGlobal");
                                lTablas.Add("CategoriaDocumento");
                            }
                            #endregion

                            // The error variable is cleared so that after the call it holds only
                            // what SincronizarRevisiones reports.
                            sErrorDesDeRevisiones = "";
                            Datos.Consola.WriteLine("Obteniendo datos generales desde servidor...");
                            // Y ahora volvemos a descargar todo general por si la programación cambia o se añade alguna revisión
                            DataProvider.SincronizarRevisiones(ref sErrorDesDeRevisiones, ref pMensajePrivolor, DataProvider.GetUser(), DataProvider.GetPass(), lTablas, true, false, pForzarDescargaCompleta);
                            // The download result is the default message. An upload problem stored
                            // in mensaje_revisiones replaces it below.
                            mensaje_sincronizacion = sErrorDesDeRevisiones;


                            if (mensaje_revisiones != "")
                            {
                                // Hay problemas en las revisiones por tanto "muestro" primero el error de las revisiones
                                mensaje_sincronizacion = mensaje_revisiones;
                            }
                            else
                            {
                                // Local general changes are saved only when the download reports
                                // "OK" or nothing.
                                if (mensaje_sincronizacion == "OK" || mensaje_sincronizacion == "")
                                {
                                    Datos.Consola.WriteLine("Datos generales obtenidos correctamente...");
                                    Global.GuardarCambiosLocalesGeneralDirecto();
                                }
                            }
                            // True means only that the general send reached 100 and the download
                            // call returned. A download error still reaches the caller through
                            // mensaje_sincronizacion.
                            return true;

                        }
                        else
                        {
                            // ha habido problemas con alguna revision... por tanto no hago la descarga general
                            if (dPorcG > 0 && dPorcG < 100)
                            {
                                // A partial send asks the user to sync again. For example, dPorcG
                                // 40 gives "Se han enviado un 40% de los datos pendientes...".
                                mensaje_sincronizacion = "Se han enviado un " + dPorcG.ToString() +
                                    "% de los datos pendientes. Vuelva a oprimir el icono de sincronizar para intentar enviar los datos restantes ";
                            }
                            else
                            {
                                // Ha habido un problema con la sincronizacion no se ha hecho el envio correcto
                                if (strMensajeError != "")
                                {
                                    // When GuardarGeneral reported an error, it replaces any
                                    // message left by the revision stage.
                                    sErrorDesDeRevisiones = strMensajeError;
                                }
                                // "KO" is turned into a message saying another sync is still in
                                // progress.
                                if (sErrorDesDeRevisiones == "KO")
                                {
                                    sErrorDesDeRevisiones = "Existe una sincronizacion en curso sin completar. Espere un momento y vuelva a intentarlo";
                                    mensaje_sincronizacion = "Existe una sincronizacion en curso sin completar. Espere un momento y vuelva a intentarlo";
                                }
                                else if (sErrorDesDeRevisiones.ToLower().Contains("xml"))
                                {
                                    // Any error text containing "xml", in any letter case, is
                                    // shown as a connection cut during the download.
                                    mensaje_sincronizacion = "Ha ocurrido un error producido por un corte de conexion durante la descarga de los datos desde el servidor. Por favor vuelva a intentarlo";
                                }
                                else
                                {
                                    // Any other error text is passed to the caller unchanged.
                                    mensaje_sincronizacion = sErrorDesDeRevisiones;
                                }

                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        // Se ha perdido la conexion en la sincronizacion => salimos del proceso
                        mensaje_sincronizacion = ex.Message;
                        // The two checks run one after the other. The "KO" replacement text has no
                        // "xml" in it, so the second check cannot overwrite it.
                        if (mensaje_sincronizacion == "KO")
                        {
                            mensaje_sincronizacion = "Existe una sincronizacion en curso sin completar. Espere un momento y vuelva a intentarlo";
                        }

                        // This matches "xml" in any case anywhere in the exception message, the
                        // same rule used by the branch above.
                        if (mensaje_sincronizacion.ToLower().Contains("xml"))
                        {
                            mensaje_sincronizacion = "Ha ocurrido un error producido por un corte de conexion durante la descarga de los datos desde el servidor. Por favor vuelva a intentarlo";
                        }

                        // An exception in the general stage always gives false, even when part of
                        // the data was already sent.
                        return false;
                    }
                }
                else
                {
                    // Only sErrorDesDeRevisiones is copied here. After the matched exception text
                    // it may hold only what GuardarRevision left, or be empty.
                    mensaje_sincronizacion = sErrorDesDeRevisiones;
                }

                // Reached after a general send below 100 percent and after the bHayError branch.
                // Both report their reason only through mensaje_sincronizacion.
                return false;

            }
            catch (Exception ex)
            {
                // The outer catch handles exceptions from the setup and from the upload stage
                // outside its inner handler, using the same "xml" rewording as the inner catch.
                mensaje_sincronizacion = ex.Message;
                if (mensaje_sincronizacion.ToLower().Contains("xml"))
                {
                    mensaje_sincronizacion = "Ha ocurrido un error producido por un corte de conexion durante la descarga de los datos desde el servidor. Por favor vuelva a intentarlo";
                }
                // The log line adds a fixed prefix so this failure path can be told apart from the
                // inner catches.
                Consola.WriteLine("Error al sincronizar desde el listado " + ex.Message);
                return false;
            }
            finally
            {
                try
                {                    
                    // A collection is forced after every run, and any error from it is ignored so
                    // that the state below is always restored.
                    GC.Collect();
                }
                catch (Exception ex)
                { }

                // Puts back the caller's SincronizarAlSalirRevision value, whichever way the
                // method ended.
                DataProvider.SincronizarAlSalirRevision = bAnt;
                // Clears the busy flag that was set at the start of the run.
                sincronizando = false;

            }

        }
        /// <summary>
        /// Sends the currently open revision through DataProvider.UpdateSincroClienteServidor,
        /// pausing the GPS timer around the call. It returns that call's result and reports only
        /// the revision percentage in pPorc. When a timer sync is already running, nothing is sent,
        /// pPorc becomes 0 and the result is false. Exceptions are logged and rethrown to the
        /// caller, which here is IniciarActualizarLista.
        /// </summary>
        public bool Guardar(ref double pPorc)
        {
            try
            {
                double dPorcRev = 0;
                double dPorcGen = 0;

                // 1) Guardar todo
                SincroTimerGPS.Activado = false;

                bool bRet = false;
                // The send is skipped while SincroTimer.Proceso is true, so two syncs never send
                // the same file at once.
                if (SincroTimer.Proceso == false)
                {
                    string sMensajeErrorRev = "";
                    string sMensajePrivolor = "";
                    bool bHaCambiado = false;
                    DateTimeOffset? dDTOInicioActExt = null;
                    // The revision and general percentages both come back by ref, but only
                    // dPorcRev is passed on. The error and private-message texts stay local to
                    // this method.
                    bRet = DataProvider.UpdateSincroClienteServidor("", 0, ref dDTOInicioActExt, ref bHaCambiado, false, ref dPorcRev, ref dPorcGen, ref sMensajeErrorRev, ref sMensajePrivolor, true);
                }
                // When the send was skipped, dPorcRev is still 0, so the caller adds 0 to its
                // average for this zone.
                pPorc = dPorcRev;

                // The GPS timer is switched back on only when the method returns normally.
                SincroTimerGPS.Activado = true;
                return bRet;
            }
            catch (Exception ex)
            {
                // ToString logs the full exception, including its stack trace, before it is
                // rethrown.
                Consola.WriteLine("Error al guardar " + ex.ToString());
                throw ex;
            }
        }
    }
}
