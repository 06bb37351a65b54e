/*
 * Shows one incident, chosen by an intervention id and a principal id, in several sheets inside a
 * host view. Each sheet has its own Cargar method: incident data, actions, materials and the
 * diagnosis form. The action and material sheets keep their rows in static lists and counts. The
 * nested grid adapters read those lists directly, so every change first updates the list and
 * count, then clears the row cache, resets the selected id and builds a new adapter. Each save or
 * delete writes through the Negocio classes, then calls DataProvider.UpdateGeneral and updates the
 * connection indicators in the activity.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Android.App;
using Android.Content;
using Android.Views;
using Android.Widget;
using Android.Graphics;
using Android.Runtime;
using Android.OS;

using Entidades;
using Negocio;
using Sincronizacion;
using Datos;
using Android.Graphics.Drawables;

namespace aaaaaaaaaaaaaa
{
    /// <summary>
    /// Per-incident data lives in instance fields, but the action and material lists, their counts
    /// and the row caches are static. Every instance and both nested adapters therefore share one
    /// set of rows, and the last Cargar call decides what the grids show.
    /// </summary>
    public class FichasIncidencia
    {
        /// <summary>
        /// Root view for the sheet controls; every sheet lookup goes through it, while the sync
        /// indicators are looked up on oActivity.
        /// </summary>
        Android.Views.View oView;
        Android.App.Activity oActivity;
        /// <summary>
        /// Reused by the data, actions and materials loaders, each of which reads the incident
        /// again instead of caching it.
        /// </summary>
        Negocio.IncidenciaNE oIncidenciaNE = new Negocio.IncidenciaNE();
        Negocio.TipoIncidenciaNE oTipoFalloNE = new Negocio.TipoIncidenciaNE();
        /// <summary>
        /// Passed as a string to GetByID and GetAccionesIncidencia, but as an int to
        /// GetMaterialesIncidencia and the report lookups.
        /// </summary>
        int IDPrincipal = 0;
        int IDIntervencion = 0;
        /// <summary>
        /// Used by CargarFichaDatosIncidencia; the action and material loaders declare a local
        /// screen with the same name, and their adapters capture that local one.
        /// </summary>
        screen oScreen;

        /// <summary>
        /// Filled by CargarComboTipoFallo and CargarComboMotivoFallo in the same order as the
        /// spinner items, so a spinner position is also an index into these lists.
        /// </summary>
        List<TipoFallo> oListTipoFallo = null;
        List<MotivoFallo> oListMotivoFallo = null;
        /// <summary>
        /// Set to true when GuardarAccionIncidencia starts. It is cleared by the accept handler
        /// after a successful save, or by the catch in GuardarAccionIncidencia. While it is true,
        /// pressing accept saves nothing.
        /// </summary>
        private bool bAgregandoAccion = false;

        /// <summary>
        /// Clears both static row caches because their keys are grid positions, and entries left
        /// from an earlier sheet would point at views that no longer exist. The static action and
        /// material lists stay as they are until a Cargar method reloads them.
        /// </summary>
        public FichasIncidencia(Android.Views.View pView, Android.App.Activity pActivity, int pIDIntervencion, int pIDPrincipal)
        {
            this.oView = pView;
            this.oActivity = pActivity;
            this.IDPrincipal = pIDPrincipal;
            this.IDIntervencion = pIDIntervencion;
            this.oScreen = new screen();

            oListItemsAcciones.Clear();
            oListItemsMateriales.Clear();
        }

        /// <summary>
        /// Reads the default display's metrics and truncates the density to an int, so 1.5 gives 1
        /// and 0.75 gives 0.
        /// </summary>
        public int getDensity()
        {
            Display display = this.oActivity.WindowManager.DefaultDisplay;
            Android.Util.DisplayMetrics dMetrics = new Android.Util.DisplayMetrics();
            display.GetMetrics(dMetrics);
            return (int)dMetrics.Density;
        }

        /// <summary>
        /// Fills the read-only incident fields from a single GetByID call. When no incident is
        /// found, the views keep their current text. An exception stops filling at the failing
        /// field and is reported through Consola, not rethrown.
        /// </summary>
        public void CargarFichaDatosIncidencia()
        {
            try
            {
                // The same id pair is used by the other loaders; here the principal id is passed
                // as a string.
                Incidencia oIncidencia = oIncidenciaNE.GetByID(this.IDIntervencion, IDPrincipal.ToString());

                if (oIncidencia != null)
                {
                    TextView oTxtProblemas = (TextView)oView.FindViewById(Resource.Id.txtHistorialDatosIncidenciaDescripcionProblemas);
                    oTxtProblemas.Text = oIncidencia.Problema;
                    oScreen.Ajustar(oTxtProblemas, false);

                    TextView oTxtSuRef = (TextView)oView.FindViewById(Resource.Id.txtHistorialDatosIncidenciaSuRef);
                    oTxtSuRef.Text = oIncidencia.SuRef;
                    oScreen.Ajustar(oTxtSuRef, false);

                    TextView oTxtDatosContacto = (TextView)oView.FindViewById(Resource.Id.txtHistorialDatosIncidenciaDatosContacto);
                    oTxtDatosContacto.Text = oIncidencia.Contacto;
                    oScreen.Ajustar(oTxtDatosContacto, false);

                    TextView oTxtFechaDeHoy = (TextView)oView.FindViewById(Resource.Id.txtHistorialDatosAsociadosFechaDeHoy);
                    // Shows the device's current date, not a stored one.
                    oTxtFechaDeHoy.Text = DateTime.Today.ToShortDateString2();
                    oScreen.Ajustar(oTxtFechaDeHoy, false);

                    TextView oTxtFechaPrevista = (TextView)oView.FindViewById(Resource.Id.txtHistorialDatosAsociadosVisitaPrevista);
                    // The stored date is converted to UTC before formatting, so the day shown can
                    // move across midnight. For example, 00:30 local time at UTC+2 becomes 22:30
                    // of the previous day.
                    oTxtFechaPrevista.Text = oIncidencia.FechaPrevista.ToUniversalTime().ToShortDateString2();
                    oScreen.Ajustar(oTxtFechaPrevista, false);

                    TextView oTxtFechaApertura = (TextView)oView.FindViewById(Resource.Id.txtHistorialDatosAsociadosFechaApertura);
                    oTxtFechaApertura.Text = oIncidencia.FechaApertura.ToUniversalTime().ToShortDateString2();
                    oScreen.Ajustar(oTxtFechaApertura, false);

                    TextView oTxtSeveridad = (TextView)oView.FindViewById(Resource.Id.txtHistorialDatosAsociadosSeveridad);
                    oTxtSeveridad.Text = oIncidencia.Severidad.Descripcion;
                    // Only non-urgent severities, where Urgente is 0, lose their compound
                    // drawables and get black text; any other value leaves the view's existing
                    // drawables and colour in place.
                    if (oIncidencia.Severidad.Urgente == 0)
                    {
                        oTxtSeveridad.SetCompoundDrawables(null, null, null, null);
                        oTxtSeveridad.SetTextColor(Color.Black);
                    }
                    oScreen.Ajustar(oTxtSeveridad, false);

                    // Adjusted before its text is known; when the type lookup below returns null,
                    // the view keeps whatever text it already had.
                    TextView oTxtTipo = (TextView)oView.FindViewById(Resource.Id.txtHistorialDatosAsociadosTipo);
                    oScreen.Ajustar(oTxtTipo, false);

                    // TipoFallo is turned into a string key for the type lookup.
                    TipoIncidencia oTipo = oTipoFalloNE.GetByID(oIncidencia.TipoFallo.ToString());
                    if (oTipo != null)
                    {
                        oTxtTipo.Text = oTipo.Descripcion;
                    }

                    TextView oTxtObservacionesInternas = (TextView)oView.FindViewById(Resource.Id.txtHistorialDatosAsociadosObservacionesInternas);
                    oTxtObservacionesInternas.Text = oIncidencia.ObservacionesInternas;
                    oScreen.Ajustar(oTxtObservacionesInternas, false);

                    TextView oTxtAntecedentes = (TextView)oView.FindViewById(Resource.Id.txtHistorialDatosAsociadosAntecedentes);
                    oTxtAntecedentes.Text = oIncidencia.Antecedentes;
                    oScreen.Ajustar(oTxtAntecedentes, false);
                }
            }
            catch (Exception ex)
            {
                // Errors are shown to the user and swallowed, so a caller cannot tell whether the
                // sheet was filled.
                Consola.MostrarError(ex.Message, ex.TargetSite.Name.ToString(), "");
            }
        }

        /// <summary>
        /// Loads the incident's actions into the static list and binds the grid. It then attaches
        /// handlers for row selection, the add dialog and the delete confirmation. The handlers are
        /// attached with +=, so they add up on the same views across calls.
        /// </summary>
        public void CargarFichaAccionesIncidencia()
        {
            try
            {
                // Local instance captured by the lambdas below; every adapter built for this grid,
                // including the ones rebuilt after a save or delete, uses it.
                screen oScreen = new screen();

                TableRow oTbrTituloAccionesIncidencia = (TableRow)oView.FindViewById(Resource.Id.tbrAccionesIncidenciaTitulo);
                oScreen.AjustarTabla(oTbrTituloAccionesIncidencia, false, false);

                TableRow oTbrDetallesAccionesIncidencia = (TableRow)oView.FindViewById(Resource.Id.tbrAccionesIncidenciaDetalles);
                oScreen.AjustarTabla(oTbrDetallesAccionesIncidencia, false, false);

                //Cargar grid Acciones
                FichasIncidencia.oListAcciones = oIncidenciaNE.GetByID(IDIntervencion, IDPrincipal.ToString()).Acciones;
                // A null result is replaced with an empty list and a count of 0, so the adapter
                // can size its id array and report Count without a null list.
                if (FichasIncidencia.oListAcciones != null)
                {
                    // The adapter reports this count, not the list's Count, so the two must change
                    // together.
                    FichasIncidencia.intCantidadAcciones = FichasIncidencia.oListAcciones.Count;
                }
                else
                {
                    FichasIncidencia.oListAcciones = new List<Entidades.AccionIncidencia>();
                    FichasIncidencia.intCantidadAcciones = 0;
                }

                // The adapter must be built after the list is set, because its id array is sized
                // from oListAcciones.Count when it is constructed.
                this.grdAccionesIncidencia = this.oView.FindViewById<GridView>(Resource.Id.grd_acciones_incidencias);
                this.grdAccionesIncidencia.SetNumColumns(1);
                this.grdAccionesIncidencia.Adapter = new GridAccionesIncidenciaAdapter(oActivity.BaseContext, oScreen);
                // Maps the tapped position to the IdObjeto that GetView recorded for that row, and
                // keeps it as the selection used by the delete button.
                this.grdAccionesIncidencia.ItemClick += (sender, args) =>
                {
                    try
                    {
                        GridAccionesIncidenciaAdapter adapter = (GridAccionesIncidenciaAdapter)grdAccionesIncidencia.Adapter;
                        // A row that has not been drawn still has 0 in its id slot, and 0 is read
                        // everywhere as no selection.
                        this.intIDAccionIncidencia = adapter.GetItemId(args.Position);
                        Comun.PintarFila(this.intIDAccionIncidencia, grdAccionesIncidencia, FichasIncidencia.oListAcciones.Count, 2);
                    }
                    catch (Exception ex)
                    {
                        Consola.MostrarError(ex.Message, ex.TargetSite.Name.ToString(), "");
                    }
                };

                //Boton añadir accion a la incidencia
                ImageView ibtAnyadirAccion = (ImageView)this.oView.FindViewById(Resource.Id.ibtFichaAccionesIncidenciaNuevo);
                // Builds a fresh dialog on each click, wires its buttons, fills the action-type
                // spinner and shows it; nothing from an earlier dialog is reused.
                ibtAnyadirAccion.Click += delegate (object o, EventArgs args)
                {
                    try
                    {
                        // The field is replaced on each click; the accept and cancel handlers read
                        // the field, so they act on the dialog that is currently open.
                        this.dialogAgregarAccion = new TelratorDialog(this.oView.Context, (int)TelratorDialog.TipoDialogo.Cualquiera);
                        this.dialogAgregarAccion.SetTitle("Agregar acción");
                        this.dialogAgregarAccion.SetContentView(Resource.Layout.dialog_accion_incidencia);

                        if (this.dialogAgregarAccion != null)
                        {
                            Button oBtnSeleccionar = (Button)this.dialogAgregarAccion.FindViewById(Resource.Id.btn_seleccion_aceptar);
                            oBtnSeleccionar.Click += delegate (Object sender, EventArgs e)
                            {
                                try
                                {
                                    if (this.dialogAgregarAccion != null)
                                    {
                                        // Both views are looked up in the dialog, not in the
                                        // sheet; the observations view uses the same id as the
                                        // sheet's internal-observations field.
                                        TextView oTxtHoras = (TextView)this.dialogAgregarAccion.FindViewById(Resource.Id.txtAccionIncidenciaHoras);
                                        TextView oTxtObservaciones = (TextView)this.dialogAgregarAccion.FindViewById(Resource.Id.txtHistorialDatosAsociadosObservacionesInternas);
                                        // Commas are replaced with dots and parsed with the
                                        // invariant culture, so "1.5" and "1,5" both read as one
                                        // and a half hours on any device; empty or non-numeric
                                        // text throws and the dialog stays open.
                                        double dblHoraTotales = double.Parse(oTxtHoras.Text.Replace(",", "."), System.Globalization.CultureInfo.InvariantCulture);
                                        // The sender is the accept button that was pressed.
                                        Button oBoton = (Button)sender;
                                        // The button is disabled before saving to block double
                                        // taps and enabled again after a successful save or an
                                        // error; when the save returns false it stays disabled.
                                        oBoton.Enabled = false;

                                        if (!this.bAgregandoAccion)
                                        {
                                            // idTipoAccion is whatever the spinner last reported
                                            // through the handler set up in CargarComboTipoAccion.
                                            // On success, GuardarAccionIncidencia has already
                                            // reloaded oListAcciones and the count.
                                            if (this.GuardarAccionIncidencia(this.idTipoAccion, dblHoraTotales,
                                                oTxtObservaciones.Text))
                                            {
                                                oBoton.Enabled = true;
                                                this.bAgregandoAccion = false;
                                                // Cached rows are keyed by position and now describe
                                                // the old list, so they are dropped; the selection
                                                // is reset so that delete does not act on a stale
                                                // id.
                                                FichasIncidencia.oListItemsAcciones.Clear();
                                                this.intIDAccionIncidencia = 0;
                                                // A new adapter is needed so that its id array is
                                                // sized to the reloaded count.
                                                grdAccionesIncidencia.Adapter = new GridAccionesIncidenciaAdapter(this.oView.Context, oScreen);
                                                this.dialogAgregarAccion.Dismiss();
                                            }
                                        }

                                    }
                                }
                                catch (Exception exc)
                                {
                                    ((Button)sender).Enabled = true;
                                    // TargetSite can be null here, and an empty name is used in
                                    // that case.
                                    Consola.MostrarError(exc.Message, exc.TargetSite != null ? exc.TargetSite.Name : "", "");
                                }
                            };

                            // Cancel only closes the dialog; no save is attempted and the
                            // selection is left as it was.
                            Button oBtnCancelar = (Button)this.dialogAgregarAccion.FindViewById(Resource.Id.btn_seleccion_cancelar);
                            oBtnCancelar.Click += delegate (Object sender, EventArgs e)
                            {
                                if (this.dialogAgregarAccion != null)
                                {
                                    this.dialogAgregarAccion.Dismiss();
                                }
                            };
                        }

                        // Filled after the buttons are wired and before Show; the spinner's
                        // ItemSelected handler is what sets idTipoAccion.
                        this.CargarComboTipoAccion();
                        dialogAgregarAccion.Show();
                    }
                    catch (Exception ex)
                    {
                        Consola.MostrarError(ex.Message, ex.TargetSite.Name.ToString(), "");
                    }
                };

                //Boton eliminar accion de la incidencia
                ImageView ibtEliminarAccion = (ImageView)this.oView.FindViewById(Resource.Id.ibt_fichas_acciones_incidencia_eliminar);
                // Acts only when there is at least one action and a row has been selected. Both
                // operands of & are evaluated, which has no effect here because neither has side
                // effects.
                ibtEliminarAccion.Click += delegate (object sender, EventArgs e)
                {
                    try
                    {
                        if (FichasIncidencia.intCantidadAcciones > 0
                            & this.intIDAccionIncidencia != 0)
                        {
                            // A separate confirmation dialog is built on each click; it can be
                            // closed with back, which deletes nothing.
                            Android.App.Dialog dialogConfirmacion = new TelratorDialog(this.oView.Context, (int)TelratorDialog.TipoDialogo.Cualquiera);
                            dialogConfirmacion.SetTitle("Eliminar accion");
                            dialogConfirmacion.SetCancelable(true);
                            dialogConfirmacion.SetContentView(Resource.Layout.dialog_confirmacion);
                            TextView oTxtHeadertext = (TextView)dialogConfirmacion.FindViewById(Resource.Id.htxt_dial_head_subtext);
                            oTxtHeadertext.Text = "¿Seguro quiere eliminar la accion seleccionada?";

                            Button oBtnEliminarAceptar = (Button)dialogConfirmacion.FindViewById(Resource.Id.btn_seleccion_aceptar);
                            // Deletes the stored action first, then mirrors the change locally: it
                            // finds the position, lowers the count, removes the row, clears the
                            // cache, resets the selection and rebuilds the adapter.
                            oBtnEliminarAceptar.Click += delegate (Object s, EventArgs ev)
                            {
                                try
                                {
                                    GridAccionesIncidenciaAdapter adapter = (GridAccionesIncidenciaAdapter)grdAccionesIncidencia.Adapter;

                                    if (this.intIDAccionIncidencia != 0)
                                    {
                                        if (this.EliminarAccionIncidencia(Convert.ToInt32(this.intIDAccionIncidencia)))
                                        {
                                            // When the id is not in the list, the returned
                                            // position equals the list's Count, so RemoveAt throws
                                            // and the empty catch below leaves the dialog open.
                                            int iPos = this.BuscarPosicionListaAcciones(Convert.ToInt32(this.intIDAccionIncidencia));
                                            FichasIncidencia.intCantidadAcciones -= 1;
                                            FichasIncidencia.oListAcciones.RemoveAt(iPos);
                                            FichasIncidencia.oListItemsAcciones.Clear();
                                            this.intIDAccionIncidencia = 0;
                                            // Rebuilt so that Count and the id array match the
                                            // shortened list.
                                            grdAccionesIncidencia.Adapter = new GridAccionesIncidenciaAdapter(this.oView.Context, oScreen);
                                        }
                                    }

                                    // Reached when the delete returns false as well, so the dialog
                                    // also closes when the action was not found in the store.
                                    dialogConfirmacion.Dismiss();
                                }
                                catch (Exception exc)
                                {

                                }
                            };

                            // Closes the dialog and keeps the selection.
                            Button oBtnEliminarCancelar = (Button)dialogConfirmacion.FindViewById(Resource.Id.btn_seleccion_cancelar);
                            oBtnEliminarCancelar.Click += delegate (Object s, EventArgs ev)
                            {
                                dialogConfirmacion.Dismiss();
                            };

                            dialogConfirmacion.Show();
                        }
                    }
                    catch (Exception ex)
                    {
                        Consola.MostrarError(ex.Message, ex.TargetSite.Name.ToString(), "");
                    }
                };
            }
            catch (Exception ex)
            {
                Consola.MostrarError(ex.Message, ex.TargetSite.Name.ToString(), "");
            }
        }

        /// <summary>
        /// Follows the same steps as the action sheet for materials. The materials come from
        /// GetMaterialesIncidencia, not from the incident object. The same rule applies: the list
        /// and count first, then the cache, the selection and a new adapter.
        /// </summary>
        public void CargarFichaMaterialesIncidencia()
        {
            try
            {
                Incidencia oIncidencia = oIncidenciaNE.GetByID(IDIntervencion, IDPrincipal.ToString());
                // A null result is normalised below in the same way as for actions, so the adapter
                // can size its id array from Count.
                oListMateriales = oIncidenciaNE.GetMaterialesIncidencia(IDIntervencion, IDPrincipal);
                if (oListMateriales != null)
                {
                    intCantidadMateriales = oListMateriales.Count;
                }
                else
                {
                    oListMateriales = new List<MaterialAsistencia>();
                    intCantidadMateriales = 0;
                }

                // This local instance is captured by every material adapter built in the handlers
                // below.
                screen oScreen = new screen();

                //Cargar grid Materiales
                this.grdMaterialesIncidencia = this.oView.FindViewById<GridView>(Resource.Id.grd_Materiales_incidencias);
                this.grdMaterialesIncidencia.SetNumColumns(1);
                // Built after oListMateriales is set, because the adapter sizes its id array from
                // that list when it is constructed.
                this.grdMaterialesIncidencia.Adapter = new GridMaterialesIncidenciaAdapter(oActivity.BaseContext, oScreen);
                this.grdMaterialesIncidencia.ItemClick += (sender, args) =>
                {
                    try
                    {
                        GridMaterialesIncidenciaAdapter adapter = (GridMaterialesIncidenciaAdapter)grdMaterialesIncidencia.Adapter;
                        this.intIDMaterialIncidencia = adapter.GetItemId(args.Position);
                        // The count passed here is the list's Count, not intCantidadMateriales.
                        Comun.PintarFila(this.intIDMaterialIncidencia, grdMaterialesIncidencia, oListMateriales.Count, 2);
                    }
                    catch (Exception ex)
                    {
                        Consola.MostrarError(ex.Message, ex.TargetSite.Name.ToString(), "");
                    }
                };

                //Boton añadir material a la incidencia
                ImageView ibtAnyadirMaterial = (ImageView)this.oView.FindViewById(Resource.Id.ibtFichaAccionesIncidenciaNuevo);
                ibtAnyadirMaterial.Click += delegate (object o, EventArgs args)
                {
                    try
                    {
                        // A new material dialog is built on each click; the field points at it for
                        // the handlers below.
                        this.dialogAgregarMaterial = new TelratorDialog(this.oView.Context, (int)TelratorDialog.TipoDialogo.Cualquiera);
                        this.dialogAgregarMaterial.SetTitle("Agregar Material");
                        this.dialogAgregarMaterial.SetContentView(Resource.Layout.dialog_material_incidencia);

                        if (this.dialogAgregarMaterial != null)
                        {
                            Button oBtnSeleccionar = (Button)this.dialogAgregarMaterial.FindViewById(Resource.Id.btn_seleccion_aceptar);
                            oBtnSeleccionar.Click += delegate (Object sender, EventArgs e)
                            {
                                try
                                {
                                    if (this.dialogAgregarMaterial != null)
                                    {
                                        TextView oTxtCantidad = (TextView)this.dialogAgregarMaterial.FindViewById(Resource.Id.txtMaterialIncidenciaCantidad);

                                        // The quantity must be a whole number, so "12" gives 12.
                                        // Empty or non-numeric text throws FormatException, the
                                        // empty catch ignores it and the dialog stays open with no
                                        // message.
                                        int iCantidad = Convert.ToInt32(oTxtCantidad.Text);

                                        // idProducto is the last value reported by the product
                                        // spinner set up in CargarComboProducto.
                                        if (this.GuardarMaterialIncidencia(this.idProducto, iCantidad))
                                        {
                                            // Same reset as after adding an action: the cache is
                                            // cleared, the selection reset and the adapter
                                            // rebuilt, so positions and ids match the reloaded
                                            // list.
                                            FichasIncidencia.oListItemsMateriales.Clear();
                                            this.intIDMaterialIncidencia = 0;
                                            grdMaterialesIncidencia.Adapter = new GridMaterialesIncidenciaAdapter(this.oView.Context, oScreen);
                                            this.dialogAgregarMaterial.Dismiss();
                                        }
                                    }
                                }
                                catch (Exception exc)
                                { }
                            };

                            Button oBtnCancelar = (Button)this.dialogAgregarMaterial.FindViewById(Resource.Id.btn_seleccion_cancelar);
                            oBtnCancelar.Click += delegate (Object sender, EventArgs e)
                            {
                                if (this.dialogAgregarMaterial != null)
                                {
                                    this.dialogAgregarMaterial.Dismiss();
                                }
                            };
                        }

                        // The spinner is filled before Show, and its ItemSelected handler keeps
                        // idProducto current.
                        this.CargarComboProducto();
                        this.dialogAgregarMaterial.Show();
                    }
                    catch (Exception ex)
                    {
                        Consola.MostrarError(ex.Message, ex.TargetSite.Name.ToString(), "");
                    }
                };

                //Boton eliminar material de la incidencia
                ImageView ibtEliminarMaterial = (ImageView)this.oView.FindViewById(Resource.Id.ibt_fichas_acciones_incidencia_eliminar);
                // Opens the confirmation only when there is at least one material and a row has
                // been selected.
                ibtEliminarMaterial.Click += delegate (object sender, EventArgs e)
                {
                    try
                    {
                        if (FichasIncidencia.intCantidadMateriales > 0
                            & this.intIDMaterialIncidencia != 0)
                        {
                            Android.App.Dialog dialogConfirmacion = new TelratorDialog(this.oView.Context, (int)TelratorDialog.TipoDialogo.Cualquiera);
                            dialogConfirmacion.SetTitle("Eliminar material");
                            dialogConfirmacion.SetCancelable(true);
                            dialogConfirmacion.SetContentView(Resource.Layout.dialog_confirmacion);
                            TextView oTxtHeadertext = (TextView)dialogConfirmacion.FindViewById(Resource.Id.htxt_dial_head_subtext);
                            oTxtHeadertext.Text = "¿Seguro quiere eliminar el material seleccionado?";

                            Button oBtnEliminarAceptar = (Button)dialogConfirmacion.FindViewById(Resource.Id.btn_seleccion_aceptar);
                            oBtnEliminarAceptar.Click += delegate (Object s, EventArgs ev)
                            {
                                try
                                {
                                    GridMaterialesIncidenciaAdapter adapter = (GridMaterialesIncidenciaAdapter)grdMaterialesIncidencia.Adapter;

                                    if (this.intIDMaterialIncidencia != 0)
                                    {
                                        // The stored material is removed first; the local list
                                        // changes only when that removal reports success.
                                        if (this.EliminarMaterialIncidencia(Convert.ToInt32(this.intIDMaterialIncidencia)))
                                        {
                                            // As with actions, an id that is not found gives the
                                            // list's Count, and the RemoveAt that follows throws
                                            // into the empty catch.
                                            int iPos = this.BuscarPosicionListaMateriales(Convert.ToInt32(this.intIDMaterialIncidencia));
                                            FichasIncidencia.oListMateriales.RemoveAt(iPos);
                                            FichasIncidencia.intCantidadMateriales -= 1;
                                            FichasIncidencia.oListItemsMateriales.Clear();
                                            this.intIDMaterialIncidencia = 0;
                                            grdMaterialesIncidencia.Adapter = new GridMaterialesIncidenciaAdapter(this.oView.Context, oScreen);
                                        }
                                    }

                                    // Closes the dialog after any outcome that does not throw.
                                    dialogConfirmacion.Dismiss();
                                }
                                catch (Exception exc)
                                {

                                }
                            };

                            Button oBtnEliminarCancelar = (Button)dialogConfirmacion.FindViewById(Resource.Id.btn_seleccion_cancelar);
                            oBtnEliminarCancelar.Click += delegate (Object s, EventArgs ev)
                            {
                                dialogConfirmacion.Dismiss();
                            };

                            dialogConfirmacion.Show();
                        }
                    }
                    catch (Exception ex)
                    {
                        Consola.MostrarError(ex.Message, ex.TargetSite.Name.ToString(), "");
                    }
                };
            }
            catch (Exception ex)
            {
                Consola.MostrarError(ex.Message, ex.TargetSite.Name.ToString(), "");
            }
        }

        /// <summary>
        /// Scans the static action list in order and returns the index of the first action with the
        /// given IdObjeto, or the list's Count when none matches. For ids [7, 9, 12], pId 9 gives 1
        /// and pId 5 gives 3.
        /// </summary>
        private int BuscarPosicionListaAcciones(int pId)
        {
            try
            {
                int ipos = 0;
                foreach (Entidades.AccionIncidencia acc in oListAcciones)
                {
                    if (acc.IdObjeto == pId)
                    {
                        break;
                    }

                    ipos += 1;
                }
                return ipos;
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Same scan over the static material list; the index of the first match, or Count when
        /// nothing matches.
        /// </summary>
        private int BuscarPosicionListaMateriales(int pId)
        {
            try
            {
                int ipos = 0;
                foreach (MaterialAsistencia mat in oListMateriales)
                {
                    if (mat.IdObjeto == pId)
                    {
                        break;
                    }

                    ipos += 1;
                }
                return ipos;
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Fills both failure spinners and pre-selects them from the stored report, if there is
        /// one. It then wires the save button, which creates or updates the report and syncs. The
        /// chosen ids live in locals that are captured by the spinner and save handlers.
        /// </summary>
        public void CargarFichaDatosDiagnosticoIncidencia()
        {
            try
            {
                Negocio.InformeAsistenciaNE oInformeIncidenciaNE = new InformeAsistenciaNE();
                // Captured by the closures below; 0 means nothing chosen, and the save handler
                // rejects it.
                int idTipoFallo = 0;
                int idMotivoFallo = 0;
                // Must run before the handlers and the selection loops, because both index into
                // the lists these calls fill.
                this.CargarComboTipoFallo(oView);
                this.CargarComboMotivoFallo(oView);

                Spinner spTipoFallo = (Spinner)oView.FindViewById(Resource.Id.spHistorialFichaDiagnosticoIncidenciaTipoFallo);
                spTipoFallo.ItemSelected += delegate (object sender, AdapterView.ItemSelectedEventArgs e)
                {
                    // For an ArrayAdapter the item id equals the position, so e.Id indexes the
                    // list in the order CargarComboTipoFallo built it.
                    TipoFallo oTipoFallo = this.oListTipoFallo[(int)e.Id];
                    idTipoFallo = (int)Convert.ToInt64(oTipoFallo.IdObjeto);
                };

                Spinner spMotivoFallo = (Spinner)oView.FindViewById(Resource.Id.spHistorialFichaDiagnosticoIncidenciaMotivoFallo);
                spMotivoFallo.ItemSelected += delegate (object sender, AdapterView.ItemSelectedEventArgs e)
                {
                    MotivoFallo oMotivoFallo = this.oListMotivoFallo[(int)e.Id];
                    idMotivoFallo = (int)Convert.ToInt64(oMotivoFallo.IdObjeto);
                };

                TextView oTxtObservacionCierre = (TextView)oView.FindViewById(Resource.Id.txtHistorialDatosAsociadosObservacionesInternas);
                TextView oTxtAnomaliasCierre = (TextView)oView.FindViewById(Resource.Id.txtHistorialFichaDiagnosticoIncidenciaAnomaliasCerrar);
                CheckBox oChkCierra = (CheckBox)oView.FindViewById(Resource.Id.chkHistorialFichaDiagnosticoIncidenciaIncidenciaCerrada);

                // Can be null for an incident that has no report yet; the form then starts empty
                // and unchecked.
                InformeAsistencia oInformeActual = oInformeIncidenciaNE.GetInformeIncidencia(IDIntervencion, IDPrincipal);

                if (oInformeActual != null)
                {
                    oTxtObservacionCierre.Text = oInformeActual.Observaciones.Trim();
                    oTxtAnomaliasCierre.Text = oInformeActual.Anomalias.Trim();

                    // Only the value 1 counts as closed; any other value leaves the box unchecked.
                    if (oInformeActual.Cierra == 1)
                    {
                        oChkCierra.Checked = true;
                    }
                    else
                    {
                        oChkCierra.Checked = false;
                    }

                    // Selects the spinner entry whose id matches the stored one. The ItemSelected
                    // handlers, not this loop, copy the id into idTipoFallo. Without a match the
                    // spinner keeps its current position.
                    for (int i = 0; i < this.oListTipoFallo.Count; i++)
                    {
                        if (this.oListTipoFallo[i].IdObjeto == oInformeActual.IdTipoFallo)
                        {
                            spTipoFallo.SetSelection(i);
                            break;
                        }
                    }

                    // Same matching for the cause, compared against IdCausa.
                    for (int i = 0; i < oListMotivoFallo.Count; i++)
                    {
                        if (this.oListMotivoFallo[i].IdObjeto == oInformeActual.IdCausa)
                        {
                            spMotivoFallo.SetSelection(i);
                            break;
                        }
                    }
                }

                //Boton guardar datos diagnostico
                Button ibtGuardarFicha = (Button)oView.FindViewById(Resource.Id.btnHistorialFichaDiagnosticoIncidenciaGuardarFicha);
                // Validates the form, then writes the report. The sync runs only after the local
                // save, and the same success message follows whether or not the sync reached the
                // server.
                ibtGuardarFicha.Click += delegate (Object sender, EventArgs e)
                {
                    try
                    {
                        // Only passed by ref to UpdateGeneral; its value is not read afterwards.
                        double Horas = 0;
                        Byte cerrada = 0;
                        if (oChkCierra.Checked)
                        {
                            cerrada = 1;
                        }
                        else
                        {
                            cerrada = 0;
                        }


                        // Both ids must be non-zero; when either is 0 the message shown is the one
                        // about the reason.
                        if (idTipoFallo != 0
                            && idMotivoFallo != 0)
                        {
                            // Only an exactly empty string is rejected; text made only of spaces
                            // passes.
                            if (oTxtObservacionCierre.Text != "")
                            {
                                bool bNuevo = true;
                                InformeAsistencia oInformeIncidencia = null;

                                // The report is read again instead of reusing oInformeActual, so a
                                // report created after the sheet loaded is updated rather than
                                // inserted twice. GuardarAccionIncidencia creates such a report
                                // when the first action is added.
                                AsistenciaIncidencia oAsistenciaIncidencia = oInformeIncidenciaNE.GetAsistenciaIncidencia(IDIntervencion, IDPrincipal);
                                oInformeIncidencia = oInformeIncidenciaNE.GetInformeIncidencia(IDIntervencion, IDPrincipal);
                                if (oInformeIncidencia == null)
                                {
                                    oInformeIncidencia = new InformeAsistencia();
                                }
                                else
                                {
                                    bNuevo = false;
                                }

                                oInformeIncidencia.Anomalias = oTxtAnomaliasCierre.Text;
                                oInformeIncidencia.Observaciones = oTxtObservacionCierre.Text;
                                oInformeIncidencia.IdTipoFallo = idTipoFallo;
                                oInformeIncidencia.IdCausa = idMotivoFallo;
                                // Links the report to the incident's assistance record; a null
                                // assistance throws here and ends in the catch below.
                                oInformeIncidencia.IdVincu = oAsistenciaIncidencia.IdObjeto;
                                // The same Tipo value is used by the defaults that the action and
                                // material saves create.
                                oInformeIncidencia.Tipo = 0;
                                oInformeIncidencia.IdTecnicoResponsable = DataProvider.IdObjTecnico;
                                oInformeIncidencia.Cierra = cerrada;

                                // bNuevo is true only when no report was found above, so an
                                // existing report is updated in place.
                                oInformeIncidenciaNE.Guardar(ref oInformeIncidencia, true, bNuevo);

                                string strErrorSicro = "";
                                string strRespuestaSicro = "";

                                // On success, ActualizarFechaSincro sets the indicators from
                                // SyncroServiceCliente.Desconectado; on failure the problem icon
                                // and text are set directly.
                                if (DataProvider.UpdateGeneral(false, ref Horas,
                                    ref strErrorSicro,
                                    ref strRespuestaSicro, null))
                                {
                                    this.ActualizarFechaSincro();
                                }
                                else
                                {
                                    ImageView oImagenConexion = (ImageView)oActivity.FindViewById(Resource.Id.imgmenu_conexion);
                                    oImagenConexion.SetImageResource(Resource.Drawable.ic_action_sync_problem);

                                    TextView oTxtConexion = (TextView)oActivity.FindViewById(Resource.Id.txt_conexion);
                                    if (oTxtConexion != null)
                                    {
                                        oTxtConexion.Text = "No conectado a central";
                                    }
                                }

                                Consola.MostrarMensaje("Los datos se guardaron correctamente", "Aviso", (int)TipoMensaje.ERROR,
                                    true, false, false,false);
                            }
                            else
                            {
                                Consola.MostrarMensaje("Debe introducir observaciones de cierre", "Aviso", (int)TipoMensaje.ERROR,
                                    true, false, false,false);
                            }
                        }
                        else
                        {
                            Consola.MostrarMensaje("Debe seleccionar un motivo de cierre", "Aviso", (int)TipoMensaje.ERROR,
                                true, false, false,false);
                        }

                    }
                    catch (Exception ex)
                    {
                        Consola.MostrarError(ex.Message, ex.TargetSite.Name.ToString(), "");
                    }
                };
            }
            catch (Exception ex)
            {
                Consola.MostrarError(ex.Message, ex.TargetSite.Name.ToString(), "");
            }
        }

        /// <summary>
        /// Makes sure a report exists, then saves the action under it, syncs, and reloads the
        /// static action list and count. It returns true when the action was saved; any exception
        /// clears bAgregandoAccion and is rethrown to the dialog handler.
        /// </summary>
        private bool GuardarAccionIncidencia(int pIdTipoAccion, Double pHorasTotales, string pObservaciones)
        {
            try
            {
                Double Horas = 0; 
                // Raised before any work, so a second press during the save is ignored by the
                // accept handler.
                this.bAgregandoAccion = true;
                Negocio.TipoAccionIncidenciaNE oNETipoAccionIncidencia = new Negocio.TipoAccionIncidenciaNE();
                TipoAccionIncidencia oTipoAccionIncidencia = null;
                // The type is looked up only to copy its description; when it is not found,
                // DescripcionAccion is left unset.
                oTipoAccionIncidencia = oNETipoAccionIncidencia.GetByID(pIdTipoAccion.ToString());

                Negocio.InformeAsistenciaNE oNEInformeIncidencia = new Negocio.InformeAsistenciaNE();
                InformeAsistencia oInformeIncidencia = oNEInformeIncidencia.GetInformeIncidencia(IDIntervencion,
                    IDPrincipal);
                AsistenciaIncidencia oAsistenciaIncidencia = oNEInformeIncidencia.GetAsistenciaIncidencia(IDIntervencion, IDPrincipal);
                // Actions need a parent report, so a default one is stored first. It has empty
                // texts, type and cause 1, not closed and the current technician as responsible.
                if (oInformeIncidencia == null)
                {
                    oInformeIncidencia = new InformeAsistencia();
                    oInformeIncidencia.Anomalias = "";
                    oInformeIncidencia.Observaciones = "";
                    oInformeIncidencia.IdTipoFallo = 1;
                    oInformeIncidencia.IdCausa = 1;
                    oInformeIncidencia.IdVincu = oAsistenciaIncidencia.IdObjeto;
                    oInformeIncidencia.Tipo = 0;
                    oInformeIncidencia.IdTecnicoResponsable = DataProvider.IdObjTecnico;
                    oInformeIncidencia.Cierra = 0;

                    // Passed by ref, so whatever Guardar leaves in the variable supplies the
                    // IdObjeto that the action links to below.
                    oNEInformeIncidencia.Guardar(ref oInformeIncidencia, true, true);
                }

                if (oInformeIncidencia != null)
                {
                    Negocio.AccionIncidenciaNE oNEAccionIncidencia = new Negocio.AccionIncidenciaNE();
                    Entidades.AccionIncidencia oAccionIncidencia = new Entidades.AccionIncidencia();
                    // Links the action to its report through the report's IdObjeto.
                    oAccionIncidencia.IdObjInformeAsistencia = oInformeIncidencia.IdObjeto;
                    if (oTipoAccionIncidencia != null)
                    {
                        oAccionIncidencia.DescripcionAccion = oTipoAccionIncidencia.Descripcion;
                    }

                    oAccionIncidencia.HorasTotales = pHorasTotales;
                    oAccionIncidencia.IdAccion = pIdTipoAccion;
                    oAccionIncidencia.Observaciones = pObservaciones;
                    // The action is saved before the sync, so it is stored even when the sync
                    // fails.
                    oNEAccionIncidencia.Guardar(ref oAccionIncidencia, true, true);

                    string strErrorSicro = "";
                    string strRespuestaSicro = "";

                    // Horas and the two strings are passed by ref but not read afterwards; only
                    // the returned bool decides which indicators are shown.
                    if (DataProvider.UpdateGeneral(false, ref Horas,
                        ref strErrorSicro,
                        ref strRespuestaSicro, null))
                    {
                        this.ActualizarFechaSincro();
                    }
                    else
                    {
                        ImageView oImagenConexion = (ImageView)oActivity.FindViewById(Resource.Id.imgmenu_conexion);
                        oImagenConexion.SetImageResource(Resource.Drawable.ic_action_sync_problem);

                        TextView oTxtConexion = (TextView)oActivity.FindViewById(Resource.Id.txt_conexion);
                        if (oTxtConexion != null)
                        {
                            oTxtConexion.Text = "No conectado a central";
                        }
                    }

                    //Cargar grid accionesIncidencia
                    FichasIncidencia.oListAcciones = oIncidenciaNE.GetAccionesIncidencia(IDIntervencion, IDPrincipal.ToString());
                    if (FichasIncidencia.oListAcciones != null)
                    {
                        FichasIncidencia.intCantidadAcciones = FichasIncidencia.oListAcciones.Count;
                    }
                    else
                    {
                        FichasIncidencia.oListAcciones = new List<Entidades.AccionIncidencia>();
                        FichasIncidencia.intCantidadAcciones = 0;
                    }

                    // The caller clears the row cache and builds a new adapter after this returns.
                    return true;
                }
                else
                {
                    return false;
                }
            }
            catch (Exception ex)
            {
                // The flag is cleared so the user can try again; the caller enables the button
                // again when it reports the error.
                this.bAgregandoAccion = false;
                throw ex;
            }
        }

        /// <summary>
        /// Writes the last sync time from DataProvider.GetLastSincro. The connection icon and text
        /// follow SyncroServiceCliente.Desconectado, not the result of the UpdateGeneral call that
        /// came before. The status text view is optional, but the last-sync view is used without a
        /// null check.
        /// </summary>
        private void ActualizarFechaSincro()
        {
            TextView oTxtUltimaSincro = (TextView)oActivity.FindViewById(Resource.Id.txt_ultima_sincro);
            oTxtUltimaSincro.Text = "Ultima sincro: " + DataProvider.GetLastSincro();

            if (SyncroServiceCliente.Desconectado)
            {
                ImageView oImagenConexion = (ImageView)oActivity.FindViewById(Resource.Id.imgmenu_conexion);
                oImagenConexion.SetImageResource(Resource.Drawable.ic_action_sync_problem);

                TextView oTxtConexion = (TextView)oActivity.FindViewById(Resource.Id.txt_conexion);
                if (oTxtConexion != null)
                {
                    oTxtConexion.Text = "No conectado a central";
                }
            }
            else
            {
                ImageView oImagenConexion = (ImageView)oActivity.FindViewById(Resource.Id.imgmenu_conexion);
                oImagenConexion.SetImageResource(Resource.Drawable.ic_action_sync_complete);

                TextView oTxtConexion = (TextView)oActivity.FindViewById(Resource.Id.txt_conexion);
                if (oTxtConexion != null)
                {
                    oTxtConexion.Text = "Conectado a central";
                }
            }
        }

        /// <summary>
        /// Loads the action by id and returns false when it does not exist. Otherwise it deletes
        /// it, syncs and returns true, also when the sync fails, because the local delete has
        /// already happened. Exceptions are rethrown to the confirmation handler.
        /// </summary>
        private bool EliminarAccionIncidencia(int pIdAccionIncidencia)
        {
            try
            {
                Double Horas = 0;
                Negocio.AccionIncidenciaNE oNEAccionIncidencia = new Negocio.AccionIncidenciaNE();
                Entidades.AccionIncidencia oAccionIncidencia = oNEAccionIncidencia.GetByID(pIdAccionIncidencia.ToString());

                if (oAccionIncidencia != null)
                {
                    // The delete runs before the sync, so the action is gone locally even when the
                    // server cannot be reached.
                    oNEAccionIncidencia.Eliminar(ref oAccionIncidencia, true);

                    string strErrorSicro = "";
                    string strRespuestaSicro = "";

                    if (DataProvider.UpdateGeneral(false, ref Horas,
                        ref strErrorSicro,
                        ref strRespuestaSicro, null))
                    {
                        this.ActualizarFechaSincro();
                    }
                    else
                    {
                        ImageView oImagenConexion = (ImageView)oActivity.FindViewById(Resource.Id.imgmenu_conexion);
                        oImagenConexion.SetImageResource(Resource.Drawable.ic_action_sync_problem);

                        TextView oTxtConexion = (TextView)oActivity.FindViewById(Resource.Id.txt_conexion);
                        if (oTxtConexion != null)
                        {
                            oTxtConexion.Text = "No conectado a central";
                        }
                    }

                    return true;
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
        /// Same sequence as GuardarAccionIncidencia for a material: it makes sure a report exists,
        /// saves the material under it, syncs and reloads the static material list. The product is
        /// looked up only to copy its catalogue into CatPadre.
        /// </summary>
        private bool GuardarMaterialIncidencia(int pIdProducto, int pCantidad)
        {
            try
            {
                Double Horas = 0;
                Negocio.ProductoNE oNEProducto = new Negocio.ProductoNE();
                Negocio.InformeAsistenciaNE oNEInformeIncidencia = new Negocio.InformeAsistenciaNE();
                Producto oProducto = null;
                oProducto = oNEProducto.GetByID(pIdProducto.ToString());

                InformeAsistencia oInformeIncidencia = oNEInformeIncidencia.GetInformeIncidencia(IDIntervencion,
                    IDPrincipal);
                AsistenciaIncidencia oAsistenciaIncidencia = oNEInformeIncidencia.GetAsistenciaIncidencia(IDIntervencion, IDPrincipal);
                // Creates the same default report as the action path when the incident has none
                // yet, so the first material can be linked to it.
                if (oInformeIncidencia == null)
                {
                    oInformeIncidencia = new InformeAsistencia();
                    oInformeIncidencia.Anomalias = "";
                    oInformeIncidencia.Observaciones = "";
                    oInformeIncidencia.IdTipoFallo = 1;
                    oInformeIncidencia.IdCausa = 1;
                    oInformeIncidencia.IdVincu = oAsistenciaIncidencia.IdObjeto;
                    oInformeIncidencia.Tipo = 0;
                    oInformeIncidencia.IdTecnicoResponsable = DataProvider.IdObjTecnico;
                    oInformeIncidencia.Cierra = 0;

                    oNEInformeIncidencia.Guardar(ref oInformeIncidencia, true, true);
                }

                if (oInformeIncidencia != null)
                {
                    Negocio.MaterialAsistenciaNE oNEMaterial = new Negocio.MaterialAsistenciaNE();
                    MaterialAsistencia oMaterial = new MaterialAsistencia();
                    oMaterial.IdObjInformeAsistencia = oInformeIncidencia.IdObjeto;
                    // The material refers to the product by catalogue, not by id; the material
                    // grid later finds the description again with GetByCatalogo.
                    oMaterial.CatPadre = oProducto.Catalogo;
                    // The whole quantity is stored as a double, so 3 becomes 3.0.
                    oMaterial.Ud = (double)pCantidad;

                    oNEMaterial.Guardar(ref oMaterial, true, true);

                    string strErrorSicro = "";
                    string strRespuestaSicro = "";

                    if (DataProvider.UpdateGeneral(false, ref Horas,
                        ref strErrorSicro,
                        ref strRespuestaSicro, null))
                    {
                        this.ActualizarFechaSincro();
                    }
                    else
                    {
                        ImageView oImagenConexion = (ImageView)oActivity.FindViewById(Resource.Id.imgmenu_conexion);
                        oImagenConexion.SetImageResource(Resource.Drawable.ic_action_sync_problem);
                        TextView oTxtConexion = (TextView)oActivity.FindViewById(Resource.Id.txt_conexion);
                        if (oTxtConexion != null)
                        {
                            oTxtConexion.Text = "No conectado a central";
                        }
                    }

                    //Cargar grid materiales
                    oListMateriales = oIncidenciaNE.GetMaterialesIncidencia(IDIntervencion, IDPrincipal);
                    if (oListMateriales != null)
                    {
                        intCantidadMateriales = oListMateriales.Count;
                    }
                    else
                    {
                        oListMateriales = new List<MaterialAsistencia>();
                        intCantidadMateriales = 0;
                    }

                    return true;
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
        /// Loads the material by id and returns false when it does not exist. Otherwise it deletes
        /// it, syncs and returns true whatever the sync result. Exceptions are rethrown to the
        /// confirmation handler.
        /// </summary>
        private bool EliminarMaterialIncidencia(int pIdMaterialIncidencia)
        {
            try
            {
                Double Horas = 0;
                Negocio.MaterialAsistenciaNE oNEMaterial = new Negocio.MaterialAsistenciaNE();
                Entidades.MaterialAsistencia oMaterial = oNEMaterial.GetByID(pIdMaterialIncidencia.ToString());

                if (oMaterial != null)
                {
                    oNEMaterial.Eliminar(ref oMaterial, true);

                    string strErrorSicro = "";
                    string strRespuestaSicro = "";

                    if (DataProvider.UpdateGeneral(false, ref Horas,
                        ref strErrorSicro,
                        ref strRespuestaSicro, null))
                    {
                        this.ActualizarFechaSincro();
                    }
                    else
                    {
                        ImageView oImagenConexion = (ImageView)oActivity.FindViewById(Resource.Id.imgmenu_conexion);
                        oImagenConexion.SetImageResource(Resource.Drawable.ic_action_sync_problem);

                        TextView oTxtConexion = (TextView)oActivity.FindViewById(Resource.Id.txt_conexion);
                        if (oTxtConexion != null)
                        {
                            oTxtConexion.Text = "No conectado a central";
                        }
                    }

                    return true;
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
        /// Fills the action-type spinner of the currently open add dialog and attaches the handler
        /// that keeps idTipoAccion current. Without an open dialog it does nothing.
        /// </summary>
        private void CargarComboTipoAccion()
        {
            try
            {
                if (this.dialogAgregarAccion != null)
                {
                    Negocio.TipoAccionIncidenciaNE oNETipoAccion = new Negocio.TipoAccionIncidenciaNE();
                    this.oListTipoAccionIncidencia = oNETipoAccion.GetAll();
                    Spinner ddlListaAccion = (Spinner)this.dialogAgregarAccion.FindViewById(Resource.Id.ddlListaAccion);
                    // Items are inserted at i for i from 0 upward, which appends each one, so
                    // adapter position i matches list index i.
                    ArrayAdapter adapter = new ArrayAdapter<String>(this.dialogAgregarAccion.Context, Android.Resource.Layout.SimpleSpinnerItem);
                    for (int i = 0; i < this.oListTipoAccionIncidencia.Count; i++)
                    {
                        TipoAccionIncidencia oTipoAccion = null;
                        oTipoAccion = this.oListTipoAccionIncidencia[i];
                        adapter.Insert(oTipoAccion.Descripcion, i);
                    }

                    adapter.SetDropDownViewResource(Android.Resource.Layout.SimpleSpinnerDropDownItem);
                    ddlListaAccion.Adapter = adapter;
                    ddlListaAccion.Prompt = "Seleccione tipo de accion";
                    // Attached to the spinner of a freshly built dialog, so handlers do not add up
                    // across dialogs.
                    ddlListaAccion.ItemSelected += delegate (object sender, AdapterView.ItemSelectedEventArgs e)
                    {
                        // e.Id equals the position for an ArrayAdapter, so it indexes
                        // oListTipoAccionIncidencia directly. Until this fires, idTipoAccion keeps
                        // the value from an earlier dialog, or 0.
                        idTipoAccion = (int)Convert.ToInt64(this.oListTipoAccionIncidencia[(int)e.Id].IdObjeto);
                    };
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Fills the product spinner of the currently open material dialog and keeps idProducto
        /// current; without an open dialog it does nothing.
        /// </summary>
        private void CargarComboProducto()
        {
            try
            {
                if (this.dialogAgregarMaterial != null)
                {
                    Negocio.ProductoNE oNEProducto = new Negocio.ProductoNE();
                    this.oListProductos = oNEProducto.GetAll();
                    Spinner ddlListaProducto = (Spinner)this.dialogAgregarMaterial.FindViewById(Resource.Id.ddlListaProducto);
                    ArrayAdapter adapter = new ArrayAdapter<String>(this.dialogAgregarMaterial.Context, Android.Resource.Layout.SimpleSpinnerItem);
                    // Appends descriptions in list order so that the spinner position equals the
                    // index into oListProductos.
                    for (int i = 0; i < this.oListProductos.Count; i++)
                    {
                        Producto oProducto = null;
                        oProducto = this.oListProductos[i];
                        adapter.Insert(oProducto.Descripcion, i);
                    }

                    adapter.SetDropDownViewResource(Android.Resource.Layout.SimpleSpinnerDropDownItem);
                    ddlListaProducto.Adapter = adapter;
                    ddlListaProducto.Prompt = "Seleccione producto";
                    ddlListaProducto.ItemSelected += delegate (object sender, AdapterView.ItemSelectedEventArgs e)
                    {
                        // Maps the selected position back to the product's IdObjeto.
                        idProducto = (int)Convert.ToInt64(this.oListProductos[(int)e.Id].IdObjeto);
                    };
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Rebuilds the failure-type spinner from a fresh GetAll. No selection handler is added
        /// here; CargarFichaDatosDiagnosticoIncidencia attaches it.
        /// </summary>
        private void CargarComboTipoFallo(Android.Views.View pView)
        {
            try
            {
                Negocio.TipoFalloNE oNETipoFallo = new Negocio.TipoFalloNE();
                this.oListTipoFallo = oNETipoFallo.GetAll();
                Spinner ddlListaTipoFallo = (Spinner)pView.FindViewById(Resource.Id.spHistorialFichaDiagnosticoIncidenciaTipoFallo);
                ArrayAdapter adapter = new ArrayAdapter<String>(pView.Context, Android.Resource.Layout.SimpleSpinnerItem);
                for (int i = 0; i < this.oListTipoFallo.Count; i++)
                {
                    TipoFallo oTipoFallo = null;
                    oTipoFallo = this.oListTipoFallo[i];
                    adapter.Insert(oTipoFallo.Descripcion, i);
                }

                adapter.SetDropDownViewResource(Android.Resource.Layout.SimpleSpinnerDropDownItem);
                ddlListaTipoFallo.Adapter = adapter;
                ddlListaTipoFallo.Prompt = "Seleccione tipo de fallo";
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Same as the type spinner, for the cause list; the caller attaches the selection handler
        /// and restores the stored choice.
        /// </summary>
        private void CargarComboMotivoFallo(Android.Views.View pView)
        {
            try
            {
                Negocio.MotivoFalloNE oNEMotivoFallo = new Negocio.MotivoFalloNE();
                this.oListMotivoFallo = oNEMotivoFallo.GetAll();
                Spinner ddlListaMotivoFallo = (Spinner)pView.FindViewById(Resource.Id.spHistorialFichaDiagnosticoIncidenciaMotivoFallo);
                ArrayAdapter adapter = new ArrayAdapter<String>(pView.Context, Android.Resource.Layout.SimpleSpinnerItem);
                for (int i = 0; i < this.oListMotivoFallo.Count; i++)
                {
                    MotivoFallo oMotivoFallo = null;
                    oMotivoFallo = this.oListMotivoFallo[i];
                    adapter.Insert(oMotivoFallo.Descripcion, i);
                }

                adapter.SetDropDownViewResource(Android.Resource.Layout.SimpleSpinnerDropDownItem);
                ddlListaMotivoFallo.Adapter = adapter;
                ddlListaMotivoFallo.Prompt = "Seleccione motivo de fallo";
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        #region GridAccionesIncidenciaAdapter

        /// <summary>
        /// Binds the static action list to the grid, one inflated row per action. It records each
        /// row's IdObjeto by position for GetItemId and caches the row's text views in the static
        /// oListItemsAcciones dictionary for GetItemGrd.
        /// </summary>
        public class GridAccionesIncidenciaAdapter : BaseAdapter, IAdapterMax
        {
            private Context MyContext;
            /// <summary>
            /// Sized once, from the list as it was at construction, so a new adapter must be built
            /// whenever rows are added or removed.
            /// </summary>
            private int[] idsObjeto = new int[FichasIncidencia.oListAcciones.Count];
            private screen oScreen;
            /// <summary>
            /// True only from construction until a row with a position above 0 is drawn. While it
            /// is true, GetView replaces an existing cache entry, so in practice only row 0 can be
            /// refreshed, and callers clear the dictionary before building an adapter.
            /// </summary>
            private bool bPisaItems = false;


            public GridAccionesIncidenciaAdapter(Context _MyContext, screen pScreen)
            {
                this.MyContext = _MyContext;
                this.oScreen = pScreen;
                this.bPisaItems = true;
            }

            /// <summary>
            /// Returns the id recorded when the row was drawn, or 0 for a row not yet drawn, which
            /// the sheet treats as no selection.
            /// </summary>
            public override long GetItemId(int position)
            {
                return idsObjeto[position];
            }
            /// <summary>
            /// Reports the static count, which the sheet keeps in step with oListAcciones.
            /// </summary>
            public override int Count
            {
                get
                {
                    return FichasIncidencia.intCantidadAcciones;
                }
            }

            /// <summary>
            /// Items are not exposed as objects; the sheet works with GetItemId and GetItemGrd.
            /// </summary>
            public override Java.Lang.Object GetItem(int position)
            {
                return null;
            }

            /// <summary>
            /// Returns the cached views for a drawn row, or null when that position has not been
            /// drawn since the cache was last cleared.
            /// </summary>
            ItemGrd IAdapterMax.GetItemGrd(int position)
            {
                if (FichasIncidencia.oListItemsAcciones.ContainsKey(position))
                {
                    return FichasIncidencia.oListItemsAcciones[position];
                }
                else
                {
                    return null;
                }
            }

            /// <summary>
            /// Inflates a new row on each call instead of reusing convertView. convertView is
            /// returned only when something fails before the new view is assigned.
            /// </summary>
            public override View GetView(int position, View convertView, ViewGroup parent)
            {
                View v = convertView;
                try
                {
                    // Clearing the flag before the row is cached means that, from position 1 on,
                    // an existing cache entry is kept instead of replaced.
                    if (position > 0
                        & this.bPisaItems)
                    {
                        this.bPisaItems = false;
                    }

                    v = ((LayoutInflater)MyContext.GetSystemService(Context.LayoutInflaterService)).
                        Inflate(Resource.Layout.ficha_incidencia_acciones_item, null);

                    Entidades.AccionIncidencia oAccionIncidencia = FichasIncidencia.oListAcciones[position];
                    if (oAccionIncidencia != null)
                    {
                        TextView txtAccion = (TextView)v.FindViewById(Resource.Id.txtHistorialFichaAccionIncidenciaAccion);
                        txtAccion.Text = " " + oAccionIncidencia.DescripcionAccion.ToString();
                        TextView txtHoras = (TextView)v.FindViewById(Resource.Id.txtHistorialFichaAccionIncidenciaHoras);
                        txtHoras.Text = "  " + oAccionIncidencia.HorasTotales.ToString();
                        // Applies the configured row text size to both cells.
                        this.oScreen.AjustarTexto(Config.getRowSizeText(), txtHoras, txtAccion);

                        ItemGrd oItemGrd = new ItemGrd();
                        // Keeps the position with the two text views so that the row can be found
                        // again by position.
                        oItemGrd.AddItems(position, txtAccion, txtHoras);
                        if (!FichasIncidencia.oListItemsAcciones.ContainsKey(position))
                        {
                            FichasIncidencia.oListItemsAcciones.Add(position, oItemGrd);
                        }
                        else if (this.bPisaItems)
                        {
                            FichasIncidencia.oListItemsAcciones.Remove(position);
                            FichasIncidencia.oListItemsAcciones.Add(position, oItemGrd);
                        }

                        // Records the id so that GetItemId can map a tapped position back to the
                        // action.
                        this.idsObjeto[position] = oAccionIncidencia.IdObjeto;
                    }
                    return v;
                }
                catch (Exception ex)
                {
                    // Any failure while filling the row is swallowed, and the grid gets whatever
                    // view was assigned so far.
                    return v;
                }
            }
        }

        #endregion

        #region GridMaterialesIncidenciaAdapter

        /// <summary>
        /// Same mechanics as the action adapter, for the static material list. Each row also looks
        /// up the product description by catalogue through the shared static oProductoNE.
        /// </summary>
        public class GridMaterialesIncidenciaAdapter : BaseAdapter, IAdapterMax
        {
            private Context MyContext;
            /// <summary>
            /// Fixed at construction from the material list's size, so the sheet rebuilds the
            /// adapter after each add or delete.
            /// </summary>
            private int[] idsObjeto = new int[FichasIncidencia.oListMateriales.Count];
            private screen oScreen;
            /// <summary>
            /// Lets only position 0 overwrite an existing cache entry, until a later row is drawn.
            /// </summary>
            private bool bPisaItems = false;

            public GridMaterialesIncidenciaAdapter(Context _MyContext, screen pScreen)
            {
                this.MyContext = _MyContext;
                this.oScreen = pScreen;
                this.bPisaItems = true;
            }

            /// <summary>
            /// Returns 0 for a row that has not been drawn yet, which the delete button ignores.
            /// </summary>
            public override long GetItemId(int position)
            {
                return idsObjeto[position];
            }

            public override int Count
            {
                get
                {
                    // Comes from the static count, which is updated together with oListMateriales.
                    return FichasIncidencia.intCantidadMateriales;
                }
            }

            public override Java.Lang.Object GetItem(int position)
            {
                return null;
            }

            /// <summary>
            /// Gives the cached views for a row drawn since the last clear, otherwise null.
            /// </summary>
            ItemGrd IAdapterMax.GetItemGrd(int position)
            {
                if (FichasIncidencia.oListItemsMateriales.ContainsKey(position))
                {
                    return FichasIncidencia.oListItemsMateriales[position];
                }
                else
                {
                    return null;
                }
            }

            /// <summary>
            /// Inflates a fresh material row for each position and fills it. It caches the row's
            /// views and records the material's IdObjeto.
            /// </summary>
            public override View GetView(int position, View convertView, ViewGroup parent)
            {
                View v = convertView;
                try
                {
                    if (position > 0
                        & this.bPisaItems)
                    {
                        this.bPisaItems = false;
                    }

                    v = ((LayoutInflater)MyContext.GetSystemService(Context.LayoutInflaterService)).
                        Inflate(Resource.Layout.ficha_incidencia_materiales_itemlist, null);

                    MaterialAsistencia oMaterial = FichasIncidencia.oListMateriales[position];
                    if (oMaterial != null)
                    {
                        TextView txtMaterial = (TextView)v.FindViewById(Resource.Id.txtHistorialFichaMaterialIncidenciaMaterial);
                        // Runs a catalogue lookup for each row drawn; when no product matches, the
                        // material cell keeps the layout's text.
                        Producto oProducto = FichasIncidencia.oProductoNE.GetByCatalogo(oMaterial.CatPadre);
                        if (oProducto != null)
                        {
                            txtMaterial.Text = " " + oProducto.Descripcion;
                        }
                        TextView txtCantidad = (TextView)v.FindViewById(Resource.Id.txtHistorialFichaMaterialIncidenciaCantidad);
                        // The quantity is shown as a double, so 3 appears as "3".
                        txtCantidad.Text = " " + oMaterial.Ud.ToString();
                        this.oScreen.AjustarTexto(Config.getRowSizeText(), txtCantidad, txtMaterial);

                        ItemGrd oItemGrd = new ItemGrd();
                        oItemGrd.AddItems(position, txtMaterial, txtCantidad);

                        if (!FichasIncidencia.oListItemsMateriales.ContainsKey(position))
                        {
                            FichasIncidencia.oListItemsMateriales.Add(position, oItemGrd);
                        }
                        else if (this.bPisaItems)
                        {
                            FichasIncidencia.oListItemsMateriales.Remove(position);
                            FichasIncidencia.oListItemsMateriales.Add(position, oItemGrd);
                        }

                        // Lets GetItemId map the tapped position to the material id used for
                        // deletion.
                        this.idsObjeto[position] = oMaterial.IdObjeto;
                    }

                    return v;
                }
                catch (Exception ex)
                {
                    // Exceptions are swallowed, and the partly built view is returned.
                    return v;
                }
            }
        }

        #endregion

        //Variables privadas
        private long intIDAccionIncidencia = 0;
        /// <summary>
        /// Selected material id; 0 means none. It is reset to 0 after each add or delete.
        /// </summary>
        private long intIDMaterialIncidencia = 0;
        /// <summary>
        /// Last action type reported by the add dialog's spinner.
        /// </summary>
        private int idTipoAccion;
        /// <summary>
        /// Last product reported by the material dialog's spinner.
        /// </summary>
        private int idProducto;
        /// <summary>
        /// Shared by every material adapter for its catalogue lookups.
        /// </summary>
        private static Negocio.ProductoNE oProductoNE = new Negocio.ProductoNE();
        /// <summary>
        /// Kept equal to the list sizes by each load, save and delete, because the adapters report
        /// these as their Count.
        /// </summary>
        private static int intCantidadAcciones = 0;
        private static int intCantidadMateriales = 0;
        private GridView grdAccionesIncidencia = null;
        /// <summary>
        /// Public and static, so any code that replaces it must also update intCantidadAcciones and
        /// rebuild the grid adapter.
        /// </summary>
        public static List<Entidades.AccionIncidencia> oListAcciones = null;
        private GridView grdMaterialesIncidencia = null;
        /// <summary>
        /// Same rule as the action list: the list, intCantidadMateriales and a new adapter change
        /// together.
        /// </summary>
        public static List<MaterialAsistencia> oListMateriales = null;
        /// <summary>
        /// Row caches keyed by grid position; they are cleared whenever the list behind them
        /// changes, so keys do not point at rows of an earlier list.
        /// </summary>
        private static Dictionary<int, ItemGrd> oListItemsAcciones = new Dictionary<int, ItemGrd>();
        private static Dictionary<int, ItemGrd> oListItemsMateriales = new Dictionary<int, ItemGrd>();
        /// <summary>
        /// Replaced on each add click; the button handlers and the spinner loaders read whichever
        /// dialog is current.
        /// </summary>
        private Android.App.Dialog dialogAgregarAccion;
        private Android.App.Dialog dialogAgregarMaterial;
        /// <summary>
        /// Rebuilt each time a dialog is opened; spinner positions index into them.
        /// </summary>
        List<TipoAccionIncidencia> oListTipoAccionIncidencia = null;
        List<Producto> oListProductos = null;
    }
}
