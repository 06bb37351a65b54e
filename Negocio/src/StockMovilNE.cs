/*
 * Answers stock questions for the current technician's warehouse from local DataTables: the van
 * stock table, reservations against work documents (StockMovilAsignado), lots, and kit components.
 * The constructor captures the van stock table and the technician's warehouse id, and almost every
 * query filters on that warehouse and, for stock lookups, on ControlStock = 1. Kit checks chain
 * GetComponentesKit, the kit component rows and GetStockArticulo, collecting short text for
 * components that fall short. ActualizarStock edits van stock and reservation rows in place, and
 * GetConsultaStock writes a computed Reservas value into each van stock row it returns.
 * ActualizarComponentesKitPedidoVenta can download sales-order kit components and merge them into
 * the local kit component table, which the kit checks read by order id.
 */
using BaseNegocio;
using Datos;
using Entidades;
using Sincronizacion;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;

namespace Negocio
{
    public class StockMovilNE : BaseNE<StockMovil>
    {
        #region "Atributos"

        /// <summary>
        /// Warehouse id of the current technician, read once in the constructor; every row filter
        /// in this class compares IdAlmacen with it.
        /// </summary>
        private int idAlmacenTecnico;
        /// <summary>
        /// Van stock table loaded once in the constructor and used by GetStock(int),
        /// GetStockArticulo and GetLotes; the other queries fetch the table again through
        /// base.GetDataTable() on each call.
        /// </summary>
        private System.Data.DataTable dtStockMovil;
        /// <summary>
        /// Source of the reservation rows (StockMovilAsignado) read by ActualizarStock,
        /// GetReservas, GetCantReservadaArticulo and GetConsultaStock.
        /// </summary>
        private StockMoviAsignadoNE oStockMovilAsignadoNE = new StockMoviAsignadoNE();
        /// <summary>
        /// Source of the lot rows that GetLotes filters by IdStockMovil.
        /// </summary>
        private StockMovilLotesNE oStockMovilLotesNE = new StockMovilLotesNE();
        private StockMoviAsignadoNE stockMoviAsignadoNE = new StockMoviAsignadoNE();
        /// <summary>
        /// Source of the kit component rows read by GetComponentesKit and TieneStockComponentes.
        /// </summary>
        private StockMovilComponenteKitNE oStockMovilComponenteKitNE = new StockMovilComponenteKitNE();


        #endregion

        #region "Constructor"

        /// <summary>
        /// Iniciar runs before the van stock table is read, and the warehouse id is captured here,
        /// so a new instance is needed to see a different technician's warehouse.
        /// </summary>
        public StockMovilNE()
        {
            this.Iniciar();
            this.dtStockMovil = base.GetDataTable();
            idAlmacenTecnico = TecnicoNE.GetIdAlmacen();
        }
        #endregion

        #region "Métodos Públicos"

        /// <summary>
        /// Loads one van stock entity by its id through the base class, without the warehouse or
        /// ControlStock filters used elsewhere.
        /// </summary>
        public StockMovil GetById(string strID)
        {
            StockMovil objStockMovil = base.GetByID(strID);
            return objStockMovil;
        }


        /// <summary>
        /// Devuelve un offline de stockmovil, a partir de la ID que recibe por parámetro
        /// </summary>
        /// <param name="ID">Id identificador del stock movil origen</param>
        public System.Data.DataRow GetStock(int ID)
        {
            try
            {
                System.Data.DataRow resultado = null;
                // Contains and Find look the id up by the table's primary key, so the table must
                // have one; when the id is absent the method returns null rather than throwing.
                if (dtStockMovil.Rows.Contains(ID))
                {
                    resultado = dtStockMovil.Rows.Find(ID);
                }

                return resultado;
            }
            catch (Exception ex)
            {

                throw ex;
            }
        }


        /// <summary>
        /// Devuelve DataRow de stock del articulo solicitado si es que existe, caso contrario devuelve Null
        /// </summary>
        /// <param name="pCodigoArticulo"></param>
        /// <returns></returns>
        public System.Data.DataRow GetStockArticulo(string pCodigoArticulo)
        {
            try
            {
                // First row for the article in the technician's warehouse with ControlStock = 1,
                // or null when none exists; articles that exist but have ControlStock 0 also yield
                // null.
                System.Data.DataRow resultado = dtStockMovil.AsEnumerable()
                .Where(dr => (dr.Field<string>("CodigoArticulo").Equals(pCodigoArticulo)
                && dr.Field<int>("IdAlmacen").Equals(idAlmacenTecnico))
                && dr.Field<int>("ControlStock").Equals(1))
                .FirstOrDefault();

                return resultado;
            }
            catch (Exception ex)
            {
                throw ex;
            }

        }

        /// <summary>
        /// Returns the trazabilidad value of the controlled stock row; a missing row gives 0, and
        /// any error, such as a column holding a non-int value, is logged and also gives 0.
        /// </summary>
        public int GetTrazabilidad(string pCodigoArticulo)
        {
            try
            {
                int resultado = 0;

                System.Data.DataRow dtStockMovil = this.GetStockArticulo(pCodigoArticulo);
                if (dtStockMovil != null)
                {
                    resultado = (int)dtStockMovil["trazabilidad"];
                }
                return resultado;
            }
            catch (Exception e)
            {
                Consola.WriteLine(e.Message);
                return 0;
            }
        }

