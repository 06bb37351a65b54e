/*
 * Wraps one row of the Equipamiento table in ArchivoDatRevision.Ds and reads and writes its
 * columns by name rather than through typed properties. With pCrearFila the constructor makes a
 * detached row carrying a fresh negative id, SetValor fills it, and CommitRow adds it to the table
 * and registers it in the shared DataService.oDicEquipos, keyed by IdObjeto. SetValor prefers the
 * row that registry holds for the id, so instances sharing an id write to the same row. GetValor
 * returns column values, formatted dates, and the equipment type's description from ArchivoDat.Ds.
 */
using System;
using System.Data;
using Negocio;
using Datos;
using Data;

using Entidades;
namespace Entidades;
using static GestorArchivos;
public class Equipamiento : Base<Equipamiento>, IGetMappedProp, IDisplayName
{
    /// <summary>
    /// The row behind GetValor, SetValor and CommitRow; null until the constructor creates one or
    /// SetDataRow supplies it.
    /// </summary>
    private DataRow _datarow;
    private int _idObjeto;
    private TipoEquipamiento _TipoEquipamiento;
    private Centro _Centro;

	public Equipamiento(bool pCrearFila = false, int idZona = 0)
	{
		// Without an Equipamiento table in the revision dataset no row is created, leaving the row
		// null and IdObjeto 0.
		if (pCrearFila && _datarow == null)
		{
			if (ArchivoDatRevision.Ds.Tables.Contains("Equipamiento"))
			{
				// NewRow builds a row with the table's schema but does not add it; it stays
				// detached until CommitRow.
				_datarow = ArchivoDatRevision.Ds.Tables["Equipamiento"].NewRow();
				Int32 intNuevoIdObjeto = NewId(idZona);
				_datarow["IdObjeto"] = intNuevoIdObjeto;
				_datarow["IdCliente"] = intNuevoIdObjeto;
				_datarow["IdServer"] = intNuevoIdObjeto;
				_idObjeto = intNuevoIdObjeto;
			}
		}
	}

	/// <summary>
	/// Picks the next free local id below zero. Sorting ascending puts the smallest IdObjeto first;
	/// a positive or absent smallest id resets to 0. From 0 the id is -1, or with a zone -(zone ×
	/// 1000) - 1, so zone 3 gives -3001; from a negative smallest id such as -7 the next is -8 and
	/// the zone is ignored.
	/// </summary>
	private Int32 NewId(int pIdZona)
	{
		try
		{
			DataTable dtEquipamiento = ArchivoDatRevision.Ds.Tables["Equipamiento"];
			DataTable dtEquipos = ArchivoDat.Ds.Tables["EquipamientoGeneral"];

			dtEquipamiento.DefaultView.Sort = "IdObjeto ASC";
			Int32 intUltimoIdObjeto;
			if (dtEquipamiento.DefaultView.Count > 0)
			{
				intUltimoIdObjeto = (Int32)dtEquipamiento.DefaultView[0]["IdObjeto"];
			}
			else
			{
				intUltimoIdObjeto = 0;
			}
			if (intUltimoIdObjeto > 0)
			{
				intUltimoIdObjeto = 0;
			}
			Int32 intNuevoIdObjeto = 0;
			if (intUltimoIdObjeto == 0)
			{
				if (pIdZona > 0)
				{
					intNuevoIdObjeto = (pIdZona * 1000 * -1) - 1;
				}
				else
				{
					intNuevoIdObjeto = (intUltimoIdObjeto - 1);
				}
			}
			else
			{
				intNuevoIdObjeto = (intUltimoIdObjeto - 1);
			}

			// Steps further down while EquipamientoGeneral in ArchivoDat.Ds already holds the id,
			// so with -8 and -9 taken there, a smallest id of -7 gives -10; Rows.Contains needs a
			// primary key on that table.
			bool bolExisteEquipo = dtEquipos.Rows.Contains(intNuevoIdObjeto);
			while (bolExisteEquipo)
			{
				intNuevoIdObjeto = --intNuevoIdObjeto;
				bolExisteEquipo = dtEquipos.Rows.Contains(intNuevoIdObjeto);
			}

			return intNuevoIdObjeto;
		}
		catch (Exception ex)
		{
			throw ex;
		}
	}

