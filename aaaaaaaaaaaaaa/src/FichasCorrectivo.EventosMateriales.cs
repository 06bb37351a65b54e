/*
 * Binds a corrective-action record's materials to a list on screen, in two variants that share the
 * same list view and header container. The first variant lists stored material rows. Its edit icon
 * opens a dialog filled from the stored row, shows lot or serial details when warehouse sync is
 * on, and saves quantity, observations, brand and model before reloading the list. The second
 * variant lists forecast material entries. Its edit action stores the chosen entry's id in a field
 * and loads a separate forecast layout instead of opening a dialog. Each variant builds its
 * adapter, does its view work inside RunOnUiThread, and ends the progress bar in a finally block.
 */
using System;
using System.Collections.Generic;
using System.Data;
using Android.Widget;
using Android.Content;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.Text;
using Android.Views;
using Android.Util;
using Android.OS;
using Android.Locations;
using Android.Net;
using System.Linq;


using Context = Android.Content.Context;
using File = Java.IO.File;


using Paint = Android.Graphics.Paint;
using AndroidX.Core.App;
using Android.Text.Method;
using Android.Content.PM;
using Android.Provider;
using Android.Runtime;
using Plugin.Media;
using Plugin.Media.Abstractions;
using System.Data.Sql;
using System.Data.SqlClient;
using System.IO;

using Java.Util;

using Environment = Android.OS.Environment;
using Uri = Android.Net.Uri;

using AlertDialog = Android.App.AlertDialog;
using Entidades;
using Negocio;
using Android.App;
using static Android.App.ActionBar;

using Newtonsoft.Json;
using Android.Content.Res;


