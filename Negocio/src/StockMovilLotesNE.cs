/*
 * Keeps lot-level stock for StockMovil articles. Lookups resolve an article code to its StockMovil
 * row, then to the StockMovilLotes row of a lot. The update methods add signed quantities to a
 * lot's stock and to the quantity a document holds of that lot in LoteNsDocumentoMaterial.
 * MovimientosStockNE calls GetIdLote, ActualizarStockLotes and ActualizarStockLoteDocumento for
 * each lot of a movement.
 */
using BaseNegocio;
using Entidades;
using System.Data;
using System.Linq;
using System.Collections.Generic;
using System;
using static Negocio.Global;

namespace Negocio
{
    public class StockMovilLotesNE : BaseNE<StockMovilLotes>
    {
        private DataTable dtStockMovilLotes;
        private int idAlmacen;
        public StockMovilLotesNE()
        {
            Iniciar();
            dtStockMovilLotes = GetDataTable();
            // Fixed for the life of the instance. ObtenerSumatorioLoteNsDocumentoMaterial,
            // ActualizarStockLotes and ActualizarStockLoteDocumento filter by it; GetIdLote does
            // not.
            idAlmacen = TecnicoNE.GetIdAlmacen();
        }


        public StockMovilLotes GetById(string strID)
        {
            StockMovilLotes objClass = base.GetByID(strID);

            return objClass;
        }

        public List<StockMovilLotes> GetAll()
        {
            List<StockMovilLotes> objArray = GetAll("", "", 0);


            return objArray;
        }

        /// <summary>
        /// The (first) lot of a van stock row, with its quantity; null when the row has no lot.
        /// </summary>
        public StockMovilLotes GetStockMovilLotesPorIdStockMovil(int pIdStockMovil)
        {
            // Cantidad is read as double and narrowed to float, and only IdObjeto and
            // CantidadStockLote are filled on the returned object.
            DataRow drLote = GetDataTable().AsEnumerable().Where(s => s.Field<int>("IdStockMovil").Equals(pIdStockMovil)).FirstOrDefault();
            if (drLote == null)
                return null;
            return new StockMovilLotes { IdObjeto = drLote.Field<int>("IdObjeto"), CantidadStockLote = (float)drLote.Field<double>("Cantidad") };
        }

        /// <summary>
        /// Sum of the lot quantities that documents of type pTipoDocumento (0: any type) hold of
        /// the van stock row's article in this warehouse (LoteNsDocumentoMaterial).
        /// </summary>
        public float ObtenerSumatorioLoteNsDocumentoMaterial(int pIdStockMovil, int pTipoDocumento)
        {
            DataRow drStockMovil = new StockMovilNE().GetStock(pIdStockMovil);
            if (drStockMovil == null)
                return 0;
            string strCodigoArticulo = drStockMovil.Field<string>("CodigoArticulo");
            // Deleted and Detached rows are skipped because their fields can't be read. Signed
            // quantities net out: with pTipoDocumento 0, rows of 4 and -1 give 3.
            return (float)new LoteNsDocumentoMaterialNE().GetDataTable().AsEnumerable()
                .Where(x => x.RowState != DataRowState.Deleted && x.RowState != DataRowState.Detached)
                .Where(s => s.Field<string>("CodigoArticulo") == strCodigoArticulo && s.Field<int>("IdAlmacen").Equals(idAlmacen)
                    && (pTipoDocumento == 0 || s.Field<int>("TipoDocumento").Equals(pTipoDocumento)))
                .Sum(s => s.Field<double>("Cantidad"));
        }

        /// <summary>
        /// Returns 0 when the article has no StockMovil row or the lot isn't among that row's lots;
        /// MovimientosStockNE skips a lot whose id is 0.
        /// </summary>
        public int GetIdLote(string pCodigoArticulo, string pCodigoLote)
        {
            try
            {
                StockMovilNE oStockMovilNE = new StockMovilNE();
                int returnValue = 0;
                DataTable dtStockMovilLotes = GetDataTable();
                DataTable dtStockMovil = oStockMovilNE.GetDataTable();
                DataRow drStockMovilLote = null;
                // Matches on article code only, taking the first row in any warehouse, unlike
                // ActualizarStockLotes, which also requires this warehouse.
                DataRow drStockMovil = (from s in dtStockMovil.AsEnumerable().Where(s => s.Field<string>("CodigoArticulo").Equals(pCodigoArticulo)) select s).FirstOrDefault();

                if (drStockMovil != null)
                {
                    int idStockMovil = drStockMovil.Field<int>("IdObjeto");
                    drStockMovilLote = (from s in dtStockMovilLotes.AsEnumerable().Where(s => s.Field<int>("IdStockMovil").Equals(idStockMovil) && s.Field<string>("CodigoLote").Equals(pCodigoLote)) select s).FirstOrDefault();




                    if (drStockMovilLote != null)
                    {
                        returnValue = drStockMovilLote.Field<int>("IdLote");
                    }
                }



                return returnValue;
            }
            catch (Exception ex)
            {

                throw ex;
            }
        }

