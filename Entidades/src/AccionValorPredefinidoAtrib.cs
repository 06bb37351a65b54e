/******************************************************************
 * Clase Entidades.AccionValorPredefinidoAtrib                                
 * Descripcion: Entidad de negocio para la tabla AccionValorPredefinidoAtrib (IdObjeto int[int] )
 ******************************************************************/
using System;
using Datos;
namespace Entidades;


/// <summary>
/// Clase AccionValorPredefinidoAtrib con todos los campos de la tabla AccionValorPredefinidoAtrib  
/// </summary> 
public class AccionValorPredefinidoAtrib : Base<AccionValorPredefinidoAtrib>, IGetMappedProp, IDisplayName
{
	#region Campos de la clase
	private int _IdObjeto;
	/// <summary>
	/// This reference is never set by the value constructor or by GetMappedProp, so it stays null
	/// unless a caller assigns it.
	/// </summary>
	private ValorPredefinidoAtrib _ValorPredefinidoAtrib;
	private int _IdObjValorPredefinidoAtrib;
	private string _expresioncondicion;
	private string _expresionaccion;
	private int _tipoaccion;
	#endregion Campos de la clase
	#region Constructores de la clase
	/// <summary>
	/// Entity for one AccionValorPredefinidoAtrib row. The fields stay at their defaults (0 and
	/// null) until a loader or the value constructor fills them.
	/// </summary>
	public AccionValorPredefinidoAtrib()
		: base()
	{							
	}
	#endregion Constructores de la clase

	#region Zona de campos públicos de la clase Entidades.AccionValorPredefinidoAtrib
	public int IdObjeto { 
		get { return _IdObjeto; } 
		set { _IdObjeto = value; }
	}
	public ValorPredefinidoAtrib ValorPredefinidoAtrib { 
		get { return _ValorPredefinidoAtrib; } 
		set { _ValorPredefinidoAtrib = value; }
	}
	public int IdObjValorPredefinidoAtrib { 
		get { return _IdObjValorPredefinidoAtrib; } 
		set { _IdObjValorPredefinidoAtrib = value; }
	}
	public string ExpresionCondicion { 
		get { return _expresioncondicion; } 
		set { _expresioncondicion = value; }
	}
	public string ExpresionAccion { 
		get { return _expresionaccion; } 
		set { _expresionaccion = value; }
	}
	public int TipoAccion { 
		get { return _tipoaccion; } 
		set { _tipoaccion = value; }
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
		// An empty string means the column has no property here. Callers get "" instead of an
		// exception for unknown columns.
		string mappedField = "";
		// Columns are normalised before matching, so "Tipo_Accion", " TIPOACCION " and
		// "tipoaccion" all map to TipoAccion.
		switch (pFieldName.Trim().Replace("_","").ToLower())
		{
			case "idobjeto":
				mappedField = "IdObjeto";
				break;
            case "idobjvalorpredefinidoatrib":
				mappedField = "IdObjValorPredefinidoAtrib";
				break;
            case "expresioncondicion":
				mappedField = "ExpresionCondicion";
				break;
            case "expresionaccion":
				mappedField = "ExpresionAccion";
				break;
            case "tipoaccion":
				mappedField = "TipoAccion";
				break;
		}
		return mappedField;
	}

    /// <summary>
    /// Método que devuelve el nombre para la presentación de la propiedad indicada 
    /// </summary>
    /// <param name="strPropiedad">Nombre de la propiedad</param>
    /// <returns>Devuelve el nombre en el formato de presentación</returns>
    string IDisplayName.DisplayName(string strPropiedad)
    {
        // Names without a case below are returned as given, so the label falls back to the
        // property name.
        string DisplayName = strPropiedad;
        // The name is only trimmed, not lowered, so only these exact lowercase keys get a label.
        // "ExpresionCondicion" stays unlabelled.
        switch (strPropiedad.Trim())
        { 
            case "expresioncondicion":
				DisplayName = "Expresión Condición";
				break;
            case "expresionaccion":
				DisplayName = "Expresión Acción";
				break;
            // The key "tipocampoaccion" is the constructor's parameter name. GetMappedProp has no
            // column by that name; it maps "tipoaccion" instead.
            case "tipocampoaccion":
				DisplayName = "Tipo Campo Acción";
				break;
        default: DisplayName = strPropiedad;
            break; 
        }
        return DisplayName;
    }
	#endregion Zona de campos públicos de la clase Entidades.AccionValorPredefinidoAtrib

	#region Constructores
	/// <summary>
	/// Value constructor. It skips base() and leaves ValorPredefinidoAtrib null.
	/// </summary>
	public AccionValorPredefinidoAtrib (int IdObjValorPredefinidoAtrib, string ExpresionCondicion, string ExpresionAccion, int TipoCampoAccion, int IdObjeto)

  	{
		this._IdObjValorPredefinidoAtrib = IdObjValorPredefinidoAtrib;
		this._expresioncondicion = ExpresionCondicion;
		this._expresionaccion = ExpresionAccion;
		// The TipoCampoAccion argument is stored as TipoAccion.
		this._tipoaccion = TipoCampoAccion;
		this._IdObjeto = IdObjeto;
  }
	#endregion Constructores

} // fin de la clase Entidades.AccionValorPredefinidoAtrib 
