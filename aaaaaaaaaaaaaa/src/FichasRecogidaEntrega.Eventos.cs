/*
 * Handles the events of the pickup and delivery job screen. It keeps the current client, centre,
 * equipment type, technician, group, status and warehouse in shared fields, and refreshes the
 * dependent combos as each one is chosen. The `cargando` flag makes the change handlers ignore
 * events while the screen is being filled. `tipoTrabajo == 1` sends reads and counts to the pickup
 * objects (`oRecogidaNE`); any other value sends them to the delivery objects (`oEntregaNE`). The
 * save button picks its save routine from the layout in `IDLayout`, and the detail button rebuilds
 * and toggles a one-row summary of completed equipment.
 */
using Datos;
using Entidades;
using Negocio;
using System;
using System.Threading.Tasks;
using System.Xml.Serialization;
using Android.App;
using Android.Content;
using Android.Graphics;
using Android.OS;
using Android.Views;
using Android.Widget;
using FlatUI;
using Xamarin.Essentials;
using System.Data;
using Android.Text;
using Plugin.FirebaseCrashlytics;

namespace aaaaaaaaaaaaaa
{
    public partial class FichasRecogidaEntrega
    {
        /// <summary>
        /// Event arguments that carry the item picked in a combo as a plain object, so one handler
        /// can serve every combo by checking the item's runtime type.
        /// </summary>
        public class SelectItemComboEventArgs : EventArgs
        {
            /// <summary>
            /// The selected item, set once in the constructor and exposed read-only through
            /// `Parameter`.
            /// </summary>
            private Object _o;

            public SelectItemComboEventArgs(Object o)
            {
                _o = o;
            }

            public Object Parameter
            {
                get { return _o; }
            }
        }

        /// <summary>
        /// Closes the generic `ListadoCorrectivos` list over `AccionCorrectivaEquipamiento` so it
        /// can carry the `[Activity]` registration; the explicit empty constructor is the
        /// parameterless one Android uses to create the activity.
        /// </summary>
        [Activity]
        private class ListadoEquiposCorrectivo : ListadoCorrectivos<AccionCorrectivaEquipamiento>
        {
            public ListadoEquiposCorrectivo()
            {
            }
        }

