/*
 * Holds one intervention expense type: an id, a code, a description and observations.
 * GetMappedProp maps the matching lower-case field names to these properties, and DisplayName
 * returns names as given.
 */
using System;
using Datos;
namespace Entidades;
/// <summary>
/// Resumen de descripción de TipoGastoIntervencion
/// </summary>
public class TipoGastoIntervencion : Base<TipoGastoIntervencion>, IGetMappedProp, IDisplayName
{
	public TipoGastoIntervencion():base()
    {
	}
    private int _idobjeto;
    /// <summary>
    /// The code has no initializer and starts as null, while the description and observations start
    /// as "".
    /// </summary>
    private string _codtipogasto;
    private string _descripcion = "";
    private string _observaciones = "";

    public int IdObjeto
    {
        get { return _idobjeto; }
        set { _idobjeto = value; }

    }

    public string CodTipoGasto
    {

        get { return _codtipogasto; }
        set { _codtipogasto = value; }

    }

    public string Descripcion
    {
        get { return _descripcion; }
        set { _descripcion = value; }

    }
    public string Observaciones
    {
        get { return _observaciones; }
        set { _observaciones = value; }

    }
    #region IGetMappedProp Members

    string IGetMappedProp.GetMappedProp(string pFieldName)
    {
        string strRetorno = "";
        // Trimming and underscore removal run without lower-casing, so "cod_tipo_gasto" returns
        // "CodTipoGasto" and "CodTipoGasto" returns "". A null name throws on Trim.
        switch (pFieldName.Trim().Replace("_", ""))
        {
            case "idobjeto":
                strRetorno = "IdObjeto";
                break;

            case "codtipogasto":
                strRetorno = "CodTipoGasto";
                break;

            case "descripcion":
                strRetorno = "Descripcion";
                break;

            case "observaciones":
                strRetorno = "Observaciones";
                break;
        }
        return strRetorno;
    }

    #endregion

    #region IDisplayName Members

    string IDisplayName.DisplayName(string strPropiedad)
    {
        string strRetorno=strPropiedad;
        // Only a trimmed "Descripcion" loses its surrounding spaces; any other input is returned
        // untouched.
        switch (strPropiedad.Trim())
        {
            case "Descripcion":
                strRetorno = "Descripcion";
                break;

            default:
                strRetorno = strPropiedad;
                break;
        }
        return strRetorno;

    }

    #endregion

}
