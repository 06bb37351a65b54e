/*
 * Button and gesture handlers for the Revisiones activity. Each list button sets any static
 * work-type field first, then opens a list activity with a "Columnas" extra and request code 1030.
 * The exit handler sends pending dataset changes before finishing. The refresh icon and the swipe
 * gesture both snapshot each revision's state, wait for any running synchronization, and run
 * IniciarActualizarLista on a background task. They then hand the results to
 * FinIniciarActualizarLista on the UI thread and restore the sync flags in a finally block. The
 * last handler inflates the filter dialog and wires its radio groups and date buttons to the
 * filter fields.
 */
using System;
using System.Collections.Generic;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using Android.OS;
using Android.Locations;
using Entidades;
using Negocio;
using Java.Util;
using Java.Lang;
using Android.Hardware;
using Android.Graphics;
using Android.Provider;
using FlatUI;
using Android.Util;
using Java.IO;
using Sincronizacion;
using Datos;
using System.Threading.Tasks;
using Android.Graphics.Drawables;
using System.Collections.Immutable;
using Xamarin.Essentials;
using System.Runtime.ExceptionServices;
using System.Security.Cryptography.X509Certificates;

namespace aaaaaaaaaaaaaa
{
    public partial class Revisiones : Activity, ILocationListener
    {        
        /// <summary>
        /// Sets the static FichasCorrectivo.tipoOrdenTrabajo to 2 before the launch, so it already
        /// holds that value when the list starts. All five list buttons use request code 1030, so a
        /// result handler cannot tell them apart by code alone.
        /// </summary>
        private async void btnCorrectivo_Click(object sender, EventArgs e)
        {
            try
            {
                FichasCorrectivo.tipoOrdenTrabajo = 2; // Parte de trabajo correctivo

                var intent = new Intent();
                intent = new Intent(this.BaseContext, typeof(ListadoAccionesCorrectivas));
                List<string> Columnas = new List<string>();
                Columnas.Add("Codigo");
                Columnas.Add("FechaRegistro");
                // Column keys are passed as a string ArrayList extra; every button sends the same
                // pair, Codigo and FechaRegistro.
                intent.PutStringArrayListExtra("Columnas", Columnas);
                StartActivityForResult(intent, 1030);

            }
            catch (System.Exception ex)
            {
                // Errors are reported through Consola.MostrarError with the message and failing
                // method name, and not rethrown, because an exception escaping an async void
                // handler would crash the app.
                Consola.MostrarError(ex.Message, ex.TargetSite.Name, "");
            }
        }

        /// <summary>
        /// Unlike the correctivo, recogidas and entregas buttons, this one sets no static type
        /// field before opening ListadoAvisos1.
        /// </summary>
        private async void btnResponderAvisos_Click(object sender, EventArgs e)
        {
            try
            {
                var intent = new Intent();
                intent = new Intent(this.BaseContext, typeof(ListadoAvisos1));
                List<string> Columnas = new List<string>();
                Columnas.Add("Codigo");
                Columnas.Add("FechaRegistro");
                intent.PutStringArrayListExtra("Columnas", Columnas);
                StartActivityForResult(intent, 1030);

            }
            catch (System.Exception ex)
            {
                Consola.MostrarError(ex.Message, ex.TargetSite.Name, "");

            }
        }

        private async void btnRecogidas_Click(object sender, EventArgs e)
        {
            try
            {
                // FichasRecogidaEntrega.tipoTrabajo is shared with the entregas button (value 2)
                // and is never reset here, so it keeps whichever value was set last.
                FichasRecogidaEntrega.tipoTrabajo = 1; // Recogidas

                var intent = new Intent();
                intent = new Intent(this.BaseContext, typeof(ListadoRecogidas));
                List<string> Columnas = new List<string>();
                Columnas.Add("Codigo");
                Columnas.Add("FechaRegistro");
                intent.PutStringArrayListExtra("Columnas", Columnas);
                StartActivityForResult(intent, 1030);

            }
            catch (System.Exception ex)
            {
                Consola.MostrarError(ex.Message, ex.TargetSite.Name, "");

            }
        }

        private async void btnEntregas_Click(object sender, EventArgs e)
        {
            try
            {
                FichasRecogidaEntrega.tipoTrabajo = 2; // Entregas

                var intent = new Intent();
                intent = new Intent(this.BaseContext, typeof(ListadoEntregas));
                List<string> Columnas = new List<string>();
                Columnas.Add("Codigo");
                Columnas.Add("FechaRegistro");
                intent.PutStringArrayListExtra("Columnas", Columnas);
                StartActivityForResult(intent, 1030);

            }
            catch (System.Exception ex)
            {
                Consola.MostrarError(ex.Message, ex.TargetSite.Name, "");

            }
        }


