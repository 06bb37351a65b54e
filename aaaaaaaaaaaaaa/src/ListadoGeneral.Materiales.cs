/*
 * Handles the material and correction actions of the generic list activity: editing a material
 * already recorded against a revision, deleting one after confirmation, changing a correction
 * result, adding planned material, and adding an equipment to a pickup. Each action opens a dialog
 * whose button handlers are lambdas that read the activity's fields when tapped, above all
 * IdObjProducto, IdRevisionEquipo, oRevisionPlanificada and oConfig. A confirmed change is saved
 * through its business object and then flushed with DataService.SaveDataSourceChangesRevision
 * while DataService.PermitirGuardar is true. When oConfig.SyncroprivoLor is Isif19 or Movilshop
 * and the technician has a warehouse, stock is checked before an edit and stock movements are
 * recorded after an edit or delete. The edit, delete, correction and planned-material paths
 * refresh oAdapter after a successful change.
 */
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.Graphics;
using Android.OS;
using Android.Views;
using Android.Widget;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using BaseNegocio;
using Entidades;
using Negocio;
using System.Data;
using Newtonsoft.Json;
using Android.Text;
using Random = System.Random;
using static aaaaaaaaaaaaaa.Global;
using Data;
using Android.Graphics.Drawables;

using CheckBox = Android.Widget.CheckBox;
using Android.Runtime;

namespace aaaaaaaaaaaaaa
{
    public partial class ListadoGeneral<T> : Activity
    {
        // The state of the list screen, read and set by its pieces and their handlers.
        private RevisionPlanificadaTecnico oRevisionPlanificada;
        /// <summary>
        /// Used here only to run DataProvider.VerificarDataSourceRevision before a material edit;
        /// when null, that check is skipped.
        /// </summary>
        private Zona oZona;
        private TipoEquipamiento oTipoEquipamientoSistema;
        private ConfigApp oConfig;
        /// <summary>
        /// oAdapter is the adapter whose ActualizarListaItems is called after each successful
        /// change in this file, so the list shows the saved data.
        /// </summary>
        private GeneralListViewAdapter<T> adapter, oAdapter;
        private ListView lstGeneral;
        /// <summary>
        /// dialogAgregarMaterial and dialogConfirmacion are replaced on every button tap that opens
        /// them, and the lambdas read the field when they run rather than capturing it, so they
        /// always act on the most recently opened dialog.
        /// </summary>
        private Dialog dialogAgregarMaterial, dialogConfirmacion, dialogBuscar;
        private EquipamientoNE oEquipamientoNE = new EquipamientoNE();
        /// <summary>
        /// Static in a generic class, so one instance is shared by every ListadoGeneral&lt;T&gt;
        /// with the same T.
        /// </summary>
        private static ProductoNE oProductoNE = new ProductoNE();
        private Negocio.ResultadoRevisionCorreccionNE oResultadoRevisionCorreccionNE = new Negocio.ResultadoRevisionCorreccionNE();
        private List<Producto> oListProductos;
        private List<Entidades.ResultadoRevisionCorreccion> oResultadosCorrecciones;
        private List<Entidades.Correccion> oListCorrecciones;
        private IMaterial oMaterialRevisionEditado;
        /// <summary>
        /// Code of the product currently chosen in the material dialog; an empty string means no
        /// product is chosen, and each confirm handler refuses to save in that case.
        /// </summary>
        private string IdObjProducto = "", IdObjProductoPrevision = "";
        /// <summary>
        /// Parallel arrays of lot codes and quantities passed together to
        /// MovimientosStockNE.AgregarMovimiento; the delete handler overwrites both from the
        /// document's lots, and the edit handler passes whatever they currently hold.
        /// </summary>
        private string[] lotes_seleccionados;
        private double[] cantidades_seleccionadas;
        /// <summary>
        /// IdRevisionEquipo selects the material kind throughout: 0 means general revision material
        /// (MaterialRevisionGeneral), any other value means material of an equipment revision
        /// (MaterialRevision). IdObjCorreccion holds the spinner's choice, with 0 meaning none.
        /// </summary>
        private int IdTipoListado, IdSubTipoListado, IdRevision, IdRevisionEquipo, IdResultadoRevision, IdEquipo, IdObjEquipamiento, IdEntidad, IdObjCorreccion;
        /// <summary>
        /// ver_boton_recoger is set to true once an equipment has been added to a pickup.
        /// </summary>
        private bool bEditable = true, _seleccion_multiple, editando_material, bNuevaPrevision, ver_boton_recoger, bRiesgoAsumido, bNoTieneError, bBloquearOperacion;
        private string sMensajeRiesgo = "";
        /// <summary>
        /// Returns the application-wide context, not this activity, for calls that need a context
        /// outliving the screen.
        /// </summary>
        private Android.Content.Context applicationContext
        {
            get { return Application.Context; }
        }