        /// <summary>
        /// GetStockArticulo only returns rows whose ControlStock is 1, so this is true exactly when
        /// a controlled stock row exists for the article; errors are logged and give false.
        /// </summary>
        public bool GetControlStock(string pCodigoArticulo)
        {
            try
            {
                int stock = 0;

                System.Data.DataRow dtStockMovil = this.GetStockArticulo(pCodigoArticulo);
                if (dtStockMovil != null)
                {
                    stock = (int)dtStockMovil["ControlStock"];
                }
                return stock == 1;
            }
            catch (Exception e)
            {
                Consola.WriteLine(e.Message);
                return false;
            }

        }

        /// <summary>
        /// Returns every van stock entity through the base class with empty filter arguments, not
        /// limited to the technician's warehouse.
        /// </summary>
        public List<StockMovil> GetAll()
        {
            List<StockMovil> oLista = base.GetAll("", "", 0);
            return oLista;
        }

        /// <summary>
        /// True when the article has a controlled row and either its stock covers
        /// cantidad_requerida or StockNegativo is 1. Example: Stock 3 and required 5 gives false
        /// with StockNegativo 0 and true with StockNegativo 1; with the default 0 required, any
        /// stock of zero or more passes.
        /// </summary>
        public bool TieneStock(string codigo_articulo, double cantidad_requerida = 0)
        {
            bool tiene_necesarios = false;
            try
            {
                // The table is fetched fresh here instead of using the one captured in the
                // constructor.
                System.Data.DataTable dtStockMovil = base.GetDataTable();



                System.Data.DataRow drStockMovinotiene = null;
                double dblStock = 0.0;
                bool bolStockNegativo = false;
                drStockMovinotiene = dtStockMovil.AsEnumerable()
                .Where(s => (s.Field<string>("CodigoArticulo").Equals(codigo_articulo) && s.Field<int>("IdAlmacen").Equals(idAlmacenTecnico))
                && s.Field<int>("ControlStock").Equals(1))
                .FirstOrDefault();


                if (drStockMovinotiene != null)
                {
                    dblStock = (double)drStockMovinotiene["Stock"];
                    bolStockNegativo = (int)drStockMovinotiene["StockNegativo"] == 1;
                    // Both operands are already plain bools, so the non-short-circuit | gives the
                    // same result as ||.
                    if (dblStock >= cantidad_requerida | bolStockNegativo)
                        tiene_necesarios = true;
                }


                return tiene_necesarios;
            }
            catch (Exception ex)
            {

                throw ex;
            }
            



        }

        /// <summary>
        /// Lists the component rows of a kit in the technician's warehouse with ControlStock = 1.
        /// Order id 0 selects the generic breakdown rows (IdPedidoKit 0); any other order id
        /// selects that order's rows and falls back to the breakdown rows when the order has none.
        /// An empty list means neither set exists.
        /// </summary>
        public List<System.Data.DataRow> GetComponentesKit(string codigo_articulo, int pIdPedidoVenta = 0)
        {
            try
            {
                System.Data.DataTable dtComponentesKit = oStockMovilComponenteKitNE.GetDataTable(); ;

                List<System.Data.DataRow> componentes = new List<System.Data.DataRow>();

                // The order id itself is used as the IdPedidoKit filter, so in this branch only
                // rows with IdPedidoKit 0 match.
                if (pIdPedidoVenta == 0)
                {
                    // si el pedido es 0 es decir no pertenece a un pedido de venta se busca en el desglose de los articulos

                    componentes = dtComponentesKit.AsEnumerable().Where(s => (s.Field<string>("CodigoArticuloKit").Equals(codigo_articulo) && s.Field<int>("IdAlmacen").Equals(idAlmacenTecnico)
                    && s.Field<int>("IdPedidoKit").Equals(pIdPedidoVenta) && s.Field<int>("ControlStock").Equals(1))).ToList();
                }
                else
                {
                    //Si el idpedido es diferente recuperamos solo los componentes del pedido debido a que los componentes de estos pueden ser diferentes a los que estan en desgloce una de las razones principales debido a
                    // que el desglose de componentes puede estar desactualizado.

                    componentes = dtComponentesKit.AsEnumerable().Where(s => (s.Field<string>("CodigoArticuloKit").Equals(codigo_articulo) && s.Field<int>("IdAlmacen").Equals(idAlmacenTecnico)
                    && s.Field<int>("ControlStock").Equals(1) && s.Field<int>("IdPedidoKit").Equals(pIdPedidoVenta))).ToList();

                    // si no encontrar el codigo_articulo relacionado al pedido se procede a buscar por desgloce
                    if (componentes.Count == 0)

                        componentes = dtComponentesKit.AsEnumerable().Where(s => (s.Field<string>("CodigoArticuloKit").Equals(codigo_articulo) && s.Field<int>("IdAlmacen").Equals(idAlmacenTecnico)
                                        &&  s.Field<int>("ControlStock").Equals(1) && s.Field<int>("IdPedidoKit").Equals(0))).ToList();

                }
           
                return componentes;
            }
            catch (Exception ex)
            {

                throw ex;
            }
        }