	/// <summary>
	/// Next local id for EquipamientoRevisar: with a smallest id of -7 this returns -8, and with an
	/// empty or all-positive table it returns -1. IdObjeto here is converted to Int64.
	/// </summary>
	public Int32 NewIdRevisar()
	{
		try
		{
			DataTable dtEquipamientoRevisar = ArchivoDatRevision.Ds.Tables["EquipamientoRevisar"];
			dtEquipamientoRevisar.DefaultView.Sort = "IdObjeto ASC";
			Int64 intUltimoIdObjeto;
			if (dtEquipamientoRevisar.DefaultView.Count > 0)
			{
				intUltimoIdObjeto = Convert.ToInt64(dtEquipamientoRevisar.DefaultView[0]["IdObjeto"]);
			}
			else
			{
				intUltimoIdObjeto = 0;
			}
			if (intUltimoIdObjeto > 0)
			{
				intUltimoIdObjeto = 0;
			}
			return Convert.ToInt32(intUltimoIdObjeto - 1);
		}
		catch (Exception ex)
		{
			throw ex;
		}
	}

	/// <summary>
	/// Adds the row when it is detached, added or unchanged (or nuevo is true) and the table holds
	/// no row with this id; a modified or deleted row is not re-added unless nuevo. Returns true
	/// whenever it does not throw; any failure, a null row included, is rethrown as a new Exception
	/// whose message starts with "Error al agregar equipo:".
	/// </summary>
	public bool CommitRow(bool nuevo = false)
	{
		try
		{
			bool ok = true;
			if ((_datarow.RowState != DataRowState.Modified && _datarow.RowState != DataRowState.Deleted) || nuevo)
			{
				if (!ArchivoDatRevision.Ds.Tables["Equipamiento"].Rows.Contains(_idObjeto))
				{
					if (ArchivoDatRevision.Ds.Tables["Equipamiento"].Columns.Contains("id_sincro"))
					{
						_datarow["id_sincro"] = System.Guid.NewGuid();
					}
					ArchivoDatRevision.Ds.Tables["Equipamiento"].Rows.Add(_datarow);
				}
				ok = true;
			}
			else
			{
				ok = true;
			}
			if (_datarow.RowState != DataRowState.Deleted)
			{
				// Removing first clears any earlier entry for the id, so the entry ends up
				// pointing at this row.
				Data.DataService.oDicEquipos.Remove(_idObjeto);
				Data.DataService.oDicEquipos.Add(_idObjeto, _datarow);
			}
			return ok;
		}
		catch (Exception ex)
		{
			throw new Exception("Error al agregar equipo:" + ex.Message);
		}
	}


	public void BeginEdit()
	{
		if (_datarow != null)
		{
			_datarow.BeginEdit();
		}
	}
	public void EndEdit()
	{
		if (_datarow != null)
		{
			_datarow.EndEdit();
		}
	}
	public void CancelEdit()
	{
		if (_datarow != null)
		{
			_datarow.CancelEdit();
		}
	}

