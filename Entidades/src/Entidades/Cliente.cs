/*
 * Stores a client record as a long run of private fields, each behind a plain get/set property,
 * plus the read-only aliases Nombre, Nif and Poblacion and a ToString that shows RazonSocial. An
 * object starts either empty, through the parameterless constructor, or filled from one
 * constructor that takes nearly every field as an argument; the few fields it skips are set later
 * through their properties. GetMappedProp recognizes nine normalized field names, and DisplayName
 * replaces only "descripcion" with an accented caption.
 */
using System;
using Datos;


namespace Entidades
{

    public class Cliente : Base<Cliente>, IGetMappedProp, IDisplayName
    {
        /// <summary>
        /// Matching uses the trimmed, underscore-free, lower-cased name, so "Id_Obj_Tipo_Bloqueo "
        /// becomes "idobjtipobloqueo" and returns "IdObjTipoBloqueo". There are only nine keys, so
        /// names such as "cif", "email" or "codpostal" fall to default and return "". A null name
        /// throws NullReferenceException at Trim.
        /// </summary>
        string IGetMappedProp.GetMappedProp(string pFieldName)
        {
            string _strPropiedad = "";

            switch (pFieldName.Trim().Replace("_", "").ToLower())
            {
                case "idobjeto":
                    _strPropiedad = "IdObjeto";
                    break;
                case "razonsocial":
                    _strPropiedad = "RazonSocial";
                    break;
                case "direccion":
                    _strPropiedad = "Direccion";
                    break;
                case "localidad":
                    _strPropiedad = "Localidad";
                    break;
                case "telefono":
                    // Returned in lower case to match the spelling of the telefono property below;
                    // renaming that property means changing this string too.
                    _strPropiedad = "telefono";
                    break;
                case "provincia":
                    _strPropiedad = "Provincia";
                    break;
                case "pais":
                    _strPropiedad = "Pais";
                    break;
                case "contacto":
                    _strPropiedad = "Contacto";
                    break;
                case "idobjtipobloqueo":
                    _strPropiedad = "IdObjTipoBloqueo";
                    break;


                default:
                    break;
            }
            return _strPropiedad;
        }

        /// <summary>
        /// Compares the trimmed name exactly and case-sensitively. " descripcion" becomes
        /// "Descripción", while "Descripcion" or any other name comes back as passed, untrimmed. A
        /// null name throws at Trim.
        /// </summary>
        string IDisplayName.DisplayName(string strPropiedad)
        {
            string _strTextoColumna = strPropiedad;

            if (strPropiedad.Trim() == "descripcion")
                _strTextoColumna = "Descripción";
            else
                _strTextoColumna = strPropiedad;

            return _strTextoColumna;
        }

        /// <summary>
        /// Builds an empty client. ToString then returns "", because the initializer of
        /// _razonsocial is the only value that field has.
        /// </summary>
        public Cliente()
        {
        }

