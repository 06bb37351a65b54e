/******************************************************************
 * Clase Entidades.NAVISION_MasterMind_Planificacion                                
 * Descripcion: Entidad de negocio para la tabla NAVISION_MasterMind_Planificacion (IdObjeto int[int] )
 ******************************************************************/
using System;
using Datos;
namespace Entidades;


/// <summary>
/// Clase NAVISION_MasterMind_Planificacion con todos los campos de la tabla NAVISION_MasterMind_Planificacion  
/// </summary> 
public class NAVISION_MasterMind_Planificacion : Base<NAVISION_MasterMind_Planificacion>, IGetMappedProp, IDisplayName
{
	#region Campos de la clase
	/// <summary>
	/// Entity with only an identifier. GetMappedProp maps nothing but idobjeto.
	/// </summary>
	private int _idObjeto;
	#endregion Campos de la clase
	#region Constructores de la clase
	public NAVISION_MasterMind_Planificacion()
		: base()
	{							
	}
	#endregion Constructores de la clase

	#region Zona de campos públicos de la clase Entidades.NAVISION_MasterMind_Planificacion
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
		// Trim, remove underscores and lowercase, so "Id_Objeto" and "IDOBJETO" both map.
		string propiedad = pFieldName.Trim().Replace("_","").ToLower();
		if (propiedad == "idobjeto"){
			mappedField = "IdObjeto";
		}
		return mappedField;
	}

	/// <summary>
	/// Pass-through. The display name is always the property name given.
	/// </summary>
	string IDisplayName.DisplayName(string strPropiedad)
	{
		string DisplayName = strPropiedad;
		string propiedad = strPropiedad.Trim();
		
			DisplayName = strPropiedad;
		return DisplayName;
	}
	#endregion Zona de campos públicos de la clase Entidades.NAVISION_MasterMind_Planificacion

} // fin de la clase Entidades.NAVISION_MasterMind_Planificacion 