        /// <summary>
        /// Unlike the stock lookups, this match ignores ControlStock, so a kit row with
        /// ControlStock 0 still counts; the first matching row's EsKit decides, and no row gives
        /// false.
        /// </summary>
        public bool TieneKit(string codigo_articulo)
        {
            try
            {
                System.Data.DataTable dtStockMovil = base.GetDataTable();

                System.Data.DataRow drStockMovinotiene = null;
                int esKit = 0;
                drStockMovinotiene = dtStockMovil.AsEnumerable()
                .Where(s => (s.Field<string>("CodigoArticulo").Equals(codigo_articulo) && s.Field<int>("IdAlmacen").Equals(idAlmacenTecnico)))
                .FirstOrDefault();


                if (drStockMovinotiene != null)
                {
                    esKit = (int)drStockMovinotiene["EsKit"];

                }

                return esKit == 1;
            }
            catch (Exception ex)
            {

                throw ex;
            }



        }

        /// <summary>
        /// Checks that every component of a kit can cover cantidad_requerida kits, appending text
        /// for short components to pstrSinStock. An empty component list leaves the result true, so
        /// a kit with no components always passes. pIdPedido both selects the component rows and
        /// decides which quantity column applies.
        /// </summary>
        public bool TieneStockComponentes(string CodigoArticuloKit, ref string pstrSinStock, double cantidad_requerida = 0, int pIdPedido=0)
        {
            bool tieneStock = true;
            bool tieneStockComponente = false;
            try
            {
                System.Data.DataTable dtComponentesKit = oStockMovilComponenteKitNE.GetDataTable();

                System.Data.DataRow drComponentesKit = null;
                double dblStock = 0.0;
                double dblCantidadDesglose = 0.0;
                bool bolStockNegativo = false;
                List<string> SinStock = new List<string>();

                // The component list already applies the order-then-breakdown fallback of
                // GetComponentesKit, so each listed row carries the IdPedidoKit actually used.
                List<System.Data.DataRow> ListComponentes = this.GetComponentesKit(CodigoArticuloKit, pIdPedido);

                if (ListComponentes.Count > 0)
                {
                    foreach (System.Data.DataRow drComponente in ListComponentes)
                    {

                        tieneStockComponente = false;

                        // The quantity and fallback stock come from the last kit-component row for
                        // this component code in the warehouse, for the kit being checked and the
                        // same order as the listed component.
                        drComponentesKit = dtComponentesKit.AsEnumerable()
                                            .Where(s => (s.Field<string>("CodigoArticulo")
                                            .Equals(drComponente.Field<string>("CodigoArticulo")) && s.Field<int>("IdAlmacen").
                                            Equals(idAlmacenTecnico)) && s.Field<int>("ControlStock").Equals(1)
                                            && s.Field<string>("CodigoArticuloKit").Equals(CodigoArticuloKit)
                                            && s.Field<int>("IdPedidoKit").Equals(drComponente.Field<int>("IdPedidoKit")))
                                            .LastOrDefault();

                        

                        if (drComponentesKit != null)
                        {
                            // si el id pedido es 0 se consulta el campo Cantcomponentekitdesglose
                            if (pIdPedido == 0)
                                dblCantidadDesglose = (double)drComponentesKit["CantComponenteKitDesglose"];//Cantidad_Desglose
                            else // si el pedido es diferente de 0 se busca en el campo cantcomponente 
                                dblCantidadDesglose = (double)drComponentesKit["CantComponenteKit"];

                            // A quantity of 0 per kit is treated as 1, so the component still
                            // needs at least cantidad_requerida units.
                            if (dblCantidadDesglose == 0)
                                dblCantidadDesglose = 1;

                            // Stock comes from the component's own controlled van stock row when
                            // one exists; otherwise the Stock and StockNegativo stored on the kit
                            // component row are used.
                            System.Data.DataRow drStockMovil = this.GetStockArticulo(drComponente.Field<string>("CodigoArticulo"));
                            if (drStockMovil != null)
                            {
                                dblStock = (double)drStockMovil["Stock"];
                                bolStockNegativo = (int)drStockMovil["StockNegativo"] == 1;
                            }
                            else
                            {
                                dblStock = (double)drComponentesKit["Stock"];
                                bolStockNegativo = (int)drComponentesKit["StockNegativo"] == 1;
                            }
                            // Needed units are kits times units per kit. Example:
                            // cantidad_requerida 2 and quantity 3 need 6; with stock 5 and
                            // StockNegativo 0 the component is short and adds "<code> Disp. (5)".
                            if (dblStock >= cantidad_requerida * dblCantidadDesglose || bolStockNegativo)
                                tieneStockComponente = true;
                            else
                                SinStock.Add(drComponentesKit["CodigoArticulo"].ToString() + " Disp. (" + dblStock.ToString() + ")");

                        }
                        // A component whose kit row could not be found keeps tieneStockComponente
                        // false, so the kit fails without adding any text to the list.
                        if (tieneStockComponente == false) { tieneStock = false; }
                    }
                }

                // Identical texts, such as the same component listed twice with the same stock,
                // are reported once.
                SinStock = SinStock.Distinct().ToList();

                // Texts are joined with commas and appended to any value the caller already put in
                // pstrSinStock, so the caller should clear it before calling.
                foreach (string s in SinStock)
                {
                    if (string.IsNullOrEmpty(pstrSinStock))
                        pstrSinStock = s;
                    else
                        pstrSinStock = pstrSinStock + "," + s;
                }


                return tieneStock;
            }
            catch (Exception ex)
            {

                throw ex;
            }
        }

