using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

using Entidades;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Views;
using Android.Widget;
using System.Net.Http;
using System.Data;
using FlatUI;
using Sincronizacion;

namespace aaaaaaaaaaaaaa
{
    [Activity(Label = "Listado de Recogidas"
              , ConfigurationChanges = Android.Content.PM.ConfigChanges.Orientation | Android.Content.PM.ConfigChanges.ScreenSize)]
    public partial class ListadoRecogidaEntrega <T> : Activity
    {
        private int tipoFecha;
        private System.Threading.CancellationToken tokenTask;

         ImageView imgActualizarIcono;

        TextView lblFechaDesde;
        TextView lblFechaHasta;
        RadioGroup rgTipoFiltroFecha;
        RadioGroup rgEstado;
        FlatButton btnFechaDesde;
        FlatButton btnFechaHasta;

        private async void imgActualizarIcono_Click(object sender, EventArgs e)
        {
            try
            {
                // A tap while a sync is already running does nothing and shows no message.
                if (!sincronizando)
                {
                    string mensaje_sincronizacion = "";
                    string mensaje_privolor = "";

                    // Refreshes DataProvider.Desconectado before it is checked below. The call
                    // gives a timeout of 6000.
                    Sincronizacion.SyncroServiceCliente.Conectar(true, 6000);

                    if (!DataProvider.Desconectado)
                    {
                        // GPS sync timer is turned off before the manual sync starts.
                        SincroTimerGPS.Activado = false;

                        // Any non-null Tag on the icon asks for a full download; only the progress
                        // text differs here.
                        bool bForzarDescargaCompleta = imgActualizarIcono.Tag != null;

                        // Locks the screen rotation before the progress bar is shown.
                        Global.FijarRotacion(this);
                        if (!bForzarDescargaCompleta)
                            UIHelper.CrearProgressBar("Telrator", "Sincronizando...", 0, false, false, "Ocultar");
                        else
                            UIHelper.CrearProgressBar("Telrator", "Sincronizando en modo total...", 0, false, false, "Ocultar");

                        // Waits for any pending sync task before the new one is launched.
                        await Global.EsperarTareaSincronizacion();

                        this.IniciarTarea();
                        TareaSincronizacion tarea = new TareaSincronizacion();
                        // finalmente se lanza el proceso de sincronizacion
                        await (Task.Factory.StartNew(() => tarea.Activar(), tokenTask) // CT can cancel Starting Task
                       .ContinueWith(t =>
                       {

                       }, tokenTask) // CT can cancel Child Task

                       );


                        tarea = null;

                    }
                    else
                    {
                        Consola.MostrarMensaje("No se puede realizar la operacion porque el dispositivo no se encuentra conectado a internet");
                    }
                }

            }
            catch (Exception error)
            {
                // TargetSite or Source may be null, which would make this handler throw inside the
                // catch.
                Consola.MostrarError(error.Message, error.TargetSite.Name + " en " + error.Source.ToString());
            }
        }

        /// <summary>
        /// Loads the planned-date range of the current job type into dFechaDesdeActual and
        /// dFechaHastaActual. Returns false if anything inside the background work throws; the
        /// exception is swallowed, so the caller only sees the flag.
        /// </summary>
        private async Task<bool> CargarCambios(Intent data)
        {
            DataTable dtRecogidaEntrega = null;
            bool bCambiosCargados = true;

            await Task.Factory.StartNew(() =>
            {
                try
                {
                    if (FichasRecogidaEntrega.tipoTrabajo == 1) {
                      dtRecogidaEntrega = this.oRecogidaNE.GetDataTable();
                    }
                    else
                    {
                        dtRecogidaEntrega = this.oEntregaNE.GetDataTable();
                    }
                    
                    bool bNuevo = data.GetBooleanExtra("nuevo", false);

                    this.oRecogidaNE.GetAllDataRow(estado: true);

                        //Recogemos la fecha minima de todas las recogidas o entregas
                        if (FichasRecogidaEntrega.tipoTrabajo == 1)
                        {
                            // The bounds are seeded from dtRecogidaEntrega but scanned over this
                            // list, so rows that appear only in the list can still widen the
                            // range.
                            List<DataRow> recogidas = this.oRecogidaNE.GetAllDataRow(estado: false);

                            // The seed is the first non-null FechaPrevista in table order, not the
                            // smallest one. If no row has a date, FirstOrDefault gives
                            // DateTime.MinValue, and both bounds stay at that value.
                            DateTime dFechaDesdeMinRecogidas = (from c in dtRecogidaEntrega.AsEnumerable()
                                                                where c["FechaPrevista"] != DBNull.Value
                                                                select c.Field<DateTime>("FechaPrevista")).FirstOrDefault();
                            DateTime dFechaHastaMaxRecogidas = dFechaDesdeMinRecogidas;

                            // Example: seed 10/05, rows with (FechaPrevista, FechaPrevistaFin) of
                            // (12/05, 13/05) and (08/05, 09/05) give a range from 09/05 to 12/05.
                            foreach (DataRow r in recogidas.Where(x => x["FechaPrevista"] != DBNull.Value))
                            {
                                // Si hay una fecha superior a la que tenemos ya guardada en la fecha maxima
                                if (r.Field<DateTime>("FechaPrevista") > dFechaHastaMaxRecogidas)
                                {
                                    dFechaHastaMaxRecogidas = r.Field<DateTime>("FechaPrevista");
                                }
                                // The lower bound is taken from FechaPrevistaFin while the upper
                                // bound uses FechaPrevista; a row with no FechaPrevistaFin leaves
                                // the lower bound as it is.
                                if (r["FechaPrevistaFin"] != DBNull.Value && r.Field<DateTime>("FechaPrevistaFin") < dFechaDesdeMinRecogidas)
                                {
                                    dFechaDesdeMinRecogidas = r.Field<DateTime>("FechaPrevistaFin");
                                }
                            }

                            dFechaDesdeActual = dFechaDesdeMinRecogidas;
                            dFechaHastaActual = dFechaHastaMaxRecogidas;

                        }
                        else
                        {
                            List<DataRow> entregas = this.oEntregaNE.GetAllDataRow(estado: false);


                            // Same seeding and scan as for pickups, over the delivery data.
                            DateTime dFechaDesdeMinEntregas = (from c in dtRecogidaEntrega.AsEnumerable()
                                                               where c["FechaPrevista"] != DBNull.Value
                                                               select c.Field<DateTime>("FechaPrevista")).FirstOrDefault();
                            DateTime dFechaHastaMaxEntregas = dFechaDesdeMinEntregas;

                            foreach (DataRow r in entregas.Where(x => x["FechaPrevista"] != DBNull.Value))
                            {
                                // Si hay una fecha superior a la que tenemos ya guardada en la fecha maxima
                                if (r.Field<DateTime>("FechaPrevista") > dFechaHastaMaxEntregas)
                                {
                                    dFechaHastaMaxEntregas = r.Field<DateTime>("FechaPrevista");
                                }
                                // As in the pickup branch, a row with no FechaPrevistaFin leaves
                                // the lower bound as it is.
                                if (r["FechaPrevistaFin"] != DBNull.Value && r.Field<DateTime>("FechaPrevistaFin") < dFechaDesdeMinEntregas)
                                {
                                    dFechaDesdeMinEntregas = r.Field<DateTime>("FechaPrevistaFin");
                                }
                            }

                            dFechaDesdeActual = dFechaDesdeMinEntregas;
                            dFechaHastaActual = dFechaHastaMaxEntregas;

                        }

                    }
                    catch (Exception e)
                    {
                        bCambiosCargados = false;
                    }

                 });

                return bCambiosCargados;
            }

