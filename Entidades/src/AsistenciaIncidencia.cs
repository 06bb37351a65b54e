/*
 * Holds one link between an asistencia id and an incidencia id under its own IdObjeto.
 * GetMappedProp turns an incoming field name into one of these property names, and DisplayName
 * returns property names for display; neither method reads or changes the stored ids.
 */
using System;
using Datos;
namespace Entidades;

/// <summary>
/// Resumen de descripción de AsistenciaIncidencia
/// </summary>
public class AsistenciaIncidencia : Base<AsistenciaIncidencia>, IGetMappedProp, IDisplayName
{
	public AsistenciaIncidencia() :base()
	{
	}

    private int _idObjeto;
    private int _idasistencia;
    private int _idincidencia;
    /// <summary>
    /// Obtiene o establece _idobjeto
    /// </summary>
    public int IdObjeto
    {
        get { return _idObjeto; }
        set { _idObjeto = value; }

    }

    public int IdAsistencia
    {
        get { return _idasistencia; }
        set { _idasistencia = value; }

    }

    public int IdIncidencia
    {
        get { return _idincidencia; }
        set { _idincidencia = value; }

    }

    #region IGetMappedProp Members

    /// <summary>
    /// Trims the name and removes underscores before matching, so " id_asistencia " becomes
    /// "idasistencia" and yields "IdAsistencia". There is no lower-casing, so "IdAsistencia"
    /// matches no case and returns "", as does an empty name; a null name throws on Trim.
    /// </summary>
    string IGetMappedProp.GetMappedProp(string pFieldName)
    {
        string strRetorno = "";
        switch (pFieldName.Trim().Replace("_", ""))
        {
            case "idobjeto":
                strRetorno = "IdObjeto";
                break;

            case "idasistencia":
                strRetorno = "IdAsistencia";
                break;

            case "idincidencia":
                strRetorno = "IdIncidencia";
                break;
        }
        return strRetorno;
    }

    #endregion

    #region IDisplayName Members

    string IDisplayName.DisplayName(string strPropiedad)
    {
        string strRetorno = strPropiedad;
        // A trimmed "Asistencia" returns the literal without surrounding spaces, while any other
        // input comes back exactly as passed, spaces included.
        switch (strPropiedad.Trim())
        {
            case "Asistencia":
                strRetorno = "Asistencia";
                break;

            default:
                strRetorno = strPropiedad;
                break;
        }
        return strRetorno;

    }

    #endregion
}
