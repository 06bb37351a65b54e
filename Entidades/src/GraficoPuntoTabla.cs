/*
 * Holds only an integer id. GetMappedProp recognises that single field, and DisplayName returns
 * every name unchanged.
 */
using Datos;
using Entidades;
namespace Entidades;

public class GraficoPuntoTabla : Base<GraficoPuntoTabla>, IGetMappedProp, IDisplayName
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
  public GraficoPuntoTabla()
  {
       
  }
  #endregion
 
 
  #region IGetMappedProp

  /// <summary>
  /// Case is kept: only "idobjeto", with optional underscores or surrounding spaces, maps to
  /// "IdObjeto"; everything else gives an empty string.
  /// </summary>
  string IGetMappedProp.GetMappedProp(string pFieldName)
  {
    string result = "";
    switch (pFieldName.Trim().Replace("_", ""))
    {
      case "idobjeto":
        result = "IdObjeto";
        break;
    }
    return result;
  }

  /// <summary>
  /// The switch has only a default branch, so the untrimmed input always comes back.
  /// </summary>
  string IDisplayName.DisplayName(string strPropiedad)
  {
    string result = strPropiedad;
    string pr = strPropiedad.Trim();
    switch (pr)
    {
      default:
        result = strPropiedad;
        break;
    }
    return result;
  }
  #endregion
}