namespace aaaaaaaaaaaaaa
{
    public partial class FichasCorrectivo
    {
        /// <summary>
        /// Builds the editable materials list for the record in oAccionCorrectiva. The adapter is
        /// created on the calling thread, but finding views, wiring events and attaching the
        /// adapter all happen inside the RunOnUiThread block. The edit handler reads the fields
        /// oListProductos, IDPrincipal, IdObjProducto and tipoOrdenTrabajo, and it keeps the open
        /// dialog in dialogAgregarMaterial so that the save and cancel handlers can close it.
        /// </summary>
        private void CargarEventosMateriales(List<string> oColumnas, List<DataRow> oListMateriales, List<string> oColumnasAlias, ConfigNE oConfigNE, DataRow oAccionCorrectiva)
        {
            // The adapter is kept in a field because the save handler later refreshes it with
            // ActualizarListaItems, and the edit handler sets its Editable flag before deciding
            // whether to open the dialog.
            this.oMaterialesAdapter = new GeneralListViewAdapter<DataRow>
                (this.oActivity.BaseContext, this.oActivity, oColumnas, "", "", "Listado de Materiales", oListMateriales, false, oColumnasAlias);

            this.oActivity.RunOnUiThread(async () =>
            {
                try
                {
                    this.lstMateriales = (ListView)(FichasCorrectivo.oView.FindViewById(Resource.Id.listMateriales));

                    this.lstMateriales.ViewTreeObserver.GlobalLayout += Global.OnGlobalLayoutWithPosition;

                    // Only the first icon (edit) can be shown, and only when the screen-level
                    // bEditable field is true; the other two icons stay hidden in this list.
                    this.oMaterialesAdapter.MostrarIcono1 = this.bEditable;
                    this.oMaterialesAdapter.MostrarIcono2 = false;
                    this.oMaterialesAdapter.MostrarIcono3 = false;

                    this.oMaterialesAdapter.FontSizeCabecera = 13;

                    // The header gets one cell per entry in oColumnas and is placed in the
                    // LlCabeceraListMateriales container of the shared view, so it stays fixed
                    // while the rows scroll.
                    this.oMaterialesAdapter.CreateFixedHeader(oColumnas.Count, FichasCorrectivo.oView, Resource.Id.LlCabeceraListMateriales);

                    // Runs when a row's edit icon is tapped. pArgs.Parameter carries the material
                    // id, which is used both to load the stored row and to save over it. The
                    // handler is async only because the product list may have to be loaded first.
                    this.oMaterialesAdapter.EditEvent += async (object sender, EventArgs e) =>
                    {
                        ListadoEventArgs pArgs = (ListadoEventArgs)e;

                        ConfigApp oConfigApp = oConfigNE.Get();

                        // With warehouse sync on (SyncroprivoLor == 1), a technician without a
                        // warehouse gets a message and the handler returns before any dialog is
                        // built.
                        if (!Negocio.TecnicoNE.TieneAlmacen() && oConfigApp.SyncroprivoLor == 1)
                        {
                            Consola.MostrarMensaje($"No dispone de Almacén definido para realizar Consumos de Material", "", 0, true, false, false, false);
                            return;
                        }

                        // Editability is derived from "cerrada" and the state. A state of 3 or 4
                        // forces closed (1). A cerrada of 3 then maps to 0, which is open. A
                        // cerrada of 2 is forced editable, and bBloqueado overrides everything.
                        // For example, cerrada 2 with state 1 gives editable, while cerrada 3 with
                        // state 4 becomes 1 first and so is not editable.
                        byte iCerrada = oAccionCorrectiva.Field<Byte>("cerrada");
                        int estado = oAccionCorrectiva.Field<int>("IdObjEstadoCorrectivo");

                        if (estado == 3 || estado == 4)
                        {
                            iCerrada = 1;
                        }
                        if (iCerrada == 3)
                        {
                            iCerrada = 0;
                        }

                        // Convert.ToBoolean on a byte is true for any non-zero value, so 1 and 2
                        // both start as not editable here before the override for 2 below.
                        bool bEditable = !Convert.ToBoolean(iCerrada);

                        if (iCerrada == 2)
                        {
                            bEditable = true;
                        }

                        if (FichasCorrectivo.bBloqueado)
                        {
                            bEditable = false;
                        }

                        // This flag gates the whole dialog setup below. When it is false, the
                        // dialog object is created and assigned, but it is never filled or shown.
                        this.oMaterialesAdapter.Editable = bEditable;

                        // Called with the record's Codigo on every edit tap, before the
                        // editability check on the dialog, so it runs even when the dialog is not
                        // shown.
                        ControlActividad.RegistrarTrabajandoAutomatico(this.oActivity, ((string)oAccionCorrectiva["Codigo"]));

                        this.dialogAgregarMaterial = new TelratorDialog(this.oActivity, Dialog.Alert);
                        this.dialogAgregarMaterial.SetTitle("Editar Material");

                        this.dialogAgregarMaterial.SetContentView(Resource.Layout.AccionCorrectivaAgregarMaterialLayout);

                        if (this.dialogAgregarMaterial != null && this.oMaterialesAdapter.Editable)
                        {
                            txt_cantidad = (TextView)this.dialogAgregarMaterial.FindViewById(Resource.Id.txt_cantidad);

                            // The signed decimal input type and the key listener together allow
                            // digits, '.', ',' and '-'. The comma is accepted because the save
                            // handler converts it to a dot before parsing.
                            txt_cantidad.InputType = Android.Text.InputTypes.ClassNumber | Android.Text.InputTypes.NumberFlagDecimal | Android.Text.InputTypes.NumberFlagSigned;

                            txt_cantidad.KeyListener = Android.Text.Method.DigitsKeyListener.GetInstance("0123456789.,-");

                            // The length filter caps the text at 7 characters, so "1234.56" fits
                            // but "12345.67" cannot be typed.
                            txt_cantidad.SetFilters(new IInputFilter[] { new InputFilterLengthFilter(7), new DecimalDigitsInputFilter(2) });

                            LinearLayout ll_material_cantidad = (LinearLayout)this.dialogAgregarMaterial.FindViewById(Resource.Id.ll_material_cantidad);
                            LinearLayout ll_material_cantidad_datos = (LinearLayout)this.dialogAgregarMaterial.FindViewById(Resource.Id.ll_material_cantidad_datos);
                            ll_material_cantidad.Visibility = ViewStates.Visible;
                            ll_material_cantidad_datos.Visibility = ViewStates.Visible;

                            LinearLayout ll_material_marca = (LinearLayout)this.dialogAgregarMaterial.FindViewById(Resource.Id.ll_material_marca);
                            LinearLayout ll_material_marca_datos = (LinearLayout)this.dialogAgregarMaterial.FindViewById(Resource.Id.ll_material_marca_datos);
                            ll_material_marca.Visibility = ViewStates.Visible;
                            ll_material_marca_datos.Visibility = ViewStates.Visible;

                            // The same idMaterial is captured by the save handler, so saving
                            // updates this material rather than adding a new one.
                            int idMaterial = Convert.ToInt32(pArgs.Parameter);

                            // The product list is loaded once and cached in the field, so later
                            // edits skip the await.
                            if (!(this.oListProductos is object))
                            {
                                this.oListProductos = await oProductoNE.GetAllAsync();
                            }

                            // The stored row supplies the initial quantity, the product id, the
                            // observations, the brand and the model. Null columns are skipped
                            // below, so those fields stay empty instead of showing text.
                            DataRow drMaterial = this.oAccionCorrectivaNE.GetAccionMaterial(this.IDPrincipal, idMaterial);

                            txt_cantidad.Text = drMaterial["cantidad"].ToString();

                            string IdObjProducto = drMaterial.Field<string>("IdObjProducto");

                            this.CargarComboProducto(false, IdObjProducto);

                            editorOrservaciones = (EditText)this.dialogAgregarMaterial.FindViewById(Resource.Id.etv_GestionAccionCorrectiva_observacionesMaterial);
                            editorOrservaciones.SetFilters(new IInputFilter[] { new InputFilterLengthFilter(500), new TextInputFilter() });
                            if (drMaterial["observaciones"] != DBNull.Value)
                            {
                                editorOrservaciones.Text = drMaterial["observaciones"].ToString();
                            }

                            Spinner spi_producto = (Spinner)this.dialogAgregarMaterial.FindViewById(Resource.Id.spi_producto_material);

                            // The spinner is moved to the stored product using the cached product
                            // list, and it is then disabled so the edited material keeps its
                            // product.
                            this.SeleccionarItemCombo(spi_producto, drMaterial["IdObjProducto"].ToString(), this.oListProductos, "Referencia");

                            spi_producto.Enabled = false;//bloquear seleccion de producto

                            ImageView ivw_SearchProducto = (ImageView)this.dialogAgregarMaterial.FindViewById(Resource.Id.iv_material_Buscar);

                            // The product search icon is hidden when the layout has one, for the
                            // same reason the spinner is disabled.
                            if (!(ivw_SearchProducto is null))
                            {
                                ivw_SearchProducto.Visibility = ViewStates.Gone;
                            }

                            ll_material_cantidad = (LinearLayout)this.dialogAgregarMaterial.FindViewById(Resource.Id.ll_material_cantidad);
                            ll_material_cantidad_datos = (LinearLayout)this.dialogAgregarMaterial.FindViewById(Resource.Id.ll_material_cantidad_datos);
                            ll_material_cantidad.Visibility = ViewStates.Visible;
                            ll_material_cantidad_datos.Visibility = ViewStates.Visible;

                            ll_material_marca = (LinearLayout)this.dialogAgregarMaterial.FindViewById(Resource.Id.ll_material_marca);
                            ll_material_marca_datos = (LinearLayout)this.dialogAgregarMaterial.FindViewById(Resource.Id.ll_material_marca_datos);
                            ll_material_marca.Visibility = ViewStates.Visible;
                            ll_material_marca_datos.Visibility = ViewStates.Visible;

                            EditText txtMarca = (EditText)this.dialogAgregarMaterial.FindViewById(Resource.Id.txt_material_marca);
                            EditText txtModelo = (EditText)this.dialogAgregarMaterial.FindViewById(Resource.Id.txt_material_modelo);

                            // Brand and model accept at most 100 characters each, and observations
                            // accept at most 500, each with TextInputFilter applied as well.
                            txtMarca.SetFilters(new IInputFilter[] { new InputFilterLengthFilter(100), new TextInputFilter() });
                            txtModelo.SetFilters(new IInputFilter[] { new InputFilterLengthFilter(100), new TextInputFilter() });

                            if (drMaterial["marca"] != DBNull.Value)
                            {
                                txtMarca.Text = drMaterial["marca"].ToString();
                            }
                            if (drMaterial["modelo"] != DBNull.Value)
                            {
                                txtModelo.Text = drMaterial["modelo"].ToString();
                            }

                            // The lot and serial section is built only with warehouse sync on and
                            // a warehouse assigned, the same pair of conditions checked at the
                            // start of the handler.
                            if (oConfigApp.SyncroprivoLor == 1 && Negocio.TecnicoNE.TieneAlmacen())
                            {
                                //Ver si el producto es de N.Serie y Lote
                                DataRow drStock;
                                // Trazabilidad stays 0 when no stock row exists for the product. A
                                // value of 1 lists lots with their quantities, a value of 2
                                // relabels the field as serial number, and any other value lists
                                // the codes only.
                                int Trazabilidad = 0;

                                Negocio.StockMovilNE oStockMovilNE = new Negocio.StockMovilNE();
                                drStock = oStockMovilNE.GetStockArticulo(IdObjProducto);

                                if (!(drStock is null))
                                {
                                    Trazabilidad = (int)drStock["trazabilidad"];
                                }

                                LoteNsDocumentoMaterialNE oLoteNsDocumentoMaterialNE = new LoteNsDocumentoMaterialNE();

                                List<System.Data.DataRow> oListLotes = new List<DataRow>();

                                // tipoOrdenTrabajo 1 reads lots recorded under the corrective
                                // material-issue document, and any other value reads them under
                                // the preventive one. The click handler below uses the same
                                // choice.
                                if (tipoOrdenTrabajo == 1)
                                {
                                    oListLotes = oLoteNsDocumentoMaterialNE.GetLotesDocumento(IdObjProducto, this.IDPrincipal, Entity.CustomDocument.AccionCorrectivaMaterialSalida);
                                }
                                else
                                {
                                    oListLotes = oLoteNsDocumentoMaterialNE.GetLotesDocumento(IdObjProducto, this.IDPrincipal, Entity.CustomDocument.AccionPreventivaMaterialSalida);
                                }
                                // The two arrays are parallel: position i of
                                // cantidades_seleccionadas is the quantity of lot i, which is why
                                // the loop advances iPos alongside the foreach.
                                this.lotes_seleccionados = oListLotes.AsEnumerable().Select(l => l.Field<string>("CodigoLote")).ToList().ToArray();
                                this.cantidades_seleccionadas = oListLotes.AsEnumerable().Select(l => l.Field<double>("Cantidad")).ToList().ToArray();

                                string aListLotes = "";
                                int iPos = 0;
                                // Lots with a quantity of zero or less are left out. For example,
                                // lots L1, L2 and L3 with quantities 2, 0 and 1.5 give "L1 (2), L3
                                // (1.5)" when Trazabilidad is 1, and "L1, L3" otherwise.
                                foreach (var n in this.lotes_seleccionados)
                                {
                                    if (Trazabilidad == 1)
                                    {
                                        if (this.cantidades_seleccionadas[iPos] > 0)
                                        {
                                            if (aListLotes != "")
                                            {
                                                aListLotes = aListLotes + ", " + n + " (" + this.cantidades_seleccionadas[iPos].ToString() + ")";
                                            }
                                            else
                                            {
                                                aListLotes = aListLotes + n + " (" + this.cantidades_seleccionadas[iPos].ToString() + ")";
                                            }
                                        }
                                    }
                                    else
                                    {
                                        if (this.cantidades_seleccionadas[iPos] > 0)
                                        {
                                            if (aListLotes != "")
                                            {
                                                aListLotes = aListLotes + ", " + n;
                                            }
                                            else
                                            {
                                                aListLotes = aListLotes + n;
                                            }
                                        }
                                    }


                                    iPos += 1;
                                }

                                // The lot label and field become visible only when at least one
                                // lot had a positive quantity.
                                if (aListLotes != "" && aListLotes != null)
                                {
                                    TextView lblLote = (TextView)this.dialogAgregarMaterial.FindViewById(Resource.Id.lblLote);
                                    TextView etvLote = (TextView)this.dialogAgregarMaterial.FindViewById(Resource.Id.etv_GestionAccionCorrectiva_Lote);

                                    lblLote.Visibility = ViewStates.Visible;
                                    etvLote.Visibility = ViewStates.Visible;

                                    // Only Trazabilidad 2 changes the label; the other values keep
                                    // the label text from the layout.
                                    if (Trazabilidad == 2)
                                    {
                                        lblLote.Text = "Nº de Serie";
                                    }

                                    etvLote.Text = aListLotes;

                                    // The listener is attached only when the view has none, so
                                    // repeated setup does not stack click handlers.
                                    if (!etvLote.HasOnClickListeners)
                                    {
                                        //añadir listener
                                        etvLote.Click += (a, b) =>
                                        {
                                            try
                                            {
                                                // The lot or serial editor opens only when a stock
                                                // row was found, using that row's IdObjeto, this
                                                // dialog, the record id and the same document type
                                                // chosen above.
                                                if (!(drStock is null))
                                                {
                                                    //lanzar pantalla de Edicion de lotes/series
                                                    if(tipoOrdenTrabajo==1)
                                                    {
                                                        ConsultaStock.VerNroSerieLotes(this.oActivity, drStock.Field<int>("IdObjeto"),true,true,this.dialogAgregarMaterial, true, this.IDPrincipal, Entity.CustomDocument.AccionCorrectivaMaterialSalida);
                                                    }
                                                    else
                                                    {
                                                        ConsultaStock.VerNroSerieLotes(this.oActivity, drStock.Field<int>("IdObjeto"),true,true,this.dialogAgregarMaterial, true, this.IDPrincipal, Entity.CustomDocument.AccionPreventivaMaterialSalida);
                                                    }
                                                }
                                            }
                                            catch (Exception ex)
                                            {

                                            }
                                        };
                                    }
                                }
                            }

                            // The save handler is attached only when the button has no listener
                            // yet, as with the lot field.
                            Button btnGuardar = (Button)this.dialogAgregarMaterial.FindViewById(Resource.Id.btn_PSR_Material_Guardar);
                            if (!btnGuardar.HasOnClickListeners)
                            {
                                btnGuardar.Click += (a, b) =>
                                {
                                    try
                                    {
                                        if (this.dialogAgregarMaterial is object)
                                        {
                                            // This checks the IdObjProducto field, not the local
                                            // variable of the same name read from the stored row.
                                            // An empty field shows "Seleccione un material" and
                                            // nothing is saved.
                                            if (this.IdObjProducto != "")
                                            {
                                                txt_cantidad = (TextView)this.dialogAgregarMaterial.FindViewById(Resource.Id.txt_cantidad);

                                                // An empty quantity shows a toast and skips saving.
                                                // For example, "1,5" becomes "1.5" and parses as
                                                // 1.5.
                                                if (txt_cantidad.Text != "")
                                                {
                                                    // Both "," and "." are read as the decimal separator;
                                                    // text it cannot parse throws and goes to the catch.
                                                    double dCantidad = Convert.ToDouble(txt_cantidad.Text.Replace(',', '.'), System.Globalization.CultureInfo.InvariantCulture);

                                                    string sObser = editorOrservaciones.Text;

                                                    txtMarca = (EditText)this.dialogAgregarMaterial.FindViewById(Resource.Id.txt_material_marca);
                                                    txtModelo = (EditText)this.dialogAgregarMaterial.FindViewById(Resource.Id.txt_material_modelo);

                                                    txtMarca.SetFilters(new IInputFilter[] { new InputFilterLengthFilter(100), new TextInputFilter() });
                                                    txtModelo.SetFilters(new IInputFilter[] { new InputFilterLengthFilter(100), new TextInputFilter() });

                                                    string sMarca = txtMarca.Text;
                                                    string sModelo = txtModelo.Text;

                                                    // Nothing below runs unless
                                                    // GuardarMaterialAccionCorrectiva returns true: not
                                                    // the first-attention date, the list reload, the
                                                    // local save or the resolution lock.
                                                    if (this.GuardarMaterialAccionCorrectiva(this.IdObjProducto, dCantidad, idMaterial, sObser, sMarca, sModelo))
                                                    {
                                                        //Establecer fecha primera atencion si es necesario
                                                        this.oAccionCorrectivaNE.EstablecerFechaPrimeraAtencion(this.IDPrincipal);
                                                        // The list is reloaded from storage using the record
                                                        // id and IdObjProductoPrevision, so the rows shown
                                                        // match what was stored.
                                                        this.oMaterialesAdapter.ActualizarListaItems(this.oAccionCorrectivaNE.GetAccionMateriales(this.IDPrincipal, this.IdObjProductoPrevision));

                                                        Global.GuardarCambiosLocalesGeneralDirecto(false);

                                                        //Bloquear que se pueda editar la resolucion en caso de que exista algun material ya confirmado:
                                                        double dMaterialConfirmado = new MaterialPrevisionEntidadListadoNE().GetUnidadesConsumidas(this.IdObjProducto, oAccionCorrectiva.Field<string>("Codigo"));
                                                        // Any non-zero consumed quantity for this product on
                                                        // this record disables the resolution field and its
                                                        // save button. For example, 0 keeps them enabled and
                                                        // 2.5 disables them.
                                                        bool bHabilitarResolucion = (dMaterialConfirmado == 0);

                                                        TextView txtResolucion = (TextView)FichasCorrectivo.oView.FindViewById(Resource.Id.txtGestionarAccionCorrectiva_fichacorrectivo_resolucion);
                                                        txtResolucion.Enabled = bHabilitarResolucion;

                                                        Button btnGuardarResolucion = (Button)FichasCorrectivo.oView.FindViewById(Resource.Id.bnt_AccionCorrectivaResolucion_fichacorrectivo_materiales_guardarResolucion);
                                                        // The resolution save button may be absent from the
                                                        // current view, so it is null-checked before being
                                                        // disabled.
                                                        if(btnGuardarResolucion is object)
                                                        {
                                                            btnGuardarResolucion.Enabled = bHabilitarResolucion;
                                                        }
                                                    }
                                                }
                                                else
                                                {
                                                    Android.Widget.Toast.MakeText(FichasCorrectivo.oView.Context, "Introduzca la cantidad de material", ToastLength.Short).Show();
                                                }
                                            }
                                            else
                                            {
                                                Android.Widget.Toast.MakeText(FichasCorrectivo.oView.Context, "Seleccione un material", ToastLength.Short).Show();
                                            }
                                        }
                                    }
                                    catch (Exception ex)
                                    {
                                        // Errors whose message contains "stock" are shown as they
                                        // are; other errors are shown as a failed save.
                                        if(ex.Message.Contains("stock"))
                                        {
                                            Consola.MostrarMensaje($"{ex.Message}", "", 0, true, false, false, false);
                                        }
                                        else
                                        {
                                            Consola.MostrarMensaje($"No se ha podido guardar el material: {ex.Message}", "", 0, true, false, false, false);
                                        }
                                    }
                                    finally
                                    {
                                        // This cleanup runs after every outcome: a successful
                                        // save, a failed save, the empty-quantity toast, the
                                        // missing-product toast or an exception. In each case the
                                        // dialog closes and the field is cleared.
                                        Global.QuitarFijacionRotacion(this.oActivity);
                                        
                                        if (this.dialogAgregarMaterial is object)
                                        {
                                            this.dialogAgregarMaterial.Dismiss();
                                            this.dialogAgregarMaterial = null;

                                        }
                                        
                                    }

                                };
                            }

                            Button btnCancelar = (Button)this.dialogAgregarMaterial.FindViewById(Resource.Id.btn_PSR_Material_Cancelar);
                            // Cancel performs the same rotation release and dismissal as the save
                            // handler's finally. The null check makes a second tap a no-op after
                            // the first one clears the field.
                            btnCancelar.Click += (a, b) =>
                            {
                                if (this.dialogAgregarMaterial is object)
                                {
                                    Global.QuitarFijacionRotacion(this.oActivity);
                                    this.dialogAgregarMaterial.Dismiss();
                                    this.dialogAgregarMaterial = null;
                                }
                            };

                            // The stock search icon appears only for a technician who has a
                            // warehouse that is not the general one, and only with sync on.
                            if (oConfigApp.SyncroprivoLor == 1 && Negocio.TecnicoNE.TieneAlmacen()  && !Negocio.TecnicoNE.TieneAlmacenGeneral())
                            {
                                ImageView ivwBuscarMateriales = (ImageView)this.dialogAgregarMaterial.FindViewById(Resource.Id.ivBuscarMateriales);
                                if (ivwBuscarMateriales is object)
                                {
                                    ivwBuscarMateriales.Visibility = ViewStates.Visible;
                                    // Removing the handler before adding it keeps exactly one
                                    // BuscarConStock subscription, even if this icon was wired
                                    // before.
                                    ivwBuscarMateriales.Click -= this.BuscarConStock;
                                    ivwBuscarMateriales.Click += this.BuscarConStock;
                                }
                            }

                            // The dialog is shown only after every field is filled and every
                            // listener is attached.
                            this.dialogAgregarMaterial.Show();

                        }
                    };

                    this.oMaterialesAdapter.DeleteEvent += (object sender, EventArgs e) =>
                    {
                        var oEventArgs = (ListadoEventArgs)e;
                    };


                    // Tapping a row only marks it as selected in the adapter. A tap that comes
                    // with no view is ignored.
                    this.lstMateriales.ItemClick += (sender, e) =>
                    {
                        if (!(this.oMaterialesAdapter is null))
                        {
                            if (e.View != null)
                            {
                                this.oMaterialesAdapter.SetSelectedItem(e.Position, true);
                            }
                        }
                    };

                    this.lstMateriales.ItemLongClick += (sender, e) =>
                    {
                    };

                    // The adapter is attached after all its event handlers are wired, and
                    // NotifyDataSetChanged then makes the list draw the current rows.
                    this.lstMateriales.Adapter = this.oMaterialesAdapter;

                    this.oMaterialesAdapter.NotifyDataSetChanged();

                }
                catch (Exception)
                {

                }
                finally
                {
                    // This runs after the whole UI block, whether it finished or threw, so the
                    // progress bar ends after the list is set up.
                    UIHelper.FinalizarProgressBar();
                }
            });
        }

