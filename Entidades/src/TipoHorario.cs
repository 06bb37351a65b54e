/*
 * Holds an id, a code, a description, a product id kept as text under the name idObjProducto, and
 * a Predeterminado byte. GetMappedProp maps lowercase field names to these properties, and
 * DisplayName returns names as given.
 */
using Datos;
namespace Entidades;

public class TipoHorario : Base<TipoHorario>, IGetMappedProp, IDisplayName
{
	#region TipoHorario
	
  int idobjeto;
  public int IdObjeto
  {
    get
    {
      return idobjeto;
    }
    set
    {
      if (idobjeto != value) idobjeto = value;
    }
  }
 
    private string _codigo = "";
    public string Codigo { get { return _codigo; } set { _codigo = value; } }


    private string _descripcion = "";
    public string Descripcion { get { return _descripcion; } set { _descripcion = value; } }
 

    /// <summary>
    /// Starts as an empty string; the property name begins with a lowercase letter, and
    /// GetMappedProp returns that exact spelling.
    /// </summary>
    private string _idobjproducto = "";
    public string idObjProducto { get { return _idobjproducto; } set { _idobjproducto = value; } }

  /// <summary>
  /// A byte starting at 0; nothing here limits its value.
  /// </summary>
  byte _predeterminado;
  public byte Predeterminado { get { return _predeterminado; } set { if (_predeterminado != value) _predeterminado = value; } }
	#endregion

	#region IGetMappedProp
    /// <summary>
    /// Trims and removes underscores but does not lowercase, so "id_obj_producto" gives
    /// "idObjProducto" while "IdObjProducto" gives an empty string.
    /// </summary>
    string IGetMappedProp.GetMappedProp(string pFieldName)
    {
      string result = "";
      switch (pFieldName.Trim().Replace("_", ""))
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
        case "idobjproducto":
          result = "idObjProducto";
          break;
        case "predeterminado":
          result = "Predeterminado";
          break;

      }

    



   
     
      return result;
    }

    /// <summary>
    /// Returns the input, trimmed only when it trims to "Descripcion".
    /// </summary>
    string IDisplayName.DisplayName(string strPropiedad)
    {
      string result = strPropiedad;
      string pr = strPropiedad.Trim();
      if (pr == "Descripcion")
      {
        result = "Descripcion";
      }
      else
      {
        result = strPropiedad;
      }
      return result;
    }
	#endregion

}
