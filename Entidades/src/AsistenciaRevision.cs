/*
 * Holds one link between an asistencia id and a revisión id under its own IdObjeto. GetMappedProp
 * turns incoming field names into these property names, and DisplayName returns whatever property
 * name it is given.
 */
using System;
using Datos;
namespace Entidades;

/// <summary>
/// Resumen de descripción de AsistenciaRevision
/// </summary>
public class AsistenciaRevision : Base<AsistenciaRevision>, IGetMappedProp, IDisplayName
{
    public AsistenciaRevision()
        : base()
    {
    }

    private int _idObjeto;
    private int _idasistencia;
    private int _idrevision;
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

    public int IdRevision
    {
        get { return _idrevision; }
        set { _idrevision = value; }

    }

    #region IGetMappedProp Members

    /// <summary>
    /// Trims and removes underscores but does not lower-case, so "id_revision" maps to "IdRevision"
    /// while "Id_Revision" matches no case and returns "". Unknown or empty names also give "", and
    /// a null name throws on Trim.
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

            case "idrevision":
                strRetorno = "IdRevision";
                break;
        }
        return strRetorno;
    }

    #endregion

    #region IDisplayName Members

    string IDisplayName.DisplayName(string strPropiedad)
    {
        string strRetorno = strPropiedad;
        // The switch has only a default branch, so every input comes back exactly as passed,
        // surrounding spaces included; null throws on Trim before that.
        switch (strPropiedad.Trim())
        {
            default:
                strRetorno = strPropiedad;
                break;
        }
        return strRetorno;

    }

    #endregion
}
