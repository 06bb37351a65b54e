/*
 * Reacts to the end of a synchronisation run by reading the result text in mensaje_sincronizacion
 * and, when it reports success, reloading the technician's job list, working out the date range
 * shown in the action bar, refiltering the list and reconciling the Cerrado and PreCerrado flags
 * between the downloaded jobs and the per-zone revision datasets. Afterwards it shows the outcome
 * messages, shows an update link when the result carries one, and sets which menu buttons are
 * visible from the fresh configuration and permissions. The adapter, the current date range and
 * the automatic-sync flag are static and shared by every Trabajos instance. GetTrabajos calls
 * ObtenerTrabajos, CargarListasFiltros and FiltrarListaTrabajos in that order, and
 * RefrescarListado reuses ObtenerTrabajos for a plain reload.
 */
using Android.App;
using Android.Content;
using Android.Locations;
using Android.Net;
using Android.Widget;
using BaseNegocio;
using Datos;
using Entidades;
using Negocio;
using Plugin.FirebaseCrashlytics;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Threading.Tasks;
using Environment = System.Environment;

namespace aaaaaaaaaaaaaa
{
    public partial class Trabajos : Activity, ILocationListener
    {
        // Fields of Trabajos.
        private static DraggablePlanningListAdapter adapter;
        /// <summary>
        /// Static, so the area lookups and their cache are shared by every Trabajos instance;
        /// GetTrabajos clears that cache after a sync, and CargarListasFiltros reads areas through
        /// it.
        /// </summary>
        private static AreaNE oAreaNE = new AreaNE();
        /// <summary>
        /// Set to false by GetTrabajos right before it raises FinSincronizarTodo at the end of an
        /// automatic full sync.
        /// </summary>
        private static bool sincronizacion_automatica;
        /// <summary>
        /// Text from the revision part of a sync. When empty, GetTrabajos only processes revisions
        /// whose state changed and writes each job's Cerrado and PreCerrado into the revision rows.
        /// When non-empty, it processes every revision, copies the rows' flags back into the
        /// planned revision instead, and takes the message path that reports this text to the user.
        /// </summary>
        private string mensaje_revisiones = "";
        /// <summary>
        /// Used to check that a revision file exists for a centre, date, periodicity, zone and
        /// code, and to read the revision table of the dataset that is current at the time.
        /// </summary>
        private RevisionNE oRevisionNE = new RevisionNE();