        /// <summary>
        /// Assigns every argument to its same-named field. Parameters such as IdObjeto,
        /// RazonSocial, CIF or IBAN share names with properties and shadow them here, so each
        /// right-hand side is the argument, not the property. Arguments are stored as given, null
        /// included; a null RazonSocial overrides the "" initializer and makes ToString return
        /// null. Contacto, Localidad, Direccion, Provincia, CodPostal and IdObjTipoBloqueo have no
        /// parameter and keep their defaults.
        /// </summary>
        public Cliente(string IdObjeto, string RazonSocial, string nbcomercial, string tipofac, string tiporiesgo, bool ofa, string zona, string clase, string formaspago, byte ncopias, string codproveedor, bool albvalorados, byte dpago1, byte dpago2, byte dpago3, string codiva, float recargo, float financiacion, int lriesgo, string transporte, bool contabilizado, float descuento, float descuentoespecial, float descuentopp, string agente, string nombrebanco, string direccionbanco, string poblacionbanco, string codpostalbanco, string provinciabanco, string paisbanco, string entidad, string oficina, string dc, string cuenta, string CIF, string CodDivisa, string sucursal, string delegacion, DateTime fiv1, DateTime ffv1, DateTime fiv2, DateTime ffv2, bool pedidoobligatorio, string notas, byte portes, decimal saldo, decimal saldosinfacturar, string ccontable, string codtarifa, string notasped, string notasalb, string notasfac, string horariodes, string grupoactividad, string fidelidad, string valoracion, string Avisos, string ruta, float Rapel, float descuento2, float descuentopp2, float SaldoInicial, string telefono, string fax, string email, byte activo, string FIJO, string PATRON, string cdalm, int ncopiasalb, DateTime FechaCreacion, DateTime FechaActualizacion, string Codactiv, int idEmpresaCRM, char web, string CDIDIOMA, string IBAN, string codIncoterm, float PorcentajeEmbalajes, string Contrapartida)
        {
            this._razonsocial = RazonSocial;
            this._nbcomercial = nbcomercial;
            this._tipofac = tipofac;
            this._tiporiesgo = tiporiesgo;
            this._ofa = ofa;
            this._zona = zona;
            this._clase = clase;
            this._formaspago = formaspago;
            this._ncopias = ncopias;
            this._codproveedor = codproveedor;
            this._albvalorados = albvalorados;
            this._dpago1 = dpago1;
            this._dpago2 = dpago2;
            this._dpago3 = dpago3;
            this._codiva = codiva;
            this._recargo = recargo;
            this._financiacion = financiacion;
            this._lriesgo = lriesgo;
            this._transporte = transporte;
            this._contabilizado = contabilizado;
            this._descuento = descuento;
            this._descuentoespecial = descuentoespecial;
            this._descuentopp = descuentopp;
            this._agente = agente;
            this._nombrebanco = nombrebanco;
            this._direccionbanco = direccionbanco;
            this._poblacionbanco = poblacionbanco;
            this._codpostalbanco = codpostalbanco;
            this._provinciabanco = provinciabanco;
            this._paisbanco = paisbanco;
            this._entidad = entidad;
            this._oficina = oficina;
            this._dc = dc;
            this._cuenta = cuenta;
            this._CIF = CIF;
            this._CodDivisa = CodDivisa;
            this._sucursal = sucursal;
            this._delegacion = delegacion;
            this._fiv1 = fiv1;
            this._ffv1 = ffv1;
            this._fiv2 = fiv2;
            this._ffv2 = ffv2;
            this._pedidoobligatorio = pedidoobligatorio;
            this._notas = notas;
            this._portes = portes;
            this._saldo = saldo;
            this._saldosinfacturar = saldosinfacturar;
            this._ccontable = ccontable;
            this._codtarifa = codtarifa;
            this._notasped = notasped;
            this._notasalb = notasalb;
            this._notasfac = notasfac;
            this._horariodes = horariodes;
            this._grupoactividad = grupoactividad;
            this._fidelidad = fidelidad;
            this._valoracion = valoracion;
            this._Avisos = Avisos;
            this._ruta = ruta;
            this._Rapel = Rapel;
            this._descuento2 = descuento2;
            this._descuentopp2 = descuentopp2;
            this._SaldoInicial = SaldoInicial;
            this._telefono = telefono;
            this._fax = fax;
            this._email = email;
            this._activo = activo;
            this._FIJO = FIJO;
            this._PATRON = PATRON;
            this._cdalm = cdalm;
            this._ncopiasalb = ncopiasalb;
            this._FechaCreacion = FechaCreacion;
            this._FechaActualizacion = FechaActualizacion;
            this._Codactiv = Codactiv;
            this._idEmpresaCRM = idEmpresaCRM;
            this._web = web;
            this._CDIDIOMA = CDIDIOMA;
            this._IBAN = IBAN;
            this._codIncoterm = codIncoterm;
            this._PorcentajeEmbalajes = PorcentajeEmbalajes;
            this._Contrapartida = Contrapartida;
            this._IdObjeto = IdObjeto;

        }



