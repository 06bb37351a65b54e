/*
 * Records stock movements of an article against a document line and keeps the StockMovil stock in
 * step. AgregarMovimiento finds the article's StockMovil row, expands kits into recursive calls
 * for their components, and turns the given lot quantities into signed movements for new, edited
 * or deleted lines. It then adds a header row to the MovimientosStock table and one row per valid
 * lot to the MovimientosStockLotes table. When the article controls stock, each added row also
 * updates StockMovilNE, StockMovilLotesNE and the quantities each document holds per lot. Both
 * movement tables are taken once in the constructor, so rows added by successive calls go into the
 * same two tables.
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
    public class MovimientosStockNE : BaseNE<MovimientosStock>
    {
        /// <summary>
        /// Header table taken from the base in the constructor; every header row this class records
        /// is added here.
        /// </summary>
        private DataTable dtMovimientosStock;
        /// <summary>
        /// Lot movement table of MovimientosStockLotesNE; its rows point to a header through
        /// IdMovimientoStock.
        /// </summary>
        private DataTable dtMovimientosStockLotes;
        /// <summary>
        /// Helper objects are built with each instance; the shown constructors of
        /// MovimientosStockLotesNE and StockMovilLotesNE run Iniciar and read their tables, and
        /// StockMovilLotesNE also reads the warehouse id.
        /// </summary>
        private StockMovilNE oStockMovilNE = new StockMovilNE();
        private StockMovilLotesNE oStockMovilLotesNE= new StockMovilLotesNE();
        private MovimientosStockLotesNE oMovimientosStockLotesNE = new MovimientosStockLotesNE();
        private LoteNsDocumentoMaterialNE oLoteDocumentoNE = new LoteNsDocumentoMaterialNE();
        public MovimientosStockNE()
        {
            Iniciar();
            dtMovimientosStock = GetDataTable();
            dtMovimientosStockLotes = oMovimientosStockLotesNE.GetDataTable();
        }
        public MovimientosStock GetById(string strID)
        {
            MovimientosStock objClass = base.GetByID(strID);

            return objClass;
        }

        public List<MovimientosStock> GetAll()
        {
            List<MovimientosStock> objArray = GetAll("", "", 0);


            return objArray;
        }


        /// <summary>
        /// Records cantidad units of an article for a document line and returns true on every path
        /// that doesn't throw, including when nothing is recorded. It throws when a
        /// stock-controlled article at exactly zero stock would go negative. pLotesNs and
        /// cantidades are parallel, one quantity per lot in the same order. When lots are given,
        /// cantidades must be given too, because it is iterated and indexed by lot position.
        /// </summary>
        public bool AgregarMovimiento(string pCodigoArticulo, double cantidad, int IdDocumento, string pCodigoDocumento, int TipoDocumento, int pIdMaterialTelrator,string pIdSincroMaterial, double pCantidadLineaDocumento, string[] pLotesNs=null, double[] cantidades=null, bool editando=false, bool eliminado=false, int idMaterialPrevision = 0, int pIdCentro=0, int pIdPedidoVenta=0,  bool pComponenteKit=false)
        {
            bool returnValue = false;
            try
            {
             
                int idArticulo = 0;
                int idAlmacen = 0;
                double stock = 0;
                bool stockNegativo = false;
                bool usaReservas = false;
                bool controlStock = false;

                var dtStockMovil = oStockMovilNE.GetDataTable();
                var dtStockMovilLotes = oStockMovilLotesNE.GetDataTable();
                // Lot quantities already recorded per document, read to work out differences when
                // a line is edited.
                var dtLoteNsDocumentoMaterial = oLoteDocumentoNE.GetDataTable();

                bool agregado = false;

                DataRow drStockMovil = null;
                // Takes the first StockMovil row with this code, whatever its warehouse; its flags
                // are ints where 1 means set.
                drStockMovil = (from s in dtStockMovil.AsEnumerable().Where(s => s.Field<string>("CodigoArticulo").Equals(pCodigoArticulo)) select s).FirstOrDefault();
                if (drStockMovil != null)
                {
                    idArticulo = (int)drStockMovil["IdArticulo"];
                    idAlmacen = (int)drStockMovil["IdAlmacen"];
                    stock = (double)drStockMovil["Stock"];
                    stockNegativo = (int)drStockMovil["StockNegativo"] == 1;
                    usaReservas = (int)drStockMovil["UsaReservas"] == 1;
                    controlStock = (int)drStockMovil["ControlStock"] == 1;
                    var esKit = (int)drStockMovil["EsKit"] == 1;
                    // Each kit component gets its own movement through a recursive call, with
                    // quantity per kit times cantidad: a component used 2 per kit with cantidad -3
                    // gives -6. CantComponenteKitDesglose is used when pIdPedidoVenta is 0, and
                    // CantComponenteKit otherwise. The kit article itself is processed below as
                    // well.
                    if (esKit)
                    {
                        var lista = oStockMovilNE.GetComponentesKit(pCodigoArticulo, pIdPedidoVenta);

                        foreach (DataRow detalle in lista)
                        {
                            double cantidadArt = 0;
                            if (pIdPedidoVenta == 0)
                                cantidadArt = detalle.Field<double>("CantComponenteKitDesglose");
                            else
                                cantidadArt = detalle.Field<double>("CantComponenteKit");

                            // The same lot arrays go to every component, with pIdPedidoVenta 0 and
                            // pComponenteKit true; if a component throws, the whole call ends
                            // after earlier components were recorded.
                            AgregarMovimiento(detalle.Field<string>("CodigoArticulo"), cantidadArt * cantidad, IdDocumento, pCodigoDocumento, TipoDocumento, pIdMaterialTelrator, pIdSincroMaterial, pCantidadLineaDocumento, pLotesNs, cantidades, editando, eliminado, idMaterialPrevision,pIdCentro,0,true);
                        }

                    }

                    var trazabilidad = (int)drStockMovil["trazabilidad"];

                    // For trazabilidad 1 or 2 the header quantity is zeroed. The article stock
                    // then moves only through the per-lot quantities below, and without lots no
                    // header row is added at all.
                    if(trazabilidad == 1 || trazabilidad == 2)
                    {
                        cantidad = 0;
                    }

                    // Editing a line with lots turns the new lot quantities into signed
                    // differences against what LoteNsDocumentoMaterial holds for this article,
                    // document and type, so only the change is moved.
                    if (editando && pLotesNs != null)
                    {
                        if (pLotesNs.Length>0)
                        {
                            List<string> lotes = new List<string>();
                            List<double> cantidadesLotes = new List<double>();
                            foreach (var lote in pLotesNs)
                            {
                                lotes.Add(lote);
                            }
                            // Starts from the new quantities negated, the sign a new line uses; a
                            // lot with nothing recorded yet keeps this value.
                            foreach (var cant in cantidades)
                            {
                                cantidadesLotes.Add(-1 * cant);
                            }


                            // Recorded rows for lots still on the line; Deleted and Detached rows
                            // are filtered out first because their fields can't be read.
                            List<DataRow> lotesDocumento = dtLoteNsDocumentoMaterial.AsEnumerable().Where(x => x.RowState != DataRowState.Deleted & x.RowState != DataRowState.Detached).Where(ld => {
                                if (ld.Field<string>("CodigoArticulo").Equals(pCodigoArticulo) && pLotesNs.Contains(ld.Field<string>("CodigoLote")))
                                {
                                    if (ld.Field<int>("IdDocumento").Equals(IdDocumento))
                                    {
                                        return ld.Field<int>("TipoDocumento").Equals(TipoDocumento);
                                    }
                                }
                                return false;

                            }).ToList();

                            if (lotesDocumento != null)
                            {
                                foreach (var l in lotesDocumento)
                                {
                                    String codigoLote = (string)l["CodigoLote"];
                                    double _cantidad = 0;
                                    double cantidadAntigua = (double)l["Cantidad"];
                                    int i = 0;
                                    foreach (var loteNuevo in pLotesNs)
                                    {
                                        if (loteNuevo == codigoLote)
                                        {
                                            _cantidad = cantidades[i];
                                            break;
                                        }
                                        i++;
                                    }
                                    // The difference is old minus new. A lot that held 5 and now
                                    // holds 3 gives +2, which goes back to stock; one growing from
                                    // 3 to 5 gives -2.
                                    double diferencia = _cantidad - cantidadAntigua;
                                    diferencia = -1 * diferencia;
                                    // The lot's negated entry is replaced by the difference,
                                    // removed and appended at the same index in both lists so
                                    // lotes and cantidadesLotes stay aligned.
                                    if (lotes.Contains(codigoLote))
                                    {
                                        int j = 0;
                                        foreach (var loteNuevo in lotes)
                                        {
                                            if (loteNuevo == codigoLote)
                                            {
                                                break;
                                            }
                                            j++;
                                        }
                                        lotes.RemoveAt(j);
                                        cantidadesLotes.RemoveAt(j);

                                    }

                                    lotes.Add(codigoLote);
                                    cantidadesLotes.Add(diferencia);
                                }
                                // The arrays are swapped only after the loop, so cantidades[i]
                                // above still reads the caller's quantities.
                                pLotesNs = lotes.ToArray();
                                cantidades = cantidadesLotes.ToArray();
                            }

                            // Recorded lots no longer on the line are given back whole. One that
                            // held 2 is appended with +2, which later brings its document quantity
                            // to 0 and removes that row.
                            List<DataRow> lotesDocumento2 = dtLoteNsDocumentoMaterial.AsEnumerable().Where(x => x.RowState != DataRowState.Deleted & x.RowState != DataRowState.Detached).Where(ld => {
                                if (ld.Field<string>("CodigoArticulo").Equals(pCodigoArticulo) && pLotesNs.Contains(ld.Field<string>("CodigoLote")) == false)
                                {
                                    if (ld.Field<int>("IdDocumento").Equals(IdDocumento))
                                    {
                                        return ld.Field<int>("TipoDocumento").Equals(TipoDocumento);
                                    }
                                }
                                return false;

                            }).ToList();
                            if (lotesDocumento2 != null)
                            {
                                foreach (var l in lotesDocumento2)
                                {
                                    String codigoLote = (string)l["CodigoLote"];
                                    lotes.Add(codigoLote);
                                    double cantidadAntigua = (double)l["Cantidad"];
                                    cantidadesLotes.Add(cantidadAntigua );
                                }
                                pLotesNs = lotes.ToArray();
                                cantidades = cantidadesLotes.ToArray();
                            }

                        }
                    }
                    else if (!eliminado)
                    {
                        // On a new line, lot quantities are negated: a lot of 4 becomes -4 and
                        // leaves stock.
                        if (pLotesNs != null)
                        {
                            List<string> lotes = new List<string>();
                            List<double> cantidadesLotes = new List<double>();
                            foreach (var lote in pLotesNs)
                            {
                                lotes.Add(lote);
                            }
                            foreach (var cant in cantidades)
                            {
                                cantidadesLotes.Add(-1 * cant);
                            }

                            pLotesNs = lotes.ToArray();
                            cantidades = cantidadesLotes.ToArray();
                        }
                    }
                    else if (pLotesNs != null)
                    {
                        // On a deleted line, lot quantities keep their sign: a lot of 4 becomes +4
                        // and returns to stock.
                        List<string> lotes = new List<string>();
                        List<double> cantidadesLotes = new List<double>();
                        foreach (var lote in pLotesNs)
                        {
                            lotes.Add(lote);
                        }
                        foreach (var cant in cantidades)
                        {
                            cantidadesLotes.Add(cant);
                        }
                        pLotesNs = lotes.ToArray();
                        cantidades = cantidadesLotes.ToArray();
                    }

                    // Only an exactly zero stock blocks a withdrawal. With stock 2 and cantidad -5
                    // the movement is still recorded; with stock 0 it is recorded only when
                    // negative stock is allowed or stock isn't controlled.
                    if (stock != 0 || cantidad >= 0 || stockNegativo || !controlStock)
                    {

                        var drMovimiento = dtMovimientosStock.NewRow();

                        int idMovimiento = 0;
                        idMovimiento = dtMovimientosStock.NewId();
                        // The header is filled inside BeginEdit and added to the table only by the
                        // branches below; if none of them adds it, the row is dropped.
                        drMovimiento.BeginEdit();
                        // IdObjeto, IdCliente and IdServer take the same new id, and lot rows link
                        // back to it through IdMovimientoStock.
                        drMovimiento.SetField("IdObjeto", idMovimiento);
                        drMovimiento.SetField("IdCliente", idMovimiento);
                        drMovimiento.SetField("IdServer", idMovimiento);
                        drMovimiento.SetField("FechaHora", DateTime.Now.ToDMY());
                        drMovimiento.SetField("IdArticulo", idArticulo);
                        drMovimiento.SetField("IdAlmacen", idAlmacen);
                        drMovimiento.SetField("Cantidad", cantidad);
                        drMovimiento.SetField("IdAlmacen", idAlmacen);
                        drMovimiento.SetField("IdDocumento", IdDocumento.ToString());
                        drMovimiento.SetField("CodigoDocumento", pCodigoDocumento);

                        // For a negative idMaterialPrevision the row is found by primary key,
                        // which Rows.Contains and Find require. Only a locally added row with a
                        // non-null id_sincro passes its sync id on.
                        if (idMaterialPrevision < 0)
                        {
                            MaterialPrevisionEntidadNE materialNE = new MaterialPrevisionEntidadNE();
                            var dtMaterialPrevision = materialNE.GetDataTable();

                            if (dtMaterialPrevision.Rows.Contains(idMaterialPrevision))
                            {
                                var drMaterialPrevision = dtMaterialPrevision.Rows.Find(idMaterialPrevision);

                                if (drMaterialPrevision.RowState == DataRowState.Added && drMaterialPrevision["id_sincro"] != DBNull.Value)
                                {
                                    string sincroMaterialPrevision = drMaterialPrevision.Field<string>("id_sincro");
                                    drMovimiento.SetField("IdSincroPrevisionMaterial", sincroMaterialPrevision);
                                }
                            }
                        }

                        drMovimiento.SetField("IdObjMaterialPrevisionEntidad", idMaterialPrevision);

                        // TipoDocumento is reassigned, not copied, so the lot document rows
                        // updated below also get 1000 when IdDocumento is 0 and the type was 100.
                        if (IdDocumento == 0 && TipoDocumento == 100)
                        {
                            TipoDocumento = 1000;
                        }

                        drMovimiento.SetField("TipoDocumento", TipoDocumento);

                        if (eliminado) {
                            drMovimiento.SetField("EliminarCostes", 1);
                        }
                        else
                        {
                            drMovimiento.SetField("EliminarCostes", 0);
                        }

                        drMovimiento.SetField("IdMaterialTelrator", pIdMaterialTelrator);
                        drMovimiento.SetField("IdSincroMaterial", pIdSincroMaterial);
                        // Optional columns are written only when the table has them, because
                        // SetField throws for a missing column.
                        if (drMovimiento.Table.Columns.Contains("CantidadLineaDocumento"))
                        {
                            drMovimiento.SetField("CantidadLineaDocumento", pCantidadLineaDocumento);
                        }
                        if (drMovimiento.Table.Columns.Contains("ControlStock"))
                        {
                            if (controlStock)
                            {
                                drMovimiento.SetField("ControlStock", 1d);
                            }
                            else
                            {
                                drMovimiento.SetField("ControlStock", 0d);
                            }
                        }
                        if (drMovimiento.Table.Columns.Contains("EsComponenteKit"))
                        {
                            int esComponente = 0;
                            if (pComponenteKit)
                            {
                                esComponente = 1;
                            }
                            drMovimiento.SetField("EsComponenteKit", esComponente);
                        }

                        if (pIdCentro != 0)
                        {
                            if (drMovimiento.Table.Columns.Contains("IdCentro"))
                            {
                                drMovimiento.SetField("IdCentro", pIdCentro);
                            }
                        }

                        // A positive reserved quantity makes this a reservation, and a withdrawal
                        // is capped at the reserved amount. With 3 reserved, cantidad -5 gives -3
                        // and cantidad -2 gives -2; a positive cantidad passes as is.
                        double cantReservada = oStockMovilNE.GetCantReservadaArticulo(idArticulo, idAlmacen,pCodigoDocumento);
                        if (cantReservada > 0)
                        {
                            double cantPosibleReserva = cantReservada + cantidad;
                            if (cantPosibleReserva < 0)
                            {
                                cantPosibleReserva = -1 * cantReservada;
                            }else
                            {
                                cantPosibleReserva = cantidad;
                            }
                            drMovimiento.SetField("EsReserva", 1);
                            drMovimiento.SetField("CantPosibleReserva", cantPosibleReserva);
                        }
                        else
                        {
                            // With nothing reserved, only articles that use reservations mark
                            // incoming quantities as reservations; for others CantPosibleReserva
                            // is not set.
                            drMovimiento.SetField("EsReserva", 0);

                            if (usaReservas)
                            {
                                if (cantidad > 0)
                                {
                                    drMovimiento.SetField("EsReserva", 1);
                                    drMovimiento.SetField("CantPosibleReserva", cantidad);
                                }
                                else
                                {
                                    drMovimiento.SetField("CantPosibleReserva", 0d);
                                }
                            }

                               
                        }




                        // Without lots, a header with a non-zero quantity is added and, for
                        // stock-controlled articles, the article stock moves by cantidad. A zero
                        // quantity adds nothing yet still returns true.
                        if (pLotesNs == null && cantidad != 0)
                        {
                            drMovimiento.EndEdit();
                            Global.GenerarIDSincroAlta(drMovimiento);
                            dtMovimientosStock.Rows.Add(drMovimiento);
                            if (controlStock)
                            {
                                oStockMovilNE.ActualizarStock(pCodigoArticulo, cantidad, pCodigoDocumento);
                            }
                            
                        }
                        if (pLotesNs != null)
                        {
                            // An empty lot array behaves like no lots, and the loop below does
                            // nothing.
                            if (pLotesNs.Length == 0)
                            {
                                if (cantidad != 0)
                                {
                                    drMovimiento.EndEdit();
                                    Global.GenerarIDSincroAlta(drMovimiento);

                                    dtMovimientosStock.Rows.Add(drMovimiento);
                                    if (controlStock)
                                    {
                                        oStockMovilNE.ActualizarStock(pCodigoArticulo, cantidad, pCodigoDocumento);
                                    }
                                }
                            }
                            int i = 0;
                            foreach (var lote in pLotesNs)
                            {
                                // One value feeds both the lot movement and, negated, the
                                // document's lot quantity: a lot movement of -4 lowers the lot
                                // stock by 4 and raises what the document holds of it by 4.
                                double cantLoteArticulo = cantidades[i];
                                var cantidadLoteDocu = cantidades[i];


                                var drMovimientoLoteStock = dtMovimientosStockLotes.NewRow();

                                int idMovimientoLote = 0;
                                idMovimientoLote = dtMovimientosStockLotes.NewId();
                                drMovimientoLoteStock.SetField("IdObjeto", idMovimientoLote);
                                drMovimientoLoteStock.SetField("IdCliente", idMovimientoLote);
                                drMovimientoLoteStock.SetField("IdServer", idMovimientoLote);
                                drMovimientoLoteStock.SetField("IdMovimientoStock", idMovimiento);
                                drMovimientoLoteStock.SetField("IdArticulo", idArticulo);
                                drMovimientoLoteStock.SetField("IdAlmacen", idAlmacen);
                                drMovimientoLoteStock.SetField("Cantidad", cantLoteArticulo);
                                drMovimientoLoteStock.SetField("CodigoLote", lote);
                                int idLote = oStockMovilLotesNE.GetIdLote(pCodigoArticulo, lote);
                                // A lot row is kept only when GetIdLote finds the lot for this
                                // article and its quantity isn't zero. The header is added once,
                                // with the first such lot, guarded by agregado.
                                if (idLote != 0 && cantLoteArticulo != 0)
                                {
                                    if (!agregado)
                                    {
                                        drMovimiento.EndEdit();
                                        Global.GenerarIDSincroAlta(drMovimiento);
                                        dtMovimientosStock.Rows.Add(drMovimiento);
                                        agregado = true;
                                        if (controlStock)
                                        {
                                            // The header's stock update uses cantidad and an empty
                                            // document code. For traced articles cantidad is 0
                                            // here, and each lot then moves the article stock by
                                            // its own quantity.
                                            oStockMovilNE.ActualizarStock(pCodigoArticulo, cantidad, "");

                                        }
                                    }


                                    drMovimientoLoteStock.SetField("IdLote", idLote);
                                    Global.GenerarIDSincroAlta(drMovimientoLoteStock);
                                    dtMovimientosStockLotes.Rows.Add(drMovimientoLoteStock);

                                    // Stock-controlled lots update three places in order: the
                                    // article stock, the lot stock, and the document's lot
                                    // quantity, using the possibly remapped TipoDocumento.
                                    if (controlStock)
                                    {
                                        oStockMovilNE.ActualizarStock(pCodigoArticulo, cantLoteArticulo, pCodigoDocumento);
                                        oStockMovilLotesNE.ActualizarStockLotes(pCodigoArticulo, lote, cantLoteArticulo);
                                        oStockMovilLotesNE.ActualizarStockLoteDocumento(pCodigoArticulo, lote, -1 * cantidadLoteDocu, IdDocumento, TipoDocumento);
                                    }

                                }
                                else
                                {
                                    // A discarded lot adds no row; if no lot qualifies, the header
                                    // isn't added either.
                                    drMovimientoLoteStock.CancelEdit();
                                    returnValue = false;
                                }
                                i++;
                            }

                        }

                        returnValue = true;
                        return returnValue;
                    }
                    else
                    {
                        // Reached only for zero stock with a negative quantity on a controlled
                        // article that disallows negative stock. The exception ends the call,
                        // while movements already recorded for kit components stay in their
                        // tables.
                        if (cantidad < 0 & controlStock)
                        {
                            throw new Exception("No hay stock suficiente para realizar la operación.");
                        }
                        else
                        {
                            returnValue = true;
                            return returnValue;
                        }

                    }
                }
                else
                {
                    // An article without a StockMovil row is reported on the console and treated
                    // as success, with nothing recorded.
                    Datos.Consola.WriteLine("No se pudo gestionar el stock del material porque no se encontraron existencias.");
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
