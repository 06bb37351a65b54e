/*
 * Wraps one row of the Equipamiento table in GestorArchivos.ArchivoDatRevision.Ds. The constructor
 * can create that row with the next positive id, add it to the table and register it in
 * Data.DataService.oDicEquipos. GetValor and SetValor then read and write its columns by name, and
 * SetDataRow can attach a different row. GetMappedProp and DisplayName translate field names into
 * property names and labels.
 */
using Datos;
using Entidades;
using System;
using System.Data;
using Negocio;
using System.Linq;
using Datos;
namespace Entidades;

public class EquipamientoRetirado : Base<EquipamientoRetirado>, IGetMappedProp, IDisplayName
{
    /// <summary>
    /// Runs only when pCrearFila is true and the table exists. NewId runs before Rows.Add, so the
    /// new row is not yet counted. The id is copied into IdObjeto, IdCliente, IdServer and both id
    /// fields, and id_sincro gets a new Guid only if that column exists.
    /// </summary>
    public EquipamientoRetirado(bool pCrearFila = false)
    {
        if (pCrearFila && _datarow == null && GestorArchivos.ArchivoDatRevision.Ds.Tables.Contains("Equipamiento"))
        {
            _datarow = GestorArchivos.ArchivoDatRevision.Ds.Tables["Equipamiento"].NewRow();
            int id = NewId();
            
            _datarow["IdObjeto"] = id;
            _datarow["IdCliente"] = id;
            _datarow["IdServer"] = id;
            if (GestorArchivos.ArchivoDatRevision.Ds.Tables["Equipamiento"].Columns.Contains("id_sincro")) {
                _datarow["id_sincro"] = Guid.NewGuid();
            }

            GestorArchivos.ArchivoDatRevision.Ds.Tables["Equipamiento"].Rows.Add(_datarow);          

            _idObjeto = id;
            _idobjeto = id;

            // Registering the row under its id lets SetValor find it again through _idobjeto, even
            // after SetDataRow has attached another row.
            Data.DataService.oDicEquipos.Add(id, _datarow);
        }  
    }
    
    private DataRow _datarow;
    int _idObjeto;
    TipoEquipamiento _TipoEquipamiento;
    Entidades.Centro _Centro;


    /// <summary>
    /// Returns one more than the highest IdObjeto, found by a descending sort of the DefaultView
    /// that stays set on the shared view: highest 41 gives 42, and an empty table gives 1. The
    /// table is taken from Data.DataService.DataSourceRevision, while the constructor adds the row
    /// through GestorArchivos.ArchivoDatRevision.
    /// </summary>
    private int NewId()
    {
        try
        {

            DataTable dt = Data.DataService.DataSourceRevision.Tables["Equipamiento"];
            dt.DefaultView.Sort = "IdObjeto DESC";
            int newid = 1;
            if (dt.DefaultView.Count > 0)
            {
                newid = (int)dt.DefaultView[0]["IdObjeto"]; newid++;
                return newid;
            }
            return newid;
        }
        catch (Exception ex) { throw ex; }
    }

    /// <summary>
    /// BeginEdit and EndEdit forward to the attached row and do nothing when none is attached.
    /// </summary>
    public void BeginEdit()
    {
        if (_datarow != null) _datarow.BeginEdit();
    }

    public void EndEdit()
    {
        if (_datarow != null) _datarow.EndEdit();
    }

    #region Campos/Propiedades
    public int IdObjeto { get { return _idObjeto; } set { if (_idObjeto != value) _idObjeto = value; } }
    public TipoEquipamiento TipoEquipamiento { get { return _TipoEquipamiento; } set { if (_TipoEquipamiento != value) _TipoEquipamiento = value; } }

    public Entidades.Centro Centro { get { return _Centro; } set { if (_Centro != value) _Centro = value; } }

     

   
    #endregion
    /// <summary>
    /// Returns the named column of the attached row, or null with no row or for DBNull. DateTime
    /// values come back as text from ToShortDateString2, falling back to parsing the value's string
    /// form. Unlike EquipamientoGeneral.GetValor, there is no TipoEquipamiento lookup and no catch,
    /// so an unknown column name throws to the caller.
    /// </summary>
    public override object GetValor(string pPropiedad)
    {
      string propiedad = pPropiedad;
      object result = null;
      if (_datarow != null)
      {
        if (_datarow[propiedad].GetType().Name.ToLower() != "datetime")
        {
          if (_datarow[propiedad] == DBNull.Value)
            result = null;
          else
            result = _datarow[propiedad];
        }
        else
        {
          if (_datarow[propiedad] == DBNull.Value) result = null;
          else
          {
            try
            {
              result = Convert.ToDateTime(_datarow[propiedad]).ToShortDateString2();
            }
            catch (Exception)
            {
              result = _datarow[propiedad].ToString().ToDateTime().ToShortDateString2();
            }
          }
        }
      }
      return result;
    }

