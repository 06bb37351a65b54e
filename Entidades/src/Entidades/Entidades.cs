/*
 * Plain data classes that hold values in private fields behind get/set properties and contain no
 * logic between fields. Every class except DocumentoVinculado derives from Base<T> with itself as
 * T and implements IGetMappedProp and IDisplayName explicitly, so those two methods can be called
 * only through an interface reference. GetMappedProp trims a field name, removes its underscores
 * and lower-cases it, then returns the declared name of the matching property, or an empty string
 * when no case fits. DisplayName returns the name it is given, except in Zona, which adds accents
 * to two labels. Nothing validates or cross-checks values, so ids, counts and dates keep their
 * type defaults until something assigns them.
 */
using Datos;
namespace Entidades
{
    /// <summary>
    /// DocumentoVinculado derives only from Base&lt;T&gt; and implements neither interface, so it
    /// has no column-to-property mapping and no display labels. Its three strings start as null,
    /// not empty, and Fecha starts at DateTime.MinValue until assigned.
    /// </summary>
    public class DocumentoVinculado : Base<DocumentoVinculado>
    {
        private string _strTipo;

        public string Tipo
        {
            get { return _strTipo; }
        
            set { _strTipo = value; }
        }

        private string _strCodigo;

        public string Codigo
        {
            get { return _strCodigo; }
          
            set { _strCodigo = value; }
        }

        private System.DateTime _Fecha;

        public System.DateTime Fecha
        {
            get { return _Fecha; }
           
            set { _Fecha = value; }
        }

        /// <summary>
        /// The underscore is part of the declared property name Cliente_Proveedor, so any code that
        /// looks the property up by name must include it.
        /// </summary>
        private string _strCliente_Proveedor;

        public string Cliente_Proveedor
        {
            get { return _strCliente_Proveedor; }
         
            set { _strCliente_Proveedor = value; }
        }
    }
    /// <summary>
    /// Zona maps seven normalized field names to properties. It is the only class here whose
    /// DisplayName changes any label. Nombre and Tecnico have no mapping case, so GetMappedProp
    /// returns an empty string for them.
    /// </summary>
    public class Zona : Base<Zona>, IGetMappedProp, IDisplayName
    {
        /// <summary>
        /// The constructor sets nothing: ints start at 0, strings at null and Tecnico at null.
        /// </summary>
        public Zona() { }

        private int _IdObjeto;

        public int IdObjeto
        {
            get { return _IdObjeto; }
           
            set { _IdObjeto = value; }
        }

        private int _idObjCliente;

        public int IdObjCliente
        {
            get { return _idObjCliente; }
          
            set { _idObjCliente = value; }
        }

        private string _codigo;

        public string Codigo
        {
            get { return _codigo; }
          
            set { _codigo = value; }
        }

        /// <summary>
        /// This one field backs both Descripcion and the read-only Nombre, so the two properties
        /// can never disagree.
        /// </summary>
        private string _descripcion;

        /// <summary>The zone's name (its description) and the technician it is assigned to.</summary>
        public string Nombre
        {
            // There is no setter and no separate field, so the name can only be changed through
            // Descripcion, and a null Descripcion makes Nombre null as well.
            get { return Descripcion; }
        }
        /// <summary>
        /// An auto-property with no explicit field. It stays null until assigned, and GetMappedProp
        /// has no case that returns "Tecnico".
        /// </summary>
        public Tecnico Tecnico { get; set; }

        public string Descripcion
        {
            get { return _descripcion; }
          
            set { _descripcion = value; }
        }

        /// <summary>
        /// The property below starts with a lower-case i and keeps an underscore; the mapping
        /// returns exactly that spelling.
        /// </summary>
        private int _idobjzonapadre;

        public int idobjZona_Padre
        {
            get { return _idobjzonapadre; }
          
            set { _idobjzonapadre = value; }
        }

        private int _idobjcentro;

        public int IdObjCentro
        {
            get { return _idobjcentro; }
           
            set { _idobjcentro = value; }
        }

        private int _cantequipos;

        public int CantEquipos
        {
            get { return _cantequipos; }
         
            set { _cantequipos = value; }
        }
        
        /// <summary>
        /// Maps a field name to a property name. For example, " ID_OBJ_CENTRO " trims to
        /// "ID_OBJ_CENTRO", loses its underscores to give "IDOBJCENTRO", lower-cases to
        /// "idobjcentro" and returns "IdObjCentro". An unknown name such as "Nombre" returns "". A
        /// null argument throws NullReferenceException at Trim, because it is called before any
        /// check.
        /// </summary>
        string IGetMappedProp.GetMappedProp(string pFieldName)
        {
            string strProp = "";
            // Underscores are removed before the switch, so IdObjZona_Padre, idobj_zona_padre and
            // IDOBJZONAPADRE all reach the same case. As a result, two different field names that
            // differ only in underscores or case can never be told apart here.
            switch (pFieldName.Trim().Replace("_", "").ToLower())
            {
                case "idobjeto":
                    strProp = "IdObjeto";
                    break;

                case "idobjcliente":
                    strProp = "IdObjCliente";
                    break;

                case "codigo":
                    strProp = "Codigo";
                    break;

                case "descripcion":
                    strProp = "Descripcion";
                    break;

                case "idobjcentro":
                    strProp = "IdObjCentro";
                    break;

                // The returned string keeps the underscore and the lower-case i of the declared
                // property idobjZona_Padre, even though the input's underscores were removed
                // before matching.
                case "idobjzonapadre":
                    strProp = "idobjZona_Padre";
                    break;

                case "cantequipos":
                    strProp = "CantEquipos";
                    break;
            }
            return strProp;
        }
        /// <summary>
        /// Matches on the trimmed name but returns the original argument when no case fits. So "
        /// Codigo " gives "Código", while " Nombre " comes back with its spaces. A null argument
        /// throws at Trim.
        /// </summary>
        string IDisplayName.DisplayName(string strPropiedad)
        {
            string strDisplay = strPropiedad;
            switch (strPropiedad.Trim())
            {

                case "Codigo":
                    strDisplay = "Código";
                    break;

                case "Descripcion":
                    strDisplay = "Descripción";
                    break;

                // Any other property name, including "Nombre" and "CantEquipos", is shown as
                // given.
                default:
                    strDisplay = strPropiedad;
                    break;

            }
            return strDisplay;
        }
    }
    /// <summary>
    /// ZonaDetalleRevision maps 19 normalized field names. Conjunto, IdRevisionPlanificada,
    /// TotalEquipos and ForzarDescargaZona have no case, so a field named after any of them maps to
    /// "". Most of its strings start empty, and the two state texts start at "Sin comenzar".
    /// </summary>
    public class ZonaDetalleRevision : Base<ZonaDetalleRevision>, IGetMappedProp, IDisplayName
    {
        public ZonaDetalleRevision() { }