        /// <summary>
        /// Branches on the simple type name of the selected item (`Type.Name`, without namespace),
        /// so an item of any type not listed changes nothing, and any exception is swallowed
        /// silently.
        /// </summary>
        void comboCentro_Click(object sender, FichasRecogidaEntrega.SelectItemComboEventArgs e)
        {
            try
            {
                // While the screen is loading, selections made by code are ignored, so filling the
                // combos does not start the cascade below.
                if (!cargando)
                {

                    switch (e.Parameter.GetType().Name)
                    {

                        case "Cliente":

                            // A new client reloads its active centres, sorted by description, into
                            // the centre combo and enables it.
                            oCliente = (Cliente)e.Parameter;

                            oListCentro = oCentroNE.GetAll("IdObjCliente='" + oCliente.IdObjeto + "' AND activo=1", "Descripcion ASC", true);

                            cmbCentro = (Spinner)oView.FindViewById(Resource.Id.comboCentro);
                            cmbCentro.Enabled = true;
                            CargarComboLista<Centro>("Centro", cmbCentro, oListCentro, "Descripcion", false);

                            // If a centre was already chosen, it is selected again in the fresh
                            // list, matched by `IdObjeto` in string form.
                            if (oCentro != null)
                                SeleccionarItemCombo<Centro>(cmbCentro, oCentro.IdObjeto.ToString(), oListCentro, "IdObjeto");

                            break;

                        case "Centro":

                            Centro oCnt = (Centro)e.Parameter;

                            if (oCnt != null)
                            {
                                // A different centre becomes current; if no client has been picked
                                // yet, the client combo is moved to the centre's owner by matching
                                // `IdObjCliente` against the clients' `IdObjeto`.
                                if (oCnt != oCentro) //CAMBIÓ EL CENTRO
                                {
                                    oCentro = oCnt;
                                    if (oCliente == null)
                                    {
                                        Spinner cmbCl = (Spinner)oView.FindViewById(Resource.Id.cmbCliente);
                                        SeleccionarItemCombo<Cliente>(cmbCl, oCentro.IdObjCliente, oListCliente, "IdObjeto");
                                    }
                                }
                              
                            }

                            // The equipment types for the current centre are reloaded even when
                            // the same centre is picked again, so the type combo always matches
                            // the centre.
                            oListTipoEquipamiento = oTipoEquipamientoNE.GetTiposEquiposCentroZona(oCentro.IdObjeto);
                            cmbTipoEquipamiento = (Spinner)oView.FindViewById(Resource.Id.cmbTipoEquipamiento);
                            cmbTipoEquipamiento.Enabled = true;
                            CargarComboLista<TipoEquipamiento>("Tipo de Equipamiento", cmbTipoEquipamiento, oListTipoEquipamiento, "Descripcion", false);

                            // With a job row loaded, its stored equipment type is reselected when
                            // it is not 0. `oTipoEquipamiento` is fetched by that id in either
                            // case.
                            if (oRecogidaEntrega != null)
                            {
                                if (oRecogidaEntrega.Field<int>("IdObjTipoEquipamiento") != 0)
                                    SeleccionarItemCombo<TipoEquipamiento>(cmbTipoEquipamiento, oRecogidaEntrega.Field<int>("IdObjTipoEquipamiento").ToString(), oListTipoEquipamiento, "IdObjeto");

                                oTipoEquipamiento = oTipoEquipamientoNE.GetByID(oRecogidaEntrega.Field<int>("IdObjTipoEquipamiento").ToString());
                            }

                            break;

                        case "TipoEquipamiento":
                            oTipoEquipamiento = (TipoEquipamiento)e.Parameter;
                            break;

                        case "Tecnico":
                            oTecnico = (Tecnico)e.Parameter;

                            break;

                        case "GrupoTecnico":
                            oGrupoTecnico = (GrupoTecnico)e.Parameter;

                            break;

                        case "EstadoCorrectivo":
                            oEstadoRecogidaEntrega = (EstadoCorrectivo)e.Parameter;

                            break;

                        // Keeps the previous warehouse and reads the job row from the pickup or
                        // the delivery store before replacing `oAlmacen`, so the two can be
                        // compared.
                        case "Almacen":
                            Almacen aFichaAntes = oAlmacen;
                            DataRow drFicha = null;

                            if (tipoTrabajo == 1)
                            {
                                drFicha = oRecogidaNE.GetRecogida(IDPrincipal);
                            }
                            else
                            {
                                drFicha = oEntregaNE.GetEntrega(IDPrincipal);
                            }

                            oAlmacen = (Almacen)e.Parameter;

                            // The row is written and saved locally only when the new warehouse is
                            // not null and either differs from the previous one or there was none.
                            // Example: 3 then 5 writes 5 and saves; 3 then 3 does nothing; a null
                            // choice does nothing.
                            if (aFichaAntes != null && oAlmacen != null)
                            {
                                if (aFichaAntes.IdObjeto != oAlmacen.IdObjeto)
                                {
                                    if (drFicha != null)
                                    {
                                        drFicha.SetField<int>("IdObjAlmacen", oAlmacen.IdObjeto);
                                        Global.GuardarCambiosLocalesGeneralDirecto(false);
                                    }


                                }

                            }
                            else if (aFichaAntes == null && oAlmacen != null)
                            {
                                if (drFicha != null)
                                {
                                    drFicha.SetField<int>("IdObjAlmacen", oAlmacen.IdObjeto);
                                    Global.GuardarCambiosLocalesGeneralDirecto(false);
                                }

                            }
                            break;
                    }
                }
            }
            catch (Exception) { }
        }

