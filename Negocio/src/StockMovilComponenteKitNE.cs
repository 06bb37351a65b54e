/*
 * Reads StockMovilComponenteKit records. The DataTable is fetched once in the constructor, and
 * GetStock looks rows up by key in that cached reference.
 */
using System;
using System.Linq;

using System.Data;
using Entidades;


namespace Negocio
{
    public class StockMovilComponenteKitNE : BaseNegocio.BaseNE<StockMovilComponenteKit>
    {
        DataTable dtStockMovilComponenteKit;
        public StockMovilComponenteKitNE()
            : base()
        {
            this.Iniciar();
            dtStockMovilComponenteKit = this.GetDataTable();
        }


        public StockMovilComponenteKit GetById(string strID)
        {
            StockMovilComponenteKit oStock = base.GetByID(strID);

            return oStock;
        }
        /// <summary>
        /// Obtener Stocks de Movil 
        /// </summary>
        /// <returns></returns>
        public DataRow GetStock(int ID)
        {
            try
            {
                DataRow drStock = null;
                // Key lookup requires a primary key on the table. An unknown ID yields null rather
                // than an exception, and any other error is rethrown.
                if (dtStockMovilComponenteKit.Rows.Contains(ID))
                {
                    drStock = dtStockMovilComponenteKit.Rows.Find(ID);
                }
                return drStock;
            }
            catch (Exception exc)
            {
                throw exc;
            }
        }

    }
}
