using Datos;

namespace Entidades
{
  /// <summary>A product's content type (e.g. "kg bolsa"): the unit it is measured in, first word of its name.</summary>
  public class TipoContenido : Base<TipoContenido>, IGetMappedProp, IDisplayName
  {
    int _IdObjeto;
    public int IdObjeto { get { return _IdObjeto; } set { _IdObjeto = value; } }

    string _nombre = "";
    public string Nombre { get { return _nombre; } set { _nombre = value; } }

    string IGetMappedProp.GetMappedProp(string pFieldName)
    {
      switch (pFieldName.Trim().Replace("_", "").ToLower())
      {
        case "idobjeto": return "IdObjeto";
        case "nombre": return "Nombre";
      }
      return "";
    }

    string IDisplayName.DisplayName(string strPropiedad)
    {
      return strPropiedad;
    }
  }
}