        /// <summary>
        /// Values of the EsZona column. An empty zone made on the device is counted with the
        /// zone rows (EsZona=1) so that the zone lists show it.
        /// </summary>
        public enum esZona
        {
            /// <summary>
            /// EsZona is declared as int, so comparing it with this member needs a cast, as in
            /// EsZona == (int)esZona.Vacio. The enum has no member for 0, which is the value a new
            /// object's EsZona holds.
            /// </summary>
            Vacio = 1
        }

        /// <summary>
        /// IdObjeto is a long here, while IdObjZona and the ids of the other classes in this
        /// namespace are int.
        /// </summary>
        private long _IdObjeto;

        public long IdObjeto
        {
            get { return _IdObjeto; }
        
            set { _IdObjeto = value; }
        }

        private int _idobjzona;

        public int IdObjZona
        {
            get { return _idobjzona; }
        
            set { _idobjzona = value; }
        }

        /// <summary>
        /// The text fields are initialized to "", so a row that never sets them reads as empty
        /// rather than null.
        /// </summary>
        private string _sistema = "";

        public string Sistema
        {
            get { return _sistema; }
        
            set { _sistema = value; }
        }

        private string _conjunto = "";

        public string Conjunto
        {
            get { return _conjunto; }
        
            set { _conjunto = value; }
        }

        private string _tipoequipamientohijo = "";

        public string TipoEquipamientoHijo
        {
            get { return _tipoequipamientohijo; }
        
            set { _tipoequipamientohijo = value; }
        }

        private int _idobjtipoequipamientosistema;

        public int IdObjTipoEquipamientoSistema
        {
            get { return _idobjtipoequipamientosistema; }
    
            set { _idobjtipoequipamientosistema = value; }
        }

        private int _idobjtipoequipamientohijo;

        public int IdObjTipoEquipamientoHijo
        {
            get { return _idobjtipoequipamientohijo; }
        
            set { _idobjtipoequipamientohijo = value; }
        }

        private string _periodicidad = "";

        public string Periodicidad
        {
            get { return _periodicidad; }
        
            set { _periodicidad = value; }
        }

        private int _idobjperiodicidad;

        public int IdObjPeriodicidad
        {
            get { return _idobjperiodicidad; }
        
            set { _idobjperiodicidad = value; }
        }

        private int _idobjcentro;

        public int IdObjCentro
        {
            get { return _idobjcentro; }
        
            set { _idobjcentro = value; }
        }

        /// <summary>
        /// Unlike its neighbours, this field has no initializer, so FechaPrevista is null until
        /// set. The planned date is held twice: as text here and as a DateTime in FechaPrevista2.
        /// </summary>
        private string _fechaPrevista;

        public string FechaPrevista
        {
            get { return _fechaPrevista; }
        
            set { _fechaPrevista = value; }
        }


        /// <summary>
        /// Starts at DateTime.MinValue, the default for DateTime, until something assigns it.
        /// </summary>
        private System.DateTime _fechaPrevista2;

        public System.DateTime FechaPrevista2
        {
            get { return _fechaPrevista2; }
         
            set { _fechaPrevista2 = value; }
        }

        private string _estadoitem = "";

        public string EstadoItem
        {
            get { return _estadoitem; }
           
            set { _estadoitem = value; }
        }

        /// <summary>
        /// A new object reports "Sin comenzar" as its item state before any value is set, not an
        /// empty string.
        /// </summary>
        private string _tipoestadoitem = "Sin comenzar";

        public string TipoEstadoItem
        {
            get { return _tipoestadoitem; }
          
            set { _tipoestadoitem = value; }
        }

        private string _estadoitemconjunto = "";

        public string EstadoItemConjunto
        {
            get { return _estadoitemconjunto; }
        
            set { _estadoitemconjunto = value; }
        }

        /// <summary>
        /// Same default as TipoEstadoItem, applied to the state of the Conjunto level.
        /// </summary>
        private string _tipoestadoitemconjunto = "Sin comenzar";

        public string TipoEstadoItemConjunto
        {
            get { return _tipoestadoitemconjunto; }
     
            set { _tipoestadoitemconjunto = value; }
        }

        private int _idrevisionplanificada;

        public int IdRevisionPlanificada
        {
            get { return _idrevisionplanificada; }
          
            set { _idrevisionplanificada = value; }
        }

        /// <summary>
        /// Defaults to 0 until a field mapped through "eszona" or a direct assignment sets it; see
        /// the esZona enum for the value 1.
        /// </summary>
        private int _eszona;