        /// <summary>
        /// Counts completed equipment for the job, puts the count in a summary row under the
        /// equipment type's description, and toggles the summary panel. Being async void, it logs
        /// its own errors and reports them to Crashlytics.
        /// </summary>
        async void ibtnDetalle_Click(object a, EventArgs b)
        {
            try
            {
                Random rm = new Random();

                var inflater = (LayoutInflater)oActivity.GetSystemService(Context.LayoutInflaterService);
                ScrollView ScrollView01 = (ScrollView)oView.FindViewById(Resource.Id.ScrollView01);
                LinearLayout ly_items_resumen = (LinearLayout)oView.FindViewById(Resource.Id.ly_items_resumen);
                // Clearing first keeps repeated taps from stacking rows, so the panel always holds
                // one row.
                ly_items_resumen.RemoveAllViews();
                // Visibility is read before anything changes, so the toggle below knows the state
                // the user saw.
                int visibilidad = (int)ly_items_resumen.Visibility;

                //CREAR ITEM TIPO EQUIPAMIENTO 
                var item_detalle = (LinearLayout)inflater.Inflate(Resource.Layout.item_detalle_disponibilidad_seleccionada, null);
                // A random view id in the range 100 to 998 is given to the inflated row.
                item_detalle.Id = rm.Next(100, 999);
                TextView txtCabecera1 = (TextView)item_detalle.FindViewById(Resource.Id.txtCabecera1);
                TextView txtCabecera2 = (TextView)item_detalle.FindViewById(Resource.Id.txtCabecera2);
                txtCabecera1.Text = "Sistema";
                txtCabecera2.Text = "Equipos";

                TextView txtTexto1 = (TextView)item_detalle.FindViewById(Resource.Id.txtTexto1);
                TextView txtTexto2 = (TextView)item_detalle.FindViewById(Resource.Id.txtTexto2);

                int cant_recogidos = 0;
                int cant_entregados = 0;

                //CONTAR RECOGIDOS
                if (tipoTrabajo == 1)
                {
                    //RECOGIDOS SEGUN EQUIPAMIENTOS
                    var drsEquipamientos = oRecogidaNE.GetEquipamientos(IDPrincipal);
                    // In a pickup job, each job equipment whose completed status returns 1 counts
                    // as picked up, and each own equipment completed counts as delivered. The
                    // checks are awaited one at a time.
                    if (drsEquipamientos.Count > 0)
                    {
                        foreach (DataRow item in drsEquipamientos)
                        {
                            if (await oRecogidaNE.GetCompletadoAsync(IDPrincipal, (int)item["IdObjeto"]) == 1)
                            {
                                cant_recogidos++;
                            }
                        }
                    }

                    //ENTREGADOS SEGUN EQUIPAMIENTOS
                    var drsEquipamientosPropios = oRecogidaNE.GetEquipamientosPropios(IDPrincipal);
                    if (drsEquipamientosPropios.Count > 0)
                    {
                        foreach (DataRow item in drsEquipamientosPropios)
                        {
                            if (await oRecogidaNE.GetCompletadoPropioAsync(IDPrincipal, (int)item["IdObjeto"]) == 1)
                            {
                                cant_entregados++;
                            }
                        }
                    }
                }
                else
                {//RECOGIDOS SEGUN EQUIPAMIENTOS
                    // In a delivery job the roles swap: completed job equipment counts as
                    // delivered and completed own equipment as picked up.
                    var drsEquipamientos = oEntregaNE.GetEquipamientos(IDPrincipal);
                    if (drsEquipamientos.Count > 0)
                    {
                        foreach (DataRow item in drsEquipamientos)
                        {
                            if (await oEntregaNE.GetCompletadoAsync(IDPrincipal, (int)item["IdObjeto"]) == 1)
                            {
                                cant_entregados++;
                            }
                        }
                    }

                    //ENTREGADOS SEGUN EQUIPAMIENTOS
                    var drsEquipamientosPropios = oEntregaNE.GetEquipamientosPropios(IDPrincipal);
                    if (drsEquipamientosPropios.Count > 0)
                    {
                        foreach (DataRow item in drsEquipamientosPropios)
                        {
                            if (await oEntregaNE.GetCompletadoPropioAsync(IDPrincipal, (int)item["IdObjeto"]) == 1)
                            {
                                cant_recogidos++;
                            }
                        }
                    }
                }

                // `oTipoEquipamiento` must already be set by the combo or by loading; if it is
                // null, the exception ends up in the catch below and the panel is not shown.
                txtTexto1.Text = oTipoEquipamiento.Descripcion;
                // Example: a delivery with 4 job equipments, 3 of them completed, and 2 own, 1 of
                // them completed, gives "Total:4 Recogidos:1 Entregados:3".
                txtTexto2.Text = "Total:" + (cant_recogidos + cant_entregados).ToString() + " Recogidos:" + cant_recogidos + " Entregados:" + cant_entregados;
                ly_items_resumen.AddView(item_detalle);

                //VERIFICO SI EL LINEAR LAYOUT 'ly_items_resumen' ESTA VISIBLE
                //SI ESTA OCULTO LO MUESTRO
                if (visibilidad == 8)
                {
                    // 8 is the integer value of `ViewStates.Gone`, so a hidden panel and its
                    // scroll view are shown, and a visible one is hidden. Each tap flips the
                    // state.
                    ly_items_resumen.Visibility = ViewStates.Visible;
                    ScrollView01.Visibility = ViewStates.Visible;
                }
                else
                {
                    ly_items_resumen.Visibility = ViewStates.Gone;
                    ScrollView01.Visibility = ViewStates.Gone;
                }

            }
            catch (Exception ex)
            {
                Log.RegisterException(ex);
                CrossFirebaseCrashlytics.Current.RecordException(ex);
            }
        }

