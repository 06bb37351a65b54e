/*
 * Wraps one row of the EquipamientoGeneral table in GestorArchivos.ArchivoDat.Ds and reads or
 * writes its columns by name through GetValor and SetValor. The row is either built by the
 * constructor with a fresh local id or attached later with SetDataRow. SetValor may replace it
 * with the row that Data.DataService.oDicEquipos holds for _idobjeto. Local ids are negative and
 * come from NewId(int), which combines the smallest id in the table, an optional zone offset and a
 * static counter shared by every instance.
 */
using Datos;
using Entidades;
using System;
using System.Data;
using Negocio;
using System.Linq;
using Datos;
namespace Entidades;

public class EquipamientoGeneral : Base<EquipamientoGeneral>, IGetMappedProp, IDisplayName
{
    /// <summary>
    /// A row is built only with pCrearFila true and the table present. Its id goes into IdObjeto,
    /// IdCliente and IdServer and into the IdObjeto property. Without a row, GetValor returns null
    /// until SetDataRow is called.
    /// </summary>
    public EquipamientoGeneral(bool pCrearFila = false, int idZona = 0)
    {
        // The row is created but never added to the table or registered; NewId also remembers the
        // local ids it has already issued.
        if (pCrearFila && _datarow == null && GestorArchivos.ArchivoDat.Ds.Tables.Contains("EquipamientoGeneral"))
        {
            _datarow = GestorArchivos.ArchivoDat.Ds.Tables["EquipamientoGeneral"].NewRow();
            int id = NewId(idZona);
            
            _datarow["IdObjeto"] = id;
            _datarow["IdCliente"] = id;
            _datarow["IdServer"] = id;
          _idObjeto = id;
        }

    }

    /// <summary>
    /// Returns a negative id below the smallest IdObjeto in the table's DefaultView, read through
    /// an ascending sort that stays set on the shared view; a positive or absent minimum counts as
    /// 0. From 0 the id is -(pIdZona*1000)-1 for a positive zone, so zone 3 gives -3001, otherwise
    /// -1. From a negative minimum such as -3005 it is -3006 whatever the zone.
    /// </summary>
    private int NewId(int pIdZona)
    {
        try
        {

            DataTable dt = GestorArchivos.ArchivoDat.Ds.Tables["EquipamientoGeneral"];

            // EXTRAÑO !!!! (muchas veces hay errores en la cadena de ERRORES)
            // Por eso siempre hay que eliminar los errores de las tablas
            if (dt.HasErrors)
                Data.DataService.CheckErrorsTable(ref dt);

            dt.DefaultView.Sort = "IdObjeto ASC";

            // Si existen filas en la tabla comenzar a relalizar la búsqueda del id
            int newid = 0;
            if (dt.DefaultView.Count > 0)
            {
                newid = (int)dt.DefaultView[0]["IdObjeto"];
            }
            else
            {
                newid = 0;
            }
            
            if (newid > 0) newid = 0;

            int calculatedNewId = 0;
            if (newid == 0)
            {
                if (pIdZona > 0)
                {
                    calculatedNewId = (pIdZona * 1000 * -1) - 1;
                }
                else
                {
                    calculatedNewId = (newid - 1);
                }
            }
            else
            {
                calculatedNewId = (newid - 1);
            }

            // The table alone would yield the same value on the next call, so the static
            // _ultimoIdLocal takes over when it is already at or below the computed id: last
            // -3001, computed -3001 again, result -3002. Its starting value 0 is skipped by the <
            // 0 test.
            if (_ultimoIdLocal < 0 && _ultimoIdLocal <= calculatedNewId)
                calculatedNewId = _ultimoIdLocal - 1;
            _ultimoIdLocal = calculatedNewId;

            return calculatedNewId;
        }
        catch (Exception ex) { throw ex; }
    }

    private int NewId()
    {
      try
      {
      
        DataTable dt = GestorArchivos.ArchivoDat.Ds.Tables["EquipamientoGeneral"];
        dt.DefaultView.Sort = "IdObjeto DESC";
        int newid = 1;
        if (dt.DefaultView.Count > 0)
        {
          newid = (int)dt.DefaultView[0]["IdObjeto"]; newid++;
          return newid; 
        }
        return newid;
      }
      catch (Exception ex) { throw ex;}
    }
    
