/*
 * Builds the list of pickup rows (recogidas) or delivery rows (entregas) shown by this generic
 * Activity, and keeps the lists that the client and centre search handlers pass back.
 * FiltrarListaRecogidasEntregas chooses its data source from FichasRecogidaEntrega.tipoTrabajo and
 * filters the rows by centre, state and date range. When no range is given, it derives one from
 * the data and pushes it into the date fields, the title and the action bar. It then orders the
 * result in one of two ways, chosen by oConfig.RequierePlanificacionTrabajoTecnico, hands it to
 * the adapter and caches it in oListRecogidasEntregas. The two Manejador methods only replace
 * their stored list when they receive a non-empty one.
 */
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.Graphics;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using Entidades;
using Negocio;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;




namespace aaaaaaaaaaaaaa
{
    public partial class ListadoRecogidaEntrega<T> : Activity
    {
        /// <summary>
        /// Returns the filtered and ordered rows, and also stores them in oListRecogidasEntregas
        /// and, when pActualizarVisual is true, in the adapter. An empty pIdCentro array means
        /// every centre. pEstado 0 means every state. Rows with no FechaPrevista are never removed
        /// by the date range. When the planner setting is off, they are appended after the dated
        /// rows.
        /// </summary>
        private List<DataRow> FiltrarListaRecogidasEntregas(int[] pIdCentro, DateTime dFechaDesde, DateTime dFechaHasta, int pEstado, bool pActualizarVisual = true)
        {
            try
            {
                // With no adapter, nothing is loaded or filtered, and the method returns whatever
                // oListRecogidasEntregas already held.
                if (adapter != null)
                {
                    // Records the requested range as given. If either bound is unset, the block
                    // below overwrites both fields with the range it derives.
                    dFechaDesdeActual = dFechaDesde;
                    dFechaHastaActual = dFechaHasta;

                    List<DataRow> dataRows = null;
                    // A tipoTrabajo of 1 reads pickups, and any other value reads deliveries. The
                    // same test later picks IdObjEstadoRecogida or IdObjEstadoEntrega as the state
                    // column.
                    if (FichasRecogidaEntrega.tipoTrabajo == 1)
                    {
                        dataRows = oRecogidaNE.GetAllDataRow().ToList();
                    }
                    else
                    {
                        dataRows = oEntregaNE.GetAllDataRow().ToList();
                    }
                    try
                    {
                        // Treats a bound whose short-date text matches the default DateTime value
                        // as unset, and then replaces both bounds, not just the unset one.
                        if (dFechaDesde.ToShortDateString2() == "01/01/0001" || dFechaHasta.ToShortDateString2() == "01/01/0001")
                        {
                            // With no rows loaded, the unset bounds stay at the default value. The
                            // date comparisons below then pass only rows dated on that day, so in
                            // practice only undated rows survive.
                            if (dataRows.Count > 0)
                            {
                                DateTime fecha_max_now = DateTime.Today;
                                DateTime fecha_min_now = DateTime.Today;


                                // When the planner setting is off, the range is the earliest and
                                // latest FechaPrevista among the loaded rows. Otherwise it comes
                                // from this technician's planner entries.
                                if (oConfig.RequierePlanificacionTrabajoTecnico == 0)
                                {
                                    // The first dated row seeds both bounds. If no row has a
                                    // FechaPrevista, FirstOrDefault yields DateTime.MinValue, the
                                    // loop does nothing, and the range collapses to that value.
                                    fecha_min_now = dataRows.AsEnumerable().Where(x => x["FechaPrevista"] != DBNull.Value).Select(c => c.Field<DateTime>("FechaPrevista")).FirstOrDefault();
                                    fecha_max_now = fecha_min_now;

                                    foreach (DataRow item in dataRows.Where(x => x["FechaPrevista"] != DBNull.Value))
                                    {
                                        // Each value is compared with the Date part of the current
                                        // bound, and the new bound is stored without its time. If
                                        // the seed is day 5 at 14:30 and a row is day 5 at 09:00,
                                        // the minimum keeps the seed's 14:30. Later comparisons
                                        // only use .Date, so that time has no effect.
                                        if (item.Field<DateTime>("FechaPrevista") > fecha_max_now.Date)
                                        {
                                            fecha_max_now = item.Field<DateTime>("FechaPrevista").Date;
                                        }
                                        if (item.Field<DateTime>("FechaPrevista") < fecha_min_now.Date)
                                        {
                                            fecha_min_now = item.Field<DateTime>("FechaPrevista").Date;
                                        }
                                    }
                                }
                                else
                                {
                                    // The planner rows are matched on IdObjTipoDocumentoVinculado,
                                    // using the enum value that corresponds to the current pickup
                                    // or delivery mode.
                                    int tipotrabajo = (int)TipoObjetoEnum.Recogida;
                                    if (FichasRecogidaEntrega.tipoTrabajo == 2)
                                    {
                                        tipotrabajo = (int)TipoObjetoEnum.Entrega;
                                    }

                                    DataTable dtr = oPlanificarTrabajoTecnicoNE.GetDataTable();
                                    if (dtr != null)
                                    {
                                        // Min throws on an empty sequence when the technician has
                                        // no planner entry of this type. The catch below logs
                                        // that, and the fields keep the dates set before this
                                        // block.
                                        fecha_min_now = dtr.AsEnumerable().Where(x => x.Field<int>("IdObjTipoDocumentoVinculado").
                                                                        Equals(tipotrabajo)).Where(f => f.Field<int>("IdObjTecnico").
                                                                        Equals(DataProvider.IdObjTecnico)).Min(f => f.Field<DateTime>("fechahorainicio").Date);

                                        // The upper bound is the latest end date (fechahorafin),
                                        // while the lower bound uses start dates. A plan entry
                                        // running from day 3 to day 6 therefore widens the range
                                        // up to day 6.
                                        fecha_max_now = dtr.AsEnumerable().Where(x => x.Field<int>("IdObjTipoDocumentoVinculado").
                                                                        Equals(tipotrabajo)).Where(f => f.Field<int>("IdObjTecnico").
                                                                        Equals(DataProvider.IdObjTecnico)).Max(f => f.Field<DateTime>("fechahorafin").Date);
                                    }
                                }


                                // The derived range is written as strings (fechamin, fechamax, the
                                // Aux fields), as dates (the Actual fields) and as the local
                                // parameters. The local parameters are the ones the filters below
                                // actually compare against.
                                fechamin = fecha_min_now.ToShortDateString2();
                                fechamax = fecha_max_now.ToShortDateString2();

                                dFechaDesde = fecha_min_now;
                                dFechaHasta = fecha_max_now;

                                dFechaDesdeActual = fecha_min_now;
                                dFechaHastaActual = fecha_max_now;


                                dFechaDesdeAux = fechamin;
                                dFechaHastaAux = fechamax;

                                // configureActionBar is called only after titulofiltro holds the
                                // new "[ min - max ]" text.
                                titulofiltro = "[ " + fechamin + " - " + fechamax + " ]";
                                configureActionBar();


                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        // A failure while deriving the range is only logged, and filtering
                        // continues with whatever dates were already set.
                        Datos.Consola.WriteLine("Error al buscar fecha min y max en filtrarcorrectivo: " + ex.Message);

                    }

                    List<DataRow> listaFiltrada = new List<DataRow>();
                    IEnumerable<DataRow> rows = null;
                    // An empty array is turned into null, so the later centre checks only have to
                    // test for null.
                    if (pIdCentro != null)
                    {
                        if (pIdCentro.Length == 0)//Si no recibe ninguno mostramos todos
                        {
                            pIdCentro = null;
                        }
                    }
                    DataTable ds;
                    if (pIdCentro != null)
                    {
                        if (oConfig.RequierePlanificacionTrabajoTecnico == 0)
                        {
                            // Only 0 and the four EstadoRecogidaEntrega values listed set rows.
                            // Any other pEstado leaves rows null, and every loaded row is then
                            // kept below.
                            switch (pEstado)
                            {
                                case 0: //Todos
                                    rows = dataRows.AsEnumerable().Where(x => x["FechaPrevista"] != DBNull.Value).Where(oRecogidaEntrega =>
                                    {
                                        // A dated row passes when its centre is in pIdCentro and
                                        // its date, ignoring time, lies inside both bounds
                                        // inclusively. For example, bounds of day 1 to day 3
                                        // accept a row on day 3 at 23:00.
                                        if (pIdCentro.Contains(oRecogidaEntrega.Field<int>("IdObjCentro")))
                                        {
                                            if (oRecogidaEntrega.Field<DateTime>("FechaPrevista").Date >= dFechaDesde.Date)
                                            {
                                                if (oRecogidaEntrega.Field<DateTime>("FechaPrevista").Date <= dFechaHasta.Date)
                                                    return pIdCentro.Contains(oRecogidaEntrega.Field<int>("IdObjCentro"));
                                            }
                                        }
                                        return false;
                                    });
                                    break;

                                case (int)EstadoRecogidaEntrega.Pendiente:
                                case (int)EstadoRecogidaEntrega.Planificada:
                                case (int)EstadoRecogidaEntrega.Cumplida:
                                case (int)EstadoRecogidaEntrega.Cancelada:
                                    // A specific state is matched against the recogida or entrega
                                    // state column, depending on the mode, together with the date
                                    // range and centre.
                                    if (FichasRecogidaEntrega.tipoTrabajo == 1)
                                    {
                                        rows = dataRows.AsEnumerable().Where(x => x["FechaPrevista"] != DBNull.Value).Where(oRecogidaEntrega =>
                                    {
                                        if (oRecogidaEntrega.Field<DateTime>("FechaPrevista").Date >= dFechaDesde.Date)
                                        {
                                            if (oRecogidaEntrega.Field<DateTime>("FechaPrevista").Date <= dFechaHasta.Date)
                                            {
                                                if (oRecogidaEntrega.Field<Int32>("IdObjEstadoRecogida").Equals(pEstado))
                                                    return pIdCentro.Contains(oRecogidaEntrega.Field<int>("IdObjCentro"));
                                            }
                                        }
                                        return false;
                                    });
                                    }
                                    else
                                    {
                                        rows = dataRows.AsEnumerable().Where(x => x["FechaPrevista"] != DBNull.Value).Where(oRecogidaEntrega =>
                                    {
                                        if (oRecogidaEntrega.Field<DateTime>("FechaPrevista").Date >= dFechaDesde.Date)
                                        {
                                            if (oRecogidaEntrega.Field<DateTime>("FechaPrevista").Date <= dFechaHasta.Date)
                                            {
                                                if (oRecogidaEntrega.Field<Int32>("IdObjEstadoEntrega").Equals(pEstado))
                                                    return pIdCentro.Contains(oRecogidaEntrega.Field<int>("IdObjCentro"));
                                            }
                                        }
                                        return false;
                                    });
                                    }
                                    break;
                            }

                        }
                        else
                        {
                            // With the planner setting on, FiltrarTrabajosPlan replaces dataRows
                            // entirely and rows stays null, so the whole filtered set is copied
                            // below.
                            dataRows = oPlanificarTrabajoTecnicoNE.FiltrarTrabajosPlan(dataRows, pIdCentro, pEstado, dFechaDesde, dFechaHasta);
                        }

                    }
                    else
                    {

                        // These are the same filters as above, with no centre restriction.
                        if (oConfig.RequierePlanificacionTrabajoTecnico == 0)
                        {
                            switch (pEstado)
                            {
                                case 0: //Todos
                                    rows = dataRows.AsEnumerable().Where(x => x["FechaPrevista"] != DBNull.Value).Where(oRecogidaEntrega =>
                                    {
                                        return oRecogidaEntrega.Field<DateTime>("FechaPrevista").Date >= dFechaDesde.Date
                                                            && oRecogidaEntrega.Field<DateTime>("FechaPrevista").Date <= dFechaHasta.Date;
                                    });
                                    break;

                                case (int)EstadoRecogidaEntrega.Pendiente:
                                case (int)EstadoRecogidaEntrega.Planificada:
                                case (int)EstadoRecogidaEntrega.Cumplida:
                                case (int)EstadoRecogidaEntrega.Cancelada:
                                    if (FichasRecogidaEntrega.tipoTrabajo == 1)
                                    {
                                        rows = dataRows.AsEnumerable().Where(x => x["FechaPrevista"] != DBNull.Value).Where(oRecogidaEntrega =>
                                    {
                                        if (oRecogidaEntrega.Field<DateTime>("FechaPrevista").Date >= dFechaDesde.Date)
                                        {
                                            if (oRecogidaEntrega.Field<DateTime>("FechaPrevista").Date <= dFechaHasta.Date)
                                            {
                                                return oRecogidaEntrega.Field<Int32>("IdObjEstadoRecogida").Equals(pEstado);
                                            }
                                        }
                                        return false;
                                    });
                                    }
                                    else
                                    {
                                        rows = dataRows.AsEnumerable().Where(x => x["FechaPrevista"] != DBNull.Value).Where(oRecogidaEntrega =>
                                    {
                                        if (oRecogidaEntrega.Field<DateTime>("FechaPrevista").Date >= dFechaDesde.Date)
                                        {
                                            if (oRecogidaEntrega.Field<DateTime>("FechaPrevista").Date <= dFechaHasta.Date)
                                            {
                                                return oRecogidaEntrega.Field<Int32>("IdObjEstadoEntrega").Equals(pEstado);
                                            }
                                        }
                                        return false;
                                    });
                                    }
                                    break;
                            }

                        }
                        else
                        {
                            dataRows = oPlanificarTrabajoTecnicoNE.FiltrarTrabajosPlan(dataRows, pIdCentro, pEstado, dFechaDesde, dFechaHasta);
                        }


                    }


                    // Collects the dated matches. When no row query was built, it falls back to
                    // copying every row in dataRows.
                    if (rows != null)
                    {
                        foreach (var item in rows)
                        {
                            listaFiltrada.Add(item);
                        }
                    }
                    else
                    {
                        // listaFiltrada then holds a copy of dataRows, so the undated rows added
                        // below do not modify the list that is being iterated.
                        listaFiltrada = dataRows.ToList();
                    }
                    // Undated rows are added here under the same centre and state rules, but with
                    // no date test. This is why jobs without a FechaPrevista appear whatever range
                    // is chosen.
                    if (pEstado != 0)
                    {
                        if (pIdCentro != null)
                        {
                            if (FichasRecogidaEntrega.tipoTrabajo == 1)
                            {
                                foreach (DataRow recgentr in dataRows)
                                {
                                    if (recgentr["FechaPrevista"] == DBNull.Value && pIdCentro.Contains(recgentr.Field<int>("IdObjCentro")))
                                    {
                                        if (recgentr.Field<int>("IdObjEstadoRecogida").Equals(pEstado))
                                        {
                                            listaFiltrada.Add(recgentr);
                                        }
                                    }
                                }
                            }
                            else
                            {
                                foreach (DataRow recgentr in dataRows)
                                {
                                    if (recgentr["FechaPrevista"] == DBNull.Value && pIdCentro.Contains(recgentr.Field<int>("IdObjCentro")))
                                    {
                                        if (recgentr.Field<int>("IdObjEstadoEntrega").Equals(pEstado))
                                        {
                                            listaFiltrada.Add(recgentr);
                                        }
                                    }
                                }
                            }
                        }
                        else
                        {
                            if (FichasRecogidaEntrega.tipoTrabajo == 1)
                            {
                                foreach (DataRow recgentr in dataRows)
                                {
                                    if (recgentr["FechaPrevista"] == DBNull.Value)
                                    {
                                        if (recgentr.Field<int>("IdObjEstadoRecogida").Equals(pEstado))
                                        {
                                            listaFiltrada.Add(recgentr);
                                        }
                                    }
                                }
                            }
                            else
                            {

                                foreach (DataRow recgentr in dataRows)
                                {
                                    if (recgentr["FechaPrevista"] == DBNull.Value)
                                    {
                                        if (recgentr.Field<int>("IdObjEstadoEntrega").Equals(pEstado))
                                        {
                                            listaFiltrada.Add(recgentr);
                                        }
                                    }
                                }
                            }
                        }
                    }
                    else
                    {
                        // With every state selected, each undated row of an allowed centre is
                        // added.
                        if (pIdCentro != null)
                        {
                            foreach (DataRow recgentr in dataRows)
                            {
                                if (recgentr["FechaPrevista"] == DBNull.Value && pIdCentro.Contains(recgentr.Field<int>("IdObjCentro")))
                                {                              
                                    listaFiltrada.Add(recgentr);
                                }
                            }
                        }
                        else
                        {

                            foreach (DataRow recgentr in dataRows)
                            {
                                if (recgentr["FechaPrevista"] == DBNull.Value )
                                {                                
                                    listaFiltrada.Add(recgentr);
                                }
                            }
                        }
                    }


                    List<DataRow> listaFiltradaDistinct = new List<DataRow>();

                    // When the planner setting is off, the result is the dated rows ordered by
                    // date and then time text, followed by the undated rows ordered by IdObjeto.
                    // Rows whose state value is 4 are left out in both groups.
                    if (oConfig.RequierePlanificacionTrabajoTecnico == 0)
                    {
                        // This IdObjeto ordering is kept by the Where filters below, and so
                        // becomes the final order of the undated group.
                        listaFiltrada = listaFiltrada.AsEnumerable().Select(oRecogidaEntrega => oRecogidaEntrega).OrderBy(x => x.Field<Int32>("IdObjeto")).ToList();

                        List<DataRow> listaFiltradaSinPlanificador = null;
                        if (FichasRecogidaEntrega.tipoTrabajo == 1)
                        {
                            // RowState is tested before any field is read, because reading the
                            // current value of a deleted DataRow throws. Rows with the same day
                            // are then ordered by the string ToFullDateHHMMString produces.
                            listaFiltradaDistinct = listaFiltrada
                                           .Where(dataRow => dataRow.RowState != System.Data.DataRowState.Deleted && dataRow["FechaPrevista"] != DBNull.Value)
                                           .Where(a => a.Field<int>("IdObjEstadoRecogida") != 4)
                                           .OrderBy(x => x.Field<DateTime>("FechaPrevista").Date)
                                           .ThenBy(x => x.Field<DateTime>("FechaPrevista").ToFullDateHHMMString())
                                           .ToList();

                            // This pass keeps dated rows too, but the loop below takes only the
                            // undated ones from it, so none is counted twice.
                            listaFiltradaSinPlanificador = listaFiltrada
                                          .Where(dataRow => dataRow.RowState != System.Data.DataRowState.Deleted)
                                          .Where(ac => ac.Field<int>("IdObjEstadoRecogida") != 4)
                                          .ToList();
                        }
                        else
                        {
                            listaFiltradaDistinct = listaFiltrada
                                          .Where(dataRow => dataRow.RowState != System.Data.DataRowState.Deleted && dataRow["FechaPrevista"] != DBNull.Value)
                                          .Where(a => a.Field<int>("IdObjEstadoEntrega") != 4)
                                          .OrderBy(x => x.Field<DateTime>("FechaPrevista").Date)
                                          .ThenBy(x => x.Field<DateTime>("FechaPrevista").ToFullDateHHMMString())
                                          .ToList();

                            listaFiltradaSinPlanificador = listaFiltrada
                                          .Where(dataRow => dataRow.RowState != System.Data.DataRowState.Deleted)
                                          .Where(ac => ac.Field<int>("IdObjEstadoEntrega") != 4)
                                          .ToList();
                        }
                        if (listaFiltradaDistinct == null)
                        {
                            listaFiltradaDistinct = new List<DataRow>();
                        }
                        // Appends the undated rows after the sorted dated ones. For example, dated
                        // rows on day 2 and day 1 plus undated IdObjeto 7 and 3 end up in the
                        // order day 1, day 2, 3, 7.
                        foreach (DataRow dr in listaFiltradaSinPlanificador)
                        {
                            if (dr["FechaPrevista"] == DBNull.Value || dr["FechaPrevista"] == null)
                            {
                                listaFiltradaDistinct.Add(dr);
                            }
                        }

                    }
                    else
                    {
                        // When the planner setting is on, only jobs that have a planner entry for
                        // the current technician are listed. If the table is null, the result
                        // stays empty.
                        ds = oPlanificarTrabajoTecnicoNE.GetDataTable();
                        // If the plan table is null, listaFiltradaDistinct stays empty and no
                        // jobs are listed.
                        if (ds != null)
                        {
                            // Pairs each planner row with the job whose Codigo equals its
                            // CodigoDocumentoVinculado. A job with several planner rows appears
                            // once per planner row.
                            var rows2 = from f in ds.AsEnumerable()
                                        join r in listaFiltrada.AsEnumerable()
                                        on f.Field<string>("CodigoDocumentoVinculado") equals
                                        r.Field<string>("Codigo")
                                        select new { f, r };

                            // Distinct collapses each job to a single DataRow, however many of
                            // this technician's planner rows matched it or however many times it
                            // was added earlier.
                            List<DataRow> dts = rows2.Where(a => a.f.Field<int>("IdObjTecnico").
                                                                Equals(DataProvider.IdObjTecnico)).Select(a => a.r).Distinct().ToList();

                            if (listaFiltradaDistinct == null)
                            {
                                listaFiltradaDistinct = new List<DataRow>();
                            }

                            foreach (DataRow dr in dts)
                            {
                                listaFiltradaDistinct.Add(dr);
                            }

                            List<Trabajo> t_trabajo = new List<Trabajo>();

                            foreach (var oRecogidaEntrega in listaFiltradaDistinct)
                            {
                                // Each job here came from a join with at least one of this
                                // technician's planner rows, so this Min always has a value. The
                                // value is the earliest planned start for that job.
                                var fechaMin = ds.AsEnumerable().Where(f => f.Field<int>("IdObjTecnico").
                                                            Equals(DataProvider.IdObjTecnico) &&
                                                            f.Field<string>("CodigoDocumentoVinculado").Equals(oRecogidaEntrega.Field<string>("Codigo")))
                                                            .Select(f => f.Field<DateTime>("fechahorainicio")).Min();

                                Trabajo tr = new Trabajo();
                                tr.Item = oRecogidaEntrega;
                                tr.FechaPlanificador = fechaMin;
                                t_trabajo.Add(tr);

                            }
                            // The list is cleared and refilled in the order of the earliest
                            // planned start. For example, a job planned at 10:00 and 08:00 sorts
                            // as 08:00, ahead of a job planned at 09:00. OrderBy keeps ties in
                            // join order.
                            listaFiltradaDistinct.Clear();
                            t_trabajo = t_trabajo.AsEnumerable().OrderBy(t => t.FechaPlanificador).ToList();                           

                            foreach (Trabajo t in t_trabajo)
                            {
                                listaFiltradaDistinct.Add((DataRow)t.Item);
                            }

                        }

                    }
                    // From here on, listaFiltrada is the ordered result of whichever branch ran.
                    listaFiltrada = listaFiltradaDistinct;

                    // With pActualizarVisual false, the adapter's list is left as it was and the
                    // rows are only returned and cached.
                    if (pActualizarVisual)
                    {
                        if (listaFiltrada.Count == 0)
                        {
                            if (FichasRecogidaEntrega.tipoTrabajo == 1)
                            {
                                Consola.MostrarMensaje("No se encontraron recogidas para los criterios especificados", "Telrator");

                            }
                            else
                            {
                                Consola.MostrarMensaje("No se encontraron entregas para los criterios especificados", "Telrator");
                            }
                            // An empty result is still given to the adapter, so the screen is
                            // cleared instead of showing the previous rows.
                            adapter.ListaRecogidaEntrega = listaFiltrada;
                            adapter.ActualizarLista();

                        }
                        else
                        {
                            adapter.ListaRecogidaEntrega = listaFiltrada;
                            adapter.ActualizarLista();
                        }
                    }
                    // Caches the result, which is what the method returns, and also what it
                    // returns on a later call made without an adapter.
                    oListRecogidasEntregas = listaFiltrada;
                }
                return oListRecogidasEntregas;
            }
            catch (Exception ex)
            {
                Datos.Consola.WriteLine("Error al refrescar la lista de recogidas / entregas: " + ex.Message);
                // The error is logged and then thrown again, so callers still see the failure.
                throw ex;
            }
            finally
            {
                // Runs on success and on failure, so with pActualizarVisual true the adapter is
                // refreshed a second time after the new list is assigned.
                if (adapter != null)
                {
                    adapter.ActualizarLista();
                }
            }
        }

        /// <summary>
        /// Replaces oListClientes only when the list has at least one client. A null or empty list
        /// keeps the previous clients, and any exception is swallowed.
        /// </summary>
        public void ManejadorBuscarClienteUpdate(List<Cliente> pListaClientes)
        {
            try
            {
                if (pListaClientes != null && pListaClientes.Count > 0)
                {
                    oListClientes = pListaClientes;
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Replaces oListCentrosFiltros only with a non-empty list. A null or empty list keeps the
        /// previous centre filter, and any exception is swallowed.
        /// </summary>
        public void ManejadorBuscarCentroUpdate(List<Centro> pListaCentros)
        {
            try
            {
                if (pListaCentros != null && pListaCentros.Count > 0)
                {
                    oListCentrosFiltros = pListaCentros;

                }
            }
            catch (Exception)
            {
            }
        }

        public async void CargarListasFiltrosAsync(List<DataRow> pListRecogidasEntregas)
        {

        }

    }
}