        public int EsZona
        {
            get { return _eszona; }
           
            set { _eszona = value; }
        }

        private int _idobjgrupoequipamiento;

        public int IdObjGrupoEquipamiento
        {
            get { return _idobjgrupoequipamiento; }
     
            set { _idobjgrupoequipamiento = value; }
        }

        /// <summary>
        /// TotalEquipos has no mapping case, so its value can only come from a direct assignment.
        /// </summary>
        private int _totalequipos;

        public int TotalEquipos
        {
            get { return _totalequipos; }
     
            set { _totalequipos = value; }
        }

        private string _detallesistema = "";

        public string DetalleSistema
        {
            get { return _detallesistema; }
           
            set { _detallesistema = value; }
        }

        private string _codigorevision = "";

        public string CodigoRevision
        {
            get { return _codigorevision; }
           
            set { _codigorevision = value; }
        }

        /// <summary>
        /// Starts false, and there is no mapping case for it, so only code that sets it directly
        /// can turn it on.
        /// </summary>
        private bool _forzar_descarga = false;

        public bool ForzarDescargaZona
        {
            get { return _forzar_descarga; }
            set { _forzar_descarga = value; }
        }
        
        /// <summary>
        /// Uses the same normalization as the other classes, then a 19-case switch. For example,
        /// "Tipo_Estado_Item_Conjunto" becomes "tipoestadoitemconjunto" and returns
        /// "TipoEstadoItemConjunto". Unmatched names return "", and null throws at Trim.
        /// </summary>
        string IGetMappedProp.GetMappedProp(string pFieldName)
        {
            string strProp = "";
            switch (pFieldName.Trim().Replace("_", "").ToLower())
            {
                case "idobjeto":
                    strProp = "IdObjeto";
                    break;

                case "idobjcentro":
                    strProp = "IdObjCentro";
                    break;

                case "idobjtipoequipamientohijo":
                    strProp = "IdObjTipoEquipamientoHijo";
                    break;

                case "tipoequipamientohijo":
                    strProp = "TipoEquipamientoHijo";
                    break;

                case "idobjtipoequipamientosistema":
                    strProp = "IdObjTipoEquipamientoSistema";
                    break;

                case "idobjzona":
                    strProp = "IdObjZona";
                    break;

                case "idobjgrupoequipamiento":
                    strProp = "IdObjGrupoEquipamiento";
                    break;

                case "sistema":
                    strProp = "Sistema";
                    break;

                case "periodicidad":
                    strProp = "Periodicidad";
                    break;

                case "idobjperiodicidad":
                    strProp = "IdObjPeriodicidad";
                    break;

                case "fechaprevista":
                    strProp = "FechaPrevista";
                    break;

                // The digit is kept by the normalization, so "Fecha_Prevista_2" and
                // "FECHAPREVISTA2" both land here, while "FechaPrevista" goes to the text property
                // instead.
                case "fechaprevista2":
                    strProp = "FechaPrevista2";
                    break;

                case "estadoitem":
                    strProp = "EstadoItem";
                    break;

                case "tipoestadoitem":
                    strProp = "TipoEstadoItem";
                    break;

                case "estadoitemconjunto":
                    strProp = "EstadoItemConjunto";
                    break;

                case "tipoestadoitemconjunto":
                    strProp = "TipoEstadoItemConjunto";
                    break;

                case "eszona":
                    strProp = "EsZona";
                    break;

                case "detallesistema":
                    strProp = "DetalleSistema";
                    break;

                case "codigorevision":
                    strProp = "CodigoRevision";
                    break;
            }
            return strProp;
        }
        /// <summary>
        /// Returns the argument unchanged, with no Trim call, so a null argument comes back as null
        /// instead of throwing.
        /// </summary>
        string IDisplayName.DisplayName(string strPropiedad)
        {
            return strPropiedad;
        }
    }
    /// <summary>
    /// AccionCorrectiva maps seven normalized names. Strings start empty, FechaRegistro starts at
    /// DateTime.MinValue and every id starts at 0.
    /// </summary>
    public class AccionCorrectiva : Base<AccionCorrectiva>, IGetMappedProp, IDisplayName
    {
        public AccionCorrectiva() { }

        private int _idObjeto;

        public int IdObjeto
        {
            get { return _idObjeto; }
          
            set { _idObjeto = value; }
        }

        private System.DateTime _fecharegistro;

        public System.DateTime FechaRegistro
        {
            get { return _fecharegistro; }
        
            set { _fecharegistro = value; }
        }

        private string _codigo = "";

        public string Codigo
        {
           get { return _codigo; }
        
            set { _codigo = value; }
        }

        private string _codigorevision = "";

        public string CodigoRevision
        {
          get { return _codigorevision; }
        
            set { _codigorevision = value; }
        }

        private int _idObjTipoEquipamiento;

        public int IdObjTipoEquipamiento
        {
           get { return _idObjTipoEquipamiento; }
         
            set { _idObjTipoEquipamiento = value; }
        }

        private int _IdObjCentro;

        public int IdObjCentro
        {
          get { return _IdObjCentro; }
     
            set { _IdObjCentro = value; }
        }

        /// <summary>
        /// The field is named _IdObjZona, but it backs the property IdObjZona_Centro.
        /// </summary>
        private int _IdObjZona;

