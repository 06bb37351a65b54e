/*
 * Area holds an integer id, a code and a description and implements two lookups on them.
 * GetMappedProp turns a loosely written field name into one of those property names. DisplayName
 * gives accented labels for two of them.
 */
using Datos;

namespace Entidades
{
  public class Area : Base<Area>, IGetMappedProp, IDisplayName
  {

    #region Campos/Propiedades
    int _IdObjeto;
    public int IdObjeto { get { return _IdObjeto; } set { if (_IdObjeto != value) _IdObjeto = value; } }

    string _codigo;
    public string Codigo { get { return _codigo; } set { if (_codigo != value) _codigo = value; } }

    string _descripcion;
    public string Descripcion { get { return _descripcion; } set { if (_descripcion != value) _descripcion = value; } }
    #endregion
    #region Constructores
    public Area()
    {
       
    }

    #endregion
    #region getMappedProp
    /// <summary>
    /// The input is trimmed, stripped of underscores and lowercased before matching, so "
    /// ID_Objeto" gives "IdObjeto"; any name not listed returns an empty string.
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
      }
      return result;
    }
    #endregion

    #region IDisplayName.DisplayName

    /// <summary>
    /// Matches the trimmed name exactly and case-sensitively; anything other than "Codigo" or
    /// "Descripcion" comes back as given.
    /// </summary>
    string IDisplayName.DisplayName(string strPropiedad)
    {
      string result = strPropiedad;
      switch (strPropiedad.Trim())
      {
        case "Codigo":
          result = "Código";
          break;
        case "Descripcion":
          result = "Descripción";
          break;
        default:
          result = strPropiedad;
          break;
      }
      return result;
    }
    #endregion
  }
}
