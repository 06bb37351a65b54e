/*
 * Holds one asistencia report: its id, failure-reason and cause ids, an IdVincu value, a Cierra
 * byte, the responsible technician's id, two observation texts and a type. GetMappedProp
 * translates field names, and for three of them the property name differs from the field name:
 * idmotivofallo gives IdTipoFallo, obinternas gives Observaciones and obcliente gives Anomalias.
 * DisplayName returns names unchanged.
 */
using System;
using Datos;
namespace Entidades;

public class InformeAsistencia : Base<InformeAsistencia>, IGetMappedProp, IDisplayName
{

    private int _idobjeto;
    /// <summary>
    /// Backs IdTipoFallo, so the field name differs from the property name; GetMappedProp bridges
    /// "idmotivofallo" to it.
    /// </summary>
    private int _idmotivofallo;
    private int _idcausa;
    private int _idvincu;
    private byte _cierra;
    private int _idtecnicoresponsable;
    /// <summary>
    /// Both texts start as "", so Observaciones and Anomalias never return null on a new report
    /// unless a caller sets null.
    /// </summary>
    private string _obinternas = "";
    private string _obcliente = "";
    private int _tipo;

    public InformeAsistencia()
    : base() { }

    public int IdObjeto
    {
        get { return _idobjeto; }
        set { _idobjeto = value; }

    }

    public int IdTipoFallo
    {
        get { return _idmotivofallo; }
        set { _idmotivofallo = value; }

    }
    public int IdCausa
    {
        get { return _idcausa; }
        set { _idcausa = value; }

    }


    public int IdVincu
    {
        get { return _idvincu; }
        set { _idvincu = value; }

    }


    /// <summary>
    /// A byte with no range check that starts at 0.
    /// </summary>
    public byte Cierra
    {
        get { return _cierra; }
        set { _cierra = value; }
    }

    /// <summary>
    /// Técnico que cierra la revisión
    /// </summary>
    public int IdTecnicoResponsable
    {
        get { return _idtecnicoresponsable; }
        set { _idtecnicoresponsable = value; }

    }

    /// <summary>
    /// Observaciones Internas
    /// </summary>
    public string Observaciones
    {
        get { return _obinternas; }
        set { _obinternas = value; }
    }

    /// <summary>
    /// Observaciones Cliente
    /// </summary>
    public string Anomalias
    {
        get { return _obcliente; }
        set { _obcliente = value; }
    }

    public int Tipo
    {
        get { return _tipo; }
        set { _tipo = value; }
    }
    #region IGetMappedProp Members

    string IGetMappedProp.GetMappedProp(string pFieldName)
    {
        string strRetorno = "";
        // Only trimming and underscore removal happen, with no lower-casing, so "ob_internas"
        // becomes "obinternas" and returns "Observaciones", while "ObInternas" matches nothing and
        // returns "". Null throws on Trim.
        switch (pFieldName.Trim().Replace("_", ""))
        {
            case "idobjeto":
                strRetorno = "IdObjeto";
                break;

            case "idmotivofallo":
                strRetorno = "IdTipoFallo";
                break;

            case "idcausa":
                strRetorno = "IdCausa";
                break;

            case "idvincu":
                strRetorno = "IdVincu";
                break;

            case "idtecnicoresponsable":
                strRetorno = "IdTecnicoResponsable";
                break;

            case "cierra":
                strRetorno = "Cierra";
                break;

            case "obinternas":
                strRetorno = "Observaciones";
                break;

            case "obcliente":
                strRetorno = "Anomalias";
                break;

            case "tipo":
                strRetorno = "Tipo";
                break;
        }
        return strRetorno;
    }

    #endregion

    #region IDisplayName Members

    string IDisplayName.DisplayName(string strPropiedad)
    {
        string strRetorno = strPropiedad;
        // A trimmed "Descripcion" returns the literal without surrounding spaces; every other
        // input is returned untouched.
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