        /// <summary>
        /// Only _razonsocial and _nbcomercial have initializers (""). Until a constructor or setter
        /// fills them, other strings are null, numbers 0, DateTime fields DateTime.MinValue and
        /// _web '\0'.
        /// </summary>
        private string _razonsocial = "";
        private string _nbcomercial = "";
        private string _tipofac;
        private string _tiporiesgo;
        private bool _ofa;
        private string _zona;
        private string _clase;
        private string _formaspago;
        /// <summary>
        /// _ncopias, _dpago1 to _dpago3, _portes and _activo are bytes, so they hold 0–255; casting
        /// a larger int in, as (byte)300, wraps to 44 in an unchecked context. _ncopiasalb, by
        /// contrast, is an int.
        /// </summary>
        private byte _ncopias;
        private string _codproveedor;
        private bool _albvalorados;
        private byte _dpago1;
        private byte _dpago2;
        private byte _dpago3;
        private string _codiva;
        private float _recargo;
        private float _financiacion;
        private int _lriesgo;
        private string _transporte;
        private bool _contabilizado;
        private float _descuento;
        private float _descuentoespecial;
        private float _descuentopp;
        private string _agente;
        private string _nombrebanco;
        private string _direccionbanco;
        private string _poblacionbanco;
        private string _codpostalbanco;
        private string _provinciabanco;
        private string _paisbanco;
        private string _entidad;
        private string _oficina;
        private string _dc;
        private string _cuenta;
        private string _CIF;
        private string _CodDivisa;
        private string _sucursal;
        private string _delegacion;
        /// <summary>
        /// The long constructor requires these four dates; through the empty one they stay
        /// DateTime.MinValue until set.
        /// </summary>
        private System.DateTime _fiv1;
        private System.DateTime _ffv1;
        private System.DateTime _fiv2;
        private System.DateTime _ffv2;
        private bool _pedidoobligatorio;
        private string _notas;
        private byte _portes;
        /// <summary>
        /// _saldo and _saldosinfacturar are decimal, but _SaldoInicial and the other fractional
        /// fields (_recargo, _descuento and the like) are float. Mixing them needs an explicit
        /// cast, and a float keeps only about seven significant digits, so 1234567.89f reads back
        /// as 1234567.875.
        /// </summary>
        private decimal _saldo;
        private decimal _saldosinfacturar;
        private string _ccontable;
        private string _codtarifa;
        private string _notasped;
        private string _notasalb;
        private string _notasfac;
        private string _horariodes;
        private string _grupoactividad;
        private string _fidelidad;
        private string _valoracion;
        private string _Avisos;
        private string _ruta;
        private float _Rapel;
        private float _descuento2;
        private float _descuentopp2;
        private float _SaldoInicial;
        private string _telefono;
        /// <summary>
        /// _contacto, _localidad, _direccion, _provincia and _codpostal are not constructor
        /// parameters, so they get values only through their setters. All but _codpostal also have
        /// a GetMappedProp key.
        /// </summary>
        private string _contacto;
        private string _localidad;
        private string _direccion;
        private string _provincia;
        private string _codpostal;
        private string _fax;
        private string _email;
        private byte _activo;
        private string _FIJO;
        private string _PATRON;
        private string _cdalm;
        private int _ncopiasalb;
        private System.DateTime _FechaCreacion;
        private System.DateTime _FechaActualizacion;
        private string _Codactiv;
        private int _idEmpresaCRM;
        /// <summary>
        /// _web is a char, not a string or bool; unset, it is '\0'.
        /// </summary>
        private char _web;
        private string _CDIDIOMA;
        private string _IBAN;
        private string _codIncoterm;
        private float _PorcentajeEmbalajes;
        private string _Contrapartida;
        /// <summary>
        /// Unlike the int IdObjeto of the other entities here, this id is a string. It is the long
        /// constructor's first parameter but is assigned last.
        /// </summary>
        private string _IdObjeto;
        private int _idobjTipoBloqueo;

