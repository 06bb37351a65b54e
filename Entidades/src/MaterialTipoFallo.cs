/******************************************************************
 * Clase Entidades.MaterialTipoFallo                                
 * Descripcion: Entidad de negocio para la tabla MaterialTipoFallo (IdObjeto int[int] )
 ******************************************************************/
using System;
using Datos;
namespace Entidades;


/// <summary>
/// Clase MaterialTipoFallo con todos los campos de la tabla MaterialTipoFallo  
/// </summary> 
public class MaterialTipoFallo : Base<MaterialTipoFallo>, IGetMappedProp, IDisplayName
{
	#region Campos de la clase
	/// <summary>
	/// Failure-type entity that holds only its identifier.
	/// </summary>
	private int _idObjeto;
	#endregion Campos de la clase
	#region Constructores de la clase
	public MaterialTipoFallo()
		: base()
	{							
	}
	#endregion Constructores de la clase

	#region Zona de campos públicos de la clase Entidades.MaterialTipoFallo
	public int IdObjeto { 
		get { return _idObjeto; } 
		set { _idObjeto = value; }
	}



	/// <summary>
	/// Devuelve un string con el nombre "mapeado" de la propiedad indicada por parámetro.
	/// </summary>
	/// <remarks>
	/// Por ejemplo:
	///			Ventas.Factura.Numero -> Numero en tabla ventas.Factura.
	///		o Entidades.Persona.Nombre -> Nombre en tabla Entidades.Persona.
 	/// 	o Entidades.PersonaEmpleado.Nombre -> Nombre en tabla Entidades.Persona.
 	/// </remarks>
	string IGetMappedProp.GetMappedProp(string pFieldName)
	{
		string mappedField = "";
		// No ToLower, so only lowercase "idobjeto" or "id_objeto" map. "IdObjeto" returns "".
		string propiedad = pFieldName.Trim().Replace("_","");
		if (propiedad == "idobjeto"){
			mappedField = "IdObjeto";
		}
		return mappedField;
	}

	/// <summary>
	/// Pass-through display name.
	/// </summary>
	string IDisplayName.DisplayName(string strPropiedad)
	{
		string DisplayName = strPropiedad;
		string propiedad = strPropiedad.Trim();
		
			DisplayName = strPropiedad;
		return DisplayName;
	}
	#endregion Zona de campos públicos de la clase Entidades.MaterialTipoFallo

} // fin de la clase Entidades.MaterialTipoFallo 
