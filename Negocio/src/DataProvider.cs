/*
 * Serves the app's screens as one static entry point to the data on the device and to the sync
 * service. It keeps the session (user name, password, technician id and name, group ids) in static
 * fields, opens the general repository and the per-zone revision repositories through
 * Data.DataService and GestorArchivos, and moves changes between them and the server through
 * SyncroServiceCliente. A login method (Sincronizar, SincronizarRevisiones, SetLogin or
 * ValidarUsuarioOffline) fills the session, and later uploads reload the user from the stored
 * login row when it has been lost. Zone uploads (Update, UpdateMultiple) need that zone's
 * repository loaded first, which Open, DescargarRevision or Negocio.Global.CargarDataSetRevision
 * provide, and they confirm accepted rows on the device through ConfirmarCambiosCliente. The flags
 * _sincronizando and _sincronizando_general, together with the lock LOCKSincro, keep uploads from
 * overlapping: a call that finds its flag set returns false at once.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Threading;
using System.Net;
using System.Security.Principal;
using Entidades;
using Sincronizacion;
using System.Threading.Tasks;
using Datos;
using Consola = Datos.Consola;
using DateTimeExtensions = Entidades.DateTimeExtensions;
using static Negocio.StringExtensions;

/// <summary>
/// Every member except the constructor, EstadoSincronizar, Respuesta and InformaPost is static, so
/// all callers in the process share one session, one set of busy flags and one last-sync time.
/// </summary>
public class DataProvider
{
    #region  Parámetros del Proveedor de Datos 
    /// <summary>
    /// Sent with every server call. The login methods set both values. When strUser is found empty,
    /// GetUser, GetPass and the upload methods reload both from the stored login row (columns
    /// usuario and password) before going on.
    /// </summary>
    static string strUser = "";
    static string strPass = "";
    /// <summary>
    /// A value of 0 means not known yet. The IdObjTecnico getter then looks the id up, and it stays
    /// 0 while no technician is found, so every read tries again.
    /// </summary>
    static int _idObjTecnico = 0;
    static string _NombreTecnico = "";
    static object LOCK = new Object();
    public static bool cerrando_revision = false;
    /// <summary>
    /// Busy flag for zone-revision uploads (both Update overloads and UpdateMultiple). It is read
    /// before LOCKSincro is taken, so a second caller that finds it set gets false at once instead
    /// of waiting for the lock. ConfirmarCambiosCliente also clears it.
    /// </summary>
    static bool _sincronizando = false;
    /// <summary>
    /// Starts true. UpdateSincroClienteServidor and UpdateSincroClienteServidor2 send the zone to
    /// the server after the local save only while this is set.
    /// </summary>
    static bool _SincronizarAlSalirRevision = true;
    static bool _SincronizarAutoLogin = false;
    static bool _SeguimientoAutomatico = false;
    static bool _PreguntarSeguimiento = true;
    /// <summary>
    /// Busy flag for uploads of the general repository (UpdateGeneral and UpdateGPS). UpdateGeneral
    /// also clears it in its finally block, so every nested round leaves it clear.
    /// </summary>
    static bool _sincronizando_general = false;
    static bool _mostrar_recogidas_vinculadas_revision = false;
    /// <summary>
    /// The server message that last made Update(..., DataSet) throw. That method empties it again
    /// after a successful exchange.
    /// </summary>
    static string _error_sincro = "";

    /// <summary>
    /// Progress marker of ConfirmarCambiosCliente. It is 1 after an OK answer, 2 once the revision
    /// repository is found loaded, and 3 after the changes file was deleted and before the data
    /// file is rewritten. It goes back to 0 at the end, so a value left non-zero shows which step
    /// an exception or a failed save stopped at.
    /// </summary>
    public static int intEstadoSincronizacion = 0;
    public static string _currenttoken = "";
    static string nombre_empresa = "";

    /// <summary>
    /// Taken by Sincronizar, both Update overloads, UpdateActividadTecnico, UpdateGPS and
    /// UpdateGeneral, so those server exchanges run one at a time. C# locks are re-entrant on the
    /// same thread, which lets Update and UpdateGeneral call themselves while holding it.
    /// </summary>
    static object LOCKSincro = new Object();
    /// <summary>
    /// Only SincronizarRevisiones takes this lock, so it neither waits for nor blocks the calls
    /// that take LOCKSincro.
    /// </summary>
    static object LOCKSincroRevisiones = new Object();
    /// <summary>
    /// Ids from the IdObjGrupoTecnico column of TecnicoGrupoTecnico. They are rebuilt after each
    /// login or successful sync and are empty until then.
    /// </summary>
    static int[] _grupos_tecnico = new int[] { };
    /// <summary>
    /// Login tokens. Sincronizar merges the server data only when its token argument is a key here,
    /// and sets that entry to false once merged. A token that is not found makes it treat the login
    /// as cancelled and return false.
    /// </summary>
    public static Dictionary<string, bool> dicTokensLogin = new Dictionary<string, bool>();
    public static int? intIdProcesoRecogidaEntrega = null;

    #endregion
    #region Propiedades
    /// <summary>
    /// Puts the session fields back to their starting values (credentials, technician, busy flags,
    /// error text, tokens). Fields not assigned here keep their values, among them the data
    /// versions, dUltimaSincro, TrabajosDescargados, TokenRegistrado and LOCKSincroRevisiones.
    /// </summary>
    public static void ResetValues()
    {
        strUser = "";
        strPass = "";
        _idObjTecnico = 0;
        _NombreTecnico = "";
        LOCK = new Object();
        cerrando_revision = false;
        _sincronizando = false;
        _SincronizarAlSalirRevision = true;
        _SincronizarAutoLogin = false;
        _SeguimientoAutomatico = false;
        _PreguntarSeguimiento = true;
        _sincronizando_general = false;
        _mostrar_recogidas_vinculadas_revision = false;
        _error_sincro = "";
        intEstadoSincronizacion = 0;
        _currenttoken = "";
        nombre_empresa = "";
        // A new lock object is created, so a sync still inside lock on the old object does not
        // hold off one that starts after the reset.
        LOCKSincro = new Object();
        _grupos_tecnico = new int[] { };
        dicTokensLogin = new Dictionary<string, bool>();
        intIdProcesoRecogidaEntrega = null;
    }
    static string _version_datos = "";
    /// <summary>
    /// Setting this also copies the value to Negocio.Global.VersionDatos. The two stay equal only
    /// while every write goes through this property.
    /// </summary>
    public static string VersionDatos
    {
        get
        {
            return _version_datos;
        }
        set
        {
            _version_datos = value;
            Negocio.Global.VersionDatos = _version_datos;
        }
    }
    static int _version_code_datos = 0;
    /// <summary>
    /// Mirrors its value into Negocio.Global.VersionCodeDatos in the same way as VersionDatos does.
    /// </summary>
    public static int VersionCodeDatos
    {
        get
        {
            return _version_code_datos;
        }
        set
        {
            _version_code_datos = value;
            Negocio.Global.VersionCodeDatos = _version_code_datos;
        }
    }

    /// <summary>The message the last UpdateSincroClienteServidor brought back.</summary>
    public static string Mensaje { get; set; } = "";
    /// <summary>The equipment types and equipment groups (conjuntos) of the local store.</summary>
    public static List<TipoEquipamiento> ListaTipoEquipamiento
    {
        // Each read builds a new TipoEquipamientoNE and queries the store again. Read it once into
        // a local when it is used in a loop.
        get { return new Negocio.TipoEquipamientoNE().GetAll(); }
    }

    public static List<GrupoEquipamiento> ListaGruposEquipamiento
    {
        // Like ListaTipoEquipamiento, every read runs a fresh GetAll on a new GrupoEquipamientoNE.
        get { return new Negocio.GrupoEquipamientoNE().GetAll(); }
    }
    /// <summary>The equipment row of the revision being edited, while a screen edits it; else null.</summary>
    public static DataRow EditandoRevisionEquipo { get; set; }
    /// <summary>
    /// Written by Update(..., DataSet) with the server message that made it throw, and emptied
    /// there after a successful exchange.
    /// </summary>
    public static string ErrorSincro
    {
        get
        {
            return _error_sincro;
        }
        set
        {
            _error_sincro = value;
        }
    }
    /// <summary>
    /// Plain holder. GetNombreEmpresa asks the server for the name but does not store the answer
    /// here.
    /// </summary>
    public static string NombreEmpresa
    {
        get
        {
            return nombre_empresa;
        }
        set
        {
            nombre_empresa = value;
        }
    }

    /// <summary>Empties the local store: its files (but the configuration) are deleted.</summary>
    public static void LimpiarBBDDLocal()
    {
        GestorArchivos.EliminarArchivos();
    }

    /// <summary>Whether the jobs were downloaded after the last upload; cleared before the jobs are loaded again.</summary>
    public static bool TrabajosDescargados;

    /// <summary>
    /// Read by UpdateSincroClienteServidor and UpdateSincroClienteServidor2. A value of false makes
    /// them stop after the local save and return true without sending the zone.
    /// </summary>
    public static bool SincronizarAlSalirRevision
    {
        get
        {
            return _SincronizarAlSalirRevision;
        }
        set
        {
            _SincronizarAlSalirRevision = value;
        }
    }

    /// <summary>
    /// This flag and the next two (SeguimientoAutomatico, PreguntarSeguimiento) are only stored
    /// here. No method of this class reads them.
    /// </summary>
    public static bool SincronizarAutoLogin
    {
        get
        {
            return _SincronizarAutoLogin;
        }
        set
        {
            _SincronizarAutoLogin = value;
        }
    }

    public static bool SeguimientoAutomatico
    {
        get
        {
            return _SeguimientoAutomatico;
        }
        set
        {
            _SeguimientoAutomatico = value;
        }
    }

    public static bool PreguntarSeguimiento
    {
        get
        {
            return _PreguntarSeguimiento;
        }
        set
        {
            _PreguntarSeguimiento = value;
        }
    }
    /// <summary>Whether the revision list still asks about the temporary filter (config "preguntar_filtro_tempo").</summary>
    public static bool PreguntarFiltroTempo { get; set; } = true;
    /// <summary>Whether the revision list filters automatically (config "con_vd_filtro_automatico").</summary>
    public static bool ConVDFiltroAutomatico { get; set; }
    /// <summary>
    /// Stored only. ResetValues puts it back to false.
    /// </summary>
    public static bool MostrarRecogidasVinculadasRevision
    {
        get
        {
            return _mostrar_recogidas_vinculadas_revision;
        }
        set
        {
            _mostrar_recogidas_vinculadas_revision = value;
        }
    }
    /// <summary>
    /// Public face of _sincronizando. The UpdateSincroClienteServidor methods check it before
    /// saving the zone, and clear it together with SincronizandoGeneral when an exception passes
    /// through them.
    /// </summary>
    public static bool Sincronizando
    {
        get
        {
            return _sincronizando;
        }
        set
        {
            _sincronizando = value;
        }
    }
    /// <summary>
    /// Public face of _sincronizando_general, the busy flag of the general-repository uploads.
    /// </summary>
    public static bool SincronizandoGeneral
    {
        get
        {
            return _sincronizando_general;
        }
        set
        {
            _sincronizando_general = value;
        }
    }

    #endregion
    /// <summary>
    /// Connects first, with the first and third flags false, and then asks the service for the
    /// company name. Any failure reaches the caller as an exception.
    /// </summary>
    public static string GetNombreEmpresa()
    {
        try
        {
            SyncroServiceCliente.Conectar(false, 6000, false);
            return SyncroServiceCliente.GetNombreEmpresa();
        }
        catch (Exception e)
        {
            throw e;
        }
    }
    /// <summary>
    /// Drops the general DataSet held in memory and loads the general repository again through
    /// AbrirModoOffLineGeneral, so changes that only lived in memory are gone afterwards. An open
    /// result of 0 becomes an exception saying the repository could not be opened.
    /// </summary>
    public static void RecargarCambiosGeneral(byte[] dtCambios, int pEstadoGuardado)
    {
        try
        {
            // Ds is cleared first, so the open below starts with no general set loaded. SetLogin
            // tests for this same state before it opens.
            GestorArchivos.ArchivoDat.Ds = null;

            int result = Data.DataService.AbrirModoOffLineGeneral();
            if (result == 0)
            {
                throw new Exception("No se pudo abrir el repositorio");
            }
        }
        catch (Exception e)
        {
            throw e;
        }
    }
    /// <summary>
    /// Connects with the first flag true and, by default, the configuration check. A false result
    /// marks the client Desconectado. A true result does not clear that flag here, and any
    /// exception is ignored and leaves Desconectado as it was. Callers therefore read Desconectado
    /// (or call Conectar) afterwards instead of expecting an error.
    /// </summary>
    public static void ResstablecerConexion(bool verificar_config = true)
    {
        try
        {
            bool result = SyncroServiceCliente.Conectar(true, 6000, verificar_config);
            if (!result)
            {
                SyncroServiceCliente.Desconectado = true;
            }
        }
        catch (Exception ex)
        {
        }
    }
    public static string getUrlWebService()
    {
        // The service proxy is created on demand, so its URL can be read before any connection has
        // been made.
        if (SyncroServiceCliente.WebService == null)
        {
            SyncroServiceCliente.WebService = new Negocio.WebReference.Service();
        }
        return SyncroServiceCliente.WebService.Url;
    }
    /// <summary>
    /// Stores the new URL on the proxy, creating the proxy if needed, and reconnects without the
    /// configuration check. It returns true when the client is not left Desconectado. An exception
    /// marks the client Desconectado and gives false.
    /// </summary>
    public static bool setUrlWebService(string url)
    {
        try
        {
            if (SyncroServiceCliente.WebService == null)
            {
                Negocio.WebReference.Service serv = new Negocio.WebReference.Service();
                SyncroServiceCliente.WebService = serv;
            }
            SyncroServiceCliente.WebService.Url = url;
            DataProvider.ResstablecerConexion(false);
            if (DataProvider.Desconectado)
            {
                return false;
            }
            return true;
        }
        catch (Exception e)
        {
            SyncroServiceCliente.Desconectado = true;
            return false;
        }
    }
    /// <summary>A "{$Name$}" placeholder resolved to the column name Name; any other text as it is.</summary>
    public static string Get(string pTexto)
    {
        // Example: "{$Nombre$}" has length 10, so Substring(2, 6) gives "Nombre", and "{$$}" gives
        // an empty string. "{$}" both starts with "{$" and ends with "$}", so Substring(2, -1)
        // throws ArgumentOutOfRangeException. A null argument throws NullReferenceException.
        return pTexto.StartsWith("{$") && pTexto.EndsWith("$}") ? pTexto.Substring(2, pTexto.Length - 4) : pTexto;
    }

    /// <summary>
    /// Time of the last successful exchange, set from
    /// Negocio.DateTimeExtensions.ToDMY(DateTime.Now) by the sync methods and by
    /// ConfirmarCambiosCliente. Until the first exchange it keeps default(DateTime), the first of
    /// January of year 1.
    /// </summary>
    static DateTime dUltimaSincro;
    public static string GetLastSincro()
    {

        // The date part comes from ToShortDateString3 and the time part from ToShortTimeString,
        // which follows the current culture.
        return (Sincronizacion.DateTimeExtensions.ToShortDateString3(dUltimaSincro) + " " + dUltimaSincro.ToShortTimeString());
    }
    /// <summary>
    /// Returns the cached user name. The first time strUser is empty, it loads user, password and
    /// technician id together from GestorArchivos.GetCurrenLogin(). With no login row the empty
    /// name is returned and the next call tries again. The casts throw InvalidCastException if a
    /// column holds DBNull.
    /// </summary>
    public static string GetUser()
    {
        if (string.IsNullOrEmpty(strUser))
        {
            DataRow drLogin = GestorArchivos.GetCurrenLogin();
            if (drLogin != null)
            {
                int idTecnico = (int)drLogin["idTecnico"];
                _idObjTecnico = idTecnico;
                string usuario = (string)drLogin["usuario"];
                string pass = (string)drLogin["password"];
                strUser = usuario;
                strPass = pass;
                Consola.WriteLine("Se recuperaron los datos de acceso a repositorio principal");
            }
        }
        return strUser;
    }
    public static string GetPass()
    {
        // As in GetUser, the reload depends on strUser being empty and fills both values at once.
        // While a user is held, the stored password is returned as it stands.
        if (string.IsNullOrEmpty(strUser))
        {
            DataRow drLogin = GestorArchivos.GetCurrenLogin();
            if (drLogin != null)
            {
                int idTecnico = (int)drLogin["idTecnico"];
                _idObjTecnico = idTecnico;
                string usuario = (string)drLogin["usuario"];
                string pass = (string)drLogin["password"];
                strUser = usuario;
                strPass = pass;
                Consola.WriteLine("Se recuperaron los datos de acceso a repositorio principal");
            }
        }
        return strPass;
    }
    /// <summary>
    /// Stores the credentials, opens the general repository if no general DataSet is loaded, then
    /// looks the technician up by user name. When the open does not report 1, the value the sync
    /// methods treat as opened, only the credentials change and the technician fields keep their
    /// old values.
    /// </summary>
    public static void SetLogin(string user, string pass)
    {
        strUser = user;
        strPass = pass;
        int result = 1;
        if (GestorArchivos.ArchivoDat.Ds == null)
        {
            result = Data.DataService.AbrirModoOffLineGeneral();
        }
        if (result == 1)
        {
            // Every login path in this class sets this before it reads technician data.
            Data.DataService.UsarClavesAutogeneradas = true;
            // traemos el id de técnico
            Negocio.TecnicoGrupoTecnicoNE oNE = new Negocio.TecnicoGrupoTecnicoNE();
            TecnicoGrupoTecnico oTecnico = oNE.GetTecnico(strUser);
            // No match leaves _idObjTecnico, the technician name and Consola.Tecnico unchanged.
            // IdTecnico below is set in any case.
            if (oTecnico != null)
            {
                _idObjTecnico = oTecnico.IdObjTecnico;
                GestorArchivos.IntIdTecnico = _idObjTecnico;
                _NombreTecnico = oTecnico.NombreApellido;
                Consola.Tecnico = _NombreTecnico;
            }
            // Stored as the caller typed it. Sincronizar and SincronizarRevisiones store the
            // lower-case form instead.
            GestorArchivos.IdTecnico = strUser;

            DataTable dtTablaTecnicogrupotecnico = oNE.GetDataTable();
            if (dtTablaTecnicogrupotecnico != null)
            {
                // Field<int> throws InvalidCastException if a row holds a null IdObjGrupoTecnico.
                // A table with no rows gives an empty array.
                _grupos_tecnico = (from g in dtTablaTecnicogrupotecnico.AsEnumerable()
                                   select g.Field<int>("IdObjGrupoTecnico")).ToArray();
            }
        }
    }
    /// <summary>
    /// Runs the same steps as SetLogin with the open awaited, and reports the outcome. It returns
    /// true when the repository was already loaded or opened with result 1, and false otherwise.
    /// The credentials are stored either way.
    /// </summary>
    public static async Task<bool> SetLoginAsync(string user, string pass)
    {
        strUser = user;
        strPass = pass;
        int result = 1;
        if (GestorArchivos.ArchivoDat.Ds == null)
        {
            int r = await Data.DataService.AbrirModoOffLineGeneralAsync();
            result = r;
        }
        if (result == 1)
        {
            Data.DataService.UsarClavesAutogeneradas = true;
            // traemos el id de técnico
            Negocio.TecnicoGrupoTecnicoNE oNE = new Negocio.TecnicoGrupoTecnicoNE();
            TecnicoGrupoTecnico oTecnico = oNE.GetTecnico(strUser);
            if (oTecnico != null)
            {
                _idObjTecnico = oTecnico.IdObjTecnico;
                GestorArchivos.IntIdTecnico = _idObjTecnico;
                _NombreTecnico = oTecnico.NombreApellido;
                Consola.Tecnico = _NombreTecnico;
            }
            GestorArchivos.IdTecnico = strUser;

            DataTable dtTablaTecnicogrupotecnico = oNE.GetDataTable();
            if (dtTablaTecnicogrupotecnico != null)
            {
                _grupos_tecnico = (from g in dtTablaTecnicogrupotecnico.AsEnumerable()
                                   select g.Field<int>("IdObjGrupoTecnico")).ToArray();
            }
            return true;
        }
        else
        {
            return false;
        }
    }
    static bool _token_registrado = false;
    /// <summary>
    /// Set only by the FireBaseToken setter, from the result of
    /// SyncroServiceCliente.RegistrarDispositivo. A registration that throws keeps the previous
    /// value.
    /// </summary>
    public static bool TokenRegistrado
    {
        get
        {
            return _token_registrado;
        }
        set
        {
            _token_registrado = value;
        }
    }
    /// <summary>
    /// Holds no state of its own. Both get and set use SyncroServiceCliente.Desconectado, the same
    /// flag that ResstablecerConexion and the upload methods write.
    /// </summary>
    public static bool Desconectado
    {
        get
        {
            return SyncroServiceCliente.Desconectado;
        }
        set { SyncroServiceCliente.Desconectado = value; }
    }
    /// <summary>Days from now back to the last sync with the server (0 or less).</summary>
    public static int GetDiasFechaHoraServidor()
    {
        // Example: a last sync three days ago gives dUltimaSincro.Date minus today = -3 days, and
        // a sync today gives 0. Before any sync dUltimaSincro is in year 1, so the result is a
        // large negative number of days.
        return (dUltimaSincro.Date - DateTime.Now.Date).Days;
    }
    /// <summary>Closes the revision file in use (pDescargarMemoria: and drops its data from memory).</summary>
    public static void Dispose2(bool pDescargarMemoria, Android.App.Activity pActivity)
    {
        GestorArchivos.CloseZonaRevision(pDescargarMemoria);
    }
    /// <summary>Writes the local data file if its changes are not saved yet.</summary>
    public static void ConfirmarGuardadoLocal()
    {
        // Commit() without forcing writes the general data file only when there is no changes file
        // and ArchivoBandera says changes are unsaved. Otherwise nothing is written.
        Commit();
    }
    /// <summary>
    /// Same effect as setting the Desconectado property.
    /// </summary>
    public static void SetDesconectado(bool desconectado)
    {
        SyncroServiceCliente.Desconectado = desconectado;
    }

    /// <summary>
    /// Returns the stored array itself, so a caller that changes an element changes the shared
    /// group list.
    /// </summary>
    public static int[] GruposTecnico
    {
        get
        {
            return _grupos_tecnico;
        }
    }
    /// <summary>
    /// Looks the id up lazily while it is 0. With no user held it takes the id from the stored
    /// login row; otherwise it looks the user name up in TecnicoGrupoTecnico. Errors are logged and
    /// the getter returns what it has, except an exception whose message is exactly
    /// ERROR_APP_PROCESS, which is rethrown.
    /// </summary>
    public static int IdObjTecnico
    {
        get
        {
            if (_idObjTecnico == 0)
            {
                try
                {
                    bool encontrado = false;
                    if (string.IsNullOrEmpty(strUser))
                    {
                        DataRow drLogin = GestorArchivos.GetCurrenLogin();
                        if (drLogin != null)
                        {
                            int idTecnico = (int)drLogin["idTecnico"];
                            _idObjTecnico = idTecnico;
                            string usuario = (string)drLogin["usuario"];
                            string pass = (string)drLogin["password"];
                            strUser = usuario;
                            strPass = pass;
                            encontrado = true;
                            GestorArchivos.IntIdTecnico = _idObjTecnico;
                            Consola.WriteLine("Se recuperaron los datos de acceso a repositorio principal");
                        }
                    }

                    // encontrado stops the name lookup from running when the login row already
                    // gave the id. A user set but unknown on the device leaves the id at 0.
                    if (strUser != "" && !encontrado)
                    {
                        Negocio.TecnicoGrupoTecnicoNE oNE = new Negocio.TecnicoGrupoTecnicoNE();
                        TecnicoGrupoTecnico oTecnico = oNE.GetTecnico(strUser);
                        if (oTecnico != null)
                        {
                            _idObjTecnico = oTecnico.IdObjTecnico;
                            GestorArchivos.IntIdTecnico = _idObjTecnico;
                        }
                    }
                }
                catch (Exception ex)
                {
                    if (ex.Message != "ERROR_APP_PROCESS")
                    {
                        Consola.WriteLine("Error al obtener id de tecnico con usuario: " + ex.Message);
                    }
                    else
                    {
                        throw ex;
                    }
                }
            }
            return _idObjTecnico;
        }
    }
    public static string NombreTecnico
    {
        get
        {
            return _NombreTecnico;
        }
    }
    static string _firebase_token = "";
    public static string FireBaseToken
    {
        get
        {
            return _firebase_token;
        }
        // The token is stored before it is registered with the server, so it is kept even when
        // registration fails. Registration errors are ignored unless their message contains
        // ERROR_APP_PROCESS, in which case they are rethrown. TokenRegistrado keeps its old value
        // on any error.
        set
        {
            _firebase_token = value;
            try
            {
                _token_registrado = SyncroServiceCliente.RegistrarDispositivo(_firebase_token);
            }
            catch (Exception ex)
            {
                if (ex.Message.Contains("ERROR_APP_PROCESS"))
                {
                    throw ex;
                }
            }
        }
    }

    /// <summary>
    /// Reads the cached _idObjTecnico rather than the IdObjTecnico property, so no lazy loading
    /// happens. With no technician found yet it filters on IdObjTecnico=0. It returns the first
    /// match's NombreApellido, or null when nothing matches.
    /// </summary>
    public static string getTecnico()
    {
        Negocio.TecnicoGrupoTecnicoNE oNE = new Negocio.TecnicoGrupoTecnicoNE();
        List<TecnicoGrupoTecnico> lstObjetos = oNE.GetAll("IdObjTecnico=" + _idObjTecnico.ToString(), "", 0);
        if (lstObjetos.Count > 0)
        {
            return lstObjetos[0].NombreApellido;
        }
        return null;
    }
    /// <summary>
    /// For each planned revision from GetAllLimpia, counts its ZonaDetalleRevision rows by code,
    /// planned date and centre. A revision with none gets every zone of its centre downloaded
    /// through DescargarRevision, in IdObjeto order. Revisions that already have rows are skipped,
    /// and any error goes to the caller.
    /// </summary>
    public static void DescargarRevisionesVacias()
    {
        try
        {
            Negocio.ZonaNE oZonaNE = new Negocio.ZonaNE();
            Negocio.ZonaDetalleRevisionNE oZonaDetallerevisionNE = new Negocio.ZonaDetalleRevisionNE();
            Negocio.RevisionPlanificadaTecnicoNE oRevisionNE = new Negocio.RevisionPlanificadaTecnicoNE();
            List<RevisionPlanificadaTecnico> lstRevisiones = oRevisionNE.GetAllLimpia("", "", true);
            foreach (RevisionPlanificadaTecnico oRevision in lstRevisiones)
            {
                // Example filter: CodigoRevision='R1' AND FechaPrevista='<date in
                // ToShortDateString3 form>' AND IdObjCentro=12.
                int count = oZonaDetallerevisionNE.GetCount("CodigoRevision='" + oRevision.Codigo + "' AND FechaPrevista='" +
                                                             Sincronizacion.DateTimeExtensions.ToShortDateString3(oRevision.FechaPrevista) + "' AND IdObjCentro=" + oRevision.IdObjCentro.ToString());
                if (count == 0)
                {
                    List<Zona> lstZonas = new List<Zona>();
                    int idZona = 0;
                    // The count query runs first, so a centre with no zones never reaches GetAll.
                    if (oZonaNE.GetCount("IdObjCentro=" + oRevision.IdObjCentro.ToString()) > 0)
                    {
                        lstZonas = oZonaNE.GetAll("IdObjCentro=" + oRevision.IdObjCentro.ToString(), " IdObjeto ASC", 0);
                        foreach (Zona oZona in lstZonas)
                        {
                            idZona = oZona.IdObjeto;
                            // DescargarRevision closes the open zone before each download, so
                            // after the loop only the last zone's repository is still loaded.
                            DescargarRevision(idZona, Sincronizacion.DateTimeExtensions.ToShortDateString3(oRevision.FechaPrevista), oRevision.IdObjCentro, oRevision.IdObjPeriodicidad, oRevision.Codigo);
                        }
                    }
                }
            }
        }
        catch (Exception ex)
        {
            throw ex;
        }
    }
    /// <summary>
    /// Makes the zone repository of one revision available. When ExisteRevision returns false, the
    /// open zone is closed and unloaded, and the previous results are fetched through
    /// RevisionHistoricoCentroNE.GetDatosResultadoRevisionAnterior using the last zone sync date.
    /// Otherwise the open zone is closed and this zone is taken from the in-memory cache
    /// dicArchivosRevision, with its changes file loaded again, or opened from disk.
    /// </summary>
    public static void DescargarRevision(int idZona, string strFecha, int idCentro, int idPeriodicidad, string pCodigoRevision)
    {
        try
        {
            string strMensaje = "";
            Negocio.RevisionNE oRevisionNEDescargaRevision = new Negocio.RevisionNE();
            // PermitirGuardar stays true only while this method runs. The finally block puts it
            // back to false even when a step throws.
            Data.DataService.PermitirGuardar = true;
            if (!oRevisionNEDescargaRevision.ExisteRevision(idCentro, strFecha.ToDateTime(), idPeriodicidad, idZona, pCodigoRevision))
            {
                DateTimeOffset? FechaUltimaSincro = null;
                // The last zone sync date is read while the previously open zone is still loaded,
                // before the close on the next line, and is then passed to
                // GetDatosResultadoRevisionAnterior.
                FechaUltimaSincro = Negocio.Global.GetFechaUltimaSincronizacionZonaRevision();
                GestorArchivos.CloseZonaRevision(true);
                // strFecha goes through ToDateTime and back through ToShortDateString3, so the
                // file id always carries the date in that one form, whatever form the caller
                // passed.
                string strID = GestorArchivos.GenerateIDArchivoRevision(idCentro, idPeriodicidad, Sincronizacion.DateTimeExtensions.ToShortDateString3(strFecha.ToDateTime()), idZona, pCodigoRevision, true);
                Negocio.RevisionHistoricoCentroNE oRevisionHistoricoCentroNE = new Negocio.RevisionHistoricoCentroNE();
                strMensaje = oRevisionHistoricoCentroNE.GetDatosResultadoRevisionAnterior(idCentro, strFecha.ToDateTime(), idPeriodicidad, idZona, FechaUltimaSincro
                    , pCodigoRevision, "", false);
            }
            else
            {
                GestorArchivos.CloseZonaRevision(true);
                string strID = GestorArchivos.GenerateIDArchivoRevision(idCentro, idPeriodicidad, Sincronizacion.DateTimeExtensions.ToShortDateString3(strFecha.ToDateTime()), idZona, pCodigoRevision, true);
                // A cached set is reused as the zone repository and its pending changes file is
                // applied to it. Without one, the zone is opened from disk through Open, which
                // also loads the equipment dictionaries (last argument true).
                if (GestorArchivos.dicArchivosRevision.ContainsKey(strID))
                {
                    GestorArchivos.ArchivoDatRevision.Ds = GestorArchivos.dicArchivosRevision[strID];
                    GestorArchivos.CargarArchivoCambiosRevision(strID, false, "", false);
                }
                else
                {
                    Open(idCentro, idPeriodicidad, strFecha.ToDateTime(), idZona, pCodigoRevision, true);
                }
                strMensaje = "OK";
            }
        }
        catch (Exception ex)
        {
            throw ex;
        }
        finally
        {
            // Runs on success and on exceptions alike.
            Data.DataService.PermitirGuardar = false;
        }
    }
    /// <summary>
    /// Login sync of the general repository. Under LOCKSincro it reconnects and, when the server
    /// answers, downloads everything for this user, merging it only if the login token is still
    /// registered. When it cannot connect, or a WebException occurs, it opens the repository on the
    /// device instead. strMensaje carries the outcome (OK or OK2 on success, otherwise a text for
    /// the user), and the return value is false only for a cancelled login.
    /// </summary>
    public static bool Sincronizar(ref string strMensaje, ref string strMensajeprivoLor, string pUsuario, string pPass, bool pSincroCompleta = false, bool login = false, string token = "")
    {
        bool result = true;
        try
        {
            DataSet dsCambiosDescargados = null;
            strUser = pUsuario;
            strPass = pPass;
            bool desconectado = false;
            string strIDSincro = "";
            lock (LOCKSincro)
            {
                // The reconnect runs first and may mark the client Desconectado. The Conectar call
                // right after decides between the online path and the offline path.
                DataProvider.ResstablecerConexion(true);
                bool conectado = SyncroServiceCliente.Conectar(false, 6000);
                if (conectado && !desconectado)
                {
                    // Here the technician key used for file names is the lower-cased user name.
                    GestorArchivos.IdTecnico = strUser.ToLower();
                    Data.DataService.UsarClavesAutogeneradas = true;
                    DateTimeOffset? FechaUltimaSincronizacion = null;
                    // pSincroCompleta and login are passed through. On return, strMensaje holds
                    // the server answer, FechaUltimaSincronizacion the date to store, and
                    // dsCambiosServidor the data to merge (null when there is none).
                    DataSet dsCambiosServidor = SyncroServiceCliente.SincronizarBinarioGeneral(ref strMensaje, ref strMensajeprivoLor, strUser, strPass, true, pSincroCompleta, ref dsCambiosDescargados, ref strIDSincro,
                                                                   ref FechaUltimaSincronizacion, null, login, false);
                    // A token missing from dicTokensLogin means the login was cancelled in the
                    // meantime, so nothing is merged or committed.
                    if (dicTokensLogin.ContainsKey(token))
                    {
                        if (dsCambiosServidor != null)
                        {
                            // The token entry is set to false before merging. The clock state is
                            // copied to Datos.Global before AgregarCambiosACliente and back to
                            // Negocio.Global after it, so timings taken inside the data layer
                            // continue the same measurement.
                            DataProvider.dicTokensLogin[token] = false;
                            Datos.Global.SetClock(Negocio.Global.GetClock(), Negocio.Global.GetSuymmary(), Negocio.Global.GetTitle());
                            Data.DataService.AgregarCambiosACliente(dsCambiosServidor, pSincroCompleta, FechaUltimaSincronizacion);
                            Negocio.Global.SetClock(Datos.Global.GetClock(), Datos.Global.GetSuymmary(), Datos.Global.GetTitle());
                        }
                        // The general data file is committed whenever the answer is OK or OK2,
                        // even when the server sent no data to merge.
                        if (strMensaje == "OK" || strMensaje == "OK2")
                        {
                            dUltimaSincro = Negocio.DateTimeExtensions.ToDMY(DateTime.Now);
                            GestorArchivos.ArchivoDat.Commit(null);
                            Negocio.Global.StopClock("Fin Commit", true);
                        }
                        // On success the technician and group ids are reloaded from the merged
                        // data. Any other answer is thrown as "Error en sincronizacion: ..." and
                        // reaches the caller through the last catch.
                        if (strMensaje == "OK" || strMensaje == "OK2")
                        {
                            dUltimaSincro = Negocio.DateTimeExtensions.ToDMY(DateTime.Now);
                            Data.DataService.UsarClavesAutogeneradas = true;
                            Negocio.TecnicoGrupoTecnicoNE oNE = new Negocio.TecnicoGrupoTecnicoNE();
                            TecnicoGrupoTecnico oTecnico = oNE.GetTecnico(strUser);
                            if (oTecnico != null)
                            {
                                _idObjTecnico = oTecnico.IdObjTecnico;
                                GestorArchivos.IntIdTecnico = _idObjTecnico;
                                _NombreTecnico = oTecnico.NombreApellido;
                                Consola.Tecnico = _NombreTecnico;
                                DataTable dtTablaTecnicoGrupoTecnico = oNE.GetDataTable();
                                if (dtTablaTecnicoGrupoTecnico != null)
                                {
                                    _grupos_tecnico = (from g in dtTablaTecnicoGrupoTecnico.AsEnumerable()
                                                       select g.Field<int>("IdObjGrupoTecnico")).ToArray();
                                }
                            }
                        }
                        else
                        {
                            throw new Exception("Error en sincronizacion: " + strMensaje);
                        }
                    }
                    else
                    {
                        // A false result tells the caller the login was dropped. strMensaje keeps
                        // what the server answered.
                        Consola.WriteLine("Se cancelo un proceso de iniciar sesion");
                        result = false;
                    }
                }
                else
                {
                    // Offline path. It needs the general file on the device; without it,
                    // strMensaje gets the no-connection text and true is still returned.
                    Data.DataService.UsarClavesAutogeneradas = true;
                    if (GestorArchivos.ExisteArchivoPrincipal())
                    {
                        int resultado = Data.DataService.AbrirModoOffLineGeneral();
                        Negocio.Global.StopClock("Fin abrir repositorio general offline, cargar en memoria", true);
                        // Open results, as the messages below map them: 0 means no connection, 1
                        // means opened, and 2 or 3 mean the data file could not be read. Any other
                        // value leaves strMensaje unchanged.
                        switch (resultado)
                        {
                            case 0:
                                strMensaje = "No se pudo conectar al servidor. Verifique si tiene activada la conexion a internet en este dispositivo. Si el problema persiste verifique el correcto acceso al servidor configurado";
                                break;
                            case 1:
                                // verificamos usuario y password offline
                                DataTable dt = null;
                                strUser = pUsuario;
                                strPass = pPass;
                                Negocio.TecnicoGrupoTecnicoNE tecNE = new Negocio.TecnicoGrupoTecnicoNE();
                                // When the given credentials do not validate, the first
                                // TecnicoGrupoTecnico row supplies the technician id, user name
                                // and password, and the given credentials are validated again. A
                                // second failure restores them, sets the restart message, reopens
                                // the repository and leaves the switch.
                                if (!tecNE.ValidarUsuario(pUsuario, pPass))
                                {
                                    dt = tecNE.GetDataTable();
                                    if (dt != null)
                                    {
                                        var resultsDT = from row in dt.AsEnumerable() select row;
                                        DataRow dr = resultsDT.FirstOrDefault();
                                        if (dr != null)
                                        {
                                            if (dr["IdObjTecnico"] != DBNull.Value)
                                            {
                                                _idObjTecnico = dr.Field<int>("IdObjTecnico");
                                                GestorArchivos.IntIdTecnico = _idObjTecnico;
                                            }

                                            // Each column is read only when it is not DBNull, so a
                                            // row with null values keeps the previous strUser or
                                            // strPass.
                                            if (dr["nombreusuario"] != DBNull.Value)
                                            {
                                                strUser = dr.Field<string>("nombreusuario");
                                            }
                                            if (dr["password"] != DBNull.Value)
                                            {
                                                strPass = dr.Field<string>("password");
                                            }
                                        }
                                    }
                                    if (!tecNE.ValidarUsuario(pUsuario, pPass))
                                    {
                                        strUser = pUsuario;
                                        strPass = pPass;
                                        strMensaje = "Hubo un problema para acceder al origen local de datos. Reinicie la aplicacion";
                                        Data.DataService.AbrirModoOffLineGeneral();
                                        break;
                                    }
                                    // strUser may now be the name taken from the first row, and
                                    // the technician lookup below uses it.
                                    strMensaje = "OK";
                                    Negocio.TecnicoGrupoTecnicoNE ONE = new Negocio.TecnicoGrupoTecnicoNE();
                                    TecnicoGrupoTecnico oTecnico = ONE.GetTecnico(strUser);
                                    if (oTecnico != null)
                                    {
                                        _idObjTecnico = oTecnico.IdObjTecnico;
                                        GestorArchivos.IntIdTecnico = _idObjTecnico;
                                        _NombreTecnico = oTecnico.NombreApellido;
                                        Consola.Tecnico = _NombreTecnico;
                                        dt = ONE.GetDataTable();
                                        if (dt != null)
                                        {
                                            _grupos_tecnico = (from g in dt.AsEnumerable()
                                                               select g.Field<int>("IdObjGrupoTecnico")).ToArray();
                                        }
                                    }
                                    break;
                                }
                                else
                                {
                                    // The credentials are valid on the device. This is reported as
                                    // success, and the technician is looked up by the name the
                                    // caller gave.
                                    strMensaje = "OK";

                                    // traemos el id de técnico
                                    Negocio.TecnicoGrupoTecnicoNE oNE = new Negocio.TecnicoGrupoTecnicoNE();
                                    TecnicoGrupoTecnico oTecnico = oNE.GetTecnico(pUsuario);
                                    if (oTecnico != null)
                                    {
                                        _idObjTecnico = oTecnico.IdObjTecnico;
                                        GestorArchivos.IntIdTecnico = _idObjTecnico;
                                        _NombreTecnico = oTecnico.NombreApellido;
                                        Consola.Tecnico = _NombreTecnico;
                                        dt = oNE.GetDataTable();
                                        if (dt != null)
                                        {
                                            _grupos_tecnico = (from g in dt.AsEnumerable()
                                                               select g.Field<int>("IdObjGrupoTecnico")).ToArray();
                                        }
                                    }
                                }

                                break;
                            case 2:
                                strMensaje = "No se pudo leer el archivo de datos";
                                break;
                            // Cases 2 and 3 give the same message.
                            case 3:
                                strMensaje = "No se pudo leer el archivo de datos";
                                break;
                            default:
                                break;
                        }
                    }
                    else
                    {
                        strMensaje = "No se pudo conectar al servidor. Verifique si tiene activada la conexion a internet en este dispositivo. Si el problema persiste verifique el correcto acceso al servidor configurado";
                    }
                }
            }
            return result;
        }
        catch (WebException e)
        {
            // A network failure during the online path falls back to the device. Open result 1
            // reports OK, 2 or 3 give the read-error text, and a missing general file gives the
            // no-connection text. If the fallback itself throws, the original WebException is
            // rethrown.
            try
            {
                Data.DataService.UsarClavesAutogeneradas = true;
                if (GestorArchivos.ExisteArchivoPrincipal())
                {
                    int resultado = Data.DataService.AbrirModoOffLineGeneral();
                    if (resultado == 1)
                    {
                        strMensaje = "OK";
                    }
                    if (resultado == 2 || resultado == 3)
                    {
                        strMensaje = "No se pudo leer el archivo de datos";
                    }
                }
                else
                {
                    strMensaje = "No se pudo conectar al servidor. Verifique si tiene activada la conexion a internet en este dispositivo. Si el problema persiste verifique el correcto acceso al servidor configurado";
                }
                return result;
            }
            catch (Exception )
            {
                throw e;
            }
          
        }
        catch (Exception ex)
        {            
            // This exact message is treated as a connection problem: the no-connection text is
            // reported and true is returned. Any other exception goes to the caller.
            if (ex.Message == "GetAllCannot find column [NombreUsuario]. TecnicoGrupoTecnico")
            {
                strMensaje = "No se pudo conectar al servidor. Verifique si tiene activada la conexion a internet en este dispositivo. Si el problema persiste verifique el correcto acceso al servidor configurado";
                return true;
            }
            throw ex;
        }
        finally
        {
            // Logged on every exit, exceptions included.
            Negocio.Global.StopClock("Fin Sincronizar()", true);
        }
    }

    /// <summary>
    /// Checks the credentials on the device first and falls back to the server. sincronizar comes
    /// back true only when the server, not the device, accepted the user, which tells the caller a
    /// full sync is needed. A local match with a known technician loads the session and returns
    /// true without contacting the server.
    /// </summary>
    public static bool ValidarUsuarioOffline(string pUsuario, string pPass, ref bool sincronizar)
    {
        try
        {
            Negocio.TecnicoNE oNE = new Negocio.TecnicoNE();
            DataTable dt = null;
            strUser = pUsuario;
            strPass = pPass;
            // Reset at the start, so every path that does not set it leaves false.
            sincronizar = false;
            // comprobamos usuario y password offline
            Negocio.TecnicoGrupoTecnicoNE tecNE = new Negocio.TecnicoGrupoTecnicoNE();
            if (!tecNE.ValidarUsuario(pUsuario, pPass))
            {
                // The user is unknown on the device, so the method connects and asks the server.
                // It returns true with sincronizar true if the server accepts, and false if it
                // refuses or the client stays Desconectado.
                SyncroServiceCliente.Conectar(false, 3000);
                if (!SyncroServiceCliente.Desconectado)
                {
                    if (SyncroServiceCliente.ValidarUsuario(pUsuario, pPass))
                    {
                        sincronizar = true;
                        return true;
                    }

                    return false;
                }
                else
                {
                    return false;
                }
            }
            else
            {
                // traemos el id de técnico
                Negocio.TecnicoGrupoTecnicoNE oNE2 = new Negocio.TecnicoGrupoTecnicoNE();
                TecnicoGrupoTecnico oTecnico = oNE2.GetTecnico(strUser);
                if (oTecnico != null)
                {
                    _idObjTecnico = oTecnico.IdObjTecnico;
                    GestorArchivos.IntIdTecnico = _idObjTecnico;
                    _NombreTecnico = oTecnico.NombreApellido;
                    Consola.Tecnico = _NombreTecnico;
                    dt = oNE2.GetDataTable();
                    if (dt != null)
                    {
                        _grupos_tecnico = (from g in dt.AsEnumerable()
                                           select g.Field<int>("IdObjGrupoTecnico")).ToArray();
                    }
                    return true;
                }
                // The user is valid on the device but has no technician row, so the server
                // decides. Acceptance returns true with sincronizar still false, and the group ids
                // are refreshed if the table can be read; errors there are ignored.
                SyncroServiceCliente.Conectar(false, 3000);
                if (!SyncroServiceCliente.Desconectado)
                {
                    if (SyncroServiceCliente.ValidarUsuario(pUsuario, pPass))
                    {
                        try
                        {
                            dt = oNE2.GetDataTable();
                            if (dt != null)
                            {
                                _grupos_tecnico = (from g in dt.AsEnumerable()
                                                   select g.Field<int>("IdObjGrupoTecnico")).ToArray();
                            }
                        }
                        catch (Exception ex)
                        {
                        }
                        return true;
                    }
                    return false;
                }
                else
                {
                    return false;
                }
            }
        }
        catch (Exception ex)
        {
            // The missing-column message means the local table cannot be queried, so only the
            // server check is done, as for an unknown user.
            if (ex.Message == "GetAllCannot find column [NombreUsuario]. TecnicoGrupoTecnico")
            {
                SyncroServiceCliente.Conectar(false, 3000);
                if (!SyncroServiceCliente.Desconectado && SyncroServiceCliente.ValidarUsuario(pUsuario, pPass))
                {
                    sincronizar = true;
                    return true;
                }
                return false;
            }
            throw ex;
        }
    }
    /// <summary>
    /// Login or refresh sync of selected tables of the general repository. It differs from
    /// Sincronizar in four ways: it uses its own lock (LOCKSincroRevisiones), it downloads and
    /// merges only pListaTablas, it has no token check, and it falls back to the device only when
    /// pLogin is true. A non-OK answer is thrown as "Error en sincronizacion: ...".
    /// </summary>
    public static void SincronizarRevisiones(ref string strMensaje, ref string pMensajeprivoLor, string pUsuario, string pPass, List<string> pListaTablas, bool pSincroCompleta = false, bool pLogin = true, bool pForzarDescargaCompleta = false)
    {
        try
        {
            {
                DataSet dsCambiosDescargados = null;
                strUser = pUsuario;
                strPass = pPass;
                bool desconectado = false;
                lock (LOCKSincroRevisiones)
                {
                    bool conectado = SyncroServiceCliente.Conectar(false, 6000);
                    if (conectado && !desconectado)
                    {
                        GestorArchivos.IdTecnico = strUser.ToLower();
                        Data.DataService.UsarClavesAutogeneradas = true;
                        string strIDSincro = "";
                        DateTimeOffset? FechaUltimaSincronizacion = null;
                        // pForzarDescargaCompleta goes to both the download and the merge below.
                        DataSet dsCambiosServidor = SyncroServiceCliente.SincronizarBinarioTablasGeneral(ref strMensaje, ref pMensajeprivoLor, strUser, strPass, true, pSincroCompleta, pListaTablas, ref dsCambiosDescargados, ref strIDSincro,
                                                                                                             ref FechaUltimaSincronizacion, null, pForzarDescargaCompleta);
                        if (dsCambiosServidor != null)
                        {
                            Datos.Global.SetClock(Negocio.Global.GetClock(), Negocio.Global.GetSuymmary(), Negocio.Global.GetTitle());

                            // AgregarCambiosAClienteParcial merges only the listed tables, between
                            // the same clock copies that Sincronizar uses.
                            Data.DataService.AgregarCambiosAClienteParcial(dsCambiosServidor, pListaTablas, pSincroCompleta, FechaUltimaSincronizacion,
                                                                          pForzarDescargaCompleta);
                            Negocio.Global.SetClock(Datos.Global.GetClock(), Datos.Global.GetSuymmary(), Datos.Global.GetTitle());
                        }
                        // Unlike Sincronizar, no general commit follows the merge here.
                        if (strMensaje == "OK" || strMensaje == "OK2")
                        {
                            dUltimaSincro = Negocio.DateTimeExtensions.ToDMY(DateTime.Now);
                        }
                        if (strMensaje == "OK" || strMensaje == "OK2")
                        {
                            dUltimaSincro = Negocio.DateTimeExtensions.ToDMY(DateTime.Now);
                            Data.DataService.UsarClavesAutogeneradas = true;
                            Negocio.TecnicoGrupoTecnicoNE oNE = new Negocio.TecnicoGrupoTecnicoNE();
                            TecnicoGrupoTecnico oTecnico = oNE.GetTecnico(strUser);
                            if (oTecnico != null)
                            {
                                _idObjTecnico = oTecnico.IdObjTecnico;
                                GestorArchivos.IntIdTecnico = _idObjTecnico;
                                _NombreTecnico = oTecnico.NombreApellido;
                                Consola.Tecnico = _NombreTecnico;
                                DataTable dtTablaTecnicoGrupotecnico = oNE.GetDataTable();
                                if (dtTablaTecnicoGrupotecnico != null)
                                {
                                    _grupos_tecnico = (from g in dtTablaTecnicoGrupotecnico.AsEnumerable()
                                                       select g.Field<int>("IdObjGrupoTecnico")).ToArray();
                                }
                            }

                            Negocio.Global.StopClock("Fin verificación de datos de acceso y técnico", true);
                        }
                        else
                        {
                            throw new Exception("Error en sincronizacion: " + strMensaje);
                        }
                    }
                    else
                    {
                        // With no connection during login, the device repository is opened and the
                        // credentials are checked as in Sincronizar, with messages saying a first
                        // login needs internet. Outside login, only the connection-cut message is
                        // set and no exception is raised.
                        if (pLogin)
                        {
                            // abrimos modo off line si paso por login
                            Data.DataService.UsarClavesAutogeneradas = true;
                            if (GestorArchivos.ExisteArchivoPrincipal())
                            {
                                int resultado = Data.DataService.AbrirModoOffLineGeneral();
                                Negocio.Global.StopClock("Fin AbrirModoOffLineGeneral", true);
                                switch (resultado)
                                {
                                    case 0:
                                        strMensaje = "Debe tener conexion a internet en este equipo para poder iniciar sesion por primera vez";
                                        break;
                                    case 1:
                                        // verificamos usuario y password offline
                                        DataTable dt = null;
                                        strUser = pUsuario;
                                        strPass = pPass;
                                        Negocio.TecnicoGrupoTecnicoNE tecNE = new Negocio.TecnicoGrupoTecnicoNE();
                                        if (!tecNE.ValidarUsuario(pUsuario, pPass))
                                        {
                                            dt = tecNE.GetDataTable();
                                            if (dt != null)
                                            {
                                                var resultsDT = from row in dt.AsEnumerable() select row;
                                                DataRow dr = resultsDT.FirstOrDefault();
                                                if (dr != null)
                                                {
                                                    if (dr["IdObjTecnico"] != DBNull.Value)
                                                    {
                                                        _idObjTecnico = dr.Field<int>("IdObjTecnico");
                                                        GestorArchivos.IntIdTecnico = _idObjTecnico;
                                                    }
                                                    if (dr["nombreusuario"] != DBNull.Value)
                                                    {
                                                        strUser = dr.Field<string>("nombreusuario");
                                                    }
                                                    if (dr["password"] != DBNull.Value)
                                                    {
                                                        strPass = dr.Field<string>("password");
                                                    }
                                                }
                                            }
                                            if (!tecNE.ValidarUsuario(pUsuario, pPass))
                                            {
                                                strUser = pUsuario;
                                                strPass = pPass;
                                                Negocio.Global.StopClock("Fin ValidarUsuario", true);
                                                strMensaje = "Hubo un problema para acceder al origen local de datos. Reinicie la aplicacion";
                                                Data.DataService.AbrirModoOffLineGeneral();
                                                break;
                                            }
                                            strMensaje = "OK";
                                            Negocio.TecnicoGrupoTecnicoNE ONE = new Negocio.TecnicoGrupoTecnicoNE();
                                            TecnicoGrupoTecnico oTecnico = ONE.GetTecnico(strUser);
                                            if (oTecnico != null)
                                            {
                                                _idObjTecnico = oTecnico.IdObjTecnico;
                                                GestorArchivos.IntIdTecnico = _idObjTecnico;
                                                _NombreTecnico = oTecnico.NombreApellido;
                                                Consola.Tecnico = _NombreTecnico;
                                                dt = ONE.GetDataTable();
                                                if (dt != null)
                                                {
                                                    _grupos_tecnico = (from g in dt.AsEnumerable()
                                                                       select g.Field<int>("IdObjGrupoTecnico")).ToArray();
                                                }
                                            }
                                            break;
                                        }
                                        else
                                        {
                                            strMensaje = "OK";

                                            // traemos el id de técnico
                                            Negocio.TecnicoGrupoTecnicoNE oNE = new Negocio.TecnicoGrupoTecnicoNE();
                                            TecnicoGrupoTecnico oTecnico = oNE.GetTecnico(pUsuario);
                                            if (oTecnico != null)
                                            {
                                                _idObjTecnico = oTecnico.IdObjTecnico;
                                                GestorArchivos.IntIdTecnico = _idObjTecnico;
                                                _NombreTecnico = oTecnico.NombreApellido;
                                                Consola.Tecnico = _NombreTecnico;
                                                dt = oNE.GetDataTable();
                                                if (dt != null)
                                                {
                                                    _grupos_tecnico = (from g in dt.AsEnumerable()
                                                                       select g.Field<int>("IdObjGrupoTecnico")).ToArray();
                                                }
                                            }
                                        }

                                        break;
                                    case 2:
                                        strMensaje = "No se pudo leer el archivo de datos";
                                        break;
                                    case 3:
                                        strMensaje = "No se pudo leer el archivo de datos";
                                        break;
                                    default:
                                        break;
                                }
                            }
                            else
                            {
                                strMensaje = "Debe tener conexion a internet en este equipo para poder iniciar sesion por primera vez";
                            }
                        }
                        else
                        {
                            // strMensaje is the only sign of this failure; the method returns
                            // normally.
                            strMensaje = "Se ha producido un corte en la conexion a internet al sincronizar. Por favor vuelva a intentarlo";
                        }
                    }
                }
            }
            // Reached only when no exception was thrown.
            Negocio.Global.StopClock("Fin obtener cambios  de tablas de repositorio general desde el servidor", true);
        }
        catch (WebException e)
        {
            // A network failure during login falls back to the device, with the same result
            // mapping as Sincronizar. Outside login the WebException is rethrown, and any failure
            // of the fallback also rethrows the original WebException.
            try
            {
                if (pLogin)
                {
                    Data.DataService.UsarClavesAutogeneradas = true;
                    if (GestorArchivos.ExisteArchivoPrincipal())
                    {
                        int resultado = Data.DataService.AbrirModoOffLineGeneral();
                        if (resultado == 1)
                        {
                            strMensaje = "OK";
                        }
                        if (resultado == 2 || resultado == 3)
                        {
                            strMensaje = "No se pudo leer el archivo de datos";
                        }
                    }
                    else
                    {
                        strMensaje = "Debe tener conexion a internet en este equipo para poder iniciar sesion por primera vez";
                    }
                }
                else
                {
                    throw e;
                }
            }


            catch (Exception ex)
            {
                throw e;
            }
        }
        catch (Exception ex)
        {
            throw ex;
        }
    }
    /// <summary>
    /// Downloads and merges the listed tables without taking any lock. Nothing happens unless
    /// Conectar succeeds. With no connection the method returns quietly and strMensaje stays as it
    /// was passed in.
    /// </summary>
    public static void SincronizarParcial(ref string strMensaje, ref string pMensajeprivoLor, string pUsuario, string pPass,List<string> pListaTablas, bool pSincroCompleta=false, bool pForzarDescargaCompleta = false)
    {
        try
        {
            DataSet dsCambiosDescargados = null;
            strUser = pUsuario;
            strPass = pPass;
            bool desconectado = false;


            bool conectado = SyncroServiceCliente.Conectar(false, 6000);
            if (conectado && !desconectado)
            {
                GestorArchivos.IdTecnico = strUser.ToLower();
                Data.DataService.UsarClavesAutogeneradas = true;
                string strIDSincro = "";
                DateTimeOffset? FechaUltimaSincronizacion = null;
                DataSet dsCambiosServidor = SyncroServiceCliente.SincronizarBinarioTablasGeneral(ref strMensaje, ref pMensajeprivoLor, strUser, strPass, true, pSincroCompleta, pListaTablas, ref dsCambiosDescargados, ref strIDSincro, ref FechaUltimaSincronizacion, null, pForzarDescargaCompleta);
                if (dsCambiosServidor != null)
                {
                    // Server data is merged before the answer is checked below.
                    Data.DataService.AgregarCambiosAClienteParcial(dsCambiosServidor, pListaTablas, pSincroCompleta, FechaUltimaSincronizacion,pForzarDescargaCompleta);
                }
                // Only the exact text OK counts as success here. OK2, or OK with spaces around it,
                // is thrown as an exception carrying that text, and dUltimaSincro is not updated.
                if (strMensaje != "OK")
                {
                    throw new Exception(strMensaje);
                }
                dUltimaSincro = Negocio.DateTimeExtensions.ToDMY(DateTime.Now);
            }
        }
        catch (WebException e)
        {
                throw e;
            }
        catch (Exception ex)
        {
            throw ex;
        }
    }
    public static void EliminarRevisionesCerradas()
    {
        try
        {
            SyncroServiceCliente.Conectar(false, 6000);
        }
        catch (Exception ex)
        {
            throw ex;
        }
    }

    public static bool UpdateSincronizar(bool pSincroCompleta)
    {
        try
        {
            if (SyncroServiceCliente.Conectar(false, 6000))
            {
                lock (LOCKSincro)
                {
                    string strMensaje = "";
                    string strMensajeprivoLor = "";
                    String strIDSincro = "";
                    DataSet dtDescargados = null;
                    return false;
                }
            }
            else
            {
                return false;
            }
        }
        catch (WebException e)
        {
            return false;
        }
        catch (Exception ex)
        {
            return false;
        }

    }
    /// <summary>
    /// Sends the given pDtCambios for one zone revision and merges the server's answer. On OK or
    /// OK2 it commits the sent changes in the revision repository, deletes its changes file,
    /// rewrites the data file and returns true. A busy flag gives false. No connection, or an
    /// answer of exactly KO, gives true. Any other answer is stored in ErrorSincro and thrown.
    /// </summary>
    public static bool Update(string pCodigoRevision, int pIdObjZona, DateTimeOffset? pFechaUltimaSincronizacion, ref bool pRequiereSincronizarZona
                                                                                              , bool pSincroCompleta, DataSet pDtCambios)
    {
        try
        {
            if (!_sincronizando)
            {
                // The flag is set before the lock is taken and cleared on every exit below,
                // including both catch blocks.
                _sincronizando = true;
                lock (LOCKSincro)
                {
                    if (SyncroServiceCliente.Conectar(false, 6000))
                    {
                        string strMensaje = "";
                        string strMensajeprivoLor = "";
                        string strIDSincro = "";
                        // If the session lost its user, the stored login row supplies user,
                        // password and technician id. A failure there is only logged, and the call
                        // goes on with empty credentials.
                        if (string.IsNullOrEmpty(strUser))
                        {
                            try
                            {
                                DataRow drLogin = GestorArchivos.GetCurrenLogin();
                                if (drLogin != null)
                                {
                                    int idTecnico = (int)drLogin["idTecnico"];
                                    _idObjTecnico = idTecnico;
                                    string usuario = (string)drLogin["usuario"];
                                    string pass = (string)drLogin["password"];
                                    strUser = usuario;
                                    strPass = pass;
                                    Consola.WriteLine("Se recuperaron los datos de acceso a repositorio principal");
                                }
                            }
                            catch (Exception ex)
                            { Consola.WriteLine("Error al obtener los datos de acceso tras perdida de credenciales"); }
                        }


                        DataSet dsCambiosDescargados = null;

                        DataSet dsCambiosServidor = SyncroServiceCliente.SincronizarBinarioRevision(pCodigoRevision, pIdObjZona
                                                                                                        , ref pFechaUltimaSincronizacion, ref pRequiereSincronizarZona
                                                                                                        , ref strMensaje, ref strMensajeprivoLor
                                                                                                        , strUser, strPass, false, pSincroCompleta
                                                                                                        , ref dsCambiosDescargados, ref strIDSincro, pDtCambios);
                        if (dsCambiosServidor != null)
                        {
                            // Server data is merged with AgregarCambiosAClienteUpdate before the
                            // answer is checked, so it is applied even when the answer is an
                            // error.
                            Data.DataService.AgregarCambiosAClienteUpdate(dsCambiosServidor, pSincroCompleta, null);
                        }
                        // The comparison trims the answer, so " OK " counts as success.
                        if (strMensaje.Trim() == "OK" || strMensaje.Trim() == "OK2")
                        {
                            dUltimaSincro = Negocio.DateTimeExtensions.ToDMY(DateTime.Now);
                            // The commit uses SyncroServiceCliente.dtCambiosEnviados. Only when it
                            // returns true are the changes file and its in-memory set dropped and
                            // the data file saved.
                            if (GestorArchivos.ArchivoDatRevision.CommitResultados(false,
                                                                               SyncroServiceCliente.dtCambiosEnviados, null))
                            {
                                if (GestorArchivos.ArchivoCambiosRevision != null)
                                {
                                    // The in-memory copy of the changes file is cleared before the
                                    // file itself is deleted.
                                    GestorArchivos.ArchivoCambiosRevision.Ds = null;
                                }
                                GestorArchivos.EliminarArchivoCambiosRevision();
                                GestorArchivos.GuardarArchivoDatRevision(false, SyncroServiceCliente.dtCambiosEnviados, true);
                            }
                            _sincronizando = false;
                            _error_sincro = "";
                            return true;
                        }
                        else
                        {
                            // An answer of exactly KO is not raised. Control falls out of the if
                            // and true is returned below.
                            if (strMensaje != "KO")
                            {
                                _error_sincro = strMensaje;
                                throw new Exception(strMensaje);
                            }
                        }
                    }
                    _sincronizando = false;
                    return true;
                }

            }
            else
            {
                return false;
            }
        }
        catch (WebException e)
        {
            _sincronizando = false;
            // This exact WebException message gives true and does not mark the client
            // Desconectado. Any other network failure does mark it and gives false.
            if (e.Message == "Error getting response stream (ReadDone1): ReceiveFailure")
            {
                return true;
            }
            SyncroServiceCliente.Desconectado = true;
            return false;
        }
        catch (Exception ex)
        {
            _sincronizando = false;
            throw ex;
        }
    }

    /// <summary>
    /// Sends several zones of one revision in a single request. First each zone's repository is
    /// loaded, its pending changes are written to a changes file if none exists, packed into
    /// itemZona.Bytes, and the zone is closed. Then the batch is sent. Every zone answered OK or
    /// OK2 is loaded again, its server data merged, the sent rows confirmed, finished pending files
    /// deleted, and any leftovers sent once more through Update.
    /// </summary>
    public static bool UpdateMultiple(ref List<DataSyncroZona> pListDatosZonas, RevisionPlanificadaTecnico oRevision)
    {
        try
        {
            bool result = false;
            DataSet DsAEnviarMultiple = null;
            Negocio.ZonaNE zNE = new Negocio.ZonaNE();
            // The busy check and set come before the connection attempt, and every exit below
            // clears the flag.
            if (!_sincronizando)
            {
                _sincronizando = true;
                if (SyncroServiceCliente.Conectar(false, 6000))
                {
                    /* Cargamos todos los datos a enviar */
                    foreach (DataSyncroZona itemZona in pListDatosZonas)
                    {
                        // The zone is fetched outside the inner try, so an error here goes to the
                        // outer catch and ends the whole call with false.
                        Entidades.Zona oZona = zNE.GetByID(itemZona.IdZona.ToString());
                        try
                        {
                            bool estoyenrevision = Negocio.Global.CargarDataSetRevision(oRevision, oZona);
                            if (estoyenrevision)
                            {
                                DsAEnviarMultiple = GestorArchivos.ArchivoDatRevision.Ds;
                                try
                                {
                                    // An existing changes file is left as it is. Changes are
                                    // packed only when no file exists yet and the repository has
                                    // changes.
                                    if (!GestorArchivos.ExisteArchivoCambiosRevision())
                                    {
                                        if (DsAEnviarMultiple.HasChanges())
                                        {
                                            GestorArchivos.GuardarArchivoCambiosRevision(0, true);
                                            // Bytes are filled only when
                                            // GuardarArchivoCambiosRevision left the in-memory
                                            // changes set null. The set is then GetChanges of the
                                            // zone, serialized first and compressed second.
                                            if (GestorArchivos.ArchivoCambiosRevision.Ds == null)
                                            {
                                                GestorArchivos.ArchivoCambiosRevision.Ds = DsAEnviarMultiple.GetChanges();
                                                byte[] DataSetBytes;

                                                Serializacion.BinarySerializer bSerializer = new Serializacion.BinarySerializer();
                                                DataSetBytes = BribeTo.Utils.Data.AdoNetHelper.
                                                   SerializeDataSet(GestorArchivos.ArchivoCambiosRevision.Ds);
                                                DataSetBytes = bSerializer.Comprimir(DataSetBytes);
                                                itemZona.Bytes = DataSetBytes;                                    
                                            }
                                        }
                                    }
                                }
                                catch (Exception exc) { }
                            }
                            GestorArchivos.CloseZonaRevision(false);
                        }
                        catch (Exception ex)
                        {
                            // A zone that fails to load or close is logged and skipped; the
                            // remaining zones are still processed.
                            Consola.WriteLine("Error al verificar cambios a enviar de zona " + oZona.Descripcion + " en proceso de sincronización completa");
                        }
                    }
                   
                    if (string.IsNullOrEmpty(strUser))
                    {
                        try
                        {
                            DataRow drLogin = GestorArchivos.GetCurrenLogin();
                            if (drLogin != null)
                            {
                                int idTecnico = (int)drLogin["idTecnico"];
                                _idObjTecnico = idTecnico;
                                string usuario = (string)drLogin["usuario"];
                                string pass = (string)drLogin["password"];
                                strUser = usuario;
                                strPass = pass;
                                Consola.WriteLine("Se recuperaron los datos de acceso a repositorio principal");
                            }
                        }
                        catch (Exception ex)
                        { Consola.WriteLine("Error al obtener los datos de acceso tras perdida de credenciales"); }
                    }


                    // The batch call gives each DataSyncroZona back its MensajeServidor, DsServer,
                    // DsRetorno, GUI and FechaUltimaSincro, which the loop below reads.
                    bool resultado = SyncroServiceCliente.SincronizarBinarioRevisionMultiple(strUser, strPass, ref pListDatosZonas);
                    

                    /* Se comprueban y procesan los datos que nos llegan desde el servidor */
                    foreach (DataSyncroZona itemZona in pListDatosZonas)
                    {
                        // Zones answered with anything else are left untouched here.
                        if (itemZona.MensajeServidor.Trim() == "OK" || itemZona.MensajeServidor.Trim() == "OK2")
                        {
                            /* Seteo de variables necesarias */
                            bool pRequiereSincronizarzona = false;
                            Entidades.Zona oZona = zNE.GetByID(itemZona.IdZona.ToString());
                            itemZona.DescripcionZona = oZona.Descripcion;
                            double Porcdescargar = 0;
                            bool estoyenrevision = Negocio.Global.CargarDataSetRevision(oRevision, oZona);
                            if (estoyenrevision)
                            {
                                /* Actualizando los datos en el dispositivo */
                                if (itemZona.DsServer != null)
                                {
                                    string Mensajemultiple;
                                    DateTimeOffset? pFechaUltimaSincronizacion;
                                    // The trimmed GUI is the sync id under which
                                    // SyncroServiceCliente.oDiccionarioEnvios keeps the rows that
                                    // were sent.
                                    string strIDSincro = itemZona.GUI.Trim();
                                    if (SyncroServiceCliente.oDiccionarioEnvios.ContainsKey(strIDSincro))
                                    {
                                        DataSet dsEnvios = SyncroServiceCliente.oDiccionarioEnvios[strIDSincro];
                                        // Sent rows that the server did not return are removed
                                        // from the stored set, and the set is stored again under
                                        // the same id.
                                        ComporobarSincronizacionParcial(itemZona.DsServer, ref dsEnvios);
                                        if (dsEnvios != null)
                                        {
                                            SyncroServiceCliente.oDiccionarioEnvios.Remove(strIDSincro);
                                            SyncroServiceCliente.oDiccionarioEnvios.Add(strIDSincro, dsEnvios);
                                        }
                                        // Without a SyncroParcial row the zone counts as fully
                                        // sent (100). With one, its porc column decides, for
                                        // example 40 for a partial send. The cast needs that
                                        // column to hold a double.
                                        Porcdescargar = 100;
                                        itemZona.Porc = Porcdescargar;
                                        if (itemZona.DsRetorno != null && itemZona.DsRetorno.Tables.Contains("SyncroParcial"))
                                        {
                                            DataTable dtParcial = itemZona.DsRetorno.Tables["SyncroParcial"];
                                            if (dtParcial.Rows.Count > 0)
                                            {
                                                DataRow rw = dtParcial.Rows[0];
                                                Porcdescargar = (double)rw["porc"];
                                                itemZona.Porc = Porcdescargar;
                                            }
                                        }
                                    }
                                    // The merge and the confirmation run between the usual clock
                                    // copies. ConfirmarCambiosCliente throws for a non-OK message,
                                    // and on a true result it clears _sincronizando, which lets
                                    // the Update call further down pass its busy check.
                                    Datos.Global.SetClock(Negocio.Global.GetClock(), Negocio.Global.GetSuymmary(), Negocio.Global.GetTitle());
                                    Data.DataService.AgregarCambiosAClienteUpdate(itemZona.DsServer, false, null);
                                    if (SyncroServiceCliente.oDiccionarioEnvios.ContainsKey(strIDSincro))
                                    {
                                        DataSet dsEnvios = SyncroServiceCliente.oDiccionarioEnvios[strIDSincro];
                                        result = ConfirmarCambiosCliente(itemZona.MensajeServidor, dsEnvios, itemZona.DsRetorno);
                                    }
                                    else
                                    {
                                        result = ConfirmarCambiosCliente(itemZona.MensajeServidor, null, null);
                                    }
                                    Negocio.Global.SetClock(Datos.Global.GetClock(), Datos.Global.GetSuymmary(), Datos.Global.GetTitle());
                                    itemZona.Porc = Porcdescargar;
                                    Mensajemultiple = "";
                                    // Pending change files of this sync id are deleted only when
                                    // the zone was fully sent, server data came back, the
                                    // confirmation succeeded and the repository is still loaded.
                                    if (itemZona.Porc == 100 && itemZona.DsServer != null)
                                    {
                                        if (result && GestorArchivos.ArchivoDatRevision.Ds != null)
                                        {
                                            GestorArchivos.EliminarArchivoCambiosRevisionPendientes(IdObjTecnico, strIDSincro, false);
                                        }
                                    }
                                    pFechaUltimaSincronizacion = itemZona.FechaUltimaSincro;
                                    // Changes still left after a full send go through the zone
                                    // Update with pSegundoIntento true, so that call does not try
                                    // again itself.
                                    if (itemZona.Porc == 100 && GestorArchivos.ArchivoDatRevision.Ds.HasChanges())
                                    {
                                        result = Update(itemZona.CodigoRevision, itemZona.IdZona, ref pFechaUltimaSincronizacion,
                                                        ref pRequiereSincronizarzona, false, ref Porcdescargar, ref Mensajemultiple, false, true);
                                    }
                                }

                                // Changes left in these five tables are accepted on the device,
                                // since they are not sent. ConfirmarCambiosCliente accepts only
                                // the first two. An empty repository with a leftover changes file
                                // then has that file deleted, and an error in this step becomes
                                // the zone's MensajeServidor.
                                try
                                {
                                    if (GestorArchivos.ArchivoDatRevision.Ds.HasChanges())
                                    {
                                        DataSet dsFilas = GestorArchivos.ArchivoDatRevision.Ds.GetChanges();
                                        if (dsFilas != null)
                                        {
                                            foreach (DataTable dt in dsFilas.Tables)
                                            {
                                                if (dt.Rows.Count > 0)
                                                {
                                                    string TableName = dt.TableName;
                                                    if (TableName == "AtributoTipoRevision" ||
                                                        TableName == "EquipamientoRetirado" ||
                                                        TableName == "ZonaDetalleRevision" ||
                                                        TableName == "ZonaDetalleAnomalia" ||
                                                        TableName == "ResultadoRevisionAnomalia")
                                                    {
                                                        dt.AcceptChanges();
                                                        Consola.WriteLine("Quedaron cambios en la tabla no sincronizable " +
                                                                          dt.TableName + ".Se confirman sus cambios");
                                                    }
                                                }
                                            }
                                            if (!GestorArchivos.ArchivoDatRevision.Ds.HasChanges() && GestorArchivos.ExisteArchivoCambiosRevision())
                                            {
                                                GestorArchivos.EliminarArchivoCambiosRevision();
                                            }
                                        }
                                    }
                                }
                                catch (Exception ex2)
                                {
                                    Consola.WriteLine("Error al confirmar datos de filas no sincronizables pendientes: " + ex2.Message);
                                    itemZona.MensajeServidor = ex2.Message;
                                }

                                // With changes still pending, a progress between 0 and 100 becomes
                                // a user message: Porc 40 gives "Se han enviado un 40% ..." with
                                // the zone name. A changes file left with nothing pending is
                                // deleted.
                                if (GestorArchivos.ArchivoDatRevision.Ds.HasChanges() || GestorArchivos.ExisteArchivoCambiosRevision())
                                {
                                    if (itemZona.Porc > 0 && itemZona.Porc < 100)
                                    {
                                        itemZona.MensajeServidor = "Se han enviado un " + itemZona.Porc.ToString() + "% de los datos pendientes de la zona " +
                                                                   oZona.Descripcion + " al servidor. Vuelva a oprimir el icono para enviar los datos restantes";
                                    }
                                    else if (!GestorArchivos.ArchivoDatRevision.Ds.HasChanges() && GestorArchivos.ExisteArchivoCambiosRevision())
                                    {
                                        GestorArchivos.EliminarArchivoCambiosRevision();
                                    }
                                }
                                GestorArchivos.CloseZonaRevision(false);
                            }
                            else
                            {
                                itemZona.MensajeprivoLor = "No  se pudieron obtener los datos para sincronizar la zona";
                                itemZona.MensajeprivoLor = "";
                            }
                        }
                    }
                    // true only means the batch was exchanged. Each zone's MensajeServidor and
                    // Porc tell how that zone went.
                    _sincronizando = false;
                    return true;
                }
                else
                {
                    // No connection: the flag is cleared, the client is marked Desconectado, and
                    // false is returned.
                    _sincronizando = false;
                    SyncroServiceCliente.Desconectado = true;
                    foreach (DataSyncroZona itemZonaError in pListDatosZonas)
                    {
                        itemZonaError.MensajeprivoLor = "No se puedo conectar al servidor para sincronizar la revision";
                        itemZonaError.MensajeprivoLor = "";
                    }
                    return false;
                }

            }
            else
            {
                return false;
            }
        }
        catch (WebException e)
        {
            // A network failure clears the flag, marks the client Desconectado and gives false.
            _sincronizando = false;
            SyncroServiceCliente.Desconectado = true;
            foreach (DataSyncroZona itemZonaError in pListDatosZonas)
            {
                itemZonaError.MensajeprivoLor = "No se puedo conectar al servidor para sincronizar la revision";
                itemZonaError.MensajeprivoLor = "";
            }
            return false;
        }
        catch (Exception ex)
        {
            // Any other exception also ends in false with the flag cleared, instead of reaching
            // the caller.
            foreach (DataSyncroZona itemZonaError in pListDatosZonas)
            {
                itemZonaError.MensajeprivoLor = "No se pudo sincronizar la revision por el siguiente error: " + ex.Message;
                itemZonaError.MensajeprivoLor = "";
            }
            _sincronizando = false;
            return false;
        }
    }

    public static bool Update(string pCodigoRevision, int pIdObjZona, ref DateTimeOffset? pFechaUltimaSincronizacion, ref bool pRequiereSincronizarzona
                                                                                              , bool pSincroCompleta
                                            , ref double pPorc, ref string pMensaje, bool pReenviarDatos=false, bool pSegundoIntento= false)
    {
        // Sends the open zone repository to the server and applies the answer. It saves a changes
        // file if none exists, fills in missing credentials, builds the set to send (all data when
        // pReenviarDatos, otherwise GetPreCierre), lets ControlarDatosEnviados adjust it, and
        // calls SincronizarBinarioRevision. On OK or OK2 it trims the sent set to what the server
        // returned, merges the download, confirms on the device, reports progress in pPorc and
        // sends any leftovers once more.
        string strMensaje = "";
        string strMensajeprivoLor = "";
        double porcdescargar = 0;
        bool result = false;
        DataSet dsCambiosEnviados = null;
        try
        {
            // Returns false when busy, when Conectar fails, on a non-OK answer (text in pMensaje)
            // or on a network error.
            if (!_sincronizando)
            {
                lock (LOCKSincro)
                {
                    // Unlike the other Update overload, the busy flag is set only after the lock
                    // is held and the connection made.
                    if (SyncroServiceCliente.Conectar(false, 6000))
                    {
                        _sincronizando = true;
                        DataSet dsACachear = null;
                        // This is the zone DataSet object itself, not a copy. The catch block
                        // below confirms with it if the server had already answered.
                        dsCambiosEnviados = GestorArchivos.ArchivoDatRevision.Ds;


                        if (string.IsNullOrEmpty(strUser))
                        {
                            try
                            {
                                DataRow drLogin = GestorArchivos.GetCurrenLogin();
                                if (drLogin != null)
                                {
                                    int idTecnico = (int)drLogin["idTecnico"];
                                    _idObjTecnico = idTecnico;
                                    string usuario = (string)drLogin["usuario"];
                                    string pass = (string)drLogin["password"];
                                    strUser = usuario;
                                    strPass = pass;
                                    Consola.WriteLine("Se recuperaron los datos de acceso a repositorio principal");
                                }
                            }
                            catch (Exception ex)
                            { Consola.WriteLine("Error al obtener los datos de acceso tras perdida de credenciales"); }
                        }

                        // guardamos los cambios hechos pendientes
                        try
                        {
                            // Pending changes are written to a changes file before sending, but
                            // only when no such file exists yet. Errors in this step are ignored.
                            if (!GestorArchivos.ExisteArchivoCambiosRevision())
                            {
                                if (dsCambiosEnviados.HasChanges())
                                {
                                    GestorArchivos.GuardarArchivoCambiosRevision(0, true);
                                    if (GestorArchivos.ArchivoCambiosRevision.Ds == null)
                                    {
                                        GestorArchivos.ArchivoCambiosRevision.Ds = dsCambiosEnviados.GetChanges();
                                    }
                                }
                            }
                        }
                        catch (Exception ex)
                        { }


                        try
                        {
                            // When the login row did not give both values, the TecnicoGrupoTecnico
                            // row of IdObjTecnico (whose getter may itself load the id) supplies
                            // them. Null columns keep the current values, and errors are ignored.
                            if (strUser == "" || strPass == "")
                            {
                                Negocio.TecnicoGrupoTecnicoNE oTecGrupotecNE = new Negocio.TecnicoGrupoTecnicoNE();
                                DataTable dtTecGrupoTec = oTecGrupotecNE.GetDataTable();

                                if (dtTecGrupoTec != null)
                                {
                                    int idTecnico = IdObjTecnico;
                                    DataRow drTec = (from row in dtTecGrupoTec.AsEnumerable()
                                                     where row.Field<int>("IdObjTecnico").Equals(idTecnico)
                                                     select row).FirstOrDefault();
                                    if (drTec != null)
                                    {
                                        if (drTec["nombreusuario"] != DBNull.Value)
                                        {
                                            strUser = drTec.Field<string>("nombreusuario");
                                        }
                                        if (drTec["password"] != DBNull.Value)
                                        {
                                            strPass = drTec.Field<string>("password");
                                        }
                                    }
                                }
                            }
                        }
                        catch (Exception ex)
                        {
                        }
                        string strIDSincro = "";
                        DataSet dsAEnviar = null;
                        // pReenviarDatos sends everything held (GetAllData); the normal case sends
                        // GetPreCierre.
                        if (pReenviarDatos)
                        {
                            dsAEnviar = Data.DataService.GetAllData();
                        }
                        else
                        {
                            dsAEnviar = Data.DataService.GetPreCierre();
                        }
                        if (dsAEnviar != null)
                        {
                            int offset = 0;
                            int limite_reg_enviar = 0;
                            bool hayque_res_limite_revision = false;
                            bool refrescarrevision = false;

                            // dsAEnviar is passed by ref, so ControlarDatosEnviados can replace or
                            // cut down the set before it is sent.
                            SyncroServiceCliente.ControlarDatosEnviados(ref dsAEnviar, ref offset, ref limite_reg_enviar,
                                                                   ref hayque_res_limite_revision, ref refrescarrevision);
                        }
                        // dsACachear comes back filled through ref. Below it provides the
                        // SyncroParcial progress and goes to the merge and the confirmation.
                        DataSet dsCambiosDescargados = SyncroServiceCliente.SincronizarBinarioRevision(pCodigoRevision, pIdObjZona
                                                                                                        , ref pFechaUltimaSincronizacion, ref pRequiereSincronizarzona
                                                                                                        , ref strMensaje, ref strMensajeprivoLor
                                                                                                        , strUser, strPass, false, pSincroCompleta
                                                                                                        , ref dsACachear, ref strIDSincro, dsAEnviar);
                        // A trimmed OK or OK2 counts as success. Any other answer skips every
                        // local update.
                        if (strMensaje.Trim() == "OK" || strMensaje.Trim() == "OK2")
                        {

                            if (dsCambiosDescargados != null)
                            {
                                // Progress is known only when the sync id is in
                                // oDiccionarioEnvios: it then starts at 100, and a SyncroParcial
                                // row in dsACachear overrides it. With the id absent it stays 0,
                                // so neither the pending-file deletion nor the second attempt
                                // below happens.
                                if (SyncroServiceCliente.oDiccionarioEnvios.ContainsKey(strIDSincro))
                                {
                                    DataSet dsEnvios = SyncroServiceCliente.oDiccionarioEnvios[strIDSincro];
                                    ComporobarSincronizacionParcial(dsCambiosDescargados, ref dsEnvios);
                                    if (dsEnvios != null)
                                    {
                                        SyncroServiceCliente.oDiccionarioEnvios.Remove(strIDSincro);
                                        SyncroServiceCliente.oDiccionarioEnvios.Add(strIDSincro, dsEnvios);
                                    }
                                    porcdescargar = 100;
                                    if (dsACachear != null)
                                    {
                                        if (dsACachear.Tables.Contains("SyncroParcial"))
                                        {
                                            DataTable dtParcial = dsACachear.Tables["SyncroParcial"];
                                            if (dtParcial.Rows.Count > 0)
                                            {
                                                DataRow rw = dtParcial.Rows[0];
                                                porcdescargar = (double)rw["porc"];
                                            }
                                        }
                                    }


                                }
                                Datos.Global.SetClock(Negocio.Global.GetClock(), Negocio.Global.GetSuymmary(), Negocio.Global.GetTitle());

                                // dsACachear is passed along to the merge.
                                Data.DataService.AgregarCambiosAClienteUpdate(dsCambiosDescargados, pSincroCompleta, dsACachear);
                            }

                            if (SyncroServiceCliente.oDiccionarioEnvios.ContainsKey(strIDSincro))
                            {
                                DataSet dsEnvios = SyncroServiceCliente.oDiccionarioEnvios[strIDSincro];
                                // On success ConfirmarCambiosCliente commits the confirmed rows
                                // and clears _sincronizando, so the recursive call below passes
                                // the busy check. The lock is re-entrant for this thread.
                                result = ConfirmarCambiosCliente(strMensaje, dsEnvios, dsACachear);
                            }
                            else
                            {
                                result = ConfirmarCambiosCliente(strMensaje, null, null);
                            }
                            Negocio.Global.SetClock(Datos.Global.GetClock(), Datos.Global.GetSuymmary(), Datos.Global.GetTitle());


                            pPorc = porcdescargar;
                            // Example: porc 100 with data downloaded and a successful confirmation
                            // deletes the pending change files of this sync id.
                            if (pPorc == 100 && (dsCambiosDescargados != null))
                            {
                                if (result && GestorArchivos.ArchivoDatRevision.Ds != null)
                                {
                                    Consola.WriteLine("Completada sincronizacion ID:" + strIDSincro);
                                    GestorArchivos.EliminarArchivoCambiosRevisionPendientes(IdObjTecnico, strIDSincro, false);
                                }
                            }

                            // At most one extra round runs. After a full send with changes still
                            // in the repository, the method calls itself with pSegundoIntento
                            // true. That round reports its progress into a local, so pPorc keeps
                            // the first round's value while result takes the second round's.
                            if (pPorc == 100)
                            {
                                if (!pSegundoIntento)
                                {
                                    if (GestorArchivos.ArchivoDatRevision.Ds.HasChanges())
                                    {
                                        DataSet dsTest = GestorArchivos.ArchivoDatRevision.Ds.GetChanges();

                                        result = Update(pCodigoRevision, pIdObjZona, ref pFechaUltimaSincronizacion
                                                                       , ref pRequiereSincronizarzona, pSincroCompleta
                                                        , ref porcdescargar, ref pMensaje, false, true);
                                    }
                                }

                            }




                        }
                        else
                        {
                            // A non-OK answer is handed back in pMensaje, and result stays false.
                            pMensaje = strMensaje;
                        }
                    }
                    // Also reached when Conectar failed, in which case result is still false.
                    _sincronizando = false;
                    return result;
                }

            }
            else
            {
                return false;
            }
        }
        catch (WebException e)
        {
            Consola.WriteLine("ERROR NET:" + e.Message);
            _sincronizando = false;
            // Both network cases give false. Only the exact ReceiveFailure message avoids the
            // Desconectado mark.
            if (e.Message == "Error getting response stream (ReadDone1): ReceiveFailure")
            {
                return false;
            }
            SyncroServiceCliente.Desconectado = true;
            return false;
        }
        catch (Exception ex)
        {
            try
            {
                Consola.WriteLine("ERROR GENERAL:" + ex.Message);
                // If the server had answered, a confirmation with the whole zone set is tried
                // first. A non-OK answer makes that throw, the inner catch clears the flag, and
                // either way the original exception is rethrown.
                if (strMensaje != "")
                {
                    bool NoErrorSincro = ConfirmarCambiosCliente(strMensaje, dsCambiosEnviados);
                }
                _sincronizando = false;
                Consola.WriteLine("Error general en sincronizacion / deserializacion " + ex.Message);
                throw ex;
            }
            catch (Exception exc)
            {
                _sincronizando = false;
                throw ex;
            }
        }
    }
    private static bool ConfirmarCambiosCliente(string Mensaje, DataSet dsCambiosEnviados, DataSet pDsRetorno = null)
    {
        // Applies a server answer to the loaded zone repository. For OK or OK2 it commits the sent
        // rows with CommitResultados and accepts leftovers of AtributoTipoRevision and
        // EquipamientoRetirado. It then deletes the changes file and rewrites the data file if
        // nothing is left, or writes the remaining changes to the changes file. Any other message,
        // and any error while committing, is thrown. _sincronizando is cleared on the true return
        // and on every throw.
        try
        {
            if (Mensaje.Trim() == "OK" || Mensaje.Trim() == "OK2")
            {
                intEstadoSincronizacion = 1;
                dUltimaSincro = Negocio.DateTimeExtensions.ToDMY(DateTime.Now);
                try
                {
                    // When CommitResultados returns false nothing more is done, and true is still
                    // returned.
                    if (GestorArchivos.ArchivoDatRevision.CommitResultados(false,
                                                                               dsCambiosEnviados, pDsRetorno))
                    {
                        // Without a loaded repository only a log line is written.
                        if (GestorArchivos.ArchivoDatRevision.Ds != null)
                        {
                            intEstadoSincronizacion = 2;
                            GestorArchivos.ArchivoCambiosRevision.Ds = GestorArchivos.ArchivoDatRevision.Ds.GetChanges();
                            try
                            {
                                if (GestorArchivos.ArchivoDatRevision.Ds.HasChanges())
                                {
                                    DataSet dsFilas = GestorArchivos.ArchivoDatRevision.Ds.GetChanges();
                                    if (dsFilas != null)
                                    {
                                        foreach (DataTable dt in dsFilas.Tables)
                                        {
                                            if (dt.Rows.Count > 0)
                                            {
                                                string TableName = dt.TableName;
                                                if (TableName == "AtributoTipoRevision" ||
                                                    TableName == "EquipamientoRetirado")
                                                {
                                                    dt.AcceptChanges();
                                                    Consola.WriteLine("Quedaron cambios en la tabla no sincronizable " +
                                                                      dt.TableName + ".Se confirman sus cambios");
                                                }
                                            }
                                        }
                                    }
                                }
                            }
                            catch (Exception ex2)
                            {
                                Consola.WriteLine("Error al confirmar datos de filas no sincronizables pendientes: " + ex2.Message);
                            }

                            // Changes are read again after the AcceptChanges above, so the
                            // accepted tables no longer count as pending.
                            GestorArchivos.ArchivoCambiosRevision.Ds = GestorArchivos.ArchivoDatRevision.Ds.GetChanges();
                            if (GestorArchivos.ArchivoCambiosRevision.Ds == null)
                            {
                                GestorArchivos.EliminarArchivoCambiosRevision();
                                intEstadoSincronizacion = 3;
                                // A failed save of the data file returns false, with
                                // intEstadoSincronizacion left at 3.
                                if (!GestorArchivos.GuardarArchivoDatRevision(false, SyncroServiceCliente.dtCambiosEnviados, true))
                                {
                                    return false;
                                }
                            }
                            else
                            {
                                GestorArchivos.GuardarArchivoCambiosRevision(0, true);
                            }
                            intEstadoSincronizacion = 0;

                        }
                        else
                        {
                            Consola.WriteLine("Se intentado confirmar sin el repositorio cargado en memoria");
                        }
                    }
                }
                catch (Exception ex)
                {
                    // Errors from the commit steps are rethrown with a prefix saying the revision
                    // sync confirmation failed.
                    throw new Exception("Error en confirmar sincronizacion de revision:" + ex.Message);
                }
                _sincronizando = false;
                return true;
            }
            else
            {
                _sincronizando = false;
                Consola.WriteLine("Error en actualizacion web ConfirmarCambiosCliente:" + Mensaje);
                throw new Exception(Mensaje);
            }
        }
        catch (Exception ex)
        {
            _sincronizando = false;
            throw ex;
        }
    }
    /// <summary>
    /// Sincronización Parcial
    /// </summary>
    static void ComporobarSincronizacionParcial(DataSet dsCambiosRecibidos, ref DataSet dsCambiosEnviados)
    {
        try
        {
            // Keeps in the sent set only the rows the server sent back. For each table of
            // dsCambiosEnviados that also exists in dsCambiosRecibidos, a row whose IdCliente is
            // not a key of the received table is removed. Example: sent Equipamiento rows with
            // IdCliente -1, -2 and -3 and received rows -1 and -3 leave -1 and -3. Tables the
            // server did not return stay whole.
            List<DataRow> lstFilasParaLimpiar = new List<DataRow>();
            List<DataRow> lstFilasConfirmadas = new List<DataRow>();
            Dictionary<string, int> dictParcial = new Dictionary<string, int>();

            foreach(DataTable dtEnviado in dsCambiosEnviados.Tables)
            {
                foreach(DataRow dr in dtEnviado.Rows)
                {
                    // Deleted and detached rows are skipped, because reading a field of a deleted
                    // row throws. Such rows therefore always stay in the set.
                    if (dr.RowState != DataRowState.Deleted && dr.RowState != DataRowState.Detached)
                    {
                        object IdCliente = dr["IdCliente"];
                        if (dsCambiosRecibidos.Tables.Contains(dtEnviado.TableName))
                        {
                            DataTable dtrecibido = dsCambiosRecibidos.Tables[dtEnviado.TableName];
                            // Rows.Contains searches the primary key, so the received table needs
                            // one, and the sent IdCliente value is looked up as that key. Without
                            // a key it throws MissingPrimaryKeyException.
                            if (!dtrecibido.Rows.Contains(IdCliente ))
                            {
                                lstFilasParaLimpiar.Add(dr);
                            }
                            else
                            {
                                lstFilasConfirmadas.Add(dr);
                                dictParcial.Remove( dr.Table.TableName);
                                dictParcial.Add(dr.Table.TableName, 1);
                            }
                        }
                    }
                }
            }
            // Rows are removed only after the loop, since changing Rows while enumerating it would
            // throw.
            foreach (DataRow row in lstFilasParaLimpiar)
            {
                row.Table.Rows.Remove(row);
            }
        }
        catch (Exception ex)
        {
            throw ex ;
        }

    }

    
    /// <summary>
    /// Sends the ActividadTecnico rows through the general sync. With pending rows, the newest gets
    /// FechaActualTablet and they are sent; with none, an empty copy of the table carrying
    /// Negocio.GPSNE.dUltimaFila is sent. On success the table is rebuilt to hold only a copy of
    /// the newest row. On failure GPSNE.dUltimaFila and dUltimaFilaAntesSincro move to the last two
    /// rows.
    /// </summary>
    public static bool UpdateActividadTecnico()
    {
        try
        {
            // Without the ActividadTecnico table nothing is sent and false is returned.
            if (GestorArchivos.ArchivoDat.Ds.Tables.Contains("ActividadTecnico"))
            {
                // The revision busy flag is checked but never set by this method.
                if (!_sincronizando)
                {
                    lock (LOCKSincro)
                    {
                        DataProvider.ResstablecerConexion(true);
                        if (!SyncroServiceCliente.Desconectado)
                        {
                            string strMensaje = "";
                            string strMensajeprivoLor = "";
                            DataSet dsCambiosDescargados = null;
                            if (string.IsNullOrEmpty(strUser))
                            {
                                try
                                {
                                    DataRow drLogin = GestorArchivos.GetCurrenLogin();
                                    if (drLogin != null)
                                    {
                                        int idTecnico = (int)drLogin["idTecnico"];
                                        _idObjTecnico = idTecnico;
                                        string usuario = (string)drLogin["usuario"];
                                        string pass = (string)drLogin["password"];
                                        strUser = usuario;
                                        strPass = pass;
                                        Consola.WriteLine("Se recuperaron los datos de acceso a repositorio principal");
                                    }
                                }
                                catch (Exception ex)
                                { Consola.WriteLine("Error al obtener los datos de acceso tras perdida de credenciales"); }
                            }


                            // GetChanges returns a new table holding copies of the changed rows,
                            // and that table can join another DataSet. The original table belongs
                            // to the general DataSet and could not.
                            DataTable dtChanges = GestorArchivos.ArchivoDat.Ds.Tables["ActividadTecnico"].GetChanges();
                            DataSet ds = new DataSet();
                            if (dtChanges != null)
                            {
                                try
                                {
                                    if (dtChanges.Rows.Count > 0)
                                    {
                                        // The last changed row gets the current time. A failure,
                                        // such as a missing column, is ignored.
                                        dtChanges.Rows[dtChanges.Rows.Count - 1].SetField("FechaActualTablet", Negocio.DateTimeExtensions.ToDMY(DateTime.Now));
                                    }
                                }
                                catch (Exception exception)
                                {
                                }
                                ds.Tables.Add(dtChanges);
                            }
                            else
                            {
                                dtChanges = GestorArchivos.ArchivoDat.Ds.Tables["ActividadTecnico"];
                                // Clone copies the schema without rows, so the set sent holds just
                                // the imported dUltimaFila.
                                DataTable dtclon = dtChanges.Clone();
                                ds.Tables.Add(dtclon);
                                try
                                {
                                    if (dtclon.Rows.Count > 0)
                                    {
                                        dtclon.Rows[dtclon.Rows.Count - 1].SetField("FechaActualTablet", Negocio.DateTimeExtensions.ToDMY(DateTime.Now));
                                    }
                                }
                                catch (Exception exception)
                                {
                                }
                                dtclon.ImportRow(Negocio.GPSNE.dUltimaFila);
                            }
                            string strIDSincro = "";
                            DateTimeOffset? FechaUltimaSincronizacion = null;
                            // Sent with the first two flags false and the last one true, the same
                            // as UpdateGPS.
                            dsCambiosDescargados = SyncroServiceCliente.SincronizarBinarioGeneral(ref strMensaje, ref strMensajeprivoLor, strUser, strPass, false, false, 
                                                                                                  ref dsCambiosDescargados, ref strIDSincro, ref FechaUltimaSincronizacion, ds, false, true);
                            if (strMensaje.Trim() == "OK" || strMensaje.Trim() == "OK2")
                            {
                                if (dsCambiosDescargados != null)
                                {
                                    // Server data is merged into the general repository only after
                                    // an OK or OK2 answer.
                                    Data.DataService.AgregarCambiosAClienteUpdateGeneral(dsCambiosDescargados, false, null);
                                }

                                if (GestorArchivos.ArchivoDat.Ds.Tables.Contains("ActividadTecnico"))
                                {
                                    DataRow drNuevo = GestorArchivos.ArchivoDat.Ds.Tables["ActividadTecnico"]
                                    .Rows[GestorArchivos.ArchivoDat.Ds.Tables["ActividadTecnico"].Rows.Count - 1];
                                    // The previous last row is kept as dUltimaFilaAntesSincro
                                    // before the newest row of the table becomes dUltimaFila.
                                    Negocio.GPSNE.dUltimaFilaAntesSincro = Negocio.GPSNE.dUltimaFila;
                                    Negocio.GPSNE.dUltimaFila = drNuevo;
                                    DataTable dtNuev=GestorArchivos.ArchivoDat.Ds.Tables["ActividadTecnico"]
                                     .Clone();
                                    // The table is replaced by an empty clone that receives one
                                    // copy of the newest row, so older activity rows are no longer
                                    // held. The copy is saved while still Added and only then
                                    // accepted, so the next call's GetChanges sees only rows added
                                    // after this point.
                                    GestorArchivos.ArchivoDat.Ds.Tables.Remove("ActividadTecnico");
                                    GestorArchivos.ArchivoDat.Ds.Tables.Add(dtNuev);
                                    DataRow drclon = dtNuev.NewRow();
                                    drclon.ItemArray = Negocio.GPSNE.dUltimaFila.ItemArray.Clone() as object[];

                                    dtNuev.Rows.Add(drclon);
                                    Negocio.GPSNE.dUltimaFila = drclon;
                                    Negocio.Global.GuardarCambiosLocalesGeneralDirecto(false);
                                    dtNuev.AcceptChanges();
                                }
                                _sincronizando = false;
                                return true;
                            }
                            else
                            {
                                if (GestorArchivos.ArchivoDat.Ds.Tables.Contains("ActividadTecnico"))
                                {
                                    // Failure path: with rows present, dUltimaFila becomes the
                                    // last row and dUltimaFilaAntesSincro the one before it, or
                                    // the old dUltimaFila when there is only one row.
                                    if (GestorArchivos.ArchivoDat.Ds.Tables["ActividadTecnico"].Rows.Count > 0)
                                    {
                                        DataRow drNuevo = GestorArchivos.ArchivoDat.Ds.Tables["ActividadTecnico"]
                                        .Rows[GestorArchivos.ArchivoDat.Ds.Tables["ActividadTecnico"].Rows.Count - 1];
                                        if (GestorArchivos.ArchivoDat.Ds.Tables["ActividadTecnico"].Rows.Count > 1)
                                        {
                                            Negocio.GPSNE.dUltimaFilaAntesSincro = GestorArchivos.ArchivoDat.Ds.Tables["ActividadTecnico"].Rows[GestorArchivos.ArchivoDat.Ds.Tables["ActividadTecnico"].Rows.Count - 2];
                                        }
                                        else
                                        {
                                            Negocio.GPSNE.dUltimaFilaAntesSincro = Negocio.GPSNE.dUltimaFila;
                                        }
                                        Negocio.GPSNE.dUltimaFila = drNuevo;
                                    }
                                }

                                _sincronizando = false;
                            }
                        }
                        else
                        {
                            if (GestorArchivos.ArchivoDat.Ds.Tables.Contains("ActividadTecnico"))
                            {
                                if (GestorArchivos.ArchivoDat.Ds.Tables["ActividadTecnico"].Rows.Count > 0)
                                {
                                    DataRow drNuevo = GestorArchivos.ArchivoDat.Ds.Tables["ActividadTecnico"]
                                    .Rows[GestorArchivos.ArchivoDat.Ds.Tables["ActividadTecnico"].Rows.Count - 1];
                                    if (GestorArchivos.ArchivoDat.Ds.Tables["ActividadTecnico"].Rows.Count > 1)
                                    {
                                        Negocio.GPSNE.dUltimaFilaAntesSincro = GestorArchivos.ArchivoDat.Ds.Tables["ActividadTecnico"].Rows[GestorArchivos.ArchivoDat.Ds.Tables["ActividadTecnico"].Rows.Count - 2];
                                    }
                                    else
                                    {
                                        Negocio.GPSNE.dUltimaFilaAntesSincro = Negocio.GPSNE.dUltimaFila;
                                    }
                                    Negocio.GPSNE.dUltimaFila = drNuevo;
                                }
                            }

                            _sincronizando = false;
                            return false;
                        }
                    }
                }
                else
                {
                    return false;
                }
            }
            // Reached when the table is missing or after a non-OK answer.
            return false;

        }
        catch (WebException e)
        {
            // Updates the same pointers as the failure path. The exact ReceiveFailure message
            // returns true without marking the client Desconectado.
            _sincronizando = false;

            if (GestorArchivos.ArchivoDat.Ds.Tables.Contains("ActividadTecnico"))
            {
                if (GestorArchivos.ArchivoDat.Ds.Tables["ActividadTecnico"].Rows.Count > 0)
                {
                    DataRow drNuevo = GestorArchivos.ArchivoDat.Ds.Tables["ActividadTecnico"]
                    .Rows[GestorArchivos.ArchivoDat.Ds.Tables["ActividadTecnico"].Rows.Count - 1];
                    if (GestorArchivos.ArchivoDat.Ds.Tables["ActividadTecnico"].Rows.Count > 1)
                    {
                        Negocio.GPSNE.dUltimaFilaAntesSincro = GestorArchivos.ArchivoDat.Ds.Tables["ActividadTecnico"].Rows[GestorArchivos.ArchivoDat.Ds.Tables["ActividadTecnico"].Rows.Count - 2];
                    }
                    else
                    {
                        Negocio.GPSNE.dUltimaFilaAntesSincro = Negocio.GPSNE.dUltimaFila;
                    }
                    Negocio.GPSNE.dUltimaFila = drNuevo;
                }
            }
            if (e.Message== "Error getting response stream (ReadDone1): ReceiveFailure")
            {
                return true;
            }
            SyncroServiceCliente.Desconectado = true;
            return false;
        }
            catch (Exception ex)
        {

            // Any other exception updates the same pointers and returns false.
            if (GestorArchivos.ArchivoDat.Ds.Tables.Contains("ActividadTecnico"))
            {
                if (GestorArchivos.ArchivoDat.Ds.Tables["ActividadTecnico"].Rows.Count > 0)
                {
                    DataRow drNuevo = GestorArchivos.ArchivoDat.Ds.Tables["ActividadTecnico"]
                    .Rows[GestorArchivos.ArchivoDat.Ds.Tables["ActividadTecnico"].Rows.Count - 1];
                    if (GestorArchivos.ArchivoDat.Ds.Tables["ActividadTecnico"].Rows.Count > 1)
                    {
                        Negocio.GPSNE.dUltimaFilaAntesSincro = GestorArchivos.ArchivoDat.Ds.Tables["ActividadTecnico"].Rows[GestorArchivos.ArchivoDat.Ds.Tables["ActividadTecnico"].Rows.Count - 2];
                    }
                    else
                    {
                        Negocio.GPSNE.dUltimaFilaAntesSincro = Negocio.GPSNE.dUltimaFila;
                    }
                    Negocio.GPSNE.dUltimaFila = drNuevo;
                }
            }

            _sincronizando = false;
            return false;
        }
    }



    /// <summary>
    /// Sends the pending rows of the GPS table through the general sync and clears the table after
    /// an OK or OK2 answer. Nothing is sent while either busy flag is set or when the table does
    /// not exist.
    /// </summary>
    public static bool UpdateGPS()
    {
        try
        {
            if (GestorArchivos.ArchivoDat.Ds.Tables.Contains("GPS"))
            {
                if (!_sincronizando && !_sincronizando_general)
                {
                    lock (LOCKSincro)
                    {
                        DataProvider.ResstablecerConexion(true);
                        if (SyncroServiceCliente.Conectar(false, 6000))
                        {
                            // Only the general busy flag is held during the exchange, and both
                            // non-exception exits clear it.
                            _sincronizando_general = true;
                            if (string.IsNullOrEmpty(strUser))
                            {
                                try
                                {
                                    DataRow drLogin = GestorArchivos.GetCurrenLogin();
                                    if (drLogin != null)
                                    {
                                        int idTecnico = (int)drLogin["idTecnico"];
                                        _idObjTecnico = idTecnico;
                                        string usuario = (string)drLogin["usuario"];
                                        string pass = (string)drLogin["password"];
                                        strUser = usuario;
                                        strPass = pass;
                                        Consola.WriteLine("Se recuperaron los datos de acceso a repositorio principal");
                                    }
                                }
                                catch (Exception ex)
                                { Consola.WriteLine("Error al obtener los datos de acceso tras perdida de credenciales"); }
                            }

                            string strMensaje = "";
                            string strMensajeprivoLor = "";
                            DataSet dsCambiosDescargados = null;
                            DataTable dtChanges = GestorArchivos.ArchivoDat.Ds.Tables["GPS"].GetChanges();
                            DataSet ds = new DataSet();
                            // With no pending GPS rows, an empty DataSet is sent.
                            if (dtChanges != null)
                            {
                                ds.Tables.Add(dtChanges);
                            }

                            String strIDSincro = "";
                            DateTimeOffset? FechaUltimaSincronizacion = null;
                                dsCambiosDescargados = SyncroServiceCliente.SincronizarBinarioGeneral(ref strMensaje, ref strMensajeprivoLor, strUser, strPass, false, false, ref dsCambiosDescargados, ref strIDSincro,
                                                                                                ref FechaUltimaSincronizacion, ds, false, true);
                            if (strMensaje.Trim() == "OK" || strMensaje.Trim() == "OK2")
                            {
                                if (GestorArchivos.ArchivoDat.Ds.Tables.Contains("GPS"))
                                {
                                    // Rows.Clear removes the rows outright without marking them
                                    // deleted, so none of them is left to send next time.
                                    GestorArchivos.ArchivoDat.Ds.Tables["GPS"].Rows.Clear();
                                }
                                _sincronizando_general = false;
                                return true;
                            }
                            else
                            {
                                _sincronizando_general = false;
                            }
                        }
                        else
                        {
                            _sincronizando_general = false;
                            return false;
                        }
                    }
                }
                else
                {
                    return false;
                }
            }
            // Reached when there is no GPS table or after a non-OK answer.
            return false;

        }
        catch (WebException e)
        {
            _sincronizando_general = false;

            // The exact ReceiveFailure message counts as success. Other network failures mark the
            // client Desconectado.
            if (e.Message == "Error getting response stream (ReadDone1): ReceiveFailure")
            {
                return true;
            }
            SyncroServiceCliente.Desconectado = true;
            return false;
        }
        catch (Exception ex)
        {
            _sincronizando = false;
            return false;
        }

    }





    public static bool UpdateGeneral(bool pSincroCompleta, ref double pPorc, ref string pMensaje, ref string pMensajeprivoLor, DataSet pCambios = null)
    {
        // Uploads pCambios (a null pCambios sends nothing) with the general sync and merges what
        // comes back. After an OK or OK2 answer it trims the sent set to the rows the server
        // returned, sets pPorc and commits the general repository. If changes remain, it saves
        // them to the changes file and calls itself to send them. It returns false when busy,
        // unconnected or on a non-OK answer, with the text in pMensaje.
        bool result = true;
        double porcdescargar = 0;
        string mensaje = "";

        try
        {
            if (!_sincronizando_general)
            {
                lock (LOCKSincro)
                {
                    // The reconnect may mark the client Desconectado. The Conectar call that
                    // follows decides whether anything is sent.
                    DataProvider.ResstablecerConexion(true);
                    if (SyncroServiceCliente.Conectar(false, 6000))
                    {
                        // Set only after a successful connection, so an unconnected call leaves
                        // the flag clear.
                        _sincronizando_general = true;

                        if (string.IsNullOrEmpty(strUser))
                        {
                            try
                            {
                                DataRow drLogin = GestorArchivos.GetCurrenLogin();
                                if (drLogin != null)
                                {
                                    int idTecnico = (int)drLogin["idTecnico"];
                                    _idObjTecnico = idTecnico;
                                    string usuario = (string)drLogin["usuario"];
                                    string pass = (string)drLogin["password"];
                                    strUser = usuario;
                                    strPass = pass;
                                    Consola.WriteLine("Se recuperaron los datos de acceso a repositorio principal");
                                }
                                Negocio.Global.StopClock("Fin recuperar datos de acceso por perdida de los mismos", true);
                            }
                            catch (Exception ex)
                            { Consola.WriteLine("Error al obtener los datos de acceso tras perdida de credenciales"); }
                        }


                        string strIDSincro = "";
                        DataSet dsCambiosDescargados = null;
                        DateTimeOffset? FechaUltimaSincronizacion = null;
                        DataSet dsCambiosServidor = SyncroServiceCliente.SincronizarBinarioGeneral(ref mensaje, ref pMensajeprivoLor, strUser, strPass, false, pSincroCompleta,
                                                                                             ref dsCambiosDescargados, ref strIDSincro, ref FechaUltimaSincronizacion, pCambios, false, false);
                        if (dsCambiosServidor != null)
                        {
                            // Merged before the answer is checked, with dsCambiosDescargados
                            // passed along.
                            Data.DataService.AgregarCambiosAClienteUpdateGeneral(dsCambiosServidor, pSincroCompleta, dsCambiosDescargados);
                        }
                        if (mensaje.Trim() == "OK" || mensaje.Trim() == "OK2")
                        {
                            dUltimaSincro = Negocio.DateTimeExtensions.ToDMY(DateTime.Now);
                            DataSet dsACachear = null;
                            if (SyncroServiceCliente.oDiccionarioEnvios.ContainsKey(strIDSincro))
                            {
                                // dsACachear and dsEnvios are the same DataSet object, so rows
                                // removed by ComporobarSincronizacionParcial are also gone from
                                // the set later given to Commit.
                                dsACachear = SyncroServiceCliente.oDiccionarioEnvios[strIDSincro];
                                DataSet dsEnvios = SyncroServiceCliente.oDiccionarioEnvios[strIDSincro];
                                if (dsCambiosServidor != null)
                                {
                                    ComporobarSincronizacionParcial(dsCambiosServidor, ref dsEnvios);
                                }
                                if (dsEnvios != null)
                                {
                                    SyncroServiceCliente.oDiccionarioEnvios.Remove(strIDSincro);
                                    SyncroServiceCliente.oDiccionarioEnvios.Add(strIDSincro, dsEnvios);
                                }
                                // pPorc is shared by ref with the nested rounds and is written
                                // only while it is still 0. Example: a first round with porc 40
                                // sets pPorc to 40, and a nested round reporting 100 then leaves
                                // it at 40. Without a SyncroParcial row, the first round gives
                                // 100.
                                if (pPorc == 0)
                                {
                                    porcdescargar = 100;
                                }
                                if (dsCambiosDescargados != null)
                                {
                                    if (dsCambiosDescargados.Tables.Contains("SyncroParcial"))
                                    {
                                        DataTable dtParcial = dsCambiosDescargados.Tables["SyncroParcial"];
                                        if (dtParcial.Rows.Count > 0)
                                        {
                                            DataRow rw = dtParcial.Rows[0];
                                            porcdescargar = (double)rw["porc"];
                                        }
                                    }
                                }
                                if (pPorc == 0)
                                {
                                    pPorc = porcdescargar;
                                }
                            }

                            // Commit receives the sent set stored for this sync id (null when
                            // there is none). Only a successful commit leads to the steps below.
                            if (GestorArchivos.ArchivoDat.Commit(dsACachear))
                            {
                                Negocio.Global.StopClock("Fin GestorArchivos.ArchivoDat.Commit()", true);
                                GestorArchivos.ArchivoCambios.Ds = GestorArchivos.ArchivoDat.Ds.GetChanges();
                                try
                                {
                                    if (GestorArchivos.ArchivoCambios.Ds != null &&
                                        GestorArchivos.ArchivoCambios.Ds.Tables.Count > 0 &&
                                        GestorArchivos.ArchivoCambios.Ds.Tables.Contains("RevisionesPlanificadasTecnico"))
                                    {
                                        DataTable dtRevisiones = GestorArchivos.ArchivoCambios.Ds.Tables["RevisionesPlanificadasTecnico"];
                                        if (dtRevisiones.Rows.Count > 0)
                                        {
                                            // Pending rows of RevisionesPlanificadasTecnico are
                                            // accepted on the device and so are never sent from
                                            // here. The changes are then read again without them.
                                            GestorArchivos.ArchivoDat.Ds.Tables["RevisionesPlanificadasTecnico"].AcceptChanges();
                                            GestorArchivos.ArchivoCambios.Ds = GestorArchivos.ArchivoDat.Ds.GetChanges();
                                        }

                                    }
                                }
                                catch (Exception ex)
                                {
                                    Consola.WriteLine("Error al aceptar campos equipamiento general " + ex.Message);
                                }
                                // Nothing pending: the changes file is deleted and the data file
                                // written.
                                if (GestorArchivos.ArchivoCambios.Ds == null)
                                {
                                    GestorArchivos.EliminarArchivoCambios();

                                    Negocio.Global.StopClock("Fin GestorArchivos.EliminarArchivoCambios()", true);
                                    GestorArchivos.GuardarArchivoDat(false, true, false);
                                    Negocio.Global.StopClock("Fin GestorArchivos.GuardarArchivoDat()", true);
                                }
                                else
                                {
                                    // Something pending: it is saved to the changes file, a
                                    // partial round's pending files are deleted, and the method
                                    // calls itself with the remaining changes.
                                    GestorArchivos.GuardarArchivoCambiosGeneral(0, true);
                                    Negocio.Global.StopClock("Fin GestorArchivos.GuardarArchivoCambiosGeneral", true);
                                    if (pPorc > 0 && (dsCambiosServidor != null))
                                    {
                                        if (!pSincroCompleta)
                                        {
                                            GestorArchivos.EliminarArchivoCambiosPendientes(_idObjTecnico, strIDSincro, false);
                                            Negocio.Global.StopClock("Fin  GestorArchivos.EliminarArchivoCambiosPendientes()", true);
                                        }
                                    }
                                    // The busy flag is cleared first, because the nested call
                                    // would otherwise return false at once. Holding LOCKSincro
                                    // does not block that call, since the lock is re-entrant.
                                    _sincronizando_general = false;
                                    pCambios = GestorArchivos.ArchivoDat.Ds.GetChanges();
                                    result = UpdateGeneral(pSincroCompleta, ref pPorc, ref pMensaje, ref pMensajeprivoLor, pCambios);
                                    Negocio.Global.StopClock("Fin UpdateGeneral()", true);
                                }
                            }

                            if (pPorc > 0 && (dsCambiosServidor != null))
                            {
                                if (!pSincroCompleta)
                                {
                                    GestorArchivos.EliminarArchivoCambiosPendientes(_idObjTecnico, strIDSincro, false);
                                    Negocio.Global.StopClock("Fin GestorArchivos.EliminarArchivoCambiosPendientes()", true);
                                    Consola.WriteLine("Sincronizacion completada ID:" + strIDSincro);
                                }
                            }

                            // The nested round also writes pMensaje, but this assignment runs
                            // after it, so the caller sees the first round's answer.
                            pMensaje = mensaje;
                            return result;
                        }
                        else
                        {
                            Consola.WriteLine("Error en actualizacion web UpdateGeneral:" + mensaje);
                            pMensaje = mensaje;
                            return false;
                        }
                    }
                    else
                    {
                        pMensaje = "Se ha producido un corte en la conexion a internet al sincronizar. Por favor vuelva a intentarlo";
                        return false;
                    }
                }
            }
            else
            {
                return false;
            }
        }
        catch (WebException e)
        {
            pMensaje = mensaje;
            _sincronizando = false;
            _sincronizando_general = false;
            Consola.WriteLine("Error en update general:" + e.Message);

            // This message counts as success once some progress has been made.
            if (e.Message == "Object synchronization method was called from an unsynchronized block of code." && pPorc > 0)
            {
                return true;
            }
            if (e.Message == "Error getting response stream (ReadDone1): ReceiveFailure")
            {
                return true;
            }
            SyncroServiceCliente.Desconectado = true;
            return false;
        }
        catch (Exception ex)
        {
            if (ex.Message == "Object synchronization method was called from an unsynchronized block of code." && pPorc > 0)
            {
                return true;
            }
            pMensaje = ex.Message;
            Consola.WriteLine("Error en update general:" + ex.Message);
            _sincronizando = false;
            _sincronizando_general = false;
            return false;
        }
        finally
        {
            // Runs after the nested rounds too, so both flags are clear whenever any round
            // returns.
            _sincronizando = false;
            _sincronizando_general = false;

            Negocio.Global.StopClock("Fin UpdateGeneral()", true);
        }
    }
    #region EnviarSyncro
    /// <summary>
    /// Writes the general data file when there is no changes file and ArchivoBandera says changes
    /// are not yet saved, or when forzar is set. ArchivoBandera is marked saved before the write,
    /// and saving is allowed only around the write itself. Returns true whenever it does not throw.
    /// </summary>
    public static bool Commit(bool forzar = false)
    {
        try
        {
            if (!GestorArchivos.ExisteArchivoCambios())
            {
                if (!GestorArchivos.ArchivoBandera.CambiosGuardados || forzar)
                {
                    GestorArchivos.GuardarArchivoBandera(true);
                    if (GestorArchivos.ArchivoDat.Ds != null)
                    {
                        Data.DataService.PermitirGuardar = true;
                        GestorArchivos.GuardarArchivoDat(false, false);
                        Data.DataService.PermitirGuardar = false;
                    }
                }
            }
            return true;
        }
        catch (Exception ex)
        {
            throw ex;
        }
    }


    /// <summary>
    /// Starts SaveDataSourceChangesRevision on the thread pool and returns at once. The outcome
    /// stays in the GuardadoRevision instance, and errors in starting the task are ignored.
    /// </summary>
    public static void GuardarCliente(bool pSincroCompleta = false)
    {
        try
        {
            DataProvider.GuardadoRevision item = new DataProvider.GuardadoRevision();
            item.mensaje = "";
            item.ok = false;
            Task.Factory.StartNew(item.Ejecutar);
        }
        catch (Exception e)
        {
        }
    }
    /// <summary>
    /// Runs UpdateSincroSoloServidor on the thread pool and returns at once. Errors in starting the
    /// task are ignored.
    /// </summary>
    public static void GuardarServer(bool pSincroCompleta = false)
    {
        try
        {
            bool ok = false;
            Task.Factory.StartNew(new Action(() =>
            {
                ok = DataProvider.UpdateSincroSoloServidor(pSincroCompleta);

            }));
        }
        catch (Exception e)
        {
        }
    }
    #endregion

    /// <summary>
    /// Saves the open zone's changes first. Any exception gives false.
    /// </summary>
    public static bool UpdateSincronizar()
    {
        try
        {
            string mensaje = "";
            Data.DataService.SaveDataSourceChangesRevision(ref mensaje, 0);
            return UpdateSincronizar(false);
        }

        catch (Exception e)
        {
            return false;
        }
    }

    /// <summary>The older form: one progress figure and both messages come back as out values.</summary>
    public static bool UpdateSincroClienteServidor(string pCodigoRevision, int pIdObjZona, out DateTimeOffset? pFechaUltimaSincronizacion, out bool pRequiereSincronizarZona, object pSincroCompleta, out double pPorc, out string pMensaje, out string pMensajeprivoLor)
    {
        // The out values are assigned first because C# requires that before they can be passed on
        // by ref. The general progress goes to a local.
        pFechaUltimaSincronizacion = null; pRequiereSincronizarZona = false; pPorc = 0; pMensaje = ""; pMensajeprivoLor = "";
        double porcGeneral = 0;
        return UpdateSincroClienteServidor(pCodigoRevision, pIdObjZona, ref pFechaUltimaSincronizacion, ref pRequiereSincronizarZona, pSincroCompleta, ref pPorc, ref porcGeneral, ref pMensaje, ref pMensajeprivoLor);
    }
    /// <summary>
    /// Works in two steps. First, unless solo_revision is set, pending general changes other than
    /// GPS rows are sent with UpdateGeneral while connected; its result and errors are ignored.
    /// Then, when no revision sync is running, the zone is saved on the device and, if
    /// SincronizarAlSalirRevision is set, sent with Update, whose message is also kept in Mensaje.
    /// Returns false when busy or when the local save fails, true when saving without sending, and
    /// otherwise Update's result.
    /// </summary>
    public static bool UpdateSincroClienteServidor(string pCodigoRevision, int pIdObjZona, ref DateTimeOffset? pFechaUltimaSincronizacion, ref bool pRequiereSincronizarZona,
                                                    object pSincroCompleta, ref double pPorc, ref double pPorcGeneral, ref string pMensaje, ref string pMensajeprivoLor, bool solo_revision = false)
    {
        try
        {
            double porcdescargar = 0;
            double porcdescargargeneral = 0;
            string mensaje = "";
            pPorc = porcdescargar;
            if (!solo_revision)
            {
                try
                {
                    if (!Desconectado)
                    {
                        if (GestorArchivos.ArchivoDat.Ds.HasChanges())
                        {
                            DataSet ds = GestorArchivos.ArchivoDat.Ds.GetChanges();
                            Negocio.Global.StopClock("Fin obtener cambios de repositorio general", true);
                            // GPS rows are left out of this upload. UpdateGPS is the method here
                            // that sends that table.
                            if (ds.Tables.Contains("GPS"))
                            {
                                ds.Tables.Remove("GPS");
                            }
                            bool hayterminales = false;
                            // UpdateGeneral runs only if some table still has rows. For example,
                            // changes made only of GPS rows leave nothing after the removal.
                            foreach (DataTable dt in ds.Tables)
                            {
                                if (dt.Rows.Count > 0)
                                {
                                    hayterminales = true;
                                    break;
                                }
                            }
                            if (hayterminales)
                            {
                                UpdateGeneral(false, ref porcdescargargeneral, ref mensaje, ref pMensajeprivoLor, ds);
                                Negocio.Global.StopClock("Fin UpdateGeneral()", true);
                            }

                        }

                    }
                }
                catch (Exception ex)
                {
                }

            }
            if (!Sincronizando)
            {
                string mensaje2 = "";
                bool ok = Data.DataService.SaveDataSourceChangesRevision(ref mensaje2, 0);
                Negocio.Global.StopClock("Fin guardar cambios de revision (offline)", true);
                if (ok)
                {
                    if (SincronizarAlSalirRevision)
                    {
                        // Convert.ToBoolean turns null into false and parses "true" or "false"
                        // strings. Other strings throw FormatException.
                        bool result = Update(pCodigoRevision, pIdObjZona, ref pFechaUltimaSincronizacion
                                                                , ref pRequiereSincronizarZona, Convert.ToBoolean(pSincroCompleta)
                                                , ref porcdescargar, ref pMensaje);
                        Mensaje = pMensaje;

                        Negocio.Global.StopClock("Fin Update()", true);
                        pPorc = porcdescargar;
                        return result;
                    }
                    return true;
                }
                else
                {
                    return false;
                }

            }
            else
            {
                return false;
            }
        }
        catch (Exception ex)
        {
            // Exceptions clear both busy flags before they are rethrown.
            try
            {
                Sincronizando = false;
                SincronizandoGeneral = false;
            }
            catch (Exception exc)
            { }
            throw ex;
        }
        finally
        {
            // Saving is disallowed on every exit.
            Data.DataService.PermitirGuardar = false;
        }
    }
    /// <summary>
    /// Same steps as UpdateSincroClienteServidor, with three differences: pReenviarDatos goes to
    /// Update, Mensaje is not updated, and an exception's text is also put in pMensaje.
    /// </summary>
    public static bool UpdateSincroClienteServidor2(string pCodigoRevision, int pIdObjZona, ref DateTimeOffset? pFechaUltimaSincronizacion, ref bool pRequiereSincronizarzona,
                                                    object pSincroCompleta, ref double pPorc, ref double pPorcGeneral, ref string pMensaje, ref string pMensajeprivoLor, bool pReenviarDatos=false, bool solo_revision = false)
    {
        try
        {
            double porcdescargar = 0;
            double porcdescargargeneral = 0;
            string mensaje = "";
            pPorc = porcdescargar;
            if (!solo_revision)
            {
                try
                {
                    if (!Desconectado)
                    {
                        if (GestorArchivos.ArchivoDat.Ds.HasChanges())
                        {
                            DataSet ds = GestorArchivos.ArchivoDat.Ds.GetChanges();
                            if (ds.Tables.Contains("GPS"))
                            {
                                ds.Tables.Remove("GPS");
                            }

                            bool hayterminales = false;
                            foreach (DataTable dt in ds.Tables)
                            {
                                if (dt.Rows.Count > 0)
                                {
                                    hayterminales = true;
                                    break;
                                }
                            }
                            if (hayterminales)
                            {
                                UpdateGeneral(false, ref porcdescargargeneral, ref mensaje, ref pMensajeprivoLor, ds);
                            }

                        }

                    }
                }
                catch (Exception ex)
                {
                }

            }
            if (!Sincronizando)
            {
                string mensaje2 = "";
                bool ok = Data.DataService.SaveDataSourceChangesRevision(ref mensaje2, 0);
                Negocio.Global.StopClock("Fin guardar en disco cambios de zona de revision", true);
                if (ok)
                {
                    
                    if (SincronizarAlSalirRevision)
                    {
                        bool result = Update(pCodigoRevision, pIdObjZona, ref pFechaUltimaSincronizacion
                                                                , ref pRequiereSincronizarzona, Convert.ToBoolean(pSincroCompleta)
                                                , ref porcdescargar, ref pMensaje, pReenviarDatos);
                        pPorc = porcdescargar;
                        return result;
                    }
                    return true;
                }
                else
                {
                    return false;
                }

            }
            else
            {
                return false;
            }
        }
        catch (Exception ex)
        {
            pMensaje = ex.Message;
            try
            {
                Sincronizando = false;
                SincronizandoGeneral = false;
            }
            catch (Exception exc)
            { }
            throw ex;
        }
        finally
        {
            Data.DataService.PermitirGuardar = false;
            Negocio.Global.StopClock("Fin enviar al servidor cambios de repositorio general y de zona", true);
        }
    }


    /// <summary>
    /// Runs UpdateMultiple unless a revision sync is busy. An exception from it clears both flags
    /// and is rethrown, and saving is disallowed on every exit.
    /// </summary>
    public static bool UpdateSincroClienteServidorMultiple(ref List<DataSyncroZona> pListaDatosZonas, RevisionPlanificadaTecnico pRevision)
    {

        try
        {
            if (!Sincronizando)
            {
                bool result = UpdateMultiple(ref pListaDatosZonas, pRevision);

                Negocio.Global.StopClock("Fin UpdateMultiple  para Revision " + pRevision.Codigo, true);
                return result;

            }
            else
            {
                return false;
            }
        }
        catch (Exception ex)
        {
            try
            {
                Sincronizando = false;
                SincronizandoGeneral = false;
            }
            catch (Exception exc)
            { }
            throw ex;
        }
        finally
        {
            Data.DataService.PermitirGuardar = false;

        }
    }
    public static bool UpdateSincroSoloServidor(object pSincroCompleta)
    {
        try
        {
            double porcdescargar = 0;
            string mensaje = "";

            return false;
        }
        catch (Exception ex)
        {
            return false;
        }
    }

    #region Otros
    /// <summary>
    /// Hands out the in-memory changes set itself, not a copy, or null when none is loaded.
    /// </summary>
    public static DataSet ObtenerCambios()
    {
        try
        {
            if (GestorArchivos.ArchivoCambios.Ds != null)
            {
                return GestorArchivos.ArchivoCambios.Ds;
            }
            return null;
        }
        catch (Exception ex)
        {
            throw ex;
        }
    }

    /// <summary>
    /// Opens one zone repository through AbrirModoOffLine, between clock copies so the timing
    /// continues in the data layer.
    /// </summary>
    public static void Open(int pIdCentro, int pIdPeriodicidad, DateTime pFechaPrevista, int pIdZona, string pCodigoRevision, bool pCargardiccionariosEquipos = true)
    {
        try
        {
            Negocio.Global.StopClock("Inicia apertura de repositorio de zona", true);
            Datos.Global.SetClock(Negocio.Global.GetClock(), Negocio.Global.GetSuymmary(), Negocio.Global.GetTitle());
            Data.DataService.AbrirModoOffLine(pIdCentro, pIdPeriodicidad, pFechaPrevista, pIdZona, pCodigoRevision, pCargardiccionariosEquipos);
            Negocio.Global.SetClock(Datos.Global.GetClock(), Datos.Global.GetSuymmary(), Datos.Global.GetTitle());
            Negocio.Global.StopClock("Fin apertura de repositorio de zona", true);
        }
        catch (Exception ex)
        {
            throw ex;
        }
    }

    /// <summary>
    /// Opens the zone through AbrirModoOffLineParalell, without any clock handling.
    /// </summary>
    public static void OpenParalell(int pIdCentro, int pIdPeriodicidad, DateTime pFechaPrevista, int pIdZona, string pCodigoRevision)
    {
        try
        {
            Data.DataService.AbrirModoOffLineParalell(pIdCentro, pIdPeriodicidad, pFechaPrevista, pIdZona, pCodigoRevision);
        }
        catch (Exception ex)
        {
            throw ex;
        }
    }

    /// <summary>
    /// Returns false when the general repository is not loaded.
    /// </summary>
    public static bool ExistenCambiosGeneral()
    {
        try
        {
            if (GestorArchivos.ArchivoDat.Ds != null)
            {
                if (GestorArchivos.ArchivoDat.Ds.HasChanges())
                {
                    return true;
                }
                return false;
            }
            return false;
       
        }
        catch (Exception ex)
        {
            throw ex;
        }
    }

    /// <summary>
    /// Returns false when no zone repository is loaded.
    /// </summary>
    public static bool ExistenCambiosRevision()
    {
        try
        {
            if (GestorArchivos.ArchivoDatRevision.Ds != null)
            {
                if (GestorArchivos.ArchivoDatRevision.Ds.HasChanges())
                {
                    return true;
                }
                return false;
            }
            return false;
        }
        catch (Exception ex)
        {
            throw ex;
        }
    }


    /// <summary>
    /// Sends the general repository to the server once the zones it refers to have been sent.
    /// Revisions named by pending AccionCorrectiva, Recogida, Entrega, Taller and MovimientosStock
    /// rows are gathered with their zones, and each zone is sent through
    /// Negocio.Global.EnviarDatosRevision. The zones are then checked for results or equipment that
    /// still hold a negative IdObjeto. Only when nothing failed and nothing is pending are the
    /// general changes, merged with the pre-closures, sent with UpdateGeneral.
    /// </summary>
    public static bool GuardarGeneral(ref double pPorc, ref string pMensajeSincro, ref string pMensajeprivoLor)
    {
        try
        {

            string strMensaje = "";
            bool result = true;
            double porcdescargar = 0;
            pPorc = porcdescargar;
            string mensaje = "";
            List<RevisionPlanificadaTecnico> lstRevisionesaEnviar = new List<RevisionPlanificadaTecnico>();
            Dictionary<string, List<Zona>> dicZonas = new Dictionary<string, List<Zona>>();
            Dictionary<string, RevisionPlanificadaTecnico> dicRevision = new Dictionary<string, RevisionPlanificadaTecnico>();
            Negocio.ZonaDetalleRevisionNE oZonaDetallerevisionNE = new Negocio.ZonaDetalleRevisionNE();
            Negocio.RevisionPlanificadaTecnicoNE oRevisionNE = new Negocio.RevisionPlanificadaTecnicoNE();
            Negocio.ZonaNE oZonaNE = new Negocio.ZonaNE();



            // Saving stays allowed for the whole method. It is set back to false on the normal
            // exit, in the catch and in finally.
            Data.DataService.PermitirGuardar = true;
            //PERMITIR GUARDAR para envío a servidor
            if (!Desconectado)
            {
                if (GestorArchivos.ArchivoDat.Ds.HasChanges())
                {
                    // General changes are saved on the device before they are read for sending.
                    Negocio.Global.GuardarCambiosLocalesGeneralDirecto(false);

                    Negocio.Global.StopClock("Fin GuardarCambiosLocalesGeneralDirecto", true);
                    DataSet dsAEnviarGeneral = GestorArchivos.ArchivoDat.Ds.GetChanges();
                    Negocio.Global.StopClock("Fin  GestorArchivos.ArchivoDat.Ds.GetChanges()", true);
                    if (dsAEnviarGeneral != null)
                    {
                        if (dsAEnviarGeneral.Tables.Contains("AccionCorrectiva"))
                        {
                            DataTable dtAccioncorrectiva = dsAEnviarGeneral.Tables["AccionCorrectiva"];
                            // Each distinct revision code found in a row is added once, and only
                            // if GetByCodigo finds the revision.
                            foreach (DataRow dr in dtAccioncorrectiva.Rows)
                            {
                                if (dr["CodigoRevision"] != DBNull.Value)
                                {
                                    string pCodigoRevision = (string)dr["CodigoRevision"];
                                    if (pCodigoRevision != "")
                                    {
                                        RevisionPlanificadaTecnico oRevision = oRevisionNE.GetByCodigo(pCodigoRevision, true);
                                        if (oRevision != null)
                                        {
                                            if (!dicRevision.ContainsKey(pCodigoRevision))
                                            {
                                                dicRevision.Add(pCodigoRevision, oRevision);
                                                lstRevisionesaEnviar.Add(oRevision);
                                            }
                                        }
                                    }
                                }
                            }
                            // For each revision gathered so far, its zones come from the
                            // IdObjZona_Centro of its AccionCorrectiva rows. dicZonas2 stops a
                            // zone from being added twice for the same revision.
                            foreach (RevisionPlanificadaTecnico oRevision in lstRevisionesaEnviar)
                            {
                                List<Zona> lstZonas0AEnviar = new List<Zona>();
                                Dictionary<int, int> dicZonas2 = new Dictionary<int, int>();
                                foreach (DataRow dr in dtAccioncorrectiva.Rows)
                                {
                                    if (dr["CodigoRevision"] != DBNull.Value)
                                    {
                                        string pCodigoRevision = (string)dr["CodigoRevision"];
                                        if (pCodigoRevision != "" && pCodigoRevision == oRevision.Codigo)
                                        { //ese correctivo pertenece a esta revision
                                            if (dr["IdObjZona_Centro"] != DBNull.Value)
                                            {
                                                int idZonaEncontrada = dr.Field<int>("IdObjZona_Centro");
                                                Entidades.Zona oZonaencontrada = oZonaNE.GetByID(idZonaEncontrada.ToString());
                                                // When the code already has a list, that stored list
                                                // is used, so new zones are added to it.
                                                if (dicZonas.ContainsKey(pCodigoRevision))
                                                {
                                                    lstZonas0AEnviar = dicZonas[pCodigoRevision];
                                                }
                                                else
                                                {
                                                    dicZonas.Add(pCodigoRevision, lstZonas0AEnviar);
                                                }
                                                if (!dicZonas2.ContainsKey(oZonaencontrada.IdObjeto))
                                                {
                                                    lstZonas0AEnviar.Add(oZonaencontrada);
                                                    dicZonas2.Add(oZonaencontrada.IdObjeto, 1);

                                                }

                                            }
                                        }
                                    }
                                }
                            }
                            Negocio.Global.StopClock("Fin  Buscar Zonas de Revisiones Vinculadas a Correctivos Pendientes de Enviar al Servidor", true);
                        }
                        // Recogida rows carry no zone id. Instead every zone of the revision's
                        // centre that has a ZonaDetalleRevision row with EsZona=1 for this code,
                        // date and centre is taken. The loop also covers revisions gathered from
                        // earlier tables, but only rows with the matching code add zones.
                        if (dsAEnviarGeneral.Tables.Contains("Recogida"))
                        {
                            DataTable dtRecogida = dsAEnviarGeneral.Tables["Recogida"];
                            foreach (DataRow dr in dtRecogida.Rows)
                            {
                                if (dr["CodigoRevision"] != DBNull.Value)
                                {
                                    string pCodigoRevision = (string)dr["CodigoRevision"];
                                    if (pCodigoRevision != "")
                                    {
                                        RevisionPlanificadaTecnico oRevision = oRevisionNE.GetByCodigo(pCodigoRevision, true);
                                        if (oRevision != null)
                                        {
                                            if (!dicRevision.ContainsKey(pCodigoRevision))
                                            {
                                                dicRevision.Add(pCodigoRevision, oRevision);
                                                lstRevisionesaEnviar.Add(oRevision);
                                            }
                                        }
                                    }
                                }
                            }
                            foreach (RevisionPlanificadaTecnico oRevision in lstRevisionesaEnviar)
                            {
                                List<Zona> lstZonas0AEnviar = new List<Zona>();
                                Dictionary<int, int> dicZonas2 = new Dictionary<int, int>();
                                foreach (DataRow dr in dtRecogida.Rows)
                                {
                                    if (dr["CodigoRevision"] != DBNull.Value)
                                    {
                                        string pCodigoRevision = (string)dr["CodigoRevision"];
                                        if (pCodigoRevision != "" && pCodigoRevision == oRevision.Codigo)
                                        {
                                            List<Zona> zonasevisitar = new List<Zona>();
                                            List<Zona> zonas = oZonaNE.GetAll("IdObjCentro=" + oRevision.IdObjCentro.ToString()
                                                                            , "descripcion ASC", 0);
                                            foreach (Zona item in zonas)
                                            {
                                                int cuenta = 0;
                                                // The date is formatted with ToShortDateString2 of
                                                // the UTC value, unlike the ToShortDateString3 of
                                                // the local value used in DescargarRevisionesVacias.
                                                cuenta = oZonaDetallerevisionNE.GetCount("CodigoRevision='" +
                                                    oRevision.Codigo + "' AND EsZona=1 AND FechaPrevista='" +
                                                    DateTimeExtensions.ToShortDateString2(oRevision.FechaPrevista.ToUniversalTime()) + "' AND IdObjCentro=" + oRevision.IdObjCentro.ToString()
                                                    + " AND IdObjZona=" + item.IdObjeto.ToString());
                                                if (cuenta > 0)
                                                {
                                                    zonasevisitar.Add(item);
                                                }
                                            }
                                            foreach (Zona item in zonasevisitar)
                                            {
                                                if (!dicZonas2.ContainsKey(item.IdObjeto))
                                                {
                                                    lstZonas0AEnviar.Add(item);
                                                    dicZonas2.Add(item.IdObjeto, 1);
                                                }
                                            }
                                            if (dicZonas.ContainsKey(pCodigoRevision))
                                            {
                                                // Zones are added without duplicates by IdObjeto.
                                                // Example: a stored [Z1, Z2] and a new [Z2, Z3] give
                                                // [Z1, Z2, Z3], and the local list then points at
                                                // the stored one.
                                                dicZonas[pCodigoRevision].AddRange(lstZonas0AEnviar.Where(z => !dicZonas[pCodigoRevision].Any(e => e.IdObjeto == z.IdObjeto)).ToList());
                                                lstZonas0AEnviar = dicZonas[pCodigoRevision];
                                            }
                                            else
                                            {
                                                dicZonas.Add(pCodigoRevision, lstZonas0AEnviar);
                                            }

                                        }
                                    }
                                }
                            }
                            Negocio.Global.StopClock("Fin  Buscar Zonas de Revisiones Vinculadas a Recogidas Pendientes de Enviar al Servidor", true);
                        }


                        // Entrega rows are handled exactly like Recogida rows.
                        if (dsAEnviarGeneral.Tables.Contains("Entrega"))
                        {
                            DataTable dtEntrega = dsAEnviarGeneral.Tables["Entrega"];
                            foreach (DataRow dr in dtEntrega.Rows)
                            {
                                if (dr["CodigoRevision"] != DBNull.Value)
                                {
                                    string pCodigoRevision = (string)dr["CodigoRevision"];
                                    if (pCodigoRevision != "")
                                    {
                                        RevisionPlanificadaTecnico oRevision = oRevisionNE.GetByCodigo(pCodigoRevision, true);
                                        if (oRevision != null)
                                        {
                                            if (!dicRevision.ContainsKey(pCodigoRevision))
                                            {
                                                dicRevision.Add(pCodigoRevision, oRevision);
                                                lstRevisionesaEnviar.Add(oRevision);
                                            }
                                        }
                                    }
                                }
                            }
                            foreach (RevisionPlanificadaTecnico oRevision in lstRevisionesaEnviar)
                            {
                                List<Zona> lstZonas0AEnviar = new List<Zona>();
                                Dictionary<int, int> dicZonas2 = new Dictionary<int, int>();
                                foreach (DataRow dr in dtEntrega.Rows)
                                {
                                    if (dr["CodigoRevision"] != DBNull.Value)
                                    {
                                        string pCodigoRevision = (string)dr["CodigoRevision"];
                                        if (pCodigoRevision != "" && pCodigoRevision == oRevision.Codigo)
                                        {
                                            List<Zona> zonasevisitar = new List<Zona>();
                                            List<Zona> zonas = oZonaNE.GetAll("IdObjCentro=" + oRevision.IdObjCentro.ToString()
                                                                            , "descripcion ASC", 0);
                                            foreach (Zona item in zonas)
                                            {
                                                int cuenta = 0;
                                                cuenta = oZonaDetallerevisionNE.GetCount("CodigoRevision='" +
                                                    oRevision.Codigo + "' AND EsZona=1 AND FechaPrevista='" +
                                                    DateTimeExtensions.ToShortDateString2(oRevision.FechaPrevista.ToUniversalTime()) + "' AND IdObjCentro=" + oRevision.IdObjCentro.ToString()
                                                    + " AND IdObjZona=" + item.IdObjeto.ToString());
                                                if (cuenta > 0)
                                                {
                                                    zonasevisitar.Add(item);
                                                }
                                            }
                                            foreach (Zona item in zonasevisitar)
                                            {
                                                if (!dicZonas2.ContainsKey(item.IdObjeto))
                                                {
                                                    lstZonas0AEnviar.Add(item);
                                                    dicZonas2.Add(item.IdObjeto, 1);
                                                }
                                            }
                                            if (dicZonas.ContainsKey(pCodigoRevision))
                                            {
                                                dicZonas[pCodigoRevision].AddRange(lstZonas0AEnviar.Where(z => !dicZonas[pCodigoRevision].Any(e => e.IdObjeto == z.IdObjeto)).ToList());
                                                lstZonas0AEnviar = dicZonas[pCodigoRevision];
                                            }
                                            else
                                            {
                                                dicZonas.Add(pCodigoRevision, lstZonas0AEnviar);
                                            }

                                        }
                                    }
                                }
                            }
                            Negocio.Global.StopClock("Fin  Buscar Zonas de Revisiones Vinculadas a Entregas Pendientes de Enviar al Servidor", true);
                        }
                        // Taller rows are handled like Recogida rows, with an empty table checked
                        // for first.
                        if (dsAEnviarGeneral.Tables.Contains("Taller"))
                        {
                            DataTable dtTaller = dsAEnviarGeneral.Tables["Taller"];
                            if (dsAEnviarGeneral.Tables["Taller"].Rows.Count > 0)
                            {
                                foreach (DataRow dr in dtTaller.Rows)
                                {
                                    if (dr["CodigoRevision"] != DBNull.Value)
                                    {
                                        string pCodigoRevision = (string)dr["CodigoRevision"];
                                        if (pCodigoRevision != "")
                                        {
                                            RevisionPlanificadaTecnico oRevision = oRevisionNE.GetByCodigo(pCodigoRevision, true);
                                            if (oRevision != null)
                                            {
                                                if (!dicRevision.ContainsKey(pCodigoRevision))
                                                {
                                                    dicRevision.Add(pCodigoRevision, oRevision);
                                                    lstRevisionesaEnviar.Add(oRevision);
                                                }
                                            }
                                        }
                                    }
                                }
                                foreach (RevisionPlanificadaTecnico oRevision in lstRevisionesaEnviar)
                                {
                                    List<Zona> lstZonas0AEnviar = new List<Zona>();
                                    Dictionary<int, int> dicZonas2 = new Dictionary<int, int>();
                                    foreach (DataRow dr in dtTaller.Rows)
                                    {
                                        if (dr["CodigoRevision"] != DBNull.Value)
                                        {
                                            string pCodigoRevision = (string)dr["CodigoRevision"];
                                            if (pCodigoRevision != "" && pCodigoRevision == oRevision.Codigo)
                                            {
                                                List<Zona> zonasevisitar = new List<Zona>();
                                                List<Zona> zonas = oZonaNE.GetAll("IdObjCentro=" + oRevision.IdObjCentro.ToString()
                                                                                , "descripcion ASC", 0);
                                                foreach (Zona item in zonas)
                                                {
                                                    int cuenta = 0;
                                                    cuenta = oZonaDetallerevisionNE.GetCount("CodigoRevision='" +
                                                        oRevision.Codigo + "' AND EsZona=1 AND FechaPrevista='" +
                                                        DateTimeExtensions.ToShortDateString2(oRevision.FechaPrevista.ToUniversalTime()) + "' AND IdObjCentro=" + oRevision.IdObjCentro.ToString()
                                                        + " AND IdObjZona=" + item.IdObjeto.ToString());
                                                    if (cuenta > 0)
                                                    {
                                                        zonasevisitar.Add(item);
                                                    }
                                                }
                                                foreach (Zona item in zonasevisitar)
                                                {
                                                    if (!dicZonas2.ContainsKey(item.IdObjeto))
                                                    {
                                                        lstZonas0AEnviar.Add(item);
                                                        dicZonas2.Add(item.IdObjeto, 1);
                                                    }
                                                }
                                                if (dicZonas.ContainsKey(pCodigoRevision))
                                                {
                                                    dicZonas[pCodigoRevision].AddRange(lstZonas0AEnviar.Where(z => !dicZonas[pCodigoRevision].Any(e => e.IdObjeto == z.IdObjeto)).ToList());
                                                    lstZonas0AEnviar = dicZonas[pCodigoRevision];
                                                }
                                                else
                                                {
                                                    dicZonas.Add(pCodigoRevision, lstZonas0AEnviar);
                                                }

                                            }
                                        }
                                    }
                                }
                            }
                            Negocio.Global.StopClock("Fin  Buscar Zonas de Revisiones Vinculadas a Taller Pendientes de Enviar al Servidor", true);
                        }
                        // Stock movements name the revision in CodigoDocumento. A document code
                        // that is not a revision code is skipped, because GetByCodigo finds
                        // nothing for it.
                        if (dsAEnviarGeneral.Tables.Contains("MovimientosStock"))
                        {
                            DataTable dtstock = dsAEnviarGeneral.Tables["MovimientosStock"];
                            foreach (DataRow dr in dtstock.Rows)
                            {
                                if (dr["CodigoDocumento"] != DBNull.Value)
                                {
                                    string pCodigoRevision = (string)dr["CodigoDocumento"];
                                    if (pCodigoRevision != "")
                                    {
                                        RevisionPlanificadaTecnico oRevision = oRevisionNE.GetByCodigo(pCodigoRevision, true);
                                        if (oRevision != null)
                                        {
                                            if (!dicRevision.ContainsKey(pCodigoRevision))
                                            {
                                                dicRevision.Add(pCodigoRevision, oRevision);
                                                lstRevisionesaEnviar.Add(oRevision);
                                            }
                                        }
                                    }
                                }
                            }
                            foreach (RevisionPlanificadaTecnico oRevision in lstRevisionesaEnviar)
                            {
                                List<Zona> lstZonas0AEnviar = new List<Zona>();
                                Dictionary<int, int> dicZonas2 = new Dictionary<int, int>();
                                foreach (DataRow dr in dtstock.Rows)
                                {
                                    if (dr["CodigoDocumento"] != DBNull.Value)
                                    {
                                        string pCodigoRevision = (string)dr["CodigoDocumento"];
                                        if (pCodigoRevision != "" && pCodigoRevision == oRevision.Codigo)
                                        {
                                            List<Zona> zonasevisitar = new List<Zona>();
                                            List<Zona> zonas = oZonaNE.GetAll("IdObjCentro=" + oRevision.IdObjCentro.ToString()
                                                                            , "descripcion ASC", 0);
                                            foreach (Zona item in zonas)
                                            {
                                                int cuenta = 0;
                                                cuenta = oZonaDetallerevisionNE.GetCount("CodigoRevision='" +
                                                    oRevision.Codigo + "' AND EsZona=1 AND FechaPrevista='" +
                                                    DateTimeExtensions.ToShortDateString2(oRevision.FechaPrevista.ToUniversalTime()) + "' AND IdObjCentro=" + oRevision.IdObjCentro.ToString()
                                                    + " AND IdObjZona=" + item.IdObjeto.ToString());
                                                if (cuenta > 0)
                                                {
                                                    zonasevisitar.Add(item);
                                                }
                                            }
                                            foreach (Zona item in zonasevisitar)
                                            {
                                                if (!dicZonas2.ContainsKey(item.IdObjeto))
                                                {
                                                    lstZonas0AEnviar.Add(item);
                                                    dicZonas2.Add(item.IdObjeto, 1);
                                                }
                                            }
                                            if (dicZonas.ContainsKey(pCodigoRevision))
                                            {
                                                dicZonas[pCodigoRevision].AddRange(lstZonas0AEnviar.Where(z => !dicZonas[pCodigoRevision].Any(e => e.IdObjeto == z.IdObjeto)).ToList());
                                                lstZonas0AEnviar = dicZonas[pCodigoRevision];
                                            }
                                            else
                                            {
                                                dicZonas.Add(pCodigoRevision, lstZonas0AEnviar);
                                            }

                                        }
                                    }
                                }
                            }
                            Negocio.Global.StopClock("Fin  Buscar Zonas de Revisiones Vinculadas a Stock Pendientes de Enviar al Servidor", true);
                        }
                        bool NoErrorSincro = true;
                        // Every gathered zone is sent even after one fails. Each failure adds its
                        // text to mensaje and clears NoErrorSincro.
                        if (lstRevisionesaEnviar.Count > 0)
                        {
                            double porcdescargar2 = 0;
                            string strMensaje2 = "";
                            string strMensajeprivoLor2 = "";
                            foreach (RevisionPlanificadaTecnico oRevision in lstRevisionesaEnviar)
                            {
                                if (dicZonas.ContainsKey(oRevision.Codigo))
                                {
                                    List<Zona> lstzonas = dicZonas[oRevision.Codigo];
                                    foreach (Zona item in lstzonas)
                                    {
                                        bool resultEnvio = Negocio.Global.EnviarDatosRevision(oRevision, ref strMensaje2, ref strMensajeprivoLor2, ref porcdescargar2, item);
                                        Negocio.Global.StopClock("Fin  EnviarDatosRevision de Zona: " + item.Descripcion + " De Revision:" + oRevision.Codigo, true);
                                        if (!resultEnvio)
                                        {
                                            if (strMensaje2 != "")
                                            {
                                                mensaje = mensaje + " " + strMensaje2;
                                            }
                                            NoErrorSincro = false;
                                        }
                                    }
                                }
                            }
                            strMensaje = mensaje;
                        }
                        // Closes the zone left open by the sends before each zone is reloaded for
                        // the check below.
                        GestorArchivos.CloseZonaRevision(true);
                        bool hayrevisionestocks = false;
                        Negocio.ResultadoRevisionNE oResultadoRevisionNE = new Negocio.ResultadoRevisionNE();
                        Negocio.EquipamientoNE oEquipNE = new Negocio.EquipamientoNE();

                        #region Verificar que no existan datos en revisiones pendientes de enviar en zonas que pueden o han sido actualizadas por el proceso de guardado general

                        // A negative IdObjeto in the results or equipment of any gathered zone
                        // means, as the log line says, that linked revision changes are still
                        // pending. break leaves only the zone loop, but a single hit already
                        // blocks the general send. Errors in this check are only logged.
                        try
                        {
                            foreach (RevisionPlanificadaTecnico oRevision in lstRevisionesaEnviar)
                            {
                                if (dicZonas.ContainsKey(oRevision.Codigo))
                                {
                                    List<Zona> lstzonas = dicZonas[oRevision.Codigo];
                                    foreach (Zona item in lstzonas)
                                    {
                                        // The load result is not tested; the check relies on
                                        // ArchivoDatRevision.Ds being set.
                                        Negocio.Global.CargarDataSetRevision(oRevision, item);
                                        if (GestorArchivos.ArchivoDatRevision.Ds != null)
                                        {
                                            DataTable dtResultados = oResultadoRevisionNE.GetDataTable();
                                            DataTable dtEquip = oEquipNE.GetDataTable();
                                            if (dtResultados != null && dtEquip != null)
                                            {
                                                bool hayrevisionpendienteresultados =
                                                    (from x in dtResultados.AsEnumerable()
                                                        where x.RowState != DataRowState.Deleted
                                                        where x.RowState != DataRowState.Detached
                                                        where x.Field<int>("IdObjeto") < 0
                                                        select x).Any();
                                                bool hayrevisionpendientedeequipamiento =
                                                    (from x in dtEquip.AsEnumerable()
                                                        where x.RowState != DataRowState.Deleted
                                                        where x.RowState != DataRowState.Detached
                                                        where x.Field<int>("IdObjeto") < 0
                                                        select x).Any();
                                                if (hayrevisionpendienteresultados || hayrevisionpendientedeequipamiento)
                                                {
                                                    hayrevisionestocks = true;
                                                    Consola.WriteLine("Hay cambios de preventivos vinculados pendientes de enviar");
                                                    break;
                                                }
                                            }
                                        }
                                    }
                                }
                            }
                            Negocio.Global.StopClock("Fin Verificacion de DAtos pendientes en Zonas de Revision", true);
                        }
                        catch (Exception ex)
                        {
                            Consola.WriteLine("Error en validacion de datos de ids en revision: " + ex.Message);
                        }
                        #endregion

                        GestorArchivos.CloseZonaRevision(true);
                        // The general send requires no error text, no failed zone and no pending
                        // negative ids.
                        if (mensaje == "" && NoErrorSincro != false && !hayrevisionestocks)
                        {
                            Negocio.Global.GuardarCambiosLocalesGeneralDirecto(false);
                            Negocio.Global.StopClock("Fin GuardarCambiosLocalesGeneralDirecto", true);
                            dsAEnviarGeneral = GestorArchivos.ArchivoDat.Ds.GetChanges();
                            // The pre-closures are merged into the general changes, or sent alone
                            // when there are none. An exception from Merge is ignored and sending
                            // goes on.
                            DataSet dsPrecierre = Data.DataService.GetPreCierreGeneral();
                            if (dsAEnviarGeneral != null)
                            {
                                if (dsPrecierre != null)
                                {
                                    try
                                    {
                                        dsAEnviarGeneral.EnforceConstraints = true;
                                        dsPrecierre.EnforceConstraints = true;
                                        dsAEnviarGeneral.Merge(dsPrecierre);
                                    }
                                    catch (Exception ex)
                                    {
                                    }
                                }
                            }
                            else if (dsPrecierre != null)
                            {
                                dsAEnviarGeneral = dsPrecierre;
                            }
                            Negocio.Global.StopClock("Fin Precierres Pendientes de Enviar", true);
                            bool enviarautomatico = false;
                            if (dsAEnviarGeneral != null)
                            {
                                // Tables not meant for the server are stripped from the set, by
                                // ref, before it is sent.
                                enviarautomatico = SyncroServiceCliente.QuitarTablasNoSincronizables(ref dsAEnviarGeneral);
                                Negocio.Global.StopClock("Fin QuitarTablasNoSincronizables", true);
                            }

                            result = UpdateGeneral(false, ref porcdescargar, ref strMensaje, ref pMensajeprivoLor, dsAEnviarGeneral);
                            if (result)
                            {
                                Negocio.Global.StopClock("Fin UpdateGeneral (Enviar datos al servidor)", true);
                                pPorc = porcdescargar;
                                // A send that reported no progress but answered OK counts as
                                // complete (100).
                                if (pPorc == 0 && strMensaje == "OK")
                                {
                                    pPorc = 100;
                                }
                            }
                            else
                            {
                                pMensajeSincro = strMensaje;
                            }
                        }
                        else
                        {
                            if (mensaje != "")
                            {
                                // Any message that mentions conectarse is replaced by a single
                                // retry text for the user.
                                if (mensaje.IndexOf("conectarse") != -1)
                                {
                                    mensaje = "Hubo un problema para conectarse al servidor al enviar los datos. Por favor intente nuevamente";
                                }
                                pMensajeSincro = mensaje;
                            }
                            pPorc = 0;
                            result = false;
                        }
                    }

                }
                else
                {
                    // No general changes: only the pre-closures are sent. With none at all,
                    // progress is 100.
                    DataSet dsPrecierre = Data.DataService.GetPreCierreGeneral();
                    Negocio.Global.StopClock("Fin GetPreCierreGeneral", true);
                    bool enviarautomatico = false;
                    if (dsPrecierre != null)
                    {
                        enviarautomatico = SyncroServiceCliente.QuitarTablasNoSincronizables(ref dsPrecierre);
                        Negocio.Global.StopClock("Fin QuitarTablasNoSincronizables", true);
                    }
                    if (dsPrecierre != null)
                    {
                        result = UpdateGeneral(false, ref porcdescargar, ref strMensaje, ref pMensajeprivoLor, dsPrecierre);
                        Negocio.Global.StopClock("Fin UpdateGeneral (Enviar datos al servidor)", true);
                        if (result)
                        {
                            pPorc = porcdescargar;
                            if (pPorc == 0 && strMensaje == "OK")
                            {
                                pPorc = 100;
                            }
                        }
                        else
                        {
                            pMensajeSincro = strMensaje;

                        }
                    }
                    else
                    {
                        pPorc = 100;
                    }
                }
                SincronizandoGeneral = false;
            }
            else
            {
                // No connection: nothing is sent, pPorc is 0, and the message asks the user to try
                // again.
                pMensajeSincro = "No se ha podido enviar los datos al servidor, intente nuevamente";
                pPorc = 0;
            }
            Negocio.Global.StopClock("Fin enviar al servidor los datos generales y confirmar en local (GuardarGeneral)", true);
            Data.DataService.PermitirGuardar = false;
            return result;
        }
        catch (Exception ex)
        {
            Data.DataService.PermitirGuardar = false;
            SincronizandoGeneral = false;
            throw ex;
        }
        finally
        {
            // The zone repository is closed on every exit, and saving is disallowed.
            GestorArchivos.CloseZonaRevision(true);
            Data.DataService.PermitirGuardar = false;
        }

    }
  
    #endregion

    #region Propiedades
    public static string CurrentToken
    {
        get { return _currenttoken; }
        set { _currenttoken = value; }
    }
    #endregion

    /// <summary>
    /// Abre el repositorio de zona de revision si no está cargado
    /// </summary>
    /// <param name="oRevisionPlan"></param>
    /// <param name="pIdZona"></param>
    public static void VerificarDataSourceRevision(Entidades.RevisionPlanificadaTecnico oRevisionPlan, int pIdZona)
    {
        try
        {
            // Does nothing while any zone repository is loaded, whichever zone it holds, or when
            // the revision is null or the zone is 0. Otherwise a cached set is used, or else the
            // zone is opened from disk. All errors are ignored.
            if (GestorArchivos.ArchivoDatRevision.Ds == null)
            {
                if (oRevisionPlan != null && pIdZona != 0)
                {
                    string strId = GestorArchivos.GenerateIDArchivoRevision(oRevisionPlan.IdObjCentro, oRevisionPlan.IdObjPeriodicidad,
                                                                         oRevisionPlan.FechaPrevista.ToUniversalTime().ToShortDateString2()
                                                                      , pIdZona, oRevisionPlan.Codigo, true);
                    if (GestorArchivos.dicArchivosRevision.ContainsKey(strId))
                    {
                        GestorArchivos.ArchivoDatRevision.Ds = GestorArchivos.dicArchivosRevision[strId];
                    }
                    else
                    {
                        Open(oRevisionPlan.IdObjCentro, oRevisionPlan.IdObjPeriodicidad,
                                                                     oRevisionPlan.FechaPrevista, pIdZona, oRevisionPlan.Codigo, true);
                    }
                }
            }
        }
        catch (Exception ex)
        {
        }
    }

    public static void VerificarDataSourcePrincipal()
    {
        try
        {
            // Opens the general repository only when none is loaded. Its result and any error are
            // ignored.
            if (GestorArchivos.ArchivoDat.Ds == null)
            {
                Data.DataService.AbrirModoOffLineGeneral();
            }
        }
        catch (Exception ex)
        {
        }
    }


    /// <summary>A request to the server made from a screen (InformaPost); the activity is not used by it.</summary>
    public DataProvider(Android.App.Activity pActivity) { }

    /// <summary>How the last InformaPost went.</summary>
    public ResultadoSincronizar EstadoSincronizar { get; set; }
    /// <summary>The data the server answered to the last InformaPost.</summary>
    public DataSet Respuesta { get; set; }

    /// <summary>
    /// Asks the server for its method pMetodo with pDatos (clave:valor pairs joined by &amp;), as this
    /// user. False when the server has no such method. The two flags change nothing in that.
    /// </summary>
    public bool InformaPost(string pMetodo, string pDatos, bool pOpcion1, bool pOpcion2)
    {
        // GetMethod finds a public method by exact name, and throws AmbiguousMatchException when
        // several overloads share that name.
        System.Reflection.MethodInfo oMetodo = typeof(Negocio.WebReference.Service).GetMethod(pMetodo);
        if (oMetodo == null)
            return false;
        // The server method must take exactly these four parameters: user, password, data and a
        // string the server fills in. Reflection writes ref and out values back into oArgs, which
        // is how the answer is read from oArgs[3].
        object[] oArgs = { GetUser(), GetPass(), pDatos, "" };
        try
        {
            // ??= creates and stores the service proxy when none exists yet, and later calls reuse
            // it.
            Respuesta = (DataSet)oMetodo.Invoke(SyncroServiceCliente.WebService ??= new Negocio.WebReference.Service(), oArgs);
            // Success needs a DataSet back and the fourth argument equal to exactly OK. OK2 or
            // padding counts as an error: a DataSet with "OK2" gives SolicitudConError.
            EstadoSincronizar = Respuesta != null && (string)oArgs[3] == "OK" ? ResultadoSincronizar.SincronizacionCorrecta : ResultadoSincronizar.SolicitudConError;
        }
        catch (System.Reflection.TargetInvocationException ex) when (ex.InnerException is WebException)
        {
            // Only a network failure inside the server method is caught. Other invocation errors,
            // such as a wrong argument count, reach the caller. true is returned whenever the
            // method exists.
            EstadoSincronizar = ResultadoSincronizar.ConexionEstable;
        }
        return true;
    }

    /// <summary>
    /// Holds the result of a background save. Ejecutar passes the mensaje field by ref, so the
    /// message and the ok outcome remain on the instance after the task ends.
    /// </summary>
    sealed class GuardadoRevision
    {
        public bool ok;
        public string mensaje;
        public void Ejecutar()
        {
            // Saves the open zone on the device, with the text written into the mensaje field.
            ok = Data.DataService.SaveDataSourceChangesRevision(ref mensaje, 0);
        }
    }


}

/// <summary>How a request of InformaPost went: answered, not connected (ConexionEstable), or answered with an error.</summary>
public enum ResultadoSincronizar { SincronizacionCorrecta, ConexionEstable, SolicitudConError }
