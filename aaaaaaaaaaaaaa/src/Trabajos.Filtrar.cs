/*
 * Filters the technician's jobs by centre, date range and state for the list on this screen, and
 * runs the sync with the inspection service and the server. Filtrar takes its jobs from the cached
 * oListTrabajos during a sync with a set range, and otherwise from ObtenerTrabajos. It may widen
 * the range to span every job or planned day and retitle the action bar, then filters, pushes the
 * result to the adapter and stores it back in oListTrabajos. The text overload of SincronizarTodo
 * shows a progress dialog, updates the inspection service, optionally syncs the server and ends
 * with FinSincronizar. HayRevisionesConPrivolor reads whatever list Filtrar stored last.
 */
using System;
using System.Linq;
using Entidades;
using System.Collections.Generic;
using System.Data;
using System.Drawing.Text;
using Android.App;
using Android.OS;
using Android.Util;
using Android.Views;
using Android.Runtime;
using Android.Content;
using Android.Content.PM;
using Android.Provider;
using Android.Views.InputMethods;
using Android.Net;
using Android.Locations;
using Android.Telephony;
using AlertDialog = Android.App.AlertDialog;
using AndroidX.Core.Content;
using System.Threading.Tasks;
using Java.Util;

namespace aaaaaaaaaaaaaa
{
    public partial class Trabajos : Android.App.Activity, ILocationListener
    {
        // Fields of Trabajos.
        private ProgressDialog oCustomProgressDialog;
        private bool pSincroAutomatica;
        /// <summary>
        /// Set nowhere in this code; the task overload of SincronizarTodo passes it on to the text
        /// overload.
        /// </summary>
        private Dictionary<string, int> oEstadosRevisionAnterior;