        /// <summary>
        /// Only names that normalize to "idobjzonacentro" reach this property. A field named plain
        /// IdObjZona normalizes to "idobjzona", which has no case here, so it maps to "".
        /// </summary>
        public int IdObjZona_Centro
        {
          get { return _IdObjZona; }
      
            set { _IdObjZona = value; }
        }
    
        
        /// <summary>
        /// Follows the same pattern as Zona: trim, remove underscores, lower-case, then switch. For
        /// example, "Codigo_Revision" gives "codigorevision" and returns "CodigoRevision". Any name
        /// not among the seven returns "".
        /// </summary>
        string IGetMappedProp.GetMappedProp(string pFieldName)
        {
            string strProp = "";
            switch (pFieldName.Trim().Replace("_", "").ToLower())
            {
                case "idobjeto":
                    strProp = "IdObjeto";
                    break;

                case "fecharegistro":
                    strProp = "FechaRegistro";
                    break;

                case "codigo":
                    strProp = "Codigo";
                    break;

                // This case is how the underscore in IdObjZona_Centro is restored: the input loses
                // it, and the returned name has it again.
                case "idobjzonacentro":
                    strProp = "IdObjZona_Centro";
                    break;

                case "idobjcentro":
                    strProp = "IdObjCentro";
                    break;

                case "idobjtipoequipamiento":
                    strProp = "IdObjTipoEquipamiento";
                    break;

                case "codigorevision":
                    strProp = "CodigoRevision";
                    break;
            }
            return strProp;
        }
        /// <summary>
        /// Returns its argument unchanged, so labels for this class are the raw property names.
        /// </summary>
        string IDisplayName.DisplayName(string strPropiedad)
        {
            return strPropiedad;
        }
    }
    /// <summary>
    /// AccionCorrectivaEquipamiento holds three int ids. GetMappedProp recognises all three, using
    /// an if/else chain instead of a switch.
    /// </summary>
    public class AccionCorrectivaEquipamiento : Base<AccionCorrectivaEquipamiento>, IGetMappedProp, IDisplayName
    {
        public AccionCorrectivaEquipamiento() { }

        /// <summary>
        /// This field backs IdObjeto, which is declared further down, after the two link
        /// properties.
        /// </summary>
        private int _idObjeto;
        /// <summary>The corrective action and the equipment it is linked to.</summary>
        private int _idObjAccionCorrectiva;
        /// <summary>
        /// The whole property is on one line; its getter and setter are plain reads and writes of
        /// _idObjAccionCorrectiva.
        /// </summary>
        public int IdObjAccionCorrectiva { get { return _idObjAccionCorrectiva; } set { _idObjAccionCorrectiva = value; } }
        private int _idObjEquipamiento;
        /// <summary>
        /// Same one-line form; IdObjEquipamiento starts at 0 until it is set.
        /// </summary>
        public int IdObjEquipamiento { get { return _idObjEquipamiento; } set { _idObjEquipamiento = value; } }

        public int IdObjeto
        {
            get { return _idObjeto; }
          
            set { _idObjeto = value; }
        }
        
        /// <summary>
        /// Each branch repeats the Trim, Replace and ToLower steps on the same input, but the
        /// result is the same as a switch: the first match wins and anything else returns "". For
        /// example, "IdObj_Equipamiento" falls through the first two tests and returns
        /// "IdObjEquipamiento".
        /// </summary>
        string IGetMappedProp.GetMappedProp(string pFieldName)
        {
            string strProp = "";
            // A null pFieldName throws here, at the first Trim, before any branch is chosen.
            if (pFieldName.Trim().Replace("_", "").ToLower() == "idobjeto")
            {
                strProp = "IdObjeto";
            }
            else if (pFieldName.Trim().Replace("_", "").ToLower() == "idobjaccioncorrectiva")
                strProp = "IdObjAccionCorrectiva";
            else if (pFieldName.Trim().Replace("_", "").ToLower() == "idobjequipamiento")
                strProp = "IdObjEquipamiento";
            return strProp;
        }
        /// <summary>
        /// Returns the property name as given, null included.
        /// </summary>
        string IDisplayName.DisplayName(string strPropiedad)
        {
            return strPropiedad;
        }
    }
    /// <summary>
    /// AccionCorrectivaEquipamientoImagen exposes only IdObjeto, and its mapping recognises only
    /// names that normalize to "idobjeto", such as "ID_OBJETO". Every other name returns "".
    /// </summary>
    public class AccionCorrectivaEquipamientoImagen : Base<AccionCorrectivaEquipamientoImagen>, IGetMappedProp, IDisplayName
    {
        public AccionCorrectivaEquipamientoImagen() { }

        private int _idObjeto;

        public int IdObjeto
        {
            get { return _idObjeto; }
        
            set { _idObjeto = value; }
        }

        
         /// <summary>
         /// A single test replaces the switch. For example, " Id_Objeto " normalizes to "idobjeto"
         /// and returns "IdObjeto", while "IdObjetoPadre" returns "".
         /// </summary>
         string IGetMappedProp.GetMappedProp(string pFieldName)
        {
            string strProp = "";
            if (pFieldName.Trim().Replace("_", "").ToLower() == "idobjeto")
            {
                strProp = "IdObjeto";
            }
            return strProp;
        }
        string IDisplayName.DisplayName(string strPropiedad)
        {
            return strPropiedad;
        }
    }
    /// <summary>
    /// AccionCorrectivaMaterial has the same shape: one int id, one recognised field name, and
    /// display names passed through unchanged.
    /// </summary>
    public class AccionCorrectivaMaterial : Base<AccionCorrectivaMaterial>, IGetMappedProp, IDisplayName
    {
        public AccionCorrectivaMaterial() { }

        private int _idObjeto;

        public int IdObjeto
        {
            get { return _idObjeto; }
      
            set { _idObjeto = value; }
        }
      
