/******************************************************************
 * Clase Entidades.AtributoRevision                                
 * Descripcion: Entidad de negocio para la tabla AtributoRevision (IdObjeto int[int] )
 ******************************************************************/
using System;
using Datos;
namespace Entidades;


/// <summary>
/// Clase AtributoRevision con todos los campos de la tabla AtributoRevision  
/// </summary> 
public class AtributoRevision : Base<AtributoRevision>, IGetMappedProp, IDisplayName
{
	#region Campos de la clase
	private int _IdObjeto;
	/// <summary>
	/// Pass limits are kept as strings, so the entity does no numeric parsing or range check on
	/// them; both start null unless set.
	/// </summary>
	private string _valormaxPasa;
	private string _valorminPasa;
	private int _IdObjNormativa;
	/// <summary>
	/// The full constructor fills only the ids IdObjNormativa and IdObjTipoEquipamiento, never
	/// these navigation objects.
	/// </summary>
	private Normativa _Normativa;
	private int _IdObjTipoEquipamiento;
	private TipoEquipamiento _TipoEquipamiento;
	private string _AtributoT;
	private string _ConceptoAnomalia;
	private int _tipovalores;
	private int _orden;
    /// <summary>
    /// Tag, Aux and Aux2 are untyped slots with no case in GetMappedProp, so a column lookup by
    /// their names returns an empty string.
    /// </summary>
    private object _tag;
    private object _aux;
    private object _aux2;
    private byte _eliminado;
    private int _IdObjAtributoRevision_Padre;
    private byte _obligatorio;
    /// <summary>
    /// Code and description start as empty strings, so an entity built with the parameterless
    /// constructor never returns null from them; the other string fields start null.
    /// </summary>
    private string _codigo = "";
    private string _descripcion = "";
    /// <summary>
    /// Visibility defaults to 1 while Eliminado and Obligatorio default to 0; neither constructor
    /// changes it, so a new attribute is visible unless set otherwise.
    /// </summary>
    private byte _esVisibleAppAndroid = 1;
	#endregion Campos de la clase
	#region Constructores de la clase
	public AtributoRevision()
		: base()
	{							
	}
	#endregion Constructores de la clase

	#region Zona de campos públicos de la clase Entidades.AtributoRevision
	public int IdObjeto { 
		get { return _IdObjeto; } 
		set { _IdObjeto = value; }
	}
	public string Codigo { 
		get { return _codigo; } 
		set { _codigo = value; }
	}
	public string Descripcion { 
		get { return _descripcion; } 
		set { _descripcion = value; }
	}
	public string ValorMaxPasa { 
		get { return _valormaxPasa; } 
		set { _valormaxPasa = value; }
	}
	public string ValorMinPasa { 
		get { return _valorminPasa; } 
		set { _valorminPasa = value; }
	}
	public int IdObjNormativa { 
		get { return _IdObjNormativa; } 
		set { _IdObjNormativa = value; }
	}
	/// <summary>
	/// Setting this object does not update IdObjNormativa; the two are separate fields and neither
	/// setter changes the other.
	/// </summary>
	public Normativa Normativa { 
		get { return _Normativa; } 
		set { _Normativa = value; }
	}
	public int IdObjTipoEquipamiento { 
		get { return _IdObjTipoEquipamiento; } 
		set { _IdObjTipoEquipamiento = value; }
	}
	/// <summary>
	/// As with Normativa, this object and IdObjTipoEquipamiento are separate fields and neither
	/// setter changes the other.
	/// </summary>
	public TipoEquipamiento TipoEquipamiento { 
		get { return _TipoEquipamiento; } 
		set { _TipoEquipamiento = value; }
	}
	public string AtributoT { 
		get { return _AtributoT; } 
		set { _AtributoT = value; }
	}
	public string ConceptoAnomalia { 
		get { return _ConceptoAnomalia; } 
		set { _ConceptoAnomalia = value; }
	}
	public int TipoValores { 
		get { return _tipovalores; } 
		set { _tipovalores = value; }
	}
	public int Orden { 
		get { return _orden; } 
		set { _orden = value; }
	}
    
