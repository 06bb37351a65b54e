/******************************************************************
 * Clase Entidades.MaterialPrevisionEntidad                                
 * Descripcion: Entidad de negocio para la tabla MaterialPrevisionEntidad (IdObjeto int[int] )
 ******************************************************************/
using System;
using Datos;
namespace Entidades;


/// <summary>
/// Clase MaterialPrevisionEntidad con todos los campos de la tabla MaterialPrevisionEntidad  
/// </summary> 
public class MaterialPrevisionEntidad : Base<MaterialPrevisionEntidadListado>, IGetMappedProp, IDisplayName
{
	#region Campos de la clase
	/// <summary>
	/// Planned material for a revision. Cantidad is a double, so fractional quantities are kept.
	/// </summary>
	private int _IdObjeto;
	private int _idObjRevision;
	/// <summary>
	/// The product identifier is a string, not an int like the other IdObj fields.
	/// </summary>
	private string _IdObjProducto;
	private double _cantidad;
	private int _idObjAccionCorrectiva;
	private int _idObjEquipamiento;
	private string _codigorevision;
	#endregion Campos de la clase
	#region Constructores de la clase
	public MaterialPrevisionEntidad()
		: base()
	{							
	}
	#endregion Constructores de la clase

	#region Zona de campos públicos de la clase Entidades.MaterialPrevisionEntidad
	public int IdObjeto { 
		get { return _IdObjeto; } 
		set { _IdObjeto = value; }
	}
	public int IdObjRevision { 
		get { return _idObjRevision; } 
		set { _idObjRevision = value; }
	}
	public string IdObjProducto { 
		get { return _IdObjProducto; } 
		set { _IdObjProducto = value; }
	}
	public double Cantidad { 
		get { return _cantidad; } 
		set { _cantidad = value; }
	}
	public int IdObjAccionCorrectiva { 
		get { return _idObjAccionCorrectiva; } 
		set { _idObjAccionCorrectiva = value; }
	}
	public int IdObjEquipamiento { 
		get { return _idObjEquipamiento; } 
		set { _idObjEquipamiento = value; }
	}
	public string CodigoRevision { 
		get { return _codigorevision; } 
		set { _codigorevision = value; }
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
		// Underscores are removed and the name is lowered, so "Id_Obj_Producto" matches
		// "idobjproducto".
		switch (pFieldName.Trim().Replace("_","").ToLower())
		{
			case "idobjeto":
				mappedField = "IdObjeto";
				break;
            case "idobjrevision":
				mappedField = "IdObjRevision";
				break;
            case "idobjproducto":
				mappedField = "IdObjProducto";
				break;
            case "cantidad":
				mappedField = "Cantidad";
				break;
            case "idobjaccioncorrectiva":
				mappedField = "IdObjAccionCorrectiva";
				break;
            case "idobjequipamiento":
				mappedField = "IdObjEquipamiento";
				break;
            case "codigorevision":
				mappedField = "CodigoRevision";
				break;
		}
		return mappedField;
	}

	string IDisplayName.DisplayName(string strPropiedad)
	{
		string DisplayName = strPropiedad;
		string propiedad = strPropiedad.Trim();
		// Only the exact trimmed lowercase "idobjproducto" matches. Its label equals the property
		// name, so the result is just the canonical casing.
		if (propiedad == "idobjproducto"){
			DisplayName = "IdObjProducto";
		} else {
			DisplayName = strPropiedad;
		}
		return DisplayName;
	}
	#endregion Zona de campos públicos de la clase Entidades.MaterialPrevisionEntidad

} // fin de la clase Entidades.MaterialPrevisionEntidad 