    /// <summary>
    /// Returns the company-name field directly, so string conversion or concatenation of a Cliente
    /// shows RazonSocial. With the parameterless constructor and no setter call, that value is "".
    /// </summary>
    public override string ToString()
    {
        return _razonsocial;
    }
    /// <summary>
    /// Like every setter in this class, it stores the value as given, with no trimming, length
    /// check or null check.
    /// </summary>
    public string RazonSocial
    {
        get
        {
            return _razonsocial;
        }
        set
        {
            _razonsocial = value;
        }
    }
    /// <summary>The client's name: its company name.</summary>
    public string Nombre
    {
        get { return RazonSocial; }
    }
    /// <summary>
    /// Starts as "" like RazonSocial, so it is not null on a new object unless null is passed in or
    /// set.
    /// </summary>
    public string nbcomercial
    {
        get
        {
            return _nbcomercial;
        }
        set
        {
           _nbcomercial = value;
        }
    }
    public string tipofac
    {
        get
        {
            return _tipofac;
        }
        set
        {
           _tipofac = value;
        }
    }
    public string tiporiesgo
    {
        get {
            return _tiporiesgo;
        }
        set {
           _tiporiesgo = value;
        }
    }
    public bool ofa
    {
        get {
            return _ofa;
        }
        set {
           _ofa = value;
        }
    }
    public string zona
    {
        get {
            return _zona;
        }
        set {
           _zona = value;
        }
    }
    public string clase
    {
        get {
            return _clase;
        }
        set {
           _clase = value;
        }
    }
    public string formaspago
    {
        get {
            return _formaspago;
        }
        set {
           _formaspago = value;
        }
    }
    public byte ncopias
    {
        get {
            return _ncopias;
        }
        set {
           _ncopias = value;
        }
    }
    public string codproveedor
    {
        get {
            return _codproveedor;
        }
        set {
           _codproveedor = value;
        }
    }
    public bool albvalorados
    {
        get {
            return _albvalorados;
        }
        set {
           _albvalorados = value;
        }
    }
    public byte dpago1
    {
        get {
            return _dpago1;
        }
        set {
           _dpago1 = value;
        }
    }
    public byte dpago2
    {
        get {
            return _dpago2;
        }
        set {
           _dpago2 = value;
        }
    }
    public byte dpago3
    {
        get {
            return _dpago3;
        }
        set {
           _dpago3 = value;
        }
    }
    public string codiva
    {
        get {
            return _codiva;
        }
        set {
           _codiva = value;
        }
    }
    public float recargo
    {
        get {
            return _recargo;
        }
        set {
           _recargo = value;
        }
    }
    public float financiacion
    {
        get {
            return _financiacion;
        }
        set {
           _financiacion = value;
        }
    }
    public int lriesgo
    {
        get {
            return _lriesgo;
        }
        set {
           _lriesgo = value;
        }
    }
    public string transporte
    {
        get {
            return _transporte;
        }
        set {
           _transporte = value;
        }
    }
    public bool contabilizado
    {
        get {
            return _contabilizado;
        }
        set {
           _contabilizado = value;
        }
    }
    public float descuento
    {
        get {
            return _descuento;
        }
        set {
           _descuento = value;
        }
    }
    public float descuentoespecial
    {
        get {
            return _descuentoespecial;
        }
        set {
           _descuentoespecial = value;
        }
    }
    public float descuentopp
    {
        get {
            return _descuentopp;
        }
        set {
           _descuentopp = value;
        }
    }
    public string agente
    {
        get {
            return _agente;
        }
        set {
           _agente = value;
        }
    }
    public string nombrebanco
    {
        get {
            return _nombrebanco;
        }
        set {
           _nombrebanco = value;
        }
    }
    public string direccionbanco
    {
        get {
            return _direccionbanco;
        }
        set {
           _direccionbanco = value;
        }
    }
    public string poblacionbanco
    {
        get {
            return _poblacionbanco;
        }
        set {
           _poblacionbanco = value;
        }
    }
    public string codpostalbanco
    {
        get {
            return _codpostalbanco;
        }
        set {
           _codpostalbanco = value;
        }
    }
    public string provinciabanco
    {
        get {
            return _provinciabanco;
        }
        set {
           _provinciabanco = value;
        }
    }
    public string paisbanco
    {
        get {
            return _paisbanco;
        }
        set {
           _paisbanco = value;
        }
    }
    public string entidad
    {
        get {
            return _entidad;
        }
        set {
           _entidad = value;
        }
    }
    public string oficina
    {
        get {
            return _oficina;
        }
        set {
           _oficina = value;
        }
    }
    public string dc
    {
        get {
            return _dc;
        }
        set {
           _dc = value;
        }
    }
    public string cuenta
    {
        get {
            return _cuenta;
        }
        set {
           _cuenta = value;
        }
    }
    public string CIF
    {
        get {
            return _CIF;
        }
        set {
           _CIF = value;
        }
    }
    public string CodDivisa
    {
        get {
            return _CodDivisa;
        }
        set {
           _CodDivisa = value;
        }
    }
    public string sucursal
    {
        get {
            return _sucursal;
        }
        set {
           _sucursal = value;
        }
    }
    public string delegacion
    {
        get {
            return _delegacion;
        }
        set {
           _delegacion = value;
        }
    }
    public System.DateTime fiv1
    {
        get {
            return _fiv1;
        }
        set {
           _fiv1 = value;
        }
    }
    public System.DateTime ffv1
    {
        get {
            return _ffv1;
        }
        set {
           _ffv1 = value;
        }
    }
    public System.DateTime fiv2
    {
        get {
            return _fiv2;
        }
        set {
           _fiv2 = value;
        }
    }
    public System.DateTime ffv2
    {
        get {
            return _ffv2;
        }
        set {
           _ffv2 = value;
        }
    }
    public bool pedidoobligatorio
    {
        get {
            return _pedidoobligatorio;
        }
        set {
           _pedidoobligatorio = value;
        }
    }
    public string notas
    {
        get {
            return _notas;
        }
        set {
           _notas = value;
        }
    }
    public byte portes
    {
        get {
            return _portes;
        }
        set {
           _portes = value;
        }
    }
    public decimal saldo
    {
        get {
            return _saldo;
        }
        set {
           _saldo = value;
        }
    }
    public decimal saldosinfacturar
    {
        get {
            return _saldosinfacturar;
        }
        set {
           _saldosinfacturar = value;
        }
    }
    public string ccontable
    {
        get {
            return _ccontable;
        }
        set {
           _ccontable = value;
        }
    }
    public string codtarifa
    {
        get {
            return _codtarifa;
        }
        set {
           _codtarifa = value;
        }
    }
    public string notasped
    {
        get {
            return _notasped;
        }
        set {
           _notasped = value;
        }
    }
    public string notasalb
    {
        get {
            return _notasalb;
        }
        set {
           _notasalb = value;
        }
    }
    public string notasfac
    {
        get {
            return _notasfac;
        }
        set {
           _notasfac = value;
        }
    }
    public string horariodes
    {
        get {
            return _horariodes;
        }
        set {
           _horariodes = value;
        }
    }
    public string grupoactividad
    {
        get {
            return _grupoactividad;
        }
        set {
           _grupoactividad = value;
        }
    }
    public string fidelidad
    {
        get {
            return _fidelidad;
        }
        set {
           _fidelidad = value;
        }
    }
    public string valoracion
    {
        get {
            return _valoracion;
        }
        set {
           _valoracion = value;
        }
    }
    public string Avisos
    {
        get {
            return _Avisos;
        }
        set {
           _Avisos = value;
        }
    }
    public string ruta
    {
        get {
            return _ruta;
        }
        set {
           _ruta = value;
        }
    }
    public float Rapel
    {
        get {
            return _Rapel;
        }
        set {
           _Rapel = value;
        }
    }
    public float descuento2
    {
        get {
            return _descuento2;
        }
        set {
           _descuento2 = value;
        }
    }
    public float descuentopp2
    {
        get {
            return _descuentopp2;
        }
        set {
           _descuentopp2 = value;
        }
    }
    public float SaldoInicial
    {
        get {
            return _SaldoInicial;
        }
        set {
           _SaldoInicial = value;
        }
    }
    public string telefono
    {
        get {
            return _telefono;
        }
        set {
           _telefono = value;
        }
    }
    public string Contacto
    {
        get {
            return _contacto;
        }
        set {
           _contacto = value;
        }
    }
    public string Localidad
    {
        get {
            return _localidad;
        }
        set {
           _localidad = value;
        }
    }
    /// <summary>
    /// Capitalized because GetMappedProp maps "direccion" and "provincia" to Direccion and Provincia.
    /// </summary>
    public string Direccion
    {
        get {
            return _direccion;
        }
        set {
           _direccion = value;
        }
    }
    public string Provincia
    {
        get {
            return _provincia;
        }
        set {
           _provincia = value;
        }
    }
    public string CodPostal
    {
        get {
            return _codpostal;
        }
        set {
           _codpostal = value;
        }
    }
    /// <summary>The client's tax id (its CIF) and its town (its localidad).</summary>
    public string Nif
    {
        get { return CIF; }
    }

