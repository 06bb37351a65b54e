/*
 * Keeps corrective-action rows in the in-memory DataTables in step with the work done on them.
 * RollBackCorrectivo undoes a corrective by removing its row and its equipment and review-result
 * link rows. The date setters fill the assignment, real start and real end dates only while they
 * are still empty, and they chain: ActualizarOperacion records an equipment's final operation,
 * then stamps the first-attention date, which can in turn stamp the real start date. Each field
 * write comes after a sync-modification id is generated for the row, through the extension at the
 * end. Lookups over the link tables skip Deleted rows and turn missing values into false or an
 * empty string.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using BaseNegocio;
using Datos;
using Entidades;

namespace Negocio
{
    public partial class AccionCorrectivaNE : BaseNE<AccionCorrectiva>
    {
        /// <summary>
        /// Being static, this one lock is shared by every instance; only RollBackCorrectivo and
        /// ActualizarOperacion take it, so the date setters run unlocked when they are called
        /// directly.
        /// </summary>
        private static readonly object lockObject = new object();


        /// <summary>
        ///     Método para quitarle los cambios correctivos al preventivo.
        /// </summary>
        /// <param name="codigo">codigo del preventivo a quitarle los cambios correctivos.</param>
        public void RollBackCorrectivo(string codigo)
        {
            lock (lockObject)
            {
                // Any failure below is swallowed, so a caller cannot tell a rollback that removed
                // rows from one that did nothing.
                try
                {
                    var oCorrectivo = GetByCodigo(codigo);

                    // An unknown code leaves every table untouched.
                    if (oCorrectivo != null)
                    {
                        var ctAccionCorrectivaEquipamiento = new AccionCorrectivaEquipamientoNE();
                        var ctResultadoRevisionAccionCorrectiva = new ResultadoRevisionAccionCorrectivaNE();

                        var oDataTableEquipamiento = ctAccionCorrectivaEquipamiento.GetDataTable();

                        // Equipment links match when their IdObjAccionCorrectiva equals the
                        // corrective's IdObjeto; ToList collects them first, because removing rows
                        // while still enumerating the table would throw.
                        var oListaDataRowEquipamiento = oDataTableEquipamiento.AsEnumerable()
                            .Where(dataRow => dataRow.RowState != DataRowState.Deleted)
                            .Where(dataRow => dataRow.RowState != DataRowState.Detached)
                            .Where(ec => ec.Field<int>("IdObjAccionCorrectiva").Equals(oCorrectivo.Field<int>("IdObjeto")))
                            .ToList();

                        foreach (var oDataRow in oListaDataRowEquipamiento)
                        {
                            // Rows.Remove takes the row out of the table instead of marking it
                            // Deleted, so no pending delete is left for GetChanges to report.
                            oDataTableEquipamiento.Rows.Remove(oDataRow);
                        }

                        var oDataTableResultadoRevisionAccionCorrectiva = ctResultadoRevisionAccionCorrectiva.GetDataTable();

                        // Review-result links use the same match and the same collect-then-remove
                        // order as the equipment links.
                        var oListaResultadoRevisionAccionCorrectiva = oDataTableResultadoRevisionAccionCorrectiva.AsEnumerable()
                            .Where(dataRow => dataRow.RowState != DataRowState.Deleted)
                            .Where(dataRow => dataRow.RowState != DataRowState.Detached)
                            .Where(ac => ac.Field<int>("IdObjAccionCorrectiva").Equals(oCorrectivo.Field<int>("IdObjeto")))
                            .ToList();

                        foreach (var oDataRow in oListaResultadoRevisionAccionCorrectiva)
                        {
                            oDataTableResultadoRevisionAccionCorrectiva.Rows.Remove(oDataRow);
                        }

                        // The corrective row is removed only after both link tables have been
                        // cleared, since both filters above read its IdObjeto.
                        dtAccionCorrectiva.Rows.Remove(oCorrectivo);
                    }
                }
                catch (Exception ex)
                {
                    //Hacerle el rollback a un correctivo que era nuevo y se rejecta no debería ejecutar una excepcion
                }
            }
        }

        /// <summary>
        /// Establecemos la fecha primera atencion de la accion correctiva
        /// </summary>
        public void EstablecerFechaPrimeraAtencion(int idAccionCorrectiva)
        {
            // Errors, including a failed cast when fechaasignacion does not hold a DateTime, are
            // swallowed and leave the row as far as the method got.
            try
            {
                // Id 0 is treated as no corrective and does nothing.
                if (idAccionCorrectiva != 0)
                {
                    var correctivo = GetAccionCorrectiva(idAccionCorrectiva);

                    // The sync id is generated before it is known whether any field will be
                    // written, so it is produced even on a call that changes nothing.
                    correctivo.GenerarIDSincroModificacion();

                    // An empty assignment date is set to now and the method stops there. The real
                    // start date is stamped only on a later call. Example: a first call on a fresh
                    // row writes FechaAsignacion only; a second call finds it set, skips that
                    // write and stamps fechaRealInicio.
                    if (correctivo["fechaasignacion"] == DBNull.Value)
                    { 
                        correctivo.SetField("FechaAsignacion", DateTime.Now.ToDMY());

                    }
                    else
                    {
                        // DateTime.MinValue also counts as empty, but unlike DBNull this branch
                        // still goes on to EstablecerFechaInicioReal in the same call.
                        if ((DateTime)correctivo["fechaasignacion"] == DateTime.MinValue)
                        {
                            correctivo.SetField("FechaAsignacion", DateTime.Now.ToDMY());
                        }

                        // Reached whenever the assignment date was non-null on entry, whether it
                        // was just overwritten or was already set.
                        EstablecerFechaInicioReal(idAccionCorrectiva);
                    }
                }
            }
            catch (Exception ex)
            {
            }
        }

        /// <summary>
        /// Establecemos la fecha de inicio real de la accion correctiva
        /// </summary>
        public void EstablecerFechaInicioReal(int idAccionCorrectiva)
        {
            try
            {
                if (idAccionCorrectiva != 0)
                {
                    var correctivo = GetAccionCorrectiva(idAccionCorrectiva);

                    correctivo.GenerarIDSincroModificacion();

                    // Only an empty or MinValue start date is overwritten, so repeated calls keep
                    // the first start time. The boxed Equals matches MinValue only when the column
                    // holds a DateTime.
                    if (correctivo["fechaRealInicio"] == DBNull.Value ||
                        correctivo["fechaRealInicio"].Equals(DateTime.MinValue)
                    )
                    {
                        correctivo.SetField("fechaRealInicio", DateTime.Now.ToDMY());
                        // The state id changes together with the start date, so it is written only
                        // on the call that first fills fechaRealInicio.
                        correctivo.SetField("IdObjEstadoCorrectivo", 2);
                    }
                }
            }
            catch (Exception ex)
            {
            }
        }


        /// <summary>
        /// Establecemos la fecha de fin real de la accion correctiva
        /// </summary>
        public void EstablecerFechaFinReal(int idAccionCorrectiva)
        {
            try
            {
                if (idAccionCorrectiva != 0)
                {
                    var correctivo = GetAccionCorrectiva(idAccionCorrectiva);

                    correctivo.GenerarIDSincroModificacion();

                    // As with the start date, only the first call that finds an empty or MinValue
                    // end date writes it; no state field changes here.
                    if (correctivo["fechaRealFin"] == DBNull.Value ||
                        correctivo["fechaRealFin"].Equals(DateTime.MinValue))
                    {
                        correctivo.SetField("fechaRealFin", DateTime.Now.ToDMY());
                    }
                }
            }
            catch (Exception ex)
            {
            }
        }

        /// <summary>
        /// Método que nos valida si la anomalia referente a esa accion correctiva y esa resolucion esta marcada como resuelta
        /// </summary>
        public bool TieneAnomaliaResueltaAccionCorrectiva(int pIdAccionCorrectiva, int pIdResultadoRevision, string CodigoRevision)
        {
            try
            {
                //Primero verificamos que exista una fila con este idAccionCorrectiva

                var vfila = dtResultadoRevisionAccionCorrectiva.AsEnumerable()
                    .Where(dataRow => dataRow.RowState != DataRowState.Deleted)
                    .Where(dataRow => dataRow.RowState != DataRowState.Detached)
                    .Where(rrac => 
                    rrac.Field<int>("IdObjAccionCorrectiva").Equals(pIdAccionCorrectiva)
                    && rrac.Field<int>("IdObjResultadoRevision").Equals(pIdResultadoRevision))
                    .Count();

                // With no link row for this corrective and result pair, the answer is false
                // without looking at anomalies.
                if (vfila > 0)
                {
                    // Stays 0 when no anomaly row matches, which gives false.
                    byte resuelta = 0;

                    //Si tenemos una fila con esa resolucion ahora verificamos que exista una fila con este idResultadoRevision

                    var filaResuelta = dtResultadoRevisionAnomalia.AsEnumerable()
                        .Where(dataRow => dataRow.RowState != DataRowState.Deleted)
                        .Where(dataRow => dataRow.RowState != DataRowState.Detached)
                        .Where(rra => rra.Field<int>("IdObjResultadoRevision").Equals(pIdResultadoRevision) && rra.Field<string>("CodigoRevision").Equals(CodigoRevision))
                        .FirstOrDefault();

                    // The anomaly row is matched by result id and revision code only, without the
                    // corrective id, and the first match decides.
                    if (filaResuelta != null)
                    {
                        //Si hay una fila obtenemos el valor del campo resuelta
                        resuelta = (byte)filaResuelta["Resuelta"];
                    }

                    // Any non-zero Resuelta counts as resolved. Example: a link row exists and the
                    // anomaly row has Resuelta 1, giving true; Resuelta 0 or no anomaly row gives
                    // false.
                    return resuelta > 0;
                }

                return false;
            }
            catch (Exception ex)
            {
                // Failures reach the caller, for example a Resuelta that is DBNull or not a byte,
                // which fails the unboxing cast.
                throw ex;
            }
        }

        public static bool HayCambiosCorrectivos()
        {
            try
            {
                // Reads the static shared dataset rather than this instance's tables; when no
                // dataset is loaded, it reports no changes.
                if (GestorArchivos.ArchivoDat.Ds != null)
                {
                    // GetChanges returns null when a table has no added, modified or deleted rows,
                    // so any non-null result means pending corrective changes. A table name
                    // missing from the dataset makes the indexer return null, and the exception
                    // that follows ends in false.
                    return GestorArchivos.ArchivoDat.Ds.Tables["AccionCorrectiva"].GetChanges() != null ||
                           GestorArchivos.ArchivoDat.Ds.Tables["AccionCorrectivaMaterial"].GetChanges() != null ||
                           GestorArchivos.ArchivoDat.Ds.Tables["AccionCorrectivaTiempo"].GetChanges() != null ||
                           GestorArchivos.ArchivoDat.Ds.Tables["AccionCorrectivaMaterial"].GetChanges() != null ||
                           GestorArchivos.ArchivoDat.Ds.Tables["AccionCorrectivaEquipamiento"].GetChanges() != null;
                }

                return false;
            }
            catch (Exception ex)
            {
                return false;
            }
        }

        /// <summary>
        /// Obtenemos la fecha primera atencion de la accion correctiva
        /// </summary>
        public string GetFechaPrimeraAtencion(int idAccionCorrectiva)
        {
            // Stays empty for id 0, a missing row, a DBNull date or a placeholder date.
            string fechaFormateada = "";

            try
            {
                if (idAccionCorrectiva != 0)
                {
                    var correctivo = GetAccionCorrectiva(idAccionCorrectiva);
                    if (correctivo != null && correctivo["fechaasignacion"] != DBNull.Value)
                    {
                        try
                        {
                            // Convert.ToDateTime is tried first; if the stored value cannot be
                            // converted, its text is parsed with the ToDateTime extension instead.
                            fechaFormateada = Convert.ToDateTime(correctivo["fechaasignacion"]).ToFullDateHHMMString();
                        }
                        catch (Exception ex)
                        {
                            fechaFormateada = correctivo["fechaasignacion"].ToString().ToDateTime().ToFullDateHHMMString();
                        }

                        // Midnight on the first day of year 1 or year 1900, with or without a time
                        // part, is treated as unset and returned as empty.
                        if (fechaFormateada == "01/01/0001" || fechaFormateada == "01/01/1900" ||
                            fechaFormateada == "01/01/0001 00:00" || fechaFormateada == "01/01/1900 00:00"
                        )
                        { 
                            fechaFormateada = "";
                        }
                    }
                }
                return fechaFormateada;
            }
            catch (Exception ex)
            {
                // No formatted value has been assigned by the time an exception gets here, so the
                // result is empty.
                Consola.WriteLine("Error al obtener la fecha de primera atencion:" + ex.Message);
                return fechaFormateada;
            }
        }   
        
        /// <summary>
        /// Obtenemos la fecha de notificacion de la accion correctiva
        /// </summary>
        public string GetFechaNotificacion(int idAccionCorrectiva)
        {
            // Same pattern as GetFechaPrimeraAtencion applied to fechaNotificacion, with the same
            // fallback parse and the same placeholder dates.
            string fechaFormateada = "";

            try
            {
                if (idAccionCorrectiva != 0)
                {
                    var correctivo = GetAccionCorrectiva(idAccionCorrectiva);
                    if (correctivo != null && correctivo["fechaNotificacion"] != DBNull.Value)
                    {
                        try
                        {
                            fechaFormateada = Convert.ToDateTime(correctivo["fechaNotificacion"]).ToFullDateHHMMString();
                        }
                        catch (Exception ex)
                        {
                            fechaFormateada = correctivo["fechaNotificacion"].ToString().ToDateTime().ToFullDateHHMMString();
                        }

                        if (fechaFormateada == "01/01/0001" || fechaFormateada == "01/01/1900" ||
                            fechaFormateada == "01/01/0001 00:00" || fechaFormateada == "01/01/1900 00:00"
                        )
                        { 
                            fechaFormateada = "";
                        }
                    }
                }
                return fechaFormateada;
            }
            catch (Exception ex)
            {
                Consola.WriteLine("Error al obtener la fecha de notificacion:" + ex.Message);
                return fechaFormateada;
            }
        }



        /// <summary>
        /// Método que obtiene la operacion si fue una baja del equipo relacionado a la accion correctiva en el parametro
        /// </summary>
        /// <param name="pIdObjAccionCorrectiva">IdObjeto de la accion correctiva</param>
        /// <param name="pIdObjEquipamiento">Idobjeto del equipo</param>
        public Boolean TieneBajaEquipo(int pIdObjAccionCorrectiva, int pIdObjEquipamiento)
        {
            try
            {
                bool baja = false;

                // The link row is looked up by both the equipment id and the corrective id in this
                // class's equipment link table, and the first match decides.
                var fila = dtAccionCorrectivaEquipamientos.AsEnumerable()
                    .Where(dataRow => dataRow.RowState != DataRowState.Deleted)
                    .Where(dataRow => dataRow.RowState != DataRowState.Detached)
                    .Where(ace => ace.Field<int>("IdObjEquipamiento").Equals(pIdObjEquipamiento) && ace.Field<int>("IdObjAccionCorrectiva").Equals(pIdObjAccionCorrectiva))
                    .FirstOrDefault();

                // A missing row or a DBNull operacion gives false; the DBNull check keeps
                // operacion non-null for ToLower below.
                if (fila != null && fila["operacion"] != DBNull.Value)
                {
                    String operacion = fila.Field<string>("operacion");

                    // The comparison ignores case and surrounding spaces, so " Baja " counts as a
                    // removal while "ubicacion" does not.
                    if (operacion.ToLower().Trim() == "baja")
                    {
                        baja = true;
                    }
                }

                return baja;
            }
            catch (Exception ex)
            {
                throw ex;
            }


        }

        /// <summary>
        /// Método que actualiza la operacion (baja o ubicacion del equipo)
        /// <param name="pIdObjAccionCorrectiva">IdObjeto de la accion correctiva</param>
        /// <param name="pIdObjEquipamiento">Idobjeto del equipo</param>
        /// <param name="operacion">Operación que se realizó al final de la accion correctiva "baja" o "ubicacion"</param>
        /// <param name="pMotivoBaja">Motivo de la baja alcanzada</param>
        /// </summary>
        public void ActualizarOperacion(int pIdObjAccionCorrectiva, int pIdObjEquipamiento, string operacion,
            string pMotivoBaja = "")
        {
            lock (lockObject)
            {
                try
                {
                    // Same lookup as in TieneBajaEquipo; with no matching link row, nothing is
                    // written and no date is stamped.
                    var fila = dtAccionCorrectivaEquipamientos.AsEnumerable()
                        .Where(dataRow => dataRow.RowState != DataRowState.Deleted)
                        .Where(dataRow => dataRow.RowState != DataRowState.Detached)
                        .Where(ace => ace.Field<int>("IdObjEquipamiento").Equals(pIdObjEquipamiento) &&
                                      ace.Field<int>("IdObjAccionCorrectiva").Equals(pIdObjAccionCorrectiva))
                        .FirstOrDefault();

                    // A matching row also triggers EstablecerFechaPrimeraAtencion inside the lock,
                    // which may stamp the corrective's assignment date and real start date as
                    // well.
                    if (fila != null)
                    {
                        fila.GenerarIDSincroModificacion();

                        fila.SetField("operacion", operacion);
                        // motivo_baja is always overwritten, so a call that omits pMotivoBaja,
                        // such as one recording "ubicacion", clears any earlier reason.
                        fila.SetField("motivo_baja", pMotivoBaja);

                        //Establecemos la fecha de primera atencion
                        EstablecerFechaPrimeraAtencion(pIdObjAccionCorrectiva);
                    }
                }
                catch (Exception ex)
                {
                    throw ex;
                }
            }

        }

        /// <summary>
        /// Método que obtiene la operacion relacionada a la accion correctiva y al equipo
        /// </summary>
        /// <param name="pIdAccionCorrectiva">IdObjeto de la accion correctiva</param>
        /// <param name="pIdEquipo">Idobjeto del equipo</param>
        public string GetOperacionEquipo(int pIdAccionCorrectiva, int pIdEquipo)
        {
            try
            {
                string operacion = "";

                // The join requires a non-Deleted corrective row with that IdObjeto as well as the
                // link row, so a link whose corrective row is Deleted or absent yields an empty
                // string.
                var fila = (from ac in dtAccionCorrectiva.AsEnumerable()
                    where !ac.RowState.Equals(DataRowState.Deleted)
                    join ace in dtAccionCorrectivaEquipamientos.AsEnumerable()
                            .Where(dataRow => !dataRow.RowState.Equals(DataRowState.Deleted))
                        on ac.Field<int>("IdObjeto") equals ace.Field<int>("IdObjAccionCorrectiva")
                    where ac.Field<int>("IdObjeto").Equals(pIdAccionCorrectiva) &&
                          ace.Field<int>("IdObjEquipamiento").Equals(pIdEquipo)
                    select ace).FirstOrDefault();

                if (fila != null)
                {
                    // Field<string> gives null for a DBNull operacion, so a matched row with no
                    // operation returns null rather than the empty default.
                    operacion = fila.Field<string>("operacion");
                }

                return operacion;
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }
    }

    /// <summary>
    /// Lets code call GenerarIDSincroModificacion directly on a row; every call in this file
    /// discards the string it returns.
    /// </summary>
    public static class DataRowSincroExtensions
    {
        /// <summary>
        /// Global.GenerarIDSincroModificacion as a call on the row.
        /// </summary>
        public static string GenerarIDSincroModificacion(this DataRow pFila)
        {
            return Global.GenerarIDSincroModificacion(pFila);
        }
    }
}
