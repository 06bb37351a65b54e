/*
 * Handles the events of a generic listing screen whose behaviour depends on the int IdTipoListado
 * (with IdSubTipoListado when closing). An item click deletes the clicked entry through a removal
 * method chosen by listing type. Closing saves pending changes and returns Result.Ok to the
 * caller, syncing to the server first in one material case. The two product handlers work on the
 * open dialogAgregarMaterial: they store the chosen reference in IdObjProducto, and when the
 * config and stock row call for serial or lot tracking they show the matching controls. They share
 * IdObjProducto, oConfig and oListProductos.
 */
using Android.App;
using Android.OS;
using Android.Views;
using Android.Widget;
using Android.Content;
using System;
using System.Data;
using System.Linq;
using Entidades;
using Negocio;
using System.Threading.Tasks;
using Android.Text;
using Sincronizacion;
using Android.Graphics.Drawables;
using Newtonsoft.Json;

namespace aaaaaaaaaaaaaa
{
    public partial class ListadoGeneral<T> : Activity
    {
        /// <summary>
        /// The values are fixed numbers because IdTipoListado and IdSubTipoListado hold them as
        /// plain ints, and every comparison in this class casts a member to int.
        /// </summary>
        public enum TipoListado
        {
            ObservacionesTecnico = 1,
            ObservacionesCliente = 2,
            RevisionesAnteriores = 3,
            SeleccionarEquipos = 4,
            MaterialesEquipamientoPreventivo = 5,
            Correcciones = 6,
            MaterialesGeneralesRevision = 7,
            MaterialesPrevisionGeneral = 8,
            MaterialesPrevisionGeneralConsumos = 9
        }

        /// <summary>
        /// A click deletes the clicked entry. The removal method comes from the listing type and
        /// the entry is cast to that type's entity. RevisionesAnteriores and SeleccionarEquipos
        /// have no case, so clicks in those listings do nothing.
        /// </summary>
        private void OnItemClick(object sender, EventArgs e)
        {
            // The clicked entity arrives in ListadoEventArgs.Parameter, so the cast needs the
            // caller to raise this event with that args type.
            ListadoEventArgs args = (ListadoEventArgs)e;
            switch (IdTipoListado)
            {
                case (int)TipoListado.ObservacionesTecnico:
                    EliminarObservacionTecnico((ObservacionRevisionTecnico)args.Parameter);
                    break;
                case (int)TipoListado.ObservacionesCliente:
                    EliminarObservacionCliente((ObservacionRevisionCliente)args.Parameter);
                    break;
                case (int)TipoListado.MaterialesGeneralesRevision:
                case (int)TipoListado.MaterialesEquipamientoPreventivo:
                case (int)TipoListado.MaterialesPrevisionGeneralConsumos:
                    // The config is read again on every click, so a change to SyncroprivoLor takes
                    // effect without reopening the screen.
                    ConfigApp oConfig = new ConfigNE().Get();
                    // Consumption is blocked only when syncing with privoLor (SyncroprivoLor == 1)
                    // and the technician has no warehouse; without privoLor sync, entries are
                    // removed even with no warehouse.
                    if (!TecnicoNE.TieneAlmacen() && oConfig.SyncroprivoLor == 1)
                    {
                        Consola.MostrarMensaje("No dispone de Almacén definido para realizar Consumos de Material");
                    }
                    else
                    {
                        // The three material listings share one removal path, because each of
                        // their entries is handled through IMaterial.
                        EliminarMaterialRevision((IMaterial)args.Parameter);
                    }
                    break;
                case (int)TipoListado.Correcciones:
                    EliminarCorreccion((ResultadoRevisionCorreccion)args.Parameter);
                    break;
                case (int)TipoListado.MaterialesPrevisionGeneral:
                    EliminarPrevision((MaterialPrevisionEntidadListado)args.Parameter);
                    break;
            }
        }

