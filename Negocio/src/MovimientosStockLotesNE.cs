/*
 * Wraps MovimientosStockLotes: the constructor initialises the base and keeps its DataTable.
 * GetById and GetAll pass through to the base reads, GetAll with no filter, no order and no limit.
 */
using BaseNegocio;
using Entidades;
using System.Data;
using System.Collections.Generic;
using Datos;
using static Negocio.Global;

namespace Negocio
{
    public class MovimientosStockLotesNE : BaseNE<MovimientosStockLotes>
    {
        private DataTable dtMovimientosStockLotes;
        public MovimientosStockLotesNE()
        {
            Iniciar();
            dtMovimientosStockLotes =  GetDataTable();
        }
        public MovimientosStockLotes GetById(string strID)
        {
            MovimientosStockLotes objClass = base.GetByID(strID);

            return objClass;
        }

        public List<MovimientosStockLotes> GetAll()
        {
            List<MovimientosStockLotes> objArray = GetAll("", "", 0);


            return objArray;
        }

    }
}
