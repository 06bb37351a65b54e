using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using BaseNegocio;
using Data;
using Entidades;

namespace Negocio
{
    /// <summary>
    /// Results of a revision (one row per attribute and equipment), kept in the revision file.
    /// </summary>
    public class ResultadoRevisionNE : BaseNE<ResultadoRevision>
    {
        public ResultadoRevisionNE()
        {
            Iniciar();
        }

        /// <summary>
        /// Results read with their row attached, so GetValor reads the live columns.
        /// </summary>
        public List<ResultadoRevision> GetAll2(string pFiltro = "", string pOrden = "")
        {
            List<DataRow> lstFilas = GetAllRows(pFiltro, pOrden, 0);
            List<ResultadoRevision> lstResultados = new List<ResultadoRevision>();
            foreach (DataRow oFila in lstFilas)
            {
                ResultadoRevision oResultado = BuildObjectsList(new List<DataRow> { oFila }).FirstOrDefault();
                if (oResultado != null)
                {
                    oResultado.SetDataRow(oFila);
                    lstResultados.Add(oResultado);
                }
            }
            return lstResultados;
        }

        /// <summary>
        /// The default value the revision plan sets for this result (PredefinidoResultadoRevision),
        /// with its conformity in pConforme; "" when the plan sets none.
        /// </summary>
        public string GetValorPorDefectoResultadoRevision(int pIdResultadoRevision, ref byte pConforme)
        {
            DataSet ds = DataService.DataSourceRevision;
            if (ds == null || !ds.Tables.Contains("PredefinidoResultadoRevision"))
                return "";
            DataRow oFila = ds.Tables["PredefinidoResultadoRevision"].AsEnumerable()
                .Where(r => r.RowState != DataRowState.Deleted && r["IdObjResultadoRevision"] != DBNull.Value)
                .FirstOrDefault(r => Convert.ToInt32(r["IdObjResultadoRevision"]) == pIdResultadoRevision);
            if (oFila == null || oFila["Valor"] == DBNull.Value)
                return "";
            if (oFila["Conforme"] != DBNull.Value)
                pConforme = Convert.ToByte(oFila["Conforme"]);
            return oFila["Valor"].ToString();
        }
    }
}
