/*
 * Holds process-wide state and helpers for the business layer: an optional stopwatch that appends
 * timed steps to a summary and writes it to a file, flags that keep local saves and server sends
 * from overlapping, and routines that open each zone's revision data set and send its changes.
 * Local saves spin until the matching in-progress flag clears, set it, call into DataService, and
 * clear it in a finally block. Sends go through the GuardarRevision overloads. These take the
 * _guardando_completo guard through TomarGuardandoCompleto and release it after the DataProvider
 * call returns or throws. Revision data comes from the GestorArchivos cache or from
 * DataProvider.Open, and GestorArchivos.CloseZonaRevision closes it after each zone.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Runtime.InteropServices;
using System.Threading.Tasks;
using Entidades;
using Negocio;
using System.Diagnostics;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Provider;
using Data;
using System.IO;
using BaseNegocio;
using System.Data;

using Android;
using Android.Content.PM;

namespace Negocio
{
    /// <summary>
    /// Static, so every field below is shared by all callers in the process, both on the calling
    /// thread and inside the Task.Factory tasks started here.
    /// </summary>
    public static class Global
    {
        /// <summary>
        /// RunOnUiThread on this activity runs the continuations of
        /// GuardarCambiosLocalesGeneralDiferido and GuardarCambiosLocales. It must be assigned
        /// before either runs, because those continuations use it without a null check.
        /// </summary>
        public static Android.App.Activity Activity;
        #region TiempoEjecucion

        /// <summary>
        /// Master switch for the timing helpers. While false, SetClock and StartClock do nothing,
        /// StopClock adds no line, and FinishClock neither writes a file nor resets state.
        /// </summary>
        private static bool bEnableClock = false;

        public static bool IsEnableClock()
        {
            return bEnableClock;
        }

        /// <summary>
        /// Current stopwatch. StartClock replaces it, SetClock swaps in the caller's one, and
        /// FinishClock sets it to null, a case StopClock tolerates.
        /// </summary>
        private static System.Diagnostics.Stopwatch oClock =
            new System.Diagnostics.Stopwatch();
        /// <summary>
        /// Running text of timed steps. StartClock seeds it with the title, and each StopClock
        /// appends one line.
        /// </summary>
        private static String sSummaryClock = "";
        private static String sTitleClock = "";
        private static bool bClockIniciado = false;

        /// <summary>
        /// After FinishClock has run with timing enabled, this returns null until StartClock or
        /// SetClock assigns a new stopwatch.
        /// </summary>
        public static System.Diagnostics.Stopwatch GetClock()
        {
            return oClock;
        }

        public static String GetSuymmary()
        {
            return sSummaryClock;
        }

        public static String GetTitle()
        {
            return sTitleClock;
        }

        /// <summary>
        /// Replaces the stopwatch, summary and title without starting or stopping the stopwatch, so
        /// it goes on in whatever state it was passed.
        /// </summary>
        public static void SetClock(System.Diagnostics.Stopwatch pClock, String pSummary, String pTitle)
        {
            if (bEnableClock)
            {

                oClock = pClock;
                bClockIniciado = true;
                sSummaryClock = pSummary;
                sTitleClock = pTitle;
            }
        }


        /// <summary>
        /// Starts a new measurement from zero. The summary and the title both take pTitle, so the
        /// summary's first line is the title and each StopClock line goes beneath it.
        /// </summary>
        public static void StartClock(string pTitle)
        {
            if (bEnableClock)
            {
                oClock = new System.Diagnostics.Stopwatch();
                oClock.Start();
                sSummaryClock = pTitle;
                sTitleClock = pTitle;
                bClockIniciado = true;
            }
        }

        public static TimeSpan StopClock(string pTituloMedicion, bool pContinuarMidiendo = true)
        {
            if (bEnableClock)
            {
                if (oClock != null)
                {
                    oClock.Stop();
                    TimeSpan elapsedTimeSpan = oClock.Elapsed;
                    // Custom TimeSpan formats need the colons and the dot escaped as literals. For
                    // example, 83.25 seconds prints as 00:01:23.250.
                    String strElapsedTimespan = elapsedTimeSpan.ToString(@"hh\:mm\:ss\.fff");
                    sSummaryClock += System.Environment.NewLine + strElapsedTimespan + " - " + pTituloMedicion;
                    if (pContinuarMidiendo)
                    {
                        oClock.Start();
                    }
                }
            }
            // Reports Elapsed even while timing is disabled, and TimeSpan.Zero when the stopwatch
            // is null.
            return oClock?.Elapsed ?? TimeSpan.Zero;
        }

        /// <summary>
        /// Writes the summary to one file per call under the public Pictures/Telrator folder, then
        /// resets all clock state. Any write error is swallowed and the summary is still returned.
        /// </summary>
        public static String FinishClock()
        {
            // Taken before the reset below, so the caller still gets the text after the fields are
            // cleared.
            String strSummary = sSummaryClock;
            if (bEnableClock)
            {
                try
                {
                    // Mkdirs creates any missing parent folders as well as the Telrator folder
                    // itself.
                    Java.IO.File directory = new Java.IO.File(Android.OS.Environment.GetExternalStoragePublicDirectory(Android.OS.Environment.DirectoryPictures), "Telrator");
                    if (!directory.Exists())
                    {
                        directory.Mkdirs();
                    }

                    // Round-trip "o" timestamp with each colon replaced by an underscore, so the
                    // file name carries no colons and each call writes its own file.
                    string strFecha = DateTime.Now.ToString("o").Replace(":", "_");

                    // Only lowercase accented vowels in the title are folded to plain letters.
                    // Uppercase accents and other characters pass through unchanged. The false
                    // argument overwrites instead of appending.
                    using (StreamWriter mWriter = new StreamWriter(directory.Path + "/TelratorLogTime" + sTitleClock.Replace("á", "a").Replace("é", "e").Replace("ó", "o").Replace("ú", "u").Replace("í", "i") + "_" + strFecha + ".txt", false))
                    {
                        // The summary is prefixed with the current local time in the default
                        // DateTime format.
                        mWriter.WriteLine(DateTime.Now.ToString() + " - " + strSummary);
                        mWriter.Flush();
                        mWriter.Close();
                    }
                }
                catch (Exception e)
                {
                }
                // Reset runs whether or not the write succeeded, so the next StartClock begins
                // with an empty summary.
                sSummaryClock = "";
                sTitleClock = "";
                oClock = null;
                bClockIniciado = false;
            }
            return strSummary;
        }


        #endregion

        /// <summary>
        /// True while GuardarCambiosLocalesDirecto saves a revision. WaitProcess spins on it, and
        /// both GuardarRevision overloads skip sending while it is set.
        /// </summary>
        public static bool _guardando_local = false;
        /// <summary>
        /// True while a general save runs. WaitProcessGeneral spins on it.
        /// </summary>
        public static bool _guardando_local_general = false;
        /// <summary>
        /// Held for the length of a server send. It is taken only through TomarGuardandoCompleto
        /// and cleared after the send returns or throws.
        /// </summary>
        public static bool _guardando_completo = false;
        /// <summary>
        /// Lock object used only by TomarGuardandoCompleto.
        /// </summary>
        private static readonly object _bloqueoGuardarRevision = new object();
        public static bool SincroTimer_Activado = false;
        /// <summary>
        /// GuardarGeneralDiferido skips its save while this is true.
        /// </summary>
        public static bool SincroTimer_Proceso = false;
        /// <summary>
        /// Backing fields. Writing them directly does not reach GestorArchivos, whereas the
        /// properties below keep both in step.
        /// </summary>
        public static string _version_datos = "";
        public static int _version_code_datos = 0;

        /// <summary>
        /// Its setter mirrors the value into GestorArchivos.DataVersion, so file handling sees the
        /// same data version.
        /// </summary>
        public static string VersionDatos
        {
            get
            {
                return Global._version_datos;
            }
            set
            {
                _version_datos = value;
                GestorArchivos.DataVersion = Global._version_datos;
            }
        }

        /// <summary>
        /// Its setter mirrors the value into GestorArchivos.DataVersionCode.
        /// </summary>
        public static int VersionCodeDatos
        {
            get
            {
                return Global._version_code_datos;
            }
            set
            {
                _version_code_datos = value;
                GestorArchivos.DataVersionCode = Global._version_code_datos;
            }
        }

        /// <summary>
        /// Saves the general data changes on the calling thread. When confirmar_archivo is true, it
        /// then commits with DataProvider.Commit(true) after the flags are cleared. The boolean
        /// from SaveDataSourceChangesGeneral is not checked before committing. Exceptions reach the
        /// caller.
        /// </summary>
        public static void GuardarCambiosLocalesGeneralDirecto(bool confirmar_archivo = false)
        {
            try
            {
                // Spins until a general save that is already running clears its flag.
                Global.WaitProcessGeneral();
                Data.DataService.PermitirGuardar = true;
                Global._guardando_local_general = true;
                // _guardando_local_general and PermitirGuardar are cleared even if this throws,
                // so later WaitProcessGeneral calls do not block.
                try
                {
                    Data.DataService.SaveDataSourceChangesGeneral();
                }
                finally
                {
                    Global._guardando_local_general = false;
                    Data.DataService.PermitirGuardar = false;
                }
                if (confirmar_archivo)
                {
                    DataProvider.Commit(true);
                }

            }
            catch (Exception ex)
            {
                throw ex;
            }
        }


        /// <summary>
        /// Runs the same general save on a thread-pool task and returns at once. The continuation
        /// commits on the UI thread only when the save returned true and confirmar_archivo is set.
        /// An exception from the save is caught into mensaje inside the task, so the caller never
        /// sees it.
        /// </summary>
        public static void GuardarCambiosLocalesGeneralDiferido(bool confirmar_archivo = false)
        {
            bool guardado = false;
            string mensaje = "";
            try
            {
                Task.Factory.StartNew(() =>
                {
                    try
                    {
                        Global.WaitProcessGeneral();
                        Data.DataService.PermitirGuardar = true;
                        Global._guardando_local_general = true;
                        try
                        {
                            guardado = Data.DataService.SaveDataSourceChangesGeneral();
                        }
                        finally
                        {
                            Global._guardando_local_general = false;
                            Data.DataService.PermitirGuardar = false;
                        }
                    }
                    catch (Exception ex)
                    {
                        mensaje = ex.Message;
                    }
                })
                .ContinueWith((task) =>
                {
                    Global.Activity.RunOnUiThread(() =>
                    {
                        if (guardado)
                        {
                            if (confirmar_archivo)
                            {
                                DataProvider.Commit(true);
                            }
                        }
                    });
                });
            }
            catch (Exception ex)
            {
            }
        }

        /// <summary>
        /// Saves the open revision's changes once any local save already running has ended, and
        /// says whether they were saved.
        /// </summary>
        public static bool GuardarCambiosLocalesDirecto(ref string mensaje)
        {
            // Busy-waits on this thread until any revision save already running clears
            // _guardando_local.
            Global.WaitProcess();

            Data.DataService.PermitirGuardar = true;
            Global._guardando_local = true;
            try
            {
                // SaveDataSourceChangesRevision fills mensaje. The finally block clears both flags
                // whether it returns or throws.
                return Data.DataService.SaveDataSourceChangesRevision(ref mensaje);
            }
            finally
            {
                Global._guardando_local = false;
                Data.DataService.PermitirGuardar = false;
            }
        }

        /// <summary>
        /// Starts GuardarCambiosLocalesDirecto on a task and returns without waiting. An exception
        /// from that call is caught into a local message instead of reaching the caller.
        /// </summary>
        public static void GuardarCambiosLocales()
        {
            try
            {
                string mensaje = "";
                bool guardado = false;
                Task.Factory.StartNew(() =>
                {
                    try
                    {
                        guardado = GuardarCambiosLocalesDirecto(ref mensaje);
                    }
                    catch (Exception ex)
                    {
                        mensaje = ex.Message;
                    }
                })
                .ContinueWith((task) =>
                {
                    Global.Activity.RunOnUiThread(() =>
                    {
                    });
                });


            }
            catch (Exception ex)
            {
            }
        }

        /// <summary>
        /// Deletes only the files directly inside the folder, leaving subfolders and their
        /// contents. The first failure, such as a missing folder, ends the loop and is swallowed,
        /// so files after it can remain.
        /// </summary>
        public static void EliminarArchivosDirectorio(Java.IO.File _dir)
        {
            try
            {
                System.IO.DirectoryInfo directory = new System.IO.DirectoryInfo(_dir.Path);
                System.IO.FileInfo[] files = directory.GetFiles();
                foreach (FileInfo file in files)
                {
                    file.Delete();
                }
            }
            catch (Exception e)
            {

            }
        }

        /// <summary>
        /// Sends one zone's revision changes through UpdateSincroClienteServidor, after waiting for
        /// a revision save to finish. It sends only when no sync or local save runs and this call
        /// wins the guard. Otherwise it returns false without sending. The percentage the send
        /// reports is copied to pPorc.
        /// </summary>
        public static bool GuardarRevision(string pCodigoRevision, int pIdObjZona, ref DateTimeOffset? pFechaUltimaSincronizacion, ref bool pRequiereSincronizarZona, ref string mensaje, ref string pMensajeprivoLor, ref double pPorc, ref double pPorcGeneral)
        {
            try
            {
                double dPorc = 0;

                Global.WaitProcess();
                bool bRespuesta = false;
                if (!DataProvider.Sincronizando && !_guardando_local && TomarGuardandoCompleto())
                {
                    bRespuesta = DataProvider.UpdateSincroClienteServidor(pCodigoRevision, pIdObjZona, ref pFechaUltimaSincronizacion, ref pRequiereSincronizarZona, false, ref dPorc, ref pPorcGeneral, ref mensaje, ref pMensajeprivoLor, true);
                    pPorc = dPorc;
                    _guardando_completo = false;
                }


                return bRespuesta;
            }
            catch (Exception ex)
            {
                // Only the send above throws, after this call took the guard.
                _guardando_completo = false;
                throw ex;
            }
        }

        /// <summary>
        /// Takes the full-save guard when no other send holds it, checking and setting it in one
        /// step; true when this call took it.
        /// </summary>
        static bool TomarGuardandoCompleto()
        {
            // The lock makes the read and the set a single step, so two concurrent callers cannot
            // both see false and both take the guard.
            lock (_bloqueoGuardarRevision)
            {
                if (_guardando_completo)
                {
                    return false;
                }
                _guardando_completo = true;
                return true;
            }
        }

        /// <summary>
        /// Saves and syncs the general data on a task when DataProvider reports changes, and
        /// returns at once. The save is skipped while SincroTimer_Proceso is set.
        /// </summary>
        public static void GuardarGeneralDiferido(Android.App.Activity pActivity)
        {
            bool bResultadoGuardar = false;
            double dPorcGeneral = 0;
            string mensaje_guardar = "";
            string mensaje_sincro = "";
            string strMensajeprivoLor = "";
            // When there are no general changes, no task is started.
            if (DataProvider.ExistenCambiosGeneral())
            {
                Task.Factory.StartNew(() =>
                {
                    if (!Global.SincroTimer_Proceso)
                    {
                        try
                        {
                            // bResultadoGuardar, which the continuation reads, stays false when
                            // the save is skipped or throws.
                            bResultadoGuardar = DataProvider.GuardarGeneral(ref dPorcGeneral, ref mensaje_sincro, ref strMensajeprivoLor);
                        }
                        catch (Exception ex)
                        {
                            mensaje_guardar = ex.Message;
                        }
                    }
                }).ContinueWith((task) =>
                {
                    pActivity.RunOnUiThread(() =>
                    {
                        try
                        {
                            if (bResultadoGuardar)
                            {
                                string strMensaje = "";

                                // Chooses between a saved-only text and a saved-and-sent text,
                                // depending on whether the sync client is disconnected.
                                if (Sincronizacion.SyncroServiceCliente.Desconectado)
                                    strMensaje = "Los datos se han guardado correctamente";
                                else
                                    strMensaje = "Los datos se han guardado y sincronizado al servidor correctamente";
                            }
                        }
                        catch (Exception)
                        {
                        }
                    });
                });
            }
        }

        /// <summary>
        /// Busy-waits on the calling thread, with no sleep or timeout, until _guardando_local is
        /// false. It returns at once when no revision save runs.
        /// </summary>
        public static void WaitProcess()
        {
            try
            {
                while (_guardando_local) ;
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Busy-waits, like WaitProcess, until _guardando_local_general is false.
        /// </summary>
        public static void WaitProcessGeneral()
        {
            try
            {
                while (_guardando_local_general) ;
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Walks the centre's zones whose revision exists, loading each zone's data set from the
        /// cache or through DataProvider.Open. It returns 1 as soon as a zone has a matching
        /// EquipamientoRevisar row, 2 when at least one zone was checked without one, and 0 when
        /// none was checked or an error escaped. Example with zones A and B, where only B has a
        /// match: valor becomes 2 after A, then 1 at B, and the loop breaks.
        /// </summary>
        public static int ExisteEquiposRevisadosRevision(RevisionPlanificadaTecnico oRevisionPlanificada)
        {
            try
            {
                int valor = 0;
                ZonaNE zonaNeg = new ZonaNE();
                RevisionNE RevisionNE = new RevisionNE();

                List<Zona> lstZonas = zonaNeg.GetAll("IdObjCentro=" + oRevisionPlanificada.IdObjCentro, "descripcion ASC");
                if (lstZonas.Count > 0)
                {
                    foreach (Zona zona in lstZonas)
                    {
                        // Cache key for this zone's file, built with the planned date converted to
                        // UTC and short-formatted.
                        string strIdArchivo = GestorArchivos.GenerateIDArchivoRevision(oRevisionPlanificada.IdObjCentro, oRevisionPlanificada.IdObjPeriodicidad, oRevisionPlanificada.FechaPrevista.ToUniversalTime().ToShortDateString2(), zona.IdObjeto, oRevisionPlanificada.Codigo);
                        if (RevisionNE.ExisteRevision(oRevisionPlanificada.IdObjCentro, oRevisionPlanificada.FechaPrevista.ToUniversalTime(), oRevisionPlanificada.IdObjPeriodicidad, zona.IdObjeto, oRevisionPlanificada.Codigo))
                        {
                            // A cached data set is reused and only its pending-changes file is
                            // loaded. Otherwise DataProvider.Open is asked to open the zone.
                            if (GestorArchivos.dicArchivosRevision.ContainsKey(strIdArchivo))
                            {
                                GestorArchivos.ArchivoDatRevision.Ds = GestorArchivos.dicArchivosRevision[strIdArchivo];
                                GestorArchivos.CargarArchivoCambiosRevision(strIdArchivo);
                            }
                            else
                            {
                                DataProvider.Open(oRevisionPlanificada.IdObjCentro, oRevisionPlanificada.IdObjPeriodicidad, oRevisionPlanificada.FechaPrevista, zona.IdObjeto, oRevisionPlanificada.Codigo);
                            }



                            // When no data set or table is loaded, the zone is closed without
                            // changing valor.
                            if (GestorArchivos.ArchivoDatRevision.Ds != null)
                            {
                                if (GestorArchivos.ArchivoDatRevision.Ds.Tables.Contains("EquipamientoRevisar"))
                                {
                                    DataTable dt = GestorArchivos.ArchivoDatRevision.Ds.Tables["EquipamientoRevisar"];
                                    if (dt != null)
                                    {
                                        try
                                        {
                                            Boolean hayPendientes = false;
                                            // Matches rows that are neither detached nor deleted,
                                            // have a Fecha, belong to this revision code and have
                                            // Revisado equal to 2. A cast error from Field is
                                            // caught below, and the zone keeps valor as it was.
                                            hayPendientes = dt.AsEnumerable().
                                                            Where(dataRow => dataRow.RowState != DataRowState.Detached && !(dataRow.RowState == DataRowState.Deleted)). // Ignoring deleted rows   
                                                            Where(x => x["Fecha"] != System.DBNull.Value).
                                                            Any(er => er.Field<string>("CodigoRevision").Equals(oRevisionPlanificada.Codigo)
                                                                                            && er.Field<byte>("Revisado").Equals((byte)2));
                                            if (hayPendientes)
                                            {
                                                valor = 1;
                                                // A break skips this zone's close below, which the
                                                // close after the loop then performs.
                                                break;
                                            }
                                            else
                                            {
                                                valor = 2;
                                            }
                                        }
                                        catch (Exception ex)
                                        {
                                            Consola.WriteLine(ex.Message);
                                        }
                                    }
                                }
                            }
                            // Drops the loaded change set and closes the zone, so the next zone
                            // starts from a closed state.
                            GestorArchivos.ArchivoCambiosRevision.Ds = null;
                            GestorArchivos.CloseZonaRevision(true);
                        }
                    }
                }
                GestorArchivos.ArchivoCambiosRevision.Ds = null;
                GestorArchivos.CloseZonaRevision(true);

                return valor;

            }
            catch (Exception ex)
            {
                // Any escaped exception, from GetAll or Open for example, gives 0, the same result
                // as finding no zone to check.
                return 0;
            }
            finally
            {
                GestorArchivos.CloseZonaRevision(true);
            }

        }

        /// <summary>
        /// Sends the changes of every zone of the centre, or only pZona when it is given, that has
        /// detail rows for the planned date and a changes file. For each such zone it loads the
        /// data set, reads the last sync date, sends through GuardarRevision and closes the zone.
        /// It returns false if any send returned false or anything threw. Server answers other than
        /// empty or OK are joined into mensaje_sincronizacion, as is a fixed notice when changes
        /// remain unsent.
        /// </summary>
        public static Boolean EnviarDatosRevision(RevisionPlanificadaTecnico oRevisionPlanificada, ref string mensaje_sincronizacion, ref string pMensajeprivoLor, ref double pPorc, Zona pZona = null)
        {
            try
            {
                ZonaNE zonaNeg = new ZonaNE();
                ZonaDetalleRevisionNE zonaDetRevNE = new ZonaDetalleRevisionNE();

                Boolean estado = true;
                int cantidad = 0;
                double dPorc = 0;
                int idObjZona = 0;

                // An idObjZona of 0 means that all zones of the centre are sent.
                if (pZona != null)
                {
                    idObjZona = pZona.IdObjeto;
                }

                // Closes any zone left open before this method loads its own.
                GestorArchivos.CloseZonaRevision(true);

                string strErrores = "";
                string respuesta_respaldo = "";

                Boolean bResultadoEnviar = false;

                List<Zona> lstZonas = zonaNeg.GetAll("IdObjCentro=" + oRevisionPlanificada.IdObjCentro, "descripcion ASC");
                if (lstZonas.Count > 0)
                {
                    foreach (Zona zona in lstZonas)
                    {
                        respuesta_respaldo = "";
                        if ((zona.IdObjeto == idObjZona || idObjZona == 0))
                        {
                            // Zones with no detail rows for this centre and UTC short planned date
                            // are skipped.
                            cantidad = zonaDetRevNE.GetCount("IdObjZona=" + zona.IdObjeto + " AND IdObjCentro=" + oRevisionPlanificada.Centro.IdObjeto + " AND FechaPrevista='" + oRevisionPlanificada.FechaPrevista.ToUniversalTime().ToShortDateString2() + "'");
                            if (cantidad > 0)
                            {
                                string strIdArchivo = GestorArchivos.GenerateIDArchivoRevision(oRevisionPlanificada.IdObjCentro, oRevisionPlanificada.IdObjPeriodicidad, oRevisionPlanificada.FechaPrevista.ToUniversalTime().ToShortDateString2(), zona.IdObjeto, oRevisionPlanificada.Codigo);
                                // Zones are sent only when GestorArchivos reports a changes file.
                                // This check runs before this zone's data set is loaded.
                                if (GestorArchivos.ExisteArchivoCambiosRevision())
                                {
                                    if (GestorArchivos.dicArchivosRevision.ContainsKey(strIdArchivo))
                                    {
                                        GestorArchivos.ArchivoDatRevision.Ds = GestorArchivos.dicArchivosRevision[strIdArchivo];
                                        GestorArchivos.CargarArchivoCambiosRevision(strIdArchivo);
                                    }
                                    else
                                    {
                                        DataProvider.Open(oRevisionPlanificada.IdObjCentro, oRevisionPlanificada.IdObjPeriodicidad, oRevisionPlanificada.FechaPrevista, zona.IdObjeto, oRevisionPlanificada.Codigo);
                                    }

                                    Data.DataService.PermitirGuardar = true;

                                    // Null when TablaSincronizar holds no usable date.
                                    DateTimeOffset? fechaMaxMod = GetFechaUltimaSincronizacionZonaRevision();

                                    Boolean _requiere_sincro_zona = false;

                                    // Calls the overload that takes the date by value. That
                                    // overload returns false without sending when a send, sync or
                                    // local save is already running, and this run then counts as
                                    // failed.
                                    bResultadoEnviar = Global.GuardarRevision(oRevisionPlanificada.Codigo, zona.IdObjeto, fechaMaxMod, ref _requiere_sincro_zona, ref respuesta_respaldo, ref pMensajeprivoLor, ref dPorc);

                                    if (!bResultadoEnviar)
                                    {
                                        estado = false;
                                    }

                                    Data.DataService.PermitirGuardar = false;

                                    pPorc = dPorc;

                                    // Changes still pending in the data set after the send mean
                                    // not everything went through, so the fixed notice replaces
                                    // the server's answer.
                                    if (GestorArchivos.ArchivoDatRevision.Ds.HasChanges())
                                    {
                                        respuesta_respaldo = "Hubo un problema para conectarse al servidor al enviar los datos. Por favor intente nuevamente";
                                    }



                                    GestorArchivos.ArchivoCambiosRevision.Ds = null;

                                    GestorArchivos.CloseZonaRevision(true);



                                    if (respuesta_respaldo != "" && respuesta_respaldo != "OK")
                                    {
                                        if (strErrores != "")
                                        {
                                            // The verbatim string inserts a backslash followed by
                                            // the letter n between messages, not a line break.
                                            strErrores += @"\n" + respuesta_respaldo;
                                        }
                                        else
                                        {
                                            strErrores = respuesta_respaldo;
                                        }
                                    }
                                }
                            }
                        }
                    }
                }

                mensaje_sincronizacion = strErrores;
                return estado;

            }
            catch (Exception ex)
            {
                mensaje_sincronizacion = ex.Message;
                return false;

            }
            finally
            {
                GestorArchivos.CloseZonaRevision(true);

            }
        }

        /// <summary>
        /// Calls EnviarDatosRevision for every planned revision, newest planned date first, and
        /// ignores each call's boolean. Each call overwrites respuesta_respaldo, so messages do not
        /// carry over from one call to the next. The method returns true only when no call produced
        /// a message. On the false path, mensaje_sincronizacion is set to empty, so only a thrown
        /// exception hands back text.
        /// </summary>
        public static Boolean EnviarDatosRevisiones(ref string mensaje_sincronizacion, ref string pMensajeprivoLor)
        {
            try
            {
                string respuesta_respaldo = "";
                string strRespuesta = "";

                double dPorc = 100;

                RevisionPlanificadaTecnicoNE revPlanNeg = new RevisionPlanificadaTecnicoNE();
                List<RevisionPlanificadaTecnico> lstRevisionesPlanificadas = revPlanNeg.GetAll("", "FechaPlanificada DESC");
                if (lstRevisionesPlanificadas.Count > 0)
                {
                    foreach (RevisionPlanificadaTecnico oRevisionPlanificada in lstRevisionesPlanificadas)
                    {
                        EnviarDatosRevision(oRevisionPlanificada, ref respuesta_respaldo, ref pMensajeprivoLor, ref dPorc);

                        if (respuesta_respaldo != "")
                        {
                            strRespuesta += " " + respuesta_respaldo;
                        }
                    }
                }

                if (strRespuesta != "")
                {
                    mensaje_sincronizacion = "";
                    return false;
                }
                else
                {
                    return true;
                }
            }
            catch (Exception ex)
            {
                mensaje_sincronizacion = ex.Message;
                return false;

            }
        }

        /// <summary>
        /// Sends one zone through UpdateSincroClienteServidor2 only when no full send or general
        /// sync is running, no sync or local save runs, and the guard is won. Otherwise it returns
        /// false without sending. While it runs, DataProvider.SincronizarAlSalirRevision is forced
        /// to true, and the saved value is put back on success and on error.
        /// </summary>
        public static bool GuardarRevision(string pCodigoRevision, int pIdObjZona, DateTimeOffset? pFechaUltimaSincronizacion, ref bool pRequiereSincronizarzona, ref string mensaje, ref string pMensajeprivoLor, ref double pPorc, bool pReenviarDatos = false, bool desde_timer = false)
        {
            bool _sync = DataProvider.SincronizarAlSalirRevision;

            double pMethodPorc = 0;
            double pMethodPorcGeneral = 0;

            // pPorc starts at 0, so a skipped send reports 0.
            pPorc = pMethodPorc;

            try
            {
                DataProvider.SincronizarAlSalirRevision = true;
                bool bRespuesta = false;
                // This unlocked check only lets a call give up early. The locked check in
                // TomarGuardandoCompleto is the one that decides.
                if (!_guardando_completo && !DataProvider.SincronizandoGeneral)
                {
                    if (!DataProvider.Sincronizando && !_guardando_local && TomarGuardandoCompleto())
                    {
                        bRespuesta = DataProvider.UpdateSincroClienteServidor2(pCodigoRevision, pIdObjZona, ref pFechaUltimaSincronizacion, ref pRequiereSincronizarzona, false, ref pMethodPorc, ref pMethodPorcGeneral, ref mensaje, ref pMensajeprivoLor, pReenviarDatos);
                        pPorc = pMethodPorc;

                        if (bRespuesta)
                        {
                            // A successful send also clears DataProvider.Sincronizando.
                            DataProvider.Sincronizando = false;
                        }
                        _guardando_completo = false;
                    }
                }

                DataProvider.SincronizarAlSalirRevision = _sync;


                return bRespuesta;
            }
            catch (Exception ex)
            {
                // On error every sync and save flag is reset, so a failed send leaves no flag set
                // that would block later saves or sends. The exception then goes to the caller
                // with mensaje set.
                DataProvider.SincronizarAlSalirRevision = _sync;
                DataProvider.Sincronizando = false;
                DataProvider.SincronizandoGeneral = false;
                Global._guardando_local = false;
                Global._guardando_completo = false;
                mensaje = ex.Message;
                Consola.WriteLine("Error al guardar " + ex);
                throw ex;
            }
        }

        /// <summary>
        /// Puts a new GUID in the row's id_sincro column and returns it. It returns empty when the
        /// table has no such column or the set fails.
        /// </summary>
        public static string GenerarIDSincroAlta(DataRow pFila)
        {
            try
            {
                if (pFila.Table.Columns.Contains("id_sincro"))
                {
                    string strIDSincro = Guid.NewGuid().ToString();
                    pFila.SetField("id_sincro", strIDSincro);
                    return strIDSincro;
                }
                return "";
            }
            catch (Exception)
            {
                return "";
            }
        }

        /// <summary>
        /// Acts like GenerarIDSincroAlta but only for rows still Unchanged. Setting the field makes
        /// the row Modified, so a second call returns empty. Added and deleted rows also get empty
        /// and keep their id.
        /// </summary>
        public static string GenerarIDSincroModificacion(DataRow pFila)
        {
            try
            {
                if (pFila.RowState == DataRowState.Unchanged)
                {
                    if (pFila.Table.Columns.Contains("id_sincro"))
                    {
                        string strIDSincro = Guid.NewGuid().ToString();
                        pFila.SetField("id_sincro", strIDSincro);
                        return strIDSincro;
                    }
                }
                return "";
            }
            catch (Exception)
            {
                return "";
            }
        }

        /// <summary>
        /// Makes this zone's revision the loaded one in GestorArchivos, from the cache plus its
        /// changes file or through DataProvider.Open, and returns true. Errors propagate. Unlike
        /// the send and check paths, the key here uses FechaPrevista without converting it to UTC.
        /// </summary>
        public static bool CargarDataSetRevision(RevisionPlanificadaTecnico oRevisionAux, Zona pZona)
        {
            try
            {
                string idArchivoRevision = GestorArchivos.GenerateIDArchivoRevision(oRevisionAux.IdObjCentro, oRevisionAux.IdObjPeriodicidad, oRevisionAux.FechaPrevista.ToShortDateString2(), pZona.IdObjeto, oRevisionAux.Codigo);
                if (GestorArchivos.dicArchivosRevision.ContainsKey(idArchivoRevision))
                {
                    GestorArchivos.ArchivoDatRevision.Ds = GestorArchivos.dicArchivosRevision[idArchivoRevision];
                    GestorArchivos.CargarArchivoCambiosRevision(idArchivoRevision);
                }
                else
                {
                    DataProvider.Open(oRevisionAux.IdObjCentro, oRevisionAux.IdObjPeriodicidad, oRevisionAux.FechaPrevista, pZona.IdObjeto, oRevisionAux.Codigo);
                }

                return true;

            }
            catch (Exception)
            {
                throw;
            }
        }


        /// <summary>
        /// Same loading from plain values, adding clock checkpoints for the branch taken and for
        /// the end. With timing disabled these only read the elapsed time.
        /// </summary>
        public static bool CargarDataSetRevision(string pCodigoRevision, int pIdObjCentro, int pIdObjPeriodicidad, DateTime pFechaPrevista, int pIdZona)
        {
            try
            {
                string idArchivoRevision = GestorArchivos.GenerateIDArchivoRevision(pIdObjCentro, pIdObjPeriodicidad, pFechaPrevista.ToShortDateString2(), pIdZona, pCodigoRevision);
                if (GestorArchivos.dicArchivosRevision.ContainsKey(idArchivoRevision))
                {
                    GestorArchivos.ArchivoDatRevision.Ds = GestorArchivos.dicArchivosRevision[idArchivoRevision];
                    GestorArchivos.CargarArchivoCambiosRevision(idArchivoRevision);
                    Global.StopClock("Fin CargarArchivoCambiosRevision()");
                }
                else
                {
                    DataProvider.Open(pIdObjCentro, pIdObjPeriodicidad, pFechaPrevista, pIdZona, pCodigoRevision);
                    Global.StopClock("Fin DataProvider.Open()");
                }
                Global.StopClock("Fin CargarDataSetRevision()");
                return true;

            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// Returns the Android ID, falling back to Build.Serial when the ID is empty. If the serial
        /// is blank, unknown or 0, it asks for the Android ID again through the application
        /// context. A null Android ID makes sId.ToString() throw, which sends control to the catch
        /// block, and that block tries the serial first. If that also fails, a fixed error text is
        /// returned in place of an ID.
        /// </summary>
        public static string getDeviceID(Android.App.Activity pActivity)
        {
            String strDeviceID = "";
            try
            {

                string sId = Settings.Secure.GetString(
                                   pActivity.ApplicationContext.ContentResolver, Settings.Secure.AndroidId);

                strDeviceID = sId.ToString();

                if (strDeviceID == "" || strDeviceID == null)
                {
                    strDeviceID = Android.OS.Build.Serial;

                    if (string.IsNullOrWhiteSpace(strDeviceID) || strDeviceID == "unknown" || strDeviceID == "0")
                    {
                        strDeviceID = Android.Provider.Settings.Secure.GetString(Android.App.Application.Context.ContentResolver, Android.Provider.Settings.Secure.AndroidId);
                    }
                }

                return strDeviceID;
            }
            catch (Exception ex)
            {
                try
                {
                    strDeviceID = Android.OS.Build.Serial;

                    if (string.IsNullOrWhiteSpace(strDeviceID) || strDeviceID == "unknown" || strDeviceID == "0")
                    {
                        strDeviceID = Android.Provider.Settings.Secure.GetString(Android.App.Application.Context.ContentResolver, Android.Provider.Settings.Secure.AndroidId);
                    }
                    return strDeviceID;
                }
                catch (Exception ex1)
                {
                    return "No se pudo obtener el ID dispositivo";
                }
            }
        }

        /// <summary>
        /// Reads FechaUltimaSincronizacion from the first TablaSincronizar row of the loaded
        /// revision data set. It returns null when there is no data set, table, row or value, or
        /// when ToShortDateString2 of the date gives 01/01/1900. Errors propagate.
        /// </summary>
        public static DateTimeOffset? GetFechaUltimaSincronizacionZonaRevision()
        {
            try
            {
                DataTable dtSincronizar = null;
                DateTimeOffset? fechaMaxMod = null;
                if (GestorArchivos.ArchivoDatRevision.Ds != null)
                {
                    if (GestorArchivos.ArchivoDatRevision.Ds.Tables.Contains("TablaSincronizar"))
                    {
                        dtSincronizar = GestorArchivos.ArchivoDatRevision.Ds.Tables["TablaSincronizar"];
                        if (dtSincronizar.Rows.Count > 0)
                        {
                            if (dtSincronizar.Rows[0]["FechaUltimaSincronizacion"] != DBNull.Value)
                            {
                                if (dtSincronizar.Rows[0].Field<DateTimeOffset>("FechaUltimaSincronizacion").DateTime.ToShortDateString2() != "01/01/1900")
                                {
                                    fechaMaxMod = dtSincronizar.Rows[0].Field<DateTimeOffset>("FechaUltimaSincronizacion");
                                }
                            }
                        }
                    }
                }
                return fechaMaxMod;
            }
            catch (Exception ex)
            {
                throw;
            }
        }

        /// <summary>Whether the revision screens ask, before a full sync, whether the technician signs.</summary>
        public static bool ConFirmaALLALIO;

        /// <summary>Reads the actions the last sync's errors call for into the sync settings.</summary>
        public static NAVISION_Conf_SincroNE NAVISION_Conf_SincroNE = new NAVISION_Conf_SincroNE();

        /// <summary>Whether the server answers within 3 seconds.</summary>
        public static bool HayConexionInternetRapida()
        {
            return Sincronizacion.SyncroServiceCliente.Conectar(false, 3000);
        }

        /// <summary>Releases the memory of the data sets no longer referenced (none is kept for KPIs here).</summary>
        public static void LiberarMemoriaDataSetKPI()
        {
            GC.Collect();
        }

        /// <summary>Deletes the revision's local files (every zone), so its next sync downloads it anew.</summary>
        public static void TerminarBorradoCompletamenteRevision(Android.App.Activity pActivity, DateTime pFechaPrevista, int pIdCentro, string pCodigoRevision, int pRemoteId, bool pForzar)
        {
            GestorArchivos.EliminarArchivosRevision(pIdCentro, pCodigoRevision);
        }
    }
}
