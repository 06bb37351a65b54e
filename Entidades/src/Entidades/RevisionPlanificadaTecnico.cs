/*
 * Stores the data of one planned revision as get/set properties: ids, a code and texts, planned,
 * real and revision dates, equipment counters and byte flags. Through IGetMappedProp it turns a
 * loosely written field name into a property name, and through IDisplayName it adds accents to
 * three lowercase captions. Most properties just store and return a field; the exceptions compute
 * their value on read (Periodicidad, IdTipoEntidad, IdObjEntidad, ext_id). IdCliente,
 * IdCliente_Aux, CodigoVinculado and AccionCorrectiva are auto-properties with no mapping key.
 */
using System;
using Datos;


namespace Entidades
{
    public class RevisionPlanificadaTecnico : Base<RevisionPlanificadaTecnico>, IGetMappedProp, IDisplayName
    {
        /// <summary>
        /// Matches on the trimmed, underscore-free, lower-cased name, so "Fecha_Real_Inicio"
        /// becomes "fecharealinicio" and returns "FechaRealInicio". Names without a case, such as
        /// "sistemas", "zonas", "centro", "periodicidad" or "idcliente", fall to default and return
        /// "". The "periodicidades" key feeds the string that the Periodicidad getter copies into
        /// Descripcion. A null name throws NullReferenceException at Trim.
        /// </summary>
        string IGetMappedProp.GetMappedProp(string pFieldName)
        {
            string _strPropiedad = "";



            switch (pFieldName.Trim().Replace("_", "").ToLower())
            {
                case "cerrado":
                    _strPropiedad = "Cerrado";
                    break;
                case "precerrado":
                    _strPropiedad = "PreCerrado";
                    break;
                case "fechaprevista":
                    _strPropiedad = "FechaPrevista";
                    break;
                case "idobjperiodicidad":
                    _strPropiedad = "IdObjPeriodicidad";
                    break;
                case "codigo":
                    _strPropiedad = "Codigo";
                    break;
                case "concepto":
                    _strPropiedad = "Concepto";
                    break;
                case "idobjcentro":
                    _strPropiedad = "IdObjCentro";
                    break;
                case "idobjeto":
                    _strPropiedad = "IdObjeto";
                    break;
                case "observacionesinternas":
                    _strPropiedad = "ObservacionesInternas";
                    break;
                case "idrevision":
                    _strPropiedad = "IdRevision";
                    break;
                case "totalequipos":
                    _strPropiedad = "TotalEquipos";
                    break;
                case "totalequiposrevisados":
                    _strPropiedad = "TotalEquiposRevisados";
                    break;
                case "estadoavance":
                    _strPropiedad = "EstadoAvance";
                    break;
                case "fechaplanificada":
                    _strPropiedad = "FechaPlanificada";
                    break;
                case "fechaplanificadafin":
                    _strPropiedad = "FechaPlanificadaFin";
                    break;
                case "fecharealinicio":
                    _strPropiedad = "FechaRealInicio";
                    break;
                case "fecharealfin":
                    _strPropiedad = "FechaRealFin";
                    break;
                case "requieretaller":
                    _strPropiedad = "RequiereTaller";
                    break;
                case "fecharevision":
                    _strPropiedad = "FechaRevision";
                    break;
                case "visible":
                    _strPropiedad = "Visible";
                    break;
                case "periodicidades":
                    _strPropiedad = "Periodicidades";
                    break;
                case "ordensap":
                    _strPropiedad = "OrdenSAP";
                    break;
                case "completadomastermind":
                    _strPropiedad = "CompletadoMasterMind";
                    break;
                case "idobjgrupotecnico":
                    _strPropiedad = "IdObjGrupoTecnico";
                    break;
                case "referenciaexterna":
                    _strPropiedad = "ReferenciaExterna";
                    break;
                case "observacionestecnicas":
                    _strPropiedad = "ObservacionesTecnicas";
                    break;
                case "pedidocliente":
                    _strPropiedad = "PedidoCliente";
                    break;
                case "remoteid":
                    _strPropiedad = "RemoteId";
                    break;


                default:
                    break;
            }
            return _strPropiedad;
        }

