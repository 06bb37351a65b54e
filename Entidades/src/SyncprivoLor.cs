/*
 * Record tying an int id (IdObjprivoLor) to a string id (IdObjTelrator), with a linked class name,
 * a document code and a linked document type id. GetMappedProp turns column names into these
 * property names, and DisplayName returns every name as given.
 */
using System;
using Datos;
namespace Entidades;


public class SyncprivoLor:  Base<SyncprivoLor>, IGetMappedProp, IDisplayName
{

	private int _idObjeto;
	private int _idobjprivolor;
	private int _idobjtipodocumentovinculado;
	/// <summary>
	/// The string fields start as "" rather than null.
	/// </summary>
	private string _idobjtelrator="";
	private string _clasevinculada = "";
	private string _codigodocumento = "";

	public SyncprivoLor()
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

	public string IdObjTelrator
	{
		get
		{
			return this._idobjtelrator;
		}
		set
		{
			this._idobjtelrator = value;
		}
	}

	public int IdObjprivoLor
	{
		get
		{
			return this._idobjprivolor;
		}
		set
		{
			this._idobjprivolor = value;
		}
	}

	public string ClaseVinculada
	{
		get
		{
			return this._clasevinculada;
		}
		set
		{
			this._clasevinculada = value;
		}
	}

	public string CodigoDocumento
	{
		get
		{
			return this._codigodocumento;
		}
		set
		{
			this._codigodocumento = value;
		}
	}

	public Int32 idObjTipoDocumentoVinculado
	{
		get
		{
			return this._idobjtipodocumentovinculado;
		}
		set
		{
			this._idobjtipodocumentovinculado = value;
		}
	}
	string IGetMappedProp.GetMappedProp(string pFieldName)
	{
		string strFinded = "";
		// Underscores are dropped but case is kept, so "id_obj_telrator" maps to "IdObjTelrator"
		// while "IdObjTelrator" gives ""; the last case returns the property's lowercase-initial
		// spelling "idObjTipoDocumentoVinculado".
		switch (pFieldName.Trim().Replace("_",""))
		{
			case "idobjeto":
				strFinded = "IdObjeto";
				break;
			case "idobjtelrator":
				strFinded = "IdObjTelrator";
				break;
			case "idobjprivolor":
				strFinded = "IdObjprivoLor";
				break;
			case "clasevinculada":
				strFinded = "ClaseVinculada";
				break;
			case "codigodocumento":
				strFinded = "CodigoDocumento";
				break;
			case "idobjtipodocumentovinculado":
				strFinded = "idObjTipoDocumentoVinculado";
				break;

		}
		return strFinded;
	}

	string IDisplayName.DisplayName(string strPropiedad)
	{
		string strInterfazPropiedad = strPropiedad;
		string strSimple = strPropiedad.Trim();
		switch (strSimple)
		{
			// "Descripcion" maps to itself, so every name is returned unchanged.
			case "Descripcion":
				strInterfazPropiedad = "Descripcion";
				break;
			default:
				strInterfazPropiedad = strPropiedad;
				break;
		}
		return strInterfazPropiedad;
	}
}
