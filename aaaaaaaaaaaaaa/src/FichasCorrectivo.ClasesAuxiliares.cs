/*
 * Holds the helper objects behind a corrective-action sheet's dialogs and lists, plus image
 * capture. Each nested class keeps a reference to the owning FichasCorrectivo and the views of one
 * dialog, and exposes handlers that are wired to clicks, spinner selection or LINQ filters. When
 * saving work time, deleting a time entry or deleting an image succeeds, the handler persists the
 * change, re-establishes the first-attention date for IDPrincipal, reloads the matching adapter
 * list from oAccionCorrectivaNE and flushes local changes with
 * Global.GuardarCambiosLocalesGeneralDirecto(false). Image intake either picks a gallery image
 * through a chooser intent or runs a camera capture on a background thread, and CargaImagenes
 * binds the image list on the UI thread.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Threading;
using Android.App;
using Android.Content;
using Android.Views;
using Android.Widget;
using Negocio;
using Entidades;

namespace aaaaaaaaaaaaaa
{
    public partial class FichasCorrectivo
    {
        /// <summary>
        /// Assigned in CargaImagenes.MostrarListado when the image list is bound; null until then.
        /// </summary>
        private ListView lstImagenes;

        private sealed partial class AgregarTrabajo
        {
            /// <summary>
            /// Owning sheet; the handlers read and write its shared state, such as idTipoAccion,
            /// idTipoHorario and dialogAgregarTrabajo.
            /// </summary>
            public FichasCorrectivo ficha;
            /// <summary>
            /// Shows the chosen date as text. GuardarTrabajo parses it unless it is empty or one of
            /// the two placeholder dates.
            /// </summary>
            public TextView dtFecha;
            public EditText txt_horas;
            public EditText txt_horas_extra;
            public TextView txt_descripcion;
            public byte privolor;

            /// <summary>
            /// Builds a cancelable dialog titled "Fecha" and passes it to the sheet's
            /// AbrirDialogFecha together with dtFecha and the open add-work dialog.
            /// </summary>
            internal void AbrirSelectorFecha(object sender2, EventArgs e2)
            {
                Dialog dialogFecha = new TelratorDialog(ficha.oActivity, (int)TelratorDialog.TipoDialogo.Cualquiera);
                dialogFecha.SetContentView(2131427522);
                dialogFecha.SetCancelable(true);
                dialogFecha.SetTitle("Fecha");
                ficha.AbrirDialogFecha(dialogFecha, dtFecha, ficha.dialogAgregarTrabajo);
            }

            /// <summary>
            /// Runs a chain of checks, and every failed check shows a toast and leaves the dialog
            /// open. The add-work dialog must still exist, at least one hours field must be filled,
            /// the description must be filled, an action type must be chosen, total hours must be
            /// above 0 and, when privolor is 1, a schedule type must be set. Example: hours "2"
            /// with extra hours empty gives 2 + 0 = 2, which passes. Hours "0" with extra hours "0"
            /// passes the filled check but fails the sum check.
            /// </summary>
            internal void GuardarTrabajo(object sender, EventArgs e)
            {
                try
                {
                    if (ficha.dialogAgregarTrabajo != null)
                    {
                        // This check uses untrimmed text but the parsing below trims it. A field
                        // holding only spaces gets past here, parses as 0 hours and is then
                        // rejected by the sum check unless the other field adds hours.
                        if (txt_horas.Text != "" || txt_horas_extra.Text != "")
                        {
                            if (txt_descripcion.Text != "")
                            {
                                double horas = 0d;
                                bool valido = true;
                                if (txt_horas.Text.Trim() != "")
                                    horas = Convert.ToDouble(txt_horas.Text);
                                double horasExtra = 0d;
                                if (txt_horas_extra.Text.Trim() != "")
                                    horasExtra = Convert.ToDouble(txt_horas_extra.Text);
                                // Today's date is the default. It is replaced only when dtFecha
                                // holds a real value rather than an empty string or "01/01/0001" /
                                // "01/01/1900".
                                DateTime fecha = Negocio.DateTimeExtensions.ToDMY(DateTime.Now);
                                if (dtFecha.Text != "" && dtFecha.Text != "01/01/0001" && dtFecha.Text != "01/01/1900")
                                    fecha = StringExtensions.ToDateTime(dtFecha.Text);
                                TipoAccionIncidenciaNE oTipoAccionIncidenciaNE = new TipoAccionIncidenciaNE();
                                if (ficha.idTipoAccion != 0)
                                {
                                    if (horas + horasExtra > 0d)
                                    {
                                        // A schedule selection in the static oTipoHorario
                                        // overrides the sheet's stored idTipoHorario. Without one,
                                        // whatever id was stored before is used.
                                        if (FichasCorrectivo.oTipoHorario != null)
                                            ficha.idTipoHorario = FichasCorrectivo.oTipoHorario.IdObjeto;
                                        // A schedule type is only mandatory when privolor is 1;
                                        // otherwise 0 is passed on as-is.
                                        if (privolor == 1 && ficha.idTipoHorario == 0)
                                        {
                                            valido = false;
                                            Toast.MakeText(FichasCorrectivo.oView.Context, "Seleccione un tipo de horario", ToastLength.Short).Show();
                                        }
                                        if (valido)
                                        {
                                            oTipoAccionIncidenciaNE.GetByID(ficha.idTipoAccion.ToString());
                                            // On success the list is refreshed and the dialog is
                                            // dismissed and set to null. Because the field is
                                            // null, a repeated click skips the outer null check
                                            // and only releases the rotation lock.
                                            if (ficha.GuardarTiempoAccionCorrectiva(fecha, ficha.idTipoAccion, txt_descripcion.Text, horas, horasExtra, ficha.IdObjTecnico, 0, ficha.idTipoHorario))
                                            {
                                                ficha.oAccionCorrectivaNE.EstablecerFechaPrimeraAtencion(ficha.IDPrincipal);
                                                ficha.oAccionesTiemposAdapter.ActualizarListaItems(ficha.oAccionCorrectivaNE.GetAccionTiempos(ficha.IDPrincipal));
                                                Global.GuardarCambiosLocalesGeneralDirecto(false);
                                                ficha.dialogAgregarTrabajo.Dismiss();
                                                ficha.dialogAgregarTrabajo = null;
                                            }
                                        }
                                    }
                                    else
                                    {
                                        Toast.MakeText(FichasCorrectivo.oView.Context, "Introduzca la cantidad de horas mayor que 0", ToastLength.Short).Show();
                                    }
                                }
                                else
                                {
                                    Toast.MakeText(FichasCorrectivo.oView.Context, "Seleccione un tipo de acción", ToastLength.Short).Show();
                                }
                            }
                            else
                            {
                                Toast.MakeText(FichasCorrectivo.oView.Context, "Introduzca una descripción para el trabajo", ToastLength.Short).Show();
                            }
                        }
                        else
                        {
                            Toast.MakeText(FichasCorrectivo.oView.Context, "Introduzca la cantidad de horas", ToastLength.Short).Show();
                        }
                    }
                    // Releases the rotation lock after every non-throwing path, including failed
                    // validation where the dialog stays on screen.
                    Global.QuitarFijacionRotacion(ficha.oActivity);
                }
                catch (Exception ex)
                {
                    Consola.MostrarError(ex.Message, ex.TargetSite.Name, "");
                }
            }
        }

        /// <summary>
        /// Confirms deleting a work-time entry. Aceptar deletes the row currently selected in the
        /// time adapter. The dialog is dismissed whether or not the deletion succeeded, but the
        /// date, the save and the reload happen only on success.
        /// </summary>
        private sealed class ConfirmacionEliminarTiempo
        {
            public FichasCorrectivo ficha;
            public Dialog dialogConfirmacion;

            internal void Aceptar(object sender, EventArgs e)
            {
                try
                {
                    // getSelectedId reads whichever row the adapter last marked as selected, so
                    // the selection must be set before this dialog is confirmed.
                    if (ficha.EliminarTiempoAccionCorrectiva(ficha.oAccionesTiemposAdapter.getSelectedId()))
                    {
                        ficha.oAccionCorrectivaNE.EstablecerFechaPrimeraAtencion(ficha.IDPrincipal);
                        Global.GuardarCambiosLocalesGeneralDirecto(false);
                        ficha.oAccionesTiemposAdapter.ActualizarListaItems(ficha.oAccionCorrectivaNE.GetAccionTiempos(ficha.IDPrincipal));
                    }
                    dialogConfirmacion.Dismiss();
                }
                catch (Exception ex)
                {
                    Consola.MostrarError(ex.Message, ex.TargetSite.Name, "");
                }
            }

            internal void Cancelar(object sender, EventArgs e)
            {
                dialogConfirmacion.Dismiss();
            }
        }

        /// <summary>
        /// Builds and binds the image list. oColumnas, oListImagenes, oColumnasAlias and ficha must
        /// all be set before CrearAdapter runs.
        /// </summary>
        private sealed class CargaImagenes
        {
            public List<string> oColumnas;
            public List<DataRow> oListImagenes;
            public List<string> oColumnasAlias;
            public FichasCorrectivo ficha;

            /// <summary>
            /// Can run off the UI thread. It only builds the adapter and then posts MostrarListado
            /// through RunOnUiThread, because Android allows view lookups and adapter binding only
            /// on the UI thread.
            /// </summary>
            internal void CrearAdapter()
            {
                ficha.oAccionesImagenesAdapter = new GeneralListViewAdapter<DataRow>(ficha.oActivity.BaseContext, ficha.oActivity, oColumnas, "", "", "Listado de Imagenes", oListImagenes, false, oColumnasAlias);
                ficha.oActivity.RunOnUiThread(MostrarListado);
            }

            internal void MostrarListado()
            {
                try
                {
                    ficha.lstImagenes = FichasCorrectivo.oView.FindViewById<ListView>(2131231386);
                    ficha.oAccionesImagenesAdapter.MostrarIcono1 = false;
                    ficha.oAccionesImagenesAdapter.MostrarIcono2 = false;
                    ficha.oAccionesImagenesAdapter.MostrarIcono3 = false;
                    // Builds the fixed header with one slot per column in oColumnas.
                    ficha.oAccionesImagenesAdapter.CreateFixedHeader(oColumnas.Count, FichasCorrectivo.oView, 2131231463);
                    ficha.oAccionesImagenesAdapter.DeleteEvent += (sender, e) =>
                    {
                        ListadoEventArgs args = (ListadoEventArgs)e;
                    };
                    // Tapping a row marks it selected in the adapter.
                    // ConfirmacionEliminarImagen.Aceptar later reads that id through
                    // getSelectedId.
                    ficha.lstImagenes.ItemClick += (sender, e) =>
                    {
                        if (ficha.oAccionesImagenesAdapter != null && e.View != null)
                            ficha.oAccionesImagenesAdapter.SetSelectedItem(e.Position, true);
                    };
                    ficha.lstImagenes.ItemLongClick += (sender, e) => { };
                    ficha.lstImagenes.Adapter = ficha.oAccionesImagenesAdapter;
                    ficha.oAccionesImagenesAdapter.NotifyDataSetChanged();
                }
                catch (Exception)
                {
                }
                finally
                {
                    // Ends the progress indicator in every case, including when binding throws and
                    // the exception is swallowed.
                    UIHelper.FinalizarProgressBar();
                }
            }
        }

        /// <summary>
        /// If the action row exists, automatic working activity is first recorded under its
        /// "Codigo". The method then locks rotation and shows a dialog with gallery, cancel and
        /// camera controls. A missing permission surfaces as Java.Lang.SecurityException and is
        /// handled separately below.
        /// </summary>
        private async void AgregarImagen()
        {
            try
            {
                DataRow drAccion = oAccionCorrectivaNE.GetAccionCorrectiva(IDPrincipal);
                if (drAccion != null)
                    ControlActividad.RegistrarTrabajandoAutomatico(oActivity, drAccion.Field<string>("Codigo"));
                Global.FijarRotacion(oActivity);
                TelratorDialog dialogAgregarImagen = new TelratorDialog(oActivity, (int)TelratorDialog.TipoDialogo.Cualquiera);
                dialogAgregarImagen.SetTitle("Agregar imagen");
                dialogAgregarImagen.SetContentView(2131427370);
                if (dialogAgregarImagen != null)
                {
                    ImageView imgGaleria = dialogAgregarImagen.FindViewById<ImageView>(2131231161);
                    imgGaleria.Touch += Global.TouchIconHighLight;
                    imgGaleria.Click += (sender, e) =>
                    {
                        try
                        {
                            // Clears any earlier selection so the result of this pick is the only
                            // document held.
                            documento_seleccionado = null;
                            Intent intent = new Intent();
                            intent.SetType("image/*");
                            intent.SetAction("android.intent.action.GET_CONTENT");
                            // Opens a chooser over GET_CONTENT restricted to image MIME types. The
                            // picked image comes back to the activity's result callback under
                            // request code 0.
                            oActivity.StartActivityForResult(Intent.CreateChooser(intent, "Seleccione imagen"), 0);
                        }
                        catch (Exception)
                        {
                        }
                    };
                    Button btnCancelar = dialogAgregarImagen.FindViewById<Button>(2131230852);
                    btnCancelar.Click += (sender, e) =>
                    {
                        // Cancelling also drops the selected document, so nothing picked earlier
                        // carries over into a later save.
                        documento_seleccionado = null;
                        dialogAgregarImagen.Dismiss();
                    };
                    ImageView imgCamara = dialogAgregarImagen.FindViewById<ImageView>(2131231181);
                    imgCamara.Touch += Global.TouchIconHighLight;
                    // Delegates to CapturarImagen, which locks rotation again and starts the
                    // capture thread.
                    imgCamara.Click += (sender, e) => CapturarImagen();
                }
                dialogAgregarImagen.Show();
            }
            catch (Java.Lang.SecurityException)
            {
                // Tells the user that permissions are missing, then opens the system app-details
                // settings screen for this package, built from "package:" plus the package name.
                Consola.MostrarMensaje("No se puede realizar la operación porque faltan permisos sobre la camara. Verifique desde la sección Ajustes -> Aplicaciones -> Telrator", "Telrator", 0, true, false, false, false);
                oActivity.StartActivity(new Intent("android.settings.APPLICATION_DETAILS_SETTINGS", Android.Net.Uri.Parse("package:" + Application.Context.PackageName)));
            }
            catch (Exception ex)
            {
                Consola.MostrarMensaje(ex.Message, "", 0, true, false, false, false);
            }
        }

        /// <summary>
        /// Locks rotation, clears the selected document and starts a new thread running
        /// HiloCapturarImagen. The handler therefore returns at once, and this try covers only
        /// starting the thread, not the capture itself.
        /// </summary>
        private async void CapturarImagen()
        {
            try
            {
                Global.FijarRotacion(oActivity);
                documento_seleccionado = null;
                new Thread(new ThreadStart(HiloCapturarImagen)).Start();
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Confirms deleting an image. Aceptar deletes the row selected in the image adapter. Only
        /// on success does it recompute the date, reload the images, save and reset the selection
        /// to the first row. The dialog closes either way.
        /// </summary>
        private sealed class ConfirmacionEliminarImagen
        {
            public FichasCorrectivo ficha;
            public Dialog dialogConfirmacion;

            internal void Aceptar(object sender, EventArgs e)
            {
                try
                {
                    int idImagen = ficha.oAccionesImagenesAdapter.getSelectedId();
                    if (ficha.EliminarImagenAccionCorrectiva(idImagen))
                    {
                        ficha.oAccionCorrectivaNE.EstablecerFechaPrimeraAtencion(ficha.IDPrincipal);
                        List<DataRow> listImagenes = ficha.oAccionCorrectivaNE.GetImagenes(ficha.IDPrincipal);
                        ficha.oAccionesImagenesAdapter.ActualizarListaItems(listImagenes);
                        Global.GuardarCambiosLocalesGeneralDirecto(false);
                        // Resets the selection to position 0 after the reload, since the deleted
                        // row's position no longer holds it.
                        ficha.oAccionesImagenesAdapter.SetSelectedItem(0, false);
                    }
                    dialogConfirmacion.Dismiss();
                }
                catch (Exception ex)
                {
                    Consola.MostrarMensaje(ex.Message, "", 0, true, false, false, false);
                }
            }

            internal void Cancelar(object sender, EventArgs e)
            {
                dialogConfirmacion.Dismiss();
            }
        }

        /// <summary>
        /// Handles product selection in the add-material dialog. For a positive item id it maps the
        /// spinner text back to a product and, under the configured conditions, shows or hides the
        /// traceability controls. An id of 0 or less clears IdObjProducto to an empty string.
        /// </summary>
        private sealed class SeleccionProducto
        {
            public FichasCorrectivo ficha;
            public Spinner spProducto;
            public ConfigNE oConfigNE;
            public DataRow drStockTrazabilidad;

            internal void ProductoSeleccionado(object sender, AdapterView.ItemSelectedEventArgs e)
            {
                if (e.Id > 0)
                {
                    try
                    {
                        string text = (string)spProducto.GetItemAtPosition(e.Position);
                        // Matches on "Referencia Descripcion" joined by one space, so spinner
                        // items must use exactly that format. Example: Referencia "A1" and
                        // Descripcion "Tubo" match the item "A1 Tubo". Without a match, oProducto
                        // is null, the next line throws, the empty catch swallows it and
                        // IdObjProducto keeps its old value.
                        Producto oProducto = ficha.oListProductos.AsEnumerable().Where(p => (p.Referencia + " " + p.Descripcion).Equals(text)).FirstOrDefault();
                        ficha.IdObjProducto = oProducto.Referencia;
                        // Traceability is only looked up when privolor sync is on and the
                        // technician has a warehouse; otherwise the quantity field keeps its
                        // current state.
                        if (oConfigNE.Get().SyncroprivoLor == 1 && TecnicoNE.TieneAlmacen())
                        {
                            // A product without a stock row keeps 0 here, which takes the else
                            // branch: traceability controls hidden and quantity enabled.
                            int trazabilidad = 0;
                            StockMovilNE oStockMovilNE = new StockMovilNE();
                            DataRow drStock = oStockMovilNE.GetStockArticulo(ficha.IdObjProducto);
                            if (drStock != null)
                                trazabilidad = (int)drStock["trazabilidad"];
                            // Values 1 and 2 both show the traceability controls and disable the
                            // quantity field. Only 2 changes the label to "Nº de Serie", and 1
                            // leaves the label text as it was.
                            if (trazabilidad == 1 || trazabilidad == 2)
                            {
                                TextView lblTrazabilidad = ficha.dialogAgregarMaterial.FindViewById<TextView>(2131231325);
                                TextView txtTrazabilidad = ficha.dialogAgregarMaterial.FindViewById<TextView>(2131231847);
                                TextView txtCantidad = ficha.dialogAgregarMaterial.FindViewById<TextView>(2131231915);
                                txtTrazabilidad.Visibility = ViewStates.Visible;
                                lblTrazabilidad.Visibility = ViewStates.Visible;
                                if (trazabilidad == 2)
                                    lblTrazabilidad.Text = "Nº de Serie";
                                // The click handler is attached once per field and reads the
                                // stock row of the product chosen most recently.
                                drStockTrazabilidad = drStock;
                                if (!txtTrazabilidad.HasOnClickListeners)
                                {
                                    txtTrazabilidad.Click += (s, a) =>
                                    {
                                        try
                                        {
                                            if (drStockTrazabilidad != null)
                                                ConsultaStock.VerNroSerieLotes(ficha.oActivity, drStockTrazabilidad.Field<int>("IdObjeto"), true, true, ficha.dialogAgregarMaterial, false, 0, 100);
                                        }
                                        catch (Exception)
                                        {
                                        }
                                    };
                                }
                                txtCantidad.Enabled = false;
                            }
                            else
                            {
                                // Non-traceable product: re-enables quantity and hides both
                                // traceability views, undoing any earlier traceable selection in
                                // the same dialog.
                                ficha.dialogAgregarMaterial.FindViewById<TextView>(2131231915).Enabled = true;
                                TextView txtTrazabilidad = ficha.dialogAgregarMaterial.FindViewById<TextView>(2131231847);
                                TextView lblTrazabilidad = ficha.dialogAgregarMaterial.FindViewById<TextView>(2131231325);
                                txtTrazabilidad.Visibility = ViewStates.Gone;
                                lblTrazabilidad.Visibility = ViewStates.Gone;
                            }
                        }
                    }
                    catch (Exception)
                    {
                    }
                }
                else
                {
                    ficha.IdObjProducto = "";
                }
            }
        }

        /// <summary>
        /// Predicate object: EsDistinto keeps every product whose Referencia differs from oRef's.
        /// oRef must be set before use.
        /// </summary>
        private sealed class FiltroProductoDistinto
        {
            public Producto oRef;

            internal bool EsDistinto(Producto p)
            {
                return p.Referencia != oRef.Referencia;
            }
        }

        /// <summary>
        /// Two predicates over one technician group. EsDelGrupo compares a row's IdObjGrupoTecnico
        /// with idGrupoTecnico, and EsTecnicoDelGrupo tests membership in idsTecnicosGrupo.
        /// Field&lt;int&gt; throws if the column holds DBNull.
        /// </summary>
        private sealed class FiltroGrupoTecnico
        {
            public int idGrupoTecnico;
            public int[] idsTecnicosGrupo;

            internal bool EsDelGrupo(DataRow t)
            {
                return t.Field<int>("IdObjGrupoTecnico").Equals(idGrupoTecnico);
            }

            internal bool EsTecnicoDelGrupo(Tecnico te)
            {
                return idsTecnicosGrupo.Contains(te.IdObjeto);
            }
        }

        /// <summary>
        /// EsTrabajoVinculado is true only when both the linked document code and the linked
        /// document type id match. A code match with a different type returns false.
        /// EsTecnicoAsignado tests membership in idsTecnicos.
        /// </summary>
        private sealed class FiltroTrabajo
        {
            public string codigo_trabajo;
            public int idTipoTrabajo;
            public int[] idsTecnicos;

            internal bool EsTrabajoVinculado(DataRow p)
            {
                if (p.Field<string>("CodigoDocumentoVinculado").Equals(codigo_trabajo))
                    return p.Field<int>("IdobjTipoDocumentoVinculado").Equals(idTipoTrabajo);
                return false;
            }

            internal bool EsTecnicoAsignado(Tecnico t)
            {
                return idsTecnicos.Contains(t.IdObjeto);
            }
        }

        #region Eventos
        /// <summary>
        /// Signature for handlers of combo-item selection events carrying SelectItemComboEventArgs.
        /// </summary>
        public delegate void SelectItemComboHandler(object sender, SelectItemComboEventArgs e);
        #endregion

        /// <summary>The camera capture CapturarImagen runs on its thread.</summary>
        private void HiloCapturarImagen()
        {
            // Runs on the background thread started by CapturarImagen, so any view work reached
            // from here has to be posted back to the UI thread.
            GuardarFotoActual();
        }
    }
}