        /// <summary>
        /// Builds the read-only forecast materials list and marks the fourth section button as
        /// active. Editing a row here does not open a dialog. It stores the chosen entry's id in
        /// IdMaterialPrevisionListadoActual and loads the forecast layout into the content area.
        /// </summary>
        private void CargarMaterialesListado(List<string> oColumnas, List<MaterialPrevisionEntidadListado> oListMateriales, List<string> oColumnasAlias, DataRow oAccionCorrectiva)
        {
            try
            {
                // Only btnCuatro stays activated, while the other three buttons are deactivated
                // and both bars are set to a white background, so the tab bar shows the materials
                // section.
                this.oActivity.btnCuatro.Activated = true;

                this.oActivity.SetFondoBlanco(this.oActivity.barra1);
                this.oActivity.SetFondoBlanco(this.oActivity.barra2);
                this.oActivity.btnUno.Activated = false;
                this.oActivity.btnDos.Activated = false;
                this.oActivity.btnTres.Activated = false;

                oMaterialesPrevisionAdapter = new GeneralListViewAdapter<MaterialPrevisionEntidadListado>
                    (this.oActivity.BaseContext, this.oActivity, oColumnas, "", "", "Listado de Materiales", oListMateriales, false, oColumnasAlias);

                this.oActivity.RunOnUiThread(async () =>
                {

                    try
                    {
                        ListView lsvMateriales = (ListView)(oView.FindViewById(Resource.Id.listMateriales));

                        //Las dimensiones de la lista y sus elementos solo se calculan una vez finalizado el layout
                        lsvMateriales.ViewTreeObserver.GlobalLayout += Global.OnGlobalLayoutWithPosition;

                        // All three row icons are hidden in this list.
                        oMaterialesPrevisionAdapter.MostrarIcono1 = false;
                        oMaterialesPrevisionAdapter.MostrarIcono2 = false;
                        oMaterialesPrevisionAdapter.MostrarIcono3 = false;

                        oMaterialesPrevisionAdapter.FontSizeCabecera = 13;

                        // The header uses the same LlCabeceraListMateriales container as the
                        // editable list, because both variants bind the same listMateriales view.
                        oMaterialesPrevisionAdapter.CreateFixedHeader(oColumnas.Count, oView, Resource.Id.LlCabeceraListMateriales);

                        // Here the event parameter is the list entry object itself, not an id as
                        // in the editable list.
                        oMaterialesPrevisionAdapter.EditEvent += (object sender, EventArgs e) =>
                        {
                            try
                            {
                                var oEventArgs = (ListadoEventArgs)e;

                                MaterialPrevisionEntidadNE oMaterialPrevisionNE = new MaterialPrevisionEntidadNE();

                                MaterialPrevisionEntidadListado oMaterial = (MaterialPrevisionEntidadListado)oEventArgs.Parameter;

                                // This derivation has no mapping of cerrada 3 to 0, so a cerrada
                                // of 3 counts as closed here. For example, cerrada 3 with state 1
                                // gives not editable, while the editable list would allow editing.
                                byte iCerrada = oAccionCorrectiva.Field<Byte>("cerrada");
                                int estado = oAccionCorrectiva.Field<int>("IdObjEstadoCorrectivo");

                                if (estado == 3 || estado == 4)
                                {
                                    iCerrada = 1;
                                }

                                bool bEditable = !Convert.ToBoolean(iCerrada);

                                if (iCerrada == 2)
                                {
                                    bEditable = true;
                                }

                                if (FichasCorrectivo.bBloqueado)
                                {
                                    bEditable = false;
                                }

                                // The computed flag is only stored on the adapter. The view below
                                // is loaded whatever its value is.
                                oMaterialesPrevisionAdapter.Editable = bEditable;

                                ControlActividad.RegistrarTrabajandoAutomatico(this.oActivity, ((string)oAccionCorrectiva["Codigo"]));

                                IdMaterialPrevisionListadoActual = oMaterial.IdObjeto; //Variable donde guardamos el ID del Material Previsión que vamos a editar

                                // The id is stored first, so it is already set when the forecast
                                // layout is loaded for btnCuatro.
                                this.oActivity.CargarVistaContenido(this.oActivity.btnCuatro, Resource.Layout.AccionCorrectivaMaterialPrevisionLayout, true, false);
                            }
                            catch (Exception Err)
                            {

                            }
                        };

                        oMaterialesPrevisionAdapter.DeleteEvent += (object sender, EventArgs e) =>
                        {
                            var oEventArgs = (ListadoEventArgs)e;
                        };

                        // As in the editable list, a tap only updates the adapter's selection when
                        // the click comes with a view.
                        lsvMateriales.ItemClick += (sender, e) =>
                        {
                            if(!(oMaterialesPrevisionAdapter is null))
                            {
                                if (e.View != null)
                                {
                                    oMaterialesPrevisionAdapter.SetSelectedItem(e.Position, true);
                                }
                            }
                        };

                        lsvMateriales.ItemLongClick += (sender, e) =>
                        {
                        };

                        // The adapter is attached after its handlers are wired, and
                        // NotifyDataSetChanged then makes the list draw the current rows.
                        lsvMateriales.Adapter = oMaterialesPrevisionAdapter;

                        oMaterialesPrevisionAdapter.NotifyDataSetChanged();

                    }
                    catch (Exception Err)
                    {

                    }

                });
            }
            catch (Exception)
            {

            }
            finally
            {
                // This finally belongs to the outer try, so it runs as soon as RunOnUiThread
                // returns. When the method is called off the UI thread, that can be before the
                // posted block has run.
                UIHelper.FinalizarProgressBar();
            }
        }
    }
}
