/*
 * Holds one severity entry: an id, a code, a description and two byte switches, Urgente and
 * PorDefecto. GetMappedProp maps each of the five field names to the property of the same name,
 * and DisplayName returns names as given.
 */
using System;
using Datos;
namespace Entidades;

public class Severidad : Base<Severidad>, IGetMappedProp, IDisplayName
{
   
    private int _idObjeto;
    /// <summary>
    /// Both bytes start at 0 and accept any value from 0 to 255; nothing here limits them to 0 and
    /// 1.
    /// </summary>
    private byte _urgente;
    private byte _pordefecto;
    /// <summary>
    /// Code and description start as "" rather than null, so their getters give "" on a new
    /// instance.
    /// </summary>
    private string _cod = "";
    private string _descripcion="";

    public Severidad()
        : base()
    {
    }
    /// <summary>
    /// Obtiene o establece el IdObjeto
    /// </summary>
    public int IdObjeto
    {
        get { return _idObjeto; }
        set { _idObjeto = value; }

    }
    /// <summary>
    /// Obtiene o establece el código
    /// </summary>
    public string Cod
    {
        get { return _cod; }
        set { _cod = value; }

    }

    /// <summary>
    /// Obtiene o establece la descripción
    /// </summary>
    public string Descripcion
    {
        get { return _descripcion; }
        set { _descripcion = value; }

    }

    /// <summary>
    /// Obtiene o establece si es urgente o no
    /// </summary>
    public byte Urgente
    {
        get { return _urgente; }
        set { _urgente = value; }

    }

    /// <summary>
    /// Obtiene o establece si es por defecto.
    /// </summary>
    public byte PorDefecto
    {
        get { return _pordefecto; }
        set { _pordefecto = value; }

    }

    #region IGetMappedProp Members

    string IGetMappedProp.GetMappedProp(string pFieldName)
    {
        string strRetorno = "";
        // Trims and removes underscores but does not lower-case, so "por_defecto" returns
        // "PorDefecto" while "Por_Defecto" returns "". Unknown names give "", and null throws on
        // Trim.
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

            case "urgente":
                strRetorno = "Urgente";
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
        // A trimmed "Descripcion" comes back without surrounding spaces; anything else is returned
        // exactly as passed.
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