        /// <summary>
        /// Only wires the confirm and cancel buttons of a dialog the caller builds and shows; the
        /// dialogConfirmacion parameter hides the field of the same name. The pickup is identified
        /// by the "IdObjeto" column of oRecogidaDataRow.
        /// </summary>
        private void AgregarEquipoRecogida(int IdEquipo, DataRow oRecogidaDataRow, Negocio.RecogidaNE oRecogidaNE, Dialog dialogConfirmacion, Button buttonConfirmar, Button buttonCancelar)
        {
            buttonConfirmar.Click += (object a, EventArgs b) =>
            {
                // If the equipment cannot be found, nothing is added and the user sees an error
                // message instead.
                DataRow oEquipamiento = oRecogidaNE.GetEquipamiento(IdEquipo);

                if (oEquipamiento != null)
                {
                    // The equipment is added, its completion set to 1 and the pickup started, in
                    // that order, all against the same pickup id.
                    oRecogidaNE.AgregarEquipo(oRecogidaDataRow.Field<int>("IdObjeto"), oEquipamiento, false, false, false);
                    oRecogidaNE.ActualizarCompletado(oRecogidaDataRow.Field<int>("IdObjeto"), IdEquipo, (byte)1);
                    oRecogidaNE.ComenzarRecogida(oRecogidaDataRow.Field<int>("IdObjeto"));
                    ver_boton_recoger = true;

                    // After a successful add the user is asked whether to leave a replacement
                    // equipment; "Yes" opens the pickup screen and "No" only closes the question.
                    Dialog dialogConfirmacionDejarEquipoSustitucion = new TelratorDialog(this, (int)TelratorDialog.TipoDialogo.Cualquiera);
                    dialogConfirmacionDejarEquipoSustitucion.SetTitle("Telrator");
                    dialogConfirmacionDejarEquipoSustitucion.SetCancelable(true);
                    dialogConfirmacionDejarEquipoSustitucion.SetContentView(Resource.Layout.dialogo_confirmacion_si_no);
                    ((TextView)dialogConfirmacionDejarEquipoSustitucion.FindViewById(Resource.Id.txtConfirmacionPregunta)).Text = "¿Desea dejar un equipo de sustitución?";

                    ((Button)dialogConfirmacionDejarEquipoSustitucion.FindViewById(Resource.Id.btnConfirmacionSi)).Click += (object c, EventArgs d) =>
                    {
                        try
                        {
                            dialogConfirmacionDejarEquipoSustitucion.Dismiss();
                            // The pickup is reloaded by id so the pickup screen opens with the
                            // just-added equipment; any failure is only logged, and the question
                            // dialog is already closed by then.
                            ListadoRecogidaEntrega<Entidades.Recogida>.EntrarRecogida(oRecogidaNE.GetByID(oRecogidaDataRow.Field<int>("IdObjeto").ToString()), this, false, 1000);
                        }
                        catch (Exception ex)
                        {
                            Consola.WriteLine(ex.ToString());
                        }
                    };

                    ((Button)dialogConfirmacionDejarEquipoSustitucion.FindViewById(Resource.Id.btnConfirmacionNo)).Click += (object c, EventArgs d) =>
                    {
                        dialogConfirmacionDejarEquipoSustitucion.Dismiss();
                    };

                    dialogConfirmacionDejarEquipoSustitucion.Show();
                }
                else
                {
                    Consola.WriteLine("No se puedo agregar el equipo " + IdEquipo.ToString() + " a la recogida " + oRecogidaDataRow.Field<int>("IdObjeto").ToString());
                    Consola.MostrarMensaje("No se pudo añadir el equipo a la recogida");
                }

                // Runs on both the success and failure branch; the follow-up question was shown
                // first, so it stays on screen after the original confirmation closes.
                dialogConfirmacion.Dismiss();
            };

            buttonCancelar.Click += (object a, EventArgs b) =>
            {
                dialogConfirmacion.Dismiss();
            };
        }

