/*
 * Wraps GastoActividadDocumento around a DataTable that the constructor takes from the base once
 * Iniciar has run. Reads go through the base lookups by id and by filter. GetAllDataRows, NewRow
 * and AddRow work directly on that held table, so rows are built from its schema and added back to
 * the same table instance.
 */
using BaseNegocio;
using Entidades;
using System;
using System.Data;
using System.Linq;
using System.Collections.Generic;
using Datos;
using static Negocio.Global;

namespace Negocio
{
    public class GastoActividadDocumentoNE : BaseNE<GastoActividadDocumento>
    {
        private DataTable dtGastoActividadDocumento;
        public GastoActividadDocumentoNE()
        {
            Iniciar();
            dtGastoActividadDocumento =  GetDataTable();
        }
        public GastoActividadDocumento GetById(string strID)
        {
            GastoActividadDocumento objClass = base.GetByID(strID);

            return objClass;
        }

        public List<GastoActividadDocumento> GetAll()
        {
            List<GastoActividadDocumento> objArray = GetAll("", "", 0);


            return objArray;
        }
        /// <summary>
        /// The rows of the cached table that match the filter.
        /// </summary>
        public List<DataRow> GetAllDataRows(String filtro)
        {
            // DataTable.Select takes a filter expression: an empty string returns every row, and a
            // malformed expression throws.
            List<DataRow> objArray = dtGastoActividadDocumento.Select(filtro).AsEnumerable().ToList();
            return objArray;
        }

        public DataRow NewRow()
        {
            DataRow dr = dtGastoActividadDocumento.NewRow();
            return dr;
        }

        public void AddRow(DataRow dr)
        {
            dtGastoActividadDocumento.Rows.Add(dr);
        }

    }
}
