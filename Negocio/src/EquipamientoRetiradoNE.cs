/*
 * Reads the EquipamientoRetirado table of the revision DataSet held in DataService and turns its
 * rows into entity objects, single rows or display strings. GetByID records every row it finds in
 * the shared DataService.oDicEquipos dictionary. GetByIDDataRow and GetValor return data only for
 * ids already recorded there, so GetByID must run for an id before either of them. The list
 * methods filter with DataTable.Select and wrap each matching row in a new entity, and
 * OrdenarLista re-sorts entities by a column of their rows. Caught exceptions are rethrown.
 */
using BaseNegocio;
using Data;
using Entidades;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;

namespace Negocio
{
    public class EquipamientoRetiradoNE : BaseNE<EquipamientoRetirado>
    {
        public EquipamientoRetiradoNE()
            : base()
        {
            this.Iniciar();
        }

        /// <summary>
        /// Sort direction for OrdenarLista, whose pTipoOrden takes it as an Int32; only 0 sorts
        /// ascending, and any other number sorts descending.
        /// </summary>
        private enum eOrden
        {
            Ascendente = 0, Descendente = 1,
        }

        /// <summary>
        /// Returns a copy of the table from the base GetDataTable that holds only the rows with
        /// sysRetirado_Revision=1, keyed on IdObjeto; throws when that table is null.
        /// </summary>
        public DataTable GetDataTableRetiradosRevision()
        {
            try
            {
                //// Descargar la tabla EquipamientoRetirado de DataSet solo filtrando los equipamientos 
                //// que estan retirados en esta revisión "sysRetirado_Revision=1"
                DataTable oDataTableEquiposRetirados = GetDataTable();

                if (oDataTableEquiposRetirados != null)
                {
                    // The filter is set on the source table's shared DefaultView and stays there
                    // after this call, so anything else reading that view sees only the filtered
                    // rows.
                    oDataTableEquiposRetirados.DefaultView.RowFilter = "sysRetirado_Revision=1";
                    DataTable tmpDt = oDataTableEquiposRetirados.DefaultView.ToTable();
                    // The copy gets IdObjeto as its primary key so callers can look rows up with
                    // Rows.Find.
                    tmpDt.PrimaryKey = new DataColumn[] { tmpDt.Columns["IdObjeto"] };
                    return tmpDt;

                }
                else
                {
                    throw new Exception("No se encuentra la tabla de equipamientos retirados");
                }

            }
            catch (Exception ex)
            {
                throw ex;
            }

        }

