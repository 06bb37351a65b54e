/*
 * Entity holding only IdObjeto, with GetMappedProp for column names and a DisplayName that returns
 * names as given.
 */
using System;
using Datos;
namespace Entidades;
public class GastoActividadDocumento :  Base<GastoActividadDocumento>, IGetMappedProp, IDisplayName
{

	private int _idObjeto;

	public GastoActividadDocumento()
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
	string IGetMappedProp.GetMappedProp(string pFieldName)
	{
		string strFinded = "";
		// Case is not folded, so "id_objeto" maps to "IdObjeto" while "IdObjeto" or "ID_OBJETO"
		// give "".
		string strSimple = pFieldName.Trim().Replace("_","");
		switch (strSimple)
		{
			case "idobjeto":
				strFinded = "IdObjeto";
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
			// "Descripcion" maps to itself, so every name comes back as passed.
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
