using System;
using Datos;
namespace Entidades;

/// <summary>
/// Se debe usar en objeto materiales, se supone que todo lo registrado en esta tabla, para haber sido registrado debe haber sido también grabado en la tabla maestra de uso de productos. Si es planificado desde Tímger, el planificador inserta el registro en ambas tablas. Si es registrado directamente desde un dispositivo móvil, el _inserter lo inserta en ambas tablas. Es inconsistente cuando el registro es eliminado únicamente en la tabla maestra y no eliminado en esta tabla operativa.
/// </summary>
public class MaterialAsistencia : Base<MaterialAsistencia>, IGetMappedProp, IDisplayName
{
    /// <summary>
    /// Ud holds the udsumi column as a double, so fractional quantities are kept.
    /// </summary>
    private int _idobjeto;
    private string _catpadre = "";
    private double _udsumi;
    private int _idobjinformeasistencia;

    public MaterialAsistencia()
        : base()
    {
       
	}

    public int IdObjeto
    {
        get { return _idobjeto; }
        set { _idobjeto = value; }

    }

    public string CatPadre
    {
        get { return _catpadre; }
        set { _catpadre = value; }

    }

    public double Ud
    {
        get { return _udsumi; }
        set { _udsumi = value; }

    }

    /// <summary>
    /// Links the material line to the service report it belongs to through that report's IdObjeto.
    /// </summary>
    public int IdObjInformeAsistencia
    {
        get { return _idobjinformeasistencia; }
        set { _idobjinformeasistencia = value; }

    }

    #region IGetMappedProp Members

    /// <summary>
    /// Column udsumi maps to Ud; other unlisted columns give an empty string, and matching is
    /// case-sensitive.
    /// </summary>
    string IGetMappedProp.GetMappedProp(string pFieldName)
    {
        string strRetorno = "";
        switch (pFieldName.Trim().Replace("_", ""))
        {
            case "idobjeto":
                strRetorno = "IdObjeto";
                break;

            case "catpadre":
                strRetorno = "CatPadre";
                break;

            case "udsumi":
                strRetorno = "Ud";
                break;

            case "idobjinformeasistencia":
                strRetorno = "IdObjInformeAsistencia";
                break;
        }
        return strRetorno;
    }

    #endregion

    #region IDisplayName Members

    /// <summary>
    /// Returns every name unchanged, including Ud.
    /// </summary>
    string IDisplayName.DisplayName(string strPropiedad)
    {
        string strRetorno = strPropiedad;
        switch (strPropiedad.Trim())
        {
            case "Ud":
                strRetorno = "Ud";
                break;

            default:
                strRetorno = strPropiedad;
                break;
        }
        return strRetorno;

    }

    #endregion

}