        /// <summary>
        /// Compares the trimmed name exactly and case-sensitively, so "codigo" becomes "Código" but
        /// "Codigo" comes back unchanged; "descripcion" and "observacion" get accents the same way.
        /// The default branch returns the original string untrimmed, and a null name throws at
        /// Trim.
        /// </summary>
        string IDisplayName.DisplayName(string strPropiedad)
        {
            string _strTextoColumna = strPropiedad;

            switch (strPropiedad.Trim())
            {
                case "descripcion":
                    _strTextoColumna = "Descripción";
                    break;
                case "observacion":
                    _strTextoColumna = "Observación";
                    break;
                case "codigo":
                    _strTextoColumna = "Código";
                    break;
                default:
                    _strTextoColumna = strPropiedad;
                    break;
            }


            return _strTextoColumna;
        }

        /// <summary>
        /// Leaves _sistemas, _zonas and _periodicidades as "" and _fecharevision as today's date,
        /// from their initializers. Other strings are null, other dates DateTime.MinValue and
        /// numbers 0.
        /// </summary>
        public RevisionPlanificadaTecnico()
        {
        }

        /// <summary>
        /// Sets eight fields and leaves the rest at their initializer or default values. The Centro
        /// and Periodicidad parameters share names with their types and properties; inside the body
        /// they mean the arguments. Of the periodicity data, only IdObjPeriodicidad is read back by
        /// the Periodicidad getter, and since Periodicidades is not a parameter, the getter's
        /// Descripcion is "" until that property is set.
        /// </summary>
        public RevisionPlanificadaTecnico(byte Cerrado, DateTime fechaPrevista, int IdObjCentro, int IdObjPeriodicidad, int IdObjeto, string Codigo, Centro Centro, Periodicidad Periodicidad)
        {
            this._cerrado = Cerrado;
            this._codigo = Codigo;
            this._fechaPrevista = fechaPrevista;
            this._idObjCentro = IdObjCentro;
            this._IdObjPeriodicidad = IdObjPeriodicidad;
            this._IdObjeto = IdObjeto;
            this._centro = Centro;
            this._periodicidad = Periodicidad;

        }





        /// <summary>
        /// _sistemas and _zonas start as "" and have no GetMappedProp key; in this class they
        /// change only through Sistemas and Zonas.
        /// </summary>
        private string _sistemas = "";
        private string _zonas = "";


        private int _IdObjeto;
        private int _idObjCentro;
        private int _IdObjPeriodicidad;
        /// <summary>
        /// _cerrado, _preCerrado, _requieretaller, _visible and _completadomastermind are bytes
        /// (0–255), not bools, and nothing here limits them to 0 and 1.
        /// </summary>
        private byte _cerrado;
        private byte _preCerrado;
        private int _estadoavance;
        private System.DateTime _fechaPrevista;
        /// <summary>
        /// _centro is independent of _idObjCentro: setting one leaves the other unchanged, unlike
        /// Periodicidad, which is rebuilt from _IdObjPeriodicidad.
        /// </summary>
        private Centro _centro;
        private Periodicidad _periodicidad;
        private string _codigo;
        private string _concepto;
        private string _observacionesinternas;
        private int _idrevision;
        private int _totalequipos;
        private int _totalequiposrevisados;
        private DateTime _fechaplanificadafin;
        private DateTime _fechaplanificada;
        private DateTime _fecharealinicio;
        private DateTime _fecharealfin;
        private byte _requieretaller;
        /// <summary>
        /// Set when the object is built to DateTime.Today, the local date with time 00:00. Every
        /// other DateTime field here starts as DateTime.MinValue until set.
        /// </summary>
        private DateTime _fecharevision = DateTime.Today;
        private byte _visible;
        /// <summary>
        /// Starts as "", so a fresh object's Periodicidad.Descripcion is "" rather than null;
        /// setting Periodicidades to null passes null through.
        /// </summary>
        private string _periodicidades = "";
        private string _ordensap;
        private byte _completadomastermind;
        private int _IdObjGrupoTecnico;
        private string _referenciaExterna;
        private string _observacionestecnicas;
        private string _pedidocliente;


