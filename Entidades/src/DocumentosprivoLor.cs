/*
 * Plain record of a document code, an int entity id (IdEntidadprivoLor), an entity type number and
 * a string entity id (IdEntidadTelrator), filled only through its setters. GetMappedProp converts
 * a column name into one of these property names, and DisplayName rewrites one lowercase spelling
 * into a property name.
 */
using System;
using Datos;
namespace Entidades;


public class DocumentosprivoLor:  Base<DocumentosprivoLor>, IGetMappedProp, IDisplayName
{

	private int _idObjeto;
	/// <summary>
	/// The two string fields have no initializer and stay null until set.
	/// </summary>
	private string _CodigoDocumentoprivoLor;
	private int _IdEntidadprivoLor;
	private int _TipoEntidadTelrator;
	private string _IdEntidadTelrator;

	public DocumentosprivoLor()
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

	public string CodigoDocumentoprivoLor
	{
		get
		{
			return this._CodigoDocumentoprivoLor;
		}
		set
		{
			this._CodigoDocumentoprivoLor = value;
		}
	}

	public int IdEntidadprivoLor
	{
		get
		{
			return this._IdEntidadprivoLor;
		}
		set
		{
			this._IdEntidadprivoLor = value;
		}
	}

	public int TipoEntidadTelrator
	{
		get
		{
			return this._TipoEntidadTelrator;
		}
		set
		{
			this._TipoEntidadTelrator = value;
		}
	}

	public string IdEntidadTelrator
	{
		get
		{
			return this._IdEntidadTelrator;
		}
		set
		{
			this._IdEntidadTelrator = value;
		}
	}

	/// <summary>
	/// Underscores are removed and letter case is ignored, so input such as
	/// "codigo_documento_privolor" or "Codigo_Documento_PrivoLor" matches.
	/// </summary>
	string IGetMappedProp.GetMappedProp(string pFieldName)
	{
		string strFinded = "";
		switch (pFieldName.Trim().Replace("_","").ToLowerInvariant())
		{
			case "idobjeto":
				strFinded = "IdObjeto";
				break;
			case "codigodocumentoprivolor":
				strFinded = "CodigoDocumentoprivoLor";
				break;
			case "identidadprivolor":
				strFinded = "IdEntidadprivoLor";
				break;
			case "tipoentidadtelrator":
				strFinded = "TipoEntidadTelrator";
				break;
			case "identidadtelrator":
				strFinded = "IdEntidadTelrator";
				break;
		}
		return strFinded;
	}

	/// <summary>
	/// Only the exact trimmed lowercase "codigodocumentoprivolor" is rewritten, to the property's
	/// own spelling; anything else, including that name in other casing, is returned untouched and
	/// untrimmed.
	/// </summary>
	string IDisplayName.DisplayName(string strPropiedad)
	{
		string strInterfazPropiedad = strPropiedad;
		string strSimple = strPropiedad.Trim();
		switch (strSimple)
		{
			case "codigodocumentoprivolor":
				strInterfazPropiedad = "CodigoDocumentoprivoLor";
				break;
			default:
				strInterfazPropiedad = strPropiedad;
				break;
		}
		return strInterfazPropiedad;
	}
	public DocumentosprivoLor(string nombre, string descripcion)
	{
	}
}
