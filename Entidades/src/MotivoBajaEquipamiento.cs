/*
 * Holds an id and a description. GetMappedProp maps lowercase field names to them, and DisplayName
 * returns names as given.
 */
using Datos;
namespace Entidades;

public class MotivoBajaEquipamiento : Base<MotivoBajaEquipamiento>, IGetMappedProp, IDisplayName
{
	#region MotivoBajaEquipamiento
	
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

    private string _descripcion = "";
    public string Descripcion { get { return _descripcion; } set { _descripcion= value; } }
 

  
    #endregion

	#region IGetMappedProp
    /// <summary>
    /// Trims and removes underscores without lowercasing, so only lowercase names such as
    /// "id_objeto" match; "Descripcion" gives an empty string.
    /// </summary>
    string IGetMappedProp.GetMappedProp(string pFieldName)
    {
      string result = "";
      switch (pFieldName.Trim().Replace("_", ""))
      {
        case "idobjeto":
          result = "IdObjeto";
          break;
        case "descripcion":
          result = "Descripcion";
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