        /// <summary>
        /// Returns "IdObjeto" only when the trimmed, underscore-free, lower-cased name equals
        /// "idobjeto"; otherwise it returns "". A null name throws at Trim.
        /// </summary>
        string IGetMappedProp.GetMappedProp(string pFieldName)
        {
            string strProp = "";
            if (pFieldName.Trim().Replace("_", "").ToLower() == "idobjeto")
            {
                strProp = "IdObjeto";
            }
            return strProp;
        }
        string IDisplayName.DisplayName(string strPropiedad)
        {
            return strPropiedad;
        }
    }
    /// <summary>
    /// AccionCorrectivaTiempo follows the same one-id pattern as the material and image classes
    /// above.
    /// </summary>
    public class AccionCorrectivaTiempo : Base<AccionCorrectivaTiempo>, IGetMappedProp, IDisplayName
    {
        public AccionCorrectivaTiempo() { }

        private int _idObjeto;

        public int IdObjeto
        {
            get { return _idObjeto; }
        
            set { _idObjeto = value; }
        }
        
        /// <summary>
        /// A field named "IDOBJETO" or "Id_Objeto" maps to IdObjeto; anything else, including an
        /// empty string, maps to "".
        /// </summary>
        string IGetMappedProp.GetMappedProp(string pFieldName)
        {
            string strProp = "";
            if (pFieldName.Trim().Replace("_", "").ToLower() == "idobjeto")
            {
                strProp = "IdObjeto";
            }
            return strProp;
        }
        string IDisplayName.DisplayName(string strPropiedad)
        {
            return strPropiedad;
        }
    }
    /// <summary>
    /// ResultadoRevisionAccionCorrectiva carries only IdObjeto, which starts at 0 after the
    /// parameterless constructor.
    /// </summary>
    public class ResultadoRevisionAccionCorrectiva : Base<ResultadoRevisionAccionCorrectiva>, IGetMappedProp, IDisplayName
    {
        public ResultadoRevisionAccionCorrectiva() { }

        private int _idObjeto;

        public int IdObjeto
        {
            get { return _idObjeto; }
       
            set { _idObjeto = value; }
        }
      
        /// <summary>
        /// Uses the same single comparison as the other one-id classes, so only names that
        /// normalize to "idobjeto" produce a property name.
        /// </summary>
        string IGetMappedProp.GetMappedProp(string pFieldName)
        {
            string strProp = "";
            if (pFieldName.Trim().Replace("_", "").ToLower() == "idobjeto")
            {
                strProp = "IdObjeto";
            }
            return strProp;
        }
        string IDisplayName.DisplayName(string strPropiedad)
        {
            return strPropiedad;
        }
    }
    /// <summary>
    /// ZonaDetalleAnomalia repeats most of ZonaDetalleRevision's location and periodicity fields
    /// and adds revision, equipment, attribute and resolution fields. Its mapping covers only the
    /// 12 names shared with the location part, so fields such as Atributo, ValorRevision, Resuelta
    /// or CodigoCorrectivo map to "".
    /// </summary>
    public class ZonaDetalleAnomalia : Base<ZonaDetalleAnomalia>, IGetMappedProp, IDisplayName
    {
        public ZonaDetalleAnomalia() { }

        private int _IdObjeto;

        public int IdObjeto
        {
            get { return _IdObjeto; }
          
            set { _IdObjeto = value; }
        }

        private int _idobjzona;

        public int IdObjZona
        {
            get { return _idobjzona; }
          
            set { _idobjzona = value; }
        }

        private string _sistema = "";

        public string Sistema
        {
            get { return _sistema; }
           
            set { _sistema = value; }
        }

        private string _conjunto = "";

        public string Conjunto
        {
            get { return _conjunto; }
         
            set { _conjunto = value; }
        }

        private string _tipoequipamientohijo = "";

        public string TipoEquipamientoHijo
        {
            get { return _tipoequipamientohijo; }
       
            set { _tipoequipamientohijo = value; }
        }

        private int _idobjtipoequipamientosistema;

        public int IdObjTipoEquipamientoSistema
        {
            get { return _idobjtipoequipamientosistema; }
      
            set { _idobjtipoequipamientosistema = value; }
        }

        private int _idobjtipoequipamientohijo;

        public int IdObjTipoEquipamientoHijo
        {
            get { return _idobjtipoequipamientohijo; }
      
            set { _idobjtipoequipamientohijo = value; }
        }

        private string _periodicidad = "";

        public string Periodicidad
        {
            get { return _periodicidad; }
      
            set { _periodicidad = value; }
        }

        private int _idobjperiodicidad;

        public int IdObjPeriodicidad
        {
            get { return _idobjperiodicidad; }
         
            set { _idobjperiodicidad = value; }
        }

        private int _idobjcentro;

        public int IdObjCentro
        {
            get { return _idobjcentro; }
        
            set { _idobjcentro = value; }
        }

        /// <summary>
        /// There is no initializer here, unlike the surrounding strings, so FechaPrevista is null
        /// until set.
        /// </summary>
        private string _fechaPrevista;

        public string FechaPrevista
        {
            get { return _fechaPrevista; }
         
            set { _fechaPrevista = value; }
        }

        private int _idrevisionplanificada;

        public int IdRevisionPlanificada
        {
            get { return _idrevisionplanificada; }
        
            set { _idrevisionplanificada = value; }
        }

        /// <summary>
        /// An int that starts at 0; the esZona enum in ZonaDetalleRevision defines 1 as its only
        /// member.
        /// </summary>
        private int _eszona;

        public int EsZona
        {
            get { return _eszona; }
        
            set { _eszona = value; }
        }

        private int _idobjgrupoequipamiento;

        public int IdObjGrupoEquipamiento
        {
            get { return _idobjgrupoequipamiento; }
         
            set { _idobjgrupoequipamiento = value; }
        }

