/*
 * Carries one captured revision record: ids for the revision, technician, equipment, attribute,
 * zone and equipment type, the raw capture bytes, a date kept as text, observations and a revision
 * code. GetMappedProp translates field names to these property names without regard to case, and
 * DisplayName gives "Tecnico" its accented label. The setters do no validation, so any id,
 * including 0, and null strings or arrays are stored as given.
 */
using System;
using Datos;
namespace Entidades;

/// <summary>
/// Resumen de descripción de CapturaRevision
/// </summary>
public class CapturaRevision:Base<CapturaRevision>, IGetMappedProp, IDisplayName
{
    public CapturaRevision()
        :base()
    {
	}

    private int _idObjeto;
    private int _idObjRevision;
    private int _idObjTecnico;
    private int _idObjEquipamiento;
    private int _idobjAtributoRevision;
    /// <summary>
    /// Arrays are reference types, so the setter keeps the caller's own array and the getter hands
    /// back that same array; a later change to its contents shows through this property.
    /// </summary>
    private byte[] _captura;
    /// <summary>
    /// The date is held as a plain string; nothing here parses it or checks its format.
    /// </summary>
    private string _fecha;
    private string _observaciones;
    private int _idobjzona;
    private int _idobjtipoequipamiento;
    private string _codigorevision;

    public int IdObjeto
    {
        get { return _idObjeto; }
        set { _idObjeto = value; }

    }
    public int IdObjRevision
    {
        get { return _idObjRevision; }
        set { _idObjRevision = value; }

    }
    public int IdObjTecnico
    {
        get { return _idObjTecnico; }
        set { _idObjTecnico = value; }

    }

    public int IdObjEquipamiento
    {
        get { return _idObjEquipamiento; }
        set { _idObjEquipamiento = value; }

    }

    public int IdObjAtributoRevision
    {
        get { return _idobjAtributoRevision; }
        set { _idobjAtributoRevision = value; }

    }

    public byte[] Captura
    {
        get { return _captura; }
        set { _captura = value; }

    }

    public string Fecha
    {
        get { return _fecha; }
        set { _fecha = value; }
    }

    /// <summary>
    /// Observaciones presentes en el formulario de captura
    /// </summary>
    public string Observaciones
    {
        get { return _observaciones; }
        set { _observaciones = value; }
    }


    public int IdObjZona
    {
        get { return _idobjzona; }
        set { _idobjzona = value; }
    }

    public int IdObjTipoEquipamiento
    {
        get { return _idobjtipoequipamiento; }
        set { _idobjtipoequipamiento = value; }
    }
    public string CodigoRevision
    {
        get { return _codigorevision; }
        set { _codigorevision = value; }
    }

    #region IGetMappedProp Members

    string IGetMappedProp.GetMappedProp(string pFieldName)
    {
        string strRetorno = "";
        // After trimming and removing underscores the name is lower-cased, so "ID_OBJ_ZONA"
        // becomes "idobjzona" and returns "IdObjZona". A name with no matching case, or an empty
        // one, returns "", and null throws on Trim.
        switch (pFieldName.Trim().Replace("_", "").ToLower())
        {
            case "idobjeto":
                strRetorno = "IdObjeto";
                break;

            case "captura":
                strRetorno = "Captura";
                break;

            case "fecha":
                strRetorno = "Fecha";
                break;

            case "idobjtecnico":
                strRetorno = "IdObjTecnico";
                break;


            case "idobjrevision":
                strRetorno = "IdObjRevision";
                break;

            case "idobjequipamiento":
                strRetorno = "IdObjEquipamiento";
                break;

            case "idobjzona":
                strRetorno = "IdObjZona";
                break;

            case "idobjtipoequipamiento":
                strRetorno = "IdObjTipoEquipamiento";
                break;

            case "codigorevision":
                strRetorno = "CodigoRevision";
                break;
        }
        return strRetorno;
    }

    #endregion

    #region IDisplayName Members

    string IDisplayName.DisplayName(string strPropiedad)
    {
        string strRetorno = strPropiedad;
        // Only "Tecnico" is relabelled, to "Técnico". The match uses the trimmed text, so "
        // Tecnico " also gets the clean label, while any other input is returned untouched,
        // surrounding spaces included.
        switch (strPropiedad.Trim())
        {
            case "Tecnico":
                strRetorno = "Técnico";
                break;

            default:
                strRetorno = strPropiedad;
                break;
        }
        return strRetorno;

    }

    #endregion
}
