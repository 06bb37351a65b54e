/******************************************************************
 * Clase Entidades.MaterialPrevisionEntidadListado                                
 * Descripcion: Entidad de negocio para la tabla MaterialPrevisionEntidad (IdObjeto int[int] )
 ******************************************************************/
using System;
using Datos;
namespace Entidades;


/// <summary>
/// Clase MaterialPrevisionEntidadListado con los campos de listado de la tabla MaterialPrevisionEntidad  
/// </summary> 
public class MaterialPrevisionEntidadListado : Base<MaterialPrevisionEntidadListado>, IGetMappedProp, IDisplayName
{
	#region Campos de la clase
	/// <summary>
	/// Listing view of planned material. It pairs planned and consumed units for each product.
	/// </summary>
	private int _IdObjeto;
	private string _IdObjProducto;
	private string _articulo;
	private double _unidadesprevistas;
	private double _unidadesconsumidas;
	private int _identidad;
	private int _tipoentidad;
    /// <summary>
    /// Starts as "" so a row without this column still shows an empty work code, not null.
    /// </summary>
    private string _codigotrabajo = "";
	#endregion Campos de la clase
	#region Constructores de la clase
	public MaterialPrevisionEntidadListado()
		: base()
	{							
	}
	#endregion Constructores de la clase

	#region Zona de campos públicos de la clase Entidades.MaterialPrevisionEntidad
	public int IdObjeto { 
		get { return _IdObjeto; } 
		set { _IdObjeto = value; }
	}
	public string IdObjProducto { 
		get { return _IdObjProducto; } 
		set { _IdObjProducto = value; }
	}
	public string Articulo { 
		get { return _articulo; } 
		set { _articulo = value; }
	}
	public double UnidadesPrevistas { 
		get { return _unidadesprevistas; } 
		set { _unidadesprevistas = value; }
	}
	public double UnidadesConsumidas { 
		get { return _unidadesconsumidas; } 
		set { _unidadesconsumidas = value; }
	}
    public string CodigoTrabajo {
        get { return _codigotrabajo; }
        set { _codigotrabajo = value; }
    }
	/// <summary>
	/// IdEntidad and TipoEntidad together identify the owning entity. The type tells how to read
	/// the id.
	/// </summary>
	public int IdEntidad { 
		get { return _identidad; } 
		set { _identidad = value; }
	}
	public int TipoEntidad { 
		get { return _tipoentidad; } 
		set { _tipoentidad = value; }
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
		// Columns "id_entidad" and "IdEntidad" both normalise to "identidad" and map to IdEntidad.
		switch (pFieldName.Trim().Replace("_","").ToLower())
		{
			case "idobjeto":
				mappedField = "IdObjeto";
				break;
            case "idobjproducto":
				mappedField = "IdObjProducto";
				break;
            case "articulo":
				mappedField = "Articulo";
				break;
            case "unidadesprevistas":
				mappedField = "UnidadesPrevistas";
				break;
            case "unidadesconsumidas":
				mappedField = "UnidadesConsumidas";
				break;
            case "codigotrabajo":
				mappedField = "CodigoTrabajo";
				break;
            case "identidad":
				mappedField = "IdEntidad";
				break;
            case "tipoentidad":
				mappedField = "TipoEntidad";
				break;
		}
		return mappedField;
	}

	string IDisplayName.DisplayName(string strPropiedad)
	{
		string DisplayName = strPropiedad;
		string propiedad = strPropiedad.Trim();
		// Case-sensitive after Trim. "IdObjProducto" passes through unchanged, as does every other
		// name.
		if (propiedad == "idobjproducto"){
			DisplayName = "IdObjProducto";
		} else {
			DisplayName = strPropiedad;
		}
		return DisplayName;
	}
	#endregion Zona de campos públicos de la clase Entidades.MaterialPrevisionEntidad

} // fin de la clase Entidades.MaterialPrevisionEntidadListado 
