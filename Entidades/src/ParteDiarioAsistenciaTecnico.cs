/*
 * Holds only an integer id. GetMappedProp maps case-insensitive variants of "idobjeto" to
 * "IdObjeto" and returns an empty string for anything else. DisplayName returns its input
 * unchanged.
 */
using Datos;
namespace Entidades;

public class ParteDiarioAsistenciaTecnico : Base<ParteDiarioAsistenciaTecnico>, IGetMappedProp, IDisplayName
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
  #endregion
  #region Constructores
  public ParteDiarioAsistenciaTecnico()
  {
       
  }
  
  #endregion
  #region getMappedProp
  /// <summary>
  /// For example, "ID_OBJETO " becomes "idobjeto" after trimming, removing underscores and
  /// lowercasing, and so maps to "IdObjeto".
  /// </summary>
  string IGetMappedProp.GetMappedProp(string pFieldName)
  {
    string result = "";
    switch (pFieldName.Trim().Replace("_", "").ToLower())
    {
      case "idobjeto":
        result = "IdObjeto";
        break;
        }

    return result;
  }
  #endregion

  #region IDisplayName.DisplayName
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