    /// <summary>
    /// Shared by all instances for the life of the process; only NewId(int) reads or sets it.
    /// </summary>
    private static int _ultimoIdLocal = 0;

    /// <summary>
    /// Null until the constructor creates a row or SetDataRow attaches one; without it BeginEdit
    /// and EndEdit do nothing and GetValor returns null.
    /// </summary>
    private DataRow _datarow;

    public void BeginEdit()
    {
        if (_datarow != null) _datarow.BeginEdit();
    }

    public void EndEdit()
    {
        if (_datarow != null) _datarow.EndEdit();
    }
    #region Campos/Propiedades
    int _idObjeto;
    public int IdObjeto { get { return _idObjeto; } set { if (_idObjeto != value) _idObjeto = value; } }
    TipoEquipamiento _TipoEquipamiento;
    public TipoEquipamiento TipoEquipamiento { get { return _TipoEquipamiento; } set { if (_TipoEquipamiento != value) _TipoEquipamiento = value; } }

    private Entidades.Centro _Centro;
    public Entidades.Centro Centro { get { return _Centro; } set { _Centro = value; } }

     

   
    #endregion
    /// <summary>
    /// Returns the named column of the attached row, or null with no row or for DBNull.
    /// "TipoEquipamiento" is handled apart: its IdObjTipoEquipamiento id is found by primary key in
    /// the TipoEquipamiento table and that row's Descripcion is returned, or null for id 0 or no
    /// match. Any exception, such as an unknown column, is written to the console and returns an
    /// empty string instead of null.
    /// </summary>
    public override object GetValor(string pPropiedad)
    {
      try
      {
        string propiedad = pPropiedad;
        object result = null;
        if (_datarow != null)
        {
          if (pPropiedad == "TipoEquipamiento")
          {
            int idtipoeq = (int)_datarow["IdObjTipoEquipamiento"];
            if ((idtipoeq != 0) && (GestorArchivos.ArchivoDat.Ds.Tables["TipoEquipamiento"].Rows.Contains(idtipoeq)))
            {
              DataRow findRow = GestorArchivos.ArchivoDat.Ds.Tables["TipoEquipamiento"].Rows.Find(idtipoeq);
              if (findRow != null)
                result = findRow["Descripcion"];
            }
          }
          else
          {
            // DateTime values come back as text from ToShortDateString2, with a parse of the
            // string form as fallback. A DBNull has type name DBNull, so it takes this first
            // branch and becomes null.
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
        }
        return result;
      }
      catch (Exception ex)
      {
        Consola.WriteLine(ex.Message);
        return "";
      }
    }
    /// <summary>1 when the equipment is left out of revisions (its row's ExcluirRevision column).</summary>
    public byte ExcluirRevision
    {
      // The getter gives 0 when there is no row, no such column or a DBNull. The setter goes
      // through SetValor and so may first switch the attached row.
      get { return _datarow != null && _datarow.Table.Columns.Contains("ExcluirRevision") && _datarow["ExcluirRevision"] != DBNull.Value ? Convert.ToByte(_datarow["ExcluirRevision"]) : (byte)0; }
      set { SetValor("ExcluirRevision", value); }
    }

	/// <summary>
	/// Stores pValor, or DBNull.Value for null, in the named column. If
	/// Data.DataService.oDicEquipos has an entry for _idobjeto, that row first becomes the attached
	/// row, so later reads use it too. With no row at all the write is dropped after a console
	/// message.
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
    /// Trims, removes underscores and lowercases before matching, so "Fecha_Alta" gives
    /// "FechaAlta"; unmatched names give an empty string. Results keep their exact spelling, such
    /// as "Visiblidad" and "Nroorden".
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
    /// Exact, case-sensitive match on the trimmed name against keys such as "nroorden" and
    /// "fechaAlta", so "FechaAlta" or "Nroorden" fall to the default and come back unchanged.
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
