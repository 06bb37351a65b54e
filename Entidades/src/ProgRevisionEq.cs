/*
 * Holds integer ids for a centre, a technician group, an equipment type, a periodicity and a zone,
 * with optional Centro, Tecnico, TipoEquipamiento and Periodicidad objects beside them. It also
 * holds a revision code, dates kept as strings, an Activo byte and a starting month. The long
 * constructor fills the fields directly. GetMappedProp maps stored field names onto the
 * properties, and DisplayName labels a few of them.
 */
using Datos;
using Entidades;
namespace Entidades;

public class ProgRevisionEq : Base<ProgRevisionEq>, IGetMappedProp, IDisplayName
{
  #region Campos/Propiedades

    int _IdObjeto;
  public int IdObjeto
  {
    get
    {
      return _IdObjeto;
    }
    set
    {
      if (_IdObjeto != value) _IdObjeto = value;
    }
  }  

    int _idObjCentro;
  public int IdObjCentro
  {
    get
    {
      return _idObjCentro;
    }
    set
    {
      if (_idObjCentro != value) _idObjCentro = value;
    }
  }

    /// <summary>
    /// The object references Centro, Tecnico, TipoEquipamiento and Periodicidad are independent of
    /// the matching id fields: setting one does not change the other.
    /// </summary>
    private Entidades.Centro _Centro;
    public Entidades.Centro Centro { get { return _Centro; } set { _Centro = value; } }

    private Tecnico _Tecnico;
    public Tecnico Tecnico { get { return _Tecnico; } set { _Tecnico = value; } }

    int _idObjGrupoTecnico;
    public int IdObjGrupoTecnico {
      get
      {
        return _idObjGrupoTecnico;
      }
      set
      {
        if (_idObjGrupoTecnico != value)
          _idObjGrupoTecnico = value;
      }
    }

    int _idObjTipoEquipamiento;
  public int IdObjTipoEquipamiento
  {
    get
    {
      return _idObjTipoEquipamiento;
    }
    set
    {
      if (_idObjTipoEquipamiento != value) _idObjTipoEquipamiento = value;
    }
  }  

    private TipoEquipamiento _TipoEquipamiento;
    public TipoEquipamiento TipoEquipamiento { get { return _TipoEquipamiento; } set { _TipoEquipamiento = value; } }

    int _idObjPeriodicidad;
  public int IdObjPeriodicidad
  {
    get
    {
      return _idObjPeriodicidad;
    }
    set
    {
      if (_idObjPeriodicidad != value) _idObjPeriodicidad = value;
    }
  }  

    private Periodicidad _Periodicidad;
    public Periodicidad Periodicidad { get { return _Periodicidad; } set { _Periodicidad = value; } }

    /// <summary>
    /// Unlike the text fields of MaterialRevision, the code starts as null.
    /// </summary>
    private string _codigoRevision;
    public string CodigoRevision { get { return _codigoRevision; } set { _codigoRevision = value; } }

      /// <summary>
      /// Dates are kept as strings, so no format or range is checked here.
      /// </summary>
      string _fechaalta;
  public string FechaAlta { get { return _fechaalta; } set { if (_fechaalta != value) _fechaalta = value; } }

  byte _activo;
  public byte Activo { get { return _activo; } set { if (_activo != value) _activo = value; } }

      string _fechainactivo;
  public string FechaInactivo { get { return _fechainactivo; } set { if (_fechainactivo != value) _fechainactivo = value; } }

      string _fechainiciovigencia;
  public string FechaInicioVigencia { get { return _fechainiciovigencia; } set { if (_fechainiciovigencia != value) _fechainiciovigencia = value; } }

  /// <summary>
  /// Stored under the spelling MesIncioCalculo; no range is enforced.
  /// </summary>
  int _mesinciocalculo;
  public int MesIncioCalculo { get { return _mesinciocalculo; } set { if (_mesinciocalculo != value) _mesinciocalculo = value; } }

    int _IdObjZona;
    public int IdObjZona
    {
      get { return _IdObjZona; } 
        set
        {
            if (_IdObjZona != value) 
                _IdObjZona = value;
        }
    }

    #endregion
    #region constructores
    public ProgRevisionEq() { }
    /// <summary>
    /// Copies each argument into its field without going through the setters. The parameter
    /// IdObjTecnico goes into _idObjGrupoTecnico. IdObjZona, Centro, Tecnico, TipoEquipamiento and
    /// Periodicidad are left at their defaults.
    /// </summary>
    public ProgRevisionEq(int IdObjCentro, int IdObjTecnico, int IdObjTipoEquipamiento, int IdObjPeriodicidad, string CodigoRevision, string FechaAlta, byte Activo, string FechaInactivo, string FechaInicioVigencia, int MesIncioCalculo, int IdObjeto)
      {this._idObjCentro = IdObjCentro;
this._idObjGrupoTecnico = IdObjTecnico;
this._idObjTipoEquipamiento = IdObjTipoEquipamiento;
this._idObjPeriodicidad = IdObjPeriodicidad;
this._codigoRevision = CodigoRevision;
this._fechaalta = FechaAlta;
this._activo = Activo;
this._fechainactivo = FechaInactivo;
this._fechainiciovigencia = FechaInicioVigencia;
this._mesinciocalculo = MesIncioCalculo;
this._IdObjeto = IdObjeto;}

    #endregion

    #region IGetMappedProp
    
    /// <summary>
    /// Case-insensitive after trimming and removing underscores, so "Fecha_Alta" gives "FechaAlta";
    /// names without a case give an empty string.
    /// </summary>
    string IGetMappedProp.GetMappedProp(string pFieldName)
    {
      string result = "";
      switch (pFieldName.Trim().Replace("_", "").ToLower())
      {
        case "idobjeto":
          result = "IdObjeto";          
          break;
           case "idobjcentro":
          result = "IdObjCentro";          
          break;
        // Maps to the group id, which is exposed as
        // IdObjGrupoTecnico.
        case "idobjtecnico":
        case "idobjgrupotecnico":
          result = "IdObjGrupoTecnico";
          break;
        case "idobjtipoequipamiento":
          result = "IdObjTipoEquipamiento";
          break;
                case "idobjperiodicidad":
          result = "IdObjPeriodicidad";          
          break;
           case "codigorevision":
          result = "CodigoRevision";          
          break;
        case "fechaalta":
          result = "FechaAlta";
          break;
        case "activo":
          result = "Activo";
          break;
                case "fechainactivo":
          result = "FechaInactivo";          
          break;
           case "fechainiciovigencia":
          result = "FechaInicioVigencia";          
          break;
        // The target is the property MesIncioCalculo.
        case "mesinciocalculo":
          result = "MesIncioCalculo";
          break;
          case "idobjzona":
          result = "IdObjZona";
          break;
      }




   

      return result;
    }

    /// <summary>
    /// Matches the trimmed name exactly and case-sensitively, so "codigoRevision" gets "Código de
    /// Revisión" but "CodigoRevision" or "FechaInactivo" come back unchanged.
    /// </summary>
    string IDisplayName.DisplayName(string strPropiedad)
    {
      string result = strPropiedad;
      switch (strPropiedad.Trim())
      {
        case "fechainactivo":
          result = "Fecha de Inactivo";
          break;
        case "fechainiciovigencia":
          result = "Fecha de Inicio de Vigencia";
          break;
        case "mesinciocalculo":
          result = "Mes Inicio Cálculo";
          break;
        case "codigoRevision":
          result = "Código de Revisión";
          break;
        default:
          result = strPropiedad;
          break;
      }
      return result;
    }
    #endregion

}