        /// <summary>
        /// This id has no case in GetMappedProp, so it is filled only by direct assignment.
        /// </summary>
        private int _idobjrevision;

        public int IdObjRevision
        {
            get { return _idobjrevision; }
        
            set { _idobjrevision = value; }
        }

        private int _idobjequipamiento;

        public int IdObjEquipamiento
        {
            get { return _idobjequipamiento; }
          
            set { _idobjequipamiento = value; }
        }

        private int _idobjresultadorevision;

        public int IdObjResultadoRevision
        {
            get { return _idobjresultadorevision; }
   
            set { _idobjresultadorevision = value; }
        }

        private int _idobjatributorevision;

        public int IdObjAtributoRevision
        {
            get { return _idobjatributorevision; }
       
            set { _idobjatributorevision = value; }
        }

        private string _atributo = "";

        public string Atributo
        {
            get { return _atributo; }
      
            set { _atributo = value; }
        }

        private string _valorrevision = "";

        public string ValorRevision
        {
            get { return _valorrevision; }
         
            set { _valorrevision = value; }
        }
              
        /// <summary>
        /// Resuelta is a byte, so it holds 0 to 255 and starts at 0, whereas GrupoSeleccionAnomalia
        /// uses a bool for a similar yes/no value.
        /// </summary>
        private byte _resuelta;

        public byte Resuelta
        {
            get { return _resuelta; }
        
            set { _resuelta = value; }
        }

        private string _codigorevision = "";

        public string CodigoRevision
        {
            get { return _codigorevision; }
         
            set { _codigorevision = value; }
        }

        /// <summary>
        /// CodigoCorrectivo starts empty and has no mapping case, as do CodigoRevision and the
        /// other fields after IdObjGrupoEquipamiento.
        /// </summary>
        private string _codigocorrectivo = "";

        public string CodigoCorrectivo
        {
            get { return _codigocorrectivo; }
          
            set { _codigocorrectivo = value; }
        }


        /// <summary>
        /// For example, "Id_Obj_Tipo_Equipamiento_Hijo" normalizes to "idobjtipoequipamientohijo"
        /// and returns "IdObjTipoEquipamientoHijo". "idobjrevision" matches no case and returns "",
        /// even though the class has that property. Null throws at Trim.
        /// </summary>
        string IGetMappedProp.GetMappedProp(string pFieldName)
        {
            string strProp = "";
            switch (pFieldName.Trim().Replace("_", "").ToLower())
            {
                case "idobjeto":
                    strProp = "IdObjeto";
                    break;

                case "idobjcentro":
                    strProp = "IdObjCentro";
                    break;

                case "idobjtipoequipamientohijo":
                    strProp = "IdObjTipoEquipamientoHijo";
                    break;

                case "tipoequipamientohijo":
                    strProp = "TipoEquipamientoHijo";
                    break;

                case "idobjtipoequipamientosistema":
                    strProp = "IdObjTipoEquipamientoSistema";
                    break;

                case "idobjzona":
                    strProp = "IdObjZona";
                    break;

                case "idobjgrupoequipamiento":
                    strProp = "IdObjGrupoEquipamiento";
                    break;

                case "sistema":
                    strProp = "Sistema";
                    break;

                case "periodicidad":
                    strProp = "Periodicidad";
                    break;

                case "idobjperiodicidad":
                    strProp = "IdObjPeriodicidad";
                    break;

                case "fechaprevista":
                    strProp = "FechaPrevista";
                    break;
                                
                case "eszona":
                    strProp = "EsZona";
                    break;

                
            }
            return strProp;
        }
        /// <summary>
        /// Returns the argument unchanged, with no lookup.
        /// </summary>
        string IDisplayName.DisplayName(string strPropiedad)
        {
            return strPropiedad;
        }
    }

    /// <summary>
    /// ZonaGrupoDetalleAnomalia holds grouped anomaly data, with equipment counts and a
    /// heritable-system flag, but its mapping recognises only IdObjeto. All its other properties
    /// must be set directly.
    /// </summary>
    public class ZonaGrupoDetalleAnomalia : Base<ZonaGrupoDetalleAnomalia>, IGetMappedProp, IDisplayName
    {
        public ZonaGrupoDetalleAnomalia() { }

        private int _IdObjeto;

        public int IdObjeto
        {
            get { return _IdObjeto; }
          
            set { _IdObjeto = value; }
        }

        private int _idobjzona;

        public int IdObjZona
        {
            get { return _idobjzona; }
         
            set { _idobjzona = value; }
        }

        private string _sistema = "";

        public string Sistema
        {
            get { return _sistema; }
       
            set { _sistema = value; }
        }

        private string _tipoequipamientohijo = "";

        public string TipoEquipamientoHijo
        {
            get { return _tipoequipamientohijo; }
        
            set { _tipoequipamientohijo = value; }
        }

        private int _idobjtipoequipamientosistema;

        public int IdObjTipoEquipamientoSistema
        {
            get { return _idobjtipoequipamientosistema; }
    
            set { _idobjtipoequipamientosistema = value; }
        }

        private int _idobjtipoequipamientohijo;

        public int IdObjTipoEquipamientoHijo
        {
            get { return _idobjtipoequipamientohijo; }
    
            set { _idobjtipoequipamientohijo = value; }
        }

        private string _periodicidad = "";

        public string Periodicidad
        {
            get { return _periodicidad; }
   
            set { _periodicidad = value; }
        }

        private int _idobjperiodicidad;

        public int IdObjPeriodicidad
        {
            get { return _idobjperiodicidad; }
       
            set { _idobjperiodicidad = value; }
        }