    /// <summary>
    /// Writes pValor, or DBNull.Value for null, to the named column. A row registered in
    /// oDicEquipos under _idobjeto takes precedence and becomes the attached row. With no row at
    /// all only a console message is written.
    /// </summary>
    public void SetValor(string pPropiedad, Object pValor)
    {
      string propiedad = pPropiedad;
      if (Data.DataService.oDicEquipos.ContainsKey(_idobjeto))
        _datarow = Data.DataService.oDicEquipos[_idobjeto];
      if (_datarow != null)
      {
        if (pValor != null)
          _datarow[propiedad] = pValor;
        else
          _datarow[propiedad] =  DBNull.Value;
      }
      else
        Consola.WriteLine("No habia fila");
    }

    public void SetDataRow(DataRow pDataRow)
    {
        _datarow = pDataRow;
    }

    public DataRow GetDataRow()
    {
        return _datarow;
    }
    
    #region IGetMappedProp.GetMappedProp
    /// <summary>
    /// Matching ignores surrounding spaces, underscores and case, and the targets are the same as
    /// in EquipamientoGeneral; unknown names give an empty string.
    /// </summary>
    string IGetMappedProp.GetMappedProp(string pFieldName)
    {
      string result = "";
      switch (pFieldName.Trim().Replace("_", "").ToLower())
      {
        case "idobjeto":
          result = "IdObjeto";
          break;
        case "idobjtipoequipamiento":
          result = "IdObjTipoEquipamiento";
          break;
        case "idobjcentro":
          result = "IdObjCentro";
          break;
        case "nroorden":
          result = "Nroorden";
          break;
        case "fechaalta":
          result = "FechaAlta";
          break;
        case "fechabaja":
          result = "FechaBaja";
          break;
        case "activo":
          result = "Activo";
          break;
        case "ubicacion":
          result = "Ubicacion";
          break;
        case "peso":
          result = "Peso";
          break;
        case "fecharetimbrado":
          result = "FechaRetimbrado";
          break;
        case "marca":
          result = "Marca";
          break;
        case "agenteextintor":
          result = "AgenteExtintor";
          break;
        case "color":
          result = "Color";
          break;
        case "fechafabricacion":
          result = "FechaFabricacion";
          break;
        case "fechacaducidad":
          result = "FechaCaducidad";
          break;
        case "acceso":
          result = "Acceso";
          break;
        case "visiblidad":
          result = "Visiblidad";
          break;
        case "diametro":
          result = "Diametro";
          break;
        case "longitud":
          result = "Longitud";
          break;
        case "placa":
          result = "Placa";
          break;
        case "zona":
          result = "Zona";
          break;
        case "localizacion":
          result = "Localizacion";
          break;
        case "nrosoporte":
          result = "Nrosoporte";
          break;
        case "fechaultret":
          result = "Fechaultret";
          break;
      }
      return result;
    }
    #endregion

    #region IDisplayName.DisplayName
    /// <summary>
    /// Exact, case-sensitive match on the trimmed name; anything not listed, including differently
    /// cased keys, is returned unchanged.
    /// </summary>
    string IDisplayName.DisplayName(string strPropiedad)
    {
      string result = strPropiedad;
      switch (strPropiedad.Trim())
      {
        case "nroorden":
          result = "Nro. de Orden";
          break;
        case "fechaAlta":
          result = "Fecha de Alta";
          break;
        case "fechaBaja":
          result = "Fecha de Baja";
          break;
        case "ubicacion":
          result = "Ubicación";
          break;
        case "fecharetimbrado":
          result = "Fecha de Retimbrado";
          break;
        case "agenteextintor":
          result = "Agente Extintor";
          break;
        case "fechafabricacion":
          result = "Fecha de Fabricación";
          break;
        case "fechacaducidad":
          result = "Fecha de Caducidad";
          break;
        case "diametro":
          result = "Diámetro";
          break;
        case "localizacion":
          result = "Localización";
          break;
        default:
          result = strPropiedad;
          break;
      }
      return result;
    }
    #endregion
  }