        /// <summary>
        /// Opens ListadoTaller without setting any static type field.
        /// </summary>
        private async void btnMantTaller_Click(object sender, EventArgs e)
        {
            try
            {

                var intent = new Intent();
                intent = new Intent(this.BaseContext, typeof(ListadoTaller));
                List<string> Columnas = new List<string>();
                Columnas.Add("Codigo");
                Columnas.Add("FechaRegistro");
                intent.PutStringArrayListExtra("Columnas", Columnas);
                StartActivityForResult(intent, 1030);

            }
            catch (System.Exception ex)
            {
                Consola.MostrarError(ex.Message, ex.TargetSite.Name, "");

            }
        }

        /// <summary>
        /// Builds a new adapter over the given list on the calling thread, replacing the adapter
        /// field each time. It posts only the view assignment and refresh to the UI thread, so
        /// background code can call it.
        /// </summary>
        void FiltrarRevisionesEnListBox(List<RevisionPlanificadaTecnico> oListRevisionesVisibles)
        {
            adapter = new RevisionesListViewAdapter(this, this, oListRevisionesVisibles);
            this.RunOnUiThread(() => { 
                lstRevisiones.Adapter = adapter;
                adapter.NotifyDataSetChanged();});
        }

      
        /// <summary>
        /// Exit path. It first detaches ManejadorBuscarClienteUpdate from
        /// UIHelper.BuscarClienteUpdateEvent. If the dataset has no changes, or
        /// SincronizarAlSalirRevision is off, the activity finishes at once and nothing is sent.
        /// </summary>
        async void ManejadorBuscarClienteUpdateEvent(object sender, EventArgs e)
        {
            try
            {
                UIHelper.BuscarClienteUpdateEvent -= ManejadorBuscarClienteUpdate;

                if (GestorArchivos.ArchivoDat.Ds.HasChanges())
                {
                    // The progress bar is shown only when a connection exists, but the send below
                    // still runs offline whenever SincronizarAlSalirRevision is set.
                    if(!SyncroServiceCliente.Desconectado && DataProvider.SincronizarAlSalirRevision)
                    {
                        Global.FijarRotacion(this);
                        UIHelper.CrearProgressBar("Guardando...", "Por favor espere, se estan enviando los cambios al servidor...", 0, false);
                    }

                    if (DataProvider.SincronizarAlSalirRevision)
                    {
                        // Cerrar y enviar cambios
                        string mensaje_guardar = "";

                        // Waits for any synchronization already running, so the close-and-send
                        // does not overlap it.
                        await Global.EsperarTareaSincronizacion();

                        // ContinueWith runs whether the background send completed or faulted, so
                        // Finish is always posted to the UI thread. The text written into
                        // mensaje_guardar is not used afterwards.
                        await Task.Factory.StartNew(() =>
                        {      
                            GestorArchivos.ArchivoDat.CerrarYSincronizarPorListas(ref mensaje_guardar);
                        }).ContinueWith((task) => this.RunOnUiThread((() => { this.Finish(); })));
                    }
                    else
                    {
                        this.Finish();
                    }


                }
                else
                {
                    this.Finish();
                }
            }
            catch (System.Exception ex)
            {
                Consola.MostrarError(ex.Message, ex.TargetSite.Name + " en " + ex.Source, "");
            }
        }

        #region Implementacion de la interfaz para actualizar elementos...
      
