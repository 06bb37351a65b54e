/*
 * Holds one revision result, with the ids of a revision, an attribute and an equipment, in two
 * separate forms: typed properties filled by the constructor or setters, and a DataRow set by
 * SetDataRow and accessed by column name through GetValor and SetValor. The two forms are not
 * synchronized, so a value set through a property does not reach the row, nor the reverse.
 * GetMappedProp and DisplayName translate column names into property names and labels, and a
 * static method shows an Android dialog with an attribute's previous value.
 */
using System;
using System.Data;
using Datos;
namespace Entidades;

public class ResultadoRevision : Base<ResultadoRevision>, IGetMappedProp, IDisplayName
{
    private DataRow _datarow;
    public int _intentosLectura;
    private int _IdObjeto;
	private int _idObjRevision;
	private Revision _Revision;
	private int _idObjAtributoRevision;
	private AtributoRevision _AtributoRevision;
	private int _idObjEquipamiento;
	private Equipamiento _Equipamiento;
	private byte _aprobado;
	private string _observacion;
	private string _valorrevision;
	private string _valorrevisionanterior;
	private string _tipoaveria;
	private string _solucion;
	private int _idobjtecnico;

	public ResultadoRevision() 
	{ 
    }

	/// <summary>
	/// With no row it returns null; otherwise it reads under a lock on the row's table, returns
	/// null for DBNull, and lets an unknown column name throw.
	/// </summary>
	public object GetValor(string pPropiedad)
	{
		string stringcolumna = pPropiedad;
		object valor = null;
		if (_datarow != null)
		{
			lock (_datarow.Table)
			{
				if (_datarow[stringcolumna] != DBNull.Value)
				{
					// ValorRevision is read by position: the DBNull test uses the named column but
					// the value comes from column 7, so the table must keep ValorRevision at that
					// index.
					if (stringcolumna == "ValorRevision")
					{
						valor = _datarow[7];
					}
					else
					{
						valor = _datarow[stringcolumna];
					}
				}
				else
				{
					valor = null;
				}
			}
		}
		return valor;
	}