        /// <summary>
        /// Converts strId with Convert.ToInt32, so non-numeric text throws FormatException, and
        /// finds the row through the table's primary key. Returns null when there is no revision
        /// data source or no such row; otherwise returns a new EquipamientoRetirado bound to that
        /// row.
        /// </summary>
        public EquipamientoRetirado GetByID(String strId, bool completo = true)
        {
            try
            {
                EquipamientoRetirado oEquipo = null;

                if (DataService.DataSourceRevision != null)
                {

                    DataTable oDataTable = DataService.DataSourceRevision.Tables["EquipamientoRetirado"];
                    DataRow oDataRow;

                    oDataRow = oDataTable.Rows.Find(Convert.ToInt32(strId));
                    if (oDataRow != null)
                    {
                        oEquipo = new EquipamientoRetirado(false);
                        oEquipo.IdObjeto = (Int32)oDataRow["IdObjeto"];
                        oEquipo.SetDataRow(oDataRow);
                        // Registers the row in the shared dictionary only the first time an id is
                        // seen, which is what later lets GetByIDDataRow and GetValor answer for
                        // this id; a repeated call keeps the row stored first.
                        if (!DataService.oDicEquipos.ContainsKey(Convert.ToInt32(strId)))
                        {
                            DataService.oDicEquipos.Add(Convert.ToInt32(strId), oDataRow);
                        }
                    }
                }
                return oEquipo;

            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Returns the row for Id only if GetByID has already registered that id in oDicEquipos,
        /// and null otherwise, even when the table holds the row. The row itself is fetched again
        /// from the table with Rows.Find rather than taken from the dictionary.
        /// </summary>
        public DataRow GetByIDDataRow(int Id)
        {
            try
            {
                DataRow oDataRow = null;
                DataTable oDataTable = DataService.DataSourceRevision.Tables["EquipamientoRetirado"];

                if (DataService.oDicEquipos.ContainsKey(Id))
                {
                    oDataRow = oDataTable.Rows.Find(Id);
                }
                return oDataRow;
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Lists the equipment of one centre and one equipment type as Equipamiento objects, not
        /// EquipamientoRetirado, each bound to its matching row; the list is empty when there is no
        /// revision data source or no match.
        /// </summary>
        public List<Equipamiento> GetAll(Entidades.Centro pCentro, TipoEquipamiento pTipoEquipamiento )
        {
            try
            {
                List<Equipamiento> ListaEquipos = new List<Equipamiento>();
                if (DataService.DataSourceRevision != null)
                {
                    DataTable oDataTable = DataService.DataSourceRevision.Tables["EquipamientoRetirado"];
                    // For a centre with IdObjeto 3 and a type with IdObjeto 7 the filter is
                    // IdObjCentro=3 And IdObjTipoEquipamiento=7; the empty sort string keeps table
                    // order.
                    DataRow[] oDataRows = oDataTable.Select("IdObjCentro=" + pCentro.IdObjeto.ToString()
                                                         +" And IdObjTipoEquipamiento=" + pTipoEquipamiento.IdObjeto.ToString() ,"");

                    foreach (DataRow row in oDataRows)
                    {
                        Equipamiento oEquipo = null;
                        oEquipo = new Equipamiento(false);
                        oEquipo.IdObjeto = (Int32)row["IdObjeto"];
                        oEquipo.SetDataRow(row);
                        ListaEquipos.Add(oEquipo);
                    }
                }
                return ListaEquipos;
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Passes filtro and orden straight to DataTable.Select, so both use DataColumn expression
        /// syntax; when both are empty, all rows come back in table order.
        /// </summary>
        public override List<EquipamientoRetirado> GetAll(string filtro = "", string orden = "", int intTop = 0)
        {
            try
            {
                List<EquipamientoRetirado> ListaEquipos = new List<EquipamientoRetirado>();
                if (DataService.DataSourceRevision != null)
                {
                    DataTable oDataTable = DataService.DataSourceRevision.Tables["EquipamientoRetirado"];
                    DataRow[] oDataRows = oDataTable.Select(filtro, orden);
                    foreach (DataRow row in oDataRows)
                    {
                        EquipamientoRetirado oEquipo = null;
                        oEquipo = new EquipamientoRetirado(false);
                        oEquipo.IdObjeto = (Int32)row["IdObjeto"];
                        oEquipo.SetDataRow(row);
                        ListaEquipos.Add(oEquipo);
                    }
                }
                return ListaEquipos;
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Returns a column value as text for an id that GetByID has registered. The result is null
        /// when there is no revision data source or the id is not registered, an empty string for
        /// DBNull, and otherwise the value's ToString. When pTipoDato equals
        /// TipoValor.TipoDato.Logico, 0 becomes NO and 1 becomes SI: a stored 1 with pTipoDato 4
        /// gives SI, while 2 passes through unchanged.
        /// </summary>
        public object GetValor(String strId, String pPropiedad, Int32 pTipoDato = 0)
        {
            try
            {
                String strValor = null;
                if (DataService.DataSourceRevision != null)
                {

                    DataTable oDataTable = DataService.DataSourceRevision.Tables["EquipamientoRetirado"];
                    DataRow oDataRow;

                    if (DataService.oDicEquipos.ContainsKey(Convert.ToInt32(strId)))
                    {
                        // The value is read from the row that GetByID stored in the dictionary,
                        // not looked up again in the table.
                        oDataRow = DataService.oDicEquipos[Convert.ToInt32(strId)];
                        if (oDataRow != null)
                        {
                            if (oDataRow[pPropiedad] != System.DBNull.Value)
                            {
                                strValor = oDataRow[pPropiedad].ToString();
                                if (pTipoDato == (Int32)TipoValor.TipoDato.Logico)
                                {
                                    if (strValor == "0")
                                    {
                                        strValor = "NO";
                                    }
                                    else if (strValor == "1")
                                    {
                                        strValor = "SI";
                                    }

                                }
                            }
                            else
                            {
                                strValor = "";
                            }

                        }
                    }
                }
                return strValor;
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Adapts a value by its runtime type name, compared in lower case. A Decimal such as
        /// 12.50m becomes the Double 12.5, and a DateTime becomes a short date string through the
        /// ToDateTime and ToShortDateString2 extensions; other types are returned as they are.
        /// </summary>
        private Object CompatibilizarValor(object pValor)
        {
            try
            {
                Object oValor;
                switch (pValor.GetType().Name.ToLower())
                {
                    case "decimal":
                        oValor = Convert.ToDouble(pValor);
                        break;
                    case "float":
                        oValor = (Double)pValor;
                        break;
                    case "byte":
                        oValor = pValor;
                        break;
                    case "datetime":
                        if (pValor != null)
                        {
                            // The DateTime is turned into text and parsed back with ToDateTime
                            // before formatting, so the result is a string, not a DateTime.
                            String strFecha = Convert.ToString(pValor);
                            oValor = strFecha.ToDateTime().ToShortDateString2();
                        }
                        else
                        {
                            oValor = null;
                        }
                        break;
                    default:
                        oValor = pValor;
                        break;
                }
                return oValor;
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Sorts by the column pPropiedadOrden of each item's DataRow (Nroorden and ascending by
        /// default) and returns a new list of new Equipamiento objects bound to the same rows; the
        /// list passed by ref is left unchanged.
        /// </summary>
        public List<Equipamiento> OrdenarLista(ref List<Equipamiento> pListaEquipos, String pPropiedadOrden = "Nroorden", 
                                                    Int32 pTipoOrden = (Int32)eOrden.Ascendente)
        {
            try
            {
                List<DataRow> ls=new List<DataRow>();
                foreach (Equipamiento oEquipoTemp in pListaEquipos)
                {
                    ls.Add(oEquipoTemp.GetDataRow());
                }
                var ArrEquiposTemp = ls.ToArray();


                IOrderedEnumerable<DataRow> query = null;
                if (pTipoOrden == (Int32)eOrden.Ascendente)
                {
                    // OrderBy and OrderByDescending are stable, so items with equal keys keep
                    // their input order; keys are compared as objects, so the column values must
                    // be comparable with each other.
                    query = ArrEquiposTemp.OrderBy((row) => row[pPropiedadOrden]);
                }
                else
                {
                    query = ArrEquiposTemp.OrderByDescending((row) => row[pPropiedadOrden]);
                }
                List<Equipamiento> ListaEquipos = new List<Equipamiento>();
                Equipamiento oEquipo = null;
                foreach (DataRow row in query)
                {
                    oEquipo = new Equipamiento(false);
                    oEquipo.IdObjeto = (Int32)row["IdObjeto"];
                    oEquipo.SetDataRow(row);
                    ListaEquipos.Add(oEquipo);
                }
                return ListaEquipos;
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }
    }

    public static class TipoValor
    {
        /// <summary>
        /// Attribute data types (IdObjTipoDato); 4 is the yes/no type shown as SI/NO.
        /// </summary>
        public enum TipoDato
        {
            Logico = 4
        }
    }
}