        /// <summary>
        /// Edits an existing revision material: the tapped icon's Tag carries the IMaterial. The
        /// dialog is filled by CargarDialogAgregarMaterial in "responder" mode, and the confirm
        /// lambda does the stock checks, saves, updates consumed units and records stock movements.
        /// </summary>
        private void ButtonAgregarMaterialRevision_Click(object sender, EventArgs e)
        {
            try
            {
                ImageView ButtonAgregarMaterialRevision = (ImageView)sender;
                IMaterial pMaterialRevision = (IMaterial)ButtonAgregarMaterialRevision.Tag;
                Negocio.MaterialPrevisionEntidadListadoNE oMaterialPrevisionEntidadListadoNE = new Negocio.MaterialPrevisionEntidadListadoNE();

                // Stamps the current equipment revision on the material before the dialog uses it,
                // so later saves attach it to this revision.
                pMaterialRevision.IdRevisionEquipo = IdRevisionEquipo;

                dialogAgregarMaterial = new Dialog(this);
                dialogAgregarMaterial.RequestWindowFeature((int)WindowFeatures.NoTitle);
                // Not cancelable, so only the cancel button closes it; that button also releases
                // the rotation lock taken just before Show.
                dialogAgregarMaterial.SetCancelable(false);

                CargarDialogAgregarMaterial(pMaterialRevision, oMaterialPrevisionEntidadListadoNE, "responder");

                ((Button)dialogAgregarMaterial.FindViewById(Resource.Id.button_cancelar)).Click += (object a, EventArgs b) =>
                {
                    aaaaaaaaaaaaaa.Global.QuitarFijacionRotacion(this);
                    dialogAgregarMaterial.Dismiss();
                };

                // Captured by the stock query lambda; it is assigned later, before the dialog is
                // shown, so a tap sees the material's product as it was when the dialog opened.
                string pIdObjProducto = null;

                ((Button)dialogAgregarMaterial.FindViewById(Resource.Id.button_consulta_stock)).Click += (object a, EventArgs b) =>
                {
                    try
                    {
                        // Looks up the stock row for that product and, when found, opens the
                        // serial/lot view on top of this dialog; errors are ignored and the dialog
                        // stays as it is.
                        DataRow oStockArticulo = new StockMovilNE().GetStockArticulo(pIdObjProducto);

                        if (oStockArticulo != null)
                        {
                            ConsultaStock.VerNroSerieLotes(this, oStockArticulo.Field<int>("IdObjeto"), true, true, dialogAgregarMaterial, true, IdRevisionEquipo);
                        }
                    }
                    catch (Exception)
                    {

                    }
                };

                EditText txt_cantidad = (EditText)dialogAgregarMaterial.FindViewById(Resource.Id.txt_cantidad);
                EditText txtMarca = (EditText)dialogAgregarMaterial.FindViewById(Resource.Id.txtMarca);
                EditText txtModelo = (EditText)dialogAgregarMaterial.FindViewById(Resource.Id.txtModelo);
                EditText editor = (EditText)dialogAgregarMaterial.FindViewById(Resource.Id.editor);

                ((Button)dialogAgregarMaterial.FindViewById(Resource.Id.button_confirmar)).Click += (object a, EventArgs b) =>
                {
                    // Filled by ActualizarComponentesKitPedidoVenta through ref; it stays 0 when
                    // the stock mode is not active, and 0 also skips the kit-component rollback
                    // below.
                    int idAlmacen = 0;

                    try
                    {
                        // Validation order is product, then quantity; each failure shows a toast
                        // and leaves the dialog open for correction.
                        if (IdObjProducto != "")
                        {
                            if (txt_cantidad.Text != "")
                            {
                                if (oZona != null)
                                {
                                    // The revision data source is checked for the zone before the
                                    // material tables are used.
                                    DataProvider.VerificarDataSourceRevision(oRevisionPlanificada, oZona.IdObjeto);
                                }

                                Negocio.MaterialRevisionNE oMaterialRevisionNE = new Negocio.MaterialRevisionNE();
                                Negocio.MaterialRevisionGeneralNE oMaterialRevisionGeneralNE = new Negocio.MaterialRevisionGeneralNE();

                                if (IdRevisionEquipo == 0)
                                {
                                    oMaterialRevisionGeneralNE.GetDataTable();
                                }
                                else
                                {
                                    oMaterialRevisionNE.GetDataTable();
                                }


                                // Commas become dots and parsing uses the invariant culture, so
                                // "2,5" and "2.5" both give 2.5; text that still isn't a number
                                // throws and its message is shown.
                                double cantidad = Convert.ToDouble(txt_cantidad.Text.Replace(",", "."), System.Globalization.CultureInfo.InvariantCulture);
                                string idMaterial = pMaterialRevision.IdObjProducto;
                                double cantidadAnterior = pMaterialRevision.Cantidad;
                                // Only the change in quantity moves stock: editing 3 units to 5
                                // gives 2, and editing 5 to 3 gives -2.
                                double cantidadSuma = cantidad - cantidadAnterior;

                                if (idMaterial != IdObjProducto) //si el material nuevo es diferente al que habia
                                {
                                    cantidadSuma = cantidad; //Si el material es distinto, la cantidad a poner en el stock negativo se suma
                                }

                                bool tieneStock = true;
                                bool controlaStock = false;
                                bool stockOK = true;
                                string componentesSinStock = "";
                                bool esKit = false;

                                if (oConfig.SyncroprivoLor == (int)TipoprivoLor.Isif19 || oConfig.SyncroprivoLor == (int)TipoprivoLor.Movilshop)
                                {
                                    // Stock checks run only with a warehouse and a non-zero
                                    // change; Math.Abs means a reduction is checked too, e.g. 5 to
                                    // 3 checks 2 units. With no checks, the defaults below let the
                                    // save go through.
                                    if (TecnicoNE.TieneAlmacen() == true && Math.Abs(cantidadSuma) > 0)
                                    {
                                        //aquí realizar todas las comprobaciones
                                        var oStockNE = new StockMovilNE();

                                        #region ActualizarComponentesKitPedidoVenta

                                        var res = "";

                                        // A non-empty res aborts the whole edit before anything is
                                        // saved, leaving the dialog open.
                                        oStockNE.ActualizarComponentesKitPedidoVenta(IdObjProducto, oRevisionPlanificada.Codigo, oRevisionPlanificada.IdObjEntidad, ref idAlmacen, ref res);

                                        if (!string.IsNullOrEmpty(res))
                                        {
                                            Consola.MostrarMensaje(res);
                                            return;
                                        }

                                        #endregion

                                        // Whether the product is stock-controlled and whether
                                        // there is stock for the size of the change; for a kit,
                                        // its components are checked with the signed change and
                                        // the warehouse just found.
                                        controlaStock = oStockNE.GetControlStock(IdObjProducto);
                                        tieneStock = oStockNE.TieneStock(IdObjProducto, Math.Abs(cantidadSuma));

                                        if (oStockNE.TieneKit(IdObjProducto))
                                        {
                                            esKit = true;
                                            //hay que comprobar también los materiales de los kits
                                            stockOK = oStockNE.TieneStockComponentes(IdObjProducto, ref componentesSinStock, cantidadSuma, idAlmacen);
                                        }
                                    }
                                }

                                String marc1 = ""; String mode1 = "";

                                // Both fields get a 100-character length filter and a
                                // TextInputFilter before their text is read as brand and model.
                                txtMarca = (EditText)dialogAgregarMaterial.FindViewById(Resource.Id.txtMarca);
                                txtModelo = (EditText)dialogAgregarMaterial.FindViewById(Resource.Id.txtModelo);

                                txtMarca.SetFilters(new IInputFilter[] { new InputFilterLengthFilter(100), new TextInputFilter() });
                                txtModelo.SetFilters(new IInputFilter[] { new InputFilterLengthFilter(100), new TextInputFilter() });

                                marc1 = txtMarca.Text;
                                mode1 = txtModelo.Text;

                                // Saves when: a non-kit has stock, or a kit has all components in
                                // stock, or a non-kit is not stock-controlled. E.g. a kit with one
                                // short component has stockOK false and fails whatever tieneStock
                                // is.
                                if (tieneStock == true && esKit == false
                                    || ((esKit == true && stockOK == true) || (controlaStock == false && esKit == false)))
                                {

                                    pMaterialRevision.Observaciones = editor.Text;
                                    pMaterialRevision.IdObjProducto = IdObjProducto;
                                    pMaterialRevision.Cantidad = cantidad;
                                    pMaterialRevision.Marca = marc1;
                                    pMaterialRevision.Modelo = mode1;
                                    // The first save marks the stock as not yet taken; the
                                    // warehouse path below saves again with 1 once the movements
                                    // are recorded.
                                    pMaterialRevision.DescontadoStock = (byte)0;
                                    pMaterialRevision.CodigoRevision = oRevisionPlanificada.Codigo;

                                    // The description is refreshed from the product found by code;
                                    // if none is found, the old description stays.
                                    Producto oProducto = oProductoNE.GetByCodigo(IdObjProducto.ToString());
                                    if (oProducto != null)
                                    {
                                        var desc = oProducto.Descripcion;
                                        pMaterialRevision.Descripcion = desc;
                                    }

                                    Negocio.MaterialPrevisionEntidadListadoNE oMaterialPrevisionEntidadNE = new Negocio.MaterialPrevisionEntidadListadoNE();

                                    int idMaterialPrevisionEntidad = 0;
                                    // A material without equipment (0) is matched to its planned
                                    // entry by revision code and product; otherwise the equipment
                                    // is part of the key too.
                                    if (pMaterialRevision.IdObjEquipamiento == 0)
                                    {
                                        idMaterialPrevisionEntidad = oMaterialPrevisionEntidadNE.GetIdMaterialPrevisionEntidadCodigoRevision(oRevisionPlanificada.Codigo, IdObjProducto);
                                    }
                                    else
                                    {
                                        idMaterialPrevisionEntidad = oMaterialPrevisionEntidadNE.GetIdMaterialPrevisionEntidadCodigoRevisionEquipamiento(oRevisionPlanificada.Codigo, pMaterialRevision.IdObjEquipamiento, IdObjProducto);
                                    }


                                    // The cast must match IdRevisionEquipo: 0 holds a
                                    // MaterialRevisionGeneral, any other value a MaterialRevision.
                                    if (IdRevisionEquipo == 0)
                                    {
                                        MaterialRevisionGeneral oMaterialRevision = (MaterialRevisionGeneral)pMaterialRevision;
                                        oMaterialRevisionGeneralNE.Guardar(ref oMaterialRevision);
                                    }
                                    else
                                    {
                                        MaterialRevision oMaterialRevision = (MaterialRevision)pMaterialRevision;
                                        oMaterialRevisionNE.Guardar(ref oMaterialRevision);
                                    }


                                    // The save to the revision data source happens only while
                                    // DataService.PermitirGuardar is true, so it is switched on
                                    // just for this call.
                                    DataService.PermitirGuardar = true;
                                    string sMensajeError = "";
                                    DataService.SaveDataSourceChangesRevision(ref sMensajeError);
                                    DataService.PermitirGuardar = false;

                                    //Actualizar el registro correspondiente en el fichero de cambios pendientes de tecnico
                                    DataTable oTablaCambiosPendientes = GestorArchivos.GetTablaCambiosRevisionPendientes(DataProvider.IdObjTecnico, "MaterialRevision");
                                    // The pending-changes table is searched by its primary key,
                                    // the material's IdObjeto; only an existing row is updated,
                                    // and no row is added.
                                    if (oTablaCambiosPendientes != null && oTablaCambiosPendientes.Rows.Contains(pMaterialRevision.IdObjeto))
                                    {
                                        DataRow oDataRow = oTablaCambiosPendientes.Rows.Find(pMaterialRevision.IdObjeto);
                                        oDataRow["observaciones"] = pMaterialRevision.Observaciones;
                                        oDataRow["cantidad"] = pMaterialRevision.Cantidad;
                                        oDataRow["IdObjProducto"] = pMaterialRevision.IdObjProducto;
                                        GestorArchivos.GuardarArchivoCambiosRevisionPendientes(DataProvider.IdObjTecnico, oTablaCambiosPendientes);
                                    }


                                    // Consumed units move by the change: same product 3 to 5 adds
                                    // 2; product A with 3 changed to B with 5 adds 5 to B, then
                                    // the next call takes 3 from A.
                                    string retorno = oMaterialPrevisionEntidadNE.ActualizarUnidadesConsumidas(IdObjProducto,
                                                                                                                    oRevisionPlanificada.Codigo,
                                                                                                                    cantidadSuma);


                                    if (retorno == "" && idMaterial != IdObjProducto)
                                    {
                                        retorno = oMaterialPrevisionEntidadNE.ActualizarUnidadesConsumidas(idMaterial, oRevisionPlanificada.Codigo, -1 * cantidadAnterior);
                                    }

                                    if (retorno != "")
                                    {
                                        Consola.MostrarMensaje(retorno);
                                    }

                                    // The local save runs only when the consumed-units update
                                    // returned no message.
                                    if (retorno == "")
                                    {
                                        GuardarCambiosLocalesGeneralDirecto(false);
                                    }


                                    if (oConfig.SyncroprivoLor == (int)TipoprivoLor.Isif19 || oConfig.SyncroprivoLor == (int)TipoprivoLor.Movilshop)
                                    {
                                        if (TecnicoNE.TieneAlmacen() == true)
                                        {
                                            string id_movimiento_sincroLocal = "", id_movimiento_sincroTelevisor = "";
                                            TextView textViewIdVisitaPedidoXSincroId = (TextView)dialogAgregarMaterial.FindViewById(Resource.Id.textViewIdvisitaPedidoXSincroId);
                                            if (textViewIdVisitaPedidoXSincroId.Text != "")
                                            {
                                                id_movimiento_sincroTelevisor = textViewIdVisitaPedidoXSincroId.Text;
                                            }

                                            // Saved a second time marked as taken from stock, and
                                            // the sync id is read only after this save so the
                                            // movement links to the stored record.
                                            pMaterialRevision.DescontadoStock = (byte)1;
                                            if (IdRevisionEquipo == 0)
                                            {
                                                MaterialRevisionGeneral oMaterialRevision = (MaterialRevisionGeneral)pMaterialRevision;
                                                oMaterialRevisionGeneralNE.Guardar(ref oMaterialRevision);
                                                id_movimiento_sincroLocal = oMaterialRevisionGeneralNE.GetSincroId(oMaterialRevision.IdObjeto);
                                            }
                                            else
                                            {
                                                MaterialRevision oMaterialRevision = (MaterialRevision)pMaterialRevision;
                                                oMaterialRevisionNE.Guardar(ref oMaterialRevision);
                                                id_movimiento_sincroLocal = oMaterialRevisionNE.GetSincroId(oMaterialRevision.IdObjeto);
                                            }

                                            DataService.PermitirGuardar = true;
                                            DataService.SaveDataSourceChangesRevision(ref sMensajeError);
                                            DataService.PermitirGuardar = false;

                                            // Negated so consuming more leaves the stock: going
                                            // from 3 to 5 units records a movement of -2, and
                                            // going from 5 to 3 records +2.
                                            cantidadSuma = -1 * cantidadSuma;

                                            MovimientosStockNE oMovimientoStockNE = new MovimientosStockNE();

                                            // When the product was changed, the old product first
                                            // gets a movement of its previous quantity, putting
                                            // those units back into its stock.
                                            if (idMaterial != IdObjProducto) //si el material nuevo es diferente al que habia modificar el stock primero del que había
                                            {
                                                oMovimientoStockNE.AgregarMovimiento(idMaterial, cantidadAnterior, IdRevisionEquipo, oRevisionPlanificada.Codigo, oRevisionPlanificada.IdObjEntidad, pMaterialRevision.IdObjeto, id_movimiento_sincroLocal, cantidad, lotes_seleccionados, cantidades_seleccionadas, true, false, idMaterialPrevisionEntidad, oRevisionPlanificada.IdObjCentro, idAlmacen); //devolvemos el stock del material que habia
                                            }


                                            // The movement for the chosen product carries the
                                            // signed change, the full new quantity, the lots and
                                            // quantities, the planned-entry id and the warehouse.
                                            oMovimientoStockNE.AgregarMovimiento(IdObjProducto, cantidadSuma, IdRevisionEquipo,
                                                                                                                        oRevisionPlanificada.Codigo,
                                                                                                                        oRevisionPlanificada.IdObjEntidad,
                                                                                                                        pMaterialRevision.IdObjeto,
                                                                                                                        id_movimiento_sincroLocal,
                                                                                                                        cantidad,
                                                                                                                        lotes_seleccionados,
                                                                                                                        cantidades_seleccionadas,
                                                                                                                        true, false, idMaterialPrevisionEntidad, oRevisionPlanificada.IdObjCentro, idAlmacen);

                                            // The technician's pending-changes file is removed
                                            // once the movements are recorded.
                                            GestorArchivos.EliminarArchivoCambiosPendientes(DataProvider.IdObjTecnico,
                                                                                            "", true);

                                            // RejectChanges rolls the kit-component table back to
                                            // its last accepted state, dropping uncommitted edits
                                            // made during the kit update.
                                            if (idAlmacen != 0)
                                            {
                                                var oDtStockMovilComponenteKitNE = new StockMovilComponenteKitNE().GetDataTable();
                                                oDtStockMovilComponenteKitNE.RejectChanges();
                                            }

                                            GuardarCambiosLocalesGeneralDirecto(false);

                                        }
                                    }

                                    // Closes the dialog and refreshes the list only on the save
                                    // branch; on the stock-failure branch the dialog stays open.
                                    dialogAgregarMaterial.Dismiss();

                                    oAdapter.ActualizarListaItems();
                                }
                                else
                                {
                                    // Stock failed: kit component edits are rolled back and a
                                    // toast is shown for each failed check, so a kit can show both
                                    // messages.
                                    if (idAlmacen != 0)
                                    {
                                        var oDtStockMovilComponenteKitNE = new StockMovilComponenteKitNE().GetDataTable();
                                        oDtStockMovilComponenteKitNE.RejectChanges();
                                    }

                                    if (stockOK == false)
                                    {
                                        Toast.MakeText(this, "No hay stock suficiente para uno o mas componentes del kit del material seleccionado: " + IdObjProducto + System.Environment.NewLine +
                                                                            "Componentes sin stock: " + componentesSinStock, ToastLength.Short).Show();
                                    }

                                    if (tieneStock == false)
                                    {
                                        Toast.MakeText(this, "No hay stock suficiente para el material seleccionado: " + pIdObjProducto, ToastLength.Short).Show();
                                    }
                                }
                            }
                            else
                            {
                                Toast.MakeText(this, "Introduzca la cantidad de material", ToastLength.Short).Show();
                            }
                        }
                        else
                        {
                            Toast.MakeText(this, "Seleccione un material", ToastLength.Short).Show();
                        }
                    }
                    catch (Exception ex)
                    {
                        Consola.MostrarMensaje(ex.Message);
                    }
                };


                DataTable oTProducto = new Negocio.ProductoNE().GetDataTable();
                // Set here, after the lambdas are attached, and read by the stock query when
                // tapped.
                pIdObjProducto = pMaterialRevision.IdObjProducto;

                // Rotation is locked while the dialog is open so the activity is not recreated
                // under it.
                Global.FijarRotacion(this);

                dialogAgregarMaterial.Show();
            }
            catch (Exception ex)
            {
                Consola.MostrarMensaje(ex.Message);
            }
        }

