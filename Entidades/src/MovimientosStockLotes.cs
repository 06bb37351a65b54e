/*
 * Entity holding only IdObjeto; its name mapping and its label only know "descripcion".
 */
using System;
using Datos;
namespace Entidades;
public class MovimientosStockLotes :  Base<MovimientosStockLotes>, IGetMappedProp, IDisplayName
{

	private int _idObjeto;

	public MovimientosStockLotes()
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
		// Only trimmed, underscore-free input equal to "descripcion", case included, matches and
		// gives "Descripcion"; "IdObjeto" and anything else give "".
		string strSimple = pFieldName.Trim().Replace("_","");
		switch (strSimple)
		{
			case "descripcion":
				strFinded = "Descripcion";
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
			// The lowercase name gets the accented label "Descripción"; other names come back
			// unchanged.
			case "descripcion":
				strInterfazPropiedad = "Descripción";
				break;
			default:
				strInterfazPropiedad = strPropiedad;
				break;
		}
		return strInterfazPropiedad;
	}
}