        /// <summary>
        /// Returns null without touching any state when there is no adapter. On any exception it
        /// returns the last stored oListTrabajos unchanged. With the default estado of -1 in
        /// non-planning mode, no case matches, so the whole list is returned with no centre or date
        /// filter applied.
        /// </summary>
        private async Task<List<Entidades.Trabajo>> Filtrar(int[] idCentro, DateTime dFechaDesde, DateTime dFechaHasta, bool sincronizando = false, bool actualizar_fechas = false, int estado = -1, bool actualizar_lista = true, bool rotando = false)
        {
            try
            {
                if (adapter != null)
                {
                    dFechaDesdeActual = dFechaDesde;
                    dFechaHastaActual = dFechaHasta;

                    List<Entidades.Trabajo> oListTareas;

                    // Each bound is compared through the text of ToShortDateString2, so only its
                    // date part decides whether it equals DateTime.MinValue. A sync with both
                    // bounds set reuses the cached list and skips the reload.
                    if (sincronizando && dFechaDesde.ToShortDateString2() != DateTime.MinValue.ToShortDateString2() && dFechaHasta.ToShortDateString2() != DateTime.MinValue.ToShortDateString2())
                        oListTareas = oListTrabajos;
                    else
                    {
                        oListTareas = await ObtenerTrabajos();

                        // The range is rebuilt when the caller asks for it or when both bounds are
                        // at the minimum date, and only if jobs were loaded.
                        if ((actualizar_fechas || (dFechaDesde.ToShortDateString2() == DateTime.MinValue.ToShortDateString2() && dFechaHasta.ToShortDateString2() == DateTime.MinValue.ToShortDateString2())) && oListTareas.Count > 0)
                        {
                            if (oConfig.RequierePlanificacionTrabajoTecnico == 0)
                            {
                                oListFechas = oListTareas.AsEnumerable().Select(f => f.Fecha.Date).ToList();
                            }
                            else
                            {
                                //buscar revisiones
                                DataTable oTablaPRevisionesTecnico = oPlanificarTrabajoTecnicoNE.GetDataTable();
                                if (oTablaPRevisionesTecnico != null)
                                {
                                    if (oTablaPRevisionesTecnico.AsEnumerable().Where(f => f.Field<int>("IdObjTecnico").Equals(DataProvider.IdObjTecnico)).Any())
                                    {
                                        DateTime primerdia = oTablaPRevisionesTecnico.AsEnumerable().Where(f => f.Field<int>("IdObjTecnico").Equals(DataProvider.IdObjTecnico)).Select(f => f.Field<DateTime>("fechahorainicio").Date).Min();
                                        DateTime diafinal = oTablaPRevisionesTecnico.AsEnumerable().Where(f => f.Field<int>("IdObjTecnico").Equals(DataProvider.IdObjTecnico)).Select(f => f.Field<DateTime>("fechahorafin").Date).Max();

                                        // Adds every day from the earliest planned start to the
                                        // latest planned end, both ends included. For example, a
                                        // start on day 1 and an end on day 3 add three days.
                                        for (var dia = primerdia.Date; dia.Date <= diafinal.Date; dia = dia.AddDays(1))
                                        {
                                            oListFechas.Add(dia.Date);
                                        }
                                    }
                                }
                            }

                            // Leaves the days sorted and unique, so the Min and Max below see each
                            // day once.
                            oListFechas = oListFechas.OrderBy(x => x.Date).Distinct().ToList();

                            // If no date other than DateTime.MinValue remains, Min throws, and the
                            // catch returns the previous oListTrabajos.
                            var oFechaMinInicio = oListFechas.AsEnumerable().Where(x => x != DateTime.MinValue).OrderBy(f => f).Select(f => f.Date).Min();
                            var oFechaMaxFin = oListFechas.AsEnumerable().Where(x => x != DateTime.MinValue).OrderBy(f => f).Select(f => f.Date).Max();
                            // The value came from .Date, so its time is midnight and this branch
                            // runs. It turns a last day D into D 23:59:59, so jobs at any hour of
                            // D fall inside the range.
                            if (oFechaMaxFin.Hour == 0 && oFechaMaxFin.Minute == 0 && oFechaMaxFin.Second == 0)
                            {
                                oFechaMaxFin = oFechaMaxFin.AddHours(23);
                                oFechaMaxFin = oFechaMaxFin.AddMinutes(59);
                                oFechaMaxFin = oFechaMaxFin.AddSeconds(59);
                            }
                            dFechaDesdeActual = oFechaMinInicio;
                            dFechaHastaActual = oFechaMaxFin;
                            // The quoted slashes are literal, so the current culture's date
                            // separator is not substituted.
                            fechamin = oFechaMinInicio.ToString("dd'/'MM'/'yyyy");
                            fechamax = oFechaMaxFin.ToString("dd'/'MM'/'yyyy");
                            // Instancio dos Propiedades Aux a partir de fechamin y fechamax 

                            dFechaDesdeAux = fechamin;
                            dFechaHastaAux = fechamax;

                            titulofiltro = "[ " + fechamin + " - " + fechamax + " ]";
                            // Runs after titulofiltro is set, so the action bar shows the new
                            // range.
                            configureActionBar();

                            // The filters below then use the widened range. For example, a call
                            // with both bounds at the minimum date ends up filtering from the
                            // first to the last job day.
                            dFechaDesde = dFechaDesdeActual;
                            dFechaHasta = dFechaHastaActual;
                        }
                    }

                    List<Entidades.Trabajo> oTrabajosFiltrados = new List<Entidades.Trabajo>();
                    IEnumerable<Entidades.Trabajo> dr = null;
                    // si es array vacio, me vale null
                    if (idCentro is not null && idCentro.Length == 0)
                    {
                        idCentro = null;
                    }
                    if (idCentro is not null)
                    {
                        if (oConfig.RequierePlanificacionTrabajoTecnico == 0)
                        {
                            switch (estado)
                            {
                                case 0://Pendientes de realizar o continuar
                                    dr = oListTareas.Where(r => idCentro.Contains(r.IdObjCentro) && (r.Fecha.Date >= dFechaDesde.Date && r.Fecha.Date <= dFechaHasta.Date));
                                    break;
                                case 1://Realizados
                                    dr = oListTareas.Where(r => idCentro.Contains(r.IdObjCentro) && (r.Fecha.Date >= dFechaDesde.Date && r.Fecha.Date <= dFechaHasta.Date && r.EstadoAvance == 0 && r.Cerrado == 0 && r.PreCerrado == 0));
                                    break;
                                case 2://Pendientes de Validar
                                    dr = oListTareas.Where(r => idCentro.Contains(r.IdObjCentro) && (r.Fecha.Date >= dFechaDesde.Date && r.Fecha.Date <= dFechaHasta.Date && r.Cerrado == 0 && r.PreCerrado == 0));
                                    break;
                                case 3://En Curso
                                    dr = oListTareas.Where(r => idCentro.Contains(r.IdObjCentro) && (r.Fecha.Date >= dFechaDesde.Date && r.Fecha.Date <= dFechaHasta.Date && r.EstadoAvance == 1 && r.PreCerrado == 0));
                                    break;
                                case 4:
                                    dr = oListTareas.Where(r => idCentro.Contains(r.IdObjCentro) && (r.Fecha.Date >= dFechaDesde.Date && r.Fecha.Date <= dFechaHasta.Date && r.PreCerrado == 1));
                                    break;
                                case 5:
                                    dr = oListTareas.Where(r => idCentro.Contains(r.IdObjCentro) && (r.Fecha.Date >= dFechaDesde.Date && r.Fecha.Date <= dFechaHasta.Date && r.Cerrado == 1));
                                    break;
                            }
                        }
                        else
                        {
                            //Filtrar Trabajos por planificacion y Estado
                            oListTareas = oPlanificarTrabajoTecnicoNE.FiltrarTrabajosPlan(oListTareas, idCentro, estado, dFechaDesde, dFechaHasta);
                        }
                    }
                    else
                    {
                        if (oConfig.RequierePlanificacionTrabajoTecnico == 0)
                        {
                            switch (estado)
                            {
                                case 0://Pendientes de realizar o continuar
                                    dr = oListTareas.Where(r => (r.Fecha.Date >= dFechaDesde.Date && r.Fecha.Date <= dFechaHasta.Date));
                                    break;
                                case 1://Realizados
                                    dr = oListTareas.Where(r => (r.Fecha.Date >= dFechaDesde.Date && r.Fecha.Date <= dFechaHasta.Date));
                                    break;
                                case 2://Pendientes de Validar
                                    dr = oListTareas.Where(r => (r.Fecha.Date >= dFechaDesde.Date && r.Fecha.Date <= dFechaHasta.Date && r.Cerrado == 0 && r.PreCerrado == 0));
                                    break;
                                case 3://En Curso
                                    dr = oListTareas.Where(r => (r.Fecha.Date >= dFechaDesde.Date && r.Fecha.Date <= dFechaHasta.Date && r.EstadoAvance == 1 && r.PreCerrado == 0));
                                    break;
                                case 4:
                                    dr = oListTareas.Where(r => (r.Fecha.Date >= dFechaDesde.Date && r.Fecha.Date <= dFechaHasta.Date && r.PreCerrado == 1));
                                    break;
                                case 5:
                                    dr = oListTareas.Where(r => (r.Fecha.Date >= dFechaDesde.Date && r.Fecha.Date <= dFechaHasta.Date && r.Cerrado == 1));
                                    break;
                            }

                        }
                        else
                        {
                            oListTareas = oPlanificarTrabajoTecnicoNE.FiltrarTrabajosPlan(oListTareas, idCentro, estado, dFechaDesde, dFechaHasta);
                        }
                    }
                    // dr is null in planning mode or for a state outside 0 to 5; in both cases the
                    // whole oListTareas is kept.
                    if (dr != null)
                    {
                        foreach (Entidades.Trabajo oRevision in dr)
                            oTrabajosFiltrados.Add(oRevision);
                    }
                    else
                        oTrabajosFiltrados = oListTareas;

                    if (actualizar_lista)
                    {
                        // On an empty result while rotating, the adapter and message are skipped
                        // and the list shown stays as it was. Otherwise the list is cleared and
                        // the user is told that nothing matched.
                        if (oTrabajosFiltrados.Count == 0)
                        {
                            if (!rotando)
                            {
                                adapter.ActualizarLista(oTrabajosFiltrados);
                                Consola.MostrarMensaje("No se encontraron trabajos para los criterios especificados", "Telrator");
                            }
                        }
                        else
                            adapter.ActualizarLista(oTrabajosFiltrados);
                    }
                    // Later calls with sincronizando set reuse this list, and
                    // HayRevisionesConPrivolor reads it.
                    oListTrabajos = oTrabajosFiltrados;

                    return oTrabajosFiltrados;
                }
                else
                    return null;
            }
            catch (Exception)
            {
                return oListTrabajos;
            }
        }