        /// <summary>
        /// Runs from the confirm button of the delete dialog; the button's Tag holds the material.
        /// It deletes the material, saves, subtracts its full quantity from the consumed units, and
        /// in the warehouse mode returns it to stock with its document lots. Consumed and planned
        /// units are then re-read to set the buttons and, when both are zero, drop the planned
        /// entry.
        /// </summary>
        private void ButtonEliminarMaterialRevisionConfirmacion_Click(object sender, EventArgs e)
        {
            try
            {
                View imgView = (View)sender;
                IMaterial pMaterialRevision = (IMaterial)imgView.Tag;
                Negocio.MaterialRevisionNE oMaterialRevisionNE = new Negocio.MaterialRevisionNE();
                Negocio.MaterialRevisionGeneralNE oMaterialRevisionGeneralNE = new Negocio.MaterialRevisionGeneralNE();
                double cantidad = pMaterialRevision.Cantidad;
                string idMaterial = pMaterialRevision.IdObjProducto;

                Negocio.MaterialPrevisionEntidadListadoNE oMaterialPrevisionEntidadNE = new Negocio.MaterialPrevisionEntidadListadoNE();

                // The planned entry is looked up before the delete, while the material still
                // exists, and is passed to the stock movement below.
                int idMaterialPrevisionEntidad = 0;
                if (pMaterialRevision.IdObjEquipamiento == 0)
                {
                    idMaterialPrevisionEntidad = oMaterialPrevisionEntidadNE.GetIdMaterialPrevisionEntidadCodigoRevision(oRevisionPlanificada.Codigo, idMaterial);
                }
                else
                {
                    idMaterialPrevisionEntidad = oMaterialPrevisionEntidadNE.GetIdMaterialPrevisionEntidadCodigoRevisionEquipamiento(oRevisionPlanificada.Codigo, pMaterialRevision.IdObjEquipamiento, idMaterial);
                }

                bool bResultado = false;
                // The sync id is read after the delete and used for the stock movement that
                // returns the units.
                string id_movimiento_sincroLocal = "";
                int idAlmacen = 0;

                if ((oConfig.SyncroprivoLor == (int)TipoprivoLor.Isif19 || oConfig.SyncroprivoLor == (int)TipoprivoLor.Movilshop) && TecnicoNE.TieneAlmacen() == true)
                {
                    #region ActualizarComponentesKitPedidoVenta

                    var res = "";
                    // An error here stops the delete before anything is changed, and the dialog
                    // stays open.
                    new StockMovilNE().ActualizarComponentesKitPedidoVenta(idMaterial, oRevisionPlanificada.Codigo, oRevisionPlanificada.IdObjEntidad, ref idAlmacen, ref res);
                    if (!string.IsNullOrEmpty(res))
                    {
                        Consola.MostrarMensaje(res);
                        return;
                    }

                    #endregion
                }

                if (IdRevisionEquipo == 0)
                {
                    MaterialRevisionGeneral oMaterialRevision = (MaterialRevisionGeneral)pMaterialRevision;
                    bResultado = oMaterialRevisionGeneralNE.Eliminar(ref oMaterialRevision);
                    id_movimiento_sincroLocal = oMaterialRevisionGeneralNE.GetSincroId(pMaterialRevision.IdObjeto);
                }
                else
                {
                    MaterialRevision oMaterialRevision = (MaterialRevision)pMaterialRevision;
                    bResultado = oMaterialRevisionNE.Eliminar(ref oMaterialRevision);
                    id_movimiento_sincroLocal = oMaterialRevisionNE.GetSincroId(pMaterialRevision.IdObjeto);
                }


                // When the delete fails, nothing else happens and the confirmation dialog stays
                // open.
                if (bResultado == true)
                {

                    string sMensajeError = "";

                    DataService.PermitirGuardar = true;
                    DataService.SaveDataSourceChangesRevision(ref sMensajeError);
                    DataService.PermitirGuardar = false;

                    // The full quantity is removed from consumed units, e.g. deleting 4 units
                    // records -4.
                    string retorno = oMaterialPrevisionEntidadNE.ActualizarUnidadesConsumidas(idMaterial,
                                                                                oRevisionPlanificada.Codigo,
                                                                                -1 * cantidad);

                    if (retorno != "")
                    {
                        Consola.MostrarMensaje(retorno);
                    }

                    if (retorno == "")
                    {
                        GuardarCambiosLocalesGeneralDirecto(false);
                    }

                    if (oConfig.SyncroprivoLor == (int)TipoprivoLor.Isif19 || oConfig.SyncroprivoLor == (int)TipoprivoLor.Movilshop)
                    {
                        if (TecnicoNE.TieneAlmacen() == true)
                        {
                            LoteNsDocumentoMaterialNE oLoteNsDocumentoMaterialNE = new LoteNsDocumentoMaterialNE();

                            // Rebuilds the two lot arrays from the document, in the same row
                            // order, so each code lines up with its quantity; this overwrites the
                            // values the edit handler would use.
                            List<DataRow> lotesDocumento = oLoteNsDocumentoMaterialNE.GetLotesDocumento(idMaterial, IdRevisionEquipo, oRevisionPlanificada.IdObjEntidad);

                            lotes_seleccionados = lotesDocumento.AsEnumerable().Select(l => l.Field<string>("CodigoLote")).ToArray();
                            cantidades_seleccionadas = lotesDocumento.AsEnumerable().Select(l => l.Field<double>("Cantidad")).ToArray();

                            MovimientosStockNE oMovimientoStockNE = new MovimientosStockNE();
                            // The movement carries the positive quantity and the flags false,
                            // true, where the edit path passes true, false.
                            oMovimientoStockNE.AgregarMovimiento(idMaterial, cantidad, IdRevisionEquipo,
                                                                                        oRevisionPlanificada.Codigo,
                                                                                        oRevisionPlanificada.IdObjEntidad,
                                                                                        pMaterialRevision.IdObjeto,
                                                                                        id_movimiento_sincroLocal,
                                                                                        cantidad, lotes_seleccionados, cantidades_seleccionadas,
                                                                                        false, true, idMaterialPrevisionEntidad, oRevisionPlanificada.IdObjCentro, idAlmacen);



                            GestorArchivos.EliminarArchivoCambiosPendientes(DataProvider.IdObjTecnico,
                                                                            "", true);

                            if (idAlmacen != 0)
                            {
                                var oDtStockMovilComponenteKitNE = new StockMovilComponenteKitNE().GetDataTable();
                                oDtStockMovilComponenteKitNE.RejectChanges();
                            }

                            GuardarCambiosLocalesGeneralDirecto(false);
                        }
                    }

                    oAdapter.ActualizarListaItems();
                    dialogConfirmacion.Dismiss();

                    // Units are re-read after the delete so the buttons reflect the stored state.
                    MaterialPrevisionEntidadListadoNE oMaterialPrevisionEntidadListadoNE = new MaterialPrevisionEntidadListadoNE();

                    double uds_consumidas = oMaterialPrevisionEntidadListadoNE.GetUnidadesConsumidas(idMaterial, oRevisionPlanificada.Codigo);
                    double uds_previstas = oMaterialPrevisionEntidadListadoNE.GetUnidadesPrevistas(idMaterial, oRevisionPlanificada.Codigo);

                    // Looked up on the activity, not the dialog: the delete-planned button is
                    // enabled only when nothing is consumed.
                    FindViewById<TextView>(Resource.Id.buttonEliminarMaterialPrevisto).Enabled = uds_consumidas == 0;

                    // With nothing consumed and nothing planned, the planned entry is removed from
                    // the listing and saved locally again.
                    if (uds_consumidas == 0 && uds_previstas == 0)
                    {
                        oMaterialPrevisionEntidadListadoNE.EliminarPrevisionListado(idMaterial, oRevisionPlanificada.Codigo);
                        GuardarCambiosLocalesGeneralDirecto(false);
                    }
                    FindViewById<ImageView>(Resource.Id.buttonAgregarMaterialRevision).Enabled = (uds_consumidas == 0);

                }

            }
            catch (Exception ex)
            {
                // Errors are reported with the failing method's name and this handler as origin.
                Consola.MostrarError(ex.Message, ex.TargetSite.Name.ToString(), psOrigen: "ButtonEliminarMaterialRevisionConfirmacion_Click");
            }
        }

