/*
 * Wraps StockMovilAsignado. Besides the base reads, it totals reserved stock still pending upload
 * by resolving a StockMovil row to its article and warehouse, then summing the matching assignment
 * rows.
 */
using BaseNegocio;
using Entidades;
using System.Data;
using System.Linq;
using System.Collections.Generic;
using static Negocio.Global;


namespace Negocio
{
    public class StockMoviAsignadoNE : BaseNE<StockMovilAsignado>
    {
        private DataTable dtStockMovilAsignado;
        public StockMoviAsignadoNE()
        {
            Iniciar();
            dtStockMovilAsignado = GetDataTable();
        }
        public StockMovilAsignado GetById(string strID)
        {
            StockMovilAsignado objClass = base.GetByID(strID);

            return objClass;
        }

        public List<StockMovilAsignado> GetAll()
        {
            List<StockMovilAsignado> objArray = GetAll("", "", 0);


            return objArray;
        }

        /// <summary>
        /// Sum of the reserved quantities (Stock) of type pTipoReserva, not yet synchronised
        /// (added or changed here), of the van stock row's article in its warehouse.
        /// </summary>
        public float ObtenerStockMovilAsignadoPorTipoReservaPendienteSincronizar(int pIdStockMovil, int pTipoReserva)
        {
            // A new StockMovilNE is built on each call, and an unknown pIdStockMovil yields 0
            // instead of an error.
            DataRow drStockMovil = new StockMovilNE().GetStock(pIdStockMovil);
            if (drStockMovil == null)
                return 0;
            // The row-state filter also drops Deleted rows, whose fields would throw if read. The
            // double sum is narrowed to float: rows of 2.5 and 1 give 3.5, and no match gives 0.
            return (float)GetDataTable().AsEnumerable()
                .Where(x => x.RowState == DataRowState.Added || x.RowState == DataRowState.Modified)
                .Where(s => s.Field<int>("IdArticulo").Equals(drStockMovil.Field<int>("IdArticulo")) && s.Field<int>("IdAlmacen").Equals(drStockMovil.Field<int>("IdAlmacen"))
                    && s.Field<int>("TipoReserva").Equals(pTipoReserva))
                .Sum(s => s.Field<double>("Stock"));
        }
    }
}