        /// <summary>
        /// Returns the stock of the controlled row for the article, or 0 when none exists, so a
        /// missing article and a zero stock give the same result.
        /// </summary>
        public double GetStock(string codigo_articulo)
        {
            try
            {
                System.Data.DataTable dtStockMovil = base.GetDataTable();

                System.Data.DataRow drStock = null;
                double Stock = 0;

                drStock = dtStockMovil.AsEnumerable()
                .Where(s => (s.Field<string>("CodigoArticulo").Equals(codigo_articulo) && s.Field<int>("IdAlmacen").Equals(idAlmacenTecnico))
                && s.Field<int>("ControlStock").Equals(1))
                .FirstOrDefault();


                if (drStock != null)
                {
                    Stock = (double)drStock["Stock"];
                    

                }

                return Stock;
            }
            catch (Exception ex)
            {

                throw ex;
            }



        }


        /// <summary>
        /// Adds cantidad_agregar (negative to consume) to the controlled stock row of the article
        /// and, when codigo_trabajo is given, to that document's reservation. Rows are changed in
        /// place in the fetched tables; the result is false, with nothing changed, when no
        /// controlled row exists.
        /// </summary>
        public bool ActualizarStock(string codigo_articulo, double cantidad_agregar, string codigo_trabajo = "")
        {
            try
            {
                System.Data.DataTable dtStockMovil = base.GetDataTable();
                System.Data.DataTable dtStockMovilAsignado = oStockMovilAsignadoNE.GetDataTable(); ;


                System.Data.DataRow drStockMovil = null;
                System.Data.DataRow drStockAsignado = null;

                drStockMovil = dtStockMovil.AsEnumerable()
                .Where(s => (s.Field<string>("CodigoArticulo").Equals(codigo_articulo) && s.Field<int>("IdAlmacen").Equals(idAlmacenTecnico))
                && s.Field<int>("ControlStock").Equals(1))
                .FirstOrDefault();


                // Van stock is not clamped, so consuming more than is held leaves a negative
                // Stock.
                if (drStockMovil != null)
                {
                    double Stockactualizado = drStockMovil.Field<double>("Stock");
                    Stockactualizado = Stockactualizado + cantidad_agregar;
                    drStockMovil.SetField<double>("Stock", Stockactualizado);


                    // An empty codigo_trabajo skips the reservation; a document with no
                    // reservation row for the article also leaves reservations unchanged while the
                    // van stock change stands.
                    if (codigo_trabajo != "")
                    {
                        drStockAsignado = dtStockMovilAsignado.AsEnumerable()
                                .Where(s => (s.Field<string>("CodigoArticulo").Equals(codigo_articulo) && s.Field<int>("IdAlmacen").Equals(idAlmacenTecnico))
                                && s.Field<string>("CodigoDocumento").Equals(codigo_trabajo))
                                .FirstOrDefault();

                        if (drStockAsignado != null)
                        {
                            double StockActualizado = drStockAsignado.Field<double>("Stock");
                            StockActualizado = StockActualizado + cantidad_agregar;
                            // The reservation never goes below zero. Example: reserved 2 and
                            // cantidad_agregar -5 gives -3, stored as 0.
                            if (StockActualizado < 0)
                                StockActualizado = 0;
                            drStockAsignado.SetField<double>("Stock", StockActualizado);
                        }

                    }

                    // True only reports that a controlled stock row was found and updated.
                    return true;
                }
                else return false;

            }
            catch (Exception ex)
            {

                throw ex;
            }

        }

        /// <summary>
        /// Returns the lots with a positive Cantidad for the article's first van stock row in the
        /// technician's warehouse, using the table captured in the constructor.
        /// </summary>
        public List<System.Data.DataRow> GetLotes(string codigo_articulo)
        {
            try
            {

                System.Data.DataTable dtStockMovilLotes = oStockMovilLotesNE.GetDataTable();

                // al haber 2 stockmovil de un mismo Codigoarticulo no seria optimo que se coja cualquier Idstockmovil los lotes podrian estar amarrados(vinculados) 
                //cualquiera de los 2 stockmovil por tanto se recoge solo uno,En los 2 stockmovil la canitdad del articulo sera el mismo
                // se recoge solo el primero.

                int IdStockMovil = dtStockMovil.AsEnumerable()
                .Where(s => (s.Field<string>("CodigoArticulo").Equals(codigo_articulo) && s.Field<int>("IdAlmacen").Equals(idAlmacenTecnico)))
                .Select(s => s.Field<int>("IdObjeto")).FirstOrDefault();

                // Rows with a null Cantidad are removed first because Field<double> cannot read
                // DBNull. When the article has no van stock row, IdStockMovil is 0 and only lots
                // with IdStockMovil 0 match.
                List<System.Data.DataRow> drStockMovilLote = dtStockMovilLotes.AsEnumerable().Where(x => x["Cantidad"] != System.DBNull.Value)
                    .Where(s => (s.Field<double>("Cantidad") > 0) && s.Field<int>("IdStockMovil").Equals(IdStockMovil)).ToList();


                return drStockMovilLote;
            }
            catch (Exception ex)
            {
                throw ex;
            }

        }

