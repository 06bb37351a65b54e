/******************************************************************
 * Clase Entidades.SAP_Config                                
 * Descripcion: Entidad de negocio para la tabla SAP_Config (IdObjeto int[int] )
 ******************************************************************/
using System;
using Datos;
namespace Entidades;


/// <summary>
/// Clase SAP_Config con todos los campos de la tabla SAP_Config  
/// </summary> 
public class SAP_Config : Base<SAP_Config>, IGetMappedProp, IDisplayName
{
	#region Campos de la clase
	/// <summary>
	/// Integration settings row. It holds the endpoints used to post hours and to create orders.
	/// </summary>
	private int _idObjeto;
	/// <summary>
	/// The URLs start as "", so an unloaded configuration gives empty strings, never null.
	/// </summary>
	private string _urlapiimputarhora = "";
	private string _urlapicrearorden = "";
	#endregion Campos de la clase
	#region Constructores de la clase
	public SAP_Config()
		: base()
	{							
	}
	#endregion Constructores de la clase

	#region Zona de campos públicos de la clase Entidades.SAP_Config
	public int IdObjeto { 
		get { return _idObjeto; } 
		set { _idObjeto = value; }
	}
	public string UrlApiImputarHora { 
		get { return _urlapiimputarhora; } 
		set { _urlapiimputarhora = value; }
	}
	public string UrlApiCrearOrden { 
		get { return _urlapicrearorden; } 
		set { _urlapicrearorden = value; }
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
		// "Url_Api_Imputar_Hora" or "URLAPIIMPUTARHORA" both map to UrlApiImputarHora once
		// normalised.
		switch (pFieldName.Trim().Replace("_","").ToLower())
		{
			case "idobjeto":
				mappedField = "IdObjeto";
				break;
            case "urlapiimputarhora":
				mappedField = "UrlApiImputarHora";
				break;
            case "urlapicrearorden":
				mappedField = "UrlApiCrearOrden";
				break;
		}
		return mappedField;
	}

	/// <summary>
	/// Always returns the input. These settings have no display labels.
	/// </summary>
	string IDisplayName.DisplayName(string strPropiedad)
	{
		string DisplayName = strPropiedad;
		string propiedad = strPropiedad.Trim();
		
			DisplayName = strPropiedad;
		return DisplayName;
	}
	#endregion Zona de campos públicos de la clase Entidades.SAP_Config

} // fin de la clase Entidades.SAP_Config 
