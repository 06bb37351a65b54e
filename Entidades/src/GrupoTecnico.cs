/*
 * Holds an id, a description, a code and an Activo byte that starts at 1. Nombre is a read-only
 * alias of Descripcion.
 */
using Datos;
namespace Entidades;

public class GrupoTecnico : Base<GrupoTecnico>, IGetMappedProp, IDisplayName
{
	#region GrupoTecnico
	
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

    /// <summary>The group's code and its name (the description) as the corrective form shows them.</summary>
    public string Codigo { get; set; }
    /// <summary>
    /// Always equals Descripcion; it has no field of its own and cannot be set.
    /// </summary>
    public string Nombre
    {
        get { return Descripcion; }
    }

      private byte _activo = 1;
    public byte Activo
    {
		get { return _activo; } 
        set
        {
			if(_activo != value) 
				_activo = value;
        }
    }

	#endregion

	#region IGetMappedProp
    /// <summary>
    /// Case-insensitive after trimming and removing underscores. Codigo and Nombre have no entry,
    /// so their names give an empty string.
    /// </summary>
    string IGetMappedProp.GetMappedProp(string pFieldName)
    {
      string result = "";
      switch (pFieldName.Trim().Replace("_", "").ToLower())
      {
        case "idobjeto":
          result = "IdObjeto";
          break;
        case "descripcion":
          result = "Descripcion";
          break;
        case "activo":
          result = "Activo";
          break;
      
      }





      return result;
    }

    /// <summary>
    /// Every input is returned as is; the trimmed copy is not used.
    /// </summary>
    string IDisplayName.DisplayName(string strPropiedad)
    {
      string result = strPropiedad;
      string pr = strPropiedad.Trim();
   
      result = strPropiedad;
    
      return result;
    }
	#endregion

}