        /// <summary>
        /// Builds one display row per reservation of the article in the technician's warehouse,
        /// with the document code, its type, its centre and planned date, and the reserved
        /// quantity. A non-empty codigo_trabajo limits the result to that document.
        /// </summary>
        public List<System.Data.DataRow> GetReservas(string codigo_articulo, string codigo_trabajo = "")
        {
            try
            {
                RevisionPlanificadaTecnicoNE oRevisionPlanificadoTecnicoNE = new RevisionPlanificadaTecnicoNE();
                AccionCorrectivaNE oAccionCorrectivaNE = new AccionCorrectivaNE();
                CentroNE oCentroNE = new CentroNE(); ;
                List<System.Data.DataRow> ListaDocs = new List<System.Data.DataRow>(); ;

                System.Data.DataTable dtStockMovilAsignado = oStockMovilAsignadoNE.GetDataTable();

                // Every row already has the same CodigoArticulo, so the OrderBy leaves the order
                // of reservations as it is.
                if (codigo_trabajo == "")
                {
                    ListaDocs = dtStockMovilAsignado.AsEnumerable()
                        .Where(st => st.Field<int>("IdAlmacen").Equals(idAlmacenTecnico) && st.Field<string>("CodigoArticulo").Equals(codigo_articulo))
                        .OrderBy(st => st.Field<string>("CodigoArticulo")).ToList();
                }
                else
                {
                    ListaDocs = dtStockMovilAsignado.AsEnumerable()
                        .Where(st => st.Field<int>("IdAlmacen").Equals(idAlmacenTecnico) && st.Field<string>("CodigoArticulo").Equals(codigo_articulo) && st.Field<string>("CodigoDocumento").Equals(codigo_trabajo))
                        .OrderBy(st => st.Field<string>("CodigoArticulo")).ToList();
                }


                // Rows must belong to a table to carry these columns, so a local table is built
                // only to create them; the caller gets the rows, not the table.
                System.Data.DataTable dtLotesTrabajos = new System.Data.DataTable();
                dtLotesTrabajos.Columns.Add("IdObjeto", typeof(int));
                dtLotesTrabajos.Columns.Add("CodigoDocumento", typeof(string));
                dtLotesTrabajos.Columns.Add("Tipo", typeof(string));
                dtLotesTrabajos.Columns.Add("Centro", typeof(string));
                dtLotesTrabajos.Columns.Add("FechaPrevista", typeof(string));
                dtLotesTrabajos.Columns.Add("Cantidad", typeof(double));

                List<System.Data.DataRow> drStockMovilLote = new List<System.Data.DataRow>();

                // IdObjeto is a running number starting at 1 in this result, not an id of the
                // reservation.
                int idIncremental = 1;
                foreach (System.Data.DataRow lt in ListaDocs)
                {
                    System.Data.DataRow drStockMovilFila = dtLotesTrabajos.NewRow();

                    drStockMovilFila.SetField<string>("CodigoDocumento", lt.Field<string>("CodigoDocumento"));
                    drStockMovilFila.SetField<int>("IdObjeto", idIncremental);

                    try
                    {
                        // TipoDocumento values outside the enum leave Tipo, Centro and
                        // FechaPrevista unset while the row is still added.
                        switch (lt.Field<int>("TipoDocumento"))
                        {
                            case (int)EnumTipoTrabajo.Preventivo:
                                drStockMovilFila.SetField<string>("Tipo", "Preventivo");
                                RevisionPlanificadaTecnico oRevisionPlanificado = oRevisionPlanificadoTecnicoNE.GetByCodigo(lt.Field<string>("CodigoDocumento"), true);
                                if (oRevisionPlanificado != null)
                                {
                                    drStockMovilFila.SetField<string>("Centro", oRevisionPlanificado.Centro.Codigo + "-" + oRevisionPlanificado.Centro.Descripcion);
                                    drStockMovilFila.SetField<string>("FechaPrevista", oRevisionPlanificado.FechaPlanificada.ToShortDateString2());
                                }
                                break;

                            case (int)EnumTipoTrabajo.Correctivo:
                                drStockMovilFila.SetField<string>("Tipo", "Correctivo");
                                System.Data.DataRow drAccion = oAccionCorrectivaNE.GetByCodigo(lt.Field<string>("CodigoDocumento"));
                                if (drAccion != null) {
                                    Centro drCentro = oCentroNE.GetByID(drAccion.Field<int>("IdObjCentro").ToString());
                                    drStockMovilFila.SetField<string>("Centro", drCentro.Codigo + "-" + drCentro.Descripcion);
                                    drStockMovilFila.SetField<string>("FechaPrevista", drAccion.Field<DateTime>("FechaPrevista").ToShortDateString2());
                                }
                                break;

                            case (int)EnumTipoTrabajo.Instalacion:
                                drStockMovilFila.SetField<string>("Tipo", "Instalación");
                                // Installations are looked up through the same corrective action
                                // lookup as corrective documents; when the lookup returns null
                                // only Tipo is set.
                                System.Data.DataRow drInstalacion = oAccionCorrectivaNE.GetByCodigo(lt.Field<string>("CodigoDocumento"));
                                if (drInstalacion != null) {
                                    Centro drCentroInstalacion = oCentroNE.GetByID(drInstalacion.Field<int>("IdObjCentro").ToString());
                                    drStockMovilFila.SetField<string>("Centro", drCentroInstalacion.Codigo + "-" + drCentroInstalacion.Descripcion);
                                    drStockMovilFila.SetField<string>("FechaPrevista", drInstalacion.Field<DateTime>("FechaPrevista").ToShortDateString2());
                                }
                                break;
                        }


                    }

                    catch (Exception ex)
                    {
                        // A failed lookup is only logged, so the row is still added with whatever
                        // fields were set before the error.
                        Datos.Consola.WriteLine(ex.Message);
                    }



                    // Cantidad is the reserved stock of this single reservation row.
                    drStockMovilFila.SetField<double>("Cantidad", lt.Field<double>("Stock"));
                    dtLotesTrabajos.Rows.Add(drStockMovilFila);
                    // Accepting changes leaves the row Unchanged, so the result does not appear as
                    // pending edits.
                    drStockMovilFila.AcceptChanges();
                    drStockMovilLote.Add(drStockMovilFila);
                    idIncremental++;


                }
                return drStockMovilLote;
            }
            catch (Exception ex)
            {
                throw ex;
            }

        }