        /// <summary>
        /// Everything runs inside one try, so an exception anywhere, from the list reload to the
        /// menu buttons, is caught and skips the rest of the method while the finally step still
        /// runs. The outcome text mensaje_sincronizacion decides the path; only the branch for
        /// non-success results sets it back to empty.
        /// </summary>
        public async Task GetTrabajos()
        {
            try
            {
                // Success is an exact "OK" or any text containing "OK2", and the latter can carry
                // an update URL after "##". Any other value, such as a KO result or an error text,
                // goes to the else branch at the end.
                if (mensaje_sincronizacion == "OK" || mensaje_sincronizacion.Contains("OK2"))
                {
                    Global.IsOnline(this, this.oMenuConfig);

                    // Without an adapter there is no list to refresh, so the reload, the date
                    // range and the state reconciliation are all skipped, and only the messages
                    // and menu buttons below are handled.
                    if (Trabajos.adapter is not null)
                    {
                        // The SAP and general configs are read again after the sync, so the
                        // adapter does not keep the config objects it held before.
                        SAP_ConfigNE oSAP_ConfigNE = new SAP_ConfigNE();
                        Trabajos.adapter.SapConfig = oSAP_ConfigNE.Get();

                        if (this.oConfigNE is not null)
                            Trabajos.adapter.ConfigGeneral = this.oConfigNE.Get();
                        GestorArchivos.EliminarArchivoEquiposDescargados();
                        Negocio.Global.StopClock("Fin EliminarArchivoEquiposDescargados", true);

                        // The lookup caches of centres, zones, clients, areas and periodicities
                        // are dropped before the reload, so the jobs and filter lists built next
                        // read the synced rows rather than entries cached before the sync.
                        this.oCentroNE.ClearCache();
                        this.oZonaNE.ClearCache();
                        this.oClienteNE.ClearCache();
                        Trabajos.oAreaNE.ClearCache();
                        new PeriodicidadNE().ClearCache();

                        if (Trabajos.adapter != null && Trabajos.adapter.EstadosRevisiones != null)
                        {
                            Trabajos.adapter.EstadosRevisiones.Clear();
                        }

                    // The revisions' states as the list showed them before the sync, to tell
                    // below which ones the sync changed.
                    this.oEstadosRevisionAnterior = new Dictionary<string, int>();
                    // A null list, before any load, counts as empty, so on the first sync every
                    // revision is treated as unchanged. Only RevisionPlanificadaTecnico items are
                    // recorded, keyed by Codigo, and a duplicate code keeps the state of the last
                    // item with that code.
                    foreach (Trabajo oAnterior in this.oListTrabajos ?? new List<Trabajo>())
                        if (oAnterior.Item is RevisionPlanificadaTecnico)
                            this.oEstadosRevisionAnterior[oAnterior.Codigo] = oAnterior.Estado;

                    // Replaces the job list with the one read from the local data after the sync;
                    // the read runs on a worker thread, and the method resumes here once it has
                    // finished.
                    this.oListTrabajos = await this.ObtenerTrabajos(download: true);
                    Negocio.Global.StopClock("Fin ObtenerTrabajos", true);

                    if (this.oListTrabajos.Count > 0)
                    {
                        //Obtenemos las fechas de los trabajos para poder agruparlos por fecha, si son mas de 1 dia permitirle seleccionar en el calendario 
                        //el dia que sea para filtrar
                        this.oListFechas = this.oListTrabajos.AsEnumerable().Select(f => f.Fecha.Date).ToList();
                        // oListFechas holds one entry per calendar day that has jobs, sorted
                        // ascending; for example, jobs on the 5th, the 3rd and the 5th give the
                        // 3rd and the 5th.
                        this.oListFechas = this.oListFechas.OrderBy(x => x.Date).Distinct().ToList();
                        Negocio.Global.StopClock("Fin obtener fechas para Grupos de los trabajos disponibles", true);

                        // Keeps the unfiltered list. Both fields point to the same List object, so
                        // a change to its contents shows through either one.
                        this.oListTrabajosInicial = this.oListTrabajos;

                        // The filter combos are rebuilt from the new jobs, so they only offer
                        // centres, clients and areas that still have work.
                        this.CargarListasFiltros(this.oListTrabajos);
                        Negocio.Global.StopClock("Fin CargarListasFiltros", true);

                        if (this.oListTrabajos.Count > 0)
                        {
                            DateTime dFechaDesde;
                            DateTime dFechaHasta;
                            // When the revision filter already restricts by planned date, the
                            // range and the fechamin and fechamax texts are left as they were, and
                            // the bar keeps the previous range.
                            if (!this.strFiltroRevisiones.Contains("FechaPlanificada"))
                            {
                                // Starts from the span of the job days. Since oListFechas holds
                                // dates only, both ends are at midnight here; for example, the 3rd
                                // 00:00 to the 5th 00:00.
                                dFechaDesde = this.oListFechas.AsEnumerable().Select(f => { return f.Date; }).Min();
                                dFechaHasta = this.oListFechas.AsEnumerable().Select(f => { return f.Date; }).Max();
                                // A value of 0 means no technician planning is required, and the
                                // job days give the range; any other value takes the range from
                                // the planning table.
                                if (this.oConfig.RequierePlanificacionTrabajoTecnico == 0)
                                {
                                    this.fechamin = dFechaDesde.ToShortDateString2();
                                    this.fechamax = dFechaHasta.ToShortDateString2();
                                    // An end at exactly midnight is pushed to 23:59:59 of that
                                    // day, so jobs later on the last day still fall inside. From
                                    // job days this always applies: the 3rd–5th becomes the 3rd
                                    // 00:00:00 to the 5th 23:59:59. fechamin and fechamax were
                                    // taken before this step and show only the dates.
                                    if (dFechaHasta.Hour == 0 && dFechaHasta.Minute == 0 && dFechaHasta.Second == 0)
                                    {
                                        dFechaHasta = dFechaHasta.AddHours(23).AddMinutes(59).AddSeconds(59);
                                    }

                                    // These statics carry the range to FiltrarListaTrabajos below
                                    // and to later refilters, including the one made after the
                                    // revision messages.
                                    Trabajos.dFechaDesdeActual = dFechaDesde;
                                    Trabajos.dFechaHastaActual = dFechaHasta;
                                    Trabajos.dFechaDesdeAux = fechamin;
                                    Trabajos.dFechaHastaAux = fechamax;
                                }
                                else
                                {
                                    try
                                    {
                                        // If reading or scanning the planning table throws, the
                                        // error is logged and reported to Crashlytics, and
                                        // fechamin, fechamax and the static range stay as they
                                        // were.
                                        DataTable dt = oPlanificarTrabajoTecnicoNE.GetDataTable();
                                        // A null table also leaves fechamin, fechamax and the
                                        // static range untouched.
                                        if (dt is not null)
                                        {
                                            try
                                            {
                                                // Only rows of the current technician
                                                // (DataProvider.IdObjTecnico) count, and the range
                                                // runs from the earliest start day to the latest end
                                                // day among them. If the technician has no rows, the
                                                // job-day span set above is kept.
                                                if (dt.AsEnumerable().Where(f => f.Field<int>("IdObjTecnico").Equals(DataProvider.IdObjTecnico)).Any())
                                                {
                                                    //hemos filtrado por tecnico, nos quedamos con las de este tecnico
                                                    dFechaDesde = dt.AsEnumerable().Where(f => f.Field<int>("IdObjTecnico").Equals(DataProvider.IdObjTecnico)).Select(f => f.Field<DateTime>("fechahorainicio").Date).Min();
                                                    dFechaHasta = dt.AsEnumerable().Where(f => f.Field<int>("IdObjTecnico").Equals(DataProvider.IdObjTecnico)).Select(f => f.Field<DateTime>("fechahorafin").Date).Max();
                                                }
                                            }
                                            catch (Exception ex)
                                            {
                                                // After an error in the block above, the same rows
                                                // are scanned again without taking .Date, so both
                                                // ends keep their time of day, and an end that is
                                                // not at midnight is not widened below. An error in
                                                // this catch goes on to the outer catch.
                                                dFechaDesde = dt.AsEnumerable().Where(f => f.Field<int>("IdObjTecnico").Equals(DataProvider.IdObjTecnico)).Select(f => f.Field<DateTime>("fechahorainicio")).Distinct().ToList().Min();
                                                dFechaHasta = dt.AsEnumerable().Where(f => f.Field<int>("IdObjTecnico").Equals(DataProvider.IdObjTecnico)).Select(f => f.Field<DateTime>("fechahorafin")).Distinct().ToList().Max();
                                            }
                                            this.fechamin = dFechaDesde.ToShortDateString2();
                                            this.fechamax = dFechaHasta.ToShortDateString2();
                                            // Applies the same end-of-day widening as above; for
                                            // example, a last planned day of the 7th becomes the
                                            // 7th 23:59:59.
                                            if (dFechaHasta.Hour == 0 && dFechaHasta.Minute == 0 && dFechaHasta.Second == 0)
                                            {
                                                dFechaHasta = dFechaHasta.AddHours(23).AddMinutes(59).AddSeconds(59);
                                            }

                                            Trabajos.dFechaDesdeActual = dFechaDesde;
                                            Trabajos.dFechaHastaActual = dFechaHasta;
                                            Trabajos.dFechaDesdeAux = fechamin;
                                            Trabajos.dFechaHastaAux = fechamax;
                                        }
                                    }
                                    catch (Exception ex)
                                    {
                                        Datos.Consola.WriteLine(ex.Message);
                                        CrossFirebaseCrashlytics.Current.RecordException(ex);
                                    }
                                }
                            }

                            // Built before configureActionBar is called. Under the
                            // FechaPlanificada filter it reuses the fechamin and fechamax left
                            // from an earlier run.
                            this.titulofiltro = "[ " + this.fechamin + " - " + this.fechamax + " ]";
                            Negocio.Global.StopClock("Fin Buscar fechas minima y maxima de trabajos para establecer en la barra", true);
                            this.configureActionBar();
                            Negocio.Global.StopClock("Fin configurar en action bar", true);
                            // Applies the centres, the range and the last chosen state with the
                            // sync and update-dates options on. The call does not wait for
                            // Filtrar's task before the state loop below starts.
                            this.FiltrarListaTrabajos(Trabajos.centros, Trabajos.dFechaDesdeActual, Trabajos.dFechaHastaActual, this.estadoAux, false, true, true, true);
                            Negocio.Global.StopClock("Fin FiltrarListaTrabajos", true);

                            // Per-revision results of the reverse copy: the flags read from a
                            // revision row with pending changes, and whether such a row was found.
                            // They are reset at the start of each revision that is processed.
                            bool bPlanificacionTecnicosModif = false;
                            byte _cerrado = 0;
                            byte _precerrado = 0;
                            foreach (Trabajo oRevision in this.oListTrabajos)
                            {
                                // A revision that was not in the list before the sync is compared
                                // with its own state, so it counts as unchanged.
                                int iEstado = oRevision.Estado;
                                if (oEstadosRevisionAnterior.ContainsKey(oRevision.Codigo))
                                {
                                    iEstado = oEstadosRevisionAnterior[oRevision.Codigo];
                                }

                                // A revision is processed only when the sync changed its state, or
                                // in every case when mensaje_revisiones is non-empty; for example,
                                // state 1 before and 2 after is processed, while 2 and 2 is
                                // skipped.
                                if (iEstado != oRevision.Estado || this.mensaje_revisiones != "")
                                {
                                    _cerrado = 0;
                                    _precerrado = 0;
                                    bPlanificacionTecnicosModif = false;

                                    List<Zona> oListZonas = new List<Zona>();

                                    List<ZonaDetalleRevision> oListaZonaDetalles = new List<ZonaDetalleRevision>();
                                    // Single quotes in the code are doubled so the value stays one
                                    // literal in the filter expression. The date is passed as the
                                    // text of the UTC date, so it matches only rows whose
                                    // FechaPrevista is stored in that same form.
                                    this.oZonaDetalleRevisionNE.GetAll(
                                        "CodigoRevision='" + oRevision.Codigo?.Replace("'", "''") + "' AND FechaPrevista='" +
                                        oRevision.Fecha.ToUniversalTime().ToShortDateString2() + "'" +
                                        " AND IdObjCentro=" + oRevision.IdObjCentro);
                                    // The candidates are the centre's zones in description order,
                                    // and a zone is kept only if a zone-detail row with EsZona=1
                                    // exists for this revision, date, centre and zone. With no
                                    // matching zone, the revision is left untouched.
                                    foreach (Zona oZona in this.oZonaNE.GetAll(
                                        "IdObjCentro=" + oRevision.IdObjCentro, "descripcion ASC", 0))
                                    {
                                        if (this.oZonaDetalleRevisionNE.GetCount(
                                            "CodigoRevision='" + oRevision.Codigo?.Replace("'", "''") + "' AND EsZona=1" +
                                            " AND FechaPrevista='" + oRevision.Fecha.ToUniversalTime().ToShortDateString2() + "'" +
                                            " AND IdObjCentro=" + oRevision.IdObjCentro + " AND IdObjZona=" + oZona.IdObjeto) > 0)
                                        {
                                            oListZonas.Add(oZona);
                                        }
                                    }

                                    // The counter goes up by one on each pass, so every matching
                                    // zone is visited in order.
                                    for (int i = 0; i < oListZonas.Count; i++)
                                    {
                                        Zona oZona = oListZonas[i];
                                        // Zones without a revision file for this centre, date,
                                        // periodicity, zone and code are skipped.
                                        if (this.oRevisionNE.ExisteRevision(
                                            oRevision.IdObjCentro, oRevision.Fecha, oRevision.IdObjPeriodicidad,
                                            oZona.IdObjeto, oRevision.Codigo))
                                        {
                                            // The file id is built from the same five keys and is
                                            // the key into dicArchivosRevision.
                                            string sIdArchivo =
                                                GestorArchivos.GenerateIDArchivoRevision(oRevision.IdObjCentro, oRevision.IdObjPeriodicidad,
                                                oRevision.Fecha.ToUniversalTime().ToShortDateString2(),
                                                oZona.IdObjeto, oRevision.Codigo);

                                            // An already loaded dataset is reused by making it
                                            // GestorArchivos.ArchivoDatRevision.Ds; otherwise
                                            // DataProvider.Open is called for this zone's file.
                                            // The table reads below come after this step, which
                                            // picks the dataset for this zone.
                                            if (GestorArchivos.dicArchivosRevision.ContainsKey(sIdArchivo))
                                            {
                                                GestorArchivos.ArchivoDatRevision.Ds = GestorArchivos.dicArchivosRevision[sIdArchivo];
                                            }
                                            else
                                            {
                                                DataProvider.Open(oRevision.IdObjCentro, oRevision.IdObjPeriodicidad, oRevision.Fecha, oZona.IdObjeto, oRevision.Codigo);
                                            }

                                            DataTable dt1 = this.oRevisionNE.GetDataTable();
                                            DataTable dt2 = oProgRevisionEqNE.GetDataTable();
                                            // Joins revision rows to their programme rows on
                                            // IdObjProgRevisionEq = IdObjeto, skipping deleted and
                                            // detached rows, and keeps those of this centre,
                                            // planned date (as UTC date text) and code. The query
                                            // is lazy and only runs when the loops below enumerate
                                            // it.
                                            IEnumerable<DataRow> query = dt1.AsEnumerable().Where((DataRow dataRow) => dataRow.RowState != DataRowState.Deleted && !(dataRow.RowState == DataRowState.Detached)).Join(dt2.AsEnumerable().Where((DataRow dataRow) => dataRow.RowState != DataRowState.Deleted && !(dataRow.RowState == DataRowState.Detached)),
                                                r => r.Field<int>("IdObjProgRevisionEq"),
                                                pr => pr.Field<int>("IdObjeto"),
                                                (r, pr) => new { r, pr })
                                                .Where(a => a.pr.Field<int>("IdObjCentro").Equals(oRevision.IdObjCentro) && a.r.Field<string>("FechaPrevista").Equals(oRevision.Fecha.ToUniversalTime().ToShortDateString2()) && a.r.Field<string>("Codigo").Equals(oRevision.Codigo))
                                                .Select(a => a.r);

                                            // With no revision messages, the job's Cerrado and
                                            // PreCerrado are written into each matching revision
                                            // row that differs from them.
                                            if (this.mensaje_revisiones == "")
                                            {
                                                if (query is not null)
                                                {
                                                    foreach (DataRow datarow in query)
                                                    {
                                                        // Field<byte> needs these columns to hold byte
                                                        // values; any other type throws and ends the method
                                                        // through the outer catch.
                                                        byte _cerradoActual = datarow.Field<byte>("Cerrado");
                                                        byte _precerradoActual = datarow.Field<byte>("PreCerrado");
                                                        bool bSaveDataSourceChanges = false;
                                                        if (_cerradoActual != oRevision.Cerrado)
                                                        {
                                                            // The row state is checked before SetField, so only
                                                            // a row that already had pending edits is accepted
                                                            // and saved at once. A row that was unchanged
                                                            // becomes Modified through SetField and keeps that
                                                            // pending change.
                                                            if (datarow.RowState is DataRowState.Modified)
                                                                bSaveDataSourceChanges = true;
                                                            datarow.SetField<byte>("Cerrado", oRevision.Cerrado);
                                                        }
                                                        if (_precerradoActual != oRevision.PreCerrado)
                                                        {
                                                            if (datarow.RowState is DataRowState.Modified)
                                                                bSaveDataSourceChanges = true;
                                                            datarow.SetField<byte>("PreCerrado", oRevision.PreCerrado);
                                                        }
                                                        if (bSaveDataSourceChanges)
                                                        {
                                                            // AcceptChanges marks the row as unchanged before
                                                            // SaveDataSourceChangesRevision is called with an
                                                            // empty message string.
                                                            datarow.AcceptChanges();
                                                            string sMensaje = "";
                                                            Data.DataService.SaveDataSourceChangesRevision(ref sMensaje, 0, true);
                                                        }
                                                    }
                                                }
                                            }
                                            else
                                            {
                                                if (query is not null)
                                                {
                                                    // With revision messages, the direction is reversed:
                                                    // if the current dataset holds unsaved changes, the
                                                    // flags of a matching row are taken and marked for
                                                    // writing to the planned revision. A later zone with
                                                    // changes overwrites the values taken from an
                                                    // earlier one.
                                                    if (GestorArchivos.ArchivoDatRevision.Ds is not null && GestorArchivos.ArchivoDatRevision.Ds.HasChanges())
                                                    {
                                                        foreach (DataRow datarow in query)
                                                        {
                                                            // The break means only the first matching row's
                                                            // flags are read for this zone.
                                                            _cerrado = datarow.Field<byte>("Cerrado");
                                                            _precerrado = datarow.Field<byte>("PreCerrado");
                                                            bPlanificacionTecnicosModif = true;
                                                            break;
                                                        }
                                                    }
                                                }
                                            }
                                        }
                                    }

                                    if (this.mensaje_revisiones != "")
                                    {
                                        if (bPlanificacionTecnicosModif == true)
                                        {
                                            // Saving is enabled only around this write:
                                            // PermitirGuardar is set before GetByCodigo and
                                            // Guardar and is turned off right after them.
                                            Data.DataService.PermitirGuardar = true;
                                            // The planned revision with this code takes the flags
                                            // read from the dataset and is saved.
                                            RevisionPlanificadaTecnico oRevisionPlanificadaTecnico = this.oRevisionPlanificadaNE.GetByCodigo(oRevision.Codigo, true);
                                                    oRevisionPlanificadaTecnico.Cerrado = _cerrado;
                                                    oRevisionPlanificadaTecnico.PreCerrado = _precerrado;
                                                    this.oRevisionPlanificadaNE.Guardar(ref oRevisionPlanificadaTecnico, true, false);
                                                    Data.DataService.PermitirGuardar = false;
                                        }
                                    }
                                }
                            }
                            Negocio.Global.StopClock("Fin Actualizar Estados de revisiones preventivas ya descargadas en la app", true);
                            // Called once after the loop over all revisions, including when no
                            // revision was processed.
                            DataProvider.Commit(false);
                        }
                    }
                    else
                    {
                        // When the sync leaves no jobs, the adapter shows an empty list and the
                        // bar title is cleared; the date range and filter lists keep their earlier
                        // values.
                        Trabajos.adapter.ActualizarLista(new List<Trabajo>());
                        this.titulofiltro = "";
                        this.configureActionBar();
                    }
                    }

                    // Non-empty revision messages choose the first report path; otherwise the
                    // second path below checks the sync and updates the menu buttons. Trim makes a
                    // whitespace-only text count as empty.
                    if (this.mensaje_revisiones.Trim() != "")
                    {
                        if (mensaje_sincronizacion.Trim() == "OK" || mensaje_sincronizacion.Trim().Contains("OK2"))
                        {
                            // The list is filtered again with the same range but without the sync
                            // and update-dates options. Any error in this refilter is ignored, so
                            // the messages below still show.
                            try { if (Trabajos.adapter is not null) { this.FiltrarListaTrabajos(Trabajos.centros, Trabajos.dFechaDesdeActual, Trabajos.dFechaHastaActual, this.estadoAux, false, false, false, true); Negocio.Global.StopClock("Fin FiltrarListaTrabajos", true); } }
                            catch (Exception) { }
                        }

                        // A result that also contains "KO" shows only the sync-in-progress text
                        // and returns; the finally step still runs.
                        if (mensaje_sincronizacion.Trim().IndexOf("KO") != -1)
                        {
                            //esto es el caso en el que se haya intentado una sincronizacion mientras hay otra en curso
                            Consola.MostrarMensaje(Resources.GetString(Resource.String.textosincroenproceso));
                            return;
                        }

                        // A partial send, strictly between 0 and 100 percent, replaces the
                        // revision text with a percentage notice; for example, 40 gives "Se han
                        // enviado un 40% de los datos...". At 0 or 100, the revision text itself
                        // is shown.
                        if (pPorcSincro > 0 && pPorcSincro < 100)
                        {
                            Consola.MostrarMensaje("Se han enviado un " + pPorcSincro.ToString() + "% de los datos. Vuelva a oprimir el icono de sincronizar para intentar enviar los datos restantes ");
                        }
                        else
                        {
                            Consola.MostrarMensaje(this.mensaje_revisiones);
                        }

                        // A privoLor problem is reported after the main message, whichever of the
                        // two messages was shown.
                        if (!string.IsNullOrEmpty(mensaje_privolor))
                        {
                            Consola.MostrarMensaje("Se presento el siguiente problema al intentar enviar los datos a privoLor: " + Environment.NewLine + Environment.NewLine + mensaje_privolor);
                        }
                        if (mensaje_sincronizacion.Trim() == "OK")
                        {
                            Consola.MostrarMensaje("El listado de trabajos se ha actualizado correctamente");
                        }

                        // An "OK2" result without "##" gets the success text plus textoactualiza3;
                        // with "##", it gets a message with a link.
                        if (mensaje_sincronizacion.Trim().Contains("OK2"))
                        {
                            string urlapk = "";
                            if (mensaje_sincronizacion.Contains("##"))
                            {
                                // Contains("##") ensures the split has at least two parts, so
                                // s[1], the text after the first separator, is the URL. It is
                                // HTML-encoded before going into both the href and the visible
                                // link text.
                                string[] s = mensaje_sincronizacion.Split("##");
                                urlapk = s[1];
                                string urlapkHtml = Android.Text.TextUtils.HtmlEncode(urlapk);
                                // Html.FromHtml turns the built markup into styled text with a
                                // clickable link. The resource strings are inserted as they are;
                                // only the URL is encoded.
                                Consola.MostrarMensajeUrl(Android.Text.Html.FromHtml(Resources.GetString(Resource.String.textoactualiza) + "<br>" + Resources.GetString(Resource.String.textoactualiza1) + " <a href=\"" + urlapkHtml + "\"><br>" + urlapkHtml + "</a><br><p>" + Resources.GetString(Resource.String.textoactualiza2) + "</p>"),
                                Resources.GetString(Resource.String.app_name));
                            }
                            else
                                Consola.MostrarMensaje("El listado de trabajos se ha actualizado correctamente .\n\n" + Resources.GetString(Resource.String.textoactualiza3),
                                Resources.GetString(Resource.String.app_name));
                        }
                    }
                    else
                    {
                        if (mensaje_sincronizacion.Trim() == "OK")
                        {
                            // Defaults to true. Only an exception whose message is exactly
                            // "ErrorCentro" marks the sync as failed; any other exception from
                            // VerificacionCentro is ignored, and the sync counts as correct.
                            bool bSincronizacionCorrecta = true;
                            try { bSincronizacionCorrecta = oCentroNE.VerificacionCentro(); }
                            catch (Exception ex)
                            {
                                if (ex.Message == "ErrorCentro")
                                {
                                    bSincronizacionCorrecta = false;
                                }
                            }
                            if (bSincronizacionCorrecta)
                            {
                                //Ya que nos aseguramos que se ha hecho la sincronizacion, reinicializamos los static de estas dos clases
                                //para que se descargen los datos frescos de la bd
                                FichasRecogidaEntrega.oListCliente = null;
                                FichasRecogidaEntrega.oListCentro = null;
                                FichasRecogidaEntrega.oListTipoEquipamiento = null;
                                FichasCorrectivo.oListCliente = null;
                                FichasCorrectivo.oListCentro = null;
                                FichasCorrectivo.oListTipoEquipamiento = null;

                                Data.Cache.ClearCache();

                                // FindViewById returns null when the layout has no view with that
                                // id, which is why most visibility changes below test the view
                                // first.
                                ImageView imgbSyncSimpleInstalacion = (ImageView)this.FindViewById(Resource.Id.btnMenuVincularUMedidaOSimple);
                                ImageView imgbSyncAccionesCorrectivas = (ImageView)this.FindViewById(Resource.Id.btnMenuAccionesCorrectivas);
                                ImageView imgbRecogidasEntregas = (ImageView)this.FindViewById(Resource.Id.btnRecogidaEntrega);
                                ImageView imgIssueForReturn = (ImageView)this.FindViewById(Resource.Id.btnMenuIssueForReturn);
                                ImageView imgbSyncPVL = (ImageView)this.FindViewById(Resource.Id.btnMenuSyncPVL);
                                ImageView imgbSyncGastosAsistencia = (ImageView)this.FindViewById(Resource.Id.btnGastosAsistencia);

                                ImageView imgbSyncTrabajoPorHoras = (ImageView)this.FindViewById(Resource.Id.btnMenuTrabajoPorHoras);
                                ImageView imgSyncPrivolor = (ImageView)(FindViewById(Resource.Id.btnMenuPrivolorVacio));

                                ImageView imgSyncRePlanificar = (ImageView)this.FindViewById(Resource.Id.btnReplanificarTrabajos);




                                // Both default to true, so with no job list the buttons that
                                // depend on them count as having work.
                                bool bHayTrabajosCorrectivos = true;
                                bool bHayTrabajosTillVacio = true;
                                if (this.oListTrabajos != null)
                                {
                                    // AccionCorrectiva jobs must carry a DataRow in Item; Cast
                                    // throws on any other type, which ends the method through the
                                    // outer catch.
                                    List<DataRow> listDatosTrabajos = this.oListTrabajos.Where(x => x.TipoEntidad == "AccionCorrectiva").Select(t => t.Item).Cast<DataRow>().ToList();
                                    // tipoOrdenTrabajo is compared as a boxed value, so Equals(1)
                                    // and Equals(2) are true only for an Int32 of 1 or 2, and a
                                    // column stored as another numeric type never matches. Type 1
                                    // sets bHayTrabajosCorrectivos, and type 2 sets
                                    // bHayTrabajosTillVacio.
                                    bHayTrabajosCorrectivos = (listDatosTrabajos.AsEnumerable().Where(x => x["tipoOrdenTrabajo"].Equals(1)).Select(c => c).Any());
                                    bHayTrabajosTillVacio = (listDatosTrabajos.AsEnumerable().Where(x => x["tipoOrdenTrabajo"].Equals(2)).Select(c => c).Any());
                                }

                                // When PuedeCrearTrabajo is false, the PVL and corrective buttons
                                // show only when jobs of the matching type exist, while
                                // imgbRecogidasEntregas is always shown. When it is true, all
                                // three are shown.
                                if (!Negocio.TecnicoNE.PuedeCrearTrabajo())
                                {
                                    if (imgbSyncPVL != null)
                                    {
                                        if (!bHayTrabajosTillVacio)
                                        {
                                            imgbSyncPVL.Visibility = Android.Views.ViewStates.Gone;
                                        }
                                        else
                                        {
                                            imgbSyncPVL.Visibility = Android.Views.ViewStates.Visible;
                                        }
                                    }
                                    if (imgbSyncAccionesCorrectivas != null)
                                    {
                                        if (!bHayTrabajosCorrectivos)
                                        {
                                            imgbSyncAccionesCorrectivas.Visibility = Android.Views.ViewStates.Gone;
                                        }
                                        else
                                        {
                                            imgbSyncAccionesCorrectivas.Visibility = Android.Views.ViewStates.Visible;
                                        }
                                    }
                                    if (imgbRecogidasEntregas != null)
                                    {
                                        imgbRecogidasEntregas.Visibility = Android.Views.ViewStates.Visible;
                                    }
                                }
                                else
                                {
                                    if (imgbSyncPVL != null)
                                    {
                                        imgbSyncPVL.Visibility = Android.Views.ViewStates.Visible;
                                    }
                                    if (imgbSyncAccionesCorrectivas != null)
                                    {
                                        imgbSyncAccionesCorrectivas.Visibility = Android.Views.ViewStates.Visible;
                                    }
                                    if (imgbRecogidasEntregas != null)
                                    {
                                        imgbRecogidasEntregas.Visibility = Android.Views.ViewStates.Visible;
                                    }
                                }

                                // The config is read again, because the sync may have changed
                                // tieneTaller, SyncroprivoLor or other flags.
                                this.oConfig = this.oConfigNE.Get();
                                if (this.oConfig is not null)
                                {
                                    // A tieneTaller of 0 hides the GastosAsistencia,
                                    // SimpleInstalacion, IssueForReturn and TrabajoPorHoras
                                    // buttons; any other value shows all four.
                                    if (this.oConfig.tieneTaller == 0)
                                    {
                                        if (imgbSyncGastosAsistencia != null)
                                        {
                                            imgbSyncGastosAsistencia.Visibility = Android.Views.ViewStates.Gone;
                                        }

                                        if (imgbSyncSimpleInstalacion != null)
                                        {
                                            imgbSyncSimpleInstalacion.Visibility = Android.Views.ViewStates.Gone;
                                        }

                                        if (imgIssueForReturn != null)
                                        {
                                            imgIssueForReturn.Visibility = Android.Views.ViewStates.Gone;
                                        }

                                        if (imgbSyncTrabajoPorHoras != null)
                                        {
                                            imgbSyncTrabajoPorHoras.Visibility = Android.Views.ViewStates.Gone;
                                        }
                                    }
                                    else
                                    {
                                        if (imgbSyncGastosAsistencia != null)
                                        {
                                            imgbSyncGastosAsistencia.Visibility = Android.Views.ViewStates.Visible;
                                        }

                                        if (imgbSyncSimpleInstalacion != null)
                                        {
                                            imgbSyncSimpleInstalacion.Visibility = Android.Views.ViewStates.Visible;
                                        }

                                        if (imgIssueForReturn != null)
                                        {
                                            imgIssueForReturn.Visibility = Android.Views.ViewStates.Visible;
                                        }

                                        if (imgbSyncTrabajoPorHoras != null)
                                        {
                                            imgbSyncTrabajoPorHoras.Visibility = Android.Views.ViewStates.Visible;
                                        }
                                    }

                                    // The privoLor button needs both SyncroprivoLor equal to 1 and
                                    // TecnicoNE.TieneAlmacen() returning true; otherwise it is
                                    // hidden.
                                    if (this.oConfig.SyncroprivoLor == 1 && Negocio.TecnicoNE.TieneAlmacen())
                                    {
                                        if (imgSyncPrivolor != null)
                                        {
                                            imgSyncPrivolor.Visibility = Android.Views.ViewStates.Visible;
                                        }
                                    }
                                    else
                                    {
                                        if (imgSyncPrivolor != null)
                                        {
                                            imgSyncPrivolor.Visibility = Android.Views.ViewStates.Gone;
                                        }
                                    }

                                    // Shown only when PuedeRePlanificar allows it.
                                    if (imgSyncRePlanificar != null)
                                    {
                                        if (!Negocio.TecnicoNE.PuedeRePlanificar())
                                        {
                                            imgSyncRePlanificar.Visibility = Android.Views.ViewStates.Gone;
                                        }
                                        else
                                        {
                                            imgSyncRePlanificar.Visibility = Android.Views.ViewStates.Visible;
                                        }
                                    }

                                    ImageView btSincroAlbaranHoras = (ImageView)FindViewById(Resource.Id.btnSyncImputarHoras);
                                    // A freshly read SAP config decides the hours button: a
                                    // non-empty UrlApiImputarHora shows it, while an empty URL or
                                    // a missing config hides it. A null URL also shows it, since
                                    // only the empty string compares equal.
                                    SAP_Config oSAP_Config = new SAP_ConfigNE().Get();
                                    if (oSAP_Config != null)
                                    {
                                        if (oSAP_Config.UrlApiImputarHora != "")
                                            btSincroAlbaranHoras.Visibility = Android.Views.ViewStates.Visible;
                                        else
                                            btSincroAlbaranHoras.Visibility = Android.Views.ViewStates.Gone;
                                    }
                                    else
                                        btSincroAlbaranHoras.Visibility = Android.Views.ViewStates.Gone;
                                }

                                if (!todo)
                                    Consola.MostrarMensaje(Resources.GetString(Resource.String.textosincroterminarevisiones));
                                else
                                {
                                    if (pSincroAutomatica == true)
                                    {
                                        Revisiones.FinSincronizarArgs args = new Revisiones.FinSincronizarArgs();
                                        args.completado = true;
                                        Trabajos.sincronizacion_automatica = false;
                                        // Subscribers receive typeof(Revisiones) as the sender and
                                        // completado set to true. The flag is cleared before
                                        // raising the event, so a handler already sees automatic
                                        // sync as off; with no subscribers, nothing is raised.
                                        Trabajos.FinSincronizarTodo?.Invoke(typeof(Revisiones), args);
                                    }
                                    Consola.MostrarMensaje(Resources.GetString(Resource.String.textosincrocompletadevuelvaintentareliminar));
                                }
                                // Performance tracking stops only when verification passed; a
                                // failed check shows textopossincroerror instead.
                                Global.PerformanceMonitor.StopTrackingProcess();
                            }
                            else
                            {
                                Consola.MostrarMensaje(Resources.GetString(Resource.String.textopossincroerror));
                            }
                        }

                        // An "OK2" result is also reported on this path. With a URL, the link
                        // message is shown and the URL is also opened with an ACTION_VIEW intent,
                        // which hands it to whichever app handles that URL.
                        if (mensaje_sincronizacion.Trim().Contains("OK2"))
                        {
                            string strUrlApk = "";
                            if (mensaje_sincronizacion.Contains("##"))
                            {
                                string[] s = mensaje_sincronizacion.Split("##");
                                strUrlApk = s[1];
                                string strUrlApkHtml = Android.Text.TextUtils.HtmlEncode(strUrlApk);
                                Consola.MostrarMensajeUrl(Android.Text.Html.FromHtml(Resources.GetString(Resource.String.textoactualiza) + "<br>" + Resources.GetString(Resource.String.textoactualiza1) + " <a href=\"" + strUrlApkHtml + "\"><br>" + strUrlApkHtml + "</a><br><p>" + Resources.GetString(Resource.String.textoactualiza2) + "</p>"),
                                Resources.GetString(Resource.String.app_name));
                                Intent intent = new Intent(Intent.ActionView, Android.Net.Uri.Parse(strUrlApk));
                                StartActivity(intent);
                            }
                            else
                                Consola.MostrarMensaje(Resources.GetString(Resource.String.textosincrocompleta) + Environment.NewLine + Environment.NewLine + Resources.GetString(Resource.String.textoactualiza4),
                                Resources.GetString(Resource.String.app_name));
                            // An "OK2" text never equals "OK", so it never reaches the
                            // verification branch above, and this is where its tracking stops.
                            Global.PerformanceMonitor.StopTrackingProcess();
                        }
                        // Same KO check as on the revision-message path, but here it comes after
                        // the other messages, so for an "OK2" text that also contains "KO" the
                        // update message shows first.
                        if (mensaje_sincronizacion.Trim().IndexOf("KO") != -1)
                        {
                            //esto es el caso en el que se haya intentado una sincronizacion mientras hay otra en curso
                            Consola.MostrarMensaje(Resources.GetString(Resource.String.textosincroenproceso));
                            return;
                        }

                        if (!string.IsNullOrEmpty(mensaje_privolor))
                        {
                            Consola.MostrarMensaje("Se presento el siguiente problema al intentar enviar los datos a privoLor: " + Environment.NewLine + Environment.NewLine + mensaje_privolor);
                        }
                    }
                }
                else
                {
                    // For non-success results, an empty text and the two OKWaitLogin values show
                    // nothing and leave mensaje_sincronizacion as it is.
                    if (mensaje_sincronizacion.Trim() != "" && mensaje_sincronizacion.Trim() != "OKWaitLogin" && mensaje_sincronizacion.Trim() != "OKWaitLogin2")
                    {
                        if (mensaje_sincronizacion.Trim().IndexOf("KO") != -1)
                        {
                            //esto es el caso en el que se haya intentado una sincronizacion mientras hay otra en curso
                            Consola.MostrarMensaje(Resources.GetString(Resource.String.textosincroenproceso));
                        }
                        else if (mensaje_sincronizacion.ToLower().Contains("object synchronization method was called"))
                        {
                            // The matched text is the message of .NET's
                            // SynchronizationLockException. It is compared in lower case and
                            // replaced by the retry-sync resource text, which is what the user
                            // sees.
                            mensaje_sincronizacion = Resources.GetString(Resource.String.textovueltintaretsincro);
                            Consola.MostrarMensaje(mensaje_sincronizacion);
                        }
                        else
                        {

                            if (!string.IsNullOrEmpty(mensaje_privolor))
                            {
                                Consola.MostrarMensaje("Se presento el siguiente problema al intentar enviar los datos a privoLor: " + Environment.NewLine + Environment.NewLine + mensaje_privolor);
                            }

                            Consola.MostrarMensaje(mensaje_sincronizacion);
                        }
                        // Cleared after reporting, so a later call with no new result takes none
                        // of the message branches again.
                        mensaje_sincronizacion = "";
                    }
                }
            }
            catch (Exception ex)
            { }
            finally
            {
                // The finally block makes sure Global.QuitarFijacionRotacion is called on every
                // path, including the early returns after a KO result and after any swallowed
                // exception.
                Global.QuitarFijacionRotacion(this);
            }
        }

