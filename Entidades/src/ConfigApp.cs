/*
 * Holds one application configuration record: switches stored as bytes, planner defaults, a
 * time-registration type for each kind of work, client-signature requirements before closing each
 * kind of work, and the UrlprivoLorApi, ClientKeyprivoLorApi and ApiKeyprivoLorApi strings. A new
 * instance starts from the field initializers, and values are then assigned through the
 * properties. GetMappedProp turns a field name into the matching property name regardless of case
 * or underscores, and DisplayName returns property names as given. None of the setters validate
 * their values.
 */
using System;
using Datos;
namespace Entidades;

/// <summary>
/// Resumen de descripción de ConfigApp
/// </summary>
public class ConfigApp : Base<ConfigApp>, IGetMappedProp, IDisplayName
{
    /// <summary>
    /// The field initializers below, such as the 7 and -4 day offsets and the 8 and 60 planner
    /// values, run before Base&lt;ConfigApp&gt;'s constructor. Both constructors therefore start
    /// from the same defaults.
    /// </summary>
    public ConfigApp()
        : base()
    {
    }

    /// <summary>
    /// Stores the given text as AtributoBuscar and leaves every other default in place; a null
    /// argument is stored as null.
    /// </summary>
    public ConfigApp(string atributo_buscar)
        : base() 
    {
        _atributobuscar = atributo_buscar;
    }
    private int _idObjeto;
    /// <summary>
    /// Set only by the one-argument constructor or the AtributoBuscar setter, and null until then.
    /// </summary>
    private string _atributobuscar;
    /// <summary>
    /// These byte fields hold switches, but nothing here limits them to 0 and 1, so any value from
    /// 0 to 255 is kept. Fields without an initializer start at 0.
    /// </summary>
    private byte _usardashboard;
    /// <summary>
    /// Has no initializer, so it reads as null on a new instance, unlike the three privoLorApi
    /// strings below.
    /// </summary>
    private string _hashtestor;
    private int _logo;
    private byte _mostrarrevisionescerradas;
    private byte _syncroprivolor;
    private byte _tieneportalweb;

    /// <summary>
    /// These requirement switches start at 1, unlike the other byte fields, which start at 0. An
    /// instance whose setters are never called reports them as 1.
    /// </summary>
    private byte _seguimiento_automatico = 1;
    private byte _requiere_planificar_correctivos = 1;
    private byte _requiere_planificar_instalaciones = 1;
    /// <summary>
    /// Plain int day offsets defaulting to 7 and -4; negative values are allowed and stored as
    /// given.
    /// </summary>
    private int _diferenciadiasentregaautoplan = 7;
    private int _diferenciadiastallerautoplan = -4;
    /// <summary>
    /// Also default to 1, like the three switches above, so planning of taller work, recogidas and
    /// entregas starts switched on.
    /// </summary>
    private byte _requiereplanificartrabajostaller = 1;
    private byte _requiereplanificarrecogidas = 1;
    private byte _requiereplanificarentregas = 1;
    private byte _tieneTaller;
    /// <summary>
    /// No initializer, so it is null until set.
    /// </summary>
    private string _NombreEquipamiento;
    /// <summary>
    /// Defaults to 8 and is stored as an int with no range check.
    /// </summary>
    private int _horaInicioPlanificador = 8;
    /// <summary>
    /// Defaults to 60 and is a double, so fractional minutes such as 7.5 are kept as they are.
    /// </summary>
    private double _MinutosDefectoPlanificador = 60;
    private byte _requierePlanificacionTrabajoTecnico;
    /// <summary>
    /// These three strings start as "" rather than null, so reading them on a new instance does not
    /// give null unless a caller sets null.
    /// </summary>
    private string _UrlprivoLorApi = "";
    private string _ClientKeyprivoLorApi = "";
    private string _ApiKeyprivoLorApi = "";
    private byte _ControlaRiesgosCliente;
    /// <summary>
    /// Defaults to 1 and has no lower bound here, so 0 or a negative value is stored as given.
    /// </summary>
    private int _saltoMinutosImputacion = 1;
    private byte _permiteGenerarAlbaranCompraApp;

