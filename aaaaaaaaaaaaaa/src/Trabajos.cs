/*
 * Part of the Android activity that lists field jobs and also acts as a location listener. A
 * static helper opens a dialog that chains three spinners (site, then the site's systems or
 * equipment types, then a warehouse) into a text filter, a column list and a sort order. It then
 * starts the replacement-equipment list for request code 2005. The rest handles the screen's menu
 * and action bar. OnCreateOptionsMenu stores the inflated menu in oMenuConfig and hands it to
 * UIHelper and ControlActividad. OnOptionsItemSelected sends the distinct sites of open jobs to
 * ControlActividad, or asks for confirmation before saving local changes, stopping a service and
 * closing every activity of the app's task.
 */
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.OS;
using Android.Views;
using Android.Widget;
using Android.Locations;
using AndroidX.Core.Content;
using System;
using System.Linq;
using Negocio;
using Entidades;
using Datos;
using AndroidX.Core.App;
using System.Collections.Generic;
using Android.Graphics;
using Android.Util;
using Java.Lang;
using Exception = System.Exception;
using R = aaaaaaaaaaaaaa.Resource;


namespace aaaaaaaaaaaaaa
{
    public partial class Trabajos : Activity, Android.Locations.ILocationListener
    {
        // Fields of Trabajos.
        private System.Threading.CancellationTokenSource source;
        /// <summary>
        /// Looks up each site by id when the activity-control menu item gathers the sites of open
        /// jobs.
        /// </summary>
        private CentroNE oCentroNE;
        /// <summary>
        /// Holds the menu inflated in OnCreateOptionsMenu, the same instance passed to
        /// UIHelper.Init.
        /// </summary>
        private IMenu oMenuConfig;

