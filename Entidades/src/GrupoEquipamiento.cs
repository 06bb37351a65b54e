/*
 * Holds an id, a code, a description and IdObjCentro. GetMappedProp maps loosely written field
 * names to these properties, and DisplayName returns names unchanged.
 */
using Datos;
namespace Entidades;

public class GrupoEquipamiento : Base<GrupoEquipamiento>, IGetMappedProp, IDisplayName
{
  #region Campos/Propiedades
  int _idObjeto;
  public int IdObjeto
  {
    get
    {
      return _idObjeto;
    }
    set
    {
      if (_idObjeto != value) _idObjeto = value;
    }
  }

    /// <summary>
    /// Code and description start as empty strings, so reads give "" rather than null until a
    /// caller sets null.
    /// </summary>
    private string _codigo = "";
    public string Codigo { get { return _codigo; } set { _codigo= value; } }

    private string _descripcion = "";
    public string Descripcion { get { return _descripcion; } set { _descripcion = value; } }

    int _idobjcentro;
    public int IdObjCentro
    {
      get { return _idobjcentro; }
      set { if (_idobjcentro != value) _idobjcentro = value; }
    }
 
  #endregion

  #region Constructores
  public GrupoEquipamiento()
  {
       
  }
  
  #endregion 
 
  #region getMappedProp
  /// <summary>
  /// Trims, removes underscores and lowercases before matching, so "IdObj_Centro" gives
  /// "IdObjCentro"; any other name yields an empty string.
  /// </summary>
  string IGetMappedProp.GetMappedProp(string pFieldName)
  {
    string result = "";
    switch (pFieldName.Trim().Replace("_", "").ToLower())
    {
      case "idobjeto":
        result = "IdObjeto";
        break;
            case "codigo":
                result = "Codigo";
                break;
            case "descripcion":
                result = "Descripcion";
                break;
            case "idobjcentro":
                result = "IdObjCentro";
                break;
        }

    return result;
  }
  #endregion

  #region IDisplayName.DisplayName
  /// <summary>
  /// The switch has only a default branch, so the untrimmed input is always returned.
  /// </summary>
  string IDisplayName.DisplayName(string strPropiedad)
  {
    string result = strPropiedad;
    switch (strPropiedad.Trim())
    {
      default:
        result = strPropiedad;
        break;
    }
    return result;
  }
  #endregion
 
}