        /// <summary>
        /// An int here, whereas Cliente.IdObjeto is a string.
        /// </summary>
        public int IdObjeto
        {
            get
            {
                return _IdObjeto;
            }
            set
            {
                _IdObjeto = value;
            }
        }

        public int IdObjCentro
        {
            get
            {
                return _idObjCentro;
            }
            set
            {
                _idObjCentro = value;
            }
        }

        public int IdObjPeriodicidad
        {
            get
            {
                return _IdObjPeriodicidad;
            }
            set
            {
                _IdObjPeriodicidad = value;
            }
        }

        public byte Cerrado
        {
            get
            {
                return _cerrado;
            }
            set
            {
                _cerrado = value;
            }
        }

        public byte PreCerrado
        {
            get
            {
                return _preCerrado;
            }
            set
            {
                _preCerrado = value;
            }
        }

        public int EstadoAvance
        {
            get
            {
                return _estadoavance;
            }
            set
            {
                _estadoavance = value;
            }
        }

        public System.DateTime FechaPrevista
        {
            get
            {
                return _fechaPrevista;
            }
            set
            {
                _fechaPrevista = value;
            }
        }

        /// <summary>
        /// Returns whatever object was last stored, null on a new instance; it is not rebuilt from
        /// IdObjCentro.
        /// </summary>
        public Centro Centro
        {
            get
            {
                return _centro;
            }
            set
            {
                _centro = value;
            }
        }

        /// <summary>
        /// The getter builds a new Periodicidad on every read, with IdObjeto the revision's
        /// IdObjPeriodicidad and Descripcion taken from Periodicidades. Values from the setter or
        /// the constructor are never returned, and two reads give different instances.
        /// </summary>
        public Periodicidad Periodicidad
        {
            get
            {

                // Replaces the backing field on every read. An object stored through the setter
                // survives only until the next get, and changes made to a returned instance are
                // not seen by later reads.
                _periodicidad = new Periodicidad();
                _periodicidad.IdObjeto = _IdObjPeriodicidad;
                _periodicidad.Descripcion = _periodicidades;

                return _periodicidad;
            }
            set
            {
                _periodicidad = value;
            }
        }

        public string Codigo
        {
            get
            {
                return _codigo;
            }
            set
            {
                _codigo = value;
            }
        }

        public string Concepto
        {
            get
            {
                return _concepto;
            }
            set
            {
                _concepto = value;
            }
        }

        public string ObservacionesInternas
        {
            get
            {
                return _observacionesinternas;
            }
            set
            {
                _observacionesinternas = value;
            }
        }

        public int IdRevision
        {
            get
            {
                return _idrevision;
            }
            set
            {
                _idrevision = value;
            }
        }
        public string Sistemas
        {
            get
            {
                return _sistemas;
            }
            set
            {
                _sistemas = value;
            }
        }
        public string Zonas
        {
            get
            {
                return _zonas;
            }
            set
            {
                _zonas = value;
            }
        }

        /// <summary>
        /// TotalEquipos, TotalEquiposRevisados and EstadoAvance are stored independently. Nothing
        /// here keeps the revised count at or below the total or derives EstadoAvance from them.
        /// </summary>
        public int TotalEquipos
        {
            get
            {


                return _totalequipos;
            }
            set
            {
                _totalequipos = value;
            }
        }

        public int TotalEquiposRevisados
        {
            get
            {
                return _totalequiposrevisados;
            }
            set
            {
                _totalequiposrevisados = value;
            }
        }