        /// <summary>
        /// Opens a dialog where the technician picks a site, a system or equipment type and a
        /// destination warehouse, then launches the replacement-equipment list in reserve mode.
        /// Nothing is reserved here: this method only builds the filter, columns and sort order for
        /// the next screen. Any activity can host it (pActividad): Trabajos and ReservaAlmacen do.
        /// </summary>
        internal static Dialog ReservarAlmacen(Activity pActividad)
        {
            try
            {
                // These business objects and locals are captured by the spinner and button lambdas
                // below, so each selection handler writes state that the accept handler later
                // reads.
                AlmacenNE oAlmacenNE = new AlmacenNE();
                TipoEquipamientoNE oTipoEquipamientoNE = new TipoEquipamientoNE();
                ConfTipoEqNE oConfTipoEqNE = new ConfTipoEqNE();
                Entidades.Centro oCentro = null;
                Entidades.Almacen oAlmacen = null;
                List<TipoEquipamiento> oListSistemas = new List<TipoEquipamiento>();
                TipoEquipamiento oSistemaTipoEquipamientoSeleccionado = null;

                // The dialog is owned by pActividad, so any host activity can open it and receive
                // the 2005 result.
                Dialog dialogReservarEquipos = new TelratorDialog(pActividad, (int)TelratorDialog.TipoDialogo.Cualquiera)
                {
                };

                dialogReservarEquipos.SetTitle("Reservar equipos almacen");
                dialogReservarEquipos.SetCancelable(true);
                // The content view must be set before the FindViewById calls below, which search
                // this layout.
                dialogReservarEquipos.SetContentView(Resource.Layout.dialog_reservar_equipo);

                var btnBuscarCentro = dialogReservarEquipos.FindViewById<ImageView>(Resource.Id.imgBuscar);
                // Removing the handler before adding it keeps at most one BuscarCentro
                // subscription on this image, however often this code runs for the same view.
                btnBuscarCentro.Click -= UIHelper.BuscarCentro;
                btnBuscarCentro.Click += UIHelper.BuscarCentro;

                var cmbAlmacen = dialogReservarEquipos.FindViewById<Android.Widget.Spinner>(Resource.Id.cmbAlmacen);

                var cmbSistemas = dialogReservarEquipos.FindViewById<Android.Widget.Spinner>(Resource.Id.cmbSistema);
                // The system combo starts disabled and is only enabled once a chosen site returns
                // at least one system or equipment type.
                cmbSistemas.Enabled = false;

                var cmbCentro = dialogReservarEquipos.FindViewById<Android.Widget.Spinner>(Resource.Id.cmbCentro);

                // This list backs cmbCentro; the site handler indexes into it by item id, so it
                // must not change while the dialog is open.
                var oListInventarios = new CentroNE().GetInventariosSustitucion();

                Global.CargarComboListaItems("Centro", cmbCentro, oListInventarios, "Descripcion");
                // Warehouses are read with an empty filter, sorted by description; the warehouse
                // handler indexes this list the same way.
                var oListalmacen = oAlmacenNE.GetAll("", "descripcion asc");

                Global.CargarComboListaItems("Almacen", cmbAlmacen, oListalmacen, "Descripcion");


                cmbCentro.ItemSelected += (sender_centro, e_centro) =>
                {
                    try
                    {
                        // Id 0 means no site; a positive Id n maps to list element n-1, so Id 3
                        // picks oListInventarios[2].
                        if (e_centro.Id > 0)
                        {
                            oCentro = oListInventarios[(int)e_centro.Id - 1];
                            // oListSistemas is replaced on each site change, and the system
                            // handler reads whatever list was loaded last.
                            oListSistemas = oTipoEquipamientoNE.GetTiposEquiposCentroZona(oCentro.IdObjeto);

                            if (oListSistemas.Count > 0)
                            {
                                cmbSistemas.Enabled = true;
                                Global.CargarComboListaItems("Sistema / Tipo de Equipamiento", cmbSistemas, oListSistemas, "Descripcion");
                            }
                            else
                            {
                                // Here the combo is emptied and disabled, and any system already
                                // picked is cleared.
                                oSistemaTipoEquipamientoSeleccionado = null;
                                cmbSistemas.Adapter = null;
                                cmbSistemas.Enabled = false;
                                Consola.MostrarMensaje("El inventario seleccionado no tiene sistemas o tipos de equipamientos registrados");
                            }

                        }
                        else
                        {
                            oCentro = null;
                            // Going back to "no site" empties and disables the system combo.
                            // oSistemaTipoEquipamientoSeleccionado is reset here as well.
                            oSistemaTipoEquipamientoSeleccionado = null;
                            cmbSistemas.Adapter = null;
                            cmbSistemas.Enabled = false;
                        }
                    }
                    catch (Exception ex)
                    {
                        Consola.MostrarMensaje(ex.Message);
                    }

                };

                cmbSistemas.ItemSelected += (sender_sistema, e_sistema) =>
                {
                    try
                    {
                        if (e_sistema.Id > 0)
                        {
                            // Same n-1 mapping as the site combo, against the systems loaded for
                            // the current site: Id 1 is oListSistemas[0].
                            oSistemaTipoEquipamientoSeleccionado = oListSistemas[(int)e_sistema.Id - 1];
                        }
                        else
                        {
                            oSistemaTipoEquipamientoSeleccionado = null;
                        }
                    }
                    catch (Exception ex)
                    {
                        Consola.MostrarMensaje(ex.Message);
                    }
                };

                cmbAlmacen.ItemSelected += (sender_almacen, e_almacen) =>
                {
                    try
                    {
                        if (e_almacen.Id > 0)
                        {
                            // Id n selects oListalmacen[n-1]; Id 0 clears the destination
                            // warehouse.
                            oAlmacen = oListalmacen[(int)e_almacen.Id - 1];
                        }
                        else
                        {
                            oAlmacen = null;
                        }
                    }
                    catch (Exception ex)
                    {
                        Consola.MostrarMensaje(ex.Message);
                    }
                };
                

                // The handler is async because parent types are fetched with GetByIDAsync; the
                // dialog stays open until the intent has been built and started.
                dialogReservarEquipos.FindViewById<Button>(Resource.Id.btnAceptarReservarEquipo).Click += async (a, b) =>
                {
                    try
                    {
                        // Both a system and a warehouse are required; when both are missing, only
                        // the system message is shown, because that check comes first.
                        if(oSistemaTipoEquipamientoSeleccionado != null && oAlmacen != null)
                        {
                            Intent oListadoEquiposSustitucion = new Intent(pActividad, typeof(ListadoEquiposSustitucion));
                            List<string> oAtributos = new List<string>();
                            List<string> oAtributosAlias = new List<string>();
                            var oTipoEquipamiento = oSistemaTipoEquipamientoSeleccionado;

                            // For an inheritable system the first column is the equipment type.
                            // Its alias is added at the same time, so Columnas and ColumnasAlias
                            // stay aligned index by index.
                            if (oTipoEquipamiento.SistemaHeredable == 1)
                            {
                                oAtributos.Add("TipoEquipamiento");
                                oAtributosAlias.Add("Tipo de Equipamiento");
                            }

                            ConfTipoEq oCampoDefecto;

                            // Picks the attribute used for sorting. Only a non-system,
                            // non-inheritable type whose parent is inheritable takes the parent's
                            // default; every other path uses the type's own default.
                            if (oTipoEquipamiento.SistemaHeredable == 0)
                            {
                                oCampoDefecto = oConfTipoEqNE.GetAtributoPorDefecto(oTipoEquipamiento);

                                if (oTipoEquipamiento.Sistema == 0)
                                {
                                    if (oTipoEquipamiento.IdObjTipoEquipamiento_Padre != 0)
                                    {
                                        // The parent is read only to decide whose default
                                        // attribute applies; the same parent is read again further
                                        // down to choose the column set.
                                        var oTipoEquipamientoPadre = await oTipoEquipamientoNE.GetByIDAsync(oTipoEquipamiento.IdObjTipoEquipamiento_Padre.ToString());

                                        if (oTipoEquipamientoPadre.SistemaHeredable == 1)
                                        {
                                            oCampoDefecto = oConfTipoEqNE.GetAtributoPorDefecto(oTipoEquipamientoPadre);
                                        }
                                        else
                                        {
                                            oCampoDefecto = oConfTipoEqNE.GetAtributoPorDefecto(oTipoEquipamiento);
                                        }

                                    }
                                    else
                                    {
                                        oCampoDefecto = oConfTipoEqNE.GetAtributoPorDefecto(oTipoEquipamiento);
                                    }
                                }


                            }
                            else
                            {
                                oCampoDefecto = oConfTipoEqNE.GetAtributoPorDefecto(oTipoEquipamiento);
                            }

                            List<ConfTipoEq> oSistemasConfiguraciones = null;
                            TipoEquipamiento oTipoEquipamientoSistema = null;

                            // Base filter for one type at one site. For site 12 and type 40 it
                            // reads "ExcluirRevision=0 AND Activo=1 AND IdObjCentro=12 And
                            // IdObjTipoEquipamiento=40".
                            string strFiltro = "ExcluirRevision=0 AND Activo=1 " +
                                                                    "AND IdObjCentro=" + oCentro.IdObjeto.ToString() + " " +
                                                                    "And IdObjTipoEquipamiento=" + oTipoEquipamiento.IdObjeto.ToString();
                            string strFiltroTiposEquipos = "";

                            // Column configuration: an inheritable parent supplies its columns;
                            // otherwise the type's own configuration is used, and with no parent
                            // the own configuration is used with no child expansion.
                            if (oTipoEquipamiento.IdObjTipoEquipamiento_Padre != 0)
                            {
                                oTipoEquipamientoSistema = await oTipoEquipamientoNE.GetByIDAsync(oTipoEquipamiento.IdObjTipoEquipamiento_Padre.ToString());
                                if (oTipoEquipamientoSistema.SistemaHeredable == 1)
                                {
                                    oSistemasConfiguraciones = oConfTipoEqNE.GetAll(oTipoEquipamientoSistema, true);
                                }
                                else
                                {
                                    oSistemasConfiguraciones = oConfTipoEqNE.GetAll(oTipoEquipamiento, true);
                                    if (oTipoEquipamiento.SistemaHeredable == 1)
                                    {
                                        // Children are limited to non-general types visible on
                                        // Android whose parent is this type, in their configured
                                        // order, so the listing can span every child type.
                                        foreach (TipoEquipamiento oTipo in oTipoEquipamientoNE.GetAll("esGeneral=0 AND  esVisibleAppAndroid=1 AND IdObjTipoEquipamiento_Padre=" + oTipoEquipamiento.IdObjeto, "orden asc"))
                                        {
                                            // Ids are joined with commas, with no leading comma on
                                            // the first, e.g. children 41 and 42 give "41,42".
                                            if (strFiltroTiposEquipos == "")
                                            {
                                                strFiltroTiposEquipos = oTipo.IdObjeto.ToString();
                                            }
                                            else
                                            {
                                                strFiltroTiposEquipos = strFiltroTiposEquipos + "," + oTipo.IdObjeto.ToString();
                                            }
                                        }

                                        // With no qualifying children the single-type filter is
                                        // kept. Otherwise, for children 41 and 42 at site 12, the
                                        // filter becomes "... IdObjCentro=12 And
                                        // IdObjTipoEquipamiento in (41,42)".
                                        if (strFiltroTiposEquipos != "")
                                        {
                                            strFiltroTiposEquipos = "(" + strFiltroTiposEquipos + ")";

                                            strFiltro = "ExcluirRevision=0 AND Activo=1 " +
                                                                    "AND IdObjCentro=" + oCentro.IdObjeto.ToString() + " And IdObjTipoEquipamiento in " + strFiltroTiposEquipos;

                                        }



                                    }
                                }

                            }
                            else
                            {
                                oSistemasConfiguraciones = oConfTipoEqNE.GetAll(oTipoEquipamiento, true);
                            }

                            // Every configured attribute becomes a column after the optional
                            // equipment-type column.
                            foreach (ConfTipoEq v in oSistemasConfiguraciones)
                            {
                                oAtributos.Add(v.NombreAtributo);
                            }

                            foreach (ConfTipoEq v in oSistemasConfiguraciones)
                            {
                                // An empty alias falls back to the attribute name, so each column
                                // gets exactly one header and both lists keep equal length.
                                if (v.Alias != "")
                                {
                                    oAtributosAlias.Add(v.Alias);
                                }
                                else
                                {
                                    oAtributosAlias.Add(v.NombreAtributo);
                                }
                            }


                            // These extras tell the listing what to query, how to sort and label
                            // it, which site and destination warehouse to reserve for, and what
                            // confirmation to show.
                            oListadoEquiposSustitucion.PutExtra("Filtro", strFiltro);
                            // The sort uses the default attribute chosen above, e.g. "Descripcion
                            // ASC" if that attribute is named Descripcion.
                            oListadoEquiposSustitucion.PutExtra("Orden", oCampoDefecto.NombreAtributo + " ASC");
                            oListadoEquiposSustitucion.PutExtra("Titulo", "Seleccione uno o mas equipos para reservar");
                            oListadoEquiposSustitucion.PutExtra("TituloBarra", oTipoEquipamiento.Descripcion);
                            oListadoEquiposSustitucion.PutExtra("IdLayoutBoton", Resource.Drawable.boton_list_rehabilitar);
                            oListadoEquiposSustitucion.PutExtra("idTipoEquipamiento", oTipoEquipamiento.IdObjeto);
                            oListadoEquiposSustitucion.PutExtra("IdCentro", oCentro.IdObjeto);
                            oListadoEquiposSustitucion.PutExtra("IdAlmacen_Destino", oAlmacen.IdObjeto);
                            oListadoEquiposSustitucion.PutExtra("disponible", 1);
                            oListadoEquiposSustitucion.PutExtra("MensajeConfirmacion", "Esta seguro que quiere reservar los equipos seleccionados");
                            oListadoEquiposSustitucion.PutStringArrayListExtra("Columnas", oAtributos);
                            oListadoEquiposSustitucion.PutStringArrayListExtra("ColumnasAlias", oAtributosAlias);
                            // AccionReturn tells the host activity which action the returned
                            // selection belongs to when the 2005 result comes back.
                            oListadoEquiposSustitucion.PutExtra("AccionReturn", "seleccionar_equipos_almacen");
                            // Together these standard flags bring an existing listing to the
                            // front, or reuse the top instance and clear activities above it,
                            // instead of stacking duplicates.
                            oListadoEquiposSustitucion.AddFlags(ActivityFlags.BroughtToFront);
                            oListadoEquiposSustitucion.AddFlags(ActivityFlags.SingleTop);
                            oListadoEquiposSustitucion.AddFlags(ActivityFlags.ClearTop);

                            // The result arrives at pActividad's OnActivityResult with request
                            // code 2005, so the host activity must handle that code.
                            pActividad.StartActivityForResult(oListadoEquiposSustitucion, 2005);
                            try
                            {
                                // Passing 0, 0 suppresses the transition animation; any failure
                                // here is ignored so the dialog is still dismissed.
                                pActividad.OverridePendingTransition(0, 0);
                            }
                            catch (Exception)
                            {

                            }

                            // Dismissal happens only after the listing starts, so a failure while
                            // building the intent leaves the dialog open for another try.
                            dialogReservarEquipos.Dismiss();
                        }
                        else
                        {
                            if(oSistemaTipoEquipamientoSeleccionado == null)
                            {
                                Consola.MostrarMensaje("Seleccione un sistema o tipo de equipamiento");
                            }
                            else
                            {
                                Consola.MostrarMensaje("Seleccione  el almacen de destíno del técnico");
                            }
                        }
                    }
                    catch (Exception)
                    {

                    }

                };

                // Cancel calls Global.QuitarFijacionRotacion on the host before closing; the
                // accept path closes without that call.
                dialogReservarEquipos.FindViewById<Button>(Resource.Id.btnCancelarReservarEquipo).Click += (a, b) =>
                {
                    Global.QuitarFijacionRotacion(pActividad);
                    dialogReservarEquipos.Dismiss();
                };

                // The dialog is shown here and also returned, so callers can keep a reference, for
                // example to dismiss it themselves.
                dialogReservarEquipos.Show();
                return dialogReservarEquipos;
            }
            catch (Exception ex)
            {
                // If any setup step throws, the error is reported and null is returned, so callers
                // must handle a null dialog.
                Consola.MostrarError(ex.Message, ex.TargetSite.Name + " en " + ex.Source, "");
                return null;
            }
        }

