using System;
using Datos;
namespace Entidades;

/// <summary>
/// Product record; Referencia and Catalogo start null while Descripcion and Alias start empty.
/// </summary>
public class Producto : Base<Producto>, IGetMappedProp, IDisplayName
{
	
    private int _idObjeto;
    private string _referencia;
    private string _descripcion = "";
    private string _catalogo;
    private byte _pordefecto;
    private string _alias = "";

    public Producto()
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
    /// Obtiene o establece el código del producto, referencia
    /// </summary>
    public string Referencia
    {
        get { return _referencia; }
        set { _referencia = value; }

    }

    /// <summary>
    /// Obtiene o establece la descripción del producto
    /// </summary>
    public string Descripcion
    {
        get { return _descripcion; }
        set { _descripcion = value; }

    }

    /// <summary>
    /// Obtiene o establece el catálogo
    /// </summary>
    public string Catalogo
    {
        get { return _catalogo; }
        set { _catalogo = value; }

    }

    /// <summary>
    /// Obtiene o establece si es por defecto.
    /// </summary>
    public byte PorDefecto
    {
        get { return _pordefecto; }
        set { _pordefecto = value; }

    }

    /// <summary>
    /// Obtiene o establece el alias
    /// </summary>
    public string Alias
    {
        // Replaces a null alias with an empty string on first read, so callers never get null
        // here.
        get 
        {
            if (_alias == null)
                _alias = "";
            return _alias; 
        }
        set { _alias = value; }
    }


    /// <summary>
    /// Obtiene la concatenación del codigo y la descripcion de un producto
    /// </summary>
    public string CodigoDescripcion
    {
        // Joins reference and description with one space, e.g. "A12" and "Filtro" give "A12
        // Filtro"; a null reference gives " Filtro".
        get
        {
          
            
            return _referencia + " " + _descripcion;
        }
    }

    /// <summary>The product's quantity per unit (the quantity a material starts with) and its content type.</summary>
    public double Cantidad { get; set; }
    public int IdObjTipoContenido { get; set; }

    #region IGetMappedProp Members

    /// <summary>
    /// Unlisted or mixed-case columns map to an empty string, as matching is case-sensitive.
    /// </summary>
    string IGetMappedProp.GetMappedProp(string pFieldName)
    {
        string strRetorno = "";
        switch (pFieldName.Trim().Replace("_", ""))
        {
            case "idobjeto":
                strRetorno = "IdObjeto";
                break;

            case "referencia":
                strRetorno = "Referencia";
                break;

            case "catalogo":
                strRetorno = "Catalogo";
                break;

            case "descripcion":
                strRetorno = "Descripcion";
                break;

            case "pordefecto":
                strRetorno = "PorDefecto";
                break;

            case "alias":
                strRetorno = "Alias";
                break;

            case "cantidad":
                strRetorno = "Cantidad";
                break;

            case "idobjtipocontenido":
                strRetorno = "IdObjTipoContenido";
                break;
        }
        return strRetorno;
    }

    #endregion

    #region IDisplayName Members

    /// <summary>
    /// Only the lower-case "descripcion" gets the accented label "Descripción"; "Descripcion" falls
    /// to the default and returns unchanged.
    /// </summary>
    string IDisplayName.DisplayName(string strPropiedad)
    {
        string strRetorno = strPropiedad;
        switch (strPropiedad.Trim())
        {
            case "descripcion":
                strRetorno = "Descripción";
                break;

            default:
                strRetorno = strPropiedad;
                break;
        }
        return strRetorno;

    }

    #endregion


}
