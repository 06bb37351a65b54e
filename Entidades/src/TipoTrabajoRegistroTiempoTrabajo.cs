/******************************************************************
 * Clase Entidades.TipoTrabajoRegistroTiempoTrabajo                                
 * Descripcion: Entidad de negocio para la tabla TipoTrabajoRegistroTiempoTrabajo (IdObjeto int[int] )
 ******************************************************************/
using System;
using Datos;
namespace Entidades;


/// <summary>
/// Clase TipoTrabajoRegistroTiempoTrabajo con todos los campos de la tabla TipoTrabajoRegistroTiempoTrabajo  
/// </summary> 
public class TipoTrabajoRegistroTiempoTrabajo : Base<TipoTrabajoRegistroTiempoTrabajo>, IGetMappedProp, IDisplayName
{
	#region Campos de la clase
	/// <summary>
	/// Work-time category. EsGeneral and Extraordinaria are byte flags, 0 or 1.
	/// </summary>
	private int _idObjeto;
	/// <summary>
	/// These strings have no initialiser, so they are null until loaded.
	/// </summary>
	private string _codigo;
	private string _descripcion;
	private byte _esgeneral;
	private byte _extraordinaria;
	#endregion Campos de la clase
	#region Constructores de la clase
	public TipoTrabajoRegistroTiempoTrabajo()
		: base()
	{							
	}
	#endregion Constructores de la clase

	#region Zona de campos públicos de la clase Entidades.TipoTrabajoRegistroTiempoTrabajo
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
    /// Example: "MNT" and "Mantenimiento" give "MNT - Mantenimiento". With both null, it gives " -
    /// ", because concatenation treats null as empty.
    /// </summary>
    public string CodigoDescripcion {
        get { return _codigo + " - " + _descripcion; }
    }
	public byte EsGeneral { 
		get { return _esgeneral; } 
		set { _esgeneral = value; }
	}
	public byte Extraordinaria { 
		get { return _extraordinaria; } 
		set { _extraordinaria = value; }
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
		// Normalised lookup, so "Es_General" maps to EsGeneral. CodigoDescripcion is derived, is
		// not mapped and has no setter.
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
            case "esgeneral":
				mappedField = "EsGeneral";
				break;
            case "extraordinaria":
				mappedField = "Extraordinaria";
				break;
		}
		return mappedField;
	}

	/// <summary>
	/// No labels. The display name is always the input.
	/// </summary>
	string IDisplayName.DisplayName(string strPropiedad)
	{
		string DisplayName = strPropiedad;
		string propiedad = strPropiedad.Trim();
		
			DisplayName = strPropiedad;
		return DisplayName;
	}
	#endregion Zona de campos públicos de la clase Entidades.TipoTrabajoRegistroTiempoTrabajo

} // fin de la clase Entidades.TipoTrabajoRegistroTiempoTrabajo 