    /// <summary>
    /// One int per kind of work: revisión, correctivo, instalación, recogida, entrega and aviso.
    /// All start at 0, and their meaning is left to the code that reads them.
    /// </summary>
    private int _tipoRegistroTiempoTrabajoRevision;
    private int _tipoRegistroTiempoTrabajoCorrectivo;
    private int _tipoRegistroTiempoTrabajoInstalacion;
    private int _tipoRegistroTiempoTrabajoRecogida;
    private int _tipoRegistroTiempoTrabajoEntrega;
    private int _tipoRegistroTiempoTrabajoAviso;

    private byte _arrastrarValoresAnterioresTextoFechaRevision;
    
    /// <summary>
    /// One signature switch per kind of work, mirroring the six time-registration types above; all
    /// start at 0.
    /// </summary>
    private byte _firmaObligatoriaClientePreCierreRevision;
    private byte _firmaObligatoriaClientePreCierreAccionCorrectiva;
    private byte _firmaObligatoriaClientePreCierreInstalacion;
    private byte _firmaObligatoriaClientePreCierreAviso;
    private byte _firmaObligatoriaClientePreCierreRecogida;
    private byte _firmaObligatoriaClientePreCierreEntrega;
    /// <summary>
    /// Starts at 0. Its mapping case sits before the signature cases in GetMappedProp, which makes
    /// no difference because every case label is distinct.
    /// </summary>
    private byte _verificacionpresencial;

    public int IdObjeto
    {
        get { return _idObjeto; }
        set { _idObjeto = value; }

    }

    /// <summary>
    /// Returns the value passed to the one-argument constructor until the setter overwrites it.
    /// </summary>
    public string AtributoBuscar
    {
        get { return _atributobuscar; }
        set { _atributobuscar = value; }

    }

    public string HashTestor
    {
        get { return _hashtestor; }
        set { _hashtestor = value; }

    }

    public int Logo
    {
        get { return _logo; }
        set { _logo = value; }

    }

    public byte UsarDashBoard
    {
        get { return _usardashboard; }
        set { _usardashboard = value; }

    }

    public byte MostrarRevisionesCerradas
    {
        get { return _mostrarrevisionescerradas; }
        set { _mostrarrevisionescerradas = value; }

    }

    public byte SyncroprivoLor
    {
        get { return _syncroprivolor; }
        set { _syncroprivolor = value; }

    }

    /// <summary>
    /// Property names here mix casing, as in tienePortalWeb and diferenciaDiasEntregaAutoPlan.
    /// GetMappedProp returns these exact spellings, so renaming a property means updating its case
    /// string as well.
    /// </summary>
    public byte tienePortalWeb
    {
        get { return _tieneportalweb; }
        set { _tieneportalweb = value; }
    }

    public byte SeguimientoAutomatico
    {
        get { return _seguimiento_automatico; }
        set { _seguimiento_automatico = value; }
    }

    public byte RequierePlanificarCorrectivos
    {
        get { return _requiere_planificar_correctivos; }
        set { _requiere_planificar_correctivos = value; }
    }
    public byte RequierePlanificarInstalaciones
    {
        get { return _requiere_planificar_instalaciones; }
        set { _requiere_planificar_instalaciones = value; }
    }

    /// <summary>
    /// Returns 7 on a new instance; the setter accepts any int.
    /// </summary>
    public int diferenciaDiasEntregaAutoPlan
    {
        get { return _diferenciadiasentregaautoplan; }
        set { _diferenciadiasentregaautoplan = value; }
    }

    /// <summary>
    /// Returns -4 on a new instance, and a negative result is kept as is.
    /// </summary>
    public int diferenciaDiasTallerAutoPlan
    {
        get { return _diferenciadiastallerautoplan; }
        set { _diferenciadiastallerautoplan = value; }
    }

    public byte requierePlanificarTrabajosTaller
    {
        get { return _requiereplanificartrabajostaller; }
        set { _requiereplanificartrabajostaller = value; }
    }

    public byte requierePlanificarRecogidas
    {
        get { return _requiereplanificarrecogidas; }
        set { _requiereplanificarrecogidas = value; }
    }

    public byte requierePlanificarEntregas
    {
        get { return _requiereplanificarentregas; }
        set { _requiereplanificarentregas = value; }
    }

    /// <summary>The name the company gives its equipment in messages.</summary>
    public string NombreEquipamiento
    {
        get { return _NombreEquipamiento; }
        set { _NombreEquipamiento = value; }
    }

    public byte tieneTaller
    {
        get { return _tieneTaller; }
        set { _tieneTaller = value; }
    }