        public async void SincronizarTodo(string mensaje_sincronizacion, double pPorcSincro, Dictionary<string, int> oEstadosRevisionAnterior, string mensaje_privolor, bool todo, bool pSincroAutomatica)
        {
            // The dialog is indeterminate and stays open unless pPorcSincro reaches 0.9 below.
            oCustomProgressDialog = ProgressDialog.Show(this, mensaje_sincronizacion, mensaje_privolor, true);

            // Automatic runs contact the inspection service only when HayRevisionesConPrivolor
            // reports pending work. Manual runs always do.
            if (pSincroAutomatica)
            {
                if (HayRevisionesConPrivolor())
                    await OActSinNetGen.ActualizarTodoPrivolor(pSincroAutomatica, oConfig, this, oEstadosRevisionAnterior: oEstadosRevisionAnterior);
            }
            else
                await OActSinNetGen.ActualizarTodoPrivolor(pSincroAutomatica, oConfig, this, oEstadosRevisionAnterior: oEstadosRevisionAnterior);
            // The server sync is awaited, so it finishes before the adapter is told the sync
            // ended.
            if (todo)
            {
                await FirebaseSync(mensaje_sincronizacion, "Iniciando sincronización con el servidor ...");
            }
            if (pPorcSincro >= 0.9d)
            {
                oCustomProgressDialog.Cancel();
                // The adapter must be an AdaptadorRevisionesSincro at this point, or the cast
                // throws.
                AdaptadorTrabajos.AdaptadorRevisionesSincro oAdaptadorAlmacen = (AdaptadorTrabajos.AdaptadorRevisionesSincro)adapter;
                oAdaptadorAlmacen.FinSincronizar(actconrev);
            }
        }