        /// <summary>
        /// Sum of every quantity reserved (StockMovilAsignado) of the van stock row's article in
        /// the technician's warehouse.
        /// </summary>
        public float ObtenerSumatorioStockMovilAsignado(int pIdStockMovil)
        {
            // Rows are found by primary key through GetStock(int); an unknown id gives 0. The
            // double sum is narrowed to float for the caller.
            System.Data.DataRow drStockMovil = GetStock(pIdStockMovil);
            return drStockMovil == null ? 0 : (float)GetCantReservadaArticulo(drStockMovil.Field<int>("IdArticulo"), idAlmacenTecnico, "");
        }

        /// <summary>
        /// Sums the Stock of reservation rows for the article; an empty pCodigoTrabajo sums over
        /// all documents, otherwise only that document. The warehouse filter compares with
        /// idAlmacenTecnico. No matching rows gives 0.
        /// </summary>
        public double GetCantReservadaArticulo(int pIdArticulo, int pIdAlmacen, string pCodigoTrabajo)
        {
            try
            {
                System.Data.DataTable dtStockMovilAsignado = oStockMovilAsignadoNE.GetDataTable();
                double decCantidadReservada = 0;

                // Only the empty string selects every document; a null pCodigoTrabajo goes to the
                // document branch.
                if (pCodigoTrabajo == "")
                {
                    decCantidadReservada = dtStockMovilAsignado.AsEnumerable()
                        .Where(st => st.Field<int>("IdArticulo").Equals(pIdArticulo) && st.Field<int>("IdAlmacen").Equals(idAlmacenTecnico))
                        .Select(st => st.Field<double>("Stock")).Sum();
                }
                else
                {
                    decCantidadReservada = dtStockMovilAsignado.AsEnumerable()
                        .Where(st => st.Field<int>("IdArticulo").Equals(pIdArticulo) && st.Field<int>("IdAlmacen").Equals(idAlmacenTecnico) && st.Field<string>("CodigoDocumento").Equals(pCodigoTrabajo))
                        .Select(st => st.Field<double>("Stock")).Sum();
                }
                return decCantidadReservada;
            }
            catch (Exception ex)
            {
                throw ex;
            }

        }