    public int horaInicioPlanificador
    {
        get { return _horaInicioPlanificador; }
        set { _horaInicioPlanificador = value; }
    }

    /// <summary>
    /// Exposed as a double to match its field, so callers get 60.0 by default.
    /// </summary>
    public double MinutosDefectoPlanificador
    {
        get { return _MinutosDefectoPlanificador; }
        set { _MinutosDefectoPlanificador = value; }
    }

    public byte RequierePlanificacionTrabajoTecnico
    {
        get { return _requierePlanificacionTrabajoTecnico; }
        set { _requierePlanificacionTrabajoTecnico = value; }
    }

    /// <summary>
    /// The URL and key texts are returned exactly as stored, with no trimming or checks.
    /// </summary>
    public string UrlprivoLorApi
    {
        get { return _UrlprivoLorApi; }
        set { _UrlprivoLorApi = value; }
    }

    public string ClientKeyprivoLorApi
    {
        get { return _ClientKeyprivoLorApi; }
        set { _ClientKeyprivoLorApi = value; }
    }

    public string ApiKeyprivoLorApi
    {
        get { return _ApiKeyprivoLorApi; }
        set { _ApiKeyprivoLorApi = value; }
    }

    public byte ControlaRiesgosCliente
    {
        get { return _ControlaRiesgosCliente; }
        set { _ControlaRiesgosCliente = value; }
    }

    public int SaltoMinutosImputacion
    {
        get { return _saltoMinutosImputacion; }
        set { _saltoMinutosImputacion = value; }
    }

    public byte PermiteGenerarAlbaranCompraApp
    {
        get { return _permiteGenerarAlbaranCompraApp; }
        set { _permiteGenerarAlbaranCompraApp = value; }
    }

    /// <summary>
    /// Each of these six getters returns the stored int as is; a new instance gives 0 for all of
    /// them.
    /// </summary>
    public int tipoRegistroTiempoTrabajoRevision
    {
        get { return _tipoRegistroTiempoTrabajoRevision; }
        set { _tipoRegistroTiempoTrabajoRevision = value; }
    }

    public int tipoRegistroTiempoTrabajoCorrectivo
    {
        get { return _tipoRegistroTiempoTrabajoCorrectivo; }
        set { _tipoRegistroTiempoTrabajoCorrectivo = value; }
    }

    public int tipoRegistroTiempoTrabajoInstalacion
    {
        get { return _tipoRegistroTiempoTrabajoInstalacion; }
        set { _tipoRegistroTiempoTrabajoInstalacion = value; }
    }

    public int tipoRegistroTiempoTrabajoRecogida
    {
        get { return _tipoRegistroTiempoTrabajoRecogida; }
        set { _tipoRegistroTiempoTrabajoRecogida = value; }
    }

    public int tipoRegistroTiempoTrabajoEntrega
    {
        get { return _tipoRegistroTiempoTrabajoEntrega; }
        set { _tipoRegistroTiempoTrabajoEntrega = value; }
    }

    public int tipoRegistroTiempoTrabajoAviso
    {
        get { return _tipoRegistroTiempoTrabajoAviso; }
        set { _tipoRegistroTiempoTrabajoAviso = value; }
    }

    public byte arrastrarValoresAnterioresTextoFechaRevision
    {
        get { return _arrastrarValoresAnterioresTextoFechaRevision; }
        set { _arrastrarValoresAnterioresTextoFechaRevision = value; }
    }

    /// <summary>
    /// Each signature getter returns its stored byte with no conversion; all read 0 until set.
    /// </summary>
    public byte FirmaObligatoriaClientePreCierreRevision
    {
        get { return _firmaObligatoriaClientePreCierreRevision; }
        set { _firmaObligatoriaClientePreCierreRevision = value; }
    }

    public byte FirmaObligatoriaClientePreCierreAccionCorrectiva
    {
        get { return _firmaObligatoriaClientePreCierreAccionCorrectiva; }
        set { _firmaObligatoriaClientePreCierreAccionCorrectiva = value; }
    }

    public byte FirmaObligatoriaClientePreCierreInstalacion
    {
        get { return _firmaObligatoriaClientePreCierreInstalacion; }
        set { _firmaObligatoriaClientePreCierreInstalacion = value; }
    }

    public byte FirmaObligatoriaClientePreCierreAviso
    {
        get { return _firmaObligatoriaClientePreCierreAviso; }
        set { _firmaObligatoriaClientePreCierreAviso = value; }
    }