	/// <summary>
	/// null is stored as DBNull; without a row the value is dropped and "No hay datos" logged, and
	/// an unknown column or a rejected type throws to the caller.
	/// </summary>
	public void SetValor(string pPropiedad, object pValor)
	{
		string stringcolumna = pPropiedad;
		if (_datarow != null)
		{
			if (pValor != null)
			{
				_datarow[stringcolumna] = pValor;
			}
			else
			{
				_datarow[stringcolumna] = DBNull.Value;
			}
		}else{
			Datos.Consola.WriteLine("No hay datos");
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

	public int IdObjeto
	{
		get
		{
			return this._IdObjeto;
		}
		set
		{
			this._IdObjeto = value;
		}
	}

	public int IdObjRevision
	{
		get
		{
			return this._idObjRevision;
		}
		set
		{
			this._idObjRevision = value;
		}
	}

	public Revision Revision
	{
		get
		{
			return this._Revision;
		}
		set
		{
			this._Revision = value;
		}
	}

	public int IdObjAtributoRevision
	{
		get
		{
			return this._idObjAtributoRevision;
		}
		set
		{
			this._idObjAtributoRevision = value;
		}
	}

	public AtributoRevision AtributoRevision
	{
		get
		{
			return this._AtributoRevision;
		}
		set
		{
			this._AtributoRevision = value;
		}
	}

	public int IdObjEquipamiento
	{
		get
		{
			return this._idObjEquipamiento;
		}
		set
		{
			this._idObjEquipamiento = value;
		}
	}

	public Equipamiento Equipamiento
	{
		get
		{
			return this._Equipamiento;
		}
		set
		{
			this._Equipamiento = value;
		}
	}

	public byte Aprobado
	{
		get
		{
			return this._aprobado;
		}
		set
		{
			this._aprobado = value;
		}
	}

	public string Observacion
	{
		get
		{
			return this._observacion;
		}
		set
		{
			this._observacion = value;
		}
	}

	/// <summary>
	/// Shows the attribute's value now (pValor) and the value the equipment had for it in the
	/// previous revision (valorrevisionanterior of its result in pBaseDatos), titled pTitulo.
	/// </summary>
	public static void ShowDialogHistoricoAtributoRevisionResultado(string pTitulo, ValorPredefinidoAtrib pValor, int pIdInstituto, Android.App.Activity pActividad, DataSet pBaseDatos, bool pEditable, Equipamiento pEquipo, AtributoRevision pAtributo, ValorPredefinidoAtrib pValorResultado)
	{
		string strAnterior = "";
		// A missing dataset or table, or one without the valorrevisionanterior column, leaves the
		// previous value empty.
		DataTable dt = pBaseDatos?.Tables["ResultadoRevision"];
		if (dt != null && dt.Columns.Contains("valorrevisionanterior"))
		{
			// pEquipo and pAtributo must be non-null; when several rows match, the last non-empty
			// previous value in Select's order wins, so "3" then "5" gives "5".
			foreach (DataRow oFila in dt.Select("IdObjEquipamiento=" + pEquipo.IdObjeto + " AND IdObjAtributoRevision=" + pAtributo.IdObjeto))
			{
				if (oFila["valorrevisionanterior"] != DBNull.Value && oFila["valorrevisionanterior"].ToString() != "")
					strAnterior = oFila["valorrevisionanterior"].ToString();
			}
		}
		// The message has three lines: the attribute's description, the current value (blank when
		// pValor is null) and the previous value.
		new Android.App.AlertDialog.Builder(pActividad).SetTitle(pTitulo).SetMessage(pAtributo.Descripcion + "\n" + pValor?.Valor + "\n" + strAnterior).Show();
	}

	public string ValorRevision
	{
		get
		{
			return this._valorrevision;
		}
		set
		{
			this._valorrevision = value;
		}
	}

	public string ValorRevisionAnterior
	{
		get
		{
			return this._valorrevisionanterior;
		}
		set
		{
			this._valorrevisionanterior = value;
		}
	}

	public string TipoAveria
	{
		get
		{
			return this._tipoaveria;
		}
		set
		{
			this._tipoaveria = value;
		}
	}

	public string Solucion
	{
		get
		{
			return this._solucion;
		}
		set
		{
			this._solucion = value;
		}
	}

	public int IdObjTecnico
	{
		get
		{
			return this._idobjtecnico;
		}
		set
		{
			this._idobjtecnico = value;
		}
	}
	/// <summary>
	/// Trims, drops underscores and lowercases, so "Valor_Revision_Anterior" maps to
	/// "ValorRevisionAnterior"; unmatched names give "".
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
			case "idobjrevision":
				strFinded = "IdObjRevision";
				break;
			case "idobjatributorevision":
				strFinded = "IdObjAtributoRevision";
				break;
			case "idobjequipamiento":
				strFinded = "IdObjEquipamiento";
				break;
			case "aprobado":
				strFinded = "Aprobado";
				break;
			case "observacion":
				strFinded = "Observacion";
				break;
			case "valorrevision":
				strFinded = "ValorRevision";
				break;
			case "valorrevisionanterior":
				strFinded = "ValorRevisionAnterior";
				break;
			case "tipoaveria":
				strFinded = "TipoAveria";
				break;
			case "solucion":
				strFinded = "Solucion";
				break;
			case "idobjtecnico":
				strFinded = "IdObjTecnico";
				break;
		}
		return strFinded;
	}

	/// <summary>
	/// Exact, case-sensitive match on the trimmed name: "idobjtecnico" gives "Técnico" and
	/// "tipoaveria" gives "Tipo de Avería", while "IdObjTecnico" or any unmatched name comes back
	/// as passed.
	/// </summary>
	string IDisplayName.DisplayName(string strPropiedad)
	{
		string strInterfazPropiedad = strPropiedad;
		switch (strPropiedad.Trim())
		{
			case "observacion":
				strInterfazPropiedad = "Observación";
				break;
			case "valorrevision":
				strInterfazPropiedad = "Valor de Revisión";
				break;
			case "tipoaveria":
				strInterfazPropiedad = "Tipo de Avería";
				break;
			case "solucion":
				strInterfazPropiedad = "Solución";
				break;
			case "idobjtecnico":
				strInterfazPropiedad = "Técnico";
				break;
			default:
				strInterfazPropiedad = strPropiedad;
				break;
		}
		return strInterfazPropiedad;
	}
	/// <summary>
	/// Leaves the row null, so GetValor returns null until SetDataRow; the Revision,
	/// AtributoRevision and Equipamiento objects stay null and IdObjTecnico stays 0.
	/// </summary>
	public ResultadoRevision(int IdObjRevision, int IdObjAtributoRevision, int IdObjEquipamiento, int ValorEncontrado, byte Aprobado, string Observacion, string ValorRevision, string ValorRevisionAnterior, string TipoAveria, string Solucion, string TextoSolucion, int IdObjeto)
	{
		this._idObjRevision = IdObjRevision;
		this._idObjAtributoRevision = IdObjAtributoRevision;
		this._idObjEquipamiento = IdObjEquipamiento;
		this._aprobado = Aprobado;
		this._observacion = Observacion;
		this._valorrevision = ValorRevision;
		this._valorrevisionanterior = ValorRevisionAnterior;
		this._tipoaveria = TipoAveria;
		this._solucion = Solucion;
		this._IdObjeto = IdObjeto;
	}
}
