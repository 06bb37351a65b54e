/******************************************************************
 * Clase Entidades.StockMovilComponenteKit                                
 * Descripcion: Entidad de negocio para la tabla StockMovilComponenteKit (IdObjeto int[int] )
 ******************************************************************/
using System;
using Datos;
namespace Entidades;


/// <summary>
/// Clase StockMovilComponenteKit con todos los campos de la tabla StockMovilComponenteKit  
/// </summary> 
public class StockMovilComponenteKit : Base<StockMovilComponenteKit>, IGetMappedProp, IDisplayName
{
	#region Campos de la clase
	/// <summary>
	/// Kit component entity. It exposes only IdObjeto as a property.
	/// </summary>
	private int _idObjeto;
	#endregion Campos de la clase
	#region Constructores de la clase
	public StockMovilComponenteKit()
		: base()
	{							
	}




	#endregion Constructores de la clase

	#region Zona de campos públicos de la clase Entidades.StockMovilComponenteKit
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
		// Case-insensitive; only "idobjeto" is mapped, to the IdObjeto property.
		string propiedad = pFieldName.Trim().Replace("_","").ToLowerInvariant();
		if (propiedad == "idobjeto"){
			mappedField = "IdObjeto";
		}
		return mappedField;
	}

	string IDisplayName.DisplayName(string strPropiedad)
	{
		string DisplayName = strPropiedad;
		string propiedad = strPropiedad.Trim();
		// Only lowercase "descripcion" gets the accented label. Other names are returned as given.
		if (propiedad == "descripcion"){
			DisplayName = "Descripción";
		} else {
			DisplayName = strPropiedad;
		}
		return DisplayName;
	}
	#endregion Zona de campos públicos de la clase Entidades.StockMovilComponenteKit

    /// <summary>
    /// This constructor ignores both arguments and leaves IdObjeto at 0.
    /// </summary>
    public StockMovilComponenteKit(string nombre, string descripcion)
    {}
    } // fin de la clase Entidades.StockMovilComponenteKit 