        /// <summary>
        /// Builds a cancelable confirmation showing the material's product code and description.
        /// The confirm button gets the delete handler and a copy of the icon's Tag, so the handler
        /// reads the same material from its own sender.
        /// </summary>
        private void ButtonEliminarMaterialRevision_Click(object sender, EventArgs e)
        {
            try
            {
                ImageView imgView = (ImageView)sender;
                IMaterial pMaterialRevision = (IMaterial)imgView.Tag;

                dialogConfirmacion = new Dialog(this);
                dialogConfirmacion.RequestWindowFeature((int)WindowFeatures.NoTitle);
                dialogConfirmacion.SetCancelable(true);
                dialogConfirmacion.SetContentView(Resource.Layout.dialogconfirmacion);

                // E.g. code P01 with description Cable gives "P01 Cable", two line breaks, the
                // question, then two more line breaks.
                string msg = string.Format("" + "{0}" + "¿Seguro que quiere eliminar este material?" + "{1}", pMaterialRevision.IdObjProducto + " " + pMaterialRevision.Descripcion + "\n" + "\n", "\n" + "\n");
                ((Button)dialogConfirmacion.FindViewById(Resource.Id.buttonConfirmarEliminacion)).Click += ButtonEliminarMaterialRevisionConfirmacion_Click;
                ((Button)dialogConfirmacion.FindViewById(Resource.Id.buttonConfirmarEliminacion)).Tag = imgView.Tag;
                ((TextView)dialogConfirmacion.FindViewById(Resource.Id.textView_mensaje_validacion)).Text = msg;

                dialogConfirmacion.Show();
            }
            catch (System.Exception ex)
            {
                Consola.MostrarMensaje(ex.Message);
            }
        }

