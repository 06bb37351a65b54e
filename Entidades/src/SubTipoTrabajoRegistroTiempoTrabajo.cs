/******************************************************************
 * Clase Entidades.SubTipoTrabajoRegistroTiempoTrabajo                                
 * Descripcion: Entidad de negocio para la tabla SubTipoTrabajoRegistroTiempoTrabajo (IdObjeto int[int] )
 ******************************************************************/
using System;
using Datos;
namespace Entidades;


/// <summary>
/// Clase SubTipoTrabajoRegistroTiempoTrabajo con todos los campos de la tabla SubTipoTrabajoRegistroTiempoTrabajo  
/// </summary> 
public class SubTipoTrabajoRegistroTiempoTrabajo : Base<SubTipoTrabajoRegistroTiempoTrabajo>, IGetMappedProp, IDisplayName
{
	#region Campos de la clase
	/// <summary>
	/// Work-time subcategory. It links to its parent category through
	/// IdObjTipoTrabajoRegistroTiempoTrabajo.
	/// </summary>
	private int _idObjeto;
	private string _codigo;
	private string _descripcion;
    private int _IdObjTipoTrabajoRegistroTiempoTrabajo;
	#endregion Campos de la clase
	#region Constructores de la clase
	public SubTipoTrabajoRegistroTiempoTrabajo()
		: base()
	{							
	}
	#endregion Constructores de la clase

	#region Zona de campos públicos de la clase Entidades.SubTipoTrabajoRegistroTiempoTrabajo
	public int IdObjeto { 
		get { return _idObjeto; } 
		set { _idObjeto = value; }
	}
	public string Codigo { 
		get { return _codigo; } 
		set { _codigo = value; }
	}
	public string Descripcion { 
		get { return _descripcion; } 
		set { _descripcion = value; }
	}
    /// <summary>
    /// Same format as the parent category, "code - description". A null code or description gives
    /// an empty side.
    /// </summary>
    public string CodigoDescripcion {
        get { return _codigo + " - " + _descripcion; }
    }
    public int IdObjTipoTrabajoRegistroTiempoTrabajo {
        get { return _IdObjTipoTrabajoRegistroTiempoTrabajo; }
        set { _IdObjTipoTrabajoRegistroTiempoTrabajo = value; }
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
		// Lowered and underscore-free matching. "IdObj_TipoTrabajoRegistroTiempoTrabajo" maps to
		// the parent link property.
		switch (pFieldName.Trim().Replace("_","").ToLower())
		{
			case "idobjeto":
				mappedField = "IdObjeto";
				break;
            case "codigo":
				mappedField = "Codigo";
				break;
            case "descripcion":
				mappedField = "Descripcion";
				break;
			case "idobjtipotrabajoregistrotiempotrabajo":
				mappedField = "IdObjTipoTrabajoRegistroTiempoTrabajo";
				break;
		}
		return mappedField;
	}

	/// <summary>
	/// Returns the property name unchanged. No labels are defined.
	/// </summary>
	string IDisplayName.DisplayName(string strPropiedad)
	{
		string DisplayName = strPropiedad;
		string propiedad = strPropiedad.Trim();
		
			DisplayName = strPropiedad;
		return DisplayName;
	}
	#endregion Zona de campos públicos de la clase Entidades.SubTipoTrabajoRegistroTiempoTrabajo

} // fin de la clase Entidades.SubTipoTrabajoRegistroTiempoTrabajo 