        /// <summary>
        /// Lists the controlled van stock rows of the technician's warehouse in ascending
        /// CodigoArticulo order, each with a Reservas value written into it, then applies the
        /// optional filters. cont_stock keeps only rows with stock above 0, and codigo_trabajo
        /// limits the reservations counted to one document. The table needs a Reservas column,
        /// since SetField writes it.
        /// </summary>
        public List<System.Data.DataRow> GetConsultaStock(string texto_buscar = "", bool cont_stock = false, bool con_reservas = false, bool asc = true, string codigo_trabajo = "", string idArticulo = "")
        {

            try
            {
                System.Data.DataTable dtStockMovil = base.GetDataTable();
                List<System.Data.DataRow> oListaStock = new List<System.Data.DataRow>();

                if (dtStockMovil != null)
                {



                    System.Data.DataTable dtStockMovilAsignado = oStockMovilAsignadoNE.GetDataTable();
                    if (codigo_trabajo == "")
                    {
                        // Reservations are summed per warehouse and article. Example: two rows for
                        // article 7 with Stock 2 and 3 give Reservas 5 for article 7.
                        var oListaReservas = (dtStockMovilAsignado.AsEnumerable()
                        .Where(sa => sa.Field<int>("IdAlmacen") == idAlmacenTecnico)
                        .ToList().GroupBy(s => new { IdAlmacen = s.Field<int>("IdAlmacen"), IdArticulo = s.Field<int>("IdArticulo") })
                        .Select(g => new { g.Key.IdAlmacen, g.Key.IdArticulo, Reservas = g.Sum(x => x.Field<double>("Stock")) })).ToList();

                        // Without cont_stock, rows with zero or negative stock are kept.
                        if (!cont_stock)
                        {

                            oListaStock = dtStockMovil.AsEnumerable()
                            .Where(st => st.Field<int>("IdAlmacen").Equals(idAlmacenTecnico) && st.Field<int>("ControlStock").Equals(1))
                            .OrderBy(st => st.Field<string>("CodigoArticulo"))
                            .Select(stk =>
                            {
                                int intIdArticulo = stk.Field<int>("IdArticulo");
                                int intAlmacen = stk.Field<int>("IdAlmacen");
                                double reservas = 0;
                                // Articles without reservations get 0 from FirstOrDefault on the
                                // double sums.
                                reservas = oListaReservas.Where(r => r.IdAlmacen == intAlmacen && r.IdArticulo == intIdArticulo).Select(r => r.Reservas).FirstOrDefault();
                                stk.SetField<double>("Reservas", reservas);
                                // AcceptChanges commits every pending change on the row, not only
                                // Reservas, so the row is left Unchanged.
                                stk.AcceptChanges();
                                return stk;
                            }).ToList();
                        }
                        else
                        {
                            oListaStock = dtStockMovil.AsEnumerable()
                           .Where(st => st.Field<int>("IdAlmacen").Equals(idAlmacenTecnico) && st.Field<int>("ControlStock").Equals(1) && st.Field<double>("Stock") > 0)
                           .OrderBy(st => st.Field<string>("CodigoArticulo"))
                           .Select(stk =>
                           {
                               int intIdArticulo = stk.Field<int>("IdArticulo");
                               int intAlmacen = stk.Field<int>("IdAlmacen");
                               double reservas = 0;
                               reservas = oListaReservas.Where(r => r.IdAlmacen == intAlmacen && r.IdArticulo == intIdArticulo).Select(r => r.Reservas).FirstOrDefault();
                               stk.SetField<double>("Reservas", reservas);
                               stk.AcceptChanges();
                               return stk;
                           }).ToList();
                        }


                    }
                    else
                    {
                        // Same grouping as above, but only reservations for codigo_trabajo count,
                        // so the other documents' reservations do not appear in Reservas.
                        var oListaReservas = (dtStockMovilAsignado.AsEnumerable()
                       .Where(sa => sa.Field<int>("IdAlmacen") == idAlmacenTecnico && sa.Field<string>("CodigoDocumento").Equals(codigo_trabajo))
                       .ToList().GroupBy(s => new { IdAlmacen = s.Field<int>("IdAlmacen"), IdArticulo = s.Field<int>("IdArticulo") })
                       .Select(g => new { g.Key.IdAlmacen, g.Key.IdArticulo, Reservas = g.Sum(x => x.Field<double>("Stock")) })).ToList();


                        if (!cont_stock)
                        {


                            oListaStock = dtStockMovil.AsEnumerable()
                            .Where(st => st.Field<int>("IdAlmacen").Equals(idAlmacenTecnico) && st.Field<int>("ControlStock").Equals(1))
                            .OrderBy(st => st.Field<string>("CodigoArticulo"))
                            .Select(stk =>
                            {
                                int intIdArticulo = stk.Field<int>("IdArticulo");
                                int intAlmacen = stk.Field<int>("IdAlmacen");
                                double reservas = 0;
                                reservas = oListaReservas.Where(r => r.IdAlmacen == intAlmacen && r.IdArticulo == intIdArticulo).Select(r => r.Reservas).FirstOrDefault();
                                stk.SetField<double>("Reservas", reservas);
                                stk.AcceptChanges();
                                return stk;
                            }).ToList();
                        }
                        else
                        {
                            oListaStock = dtStockMovil.AsEnumerable()
                            .Where(st => st.Field<int>("IdAlmacen").Equals(idAlmacenTecnico) && st.Field<int>("ControlStock").Equals(1) && st.Field<double>("Stock") > 0)
                            .OrderBy(st => st.Field<string>("CodigoArticulo"))
                            .Select(stk =>
                            {
                                int intIdArticulo = stk.Field<int>("IdArticulo");
                                int intAlmacen = stk.Field<int>("IdAlmacen");
                                double reservas = 0;
                                reservas = oListaReservas.Where(r => r.IdAlmacen == intAlmacen && r.IdArticulo == intIdArticulo).Select(r => r.Reservas).FirstOrDefault();
                                stk.SetField<double>("Reservas", reservas);
                                stk.AcceptChanges();
                                return stk;
                            }).ToList();
                        }

                    }


                    // The search is a case-insensitive prefix match on either the code or the
                    // description. Example: "tor" matches code "TOR-10" and description
                    // "Tornillo".
                    if (texto_buscar != "")
                    {

                        // Descending order is applied only here, so asc has an effect only when
                        // texto_buscar is given; otherwise the list stays ascending.
                        if (asc)
                        {
                            oListaStock = oListaStock.AsEnumerable().OrderBy(st => st.Field<string>("CodigoArticulo"))
                           .Where(st => st.Field<string>("CodigoArticulo").ToLower().StartsWith(texto_buscar.ToLower())
                           || st.Field<string>("DescripcionArticulo").ToLower().StartsWith(texto_buscar.ToLower())).ToList();
                        }
                        else
                        {
                            oListaStock = oListaStock.AsEnumerable().OrderByDescending(st => st.Field<string>("CodigoArticulo"))
                            .Where(st => st.Field<string>("CodigoArticulo").ToLower().StartsWith(texto_buscar.ToLower())
                            || st.Field<string>("DescripcionArticulo").ToLower().StartsWith(texto_buscar.ToLower())).ToList();
                        }
                    }

                    // Uses the Reservas value written above, so it follows the codigo_trabajo
                    // scoping of the reservation sums.
                    if (con_reservas)
                    {
                        oListaStock = oListaStock.AsEnumerable().Where(st => st.Field<double>("Reservas") > 0).ToList();
                    }
                    // Despite its name, idArticulo is compared exactly with CodigoArticulo.
                    if (!string.IsNullOrEmpty(idArticulo))
                    {
                        oListaStock = oListaStock.AsEnumerable().Where(st => st.Field<string>("CodigoArticulo").Equals(idArticulo)).ToList();
                    }


                    return oListaStock;
                }
                else
                {
                    // A null table is reported as the technician having no warehouse linked.
                    throw new Exception("El técnico actual no tiene vinculado un almacen para trabajar con el stock. Verifique la configuración en el sistema de gestion y vuelva a intentarlo");
                }


            }
            catch(Exception ex)
            {
                // Every error, including a missing column or a failed lookup, is replaced by the
                // same no-warehouse message, and the original exception is not included.
                throw new Exception("El técnico actual no tiene vinculado un almacen para trabajar con el stock. Verifique la configuración en el sistema de gestion y vuelva a intentarlo");
            }

        }