        /// <summary>
        /// Manual sync from the refresh icon. It does nothing while sincronizando is true. It
        /// connects with Conectar(true) and proceeds only if DataProvider.Desconectado is then
        /// false.
        /// </summary>
        async void ImgActualizarIcono_Click(object sender, EventArgs e)
        {
            try
            { 
                if (!this.sincronizando)
                {
                    SyncroServiceCliente.Conectar(true);
                    if (!DataProvider.Desconectado)
                    {

                        var imgActualizarIcono = FindViewById<ImageView>(Resource.Id.imgActualizarIcono);
                        var estado_sincronizando = imgActualizarIcono.Tag;

                        // A non-null Tag on the icon selects full-download mode, which is passed
                        // as the last argument to IniciarActualizarLista and changes the progress
                        // text.
                        bool bForzarDescargaCompleta = estado_sincronizando != null;

                        Global.FijarRotacion(this);
                        if (!bForzarDescargaCompleta)
                        {
                            UIHelper.CrearProgressBar("Telrator", "Sincronizando...", 0, false);
                        }
                        else
                        {
                            UIHelper.CrearProgressBar("Telrator", "Sincronizando en modo total...", 0, false);
                        }
                        // The GPS sync timer is switched off for the whole run and switched back
                        // on in the finally block below.
                        SincroTimerGPS.Activado = false;

                        string mensaje_sincronizacion = "";
                        string mensaje_privolor = "";
                        double dPorcSincro = 0;

                        Dictionary<string, int> oDicEstadosRevision = new Dictionary<string, int>();


                        // Records each revision's state before the sync, so
                        // FinIniciarActualizarLista can compare old and new states. Remove before
                        // Add lets a repeated Codigo overwrite instead of throwing: for revisions
                        // "A" with state 1, then "A" with state 3, the dictionary ends with A→3.
                        foreach (Entidades.RevisionPlanificadaTecnico oRevision in this.oListRevisiones) // Dictionary<string, int>
                        {
                            oDicEstadosRevision.Remove(oRevision.Codigo);
                            oDicEstadosRevision.Add(oRevision.Codigo, oRevision.Estado);
                        }

                        // Zone data is reloaded before the sync starts; the swipe path skips this
                        // step.
                        await this.oZonaNE.GetAllAsync();

                        await Global.EsperarTareaSincronizacion();

                        // IniciarTarea runs before the background task that uses tokenTask, and
                        // both the task and its continuation are started with that token.
                        this.IniciarTarea();

                        await Task.Factory.StartNew(() =>
                        {
                            UIHelper.isOnline(true);
                            // The local message and percentage variables are passed by ref from
                            // the lambda; the compiler lifts them into a shared closure, so the
                            // continuation reads the values the worker wrote.
                            this.IniciarActualizarLista(true, false, ref mensaje_sincronizacion, ref mensaje_privolor, ref dPorcSincro, false, bForzarDescargaCompleta);

                        }, tokenTask).ContinueWith((task) =>
                        {
                            // Result handling touches views, so it is posted to the UI thread. The
                            // progress bar is closed in both the success and error branches.
                            this.RunOnUiThread((delegate
                            {
                                try
                                {

                                    this.FinIniciarActualizarLista(mensaje_sincronizacion, mensaje_privolor, oDicEstadosRevision, dPorcSincro, false);


                                    UIHelper.FinalizarProgressBar();
                                }
                                catch (System.Exception ex)
                                {
                                    UIHelper.FinalizarProgressBar();
                                    Consola.MostrarError(ex.Message, ex.TargetSite.Name + " en " + ex.Source, "");
                                }
                                finally
                                {
                                    // Runs even if FinIniciarActualizarLista throws. It releases
                                    // the global sync slot, clears sincronizando, re-enables the
                                    // GPS timer and unlocks rotation, so the next refresh is not
                                    // blocked.
                                    Global.FinalizarTareaSincronizacion();
                                    this.sincronizando = false;
                                    SincroTimerGPS.Activado = true;
                                    Global.QuitarFijacionRotacion(this);
                                }
                            }));
                        }, tokenTask);
                    }
                    else
                    {
                        // Reached when Conectar(true) still leaves DataProvider.Desconectado set.
                        Consola.MostrarMensaje("No se puede realizar la operacion porque no se puede tener acceso al servidor", "Telrator", 0, true, false, false, false);
                    }
                }
            }
            catch (System.Exception ex)
            {
                Consola.MostrarError(ex.Message, ex.TargetSite.Name + " en " + ex.Source, "");
            }
        }

        /// <summary>
        /// Pull-to-refresh version of the icon handler. It uses Conectar(false), passes true as the
        /// second IniciarActualizarLista argument and true as the last FinIniciarActualizarLista
        /// argument, and never forces a full download. It also skips the zone reload.
        /// </summary>
        async void SwipeRefreshLayout_OnRefresh()
        {
            try
            {
                if (!this.sincronizando)
                {
                    SyncroServiceCliente.Conectar(false);
                    if (!DataProvider.Desconectado)
                    {
                        Global.FijarRotacion(this);
                        UIHelper.CrearProgressBar("Telrator", "Sincronizando...", 0, false);
                        SincroTimerGPS.Activado = false;

                        string mensaje_sincronizacion = "";
                        string mensaje_privolor = "";
                        double dPorcSincro = 0;

                        Dictionary<string, int> oDicEstadosRevision = new Dictionary<string, int>();

                        foreach (Entidades.RevisionPlanificadaTecnico oRevision in this.oListRevisiones)
                        {
                            oDicEstadosRevision.Remove(oRevision.Codigo);
                            oDicEstadosRevision.Add(oRevision.Codigo, oRevision.Estado);
                        }

                        await Global.EsperarTareaSincronizacion();

                        this.IniciarTarea();

                        await Task.Factory.StartNew(() =>
                        {
                            // The lambda returns IniciarActualizarLista's result, but the
                            // continuation ignores the returned task value and reads only the ref
                            // locals.
                            return this.IniciarActualizarLista(true, true, ref mensaje_sincronizacion, ref mensaje_privolor, ref dPorcSincro, false, false);

                        }, tokenTask).ContinueWith((task) =>
                        {
                            this.RunOnUiThread((delegate
                            {
                                try
                                {
                                    this.FinIniciarActualizarLista(mensaje_sincronizacion, mensaje_privolor, oDicEstadosRevision, dPorcSincro, true);

                                    UIHelper.FinalizarProgressBar();
                                }
                                catch { }
                                finally
                                {
                                    this.sincronizando = false;
                                    SincroTimerGPS.Activado = true;
                                    Global.QuitarFijacionRotacion(this);
                                    // The same cleanup as the icon path, but the sync slot is
                                    // released last instead of first.
                                    Global.FinalizarTareaSincronizacion();
                                }
                            }));
                        }, tokenTask);
                    }
                    else
                    {
                        Consola.MostrarMensaje("No se puede realizar la operacion porque no se puede tener acceso al servidor", "Telrator", 0, true, false, false, false);
                    }
                }
            }
            catch (System.Exception ex)
            {
                Consola.MostrarError(ex.Message, ex.TargetSite.Name + " en " + ex.Source, "");
            }
        }
        #endregion

