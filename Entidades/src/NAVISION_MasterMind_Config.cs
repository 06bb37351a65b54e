/******************************************************************
 * Clase Entidades.NAVISION_MasterMind_Config                                
 * Descripcion: Entidad de negocio para la tabla NAVISION_MasterMind_Config (IdObjeto int[int] )
 ******************************************************************/
using System;
using Datos;
namespace Entidades;


/// <summary>
/// Clase NAVISION_MasterMind_Config con todos los campos de la tabla NAVISION_MasterMind_Config  
/// </summary> 
public class NAVISION_MasterMind_Config : Base<NAVISION_MasterMind_Config>, IGetMappedProp, IDisplayName
{
	#region Campos de la clase
	/// <summary>
	/// Integration configuration entity that holds only its identifier.
	/// </summary>
	private int _idObjeto;
	#endregion Campos de la clase
	#region Constructores de la clase
	public NAVISION_MasterMind_Config()
		: base()
	{							
	}
	#endregion Constructores de la clase

	#region Zona de campos públicos de la clase Entidades.NAVISION_MasterMind_Config
	public int IdObjeto { 
		get { return _idObjeto; } 
		set { _idObjeto = value; }
	}
	/// <summary>1: a MasterMind report is sent when a revision ends; days a closed revision may still be reopened.</summary>
	private int _enviarreportmastermind;
	public int EnviarReportMasterMind { get { return _enviarreportmastermind; } set { _enviarreportmastermind = value; } }
	private int _diaspermitidosreabrirrevision;
	public int DiasPermitidosReAbrirRevision { get { return _diaspermitidosreabrirrevision; } set { _diaspermitidosreabrirrevision = value; } }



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
		// Normalised lookup. Any casing or underscores of "idobjeto" map to IdObjeto, and anything
		// else returns "".
		string propiedad = pFieldName.Trim().Replace("_","").ToLower();
		if (propiedad == "idobjeto"){
			mappedField = "IdObjeto";
		}
		else if (propiedad == "enviarreportmastermind" || propiedad == "diaspermitidosreabrirrevision"){
			mappedField = propiedad == "enviarreportmastermind" ? "EnviarReportMasterMind" : "DiasPermitidosReAbrirRevision";
		}
		return mappedField;
	}

	/// <summary>
	/// No labels. The input is returned as is, with no trimming of the output.
	/// </summary>
	string IDisplayName.DisplayName(string strPropiedad)
	{
		string DisplayName = strPropiedad;
		string propiedad = strPropiedad.Trim();
		
			DisplayName = strPropiedad;
		return DisplayName;
	}
	#endregion Zona de campos públicos de la clase Entidades.NAVISION_MasterMind_Config

} // fin de la clase Entidades.NAVISION_MasterMind_Config 
