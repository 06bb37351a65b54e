/*
 * Builds and runs the jobs screen's filter dialog, and handles the screen's other buttons and row
 * actions. onClickActualizar wires the dialog so that the date-range type and state choices go
 * into static fields and the picked dates into instance fields. On accept, it queries the job list
 * on a background thread, then refreshes the adapter and the header count on the UI thread. The
 * other handlers open list screens with a column list and request code, leave the app after
 * confirmation, switch operator or password, or show activity changes in the menu. A long-click
 * routes a row to its detail screen by item type and row tag.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using BaseNegocio;
using Entidades;
using Negocio;
using FlatUI;
using AndroidX.Core.App;
using AndroidX.Core.Content;

using static Android.Views.View;
using Android.Net;
using Uri = Android.Net.Uri;
using Android.Locations;
using Android.Content.PM;
using System.Runtime.CompilerServices;

namespace aaaaaaaaaaaaaa
{
    public partial class Trabajos : Activity, ILocationListener
    {
        // Fields of Trabajos.
        private TelratorDialog dialogFiltros;
        /// <summary>
        /// Static, so the last choice outlives this activity instance and the dialog reopens with
        /// it. It holds the child position in the date-type radio group, not a view id: 0 selects
        /// the "todassemanal" button with the date buttons disabled, 1 selects "rangofecha" with
        /// them enabled.
        /// </summary>
        private static int filtroTipoFecha;
        /// <summary>
        /// Static child position in the state radio group, restored on each opening: 0 todas, 1
        /// pendientes, 2 iniciadas, 3 pausadas, 4 finalizadas, 5 firmadas. The accept query reads
        /// it.
        /// </summary>
        private static int filtroEstado;
        /// <summary>
        /// Replaced wholesale by ManejadorBuscarClienteUpdate; the next dialog opening builds the
        /// client and centre combos and the filter strings from it.
        /// </summary>
        private List<Cliente> oListClientes = new List<Cliente>();
        /// <summary>
        /// Replaced by ManejadorBuscarCentroUpdate; CargarComboCentro only reads a filtered copy,
        /// so this list itself is never narrowed by client.
        /// </summary>
        private List<Centro> oListCentros = new List<Centro>();
        private List<Area> oListAreas = new List<Area>();
        /// <summary>
        /// Passed by ref to UIHelper.CargarComboArea, which may assign a new list to it.
        /// </summary>
        private List<Area> oListAreaFiltros = new List<Area>();
        private ListView lvItems;
        private TextView txtServidor;
        /// <summary>
        /// Reset to today on each opening; only its year is used, for the default date labels.
        /// </summary>
        private DateTime date;
        /// <summary>
        /// Set to 1 by the "desde" button and 2 by the "hasta" button, the same codes passed to
        /// UIHelper.SeleccionarFecha.
        /// </summary>
        private int tipoFecha;

        /// <summary>
        /// Each call builds a new filter dialog and wires every control again, then shows it. A
        /// failure anywhere while building is swallowed, so no dialog appears and no message is
        /// shown.
        /// </summary>
        void onClickActualizar(object sender, EventArgs e)
        {
            try
            {
                /* Dialog Filtros */
                dialogFiltros = new TelratorDialog(this);
                dialogFiltros.SetTitle("Filtrar trabajos");
                dialogFiltros.SetCancelable(true);
                dialogFiltros.SetContentView(Resource.Layout.dialog_filtro_trabajos_planificados);

                TextView lblFechaDesde = (TextView)dialogFiltros.FindViewById(Resource.Id.lblFechaDesde);
                FlatButton btnFechaDesde = (FlatButton)dialogFiltros.FindViewById(Resource.Id.btnFechaDesde);
                btnFechaDesde.Theme = FlatUI.FlatUI.GetTheme(Global.Theme);

                TextView lblFechaHasta = (TextView)dialogFiltros.FindViewById(Resource.Id.lblFechaHasta);
                FlatButton btnFechaHasta = (FlatButton)dialogFiltros.FindViewById(Resource.Id.btnFechaHasta);
                btnFechaHasta.Theme = FlatUI.FlatUI.GetTheme(Global.Theme);

                // Each date button records which end of the range it edits and passes the same
                // code to SeleccionarFecha. The SelectFechaEvent handler below reads it back as
                // e1.Tipo to decide which date to store.
                btnFechaDesde.Click += (a, b) =>
                {
                    tipoFecha = 1;
                    UIHelper.SeleccionarFecha(lblFechaDesde, 1, "Seleccione fecha desde", false, dialogFiltros);
                };

                btnFechaHasta.Click += (a, b) =>
                {
                    tipoFecha = 2;
                    UIHelper.SeleccionarFecha(lblFechaHasta, 2, "Seleccione fecha hasta", false, dialogFiltros);
                };

                date = DateTime.Today;

                RadioGroup rgTipoFiltroFecha = (RadioGroup)dialogFiltros.FindViewById(Resource.Id.RGtipoFiltroFecha);

                if (rgTipoFiltroFecha != null)
                {
                    // Check followed by ClearCheck leaves no button checked; the switch then
                    // checks the button for the stored value and sets the date buttons to match. A
                    // stored value other than 0 or 1 leaves no button checked and the date buttons
                    // as the layout made them.
                    rgTipoFiltroFecha.Check(Trabajos.filtroTipoFecha);
                    rgTipoFiltroFecha.ClearCheck();
                    switch (Trabajos.filtroTipoFecha)
                    {
                        case 0:
                            ((RadioButton)rgTipoFiltroFecha.FindViewById(Resource.Id.todassemanal)).Checked = true;
                            btnFechaDesde.Enabled = false;
                            btnFechaHasta.Enabled = false;
                            break;
                        case 1:
                            ((RadioButton)rgTipoFiltroFecha.FindViewById(Resource.Id.rangofecha)).Checked = true;
                            btnFechaDesde.Enabled = true;
                            btnFechaHasta.Enabled = true;
                            break;
                    }
                    rgTipoFiltroFecha.RefreshDrawableState();

                    // Attached after the restore above, so checking a button programmatically does
                    // not run it. The checked id is turned into the button's child position, so
                    // the stored value follows the order of the buttons in the layout. The date
                    // buttons stay enabled only while the range choice (position 1) is active.
                    rgTipoFiltroFecha.CheckedChange += (object s, RadioGroup.CheckedChangeEventArgs p) =>
                    {
                        try
                        {
                            int id = p.CheckedId;
                            View radio = rgTipoFiltroFecha.FindViewById(id);
                            int index = rgTipoFiltroFecha.IndexOfChild(radio);

                            Trabajos.filtroTipoFecha = index;
                            btnFechaDesde.Enabled = Trabajos.filtroTipoFecha == 1;
                            btnFechaHasta.Enabled = Trabajos.filtroTipoFecha == 1;
                        }
                        catch (System.Exception ex)
                        {
                            // The error text names the failing method and the exception's source.
                            Consola.MostrarError(ex.Message, ex.TargetSite.Name.ToString() + " en " + ex.Source.ToString());
                        }
                    };
                }

                // A configuration value of 0 hides the whole date-type group, so only the state
                // and client/centre filters stay visible.
                if (this.oConfig.RequierePlanificacionTrabajoTecnico == 0)
                {
                    rgTipoFiltroFecha.Visibility = Android.Views.ViewStates.Gone;
                }

                UIHelper.ResetDateEvents();
                // Type 1 stores the picked date as the start of the range and any other type as
                // the end. The dialog is shown again, and the action-bar title is rebuilt as "[
                // start - end ]" from both stored dates. Errors here are ignored.
                UIHelper.SelectFechaEvent += (object sender2, SelectFechaEventArgs e1) =>
                {
                    try
                    {
                        if (e1.Tipo == 1)
                        {
                            dFechaDesdeActual = e1.Fecha;
                        }
                        else
                        {
                            dFechaHastaActual = e1.Fecha;
                        }

                        if (dialogFiltros != null)
                        {
                            dialogFiltros.Show();
                        }

                        titulofiltro = "[ " + dFechaDesdeActual.ToShortDateString2() + " - " + dFechaHastaActual.ToShortDateString2() + " ]";
                        configureActionBar();
                    }
                    catch (Exception)
                    {

                    }
                };

                // With fechamin empty, the labels show the whole current year: in year Y they read
                // "01/01/Y" and "31/12/Y". Otherwise they show the stored range. The labels are
                // display only; the query uses dFechaDesdeActual and dFechaHastaActual.
                if (fechamin == "")
                {
                    lblFechaDesde.Text = "01/01/" + date.Year;
                    lblFechaHasta.Text = "31/12/" + date.Year;
                }
                else
                {
                    // The quoted slashes in the format force '/' whatever the culture's date
                    // separator is.
                    lblFechaDesde.Text = dFechaDesdeActual.ToString("dd'/'MM'/'yyyy");
                    lblFechaHasta.Text = dFechaHastaActual.ToString("dd'/'MM'/'yyyy");
                }

                //Filtros de trabajo
                FlatButton btnCancelar = (FlatButton)dialogFiltros.FindViewById(Resource.Id.btnCancelar);
                btnCancelar.Theme = FlatUI.FlatUI.GetTheme(Global.Theme);
                // Releases the rotation lock before dismissing, the same steps as onClickCancelar.
                btnCancelar.Click += (s, ev) =>
                {
                    try
                    {
                        Global.QuitarFijacionRotacion(this);
                        dialogFiltros.Dismiss();
                    }
                    catch (System.Exception ex)
                    {
                        Consola.MostrarError(ex.Message, ex.TargetSite.Name.ToString() + " en " + ex.Source.ToString());
                    }
                };

                RadioGroup rgEstado = (RadioGroup)dialogFiltros.FindViewById(Resource.Id.rgEstadoOTpendiente);
                if (rgEstado != null)
                {
                    // Same restore pattern as the date-type group: clear, then check the button
                    // that matches the stored position 0 to 5.
                    rgEstado.Check(Trabajos.filtroEstado);
                    rgEstado.ClearCheck();
                    switch (Trabajos.filtroEstado)
                    {
                        case 0:
                            ((RadioButton)rgEstado.FindViewById(Resource.Id.todas)).Checked = true;
                            break;
                        case 1:
                            ((RadioButton)rgEstado.FindViewById(Resource.Id.pendientes)).Checked = true;
                            break;
                        case 2:
                            ((RadioButton)rgEstado.FindViewById(Resource.Id.iniciadas)).Checked = true;
                            break;
                        case 3:
                            ((RadioButton)rgEstado.FindViewById(Resource.Id.pausadas)).Checked = true;
                            break;
                        case 4:
                            ((RadioButton)rgEstado.FindViewById(Resource.Id.finalizadas)).Checked = true;
                            break;
                        case 5:
                            ((RadioButton)rgEstado.FindViewById(Resource.Id.firmadas)).Checked = true;
                            break;
                    }
                    rgEstado.RefreshDrawableState();

                    // Only the child position is kept; it becomes the state argument of the accept
                    // query.
                    rgEstado.CheckedChange += (object s, RadioGroup.CheckedChangeEventArgs p) =>
                    {
                        try
                        {
                            int id = p.CheckedId;
                            View radio = rgEstado.FindViewById(id);
                            int index = rgEstado.IndexOfChild(radio);

                            Trabajos.filtroEstado = index;
                        }
                        catch (System.Exception ex)
                        {
                            Consola.MostrarError(ex.Message, ex.TargetSite.Name.ToString() + " en " + ex.Source.ToString());
                        }
                    };
                }

                // Poniendo valores por defecto al CBX de Cliente y CBX de Centros
                if (oListClientes.Count > 0)
                {
                    // Fills the centre combo with the first client's centres, then the area combo
                    // from one centre. Because CargarComboCentro filters a copy, that centre is
                    // the first entry of the whole oListCentros. The client combo is filled last.
                    this.CargarComboCentro(oListClientes[0].IdObjeto, dialogFiltros);

                    if (oListCentros.Count > 0)
                    {
                        // CargarComboArea takes an array of centre ids; here it holds a single id.
                        int[] nroCentros = { oListCentros[0].IdObjeto };
                        UIHelper.CargarComboArea(oListTrabajos, nroCentros, oListCentros, ref oListAreaFiltros, dialogFiltros);
                    }
                    this.CargarComboCliente(dialogFiltros);
                }

                // Busqueda Codigo
                string filtroCliente = "";
                string filtroCentro = "";
                string filtroArea = "";
                // The three strings start empty and are filled by ref from the client, centre and
                // area lists.
                Global.GenerarFiltrosClienteCentro(oListClientes, oListCentros, oListAreas, ref filtroArea, ref filtroCliente, ref filtroCentro);

                ImageView btnBuscarCliente = (ImageView)dialogFiltros.FindViewById(Resource.Id.btnBuscarCliente);
                ImageView btnBuscarCentro = (ImageView)dialogFiltros.FindViewById(Resource.Id.btnBuscarCentro);
                ImageView btnBuscarArea = (ImageView)dialogFiltros.FindViewById(Resource.Id.btnBuscarArea);

                Spinner cbx_Centro = (Spinner)dialogFiltros.FindViewById(Resource.Id.cbxCentroFiltro);
                // Tag is a Java object, so each string is wrapped in Java.Lang.String. Each search
                // button's Tag holds its spinner, so the shared UIHelper handler can tell which
                // combo the click belongs to.
                cbx_Centro.Tag = new Java.Lang.String(filtroCliente);
                btnBuscarCentro.Tag = cbx_Centro;
                // Removing before adding keeps at most one subscription of the handler on the
                // button.
                btnBuscarCentro.Click -= UIHelper.BuscarCentro;
                btnBuscarCentro.Click += UIHelper.BuscarCentro;

                Spinner cbx_Cliente = (Spinner)dialogFiltros.FindViewById(Resource.Id.cbxClienteFiltro);
                cbx_Cliente.Tag = new Java.Lang.String(filtroArea);
                btnBuscarCliente.Tag = cbx_Cliente;
                btnBuscarCliente.Click -= UIHelper.BuscarCliente;
                btnBuscarCliente.Click += UIHelper.BuscarCliente;

                Spinner cbx_Area = (Spinner)dialogFiltros.FindViewById(Resource.Id.cbxAreaFiltro);
                cbx_Area.Tag = new Java.Lang.String(filtroCentro);
                btnBuscarArea.Tag = cbx_Area;
                btnBuscarArea.Click -= UIHelper.BuscarArea;
                btnBuscarArea.Click += UIHelper.BuscarArea;

                UIHelper.ResetFilterEvents();
                // These UIHelper events are static, and this method runs on every opening.
                // Removing first keeps a single subscription of each handler across openings.
                UIHelper.BuscarClienteUpdateEvent -= ManejadorBuscarClienteUpdate;
                UIHelper.BuscarClienteUpdateEvent += ManejadorBuscarClienteUpdate;

                UIHelper.BuscarCentroUpdateEvent -= ManejadorBuscarCentroUpdate;
                UIHelper.BuscarCentroUpdateEvent += ManejadorBuscarCentroUpdate;

                FlatButton BtnAceptar = (FlatButton)dialogFiltros.FindViewById(Resource.Id.BtnConfirmar);
                BtnAceptar.Theme = FlatUI.FlatUI.GetTheme(Global.Theme);
                // Runs the filtered query and reloads the list. The dialog stays open until the
                // query succeeds.
                BtnAceptar.Click += delegate
                {
                    try
                    {
                        bool no_hay_datos = false;

                        // The progress bar opened here is closed by the UI-thread callback after
                        // the list is reloaded, or after the query fails.
                        CrearProgressBar("Filtro", "Actualizando listado de trabajos, por favor espere", 0, false, true);
                        // The query runs off the UI thread, and both outcomes return to it through
                        // RunOnUiThread, since views, the adapter and the dialog can only be
                        // touched there.
                        Thread thread = new Thread(delegate ()
                        {
                            try
                            {
                                // The state and date-type filters come from the static fields, and
                                // the range from dFechaDesdeActual and dFechaHastaActual as last
                                // set by the date handler. The result replaces oListTrabajos.
                                this.oListTrabajos = this.servicio.ObtenerListaTrabajosTecnicoPrioridadesFiltros(
                                Global.Usuario,
                                -1,
                                filtroEstado,
                                10,
                                10,
                                Global.DatosEmpresa.UsarPrioridadesUrgencias,
                                "",
                                Trabajos.filtroEstado,
                                Trabajos.filtroTipoFecha,
                                dFechaDesdeActual,
                                dFechaHastaActual
                                );
                            }
                            catch (Exception ex)
                            {
                                // A failed query leaves the filter dialog open and the list as it
                                // was, and shows the error.
                                RunOnUiThread(delegate
                                {
                                    Global.QuitarFijacionRotacion(this);
                                    FinalizarProgressBar();
                                    Consola.MostrarError(ex.Message, "Filtro");
                                });
                                // Returning here keeps the success callback from reloading the
                                // adapter with the unchanged list.
                                return;
                            }

                            RunOnUiThread(delegate
                            {
                                // On success the dialog closes, the adapter is loaded from the new
                                // list and notified, and the list scrolls to its first row.
                                dialogFiltros.Dismiss();
                                adapter.AddAll(this.oListTrabajos, false);
                                adapter.notifyDataSetChanged();

                                lvItems.SetSelection(0);
                                if (no_hay_datos)
                                {
                                    Toast.MakeText(this, "No se encontraron trabajos en " + txtServidor.Text + "!", ToastLength.Short).Show();
                                }

                                // The header count is taken from oListTrabajos, which now holds
                                // the fresh query result.
                                this.ActualizarCantidadItemsFiltro();
                                // Rotation is released only after the reload finishes (or fails), on
                                // both the accept and the cancel path.
                                Global.QuitarFijacionRotacion(this);
                                FinalizarProgressBar();
                            });
                        });

                        thread.Start();
                    }
                    catch (Exception)
                    {

                    }
                };

                // Shown only after every handler is attached, so no control is live before it is
                // wired.
                dialogFiltros.Show();
            }
            catch (Exception)
            {

            }
        }

        /// <summary>
        /// Acts on whatever dialog dialogFiltros last pointed at. Any exception, including one from
        /// Dismiss, is reported through Consola instead of thrown.
        /// </summary>
        void onClickCancelar(object s, EventArgs ev)
        {
            try
            {
                Global.QuitarFijacionRotacion(this);
                dialogFiltros.Dismiss();
            }
            catch (System.Exception ex)
            {
                Consola.MostrarError(ex.Message, ex.TargetSite.Name.ToString() + " en " + ex.Source.ToString());
            }
        }

        /// <summary>
        /// Asks before leaving. "Yes" saves, tears down and closes the app; "No" only closes the
        /// dialog.
        /// </summary>
        private void OnClickSalir(object sender, EventArgs e)
        {
            try
            {
                Android.App.Dialog dialogConfirmacion = new TelratorDialog(this);
                dialogConfirmacion.SetTitle("Salir de Telrator");
                dialogConfirmacion.SetCancelable(true);
                dialogConfirmacion.SetContentView(Resource.Layout.dialog_simple);

                TextView lblMensaje = (TextView)dialogConfirmacion.FindViewById(Resource.Id.lblMensaje);
                lblMensaje.Text = "¿Seguro quiere salir de la aplicación?";

                Button BtnAceptar = (Button)dialogConfirmacion.FindViewById(Resource.Id.BtnSiConfirmar);
                BtnAceptar.Click += (a, b) =>
                {
                    try
                    {
                        // Local changes are saved while Global is still intact, before
                        // Global.Dispose. A failed save is ignored, so the exit goes on.
                        Global.GuardarCambiosLocalesGeneralDirecto(false);
                    }
                    catch (System.Exception)
                    { }

                    dialogConfirmacion.Dismiss();

                    Global.Dispose();
                    try
                    {
                        // Stopping the background service is attempted separately, so a failure
                        // there does not block finishing the activities.
                        Intent intentService = Global.GetItentService(this);
                        StopService(intentService);
                    }
                    catch (Exception)
                    {
                    }


                    Finish();
                    // Finish closes this activity. FinishAffinity also closes the activities below
                    // it in the same task, so back does not return to an earlier screen.
                    ActivityCompat.FinishAffinity(this);
                };

                Button BtnNoAceptar = (Button)dialogConfirmacion.FindViewById(Resource.Id.BtnNoConfirmar);
                BtnNoAceptar.Click += (a, b) =>
                {
                    dialogConfirmacion.Dismiss();
                };

                dialogConfirmacion.Show();
            }
            catch (Exception exc)
            {
                Consola.MostrarError(exc.Message, exc.TargetSite.Name.ToString() + " en " + exc.Source.ToString());
            }
        }


        /// <summary>
        /// Opens the corrective-actions list. The static FichasCorrectivo.tipoOrdenTrabajo is set
        /// to 1 first; the long-click route uses the same value for row type 2. Only this handler
        /// and the revisiones one detach the client-search handler before leaving.
        /// </summary>
        void onClickBtnAccionesCorrectivas(object sender, EventArgs e)
        {
            try
            {
                UIHelper.BuscarClienteUpdateEvent -= ManejadorBuscarClienteUpdate;

                FichasCorrectivo.tipoOrdenTrabajo = 1;
                Intent intent = new Intent();
                intent = new Intent(BaseContext, typeof(ListadoAccionesCorrectivas));
                List<string> lstColumn = new List<string>();
                lstColumn.Add("Codigo");
                lstColumn.Add("FechaRegistro");
                // The list screen receives the column names to show under the "Columnas" extra.
                intent.PutStringArrayListExtra("Columnas", lstColumn);
                StartActivityForResult(intent, 1000);
                try
                {
                    // Zero animations switch screens without a transition; a failure to do so is
                    // ignored.
                    OverridePendingTransition(0, 0);
                }
                catch (System.Exception) { }
            }
            catch (Exception exc)
            {
                Consola.MostrarError(exc.Message, exc.TargetSite.Name.ToString());
            }
        }

        /// <summary>
        /// Same list screen as corrective actions, but with tipoOrdenTrabajo 2, the value the
        /// long-click route uses for row type 3.
        /// </summary>
        void onClickBtnPorAverias(object sender, EventArgs e)
        {
            try
            {
                FichasCorrectivo.tipoOrdenTrabajo = 2;
                Intent intent = new Intent();
                intent = new Intent(BaseContext, typeof(ListadoAccionesCorrectivas));
                List<string> lstColumn = new List<string>();
                lstColumn.Add("Codigo");
                lstColumn.Add("FechaRegistro");
                intent.PutStringArrayListExtra("Columnas", lstColumn);
                StartActivityForResult(intent, 1000);
                try
                {
                    OverridePendingTransition(0, 0);
                }
                catch (System.Exception) { }
            }
            catch (Exception exc)
            {
                Consola.MostrarError(exc.Message, exc.TargetSite.Name.ToString());
            }
        }

        /// <summary>
        /// Opens the notices list with the same two columns and request code; no shared type is
        /// set.
        /// </summary>
        void onClickBtnAvisos(object sender, EventArgs e)
        {
            try
            {
                Intent intent = new Intent();
                intent = new Intent(BaseContext, typeof(ListadoAvisos1));
                List<string> lstColumn = new List<string>();
                lstColumn.Add("Codigo");
                lstColumn.Add("FechaRegistro");
                intent.PutStringArrayListExtra("Columnas", lstColumn);
                StartActivityForResult(intent, 1000);
                try
                {
                    OverridePendingTransition(0, 0);
                }
                catch (System.Exception) { }
            }
            catch (Exception exc)
            {
                Consola.MostrarError(exc.Message, exc.TargetSite.Name.ToString());
            }
        }

        /// <summary>
        /// If the operator is inactive, shows the login layout in an alert and stays on this
        /// screen. Otherwise it opens the Cargando screen and finishes this activity. Because the
        /// method is async void, the try block is what catches errors after the await.
        /// </summary>
        async void onClickBtnCambiarRutaOperario(object sender, EventArgs e)
        {
            try
            {
                if (await Global.VerificarSiOperarioInactivo(this))
                {
                    AlertDialog builder = new AlertDialog.Builder(this).Create();
                    builder.SetTitle("Cambiar Operario");
                    builder.SetCancelable(true);
                    builder.SetIcon(Resource.Mipmap.icon);
                    View view = LayoutInflater.Inflate(Resource.Layout.dialog_login, null);
                    builder.SetView(view);
                    builder.Show();
                    return;
                }

                Intent intent = new Intent();
                intent = new Intent(BaseContext, typeof(Cargando));
                StartActivityForResult(intent, 1000);
                try
                {
                    OverridePendingTransition(0, 0);
                }
                catch (System.Exception) { }
                try
                {
                    Finish();
                }
                catch (Exception) { }
            }
            catch (Exception exc)
            {
                Consola.MostrarError(exc.Message, exc.TargetSite.Name.ToString());
            }
        }


        /// <summary>
        /// Opens the collections list after setting the shared FichasRecogidaEntrega.tipoTrabajo to
        /// 1, with request code 1001.
        /// </summary>
        void onClickbtnRecogidas(object sender, EventArgs e)
        {
            try
            {
                FichasRecogidaEntrega.tipoTrabajo = 1;//tipo Recogida
                Intent intent = new Intent();
                intent = new Intent(BaseContext, typeof(ListadoRecogidas));
                List<string> lstColumn = new List<string>();
                lstColumn.Add("Codigo");
                lstColumn.Add("FechaRegistro");
                intent.PutStringArrayListExtra("Columnas", lstColumn);
                StartActivityForResult(intent, 1001);
                try
                {
                    OverridePendingTransition(0, 0);
                }
                catch (System.Exception) { }
            }
            catch (Exception exc)
            {
                Consola.MostrarError(exc.Message, exc.TargetSite.Name.ToString());
            }
        }

        /// <summary>
        /// Opens the deliveries list with tipoTrabajo 2 and request code 1002, so its result is
        /// told apart from collections (1001) and the lists using 1000.
        /// </summary>
        void onClickbtnEntregas(object sender, EventArgs e)
        {
            try
            {
                FichasRecogidaEntrega.tipoTrabajo = 2;
                Intent intent = new Intent();
                intent = new Intent(BaseContext, typeof(ListadoEntregas));
                List<string> lstColumn = new List<string>();
                lstColumn.Add("Codigo");
                lstColumn.Add("FechaRegistro");
                intent.PutStringArrayListExtra("Columnas", lstColumn);
                StartActivityForResult(intent, 1002);
                try
                {
                    OverridePendingTransition(0, 0);
                }
                catch (System.Exception) { }
            }
            catch (Exception exc)
            {
                Consola.MostrarError(exc.Message, exc.TargetSite.Name.ToString());
            }
        }


        /// <summary>
        /// Opens the workshop list with the usual two columns and request code 1000.
        /// </summary>
        void onClickbtnTaller(object sender, EventArgs e)
        {
            try
            {
                Intent intent = new Intent();
                intent = new Intent(BaseContext, typeof(ListadoTaller));
                List<string> lstColumn = new List<string>();
                lstColumn.Add("Codigo");
                lstColumn.Add("FechaRegistro");
                intent.PutStringArrayListExtra("Columnas", lstColumn);
                StartActivityForResult(intent, 1000);
                try
                {
                    OverridePendingTransition(0, 0);
                }
                catch (System.Exception) { }
            }
            catch (Exception exc)
            {
                Consola.MostrarError(exc.Message, exc.TargetSite.Name.ToString());
            }
        }

        /// <summary>
        /// Opens the revisions screen with no column list, after detaching the client-search
        /// handler.
        /// </summary>
        void onClickbtnRevisiones(object sender, EventArgs e)
        {
            try
            {
                UIHelper.BuscarClienteUpdateEvent -= ManejadorBuscarClienteUpdate;

                Intent intent = new Intent();
                intent = new Intent(BaseContext, typeof(Revisiones));
                StartActivityForResult(intent, 1000);
                try
                {
                    OverridePendingTransition(0, 0);
                }
                catch (System.Exception) { }
            }
            catch (Exception exc)
            {
                Consola.MostrarError(exc.Message, exc.TargetSite.Name.ToString());
            }
        }

        /// <summary>
        /// Opens the expenses screen GastosActividad with five columns, an empty filter and
        /// "Gastos" titles, under request code 2005.
        /// </summary>
        private void OnClickActualizarData(object sender, EventArgs e)
        {
            try
            {
                Intent intent = new Intent();
                intent = new Intent((Context)this, typeof(GastosActividad));
                List<string> lstColumn = new List<string>();
                List<string> lstColumnAlias = new List<string>();
                lstColumn.Add("TipoGasto");
                lstColumn.Add("Codigo");
                lstColumn.Add("FechaGasto");
                lstColumn.Add("Importe");
                lstColumn.Add("Descripcion");
                // Aliases pair with the column names by position, so "TipoGasto" displays as "Tipo
                // Gasto" and "Codigo" as "Código".
                lstColumnAlias.Add("Tipo Gasto");
                lstColumnAlias.Add("Código");
                lstColumnAlias.Add("FechaGasto");
                lstColumnAlias.Add("Importe");
                lstColumnAlias.Add("Descripción");
                intent.PutExtra("Filtro", "");
                intent.PutExtra("Titulo", "Gastos");
                intent.PutExtra("TituloBarra", "Gastos");
                intent.PutStringArrayListExtra("Columnas", lstColumn);
                intent.PutStringArrayListExtra("ColumnasAlias", lstColumnAlias);
                // With SingleTop and ClearTop, an existing expenses screen in the task is brought
                // forward with the activities above it cleared, instead of a new one stacking on
                // top.
                intent.AddFlags(ActivityFlags.SingleTop);
                intent.AddFlags(ActivityFlags.BroughtToFront);
                intent.AddFlags(ActivityFlags.ClearTop);
                StartActivityForResult(intent, 2005);

                try
                {
                    OverridePendingTransition(0, 0);
                }
                catch (System.Exception) { }
            }
            catch (Exception exc)
            {
                Consola.MostrarError(exc.Message, exc.TargetSite.Name.ToString());
            }
        }


        /// <summary>
        /// Opens the replanning list with no extras and request code 1000.
        /// </summary>
        void onClickbtnReplanificarTrabajos(object sender, EventArgs e)
        {
            try
            {
                Intent intent = new Intent();
                intent = new Intent(BaseContext, typeof(ListadoReplanificarTrabajos));
                StartActivityForResult(intent, 1000);
                try
                {
                    OverridePendingTransition(0, 0);
                }
                catch (System.Exception) { }
            }
            catch (Exception exc)
            {
                Consola.MostrarError(exc.Message, exc.TargetSite.Name.ToString());
            }
        }

        /// <summary>
        /// An active operator goes straight to the password change dialog. An inactive one is asked
        /// to close the session; on "Si" the stored login and password are cleared and execution
        /// falls through to the second block, which closes the session.
        /// </summary>
        async void onClickbtnModificarPassword(object sender, EventArgs e)
        {
            try
            {
                // cerrar_sesion becomes true only inside the confirm callback, which is awaited.
                // If it is false when checked below, the password change dialog opens and the
                // method returns.
                bool cerrar_sesion = false;
                if (await Global.VerificarSiOperarioInactivo(this))
                {
                    await Global.MostrarMensajeBox(null, this, "Desea cerrar la sesión actual", false, "Si", () =>
                    {
                        Global.Login = "";
                        Global.Password = "";
                        cerrar_sesion = true;
                    }, ()=> {
                        cerrar_sesion = false;
                    });
                }

                if (!cerrar_sesion)
                {
                    UIHelper.ModificarPassword(this, "");
                    return;
                }
            }
            catch (Exception) { }

            try
            {
                // Subscribes before CerrarSesionLogin, so activity changes raised from then on
                // reach Trabajos_ChangeActivity.
                handlerChangeActivity = new ChangeActivityEventHandler(Trabajos_ChangeActivity);
                ActivityDetectaction.ChangeActivity += handlerChangeActivity;
                corountineManager.CerrarSesionLogin("TRABAJOS");
            }
            catch (Exception) { }
        }

        /// <summary>
        /// Mirrors the operator's current activity in the options menu. Item 1, the second item,
        /// takes the icon for "trabajando", "parada" or "desplazamiento", and a toast reports the
        /// change. Other activity types and a menu not yet created change nothing. A bad cast of
        /// args is swallowed.
        /// </summary>
        void Trabajos_ChangeActivity(object sender, EventArgs args)
        {
            try
            {
                ActivityChangeEventArgs arg = (ActivityChangeEventArgs)args;

                if (oMenuConfig != null)
                {
                    var item = oMenuConfig.GetItem(1);

                    switch (arg.TipoActividad)
                    {
                        case "trabajando":
                            {
                                item.SetIcon(Resource.Mipmap.ic_launcher_on);
                                Toast.MakeText(this, "Se registro el inicio de un trabajo " + arg.TextoMensaje, ToastLength.Short).Show();
                            }
                            break;
                        case "parada":
                            {
                                item.SetIcon(Resource.Mipmap.ic_launcher);
                                Toast.MakeText(this, "Se registro la parada del trabajo", ToastLength.Short).Show();
                            }
                            break;
                        case "desplazamiento":
                            {
                                item.SetIcon(Resource.Mipmap.ic_launcher_desplazamiento);
                                Toast.MakeText(this, "Se registro el desplazamiento al centro: " + arg.TextoMensaje, ToastLength.Short).Show();
                            }
                            break;
                    }
                }
            }
            catch (Exception)
            { }
        }

        /// <summary>
        /// Opens the detail screen for a long-clicked row. A revision goes through the adapter; a
        /// record is reloaded by its id and routed by the row's tag.
        /// </summary>
        void lvItems_ItemLongClick(object sender, AdapterView.ItemLongClickEventArgs e)
        {
            try
            {
                // The row's job is either a RevisionPlanificadaTecnico or a record's row (its id
                // the code). For records, the row's own Tag holds the int type used below.
                object oItem = ((Trabajo)adapter.ListaTrabajos[e.Position]).Item;

                if (oItem != null)
                {
                    if (oItem is RevisionPlanificadaTecnico)
                    {
                        RevisionPlanificadaTecnico revisiontecnico = (RevisionPlanificadaTecnico)oItem;
                        adapter.EntrarARevision(revisiontecnico);
                    }
                    else
                    {
                        // For example, tag 3 with IdObjeto 57 loads GetByID("57") as an
                        // AccionCorrectiva and opens it with tipoOrdenTrabajo 2. Tag 2 uses order
                        // type 1, 4 a notice, 5 a collection, 6 a delivery; any other tag does
                        // nothing.
                        int codigo = (int)((System.Data.DataRow)oItem)["IdObjeto"];
                        int tipo = (int)e.View.Tag;
                        switch (tipo)
                        {
                            case 2:
                                AccionCorrectiva oAccionCorrrectiva = ((AccionCorrectiva)oAccionCorrectivaNE.GetByID(codigo.ToString()));
                                FichasCorrectivo.tipoOrdenTrabajo = 1;
                                EntrarAccionCorrectiva(oAccionCorrrectiva);
                                break;
                            case 3:
                                AccionCorrectiva oAccionCorrrectiva1 = ((AccionCorrectiva)oAccionCorrectivaNE.GetByID(codigo.ToString()));
                                FichasCorrectivo.tipoOrdenTrabajo = 2;
                                EntrarAccionCorrectiva(oAccionCorrrectiva1);
                                break;
                            case 4:
                                Aviso oAviso = ((Aviso)oAvisoNE.GetByID(codigo.ToString()));
                                EntrarAviso(oAviso);
                                break;
                            case 5:
                                Recogida oRecogida = ((Recogida)oRecogidaNE.GetByID(codigo.ToString()));
                                EntrarRecogida(oRecogida, this);
                                break;
                            case 6:
                                Entidades.Entrega oEntrega = ((Entidades.Entrega)oEntregaNE.GetByID(codigo.ToString()));
                                ListadoEntregas.EntrarEntrega(oEntrega, this);
                                break;
                            default:
                                break;
                        }
                    }
                }
            }
            catch (Exception)
            {

            }
        }

        /// <summary>The filter's centre combo: the centres of the jobs that belong to the client.</summary>
        private void CargarComboCentro(string pIdCliente, Android.App.Dialog pDialogo)
        {
            Spinner cmb = (Spinner)pDialogo.FindViewById(Resource.Id.cbxCentroFiltro);
            // FindAll returns a new list of centres whose IdObjCliente equals the given id, or an
            // empty list if none match. oListCentros itself is left as it was.
            UIHelper.CargarComboLista<Centro>("Centro", cmb, oListCentros.FindAll(c => c.IdObjCliente == pIdCliente), "Descripcion");
        }

        /// <summary>The filter's client combo: the clients of the jobs.</summary>
        private void CargarComboCliente(Android.App.Dialog pDialogo)
        {
            Spinner cmb = (Spinner)pDialogo.FindViewById(Resource.Id.cbxClienteFiltro);
            // Clients are shown by their RazonSocial property.
            UIHelper.CargarComboLista<Cliente>("Cliente", cmb, oListClientes, "RazonSocial");
        }

        /// <summary>A client search in the filter leaves its clients as the filter's clients.</summary>
        void ManejadorBuscarClienteUpdate(List<Cliente> pListaClientes)
        {
            // The search's list itself is kept, not copied. It feeds the combos and filter strings
            // on the next dialog opening.
            oListClientes = pListaClientes;
        }

        /// <summary>A centre search in the filter leaves its centres as the filter's centres.</summary>
        void ManejadorBuscarCentroUpdate(List<Centro> pListaCentros)
        {
            // Kept by reference like the client list; CargarComboCentro and the filter strings
            // read it on the next opening.
            oListCentros = pListaCentros;
        }

        /// <summary>The number of jobs the filter left, in the list's head.</summary>
        private void ActualizarCantidadItemsFiltro()
        {
            // The text is the job count and a fixed word: 12 jobs give "12 trabajos".
            m_oHeaderTrabajosListView.Notificacion.Text = oListTrabajos.Count + " trabajos";
        }

        /// <summary>
        /// One service instance per activity, used by every filter query from its background
        /// thread.
        /// </summary>
        private ServicioTrabajos servicio = new ServicioTrabajos();
        /// <summary>
        /// Set when the session is closed from the password button, then added to
        /// ActivityDetectaction.ChangeActivity.
        /// </summary>
        private ChangeActivityEventHandler handlerChangeActivity;
        private CorountineManager corountineManager;
    }
}