        /// <summary>
        /// Changes the correction of an existing result; the tapped button's Tag holds the
        /// ResultadoRevisionCorreccion. The spinner offers corrections not already used by other
        /// results, and confirm saves, mirrors the change to the pending file and refreshes the
        /// list.
        /// </summary>
        private void ButtonEditarCorreccion_Click(object sender, EventArgs e)
        {
            try
            {
                Button cb = (Button)sender;

                Entidades.ResultadoRevisionCorreccion pCorreccion = (Entidades.ResultadoRevisionCorreccion)cb.Tag;

                Dialog dialogTexto = new TelratorDialog(this);

                dialogTexto.SetContentView(Resource.Layout.dialogcorrecccion);
                ((TextView)dialogTexto.FindViewById(Resource.Id.txtTitulo)).Text = "Editar Corrección";

                Spinner cb_correcciones = ((Spinner)dialogTexto.FindViewById(Resource.Id.spinner_Correcciones));
                int indice = 0;

                // Excludes corrections used by other results but keeps this one: if results use 3
                // and 5 and 3 is edited, only 5 is excluded.
                int[] ids_correcciones_existentes = oResultadosCorrecciones.Where(c => !c.IdObjCorreccion.Equals(pCorreccion.IdObjCorreccion)).Select(c => c.IdObjCorreccion).ToArray(); //solo mostraremos las correcciones que no esten dejadas ya
                List<Entidades.Correccion> oListCorreccionesMostrar = oListCorrecciones.Where(c => !ids_correcciones_existentes.Contains(c.IdObjeto)).ToList();

                var oAdapterCorrecciones = new DescripcionesCorreccionesSpinnerAdapter(this, oListCorreccionesMostrar.ToArray(), oListCorreccionesMostrar.ToArray());
                cb_correcciones.Adapter = oAdapterCorrecciones;

                // Selects the result's current correction by its position in the filtered list.
                foreach (Entidades.Correccion oCor in oListCorreccionesMostrar)
                {
                    if (pCorreccion.IdObjCorreccion.Equals(oCor.IdObjeto))
                    {
                        cb_correcciones.SetSelection(indice);
                    }
                    indice++;
                }

                cb_correcciones.ItemSelected += ((object sender, AdapterView.ItemSelectedEventArgs e) =>
                {
                    // The adapter's item id is treated as one-based into the filtered list, e.g.
                    // id 2 picks oListCorreccionesMostrar[1]; id 0 clears the choice.
                    if ((int)e.Id > 0)
                    {
                        IdObjCorreccion = oListCorreccionesMostrar[(int)e.Id - 1].IdObjeto;
                    }
                    else
                    {
                        IdObjCorreccion = 0;
                    }
                });

                Negocio.CorreccionNE oCorreccionNE = new Negocio.CorreccionNE();
                ((Button)dialogTexto.FindViewById(Resource.Id.button_confirmar2)).Click += (object les, EventArgs leg) =>
                {
                    try
                    {
                        // IdObjCorreccion is an activity field, so it keeps its last value until
                        // the spinner reports a selection.
                        if (IdObjCorreccion != 0)
                        {
                            Negocio.ResultadoRevisionCorreccionNE oResultadoRevisionCorreccionNE = new Negocio.ResultadoRevisionCorreccionNE();
                            pCorreccion.IdObjCorreccion = IdObjCorreccion;
                            // Code, description and workshop/replacement flags are copied from the
                            // catalog correction so the result matches it.
                            Entidades.Correccion oCorreccion = oCorreccionNE.GetByID(IdObjCorreccion.ToString());
                            pCorreccion.Codigo = oCorreccion.Codigo;
                            pCorreccion.Descripcion = oCorreccion.Descripcion;
                            pCorreccion.RequiereTaller = oCorreccion.RequiereTaller;
                            pCorreccion.RequiereEquipoSustitucion = oCorreccion.RequiereEquipoSustitucion;

                            // When Guardar returns false, nothing is flushed and the dialog stays
                            // open.
                            if (oResultadoRevisionCorreccionNE.Guardar(ref pCorreccion))
                            {
                                DataService.PermitirGuardar = true;
                                string sMensajeError = "";
                                DataService.SaveDataSourceChangesRevision(ref sMensajeError);
                                DataService.PermitirGuardar = false;
                                //Actualizar el registro correspondiente en el fichero de cambios pendientes de tecnico
                                DataTable oTablaCambiosPendientes = GestorArchivos.GetTablaCambiosRevisionPendientes(DataProvider.IdObjTecnico, "ResultadoRevisionCorreccion");
                                // Only IdObjCorreccion is changed in the pending-changes row, and
                                // only when a row with this result's IdObjeto exists.
                                if (oTablaCambiosPendientes != null && oTablaCambiosPendientes.Rows.Contains(pCorreccion.IdObjeto))
                                {
                                    DataRow oDataRow = oTablaCambiosPendientes.Rows.Find(pCorreccion.IdObjeto);
                                    oDataRow["IdObjCorreccion"] = pCorreccion.IdObjCorreccion;
                                    GestorArchivos.GuardarArchivoCambiosRevisionPendientes(DataProvider.IdObjTecnico, oTablaCambiosPendientes);
                                }

                                oAdapter.ActualizarListaItems();
                                dialogTexto.Dismiss();
                            }
                        }
                        else
                        {
                            Consola.MostrarMensaje("Seleccione una corrección");
                        }
                    }
                    catch (Exception ex)
                    {
                        Consola.WriteLine(ex.Message);
                    }
                };

                ((Button)dialogTexto.FindViewById(Resource.Id.button_cancelarTexto)).Click += (object s, EventArgs ee) =>
                {
                    Global.QuitarFijacionRotacion(this);
                    dialogTexto.Dismiss();
                };

                Global.FijarRotacion(this);

                dialogTexto.Show();
            }
            catch (Exception ex)
            {
                // Errors here show the stack trace rather than the message.
                Consola.MostrarMensaje(ex.StackTrace.ToString());
            }
        }