        /// <summary>
        /// Every path ends with SetResult(Result.Ok) and Finish, except a save error in the
        /// server-sync branch or any exception. In those cases the message is shown and the screen
        /// stays open.
        /// </summary>
        async void Cerrar(object sender, EventArgs e)
        {
            try
            {
                // Observation listings save only the revision data source. The other listings go
                // through the material and general save paths below.
                if (IdTipoListado == (int)TipoListado.ObservacionesTecnico ||
                    IdTipoListado == (int)TipoListado.ObservacionesCliente)
                {
                    // Saving is allowed only between these lines. The catch below sets
                    // PermitirGuardar back to false, so a failed save does not leave it on.
                    Data.DataService.PermitirGuardar = true;
                    string sinLocalizacion = "";
                    Data.DataService.SaveDataSourceChangesRevision(ref sinLocalizacion);
                    Data.DataService.PermitirGuardar = false;
                }
                else
                {
                    // The server-sync branch runs only for MaterialesGeneralesRevision (7) or
                    // MaterialesPrevisionGeneral (8) opened with sub-type 7. For example, type 8
                    // with sub-type 8 falls to the plain local save in the else branch.
                    if ((IdTipoListado == (int)TipoListado.MaterialesGeneralesRevision || IdTipoListado == (int)TipoListado.MaterialesPrevisionGeneral) && IdSubTipoListado == (int)TipoListado.MaterialesGeneralesRevision)
                    {
                        string mensaje_guardar = "";
                        // When disconnected, changes are saved locally and the screen closes
                        // without contacting the server.
                        if (!SyncroServiceCliente.Desconectado)
                        {
                            // si hay algún cambio tenemos que esperar
                            if (GestorArchivos.ArchivoDat.Ds.HasChanges())
                            {
                                // Waits for the shared synchronization task before saving.
                                // Global.FinalizarTareaSincronizacion in the continuation closes
                                // that wait, on success and on error alike.
                                bool result = await Global.EsperarTareaSincronizacion();

                                UIHelper.CrearProgressBar("Guardando...", "Por favor espere, se estan sincronizando los cambios al servidor...");
                                // The general save runs off the UI thread. All UI work is done in
                                // the continuation through RunOnUiThread.
                                await Task.Factory.StartNew(() =>
                                {
                                    // If a sync timer run is in progress, nothing is saved here.
                                    // mensaje_guardar then stays empty and the screen closes
                                    // normally.
                                    if (!SincroTimer.Proceso)
                                    {
                                        try
                                        {
                                            double valorizado = 0;
                                            string sinLocalizacion = "";
                                            string concepto = "";
                                            DataProvider.GuardarGeneral(ref valorizado, ref sinLocalizacion, ref concepto);
                                        }
                                        catch (Exception e2)
                                        {
                                            // The error text is kept in mensaje_guardar; the
                                            // continuation shows it and keeps the screen open.
                                            mensaje_guardar = e2.Message;
                                        }
                                    }
                                }).ContinueWith((task) =>
                                {
                                    // Views may only be touched on the UI thread, so the
                                    // continuation marshals back before it hides the progress bar
                                    // and finishes.
                                    RunOnUiThread(() =>
                                    {
                                       Global.FinalizarTareaSincronizacion();

                                        UIHelper.FinalizarProgressBar();
                                        Global.QuitarFijacionRotacion(this);
                                        // A non-empty mensaje_guardar means the save threw. The
                                        // message is shown and return keeps the screen open so the
                                        // user can retry.
                                        if (!string.IsNullOrEmpty(mensaje_guardar))
                                        {
                                            Consola.MostrarMensaje(mensaje_guardar);
                                            return;
                                        }
                                        Intent intent = new Intent();
                                        intent.SetAction("volver");
                                        SetResult(Result.Ok, intent);
                                        Finish();
                                    });
                                });
                            }
                            else
                            {
                                // si no hay cambios finalizamos normal
                                Intent intent5 = new Intent();
                                intent5.SetAction("volver");
                                SetResult(Result.Ok, intent5);
                                Finish();
                            }
                        }
                        else
                        {
                            // Offline, the local general save is written directly and the result
                            // carries no extra data.
                            Global.GuardarCambiosLocalesGeneralDirecto(false);
                            Intent intent2 = new Intent();
                            intent2.SetAction("volver");
                            SetResult(Result.Ok, intent2);
                            Finish();
                        }
                    }
                    else
                    {
                        Global.GuardarCambiosLocalesGeneralDirecto(false);
                        Intent intent3 = new Intent();
                        intent3.SetAction("volver");
                        SetResult(Result.Ok, intent3);
                        Finish();
                    }
                }

                // For every type except MaterialesGeneralesRevision and
                // MaterialesPrevisionGeneral, the returned intent carries IdResultadoRevision, so
                // the caller knows which revision result was edited.
                if (IdTipoListado != (int)TipoListado.MaterialesGeneralesRevision &&
                    IdTipoListado != (int)TipoListado.MaterialesPrevisionGeneral)
                {
                    Intent data2 = new Intent();
                    data2.PutExtra("IdResultadoRevision", IdResultadoRevision);
                    SetResult(Result.Ok, data2);
                    Finish();
                }
            }
            catch (Exception ex)
            {
                // Any failure while closing resets PermitirGuardar and shows the message instead
                // of finishing.
                Data.DataService.PermitirGuardar = false;
                Consola.MostrarMensaje(ex.Message);
                return;
            }
        }