        /// <summary>
        /// For a kit article, fetches the sales order behind the work document and, when online,
        /// merges that order's kit components into the local kit component table. pIdPedido
        /// receives the order id, and pMensajeValidacion is set when the data cannot be downloaded.
        /// Non-kit articles return true without changes.
        /// </summary>
        public bool ActualizarComponentesKitPedidoVenta(string IdObjProductoKit, string  pCodigoTrabajo, int pTipoTrabajo, ref int pIdPedido, ref string pMensajeValidacion)
        {

            try
            {
                // TieneKit is called on a new instance, whose constructor loads its own table and
                // warehouse id.
                StockMovilNE stockMovilNE = new StockMovilNE();
                SyncprivoLorNE synciPedidoNE = new SyncprivoLorNE();

               

                // si el articulo es kit
                if (stockMovilNE.TieneKit(IdObjProductoKit)) //verificar si el articulo esta marcado como kit
                {
                    // Looks up the sync record of the sales order header for the work code and
                    // work type; null means the work is not tied to a sales order.
                    SyncprivoLor pedidoDeVenta = synciPedidoNE.GetSyncprivoLor(pCodigoTrabajo, "ven_pedido_cab", "", pTipoTrabajo);

                    if (pedidoDeVenta != null)
                    {
                        // The order id is handed back through the ref parameter even when the
                        // download below fails.
                        pIdPedido = pedidoDeVenta.IdObjprivoLor;

                        // The connection is re-established before checking Desconectado, so the
                        // check sees the state after this attempt.
                        DataProvider.ResstablecerConexion(true);

                        // When offline, only pMensajeValidacion is set and the method still
                        // returns true, so callers must inspect the message to detect the failure.
                        if (!DataProvider.Desconectado)
                        {

                            System.Data.DataTable dtComponentesKitPedidos = Sincronizacion.SyncroServiceCliente.GetComponentesKitPedido(IdObjProductoKit, TecnicoNE.GetIdAlmacen(), pIdPedido);

                            if (dtComponentesKitPedidos != null && dtComponentesKitPedidos.Rows.Count > 0)
                            {
                                System.Data.DataTable dtComponentesKitLocal = GestorArchivos.ArchivoDat.Ds.Tables["StockMovilComponenteKit"];
                                // DataTable.Merge matches incoming rows to existing ones by
                                // primary key when the table has one and otherwise appends them.
                                // The merged rows carry the order id, which GetComponentesKit and
                                // TieneStockComponentes then select by IdPedidoKit.
                                dtComponentesKitLocal.Merge(dtComponentesKitPedidos);
                            }

                        }
                        else
                            pMensajeValidacion = "El articulo es un Kit y el trabajo esta vinculado a un pedido de venta. Se requiere conexion a internet para poder obtener los componentes del kit en el pedido";

                       
                    }
                    else
                    {
                        // si no tiene pedido no se actualizan los componentes para el pedido
                        List<System.Data.DataRow> oComponentesKitDTLocal = GetComponentesKit(IdObjProductoKit, 0);

                        foreach (System.Data.DataRow component in oComponentesKitDTLocal)
                        {
                            component.SetField<int>("IdPedidoKit", 0);
                        }

                    }
                }

                    // Every path that does not throw returns true, including the offline case, so
                    // the result does not say whether components were updated.
                    return true;
            }
            catch (Exception ex)
            {

                throw ex;
            }

            

        }
        #endregion
    }

    /// <summary>
    /// Document type of a stock reservation (the linked document types: 100 revision, 101
    /// corrective, 102 installation).
    /// </summary>
    public enum EnumTipoTrabajo
    {
        /// <summary>
        /// These values are compared with TipoDocumento of reservation rows in GetReservas to
        /// choose the type label and how centre and date are looked up.
        /// </summary>
        Preventivo = 100,
        Correctivo = 101,
        Instalacion = 102
    }
}
