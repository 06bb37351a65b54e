/*
 * Holds one attribute definition of an equipment type: the ids of its equipment type and data
 * type, its name, alias, length, flags, order and calculation formula, with TipoEquipamiento and
 * TipoDato objects kept beside their ids. Values arrive either through the long constructor or
 * through property setters, whose names GetMappedProp derives from column spellings. Alias and
 * Descripcion derive the shown label from NombreAtributo when no alias is set, and DisplayName
 * gives screen captions for a few property names.
 */
using System;
using Datos;
namespace Entidades;


public class ConfTipoEq:  Base<ConfTipoEq>, IGetMappedProp, IDisplayName
{

	private int _idObjeto;
	private int _idObjTipoEquipamiento;
	private TipoEquipamiento _TipoEquipamiento;
	private int _idObjTipoDato;
	private TipoDato _tipoDato;
    /// <summary>
    /// Initialized to "" so that Alias and Descripcion return "" rather than null on a fresh
    /// instance.
    /// </summary>
    private string _nombreAtributo = "";
    private string _alias = "";
    private int _longitud;
    private byte _obligatorio;
    private string _pAlias = "";
    /// <summary>
    /// Has no initializer, so FormulaCalculo is null until set, unlike the string fields around it
    /// that start as "".
    /// </summary>
    private string _formulacalculo;
    private int _orden;
    private byte _verenregistroaverias;
    private byte _defectobusqueda;
    /// <summary>
    /// Defaults to 1, while every other byte flag here starts at 0; neither constructor changes it.
    /// </summary>
    private byte mostrarenvistaresumida = 1;
    private string _nombreAtributoTipoEquipamiento = "";

	public ConfTipoEq()
	{ 
	}

    public int IdObjeto
    {
        get
        {
            return this._idObjeto;
        }
        set
        {
			this._idObjeto = value;
		}
	}

	/// <summary>The configuration's id (IdObjeto), as the equipment-type tables name it.</summary>
	public int conftipoeqid
	{
		get { return this._idObjeto; }
	}

	public int IdObjTipoEquipamiento
	{
		get
		{
			return this._idObjTipoEquipamiento;
		}
		set
		{
			this._idObjTipoEquipamiento = value;
		}
	}

	/// <summary>
	/// The object and IdObjTipoEquipamiento are stored separately; setting one does not update the
	/// other, so a caller that changes one must set the other.
	/// </summary>
	public TipoEquipamiento TipoEquipamiento
	{
		get
		{
			return this._TipoEquipamiento;
		}
		set
		{
			this._TipoEquipamiento = value;
		}
	}

	public int IdObjTipoDato
	{
		get
		{
			return this._idObjTipoDato;
		}
		set
		{
			this._idObjTipoDato = value;
		}
	}

	public TipoDato TipoDato
	{
		get
		{
			return this._tipoDato;
		}
		set
		{
			this._tipoDato = value;
		}
	}
	public string NombreAtributo
	{
		get
		{
			return this._nombreAtributo;
		}
		set
		{
			this._nombreAtributo = value;
		}
	}
	/// <summary>
	/// Only an empty string counts as no alias: with NombreAtributo "Peso" and alias "" this
	/// returns "Peso", with alias "Peso kg" it returns "Peso kg", and an alias set to null is
	/// returned as null.
	/// </summary>
	public string Alias
	{
		get
		{
			if (this._alias != "")
			{
				return this._alias;
			}
			else
			{
				return this._nombreAtributo;
			}
		}
		set
		{
			this._alias = value;
		}
	}
	/// <summary>The value shown for the attribute on screen (set by the screen that lists it).</summary>
	public string Valor { get; set; }
	/// <summary>The attribute's label: its alias, else its name.</summary>
	public string Descripcion
	{
		get { return Alias; }
	}
	public int Longitud
	{
		get
		{
			return this._longitud;
		}
		set
		{
			this._longitud = value;
		}
	}
	public byte Obligatorio
	{
		get
		{
			return this._obligatorio;
		}
		set
		{
			this._obligatorio = value;
		}
	}
	public string PAlias
	{
		get
		{
			return this._pAlias;
		}
		set
		{
			this._pAlias = value;
		}
	}
	public string FormulaCalculo
	{
		get
		{
			return this._formulacalculo;
		}
		set
		{
			this._formulacalculo = value;
		}
	}
	public int Orden
	{
		get
		{
			return this._orden;
		}
		set
		{
			this._orden = value;
		}
	}

	public byte VerEnRegistroAverias
	{
		get
		{
			return this._verenregistroaverias;

		}
		set
		{
			this._verenregistroaverias = value;
		}
	}