        /// <summary>The technician's jobs in the local data (the revisions within strFiltroRevisiones).</summary>
        private Task<List<Trabajo>> ObtenerTrabajos(bool download = false)
        {
            // servicio.ObtenerTrabajos runs on a thread-pool thread with the current revision
            // filter and config, so reading the local data does not block the UI thread.
            return Task.Run(() => servicio.ObtenerTrabajos(strFiltroRevisiones, oConfig));
        }

        /// <summary>The centres, clients and areas of these jobs, for the filter's combos.</summary>
        private void CargarListasFiltros(List<Trabajo> pLista)
        {
            // Each distinct centre id of the jobs is looked up once, and ids with no centre are
            // dropped; for example, jobs at centres 4, 4 and 7 give at most two centres.
            oListCentros = pLista.Select(t => t.IdObjCentro).Distinct().Select(id => oCentroNE.GetByID(id.ToString())).Where(c => c != null).ToList();
            // Clients and areas come from the centres found, not from the jobs, so a job whose
            // centre was not found adds neither. An empty job list gives three empty lists.
            oListClientes = oListCentros.Select(c => c.IdObjCliente).Distinct().Select(id => oClienteNE.GetByID(id)).Where(c => c != null).ToList();
            oListAreas = oListCentros.Select(c => c.IdObjArea).Distinct().Select(id => oAreaNE.GetById(id.ToString())).Where(a => a != null).ToList();
        }

        /// <summary>Filters the shown jobs by centres, dates and state (Filtrar), in the background.</summary>
        private void FiltrarListaTrabajos(int[] idCentro, DateTime dFechaDesde, DateTime dFechaHasta, int estado, bool rotando, bool sincronizando = false, bool actualizar_fechas = false, bool actualizar_lista = true)
        {
            // Filtrar takes its arguments in a different order from this method: sync,
            // update-dates, state, update-list, rotating. Its task is discarded, so this method
            // does not wait for it, and errors inside it are not seen here.
            _ = Filtrar(idCentro, dFechaDesde, dFechaHasta, sincronizando, actualizar_fechas, estado, actualizar_lista, rotando);
        }

        /// <summary>Reloads the jobs from the local data and shows them.</summary>
        public async void RefrescarListado()
        {
            // Being async void, this cannot be awaited by callers. It replaces oListTrabajos
            // without rebuilding oListFechas, the filter lists or the date range.
            oListTrabajos = await ObtenerTrabajos();
            // Skipped when no adapter has been created yet.
            adapter?.ActualizarLista(oListTrabajos);
        }
    }
}
