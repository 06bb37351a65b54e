/*
 * Saves a single material line for a revision and wires the add, edit and check actions of a
 * generic list, choosing behaviour from a numeric list type.
 * GuardadoMaterialIndividual.GuardarMaterial reads the quantity from its own EditText and takes
 * the product, lots and dialog from the ListadoGeneral<T> reached through AltaMaterialIndividual.
 * When oConfig.SyncroprivoLor is 1 and TecnicoNE.TieneAlmacen() holds, it checks stock before
 * saving the material and records a stock movement afterwards. ConfiguracionListado keeps the list
 * setup: CrearAdapter builds the adapter and posts InicializarListado to the UI thread, which
 * binds the ListView and attaches EditarItem and the check handlers. AgregarItem and EditarItem
 * switch on IdTipoListado, and GuardarPrevision saves planned units; all of them read and write
 * fields of the same ListadoGeneral<T> instance, such as the selected lots, the editing flag and
 * the adapter.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.NetworkInformation;

using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.OS;
using Android.Text;
using Android.Views;
using Android.Views.InputMethods;
using Android.Widget;
using Java.IO;
using Newtonsoft.Json;
using Android.Runtime;
using Java.Lang;
using System.Data;
using Exception = System.Exception;
using String = System.String;
using Entidades;
using Data;
using Negocio;
using System.Linq.Expressions;

namespace aaaaaaaaaaaaaa
{
    public partial class ListadoGeneral<T> : Activity
    {
        /// <summary>
        /// Doubles each single quote so a value can sit inside a quoted literal of the filter
        /// strings built below without ending it early. For example, AB'1 becomes AB''1, giving
        /// IdObjProducto='AB''1'. A null value gives null, which the concatenation then turns into
        /// an empty literal.
        /// </summary>
        private static string EscaparValorFiltro(string valor)
        {
            return valor?.Replace("'", "''");
        }

        /// <summary>What a new single material is saved with: the list, the revision captured when
        /// the dialog opened and the product picked.</summary>
        private sealed class AltaMaterialIndividual
        {
            public ListadoGeneral<T> listado;
            public int idRevision;
            /// <summary>
            /// Only the no-stock message near the end of GuardarMaterial reads this field; the save
            /// itself uses listado.IdObjProducto.
            /// </summary>
            public string pIdObjProducto;
        }

        private sealed partial class GuardadoMaterialIndividual
        {
            public AltaMaterialIndividual oAlta;
            /// <summary>
            /// The quantity is read from this field only at the moment of saving, not when the
            /// dialog opens.
            /// </summary>
            public EditText txt_cantidad;

            /// <summary>
            /// The flow is to validate the product and quantity, run the optional stock checks, and
            /// save the material with DescontadoStock 0. It then commits the data source and
            /// updates the consumed units. In stock mode it saves again with DescontadoStock 1 and
            /// adds a negative stock movement. If a check fails, the dialog stays open and only a
            /// message is shown. Any exception is caught at the bottom, logged and shown to the
            /// user.
            /// </summary>
            internal void GuardarMaterial(object sender, EventArgs b)
            {
                try
                {
                    int valor_trazabilidad = 0;
                    int idKit = 0;
                    // An empty product id stops the save with a toast and leaves the dialog open.
                    if (oAlta.listado.IdObjProducto != "")
                    {
                        if (txt_cantidad.Text != "")
                        {
                            // The comma is turned into a dot and parsed with the invariant
                            // culture, so "2,5" and "2.5" both give 2.5. Text such as "1.234,5"
                            // becomes "1.234.5" and throws. The outer catch then shows the
                            // exception message.
                            double cantidad = System.Convert.ToDouble(txt_cantidad.Text.Replace(",", "."), System.Globalization.CultureInfo.InvariantCulture);
                            // These defaults decide the gate below when the stock branch does not
                            // run. With tieneStock true and controlStock false, a non-kit item
                            // always passes unless lots are required.
                            bool tieneStock = true;
                            bool controlStock = false;
                            bool tieneStockComponentes = true;
                            string componentesSinStock = "";
                            bool esKit = false;

                            if (oAlta.listado.oConfig.SyncroprivoLor == 1 && TecnicoNE.TieneAlmacen())
                            {
                                StockMovilNE oStockMovilNE = new StockMovilNE();
                                string mensajeKit = "";
                                // This fills idKit and mensajeKit by ref. Any non-empty message
                                // aborts before anything is saved, and idKit is later passed to
                                // TieneStockComponentes and AgregarMovimiento.
                                oStockMovilNE.ActualizarComponentesKitPedidoVenta(oAlta.listado.IdObjProducto, oAlta.listado.oRevisionPlanificada.Codigo, 100, ref idKit, ref mensajeKit);
                                if (!string.IsNullOrEmpty(mensajeKit))
                                {
                                    Consola.MostrarMensaje(mensajeKit, "", 0, true, false, false, false);
                                    return;
                                }

                                tieneStock = oStockMovilNE.TieneStock(oAlta.listado.IdObjProducto, cantidad);
                                if (oStockMovilNE.TieneKit(oAlta.listado.IdObjProducto))
                                {
                                    esKit = true;
                                    // For a kit, the component check decides the gate and the
                                    // item's own tieneStock is not used. componentesSinStock
                                    // collects the names that the toast at the end shows.
                                    tieneStockComponentes = oStockMovilNE.TieneStockComponentes(oAlta.listado.IdObjProducto, ref componentesSinStock, cantidad, idKit);
                                }

                                valor_trazabilidad = oStockMovilNE.GetTrazabilidad(oAlta.listado.IdObjProducto);
                                controlStock = oStockMovilNE.GetControlStock(oAlta.listado.IdObjProducto);
                                // Trazabilidad values 1 and 2 require at least one selected lot,
                                // so an empty lotes_seleccionados makes tieneStock false here. It
                                // also blocks the gate below on its own.
                                if (valor_trazabilidad == 1 || valor_trazabilidad == 2)
                                {
                                    if (oAlta.listado.lotes_seleccionados.Length == 0)
                                        tieneStock = false;
                                }
                            }

                            EditText edtMarca = (EditText)oAlta.listado.dialogAgregarMaterial.FindViewById(2131231848);
                            EditText edtModelo = (EditText)oAlta.listado.dialogAgregarMaterial.FindViewById(2131231851);
                            // Both fields get a 100-character length filter plus TextInputFilter.
                            // The text read next is whatever the fields already hold.
                            edtMarca.SetFilters(new IInputFilter[] { new InputFilterLengthFilter(100), new TextInputFilter() });
                            edtModelo.SetFilters(new IInputFilter[] { new InputFilterLengthFilter(100), new TextInputFilter() });
                            string marca = edtMarca.Text;
                            string modelo = edtModelo.Text;

                            // Passes for a non-kit item with stock, a kit whose components all
                            // have stock, or a non-kit item without stock control. It never passes
                            // when trazabilidad is 1 or 2 with no lots. For example, a non-kit
                            // with controlStock false and tieneStock false passes through the
                            // third term, while the same item with controlStock true falls to the
                            // else branch.
                            if (((tieneStock && !esKit) || (esKit && tieneStockComponentes) || (!controlStock && !esKit))
                                && !((valor_trazabilidad == 1 || valor_trazabilidad == 2) && oAlta.listado.lotes_seleccionados.Length == 0))
                            {
                                // The data source is only checked against the zone when the list
                                // has one.
                                if (oAlta.listado.oZona != null)
                                    DataProvider.VerificarDataSourceRevision(oAlta.listado.oRevisionPlanificada, oAlta.listado.oZona.IdObjeto);

                                MaterialRevisionNE oMaterialRevisionNE = new MaterialRevisionNE();
                                MaterialRevisionGeneralNE oMaterialRevisionGeneralNE = new MaterialRevisionGeneralNE();
                                // IdRevisionEquipo 0 selects the MaterialRevisionGeneral types and
                                // any other value the MaterialRevision types. The same test picks
                                // the entity at 118, the filter and save at 157 and the stock save
                                // at 206, so the casts at 160, 166, 208 and 214 depend on all four
                                // staying in step.
                                if (oAlta.listado.IdRevisionEquipo == 0)
                                    oMaterialRevisionGeneralNE.GetDataTable();
                                else
                                    oMaterialRevisionNE.GetDataTable();

                                MaterialPrevisionEntidadListadoNE oMaterialPrevisionNE = new MaterialPrevisionEntidadListadoNE();
                                IMaterial oMaterial = null;
                                if (oAlta.listado.IdRevisionEquipo == 0)
                                    oMaterial = new MaterialRevisionGeneral();
                                else
                                    oMaterial = new MaterialRevision();

                                oMaterial.IdObjRevision = oAlta.idRevision;
                                EditText edtObservaciones = (EditText)oAlta.listado.dialogAgregarMaterial.FindViewById(2131231854);
                                oMaterial.Observaciones = edtObservaciones.Text;
                                oMaterial.IdObjProducto = oAlta.listado.IdObjProducto;
                                oMaterial.IdObjRevision = oAlta.idRevision;
                                oMaterial.Cantidad = cantidad;
                                oMaterial.Marca = marca;
                                oMaterial.Modelo = modelo;
                                // The first save always records the line with DescontadoStock 0.
                                // Only the stock branch below resaves it with 1.
                                oMaterial.DescontadoStock = 0;
                                oMaterial.CodigoRevision = oAlta.listado.oRevisionPlanificada.Codigo;

                                // A missing product only leaves Descripcion unset for this save.
                                // It does, however, stop the stock movement later, through the
                                // oProducto == null branch.
                                Producto oProducto = oProductoNE.GetByCodigo(oAlta.listado.IdObjProducto.ToString());
                                if (oProducto != null)
                                    oMaterial.Descripcion = oProducto.Descripcion;

                                oMaterial.IdObjTecnico = DataProvider.IdObjTecnico;
                                // IdObjEquipamiento ends up 0 when the list has no equipment, and
                                // that 0 chooses the revision-code-only forecast lookup at 152.
                                if (oAlta.listado.IdEquipo != 0)
                                    oMaterial.IdObjEquipamiento = oAlta.listado.IdEquipo;
                                else
                                    oMaterial.IdObjEquipamiento = 0;

                                if (oAlta.listado.oConfig.SyncroprivoLor == 1)
                                {
                                    int idAlmacen = TecnicoNE.GetIdAlmacen();
                                    // An almacen id of 0 is not written, so the material keeps
                                    // whatever IdObjAlmacenprivoLor it had on creation.
                                    if (idAlmacen != 0)
                                        oMaterial.IdObjAlmacenprivoLor = idAlmacen;
                                }

                                // The forecast id found here is passed later to AgregarMovimiento.
                                // It is looked up by revision code and product, and also by
                                // equipment when an equipment is set.
                                int idMaterialPrevision = 0;
                                if (oMaterial.IdObjEquipamiento == 0)
                                    idMaterialPrevision = oMaterialPrevisionNE.GetIdMaterialPrevisionEntidadCodigoRevision(oAlta.listado.oRevisionPlanificada.Codigo, oAlta.listado.IdObjProducto);
                                else
                                    idMaterialPrevision = oMaterialPrevisionNE.GetIdMaterialPrevisionEntidadCodigoRevisionEquipamiento(oAlta.listado.oRevisionPlanificada.Codigo, oMaterial.IdObjEquipamiento, oAlta.listado.IdObjProducto);

                                if (oAlta.listado.IdRevisionEquipo == 0)
                                {
                                    // The adapter is narrowed to rows of this product in this
                                    // revision code. For example, product P1 and code R7 give
                                    // IdObjProducto='P1' AND CodigoRevision='R7'.
                                    oAlta.listado.oAdapter.Filtros = "IdObjProducto='" + EscaparValorFiltro(oAlta.listado.IdObjProducto) + "' AND CodigoRevision='" + EscaparValorFiltro(oAlta.listado.oRevisionPlanificada.Codigo) + "'";
                                    MaterialRevisionGeneral oMaterialGeneral = (MaterialRevisionGeneral)oMaterial;
                                    oMaterialRevisionGeneralNE.Guardar(ref oMaterialGeneral, false, true);
                                }
                                else
                                {
                                    // The numeric ids are appended unquoted. For example, product
                                    // P1, IdRevisionEquipo 12 and IdEquipo 3 give
                                    // IdObjProducto='P1' AND IdObjRevision = 12 AND
                                    // IdObjEquipamiento=3.
                                    oAlta.listado.oAdapter.Filtros = "IdObjProducto='" + EscaparValorFiltro(oAlta.listado.IdObjProducto) + "' AND IdObjRevision = " + oAlta.listado.IdRevisionEquipo.ToString() + " AND  IdObjEquipamiento=" + oAlta.listado.IdEquipo.ToString();
                                    MaterialRevision oMaterialRevision = (MaterialRevision)oMaterial;
                                    oMaterialRevisionNE.Guardar(ref oMaterialRevision, false, true);
                                }

                                // PermitirGuardar is set to true only around
                                // SaveDataSourceChangesRevision and put back to false right after,
                                // both here and at 219.
                                Data.DataService.PermitirGuardar = true;
                                string errorGuardado = "";
                                Data.DataService.SaveDataSourceChangesRevision(ref errorGuardado, 0, false);
                                Data.DataService.PermitirGuardar = false;

                                oAlta.listado.oEquipamientoNE.EstablecerFechaInicioRealRevision(oAlta.idRevision);
                                // The list is refreshed after the commit so that the new line
                                // appears under the filter just set.
                                oAlta.listado.oAdapter.ActualizarListaItems(null);

                                // An empty string means success. Any other text is shown and the
                                // local save at 186 is skipped, but the stock branch below still
                                // runs.
                                string mensaje_error = oMaterialPrevisionNE.ActualizarUnidadesConsumidas(oAlta.listado.IdObjProducto, oAlta.listado.oRevisionPlanificada.Codigo, cantidad);
                                if (mensaje_error != "")
                                {
                                    Consola.MostrarMensaje(mensaje_error, "", 0, true, false, false, false);
                                }

                                if (mensaje_error == "")
                                {
                                    Global.GuardarCambiosLocalesGeneralDirecto(false);
                                }

                                MaterialPrevisionEntidadListadoNE oPrevisionConsumosNE = new MaterialPrevisionEntidadListadoNE();
                                // This is the same condition as the stock checks at the top, so
                                // the movement is only recorded in warehouse mode.
                                if (oAlta.listado.oConfig.SyncroprivoLor == 1 && TecnicoNE.TieneAlmacen())
                                {
                                    // A traceable item with no lots is rejected before the
                                    // first save, so this branch only guards against it.
                                    if ((valor_trazabilidad == 1 || valor_trazabilidad == 2) && oAlta.listado.lotes_seleccionados.Length == 0)
                                    {
                                        Toast.MakeText(oAlta.listado, "Debe seleccionar uno o mas lotes / números de serie para poder añadir el material", ToastLength.Short).Show();
                                    }
                                    else if (oProducto == null)
                                    {
                                        Consola.MostrarMensaje("No se ha encontrado el artículo seleccionado", "", 0, true, false, false, false);
                                    }
                                    else
                                    {
                                        // The same material object is saved a second time, now
                                        // marked as taken from stock. Its IdObjeto is read after
                                        // this save to fetch the sincroId.
                                        oMaterial.DescontadoStock = 1;
                                        string sincroId = "";
                                        if (oAlta.listado.IdRevisionEquipo == 0)
                                        {
                                            MaterialRevisionGeneral oMaterialGeneralStock = (MaterialRevisionGeneral)oMaterial;
                                            oMaterialRevisionGeneralNE.Guardar(ref oMaterialGeneralStock, false, false);
                                            sincroId = oMaterialRevisionGeneralNE.GetSincroId(oMaterial.IdObjeto);
                                        }
                                        else
                                        {
                                            MaterialRevision oMaterialRevisionStock = (MaterialRevision)oMaterial;
                                            oMaterialRevisionNE.Guardar(ref oMaterialRevisionStock, false, false);
                                            sincroId = oMaterialRevisionNE.GetSincroId(oMaterial.IdObjeto);
                                        }

                                        Data.DataService.PermitirGuardar = true;
                                        Data.DataService.SaveDataSourceChangesRevision(ref errorGuardado, 0, false);
                                        Data.DataService.PermitirGuardar = false;

                                        // The movement carries the negated quantity to take stock
                                        // out. For example, 3 units give -3 with 3 as the absolute
                                        // quantity, split across the selected lots and their
                                        // quantities. oProducto was checked for null above.
                                        new MovimientosStockNE().AgregarMovimiento(oProducto.Referencia, -1d * cantidad, oAlta.listado.IdRevisionEquipo,
                                            oAlta.listado.oRevisionPlanificada.Codigo, 100, oMaterial.IdObjeto, sincroId, cantidad,
                                            oAlta.listado.lotes_seleccionados, oAlta.listado.cantidades_seleccionadas, false, false, idMaterialPrevision,
                                            oAlta.listado.oRevisionPlanificada.IdObjCentro, idKit, false);

                                        // For a kit, pending changes in the component-kit table
                                        // are discarded after the movement has been added.
                                        if (idKit != 0)
                                            new StockMovilComponenteKitNE().GetDataTable().RejectChanges();

                                        Global.GuardarCambiosLocalesGeneralDirecto(false);
                                    }
                                }

                                // The dialog is closed on every path through the gate, even when
                                // the consumed-units update returned an error.
                                if (oAlta.listado.dialogAgregarMaterial != null)
                                    oAlta.listado.dialogAgregarMaterial.Dismiss();

                                double uds_consumidas = oPrevisionConsumosNE.GetUnidadesConsumidas(oAlta.listado.IdObjProducto, oAlta.listado.oRevisionPlanificada.Codigo);
                                TextView txtCantidadPrevista = (TextView)oAlta.listado.FindViewById(Resource.Id.txtCantidadPrevista);
                                // The planned-quantity field stays enabled only while nothing has
                                // been consumed against the forecast. Exact equality with 0 is
                                // used.
                                txtCantidadPrevista.Enabled = (uds_consumidas == 0);
                            }
                            else
                            {
                                // The rejection path returns or falls through without closing the
                                // dialog, so the user can correct the lots or the quantity.
                                // Traceable items without lots return first.
                                if ((valor_trazabilidad == 1 || valor_trazabilidad == 2) && oAlta.listado.lotes_seleccionados.Length == 0)
                                {
                                    Toast.MakeText(oAlta.listado, "Debe seleccionar uno o mas lotes / números de serie para poder añadir el material", ToastLength.Short).Show();
                                    return;
                                }

                                // The kit and non-kit messages exclude each other through esKit,
                                // so at most one stock toast is shown.
                                if (!tieneStockComponentes && esKit)
                                {
                                    Toast.MakeText(oAlta.listado, "No hay stock suficiente para uno o mas componentes del kit del material seleccionado: " + oAlta.listado.IdObjProducto + System.Environment.NewLine + "Componentes sin stock: " + componentesSinStock, ToastLength.Short).Show();
                                }

                                // This is reached by a non-kit item under stock control with too
                                // little stock. A non-kit without control would have passed the
                                // gate.
                                if (!tieneStock && !esKit)
                                {
                                    Toast.MakeText(oAlta.listado, "No hay stock suficiente para el material seleccionado: " + oAlta.pIdObjProducto, ToastLength.Short).Show();
                                }
                            }
                        }
                        else
                        {
                            Toast.MakeText(oAlta.listado, "Introduzca la cantidad de material", ToastLength.Short).Show();
                        }
                    }
                    else
                    {
                        Toast.MakeText(oAlta.listado, "Seleccione un material", ToastLength.Short).Show();
                    }
                }
                catch (Exception exc)
                {
                    // Errors go both to the log and to an on-screen message. Nothing already saved
                    // before the failure is undone here.
                    Consola.WriteLine(exc.Message);
                    Consola.MostrarMensaje(exc.Message, "", 0, true, false, false, false);
                }
            }
        }

        private sealed partial class ConfiguracionListado
        {
            /// <summary>
            /// AgregarItem, InicializarListado and EditarItem all switch on this value. Values that
            /// none of them handle do nothing.
            /// </summary>
            public int IdTipoListado;
            /// <summary>
            /// Used only for type 8, where 5 and 7 choose the target activity class and, in
            /// EditarItem, the filter and title.
            /// </summary>
            public int IdSubTipoListado;
            public ImageView imgGuardar;
            /// <summary>
            /// The column expressions passed to the adapter. Their count also sizes the fixed
            /// header in InicializarListado.
            /// </summary>
            public IList<string> oColumnas;
            public string strFiltro;
            public string strOrden;
            public IList<string> oColumnasAlias;
            public bool bSeleccionMultiple;
            public ListadoGeneral<T> listado;
            public GeneralListViewAdapter<T>.EditEventHandler editEventHandler;
            public GeneralListViewAdapter<T>.DeleteEventHandler deleteEventHandler;
            public Action cargarListado;

            /// <summary>
            /// Click handler for adding a row, dispatching on IdTipoListado. Every failure is
            /// reported through Consola.MostrarError.
            /// </summary>
            internal void AgregarItem(object sender, EventArgs e)
            {
                try
                {
                    switch (IdTipoListado)
                    {
                        case 8:
                            // The extras below read CodigoTrabajo, IdObjProducto and IdObjeto from
                            // this freshly constructed object, so they carry whatever its
                            // constructor sets.
                            MaterialPrevisionEntidadListado oMaterialPrevisionEntidadListado = new MaterialPrevisionEntidadListado();

                            Intent activity = new Intent();
                            List<string> str = new List<string>();
                            List<string> stringList = new List<string>();
                            // For subtypes other than 5 or 7, the bare Intent created above is
                            // kept.
                            if (IdSubTipoListado == 5)
                                activity = (new Intent(listado.BaseContext, new ListadoMateriales().Class));
                            if (IdSubTipoListado == 7)
                                activity = (new Intent(listado.BaseContext, new ListadoMaterialesGeneral().Class));
                            // The column expressions and aliases are parallel lists:
                            // "IdObjProducto + Descripcion" shows as Articulo, Observaciones as
                            // Observaciones, and ^Cantidad as ^UD.
                            str.Add("IdObjProducto + Descripcion");
                            str.Add("Observaciones");
                            str.Add("^Cantidad");
                            stringList.Add("Articulo");
                            stringList.Add("Observaciones");
                            stringList.Add("^UD");
                            activity.PutStringArrayListExtra("Columnas", str);
                            activity.PutStringArrayListExtra("ColumnasAlias", stringList);
                            // The opened list runs as type 9, which EditarItem handles together
                            // with 5 and 7 as a material row.
                            activity.PutExtra("IdTipoListado", 9);
                            activity.PutExtra("IdSubTipoListado", IdSubTipoListado);
                            activity.PutExtra("IdRevision", listado.oRevisionPlanificada.IdObjeto);
                            activity.PutExtra("IdRevisionEquipo", listado.IdRevisionEquipo);
                            activity.PutExtra("CodigoRevision", oMaterialPrevisionEntidadListado.CodigoTrabajo);
                            activity.PutExtra("IdZonaDetalle", "0");
                            if (listado.oZona != null)
                                activity.PutExtra("IdZona", listado.oZona.IdObjeto);

                            activity.PutExtra("IdEquipo", listado.IdEquipo);
                            activity.PutExtra("Filtro", "IdObjProducto='" + EscaparValorFiltro(oMaterialPrevisionEntidadListado.IdObjProducto) + "' AND CodigoRevision='" + EscaparValorFiltro(oMaterialPrevisionEntidadListado.CodigoTrabajo) + "'");
                            activity.PutExtra("Orden", "IdObjeto Desc");
                            activity.PutExtra("Titulo", "Previsiones y consumos de Materiales");
                            activity.PutExtra("SeleccionMultiple", false);
                            activity.PutExtra("Layout", Resource.Layout.ListadoGeneral);
                            activity.PutExtra("IdMaterialPrevisionListado", oMaterialPrevisionEntidadListado.IdObjeto);
                            activity.PutExtra("Nuevo", true);

                            // AgregarItem and EditarItem both start the activity with request code
                            // 5002.
                            listado.StartActivityForResult(activity, 5002);

                            try
                            {
                                // Turns off the transition animation. Any exception from it is
                                // ignored so that the activity start already done stands.
                                listado.OverridePendingTransition(0, 0);
                            }
                            catch (Exception)
                            { }
                            break;
                        case 1:
                            listado.AgregarObservacionesTecnico(listado.IdRevisionEquipo);
                            break;
                        case 2:
                            listado.AgregarObservacionesCliente(listado.IdRevisionEquipo);
                            break;
                        case 4: // Materiales retirados
                            int idSeleccionado = listado.oAdapter.getSelectedId();
                            listado.SeleccionarEquipoRetirado(idSeleccionado);
                            break;
                        case 5:
                        case 7:
                            // Marks the dialog as adding a new line. EditarItem sets this flag to
                            // true for edits.
                            listado.editando_material = false;
                            // Adding is allowed when the technician has an almacen or when
                            // SyncroprivoLor is 0, which is the inverse of the guard in
                            // EditarItem.
                            if (TecnicoNE.TieneAlmacen() || listado.oConfig.SyncroprivoLor == 0)
                            {
                                listado.AgregarMaterial(listado.IdRevisionEquipo, "", "", 1d, 0);
                            }
                            else
                            {
                                Consola.MostrarMensaje("No dispone de Almacén definido para realizar Consumos de Material", "", 0, true, false, false, false);
                            }
                            break;
                        case 6:
                            listado.AgregarCorreccion(listado.IdResultadoRevision, listado.IdRevisionEquipo);
                            break;
                    }
                }
                catch (Exception exc)
                {
                    Consola.MostrarError(exc.Message, exc.TargetSite.Name.ToString(), "");
                }
            }

            /// <summary>
            /// Saves the planned units for the selected product. imgGuardar.Tag becomes 0 on entry
            /// and -1 when input is missing or the update fails, so the caller can tell whether the save went ahead.
            /// </summary>
            internal void GuardarPrevision(object sender, EventArgs e)
            {
                try
                {
                    imgGuardar.Tag = 0;

                    MaterialPrevisionEntidadListadoNE oMaterialPrevisionNE = new MaterialPrevisionEntidadListadoNE();

                    TextView txt_cantidad_prevista = (TextView)listado.FindViewById(Resource.Id.txtCantidadPrevista);
                    // If the planned-quantity view is missing, all checks are skipped and the
                    // method goes straight to the local save and the success toast.
                    if (txt_cantidad_prevista != null)
                    {
                        if (listado.IdObjProductoPrevision != "")
                        {
                            // A duplicate check is made only for a new forecast. This return
                            // leaves Tag at 0, because it is neither missing input nor a failed
                            // update.
                            if (listado.bNuevaPrevision && oMaterialPrevisionNE.TienePrevision(listado.IdObjProductoPrevision, listado.oRevisionPlanificada.Codigo, 100))
                            {
                                Consola.MostrarMensaje("El articulo seleccionado ya tiene creada una prevision", "", 0, true, false, false, false);
                                return;
                            }

                            if (txt_cantidad_prevista.Text != "")
                            {
                                double uds_restantes = 0;
                                // Parsed the same way as the material quantity, so "3,5" gives 3.5
                                // and unparsable text throws into the catch below.
                                double uds_totales = System.Convert.ToDouble(txt_cantidad_prevista.Text.Replace(",", "."), System.Globalization.CultureInfo.InvariantCulture);
                                // The remaining units come back by ref. A non-empty return is the
                                // error text to show.
                                string mensaje_error = oMaterialPrevisionNE.ActualizarUnidadesPrevistas(listado.IdObjProductoPrevision,
                                    listado.oRevisionPlanificada.Codigo, 100, uds_totales, ref uds_restantes);
                                if (mensaje_error != "")
                                {
                                    Consola.MostrarMensaje(mensaje_error, "", 0, true, false, false, false);

                                    imgGuardar.Tag = -1;

                                    return;
                                }

                                // This point is only reached with an empty message, so the local
                                // save, the cleared new-forecast flag and the UI update below all
                                // run.
                                if (mensaje_error == "")
                                {
                                    Global.GuardarCambiosLocalesGeneralDirecto(false);
                                }


                                if (mensaje_error == "")
                                {
                                    listado.bNuevaPrevision = false;
                                }

                                if (mensaje_error == "")
                                {
                                    ((TextView)listado.FindViewById(Resource.Id.txtUnidadesRestantes)).Text = String.Format("{0:0.00}", uds_restantes);
                                    txt_cantidad_prevista.Text = String.Format("{0:0.00}", uds_totales);

                                    ((Spinner)listado.FindViewById(Resource.Id.spProductoPrevision)).Enabled = false;
                                    ImageView imgListBuscarActivo = (ImageView)listado.FindViewById(2131231083);
                                    if (imgListBuscarActivo != null)
                                        imgListBuscarActivo.Visibility = ViewStates.Gone;

                                    ImageView imgBuscarCodigoQR = (ImageView)listado.FindViewById(2131231080);
                                    if (imgBuscarCodigoQR != null)
                                        imgBuscarCodigoQR.Visibility = ViewStates.Gone;
                                }
                            }
                            else
                            {
                                Consola.MostrarMensaje("Introduzca las unidades previstas para el material", "", 0, true, false, false, false);

                                imgGuardar.Tag = -1;

                                return;
                            }
                        }
                        else
                        {
                            Consola.MostrarMensaje("Seleccione un material para poder guardar la prevision del mismo", "", 0, true, false, false, false);

                            imgGuardar.Tag = -1;

                            return;
                        }
                    }

                    //-- Guardar Grabaciones Local
                    Global.GuardarCambiosLocalesGeneralDirecto(false);

                    Toast.MakeText(listado, "Datos guardados correctamente", ToastLength.Short).Show();
                }
                catch (Exception exc)
                {
                    // Unlike the other handlers, errors here are only logged, and imgGuardar.Tag
                    // keeps the value it had when the exception happened.
                    Datos.Consola.WriteLine(exc.Message);
                }
            }

            /// <summary>
            /// This must run before InicializarListado, which reads listado.adapter.
            /// </summary>
            internal void CrearAdapter()
            {
                // The previous revisions come packed in the filter (centre.date.periodicity, order "personal"),
                // which their NE reads from the server.
                List<T> oItems = IdTipoListado == (int)TipoListado.RevisionesAnteriores ? (new RevisionHistoricoCentroNE().GetAll(strFiltro, strOrden) as List<T> ?? new List<T>()) : null;
                listado.adapter = new GeneralListViewAdapter<T>(listado, listado, oColumnas, strFiltro, strOrden, "", oItems, listado._seleccion_multiple, oColumnasAlias);
                // The view setup is posted to the UI thread because InicializarListado touches
                // views, the ListView and the window.
                listado.RunOnUiThread(InicializarListado);
            }

            internal void InicializarListado()
            {
                try
                {
                    listado.lstGeneral = (ListView)listado.FindViewById(Resource.Id.lstListado);
                    listado.lstGeneral.ViewTreeObserver.GlobalLayout += Global.OnGlobalLayoutWithPosition;
                    // oAdapter and adapter refer to the same adapter object, and the handlers in
                    // this document use oAdapter.
                    listado.oAdapter = listado.adapter;
                    View decorView = listado.Window.DecorView;
                    listado.oAdapter.SeleccionMultiple = bSeleccionMultiple;
                    listado.oAdapter.TextoCheck = "Com.";
                    // The fixed header is built with one cell per column expression, inside
                    // llCabeceraListado of the decor view.
                    listado.oAdapter.CreateFixedHeader(oColumnas.Count, decorView, Resource.Id.llCabeceraListado);
                    listado.lstGeneral.Adapter = listado.adapter;
                    listado.lstGeneral.ItemClick += listado.listView_ItemClick;
                    listado.oAdapter.NotifyDataSetChanged();
                    listado.oAdapter.FontSizeCabecera = 13f;

                    // Types 3, 4 and 8 hide icons 1 and 2. Type 8 then shows them again with its
                    // own Icono1 and hides icon 3, so the net result for 8 is icons 1 and 2
                    // visible.
                    if (IdTipoListado == 3 || IdTipoListado == 4 || IdTipoListado == 8)
                    {
                        listado.oAdapter.MostrarIcono1 = false;
                        listado.oAdapter.MostrarIcono2 = false;
                    }

                    if (IdTipoListado == 8)
                    {
                        listado.oAdapter.Icono1 = listado.Resources.GetDrawable(2131165433);
                        listado.oAdapter.MostrarIcono1 = true;
                        listado.oAdapter.MostrarIcono2 = true;
                        listado.oAdapter.MostrarIcono3 = false;
                    }

                    // Sets each check from the stored correction. The event parameter is the
                    // correction id, Completado 0 means unchecked and any other value means
                    // checked. Exceptions are swallowed, so a missing correction leaves the check
                    // as it was.
                    listado.oAdapter.SetCheckEvent += (object sender, EventArgs e) =>
                    {
                        try
                        {
                            int idCorreccion = (int)((ListadoEventArgs)e).Parameter;
                            byte completado = listado.oResultadoRevisionCorreccionNE.GetByID(idCorreccion.ToString()).Completado;
                            CheckedTextView check = (CheckedTextView)sender;
                            if (completado == 0)
                                check.Checked = false;
                            else
                                check.Checked = true;
                        }
                        catch (Exception)
                        {
                        }
                    };

                    // The check state is written back as Completado 1 or 0 only when the list is
                    // editable. Otherwise nothing is saved, and the visible check is not reverted
                    // here.
                    listado.oAdapter.CheckEvent += (object sender, EventArgs e) =>
                    {
                        try
                        {
                            if (listado.bEditable)
                            {
                                int idCorreccion = (int)((ListadoEventArgs)e).Parameter;
                                ResultadoRevisionCorreccion oCorreccion = listado.oResultadoRevisionCorreccionNE.GetByID(idCorreccion.ToString());
                                if (((CheckedTextView)sender).Checked)
                                    oCorreccion.Completado = 1;
                                else
                                    oCorreccion.Completado = 0;

                                listado.oResultadoRevisionCorreccionNE.Guardar(ref oCorreccion, true, false);
                            }
                        }
                        catch (Exception)
                        {
                        }
                    };

                    // Edits go to EditarItem, which uses the same IdTipoListado, and deletes go to
                    // listado.OnItemClick.
                    listado.oAdapter.EditEvent += EditarItem;
                    listado.oAdapter.DeleteEvent += listado.OnItemClick;
                }
                catch (Exception exc)
                {
                    Consola.MostrarError(exc.Message, exc.TargetSite.Name.ToString() + " en " + exc.Source.ToString(), "");
                }
                finally
                {
                    // The progress bar is finished even when the setup threw.
                    listado.FinalizarProgressBar();
                }
            }

            /// <summary>
            /// The type of args.Parameter depends on the case: the forecast row for 8, an
            /// observation for 1 and 2, an IMaterial for 5, 7 and 9, and a correction for 6. A
            /// mismatched type throws here, with no catch in this method.
            /// </summary>
            internal void EditarItem(object sender, EventArgs e)
            {
                ListadoEventArgs args = (ListadoEventArgs)e;

                switch (IdTipoListado)
                {
                    case 8:
                        // Unlike AgregarItem, the extras here come from the tapped forecast row.
                        MaterialPrevisionEntidadListado oMaterialPrevisionEntidadListado = (MaterialPrevisionEntidadListado)args.Parameter;

                        Intent activity = new Intent();
                        List<string> str = new List<string>();
                        List<string> stringList = new List<string>();
                        if (IdSubTipoListado == 5)
                            activity = (new Intent(listado.BaseContext, new ListadoMateriales().Class));
                        if (IdSubTipoListado == 7)
                            activity = (new Intent(listado.BaseContext, new ListadoMaterialesGeneral().Class));
                        str.Add("IdObjProducto + Descripcion");
                        str.Add("Observaciones");
                        str.Add("^Cantidad");
                        stringList.Add("Articulo");
                        stringList.Add("Observaciones");
                        stringList.Add("^UD");
                        activity.PutStringArrayListExtra("Columnas", str);
                        activity.PutStringArrayListExtra("ColumnasAlias", stringList);
                        activity.PutExtra("IdTipoListado", 9);
                        activity.PutExtra("IdRevision", listado.oRevisionPlanificada.IdObjeto);
                        activity.PutExtra("IdRevisionEquipo", listado.IdRevisionEquipo);
                        activity.PutExtra("CodigoRevision", oMaterialPrevisionEntidadListado.CodigoTrabajo);
                        activity.PutExtra("IdZonaDetalle", "0");
                        // IdZona is always 0 here, and no IdSubTipoListado extra is added, unlike
                        // in AgregarItem.
                        activity.PutExtra("IdZona", 0);
                        activity.PutExtra("IdEquipo", listado.IdEquipo);
                        activity.PutExtra("Orden", "IdObjeto Desc");
                        // Subtype 5 filters by equipment revision and equipment. Any other subtype
                        // filters by revision code, with the same shapes as the filters in
                        // GuardarMaterial.
                        if (IdSubTipoListado == 5)
                        {
                            activity.PutExtra("Filtro", "IdObjProducto='" + EscaparValorFiltro(oMaterialPrevisionEntidadListado.IdObjProducto) + "' AND IdObjRevision = " + listado.IdRevisionEquipo.ToString() + " AND  IdObjEquipamiento=" + listado.IdEquipo.ToString());
                            activity.PutExtra("Titulo", "Previsiones y consumos de Materiales de Equipamiento");
                        }
                        else
                        {
                            activity.PutExtra("Filtro", "IdObjProducto='" + EscaparValorFiltro(oMaterialPrevisionEntidadListado.IdObjProducto) + "' AND CodigoRevision='" + EscaparValorFiltro(listado.oRevisionPlanificada.Codigo) + "'");
                            activity.PutExtra("Titulo", "Previsiones y consumos de Materiales");
                        }
                        activity.PutExtra("SeleccionMultiple", false);
                        activity.PutExtra("Layout", Resource.Layout.ListadoGeneral);
                        activity.PutExtra("IdMaterialPrevisionListado", oMaterialPrevisionEntidadListado.IdObjeto);
                        // Nuevo false tells the opened list that an existing forecast is being
                        // edited. AgregarItem sends true.
                        activity.PutExtra("Nuevo", false);

                        listado.StartActivityForResult(activity, 5002);

                        try
                        {
                            listado.OverridePendingTransition(0, 0);
                        }
                        catch (Exception)
                        { }
                        break;
                    case 1:
                        listado.EditarObservacionTecnico((ObservacionRevisionTecnico)args.Parameter);
                        break;
                    case 2:
                        listado.EditarObservacionCliente((ObservacionRevisionCliente)args.Parameter);
                        break;
                    case 5:
                    case 7:
                    case 9:
                        // Any open material dialog is closed first, so the edit opens a fresh one.
                        if (listado.dialogAgregarMaterial != null)
                            listado.dialogAgregarMaterial.Dismiss();

                        if (!TecnicoNE.TieneAlmacen() && listado.oConfig.SyncroprivoLor == 1)
                        {
                            Consola.MostrarMensaje("No dispone de Almacén definido para realizar Consumos de Material", "", 0, true, false, false, false);
                            return;
                        }

                        listado.editando_material = true;
                        // The edited material is kept on listado, and the editing flag marks the
                        // next dialog save as an edit.
                        listado.oMaterialRevisionEditado = (IMaterial)args.Parameter;

                        if (listado.oConfig.SyncroprivoLor == 1 && TecnicoNE.TieneAlmacen())
                        {
                            string IdObjProducto = listado.oMaterialRevisionEditado.IdObjProducto;

                            //--- Obtener si hay stock para este material ---
                            int valor_trazabilidad = new StockMovilNE().GetTrazabilidad(IdObjProducto);

                            // The lots and quantities are built from the same row list, so index i
                            // points to matching entries. This replaces any previous lot selection
                            // on listado.
                            List<DataRow> lotes_material = new LoteNsDocumentoMaterialNE().GetLotesDocumento(IdObjProducto,
                                listado.IdRevisionEquipo, 100);
                            listado.lotes_seleccionados = lotes_material.Select(l => l.Field<string>("CodigoLote")).ToList().ToArray();
                            listado.cantidades_seleccionadas = lotes_material.Select(l => l.Field<double>("Cantidad")).ToList().ToArray();

                            string descripcion_lotes_seleccionados = "";
                            int i = 0;
                            // With trazabilidad 1, each lot shows its quantity; otherwise only
                            // codes are listed, and rows with quantity 0 or less are skipped. For
                            // example, lots A 2, B 0 and C 1.5 give "A (2), C (1.5)" for 1 and "A,
                            // C" otherwise. The quantities use the current culture, so 1.5 can
                            // appear as 1,5.
                            foreach (string lote in listado.lotes_seleccionados)
                            {
                                if (valor_trazabilidad == 1)
                                {
                                    if (listado.cantidades_seleccionadas[i] > 0)
                                    {
                                        if (descripcion_lotes_seleccionados != "")
                                            descripcion_lotes_seleccionados += ", " + lote + " (" + listado.cantidades_seleccionadas[i] + ")";
                                        else
                                            descripcion_lotes_seleccionados = lote + " (" + listado.cantidades_seleccionadas[i] + ")";
                                    }
                                }
                                else
                                if (listado.cantidades_seleccionadas[i] > 0)
                                {
                                    if (descripcion_lotes_seleccionados != "")
                                        descripcion_lotes_seleccionados += ", " + lote;
                                    else
                                        descripcion_lotes_seleccionados = lote;
                                }

                                i++;
                            }

                            // In warehouse mode the dialog receives the product and the lot
                            // summary, and the method returns so that the plain call below is
                            // skipped.
                            listado.EditarMaterialRevision((IMaterial)args.Parameter, IdObjProducto, descripcion_lotes_seleccionados, 0);
                            return;
                        }

                        // Outside warehouse mode the dialog opens with an empty product and an
                        // empty lot summary.
                        listado.EditarMaterialRevision((IMaterial)args.Parameter, "", "", 0);
                        break;
                    case 6:
                        listado.EditarCorreccion((ResultadoRevisionCorreccion)args.Parameter, listado.IdResultadoRevision);
                        break;
                }
            }
        }
    }
}
