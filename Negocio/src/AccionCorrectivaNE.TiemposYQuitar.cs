/*
 * Keeps the in-memory tables that hang off a corrective action (linked equipment, time entries,
 * materials, and links to revision results) in step when items are finished, timed or removed.
 * Rows are found with LINQ over the DataTables, skipping Deleted and Detached rows, or by primary
 * key with Rows.Find. Edited and added rows are stamped through the Global sync helpers. Rows that
 * already exist are given a fresh id_sincro and have AcceptChanges called before Delete, so they
 * stay in the table as Deleted; rows still in Added state are simply dropped by Delete. Time
 * entries can be forwarded in minutes to the time-recording component, depending on configuration.
 * Removed materials reverse the consumed units in the material forecast and can register a stock
 * movement.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using BaseNegocio;
using Entidades;

namespace Negocio
{
    public partial class AccionCorrectivaNE : BaseNE<AccionCorrectiva>
    {

        #region Métodos Específicos

        /// <summary>
        /// Sets the finished flag on the equipment row that links this action and equipment, then
        /// pushes the same flag to every anomaly of the action for that equipment, and finally
        /// calls EstablecerFechaPrimeraAtencion. Nothing happens when no live link row matches.
        /// </summary>
        public void ActualizarTerminado(int pIdObjAccionCorrectiva, int pIdObjEquipamiento, Byte terminado)
        {
            // AgregarTiempo and EditarTiempo share this lock; GetTerminado and the Quitar methods
            // run without it.
            lock (lockObject)
            {
                try
                {
                    ZonaDetalleAnomaliaNE oZonaDetalleAnomaliaNE = new ZonaDetalleAnomaliaNE();

                    // The RowState filter has to come before the Field reads, because reading a
                    // field of a Deleted row throws DeletedRowInaccessibleException. If there are
                    // duplicate links, only the first is used.
                    DataRow dataRow = dtAccionCorrectivaEquipamientos.AsEnumerable()
                        .Where(dataRow1 => (dataRow1.RowState != DataRowState.Deleted && dataRow1.RowState != DataRowState.Detached))
                    .Where(ace => ace.Field<int>("IdObjEquipamiento").Equals(pIdObjEquipamiento) &&
                        ace.Field<int>("IdObjAccionCorrectiva").Equals(pIdObjAccionCorrectiva))
                    .FirstOrDefault();

                    if (dataRow != null)
                    {
                        // The row is marked for sync as modified before the flag changes; the sync
                        // id this returns is not needed here.
                        Global.GenerarIDSincroModificacion(dataRow);

                        dataRow.SetField<Byte>("terminado", terminado);

                        // Each anomaly row of the action gives its IdObjResultadoRevision. For
                        // example, terminado 1 with anomalies 7 and 9 gives two calls, (7,
                        // equipment, 1) and (9, equipment, 1).
                        List<DataRow> listAnomalias = GetAnomaliasAccionCorrectiva(pIdObjAccionCorrectiva);

                        foreach (DataRow anomalia in listAnomalias)
                        {
                            int pIdObjResultadoRevision = anomalia.Field<int>("IdObjResultadoRevision");

                            oZonaDetalleAnomaliaNE.ActualizarEstadoAnomalia(pIdObjResultadoRevision, pIdObjEquipamiento, terminado);
                        }

                        // Runs only when the link row was found, after all anomalies have been
                        // updated.
                        EstablecerFechaPrimeraAtencion(pIdObjAccionCorrectiva);
                    }
                }
                catch (Exception ex)
                {
                    // Rethrows the exception to the caller; the lock is released as it leaves the
                    // lock block.
                    throw ex;
                }
            }

        }

        /// <summary>
        /// Returns the stored finished flag for the action/equipment link. It returns 0 both when
        /// no live link row exists and when the column holds DBNull, so callers cannot tell those
        /// two cases apart.
        /// </summary>
        public Byte GetTerminado(int pIdObjAccionCorrectiva, int pIdObjEquipamiento)
        {
            try
            {
                Byte terminado = 0;

                DataRow dataRow = dtAccionCorrectivaEquipamientos.AsEnumerable()
                    .Where(dataRow1 => (dataRow1.RowState != DataRowState.Deleted && dataRow1.RowState != DataRowState.Detached))
                    .Where(ace => ace.Field<int>("IdObjEquipamiento").Equals(pIdObjEquipamiento) &&
                        ace.Field<int>("IdObjAccionCorrectiva").Equals(pIdObjAccionCorrectiva))
                    .FirstOrDefault();

                if (dataRow != null)
                {
                    // This check is needed because Field<byte> on a DBNull value throws
                    // InvalidCastException instead of returning 0.
                    if (dataRow["terminado"] != DBNull.Value && dataRow["terminado"] != null)
                    {
                        terminado = dataRow.Field<byte>("terminado");
                    }
                    else
                    {
                        terminado = 0;
                    }
                }

                return terminado;
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Creates a time entry for the action and adds it to dtAccionCorrectivaTiempo. When the
        /// configuration for this order type is 3, it also forwards the normal and extra hours, as
        /// minutes, to the time-recording component. The whole method runs under lockObject.
        /// </summary>
        public void AgregarTiempo(DateTime pFecha, int pIdObjAccionCorrectiva, string pDescripcionTrabajo,
            double pHoras, double pHorasextra, int idObjTipoAccion, int pIdTecnico, string pObservaciones = "", int pIdTipoHorario = 0)
        {

            DataRow dataRow = null;
            lock (lockObject)
            {
                try
                {

                    dataRow = dtAccionCorrectivaTiempo.NewRow();

                    int idTiempo = 0;

                    // A single new id is written to IdObjeto, IdCliente and IdServer, so a freshly
                    // added entry carries the same number in all three.
                    idTiempo = dtAccionCorrectivaTiempo.NewId();

                    dataRow.SetField<int>("IdObjeto", idTiempo);

                    dataRow.SetField<int>("IdCliente", idTiempo);

                    dataRow.SetField<int>("IdServer", idTiempo);

                    dataRow.SetField<int>("IdObjAccionCorrectiva", pIdObjAccionCorrectiva);

                    dataRow.SetField<DateTime>("fecha", pFecha);

                    dataRow.SetField<int>("IdObjTipoAccion", idObjTipoAccion);

                    dataRow.SetField<string>("descripciontrabajo", pDescripcionTrabajo);

                    dataRow.SetField<double>("horasnormales", pHoras);

                    dataRow.SetField<double>("horasextra", pHorasextra);

                    dataRow.SetField<int>("IdObjTecnico", pIdTecnico);

                    // With the default of 0, idObjTipoHorario keeps its column default rather than
                    // being set to 0.
                    if (pIdTipoHorario != 0)
                    {
                        dataRow.SetField<int>("idObjTipoHorario", pIdTipoHorario);
                    }

                    // The sync id is created before the row is added and is handed to
                    // ArrastrarTiemposTrabajoDuracion below, so the forwarded detail carries the
                    // same sync id as this entry.
                    String id_sincro = Global.GenerarIDSincroAlta(dataRow);

                    dtAccionCorrectivaTiempo.Rows.Add(dataRow);

                    // The action must exist in the action table; its order type, centre, equipment
                    // type and code drive the forwarding below.
                    DataRow accionCorrectiva = GetAccionCorrectiva(pIdObjAccionCorrectiva);
                    int tipoOT = accionCorrectiva.Field<int>("tipoordentrabajo");
                    int idCentro = accionCorrectiva.Field<int>("IdObjCentro");
                    int idTipoEquipamiento= accionCorrectiva.Field<int>("IdObjTipoEquipamiento");
                    string codigoOT = accionCorrectiva.Field<string>("codigo");
                    ConfigApp config = oConfigNE.Get();


                    // An order type of 1 maps to document type 101 and reads
                    // tipoRegistroTiempoTrabajoCorrectivo. Any other value maps to 102 and reads
                    // tipoRegistroTiempoTrabajoInstalacion. Forwarding happens only when the
                    // setting read is 3. For example, type 2 with the installation setting at 3
                    // gives 102 with forwarding on.
                    Boolean ConfigTiempoOT = false;
                    int tipoOTprivoLorConfig = 101;

                    if (tipoOT == 1)
                    {
                        tipoOTprivoLorConfig = 101;
                        if (config.tipoRegistroTiempoTrabajoCorrectivo == 3)
                        {
                            ConfigTiempoOT = true;
                        }
                    }
                    else
                    {
                        tipoOTprivoLorConfig = 102;
                        if (config.tipoRegistroTiempoTrabajoInstalacion == 3)
                        {
                            ConfigTiempoOT = true;
                        }
                    }

                    //Intentamos arrastrar tiempo, si es configurado de esta manera
                    if (ConfigTiempoOT)
                    {
                        // Hours become minutes before forwarding: 1.5 normal hours is sent as 90.
                        // The first work type with Extraordinaria=0 is used. The constant 3 is the
                        // same value QuitarTiempo later passes to GetIdsDetalleRegistroTiempo to
                        // find these details by idTiempo.
                        if (pHoras != 0)
                        {
                            //Arrastramos la duración en minutos, recuperando un tipo de trabajo adecuado (el más prioritario para nuestro caso es el que no es de tipo extras)
                            List<TipoTrabajoRegistroTiempoTrabajo> listTipos = oTipoTrabajoTiemposNE.GetAll("Extraordinaria=0");
                            if (listTipos.Count > 0)
                            {
                                TipoTrabajoRegistroTiempoTrabajo tipo = listTipos[0];
                                oRegistroTiempoTrabajoNE.ArrastrarTiemposTrabajoDuracion(codigoOT, tipoOTprivoLorConfig, idCentro, pHoras * 60, 3, idTiempo, id_sincro, pFecha, pIdTipoHorario, tipo.IdObjeto, 0, idTipoEquipamiento, pIdTecnico);
                            }
                            else
                            {
                                // When this is thrown, the new time row has already been added to
                                // the table, and it stays there when the exception reaches the
                                // caller.
                                throw new Exception("No esta definido un tipo de trabajo para horas normales para el registro de tiempos");
                            }
                        }

                        // Normal and extra hours are forwarded independently. An entry with 2
                        // normal and 1 extra hours makes two calls, 120 and 60 minutes, with the
                        // same idTiempo and sync id.
                        if (pHorasextra != 0)
                        {
                            //Arrastramos la duración en minutos, recuperando un tipo de trabajo de horas extras
                            List<TipoTrabajoRegistroTiempoTrabajo> listTipos = oTipoTrabajoTiemposNE.GetAll("Extraordinaria=1");
                            if (listTipos.Count > 0)
                            {
                                TipoTrabajoRegistroTiempoTrabajo tipo = listTipos[0];
                                oRegistroTiempoTrabajoNE.ArrastrarTiemposTrabajoDuracion(codigoOT, tipoOTprivoLorConfig, idCentro,  pHorasextra * 60, 3, idTiempo, id_sincro, pFecha, pIdTipoHorario, tipo.IdObjeto, 0, idTipoEquipamiento, pIdTecnico);
                            }
                            else
                            {
                                throw new Exception("No esta definido un tipo de trabajo para horas extras para el registro de tiempos");
                            }
                        }
                    }
                }
                catch (Exception ex)
                {

                    throw ex;
                }
            }
        }

        /// <summary>
        /// Overwrites an existing time entry, found by the table's primary key, and then repeats
        /// the same optional forwarding as AgregarTiempo, using the existing id and a new
        /// modification sync id. An unknown pIdTiempo does nothing. Runs under lockObject.
        /// </summary>
        public void EditarTiempo(DateTime fecha, int pIdTiempo, int pIdObjAccionCorrectiva, string pDescripcionTrabajo,
            double pHoras, double pHorasextra, int idObjTipoAccion, int pIdTecnico, string pObservaciones = "", int pIdTipoHorario = 0)
        {

            DataRow dataRow = null;
            lock (lockObject)
            {

                try
                {

                int idTecnico = DataProvider.IdObjTecnico;

                   
                    if (dtAccionCorrectivaTiempo.Rows.Contains(pIdTiempo))
                    {
               

                        dataRow = dtAccionCorrectivaTiempo.Rows.Find(pIdTiempo);

                        // The modification sync id is taken before the field changes and is passed
                        // on to the forwarded detail.
                        string id_sincro = Global.GenerarIDSincroModificacion(dataRow);
                    
                        // BeginEdit and EndEdit group the field changes into one edit. CancelEdit
                        // in the catch discards proposed values that have not yet been committed
                        // by EndEdit.
                        dataRow.BeginEdit();

                        dataRow.SetField<int>("IdObjAccionCorrectiva", pIdObjAccionCorrectiva);
                        
                        dataRow.SetField<DateTime>("fecha", fecha);

                        dataRow.SetField<int>("IdObjTipoAccion", idObjTipoAccion);

                        dataRow.SetField<string>("descripciontrabajo", pDescripcionTrabajo);

                        dataRow.SetField<double>("horasnormales", pHoras);

                        dataRow.SetField<double>("horasextra", pHorasextra);
                    
                        dataRow.SetField<int>("IdObjTecnico", pIdTecnico);

                        // As when adding, a zero schedule type leaves the stored idObjTipoHorario
                        // unchanged.
                        if (pIdTipoHorario != 0)
                        {
                            dataRow.SetField<int>("idObjTipoHorario", pIdTipoHorario);
                        }

                        dataRow.EndEdit();

                        // The action is looked up by the new pIdObjAccionCorrectiva, so if an
                        // entry is moved to another action, that action's order type and
                        // configuration decide the forwarding.
                        DataRow accionCorrectiva = GetAccionCorrectiva(pIdObjAccionCorrectiva);
                        int tipoOT = accionCorrectiva.Field<int>("tipoordentrabajo");
                        int idCentro = accionCorrectiva.Field<int>("IdObjCentro");
                        int idTipoEquipamiento = accionCorrectiva.Field<int>("IdObjTipoEquipamiento");
                        string codigoOT = accionCorrectiva.Field<string>("codigo");

                        ConfigApp config = oConfigNE.Get();

                        // Same mapping as when adding: order type 1 goes with 101 and the
                        // corrective setting, anything else with 102 and the installation setting,
                        // and only a setting of 3 turns forwarding on.
                        Boolean ConfigTiempoOT = false;

                        int tipoOTprivoLorConfig = 101;

                        if (tipoOT == 1)
                        {
                            tipoOTprivoLorConfig = 101;
                            if (config.tipoRegistroTiempoTrabajoCorrectivo == 3)
                            {
                                ConfigTiempoOT = true;
                            }
                        }
                        else
                        {
                            tipoOTprivoLorConfig = 102;
                            if (config.tipoRegistroTiempoTrabajoInstalacion == 3)
                            {
                                ConfigTiempoOT = true;
                            }
                        }

                        //Intentamos arrastrar tiempo, si es configurado de esta manera
                        if (ConfigTiempoOT)
                        {
                            // Forwards the new hours as minutes under the existing entry id. For
                            // example, 0.25 hours is sent as 15.
                            if (pHoras != 0)
                            {
                                // Que no sea extra
                                //Arrastramos la duración en minutos, recuperando un tipo de trabajo adecuado (el más prioritario para nuestro caso es el que no es de tipo extras)
                                List<TipoTrabajoRegistroTiempoTrabajo> listTiposNormales = oTipoTrabajoTiemposNE.GetAll("Extraordinaria=0");
                                if (listTiposNormales.Count > 0)
                                {
                                    TipoTrabajoRegistroTiempoTrabajo tipo = listTiposNormales[0];
                                    oRegistroTiempoTrabajoNE.ArrastrarTiemposTrabajoDuracion(codigoOT, tipoOTprivoLorConfig, idCentro,
                                        pHoras * 60, 3, pIdTiempo, id_sincro, fecha, pIdTipoHorario, tipo.IdObjeto, 0, idTipoEquipamiento, pIdTecnico);
                                }
                                else
                                {
                                    throw new Exception("No esta definido un tipo de trabajo para horas normales para el registro de tiempos");
                                }
                            }

                            // Extra hours use the first work type with Extraordinaria=1 and are
                            // forwarded separately from normal hours.
                            if (pHorasextra != 0)
                            {
                                //Es extra
                                //Arrastramos la duración en minutos, recuperando un tipo de trabajo de horas extras
                                List<TipoTrabajoRegistroTiempoTrabajo> listTiposExtras = oTipoTrabajoTiemposNE.GetAll("Extraordinaria=1");
                                if (listTiposExtras.Count > 0)
                                {
                                    TipoTrabajoRegistroTiempoTrabajo tipo = listTiposExtras[0];
                                    oRegistroTiempoTrabajoNE.ArrastrarTiemposTrabajoDuracion(codigoOT, tipoOTprivoLorConfig, idCentro,
                                        pHorasextra * 60, 3, pIdTiempo, id_sincro, fecha, pIdTipoHorario, tipo.IdObjeto, 0, idTipoEquipamiento, pIdTecnico);
                                }
                                else
                                {
                                    throw new Exception("No esta definido un tipo de trabajo para horas extras para el registro de tiempos");
                                }
                            }
                        }

                    }

                }
                catch (Exception ex)
                {
                    dataRow.CancelEdit();
                    throw ex;
                }
            }
        }

        /// <summary>
        /// Removes one equipment link by its primary key. When a revision code is given, it also
        /// deletes the links between this action and the anomaly results of that equipment under
        /// that code. Finally it lowers the action's TotalEquipos by one. An unknown key does
        /// nothing.
        /// </summary>
        public void QuitarEquipo(int pIdObjAccionCorrectivaEquipo, string pCodigoRevision = "")
        {
            try
            {
                if (dtAccionCorrectivaEquipamientos.Rows.Contains(pIdObjAccionCorrectivaEquipo))
                {
                    DataRow dataRow = dtAccionCorrectivaEquipamientos.Rows.Find(pIdObjAccionCorrectivaEquipo);

                    if (dataRow != null)
                    {
                        // The action and equipment ids are read before Delete, because a Deleted
                        // row's current values can no longer be read.
                        int idObjAccionCorrectiva = dataRow.Field<int>("IdObjAccionCorrectiva");

                        DataRow dataRowOT = GetAccionCorrectiva(idObjAccionCorrectiva);

                        int idEquipamiento = dataRow.Field<int>("IdObjEquipamiento");
                        int idObjeto = dataRow.Field<int>("IdObjeto");

                        // A link row still in Added state is removed from the table outright; any
                        // other row stays in the table marked Deleted.
                        dataRow.Delete();

                        // With the default empty code, the related result links are left
                        // untouched.
                        if (pCodigoRevision != "")
                        {
                            // Collects the ids of live anomaly results for this equipment under
                            // the given revision code. For example, results 11 and 12 mean that
                            // every live link pointing to 11 or 12 is removed.
                            int[] listResultadoRevisionID = dtResultadoRevisionAnomalia.AsEnumerable()
                                .Where(dataRow1 => (dataRow1.RowState != DataRowState.Deleted && dataRow1.RowState != DataRowState.Detached))
                                .Where(rra => rra.Field<int>("IdObjEquipamiento").Equals(idEquipamiento)
                                        && rra.Field<string>("CodigoRevision").Equals(pCodigoRevision))
                                .Select(rra => rra.Field<int>("IdObjeto")).ToArray();

                            // ToList takes a snapshot of the rows first. Deleting an Added row
                            // removes it from the Rows collection, which would break a lazy
                            // enumeration over that collection.
                            var listResultadoRevisionAccionCorrectiva = dtResultadoRevisionAccionCorrectiva.AsEnumerable()
                                .Where(dataRow1 => (dataRow1.RowState != DataRowState.Deleted && dataRow1.RowState != DataRowState.Detached))
                                .Where(rra => listResultadoRevisionID.Contains(rra.Field<int>("IdObjResultadoRevision")))
                                .ToList();

                          
                            foreach (DataRow resultadoRevisionAccionCorrectiva in listResultadoRevisionAccionCorrectiva)
                            {
                                int idObjeto1 = resultadoRevisionAccionCorrectiva.Field<int>("IdObjeto");

                                // A persisted link gets a new GUID in id_sincro, when that column
                                // exists, and AcceptChanges, so the Deleted row's original
                                // version, which is what a Deleted row still exposes, holds that
                                // GUID.
                                if (resultadoRevisionAccionCorrectiva.RowState != DataRowState.Added)
                                {
                                    if (dtResultadoRevisionAccionCorrectiva.Columns.Contains("id_sincro"))
                                    {
                                        resultadoRevisionAccionCorrectiva["id_sincro"] = Guid.NewGuid();
                                    }
                        
                                    resultadoRevisionAccionCorrectiva.AcceptChanges();
                                }

                                resultadoRevisionAccionCorrectiva.Delete();
                            }
                          }

                        if (dataRowOT != null)
                        {
                            // A DBNull count is treated as 0 before the decrement, so 3 becomes 2
                            // and DBNull becomes -1. Any exception here is swallowed, so the
                            // removal stands even if the count cannot be updated.
                            int totalEquipos = 0;
                            try
                            {
                                if (dataRowOT["TotalEquipos"] != DBNull.Value)
                                {
                                    totalEquipos = dataRowOT.Field<int>("TotalEquipos");
                                }
                                totalEquipos--;
                                dataRowOT.SetField<int>("TotalEquipos", totalEquipos);
                            }
                            catch (Exception)
                            {

                            }
                        }
                    }

                }
            }
            catch (Exception ex)
            {

                throw ex;
            }
        }

        /// <summary>
        /// Removes the equipment link for this action and equipment pair, stamping and accepting it
        /// first when it is already persisted. Result links for the revision code are deleted only
        /// when ZonaDetalleAnomaliaNE agrees to remove the anomaly. TotalEquipos is decremented as
        /// in the other overload. It returns true whether or not a link was found; failures surface
        /// as exceptions.
        /// </summary>
        public Boolean QuitarEquipo(int pIdObjAccionCorrectiva, int pIdEquipamiento, string pCodigoRevision = "")
        {
            try
            {
                ZonaDetalleAnomaliaNE oZonaDetalleAnomaliaNE = new ZonaDetalleAnomaliaNE();

                DataRow dataRow = dtAccionCorrectivaEquipamientos.AsEnumerable()
                    .Where(dataRow1 => (dataRow1.RowState != DataRowState.Deleted && dataRow1.RowState != DataRowState.Detached))
                    .Where(acm => acm.Field<int>("IdObjEquipamiento").Equals(pIdEquipamiento)
                        && acm.Field<int>("IdObjAccionCorrectiva").Equals(pIdObjAccionCorrectiva))
                    .FirstOrDefault();

                if (dataRow != null)
                {
                    DataRow dataRowOT = GetAccionCorrectiva(pIdObjAccionCorrectiva);
                    int idObjeto = dataRow.Field<int>("IdObjeto");

                    // Unlike the key-based overload, this one also gives the equipment row itself
                    // a new id_sincro and accepts it before deleting it.
                    if (dataRow.RowState != DataRowState.Added)
                    {
                        if (dtAccionCorrectivaEquipamientos.Columns.Contains("id_sincro"))
                        {
                            dataRow["id_sincro"] = Guid.NewGuid();
                        }

                        dataRow.AcceptChanges();
                    }

                    dataRow.Delete();


                    if (pCodigoRevision != "")
                    {
                        // Same lookup as the other overload: ids of live anomaly results for this
                        // equipment under the revision code.
                        Int32[] listResultadoRevisionID = dtResultadoRevisionAnomalia.AsEnumerable()
                            .Where(dataRow1 => (dataRow1.RowState != DataRowState.Deleted && dataRow1.RowState != DataRowState.Detached))
                            .Where(rra => rra.Field<int>("IdObjEquipamiento").Equals(pIdEquipamiento)
                                    && rra.Field<string>("CodigoRevision").Equals(pCodigoRevision))
                            .Select(rra => rra.Field<int>("IdObjeto")).ToArray();

                        List<DataRow> listResultadoRevisionAccionCorrectiva = dtResultadoRevisionAccionCorrectiva.AsEnumerable()
                            .Where(dataRow1 => (dataRow1.RowState != DataRowState.Deleted && dataRow1.RowState != DataRowState.Detached))
                            .Where(rra => listResultadoRevisionID.Contains(rra.Field<int>("IdObjResultadoRevision")))
                            .ToList();


                        foreach (DataRow resultadoRevisionAccionCorrectiva in listResultadoRevisionAccionCorrectiva)
                        {
                            int idObjResultadoRevision = resultadoRevisionAccionCorrectiva.Field<int>("IdObjResultadoRevision");
                            // Each result link is deleted only when QuitarAnomalia returns true
                            // for that result and equipment; links it refuses stay as they are.
                            if (oZonaDetalleAnomaliaNE.QuitarAnomalia(idObjResultadoRevision, pIdEquipamiento))
                            {
                                if (resultadoRevisionAccionCorrectiva.RowState != DataRowState.Added)
                                {
                                    if (dtResultadoRevisionAccionCorrectiva.Columns.Contains("id_sincro"))
                                    {
                                        resultadoRevisionAccionCorrectiva["id_sincro"] = Guid.NewGuid();
                                    }
                        
                                    resultadoRevisionAccionCorrectiva.AcceptChanges();
                                }
                                resultadoRevisionAccionCorrectiva.Delete();
                            }
                        }
                    }

                    // A DBNull count counts as 0, so it becomes -1. Failures while updating the
                    // count are ignored.
                    if (dataRowOT != null)
                    {
                        int totalEquipos = 0;
                        try
                        {
                            if (dataRowOT["TotalEquipos"] != DBNull.Value)
                            {
                                totalEquipos = dataRowOT.Field<int>("TotalEquipos");
                            }
                            totalEquipos--;
                            dataRowOT.SetField<int>("TotalEquipos", totalEquipos);
                        }
                        catch (Exception)
                        {

                        }
                    }
                }

                // Also returned when no matching link existed.
                return true;
            }
            catch (Exception ex)
            {

                throw ex;
            }
        }
        /// <summary>
        /// Removes a material line by its primary key and undoes its effect on the action's
        /// material forecast. When SyncroprivoLor is 1 and the technician has a warehouse, it also
        /// updates kit components, registers a stock movement carrying the line's lots, and removes
        /// the pending-changes file.
        /// </summary>
        public void QuitarMaterial(int pIdObjAccionCorrectivaMaterial)
        {
            try
            {
                int idMovimientoStockComponenteKit = 0;



                if (dtAccionCorrectivaMaterial.Rows.Contains(pIdObjAccionCorrectivaMaterial))
                {
                    DataRow dataRow = dtAccionCorrectivaMaterial.Rows.Find(pIdObjAccionCorrectivaMaterial);

                    if (dataRow != null)
                    {
                        int idObjeto = dataRow.Field<int>("IdObjeto");
                        // A persisted material row gets a new id_sincro, when that column exists,
                        // and AcceptChanges, so after Delete it is kept as a Deleted row carrying
                        // that value.
                        if (dataRow.RowState != DataRowState.Added)
                        {
                            if (dtAccionCorrectivaMaterial.Columns.Contains("id_sincro"))
                            {
                                dataRow["id_sincro"] = Guid.NewGuid();
                            }
                        
                            dataRow.AcceptChanges();
                        }

                        // Product, quantity and action are read before Delete, because a Deleted
                        // row's fields can no longer be read.
                        string idObjProducto = dataRow.Field<string>("IdObjProducto");

                        double cantidad = dataRow.Field<double>("Cantidad");

                        int idObjAccionCorrectiva = dataRow.Field<int>("IdObjAccionCorrectiva");


                        dataRow.Delete();

                        //Actualizarmos stock en la Prevision
                        DataRow drAccionCorrectiva = dtAccionCorrectiva.Rows.Find(idObjAccionCorrectiva);
                        // The action row found by Rows.Find must exist, since its codigo and other
                        // fields are read without a null check.
                        MaterialPrevisionEntidadListadoNE sMPEacNE = new MaterialPrevisionEntidadListadoNE();

                        // Consumption is reversed by passing the negated quantity: a line of 4
                        // units reports -4.
                        string materialPrevisionEntidadStatusError = sMPEacNE.ActualizarUnidadesConsumidas(idObjProducto, drAccionCorrectiva.Field<string>("codigo"), -1 * cantidad);

                        int idMaterialPrevisionEntidad = sMPEacNE.GetIdMaterialPrevisionEntidadAccionCorrectiva(idObjAccionCorrectiva, idObjProducto);

                        //Si esta habilitada la configuracion esataria del stockmovil de la app para esto
                        if (oConfig.SyncroprivoLor == 1 && TecnicoNE.TieneAlmacen())
                        {
                            MovimientosStockNE sMSNE = new MovimientosStockNE();
                            LoteNsDocumentoMaterialNE sLSNE = new LoteNsDocumentoMaterialNE();
                            // Order type 1 maps to document type 101, and any other value to 102,
                            // matching the time-entry mapping.
                            int tipoOT = 0;
                            int tipoOTEntidad = drAccionCorrectiva.Field<int>("tipoOrdenTrabajo");

                           


                            if (tipoOTEntidad == 1)
                            {
                                tipoOT = 101;
                            }
                            else
                            {
                                tipoOT = 102;
                            }

                            // The lot codes and quantities are built as parallel arrays in the
                            // same order. Rows (L1, 2) and (L2, 3) give ["L1", "L2"] and [2, 3].
                            List<DataRow> listaLotesCantidad = sLSNE.GetLotesDocumento(idObjProducto, drAccionCorrectiva.Field<int>("IdObjeto"), tipoOT);

                            string[] ListaLotes = listaLotesCantidad.Select(l => l.Field<string>("CodigoLote")).ToList().ToArray();
                            double[] ListaCantidades = listaLotesCantidad.Select(l => l.Field<double>("Cantidad")).ToList().ToArray();

                            //Kit

                            StockMovilNE sSMNE = new StockMovilNE();
                            string sErrorMensage = "";
                            // The kit update fills idMovimientoStockComponenteKit, which the
                            // movement below receives. A non-empty error message aborts the
                            // method, but only after the material row has already been deleted and
                            // the forecast units reversed.
                            sSMNE.ActualizarComponentesKitPedidoVenta(idObjProducto, drAccionCorrectiva.Field<string>("Codigo"), tipoOT, ref idMovimientoStockComponenteKit, ref sErrorMensage);

                            if (!string.IsNullOrEmpty(sErrorMensage))
                            {
                                throw new Exception(sErrorMensage);
                            }

                            // The movement is keyed by the material line id and carries the lot
                            // arrays, with the last flag pair set to false, true.
                            sMSNE.AgregarMovimiento(idObjProducto, cantidad, drAccionCorrectiva.Field<int>("IdObjeto"), drAccionCorrectiva.Field<string>("Codigo"), tipoOT, pIdObjAccionCorrectivaMaterial, "", 0, ListaLotes, ListaCantidades, false, true, idMaterialPrevisionEntidad, drAccionCorrectiva.Field<int>("IdObjCentro"), idMovimientoStockComponenteKit);

                            //IDSINCRO con archivo
                            GestorArchivos.EliminarArchivoCambiosPendientes(DataProvider.IdObjTecnico, "",true);
                        }

                        //Fin actualizamos stock en la prevision
                    }
                }

            }
            catch (Exception ex)
            {

                // Rethrows to the caller. Changes made before the failure are not rolled back
                // here.
                throw ex;
            }
        }
        /// <summary>
        /// Removes the first live material line for this product on the action, reverses its
        /// forecast consumption, and, under the same configuration and warehouse check, updates kit
        /// components and registers a stock movement without lot arrays. If a kit movement was
        /// produced, it then rejects the pending changes of the kit component table.
        /// </summary>
        public void QuitarMaterial(int pIdObjAccionCorrectiva, string pIdObjProducto)
        {
            try
            {
                Double cantidad = 0;
                int idMovimientoStockComponenteKit = 0;


                // If several live lines share the product, only the first one found is removed.
                DataRow dataRow = dtAccionCorrectivaMaterial.AsEnumerable()
                    .Where(dataRow1 => (dataRow1.RowState != DataRowState.Deleted && dataRow1.RowState != DataRowState.Detached))
                    .Where(acm => acm.Field<string>("IdObjProducto").Equals(pIdObjProducto)
                        && acm.Field<int>("IdObjAccionCorrectiva").Equals(pIdObjAccionCorrectiva))
                    .FirstOrDefault();

                if (dataRow != null)
                {
                    int idObjeto = dataRow.Field<int>("IdObjeto");
                    // The quantity is captured before Delete; it is needed for both the forecast
                    // reversal and the stock movement.
                    cantidad = dataRow.Field<Double>("Cantidad");

                    if (dataRow.RowState != DataRowState.Added)
                    {
                        if (dtAccionCorrectivaMaterial.Columns.Contains("id_sincro"))
                        {
                            dataRow["id_sincro"] = Guid.NewGuid();
                        }
                        
                        dataRow.AcceptChanges();
                    }

                    dataRow.Delete();

                    //Actualizarmos stock en la Prevision
                    DataRow drAccionCorrectiva = dtAccionCorrectiva.Rows.Find(pIdObjAccionCorrectiva);
                    MaterialPrevisionEntidadListadoNE sMPEacNE = new MaterialPrevisionEntidadListadoNE();

                    // As in the key-based overload, the consumed units are reduced by the negated
                    // quantity.
                    string materialPrevisionEntidadStatusError = sMPEacNE.ActualizarUnidadesConsumidas(pIdObjProducto, drAccionCorrectiva.Field<string>("codigo"), -1 * cantidad);

                    int idMaterialPrevisionEntidad = sMPEacNE.GetIdMaterialPrevisionEntidadAccionCorrectiva(pIdObjAccionCorrectiva, pIdObjProducto);

                    //Si esta habilitada la configuracion esataria del stockmovil de la app para esto
                    if (oConfig.SyncroprivoLor == 1 && TecnicoNE.TieneAlmacen())
                    {
                        int tipoOTEntidad = drAccionCorrectiva.Field<int>("tipoOrdenTrabajo");
                        int tipoOT = 0;

                        if (tipoOTEntidad == 1)
                        {
                            tipoOT = 101;
                        }
                        else
                        {
                            tipoOT = 102;
                        }

                        StockMovilNE sSMNE = new StockMovilNE();
                        string sErrorMensage = "";

                        // A non-empty error message from the kit update aborts the method after
                        // the line has already been deleted and the forecast updated.
                        sSMNE.ActualizarComponentesKitPedidoVenta(pIdObjProducto, drAccionCorrectiva.Field<string>("Codigo"), tipoOT,

                                                                  ref idMovimientoStockComponenteKit, ref sErrorMensage);

                        if (!string.IsNullOrEmpty(sErrorMensage))
                        {
                            throw new Exception(sErrorMensage);
                        }

                        MovimientosStockNE sMSNE = new MovimientosStockNE();

                        // The two branches pass 101 or 102 literally, the same value as tipoOT.
                        // Unlike the other overload, they pass the material row's IdObjeto, null
                        // lot arrays and false, false flags.
                        if (tipoOTEntidad == 1)
                        {
                            sMSNE.AgregarMovimiento(pIdObjProducto, cantidad, drAccionCorrectiva.Field<int>("IdObjeto"),
                                                    drAccionCorrectiva.Field<string>("Codigo"), 101,
                                                    idObjeto, "", 0, null, null, false, false, idMaterialPrevisionEntidad, drAccionCorrectiva.Field<int>("IdObjCentro"), idMovimientoStockComponenteKit);
                        }

                        else
                        {
                            sMSNE.AgregarMovimiento(pIdObjProducto, cantidad, drAccionCorrectiva.Field<int>("IdObjeto"),
                                                    drAccionCorrectiva.Field<string>("Codigo"), 102,
                                                    idObjeto, "", 0, null, null, false, false, idMaterialPrevisionEntidad, drAccionCorrectiva.Field<int>("IdObjCentro"), idMovimientoStockComponenteKit);
                        }

                        // RejectChanges undoes every pending change in the kit component table,
                        // not only this kit's: added rows are removed, and modified or deleted
                        // rows are restored.
                        if (idMovimientoStockComponenteKit != 0)
                        {
                            StockMovilComponenteKitNE KitNE = new StockMovilComponenteKitNE();
                            DataTable kit = KitNE.GetDataTable();
                            kit.RejectChanges();
                        }
                    }
                }
            }
            catch (Exception ex)
            {

                throw ex;
            }
        }
        /// <summary>
        /// Removes one time entry of the action and then deletes the time-recording details that
        /// were forwarded for it, found by the entry id together with the constant 3 also used when
        /// forwarding. Nothing happens when no live entry matches both ids.
        /// </summary>
        public void QuitarTiempo(int pIdObjAccionCorrectiva, int pIdAccionCorrectivaTiempo)
        {
            try
            {
                DataRow dataRow = dtAccionCorrectivaTiempo.AsEnumerable()
                    .Where(dataRow1 => (dataRow1.RowState != DataRowState.Deleted && dataRow1.RowState != DataRowState.Detached))
                    .Where(act => act.Field<int>("IdObjeto").Equals(pIdAccionCorrectivaTiempo)
                        && act.Field<int>("IdObjAccionCorrectiva").Equals(pIdObjAccionCorrectiva))
                    .FirstOrDefault();

                if (dataRow != null)
                {
                    // The id is saved before Delete, because it is still needed to find the
                    // forwarded details once the row can no longer be read.
                    int idObjeto = dataRow.Field<int>("IdObjeto");

                    /* Detalle tiempos de trabajo */

                    if (dataRow.RowState != DataRowState.Added)
                    {
                        if (dtAccionCorrectivaTiempo.Columns.Contains("id_sincro"))
                        {
                            dataRow["id_sincro"] = Guid.NewGuid();
                        }
                        
                        dataRow.AcceptChanges();
                    }

                    dataRow.Delete();

                    // Every detail found under this entry id is removed one by one. An entry that
                    // was never forwarded has no details, so nothing more happens.
                    List<int> listIdsDetalle = oRegistroTiempoTrabajoNE.GetIdsDetalleRegistroTiempo(idObjeto, 3);
                    foreach (int id in listIdsDetalle)
                    {
                        oRegistroTiempoTrabajoNE.QuitarDetalle(id);
                    }

                }
            }
            catch (Exception ex)
            {

                throw ex;
            }
        }

        #endregion

    }
}