    public byte FirmaObligatoriaClientePreCierreRecogida
    {
        get { return _firmaObligatoriaClientePreCierreRecogida; }
        set { _firmaObligatoriaClientePreCierreRecogida = value; }
    }

    public byte FirmaObligatoriaClientePreCierreEntrega
    {
        get { return _firmaObligatoriaClientePreCierreEntrega; }
        set { _firmaObligatoriaClientePreCierreEntrega = value; }
    }

    public byte VerificacionPresencial
    {
        get { return _verificacionpresencial; }
        set { _verificacionpresencial = value; }
    }

    /// <summary>The app's system variables as JSON, and the report, capture, lock, debug and path-tracking flags (0/1).</summary>
    private string _jsonvariables;
    /// <summary>
    /// These compact properties each pair with the private field declared just above them.
    /// </summary>
    public string JsonVariables { get { return _jsonvariables; } set { _jsonvariables = value; } }
    private byte _enviarreporttelrator;
    public byte EnviarReportTelrator { get { return _enviarreporttelrator; } set { _enviarreporttelrator = value; } }
    private byte _enviarcapturasbeta;
    public byte EnviarCapturasBeta { get { return _enviarcapturasbeta; } set { _enviarcapturasbeta = value; } }
    private byte _accesominimolock;
    public byte AccesoMinimoLock { get { return _accesominimolock; } set { _accesominimolock = value; } }
    private byte _peticiontelratordebug;
    public byte PeticionTelratorDebug { get { return _peticiontelratordebug; } set { _peticiontelratordebug = value; } }
    private byte _seguimientopathubicacion;
    public byte SeguimientoPathUbicacion { get { return _seguimientopathubicacion; } set { _seguimientopathubicacion = value; } }
    /// <summary>1 when a material's size (its content type) is asked for when it is added.</summary>
    public byte PedirTamanoMaterial { get; set; }

    #region IGetMappedProp Members