        /// <summary>
        /// Runs when a product is picked in the search dialog. It reloads the product combo for
        /// that reference, records IdObjProducto and selects the spinner row whose Referencia
        /// matches.
        /// </summary>
        public async void SeleccionarProducto_SelectItem(object sender, SelectItemEventArgs e)
        {
            try
            {
                // The selected row comes as a keyed parameter. Its Referencia value is the product
                // key used for the spinner, the stock lookup and IdObjProducto.
                string Referencia = e.Parameter["Referencia"].ToString();

                CargarComboProducto(true, false, Referencia);
                IdObjProducto = Referencia;
                Spinner spProducto = dialogAgregarMaterial.FindViewById<Spinner>(Resource.Id.spProducto);
                SeleccionarItemCombo<Producto>(spProducto, Referencia, oListProductos, "Referencia");

                // comprobamos que tenga trazabilidad matricial para mostrar textbox
                if (oConfig.SyncroprivoLor == 1 && TecnicoNE.TieneAlmacen())
                {
                    int trazabilidad = 0;
                    StockMovilNE sto = new StockMovilNE(); DataRow drStock = sto.GetStockArticulo(Referencia);
                    // With no stock row for the reference, trazabilidad stays 0 and the controls
                    // are not shown.
                    if (drStock != null)
                    {
                        trazabilidad = (int)drStock["trazabilidad"];
                    }

                    // Unlike spProducto_ItemSelected, this handler has no branch that hides the
                    // controls or re-enables quantity.
                    if (trazabilidad == (int)GraficaConsumoNE.Trazabilidad.Matricial || trazabilidad == (int)GraficaConsumoNE.Trazabilidad.NumeroSerie)
                    {
                        TextView TrazabilidadEdit = dialogAgregarMaterial.FindViewById<TextView>(Resource.Id.txtNroSerieLote);
                        TextView btnNroSeriePlus = dialogAgregarMaterial.FindViewById<TextView>(Resource.Id.btnAddNroSerie);
                        TextView txtCantidad = dialogAgregarMaterial.FindViewById<TextView>(Resource.Id.edtcantidad);
                        btnNroSeriePlus.Visibility = ViewStates.Visible;
                        TrazabilidadEdit.Visibility = ViewStates.Visible;

                        if (trazabilidad == (int)GraficaConsumoNE.Trazabilidad.NumeroSerie)
                        {
                            // For serial-number tracking the field label reads "Nº de Serie". For
                            // matricial tracking the label is left as it is.
                            TrazabilidadEdit.Text = "Nº de Serie";
                        }

                        // Guards against adding a second handler each time a product is picked.
                        // The handler looks up the stock row of the current product when clicked.
                        if (!btnNroSeriePlus.HasOnClickListeners)
                        {
                            btnNroSeriePlus.Click += delegate
                            {
                                try
                                {
                                    // Reads IdObjProducto when the button is clicked rather than
                                    // capturing Referencia, so the single handler follows later
                                    // product changes.
                                    DataRow drActual = new StockMovilNE().GetStockArticulo(IdObjProducto);
                                    if (drActual != null)
                                    {
                                        ConsultaStock.VerNroSerieLotes(this, drActual.Field<int>("IdObjeto"), true, true, dialogAgregarMaterial,false);
                                    }
                                }
                                catch (Exception ex) { }
                            };
                        }

                        // Quantity is disabled while a tracked product is selected.
                        // spProducto_ItemSelected enables it again when the selection is not
                        // tracked.
                        txtCantidad.Enabled = false;
                    }

                }

                // Closes the search dialog and clears the reference, so a later selection does not
                // try to dismiss it again.
                if (dialogBuscar != null)
                {
                    dialogBuscar.Dismiss();
                    dialogBuscar = null;
                }
            }
            catch (Exception e2)
            {
                ;
            }
        }

