/*
 * Connects the Android client to the remote `Service` proxy. It collects pending local changes
 * from Data.DataService, filters and repairs them, serializes and compresses them, sends them, and
 * turns the server's reply back into DataSets; it also offers a set of one-shot queries. Every
 * method shares one static proxy, whose Url and Timeout each call overwrites, and the static
 * bDesconectado flag. WebException handlers set that flag so later calls skip the network until
 * Conectar or ValidarConexion clears it. A send runs QuitarTablasNoSincronizables,
 * ControlarDatosEnviadosDependencias, ControlarDatosEnviados and ReorganizarFilas before
 * serializing. On an OK reply the package is recorded in oDiccionarioEnvios and the
 * OrganizarIdsRegistros methods purge deleted rows.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.IO;
using System.Data;
using System.Xml.Serialization;
using System.Threading;
using System.Net.Security;
using System.Security.Cryptography.X509Certificates;
using System.Net.Cache;
using Negocio.WebReference;
using Negocio;
using Serializacion;
using Android.Graphics;
using Android.Content;
using Android.Net;
using System.Linq;
using Entidades;
using Firebase.Perf;
using Firebase.Perf.Metrics;
using BribeTo.Utils.Data;
using Global = Negocio.Global;

namespace Sincronizacion
{
    /// <summary>
    /// Descripción breve de SyncroService.
    /// </summary>
    public class SyncroServiceCliente
    {
        /// <summary>
        /// Offline flag shared by nearly every method: while it is true they skip the network and
        /// return null, false or an empty result. WebException handlers set it. Conectar and
        /// ValidarConexion clear it only after an EstaConectado probe has returned without
        /// throwing.
        /// </summary>
        static bool bDesconectado = false;
        /// <summary>
        /// The one proxy shared by all calls. Methods create it lazily when it is null and set
        /// Timeout before their own request. A method that does not reset Timeout afterwards leaves
        /// its value for the next caller, and Conectar may replace the Url from the stored
        /// configuration.
        /// </summary>
        private static Service _webservice = null;

        /// <summary>
        /// Same flag as Conectado, read the other way round. Writing either property writes
        /// bDesconectado directly, with no lock and no connection probe.
        /// </summary>
        public static bool Desconectado
        {
            get { return bDesconectado; }
            set { bDesconectado = value; }
        }
        /// <summary>
        /// Setting Conectado to true only clears the flag. Unlike Conectar, it neither probes the
        /// server nor rebuilds the proxy.
        /// </summary>
        public static bool Conectado
        {
            get { return !bDesconectado; }
            set { bDesconectado = !value; }
        }

        /// <summary>
        /// Taken only by SincronizarBinarioGeneral while it reads local changes. Collecting changes
        /// is therefore serialized separately from the network exchange that LOCKSincro guards.
        /// </summary>
        static object LOCKVerificarCambios = new object();
        /// <summary>
        /// Guards most remote exchanges so that only one request uses the shared proxy at a time.
        /// Monitor locks are reentrant, so SincronizarBinarioTablasGeneral can call itself
        /// recursively while holding this lock. GetDatosRevisionFromServer, GetExtraData, the
        /// albaran calls and the hoja de vida calls do not take it at all.
        /// </summary>
        static object LOCKSincro = new object();
        /// <summary>
        /// Serializes Conectar so that two threads cannot rebuild the proxy or run the probe at the
        /// same time. It is a different object from LOCKSincro, so a reconnect can overlap a sync
        /// that is already holding LOCKSincro.
        /// </summary>
        static object LOCKConectar = new object();

        public static DataSet dtCambiosEnviados = null;
        /// <summary>
        /// Maps the package GUI, produced when pending changes are saved or generated for a full
        /// sync, to the DataSet that was sent under it. Writers call Remove before Add, so a
        /// repeated GUI replaces the entry instead of throwing on a duplicate key. The dictionary
        /// is static and has no lock, so an entry lives until some code removes it.
        /// </summary>
        public static Dictionary<string,DataSet> oDiccionarioEnvios = new Dictionary<string, DataSet>();

        /// <summary>
        /// Device identifier. It is appended to every packed GUI string after a '##' separator and
        /// copied into DataSyncroZona.IdDispositivo. It stays empty until a caller assigns
        /// DeviceID.
        /// </summary>
        public static string _deviceID = "";

        public static string DeviceID
        {
            get { return _deviceID; }
            set { _deviceID = value; }
        }

        public static Service WebService
        {
            get { return _webservice; }
            set { _webservice = value; }
        }

        /// <summary>
        /// Wraps uploads in a Firebase Performance HTTP metric. StartTrackingGetUrl receives the
        /// proxy Url and the request size. StopTrackingGetUrl receives the request size again on
        /// the revision paths and the reply size on the general paths.
        /// </summary>
        public static FirebaseHttpMessageHandler oPerformanceMonitor = new FirebaseHttpMessageHandler ();

        public static string GetNombreEmpresa()
        {
            try
            {
                string sNombreEmpresa = "";
                string sMensaje = "";

                // With no proxy, or while offline, no request is made and the name stays empty. An
                // empty return can therefore mean either offline or a blank name on the server.
                if (_webservice != null && !Desconectado)
                {
                    sNombreEmpresa = _webservice.GetNombreClienteConectado (ref sMensaje);
                    // The service reports failure through the ref message rather than by throwing.
                    // Any non-empty message is turned into an exception for the caller.
                    if (sMensaje != "")
                    {
                        Exception e = new Exception(sMensaje);
                        throw e;
                    }
                }
                return sNombreEmpresa;
            }
            catch (Exception e)
            {
                throw e;
            }
        }

        /// <summary>
        /// Makes sure the shared proxy exists. When the proxy is missing, the device is flagged
        /// offline, or pVerificacion is true, it refreshes the Url from the stored configuration
        /// and, if offline, probes the server with EstaConectado within pTimeOut milliseconds.
        /// Returns true when the probe passed or no probe was needed. Returns false after any
        /// exception, which also sets bDesconectado. Example: Search calls Conectar(true, 2000), so
        /// an offline device waits at most about two seconds for the probe before searching
        /// locally.
        /// </summary>
        public static bool Conectar(bool pVerificacion = false, int pTimeOut = 6000, bool pVerificarConfig = true)
        {
            string sUrlActual = "";
            try
            {
                // The current Url is captured before the lock. If the proxy is rebuilt, here or in
                // the WebException handler, the address in use is copied onto the new instance
                // instead of falling back to the Service default.
                if (_webservice != null)
                    sUrlActual = _webservice.Url;

                lock (LOCKConectar)
                {
                    // Nothing happens when the proxy exists, the flag is clear and no verification
                    // was asked for. The method then returns true without touching the network or
                    // the configuration.
                    if ((_webservice == null) || bDesconectado || pVerificacion)
                    {
                        if (_webservice == null)
                        {
                            _webservice = new Service();
                        }
                        // The single & is not short-circuit, but both operands are plain
                        // comparisons, so the result is the same as with &&. An empty captured Url
                        // leaves the new proxy's default address in place.
                        if ((_webservice.Url != sUrlActual) & (sUrlActual != ""))
                            _webservice.Url = sUrlActual;

                        try
                        {
                            if (pVerificarConfig)
                            {
                                // Configuration is read for DataProvider.NombreEmpresa. A
                                // non-null, non-empty 'url' in its first row replaces the proxy
                                // Url. The comparison is trimmed and lower-cased, so addresses
                                // that differ only in case or surrounding spaces cause no change,
                                // but the value assigned is the raw cell text.
                                DataTable dt = GestorArchivos.GetConfig(DataProvider.NombreEmpresa);
                                if (dt != null && dt.Rows.Count > 0)
                                {
                                    if (dt.Rows[0]["url"] != DBNull.Value)
                                    {
                                        string sUrlNueva = dt.Rows[0]["url"].ToString().Trim().ToLower();
                                        if (sUrlNueva != "" && _webservice.Url.Trim().ToLower() != sUrlNueva)
                                        {
                                            _webservice.Url = dt.Rows[0]["url"].ToString();
                                        }
                                    }
                                }
                            }
                        }
                        catch (Exception ex)
                        {

                        }
 
                        // Any failure while reading the configuration is swallowed, so the attempt
                        // continues with the existing Url. The certificate callback is set on
                        // ServicePointManager, which is process-wide, so it applies to every HTTPS
                        // request the app makes and not only to this proxy.
                        System.Net.ServicePointManager.ServerCertificateValidationCallback = new RemoteCertificateValidationCallback(AcceptAllCertifications);
                        // pTimeOut bounds only the probe below. When the flag was already clear no
                        // probe runs, and this shorter timeout stays on the proxy until another
                        // method overwrites it.
                        _webservice.Timeout = pTimeOut;
                        if (bDesconectado)
                        {
                            // EstaConectado is the connectivity probe: if it throws, the flag
                            // stays set and control jumps to a catch. Only after it returns is the
                            // device marked online and the timeout raised to 120000 ms for
                            // ordinary traffic.
                            _webservice.EstaConectado(); 
                            bDesconectado = false;
                            _webservice.Timeout = 120000;
                        }
                        Global.StopClock("Fin verificar conexion a internet y servidor");
                    }
                }
                return true;
            }
            catch (WebException wex)
            {
                // A WebException during the probe marks the device offline and replaces the proxy
                // with a fresh instance that carries the captured Url, so the next attempt starts
                // from a new proxy. Failures while rebuilding are ignored and false is still
                // returned.
                _webservice.Timeout = 120000;
                bDesconectado = true;
                try
                {
                    _webservice = new Service();
                    if ((_webservice.Url != sUrlActual) & (sUrlActual != ""))
                        _webservice.Url = sUrlActual;
                }
                catch (Exception e)
                {
                }

                return false;
            }
            catch (Exception ex)
            {
                // Non-web failures also mark the device offline and return false, but they keep
                // the existing proxy instance.
                _webservice.Timeout = 120000;
                bDesconectado = true;
                return false;
            }
        }

        /// <summary>
        /// Certificate validation callback installed by Conectar. It accepts a server certificate
        /// only when the platform reported no SSL policy errors, so a name mismatch, an untrusted
        /// chain or a missing certificate makes the request fail.
        /// </summary>
        public static bool AcceptAllCertifications(object sender, X509Certificate certification, X509Chain chain, SslPolicyErrors sslPolicyErrors)
        {
            return sslPolicyErrors == SslPolicyErrors.None;
        }

        /// <summary>
        /// Valida la conexion a internet y el servidor está conectado .
        /// </summary>
        public static void ValidarConexion()
        {
            try
            {
                // Uses LOCKSincro rather than LOCKConectar, so it waits for any sync that is
                // running. When the proxy is missing or the device is offline it always builds a
                // new proxy with the Service default Url and a 10 s timeout. Unlike Conectar, it
                // neither reads the configuration nor copies the previous address.
                lock (LOCKSincro)
                {
                    if ((_webservice == null) || bDesconectado)
                    {
                        _webservice = new Service();
                        _webservice.Timeout = 10000;
                        _webservice.EstaConectado(); // Por si acaso ha desconectado en este preciso instante.
                        bDesconectado = false;
                    }
                }
            }
            catch (WebException ex)
            {
                // Only a WebException marks the device offline. Any other failure is logged and
                // leaves the flag as it was, so a device that was offline stays offline.
                Datos.Consola.WriteLine(ex.Message);
                bDesconectado = true;
            }
            catch (Exception ex)
            {
                Datos.Consola.WriteLine(ex.Message);
            }
        }

        /// <summary>
        /// XML-based round trip. It sends all pending changes from GetChanges as an XML-serialized
        /// DataSet turned into bytes, and returns the server's DataSet decoded the same way.
        /// Returns null when offline or when the server sends no bytes. Any status other than 'OK'
        /// is raised as an exception whose text is the cause and the status joined by ' - '. On
        /// success the ref message comes back as 'OK'.
        /// </summary>
        public static DataSet Sincronizar(ref string strMensaje, string strUsuario, string strPass, bool pSincronizacionCompleta = false)
        {
            try
            {
                if (!bDesconectado)
                {
                    lock (LOCKSincro)
                    {
                        DataSet dsCambios = new DataSet();
                        DataSet dsServer = new DataSet();
                        // A single XmlSerializer typed for DataSet writes the request and later
                        // reads the reply, so both directions use DataSet XML.
                        XmlSerializer serializer = new XmlSerializer(dsCambios.GetType());


                        dsCambios = Data.DataService.GetChanges();
                        // Constraint checking is switched off so that rows whose keys or relations
                        // are incomplete on the device can still be serialized and sent.
                        if (dsCambios != null)
                            dsCambios.EnforceConstraints = false;

                        Stream ReadStream = new MemoryTributary();
                        serializer.Serialize(ReadStream, dsCambios);

                        BinarySerializer obs = new BinarySerializer();
                        byte[] bytes;
                        // The stream is converted with ConvertirStreamABinario(…, true), and the
                        // reply is read back with the matching ConvertirBinarioAStream(…, true)
                        // before XML deserialization.
                        bytes = obs.ConvertirStreamABinario(ReadStream, true);

                        if (_webservice == null)
                            _webservice = new Service();

                        HttpMetric oMetric = null;
                        // A metric is started only when there is a payload. Its Url is the current
                        // proxy address and its size is the request length.
                        if (bytes != null)
                            oMetric = oPerformanceMonitor.StartTrackingGetUrl(_webservice.Url, bytes.Length);

                        // The period sent is the whole current calendar year, from its first to
                        // its last day, built from DateTime.Now on every call.
                        byte[] bResultado = _webservice.SincronizarAndroid(bytes, strUsuario, strPass, new DateTime(DateTime.Now.Year, 1, 1), new DateTime(DateTime.Now.Year, 12, 31), pSincronizacionCompleta, ref strMensaje);

                        if (bytes != null)
                        {
                            if (oMetric != null)
                                oPerformanceMonitor.StopTrackingGetUrl(oMetric, bytes.Length);
                        }

                        // After the call the proxy timeout is set to 10000 ms, whatever it was
                        // before, so later short requests start from that value.
                        _webservice.Timeout = 10000;

                        // 'OK' is rewritten to an intermediate 'OKWaitLogin' and only turned back
                        // into 'OK' after the reply has been deserialized. A caller therefore
                        // never sees 'OK' for a reply that could not be parsed.
                        if (strMensaje == "OK")
                        {
                            strMensaje = "OKWaitLogin";
                        }
                        else
                        {
                            Exception ex = new Exception(strMensaje);
                            throw ex;
                        }

                        Stream stream = new MemoryTributary();

                        if (bResultado != null)
                        {
                            if (strMensaje == "OKWaitLogin")
                            {
                                stream = obs.ConvertirBinarioAStream(bResultado, true);
                                dsServer = (DataSet)serializer.Deserialize(stream);

                                int filasSincronizadas = dsServer.Tables.Count;

                                strMensaje = "OK";
                                return dsServer;
                            }
                            else
                                return null;
                        }
                        else
                        {
                            // With no reply bytes the status here is still 'OKWaitLogin', so it is
                            // reset to 'OK' and the method returns null: the send succeeded and
                            // there is nothing to merge.
                            if (strMensaje != "KO")
                                strMensaje = "OK";
                        }

                    }
                }

                return null;
            }
            catch (WebException ex)
            {
                // Network failures mark the device offline and propagate as the original
                // WebException, so callers can tell them apart from errors the server reported.
                bDesconectado = true;
                throw ex;
            }
            catch (Exception ex)
            {
                // Every other failure is wrapped in a new Exception with the current status
                // appended. The original exception type and stack trace are not kept.
                Datos.Consola.WriteLine("Error general sincronizacion: " + strMensaje);
                Exception ex_f = new Exception(ex.Message + " - " + strMensaje);
                throw ex_f;
            }
        }

        /// <summary>
        /// Sends only the ProgRevisionEq and Revision change tables. It then maps the server ids of
        /// the returned Revision rows onto local ResultadoRevision rows, saves, and runs
        /// SincronizarBinarioRevision for the remaining revision changes. pDsCambios must contain
        /// both tables; a missing one throws before anything is sent.
        /// </summary>
        private static void SincronizarRevisionNueva(ref string pStrMensaje, DataSet pDsCambios, string strUsuario, string strPass, bool pValidarUsuario, bool pSincronizacionCompleta)
        {
            try
            {
                string strMensajeAux = "";
                string strMensajeAux2 = "";
                string strMensajeAux3 = "";
                DataSet dsCambios = null;
                DataSet dsServer = new DataSet();

                //Separar tablas Revision y ProgRevisionEq
                DataSet dsCambiosTemp = new DataSet();
                // Copy is needed because a DataTable can belong to only one DataSet; adding the
                // original tables to dsCambiosTemp would throw.
                dsCambiosTemp.Tables.Add(pDsCambios.Tables["ProgRevisionEq"].Copy());
                dsCambiosTemp.Tables.Add(pDsCambios.Tables["Revision"].Copy());

                string mensaje = "";

                XmlSerializer serializer = new XmlSerializer(dsCambiosTemp.GetType());
                byte[] bytes;

                Stream ReadStream = new MemoryTributary();
                BinarySerializer obs = new BinarySerializer();
                // Serializar writes the DataSet into the stream and ConvertirStreamABinario(…,
                // false) turns it into the request bytes. The reply is decoded with
                // ConvertirBinarioAStream and the XmlSerializer created above.
                obs.Serializar(dsCambiosTemp, ref ReadStream, true);
                bytes = obs.ConvertirStreamABinario(ReadStream, false);

                if (_webservice == null)
                    _webservice = new Service();

                // This exchange uses a fixed 30 s timeout, lowered to 10 s right after the call;
                // EstablecerTimeOutWS is not involved.
                if (_webservice != null)
                    _webservice.Timeout = 30000;


                DataSet DSRevision = null;
                //SINCRONIZAR -> Devuelve un dataset con todos los datos
                byte[] bResultado = _webservice.SincronizarAndroidBinario(bytes, strUsuario, strPass, new DateTime(DateTime.Now.Year, 1, 1), new DateTime(DateTime.Now.Year, 12, 31), pSincronizacionCompleta, ref mensaje, pValidarUsuario, ref DSRevision, "");
                _webservice.Timeout = 10000;

                // Any status other than 'OK' aborts before local ids are touched, so after a
                // failed send ResultadoRevision still points at the client ids.
                if (mensaje != "OK")
                {
                    Exception ex2 = new Exception(mensaje);
                    throw ex2;
                }

                Stream stream = new MemoryTributary();
                if (bResultado != null && mensaje == "OK")
                {
                    stream = obs.ConvertirBinarioAStream(bResultado, true);
                    dsServer = (DataSet)serializer.Deserialize(stream);
                }

                int pos = 0;
                // Server ids are matched by position: the n-th Revision row sent corresponds to
                // the n-th Revision row returned. Every ResultadoRevision row whose IdObjRevision
                // equals the client id is rewritten. Example: rows sent as -3 and -4 and returned
                // as 120 and 121 make results that pointed at -3 point at 120, and those at -4
                // point at 121. The server must return at least as many Revision rows as were
                // sent, in the same order, or the indexer throws.
                foreach (DataRow drCliente in pDsCambios.Tables["Revision"].Rows)
                {
                    int idObjCliente = (int)drCliente["IdObjeto"];
                    int idObjServidor = (int)dsServer.Tables["Revision"].Rows[pos]["IdObjeto"];

                    DataTable dtRevisiones = GestorArchivos.ArchivoDatRevision.Ds.Tables["ResultadoRevision"];
                    // The Select filter is built by concatenating the int, for example
                    // 'IdObjRevision = -3'. A negative literal is valid in DataTable expression
                    // syntax.
                    DataRow[] dtRows = dtRevisiones.Select("IdObjRevision = " + idObjCliente);
                    foreach (var item in dtRows)
                    {
                        item["IdObjRevision"] = idObjServidor;
                    }

                    pos++;
                }

                // Server rows are merged into the client-side update set, the revision data source
                // is saved, and its results are committed. Only after these steps does the general
                // revision send run.
                Data.DataService.AgregarCambiosAClienteUpdate(dsServer, false);

                Data.DataService.SaveDataSourceChangesRevision(ref strMensajeAux, 0);

                GestorArchivos.ArchivoDatRevision.CommitResultados(true);

                bool requiereSincronizarBinarioZona = false;
                DateTimeOffset? sFechaUltimaSincronizacion = null;

                // The follow-up send uses no revision code, zone 0, no last-sync date and no extra
                // change set. Its status, messages and returned DataSet go into local variables
                // that the method does not return.
                SincronizarBinarioRevision("", 0, ref sFechaUltimaSincronizacion, ref requiereSincronizarBinarioZona, ref mensaje, ref strMensajeAux2, strUsuario, strPass, pValidarUsuario, pSincronizacionCompleta, ref dsCambios, ref strMensajeAux3);

            }
            catch (Exception e)
            {
                // Every failure, network ones included, leaves this method as a plain Exception
                // holding only the message. Callers cannot catch WebException from it.
                throw new Exception(e.Message);
            }
        }

        /// <summary>
        /// Strips from a change set everything that must not reach the server and reports whether
        /// anything is left. Returns true when every remaining table is empty (no changes) and
        /// false when at least one row remains. An empty DataSet returns true. Any exception,
        /// including one while reading the configuration, returns false, which callers read as
        /// 'there are changes to send'.
        /// </summary>
        public static bool QuitarTablasNoSincronizables (ref DataSet pDtCambios)
        {
            try
            {
                Negocio.ConfigNE oConfigNE = new ConfigNE();
                ConfigApp oConfigApp = oConfigNE.Get();
                bool bNoHayCambios = true;
                // Tables named in this list are removed from every outgoing change set, whether or
                // not they have rows. Adding a name here stops local edits to that table from
                // being sent by every path that calls this method.
                List<string> oListTablas = new List<string>();

                oListTablas.Add("NAVISION_MasterMind_Planificacion");
                oListTablas.Add("RevisionesPlanificadasTecnico");
                oListTablas.Add("EquipamientoRetirado");
                oListTablas.Add("ResultadoRevisionAnomalia");
                oListTablas.Add("ZonaDetalleAnomalia");
                oListTablas.Add("ZonaDetalleRevision");
                oListTablas.Add("AtributoTipoRevision");
                oListTablas.Add("TipoEquipamientoZona");
                oListTablas.Add("StockMovil");
                oListTablas.Add("StockMovilComponenteKit");
                oListTablas.Add("StockMovilLotes");
                oListTablas.Add("LoteNsDocumentoMaterial");
                oListTablas.Add("StockMovilAsignado");
                oListTablas.Add("CabeceraRevision");
                oListTablas.Add("PlanificacionTrabajoTecnico");
                oListTablas.Add("SyncprivoLor");
                oListTablas.Add("ActividadTecnicoTrabajando");
                oListTablas.Add("Tecnico");
                oListTablas.Add("Config");
                oListTablas.Add("AccionValorPredefinidoAtrib");
                oListTablas.Add("Almacen");
                oListTablas.Add("CentroHorario");
                oListTablas.Add("AtributoRevision");
                oListTablas.Add("Cliente");
                oListTablas.Add("ConfiguracionAccionCorrectiva");
                oListTablas.Add("Correccion");
                oListTablas.Add("CorreccionAtributoRevision");
                oListTablas.Add("Empresa");
                oListTablas.Add("EstadoCorrectivo");
                oListTablas.Add("GraficoPuntoTabla");
                oListTablas.Add("GrupoTecnico");
                oListTablas.Add("MaterialPrevisionEntidadListado");
                oListTablas.Add("MaterialTipoFallo");
                oListTablas.Add("MotivoBajaEquipamiento");
                oListTablas.Add("NAVISION_MasterMind_Config");
                oListTablas.Add("Periodicidad");
                oListTablas.Add("ProcesoPeriodico");
                oListTablas.Add("Producto");
                oListTablas.Add("ProgramacionCentro");
                oListTablas.Add("SAP_Config");
                oListTablas.Add("ZALLENEX_Averia");
                oListTablas.Add("Serie");
                oListTablas.Add("Severidad");
                oListTablas.Add("SubTipoTrabajoRegistroTiempoTrabajo");
                oListTablas.Add("TecnicoGrupoTecnico");
                oListTablas.Add("TipoAccionIncidencia");
                oListTablas.Add("TipoBloqueo");
                oListTablas.Add("TipoEquipamiento");
                oListTablas.Add("TipoFallo");
                oListTablas.Add("TipoGastoActividad");
                oListTablas.Add("TipoHorario");
                oListTablas.Add("TipoTrabajoRegistroTiempoTrabajo");
                oListTablas.Add("ValorPredefinidoAtrib");
                oListTablas.Add("TablaSincronizar");

                // The sysRetirado_Revision column is dropped from both equipment tables before
                // sending. The DataSet is the caller's own object, so the caller's tables lose the
                // column too.
                if (pDtCambios.Tables.Contains("Equipamiento"))
                {
                    if (pDtCambios.Tables["Equipamiento"].Columns.Contains("sysRetirado_Revision"))
                    {
                        pDtCambios.Tables["Equipamiento"].Columns.Remove("sysRetirado_Revision");
                    }
                }
                if (pDtCambios.Tables.Contains("EquipamientoGeneral"))
                {
                    if (pDtCambios.Tables["EquipamientoGeneral"].Columns.Contains("sysRetirado_Revision"))
                    {
                        pDtCambios.Tables["EquipamientoGeneral"].Columns.Remove("sysRetirado_Revision");
                    }
                }

                // EquipamientoGeneral keeps only rows whose aux text contains 'sincronizar' or the
                // '$eliminacion_instalacion$' marker. Rows with a null aux are removed first, then
                // rows whose aux holds neither marker. Example: aux 'x;sincronizar' is kept, while
                // aux 'edit' and a null aux are removed.
                if (pDtCambios.Tables.Contains("EquipamientoGeneral"))
                {
                    try
                    {
                        //Sacar ediciones que no corresponden a cambios del campo auxiliar
                        DataRow[] drEdicionesFalsas = pDtCambios.Tables["EquipamientoGeneral"].AsEnumerable().Where(x => x["aux"] == DBNull.Value).Select(eg => eg).ToArray();
                        foreach (DataRow dr in drEdicionesFalsas)
                        {
                            pDtCambios.Tables["EquipamientoGeneral"].Rows.Remove(dr);
                        }

                        //Sacar inserciones que no son de nueva instalacion
                        DataRow[] drInserciones = pDtCambios.Tables["EquipamientoGeneral"].AsEnumerable().Where(x => x["aux"] != DBNull.Value).Where(x => !x["aux"].ToString().Contains("sincronizar") && !x["aux"].ToString().Contains("$eliminacion_instalacion$")).Select(eg => eg).ToArray();

                        foreach (DataRow dr in drInserciones)
                        {
                            pDtCambios.Tables["EquipamientoGeneral"].Rows.Remove(dr);
                        }
                    }
                    catch (Exception ex)
                    {

                    }
                }

                // Each removal checks Tables.Contains first, because
                // DataTableCollection.Remove(string) throws when the name is absent.
                foreach (string Tabla in oListTablas)
                {
                    if (pDtCambios.Tables.Contains(Tabla))
                        pDtCambios.Tables.Remove(Tabla);

                    if (pDtCambios.Tables.Contains("MaterialPrevisionEntidadListado"))
                        pDtCambios.Tables.Remove("MaterialPrevisionEntidadListado");

                    if (pDtCambios.Tables.Contains("Tecnico"))
                        pDtCambios.Tables.Remove("Tecnico");
                }

                //VERIFICAR SI QUEDARON CAMBIOS
                foreach (DataTable dtCambios in pDtCambios.Tables)
                {
                    // One row in any table is enough to report that changes remain; the loop stops
                    // at the first non-empty table.
                    if (dtCambios.Rows.Count > 0)
                    {
                        bNoHayCambios = false;
                        break;
                    }
                }

                return bNoHayCambios;

            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// Rebuilds the ResultadoRevision change table in a fixed order: qualifying Modified rows
        /// first, the other Modified rows next, Added rows last. Rows in any other state are not
        /// carried into the rebuilt copy. The copy then replaces the original table in the DataSet.
        /// Every failure is swallowed, and because the swap is the last step, an exception leaves
        /// the original table in place.
        /// </summary>
        private static void ReorganizarFilas(ref DataSet pDtCambios)
        {
            try
            {
                if (pDtCambios.Tables.Contains("ResultadoRevision"))
                {
                    try
                    {
                        DataTable ResultadorRevision = pDtCambios.Tables["ResultadoRevision"];
                        // The reorder runs only when some live row has tipoaveria equal to 'NULL'
                        // and a non-null ValorRevision. Detached and Deleted rows are filtered out
                        // first because reading their fields would throw.
                        bool hayFilasEditadas = ResultadorRevision.AsEnumerable().Where(dataRow => dataRow.RowState != DataRowState.Detached && dataRow.RowState != DataRowState.Deleted).Where(x => x["tipoaveria"] == "NULL").Where(x => x["ValorRevision"] != DBNull.Value).Select(re => re).Any();
                        if (hayFilasEditadas)
                        {
                            // The work is done on a Copy, which keeps the row states, so the
                            // original table is untouched until the swap.
                            DataTable dtResultadosOrdenado = ResultadorRevision.Copy();

                            List<DataRow> dtRowsCorrectasModificadas = new List<DataRow>();
                            List<DataRow> dtRowsInCorrectasModificadas = new List<DataRow>();
                            List<DataRow> FilasAgregadas = new List<DataRow>();

                            foreach (DataRow dr in dtResultadosOrdenado.Rows)
                            {
                                //Para que se envien las ediciones
                                if (dr.RowState == DataRowState.Modified)
                                {
                                    // AcceptChanges turns a Modified row into Unchanged.
                                    // DataRow.SetModified can only be called on Unchanged rows,
                                    // and it is called on these rows when they are added back
                                    // below.
                                    dr.AcceptChanges();
                                    if (dr["tipoaveria"] == "NULL" && dr["valorrevision"] != DBNull.Value)
                                        dtRowsCorrectasModificadas.Add(dr);
                                    else
                                        dtRowsInCorrectasModificadas.Add(dr);
                                }

                                if (dr.RowState == DataRowState.Added)
                                {
                                    FilasAgregadas.Add(dr);
                                }

                            }

                            // Clearing the copy leaves the three collected lists as the only
                            // source for the rebuilt table.
                            dtResultadosOrdenado.Rows.Clear();

                            //INGRESAR FILAS EDITADAS Y CORRECTAS
                            foreach (DataRow dr in dtRowsCorrectasModificadas)
                            {
                                dr.SetModified();
                                dtResultadosOrdenado.ImportRow(dr);
                            }

                            //INGRESAR FILAS INCORRECTAS
                            foreach (DataRow dr in dtRowsInCorrectasModificadas)
                            {
                                dr.SetModified();
                                dtResultadosOrdenado.ImportRow(dr);
                            }


                            foreach (DataRow dr in FilasAgregadas)
                            {
                                dr.SetAdded();
                                dtResultadosOrdenado.ImportRow(dr);
                            }

                            // Remove and Add swap the table by name. The rebuilt table keeps the
                            // name ResultadoRevision because it was copied from the original.
                            pDtCambios.Tables.Remove("ResultadoRevision");
                            pDtCambios.Tables.Add(dtResultadosOrdenado);
                        }
                    }
                    catch (Exception ex)
                    {

                    }
                }
            }
            catch (Exception ex)
            {

            }
        }

        /// <summary>
        /// After a successful send, physically removes Deleted rows from the revision repository
        /// (ArchivoDatRevision). This applies to ObservacionRevisionTecnico,
        /// ObservacionRevisionCliente and MaterialRevision, for each of them that appears in the
        /// sent DataSet. Rows.Remove on a Deleted row drops it outright, so the deletion is not
        /// sent again. Other tables and other row states are untouched, and errors are swallowed.
        /// </summary>
        public static void OrganizarIdsRegistros(DataSet pDataSetEnviado)
        {
            try
            {
                if (GestorArchivos.ArchivoDatRevision.Ds != null)
                {
                    foreach (DataTable dtEnviado in pDataSetEnviado.Tables)
                    {
                        if (GestorArchivos.ArchivoDatRevision.Ds.Tables.Contains(dtEnviado.TableName))
                        {
                            DataTable dtOrdenar = GestorArchivos.ArchivoDatRevision.Ds.Tables[dtEnviado.TableName];

                            // The rows are copied to an array first, because removing from Rows
                            // while enumerating it would throw.
                            foreach (DataRow dr in dtOrdenar.Rows.Cast<DataRow>().ToArray())
                            {
                                switch (dtEnviado.TableName)
                                {
                                    case "ObservacionRevisionTecnico":
                                        if (dr.RowState == DataRowState.Deleted)
                                        {
                                            dtOrdenar.Rows.Remove(dr);
                                        }
                                        break;
                                    case "ObservacionRevisionCliente":
                                        if (dr.RowState == DataRowState.Deleted)
                                        {
                                            dtOrdenar.Rows.Remove(dr);
                                        }
                                        break;
                                    case "MaterialRevision":
                                        if (dr.RowState == DataRowState.Deleted)
                                        {
                                            dtOrdenar.Rows.Remove(dr);
                                        }
                                        break;
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {

            }

        }

        /// <summary>
        /// Same purge as OrganizarIdsRegistros, but on the general repository ArchivoDat and for
        /// the twelve tables named in the switch. Only tables present in the sent DataSet are
        /// considered, and within them only rows already marked Deleted. Failures are logged
        /// through Datos.Log rather than swallowed.
        /// </summary>
        public static void OrganizarIdsRegistrosGeneral(DataSet pDataSetEnviado)
        {
            try
            {
                if (GestorArchivos.ArchivoDat.Ds != null)
                {
                    foreach (DataTable dtEnviado in pDataSetEnviado.Tables)
                    {
                        if (GestorArchivos.ArchivoDat.Ds.Tables.Contains(dtEnviado.TableName))
                        {
                            DataTable dtOrdenar = GestorArchivos.ArchivoDat.Ds.Tables[dtEnviado.TableName];

                            // Deleted rows are selected into an array before removal, so the
                            // collection is not changed while it is enumerated. A table that is in
                            // the sent set but not named in a case keeps its deleted rows.
                            DataRow[] drBorrar = dtOrdenar.AsEnumerable().Where(x => x.RowState == DataRowState.Deleted).Select(t => t).ToArray();
                            foreach (DataRow dr in drBorrar)
                            {
                                switch (dtEnviado.TableName)
                                {
                                    case "AccionCorrectivaTiempo":
                                        if (dr.RowState == DataRowState.Deleted)
                                        {
                                            dtOrdenar.Rows.Remove(dr);
                                        }
                                        break;
                                    case "AccionCorrectivaMaterial":
                                        if (dr.RowState == DataRowState.Deleted)
                                        {
                                            dtOrdenar.Rows.Remove(dr);
                                        }
                                        break;
                                    case "AccionCorrectivaEquipamiento":
                                        if (dr.RowState == DataRowState.Deleted)
                                        {
                                            dtOrdenar.Rows.Remove(dr);
                                        }
                                        break;
                                    case "ResultadoRevisionAccionCorrectiva":
                                        if (dr.RowState == DataRowState.Deleted)
                                        {
                                            dtOrdenar.Rows.Remove(dr);
                                        }
                                        break;
                                    case "AccionCorrectivaImagen":
                                        if (dr.RowState == DataRowState.Deleted)
                                        {
                                            dtOrdenar.Rows.Remove(dr);
                                        }
                                        break;
                                    case "AvisoActividad":
                                        if (dr.RowState == DataRowState.Deleted)
                                        {
                                            dtOrdenar.Rows.Remove(dr);
                                        }
                                        break;
                                    case "AvisoDocumento":
                                        if (dr.RowState == DataRowState.Deleted)
                                        {
                                            dtOrdenar.Rows.Remove(dr);
                                        }
                                        break;
                                    case "GastoActividad":
                                        if (dr.RowState == DataRowState.Deleted)
                                        {
                                            dtOrdenar.Rows.Remove(dr);
                                        }
                                        break;
                                    case "GastoActividadDocumento":
                                        if (dr.RowState == DataRowState.Deleted)
                                        {
                                            dtOrdenar.Rows.Remove(dr);
                                        }
                                        break;
                                    case "ParteDiarioAsistencia":
                                        if (dr.RowState == DataRowState.Deleted)
                                        {
                                            dtOrdenar.Rows.Remove(dr);
                                        }
                                        break;
                                    case "ParteDiarioAsistenciaTecnico":
                                        if (dr.RowState == DataRowState.Deleted)
                                        {
                                            dtOrdenar.Rows.Remove(dr);
                                        }
                                        break;
                                    case "ParteDiarioAsistenciaTecnicoHorario":
                                        if (dr.RowState == DataRowState.Deleted)
                                        {
                                            dtOrdenar.Rows.Remove(dr);
                                        }
                                        break;

                                }
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Datos.Log.RegisterException(ex);
            }

        }

        /// <summary>
        /// Sends the pending revision changes, optionally merged with a caller-supplied set, and
        /// returns the server's DataSet. On success strMensaje is 'OK' or 'OK2', pGui holds the
        /// package GUI, pDtRetorno the extra DataSet the service returns by ref, and
        /// pFechaUltimaSincronizacion the server's new last-sync time at the device offset. Returns
        /// null when offline, when nothing was sent, or when the reply has no data. Server errors
        /// are thrown as Exception with the message; network errors propagate as the original
        /// WebException.
        /// </summary>
        public static DataSet SincronizarBinarioRevision(string pCodigoRevision, int pIdObjZona, ref DateTimeOffset? pFechaUltimaSincronizacion, ref bool pRequiereSincronizarZona, ref string strMensaje, ref string pMensajeprivoLor, string strUsuario, string strPass, bool pValidarUsuario, bool pSincronizacionCompleta, ref DataSet pDtRetorno, ref string pGui, DataSet pDtCambios = null)
        {
            try
            {
                if (!bDesconectado)
                {
                    // bDesconectado is tested both before and after ResstablecerConexion(true),
                    // because that call can change the flag. The exchange goes ahead only if the
                    // flag is still clear.
                    DataProvider.ResstablecerConexion(true);

                    if (!bDesconectado)
                    {

                        lock (LOCKSincro)
                        {
                            bool EnviaGps = false;
                            bool EnviaActividad = false;
                            DataSet dsCambios = new DataSet();
                            DataSet dsServer = new DataSet();
                            bool NoExistenTablasSincro = true;
                            bool bEnviaPrecierreConFallo = false;

                            //Recupera cambios de la revision actual
                            dsCambios = Data.DataService.GetChangesRevision();
                            // Caller changes are merged into the revision changes with constraints
                            // enforced on both sets. If the merge fails it is logged, the caller's
                            // rows are left out, and the revision changes are still sent. When
                            // there are no revision changes the caller's set is used as it is, and
                            // it may itself be null.
                            if (dsCambios != null)
                            {
                                if (pDtCambios != null)
                                {
                                    try
                                    {
                                        dsCambios.EnforceConstraints = true;
                                        pDtCambios.EnforceConstraints = true;
                                        dsCambios.Merge(pDtCambios);
                                    }
                                    catch (Exception ex_merge_dts)
                                    {
                                        Datos.Consola.WriteLine("No se pudieron enviar los datos de precierre porque ocurrio el error:" + ex_merge_dts.Message);
                                    }

                                }
                            }
                            else
                            {
                                dsCambios = pDtCambios;
                            }

                            int filas_enviadas = 0;
                            int capturas_filas_enviadas = 0;



                            if (dsCambios != null)
                            {
                                // Filtering order: unsendable tables are removed first, then the
                                // dependency check runs, and only if that passes do the row-level
                                // repairs in ControlarDatosEnviados run. A failed dependency check
                                // has already deleted the pending revision changes file inside
                                // ControlarDatosEnviadosDependencias.
                                NoExistenTablasSincro = QuitarTablasNoSincronizables(ref dsCambios);

                                bEnviaPrecierreConFallo = ControlarDatosEnviadosDependencias(ref dsCambios);

                                if (bEnviaPrecierreConFallo)
                                    ControlarDatosEnviados(ref dsCambios, ref filas_enviadas, ref capturas_filas_enviadas, ref EnviaGps, ref EnviaActividad); //VERIFICA DATOS QUE NO SE DEBEN ENVIAR

                                // Constraints are relaxed after the checks so that repaired but
                                // possibly inconsistent rows still serialize.
                                dsCambios.EnforceConstraints = false;
                            }
                            else
                            {
                                // With neither revision nor caller changes, general changes from
                                // GetChanges are filtered the same way. If those are null as well,
                                // a new empty set marks that there is nothing to send.
                                dsCambios = Data.DataService.GetChanges();
                                if (dsCambios == null)
                                {
                                    dsCambios = new DataSet();
                                    NoExistenTablasSincro = true;
                                }
                                else
                                {
                                    NoExistenTablasSincro = QuitarTablasNoSincronizables(ref dsCambios);

                                    bEnviaPrecierreConFallo = ControlarDatosEnviadosDependencias(ref dsCambios);

                                    if (bEnviaPrecierreConFallo)
                                        ControlarDatosEnviados(ref dsCambios, ref filas_enviadas, ref capturas_filas_enviadas, ref EnviaGps, ref EnviaActividad); //VERIFICA DATOS QUE NO SE DEBEN ENVIAR

                                    dsCambios.EnforceConstraints = false;
                                }
                            }

                            Global.StopClock("Fin controlar datos a enviar");

                            // Nothing is sent unless rows remain or a full sync was requested, and
                            // even then the dependency check must have passed. When it failed,
                            // nothing is sent and the method falls through to return null.
                            if (NoExistenTablasSincro == false || pSincronizacionCompleta)
                            {
                                if (bEnviaPrecierreConFallo)
                                {
                                    string strGui = "";
                                    if (bEnviaPrecierreConFallo)
                                    {
                                        // The change set is saved as a pending revision package
                                        // before sending. The save fills strGui, which names the
                                        // package on the server and in oDiccionarioEnvios.
                                        // ControlarDatosEnviados then runs again and recomputes
                                        // the row and capture counts that size the timeout.
                                        GestorArchivos.GuardarArchivoCambiosRevisionPendientes(ref dsCambios, DataProvider.IdObjTecnico, ref strGui);
                                        ControlarDatosEnviados(ref dsCambios, ref filas_enviadas, ref capturas_filas_enviadas, ref EnviaGps, ref EnviaActividad); //VERIFICA DATOS QUE NO SE DEBEN ENVIAR
                                    }

                                    // Unsendable tables are stripped once more, and
                                    // ResultadoRevision rows are put into the order
                                    // ReorganizarFilas builds, right before serializing.
                                    QuitarTablasNoSincronizables(ref dsCambios);
                                    ReorganizarFilas(ref dsCambios);

                                    byte[] bytes;
                                    BinarySerializer obs = new BinarySerializer();

                                    // Binary serialization with AdoNetHelper, followed by
                                    // Comprimir. The reply goes through the inverse pair,
                                    // Descomprimir then DeserializeDataSet.
                                    bytes = AdoNetHelper.SerializeDataSet(dsCambios);
                                    bytes = obs.Comprimir(bytes);

                                    if (_webservice == null)
                                        _webservice = new Service();

                                    // The timeout is sized from the counts computed by
                                    // ControlarDatosEnviados; EstablecerTimeOutWS holds the
                                    // thresholds.
                                    if (_webservice != null)
                                        EstablecerTimeOutWS(pSincronizacionCompleta, filas_enviadas, capturas_filas_enviadas);

                                    try
                                    {
                                        // When either credential is empty, both are looked up for
                                        // DataProvider.IdObjTecnico in the TecnicoGrupoTecnico
                                        // table, using the first matching row. Non-null values
                                        // replace the arguments and are stored with SetLogin only
                                        // when both end up non-empty. Lookup failures are ignored,
                                        // and the call goes ahead with whatever credentials are
                                        // left.
                                        if (strUsuario == "" || strPass == "")
                                        {
                                            // Buscamos en el DS de todos los técnicos.
                                            TecnicoGrupoTecnicoNE oTecnicoNE = new TecnicoGrupoTecnicoNE();
                                            DataTable dtTecnicoGrupos = oTecnicoNE.GetDataTable();

                                            if (dtTecnicoGrupos != null)
                                            {
                                                int idTecnico = DataProvider.IdObjTecnico;
                                                DataRow oResultado = dtTecnicoGrupos.AsEnumerable().Where(g => g.Field<int>("IdObjTecnico").Equals(idTecnico)).FirstOrDefault();
                                                if (oResultado != null)
                                                {
                                                    if (oResultado["nombreusuario"] != DBNull.Value)
                                                    {
                                                        strUsuario = oResultado.Field<string>("nombreusuario");    //Seleccionar usuario técnico.
                                                    }
                                                    if (oResultado["password"] != DBNull.Value)
                                                    {
                                                        strPass = oResultado.Field<string>("password");            //Seleccionar contraseña técnico.
                                                    }
                                                    
                                                    if (strUsuario != "" && strPass != "")
                                                    {
                                                        DataProvider.SetLogin(strUsuario, strPass);
                                                    }
                                                }
                                            }
                                        }
                                    }
                                    catch (Exception ex)
                                    {

                                    }

                                    DataSet DSRevision = null;
                                    // strMensaje works in both directions: it carries the client
                                    // version string to the service and comes back holding the
                                    // status.
                                    strMensaje = ConfigNE.GetVersionCliente();
                                    int iVersionCliente = ConfigNE.GetVersionClienteCode();
                                    int iVersionDatos = GestorArchivos.GetCurrentDataVersionCode();
                                    Global.StopClock("Fin buscar version app cliente y datos");

                                    // The GUI argument packs four fields joined by '##': the
                                    // package GUI (a single space when empty), the device id, the
                                    // client version code and the data version code. Example: an
                                    // empty GUI, device 'd1', version 57 and data version 12 give
                                    // ' ##d1##57##12'.
                                    string sGuiEnvio = strGui;
                                    if (sGuiEnvio == "")
                                        sGuiEnvio = " ";

                                    string sDeviceID = _deviceID;

                                    sGuiEnvio = sGuiEnvio + "##" + sDeviceID + "##" + iVersionCliente.ToString() + "##" + iVersionDatos.ToString();

                                    HttpMetric oMetric = null;
                                    if (bytes != null)
                                        oMetric = oPerformanceMonitor.StartTrackingGetUrl(_webservice.Url, bytes.Length);

                                    // The last-sync time travels as a round-trip 'o' string, or an
                                    // empty string when unknown. The service overwrites it by ref
                                    // with the new value.
                                    string sFechaUltimaSincronizacion = "";
                                    if (pFechaUltimaSincronizacion.HasValue)
                                    {
                                        sFechaUltimaSincronizacion = pFechaUltimaSincronizacion.Value.ToString("o");
                                    }

                                    byte[] bResultado = _webservice.SincronizarAndroidBinario2(bytes, strUsuario, strPass, new DateTime(DateTime.Now.Year, 1, 1), new DateTime(DateTime.Now.Year, 12, 31), pSincronizacionCompleta, pCodigoRevision, pIdObjZona, ref sFechaUltimaSincronizacion, ref strMensaje, pValidarUsuario, ref DSRevision, ref pRequiereSincronizarZona, sGuiEnvio, ref pMensajeprivoLor);

                                    Global.StopClock("Fin enviar datos de revision");


                                    // The metric is closed with the request size, the same value
                                    // it was opened with, and only when a payload existed.
                                    if (bytes != null)
                                    {
                                        if (oMetric != null)
                                            oPerformanceMonitor.StopTrackingGetUrl(oMetric, bytes.Length);
                                    }

                                    // A status other than OK, OK2 or KO triggers up to three more
                                    // sends of the same bytes and GUI, each with a fresh version
                                    // string in strMensaje. Only 'OK' stops the loop early. After
                                    // every other result the timeout grows by 5000 ms. Example:
                                    // starting at 60000 ms, the retries run with 60000, 65000 and
                                    // 70000 ms.
                                    int iReintento = 0;
                                    if (strMensaje != "OK" && strMensaje != "KO" && strMensaje != "OK2")
                                    {
                                        for(; iReintento < 3; iReintento++)
                                        {
                                            strMensaje = ConfigNE.GetVersionCliente();
                                            bResultado = _webservice.SincronizarAndroidBinario2(bytes, strUsuario, strPass, new DateTime(DateTime.Now.Year, 1, 1), new DateTime(DateTime.Now.Year, 12, 31), pSincronizacionCompleta, pCodigoRevision, pIdObjZona, ref sFechaUltimaSincronizacion, ref strMensaje, pValidarUsuario, ref DSRevision, ref pRequiereSincronizarZona, sGuiEnvio, ref pMensajeprivoLor);

                                            Global.StopClock("Fin reintento de enviar datos por error: " + strMensaje);

                                            if (strMensaje == "OK")
                                                break;
                                            else
                                                _webservice.Timeout = _webservice.Timeout + 5000;
                                        }
                                    }
                                    
                                    // The proxy is always left at 15000 ms after the exchange,
                                    // whatever the size-based value was.
                                    _webservice.Timeout = 15000;
                                    if (strMensaje == "OK" || strMensaje == "OK2")
                                    {
                                        // When the server accepted a full sync, the technician's
                                        // pending revision package files are removed through
                                        // EliminarArchivoCambiosRevisionPendientes.
                                        if (pSincronizacionCompleta)
                                        {
                                            GestorArchivos.EliminarArchivoCambiosRevisionPendientes(DataProvider.IdObjTecnico, "", true);
                                            Global.StopClock("Fin eliminar cambios pendiente por gui (paquete)");
                                        }

                                        // pGui receives the GUI even when it is empty. Only a
                                        // non-empty GUI is recorded in oDiccionarioEnvios,
                                        // together with the DataSet that was sent.
                                        pGui = strGui;
                                        if (strGui != "")
                                        {
                                            oDiccionarioEnvios.Remove(strGui);
                                            oDiccionarioEnvios.Add(strGui, dsCambios);
                                        }
                                        

                                        // Deleted rows of the listed tables are purged from both
                                        // local repositories once the server has accepted the
                                        // send.
                                        OrganizarIdsRegistros(dsCambios);
                                        OrganizarIdsRegistrosGeneral(dsCambios);
                                        Global.StopClock("Fin organizar registros por cambios realizados");

                                        // The status moves to the intermediate OKWaitLogin or
                                        // OKWaitLogin2. If decoding the reply fails below, the
                                        // caller never sees a bare OK or OK2.
                                        if (strMensaje == "OK")
                                            strMensaje = "OKWaitLogin";
                                        else
                                            strMensaje = "OKWaitLogin2";

                                        pDtRetorno = DSRevision;
                                    }
                                    else
                                    {
                                        // Any status containing 'range', in any case, is replaced
                                        // by a 'server busy' message. 'KO' is not thrown: the
                                        // method continues and returns null with strMensaje still
                                        // 'KO'.
                                        if (strMensaje.ToLower().Contains("range"))
                                            strMensaje = "El servidor se encuentra ocupado. Intente nuevamente";

                                        if (strMensaje != "KO")
                                        {
                                            Exception ex = new Exception(strMensaje);
                                            throw ex;
                                        }
                                    }

                                    Stream stream = new MemoryTributary();
                                    if (bResultado != null)
                                    {
                                        if (strMensaje == "OKWaitLogin" || strMensaje == "OKWaitLogin2")
                                        {
                                            try
                                            {
                                                // Decoding steps: decompress, deserialize, then drop
                                                // any RegistroError table so that the caller never
                                                // merges it.
                                                bResultado = obs.Descomprimir(bResultado);
                                                Global.StopClock("Fin descomprimir datos de respuesta de transaccion");

                                                dsServer = AdoNetHelper.DeserializeDataSet(bResultado);
                                                Global.StopClock("Fin deserializar datos");

                                                if (dsServer != null)
                                                {
                                                    if (dsServer.Tables.Contains("RegistroError"))
                                                    {
                                                        dsServer.Tables.Remove("RegistroError");
                                                    }
                                                }
                                                // Only now is the status restored to OK or OK2,
                                                // which marks a reply that decoded cleanly.
                                                if (strMensaje == "OKWaitLogin")
                                                    strMensaje = "OK";
                                                else
                                                    strMensaje = "OK2";

                                                // CONVERTIR STRING FECHA ULTIMA SINCRONIZACION A DATETIME
                                                DateTimeOffset ofsetActual = DateTimeOffset.Now;
                                                // The server's time string is parsed and shifted to
                                                // the device's current UTC offset, keeping the same
                                                // instant. Example: a value at +00:00 becomes the
                                                // same moment written at +02:00 on a device two
                                                // hours ahead. An empty string leaves
                                                // pFechaUltimaSincronizacion unchanged; an
                                                // unparsable one throws.
                                                TimeSpan zonaHoraria = ofsetActual.Offset;
                                                if (!string.IsNullOrEmpty(sFechaUltimaSincronizacion))
                                                {
                                                    DateTimeOffset valor;
                                                    if (DateTimeOffset.TryParse(sFechaUltimaSincronizacion, out valor))
                                                    {
                                                        DateTimeOffset valorConOfset = valor.ToOffset(zonaHoraria);                                                       
                                                        pFechaUltimaSincronizacion = valorConOfset;
                                                    }
                                                    else
                                                    {
                                                        throw new Exception("Ocurrio un error al convertir la fecha de ultima sincronizacion " + sFechaUltimaSincronizacion.ToString());
                                                    }
                                                }

                                                return dsServer;
                                            }
                                            catch (Exception ex)
                                            {
                                                // Decoding and date errors are logged with full
                                                // detail and rethrown. The outer catch then wraps
                                                // them in a plain Exception.
                                                Datos.Consola.WriteLine("Error de deserializacion: " + ex.ToString());
                                                throw ex;
                                            }
                                        }
                                        else
                                            return null;
                                    }
                                    else
                                    {
                                        // With no reply bytes, a non-KO status (still OKWaitLogin
                                        // here) becomes 'OK' and the method returns null: the send
                                        // was accepted and there is nothing to merge.
                                        if (strMensaje != "KO")
                                            strMensaje = "OK";
                                    }
                                }
                            }
                            else
                            {
                                // Reached only when nothing remains to send and no full sync was
                                // requested. If the dependency check did not pass, or never ran
                                // because there were no changes at all, the method throws 'NS'.
                                // Otherwise it reports 'OK' and returns null.
                                if (NoExistenTablasSincro)
                                    Datos.Consola.WriteLine("No se puede sincronizar porque no se detectan cambios de tablas sincronizables");

                                if (!bEnviaPrecierreConFallo)
                                    Datos.Consola.WriteLine("No se puede sincronizar por bloqueo de dependencias");

                                if (!bEnviaPrecierreConFallo)
                                {
                                    Exception ex = new Exception("NS");
                                    throw ex;
                                }

                                strMensaje = "OK";
                            }
                        }
                    }
                }

                return null;
            }
            catch (WebException ex)
            {
                // A network failure marks the device offline. Recognised connection-loss texts are
                // replaced in strMensaje by a user-facing message, but the exception that
                // propagates is the original WebException.
                bDesconectado = true;
                strMensaje = ex.Message;
                if (strMensaje.Trim() == "The request timed out" || strMensaje.Trim() == "Network is unreachable" || strMensaje.Trim() == "ConnectFailure (Network is unreachable)" || strMensaje.IndexOf("ConnectFailure") != -1 || strMensaje.IndexOf("ReadDone") != -1)
                {
                    strMensaje = "Se ha producido un corte en la conexion a internet al sincronizar. Por favor vuelva a intentarlo";
                }

                Datos.Consola.WriteLine("Error web en SincronizarBinario:" + ex.Message);

                throw ex;
            }
            catch (Exception ex)
            {
                // Other failures are rethrown as a plain Exception carrying the possibly replaced
                // message, so 'NS' and server statuses reach the caller as the exception text.
                strMensaje = ex.Message;
                if (strMensaje.Trim() == "The request timed out" || strMensaje.Trim() == "Network is unreachable" || strMensaje.Trim() == "ConnectFailure (Network is unreachable)" || strMensaje.IndexOf("ConnectFailure") != -1 || strMensaje.IndexOf("ReadDone") != -1)
                {
                    strMensaje = "Se ha producido un corte en la conexion a internet al sincronizar. Por favor vuelva a intentarlo";
                }

                Datos.Consola.WriteLine("Error general en SincronizarBinario:" + ex.Message);
                Exception ex_f = new Exception(strMensaje);

                throw ex_f;
            }
            finally {
                // The timing checkpoint runs on every exit path, exceptions included.
                Global.StopClock("Fin proceso enviar datos pendientes revision");
            }
        }

        /// <summary>
        /// Sends several zone packages, each prepared by GetDatosSincronizacionZona, in a single
        /// request. It then replaces pListDatosZonas with one result per zone the server returned.
        /// Returns true when the overall status is OK or OK2, and false when offline or on any
        /// failure. After a failure, every zone's MensajeServidor holds the error text. Unlike the
        /// single-zone path it takes no lock.
        /// </summary>
        public static bool SincronizarBinarioRevisionMultiple(string strUsuario, string strPass,  ref List<Sincronizacion.DataSyncroZona> pListDatosZonas)
        {
            string strMensaje = "";
            try
            {
                if (!bDesconectado)
                {
                    DataProvider.ResstablecerConexion(true);

                    if (!bDesconectado)
                    {
                        // The client version string is read once and sent as the MensajeServidor
                        // of every zone.
                        string strMensajeCliente = ConfigNE.GetVersionCliente();

                        List<Negocio.WebReference.DataSyncroZona> oListDatosZonaSent = new List<Negocio.WebReference.DataSyncroZona>();
                        
                        // Each local zone is copied field by field into the web-reference type.
                        // The zone's last-sync time is sent as an 'o' string, or empty when
                        // unknown.
                        foreach(Sincronizacion.DataSyncroZona item in pListDatosZonas)
                        {
                            Negocio.WebReference.DataSyncroZona oDatosZona = new Negocio.WebReference.DataSyncroZona();
                            oDatosZona.Bytes = item.Bytes;
                            oDatosZona.GUI = item.GUI;
                            oDatosZona.CodigoRevision = item.CodigoRevision;
                            oDatosZona.DescripcionZona = item.DescripcionZona;
                            oDatosZona.IdZona = item.IdZona;

                            // The device id and version codes are read inside the loop, but every
                            // zone in one batch gets the same values.
                            string sDeviceID = _deviceID;
                            oDatosZona.IdDispositivo = sDeviceID;

                            int iVersionCliente = ConfigNE.GetVersionClienteCode();
                            int iVersionDatos = GestorArchivos.GetCurrentDataVersionCode();
                            oDatosZona.VersionDatos = iVersionDatos;
                            oDatosZona.VersionInstalada = iVersionCliente;

                            string sFechaUltimaSincronizacion = "";
                            if (item.FechaUltimaSincro.HasValue)
                            {
                                sFechaUltimaSincronizacion = item.FechaUltimaSincro.Value.ToString("o");
                            }
                            
                            oDatosZona.FechaUltimaSincronizacionZona = sFechaUltimaSincronizacion;
                            oDatosZona.MensajeServidor = strMensajeCliente;

                            oListDatosZonaSent.Add(oDatosZona);

                        }

                        // One request carries every zone, so the timeout is fixed at 960000 ms (16
                        // minutes).
                        _webservice.Timeout = 960000;

                        // The full-sync flag is always false here and the period is the current
                        // calendar year.
                        Negocio.WebReference.DataSyncroZona[] oListResultados = _webservice.SincronizarAndroidBinario2Multiple(oListDatosZonaSent.ToArray(), strUsuario, strPass, new DateTime(DateTime.Now.Year, 1, 1), new DateTime(DateTime.Now.Year, 12, 31), false, ref strMensaje);

                        if (strMensaje == "OK" || strMensaje == "OK2")
                        {
                            List<Sincronizacion.DataSyncroZona> oListDatosZonaReturn = new List<Sincronizacion.DataSyncroZona>();

                            // The returned array is rebuilt into new local objects. Input fields
                            // that are not copied back, such as Bytes and DsEnviado, are absent
                            // from the list the caller receives, and zones the server did not
                            // return are dropped.
                            foreach (Negocio.WebReference.DataSyncroZona oDatosZona in oListResultados)
                            {
                                Sincronizacion.DataSyncroZona oDatosZonaSinc= new DataSyncroZona();

                                oDatosZonaSinc.BytesServidor = oDatosZona.BytesServidor;
                                oDatosZonaSinc.IdZona = oDatosZona.IdZona;
                                oDatosZonaSinc.DescripcionZona = oDatosZona.DescripcionZona;
                                oDatosZonaSinc.GUI = oDatosZona.GUI;
                                oDatosZonaSinc.DsRetorno = oDatosZona.DsRetorno;
                                oDatosZonaSinc.MensajeprivoLor = oDatosZona.MensajeprivoLor;
                                oDatosZonaSinc.MensajeServidor = oDatosZona.MensajeServidor;
                                oDatosZonaSinc.Porc = oDatosZona.Porc;
                                oDatosZonaSinc.PorcGeneral = oDatosZona.PorcGeneral;
                                oDatosZonaSinc.RequiereSincronizarZona = oDatosZona.RequiereSincronizarZona;

                                // CONVERTIR STRING FECHA ULTIMA SINCRONIZACION A DATETIME
                                DateTimeOffset ofsetActual = DateTimeOffset.Now;
                                TimeSpan zonaHoraria = ofsetActual.Offset;
                                // Same date handling as the single-zone path: the value is
                                // converted to the device's current offset. An unparsable value
                                // throws, which fails the whole batch.
                                if (!string.IsNullOrEmpty(oDatosZona.FechaUltimaSincronizacionZona))
                                {
                                    DateTimeOffset valor;                                    
                                    if (DateTimeOffset.TryParse(oDatosZona.FechaUltimaSincronizacionZona, out valor))
                                    {
                                        DateTimeOffset valorConOfset = valor.ToOffset(zonaHoraria);
                                        oDatosZonaSinc.FechaUltimaSincro = valorConOfset;
                                    }
                                    else
                                    {
                                        throw new Exception("Ocurrio un error al convertir la fecha de ultima sincronizacion " + oDatosZona.FechaUltimaSincronizacionZona.ToString());
                                    }
                                }

                                // Only zones the server accepted are processed further. The others
                                // keep the server's message and get no DsServer.
                                if (oDatosZonaSinc.MensajeServidor == "OK" || oDatosZonaSinc.MensajeServidor == "OK2")
                                {
                                    DataSet oDsRetorno;

                                    // The DataSet that was sent for this zone is found by IdZona
                                    // in the input list. It is what gets recorded under the GUI
                                    // and used to purge deleted rows.
                                    oDsRetorno = pListDatosZonas.Where(d => d.IdZona == oDatosZona.IdZona).Select(d => d.DsEnviado).FirstOrDefault();

                                    if (oDatosZonaSinc.GUI != "")
                                    {
                                        oDiccionarioEnvios.Remove(oDatosZonaSinc.GUI);
                                        oDiccionarioEnvios.Add(oDatosZonaSinc.GUI, oDsRetorno);
                                    }

                                    OrganizarIdsRegistros(oDsRetorno);
                                    OrganizarIdsRegistrosGeneral(oDsRetorno);

                                    Stream stream = new MemoryTributary();
                                    if (oDatosZonaSinc.BytesServidor != null)
                                    {
                                        try
                                        {
                                            BinarySerializer obs = new BinarySerializer();
                                            // On a successful decode BytesServidor is set to null,
                                            // so only the DataSet is kept. A decode failure is
                                            // reported in this zone's MensajeServidor, and the
                                            // other zones still go ahead.
                                            oDatosZonaSinc.BytesServidor = obs.Descomprimir(oDatosZonaSinc.BytesServidor); 

                                            DataSet oDsRevision = AdoNetHelper.DeserializeDataSet(oDatosZonaSinc.BytesServidor);

                                            if (oDsRevision != null)
                                            {
                                                oDatosZonaSinc.BytesServidor = null;
                                                if (oDsRevision.Tables.Contains("RegistroError"))
                                                {
                                                    oDsRevision.Tables.Remove("RegistroError");
                                                }
                                                oDatosZonaSinc.DsServer = oDsRevision;
                                            }

                                        }
                                        catch (Exception ex)
                                        {
                                            oDatosZonaSinc.MensajeServidor = "Error de deserializacion:" + ex.Message;
                                            Datos.Consola.WriteLine("Error de deserializacion: " + ex.ToString());
                                        }
                                    }
                                    else
                                    {
                                        if (strMensaje != "KO")
                                            strMensaje = "OK";
                                    }
                                }
                                oListDatosZonaReturn.Add(oDatosZonaSinc);
                            }

                            // The ref list is replaced by a new list, not updated in place.
                            pListDatosZonas = oListDatosZonaReturn;

                            return true;
                        }
                        else
                        {
                            // A non-OK overall status is thrown here and caught just below. It
                            // ends up copied into every zone, and the method returns false.
                            if (strMensaje.ToLower().Contains("range"))
                                strMensaje = "El servidor se encuentra ocupado. Intente nuevamente";

                            Exception ex = new Exception(strMensaje);
                            throw ex;
                        }
                    }
                }

                return false;
            }
            catch (WebException ex)
            {
                // Unlike the single-zone path, errors are not thrown: the message is written into
                // every input zone and false is returned, after the device is marked offline.
                bDesconectado = true;
                strMensaje = ex.Message;
                if (strMensaje.Trim() == "The request timed out" || strMensaje.Trim() == "Network is unreachable" || strMensaje.Trim() == "ConnectFailure (Network is unreachable)" || strMensaje.IndexOf("ConnectFailure") != -1 || strMensaje.IndexOf("ReadDone") != -1)
                {
                    strMensaje = "Se ha producido un corte en la conexion a internet al sincronizar. Por favor vuelva a intentarlo";
                }

                foreach(DataSyncroZona datoZona in pListDatosZonas)
                {
                    datoZona.MensajeServidor = strMensaje;
                }

                Datos.Consola.WriteLine("Error web en SincronizarBinario:" + ex.Message);

                return false;
            }
            catch (Exception ex)
            {
                strMensaje = ex.Message;
                if (strMensaje.Trim() == "The request timed out" || strMensaje.Trim() == "Network is unreachable" || strMensaje.Trim() == "ConnectFailure (Network is unreachable)" || strMensaje.IndexOf("ConnectFailure") != -1 || strMensaje.IndexOf("ReadDone") != -1)
                {
                    strMensaje = "Se ha producido un corte en la conexion a internet al sincronizar. Por favor vuelva a intentarlo";
                }

                foreach (DataSyncroZona datoZona in pListDatosZonas)
                {
                    datoZona.MensajeServidor = strMensaje;
                }

                Datos.Consola.WriteLine("Error general en SincronizarBinario:" + ex.Message);

                return false;
            }

        }

        /// <summary>
        /// Prepares one zone package without contacting the server. It collects and filters the
        /// pending revision changes as SincronizarBinarioRevision does, saves them as a pending
        /// revision package to obtain a GUI, then serializes and compresses them. Returns a
        /// DataSyncroZona with Bytes, GUI, device id and the DataSet sent; the caller fills in the
        /// zone fields. Returns null when nothing remains, when the dependency check fails, or on
        /// any exception.
        /// </summary>
        public static DataSyncroZona GetDatosSincronizacionZona()
        {
            try
            {
                bool EnviaGps = false;
                bool EnviaActividad = false;
                DataSet dsCambios = new DataSet();
                DataSet dsServer = new DataSet();
                bool NoExistenTablasSincro = true;
                bool bEnviaPrecierreConFallo = false;

                //Recupera cambios de la revision actual
                dsCambios = Data.DataService.GetChangesRevision();

                int filas_enviadas = 0;
                int capturas_filas_enviadas = 0;

                if (dsCambios != null)
                {
                    NoExistenTablasSincro = QuitarTablasNoSincronizables(ref dsCambios);

                    bEnviaPrecierreConFallo = ControlarDatosEnviadosDependencias(ref dsCambios);

                    if (bEnviaPrecierreConFallo)
                        ControlarDatosEnviados(ref dsCambios, ref filas_enviadas, ref capturas_filas_enviadas, ref EnviaGps, ref EnviaActividad); //VERIFICA DATOS QUE NO SE DEBEN ENVIAR

                    dsCambios.EnforceConstraints = false;
                }
                else
                {
                    dsCambios = Data.DataService.GetChanges();

                    if (dsCambios == null)
                    {
                        dsCambios = new DataSet();
                        NoExistenTablasSincro = true;
                    }
                    else
                    {
                        NoExistenTablasSincro = QuitarTablasNoSincronizables(ref dsCambios);

                        bEnviaPrecierreConFallo = ControlarDatosEnviadosDependencias(ref dsCambios);

                        if (bEnviaPrecierreConFallo)
                            ControlarDatosEnviados(ref dsCambios, ref filas_enviadas, ref capturas_filas_enviadas, ref EnviaGps, ref EnviaActividad); //VERIFICA DATOS QUE NO SE DEBEN ENVIAR

                        dsCambios.EnforceConstraints = false;
                    }
                }


                // There is no full-sync override here: an empty change set always yields null.
                if (NoExistenTablasSincro == false)
                {
                    if (bEnviaPrecierreConFallo)
                    {
                        string strGui = "";
                        if (bEnviaPrecierreConFallo)
                        {
                            GestorArchivos.GuardarArchivoCambiosRevisionPendientes(ref dsCambios, DataProvider.IdObjTecnico, ref strGui);
                            ControlarDatosEnviados(ref dsCambios, ref filas_enviadas, ref capturas_filas_enviadas, ref EnviaGps, ref EnviaActividad); //VERIFICA DATOS QUE NO SE DEBEN ENVIAR
                        }

                        QuitarTablasNoSincronizables(ref dsCambios);
                        ReorganizarFilas(ref dsCambios);

                        byte[] bytes;
                        BinarySerializer obs = new BinarySerializer();

                        bytes = AdoNetHelper.SerializeDataSet(dsCambios);
                        bytes = obs.Comprimir(bytes);

                        string strMensaje = ConfigNE.GetVersionCliente();

                        string sGuiEnvio = strGui;
                        if (sGuiEnvio == "")
                            sGuiEnvio = " ";

                        string sDeviceID = _deviceID;

                        sGuiEnvio = sGuiEnvio + "##" + sDeviceID;

                        // Only the plain GUI goes into the result. The device id has its own
                        // field, and SincronizarBinarioRevisionMultiple adds the version codes
                        // when it sends the batch.
                        DataSyncroZona oRetorno = new DataSyncroZona();
                        oRetorno.Bytes = bytes;
                        oRetorno.BytesServidor = null;
                        oRetorno.GUI = strGui;
                        oRetorno.IdDispositivo = sDeviceID;
                        oRetorno.DsEnviado = dsCambios;

                        return oRetorno;
                    }
                    
                }

                return null;
            }

            catch (Exception ex)
            {
                return null;
            }
        }

        /// <summary>
        /// Sends general (non-revision) pending changes, or a caller-supplied set, and returns the
        /// server's DataSet. The gps flag marks a GPS or activity send: the caller's set is used
        /// and its GUI comes from id_sincro. On success strMensaje is OK or OK2, and pGui,
        /// pDtRetorno and pFechaUltimaSincroNueva are filled. Recognised connection losses return
        /// null with a user-facing message instead of throwing.
        /// </summary>
        public static DataSet SincronizarBinarioGeneral(ref string strMensaje, ref string strMensajeprivoLor, string strUsuario, string strPass, bool pValidarUsuario, bool pSincronizacionCompleta, ref DataSet pDtRetorno, ref string pGui, ref DateTimeOffset? pFechaUltimaSincroNueva, DataSet pDtCambios = null, bool login = false, bool gps=false)
        {
            try
            {
                bool EnviaGps = false;
                bool EnviaActividad = false;
                DataSet dsCambios = new DataSet();
                DataSet dsServer = new DataSet();
                bool NoExistenTablasSincro = false;

                int filas_enviadas = 0;
                int capturas_filas_enviadas = 0;

                //SE BUSCA PRIMERO LOS CAMBIOS YA QUE LA VERIFICACION DE CAMBIOS SE HACE DURANTE LA SINCRONZIACION
                lock (LOCKVerificarCambios)
                {
                    // Changes come from GetChangesGeneral unless the caller passed a set or this
                    // is a GPS send. In those cases pDtCambios is used, and if it is null the code
                    // falls back to GetChanges.
                    if (pDtCambios == null && !gps)
                        dsCambios = Data.DataService.GetChangesGeneral();
                    else
                        dsCambios = pDtCambios;

                    if (dsCambios != null)
                    {
                        NoExistenTablasSincro = QuitarTablasNoSincronizables(ref dsCambios);
                        dsCambios.EnforceConstraints = false;
                    }
                    else
                    {
                        // In this fallback the first filter is skipped. A non-null result keeps
                        // NoExistenTablasSincro false, so the set goes on to be sent and is
                        // filtered by the later QuitarTablasNoSincronizables pass.
                        dsCambios = Data.DataService.GetChanges();
                        if (dsCambios == null)
                        {
                            dsCambios = new DataSet();
                            NoExistenTablasSincro = true;
                        }
                    }
                }

                Global.StopClock("Fin Obtener cambios locales");
                
                // The connection is re-established only when there is something to send. The flag
                // is tested again afterwards because ResstablecerConexion can set it.
                if (!bDesconectado)
                {
                    if (NoExistenTablasSincro == false || pSincronizacionCompleta)
                        DataProvider.ResstablecerConexion(true);
                }
                
                if (!bDesconectado)
                {
                    lock (LOCKSincro)
                    {
                        if (NoExistenTablasSincro == false || pSincronizacionCompleta)
                        {
                            string strGui = "";

                            if (!gps)
                            {
                                // Where the GUI comes from: an incremental send saves the set as a
                                // pending package, which yields the GUI. A full sync gets a new
                                // Guid followed by 'general' and the technician id, so technician
                                // 42 gives '<guid>general42', and no file is saved. A GPS send
                                // reads id_sincro from its first row.
                                if (!pSincronizacionCompleta)
                                {
                                    GestorArchivos.GuardarArchivoCambiosPendientes(ref dsCambios, DataProvider.IdObjTecnico, ref strGui);
                                    Global.StopClock("Fin GuardarArchivoCambiosPendientes");
                                }
                                else
                                    strGui = Guid.NewGuid().ToString() + "general" + DataProvider.IdObjTecnico.ToString();
                            }
                            else
                            {
                                //VERIFICAR SI DS TIENE REGISTROS PARA GPS
                                if (dsCambios.Tables.Contains("GPS") || dsCambios.Tables.Contains("ActividadTecnico"))
                                {
                                    // Tables[0] is used rather than the GPS or ActividadTecnico
                                    // table by name, so the table carrying id_sincro must come
                                    // first in the set.
                                    if (dsCambios.Tables[0].Rows.Count > 0)
                                    {
                                        strGui = dsCambios.Tables[0].Rows[0].Field<string>("id_sincro");
                                    }
                                    else
                                    {
                                        NoExistenTablasSincro = true;
                                    }
                                }
                            }

                            // ControlarDatosEnviados always runs on this path; no dependency check
                            // happens here.
                            ControlarDatosEnviados(ref dsCambios, ref filas_enviadas, ref capturas_filas_enviadas, ref EnviaGps, ref EnviaActividad); //VERIFICA DATOS QUE NO SE DEBEN ENVIAR

                            Global.StopClock("Fin ControlarDatosEnviados");

                            QuitarTablasNoSincronizables(ref dsCambios);
                            Global.StopClock("Fin QuitarTablasNoSincronizables");

                            ReorganizarFilas(ref dsCambios);
                            Global.StopClock("Fin ReorganizarFilas");

                            byte[] bytes;
                            BinarySerializer obs = new BinarySerializer();

                            bytes = AdoNetHelper.SerializeDataSet(dsCambios);
                            bytes = obs.Comprimir(bytes);

                            if (_webservice == null)
                                _webservice = new Service();

                            if (_webservice != null)
                                EstablecerTimeOutWS(pSincronizacionCompleta, filas_enviadas, capturas_filas_enviadas);

                            try
                            {
                                if (strUsuario == "" || strPass == "")
                                {
                                    // Buscamos en el DS de todos los técnicos.
                                    TecnicoGrupoTecnicoNE oTecnicoNE = new TecnicoGrupoTecnicoNE();
                                    DataTable dtTecnicoGrupos = oTecnicoNE.GetDataTable();

                                    if (dtTecnicoGrupos != null)
                                    {
                                        int idTecnico = DataProvider.IdObjTecnico;
                                        DataRow oResultado = dtTecnicoGrupos.AsEnumerable().Where(g => g.Field<int>("IdObjTecnico").Equals(idTecnico)).FirstOrDefault();
                                        if (oResultado != null)
                                        {
                                            if (oResultado["nombreusuario"] != DBNull.Value)
                                            {
                                                strUsuario = oResultado.Field<string>("nombreusuario");    //Seleccionar usuario técnico.
                                            }
                                            if (oResultado["password"] != DBNull.Value)
                                            {
                                                strPass = oResultado.Field<string>("password");            //Seleccionar contraseña técnico.
                                            }

                                            if (strUsuario != "" && strPass != "")
                                            {
                                                DataProvider.SetLogin(strUsuario, strPass);
                                            }
                                        }
                                    }

                                    Global.StopClock("Fin Reestablecer datos login");
                                }
                            }
                            catch (Exception ex)
                            {

                            }

                            DataSet DSRevision = null;
                            strMensaje = ConfigNE.GetVersionCliente(login);
                            Global.StopClock("Fin GetVersionCliente");

                            int iVersionCliente = ConfigNE.GetVersionClienteCode();
                            Global.StopClock("Fin GetVersionClienteCode");
                            int iVersionDatos = GestorArchivos.GetCurrentDataVersionCode();
                            Global.StopClock("Fin GetCurrentDataVersionCode");

                            string sGuiEnvio = strGui;
                            if (sGuiEnvio == "")
                                sGuiEnvio = " ";

                            string sDeviceID = _deviceID;

                            sGuiEnvio = sGuiEnvio + "##" + sDeviceID + "##" + iVersionCliente.ToString() + "##" +iVersionDatos.ToString() ;

                            HttpMetric oMetric = null;
                            if (bytes != null)
                            {
                                oMetric = oPerformanceMonitor.StartTrackingGetUrl(_webservice.Url, bytes.Length);
                                Global.StopClock("Fin StartTrackingGetUrl" );
                            }
                                

                            // The new last-sync time is the device clock just before the request,
                            // not a time returned by the server.
                            pFechaUltimaSincroNueva = DateTimeOffset.Now;
                            bool bRequiereSincronizarBinarioZona = false;
                            string sFechaUltimaSincronizacion = "";
                            byte[] bResultado = _webservice.SincronizarAndroidBinario2(bytes, strUsuario, strPass, new DateTime(DateTime.Now.Year, 1, 1), new DateTime(DateTime.Now.Year, 12, 31), pSincronizacionCompleta, "", 0, ref sFechaUltimaSincronizacion, ref strMensaje, pValidarUsuario, ref DSRevision, ref bRequiereSincronizarBinarioZona, sGuiEnvio, ref strMensajeprivoLor);

                            Global.StopClock("Fin SincronizarAndroidBinario2 En WS");


                            // The metric is closed only when a reply arrived, and with the reply
                            // size rather than the request size.
                            if (bResultado != null)
                            {
                                oPerformanceMonitor.StopTrackingGetUrl(oMetric, bResultado.Length);
                            }

                            //Verificar en caso de error si no esta en reconfiguracion la tablet para reintentar conectar
                            int iReintento = 0;
                            // Retries follow the revision path's rule: up to three more sends,
                            // +5000 ms after each failure, and only 'OK' stops early. They are
                            // skipped entirely when login is true, so a login attempt ends at the
                            // first bad status.
                            if (login == false && strMensaje != "OK" && strMensaje != "KO" && strMensaje != "OK2")
                            {
                                for (; iReintento < 3; iReintento++)
                                {

                                    strMensaje = ConfigNE.GetVersionCliente(login);
                                    bResultado = _webservice.SincronizarAndroidBinario2(bytes, strUsuario, strPass, new DateTime(DateTime.Now.Year, 1, 1), new DateTime(DateTime.Now.Year, 12, 31), pSincronizacionCompleta, "", 0, ref sFechaUltimaSincronizacion, ref strMensaje, pValidarUsuario, ref DSRevision, ref bRequiereSincronizarBinarioZona, sGuiEnvio, ref strMensajeprivoLor);

                                    Global.StopClock("Fin SincronizarAndroidBinario2 reintento");

                                    if (strMensaje == "OK")
                                        break;
                                    else
                                        _webservice.Timeout = _webservice.Timeout + 5000;


                                }
                            }

                            _webservice.Timeout = 15000;
                            if (strMensaje == "OK" || strMensaje == "OK2")
                            {
                                //Eliminar cambios pendientes ya que no hubo errores al enviarlos o se guardaron en tabla sycni
                                if (pSincronizacionCompleta)
                                {
                                    // After an accepted full sync, the technician's pending
                                    // general packages are removed through
                                    // EliminarArchivoCambiosPendientes.
                                    GestorArchivos.EliminarArchivoCambiosPendientes(DataProvider.IdObjTecnico, "", true);
                                    Global.StopClock("Fin EliminarArchivoCambiosPendientes");
                                }

                                // As on the revision path, pGui is always set, and only a
                                // non-empty GUI is recorded in oDiccionarioEnvios with the sent
                                // DataSet.
                                pGui = strGui;
                                if (strGui != "")
                                {
                                    oDiccionarioEnvios.Remove(strGui);
                                    oDiccionarioEnvios.Add(strGui, dsCambios);
                                }
                                // Deleted rows of the listed tables are purged from both local
                                // repositories once the server has accepted them.
                                OrganizarIdsRegistros(dsCambios);
                                OrganizarIdsRegistrosGeneral(dsCambios);

                                if (strMensaje == "OK")
                                    strMensaje = "OKWaitLogin";
                                else
                                    strMensaje = "OKWaitLogin2";

                                pDtRetorno = DSRevision;
                            }
                            else
                            {
                                // Statuses containing 'range' become a busy message. 'KO' is not
                                // thrown and leads to a null return with status 'KO'.
                                if (strMensaje.ToLower().Contains("range"))
                                    strMensaje = "El servidor se encuentra ocupado. Intente nuevamente";

                                if (strMensaje != "KO")
                                {
                                    Exception ex = new Exception(strMensaje);
                                    throw ex;
                                }
                            }

                            Stream stream = new MemoryTributary();
                            if (bResultado != null)
                            {
                                if (strMensaje == "OKWaitLogin" || strMensaje == "OKWaitLogin2")
                                {
                                    try
                                    {
                                        // Decoded as on the revision path: decompress,
                                        // deserialize, drop RegistroError, then restore OK or OK2.
                                        // No server date is applied here; pFechaUltimaSincroNueva
                                        // was already set from the device clock.
                                        bResultado = obs.Descomprimir(bResultado);
                                        Global.StopClock("Fin Descomprimir");
                                        dsServer = AdoNetHelper.DeserializeDataSet(bResultado);
                                        Global.StopClock("Fin Deserializar el DataSet recibido");

                                        if (dsServer != null)
                                        {
                                            if (dsServer.Tables.Contains("RegistroError"))
                                            {
                                                dsServer.Tables.Remove("RegistroError");
                                            }
                                        }
                                        if (strMensaje == "OKWaitLogin")
                                            strMensaje = "OK";
                                        else
                                            strMensaje = "OK2";
                                        return dsServer;
                                    }
                                    catch (Exception ex)
                                    {
                                        Datos.Consola.WriteLine("Error de deserializacion: " + ex.ToString());
                                        throw ex;
                                    }
                                }
                                else
                                    return null;
                            }
                            else
                            {
                                // With no reply bytes, a non-KO status becomes 'OK' and the method
                                // returns null.
                                if (strMensaje != "KO")
                                    strMensaje = "OK";
                            }
                        }
                        else
                        {
                            // Nothing to send: the method reports 'OK' and returns null without
                            // calling the server.
                            strMensaje = "OK";
                        }
                    }
                }

                return null;
            }
            catch (WebException ex)
            {
                // A recognised connection loss marks the device offline and returns null with a
                // user-facing message instead of throwing. Any other WebException also marks it
                // offline and is rethrown.
                bDesconectado = true;
                strMensaje = ex.Message;
                if (strMensaje.Trim() == "The request timed out" || strMensaje.Trim() == "Network is unreachable" || strMensaje.Trim() == "ConnectFailure (Network is unreachable)" || strMensaje.IndexOf("ConnectFailure") != -1 || strMensaje.IndexOf("ReadDone") != -1)
                {
                    strMensaje = "Se ha producido un corte en la conexion a internet al sincronizar. Por favor vuelva a intentarlo";
                    return null;
                }
                throw ex;
            }
            catch (Exception ex)
            {
                // Non-web failures never return null: they are rethrown as a plain Exception
                // carrying the possibly replaced message.
                strMensaje = ex.Message;
                if (strMensaje.Trim() == "The request timed out" || strMensaje.Trim() == "Network is unreachable" || strMensaje.Trim() == "ConnectFailure (Network is unreachable)" || strMensaje.IndexOf("ConnectFailure") != -1 || strMensaje.IndexOf("ReadDone") != -1)
                {
                    strMensaje = "Se ha producido un corte en la conexion a internet al sincronizar. Por favor vuelva a intentarlo";
                }

                Datos.Consola.WriteLine("Error general en SincronizarBinario:" + ex.Message);
                Exception ex_f = new Exception(strMensaje);

                throw ex_f;
            }
            finally
            {
                Global.StopClock("Fin SincronizarBinarioGeneral()");
            }
        }

        /// <summary>
        /// Sends pending general changes and, in the same request, asks the server for the rows of
        /// pListTablas changed since each table's last sync. The rows come back as a DataSet.
        /// pFechaUltimaSincro receives the device time taken just before the request. A reply that
        /// fails a technician lookup is requested again recursively. Connection losses return null;
        /// any status other than OK or OK2, KO included, is thrown.
        /// </summary>
        public static DataSet SincronizarBinarioTablasGeneral(ref string strMensaje, ref string pMensajeprivoLor, string strUsuario, string strPass, bool pValidarUsuario, bool pSincronizacionCompleta, List<string> pListTablas, ref DataSet pDtRetorno, ref string pGui, ref DateTimeOffset? pFechaUltimaSincro, DataSet pDtCambios = null, bool pForzarDescargaCompleta = false)
        {
            bool EnvioCatalogoSolicitado = false;
            // By default the period sent is the current calendar year. A full sync with
            // SyncroprivoLor equal to 1 can move the start back to the oldest StockMovil change.
            DateTime DtfechaDesdeSincro = new DateTime(DateTime.Now.Year, 1, 1);
            DateTime DtfechaHastaSincro = new DateTime(DateTime.Now.Year, 12, 31);
            try
            {
                if (!bDesconectado)
                {
                    DataProvider.ResstablecerConexion(true);

                    if (!bDesconectado)
                    {
                        lock (LOCKSincro)
                        {                            
                            //Obtenemos fecha de ultima sincronizacion de cada tabla que se pedira al servidor para traer cambios posteriores a esa fecha
                            List<TableSyncro> oListTablasSincro = new List<TableSyncro>();

                            // Per-table last-sync times come from the local TablaSincronizar
                            // table. A table with no entry there is sent with a null time, and
                            // pForzarDescargaCompleta sends null for every table.
                            if (GestorArchivos.ArchivoDat.Ds.Tables.Contains("TablaSincronizar"))
                            {
                                DataTable dtTablasSincronizar = GestorArchivos.ArchivoDat.Ds.Tables["TablaSincronizar"];
        
                                foreach(string sTabla in pListTablas)
                                {                              
                                    TableSyncro oTableSyncro = new TableSyncro();
                                    oTableSyncro.NombreTabla = sTabla;
                                    if (!pForzarDescargaCompleta)
                                    {
                                        // RegistroEliminado has no time of its own. It gets the
                                        // earliest last-sync time among the other requested
                                        // tables, ignoring TablaSincronizar, null values and the
                                        // sentinel date string. Example: if Cliente was synced at
                                        // T1 and Producto at a later T2, RegistroEliminado is sent
                                        // T1, so deletions are fetched from the oldest point. If
                                        // no such table qualifies, it is sent null.
                                        if (sTabla != "RegistroEliminado")
                                        {
                                            if (dtTablasSincronizar.AsEnumerable().Where(t => t.Field<string>("nombre").Equals(sTabla)).Select(t => t.Field<DateTimeOffset>("FechaUltimaSincronizacion")).Any())
                                                oTableSyncro.FechaUltimaSincronizacion = dtTablasSincronizar.AsEnumerable().Where(t => t.Field<string>("nombre").Equals(sTabla)).Select(t => t.Field<DateTimeOffset>("FechaUltimaSincronizacion").ToString("o")).FirstOrDefault();
                                        }
                                        else if (dtTablasSincronizar.AsEnumerable().Where(x => x["FechaUltimaSincronizacion"] != DBNull.Value && x.Field<string>("nombre") != "TablaSincronizar" && x.Field<string>("nombre") != "RegistroEliminado" && pListTablas.Contains(x.Field<string>("nombre"))).Where(t => t.Field<DateTimeOffset>("FechaUltimaSincronizacion").Date.ToShortDateString2() != "01/01/1900").Select(t => t.Field<DateTimeOffset>("FechaUltimaSincronizacion")).Any())
                                            oTableSyncro.FechaUltimaSincronizacion = dtTablasSincronizar.AsEnumerable().Where(x => x["FechaUltimaSincronizacion"] != DBNull.Value && x.Field<string>("nombre") != "TablaSincronizar" && x.Field<string>("nombre") != "RegistroEliminado" && pListTablas.Contains(x.Field<string>("nombre"))).Where(t => t.Field<DateTimeOffset>("FechaUltimaSincronizacion").Date.ToShortDateString2() != "01/01/1900").Select(t => t.Field<DateTimeOffset>("FechaUltimaSincronizacion")).Min().ToString("o");

                                    }else
                                    {
                                        oTableSyncro.FechaUltimaSincronizacion = null;
                                    }
                                    

                                    oListTablasSincro.Add(oTableSyncro);
                                }
                            }else
                            {
                                // Without a TablaSincronizar table, every requested table is sent
                                // the fixed early sentinel date built here in local time, so each
                                // table is requested from that point on.
                                foreach (string sTabla in pListTablas)
                                {
                                    TableSyncro oTableSyncro = new TableSyncro();
                                    oTableSyncro.NombreTabla = sTabla;
                                    DateTime fechaModificacion = new DateTime(1900, 01, 01);
                                    oTableSyncro.FechaUltimaSincronizacion = new DateTimeOffset(fechaModificacion).ToString("o");
                                    oListTablasSincro.Add(oTableSyncro);
                                }
                            }

                            Global.StopClock("Fin obtener fechas de ultima sincronización para tablas que se solicitaron los datos");



                            bool NoExistenCatalogoSincro = false;
                            bool NoExistenCambiosSincro = false;
                            DataSet dsCambios = new DataSet();
                            DataSet dsServer = new DataSet();
                            DataSet dsCatalogo = new DataSet();
                            bool NoExistenTablasSincro = false;
                            bool bEnviaCambiosConFallo = true;

                            //Recupera cambios de la revision actual
                            if (pDtCambios == null)
                            {
                                // Local general changes are read only when the caller passed no
                                // set.
                                dsCambios = Data.DataService.GetChangesGeneral();
                                Global.StopClock("Fin Obtener Cambios desde repositorio general");
                            }

                            int filas_enviadas = 0;
                            int capturas_filas_enviadas = 0;
                            bool EnviaGps = false;
                            bool EnviaActividad = false;

                            if (dsCambios != null)
                            {
                                NoExistenTablasSincro = QuitarTablasNoSincronizables(ref dsCambios);
                                dsCambios.EnforceConstraints = false;

                                Global.StopClock("Fin Quitar Tablas No Sincronizables");
                            }
                            else
                            {
                                dsCambios = Data.DataService.GetChanges();
                                
                                if (dsCambios == null)
                                {
                                    dsCambios = new DataSet();
                                    NoExistenTablasSincro = true;
                                }
                                Global.StopClock("Fin Obtener Cambios desde repositorio general");
                            }

                            // Something is sent only when changes remain or a full sync was
                            // requested. Otherwise the method logs, sets 'OK' and returns null.
                            if (NoExistenTablasSincro == false || pSincronizacionCompleta)
                            {
                                if (bEnviaCambiosConFallo)
                                {
                                    if (pSincronizacionCompleta)
                                    {
                                        ConfigNE oConfigNE = new ConfigNE();
                                        ConfigApp oConfigApp = oConfigNE.Get();
                                        if (oConfigApp != null)
                                        {
                                            // With SyncroprivoLor equal to 1 and a StockMovil
                                            // table present, the period starts at the oldest
                                            // non-null FechaUltimoCambio. When the table is empty
                                            // or has no dates, it starts at a fixed sentinel date.
                                            // Example: StockMovil rows changed on three different
                                            // days make the period start on the earliest of them.
                                            int nsyncro = oConfigApp.SyncroprivoLor;
                                            if (nsyncro == 1)
                                            {
                                                if (GestorArchivos.ArchivoDat.Ds.Tables.Contains("StockMovil"))
                                                {
                                                    DataTable dtStockMovil = GestorArchivos.ArchivoDat.Ds.Tables["StockMovil"];
                                                    if (dtStockMovil.Rows.Count > 0)
                                                    {
                                                        bool hayFechasStock = dtStockMovil.AsEnumerable().Where(x => x["FechaUltimoCambio"] != DBNull.Value).Select(sm => sm).Any();
                                                        if (hayFechasStock)
                                                            DtfechaDesdeSincro = dtStockMovil.AsEnumerable().Where(x => x["FechaUltimoCambio"] != DBNull.Value).Select(sm => sm.Field<DateTime>("FechaUltimoCambio")).Min();
                                                        else
                                                            DtfechaDesdeSincro = new DateTime(1901, 1, 1);
                                                    }
                                                    else
                                                        DtfechaDesdeSincro = new DateTime(1901, 1, 1);
                                                }
                                                Global.StopClock("Fin Obtener Fecha de Stock (Solo privoLor)");
                                            }
                                        }
                                    }

                                    string strGui = "";
                                    // As in SincronizarBinarioGeneral, incremental sends are saved
                                    // as a pending package to obtain the GUI. Full syncs get
                                    // '<guid>general<technician id>' without saving anything.
                                    if (!pSincronizacionCompleta)
                                    {
                                        GestorArchivos.GuardarArchivoCambiosPendientes(ref dsCambios, DataProvider.IdObjTecnico, ref strGui);
                                        Global.StopClock("Fin GuardarArchivoCambiosPendientes para reenvio de paquete");
                                    }
                                    else
                                        strGui = Guid.NewGuid().ToString() + "general" + DataProvider.IdObjTecnico.ToString();

                                    ControlarDatosEnviados(ref dsCambios, ref filas_enviadas, ref capturas_filas_enviadas, ref EnviaGps, ref EnviaActividad); //VERIFICA DATOS QUE NO SE DEBEN ENVIAR
                                    Global.StopClock("Fin controlar los datos de los cambios que se enviaran al servidor");

                                    BinarySerializer obs = new BinarySerializer();

                                    byte[] bytes = AdoNetHelper.SerializeDataSet(dsCambios);
                                    Global.StopClock("Fin serializar el dataset que se enviara al servidor");
                                    bytes = obs.Comprimir(bytes);
                                    Global.StopClock("Fin comprimir los datos binarios del dataset que se enviara al servidor");

                                    if (_webservice == null)
                                        _webservice = new Service();

                                    if (_webservice != null)
                                        EstablecerTimeOutWS(pSincronizacionCompleta, filas_enviadas, capturas_filas_enviadas);

                                    //SINCRONIZAR -> Devuelve un dataset con todos los datos

                                    string sGuiEnvio = strGui;
                                    string sDeviceID = _deviceID;
                                    int iVersionCliente = ConfigNE.GetVersionClienteCode();
                                    int iVersionDatos = GestorArchivos.GetCurrentDataVersionCode();

                                    Global.StopClock("Fin obtener version de datos y version de app para comparar");

                                    if (sGuiEnvio == "")
                                        sGuiEnvio = " ";

                                    sGuiEnvio = sGuiEnvio + "##" + sDeviceID + "##" + iVersionCliente.ToString() + "##" + iVersionDatos.ToString();

                                    DataSet DSRevision = null;

                                    strMensaje = ConfigNE.GetVersionCliente();
                                    Global.StopClock("Fin version de app cliente");

                                    HttpMetric oMetric = null;
                                    if (bytes != null)
                                        oMetric = oPerformanceMonitor.StartTrackingGetUrl(_webservice.Url, bytes.Length);

                                    // As on the general path, this is the device clock just before
                                    // the request, not a server time.
                                    pFechaUltimaSincro = DateTimeOffset.Now;
                                    // SincronizarAndroidBinarioTablas3 receives the table list
                                    // with its per-table last-sync strings and the computed
                                    // period. There is no retry loop on this path.
                                    byte[] bResultado = _webservice.SincronizarAndroidBinarioTablas3(bytes, oListTablasSincro.ToArray(), strUsuario, strPass, DtfechaDesdeSincro, DtfechaHastaSincro, pSincronizacionCompleta, ref strMensaje, pValidarUsuario, ref DSRevision, sGuiEnvio, ref pMensajeprivoLor);
                                    Global.StopClock("Fin llamada a SincronizarAndroidBinarioTablas3 en servicio web para obtener datos de cambios en tablas");

                                    if (bResultado != null)
                                    {
                                        oPerformanceMonitor.StopTrackingGetUrl(oMetric, bResultado.Length);
                                    }
                                    // 10000 ms is left on the proxy afterwards. From here on,
                                    // EnvioCatalogoSolicitado tells the catch blocks that the
                                    // request was made, which changes the error text they throw.
                                    _webservice.Timeout = 10000;
                                    EnvioCatalogoSolicitado = true;

                                    if (strMensaje == "OK" || strMensaje == "OK2")
                                    {
                                        if (pSincronizacionCompleta)
                                        {
                                            GestorArchivos.EliminarArchivoCambiosPendientes(DataProvider.IdObjTecnico, "", true);
                                        }
                                            
                                        pGui = strGui;
                                        if (strGui != "")
                                        {
                                            oDiccionarioEnvios.Remove(strGui);
                                            oDiccionarioEnvios.Add(strGui, dsCambios);
                                        }

                                        OrganizarIdsRegistros(dsCambios);
                                        OrganizarIdsRegistrosGeneral(dsCambios);
                                        Global.StopClock("Fin organizar registros de repositorio local segun cambios enviados");
                                        
                                        if (strMensaje == "OK")
                                            strMensaje = "OKWaitLogin";
                                        else
                                            strMensaje = "OKWaitLogin2";

                                        pDtRetorno = DSRevision;
                                    }
                                    else
                                    {
                                        if (strMensaje.ToLower().Contains("range"))
                                            strMensaje = "El servidor se encuentra ocupado. Intente nuevamente";

                                        // Every non-OK status, 'KO' included, is thrown here,
                                        // unlike on the other sync paths.
                                        throw new Exception(strMensaje);
                                    }

                                    Stream stream = new MemoryTributary();
                                    if (bResultado != null)
                                    {
                                        if (strMensaje == "OKWaitLogin" || strMensaje == "OKWaitLogin2")
                                        {
                                            try
                                            {
                                                bResultado = obs.Descomprimir(bResultado);
                                                Global.StopClock("Fin descomprimir datos recibidos");

                                                dsCatalogo = AdoNetHelper.DeserializeDataSet(bResultado);

                                                Global.StopClock("Fin deserializar dataset recibido");

                                                if (dsCatalogo != null)
                                                {
                                                    if (dsCatalogo.Tables.Contains("RegistroError"))
                                                    {
                                                        dsCatalogo.Tables.Remove("RegistroError");
                                                    }
                                                }
                                                // An empty reply means 'KO' for a full sync and
                                                // success otherwise; the DataSet is returned in both
                                                // cases.
                                                if (dsCatalogo.Tables.Count > 0)
                                                {
                                                    if (strMensaje == "OKWaitLogin")
                                                        strMensaje = "OK";
                                                    else
                                                        strMensaje = "OK2";
                                                }
                                                else
                                                {
                                                    if (pSincronizacionCompleta)
                                                        strMensaje = "KO";
                                                    else
                                                    {
                                                        if (strMensaje == "OKWaitLogin")
                                                            strMensaje = "OK";
                                                        else
                                                            strMensaje = "OK2";
                                                    }
                                                }

                                                // To check the decoded data, the technician is
                                                // looked up by user name through
                                                // TecnicoGrupoTecnicoNE. If that throws, the whole
                                                // request is repeated recursively with
                                                // pForzarDescargaCompleta false, and its result
                                                // replaces dsCatalogo. Its strMensaje, pGui and
                                                // pDtRetorno overwrite the outer values through ref,
                                                // and its last-sync time is discarded. LOCKSincro is
                                                // reentrant, so the nested call on the same thread
                                                // does not block.
                                                if (dsCatalogo.Tables.Count > 0)
                                                {
                                                    //Verificamos si los datos de datset son validos.
                                                    TecnicoGrupoTecnicoNE oTecnicoNE = new TecnicoGrupoTecnicoNE();
     
                                                    try
                                                    {

                                                        TecnicoGrupoTecnico oTecnicoTG = oTecnicoNE.GetTecnico(strUsuario);
                                                    }
                                                    catch (Exception)
                                                    {
                                                        //Recibio un Dataset corrupto, reenviar la solicitud al servidor.

                                                        DateTimeOffset? pFechaUltimaSincroAux = null;
                                                        dsCatalogo = SincronizarBinarioTablasGeneral(ref strMensaje , ref pMensajeprivoLor, strUsuario, strPass, pValidarUsuario, pSincronizacionCompleta, pListTablas, ref pDtRetorno, ref pGui, ref pFechaUltimaSincroAux, pDtCambios, false);
                                                    }
                                                    

                                                    Global.StopClock("Fin verificacion de datos corruptos recibidos desde el servidor");


                                                }

                                                return dsCatalogo;

                                            }
                                            catch (Exception ex)
                                            {
                                                Datos.Consola.WriteLine("Error de deserializacion contenido del servidor: " + ex.ToString());
                                                throw ex;
                                            }
                                        }
                                        else
                                            return null;
                                    }
                                    else
                                    {
                                        // With no reply bytes, an incremental sync counts as 'OK'
                                        // and returns null. A full sync keeps its status and only
                                        // logs.
                                        if (!pSincronizacionCompleta)
                                            strMensaje = "OK";
                                        else
                                            Datos.Consola.WriteLine("No devuelve datos la sincronizacion general: " + strMensaje);
                                    }
                                }
                                else
                                {
                                    Datos.Consola.WriteLine("No devuelve datos la sincronizacion general 2: " + strMensaje);
                                    strMensaje = "OK";
                                }
                            }
                            else
                            {
                                Datos.Consola.WriteLine("No devuelve datos la sincronizacion general 2: " + strMensaje);
                                strMensaje = "OK";
                            }
                        }
                    }
                }

                return null;
            }
            catch (WebException ex)
            {
                // Only connection-type texts mark the device offline here, and they return null
                // with a user-facing message. Every other WebException, timeouts included, is
                // rethrown without changing the flag.
                strMensaje = ex.Message;
                if (strMensaje.Trim() == "Network is unreachable" || strMensaje.Trim() == "ConnectFailure (Network is unreachable)" || strMensaje.IndexOf("ConnectFailure") != -1 || strMensaje.IndexOf("ReadDone") != -1)
                {
                    strMensaje = "Se ha producido un corte en la conexion a internet al sincronizar. Por favor vuelva a intentarlo";
                    bDesconectado = true;
                    return null;
                }
                throw ex;
            }
            catch (Exception ex)
            {
                // Failures after the request rethrow strMensaje as it is. Failures before the
                // request are prefixed with a generic could-not-sync sentence plus the original
                // message.
                strMensaje = ex.Message;
                if (strMensaje.Trim() == "Network is unreachable" || strMensaje.Trim() == "ConnectFailure (Network is unreachable)" || strMensaje.IndexOf("ConnectFailure") != -1 || strMensaje.IndexOf("ReadDone") != -1)
                {
                    strMensaje = "Se ha producido un corte en la conexion a internet al sincronizar. Por favor vuelva a intentarlo";
                    bDesconectado = true;
                    return null;
                }

				if (EnvioCatalogoSolicitado)
				{
					throw new Exception(strMensaje);
				} else
				{
					throw new Exception("No se ha podido sincronizar debido a el siguiente error de respuesta del servicio web: " + ex.Message + ". Intente nuevamente");
                }

            }
            finally
            {
                Global.StopClock("Fin obtener datos desde servicio web (SincronizarBinarioTablasGeneral)");
            }
        }

        /// <summary>
        /// Fundamental, si no, los tipos nullables se tratan en el lado cliente
        /// como si los datos fueran de versiones anteriores.
        /// </summary>
        /// <param name="dsServer">Dataset que ha devuelto el servidor web.</param>
        private static void SetReceiveData(ref DataSet dsServer)
        {
            // Every table must have IdObjeto, IdCliente and IdServer columns. IdObjeto becomes the
            // unique primary key, the three id columns become writable, and every other column
            // becomes nullable and writable. A table missing one of these columns throws, and the
            // empty catch stops at that table, leaving later tables as they were received.
            try
            {
                foreach (DataTable dt in dsServer.Tables)
                {
                    dt.PrimaryKey = new DataColumn[1] { dt.Columns["IdObjeto"] };
                    dt.Columns["IdObjeto"].ReadOnly = false;
                    dt.Columns["IdCliente"].ReadOnly = false;
                    dt.Columns["IdServer"].ReadOnly = false;
                    dt.Columns["IdObjeto"].Unique = true;

                    foreach (DataColumn column in dt.Columns)
                    {
                        if (column.ColumnName != "IdObjeto")
                        {
                            column.AllowDBNull = true;
                            column.ReadOnly = false;
                        }
                    }

                }
            }
            catch (Exception ex)
            {

            }
        }

        /// <summary>
        /// Checks credentials by sending an empty compressed DataSet with validation switched on.
        /// Returns false only when the trimmed status is exactly the service's wrong-credentials
        /// message, or when the call throws, including when the proxy has not been created yet. Any
        /// other status, server errors included, returns true.
        /// </summary>
        public static bool ValidarUsuario (string usuario, string password)
        {
            try
            {
                string strMensaje = "";
                string strMensajeprivoLor = "";
                DataSet dsCambios = new DataSet();
                DataSet dsCatalogo = new DataSet();

                BinarySerializer obs = new BinarySerializer();
                byte[] bytes;
                bytes = AdoNetHelper.SerializeDataSet(dsCambios);
                bytes = obs.Comprimir(bytes);

                strMensaje = ConfigNE.GetVersionCliente();

                bool bRequiereSincronizarBinarioZona = false;
                string sFechaUltimaSincronizacion = "";
                byte[] bResultado = _webservice.SincronizarAndroidBinario2(bytes, usuario, password, new DateTime(DateTime.Now.Year, 1, 1), new DateTime(DateTime.Now.Year, 12, 31), false, "", 0, ref sFechaUltimaSincronizacion, ref strMensaje, true, ref dsCatalogo, ref bRequiereSincronizarBinarioZona, null, ref strMensajeprivoLor);

                if (strMensaje.Trim() != "El nombre de usuario o contraseña es incorrecta")
                    return true;
                else
                    return false;
            }
            catch (Exception ex)
            {
                return false;
            }
        }

        /// <summary>
        /// Downloads earlier revision data for a centre and zone as XML, with a 60 s timeout reset
        /// to 10 s afterwards. Returns null when offline or when the server sends no bytes. A
        /// non-OK status with bytes is thrown, and the generic catch rewraps it with the status
        /// appended.
        /// </summary>
        public static DataSet GetDatosRevisionAnteriorFromServer(int pIdCentro, int pIdZona)
        {
            string strMensaje = "";
            try
            {
                if (!bDesconectado)
                {
                    lock (LOCKSincro)
                    {
                        DataSet dsRetorno = new DataSet();
                        XmlSerializer deserialize = new XmlSerializer(dsRetorno.GetType());

                        BinarySerializer obs = new BinarySerializer();

                        if (_webservice == null)
                            _webservice = new Service();

                        if (_webservice != null)
                            _webservice.Timeout = 60000;

                        // Credentials come from DataProvider.GetUser and GetPass, not from the
                        // method's arguments.
                        byte[] bResultado = _webservice.GetDatosRevisionAnteriorCentro(DataProvider.GetUser(),DataProvider.GetPass(), pIdCentro, pIdZona, ref strMensaje);
                        _webservice.Timeout = 10000;

                        Stream stream = new MemoryTributary();
                        if (bResultado != null)
                        {
                            if (strMensaje == "OK")
                            {
                                // The reply is turned into a stream with
                                // ConvertirBinarioAStream(…, true) and then deserialized as
                                // DataSet XML.
                                stream = obs.ConvertirBinarioAStream(bResultado, true);
                                dsRetorno = (DataSet)deserialize.Deserialize(stream);
                                return dsRetorno;
                            }
                            else
                            {
                                Exception ex = new Exception(strMensaje);
                                throw ex;
                            }
                        }
                    }
                }

                return null;
            }
            catch (WebException ex)
            {
                bDesconectado = true;
                throw ex;
            }
            catch (Exception ex)
            {
                Datos.Consola.WriteLine("Error en GetDatosRevisionFromServer:" + ex.Message + " " + strMensaje);
                Exception ex_f = new Exception(ex.Message + " - " + strMensaje);

                throw ex_f;
            }

		}

        /// <summary>
        /// Downloads a centre's revision history since pFechaUltimaRevision as XML, with a 30 s
        /// timeout reset to 10 s afterwards. Unlike its neighbours, a non-OK status returns null
        /// instead of throwing; the 'server busy' rewrite only changes a local variable.
        /// </summary>
        public static DataSet GetHistoricoRevisionFromServer(int pIdCentro, DateTime pFechaUltimaRevision, int pIdPeriodicidad)
        {
            string strMensaje = "";
            try
            {
                if (!bDesconectado)
                {
                    lock (LOCKSincro)
                    {
                        DataSet dsRetorno = new DataSet();
                        XmlSerializer deserialize = new XmlSerializer(dsRetorno.GetType());

                        BinarySerializer obs = new BinarySerializer();

                        if (_webservice == null)
                            _webservice = new Service();

                        if (_webservice != null)
                            _webservice.Timeout = 30000;

                        // Only the centre and the last revision date are passed to
                        // GetHistoricoRevisionesCentro.
                        byte[] bResultado = _webservice.GetHistoricoRevisionesCentro(DataProvider.GetUser(), DataProvider.GetPass(), pIdCentro, pFechaUltimaRevision, ref strMensaje);
                        _webservice.Timeout = 10000;

                        Stream stream = new MemoryTributary();
                        if (bResultado != null)
                        {
                            if (strMensaje == "OK")
                            {
                                stream = obs.ConvertirBinarioAStream(bResultado, true);
                                dsRetorno = (DataSet)deserialize.Deserialize(stream);
                                return dsRetorno;
                            }
                            else
                            {

                                if (strMensaje.ToLower().Contains("range"))
                                    strMensaje = "El servidor se encuentra ocupado. Intente nuevamente";

                                return null;
                            }
                        }
                    }
                }

                return null;
            }
            catch (WebException ex)
            {
                bDesconectado = true;
                throw ex;
            }
            catch (Exception ex)
            {
                Datos.Consola.WriteLine("Error general sincronizacion:" + ex.Message + " " + strMensaje);
                Exception ex_f = new Exception(ex.Message + " - " + strMensaje);

                throw ex_f;
            }
        }

        /// <summary>
        /// Downloads revision results for a centre, date and periodicity as XML with a 30 s
        /// timeout. A non-OK status with bytes is thrown. Null is returned when offline or when
        /// there are no bytes.
        /// </summary>
        public static DataSet GetDatosResultadoRevisionFromServer(int pIdCentro, DateTime pFechaRevision, int pIdPeriodicidad)
        {
            string strMensaje = "";
            try
            {
                if (!bDesconectado)
                {
                    lock (LOCKSincro)
                    {
                        DataSet dsRetorno = new DataSet();
                        XmlSerializer deserialize = new XmlSerializer(dsRetorno.GetType());

                        BinarySerializer obs = new BinarySerializer();

                        if (_webservice == null)
                            _webservice = new Service();

                        if (_webservice != null)
                            _webservice.Timeout = 30000;

                        // No timeout reset follows this call, so 30000 ms stays on the shared
                        // proxy.
                        byte[] bResultado = _webservice.GetDatosResultadoRevisionCentro(DataProvider.GetUser(), DataProvider.GetPass(), pIdCentro, pFechaRevision, pIdPeriodicidad, ref strMensaje);

                        Stream stream = new MemoryTributary();
                        if (bResultado != null)
                        {
                            if (strMensaje == "OK")
                            {
                                stream = obs.ConvertirBinarioAStream(bResultado, true);
                                dsRetorno = (DataSet)deserialize.Deserialize(stream);
                                return dsRetorno;
                            }
                            else
                            {
                                Exception ex = new Exception(strMensaje);
                                throw ex;
                            }
                        }
                    }
                }

                return null;
            }
            catch (WebException ex)
            {
                bDesconectado = true;
                throw ex;
            }
            catch (Exception ex)
            {
                Datos.Consola.WriteLine("Error general sincronizacion:" + ex.Message + " " + strMensaje);
                Exception ex_f = new Exception(ex.Message + " - " + strMensaje);

                throw ex_f;
            }
        }

        /// <summary>
        /// Downloads one table for a centre, date and zone. The reply bytes are protobuf-encoded.
        /// The service also returns by ref a DataSet whose 'Tablas' table lists, in column 'tabla',
        /// the table names to decode. SetReceiveData then makes the id columns writable and the
        /// other columns nullable. The 60 s timeout is not reset afterwards.
        /// </summary>
        public static DataSet GetDatosTablaFromServer(int pIdCentro, DateTime pFechaRevision, int pIdZona, string pTabla)
        {
            string strMensaje = "";
            try
            {
                if (!bDesconectado)
                {
                    lock (LOCKSincro)
                    {
                        DataSet dsRetorno = new DataSet();
                        XmlSerializer deserialize = new XmlSerializer(dsRetorno.GetType());

                        BinarySerializer obs = new BinarySerializer();

                        if (_webservice == null)
                            _webservice = new Service();

                        if (_webservice != null)
                            _webservice.Timeout = 60000;

                        DataSet dsListadoTablas = null;

                        // dsListadoTablas is filled by ref alongside the bytes and names the
                        // tables the stream contains.
                        byte[] bResultado = _webservice.GetDatosTabla(DataProvider.GetUser(), DataProvider.GetPass(), pIdCentro, pFechaRevision, pIdZona, pTabla, ref dsListadoTablas, ref strMensaje);

                        Stream stream = new MemoryTributary();
                        if (bResultado != null)
                        {
                            if (strMensaje == "OK")
                            {
                                List<string> listTablas = new List<string>();

                                if (dsListadoTablas != null && dsListadoTablas.Tables.Contains("Tablas"))
                                {
                                    foreach (DataRow dr in dsListadoTablas.Tables["Tablas"].Rows)
                                    {
                                        listTablas.Add((string)dr["tabla"]);
                                    }
                                }
                                stream = obs.ConvertirBinarioAStream(bResultado, true);
                                // Decoded with protobuf-net's DataSerializer using the listed
                                // names, in their listed order.
                                dsRetorno = ProtoBuf.Data.DataSerializer.DeserializeDataSet(stream,listTablas.ToArray());

                                SetReceiveData(ref dsRetorno);
                                return dsRetorno;
                            }
                            else
                            {
                                if (strMensaje.ToLower().Contains("range"))
                                    strMensaje = "El servidor se encuentra ocupado. Intente nuevamente";

                                Exception ex = new Exception(strMensaje);
                                throw ex;
                            }
                        }
                    }
                }

                return null;
            }
            catch (WebException ex)
            {
                bDesconectado = true;
                throw ex;
            }
            catch (Exception ex)
            {
                // Errors whose text mentions XML are replaced by a download-could-not-complete
                // message, without the original text.
                if (ex.Message.Contains("XML"))
                {
                    Exception ex2 = new Exception("La descarga no se ha podido completar, intentelo nuevamente");

                    throw ex2;
                }

                Datos.Consola.WriteLine("Error general sincronizacion:" + ex.Message + " " + strMensaje);
                Exception ex_f = new Exception(ex.Message + " - " + strMensaje);

                throw ex_f;
            }
        }

        /// <summary>
        /// Downloads a revision zone's data changed after pFechaUltimaSincronizacion (sent as an
        /// empty string when unknown). It updates that ref with the server's new time converted to
        /// the device offset. Runs without LOCKSincro. Returns the decoded DataSet, or null when
        /// offline or when an OK reply has no bytes; other statuses are thrown.
        /// </summary>
        public static DataSet GetDatosRevisionFromServer(int pIdCentro, DateTime pFechaRevision, int pIdPeriodicidad, int pIdZona, string pCodigoRevision, ref DateTimeOffset? pFechaUltimaSincronizacion)
        {
            string sMensaje = "";
            bool iniciado = false;
            try
            {
                if (!bDesconectado)
                {
  
                    DataSet dsRetorno = new DataSet();
                    XmlSerializer deserialize = new XmlSerializer(dsRetorno.GetType());

                    BinarySerializer obs = new BinarySerializer();

                    if (_webservice == null)
                        _webservice = new Service();

                    // The timeout is set to 300000 ms and then to 120000 ms before any request, so
                    // the call runs with 120000 ms.
                    if (_webservice != null)
                        _webservice.Timeout = 300000;

                    DataSet dsRevision = null;

                    _webservice.Timeout = 120000;

                    sMensaje = ConfigNE.GetVersionCliente();
                    Global.StopClock("Fin  obtener version de app cliente");  

                    string sFechaUltimaSincronizacion = "";
                    if (pFechaUltimaSincronizacion.HasValue)
                    {
                        sFechaUltimaSincronizacion = pFechaUltimaSincronizacion.Value.ToString("o");
                    }

                    // The revision code, zone and last-sync string tell the server which changes
                    // to return. The server rewrites the string by ref with its new time.
                    byte[] bResultado = _webservice.GetDatosRevisionCentro2(DataProvider.GetUser(), DataProvider.GetPass(), pIdCentro, pFechaRevision, pIdPeriodicidad, pIdZona, pCodigoRevision, ref sFechaUltimaSincronizacion, ref dsRevision, ref sMensaje);
       
                    if (sFechaUltimaSincronizacion != "")
                    {
                        Global.StopClock("Fin obtener datos con cambios posteriores a la fecha y hora " + sFechaUltimaSincronizacion + " de tablas de zona de revision en servidor");
                    }
                    else
                    {
                        Global.StopClock("Fin obtener datos con cambios de tablas de zona de revision en servidor");
                    }
                        

                    Stream stream = new MemoryTributary();
                    // iniciado marks that the service answered. After that point the catch keeps
                    // only the message. Before it, an XML-related error gets the friendly download
                    // text and other errors get the status appended.
                    iniciado = true;
                    if (bResultado != null)
                    {
                        if (sMensaje == "OK")
                        {
                            try
                            {
                                bResultado = obs.Descomprimir(bResultado);
                                Global.StopClock("Fin descomprimir datos recibidos");

                                dsRetorno = AdoNetHelper.DeserializeDataSet(bResultado);
                                Global.StopClock("Fin deserializar dataset");

                                // CONVERTIR STRING FECHA ULTIMA SINCRONIZACION A DATETIME
                                DateTimeOffset ofsetActual = DateTimeOffset.Now;
                                TimeSpan zonaHoraria = ofsetActual.Offset;
                                if (!string.IsNullOrEmpty(sFechaUltimaSincronizacion))
                                {
                                    DateTimeOffset valor;
                                    if (DateTimeOffset.TryParse(sFechaUltimaSincronizacion, out valor))
                                    {
                                        DateTimeOffset valorConOfset = valor.ToOffset(zonaHoraria);
                                        pFechaUltimaSincronizacion = valorConOfset;
                                    }
                                    else
                                    {
                                        throw new Exception("Ocurrio un error al convertir la fecha de ultima sincronizacion " + sFechaUltimaSincronizacion.ToString());
                                    }
                                }
                            }
                            catch (Exception e)
                            {
                                // Any decode or date-parsing error is replaced by one fixed retry
                                // message, and its detail is lost.
                                throw new Exception("Error de deserialización. Por faovr intente nuevamnete");
                            }

                            return dsRetorno;
                        }
                        else
                        {
                            if (sMensaje.ToLower().Contains("range"))
                                sMensaje = "El servidor se encuentra ocupado. Intente nuevamente";

                            Exception ex = new Exception(sMensaje);
                            throw ex;
                        }
                    }
                    else
                    {
                        // A null reply with status OK returns null; any other status is thrown.
                        if (sMensaje != "OK")
                        {
                            Exception ex = new Exception(sMensaje);
                            throw ex;
                        }
                    }
                }

                return null;
            }
            catch (WebException ex)
            {
                bDesconectado = true;
                throw ex;
            }
            catch (Exception ex)
            {
                if (!iniciado)
                {
                    if (ex.Message.Contains("XML"))
                    {
                        Exception ex2 = new Exception("La descarga no se ha podido completar, intentelo nuevamente");

                        throw ex2;
                    }

                    Exception ex_f = new Exception(ex.Message + " - " + sMensaje);
                    throw ex_f;

                }
                else
                {
                    Exception ex2 = new Exception(ex.Message);

                    throw ex2;
                }
            }
            finally
            {
                Global.StopClock("Fin GetDatosRevisionFromServer()"); 
            }
        }

        /// <summary>
        /// Same download for several zones in one request. pIdPeriodicidad, pIdZona and
        /// pFechaUltimaSincronizacion are sent as parallel arrays, so their positions must line up.
        /// Null dates, or every date when pForzarDescargaCompleta is set, are sent as empty
        /// strings. On OK the ref date list is rebuilt from the server's array, one DataSet is
        /// returned per byte array in the same order, and pRequiereReiniciarRevision becomes true
        /// if any of them has tables.
        /// </summary>
        public static List<DataSet> GetDatosRevisionFromServerMultiple(string pCodigoRevision, int pIdCentro, DateTime pFechaRevision, List<int> pIdPeriodicidad, List<int> pIdZona, ref List<DateTimeOffset?> pFechaUltimaSincronizacion, ref bool pRequiereReiniciarRevision, bool pForzarDescargaCompleta = false)
        {
            string sMensaje = "";
            bool iniciado = false;
            try
            {
                pRequiereReiniciarRevision = false;
                if (!bDesconectado)
                {

                    List<DataSet> dsRetorno = new List<DataSet>();
                    BinarySerializer obs = new BinarySerializer();

                    if (_webservice == null)
                        _webservice = new Service();

                    if (_webservice != null)
                        _webservice.Timeout = 300000;

                    DataSet dsRevision = null;

                    _webservice.Timeout = 120000;

                    sMensaje = ConfigNE.GetVersionCliente();
                    Global.StopClock("Fin obtener version de app cliente");

                    string sFechaUltimaSincronizacion = "";
                    string[] sListFechaUltimaSincronizacion;
                    List<string> sListFechaUltimaSincronizacionTemp = new List<string>();
                    // A null date list sends an empty array.
                    if (pFechaUltimaSincronizacion != null)
                    {
                        foreach (DateTimeOffset? dtFechaUltimaSincro in pFechaUltimaSincronizacion)
                        {
                            if (dtFechaUltimaSincro.HasValue && !pForzarDescargaCompleta)
                            {
                                sFechaUltimaSincronizacion = dtFechaUltimaSincro.Value.ToString("o");
                                sListFechaUltimaSincronizacionTemp.Add(sFechaUltimaSincronizacion);
                            }
                            else
                            {
                                sListFechaUltimaSincronizacionTemp.Add("");
                            }
                            
                        }
                    }
                        

                    sListFechaUltimaSincronizacion = sListFechaUltimaSincronizacionTemp.ToArray();

                    // All zones go in one call, and the server rewrites the date array by ref.
                    byte[][] bResultados = _webservice.GetDatosRevisionCentro2Multiple(DataProvider.GetUser(), DataProvider.GetPass(), pIdCentro, pFechaRevision, pIdPeriodicidad.ToArray(), pIdZona.ToArray(), pCodigoRevision, ref sListFechaUltimaSincronizacion, ref sMensaje);

                    Global.StopClock("Fin obtener datos con cambios de tablas de revision en servidor");

                    Stream stream = new MemoryTributary();
                    iniciado = true;
                    if (bResultados != null)
                    {
                        if (sMensaje == "OK")
                        {
                            try
                            {
                                // CONVERTIR STRING FECHA ULTIMA SINCRONIZACION A DATETIME
                                DateTimeOffset ofsetActual = DateTimeOffset.Now;
                                TimeSpan zonaHoraria = ofsetActual.Offset;
                                if (sListFechaUltimaSincronizacion != null)
                                {
                                    // The ref list is replaced by a new one, so its length follows
                                    // the server's array, with null for empty entries.
                                    pFechaUltimaSincronizacion = new List<DateTimeOffset?>();
                                    foreach(string sFechaRevSincro in sListFechaUltimaSincronizacion)
                                    {
                                        if (!string.IsNullOrEmpty(sFechaRevSincro))
                                        {
                                            DateTimeOffset valor;
                                            if (DateTimeOffset.TryParse(sFechaRevSincro, out valor))
                                            {
                                                DateTimeOffset valorConOfset = valor.ToOffset(zonaHoraria);
                                                pFechaUltimaSincronizacion.Add(valorConOfset);
                                            }
                                            else
                                            {
                                                throw new Exception("Ocurrio un error al convertir la fecha de ultima sincronizacion " + sFechaUltimaSincronizacion.ToString());
                                            }
                                        }else
                                        {
                                            pFechaUltimaSincronizacion.Add(null);
                                        }
                                        
                                    }
                                    
                                }

                                foreach (byte[] bResultado in bResultados)
                                {
                                    // Each byte array is decompressed and deserialized separately.
                                    // One corrupt entry fails the whole batch with the fixed retry
                                    // message.
                                    byte[] bDescomprimido = obs.Descomprimir(bResultado);
                                    Global.StopClock("Fin descomprimir datos recibidos");

                                    dsRevision = AdoNetHelper.DeserializeDataSet(bDescomprimido);
                                    // Any returned DataSet with at least one table flags the
                                    // revision for restart; DataSets without tables leave the flag
                                    // unchanged.
                                    if (dsRevision.Tables.Count > 0)
                                        pRequiereReiniciarRevision = true;

                                    Global.StopClock("Fin deserializar dataset");

                                    dsRetorno.Add(dsRevision);
                                }

                            }
                            catch (Exception e)
                            {
                                throw new Exception("Error de deserialización. Por faovr intente nuevamnete");
                            }

                            return dsRetorno;
                        }
                        else
                        {
                            if (sMensaje.ToLower().Contains("range"))
                                sMensaje = "El servidor se encuentra ocupado. Intente nuevamente";

                            Exception ex = new Exception(sMensaje);
                            throw ex;
                        }
                    }
                    else
                    {
                        if (sMensaje != "OK")
                        {
                            Exception ex = new Exception(sMensaje);
                            throw ex;
                        }
                    }
                }

                return null;
            }
            catch (WebException ex)
            {
                bDesconectado = true;
                throw ex;
            }
            catch (Exception ex)
            {
                if (!iniciado)
                {
                    if (ex.Message.Contains("XML"))
                    {
                        Exception ex2 = new Exception("La descarga no se ha podido completar, intentelo nuevamente");

                        throw ex2;
                    }

                    Exception ex_f = new Exception(ex.Message + " - " + sMensaje);
                    throw ex_f;

                }
                else
                {
                    Exception ex2 = new Exception(ex.Message);

                    throw ex2;
                }
            }
            finally
            {
                Global.StopClock("Fin GetDatosRevisionFromServerMultipe()");
            }
        }

        /// <summary>
        /// Uploads everything from GetAllData, not just changes, with SincronizarAndroidBinario and
        /// a 30 s timeout; the reply bytes are not read. Returns true on an OK status. A non-OK
        /// status is thrown and caught inside, so it returns false, as do network failures, which
        /// also mark the device offline.
        /// </summary>
        public static bool SincronizarBinarioCompleta(ref string strMensaje, string strUsuario, string strPass, bool pValidarUsuario, bool pSincronizacionCompleta)
        {
            try
            {
                if (!bDesconectado)
                {
                    DataProvider.ResstablecerConexion(true);

                    if (!bDesconectado)
                    {
                        DataSet dsCambios = new DataSet();
                        DataSet dsServer = new DataSet();

                        dsCambios = Data.DataService.GetAllData();

                        if (dsCambios != null)
                        {
                            dsCambios.EnforceConstraints = false;
                        }
                        else
                        {
                            dsCambios = new DataSet();
                        }

                        byte[] bytes;
                        XmlSerializer serializer = new XmlSerializer(dsCambios.GetType());

                        Stream ReadStream = new MemoryTributary();
                        BinarySerializer obs = new BinarySerializer();
                        // Serializar and ConvertirStreamABinario(…, false) produce the request
                        // bytes.
                        obs.Serializar(dsCambios, ref ReadStream, true);
                        bytes = obs.ConvertirStreamABinario(ReadStream, false);

                        if (_webservice == null)
                            _webservice = new Service();

                        if (_webservice != null)
                            _webservice.Timeout = 30000;

                        DataSet DSRevision = null;
                        _webservice.SincronizarAndroidBinario(bytes, strUsuario, strPass, new DateTime(DateTime.Now.Year, 1, 1), new DateTime(DateTime.Now.Year, 12, 31), pSincronizacionCompleta, ref strMensaje, pValidarUsuario, ref DSRevision, "");
                        _webservice.Timeout = 10000;

                        if (strMensaje == "OK")
                        {
                            strMensaje = "OKWaitLogin";
                        }
                        else
                        {
                            Exception ex = new Exception(strMensaje);
                            throw ex;
                        }

                        if (strMensaje != "KO")
                            strMensaje = "OK";
                        else
                            return false;

                    }
                }

                return true;
            }
            catch (WebException ex)
            {
                Datos.Consola.WriteLine("Exception de conexion");
                bDesconectado = true;

                return false;
            }
            catch (Exception ex)
            {
                Datos.Consola.WriteLine("Error general sincronizacion:" + strMensaje);

                return false;
            }
        }

        /// <summary>
        /// Searches pTabla for rows whose pCampo starts with pTexto. Online, the server result is
        /// merged into whichever local repositories hold the table and returned sorted by
        /// pCampoOrden and pTipoOrden. Offline, or with pForzarDesconectado, the local table is
        /// filtered instead. Returns null for a null text or after any non-web failure, and an
        /// empty table when the server returns no tables.
        /// </summary>
        public static DataTable Search(string pTexto, string pTabla, string pCampo, string pFiltro = "", int pTop = 0, string pCampoOrden = "", string pTipoOrden = "ASC", bool pForzarDesconectado = false)
        {
            string strMensaje = "";
            try
            {
                if (pTexto != null)
                {
                    // While offline, a quick reconnect is tried with a 2 s probe, so a search can
                    // bring the device back online.
                    if (bDesconectado)
                        Conectar(true, 2000);

                    if (!bDesconectado && !pForzarDesconectado)
                    {

                        lock (LOCKSincro)
                        {
                            DataSet dsRetorno = new DataSet();
                            XmlSerializer deserialize = new XmlSerializer(dsRetorno.GetType());

                            BinarySerializer obs = new BinarySerializer();

                            if (_webservice == null)
                                _webservice = new Service();

                            // A short 5 s timeout for an interactive search; 10 s is left on the
                            // proxy afterwards.
                            if (_webservice != null)
                                _webservice.Timeout = 5000;

                            byte[] bResultado = _webservice.Search(pTexto, pTabla, pCampo, pFiltro, pTop, DataProvider.GetUser(), DataProvider.GetPass(), ref strMensaje);
                            _webservice.Timeout = 10000;

                            Stream stream = new MemoryTributary();
                            if (bResultado != null)
                            {
                                if (strMensaje == "OK")
                                {
                                    stream = obs.ConvertirBinarioAStream(bResultado, true);
                                    dsRetorno = (DataSet)deserialize.Deserialize(stream);

                                    #region Select Search
                                    if (GestorArchivos.ArchivoDat.Ds != null)
                                    {
                                        if (GestorArchivos.ArchivoDat.Ds.Tables.Contains(pTabla))
                                        {
                                            DataTable dtServer = dsRetorno.Tables[0];
                                            DataTable dtRepository = GestorArchivos.ArchivoDat.Ds.Tables[pTabla];
                                            List<string> removeColumn = new List<string>();

                                            // Server columns that the local table lacks are
                                            // dropped before Merge, so the merge adds no columns
                                            // to the repository table. dtServer is trimmed in
                                            // place, so the revision merge and the returned table
                                            // also see the trimmed columns.
                                            foreach (DataColumn column in dtServer.Columns)
                                            {
                                                if (!dtRepository.Columns.Contains(column.ColumnName))
                                                {
                                                    removeColumn.Add(column.ColumnName);
                                                }
                                            }

                                            foreach (string nameColumn in removeColumn)
                                            {
                                                dtServer.Columns.Remove(nameColumn);
                                            }

                                            dtRepository.Merge(dtServer);

                                            try
                                            {
                                                // The cache for the merged table is cleared so later
                                                // reads see the new rows. Merging into Cliente also
                                                // clears the Centro cache.
                                                Data.Cache.ClearCache(dtRepository.TableName);
                                                if (dtRepository.TableName == "Cliente")
                                                    Data.Cache.ClearCache("Centro");
                                            }
                                            catch (Exception ex)
                                            {

                                            }
                                        }
                                    }
                                    #endregion

                                    #region Select Search Revision
                                    if (GestorArchivos.ArchivoDatRevision.Ds != null)
                                    {
                                        if (GestorArchivos.ArchivoDatRevision.Ds.Tables.Contains(pTabla))
                                        {
                                            DataTable dtServer = dsRetorno.Tables[0];
                                            if (GestorArchivos.ArchivoDatRevision.Ds.Tables.Contains(pTabla))
                                            {
                                                DataTable dtRepository = GestorArchivos.ArchivoDatRevision.Ds.Tables[pTabla];
                                                List<string> removeColumn = new List<string>();

                                                foreach (DataColumn column in dtServer.Columns)
                                                {
                                                    if (!dtRepository.Columns.Contains(column.ColumnName))
                                                    {
                                                        removeColumn.Add(column.ColumnName);
                                                    }
                                                }

                                                foreach (string nameColumn in removeColumn)
                                                {
                                                    dtServer.Columns.Remove(nameColumn);
                                                }

                                                // The revision repository holds IdServer and
                                                // IdCliente columns. Both are filled with the
                                                // server's IdObjeto before the merge, and they then
                                                // also appear in the returned table.
                                                dtServer.Columns.Add("IdServer", typeof(int));
                                                dtServer.Columns.Add("IdCliente", typeof(int));

                                                foreach (DataRow row in dtServer.Rows)
                                                {
                                                    row["IdServer"] = row.Field<int>("IdObjeto");
                                                    row["IdCliente"] = row.Field<int>("IdObjeto");
                                                }


                                                dtRepository.Merge(dtServer);

                                                try
                                                {
                                                    Data.Cache.ClearCache(dtRepository.TableName);
                                                }
                                                catch (Exception ex)
                                                {

                                                }
                                            }
                                        }
                                    }
                                    #endregion

                                    if (dsRetorno.Tables.Count > 0)
                                    {
                                        // Sorting uses the table's DefaultView, and ToTable
                                        // returns a sorted copy.
                                        dsRetorno.Tables[0].DefaultView.Sort = pCampoOrden + " " + pTipoOrden;
                                        DataView dt = dsRetorno.Tables[0].DefaultView;
                                        DataTable dt2 = dt.ToTable();
                                        return dt2;
                                    }
                                    else
                                    {
                                        return new DataTable();
                                    }
                                }
                                else
                                {
                                    Exception ex = new Exception(strMensaje);
                                    throw ex;
                                }
                            }
                        }
                    }
                    else
                    {
                        // Local lookup: when both repositories have the table, the revision
                        // repository's table wins because it is checked second. A table in neither
                        // leaves dtRepository null, which throws and ends in the catch returning
                        // null.
                        DataTable dtRepository = null;
                        if (GestorArchivos.ArchivoDat.Ds != null)
                        {
                            if (GestorArchivos.ArchivoDat.Ds.Tables.Contains(pTabla))
                            {
                                dtRepository = GestorArchivos.ArchivoDat.Ds.Tables[pTabla];
                            }
                        }
                        if (GestorArchivos.ArchivoDatRevision.Ds != null)
                        {
                            if (GestorArchivos.ArchivoDatRevision.Ds.Tables.Contains(pTabla))
                            {
                                dtRepository = GestorArchivos.ArchivoDatRevision.Ds.Tables[pTabla];
                            }
                        }

                        // Single quotes are doubled for the RowFilter literal, and every 'a.' is
                        // stripped from the field name. Example: text O'Ne on field a.nombre gives
                        // nombre like 'O''Ne%'. When pFiltro is given, ' AND ' and the filter are
                        // appended.
                        string sTextoFiltro = pTexto.Replace("'", "''");

                        if (pFiltro == "")
                            dtRepository.DefaultView.RowFilter = pCampo.Replace("a.", "") + " like '" + sTextoFiltro + "%'";
                        else
                            dtRepository.DefaultView.RowFilter = pCampo.Replace("a.", "") + " like '" + sTextoFiltro + "%' AND " + pFiltro;

                        // RowFilter and Sort are set on the repository table's shared DefaultView
                        // and stay there after the copy is returned.
                        dtRepository.DefaultView.Sort = pCampoOrden + " " + pTipoOrden;
                        dtRepository = dtRepository.DefaultView.ToTable();

                        try
                        {
                            Data.Cache.ClearCache(dtRepository.TableName);

                            if (dtRepository.TableName == "Cliente")
                                Data.Cache.ClearCache("Centro");
                        }
                        catch (Exception ex)
                        {

                        }
                        return dtRepository;
                    }
                }

                

                return null;
            }
            catch (WebException ex)
            {
                bDesconectado = true;
                throw ex;
            }
            catch (Exception ex)
            {
                Datos.Consola.WriteLine("Error en Search:" + ex.Message + " " + strMensaje);
                
                return null;
            }
        }

        /// <summary>
        /// Repairs an outgoing change set in place and measures it. For each table with rows it
        /// drops edited ServicioTrabajo rows, shrinks large photos, pulls in missing parent
        /// RegistroTiempoTrabajo rows, re-marks temporary-id rows as Added, clears invalid dates
        /// and collects rows with errors. Afterwards it removes duplicate error rows, checks the
        /// set survives a serialize round trip, and relaxes RegistroError constraints. The counts
        /// feed EstablecerTimeOutWS, and the flags report GPS-only or activity-only sends.
        /// </summary>
        public static void ControlarDatosEnviados(ref DataSet dsCambios, ref int filas_enviadas, ref int capturas_filas_enviadas, ref bool envia_gps, ref bool envia_actividad)
        {
           
            int filas = 0;
            int capturas = 0;
            string sTabla = "";
            
            envia_gps = false;
            envia_actividad = false;

            // Records each table that has rows. Only the set of keys matters, for the GPS and
            // activity checks at the end.
            Dictionary<string, int> diccionarioEnvios = new Dictionary<string, int>();

            List<DataRow> FilasModificadasConError = new List<DataRow>();
            List<DataRow> FilasModificadas = new List<DataRow>();


            try
            {
                //CONTROLAR IDS MENORES A 0 DE TABLAS QUE SE ENVIAN
                List<string> listDateTimes = new List<string>();

                foreach (DataTable dtAux in dsCambios.Tables)
                {
                    sTabla = dtAux.TableName;

                    listDateTimes.Clear();

                    //OBTENEMOS CAMBIOS POR TABLA Y AGREGAMOS TABLA Y CONTADOR 1 AL DICC DE ENVIOS
                    if (dtAux.Rows.Count > 0)
                    {
                        diccionarioEnvios.Remove(dtAux.TableName);
                        diccionarioEnvios.Add(dtAux.TableName, 1);

                        //Quitar de los cambios las filas editadas de servicio de trabajo
                        try
                        {
                            // Modified ServicioTrabajo rows are removed from the outgoing set, so
                            // only inserts and deletes of that table are sent. The rows are
                            // collected first because removing them during enumeration would
                            // throw.
                            if (dtAux.TableName == "ServicioTrabajo")
                            {
                                List<DataRow> drModificEst = new List<DataRow>();
                                foreach (DataRow drdtAux in dtAux.Rows)
                                {
                                    if (drdtAux.RowState == DataRowState.Modified)
                                    {
                                        drModificEst.Add(drdtAux);
                                    }
                                }
                                foreach (DataRow dr in drModificEst)
                                {
                                    dtAux.Rows.Remove(dr);
                                }
                            }
                        }
                        catch (Exception ex)
                        {
                            Datos.Consola.WriteLine("Error al  quitar filas modificadas de ServicioTrabajo: " + ex.Message);
                        }

                        try
                        {
                            //Comprimir Imagenes de revision si son de mas de 100 Kb
                            if (dtAux.TableName == "CapturaRevision")
                            {
                                // CapturaRevision photos larger than 100 KB (102400 bytes) are
                                // rescaled to exactly 1024x768, whatever their aspect ratio, and
                                // re-encoded as JPEG at quality 40. Smaller ones are left
                                // untouched. Example: a 350 KB capture is replaced by the
                                // re-encoded bytes, while an 80 KB one is sent as it is. A failure
                                // stops compression for the rest of the table and is only logged.
                                foreach (DataRow drImage in dtAux.Rows)
                                {
                                    Stream image = new MemoryStream((byte[])drImage["captura"]);

                                    if (image.Length > 1024 * 100)
                                    {
                                        Android.Graphics.Bitmap bitmap = Android.Graphics.BitmapFactory.DecodeByteArray((byte[])drImage["captura"], 0, (int)image.Length);

                                        byte[] bytes = null;
                                        using (System.IO.MemoryStream ms = new System.IO.MemoryStream())
                                        {
                                            Android.Graphics.Bitmap compress = Android.Graphics.Bitmap.CreateScaledBitmap(bitmap, 1024, 768, false);
                                            compress.Compress(Android.Graphics.Bitmap.CompressFormat.Jpeg, 40, ms);
                                            bytes = ms.ToArray();
                                            // Both bitmaps are disposed explicitly so they are
                                            // released before the next photo is decoded.
                                            compress.Dispose();
                                            compress = null;
                                            bitmap.Dispose();
                                            bitmap = null;
                                        }
                                        drImage["captura"] = bytes;
                                    }
                                }
                            }
                        }
                        catch (Exception ex)
                        {
                            Datos.Consola.WriteLine("Error al comprimir fotos para enviar: " + ex.Message);
                        }

                        if (dtAux.TableName == "RegistroTiempoTrabajoDetalle")
                        {
                            if (dtAux.Rows.Count > 0)
                            {
                                try
                                {
                                    List<DataRow> drActividadEliminar = new List<DataRow>();

                                    // For each time detail whose parent RegistroTiempoTrabajo has
                                    // a negative id, which this code treats as a temporary client
                                    // id, the parent must be sent along with it. The parent is
                                    // accepted if it is already in this set, otherwise imported
                                    // from the pending changes file, otherwise from the local data
                                    // file. Rows.Contains and Find require the
                                    // RegistroTiempoTrabajo tables to have a primary key.
                                    foreach (DataRow dr in dtAux.Rows)
                                    {
                                        int IdObjRegistroTiempoTrabajo = dr.Field<int>("IdObjRegistroTiempoTrabajo");
                                        int TipoOrigenDato = dr.Field<int>("tipoOrigenDato");
                                        int IdObjOrigenDato = dr.Field<int>("IdObjOrigenDato");
                                        string IdSincroOrigen = dr.Field<string>("IdSincroOrigen");

                                        if (IdObjRegistroTiempoTrabajo < 0 )
                                        {
                                            bool bDatosOk = true;
                                            //VERIFICAR SI ESTA ENVIADO EN ESTE DATASET
                                            if (dsCambios.Tables["RegistroTiempoTrabajo"].Rows.Count > 0)
                                            {
                                                // dsCambios must contain a RegistroTiempoTrabajo
                                                // table. If it is absent the lookup throws, and the
                                                // outer catch logs and skips the whole detail check
                                                // for this table.
                                                if (dsCambios.Tables["RegistroTiempoTrabajo"].Rows.Contains(IdObjRegistroTiempoTrabajo))
                                                {
                                                    bDatosOk = false;
                                                }
                                            }

                                            //SI NO ESTA SE BUSCA EN CAMBIOS PENDIENTES SI EXISTE
                                            if (bDatosOk)
                                            {
                                                // The pending changes file is checked before the
                                                // local data file, so a parent present in both is
                                                // taken from the pending changes.
                                                var oArchivoCambiosPendientes = GestorArchivos.ArchivoCambios;
                                                DataTable dtCamPendRegistroTiempoTrabajo = oArchivoCambiosPendientes.Ds.Tables["RegistroTiempoTrabajo"];

                                                if (dtCamPendRegistroTiempoTrabajo.Rows.Contains(IdObjRegistroTiempoTrabajo))
                                                {
                                                    DataRow drCamPendRegistroTiempoTrabajoFila = dtCamPendRegistroTiempoTrabajo.Rows.Find(IdObjRegistroTiempoTrabajo);

                                                    dsCambios.Tables["RegistroTiempoTrabajo"].ImportRow(drCamPendRegistroTiempoTrabajoFila);

                                                    DataRow rowImportadaCP = dsCambios.Tables["RegistroTiempoTrabajo"].Rows.Find(IdObjRegistroTiempoTrabajo);
                                                    // ImportRow keeps the source row's state.
                                                    // AcceptChanges followed by SetAdded forces the
                                                    // imported parent to be sent as an insert, whatever
                                                    // its state was.
                                                    rowImportadaCP.AcceptChanges();
                                                    rowImportadaCP.SetAdded();

                                                    bDatosOk = false;
                                                }
                                            }

                                            //SI NO ESTA SE BUSCA EN CAMBIOS LOCALES SI EXISTE
                                            if (bDatosOk)
                                            {
                                                // Last place searched before giving up: the parent
                                                // row as stored in the local data file.
                                                var oDatDatosLocal = GestorArchivos.ArchivoDat;
                                                DataTable dtDatosLocalRegistroTiempoTrabajo = oDatDatosLocal.Ds.Tables["RegistroTiempoTrabajo"];

                                                if (dtDatosLocalRegistroTiempoTrabajo.Rows.Contains(IdObjRegistroTiempoTrabajo))
                                                {
                                                    DataRow drDatLocalRegistroTiempoTrabajoFila = dtDatosLocalRegistroTiempoTrabajo.Rows.Find(IdObjRegistroTiempoTrabajo);

                                                    dsCambios.Tables["RegistroTiempoTrabajo"].ImportRow(drDatLocalRegistroTiempoTrabajoFila);

                                                    DataRow rowImportadaCP = dsCambios.Tables["RegistroTiempoTrabajo"].Rows.Find(IdObjRegistroTiempoTrabajo);
                                                    rowImportadaCP.AcceptChanges();
                                                    rowImportadaCP.SetAdded();

                                                    bDatosOk = false;
                                                }
                                            }

                                            try
                                            {
                                                if (bDatosOk)
                                                {
                                                    // When no parent was found and the detail came from
                                                    // an activity (tipoOrigenDato 1) with a negative
                                                    // origin id, the ActividadTecnico row with the same
                                                    // id_sincro in the local data file is queued for
                                                    // removal. The id is quote-escaped for the Select
                                                    // filter, and a null id becomes an empty string.
                                                    if (TipoOrigenDato == 1 && IdObjOrigenDato < 0)
                                                    {
                                                        DataTable dt = GestorArchivos.ArchivoDat.Ds.Tables["ActividadTecnico"];
                                                        DataRow[] drActividadTecnicoArray = dt.Select("id_sincro='" + (IdSincroOrigen ?? "").Replace("'", "''") + "'");
                                                        if (drActividadTecnicoArray.Length > 0)
                                                        {
                                                            drActividadEliminar.Add(drActividadTecnicoArray[0]);
                                                        }
                                                    }
                                                }
                                            }
                                            catch (Exception)
                                            {
                                            }

                                        }
                                    }

                                    //ELIMINAR TRABAJOS PORQUE NO SE ENCONTRARON DATOS EN EL DS
                                    try
                                    {
                                        // The removal acts on the local repository table, not on
                                        // the outgoing set. It runs after the loop so the rows
                                        // being enumerated are not changed mid-loop, and its
                                        // failures are ignored.
                                        foreach (DataRow dr in drActividadEliminar)
                                        {
                                            dr.Table.Rows.Remove(dr);
                                        }
                                    }
                                    catch (Exception)
                                    {
                                    }

                                }
                                catch (Exception ex)
                                {
                                    Datos.Consola.WriteLine("Error al verificar vinculos de sincronizacion en registro trabajo tiempo detalle");
                                }
                            }
                        }

                        //Volver a marcar como insertadas las filas con id temporal que no figuran como insertadas
                        try
                        {
                            // Any row with a negative IdObjeto that is neither Added nor Deleted
                            // is reset to Added, so the server inserts it. Example: a row created
                            // offline as -7 and edited later is Modified, and it is sent as Added.
                            // A table without an int IdObjeto column throws here and only gets a
                            // log line.
                            DataRow[] drRows = dtAux.AsEnumerable().Where(x => x.RowState != DataRowState.Added && x.RowState != DataRowState.Deleted && x.Field<int>("IdObjeto") < 0).Select(dr => dr).ToArray();
                            foreach (DataRow dr in drRows)
                            {
                                try
                                {
                                    dr.AcceptChanges();
                                    dr.SetAdded();
                                }
                                catch (Exception ex)
                                {
                                    Datos.Consola.WriteLine(ex.Message);
                                }
                            }
                        }
                        catch (Exception ex)
                        {
                            Datos.Consola.WriteLine(ex.Message);
                        }

                        
                        //Obtener fechas para controlar valores inválidos de fechas
                        foreach (DataColumn dc in dtAux.Columns)
                        {
                            // DateTime columns are collected per table so invalid dates can be
                            // found below; the list is cleared at the start of each table.
                            if (((Type)dc.DataType).Name == "DateTime")
                            {
                                listDateTimes.Add(dc.ColumnName);
                            }
                        }


                        
                        
                        bool errores = false;
                        //Verificar si hay errores de actualizacion en registros
                        try
                        {
                            // RowError marks rows that failed an earlier update. Any such row
                            // switches on the error handling below.
                            errores = dtAux.AsEnumerable().Select(r => r).Where(x => x.RowError != "").Any();
                        }
                        catch (Exception ex)
                        {
                            Datos.Consola.WriteLine(ex.Message);
                        }

                        sTabla = dtAux.TableName;

                        //SI LOS REGISTROS TIENEN ERRORES O FECHAS SE REVISAN LAS FILAS
                        if ((errores || listDateTimes.Count > 0) || ( dsCambios.Tables.Contains("CapturaRevision") ) || ( dsCambios.Tables.Contains("AccionCorrectivaImagen") ) || ( dsCambios.Tables.Contains("AccionCorrectivaEquipamientoImagen")))
                        {
                            // The row pass runs when the table has errors or DateTime columns, or
                            // when the set contains any image table at all. Only rows visited here
                            // are counted, so a table with no date columns and no errors, in a set
                            // without image tables, adds nothing to filas_enviadas.
                            foreach (DataRow dr in dtAux.Rows)
                            {
                                try
                                {
                                    //BUSCAR FECHAS INVALIDAS PARA CORREGIR... SI SE DEFINEN COMO INVALIDAS DE 01/01/1900, NO SE PUEDEN GRABAR POR SP
                                    if (dr.RowState != DataRowState.Deleted && dr.RowState != DataRowState.Detached)
                                    {
                                        foreach (string sNombreColumna in listDateTimes)
                                        {
                                            if (dr[sNombreColumna] != DBNull.Value && dr[sNombreColumna] != DBNull.Value)
                                            {
                                                // Matching values become DBNull. Deleted and
                                                // Detached rows are skipped because their fields
                                                // cannot be read.
                                                if ((DateTime)dr[sNombreColumna] == DateTime.MinValue || Convert.ToDateTime(dr[sNombreColumna]).ToShortDateString3() == "01/01/1900"
                                                    || Convert.ToDateTime(dr[sNombreColumna]).ToShortDateString3() == "01/01/0001")
                                                {
                                                    dr[sNombreColumna] = DBNull.Value;
                                                }
                                            }
                                        }
                                    }

                                    //BUSCAR FILAS CON ERROR
                                    if (errores)
                                    {
                                        // Live rows with a RowError are queued for de-duplication.
                                        // Deleted rows of a table with errors are kept as
                                        // candidates for the serialization fallback below.
                                        if (dr.RowError != "" && dr.RowState != DataRowState.Detached && dr.RowState != DataRowState.Deleted)
                                        {
                                            FilasModificadasConError.Add(dr);
                                        }

                                        //POSIBLES FALLOS
                                        if (dr.RowState == DataRowState.Deleted)
                                        {
                                            FilasModificadas.Add(dr);
                                        }
                                    }
                                }
                                catch (Exception ex)
                                {
                                    Datos.Consola.WriteLine(ex.Message);
                                }
                                
                                filas++;
                                // Every visited row counts toward filas. Rows of the three image
                                // tables also count as captures, which EstablecerTimeOutWS turns
                                // into the longest timeout.
                                if (sTabla == "CapturaRevision" || sTabla == "AccionCorrectivaImagen" || sTabla == "AccionCorrectivaEquipamientoImagen")
                                {
                                    capturas++;
                                }
                            }
                        }
                    }
                }

                //Quitar filas con error duplicadas
                if (FilasModificadasConError != null)
                {
                    // The list is always created at the top, so this block, including the
                    // serialization round trip below, runs on every call.
                    try
                    {
                        foreach (DataRow dr in FilasModificadasConError)
                        {
                            // An error row whose IdObjeto appears on more than one live row of its
                            // table is removed from the set. A unique row whose error is a
                            // uniqueness violation only has its error cleared. Example: two live
                            // rows with IdObjeto 15, one of them flagged, leave just the unflagged
                            // one.
                            int nCoincidencias = dr.Table.AsEnumerable().Select(r => r).Where(x => x.RowState != DataRowState.Deleted && x.RowState != DataRowState.Detached).Where(x => x.Field<int>("IdObjeto") == dr.Field<int>("IdObjeto")).Count();
                            if (nCoincidencias > 1)
                            {
                                dsCambios.Tables[dr.Table.TableName].Rows.Remove(dr);
                            }
                            else
                            {
                                if (dr.RowError.Contains("is constrained to be unique"))
                                {
                                    dr.ClearErrors();
                                }
                            }
                        }

                        
                        //Prueba de errores
                        try
                        {
                            // Serializes, compresses, decompresses and deserializes once as a
                            // trial; only an exception here triggers the fallback.
                            BinarySerializer obs = new BinarySerializer();
                            byte[] bytes;

                            bytes = AdoNetHelper.SerializeDataSet(dsCambios);
                            bytes = obs.Comprimir(bytes);

                            byte[] bytesUnci = obs.Descomprimir(bytes);

                            DataSet dsPru = AdoNetHelper.DeserializeDataSet(bytesUnci);
                        }
                        catch (Exception ex)
                        {
                            try
                            {
                                // Fallback when the trial fails: Deleted rows are accepted one at
                                // a time, which removes each from its table so its deletion is not
                                // sent, and the trial is repeated after each one. The loop stops
                                // at the first success; if none succeeds, every candidate has been
                                // dropped and the set is sent as it is.
                                foreach (DataRow dr in FilasModificadas)
                                {
                                    dr.AcceptChanges();

                                    bool failed2 = false;
                                    try
                                    {
                                        BinarySerializer obs = new BinarySerializer();
                                        byte[] bytes;

                                        bytes = AdoNetHelper.SerializeDataSet(dsCambios);
                                        bytes = obs.Comprimir(bytes);

                                        byte[] bytesUnci = obs.Descomprimir(bytes);

                                        DataSet dsPru = AdoNetHelper.DeserializeDataSet(bytesUnci);
                                    }
                                    catch (Exception exx)
                                    {
                                        failed2 = true;
                                    }

                                    if (failed2 == false)
                                    {
                                        break;
                                    }
                                }

                            }
                            catch (Exception exx2)
                            {
                                Datos.Consola.WriteLine("Error parchear filas:" + exx2.Message);
                            }
                        }

                       
                    }
                    catch (Exception ex)
                    {
                        Datos.Consola.WriteLine(ex.Message);
                    }
                }

                //Relajar restricciones de la tabla RegistroError
                if (dsCambios.Tables.Contains("RegistroError"))
                {
                    // RegistroError ids are made nullable and non-unique, so rows in that table
                    // with missing or repeated ids do not violate constraints.
                    dsCambios.Tables["RegistroError"].Columns["IdObjeto"].AllowDBNull = true;
                    dsCambios.Tables["RegistroError"].Columns["IdCliente"].AllowDBNull = true;
                    dsCambios.Tables["RegistroError"].Columns["IdCliente"].Unique = false;
                    dsCambios.Tables["RegistroError"].Columns["IdServer"].AllowDBNull = true;
                    dsCambios.Tables["RegistroError"].Columns["IdServer"].Unique = false;
                }
                

                // The counts are written to the ref parameters only when the method completes
                // normally.
                filas_enviadas = filas;
                capturas_filas_enviadas = capturas;
                
                // Verifica si los únicos datos que serán enviados desde este DataSet son datos enviados desde GPS
                if (diccionarioEnvios.Keys.Count == 1 && diccionarioEnvios.ContainsKey("GPS"))
                {
                    envia_gps = true;
                }
                // The flags are set only when GPS and/or ActividadTecnico are the only tables with
                // rows. A set with any other non-empty table leaves both false.
                if (diccionarioEnvios.Keys.Count == 1 && diccionarioEnvios.ContainsKey("ActividadTecnico"))
                {
                    envia_actividad = true;
                }

                if (diccionarioEnvios.Keys.Count == 2 && diccionarioEnvios.ContainsKey("GPS") && diccionarioEnvios.ContainsKey("ActividadTecnico"))
                {
                    envia_actividad = true;
                    envia_gps = true;
                }
                

            }
            catch (Exception e)
            {
                // Any failure outside the inner catches is rethrown naming the table being
                // processed, which aborts the send in the calling method.
                throw new Exception("Error al controlar los datos enviados en tabla: " + sTabla + " - " + e.Message);
            }
        }

        /// <summary>
        /// Returns false when the set has a new Equipamiento row but no new ResultadoRevision row,
        /// or a new ResultadoRevision row but no Equipamiento row that is new or whose aux contains
        /// '$altaretirado$'. Only the first Added row of each table triggers the check. On false it
        /// deletes the technician's pending revision changes file and stops scanning. Example: one
        /// Added Equipamiento and no ResultadoRevision table return false. A set with neither table
        /// returns true.
        /// </summary>
        public static bool ControlarDatosEnviadosDependencias(ref DataSet dsCambios)
        {
            try
            {
                bool bEnviarCambios = true;

                //CONTROLAR QUE DEPENDENCIAS ESTEN DENTRO DE PRECIERRE
                List<DataRow> drCorregirBajasyResultados = new List<DataRow>();

                foreach (DataTable dtAux in dsCambios.Tables)
                {
                    if (dtAux.Rows.Count > 0)
                    {
                        switch(dtAux.TableName)
                        {
                            case "Equipamiento":
                                foreach (DataRow drEquipamiento in dtAux.Rows)
                                {
                                    // The first Added row decides, and the break ends the row
                                    // loop. The check only asks whether any Added result row
                                    // exists, not one linked to this equipment.
                                    if (drEquipamiento.RowState == DataRowState.Added)
                                    {
                                        int IdCliente_Equipamiento = drEquipamiento.Field<int>("IdCliente");

                                        //VERIFICAR SI ESTA ENVIADO EN ESTE DATASET
                                        if (dsCambios.Tables.Contains("ResultadoRevision"))
                                        {
                                            bool bResultadoRevision = false;
                                            DataTable dtResultadoRevision = dsCambios.Tables["ResultadoRevision"];
                                            foreach (DataRow drResultadoRevision in dtResultadoRevision.Rows)
                                            {
                                                if (drResultadoRevision.RowState == DataRowState.Added)
                                                {
                                                    bResultadoRevision = true;
                                                    break;
                                                }
                                            }
                                            if (!bResultadoRevision)
                                                Datos.Consola.WriteLine("No esta la dependencia para Equipamiento");

                                            bEnviarCambios = bResultadoRevision;
                                        }
                                        else
                                        {
                                            bEnviarCambios = false;
                                        }

                                        break;
                                    }
                                }
                                break;

                            case "ResultadoRevision":
                                foreach (DataRow drRevision in dtAux.Rows)
                                {
                                    if (drRevision.RowState == DataRowState.Added)
                                    {
                                        int IdObjRevision_Revision = drRevision.Field<int>("IdCliente");
                                    
                                        //VERIFICAR SI ESTA ENVIADO EN ESTE DATASET
                                        if (dsCambios.Tables.Contains("Equipamiento"))
                                        {
                                            bool bEquipamiento = false;
                                            DataTable dtEquipamiento = dsCambios.Tables["Equipamiento"];
                                            foreach (DataRow drEquipamiento in dtEquipamiento.Rows)
                                            {
                                                string sAuxiliar = "";
                                                if (drEquipamiento["aux"] != DBNull.Value)
                                                    sAuxiliar = (string)drEquipamiento["aux"];

                                                // A non-Added equipment row also counts when its aux
                                                // carries the '$altaretirado$' marker.
                                                if (drEquipamiento.RowState == DataRowState.Added || sAuxiliar.Contains("$altaretirado$"))
                                                {
                                                    bEquipamiento = true;
                                                    break;
                                                }
                                            }
                                            if (!bEquipamiento)
                                                Datos.Consola.WriteLine("No esta la dependencia para ResultadoRevision");

                                            bEnviarCambios = bEquipamiento;
                                        }
                                        else
                                        {
                                            bEnviarCambios = false;
                                        }

                                        break;
                                    }
                                }

                                break;
                                
                        }
                    }
                    // A failed check deletes the pending revision changes file at once, before any
                    // caller acts on the result, and stops at that table.
                    if (!bEnviarCambios)
                    {
                        GestorArchivos.EliminarArchivoCambiosRevisionPendientes(DataProvider.IdObjTecnico, "", true);
                        Datos.Consola.WriteLine("Se elimino cambios pendientes en ControlarDatosEnviadosDependencias");
                        break;
                    }
                }

                return bEnviarCambios;
            }
            catch (Exception ex)
            {
                throw new Exception("Error al controlar los datos enviados dependientes: " + ex.Message);
            }
        }

        /// <summary>
        /// Establecer el TimeOut del WS dependiendo de lo que se requiera enviar.
        /// </summary>
        public static void EstablecerTimeOutWS(bool pSincronizacionCompleta, int filas_enviadas, int capturas_filas_enviadas)
        {
            // Full syncs get 300000 ms. Otherwise the later, larger thresholds overwrite the
            // earlier ones: up to 10 rows get 60000, 11 to 50 rows 120000, 51 to 1000 rows 240000,
            // and more than 1000 rows 480000. The proxy must already exist.
            if (pSincronizacionCompleta)
                _webservice.Timeout = 300000;
            else
            {
                if (filas_enviadas <= 10)
                    _webservice.Timeout = 60000;
                if (filas_enviadas > 10)
                    _webservice.Timeout = 120000;
                if (filas_enviadas > 50)
                    _webservice.Timeout = 240000;
                if (filas_enviadas > 200)
                    _webservice.Timeout = 240000;
                if (filas_enviadas > 1000)             //Para los packs de revisiones hay que dar un poco de holgura para que todo funcione sobre ruedas
                    _webservice.Timeout = 480000;
                if (filas_enviadas > 5000)
                    _webservice.Timeout = 480000;
                //Si hay capturas es que es una revisión
                if (capturas_filas_enviadas > 0)
                {
                    // With any capture rows the two steps chain: a timeout of at most 120000 first
                    // becomes 240000, then any value from 120000 to 480000 becomes 960000. Every
                    // send with captures therefore ends at 960000 ms. Example: 30 rows and 2
                    // captures go from 120000 to 240000, then to 960000.
                    if (_webservice.Timeout <= 120000)
                        _webservice.Timeout = 240000;
                }
                if (capturas_filas_enviadas > 0)
                {
                    if ((_webservice.Timeout >= 120000) & (_webservice.Timeout <= 480000))
                        _webservice.Timeout = 960000;
                }
            }
        }

        /// <summary>
        /// Asks the server about zone code pCodigoZona in the centre for the revision. Returns the
        /// service's answer and fills pIdZona and pDescripcionZona by ref. The 5 s timeout is not
        /// reset afterwards. Returns false when offline or on non-web errors; network errors mark
        /// the device offline and propagate.
        /// </summary>
        public static bool ComprobarZona(string pCodigoZona, int pIdCentro, string pCodigoRevision, ref int pIdZona, ref string pDescripcionZona)
        {
            string strMensaje = "";
            bool bRetorno = false;
            try
            {
                if (!bDesconectado)
                {
                    lock (LOCKSincro)
                    {
                        if (_webservice == null)
                            _webservice = new Service();

                        if (_webservice != null)
                            _webservice.Timeout = 5000;

                        // The service returns its answer directly and fills the id and description
                        // by ref.
                        bRetorno = _webservice.GetZonaCentro(DataProvider.GetUser(), DataProvider.GetPass(), pCodigoZona, pIdCentro, pCodigoRevision, ref pIdZona, ref pDescripcionZona, ref strMensaje);

                    }
                }

                return bRetorno;
            }
            catch (WebException ex)
            {
                bDesconectado = true;
                throw ex;
            }
            catch (Exception ex)
            {
                Datos.Consola.WriteLine("Error en ComprobarZona:" + ex.Message + " " + strMensaje);
                return false;
            }
        }

        /// <summary>The equipment types of the centre's zones (the TipoEquipamientoZona table the server returns), null offline.</summary>
        public static DataTable GetTipoEquipamientoZonaDataTable(int pIdCentro)
        {
            DataSet ds = GetTipoEquipamientoZonaCentro(pIdCentro);
            // Returns the first table, or null when the DataSet is null (offline or after a
            // non-web failure) or has no tables. A WebException from the underlying call still
            // propagates.
            return ds != null && ds.Tables.Count > 0 ? ds.Tables[0] : null;
        }

        /// <summary>
        /// Fetches the TipoEquipamientoZona data for a centre as a DataSet returned directly by the
        /// service, leaving a 5 s timeout on the proxy. Returns null when offline or after a
        /// non-web failure; the status from the service appears only in the log line.
        /// </summary>
        public static DataSet GetTipoEquipamientoZonaCentro(int pIdCentro)
        {
            string strMensaje = "";
            DataSet dsRetorno = null;
            try
            {
                if (!bDesconectado)
                {
                    lock (LOCKSincro)
                    {
                        if (_webservice == null)
                            _webservice = new Service();

                        if (_webservice != null)
                            _webservice.Timeout = 5000;

                        dsRetorno = _webservice.GetTipoEquipamientoZonaCentro(DataProvider.GetUser(), DataProvider.GetPass(), pIdCentro, ref strMensaje);

                    }
                }

                return dsRetorno;
            }
            catch (WebException ex)
            {
                bDesconectado = true;
                throw ex;
            }
            catch (Exception ex)
            {
                Datos.Consola.WriteLine("Error en ComprobarZona:" + ex.Message + " " + strMensaje);
                return null;
            }
        }

        /// <summary>
        /// Downloads a compressed DataSet with no credentials, a 120 s timeout and no lock. Returns
        /// it on OK, and null when offline or when an OK reply has no bytes. Other statuses are
        /// thrown, with 'range' becoming a busy message, and decode errors become a fixed retry
        /// message.
        /// </summary>
        public static DataSet GetExtraData()
        {
            string strMensaje = "";
            bool iniciado = false;

            try
            {
                if (!bDesconectado)
                {

                    DataSet dsRetorno = new DataSet();

                    BinarySerializer obs = new BinarySerializer();

                    if (_webservice == null)
                        _webservice = new Service();

                    if (_webservice != null)
                        _webservice.Timeout = 120000;

                    DataSet dsRevision = null;

                    _webservice.Timeout = 120000;

                    byte[] bResultado = _webservice.GetExtraData(ref strMensaje);

                    iniciado = true;
                    Stream stream = new MemoryTributary();

                    if (bResultado != null)
                    {
                        if (strMensaje == "OK")
                        {
                            try
                            {
                                bResultado = obs.Descomprimir(bResultado);
                                // Decompressed and then deserialized with AdoNetHelper, like the
                                // binary sync replies.
                                dsRetorno = AdoNetHelper.DeserializeDataSet(bResultado);
                            }
                            catch (Exception e)
                            {
                                throw new Exception("Error de deserialización. Por faovr intente nuevamnete");
                            }

                            return dsRetorno;
                        }
                        else
                        {
                            if (strMensaje.ToLower().Contains("range"))
                                strMensaje = "El servidor se encuentra ocupado. Intente nuevamente";

                            Exception ex = new Exception(strMensaje);
                            throw ex;
                        }
                    }
                    else
                    {
                        if (strMensaje != "OK")
                        {
                            Exception ex = new Exception(strMensaje);
                            throw ex;
                        }
                    }
                }

                return null;
            }
            catch (WebException ex)
            {
                bDesconectado = true;
                throw ex;
            }
            catch (Exception ex)
            {
                if (!iniciado)
                {
                    if (ex.Message.Contains("XML"))
                    {
                        Exception ex2 = new Exception("La descarga no se ha podido completar, intentelo nuevamente");

                        throw ex2;
                    }

                    Exception ex_f = new Exception(ex.Message + " - " + strMensaje);
                    throw ex_f;

                }
                else
                {
                    Exception ex2 = new Exception(ex.Message);

                    throw ex2;
                }
            }
        }

        /// <summary>
        /// Asks the server to generate the albaran for a revision and an order, and returns the
        /// server's result string on 'OK'. A status of 'OK2' is raised as an exception whose
        /// message is 'OK2##' followed by the result, so the result travels after the '##'. Other
        /// statuses are thrown as they are, with 'range' becoming a busy message. 120 s timeout.
        /// </summary>
        public static string GenerarAlbaran(string pCodigoRevision, int pIdPedido)
        {
            string strMensaje = "";
            string sResultado = "";
            bool iniciado = false;
            try
            {
                if (!bDesconectado)
                {
                    DataSet dsRetorno = new DataSet();
                    BinarySerializer obs = new BinarySerializer();

                    if (_webservice == null)
                        _webservice = new Service();

                    if (_webservice != null)
                        _webservice.Timeout = 120000;

                    sResultado = _webservice.GenerarAlbaran(DataProvider.GetUser(), DataProvider.GetPass(), pCodigoRevision, pIdPedido, ref strMensaje);

                    iniciado = true;
                    Stream stream = new MemoryTributary();

                    if (strMensaje == "OK")
                    {
                        try
                        {
                            return sResultado;
                        }
                        catch (Exception e)
                        {
                            throw new Exception("Error al generar el albaran: " + e.Message.ToString());
                        }
                    }
                    else
                    {
                        if (strMensaje.ToLower().Contains("range"))
                            strMensaje = "El servidor se encuentra ocupado. Intente nuevamente";

                        if (strMensaje == "OK2")
                            strMensaje = strMensaje + "##" + sResultado;

                        Exception ex = new Exception(strMensaje);
                        throw ex;
                    }
                }

                return null;
            }
            catch (WebException ex)
            {
                bDesconectado = true;
                throw ex;
            }
            catch (Exception ex)
            {
                if (!iniciado)
                {
                    if (ex.Message.Contains("XML"))
                    {
                        Exception ex2 = new Exception("La operación no se ha podido realizar. Intente nuevamente");
                        throw ex2;
                    }

                    Exception ex_f = new Exception(ex.Message + " - " + strMensaje);
                    throw ex_f;

                }
                else
                {
                    Exception ex2 = new Exception(ex.Message);
                    throw ex2;
                }
            }
        }

        /// <summary>
        /// Same protocol as GenerarAlbaran, for an expense: 'OK' returns the result string, 'OK2'
        /// is thrown as 'OK2##result', and other statuses are thrown. 120 s timeout.
        /// </summary>
        public static string GenerarAlbaranGasto(int pIdGasto, int pIdEmpresaTelrator, bool pCompletarPedido)
        {
            string strMensaje = "";
            string sResultado = "";
            bool iniciado = false;

            try
            {
                if (!bDesconectado)
                {
                    DataSet dsRetorno = new DataSet();
                    BinarySerializer obs = new BinarySerializer();

                    if (_webservice == null)
                        _webservice = new Service();

                    if (_webservice != null)
                        _webservice.Timeout = 120000;

                    sResultado = _webservice.GenerarAlbaranGasto(DataProvider.GetUser(), DataProvider.GetPass(), pIdGasto, pIdEmpresaTelrator, pCompletarPedido, ref strMensaje);

                    iniciado = true;
                    Stream stream = new MemoryTributary();

                    if (strMensaje == "OK")
                    {
                        try
                        {
                            return sResultado;
                        }
                        catch (Exception e)
                        {
                            throw new Exception("Error al generar el albaran de compras: " + e.Message.ToString());
                        }
                    }
                    else
                    {
                        if (strMensaje.ToLower().Contains("range"))
                            strMensaje = "El servidor se encuentra ocupado. Intente nuevamente";

                        if (strMensaje == "OK2")
                            strMensaje = strMensaje + "##" + sResultado;

                        Exception ex = new Exception(strMensaje);
                        throw ex;
                    }
                }

                return null;
            }
            catch (WebException ex)
            {
                bDesconectado = true;
                throw ex;
            }
            catch (Exception ex)
            {
                if (!iniciado)
                {
                    if (ex.Message.Contains("XML"))
                    {
                        Exception ex2 = new Exception("La operación no se ha podido realizar. Intente nuevamente");
                        throw ex2;
                    }

                    Exception ex_f = new Exception(ex.Message + " - " + strMensaje);
                    throw ex_f;

                }
                else
                {
                    Exception ex2 = new Exception(ex.Message);
                    throw ex2;
                }
            }
        }

        /// <summary>
        /// Requests the equipment history report for the given filters as raw bytes and returns
        /// them without decompressing or decoding. Any non-null reply is returned whatever the
        /// status. A null reply with a non-OK status is thrown, and a null reply with OK returns
        /// null. It also starts a Firebase process trace named after the report.
        /// </summary>
        public static byte[] GetHojaVida(int idEquipo, int idSeguimiento, bool pMostrarZonas, string pFechaInicio, string pFechaFin, bool pMostrarRevision, bool pMostrarAccionCorrectiva, bool pMostrarAccionPeriodica, bool pMostrarInventario, bool pMostrarTranspasosCentroCliente, bool pMostrarInstalaciones, bool pMostrarTrabajosTaller)
        {
            string strMensaje = "";
            bool iniciado = false;
            try
            {
                if (!bDesconectado)
                {
                    oPerformanceMonitor.StartTrackingProcess("Obtener hoja de vida");

                    DataSet dsRetorno = new DataSet();

                    BinarySerializer obs = new BinarySerializer();

                    if (_webservice == null)
                        _webservice = new Service();

                    if (_webservice != null)
                        _webservice.Timeout = 120000;


                    _webservice.Timeout = 120000;



                    byte[] bResultado = _webservice.GetHojaVida(DataProvider.GetUser(), DataProvider.GetPass(), idEquipo, idSeguimiento, pMostrarZonas, pFechaInicio, pFechaFin, pMostrarRevision, pMostrarAccionCorrectiva, pMostrarAccionPeriodica, pMostrarInventario, pMostrarTranspasosCentroCliente, pMostrarInstalaciones, pMostrarTrabajosTaller, ref strMensaje);

                    iniciado = true;
                    Stream stream = new MemoryTributary();
                    if (bResultado != null)
                    {
                        
                        return bResultado;
                    }
                    else
                    {
                        if (strMensaje != "OK")
                        {
                            Exception ex = new Exception(strMensaje);
                            throw ex;
                        }
                    }
                }

                return null;
            }
            catch (WebException ex)
            {
                bDesconectado = true;
                throw ex;
            }
            catch (Exception ex)
            {
                if (!iniciado)
                {
                    if (ex.Message.Contains("XML"))
                    {
                        Exception ex2 = new Exception("La descarga no se ha podido completar, intentelo nuevamente");

                        throw ex2;
                    }

                    Exception ex_f = new Exception(ex.Message + " - " + strMensaje);
                    throw ex_f;

                }
                else
                {
                    Exception ex2 = new Exception(ex.Message);

                    throw ex2;
                }
            }
        }

        /// <summary>
        /// Same as GetHojaVida, for a centre or its systems. pListIdZonas must not be null. When
        /// pListIdSistemas is null, the system ids and descriptions are sent as null and
        /// pListDescripcionSistemas is not read.
        /// </summary>
        public static byte[] GetHojaVidaCentroSistema(int pIdCentro, List<int> pListIdZonas, List<int> pListIdSistemas, List<string> pListDescripcionSistemas, bool pMostrarZonas, string pFechaInicio, string pFechaFin, bool pMostrarRevision, bool pMostrarAccionCorrectiva, bool pMostrarInventario, bool pMostrarTranspasosCentroCliente, bool pMostrarInstalaciones)
        {
            string strMensaje = "";
            bool iniciado = false;
            try
            {
                if (!bDesconectado)
                {
                    oPerformanceMonitor.StartTrackingProcess("Obtener hoja de vida de centro o sistema");

                    DataSet dsRetorno = new DataSet();

                    BinarySerializer obs = new BinarySerializer();

                    if (_webservice == null)
                        _webservice = new Service();

                    if (_webservice != null)
                        _webservice.Timeout = 120000;

                    _webservice.Timeout = 120000;
                    byte[] bResultado = null;
                    if (pListIdSistemas != null)
                    {
                        bResultado = _webservice.GetHojaVidaCentroSistema(DataProvider.GetUser(), DataProvider.GetPass(), pIdCentro, pListIdZonas.ToArray(), pListIdSistemas.ToArray(), pListDescripcionSistemas.ToArray(), pMostrarZonas, pFechaInicio, pFechaFin, pMostrarRevision, pMostrarAccionCorrectiva,pMostrarInstalaciones, pMostrarInventario, pMostrarTranspasosCentroCliente, ref strMensaje);
                    }
                    else
                    {
                        bResultado = _webservice.GetHojaVidaCentroSistema(DataProvider.GetUser(), DataProvider.GetPass(), pIdCentro, pListIdZonas.ToArray(), null, null, pMostrarZonas, pFechaInicio, pFechaFin, pMostrarRevision, pMostrarAccionCorrectiva, pMostrarInstalaciones, pMostrarInventario, pMostrarTranspasosCentroCliente, ref strMensaje);
                    }
                        

                    iniciado = true;
                    Stream stream = new MemoryTributary();
                    if (bResultado != null)
                    {

                        return bResultado;
                    }
                    else
                    {
                        if (strMensaje != "OK")
                        {
                            Exception ex = new Exception(strMensaje);
                            throw ex;
                        }
                    }
                }

                return null;
            }
            catch (WebException ex)
            {
                bDesconectado = true;
                throw ex;
            }
            catch (Exception ex)
            {
                if (!iniciado)
                {
                    if (ex.Message.Contains("XML"))
                    {
                        Exception ex2 = new Exception("La descarga no se ha podido completar, intentelo nuevamente");

                        throw ex2;
                    }

                    Exception ex_f = new Exception(ex.Message + " - " + strMensaje);
                    throw ex_f;

                }
                else
                {
                    Exception ex2 = new Exception(ex.Message);

                    throw ex2;
                }
            }
        }

        /// <summary>
        /// Asks the server to build a URL for the given classes and ids, with a 6 s timeout, and
        /// returns it on 'OK'. Any other status is thrown, with 'range' becoming a busy message.
        /// </summary>
        public static string GetUrlprivoLor(string pIdTelrator, string pClaseTelrator, string pClasePrivoLor, int pIdprivoLor = 0, string pIdCliente = "", string pIdCentro = "")
        {
            string strMensaje = "";
            string sResultado = "";
            bool iniciado = false;
            try
            {
                if (!bDesconectado)
                {
                    DataSet dsRetorno = new DataSet();
                    BinarySerializer obs = new BinarySerializer();

                    if (_webservice == null)
                        _webservice = new Service();

                    if (_webservice != null)
                        _webservice.Timeout = 6000;


                    // The service's argument order differs from this method's: pClasePrivoLor
                    // first, then pClaseTelrator and pIdTelrator, the customer and centre ids, and
                    // pIdprivoLor last.
                    sResultado = _webservice.GenerarUrl(DataProvider.GetUser(), DataProvider.GetPass(), pClasePrivoLor, pClaseTelrator, pIdTelrator, pIdCliente, pIdCentro, pIdprivoLor, ref strMensaje);

                    iniciado = true;
                    Stream stream = new MemoryTributary();

                    if (strMensaje == "OK")
                    {
                        try
                        {
                            return sResultado;
                        }
                        catch (Exception e)
                        {
                            throw new Exception("Error al generar la url: " + e.Message.ToString());
                        }
                    }
                    else
                    {
                        if (strMensaje.ToLower().Contains("range"))
                            strMensaje = "El servidor se encuentra ocupado. Intente nuevamente";

                        if (strMensaje == "OK")
                            strMensaje = strMensaje + "##" + sResultado;

                        Exception ex = new Exception(strMensaje);
                        throw ex;
                    }
                }

                return null;
            }
            catch (WebException ex)
            {
                bDesconectado = true;
                throw ex;
            }
            catch (Exception ex)
            {
                if (!iniciado)
                {
                    if (ex.Message.Contains("XML"))
                    {
                        Exception ex2 = new Exception("La operación no se ha podido realizar. Intente nuevamente");
                        throw ex2;
                    }

                    Exception ex_f = new Exception(ex.Message + " - " + strMensaje);
                    throw ex_f;

                }
                else
                {
                    Exception ex2 = new Exception(ex.Message);
                    throw ex2;
                }
            }
        }

        /// <summary>
        /// Fetches documents linked to a document code. Success here is an empty status string, not
        /// 'OK'. A null array yields an empty list, and each result is copied field by field into
        /// Entidades.DocumentoVinculado.
        /// </summary>
        public static List<Entidades.DocumentoVinculado> GetListadoDocumentosVinculados(int pTipoDocumentoTelrator, string pCodigoDocumento, int pTipoClaseprivoLor)
        {
            string strMensaje = "";
            List<Entidades.DocumentoVinculado> oListDocumentosVinculados = new List<Entidades.DocumentoVinculado>();
            bool iniciado = false;
            try
            {
                if (!bDesconectado)
                {
  
                    if (_webservice == null)
                        _webservice = new Service();

                    if (_webservice != null)
                        _webservice.Timeout = 120000;

                    // Status and result come back separately, and an empty status means success.
                    Negocio.WebReference.DocumentoVinculado[] oListDocumentosVinculadosRetorno = _webservice.GetListadoDocumentosVinculados(DataProvider.GetUser(), DataProvider.GetPass(), pTipoDocumentoTelrator, pCodigoDocumento, pTipoClaseprivoLor, ref strMensaje);

                    iniciado = true;

                    if (strMensaje == "")
                    {
                        try
                        {
                            if (oListDocumentosVinculadosRetorno != null)
                            {
                                foreach(Negocio.WebReference.DocumentoVinculado oDocVinculadoRetorno in oListDocumentosVinculadosRetorno)
                                {
                                    Entidades.DocumentoVinculado oDocVinculado = new Entidades.DocumentoVinculado();
                                    oDocVinculado.Codigo = oDocVinculadoRetorno.Codigo;
                                    oDocVinculado.Fecha = oDocVinculadoRetorno.Fecha;
                                    oDocVinculado.Cliente_Proveedor = oDocVinculadoRetorno.Cliente_Proveedor;
                                    oDocVinculado.Tipo = oDocVinculadoRetorno.Tipo;

                                    oListDocumentosVinculados.Add(oDocVinculado);
                                }
                            }
                            return oListDocumentosVinculados;
                        }
                        catch (Exception e)
                        {
                            throw new Exception("Error al obtener listado de documentos: " + e.Message.ToString());
                        }
                    }
                    else
                    {
                        if (strMensaje.ToLower().Contains("range"))
                            strMensaje = "El servidor se encuentra ocupado. Intente nuevamente";
                        
                        Exception ex = new Exception(strMensaje);
                        throw ex;
                    }
                }

                return null;
            }
            catch (WebException ex)
            {
                bDesconectado = true;
                throw ex;
            }
            catch (Exception ex)
            {
                if (!iniciado)
                {
                    if (ex.Message.Contains("XML"))
                    {
                        Exception ex2 = new Exception("La operación no se ha podido realizar. Intente nuevamente");
                        throw ex2;
                    }

                    Exception ex_f = new Exception(ex.Message + " - " + strMensaje);
                    throw ex_f;

                }
                else
                {
                    Exception ex2 = new Exception(ex.Message);
                    throw ex2;
                }
            }
        }

        /// <summary>
        /// Asks whether an order is approved, with a 6 s timeout. An empty status returns the
        /// service's answer; any other status is thrown; offline returns false.
        /// </summary>
        public static bool VerificaPedidoAprobado(int pIdPedido)
        {
            string strMensaje = "";
            bool iniciado = false;
            try
            {
                if (!bDesconectado)
                {
                    if (_webservice == null)
                        _webservice = new Service();

                    if (_webservice != null)
                        _webservice.Timeout = 6000;

                    bool bResultado = _webservice.VerificaPedidoAprobado(DataProvider.GetUser(), DataProvider.GetPass(), pIdPedido, ref strMensaje);

                    iniciado = true;

                    if (strMensaje == "")
                    {
                        try
                        {
                            return bResultado;
                        }
                        catch (Exception e)
                        {
                            throw new Exception("Error al verificar pedido aprobado: " + e.Message.ToString());
                        }
                    }
                    else
                    {
                        if (strMensaje.ToLower().Contains("range"))
                            strMensaje = "El servidor se encuentra ocupado. Intente nuevamente";

                        Exception ex = new Exception(strMensaje);
                        throw ex;
                    }
                }

                return false;
            }
            catch (WebException ex)
            {
                bDesconectado = true;
                throw ex;
            }
            catch (Exception ex)
            {
                if (!iniciado)
                {
                    if (ex.Message.Contains("XML"))
                    {
                        Exception ex2 = new Exception("La operación no se ha podido realizar. Intente nuevamente");
                        throw ex2;
                    }

                    Exception ex_f = new Exception(ex.Message + " - " + strMensaje);
                    throw ex_f;

                }
                else
                {
                    Exception ex2 = new Exception(ex.Message);
                    throw ex2;
                }
            }
        }

        /// <summary>
        /// Same protocol as VerificaPedidoAprobado, asking whether a sales order has lines: an
        /// empty status means success, and offline returns false.
        /// </summary>
        public static bool TieneLineasPedidoVenta(int pIdPedido)
        {
            string strMensaje = "";
            bool iniciado = false;
            try
            {
                if (!bDesconectado)
                {
                    if (_webservice == null)
                        _webservice = new Service();

                    if (_webservice != null)
                        _webservice.Timeout = 6000;

                    bool bResultado = _webservice.TieneLineasPedidoVenta(DataProvider.GetUser(), DataProvider.GetPass(), pIdPedido, ref strMensaje);

                    iniciado = true;

                    if (strMensaje == "")
                    {
                        try
                        {
                            return bResultado;
                        }
                        catch (Exception e)
                        {
                            throw new Exception("Error al verificar si el pedido de ventas tiene lineas: " + e.Message.ToString());
                        }
                    }
                    else
                    {
                        if (strMensaje.ToLower().Contains("range"))
                            strMensaje = "El servidor se encuentra ocupado. Intente nuevamente";

                        Exception ex = new Exception(strMensaje);
                        throw ex;
                    }
                }

                return false;
            }
            catch (WebException ex)
            {
                bDesconectado = true;
                throw ex;
            }
            catch (Exception ex)
            {
                if (!iniciado)
                {
                    if (ex.Message.Contains("XML"))
                    {
                        Exception ex2 = new Exception("La operación no se ha podido realizar. Intente nuevamente");
                        throw ex2;
                    }

                    Exception ex_f = new Exception(ex.Message + " - " + strMensaje);
                    throw ex_f;

                }
                else
                {
                    Exception ex2 = new Exception(ex.Message);
                    throw ex2;
                }
            }
        }
   
        /// <summary>
        /// Registers a push token for this device and the current technician. A null token returns
        /// false. Offline returns true without contacting the server. Online, 'OK' returns true and
        /// any other status is thrown.
        /// </summary>
        public static bool RegistrarDispositivo(string pToken)
        {
            string strMensaje = "";
            string sResultado = "";
            bool iniciado = false;
            
            try
            {
                if (pToken != null)
                {
                    if (!bDesconectado)
                    {
                        if (_webservice == null)
                            _webservice = new Service();

                        if (_webservice != null)
                            _webservice.Timeout = 6000;

                        List<string> sListToken = new List<string>();
                        sListToken.Add(DataProvider.FireBaseToken);

                        string sDeviceID = _deviceID;

                        sResultado = _webservice.RegistrarTokenDispositivo(sDeviceID, DataProvider.IdObjTecnico, pToken, ref strMensaje);
                        iniciado = true;

                        if (strMensaje == "OK")
                        {
                            try
                            {
                                return true;
                            }
                            catch (Exception e)
                            {
                                throw new Exception("Error al registrar dispositivo: " + e.Message.ToString());
                            }
                        }
                        else
                        {
                            if (strMensaje.ToLower().Contains("range"))
                                strMensaje = "El servidor se encuentra ocupado. Intente nuevamente";

                            Exception ex = new Exception(strMensaje);
                            throw ex;
                        }
                    }
                    else
                    {
                        return true;
                    }
                    
                }

                return false;
            }
            catch (WebException ex)
            {
                bDesconectado = true;
                throw ex;
            }
            catch (Exception ex)
            {
                if (!iniciado)
                {
                    Exception ex_f = new Exception(ex.Message + " - " + strMensaje);
                    throw ex_f;

                }
                else
                {
                    Exception ex2 = new Exception(ex.Message);
                    throw ex2;
                }
            }
        }

        /// <summary>
        /// Returns null while offline without touching the proxy. Online, it sets a 120 s timeout
        /// and builds a list holding DataProvider.FireBaseToken before checking strMensaje.
        /// </summary>
        public static string EnviarNotificacion(string pToken)
        {
            string strMensaje = "";
            string sResultado = "";
            bool iniciado = false;
            try
            {
                if (!bDesconectado)
                {
                    DataSet dsRetorno = new DataSet();
                    BinarySerializer obs = new BinarySerializer();

                    if (_webservice == null)
                        _webservice = new Service();

                    if (_webservice != null)
                        _webservice.Timeout = 120000;

                    List<string> sListToken = new List<string>();
                    sListToken.Add(DataProvider.FireBaseToken);

                    iniciado = true;
                    Stream stream = new MemoryTributary();

                    if (strMensaje == "OK")
                    {
                        try
                        {
                            return sResultado;
                        }
                        catch (Exception e)
                        {
                            throw new Exception("Error al generar la url: " + e.Message.ToString());
                        }
                    }
                    else
                    {
                        if (strMensaje.ToLower().Contains("range"))
                            strMensaje = "El servidor se encuentra ocupado. Intente nuevamente";

                        if (strMensaje == "OK")
                            strMensaje = strMensaje + "##" + sResultado;

                        Exception ex = new Exception(strMensaje);
                        throw ex;
                    }
                }

                return null;
            }
            catch (WebException ex)
            {
                bDesconectado = true;
                throw ex;
            }
            catch (Exception ex)
            {
                if (!iniciado)
                {
                    if (ex.Message.Contains("XML"))
                    {
                        Exception ex2 = new Exception("La operación no se ha podido realizar. Intente nuevamente");
                        throw ex2;
                    }

                    Exception ex_f = new Exception(ex.Message + " - " + strMensaje);
                    throw ex_f;

                }
                else
                {
                    Exception ex2 = new Exception(ex.Message);
                    throw ex2;
                }
            }
        }

        /// <summary>
        /// Calls GetRiesgosCliente for the customer, company and entity type, returns its answer,
        /// and fills pBloquearOperacion and pMensajeRiesgo. Beforehand it runs Conectar(true, 3000,
        /// true), which may refresh the Url from configuration; the request itself gets 60 s. The
        /// out values default to false and empty. Offline or any non-web failure returns false. A
        /// WebException also calls DataProvider.SetDesconectado(true) before propagating.
        /// </summary>
        public static bool GetRiesgoCliente(string pIdCliente, int pIdEmpresa, string pTipoEntidad, out bool pBloquearOperacion, out string pMensajeRiesgo)
        {

            bool iniciado = false;
            pMensajeRiesgo = "";
            pBloquearOperacion = false;
            try
            {
                if (!bDesconectado)
                {
                    DataSet dsRetorno = new DataSet();
                    BinarySerializer obs = new BinarySerializer();

                    if (_webservice == null)
                        _webservice = new Service();

                    Conectar(true, 3000, true);

                    if (_webservice != null)
                        _webservice.Timeout = 60000;

                    bool bRetorno = _webservice.GetRiesgosCliente(pIdCliente, pIdEmpresa, pTipoEntidad, ref pBloquearOperacion, ref pMensajeRiesgo);

                    iniciado = true;

                    return bRetorno;
                    
                }

                return false;
            }
            catch (WebException ex)
            {
                bDesconectado = true;
                DataProvider.SetDesconectado(true);
                throw ex;
            }
            catch (Exception ex)
            {
                if (!iniciado)
                {
                    if (ex.Message.Contains("XML"))
                    {
                        return false;
                    }

                    return false;

                }
                else
                {
                    return false;
                }
            }
        }

        /// <summary>
        /// Fetches the kit components of an article for a warehouse and an order as a DataTable,
        /// with a 120 s timeout. An empty status means success and any other status is thrown;
        /// offline returns null.
        /// </summary>
        public static DataTable GetComponentesKitPedido(string pCodigoArticulo, int pIdAlmacen, int pIdPedido)
        {
            string strMensaje = "";
            bool iniciado = false;
            try
            {
                if (!bDesconectado)
                {
                    if (_webservice == null)
                        _webservice = new Service();

                    if (_webservice != null)
                        _webservice.Timeout = 120000;

                    DataTable dtComponentesKit = _webservice.GetComponentesKitPedido(DataProvider.GetUser(), DataProvider.GetPass(), pCodigoArticulo, pIdAlmacen, pIdPedido, ref strMensaje);

                    iniciado = true;

                    if (strMensaje == "")
                    {
                        try
                        {
                            return dtComponentesKit;
                        }
                        catch (Exception e)
                        {
                            throw new Exception("Error al obtener componentes de kit en pedido: " + e.Message.ToString());
                        }
                    }
                    else
                    {
                        if (strMensaje.ToLower().Contains("range"))
                            strMensaje = "El servidor se encuentra ocupado. Intente nuevamente";

                        Exception ex = new Exception(strMensaje);
                        throw ex;
                    }
                }

                return null;
            }
            catch (WebException ex)
            {
                bDesconectado = true;
                throw ex;
            }
            catch (Exception ex)
            {
                if (!iniciado)
                {
                    if (ex.Message.Contains("XML"))
                    {
                        Exception ex2 = new Exception("La operación no se ha podido realizar. Intente nuevamente");
                        throw ex2;
                    }

                    Exception ex_f = new Exception(ex.Message + " - " + strMensaje);
                    throw ex_f;

                }
                else
                {
                    Exception ex2 = new Exception(ex.Message);
                    throw ex2;
                }
            }
        }
    }
}