        /// <summary>
        /// Adds a signed pCantidadAgregar to the lot's Cantidad, so 10 plus -4 leaves 6. It returns
        /// false with no change when the article has no StockMovil row in this warehouse or the lot
        /// row is missing, and it never creates a lot row.
        /// </summary>
        public bool ActualizarStockLotes(string pCodigoArticulo, string pCodigoLote, double pCantidadAgregar)
        {
            try
            {
                StockMovilNE oStockMovilNE = new StockMovilNE();
                DataTable dtStockMovilLotes = GetDataTable();
                DataTable dtStockMovil = oStockMovilNE.GetDataTable();
                DataRow drStockMovilLote = null;
                DataRow drStockMovil = (from s in dtStockMovil.AsEnumerable().Where(s => s.Field<string>("CodigoArticulo").Equals(pCodigoArticulo) && s.Field<int>("IdAlmacen").Equals(idAlmacen)) select s).FirstOrDefault();

                if (drStockMovil != null)
                {
                    int idStockMovil = drStockMovil.Field<int>("IdObjeto");
                    drStockMovilLote = (from s in dtStockMovilLotes.AsEnumerable().Where(s => s.Field<int>("IdStockMovil").Equals(idStockMovil) && s.Field<string>("CodigoLote").Equals(pCodigoLote)) select s).FirstOrDefault();




                    if (drStockMovilLote != null)
                    {
                        double stock = drStockMovilLote.Field<double>("Cantidad");
                        stock += pCantidadAgregar;
                        // SetField on an unchanged row marks it Modified, so the new quantity
                        // shows in the row state.
                        drStockMovilLote.SetField("Cantidad", stock);
                        return true;
                    }
                    else
                    {
                        return false;
                    }
                }
                else
                {
                    return false;
                }
            }
            catch (Exception ex)
            {

                throw ex;
            }

            

        }
        /// <summary>
        /// Adjusts what a document, identified by IdDocumento and TipoDocumento, holds of one lot
        /// of an article in this warehouse. It creates the row when absent, removes it when the
        /// quantity reaches exactly zero, and returns true unless an exception occurs.
        /// </summary>
        public bool ActualizarStockLoteDocumento(string pCodigoArticulo, string pCodigoLote, double pCantidadAgregar,int IdDocumento, int TipoDocumento)
        {
            try
            {
                LoteNsDocumentoMaterialNE oLoteDocumentoNE = new LoteNsDocumentoMaterialNE();
                DataTable dtLoteNsDocumentoMaterial = oLoteDocumentoNE.GetDataTable();


                // Deleted and Detached rows are skipped first because reading their fields throws.
                DataRow drLoteDocumento = (from s in dtLoteNsDocumentoMaterial.AsEnumerable().Where(x => x.RowState != DataRowState.Deleted & x.RowState != DataRowState.Detached).Where(s => {
                    if (s.Field<int>("IdDocumento").Equals(IdDocumento))
                    {
                        if (s.Field<int>("TipoDocumento").Equals(TipoDocumento) && s.Field<string>("CodigoLote").Equals(pCodigoLote) && s.Field<string>("CodigoArticulo").Equals(pCodigoArticulo))
                        {
                            return s.Field<int>("IdAlmacen").Equals(idAlmacen);
                        }
                        
                    }
                    return false;

                }) select s).FirstOrDefault();


                if (drLoteDocumento != null)
                {
                    double stock = drLoteDocumento.Field<double>("Cantidad");
                    stock += pCantidadAgregar;
                    // Exact comparison: a row holding 5 that receives -5 is removed, while one
                    // receiving -2 keeps 3.
                    if (stock != 0)
                    {
                        drLoteDocumento.SetField("Cantidad", stock);

                    }
                    else
                    {
                        // Rows.Remove equals Delete followed by AcceptChanges, so the row leaves
                        // the table with no Deleted state kept.
                        dtLoteNsDocumentoMaterial.Rows.Remove(drLoteDocumento);
                    }
                    
                    return true;
                }
                else
                {
                    // With no row yet, a new one starts at pCantidadAgregar, so a first call with
                    // 4 creates a row holding 4; IdObjeto, IdCliente and IdServer share the id
                    // from NewId.
                    drLoteDocumento = dtLoteNsDocumentoMaterial.NewRow();
                    int id=dtLoteNsDocumentoMaterial.NewId();
                    drLoteDocumento["IdObjeto"] = id;
                    drLoteDocumento["IdCliente"] = id;
                    drLoteDocumento["IdServer"] = id;
                    drLoteDocumento["Cantidad"] = pCantidadAgregar;
                    drLoteDocumento["TipoDocumento"] = TipoDocumento;
                    drLoteDocumento["IdDocumento"] = IdDocumento;
                    drLoteDocumento["CodigoLote"] = pCodigoLote;
                    drLoteDocumento["Cantidad"] = pCantidadAgregar;
                    drLoteDocumento["CodigoArticulo"] = pCodigoArticulo;
                    drLoteDocumento["IdAlmacen"] = idAlmacen;

                    dtLoteNsDocumentoMaterial.Rows.Add(drLoteDocumento);
                    return true;
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }
    }
}