        /// <summary>
        /// The card of a pickup or delivery (request 1000) has closed. For a job it opened new
        /// ("nuevo") the date range is taken again from the jobs (CargarCambios); then the list is
        /// read and filtered again over the range (FinIniciarActualizarLista), so the new job shows.
        /// </summary>
        protected override async void OnActivityResult(int requestCode, Result resultCode, Intent data)
        {
            try
            {
                base.OnActivityResult(requestCode, resultCode, data);
                if (resultCode == Result.Ok && requestCode == 1000 && data != null)
                {
                    if (data.GetBooleanExtra("nuevo", false) && await CargarCambios(data))
                    {
                        titulofiltro = "[ " + dFechaDesdeActual.ToShortDateString2() + " - " + dFechaHastaActual.ToShortDateString2() + " ]";
                        configureActionBar();
                    }
                    FinIniciarActualizarLista("OK");
                }
            }
            catch (Exception ex)
            {
                Datos.Consola.WriteLine("Error al actualizar el listado:" + ex.Message);
            }
        }



        #region Eventos Click de los botones.

        // Evento click en el tipo de filtro de fecha que vamos a utilizar
        void rgTipoFiltroFecha_CheckedChange(object s, RadioGroup.CheckedChangeEventArgs p)
        {
            try
            {
                int idSeleccionado = p.CheckedId;
                View radioButton = rgTipoFiltroFecha.FindViewById(idSeleccionado);

                // Stores the index of the checked child, not its view id, so the order of the
                // radio buttons in the layout decides the filter value. Only index 1 enables the
                // date buttons.
                filtroTipoFecha = rgTipoFiltroFecha.IndexOfChild(radioButton);

                btnFechaDesde.Enabled = filtroTipoFecha == 1;
                btnFechaHasta.Enabled = filtroTipoFecha == 1;
            }
            catch (Exception error)
            {
                Consola.MostrarError(error.Message, error.TargetSite.Name + " en " + error.Source.ToString());
            }

        }

        // Metodo que controla el evento del click de la fecha inicio
        void btnFechaDesde_Click(object a, EventArgs b)
        {

            // tipoFecha is set before the picker opens so the chosen date can be routed to the
            // "from" bound.
            tipoFecha = (int)Global.enum_TipoFecha.Desde;
            UIHelper.SeleccionarFecha(this.lblFechaDesde, (int)Global.enum_TipoFecha.Desde, "Seleccione fecha desde", false, dialogFiltros);
        }

        // Metodo que controla el evento del click de la fecha fin
        void btnFechaHasta_Click(object a, EventArgs b)
        {

            // As above, for the "to" bound.
            tipoFecha = (int)Global.enum_TipoFecha.Hasta;
            UIHelper.SeleccionarFecha(this.lblFechaHasta, (int)Global.enum_TipoFecha.Hasta, "Seleccione fecha hasta", false, dialogFiltros);
        }

        // Evento click en el check de los estados de los trabajos
        private void rgEstado_CheckedChange(object s, RadioGroup.CheckedChangeEventArgs p)
        {

            try
            {
                int idSeleccionado = p.CheckedId;
                View radioButton = rgEstado.FindViewById(idSeleccionado);
                // IndexOfChild returns -1 when the id is not a direct child, for example when the
                // check is cleared with id -1.
                filtroEstado = rgEstado.IndexOfChild(radioButton);
            }
            catch (Exception error)
            {
                Consola.MostrarError(error.Message, error.TargetSite.Name + " en " + error.Source.ToString());
            }

        }

        #endregion



        /// <summary>Starts a new background task of this screen: tokenTask is its cancellation.</summary>
        private void IniciarTarea()
        {
            tokenTask = new System.Threading.CancellationTokenSource().Token;
        }
    }
}
