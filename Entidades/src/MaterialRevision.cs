/*
 * Holds plain values for a material record: several integer ids, a product id kept as a string, a
 * double quantity, text fields that start empty and a DescontadoStock byte. It also holds
 * IdRevisionEquipo, which GetMappedProp does not map. GetMappedProp turns stored field names into
 * these property names, and DisplayName labels one of them.
 */
using Datos;
using Entidades;
namespace Entidades;

public class MaterialRevision : Base<MaterialRevision>, IGetMappedProp, IDisplayName, IMaterial
{
  #region Campos/Propiedades

  int _IdObjeto;
  public int IdObjeto
  {
    get
    {
      return _IdObjeto;
    }
    set
    {
      if (_IdObjeto != value)
        _IdObjeto = value;
    }
  }    

  int _idObjRevision;
  public int IdObjRevision
  {
    get
    {
      return _idObjRevision;
    }
    set
    {
      if (_idObjRevision != value) _idObjRevision = value;
    }
  }

    int _idobjtecnico;
    public int IdObjTecnico
    {
      get { return _idobjtecnico; }
        set
        {
        if (_idobjtecnico != value)
          _idobjtecnico = value;
        }
    }

  /// <summary>
  /// Text fields in this class start as empty strings, so reads give "" rather than null until a
  /// caller sets null.
  /// </summary>
  string _tecnico = "";
  public string Tecnico
  {
    get { return _tecnico; }
    set
    {
      _tecnico = value;
    }
  }

    int _idobjequipamiento;
    public int IdObjEquipamiento
    {
      get { return _idobjequipamiento; }
        set
        {
            if (_idobjequipamiento != value)
                _idobjequipamiento = value;
        }
    }

    /// <summary>
    /// Unlike the other ids, the product id is a string and starts as null.
    /// </summary>
    string _idobjproducto;
    public string IdObjProducto
    {
      get { return _idobjproducto; }
        set
        {
            if (_idobjproducto != value)
                _idobjproducto = value;
        }
    }

    /// <summary>
    /// A double, so fractional quantities such as 2.5 are kept.
    /// </summary>
    double _cantidad;
    public double Cantidad
    {
      get { return _cantidad; }
        set
        {
            if (_cantidad != value)
                _cantidad = value;
        }
    }

    private string _observaciones = "";
    public string Observaciones
    {
      get { return _observaciones; }
      set
      {
        _observaciones = value;
      }
    }

    private string _descripcion = "";
    public string Descripcion
    {
      get { return _descripcion; }
      set
      {
        _descripcion = value;
      }
    }

    private string _marca = "";
    public string Marca
    {
        get { return _marca; }
        set
        {
            _marca = value;
        }
    }

    private string _modelo ="";
    public string Modelo
    {
        get { return _modelo; }
        set
        {
            _modelo = value;
        }
    }

    /// <summary>
    /// Stored as a byte rather than a bool; nothing here limits it to 0 or 1.
    /// </summary>
    private byte _descontado_stock;
    public byte DescontadoStock
    {
        get { return _descontado_stock; }
        set
        {
          _descontado_stock = value;
        }
    }

    private string _codigorevision = "";
    public string CodigoRevision
    {
      get { return _codigorevision; }
      set
      {
        _codigorevision = value;
      }
    }

    int _IdObjAlmacenprivoLor;
    public int IdObjAlmacenprivoLor
    {
      get { return _IdObjAlmacenprivoLor; } 
        set
        {
            if (_IdObjAlmacenprivoLor != value) 
                _IdObjAlmacenprivoLor = value; 
        }
    }
    /// <summary>The revision of the equipment the line is added from (0: the general revision); not stored.</summary>
    public int IdRevisionEquipo { get; set; }
    #endregion

    #region Constructores
    public MaterialRevision()
    {
 
    }
    #endregion
 
   
  #region IGetMappedProp

  /// <summary>
  /// Case-insensitive after trimming and removing underscores, so "Id_Obj_Producto" gives
  /// "IdObjProducto". Tecnico, CodigoRevision and IdRevisionEquipo have no case, so their names
  /// give an empty string.
  /// </summary>
  string IGetMappedProp.GetMappedProp(string pFieldName)
  {
    string result = "";
    switch (pFieldName.Trim().Replace("_", "").ToLower())
    {
      case "idobjeto":
        result = "IdObjeto";
        break;
      case "fecha":
        result = "Fecha";
        break;
      case "descripcion":
        result = "Descripcion";
        break;
      case "idobjrevision":
        result = "IdObjRevision";
        break;
            case "idobjtecnico":
                result = "IdObjTecnico";
                break;
      case "idobjequipamiento":
        result = "IdObjEquipamiento";
        break;
      case "idobjproducto":
        result = "IdObjProducto";
        break;
      case "cantidad":
        result = "Cantidad";
        break;
      case "observaciones":
        result = "Observaciones";
        break;
      case "marca":
        result = "Marca";
        break;
      case "modelo":
        result = "Modelo";
        break;
      case "descontadostock":
        result = "DescontadoStock";
        break;
      // "IdObjAlmacenprivoLor" is kept exactly as the property spells it.
      case "idobjalmacenprivolor":
        result = "IdObjAlmacenprivoLor";
        break;
    }

      return result;
    }

    /// <summary>
    /// Only the lowercase "descripcion" gets the accented label "Descripción"; "Descripcion" and
    /// every other name come back unchanged.
    /// </summary>
    string IDisplayName.DisplayName(string strPropiedad)
    {
      string result = strPropiedad;
      string pr = strPropiedad.Trim();
      if (pr == "descripcion")
      {
        result = "Descripción";
      }
      else
      {
        result = strPropiedad;
      }
      return result;
    }
  #endregion
}
