using BaseNegocio;
using Entidades;
using System.Data;
using System.Collections.Generic;
using static Negocio.Global;


namespace Negocio
{
    /// <summary>
    /// Typed wrapper for stock assigned to the mobile; the table is loaded in the constructor but
    /// not otherwise used here.
    /// </summary>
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

        /// <summary>
        /// Returns every record, with no filter, order or limit.
        /// </summary>
        public List<StockMovilAsignado> GetAll()
        {
            List<StockMovilAsignado> objArray = GetAll("", "", 0);


            return objArray;
        }

    }
}