        public System.DateTime FechaPlanificadaFin
        {
            get
            {
                return _fechaplanificadafin;
            }
            set
            {
                _fechaplanificadafin = value;
            }
        }

        public System.DateTime FechaPlanificada
        {
            get
            {
                return _fechaplanificada;
            }
            set
            {
                _fechaplanificada = value;
            }
        }

        public System.DateTime FechaRealInicio
        {
            get
            {
                return _fecharealinicio;
            }
            set
            {
                _fecharealinicio = value;
            }
        }

        public System.DateTime FechaRealFin
        {
            get
            {
                return _fecharealfin;
            }
            set
            {
                _fecharealfin = value;
            }
        }

        public byte RequiereTaller
        {
            get
            {
                return _requieretaller;
            }
            set
            {
                _requieretaller = value;
            }
        }

        public DateTime FechaRevision
        {
            get
            {
                return _fecharevision;
            }
            set
            {
                _fecharevision = value;
            }
        }
        public byte Visible
        {
            get
            {
                return _visible;
            }
            set
            {
                _visible = value;
            }
        }
        /// <summary>
        /// The linked-document type of a planned revision, as Trabajo.IdTipoEntidad gives it.
        /// </summary>
        public int IdTipoEntidad
        {
            // The cast yields the enum member's underlying int, so this value changes if
            // TipoItemPlanificador's members are renumbered; there is no setter.
            get { return (int)TipoItemPlanificador.RevisionPlanificadaTecnico; }
        }
        /// <summary>The document type its stock movements and lots carry (its IdTipoEntidad).</summary>
        public int IdObjEntidad
        {
            get { return IdTipoEntidad; }
        }
        /// <summary>
        /// Setting this changes the Descripcion of every Periodicidad read afterwards; instances
        /// already returned keep the text they were built with.
        /// </summary>
        public string Periodicidades
        {
            get
            {
                return _periodicidades;
            }
            set
            {
                this._periodicidades = value;
            }
        }
        public string OrdenSAP
        {
            get
            {
                return _ordensap;
            }
            set
            {
                _ordensap = value;
            }
        }

        public byte CompletadoMasterMind
        {
            get
            {
                return _completadomastermind;
            }
            set
            {
                _completadomastermind = value;
            }
        }

        public int IdObjGrupoTecnico
        {
            get
            {
                return _IdObjGrupoTecnico;
            }
            set
            {
                _IdObjGrupoTecnico = value;
            }
        }

        public string ReferenciaExterna
        {
            get
            {
                return _referenciaExterna;
            }
            set
            {
                _referenciaExterna = value;
            }
        }

        /// <summary>The plan's external reference (ReferenciaExterna).</summary>
        public string ext_id
        {
            // Read-only alias: change ReferenciaExterna to change it. It is null while
            // ReferenciaExterna is unset.
            get { return ReferenciaExterna; }
        }

        public string ObservacionesTecnicas
        {
            get
            {
                return _observacionestecnicas;
            }
            set
            {
                _observacionestecnicas = value;
            }
        }

        public string PedidoCliente
        {
            get
            {
                return _pedidocliente;
            }
            set
            {
                _pedidocliente = value;
            }
        }

        /// <summary>The corrective order the corrective form opened this revision for, the clients it
        /// searches linked orders by (IdCliente, IdCliente_Aux) and the code of the linked order.</summary>
        public AccionCorrectiva AccionCorrectiva { get; set; }
        /// <summary>
        /// No GetMappedProp key covers these: "idcliente" and "idclienteaux" return "". The two ids
        /// start at 0 and CodigoVinculado at null.
        /// </summary>
        public int IdCliente { get; set; }
        public int IdCliente_Aux { get; set; }
        public string CodigoVinculado { get; set; }
        /// <summary>The revision's id on the server.</summary>
        private int _remoteid;
        /// <summary>
        /// The "remoteid" mapping key points here; the value is 0 until set.
        /// </summary>
        public int RemoteId { get { return _remoteid; } set { _remoteid = value; } }
    }
}
