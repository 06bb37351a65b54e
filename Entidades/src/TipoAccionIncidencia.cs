/*
 * Holds one incident action type: an id, a code, a description, observations and a PorDefecto
 * byte. GetMappedProp maps the matching lower-case field names to these properties, and
 * DisplayName returns property names as given.
 */
using System;
using Datos;
namespace Entidades;

/// <summary>
/// Resumen de descripción de TipoAccionIncidencia
/// </summary>
public class TipoAccionIncidencia : Base<TipoAccionIncidencia>, IGetMappedProp, IDisplayName
{
	public TipoAccionIncidencia()
        :base()
    {
     
	}

    private int _idobjeto;
    /// <summary>
    /// None of these strings has an initializer, so each starts as null; the byte starts at 0.
    /// </summary>
    private string _codtipoaccion;
    private string _descripcion;
    private string _observaciones;
    private byte _pordefecto;

    public int IdObjeto
    {
        get { return _idobjeto; }
        set { _idobjeto = value; }

    }
    public string CodTipoAccion
    {
        get { return _codtipoaccion; }
        set { _codtipoaccion = value; }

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
    public byte PorDefecto
    {
        get { return _pordefecto; }
        set { _pordefecto = value; }

    }

    #region IGetMappedProp Members

    string IGetMappedProp.GetMappedProp(string pFieldName)
    {
        string strRetorno = "";
        // Trims and removes underscores with no lower-casing, so "cod_tipo_accion" becomes
        // "codtipoaccion" and returns "CodTipoAccion". A name in any other case, an unknown name
        // or an empty one returns "", and null throws on Trim.
        switch (pFieldName.Trim().Replace("_", ""))
        {
            case "idobjeto":
                strRetorno = "IdObjeto";
                break;

            case "codtipoaccion":
                strRetorno = "CodTipoAccion";
                break;

            case "descripcion":
                strRetorno = "Descripcion";
                break;

            case "observaciones":
                strRetorno = "Observaciones";
                break;

            case "pordefecto":
                strRetorno = "PorDefecto";
                break;
        }
        return strRetorno;
    }

    #endregion

    #region IDisplayName Members

    string IDisplayName.DisplayName(string strPropiedad)
    {
        string strRetorno = strPropiedad;
        // A trimmed "Descripcion" returns the literal with its spaces removed; every other input
        // comes back as passed.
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
