/*
 * Adds, edits and removes the material and image lines of corrective actions, and closes
 * corrective actions, by working on DataTables that the other parts of AccionCorrectivaNE share.
 * AgregarMaterial, EditarMaterial and AgregarImagen run under lockObject. When
 * oConfig.SyncroprivoLor is 1 and the technician has a warehouse, a material add or edit first
 * checks stock and kit components through StockMovilNE. It then writes the row, reports consumed
 * units and records signed stock movements through MovimientosStockNE. Each row gets its sync id
 * from Global before it is added or edited. Failures cancel the pending row edit and rethrow.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using Datos;
using Entidades;

using static DataProvider;
using BaseNegocio;




namespace Negocio
{
    public partial class AccionCorrectivaNE : BaseNegocio.BaseNE<Entidades.AccionCorrectiva>
    {

        #region Material Accion Correctiva

        /// <summary>
        /// Adds one material line to a corrective action. With warehouse sync on, it also takes the
        /// quantity out of mobile stock. If stock is short, no row is written and an exception
        /// naming the product code is thrown. pSinTecnico stores technician 0 and skips the
        /// warehouse id. The lot arrays go unchanged to the stock movement.
        /// </summary>
        public void AgregarMaterial(int pIdObjAccionCorrectiva, string pIdObjProducto, double pCantidad, string[] lotes_seleccionados = null, double[] cantidades_seleccionadas= null, string pObservaciones = "", string pMarca = "", string pModelo = "", bool pSinTecnico=false)
        {

            // Declared outside try so the catch can cancel and remove a half-built row. It stays
            // null until the stock checks pass, so an early throw leaves the table untouched.
            DataRow dwAccionCorrectivaMaterial = null;
            DataRow dwAccionCorrectiva = null;

            // Id of the new row, which the catch also uses to see whether the row already reached
            // the table.
            int IdObjMaterial = 0;
            // Runs under the same lock as EditarMaterial and AgregarImagen, so a stock check and
            // the deduction that follows it are not interleaved with those calls.
            lock (lockObject)
            {
                try
                {
                    // These defaults let the add go ahead. With sync off none of the checks run,
                    // so hay_stock stays true, es_kit stays false, and the row is written with no
                    // stock movement.
                    bool hay_stock = true;
                    bool hay_stock_componentes = true;
                    bool tiene_almacen = TecnicoNE.TieneAlmacen();
                    bool control_stock = false;
                    string componentes_sin_stock = "";
                    // Filled through ref by ActualizarComponentesKitPedidoVenta. A nonzero value
                    // is passed to the stock check and the movement, and it triggers RejectChanges
                    // on the kit-component table.
                    int idObjPedidoVentaComponentesKit = 0;
                    bool es_kit = false;

                    #region (INICIO) BLO - INTERCONECTIVIDAD CON PRIVOLOR

                    if (oConfig.SyncroprivoLor == 1)
                    {

                        #region (INICIO) BLO - TIENE STOCK 

                        if (tiene_almacen)
                        {
                            // Looked up only inside the sync block, so it is still null here when
                            // sync is off. It is read again after the row is added.
                            dwAccionCorrectiva = dtAccionCorrectiva.Rows.Find(pIdObjAccionCorrectiva);

                            StockMovilNE oStockMovilNE = new StockMovilNE();
                            hay_stock = oStockMovilNE.TieneStock(pIdObjProducto, pCantidad);

                            #region (INICIO) BLO - HAY STOCK PARA EL KIT 
                            string componentes_sin_stock_actualizar = "";
                            // Work order type 1 maps to movement type 101 and any other value maps
                            // to 102. The same mapping is repeated when the movement is recorded.
                            int tipoOrdenTrabajo = dwAccionCorrectiva.Field<int>("tipoOrdenTrabajo");
                            int tipoMovimiento = 0;
                            if (tipoOrdenTrabajo == 1)
                            {
                                tipoMovimiento = 101;
                            }
                            else
                            {
                                tipoMovimiento = 102;
                            }

                            // Returns the kit sales-order id and any problem text through its two
                            // ref arguments. Non-empty text aborts the add before any material row
                            // exists.
                            oStockMovilNE.ActualizarComponentesKitPedidoVenta(pIdObjProducto, Convert.ToString(dwAccionCorrectiva.Field<string>("codigo")), tipoMovimiento, ref idObjPedidoVentaComponentesKit, ref componentes_sin_stock_actualizar);
                            if (!String.IsNullOrEmpty(componentes_sin_stock_actualizar))
                                throw new Exception(componentes_sin_stock_actualizar);

                            if (oStockMovilNE.TieneKit(pIdObjProducto))
                            {
                                es_kit = true;
                                // For a kit, the components are checked for pCantidad units
                                // against the order found above. Missing components are collected
                                // as text for the error message.
                                hay_stock_componentes = oStockMovilNE.TieneStockComponentes(pIdObjProducto, ref  componentes_sin_stock, pCantidad, idObjPedidoVentaComponentesKit);
                            }
                            #endregion (FIN) BLO - HAY STOCK PARA EL KIT 

                            // A product without stock control may be added even when TieneStock
                            // failed, as long as it is not a kit.
                            control_stock = oStockMovilNE.GetControlStock(pIdObjProducto);
                        }
                        #endregion (FIN) BLO - TIENE STOCK 

                    }
                    #endregion (FIN) BLO - INTERCONECTIVIDAD CON PRIVOLOR



                    #region(INICIO) MOVIMIENTOS DE STOCK

                    // Proceeds for a non-kit with stock, a kit whose components all have stock, or
                    // a non-kit without stock control. Example: a non-kit with TieneStock false
                    // and GetControlStock false is written anyway; with GetControlStock true it
                    // goes to the else branch. For a kit, only the component check decides.
                    if ((hay_stock && !es_kit) || (es_kit && hay_stock_componentes) || (!control_stock && !es_kit))
                    {
                        int IdObjTecnico = DataProvider.IdObjTecnico;
                        dwAccionCorrectivaMaterial = dtAccionCorrectivaMaterial.NewRow();
                        // One new id fills IdObjeto, IdCliente and IdServer alike.
                        IdObjMaterial = dtAccionCorrectivaMaterial.NewId();

                        string pDescripcion = "";
                        // Description stays empty when no product matches the code.
                        Entidades.Producto objProducto = oProductoNE.GetByCodigo(pIdObjProducto);
                        if (objProducto != null)
                        {
                            pDescripcion = objProducto.Descripcion;
                        }

                        dwAccionCorrectivaMaterial.BeginEdit();
                        dwAccionCorrectivaMaterial.SetField("IdObjeto", IdObjMaterial);
                        dwAccionCorrectivaMaterial.SetField("IdCliente", IdObjMaterial);
                        dwAccionCorrectivaMaterial.SetField("IdServer", IdObjMaterial);
                        dwAccionCorrectivaMaterial.SetField("IdObjAccionCorrectiva", pIdObjAccionCorrectiva);
                        dwAccionCorrectivaMaterial.SetField("IdObjProducto", pIdObjProducto);
                        dwAccionCorrectivaMaterial.SetField("Descripcion", pDescripcion);
                        dwAccionCorrectivaMaterial.SetField("Cantidad", pCantidad);
                        if (!pSinTecnico)
                        {
                            dwAccionCorrectivaMaterial.SetField("IdObjTecnico", IdObjTecnico);
                        }
                        else
                        {
                            dwAccionCorrectivaMaterial.SetField("IdObjTecnico", 0);
                        }
                        dwAccionCorrectivaMaterial.SetField("Observaciones", pObservaciones);
                        dwAccionCorrectivaMaterial.SetField("marca", pMarca);
                        dwAccionCorrectivaMaterial.SetField("modelo", pModelo);
                        // Starts at 0 and is set to 1 only after a stock movement has been
                        // recorded below.
                        dwAccionCorrectivaMaterial.SetField("descontadoStock", Convert.ToByte(0));

                        // The warehouse id is stored only with sync on and a technician present. A
                        // returned 0 leaves the column unset.
                        if (oConfig.SyncroprivoLor == 1 && !pSinTecnico)
                        {


                            var IdObjAlmacenprivoLor = TecnicoNE.GetIdAlmacen();
                            if (IdObjAlmacenprivoLor != 0)
                            {
                                dwAccionCorrectivaMaterial.SetField("IdObjAlmacenprivoLor", IdObjAlmacenprivoLor);
                            }


                        }

                        #region (INICIO CONSUMO DE MATERIAL)
                        MaterialPrevisionEntidadListadoNE oMaterialPrevisionEntidadListadoNE = new MaterialPrevisionEntidadListadoNE();
                        int idTablaMaterialPrevision = oMaterialPrevisionEntidadListadoNE.GetIdMaterialPrevisionEntidadAccionCorrectiva(pIdObjAccionCorrectiva, pIdObjProducto); // influye a que en el registro de material se le guarda el ID de tabla de material del parte

                        #endregion (FIN CONSUMO DE MATERIAL)
                        // The row is closed and given its sync id before it joins the table.
                        // idSincro is then passed to the stock movement so both refer to the same
                        // line.
                        dwAccionCorrectivaMaterial.EndEdit();

                        String idSincro = Global.GenerarIDSincroAlta(dwAccionCorrectivaMaterial);

                        dtAccionCorrectivaMaterial.Rows.Add(dwAccionCorrectivaMaterial);
                        // Read again because, with sync off or without a warehouse, the earlier
                        // lookup never ran. Its codigo is needed to report consumed units.
                        dwAccionCorrectiva = dtAccionCorrectiva.Rows.Find(pIdObjAccionCorrectiva);

                        #region (INICIO CONSUMO DE MATERIAL)
                        // Reports the full pCantidad as consumed for this product under the
                        // action's codigo.
                        string strError = oMaterialPrevisionEntidadListadoNE.ActualizarUnidadesConsumidas(pIdObjProducto, Convert.ToString(dwAccionCorrectiva.Field<string>("codigo")), pCantidad);
                        #endregion (FIN CONSUMO DE MATERIAL)


                        #region (INICIO BLO - INTERCONECTIVIDAD CON PRIVOLOR)

                        if (oConfig.SyncroprivoLor == 1)
                        {


                            if (tiene_almacen)
                            {



                                int tipoOrdenTrabajo = dwAccionCorrectiva.Field<int>("tipoOrdenTrabajo");

                                // Set directly on the row, which is already in the table, outside
                                // any BeginEdit.
                                dwAccionCorrectivaMaterial.SetField("descontadoStock", Convert.ToByte(1));

                                MovimientosStockNE oMovimientosStockNE = new MovimientosStockNE();


                                // The two calls differ only in movement type. The quantity is
                                // negated so the movement takes stock out. Adding 3 units records
                                // -3, with the unsigned 3 passed alongside the chosen lots and
                                // quantities.
                                if (tipoOrdenTrabajo == 1)
                                {
                                    oMovimientosStockNE.AgregarMovimiento(pIdObjProducto, (-1 * pCantidad), dwAccionCorrectiva.Field<int>("IdObjeto"), dwAccionCorrectiva.Field<string>("Codigo"), 101, IdObjMaterial, idSincro, pCantidad, lotes_seleccionados, cantidades_seleccionadas, false, false, idTablaMaterialPrevision, dwAccionCorrectiva.Field<int>("IdObjCentro"), idObjPedidoVentaComponentesKit);
                                }
                                else
                                {
                                    oMovimientosStockNE.AgregarMovimiento(pIdObjProducto, (-1 * pCantidad), dwAccionCorrectiva.Field<int>("IdObjeto"), dwAccionCorrectiva.Field<string>("Codigo"), 102, IdObjMaterial, idSincro, pCantidad, lotes_seleccionados, cantidades_seleccionadas, false, false, idTablaMaterialPrevision, dwAccionCorrectiva.Field<int>("IdObjCentro"), idObjPedidoVentaComponentesKit);
                                }

                                // A nonzero kit order id means component rows were prepared.
                                // RejectChanges drops the unaccepted changes in the DataTable that
                                // GetDataTable returns.
                                if (idObjPedidoVentaComponentesKit != 0)
                                {
                                    StockMovilComponenteKitNE oStockMovilComponenteKitNE = new StockMovilComponenteKitNE();
                                    DataTable dt_componentes = oStockMovilComponenteKitNE.GetDataTable();
                                    dt_componentes.RejectChanges();
                                }


                            }




                        }
                        #endregion (FIN) BLO - INTERCONECTIVIDAD CON PRIVOLOR

                    }
                    else
                    {
                        // Reached only when a check failed, and every such case hits one of the
                        // two throws below. A kit gets here only with short components. A non-kit
                        // gets here only with no stock while stock control is on. Pending
                        // kit-component changes are dropped first.
                        if (idObjPedidoVentaComponentesKit != 0)
                        {
                            StockMovilComponenteKitNE oStockMovilComponenteKitNE = new StockMovilComponenteKitNE();
                            DataTable dt_componentes = oStockMovilComponenteKitNE.GetDataTable();
                            dt_componentes.RejectChanges();
                        }
                        if (!hay_stock_componentes && es_kit)
                        {
                            throw new Exception("No hay stock suficiente para uno o mas componentes del kit del material seleccionado: " + pIdObjProducto + Environment.NewLine + "Componentes sin stock: " + componentes_sin_stock);
                        }

                        if (!hay_stock && !es_kit)
                        {
                            throw new Exception("No hay stock suficiente para el material seleccionado: " + pIdObjProducto);
                        }
                    }



                    #endregion(FIN) MOVIMIENTOS DE STOCK

                }
                catch (Exception ex)
                {
                    // A row exists only if the checks passed. CancelEdit closes any open edit. If
                    // the row was already added under IdObjMaterial, it is removed, so a failure
                    // during consumption or the stock movement leaves no material line.
                    if (dwAccionCorrectivaMaterial != null)
                    {
                        dwAccionCorrectivaMaterial.CancelEdit();
                        if (dtAccionCorrectivaMaterial.Rows.Contains(IdObjMaterial))
                        {
                            dtAccionCorrectivaMaterial.Rows.Remove(dwAccionCorrectivaMaterial);
                        }
                    }
                    throw ex;
                }


            }
        }

        /// <summary>
        /// Updates an existing material line and, with sync and a warehouse, moves only the
        /// difference in stock. It does nothing when pIdMaterial is not in
        /// dtAccionCorrectivaMaterial. Unlike AgregarMaterial, it always stores the current
        /// technician.
        /// </summary>
        public void EditarMaterial(int pIdMaterial, int pIdObjAccionCorrectiva, string pIdObjProducto, double pCantidad, string[] lotes_seleccionados = null, double[] cantidades_seleccionadas = null, string pObservaciones = "", string pMarca = "", string pModelo = "")
        {
            DataRow dwAccionCorrectivaMaterial = null;

            lock (lockObject)
            {
                try
                {
                    bool hay_stock = true;
                    bool hay_stock_componentes = true;
                    bool tiene_almacen = TecnicoNE.TieneAlmacen();
                    bool control_stock = false;
                    int idObjPedidoVentaComponentesKit = 0;
                    string componentes_sin_stock = "";
                    bool es_kit = false;
                    int IdObjTecnico = DataProvider.IdObjTecnico;

                    if (dtAccionCorrectivaMaterial.Rows.Contains(pIdMaterial))
                    {
                        dwAccionCorrectivaMaterial = dtAccionCorrectivaMaterial.Rows.Find(pIdMaterial);

                        if (dwAccionCorrectivaMaterial != null)
                        {

                            double cantidad_original = dwAccionCorrectivaMaterial.Field<double>("Cantidad");
                            string producto_original = dwAccionCorrectivaMaterial.Field<string>("IdObjProducto");

                            // The delta is taken against the stored quantity. An original of 5
                            // with a new value of 8 gives 3; a new value of 2 gives -3. If the
                            // product itself changed, the whole pCantidad counts, because none of
                            // the new product was taken before.
                            double cantidad = pCantidad - cantidad_original;
                            if (producto_original != pIdObjProducto)
                            {
                                cantidad = pCantidad;
                            }


                            if (oConfig.SyncroprivoLor == 1)
                            {

                                #region (INICIO) BLO - TIENE STOCK 
                                // A zero delta skips every check, so with the default flags an
                                // unchanged quantity always goes through.
                                if (tiene_almacen && Math.Abs(cantidad) > 0)
                                {
                                    DataRow dwAccionCorrectiva = dtAccionCorrectiva.Rows.Find(pIdObjAccionCorrectiva);

                                    StockMovilNE oStockMovilNE = new StockMovilNE();
                                    // Only an increase is checked against current stock, since a
                                    // reduction returns stock.
                                    hay_stock = cantidad < 0 || oStockMovilNE.TieneStock(pIdObjProducto, cantidad);
                                    control_stock = oStockMovilNE.GetControlStock(pIdObjProducto);

                                    string componentes_sin_stock_actualizar = "";
                                    int tipoOrdenTrabajo = dwAccionCorrectiva.Field<int>("tipoOrdenTrabajo");
                                    int tipoMovimiento = 0;
                                    if (tipoOrdenTrabajo == 1)
                                    {
                                        tipoMovimiento = 101;
                                    }
                                    else
                                    {
                                        tipoMovimiento = 102;
                                    }

                                    // The same kit-order step as in AgregarMaterial, run for the
                                    // new product. A non-empty message aborts before the row is
                                    // touched.
                                    oStockMovilNE.ActualizarComponentesKitPedidoVenta(pIdObjProducto, Convert.ToString(dwAccionCorrectiva.Field<string>("codigo")), tipoMovimiento, ref idObjPedidoVentaComponentesKit, ref componentes_sin_stock_actualizar);
                                    if(!String.IsNullOrEmpty(componentes_sin_stock_actualizar))
                                        throw new Exception(componentes_sin_stock_actualizar);

                                    if (oStockMovilNE.TieneKit(pIdObjProducto))
                                    {
                                        es_kit = true;
                                        // Component stock is checked with the delta, not the
                                        // full new quantity.
                                        hay_stock_componentes = cantidad < 0 || oStockMovilNE.TieneStockComponentes(pIdObjProducto, ref  componentes_sin_stock, cantidad, idObjPedidoVentaComponentesKit);
                                    }
                                }
                                #endregion (FIN) BLO - TIENE STOCK 

                            }


                            #region(INICIO) MOVIMIENTOS DE STOCK

                            // The same test as in AgregarMaterial. With sync off or an unchanged
                            // quantity, the defaults pass it.
                            if ((hay_stock && !es_kit) || (es_kit && hay_stock_componentes) || (!control_stock && !es_kit))
                            {

                                string pDescripcion = "";
                                Entidades.Producto objProducto = oProductoNE.GetByCodigo(pIdObjProducto);
                                if (objProducto != null)
                                {
                                    pDescripcion = objProducto.Descripcion;
                                }

                                // Built before BeginEdit, from the row as it stood. A row still in
                                // Added state may give empty text, in which case its existing
                                // id_sincro is reused for the movements below.
                                string idSincro = Global.GenerarIDSincroModificacion(dwAccionCorrectivaMaterial);

                                // otro ID al modificar
                                if (idSincro == "" && dwAccionCorrectivaMaterial.RowState == DataRowState.Added)
                                    idSincro = dwAccionCorrectivaMaterial.Field<string>("id_sincro");

                                dwAccionCorrectivaMaterial.BeginEdit();
                                dwAccionCorrectivaMaterial.SetField("IdObjAccionCorrectiva", pIdObjAccionCorrectiva);
                                dwAccionCorrectivaMaterial.SetField("IdObjProducto", pIdObjProducto);
                                dwAccionCorrectivaMaterial.SetField("Descripcion", pDescripcion);
                                dwAccionCorrectivaMaterial.SetField("Cantidad", pCantidad);
                                dwAccionCorrectivaMaterial.SetField("IdObjTecnico", IdObjTecnico);
                                dwAccionCorrectivaMaterial.SetField("Observaciones", pObservaciones);
                                dwAccionCorrectivaMaterial.SetField("marca", pMarca);
                                dwAccionCorrectivaMaterial.SetField("modelo", pModelo);
                                // Reset to 0 here and raised back to 1 only once the movements
                                // below are recorded.
                                dwAccionCorrectivaMaterial.SetField("descontadoStock", Convert.ToByte(0));

                                #region (INICIO CONSUMO DE MATERIAL)
                                MaterialPrevisionEntidadListadoNE oMaterialPrevisionEntidadListadoNE = new MaterialPrevisionEntidadListadoNE();
                                int idTablaMaterialPrevision = oMaterialPrevisionEntidadListadoNE.GetIdMaterialPrevisionEntidadAccionCorrectiva(pIdObjAccionCorrectiva, pIdObjProducto); // influye a que en el registro de material se le guarda el ID de tabla de material del parte
                                #endregion (FIN CONSUMO DE MATERIAL)

                                if (oConfig.SyncroprivoLor == 1)
                                {


                                    // As in AgregarMaterial, a returned 0 leaves the stored
                                    // warehouse id as it was.
                                    var IdObjAlmacenprivoLor = TecnicoNE.GetIdAlmacen();
                                    if (IdObjAlmacenprivoLor != 0)
                                    {
                                        dwAccionCorrectivaMaterial.SetField("IdObjAlmacenprivoLor", IdObjAlmacenprivoLor);
                                    }

                                }



                                dwAccionCorrectivaMaterial.EndEdit();

                                #region (INICIO CONSUMO DE MATERIAL)
                                DataRow dwAccionCorrectiva = dtAccionCorrectiva.Rows.Find(pIdObjAccionCorrectiva);
                                // Unlike AgregarMaterial, only the delta is reported as consumed.
                                // Raising 5 to 8 reports 3, and lowering it to 2 reports -3.
                                string strError = oMaterialPrevisionEntidadListadoNE.ActualizarUnidadesConsumidas(pIdObjProducto, Convert.ToString(dwAccionCorrectiva.Field<string>("codigo")), cantidad);
                                #endregion (FIN CONSUMO DE MATERIAL)


                                #region (INICIO BLO - INTERCONECTIVIDAD CON PRIVOLOR)

                                if (oConfig.SyncroprivoLor == 1)
                                {

                                    if (tiene_almacen)
                                    {

                                        // Sign flipped for the stock movement. A delta of 3
                                        // becomes -3 and is taken out; a delta of -3 becomes 3 and
                                        // is returned.
                                        cantidad = (-1 * cantidad);

                                        MovimientosStockNE oMovimientosStockNE = new MovimientosStockNE();

                                        dwAccionCorrectivaMaterial.SetField("descontadoStock", Convert.ToByte(1));

                                        int tipoOrdenTrabajo = dwAccionCorrectiva.Field<int>("tipoOrdenTrabajo");


                                        // The branches differ only in movement type 101 or 102.
                                        // With a product change from A (5 units) to B (8 units), A
                                        // gets +5 and B gets -8, because the delta was set to the
                                        // full pCantidad.
                                        if (tipoOrdenTrabajo == 1)
                                        {
                                            // When the product changed, the original product gets
                                            // its original quantity back.
                                            if (producto_original != pIdObjProducto)
                                            {
                                                oMovimientosStockNE.AgregarMovimiento(producto_original, cantidad_original, dwAccionCorrectiva.Field<int>("IdObjeto"), dwAccionCorrectiva.Field<string>("Codigo"), 101, pIdMaterial, idSincro, pCantidad, lotes_seleccionados, cantidades_seleccionadas, true, false, idTablaMaterialPrevision, dwAccionCorrectiva.Field<int>("IdObjCentro"), idObjPedidoVentaComponentesKit);
                                            }
                                            oMovimientosStockNE.AgregarMovimiento(pIdObjProducto, cantidad, dwAccionCorrectiva.Field<int>("IdObjeto"), dwAccionCorrectiva.Field<string>("Codigo"), 101, pIdMaterial, idSincro, pCantidad, lotes_seleccionados, cantidades_seleccionadas, true, false, idTablaMaterialPrevision, dwAccionCorrectiva.Field<int>("IdObjCentro"),idObjPedidoVentaComponentesKit);
                                        }
                                        else
                                        {
                                            if (producto_original != pIdObjProducto)
                                            {
                                                oMovimientosStockNE.AgregarMovimiento(producto_original, cantidad_original, dwAccionCorrectiva.Field<int>("IdObjeto"), dwAccionCorrectiva.Field<string>("Codigo"), 102, pIdMaterial, idSincro, pCantidad, lotes_seleccionados, cantidades_seleccionadas, true, false, idTablaMaterialPrevision, dwAccionCorrectiva.Field<int>("IdObjCentro"), idObjPedidoVentaComponentesKit);
                                            }
                                            oMovimientosStockNE.AgregarMovimiento(pIdObjProducto, cantidad, dwAccionCorrectiva.Field<int>("IdObjeto"), dwAccionCorrectiva.Field<string>("Codigo"), 102, pIdMaterial, idSincro, pCantidad, lotes_seleccionados, cantidades_seleccionadas, true, false, idTablaMaterialPrevision, dwAccionCorrectiva.Field<int>("IdObjCentro"), idObjPedidoVentaComponentesKit);
                                        }

                                        if (idObjPedidoVentaComponentesKit != 0)
                                        {
                                            StockMovilComponenteKitNE oStockMovilComponenteKitNE = new StockMovilComponenteKitNE();

                                            DataTable dt_componentes = oStockMovilComponenteKitNE.GetDataTable();
                                            dt_componentes.RejectChanges();
                                        }

                                        // Called only on this path, after the movements for the
                                        // current technician were recorded.
                                        GestorArchivos.EliminarArchivoCambiosPendientes(DataProvider.IdObjTecnico, "", true);
                                    }

                                }
                                #endregion (FIN) BLO - INTERCONECTIVIDAD CON PRIVOLOR

                            }
                            else
                            {
                                // Every case that reaches this branch throws. A non-kit gets here
                                // only with hay_stock false, and since hay_stock_componentes is
                                // still true, the second throw fires. A kit gets here only with
                                // hay_stock_componentes false.
                                if (idObjPedidoVentaComponentesKit != 0)
                                {
                                    StockMovilComponenteKitNE oStockMovilComponenteKitNE = new StockMovilComponenteKitNE();

                                    DataTable dt_componentes = oStockMovilComponenteKitNE.GetDataTable();
                                    dt_componentes.RejectChanges();

                                }

                                if (!hay_stock_componentes)
                                {
                                    throw new Exception("No hay stock suficiente para uno o mas componentes del kit del material seleccionado: " + pIdObjProducto + Environment.NewLine + "Componentes sin stock: " + componentes_sin_stock);
                                }

                                if (!hay_stock)
                                {
                                    throw new Exception("No hay stock suficiente para el material seleccionado: " + pIdObjProducto);
                                }
                            }


                            #endregion(FIN) MOVIMIENTOS DE STOCK

                        }


                    }


                }
                catch (Exception ex)
                {
                    // CancelEdit only undoes an edit that is still open. A failure after EndEdit
                    // leaves the new values in the row.
                    if (dwAccionCorrectivaMaterial != null)
                    {
                        dwAccionCorrectivaMaterial.CancelEdit();
                    }


                    throw ex;
                }


            }
        }

        #endregion


        #region Imagen Accion Correctiva

        /// <summary>
        /// Adds a photo row to a corrective action, dated now and stamped with the current
        /// technician, then calls EstablecerFechaPrimeraAtencion for that action. It returns true
        /// on success; a failure throws rather than returning false.
        /// </summary>
        public bool AgregarImagen(int pIdObjAccionCorrectiva, string pObservaciones, byte[] pImagen)
        {
            DataRow dwAccionCorrectivaImagen = null;

            lock (lockObject)
            {
                try
                {
                    int IdObjTecnico = DataProvider.IdObjTecnico;
                    dwAccionCorrectivaImagen = dtAccionCorrectivaImagen.NewRow();
                    // The parent row is read only to copy its id_sincro into the image row.
                    DataRow dwAccionCorrectivaPrincipal = GetAccionCorrectiva(pIdObjAccionCorrectiva);
                    int IdObjAccionCorrectivaImagen = 0;
                    IdObjAccionCorrectivaImagen = dtAccionCorrectivaImagen.NewId();


                    dwAccionCorrectivaImagen.BeginEdit();
                    dwAccionCorrectivaImagen.SetField("IdObjeto", IdObjAccionCorrectivaImagen);
                    dwAccionCorrectivaImagen.SetField("IdCliente", IdObjAccionCorrectivaImagen);
                    dwAccionCorrectivaImagen.SetField("IdServer", IdObjAccionCorrectivaImagen);
                    dwAccionCorrectivaImagen.SetField("fecha", DateTime.Now.ToDMY());
                    dwAccionCorrectivaImagen.SetField("IdObjAccionCorrectiva", pIdObjAccionCorrectiva);
                    dwAccionCorrectivaImagen.SetField("observaciones", pObservaciones);
                    dwAccionCorrectivaImagen.SetField("IdObjTecnico", IdObjTecnico);
                    dwAccionCorrectivaImagen.SetField("Imagen", pImagen);

                    // The parent's sync id is copied only when the parent table has an
                    // IdSincroAccionCorrectiva column and the parent already has an id_sincro.
                    // Otherwise the column is left unset.
                    if (dwAccionCorrectivaPrincipal.Table.Columns.Contains("IdSincroAccionCorrectiva") && dwAccionCorrectivaPrincipal["id_sincro"] != DBNull.Value)
                    {
                        dwAccionCorrectivaImagen.SetField("IdSincroAccionCorrectiva", dwAccionCorrectivaPrincipal.Field<string>("id_sincro"));
                    }

                    dwAccionCorrectivaImagen.EndEdit();




                    // As in AgregarMaterial, the sync id is made on the finished row before it
                    // joins the table.
                    Global.GenerarIDSincroAlta(dwAccionCorrectivaImagen);


                    dtAccionCorrectivaImagen.Rows.Add(dwAccionCorrectivaImagen);

                    // Runs only after the image row is in the table.
                    EstablecerFechaPrimeraAtencion(pIdObjAccionCorrectiva);


                    return true;

                }
                catch (Exception z)
                {
                    dwAccionCorrectivaImagen.CancelEdit();
                    throw z;
                }
            }
        }

        /// <summary>
        /// Removes an image line by id. An unknown id is ignored.
        /// </summary>
        public void QuitarImagen(int pIdAccionCorrectivaImagen)
        {
            try
            {

                DataRow dRowAccionCorrectivaImagen = dtAccionCorrectivaImagen.Rows.Find(pIdAccionCorrectivaImagen);
                if (dRowAccionCorrectivaImagen != null)
                {
                    // A row added since the last AcceptChanges is simply dropped from the table by
                    // Delete. A row that already existed gets a fresh Guid as id_sincro, and
                    // AcceptChanges makes that value its original version, so the row marked
                    // deleted still carries the new id.
                    if (dRowAccionCorrectivaImagen.RowState != DataRowState.Added)
                    {
                        if (dtAccionCorrectivaImagen.Columns.Contains("id_sincro"))
                        {
                            dRowAccionCorrectivaImagen["id_sincro"] = Guid.NewGuid();
                        }
                        dRowAccionCorrectivaImagen.AcceptChanges();
                    }


                    dRowAccionCorrectivaImagen.Delete();
                }

            }
            catch (Exception z)
            {
                throw z;
            }
        }

        #endregion

        #region Cerrar Accion Correctiva

        /// <summary>
        /// Marks a corrective action closed with the given date and state, and records the current
        /// technician as the one who resolved it. An unknown id throws with that id in the message.
        /// </summary>
        public void CerrarAccionCorrectiva(int pIdObjAccionCorrectiva, DateTime pFechaCierre, int pEstado)
        {
            DataRow dwAccionCorrectiva = null;

            try
            {
                int IdObjTecnico = DataProvider.IdObjTecnico;
                dwAccionCorrectiva = this.GetAccionCorrectiva(pIdObjAccionCorrectiva);

                if (dwAccionCorrectiva != null)
                {


                    // Built before BeginEdit, while the row still holds its pre-close values, in
                    // the same order EditarMaterial uses.
                    string idSincro = Global.GenerarIDSincroModificacion(dwAccionCorrectiva);

                    dwAccionCorrectiva.BeginEdit();

                    // cerrada is set to 1. IdObjTecnico_Resuelve takes the technician from
                    // DataProvider, not a parameter.
                    dwAccionCorrectiva.SetField("cerrada", 1);
                    dwAccionCorrectiva.SetField("IdObjTecnico_Resuelve", IdObjTecnico);
                    dwAccionCorrectiva.SetField("fechacierre", pFechaCierre);
                    dwAccionCorrectiva.SetField("IdObjEstadoCorrectivo", pEstado);


                    dwAccionCorrectiva.EndEdit();

                }
                else
                    throw new Exception("No se encontro una accion correctiva para el id: " + pIdObjAccionCorrectiva);

            }
            catch (Exception z)
            {
                // The not-found exception also lands here with a null row, so it is rethrown
                // without CancelEdit.
                if (dwAccionCorrectiva != null)
                {
                    dwAccionCorrectiva.CancelEdit();
                }


                throw z;
            }
        }

        #endregion

    }
}