        /// <summary>
        /// Relaunches the activity with its own intent, then finishes the current instance with no
        /// animation. Starting first uses the still-running instance as the launch context.
        /// </summary>
        private void RestartActivity()
        {
            try
            {

                this.StartActivity(this.Intent);
                Finish();
                OverridePendingTransition(0, 0);
            }
            catch (System.Exception)
            {

            }
        }
        public void RecreateActivity()
        {
            // Activity.Recreate exists from API level 11; older versions fall back to a manual
            // restart with the same intent and no animation.
            if ((int)Android.OS.Build.VERSION.SdkInt >= 11)
            {
                this.Recreate();
            }
            else
            {
                this.StartActivity(this.Intent);
                this.Finish();
                this.OverridePendingTransition(0, 0);
            }
        }

        public override bool OnCreateOptionsMenu(IMenu menu)
        {
            try
            {
                // Item positions are fixed by the trabajo_menu layout: the first item is hidden,
                // and the second is given to ControlActividad for its initial state.
                MenuInflater.Inflate(Resource.Menu.trabajo_menu, menu);
                oMenuConfig = menu;
                UIHelper.Init(this, oMenuConfig);
                menu.GetItem(0).SetVisible(false);
                ControlActividad.ConfigurarEstadoInicial(menu.GetItem(1));
                return true;
            }
            catch (Exception)
            {
                // Returning false means Android shows no options menu when inflating or setting up
                // the items fails.
                return false;
            }
        }