        /// <summary>
        /// Saves the material picked in the open dialog, with the dialog's quantity, as used in the
        /// revision idRevision (GuardadoMaterialIndividual.GuardarMaterial).
        /// </summary>
        private void GuardarNuevoMaterialIndividual(int idRevision)
        {
            // The saver points back to this activity and reads the quantity from the open material
            // dialog, so dialogAgregarMaterial must be the dialog on screen. Its handler is called
            // directly with this activity as sender.
            GuardadoMaterialIndividual oGuardado = new GuardadoMaterialIndividual
            {
                oAlta = new AltaMaterialIndividual { listado = this, idRevision = idRevision, pIdObjProducto = IdObjProducto },
                txt_cantidad = (EditText)dialogAgregarMaterial.FindViewById(Resource.Id.txt_cantidad)
            };
            oGuardado.GuardarMaterial(this, EventArgs.Empty);
        }

        /// <summary>
        /// Adds planned material: the dialog is filled in "prevision" mode with a new
        /// MaterialPrevisionEntidad, and confirm needs a product, an equipment (IdObjEquipamiento
        /// not 0) and a quantity before saving.
        /// </summary>
        private void ButtonAgregarMaterialPrevision_Click(object sender, EventArgs e)
        {
            try
            {
                Negocio.MaterialPrevisionEntidadListadoNE oMaterialPrevisionEntidadListadoNE = new Negocio.MaterialPrevisionEntidadListadoNE();



                dialogAgregarMaterial = new Dialog(this);
                dialogAgregarMaterial.RequestWindowFeature((int)WindowFeatures.NoTitle);
                dialogAgregarMaterial.SetCancelable(false);

                CargarDialogAgregarMaterial(new MaterialPrevisionEntidad(), oMaterialPrevisionEntidadListadoNE, "prevision");
                string pIdObjProducto = null;

                // Snapshot of IdRevisionEquipo when the dialog opens, used later by the clear
                // button's save.
                int idRevision = IdRevisionEquipo;

                ((Button)dialogAgregarMaterial.FindViewById(Resource.Id.button_cancelar)).Click += (object a, EventArgs b) =>
                {
                    aaaaaaaaaaaaaa.Global.QuitarFijacionRotacion(this);
                    dialogAgregarMaterial.Dismiss();
                };

                ((Button)dialogAgregarMaterial.FindViewById(Resource.Id.button_consulta_stock)).Click += (object a, EventArgs b) =>
                {
                    try
                    {
                        DataRow oStockArticulo = new StockMovilNE().GetStockArticulo(pIdObjProducto);

                        if (oStockArticulo != null)
                        {
                            // Same stock view as the edit dialog, with the last flag false and no
                            // revision passed.
                            ConsultaStock.VerNroSerieLotes(this, oStockArticulo.Field<int>("IdObjeto"), true, true, dialogAgregarMaterial, false);
                        }
                    }
                    catch (Exception)
                    {

                    }
                };

                ((Button)dialogAgregarMaterial.FindViewById(Resource.Id.button_confirmar)).Click += (object a, EventArgs b) =>
                {
                    try
                    {
                        if (IdObjProducto != "")
                        {
                            if (IdObjEquipamiento != 0)
                            {
                                if (((TextView)dialogAgregarMaterial.FindViewById(Resource.Id.txt_cantidad)).Text != "")
                                {
                                    Negocio.MaterialPrevisionEntidadListadoNE oMaterialPrevisionEntidadListadoNE = new Negocio.MaterialPrevisionEntidadListadoNE();
                                    // Quantity is parsed the same way as in the edit dialog,
                                    // accepting either comma or dot as decimal separator.
                                    double cantidad = Convert.ToDouble(((TextView)dialogAgregarMaterial.FindViewById(Resource.Id.txt_cantidad)).Text.Replace(",", "."), System.Globalization.CultureInfo.InvariantCulture);
                                    Producto oProducto = new Negocio.ProductoNE().GetByID(IdObjProducto);
                                    String marc1 = ""; String mode1 = "";
                                    EditText txtMarca = (EditText)dialogAgregarMaterial.FindViewById(Resource.Id.txtMarca);
                                    EditText txtModelo = (EditText)dialogAgregarMaterial.FindViewById(Resource.Id.txtModelo);

                                    txtMarca.SetFilters(new IInputFilter[] { new InputFilterLengthFilter(100), new TextInputFilter() });
                                    txtModelo.SetFilters(new IInputFilter[] { new InputFilterLengthFilter(100), new TextInputFilter() });
                                    marc1 = txtMarca.Text;
                                    mode1 = txtModelo.Text;
                                    // The planned line is stored with the equipment, entity,
                                    // product, quantity, catalog description, revision, brand and
                                    // model.
                                    oMaterialPrevisionEntidadListadoNE.Guardar(IdObjEquipamiento, IdEntidad, IdObjProducto, cantidad, oProducto.Descripcion, IdRevision, marc1, mode1);

                                    oAdapter.ActualizarListaItems();
                                    dialogAgregarMaterial.Dismiss();
                                }
                                else
                                {
                                    Toast.MakeText(this, "Introduzca la cantidad de material", ToastLength.Short).Show();
                                }
                            }
                            else
                            {
                                Toast.MakeText(this, "Seleccione un equipamiento", ToastLength.Short).Show();
                            }
                        }
                        else
                        {
                            Toast.MakeText(this, "Seleccione un material", ToastLength.Short).Show();
                        }
                    }
                    catch
                    {
                    }
                };

                ((ImageView)dialogAgregarMaterial.FindViewById(Resource.Id.imageviewclear)).Click += (object o, EventArgs eve) =>
                {
                    AutoCompleteTextView txtBuscar = (AutoCompleteTextView)dialogAgregarMaterial.FindViewById(Resource.Id.txtBuscar);
                    txtBuscar.Text = "";
                    CargarProductosDialog(dialogAgregarMaterial, applicationContext, IdObjProducto, oRevisionPlanificada, 0, 1);

                    TableRow trCantidadMaterial = (TableRow)dialogAgregarMaterial.FindViewById(Resource.Id.trCantidadMaterial);
                    trCantidadMaterial.Visibility = ViewStates.Visible;
                    ((Button)dialogAgregarMaterial.FindViewById(Resource.Id.button_confirmar)).Click += (object a, EventArgs b) =>
                    {
                        GuardarNuevoMaterialIndividual(idRevision);
                    };

                    ((Button)dialogAgregarMaterial.FindViewById(Resource.Id.button_cancelar)).Click += (object a, EventArgs b) =>
                    {
                        Global.QuitarFijacionRotacion(this);
                        dialogAgregarMaterial.Dismiss();
                    };
                };

                DataTable oTProducto = new Negocio.ProductoNE().GetDataTable();

                // Rotation is locked while the dialog is open; the cancel buttons release it.
                Global.FijarRotacion(this);

                dialogAgregarMaterial.Show();
            }
            catch (Exception ex)
            {
                Consola.MostrarMensaje(ex.Message);
            }
        }
    }
}