        /// <summary>
        /// Saves according to the page in `IDLayout`: either general layout (pickup or delivery)
        /// goes to `GuardarFichaGeneral(true)`, and the equipment page goes to
        /// `GuardarFichaEquipos`. The closing page and any other layout run no save here.
        /// </summary>
        void ibtnGuardar_Click(object sender, EventArgs e)
        {
            //si estoy en usando la pagina general 
            if (IDLayout == Resource.Layout.ScrollFichaRecogidaGeneral || IDLayout == Resource.Layout.fichaentregageneral)
            {

                GuardarFichaGeneral(true);

            }

            //si estoy usando pagina equipos
            else if (IDLayout == Resource.Layout.ScrollFichaRecogidaEquipos)
            {
                GuardarFichaEquipos();
            }

            //si estoy usando pagina cierre
            else if (IDLayout == Resource.Layout.ScrollFichaRecogidaEntregaCierre)
            {
                TextView tvERPFlotante = (TextView)oView.FindViewById(Resource.Id.tvERPFlotante);
            }
        }

        /// <summary>
        /// Marks the general page as changed only for user edits, not for text set while loading.
        /// </summary>
        void etObservCabecera_TextChanged(object sender, Android.Text.TextChangedEventArgs e)
        {
            try
            {
                if (!cargando)
                {
                    bSeModificoGeneral = true;
                }
            }
            catch (Exception) { }
        }
        /// <summary>
        /// Sets the same changed flag from the after-change event, under the same loading guard.
        /// </summary>
        void etObservCabecera_AfterTextChanged(object sender, Android.Text.TextChangedEventArgs e)
        {
            try
            {
                if (!cargando)
                {
                    bSeModificoGeneral = true;
                }
            }
            catch (Exception) { }
        }

        /// <summary>
        /// Dismisses the search dialog and clears the field, so later code sees no open dialog,
        /// then calls `Global.QuitarFijacionRotacion`.
        /// </summary>
        void dialogBuscar_Cancelar(object se, EventArgs ev)
        {
            dialogBuscar.Dismiss();
            dialogBuscar = null;
            Global.QuitarFijacionRotacion(oActivity);
        }

        /// <summary>
        /// Same steps as the other cancel handler, on the same shared `dialogBuscar` field.
        /// </summary>
        void dialogBuscarEquipo_Cancelar(object se, EventArgs ev)
        {
            dialogBuscar.Dismiss();
            dialogBuscar = null;
            Global.QuitarFijacionRotacion(oActivity);
        }

        /// <summary>
        /// Completion callback of the reopen task. It may run off the UI thread, so everything is
        /// posted to it: the progress bar ends, the job data reloads, and a pickup or delivery
        /// message is shown.
        /// </summary>
        private void tarea_finalizada(Task task)
        {
            oActivity.RunOnUiThread(() =>
            {
                UIHelper.FinalizarProgressBar();

                CargarFichaDatosRecogidaEntrega(null);

                if (tipoTrabajo == 1)
                {
                    Toast.MakeText(oActivity, "La recogida se re abrio correctamente", ToastLength.Short).Show();
                }
                else
                {
                    Toast.MakeText(oActivity, "La entrega se re abrio correctamente", ToastLength.Short).Show();
                }

                Global.QuitarFijacionRotacion(oActivity);
            });
        }

        /// <summary>
        /// The list passes the equipment id as the `ListadoEventArgs` parameter, converted to int
        /// before its anomalies are opened.
        /// </summary>
        void odDetalle_Click(object sender, EventArgs e)
        {
            try
            {
                int IDEquipamiento = System.Convert.ToInt32(((ListadoEventArgs)e).Parameter);

                SeleccionarAnomaliasEquipo(IDEquipamiento);
            }
            catch (Java.Lang.SecurityException)
            {
                Consola.MostrarMensaje("No se puede realizar la operación porque faltan permisos sobre la camara. Verifique desde la sección Ajustes -> Aplicaciones -> Telrator", "Telrator");
                Intent intnt = new Intent(Android.Provider.Settings.ActionApplicationDetailsSettings, Android.Net.Uri.Parse("package:" + Android.App.Application.Context.PackageName));
                this.oActivity.StartActivity(intnt);
            }
            catch (Exception ex)
            {
                // Other errors are shown with their message and the name of the method that threw.
                Consola.MostrarError(ex.Message, System.Convert.ToString(ex.TargetSite.Name));
            }
        }

