/******************************************************************
 * Clase Entidades.ConfiguracionAccionCorrectiva                                
 * Descripcion: Entidad de negocio para la tabla ConfiguracionAccionCorrectiva (IdObjeto int[int] )
 ******************************************************************/
using System;
using Datos;
namespace Entidades;


/// <summary>
/// Clase ConfiguracionAccionCorrectiva con todos los campos de la tabla ConfiguracionAccionCorrectiva  
/// </summary> 
public class ConfiguracionAccionCorrectiva : Base<ConfiguracionAccionCorrectiva>,  IGetMappedProp, IDisplayName
{
	#region Campos de la clase
	/// <summary>
	/// Corrective-action configuration row. Activo is a byte flag, not a bool, to match the table
	/// column.
	/// </summary>
	private int _idObjeto;
    private byte _activo;
    /// <summary>
    /// Starts as "" so an unloaded row shows an empty description.
    /// </summary>
    private string _descripcion="";
	#endregion Campos de la clase
	#region Constructores de la clase
	public ConfiguracionAccionCorrectiva()
		: base()
	{							
	}
	#endregion Constructores de la clase

	#region Zona de campos públicos de la clase Entidades.ConfiguracionAccionCorrectiva
	public int IdObjeto { 
		get { return _idObjeto; } 
		set { _idObjeto = value; }
	}
	public string Descripcion { 
		get { return _descripcion; } 
		set { _descripcion = value; }
	}
	public byte Activo { 
		get { return _activo; } 
		set { _activo = value; }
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
		// Normalised matching: "ACTIVO", " activo" and "ac_tivo" all map to Activo.
		switch (pFieldName.Trim().Replace("_","").ToLower())
		{
			case "idobjeto":
				mappedField = "IdObjeto";
				break;
            case "descripcion":
				mappedField = "Descripcion";
				break;
            case "activo":
				mappedField = "Activo";
				break;
		}
		return mappedField;
	}

	/// <summary>
	/// Always returns the input name. No labels are defined for this entity.
	/// </summary>
	string IDisplayName.DisplayName(string strPropiedad)
	{
		string DisplayName = strPropiedad;
		string propiedad = strPropiedad.Trim();
		
			DisplayName = strPropiedad;
		return DisplayName;
	}
	#endregion Zona de campos públicos de la clase Entidades.ConfiguracionAccionCorrectiva

} // fin de la clase Entidades.ConfiguracionAccionCorrectiva 