        /// <summary>
        /// Handles direct choices in the product spinner. An item id of 0 or less clears
        /// IdObjProducto instead of resolving a product.
        /// </summary>
        public void spProducto_ItemSelected(object sender, AdapterView.ItemSelectedEventArgs e)
        {
            if (e.Id > 0)
            {
                try
                {
                    // The spinner shows each product as Referencia and Descripcion joined by one
                    // space. The product is found by rebuilding that text; for example, Referencia
                    // "A10" with Descripcion "Tubo" matches the row "A10 Tubo".
                    string text = (string)((AdapterView)spProducto).GetItemAtPosition(e.Position);
                    Producto oRef = oListProductos.AsEnumerable().Where(p => (p.Referencia + " " + p.Descripcion).Equals(text)).FirstOrDefault();
                    this.IdObjProducto = oRef.Referencia;

                    // comprobamos que tenga trazabilidad matricial para mostrar textbox
                    if (oConfig.SyncroprivoLor == 1 && TecnicoNE.TieneAlmacen())
                    {
                        int trazabilidad = 0;
                        StockMovilNE sto = new StockMovilNE(); DataRow drStock = sto.GetStockArticulo(this.IdObjProducto);
                        if (drStock != null)
                        {
                            trazabilidad = (int)drStock["trazabilidad"];
                        }

                        if (trazabilidad == (int)GraficaConsumoNE.Trazabilidad.Matricial || trazabilidad == (int)GraficaConsumoNE.Trazabilidad.NumeroSerie)
                        {
                            TextView TrazabilidadEdit = dialogAgregarMaterial.FindViewById<TextView>(Resource.Id.txtNroSerieLote);
                            TextView btnNroSeriePlus = dialogAgregarMaterial.FindViewById<TextView>(Resource.Id.btnAddNroSerie);
                            TextView txtCantidad = dialogAgregarMaterial.FindViewById<TextView>(Resource.Id.edtcantidad);
                            btnNroSeriePlus.Visibility = ViewStates.Visible;
                            TrazabilidadEdit.Visibility = ViewStates.Visible;

                            if (trazabilidad == (int)GraficaConsumoNE.Trazabilidad.NumeroSerie)
                            {
                                TrazabilidadEdit.Text = "Nº de Serie";
                            }

                            // Checking HasOnClickListeners keeps repeated selections from stacking
                            // more click handlers on the same button.
                            if (!btnNroSeriePlus.HasOnClickListeners)
                            {
                                btnNroSeriePlus.Click += delegate
                                {
                                    try
                                    {
                                        // The product is looked up again at click time from
                                        // IdObjProducto, so the list opened is for whatever
                                        // product is selected when the button is pressed.
                                        DataRow drActual = new StockMovilNE().GetStockArticulo(this.IdObjProducto);
                                        if (drActual != null)
                                        {
                                            ConsultaStock.VerNroSerieLotes(this, drActual.Field<int>("IdObjeto"), true, true, dialogAgregarMaterial,false);

                                        }
                                    }
                                    catch (Exception ex) { }
                                };
                            }
                            // A tracked product locks the quantity field, matching the behaviour
                            // of SeleccionarProducto_SelectItem.
                            txtCantidad.Enabled = false;
                        }
                        else
                        {
                            // An untracked product, or one without a stock row, hides the
                            // serial/lot controls and re-enables quantity. This undoes a previous
                            // tracked selection.
                            TextView TrazabilidadEdit = dialogAgregarMaterial.FindViewById<TextView>(Resource.Id.txtNroSerieLote);
                            TextView btnNroSeriePlus = dialogAgregarMaterial.FindViewById<TextView>(Resource.Id.btnAddNroSerie);
                            TextView txtCantidad = dialogAgregarMaterial.FindViewById<TextView>(Resource.Id.edtcantidad);

                            btnNroSeriePlus.Visibility = ViewStates.Gone;
                            TrazabilidadEdit.Visibility = ViewStates.Gone;

                            txtCantidad = dialogAgregarMaterial.FindViewById<TextView>(Resource.Id.edtcantidad);
                            txtCantidad.Enabled = true;
                        }

                    }
                }
                catch (Exception ex)
                {
                    ;
                }
            }
            else
            {
                // An empty IdObjProducto marks that no product is selected.
                this.IdObjProducto = "";
            }
        }
    }
}