        /// <summary>
        /// Called as the list fills each field. The sender is the field's `TextView`, and
        /// `Parameter` holds the row id as an int. `txtIcono1` is shown in black. Errors go only to
        /// the console.
        /// </summary>
        void Datatable_SetFieldValue(object sender, EventArgs e)
        {
            try
            {
                var parametro = (SetFieldValueEventArgs)e;
                int ID = (int)parametro.Parameter;

                switch (parametro.Field)
                {
                    case "txtIcono1":
                        {
                            if (parametro.Field == "txtIcono1")
                            {
                                //igual a disponible
                                ((TextView)sender).SetTextColor(Color.Black);
                            }
                            break;
                        }

                    case "txtIcono2":
                        {
                            //obtengo resources
                            var Resources = ((ContextWrapper)oActivity).BaseContext.Resources;
                            var imgIcon = (ImageView)((TextView)sender).Tag;
                            break;
                        }
                }
            }
            catch (Exception ex)
            {
                Consola.WriteLine(ex.ToString());
            }
        }

        /// <summary>
        /// Highlights the tapped row through the adapter, only when the adapter exists and the
        /// tapped view is not null.
        /// </summary>
        void list_ItemClick(object sender, AdapterView.ItemClickEventArgs e)
        {

            try
            {
                if (oEquiposAdapter != null)
                {
                    if (e.View != null)
                    {

                        oEquiposAdapter.SetSelectedItem(e.Position, true);
                    }
                }
            }
            catch (Exception) { }

        }

        /// <summary>
        /// Same flow as `odDetalle_Click`, for the equipment list.
        /// </summary>
        void odDetalleEquipos_Click(object sender, EventArgs e)
        {
            try
            {
                int IDEquipamiento = System.Convert.ToInt32(((ListadoEventArgs)e).Parameter);

                SeleccionarAnomaliasEquipo(IDEquipamiento);
            }
            catch (Java.Lang.SecurityException)
            {
                Consola.MostrarMensaje("No se puede realizar la operación porque faltan permisos sobre la camara. Verifique desde la sección Ajustes -> Aplicaciones -> Telrator", "Telrator");
                Intent intnt = new Intent(Android.Provider.Settings.ActionApplicationDetailsSettings, Android.Net.Uri.Parse("package:" + Android.App.Application.Context.PackageName));
                this.oActivity.StartActivity(intnt);
            }
            catch (Exception ex)
            {
                Consola.MostrarError(ex.Message, System.Convert.ToString(ex.TargetSite.Name));
            }
        }

        /// <summary>
        /// Same field callback as `Datatable_SetFieldValue`, for the equipment list: `txtIcono1` in
        /// black.
        /// </summary>
        void DatatableEquipos_SetFieldValue(object sender, EventArgs e)
        {
            try
            {
                var parametro = (SetFieldValueEventArgs)e;
                int ID = (int)parametro.Parameter;

                switch (parametro.Field)
                {
                    case "txtIcono1":
                        {
                            //igual a disponible
                            ((TextView)sender).SetTextColor(Color.Black);
                            break;
                        }

                    case "txtIcono2":
                        {
                            //obtengo resources
                            var Resources = ((ContextWrapper)oActivity).BaseContext.Resources;
                            var imgIcon = (ImageView)((TextView)sender).Tag;
                            break;
                        }
                }
            }
            catch (Exception ex)
            {
                Consola.WriteLine(ex.ToString());
            }
        }

        /// <summary>
        /// Same selection highlight as `list_ItemClick`, on the shared `oEquiposAdapter`, for the
        /// equipment list.
        /// </summary>
        void listEquipos_ItemClick(object sender, AdapterView.ItemClickEventArgs e)
        {

            try
            {
                if (oEquiposAdapter != null)
                {
                    if (e.View != null)
                    {

                        oEquiposAdapter.SetSelectedItem(e.Position, true);
                    }
                }
            }
            catch (Exception) { }

        }

        /// <summary>
        /// Saves the equipment page: the completed marks are written to the job as they change,
        /// so what is left is to keep them in the local store and send them when connected.
        /// </summary>
        public void GuardarFichaEquipos(View pView = null)
        {
            // The local save comes first, and only then is the page's pending-changes flag
            // cleared. The connection is reset before checking `Desconectado`, and the send runs
            // only when online. Its ref arguments start at 0 and empty strings, and what it writes
            // back is not read.
            Global.GuardarCambiosLocalesGeneralDirecto(false);
            bHayCambiosFichaEquipos = false;
            DataProvider.ResstablecerConexion(true);
            if (!DataProvider.Desconectado)
            {
                double valor = 0;
                string tabla = "", id = "";
                DataProvider.GuardarGeneral(ref valor, ref tabla, ref id);
            }
        }
    }
}
