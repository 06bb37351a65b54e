/*
 * Holds an id, a code, a description and an integer order. GetMappedProp maps lowercase field
 * names to these properties, and DisplayName returns names essentially as given.
 */
using Datos;
namespace Entidades;

public class EstadoCorrectivo : Base<EstadoCorrectivo>, IGetMappedProp, IDisplayName
{
	#region EstadoCorrectivo
	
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
    /// Code and description start as empty strings, so they read as "" rather than null until set.
    /// </summary>
    private string _codigo = "";
    public string Codigo { get { return _codigo; } set { _codigo= value; } }


    private string _descripcion = "";
    public string Descripcion { get { return _descripcion; } set { _descripcion = value; } }

    int _orden;
    public int Orden { get { return _orden; } set { _orden = value; } }
    
    #endregion

	#region IGetMappedProp
    /// <summary>
    /// Trims and removes underscores but keeps case, so "id_objeto" gives "IdObjeto" while
    /// "IdObjeto" gives an empty string.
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
        case "orden":
          result = "Orden";
          break;
      }

      return result;
    }

    /// <summary>
    /// Returns the input unchanged, except that a name which trims to "Descripcion" comes back
    /// trimmed.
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