    public object Tag
    {
        get { return _tag; }
        set { _tag = value; }
    }
    public object Aux
    {
        get { return _aux; }
        set { _aux = value; }
    }
    public object Aux2
    {
        get { return _aux2; }
        set { _aux2 = value; }
    }
    /// <summary>The id of the screen group the attribute is listed in; no column maps to it.</summary>
    public int IdGrupoDetalleView { get; set; }
    public byte Eliminado
    {
        get { return _eliminado; }
        set { _eliminado = value; }
    }
    public int IdObjAtributoRevision_Padre
    {
        get { return _IdObjAtributoRevision_Padre; }
        set { _IdObjAtributoRevision_Padre = value; }
    }
    /// <summary>
    /// Held as a byte flag; since underscores are stripped before matching, a column named
    /// Es_Visible_App_Android also maps to it.
    /// </summary>
    public byte EsVisibleAppAndroid
    {
        get { return _esVisibleAppAndroid; }
        set { _esVisibleAppAndroid = value; }
    }
    public byte Obligatorio
    {
        get { return _obligatorio; }
        set { _obligatorio = value; }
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
		// Names with no case fall through the switch and return this empty string; a null name
		// throws at Trim before the switch is reached.
		string mappedField = "";
		// Normative and TipoEquipamiento references have no case
		// here. Those columns return "" and are not bound.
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
            case "valormaxpasa":
				mappedField = "ValorMaxPasa";
				break;
            case "valorminpasa":
				mappedField = "ValorMinPasa";
				break;
            case "idobjnormativa":
				mappedField = "IdObjNormativa";
				break;
            case "idobjtipoequipamiento":
				mappedField = "IdObjTipoEquipamiento";
				break;
            case "atributot":
				mappedField = "AtributoT";
				break;
            case "conceptoanomalia":
				mappedField = "ConceptoAnomalia";
				break;
            case "tipovalores":
				mappedField = "TipoValores";
				break;
            case "orden":
				mappedField = "Orden";
				break;
                
            case "eliminado":
                mappedField = "Eliminado";
                break;
            // Underscores are stripped and the name lowercased before matching, so
            // "IdObjAtributoRevision_Padre" becomes "idobjatributorevisionpadre" and maps back to
            // the property name with its underscore.
            case "idobjatributorevisionpadre":
                mappedField = "IdObjAtributoRevision_Padre";
                break;
            case "esvisibleappandroid":
                mappedField = "EsVisibleAppAndroid";
                break;
            case "obligatorio":
                mappedField = "Obligatorio";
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
        string DisplayName = strPropiedad;
        // Matching is on the trimmed, lowercased name, so "CODIGO" gives "Código"; an unmatched
        // name is returned exactly as passed, untrimmed, so " ValorMaxPasa " keeps its spaces.
        switch (strPropiedad.Trim().ToLower())
        {
            case "codigo":
				DisplayName = "Código";
				break;
            case "descripcion":
				DisplayName = "Descripción";
				break;
            case "conceptoanomalia":
				DisplayName = "Concepto Anomalia";
				break;
            case "tipovalores":
				DisplayName = "Tipo de Valores";
				break;
            // Orden and Eliminado return the capitalised property name, so "orden" and "ORDEN"
            // both display as "Orden".
            case "orden":
				DisplayName = "Orden";
				break;
            case "eliminado":
                DisplayName = "Eliminado";
                break;
            default:
                DisplayName = strPropiedad;
                break; 
        }
        return DisplayName;
    }

	#endregion Zona de campos públicos de la clase Entidades.AtributoRevision

	#region Constructores
	/// <summary>
	/// The argument order differs from the field order: codigo comes first and IdObjeto last.
	/// Eliminado, Obligatorio, the parent id, the navigation objects and the untyped slots keep
	/// their defaults, and EsVisibleAppAndroid stays 1. With no initializer, the parameterless base
	/// constructor still runs implicitly.
	/// </summary>
	public AtributoRevision (string codigo, string Descripcion, string ValorMaxPasa, string ValorMinPasa, int IdObjNormativa, int IdObjTipoEquipamiento, string AtributoT, string ConceptoAnomalia, int TipoValores, int Orden, int IdObjeto)

  	{
		this._codigo = codigo;
		this._descripcion = Descripcion;
		this._valormaxPasa = ValorMaxPasa;
		this._valorminPasa = ValorMinPasa;
		this._IdObjNormativa = IdObjNormativa;
		this._IdObjTipoEquipamiento = IdObjTipoEquipamiento;
		this._AtributoT = AtributoT;
		this._ConceptoAnomalia = ConceptoAnomalia;
		this._tipovalores = TipoValores;
		this._orden = Orden;
		// IdObjeto is assigned last; passing 0 leaves the same value a parameterless construction
		// would give.
		this._IdObjeto = IdObjeto;
  }
	#endregion Constructores

} // fin de la clase Entidades.AtributoRevision 
