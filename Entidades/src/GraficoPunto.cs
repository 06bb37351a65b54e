/******************************************************************
 * Clase Entidades.GraficoPunto                                
 * Descripcion: Entidad de negocio para la tabla GraficoPunto (IdObjeto int[int] )
 ******************************************************************/
using System;
using Datos;
namespace Entidades;


/// <summary>
/// Clase GraficoPunto con todos los campos de la tabla GraficoPunto  
/// </summary> 
public class GraficoPunto : Base<GraficoPunto>, IGetMappedProp, IDisplayName
{
	#region Campos de la clase
	private int _idObjeto;
	#endregion Campos de la clase
	#region Constructores de la clase
	/// <summary>
	/// Entity with only an identifier. It exposes no other data.
	/// </summary>
	public GraficoPunto()
		: base()
	{							
	}
	#endregion Constructores de la clase

	#region Zona de campos públicos de la clase Entidades.GraficoPunto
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
		// No ToLower here, so matching is case-sensitive. "IdObjeto" or "ID_OBJETO" return "", and
		// only lowercase "idobjeto" or "id_objeto" map.
		string propiedad = pFieldName.Trim().Replace("_","");
		if (propiedad == "idobjeto"){
			mappedField = "IdObjeto";
		}
		return mappedField;
	}

	/// <summary>
	/// Always returns the name unchanged. The trimmed copy is computed but not used.
	/// </summary>
	string IDisplayName.DisplayName(string strPropiedad)
	{
		string DisplayName = strPropiedad;
		string propiedad = strPropiedad.Trim();
		
			DisplayName = strPropiedad;
		return DisplayName;
	}
	#endregion Zona de campos públicos de la clase Entidades.GraficoPunto

} // fin de la clase Entidades.GraficoPunto 