	public byte DefectoBusqueda
	{
		get
		{
			return this._defectobusqueda;

		}
		set
		{
			this._defectobusqueda = value;
		}
	}
	public byte MostrarEnVistaResumida
	{
		get
		{
			return this.mostrarenvistaresumida;
		}
		set
		{
			this.mostrarenvistaresumida = value;
		}
	}
	public string NombreAtributoTipoEquipamiento
	{
		get
		{
			return this._nombreAtributoTipoEquipamiento;
		}

		set
		{
			this._nombreAtributoTipoEquipamiento = value;
		}
	}

	/// <summary>
	/// Trims, drops underscores and lowercases before matching, so "Nombre_Atributo" and
	/// "NOMBREATRIBUTO" both give "NombreAtributo"; unmatched names give "".
	/// </summary>
	string IGetMappedProp.GetMappedProp(string pFieldName)
	{
		string strFinded = "";
		string strSimple = pFieldName.Trim().Replace("_","").ToLower();
		switch (strSimple)
		{
			case "idobjeto":
				strFinded = "IdObjeto";
				break;
			case "idobjtipoequipamiento":
				strFinded = "IdObjTipoEquipamiento";
				break;
			case "idobjtipodato":
				strFinded = "IdObjTipoDato";
				break;
			case "nombreatributo":
				strFinded = "NombreAtributo";
				break;
			case "alias":
				strFinded = "Alias";
				break;
			case "longitud":
				strFinded = "Longitud";
				break;
			case "obligatorio":
				strFinded = "Obligatorio";
				break;
			case "solovaloreslista":
				strFinded = "SoloValoresLista";
				break;
			case "controlarfecha":
				strFinded = "ControlarFecha";
				break;
			case "anios":
				strFinded = "Anios";
				break;
			case "palias":
				strFinded = "PAlias";
				break;
			case "orden":
				strFinded = "Orden";
				break;
			case "formulacalculo":
				strFinded = "FormulaCalculo";
				break;
			case "verenregistroaverias":
				strFinded = "VerEnRegistroAverias";
				break;
			case "defectobusqueda":
				strFinded = "DefectoBusqueda";
				break;
			case "mostrarenvistaresumida":
				strFinded = "MostrarEnVistaResumida";
				break;

		}
		return strFinded;
	}


	/// <summary>
	/// Matching is exact and case-sensitive on the trimmed name, and the keys differ in case:
	/// "nombreAtributo" and "FormulaCalculo" get captions, while "NombreAtributo" or
	/// "formulacalculo" come back unchanged. Unmatched names are returned as passed, untrimmed.
	/// </summary>
	string IDisplayName.DisplayName(string strPropiedad)
	{
		string strInterfazPropiedad = strPropiedad;
		switch (strPropiedad.Trim())
		{
			case "anios":
				strInterfazPropiedad = "Años";
				break;
			case "soloValoresLista":
				strInterfazPropiedad = "Solo Valores de la Lista";
				break;
			case "controlarfecha":
				strInterfazPropiedad = "Controlar Fecha";
				break;
			case "nombreAtributo":
				strInterfazPropiedad = "Nombre de Atributo";
				break;
			case "FormulaCalculo":
				strInterfazPropiedad = "Formula de Calculo";
				break;
			case "VerEnRegistroAverias":
				strInterfazPropiedad = "Ver en Registro de Averias";
				break;
			default:
				strInterfazPropiedad = strPropiedad;
				break;
		}
		return strInterfazPropiedad;
	}

	/// <summary>
	/// Fields without a parameter keep their initial values: DefectoBusqueda 0,
	/// MostrarEnVistaResumida 1, NombreAtributoTipoEquipamiento "" and the TipoEquipamiento object
	/// null.
	/// </summary>
	public ConfTipoEq(int idObjTipoEquipamiento, int idObjTipoDato, TipoDato tipoDato, string nombreAtributo, string alias, int longitud, byte obligatorio, byte soloValoresLista, byte controlarfecha, int anios, string pAlias, int orden, byte verenregistroaverias, int IdObjeto)
	{
		this._idObjTipoEquipamiento = idObjTipoEquipamiento;
		this._idObjTipoDato = idObjTipoDato;
		this._tipoDato = tipoDato;
		this._nombreAtributo = nombreAtributo;
		this._alias = alias;
		this._longitud = longitud;
		this._obligatorio = obligatorio;
		this._pAlias = pAlias;
		this._orden = orden;
		this._verenregistroaverias = verenregistroaverias;
		this._idObjeto = IdObjeto;
	}
}