	/// <summary>
	/// Returns null when there is no row, when the column holds DBNull, when the type description
	/// is not found, or on any exception, which is logged; an unknown column gives "".
	/// </summary>
	public override object GetValor(string pPropiedad)
	{
		try
		{
			string strNombreColumna = pPropiedad;
			object strValor = null;
			if (_datarow != null)
			{
				// "TipoEquipamiento" is not a column: it is answered with the Descripcion of the
				// TipoEquipamiento row in ArchivoDat.Ds whose key equals this row's
				// IdObjTipoEquipamiento, and any failure in that lookup gives "".
				if (pPropiedad != "TipoEquipamiento")
				{
					if (_datarow.Table.Columns.Contains(strNombreColumna))
					{
						// The branch is chosen by the stored value's runtime type, so a DBNull in
						// a date column takes this branch and comes back as null.
						if (_datarow[strNombreColumna].GetType().Name.ToLower() != "datetime")
						{
							if (_datarow[strNombreColumna] != DBNull.Value)
							{
								// Typed reads follow the column's declared type; types not listed,
								// such as Decimal or Boolean, come back as the raw boxed value.
								switch (_datarow.Table.Columns[strNombreColumna].DataType.Name)
								{
									case "String":
										strValor = _datarow.Field<string>(strNombreColumna);
										break;
									// Int16 and Int64 columns are read through Field of their own type.
									case "Int16":
										strValor = _datarow.Field<Int16>(strNombreColumna);
										break;
									case "Int32":
										strValor = _datarow.Field<Int32>(strNombreColumna);
										break;
									case "Int64":
										strValor = _datarow.Field<Int64>(strNombreColumna);
										break;
									case "Double":
										strValor = _datarow.Field<Double>(strNombreColumna);
										break;
									case "Byte":
										strValor = _datarow.Field<byte>(strNombreColumna);
										break;
									default:
										strValor = _datarow[strNombreColumna];
										break;
								}
							}
							else
							{
								strValor = null;
							}
						}
						else
						{
							if (_datarow[strNombreColumna] == DBNull.Value)
							{
								strValor = null;
							}
							else
							{
								string stringFecha = "";
								try
								{
									// If formatting the value directly throws, it is retried
									// through its string form and the ToDateTime extension; a date
									// that formats as "01/01/1900" is returned as "".
									stringFecha = DateTimeExtensions.ToShortDateString2(System.Convert.ToDateTime(_datarow.Field<DateTime>(strNombreColumna)));
								}
								catch (Exception)
								{
									stringFecha = DateTimeExtensions.ToShortDateString2((_datarow.Field<DateTime>(strNombreColumna)).ToString().ToDateTime());
								}
								if (stringFecha == "01/01/1900")
								{
									strValor = "";
								}
								else
								{
									strValor = stringFecha;
								}
							}
						}
					}
					else
					{
						strValor = "";
					}
				}
				else
				{
					try
					{
						DataTable dtTables = ArchivoDat.Ds.Tables["TipoEquipamiento"];
						if (dtTables != null)
						{
							if (dtTables.Rows.Contains((int)_datarow["IdObjTipoEquipamiento"]))
							{
								DataRow item = dtTables.Rows.Find((int)_datarow["IdObjTipoEquipamiento"]);
								strValor = item["Descripcion"].ToString();

							}
						}
					}
					catch (Exception)
					{
						strValor = "";
					}

				}
			}
			return strValor;
		}
		catch (Exception)
		{
			Datos.Consola.WriteLine("Error al obtener el valor de la columna " + pPropiedad + " en listado de revision de equipos");
			return null;
		}
	}

	/// <summary>
	/// Writes a column of the row registered in DataService.oDicEquipos for this id, registering
	/// the current row first if the id is absent; null is stored as DBNull. Nothing happens without
	/// a row, and any exception, such as an unknown column or a value the column's type rejects, is
	/// caught and ignored.
	/// </summary>
	public void SetValor(string pPropiedad, object pValor)
	{
		try
		{
			string strNombreColumna = pPropiedad;
			if (_datarow != null)
			{
				if (Data.DataService.oDicEquipos.ContainsKey(_idObjeto))
				{
					// Replaces this instance's row with the registered one, so later GetValor
					// calls on this instance read that row too.
					_datarow = Data.DataService.oDicEquipos[_idObjeto];
				}
				else
				{
                    Data.DataService.oDicEquipos.Add(this.IdObjeto, _datarow);
				}

				if (_datarow!=null)
				{
					if (pValor != null)
					{
						_datarow[strNombreColumna] = pValor;
					}
					else
					{
						_datarow[strNombreColumna] = DBNull.Value;
					}
				}else
				{
					Datos.Consola.WriteLine("No habia fila");
				}
			}
		}
		catch (Exception)
		{
		}
	}



	public void SetDataRow(DataRow pDataRow)
	{
		_datarow = pDataRow;
	}
	public DataRow GetDataRow()
	{
		return _datarow;
	}

	/// <summary>
	/// The name of the attribute configured with that id (ConfTipoEq, read where the business
	/// layer reads it) when the equipment's row has that column; else null.
	/// </summary>
	public string GetAttrNameByIdAtributo(int pIdAtributo)
	{
		DataSet ds = DataService.DataSource;
		// Falls back to DataService.DataSourceRevision when DataService.DataSource is null or has
		// no ConfTipoEq table; if neither has one, the result is null.
		if (ds == null || !ds.Tables.Contains("ConfTipoEq"))
			ds = DataService.DataSourceRevision;
		DataRow[] oFilas = ds?.Tables["ConfTipoEq"]?.Select("IdObjeto=" + pIdAtributo);
		string strNombre = oFilas != null && oFilas.Length > 0 ? oFilas[0]["NombreAtributo"].ToString() : null;
		return strNombre != null && _datarow != null && _datarow.Table.Columns.Contains(strNombre) ? strNombre : null;
	}