        public void configureActionBar()
        {
            var targetSdkValue = Convert.ToInt32(Android.OS.Build.VERSION.SdkInt);

            // The custom bar is only applied above API 10, where the framework action bar is
            // available.
            if (targetSdkValue > 10)
            {
                try
                {

                    var objActionbar = this.ActionBar;

                    objActionbar.SetDisplayHomeAsUpEnabled(false);
                    objActionbar.SetDisplayShowHomeEnabled(false);
                    objActionbar.SetHomeButtonEnabled(false);
                    objActionbar.SetDisplayShowTitleEnabled(false);
                    objActionbar.SetDisplayShowCustomEnabled(true);
                    objActionbar.SetBackgroundDrawable(Resources.GetDrawable(Resource.Drawable.fondo_barra));

                    var customView = LayoutInflater.Inflate(Resource.Layout.custom_action_bar, null);
                    var lblTitulo = customView.FindViewById<TextView>(Resource.Id.lblTitulo);

                    // The title appends titulofiltro, so that member must be set before this
                    // method runs for the bar to show the active filter.
                    lblTitulo.Text = "Listado de Trabajos - " + titulofiltro;
                    lblTitulo.SetTextSize(Android.Util.ComplexUnitType.Dip, 16);

                    customView.FindViewById<TextView>(Resource.Id.lblbarra2).Visibility = ViewStates.Invisible;

                    customView.FindViewById<ImageView>(Resource.Id.ImgFiltrar).Visibility = ViewStates.Invisible;

                    objActionbar.SetCustomView(customView, new ActionBar.LayoutParams(ViewGroup.LayoutParams.WrapContent, ViewGroup.LayoutParams.WrapContent)); // Using Custom View
                    objActionbar.Show();


                    // Above API 19 the custom view's parent is cast to a Toolbar and its content
                    // insets zeroed, so the custom layout fills the bar's full width.
                    if (targetSdkValue > 19)
                    {
                        var parent = (Android.Widget.Toolbar)customView.Parent;

                        parent.SetContentInsetsAbsolute(0, 0);

                    }
                }
                catch (System.Exception ex)
                {
                    // Failures are only logged, so the screen stays usable with the default bar.
                    Consola.WriteLine(ex.Message);

                }


            }
        }
        public override bool OnOptionsItemSelected(IMenuItem item)
        {
            try
            {
                switch (item.ItemId)
                {
                    // Collects the sites of jobs that are neither pre-closed nor closed, each
                    // looked up only once, and passes them with the full job list to
                    // ControlActividad.
                    case Resource.Id.tmrPeticiones:
                        {
                            List<Centro> oCentros = new List<Centro>();

                            var oCentrosIds = new List<string>();
                            foreach(Trabajo oTrabajo in oListTrabajos)
                            {
                                if (oTrabajo.PreCerrado == 0 && oTrabajo.Cerrado == 0)
                                {
                                    // Ids are compared as strings. An id whose lookup returns null
                                    // stays in the seen list, so it is never looked up again and
                                    // adds no site: jobs at sites 5, 5 and 7 give two lookups.
                                    if (!oCentrosIds.Contains(oTrabajo.IdObjCentro.ToString()))
                                    {
                                        oCentrosIds.Add(oTrabajo.IdObjCentro.ToString());
                                        Centro oCentro = oCentroNE.GetByID(oTrabajo.IdObjCentro.ToString());
                                        if (oCentro != null)
                                        {
                                            oCentros.Add(oCentro);
                                        }
                                    }
                                }
                                
                            }

                            new ControlActividad(this, item, null, oCentros, null, null, null, null, null, null, this.oListTrabajos);

                            break;
                        }

                    // Exit asks for confirmation first; cancelling only closes the confirmation
                    // dialog.
                    case Resource.Id.tmrSalir:
                        {
                            try
                            {
                                var dialogConfirmacion = new TelratorDialog(this, (int)TelratorDialog.TipoDialogo.Cualquiera)
                               {

                               };
                                dialogConfirmacion.SetTitle("Salir de Telrator");
                                dialogConfirmacion.SetCancelable(true);
                                dialogConfirmacion.SetContentView(Resource.Layout.dialog_confirmacion);

                                dialogConfirmacion.FindViewById<TextView>(Resource.Id.txtMensajeConfirmacion).Text = "¿Seguro quiere salir de la aplicación?";


                                dialogConfirmacion.FindViewById<Button>(Resource.Id.btnAceptarConfirmacion).Click += (a, b) =>
                                {
                                    
                                    try
                                    {
                                        // Local changes are saved before anything is shut down,
                                        // and a failed save does not block the exit.
                                        Global.GuardarCambiosLocalesGeneralDirecto(false);
                                    }
                                    catch (Exception)
                                    {

                                    }
                                    dialogConfirmacion.Dismiss();
                                    // A forced full collection runs before the location service is
                                    // stopped and the activities finish.
                                    System.GC.Collect(GC.MaxGeneration, GCCollectionMode.Forced);
                                    System.GC.GetTotalMemory(true);
                                    try
                                    {
                                        // Global.GetItentService supplies the intent for the
                                        // service to stop; a failure here is ignored so the app
                                        // still closes.
                                        var intentclocation = Global.GetItentService(this);
                                        StopService(intentclocation);
                                    }
                                    catch (Exception)
                                    {

                                    }
                                    Finish();
                                    // FinishAffinity closes every activity of this task affinity
                                    // below this one as well, not only the current screen.
                                    ActivityCompat.FinishAffinity(this);
                                };

                                dialogConfirmacion.FindViewById<Button>(Resource.Id.btnCancelarConfirmacion).Click += (a, b) =>
                                {
                                    dialogConfirmacion.Dismiss();
                                };
                                dialogConfirmacion.Show();
                            }
                            catch (Exception ex)
                            {
                                Consola.MostrarError(ex.Message, ex.TargetSite.Name + " en " + ex.Source, "");
                            }


                            break;
                        }

                    default:
                        // Items not handled here go to the base implementation, whose result is
                        // returned as is.
                        return base.OnOptionsItemSelected(item);
                }

                // Both handled items report the event as consumed.
                return true;
            }
            catch (Exception)
            {
                // If handling throws, the event is given to the base implementation rather than
                // reported as handled.
                return base.OnOptionsItemSelected(item);
            }

        }

    }
}