        private int _idobjcentro;

        public int IdObjCentro
        {
            get { return _idobjcentro; }
        
            set { _idobjcentro = value; }
        }

        private int _idrevisionplanificada;

        public int IdRevisionPlanificada
        {
            get { return _idrevisionplanificada; }
        
            set { _idrevisionplanificada = value; }
        }

        private int _eszona;

        public int EsZona
        {
            get { return _eszona; }
       
            set { _eszona = value; }
        }

        private int _idobjgrupoequipamiento;

        public int IdObjGrupoEquipamiento
        {
            get { return _idobjgrupoequipamiento; }
         
            set { _idobjgrupoequipamiento = value; }
        }

        private int _idobjrevision;

        public int IdObjRevision
        {
            get { return _idobjrevision; }
          
            set { _idobjrevision = value; }
        }
     
        private int _idobjatributorevision;

        public int IdObjAtributoRevision
        {
            get { return _idobjatributorevision; }
         
            set { _idobjatributorevision = value; }
        }

        private string _atributo = "";

        public string Atributo
        {
            get { return _atributo; }
         
            set { _atributo = value; }
        }

        private string _codigorevision = "";

        public string CodigoRevision
        {
           get { return _codigorevision; }
        
            set { _codigorevision = value; }
        }


        private string _valorrevision = "";

        public string ValorRevision
        {
            get { return _valorrevision; }
  
            set { _valorrevision = value; }
        }

        /// <summary>
        /// A plain int with no range check, so it can be set to any value, including a negative
        /// one.
        /// </summary>
        private int _cantequiposanomalia;

        public int CantEquiposAnomalia
        {
            get { return _cantequiposanomalia; }
      
            set { _cantequiposanomalia = value; }
        }

        /// <summary>
        /// Starts at 0. No code here ties this value to CantEquiposAnomalia; each count is set on
        /// its own.
        /// </summary>
        private int _cantequiposencorrectivo;

        public int CantEquiposEnCorrectivo
        {
            get { return _cantequiposencorrectivo; }
        
            set { _cantequiposencorrectivo = value; }
        }

        /// <summary>
        /// Starts false, and there is no mapping case for it.
        /// </summary>
        private bool _sistemaheredable;

        public bool SistemaHeredable
        {
            get { return _sistemaheredable; }
        
            set { _sistemaheredable = value; }
        }
        
        /// <summary>
        /// Only "idobjeto", after trimming, removing underscores and lower-casing, returns a
        /// property name. For example, "Id_Obj_Zona" returns "", although the class has IdObjZona.
        /// </summary>
        string IGetMappedProp.GetMappedProp(string pFieldName)
        {
            string strProp = "";
            if (pFieldName.Trim().Replace("_", "").ToLower() == "idobjeto")
            {
                strProp = "IdObjeto";
            }
            return strProp;
        }
        /// <summary>
        /// Pass-through: the display label is the property name itself.
        /// </summary>
        string IDisplayName.DisplayName(string strPropiedad)
        {
            return strPropiedad;
        }
    }

    /// <summary>
    /// GrupoSeleccionAnomalia mixes scalar fields with two DataRow references. Its mapping
    /// recognises only IdObjeto, so the rows and the other fields are filled by direct assignment.
    /// </summary>
    public class GrupoSeleccionAnomalia : Base<GrupoSeleccionAnomalia>, IGetMappedProp, IDisplayName
    {
        public GrupoSeleccionAnomalia() { }

        private int _IdObjeto;

        public int IdObjeto
        {
            get { return _IdObjeto; }
       
            set { _IdObjeto = value; }
        }

        private int _idobjzona;

        public int IdObjZona
        {
            get { return _idobjzona; }
        
            set { _idobjzona = value; }
        }

        private string _periodicidad = "";

        public string Periodicidad
        {
            get { return _periodicidad; }
       
            set { _periodicidad = value; }
        }

        private int _idobjperiodicidad;

        public int IdObjPeriodicidad
        {
            get { return _idobjperiodicidad; }
        
            set { _idobjperiodicidad = value; }
        }

        private int _idobjcentro;

        public int IdObjCentro
        {
            get { return _idobjcentro; }
        
            set { _idobjcentro = value; }
        }

        private int _idrevisionplanificada;

        public int IdRevisionPlanificada
        {
            get { return _idrevisionplanificada; }
     
            set { _idrevisionplanificada = value; }
        }

        private int _idobjatributorevision;

        public int IdObjAtributoRevision
        {
            get { return _idobjatributorevision; }
       
            set { _idobjatributorevision = value; }
        }

        private string _atributo = "";

        public string Atributo
        {
            get { return _atributo; }
        
            set { _atributo = value; }
        }

        private int _idobjtipoequipamiento;

        public int IdObjTipoEquipamiento
        {
            get { return _idobjtipoequipamiento; }
       
            set { _idobjtipoequipamiento = value; }
        }

        private string _codigoaccioncorrectiva = "";

        public string CodigoAccionCorrectiva
        {
           get { return _codigoaccioncorrectiva; }
        
            set { _codigoaccioncorrectiva = value; }
        }

        /// <summary>
        /// A bool that starts false; compare it with the byte Resuelta in ZonaDetalleAnomalia.
        /// </summary>
        private bool _solucionada;

        public bool Solucionada
        {
            get { return _solucionada; }
        
            set { _solucionada = value; }
        }

        /// <summary>
        /// DataRow is a reference type, so the setter stores a reference to the caller's row, and
        /// changes made through either reference show in both.
        /// </summary>
        private System.Data.DataRow _equipamiento;

        public System.Data.DataRow Equipamiento
        {
            get { return _equipamiento; }
         
            set { _equipamiento = value; }
        }

