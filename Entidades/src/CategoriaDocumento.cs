/******************************************************************
 * Clase Entidades.CategoriaDocumento                                
 * Descripcion: Entidad de negocio para la tabla CategoriaDocumento (IdObjeto int[int] )
 ******************************************************************/
using System;
using Datos;
namespace Entidades;


/// <summary>
/// Clase CategoriaDocumento con todos los campos de la tabla CategoriaDocumento  
/// </summary> 
public class CategoriaDocumento : Base<CategoriaDocumento>,  IGetMappedProp, IDisplayName
{
	#region Campos de la clase
	/// <summary>
	/// Document category with a code and a description.
	/// </summary>
	private int _idObjeto;
    private string _codigo = "";
    private string _descripcion="";
    /// <summary>
    /// This backing field is never read. CodigoDescripcion is built from _codigo and _descripcion
    /// instead.
    /// </summary>
    private string _codigo_descripcion = "";
	#endregion Campos de la clase
	#region Constructores de la clase
	public CategoriaDocumento()
		: base()
	{							
	}
	#endregion Constructores de la clase

	#region Zona de campos públicos de la clase Entidades.CategoriaDocumento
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
    /// Read-only, with no setter, so a binder cannot assign it. Example: Codigo "DOC1" with
    /// Descripcion "Planos" gives "DOC1 Planos". If both are "", the result is " ".
    /// </summary>
    public string CodigoDescripcion {
        get { return _codigo + " " + _descripcion; }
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
		// Underscores are removed and the name is lowercased, so "Codigo" and "codigo" both
		// return Codigo.
		switch (pFieldName.Trim().Replace("_","").ToLowerInvariant())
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
            case "codigodescripcion":
                mappedField = "CodigoDescripcion";
                break;
		}
		return mappedField;
	}

	string IDisplayName.DisplayName(string strPropiedad)
	{
		string DisplayName = strPropiedad;
		string propiedad = strPropiedad.Trim();
		// The match is case-sensitive on "Descripcion", and the label is identical, so the result
		// always equals the input.
		if (propiedad == "Descripcion"){
			DisplayName = "Descripcion";
		} else {
			DisplayName = strPropiedad;
		}
		return DisplayName;
	}
	#endregion Zona de campos públicos de la clase Entidades.CategoriaDocumento

} // fin de la clase Entidades.CategoriaDocumento 
