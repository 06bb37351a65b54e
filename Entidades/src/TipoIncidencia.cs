/*
 * Holds one incident type: an id, a code, a description and observations. GetMappedProp maps the
 * matching lower-case field names to these properties, and DisplayName returns names as given.
 */
using System;
using Datos;
namespace Entidades;
/// <summary>
/// Resumen de descripción de TipoIncidencia
/// </summary>
public class TipoIncidencia : Base<TipoIncidencia>, IGetMappedProp, IDisplayName
{
	public TipoIncidencia()
        : base()
    {
	}
    private int _idObjeto;
    /// <summary>
    /// The code starts as null, while the description and observations start as "".
    /// </summary>
    private string _cod;
    private string _descripcion = "";
    private string _observaciones = "";

    public int IdObjeto
    {
        get { return _idObjeto; }
        set { _idObjeto = value; }

    }

    public string Cod
    {

        get { return _cod; }
        set { _cod = value; }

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
        // Trims and removes underscores without lower-casing, so " cod " returns "Cod" while "COD"
        // returns "". Unknown names give "", and null throws on Trim.
        switch (pFieldName.Trim().Replace("_", ""))
        {
            case "idobjeto":
                strRetorno = "IdObjeto";
                break;

            case "cod":
                strRetorno = "Cod";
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
        string strRetorno = strPropiedad;
        // A trimmed "Descripcion" comes back without its spaces; anything else is returned exactly
        // as passed.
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