	public int IdObjeto
	{
		get
		{
			return this._idObjeto;
		}
		set
		{
			this._idObjeto = value;
		}
	}

	public TipoEquipamiento TipoEquipamiento
	{
		get
		{
			return this._TipoEquipamiento;
		}
		set
		{
			this._TipoEquipamiento = value;
		}
	}

	public Entidades.Centro Centro
	{
		get
		{
			return this._Centro;
		}
		set
		{
			this._Centro = value;
		}
	}
	/// <summary>
	/// Trims, drops underscores and lowercases, so "Fecha_Alta" maps to "FechaAlta"; returned
	/// spellings such as "Nroorden" and "Visiblidad" are kept as written, and unmatched names give
	/// "".
	/// </summary>
	string IGetMappedProp.GetMappedProp(string pFieldName)
	{
		string strFinded = "";
		string strSimple = pFieldName.Trim().Replace("_","").ToLower();
		switch (strSimple)
		{
			case "idobjeto":
				strFinded = "IdObjeto";
				break;
			case "idobjtipoequipamiento":
				strFinded = "IdObjTipoEquipamiento";
				break;
			case "idobjcentro":
				strFinded="IdObjCentro";
				break;
			case "nroorden":
				strFinded="Nroorden";
				break;
			case "fechaalta":
				strFinded="FechaAlta";
				break;
			case "fechabaja":
				strFinded = "FechaBaja";
				break;
			case "activo":
				strFinded = "Activo";
				break;
			case "ubicacion":
				strFinded = "Ubicacion";
				break;
			case "peso":
				strFinded = "Peso";
				break;
			case "fecharetimbrado":
				strFinded = "FechaRetimbrado";
				break;
			case "marca":
				strFinded = "Marca";
				break;
			case "agenteextintor":
				strFinded = "AgenteExtintor";
				break;
			case "color":
				strFinded = "Color";
				break;
			case "fechafabricacion":
				strFinded = "FechaFabricacion";
				break;
			case "fechacaducidad":
				strFinded = "FechaCaducidad";
				break;
			case "acceso":
				strFinded = "Acceso";
				break;
			case "visiblidad":
				strFinded="Visiblidad";
				break;
			case "diametro":
				strFinded = "Diametro";
				break;
			case "longitud":
				strFinded = "Longitud";
				break;
			case "placa":
				strFinded = "Placa";
				break;
			case "zona":
				strFinded = "Zona";
				break;
			case "localizacion":
				strFinded = "Localizacion";
				break;
			case "nrosoporte":
				strFinded = "Nrosoporte";
				break;
			case "fechaultret":
				strFinded = "Fechaultret";
				break;
		}
		return strFinded;
	}

	/// <summary>
	/// Keys are matched exactly on the trimmed name and their case varies: "fechaAlta" gets "Fecha
	/// de Alta" but "FechaAlta" or "fechaalta" come back unchanged, as does any unmatched name.
	/// </summary>
	string IDisplayName.DisplayName(string strPropiedad)
	{
		string strInterfazPropiedad = strPropiedad;
		switch (strPropiedad.Trim())
		{
			case "nroorden":
				strInterfazPropiedad = "Nro. de Orden";
				break;
			case "fechaAlta":
				strInterfazPropiedad = "Fecha de Alta";
				break;
			case "fechaBaja":
				strInterfazPropiedad = "Fecha de Baja";
				break;
			case "ubicacion":
				strInterfazPropiedad = "Ubicación";
				break;
			case "fecharetimbrado":
				strInterfazPropiedad = "Fecha de Retimbrado";
				break;
			case "agenteextintor":
				strInterfazPropiedad = "Agente Extintor";
				break;
			case "fechafabricacion":
				strInterfazPropiedad = "Fecha de Fabricación";
				break;
			case "fechacaducidad":
				strInterfazPropiedad = "Fecha de Caducidad";
				break;
			case "diametro":
				strInterfazPropiedad = "Diámetro";
				break;
			case "localizacion":
				strInterfazPropiedad = "Localización";
				break;
			default:
				strInterfazPropiedad = strPropiedad;
				break;
		}
		return strInterfazPropiedad;
	}
}
