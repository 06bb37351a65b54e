/******************************************************************
 * Clase Entidades.MaterialRevisionGeneral                                
 * Descripcion: Entidad de negocio para la tabla MaterialRevisionGeneral (IdObjeto int[int] )
 ******************************************************************/
using System;
using Datos;
using Entidades;
namespace Entidades;


/// <summary>
/// Clase MaterialRevisionGeneral con todos los campos de la tabla MaterialRevisionGeneral  
/// </summary> 
public class MaterialRevisionGeneral : Base<MaterialRevisionGeneral>,  IGetMappedProp, IDisplayName, IMaterial
{
	#region Campos de la clase
	/// <summary>
	/// Material used in a revision. The string fields start as "" so display code never meets null
	/// for them.
	/// </summary>
	private int _IdObjeto;
	private int _idObjRevision;
	private int _idobjtecnico;
	private int _idobjequipamiento;
	private string _idobjproducto;
	private double _cantidad;
	/// <summary>
	/// A byte flag, stored as 0 or 1 in the table.
	/// </summary>
	private byte _descontado_stock;
    private int _IdObjAlmacenprivoLor;
    private string _tecnico="";
    private string _observaciones="";
    private string _descripcion = "";
    private string _marca = "";
    private string _modelo = "";
    private string _codigorevision = "";
	#endregion Campos de la clase
	#region Constructores de la clase
	public MaterialRevisionGeneral()
		: base()
	{							
	}
	#endregion Constructores de la clase

	#region Zona de campos públicos de la clase Entidades.MaterialRevisionGeneral
	public int IdObjeto { 
		get { return _IdObjeto; } 
		set { _IdObjeto = value; }
	}
	public int IdObjRevision { 
		get { return _idObjRevision; } 
		set { _idObjRevision = value; }
	}
	public int IdObjTecnico { 
		get { return _idobjtecnico; } 
		set { _idobjtecnico = value; }
	}
    public string Tecnico
    {
        get { return _tecnico; }
        set { _tecnico = value; }
    }
   
	public int IdObjEquipamiento { 
		get { return _idobjequipamiento; } 
		set { _idobjequipamiento = value; }
	}
	public string IdObjProducto { 
		get { return _idobjproducto; } 
		set { _idobjproducto = value; }
	}
	public double Cantidad { 
		get { return _cantidad; } 
		set { _cantidad = value; }
	}
	public string Observaciones { 
		get { return _observaciones; } 
		set { _observaciones = value; }
	}	
	public string Descripcion { 
		get { return _descripcion; } 
		set { _descripcion = value; }
	}
	public string Marca { 
		get { return _marca; } 
		set { _marca = value; }
	}
	public string Modelo { 
		get { return _modelo; } 
		set { _modelo = value; }
	}
	public byte DescontadoStock { 
		get { return _descontado_stock; } 
		set { _descontado_stock = value; }
	}
	public string CodigoRevision { 
		get { return _codigorevision; } 
		set { _codigorevision = value; }
	}
	public int IdObjAlmacenprivoLor { 
		get { return _IdObjAlmacenprivoLor; } 
		set { _IdObjAlmacenprivoLor = value; }
	}
	/// <summary>The revision of the equipment the line is added from (0: the general revision); not stored.</summary>
	public int IdRevisionEquipo { get; set; }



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
		switch (pFieldName.Trim().Replace("_","").ToLower())
		{
			case "idobjeto":
				mappedField = "IdObjeto";
				break;
            // "fecha" maps to a Fecha property this class does not declare. A binder that sets
            // members by this name finds nothing here.
            case "fecha":
				mappedField = "Fecha";
				break;
            case "descripcion":
				mappedField = "Descripcion";
				break;
            case "idobjrevision":
				mappedField = "IdObjRevision";
				break;
            case "idobjtecnico":
				mappedField = "IdObjTecnico";
				break;
            case "idobjequipamiento":
				mappedField = "IdObjEquipamiento";
				break;
            case "idobjproducto":
				mappedField = "IdObjProducto";
				break;
            case "cantidad":
				mappedField = "Cantidad";
				break;
            case "observaciones":
				mappedField = "Observaciones";
				break;
			case "marca":
				mappedField = "Marca";
				break;
			case "modelo":
				mappedField = "Modelo";
				break;
            case "descontadostock":
				mappedField = "DescontadoStock";
				break;
            case "codigorevision":
				mappedField = "CodigoRevision";
				break;
            // The lowered key keeps the odd spelling of the property: "idobjalmacenprivolor"
            // becomes IdObjAlmacenprivoLor.
            case "idobjalmacenprivolor":
				mappedField = "IdObjAlmacenprivoLor";
				break;
		}
		return mappedField;
	}

	
	/// <summary>
	/// Only lowercase "descripcion" gets the accented label. "Descripcion" as a property name is
	/// returned unchanged.
	/// </summary>
	string IDisplayName.DisplayName(string strPropiedad)
	{
		string DisplayName = strPropiedad;
		string propiedad = strPropiedad.Trim();
		if (propiedad == "descripcion"){
			DisplayName = "Descripción";
		} else {
			DisplayName = strPropiedad;
		}
		return DisplayName;
	}
	#endregion Zona de campos públicos de la clase Entidades.MaterialRevisionGeneral

} // fin de la clase Entidades.MaterialRevisionGeneral 