        /// <summary>
        /// Inflates a fresh DialogFiltrosRevisiones view on each call and attaches new handlers to
        /// its controls. Handlers therefore never pile up on an earlier view. The chosen values are
        /// stored in the activity fields filtroTipoFecha, filtroEstado and tipoFecha.
        /// </summary>
        private async void FiltrarRevisiones_Click(object sender, EventArgs e)
        {
            try
            {


                View dialogView = LayoutInflater.From(this).Inflate(Resource.Layout.DialogFiltrosRevisiones, null);

                var lblFechaDesde = dialogView.FindViewById<TextView>(Resource.Id.lblFechaDesde);
                var lblFechaHasta = dialogView.FindViewById<TextView>(Resource.Id.lblFechaHasta);

                var btnFechaDesde = dialogView.FindViewById<FlatButton>(Resource.Id.btnFechaDesde);
                var btnFechaHasta = dialogView.FindViewById<FlatButton>(Resource.Id.btnFechaHasta);

                #region Gestionar eventos radio button filtro tipo de fecha
                var rgTipoFiltroFecha = dialogView.FindViewById<RadioGroup>(Resource.Id.rgTipoFiltroFecha);
                rgTipoFiltroFecha.CheckedChange += delegate (object s, RadioGroup.CheckedChangeEventArgs p)
                {

                    try
                    {
                        int selectedId = p.CheckedId;
                        View radioButton = rgTipoFiltroFecha.FindViewById(selectedId);
                        // Stores the checked button's child index within the group, which counts
                        // every child view and not only radio buttons. The date buttons are
                        // enabled only for index 1; for example, checking the third child gives 2
                        // and disables both.
                        filtroTipoFecha = rgTipoFiltroFecha.IndexOfChild(radioButton);

                        btnFechaDesde.Enabled = filtroTipoFecha == 1;
                        btnFechaHasta.Enabled = filtroTipoFecha == 1;

                    }
                    catch (System.Exception ex)
                    {
                        Consola.MostrarError(ex.Message, ex.TargetSite.Name + " en " + ex.Source, "");
                    }

                };
                #endregion


                #region Gestionar eventos radio button filtro estado
                var rgEstado = dialogView.FindViewById<RadioGroup>(Resource.Id.rgEstado);
                rgEstado.CheckedChange += delegate (object s, RadioGroup.CheckedChangeEventArgs p)
                {

                    try
                    {
                        int selectedId = p.CheckedId;
                        View radioButton = rgEstado.FindViewById(selectedId);
                        // The state filter is likewise the checked child's position in rgEstado,
                        // not its view id.
                        filtroEstado = rgEstado.IndexOfChild(radioButton);



                    }
                    catch (System.Exception ex)
                    {
                        Consola.MostrarError(ex.Message, ex.TargetSite.Name + " en " + ex.Source, "");
                    }

                };
                #endregion

                btnFechaDesde.Click += (a, b) =>
                {
                    // tipoFecha records which bound is being chosen, 1 for desde and 2 for hasta,
                    // matching the second argument passed to SeleccionarFecha.
                    tipoFecha = 1;
                    UIHelper.SeleccionarFecha(lblFechaDesde, 1, "Seleccione fecha desde",false, dialogFiltros);
                };

                btnFechaHasta.Click += (a, b) =>
                {
                    tipoFecha = 2;
                    // dialogFiltros is passed to the date picker as in the desde case, and the
                    // chosen date goes to lblFechaHasta.
                    UIHelper.SeleccionarFecha(lblFechaHasta, 2, "Seleccione fecha hasta",false,dialogFiltros);
                };
            }
            catch (System.Exception ex)
            {
                Consola.MostrarError(ex.Message, ex.TargetSite.Name + " en " + ex.Source, "");
            }
        }
    }
}