    /// <summary>
    /// This is an explicit interface implementation, so it can be called only through an
    /// IGetMappedProp reference, not directly on a ConfigApp variable.
    /// </summary>
    string IGetMappedProp.GetMappedProp(string pFieldName)
    {
        string strRetorno = "";
        // Trims, removes underscores and lower-cases, so "Seguimiento_Automatico" and
        // "seguimientoautomatico" both reach the same case and return "SeguimientoAutomatico".
        switch (pFieldName.Trim().Replace("_", "").ToLower())
        {
            // Each case returns a property name in its exact casing. A name with no case, or one
            // that is empty after trimming, falls through and returns "".
            case "idobjeto":
                strRetorno = "IdObjeto";
                break;

            case "atributobuscar":
                strRetorno = "AtributoBuscar";
                break;

            case "usardashboard":
                strRetorno = "UsarDashBoard";
                break;

            case "logo":
                strRetorno = "Logo";
                break;

            case "hashtestor":
                strRetorno = "HashTestor";
                break;

            case "mostrarrevisionescerradas":
                strRetorno = "MostrarRevisionesCerradas";
                break;

            case "syncroprivolor":
                strRetorno = "SyncroprivoLor";
                break;

            case "tieneportalweb":
                strRetorno = "tienePortalWeb";
                break;

            case "seguimientoautomatico":
                strRetorno = "SeguimientoAutomatico";
                break;

            case "requiereplanificarcorrectivos":
                strRetorno = "RequierePlanificarCorrectivos";
                break;

            case "requiereplanificarinstalaciones":
                strRetorno = "RequierePlanificarInstalaciones";
                break;

            case "diferenciadiasentregaautoplan":
                strRetorno = "diferenciaDiasEntregaAutoPlan";
                break;

            case "diferenciadiastallerautoplan":
                strRetorno = "diferenciaDiasTallerAutoPlan";
                break;

            case "requiereplanificartrabajostaller":
                strRetorno = "requierePlanificarTrabajosTaller";
                break;

            case "requiereplanificarrecogidas":
                strRetorno = "requierePlanificarRecogidas";
                break;

            case "requiereplanificarentregas":
                strRetorno = "requierePlanificarEntregas";
                break;

            case "nombreequipamiento":
                strRetorno = "NombreEquipamiento";
                break;
            case "tienetaller":
                strRetorno = "tieneTaller";
                break;

            case "horainicioplanificador":
                strRetorno = "horaInicioPlanificador";
                break;

            case "minutosdefectoplanificador":
                strRetorno = "MinutosDefectoPlanificador";
                break;

            case "requiereplanificaciontrabajotecnico":
                strRetorno = "RequierePlanificacionTrabajoTecnico";
                break;

            case "urlprivolorapi":
                strRetorno = "UrlprivoLorApi";
                break;

            case "clientkeyprivolorapi":
                strRetorno = "ClientKeyprivoLorApi";
                break;

            case "apikeyprivolorapi":
                strRetorno = "ApiKeyprivoLorApi";
                break;

            case "controlariesgoscliente":
                strRetorno = "ControlaRiesgosCliente";
                break;

            case "saltominutosimputacion":
                strRetorno = "SaltoMinutosImputacion";
                break;

            case "permitegeneraralbarancompraapp":
                strRetorno = "PermiteGenerarAlbaranCompraApp";
                break;

            case "tiporegistrotiempotrabajorevision":
                strRetorno = "tipoRegistroTiempoTrabajoRevision";
                break;

            case "tiporegistrotiempotrabajocorrectivo":
                strRetorno = "tipoRegistroTiempoTrabajoCorrectivo";
                break;

            case "tiporegistrotiempotrabajoinstalacion":
                strRetorno = "tipoRegistroTiempoTrabajoInstalacion";
                break;

            case "tiporegistrotiempotrabajorecogida":
                strRetorno = "tipoRegistroTiempoTrabajoRecogida";
                break;

            case "tiporegistrotiempotrabajoentrega":
                strRetorno = "tipoRegistroTiempoTrabajoEntrega";
                break;

            case "tiporegistrotiempotrabajoaviso":
                strRetorno = "tipoRegistroTiempoTrabajoAviso";
                break;

            case "arrastrarvaloresanteriorestextofecharevision":
                strRetorno = "arrastrarValoresAnterioresTextoFechaRevision";
                break;

            case "verificacionpresencial":
                strRetorno = "VerificacionPresencial";
                break;

            case "firmaobligatoriaclienteprecierrerevision":
                strRetorno = "FirmaObligatoriaClientePreCierreRevision";
                break;

            case "firmaobligatoriaclienteprecierreaccioncorrectiva":
                strRetorno = "FirmaObligatoriaClientePreCierreAccionCorrectiva";
                break;

            case "firmaobligatoriaclienteprecierreinstalacion":
                strRetorno = "FirmaObligatoriaClientePreCierreInstalacion";
                break;

            case "firmaobligatoriaclienteprecierreaviso":
                strRetorno = "FirmaObligatoriaClientePreCierreAviso";
                break;

            case "firmaobligatoriaclienteprecierrerecogida":
                strRetorno = "FirmaObligatoriaClientePreCierreRecogida";
                break;

            case "firmaobligatoriaclienteprecierreentrega":
                strRetorno = "FirmaObligatoriaClientePreCierreEntrega";
                break;

            // These one-line cases behave exactly like the longer cases above.
            case "jsonvariables": strRetorno = "JsonVariables"; break;
            case "enviarreporttelrator": strRetorno = "EnviarReportTelrator"; break;
            case "enviarcapturasbeta": strRetorno = "EnviarCapturasBeta"; break;
            case "accesominimolock": strRetorno = "AccesoMinimoLock"; break;
            case "peticiontelratordebug": strRetorno = "PeticionTelratorDebug"; break;
            case "seguimientopathubicacion": strRetorno = "SeguimientoPathUbicacion"; break;
            // PedirTamanoMaterial is an auto-property with no named field, yet it maps the same
            // way as the others.
            case "pedirtamanomaterial": strRetorno = "PedirTamanoMaterial"; break;
        }
        // A null pFieldName never gets here, because Trim throws first.
        return strRetorno;
    }

    #endregion

    #region IDisplayName Members

    /// <summary>
    /// Like GetMappedProp, this is reachable only through the interface type.
    /// </summary>
    string IDisplayName.DisplayName(string strPropiedad)
    {
        string strRetorno = strPropiedad;
        // The match uses the trimmed text but the default branch returns the original, so "
        // AtributoBuscar " comes back trimmed while " Logo " keeps its spaces.
        switch (strPropiedad.Trim())
        {
            case "AtributoBuscar":
                strRetorno = "AtributoBuscar";
                break;

            default:
                strRetorno = strPropiedad;
                break;
        }
        return strRetorno;

    }

    #endregion

}
