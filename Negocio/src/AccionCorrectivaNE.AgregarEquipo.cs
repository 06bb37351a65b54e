/*
 * Links equipment, anomaly results and related records to corrective actions, and answers queries
 * about an action's materials and time entries, working directly on the in-memory DataTables the
 * class holds. The query methods join the action table to a child table on IdObjeto =
 * IdObjAccionCorrectiva and skip rows marked Deleted. Both AgregarEquipo overloads and
 * AgregarAnomalia run under lockObject. They check for an existing link first, create a row whose
 * IdObjeto, IdCliente and IdServer all take one NewId value, stamp it with
 * Global.GenerarIDSincroAlta and add it. Adding equipment also raises the action's TotalEquipos
 * counter. QuitarAnomalia marks an anomaly link deleted.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Entidades;
using System.Data;

namespace Negocio
{
    public partial class AccionCorrectivaNE : BaseNegocio.BaseNE<AccionCorrectiva>
    {
        /// <summary>
        /// Counts the product rows matched to the action's material links. A product is counted
        /// once for every link that names its referencia. For example, links naming products "A",
        /// "A" and "B", with one product row each for A and B, give 3. Links whose product is
        /// absent from dtProducto add nothing.
        /// </summary>
        public int GetCantidadMateriales(int pIdAccionCorrectiva)
        {
            try
            {
                // First join: the action row with its non-deleted material links. Only links of
                // the requested action survive. The query is lazy and runs when Count is called
                // below.
                var dtAccionMaterial = from DataRow dataRow in dtAccionCorrectiva.AsEnumerable().Where(row => row.RowState != DataRowState.Deleted)
                                       join DataRow ae in dtAccionCorrectivaMaterial.AsEnumerable().Where(row => row.RowState != DataRowState.Deleted) on dataRow.Field<int>("IdObjeto") equals ae.Field<int>("IdObjAccionCorrectiva")
                                       where dataRow.Field<int>("IdObjeto").Equals(pIdAccionCorrectiva)
                                       select ae;

                // Second join: the string key referencia in dtProducto is matched against the
                // link's IdObjProducto, so the two values must match exactly as strings.
                int count = (from DataRow dataRow in dtProducto.AsEnumerable().Where(row => row.RowState != DataRowState.Deleted)
                                  join DataRow p in dtAccionMaterial.AsEnumerable().Where(row => row.RowState != DataRowState.Deleted) on dataRow.Field<string>("referencia") equals p.Field<string>("IdObjProducto")
                                  select dataRow).Count();
                return count;
            }
            catch (Exception ex)
            {
                throw (ex);
            }
        }
        /// <summary>
        /// Returns the product rows for the action's materials, using the same two joins as
        /// GetCantidadMateriales. A product referenced by several links appears once per link. If
        /// no link matches, the list is empty rather than null.
        /// </summary>
        public List<DataRow> GetMateriales(int pIdAccionCorrectiva)
        {
            try
            {
                var dtAccionMaterial = from DataRow dataRow in dtAccionCorrectiva.AsEnumerable().Where(row => row.RowState != DataRowState.Deleted)
                                       join DataRow ae in dtAccionCorrectivaMaterial.AsEnumerable().Where(row => row.RowState != DataRowState.Deleted) on dataRow.Field<int>("IdObjeto") equals ae.Field<int>("IdObjAccionCorrectiva")
                                       where dataRow.Field<int>("IdObjeto").Equals(pIdAccionCorrectiva)
                                       select ae;

                // The joins run when ToList materialises them, so errors surface inside this try
                // block.
                var dtMaterial = from DataRow dataRow in dtProducto.AsEnumerable().Where(row => row.RowState != DataRowState.Deleted)
                                       join DataRow p in dtAccionMaterial.AsEnumerable().Where(row => row.RowState != DataRowState.Deleted) on dataRow.Field<string>("referencia") equals p.Field<string>("IdObjProducto")
                                       select dataRow;

                return dtMaterial.ToList();
            }
            catch (Exception ex)
            {
                throw (ex);
            }
        }
        /// <summary>
        /// Same as GetMateriales(int), but narrowed to links whose IdObjProducto equals
        /// pIdObjProducto. The result is the matching product rows, usually zero or one unless the
        /// product is linked more than once.
        /// </summary>
        public List<DataRow> GetMateriales(int pIdAccionCorrectiva, string pIdObjProducto)
        {
            try
            {
                // Only the empty string falls back to the unfiltered overload. A null value takes
                // the filtered branch, where string Equals(null) is false, so it yields an empty
                // list.
                if (pIdObjProducto != "")
                {
                    var dtAccionMaterial = from DataRow dataRow in dtAccionCorrectiva.AsEnumerable().Where(row => row.RowState != DataRowState.Deleted)
                                           join DataRow ae in dtAccionCorrectivaMaterial.AsEnumerable().Where(row => row.RowState != DataRowState.Deleted) on dataRow.Field<int>("IdObjeto") equals ae.Field<int>("IdObjAccionCorrectiva")
                                           where dataRow.Field<int>("IdObjeto").Equals(pIdAccionCorrectiva) && ae.Field<string>("IdObjProducto").Equals(pIdObjProducto)
                                           select ae;

                    var dtMaterial = from DataRow dataRow in dtProducto.AsEnumerable().Where(row => row.RowState != DataRowState.Deleted)
                                     join DataRow p in dtAccionMaterial.AsEnumerable().Where(row => row.RowState != DataRowState.Deleted) on dataRow.Field<string>("referencia") equals p.Field<string>("IdObjProducto")
                                     select dataRow;
                    return dtMaterial.ToList();
                }
                else
                    return GetMateriales(pIdAccionCorrectiva);
            }
            catch (Exception ex)
            {
                throw (ex);
            }
        }
        /// <summary>
        /// Returns every non-deleted time row linked to the action, found by joining on
        /// IdObjAccionCorrectiva. If the action id is unknown, the list is empty.
        /// </summary>
        public List<DataRow> GetAccionTiempos(int pIdAccionCorrectiva)
        {
            try
            {
                var AccionTiempos = from DataRow dataRow in dtAccionCorrectiva.AsEnumerable().Where(row => row.RowState != DataRowState.Deleted)
                                    join DataRow at in dtAccionCorrectivaTiempo.AsEnumerable().Where(row => row.RowState != DataRowState.Deleted) on dataRow.Field<int>("IdObjeto") equals at.Field<int>("IdObjAccionCorrectiva")
                                    where dataRow.Field<int>("IdObjeto").Equals(pIdAccionCorrectiva)
                                    select at;
                return AccionTiempos.ToList();
            }
            catch (Exception ex)
            {
                throw (ex);
            }
        }
        /// <summary>
        /// Looks up one time row by its own IdObjeto. The row must also belong to the given action,
        /// so a time id that exists under another action is not returned.
        /// </summary>
        public DataRow GetAccionTiempo(int pIdAccionCorrectiva, int pIdTiempo)
        {
            try
            {
                var AccionTiempos = from DataRow dataRow in dtAccionCorrectiva.AsEnumerable().Where(row => row.RowState != DataRowState.Deleted)
                                    join DataRow at in dtAccionCorrectivaTiempo.AsEnumerable().Where(row => row.RowState != DataRowState.Deleted) on dataRow.Field<int>("IdObjeto") equals at.Field<int>("IdObjAccionCorrectiva")
                                    where dataRow.Field<int>("IdObjeto").Equals(pIdAccionCorrectiva) && at.Field<int>("IdObjeto").Equals(pIdTiempo)
                                    select at;
                // FirstOrDefault gives null when either the action or the time row is missing or
                // deleted, so callers must check for null.
                return AccionTiempos.FirstOrDefault();
            }
            catch (Exception ex)
            {
                throw (ex);
            }
        }
        /// <summary>
        /// Fetches the action row by primary key. Callers such as both AgregarEquipo overloads get
        /// null for an unknown id and check it before updating TotalEquipos.
        /// </summary>
        public DataRow GetAccionCorrectiva(int idAccionCorrectiva)
        {
            try
            {
                // Rows.Find needs a primary key on dtAccionCorrectiva; without one it throws
                // MissingPrimaryKeyException, which the catch block passes on.
                DataRow oItem = dtAccionCorrectiva.Rows.Find(idAccionCorrectiva);
                return oItem;
            }
            catch (Exception ex)
            {
                throw (ex);
            }
        }
        /// <summary>
        /// Links an equipment row to an action with operacion "Vinculado" and terminado 0. When
        /// pCodigoRevision is not empty, it also copies that revision's anomalies for the equipment
        /// into the action and into the zone's anomaly detail. The anomaly step runs even when the
        /// link already exists, and AgregarAnomalia skips links it already holds.
        /// </summary>
        public void AgregarEquipo(int pIdObjAccionCorrectiva, DataRow pEquipamiento, string pObservaciones = "", string pCodigoRevision = "")
        {
            // C# lock is re-entrant for the same thread, so the nested AgregarAnomalia call below
            // can take lockObject again without blocking.
            lock (lockObject)
            {
                DataRow drAccionCorrectivaEquipamiento = null;
                int idEquipo;
                ZonaDetalleAnomaliaNE oNEZonaDetalleAnomalia = new ZonaDetalleAnomaliaNE();
                try
                {
                    ZonaNE oZonaNE = new ZonaNE();

                    // The equipment row must carry non-null IdObjeto, IdObjZona_Centro and
                    // IdObjTipoEquipamiento. Field<int> throws on DBNull, which aborts the whole
                    // call before anything is added.
                    idEquipo = pEquipamiento.Field<int>("IdObjeto");
                    int IdObjZona_Centro = pEquipamiento.Field<int>("IdObjZona_Centro");
                    int IdObjTipoEquipamiento = pEquipamiento.Field<int>("IdObjTipoEquipamiento");

                    // The equipment type and its parent type are both resolved here, and the
                    // parent, Padre, is what goes to AgregarAnomaliaGeneral. Lookups take ids as
                    // strings.
                    TipoEquipamiento TipoE = oTipoEquipamientoNE.GetByID(IdObjTipoEquipamiento.ToString());
                    TipoEquipamiento Padre = oTipoEquipamientoNE.GetByID(TipoE.IdObjTipoEquipamiento_Padre.ToString());

                    Zona zona = oZonaNE.GetByID(IdObjZona_Centro.ToString());

                    // Looked up before any change so the counter update at the end works on the
                    // same row.
                    DataRow ac = GetAccionCorrectiva(pIdObjAccionCorrectiva);

                    #region Comprueba que no exista la relación antes de agregar
                    bool existe = false;
                    // The Rows.Count guard only avoids a Select on an empty table, which would
                    // return no rows anyway.
                    if (dtAccionCorrectivaEquipamientos.Rows.Count > 0)
                    {
                        // Builds a filter such as "IdObjEquipamiento=12 AND
                        // IdObjAccionCorrectiva=7". Select with only a filter looks at current
                        // rows, so a link already marked Deleted does not count and a new one is
                        // added.
                        DataRow[] dtEquipamientosMedidos = dtAccionCorrectivaEquipamientos.Select("IdObjEquipamiento=" + idEquipo.ToString() + " AND IdObjAccionCorrectiva=" + pIdObjAccionCorrectiva.ToString());
                        if (dtEquipamientosMedidos.Length != 0)
                        {
                            //Ya existe el equipo en la acción, no vamos a repetir, se utiliza el existente
                            existe = true;
                        }
                    }
                    #endregion

                    // A new link row gets one NewId value for IdObjeto, IdCliente and IdServer
                    // alike.
                    if (!existe)
                    {
                        drAccionCorrectivaEquipamiento = dtAccionCorrectivaEquipamientos.NewRow();
                        int NewId = 0;
                        NewId = dtAccionCorrectivaEquipamientos.NewId();
                        drAccionCorrectivaEquipamiento.SetField("IdObjeto", NewId);
                        drAccionCorrectivaEquipamiento.SetField("IdCliente", NewId);
                        drAccionCorrectivaEquipamiento.SetField("IdServer", NewId);
                        drAccionCorrectivaEquipamiento.SetField("IdObjAccionCorrectiva", pIdObjAccionCorrectiva);
                        drAccionCorrectivaEquipamiento.SetField("IdObjEquipamiento", idEquipo);
                        drAccionCorrectivaEquipamiento.SetField("terminado", (byte)0);
                        drAccionCorrectivaEquipamiento.SetField("observaciones", pObservaciones);
                        drAccionCorrectivaEquipamiento.SetField("operacion", "Vinculado");
                        // The sync id is generated before Rows.Add, so the row enters the table
                        // already stamped and in the Added state.
                        Global.GenerarIDSincroAlta(drAccionCorrectivaEquipamiento);
                        dtAccionCorrectivaEquipamientos.Rows.Add(drAccionCorrectivaEquipamiento);
                    }

                    // An empty revision code means no anomalies are copied; only the equipment
                    // link is made.
                    if (pCodigoRevision != "")
                    {
                        // Takes only anomaly results that are neither Deleted nor Added, that is,
                        // Unchanged or Modified rows, for this equipment and revision code.
                        // Results created in the current session are left out.
                        List<DataRow> iAnomaliaBD = (from DataRow dataRow in dtResultadoRevisionAnomalia.AsEnumerable()
                                                     where dataRow.RowState != DataRowState.Deleted
                                                     where dataRow.RowState != DataRowState.Added
                                                     where dataRow.Field<int>("IdObjEquipamiento").Equals(idEquipo) && dataRow.Field<string>("CodigoRevision").Equals(pCodigoRevision)
                                                     select dataRow).ToList();
                        foreach (var item in iAnomaliaBD)
                        {
                            // Creates the action-to-result link unless one already exists for the
                            // same result id and action.
                            AgregarAnomalia(pIdObjAccionCorrectiva, item.Field<int>("IdObjeto"), idEquipo, item.Field<int>("IdObjAtributoRevision"), item.Field<string>("ValorRevision"));

                            int IdObjeto = item.Field<int>("IdObjeto");
                            int IdObjRevision = item.Field<int>("IdObjRevision");
                            int IdObjAtributoRevision = item.Field<int>("IdObjAtributoRevision");
                            int IdObjEquipamiento = item.Field<int>("IdObjEquipamiento");
                            string ValorRevision = item.Field<string>("ValorRevision");

                            // Mirrors the same anomaly into the zone detail, passing the
                            // equipment's zone, the parent equipment type, the revision code and
                            // the action's Codigo.
                            oNEZonaDetalleAnomalia.AgregarAnomaliaGeneral(IdObjeto, IdObjAtributoRevision, idEquipo, IdObjRevision, ValorRevision, zona, Padre, pCodigoRevision, ac.Field<string>("Codigo"), false);
                        }
                    }

                    // The counter only grows when a new link row was added, so repeated calls for
                    // the same equipment leave TotalEquipos unchanged.
                    if (ac != null && !existe)
                    {
                        int TotalEquipos = 0;
                        try
                        {
                            // DBNull counts as 0, so a null counter becomes 1 and a counter of 4
                            // becomes 5. Any error here is swallowed, and the link row stays added
                            // even if the counter cannot be written.
                            if (ac["TotalEquipos"] != DBNull.Value)
                                TotalEquipos = ac.Field<int>("TotalEquipos");
                            TotalEquipos++;
                            ac.SetField<int>("TotalEquipos", TotalEquipos);
                        }
                        catch (Exception) { }
                    }
                }
                catch (Exception ex)
                {
                    throw (ex);
                }
            }
        }
        /// <summary>
        /// Links equipment by id. The equipment must exist in the EquipamientoGeneral table, or an
        /// exception is thrown. operacion becomes "Alta" when a technician is given and "Vinculado"
        /// otherwise. The equipment's id_sincro is copied to IdSincroEquipo when both columns
        /// exist.
        /// </summary>
        public void AgregarEquipo(int pIdObjAccionCorrectiva, int pIdEquipamiento, byte pTerminado = 0, int pIdObjTecnico = 0)
        {
            DataRow drAccionCorrectivaEquipamiento = null;

            lock (lockObject)
            {
                try
                {
                    DataRow ac = GetAccionCorrectiva(pIdObjAccionCorrectiva);

                    #region Comprueba que no exista la relación antes de agregar
                    bool existe = false;
                    // Same duplicate check as the other overload. An existing current link is
                    // reused, and then neither the repository check nor the counter update
                    // happens.
                    if (dtAccionCorrectivaEquipamientos.Rows.Count > 0)
                    {
                        DataRow[] dtEquipamientosMedidos = dtAccionCorrectivaEquipamientos.Select("IdObjEquipamiento=" + pIdEquipamiento.ToString() + " AND IdObjAccionCorrectiva=" + pIdObjAccionCorrectiva.ToString());
                        if (dtEquipamientosMedidos.Length != 0)
                        {
                            //Ya existe el equipo en la acción, no vamos a repetir, se utiliza el existente
                            existe = true;
                        }
                    }
                    #endregion

                    if (!existe)
                    {
                        // The general equipment table comes from the shared dataset held by
                        // GestorArchivos.ArchivoDat, not from this class's tables.
                        DataTable dtEquipamientoGeneral = GestorArchivos.ArchivoDat.Ds.Tables["EquipamientoGeneral"];
                        // Rows.Contains searches by primary key, so pIdEquipamiento must be that
                        // table's key value.
                        if(dtEquipamientoGeneral.Rows.Contains(pIdEquipamiento))
                        {
                            drAccionCorrectivaEquipamiento = dtAccionCorrectivaEquipamientos.NewRow();
                            int NewId = 0;
                            NewId = dtAccionCorrectivaEquipamientos.NewId();
                            drAccionCorrectivaEquipamiento.SetField("IdObjeto", NewId);
                            drAccionCorrectivaEquipamiento.SetField("IdCliente", NewId);
                            drAccionCorrectivaEquipamiento.SetField("IdServer", NewId);
                            drAccionCorrectivaEquipamiento.SetField("IdObjAccionCorrectiva", pIdObjAccionCorrectiva);
                            drAccionCorrectivaEquipamiento.SetField("IdObjEquipamiento", pIdEquipamiento);
                            drAccionCorrectivaEquipamiento.SetField("terminado", pTerminado);
                            drAccionCorrectivaEquipamiento.SetField("IdObjTecnico", pIdObjTecnico);

                            drAccionCorrectivaEquipamiento.SetField("observaciones", "");
                            drAccionCorrectivaEquipamiento.SetField("motivo_baja", "");

                            // pIdObjTecnico defaults to 0, so calls that omit it produce a
                            // "Vinculado" row.
                            if (pIdObjTecnico != 0)
                                drAccionCorrectivaEquipamiento.SetField("operacion", "Alta");
                            else
                                drAccionCorrectivaEquipamiento.SetField("operacion", "Vinculado");

                            try
                            {
                                // Copying the sync id is optional. Every check and any failure,
                                // such as id_sincro not being a string column, is swallowed, and
                                // the row is then added without IdSincroEquipo.
                                if (drAccionCorrectivaEquipamiento.Table.Columns.Contains("IdSincroEquipo"))
                                {
                                    if (dtEquipamientoGeneral != null)
                                    {
                                        if (dtEquipamientoGeneral.Columns.Contains("id_sincro"))
                                        {
                                            if (dtEquipamientoGeneral.Rows.Contains(pIdEquipamiento))
                                            {
                                                DataRow drEquipamientoGeneral = dtEquipamientoGeneral.Rows.Find(pIdEquipamiento);
                                                if (!drEquipamientoGeneral.IsNull(dtEquipamientoGeneral.Columns["id_sincro"]))
                                                {
                                                    // A non-null id_sincro is written to IdSincroEquipo
                                                    // as a string.
                                                    Object IdSincroEquipo = drEquipamientoGeneral.Field<String>("id_sincro");
                                                    if (IdSincroEquipo != null)
                                                        IdSincroEquipo = IdSincroEquipo.ToString();
                                                    if (IdSincroEquipo != null)
                                                        drAccionCorrectivaEquipamiento.SetField<String>("IdSincroEquipo", IdSincroEquipo.ToString());
                                                }
                                            }
                                        }

                                    }
                                }
                            }
                            catch (Exception) { }
                            // Stamped and added only after all fields, including the optional
                            // IdSincroEquipo, are set.
                            Global.GenerarIDSincroAlta(drAccionCorrectivaEquipamiento);
                            dtAccionCorrectivaEquipamientos.Rows.Add(drAccionCorrectivaEquipamiento);
                        }
                        else
                        {
                            // Thrown inside the outer try, so it reaches the caller through the
                            // rethrow below, and no row or counter is changed.
                            throw new Exception("No se encontro el equipo a vincular en el repositorio general");
                        }
                        
                    }

                    // Same counter rule as the other overload: DBNull is read as 0, the count is
                    // incremented only for a newly added link, and failures are ignored.
                    if (ac != null && !existe)
                    {
                        try
                        {
                            int TotalEquipos = 0;
                            if (ac["TotalEquipos"] != DBNull.Value)
                                TotalEquipos = ac.Field<int>("TotalEquipos");
                            TotalEquipos++;
                            ac.SetField<int>("TotalEquipos", TotalEquipos);
                        }
                        catch (Exception) { }
                    }
                }
                catch (Exception ex)
                {
                    throw (ex);
                }
            }
        }
        /// <summary>
        /// Links one revision result to an action. It does nothing when a non-deleted link for the
        /// same result id and action already exists, so repeated calls add only one row. The
        /// equipment, attribute and value are copied onto the new row as given.
        /// </summary>
        public void AgregarAnomalia(int pIdObjAccionCorrectiva, int pIdObjResultadoRevision, int IdEquipamiento, int idAtributoRevision, string pValorAnomalia)
        {
            lock (lockObject)
            {
                try
                {
                    // Deleted links are ignored, so a result whose link was removed earlier can be
                    // linked again with a new row.
                    DataRow drResultadoRevisionAccionCorrectiva = (from DataRow dataRow in dtResultadoRevisionAccionCorrectiva.AsEnumerable()
                                                                   where dataRow.RowState != DataRowState.Deleted
                                                                   where dataRow.Field<int>("IdObjResultadoRevision").Equals(pIdObjResultadoRevision) && dataRow.Field<int>("IdObjAccionCorrectiva").Equals(pIdObjAccionCorrectiva)
                                                                   select dataRow).FirstOrDefault();
                    // A new link gets one NewId value for IdObjeto, IdCliente and IdServer, plus a
                    // sync id from Global.GenerarIDSincroAlta.
                    if (drResultadoRevisionAccionCorrectiva == null)
                    {
                        DataRow dr = dtResultadoRevisionAccionCorrectiva.NewRow();
                        int NewId = 0;
                        NewId = dtResultadoRevisionAccionCorrectiva.NewId();
                        dr.SetField("IdObjeto", NewId);
                        dr.SetField("IdCliente", NewId);
                        dr.SetField("IdServer", NewId);
                        dr.SetField("IdObjAccionCorrectiva", pIdObjAccionCorrectiva);
                        dr.SetField("IdObjResultadoRevision", pIdObjResultadoRevision);
                        dr.SetField("IdObjEquipamiento", IdEquipamiento);
                        dr.SetField("IdObjAtributoRevision", idAtributoRevision);
                        dr.SetField("ValorRevision", pValorAnomalia);
                        Global.GenerarIDSincroAlta(dr);
                        dtResultadoRevisionAccionCorrectiva.Rows.Add(dr);
                    }
                }
                catch (Exception ex)
                {
                    throw (ex);
                }
            }
        }
        /// <summary>
        /// Removes the link between a revision result and an action, if a non-deleted one exists.
        /// Unlike the adding methods, it does not take lockObject. Failures while deleting are
        /// written to the console rather than thrown.
        /// </summary>
        public void QuitarAnomalia(int pIdObjAccionCorrectiva, int pIdObjResultadoRevision)
        {
            try
            {
                // Same lookup as AgregarAnomalia, so a missing or already deleted link leaves the
                // table unchanged.
                DataRow drResultadoRevisionAccionCorrectiva = (from DataRow dataRow in dtResultadoRevisionAccionCorrectiva.AsEnumerable()
                                                               where dataRow.RowState != DataRowState.Deleted
                                                               where dataRow.Field<int>("IdObjResultadoRevision").Equals(pIdObjResultadoRevision) && dataRow.Field<int>("IdObjAccionCorrectiva").Equals(pIdObjAccionCorrectiva)
                                                               select dataRow).FirstOrDefault();
                if (drResultadoRevisionAccionCorrectiva != null)
                {
                    try
                    {
                        // An Added row has not been accepted yet, and Delete removes it from the
                        // table outright. Other rows stay in the table in the Deleted state.
                        if (drResultadoRevisionAccionCorrectiva.RowState != DataRowState.Added)
                        {
                            // A row that is not Added first gets a fresh Guid in id_sincro when
                            // the table has that column.
                            if (dtResultadoRevisionAccionCorrectiva.Columns.Contains("id_sincro"))
                                drResultadoRevisionAccionCorrectiva["id_sincro"] = System.Guid.NewGuid();
                            // AcceptChanges makes the new Guid the row's original value, so the
                            // Deleted row produced next carries that Guid rather than the old one.
                            drResultadoRevisionAccionCorrectiva.AcceptChanges();
                        }
                        // After this the lookups in this class skip the row, because they filter
                        // out the Deleted state.
                        drResultadoRevisionAccionCorrectiva.Delete();
                    }
                    catch (Exception ex)
                    {
                        // Errors from the Guid write, AcceptChanges or Delete are only logged
                        // through Datos.Consola, and the caller continues as if the link were
                        // removed.
                        Datos.Consola.WriteLine("Error al Quitar Anomalia: " + ex.Message);
                    }
                }
            }
            catch (Exception ex)
            {
                throw (ex);
            }
        }
    }
}