        /// <summary>
        /// This field and the property below are typed as DataRow, not as the ZonaDetalleAnomalia
        /// class in this namespace, even though the property has the same name as that class.
        /// </summary>
        private System.Data.DataRow _zonadetalleanomalia;

        public System.Data.DataRow ZonaDetalleAnomalia
        {
            get { return _zonadetalleanomalia; }
    
            set { _zonadetalleanomalia = value; }
        }

        /// <summary>
        /// Only a name that normalizes to "idobjeto" maps to a property; all others return "". A
        /// null name throws at Trim.
        /// </summary>
        string IGetMappedProp.GetMappedProp(string pFieldName)
        {
            string strProp = "";
            if (pFieldName.Trim().Replace("_", "").ToLower() == "idobjeto")
            {
                strProp = "IdObjeto";
            }
            return strProp;
        }
        string IDisplayName.DisplayName(string strPropiedad)
        {
            return strPropiedad;
        }
    }

    /// <summary>
    /// AccionCorrectivaImagen has the same single-id shape as AccionCorrectivaEquipamientoImagen,
    /// and its mapping recognises only IdObjeto.
    /// </summary>
    public class AccionCorrectivaImagen : Base<AccionCorrectivaImagen>, IGetMappedProp, IDisplayName
    {
        public AccionCorrectivaImagen() { }

        private int _idObjeto;

        public int IdObjeto
        {
            get { return _idObjeto; }
       
            set { _idObjeto = value; }
        }
      
        /// <summary>
        /// For example, "Id_Objeto" returns "IdObjeto", while "IdObjAccionCorrectiva" returns ""
        /// because this class has no such property.
        /// </summary>
        string IGetMappedProp.GetMappedProp(string pFieldName)
        {
            string strProp = "";
            if (pFieldName.Trim().Replace("_", "").ToLower() == "idobjeto")
            {
                strProp = "IdObjeto";
            }
            return strProp;
        }
        string IDisplayName.DisplayName(string strPropiedad)
        {
            return strPropiedad;
        }
    }
    /// <summary>
    /// Aviso has the same fields as AccionCorrectiva minus CodigoRevision and IdObjZona_Centro, and
    /// it maps the five names it does have.
    /// </summary>
    public class Aviso : Base<Aviso>, IGetMappedProp, IDisplayName
    {
        public Aviso() { }

        private int _idObjeto;

        public int IdObjeto
        {
            get { return _idObjeto; }
        
            set { _idObjeto = value; }
        }

        private System.DateTime _fecharegistro;

        public System.DateTime FechaRegistro
        {
            get { return _fecharegistro; }
          
            set { _fecharegistro = value; }
        }

        private string _codigo = "";

        public string Codigo
        {
            get { return _codigo; }
       
            set { _codigo = value; }
        }

        private int _idObjTipoEquipamiento;

        public int IdObjTipoEquipamiento
        {
            get { return _idObjTipoEquipamiento; }
       
            set { _idObjTipoEquipamiento = value; }
        }

        private int _IdObjCentro;

        public int IdObjCentro
        {
            get { return _IdObjCentro; }
      
            set { _IdObjCentro = value; }
        }

        /// <summary>
        /// For example, " Fecha_Registro" trims to "Fecha_Registro", normalizes to "fecharegistro"
        /// and returns "FechaRegistro". An unknown name returns "", and null throws at Trim.
        /// </summary>
        string IGetMappedProp.GetMappedProp(string pFieldName)
        {
            string strProp = "";
            switch (pFieldName.Trim().Replace("_", "").ToLower())
            {
                case "idobjeto":
                    strProp = "IdObjeto";
                    break;

                case "fecharegistro":
                    strProp = "FechaRegistro";
                    break;

                case "codigo":
                    strProp = "Codigo";
                    break;

                case "idobjcentro":
                    strProp = "IdObjCentro";
                    break;

                case "idobjtipoequipamiento":
                    strProp = "IdObjTipoEquipamiento";
                    break;

              
            }
            return strProp;
        }
        string IDisplayName.DisplayName(string strPropiedad)
        {
            return strPropiedad;
        }
    }

    /// <summary>
    /// ProcesoPeriodico holds two int ids, and both are reachable through GetMappedProp.
    /// </summary>
    public class ProcesoPeriodico : Base<ProcesoPeriodico>, IGetMappedProp, IDisplayName
    {
        public ProcesoPeriodico() { }

        private int _idObjeto;

        public int IdObjeto
        {
            get { return _idObjeto; }
        
            set { _idObjeto = value; }
        }

        private int _idObjTipoEquipamiento;

        public int IdObjTipoEquipamiento
        {
            get { return _idObjTipoEquipamiento; }
        
            set { _idObjTipoEquipamiento = value; }
        }

        /// <summary>
        /// Recognises "idobjeto" and "idobjtipoequipamiento" after normalization, so
        /// "Id_Obj_Tipo_Equipamiento" returns "IdObjTipoEquipamiento". Every other name, including
        /// "", returns "".
        /// </summary>
        string IGetMappedProp.GetMappedProp(string pFieldName)
        {
            string strProp = "";
            switch (pFieldName.Trim().Replace("_", "").ToLower())
            {
                case "idobjeto":
                    strProp = "IdObjeto";
                    break;

                case "idobjtipoequipamiento":
                    strProp = "IdObjTipoEquipamiento";
                    break;

            }
            return strProp;
        }
        /// <summary>
        /// Returns the argument as given; no label for this class is translated or accented.
        /// </summary>
        string IDisplayName.DisplayName(string strPropiedad)
        {
            return strPropiedad;
        }
    }
}