        /// <summary>
        /// Passed to FinSincronizar when a sync reaches its end.
        /// </summary>
        private bool actconrev;

        /// <summary>A push asked for the jobs: the given load (GetTrabajos) runs until it ends or
        /// the push's token cancels it; then, unless a sync is running, the other overload syncs
        /// everything (its progress dialog, the inspection service, the server, FinSincronizar), and
        /// the server sync's end reloads the jobs (FinLlamadaSincronizacion). The server is synced
        /// whatever todo says, since the jobs a push announces come only from the server.</summary>
        public async void SincronizarTodo(Task pCarga, System.Threading.CancellationTokenSource pSource, System.Threading.CancellationToken pToken, bool todo, bool pSincroAutomatica)
        {
            try
            {
                // A cancelled token throws OperationCanceledException; it is caught below and no
                // sync starts.
                await pCarga.WaitAsync(pToken);
                // Prevents a second sync from starting while one is already running. Passing 1
                // makes the other overload close its dialog and call FinSincronizar.
                if (!Querys.bSincronizando)
                    SincronizarTodo("", 1d, oEstadosRevisionAnterior, "", true, pSincroAutomatica);
            }
            catch (OperationCanceledException)
            {
            }
        }

        /// <summary>Whether the inspection service has revisions of this technician to receive:
        /// its sync is on (SyncroprivoLor) and the list holds planned revisions.</summary>
        private bool HayRevisionesConPrivolor()
        {
            // Short-circuits to false when the configuration or the list is null, so neither is
            // dereferenced.
            return oConfig != null && oConfig.SyncroprivoLor == 1 && oListTrabajos != null && oListTrabajos.Any(t => t.Item is RevisionPlanificadaTecnico);
        }

        /// <summary>The server sync, announced by a notification with this text.</summary>
        private async Task FirebaseSync(string pMensaje, string pTexto)
        {
            // The notification is shown before the sync starts, so it covers the sync's whole run.
            Global.showNotification(pTexto, Resources.GetString(Resource.String.app_name), true);
            // Task.Run keeps the sync off the calling thread, and awaiting it holds the caller
            // until the sync ends.
            await Task.Run(Global.LlamadaSincronizacion);
        }
    }
}
