/*
 * Entity holding only IdObjeto; GetMappedProp trims, removes underscores and lowercases, mapping
 * "id_OBJETO" to "IdObjeto" and anything else to "".
 */
using System;
using Datos;
namespace Entidades;
public class ParteDiarioAsistenciaTecnicoHorario :  Base<ParteDiarioAsistenciaTecnicoHorario>, IGetMappedProp, IDisplayName
{

	private int _idObjeto;

	public ParteDiarioAsistenciaTecnicoHorario()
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
		string strSimple = pFieldName.Trim().Replace("_","").ToLower();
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
		// There is no named case, so each name comes back exactly as passed, without trimming.
		switch (strPropiedad.Trim())
		{
			default:
				strInterfazPropiedad = strPropiedad;
				break;
		}
		return strInterfazPropiedad;
	}
}