    /// <summary>
    /// Poblacion, like Nif and Nombre, has no setter. Write Localidad (or CIF, RazonSocial)
    /// instead, and the alias follows on the next read.
    /// </summary>
    public string Poblacion
    {
        get { return Localidad; }
    }
    public string fax
    {
        get {
            return _fax;
        }
        set {
           _fax = value;
        }
    }
    public string email
    {
        get {
            return _email;
        }
        set {
           _email = value;
        }
    }
    public byte activo
    {
        get {
            return _activo;
        }
        set {
           _activo = value;
        }
    }
    public string FIJO
    {
        get {
            return _FIJO;
        }
        set {
           _FIJO = value;
        }
    }
    public string PATRON
    {
        get {
            return _PATRON;
        }
        set {
           _PATRON = value;
        }
    }
    public string cdalm
    {
        get {
            return _cdalm;
        }
        set {
           _cdalm = value;
        }
    }
    public int ncopiasalb
    {
        get {
            return _ncopiasalb;
        }
        set {
           _ncopiasalb = value;
        }
    }
    /// <summary>
    /// FechaCreacion and FechaActualizacion are stored as supplied; no setter in this class updates
    /// FechaActualizacion when other properties change.
    /// </summary>
    public System.DateTime FechaCreacion
    {
        get {
            return _FechaCreacion;
        }
        set {
           _FechaCreacion = value;
        }
    }
    public System.DateTime FechaActualizacion
    {
        get {
            return _FechaActualizacion;
        }
        set {
           _FechaActualizacion = value;
        }
    }
    public string Codactiv
    {
        get {
            return _Codactiv;
        }
        set {
           _Codactiv = value;
        }
    }
    public int idEmpresaCRM
    {
        get {
            return _idEmpresaCRM;
        }
        set {
           _idEmpresaCRM = value;
        }
    }
    public char web
    {
        get {
            return _web;
        }
        set {
           _web = value;
        }
    }
    public string CDIDIOMA
    {
        get {
            return _CDIDIOMA;
        }
        set {
           _CDIDIOMA = value;
        }
    }
    public string IBAN
    {
        get {
            return _IBAN;
        }
        set {
           _IBAN = value;
        }
    }
    public string codIncoterm
    {
        get {
            return _codIncoterm;
        }
        set {
           _codIncoterm = value;
        }
    }
    public float PorcentajeEmbalajes
    {
        get {
            return _PorcentajeEmbalajes;
        }
        set {
           _PorcentajeEmbalajes = value;
        }
    }
    public string Contrapartida
    {
        get {
            return _Contrapartida;
        }
        set {
           _Contrapartida = value;
        }
    }
    public string IdObjeto
    {
        get {
            return _IdObjeto;
        }
        set {
           _IdObjeto = value;
        }
    }
    /// <summary>
    /// The long constructor has no parameter for this, so it stays 0 until this setter runs.
    /// </summary>
    public int IdObjTipoBloqueo
    {
        get
        {
            return this._idobjTipoBloqueo;
        }
        set
        {
            this._idobjTipoBloqueo = value;
        }
    }
    
    }
    
}
