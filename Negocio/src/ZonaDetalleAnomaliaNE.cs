/*
 * Keeps the anomaly-detail rows of revisions in the ZonaDetalleAnomalia table of the dataset held
 * by GestorArchivos.ArchivoDat, and answers questions about them. The constructor caches that
 * table and two equipment tables once. The selection methods filter the cached table and turn rows
 * into GrupoSeleccionAnomalia or ZonaGrupoDetalleAnomalia objects, or into counts of distinct
 * equipment. The saving methods add, remove or re-flag rows keyed by revision-result id. Changes
 * stay in memory until Global.GuardarCambiosLocalesGeneralDirecto runs, which several methods call
 * when asked to. If the constructor did not find the table, most methods fail with a
 * NullReferenceException.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Data;
using Datos;
using BaseNegocio;
using Entidades;


namespace Negocio
{
    /// <summary>
    /// Each row links one revision result to an equipment, attribute, zone, system type and
    /// revision code. The rows added here take the revision result's id as their own IdObjeto, so
    /// one result yields at most one row.
    /// </summary>
    public class ZonaDetalleAnomaliaNE: BaseNE<ZonaDetalleAnomalia>
    {
        /// <summary>
        /// Holds the dataset's own table object rather than a copy, so row edits made here are seen
        /// by every other holder of the dataset. QuitarAnomalia reads it from the dataset again
        /// before use.
        /// </summary>
        DataTable dtZonaDetalleAnomalia;
        /// <summary>
        /// Equipment table searched first, by primary key, when GetDetalleEquiposAnomalias looks up
        /// a row's equipment.
        /// </summary>
        DataTable dtEquipamientoGeneral;
        /// <summary>
        /// Fallback equipment table. It stays null until the constructor or
        /// GetDetalleEquiposAnomalias assigns it; the latter replaces it with the revision
        /// dataset's table after loading that dataset.
        /// </summary>
        DataTable dtEquipamiento;
        /// <summary>
        /// Lookup helpers created with each instance. The selection and add methods call them to
        /// turn ids into entities.
        /// </summary>
        private AccionCorrectivaNE oAccionCorrectivaNE = new AccionCorrectivaNE();
        private TipoEquipamientoNE oTipoEquipamientoNE = new TipoEquipamientoNE();
        AtributoRevisionNE oAtributoRevisionNE = new AtributoRevisionNE();
        private ZonaNE oZonaNE = new ZonaNE();
        private ResultadoRevisionNE oResultadoRevisionNE = new ResultadoRevisionNE();
        private EquipamientoNE oEquipamientoNE = new EquipamientoNE();
        private RevisionPlanificadaTecnicoNE oRevisionPlanificadaNE = new RevisionPlanificadaTecnicoNE();
        private PeriodicidadNE oPeriodicidadNE = new PeriodicidadNE();

        /// <summary>
        /// Each table is assigned only when the dataset exists and contains it; otherwise the field
        /// stays null. Any exception here, including one from Iniciar, is swallowed, so
        /// construction never fails and the instance can end up with null table fields.
        /// </summary>
        public ZonaDetalleAnomaliaNE()
        {
            try
            {
                if(GestorArchivos.ArchivoDat.Ds != null)
                {
                    if (GestorArchivos.ArchivoDat.Ds.Tables.Contains("ZonaDetalleAnomalia"))
                    {
                        dtZonaDetalleAnomalia = GestorArchivos.ArchivoDat.Ds.Tables["ZonaDetalleAnomalia"];
                    }
                    if (GestorArchivos.ArchivoDat.Ds.Tables.Contains("EquipamientoGeneral"))
                    {
                        dtEquipamientoGeneral = GestorArchivos.ArchivoDat.Ds.Tables["EquipamientoGeneral"];
                    }
                    // The Equipamiento table is picked up only when the revision dataset is loaded
                    // and has such a table. Otherwise dtEquipamiento stays null, and
                    // GetDetalleEquiposAnomalias loads it when a row needs it.
                    if(GestorArchivos.ArchivoDatRevision.Ds != null && GestorArchivos.ArchivoDatRevision.Ds.Tables.Contains("Equipamiento"))
                    {
                        dtEquipamiento = GestorArchivos.ArchivoDat.Ds.Tables["Equipamiento"];
                    }
                }
                Iniciar();
            }
            catch (Exception)
            {

            }
        }

        #region Seleccion

        /// <summary>
        /// Looks the row up by the table's primary key and returns null when no row has that key.
        /// DataRowCollection.Find throws MissingPrimaryKeyException if the table has no primary
        /// key.
        /// </summary>
        public DataRow GetByID(int pId)
        {

            DataRow drResult = dtZonaDetalleAnomalia.Rows.Find(pId);

            return drResult;
        }

        /// <summary>
        /// Filter and sort use DataTable.Select expression syntax. Empty strings return all current
        /// rows in default order, with deleted rows left out. An invalid expression raises an
        /// exception that reaches the caller.
        /// </summary>
        public List<DataRow> GetAll(string filtro = "", string orden = "")
        {
            try
            {
                DataRow[] drResult;
                drResult = dtZonaDetalleAnomalia.Select(filtro, orden);

                return drResult.ToList();
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Builds one GrupoSeleccionAnomalia for each anomaly row whose equipment can be found,
        /// pairing the anomaly row with its equipment row. Along the way it fills in missing
        /// corrective-action codes from AccionCorrectivaNE and writes them back into the table,
        /// saving once at the end if any were written. Rows whose equipment is in none of the
        /// tables are left out of the result without error.
        /// </summary>
        public List<GrupoSeleccionAnomalia> GetDetalleEquiposAnomalias(string filtro = "", string orden = "")
        {
            try
            {
                List<GrupoSeleccionAnomalia> lGrupoSeleccionAnomalia = new List<GrupoSeleccionAnomalia>();
                DataRow[] drResult;
                
                drResult = dtZonaDetalleAnomalia.Select(filtro, orden);

                List<DataRow> lDrResult = drResult.ToList();

                // This value carries over between rows. A row without CodigoRevision reuses the
                // code of the last earlier row that had one. While the value is empty, no revision
                // dataset can be loaded for a row.
                string codRevision = "";
                int k = 1;
                // Set only when a corrective code is written back into a row, so the file is saved
                // only if the table changed here.
                bool bGuardarArchivo = false;

                foreach (DataRow drRow in lDrResult)
                {
                    if (drRow.Table.Columns.Contains("CodigoRevision") && drRow["CodigoRevision"] != DBNull.Value)
                    {
                        codRevision = (string)drRow["CodigoRevision"];
                    }
                    GrupoSeleccionAnomalia oGrupoSeleccionAnomalia = new GrupoSeleccionAnomalia();
                    oGrupoSeleccionAnomalia.IdObjeto = drRow.Field<int>("IdObjeto");
                    oGrupoSeleccionAnomalia.IdRevisionPlanificada = 0;
                    oGrupoSeleccionAnomalia.Atributo = drRow.Field<string>("Atributo");
                    oGrupoSeleccionAnomalia.CodigoAccionCorrectiva = drRow.Field<string>("CodigoCorrectivo");
                    // An anomaly counts as solved when either flag is 1. Example: Resuelta 0 and
                    // resuelto 1 give Solucionada true through the second read.
                    oGrupoSeleccionAnomalia.Solucionada = Convert.ToBoolean(drRow.Field<byte>("Resuelta"));
                    if (!oGrupoSeleccionAnomalia.Solucionada)
                    {
                        oGrupoSeleccionAnomalia.Solucionada = Convert.ToBoolean(drRow.Field<byte>("resuelto"));
                    }

                    // Only rows without a corrective code are enriched. Rows that already have one
                    // keep their stored code and the flags read above.
                    if (oGrupoSeleccionAnomalia.CodigoAccionCorrectiva == "")
                    {
                        // The corrective action is looked up by this row's revision-result id.
                        // When one exists, its code is stored in the row, and the solved state is
                        // recomputed from that action's completion for this equipment, with the
                        // resuelto flag as fallback.
                        AccionCorrectiva oAccionCorrectiva = oAccionCorrectivaNE.GetAccionCorrectivaAnomalia(drRow.Field<int>("IdObjResultadoRevision"));
                        if (oAccionCorrectiva != null)
                        {
                            oGrupoSeleccionAnomalia.CodigoAccionCorrectiva = oAccionCorrectiva.Codigo;
                            drRow.SetField<string>("CodigoCorrectivo", oGrupoSeleccionAnomalia.CodigoAccionCorrectiva);
                            // Overwrites the earlier Solucionada value. Example: Resuelta 1,
                            // GetTerminado returning 0 and resuelto 0 give Solucionada false, with
                            // the action's code kept.
                            byte uTerminado = oAccionCorrectivaNE.GetTerminado(oAccionCorrectiva.IdObjeto, drRow.Field<int>("IdObjEquipamiento"));
                            oGrupoSeleccionAnomalia.Solucionada = Convert.ToBoolean(uTerminado);
                            if (!oGrupoSeleccionAnomalia.Solucionada)
                            {
                                oGrupoSeleccionAnomalia.Solucionada = Convert.ToBoolean(drRow.Field<byte>("resuelto"));
                                if (oGrupoSeleccionAnomalia.Solucionada)
                                {
                                    // Replaces only the code in the returned object; the row keeps
                                    // the action's real code written just above.
                                    oGrupoSeleccionAnomalia.CodigoAccionCorrectiva = "Resuelta en revision";
                                }
                            }
                            bGuardarArchivo = true;
                        }
                        else
                        {
                            // No corrective action was found, so nothing is written back. A solved
                            // anomaly, whether by Resuelta or resuelto, gets the fixed text
                            // instead of a code; an unsolved one keeps the empty code.
                            if (!oGrupoSeleccionAnomalia.Solucionada)
                            {
                                oGrupoSeleccionAnomalia.Solucionada = Convert.ToBoolean(drRow.Field<byte>("resuelto"));
                                if (oGrupoSeleccionAnomalia.Solucionada)
                                {
                                    oGrupoSeleccionAnomalia.CodigoAccionCorrectiva = "Resuelta en revision";
                                }
                            }
                            else
                            {
                                oGrupoSeleccionAnomalia.CodigoAccionCorrectiva = "Resuelta en revision";
                            }

                        }
                    }
                    oGrupoSeleccionAnomalia.IdObjAtributoRevision = drRow.Field<int>("IdObjAtributoRevision");
                    oGrupoSeleccionAnomalia.IdObjCentro = drRow.Field<int>("IdObjCentro");
                    oGrupoSeleccionAnomalia.IdObjZona = drRow.Field<int>("IdObjZona");
                    oGrupoSeleccionAnomalia.IdObjTipoEquipamiento = drRow.Field<int>("IdObjTipoEquipamientoSistema");
                    oGrupoSeleccionAnomalia.IdObjPeriodicidad = drRow.Field<int>("IdObjPeriodicidad");
                    oGrupoSeleccionAnomalia.Periodicidad = drRow.Field<string>("Periodicidad");
                    
                    // Equipment is looked up in this order: the general table, then the cached
                    // revision Equipamiento table. If the id is still missing, the revision
                    // dataset for this zone and revision code is loaded and its Equipamiento table
                    // searched.
                    if (dtEquipamientoGeneral.Rows.Contains(drRow.Field<int>("IdObjEquipamiento"))){
                        DataRow drEquipamientoGeneral = dtEquipamientoGeneral.Rows.Find(drRow.Field<int>("IdObjEquipamiento"));

                        oGrupoSeleccionAnomalia.Equipamiento = drEquipamientoGeneral;
                        oGrupoSeleccionAnomalia.ZonaDetalleAnomalia = drRow;
                        lGrupoSeleccionAnomalia.Add(oGrupoSeleccionAnomalia);
                    }
                    else if(dtEquipamiento != null)
                    {
                        if (dtEquipamiento.Rows.Contains(drRow.Field<int>("IdObjEquipamiento")))
                        {
                            DataRow drEquipamientoGeneral = dtEquipamiento.Rows.Find(drRow.Field<int>("IdObjEquipamiento"));

                            oGrupoSeleccionAnomalia.Equipamiento = drEquipamientoGeneral;
                            oGrupoSeleccionAnomalia.ZonaDetalleAnomalia = drRow;
                            lGrupoSeleccionAnomalia.Add(oGrupoSeleccionAnomalia);
                        }
                        else
                        {
                            // Loading the revision dataset can fail. The exception is swallowed
                            // and the row is left out of the result.
                            try
                            {
                                if(codRevision != "")
                                {
                                    Zona oZona = oZonaNE.GetByID(oGrupoSeleccionAnomalia.IdObjZona.ToString());

                                    RevisionPlanificadaTecnico oRevisionPlanificada = oRevisionPlanificadaNE.GetByCodigo(codRevision, false);

                                    Global.CargarDataSetRevision(oRevisionPlanificada, oZona);

                                    if (GestorArchivos.ArchivoDatRevision.Ds.Tables.Contains("Equipamiento"))
                                    {
                                        // Replaces the cached field, so later rows in this loop
                                        // and later calls search the newly loaded table without
                                        // loading it again.
                                        dtEquipamiento = GestorArchivos.ArchivoDatRevision.Ds.Tables["Equipamiento"];
                                        if (dtEquipamiento.Rows.Contains(drRow.Field<int>("IdObjEquipamiento")))
                                        {
                                            DataRow drEquipamientoGeneral = dtEquipamiento.Rows.Find(drRow.Field<int>("IdObjEquipamiento"));
                                            oGrupoSeleccionAnomalia.Equipamiento = drEquipamientoGeneral;
                                            oGrupoSeleccionAnomalia.ZonaDetalleAnomalia = drRow;
                                            lGrupoSeleccionAnomalia.Add(oGrupoSeleccionAnomalia);
                                        }
                                    }
                                }
                            }
                            catch (Exception)
                            {

                            }
                        }
                    }
                    else
                    {
                        // Same on-demand load as above, for the case where no Equipamiento table
                        // was cached at construction.
                        try
                        {
                            if (codRevision != "")
                            {
                                Zona oZona = oZonaNE.GetByID(oGrupoSeleccionAnomalia.IdObjZona.ToString());

                                RevisionPlanificadaTecnico oRevisionPlanificada = oRevisionPlanificadaNE.GetByCodigo(codRevision, false);

                                Global.CargarDataSetRevision(oRevisionPlanificada, oZona);

                                if (GestorArchivos.ArchivoDatRevision.Ds.Tables.Contains("Equipamiento"))
                                {
                                    dtEquipamiento = GestorArchivos.ArchivoDatRevision.Ds.Tables["Equipamiento"];
                                    if (dtEquipamiento.Rows.Contains(drRow.Field<int>("IdObjEquipamiento")))
                                    {
                                        DataRow drEquipamientoGeneral = dtEquipamiento.Rows.Find(drRow.Field<int>("IdObjEquipamiento"));
                                        oGrupoSeleccionAnomalia.Equipamiento = drEquipamientoGeneral;
                                        oGrupoSeleccionAnomalia.ZonaDetalleAnomalia = drRow;
                                        lGrupoSeleccionAnomalia.Add(oGrupoSeleccionAnomalia);
                                    }
                                }
                            }
                        }
                        catch (Exception)
                        {

                        }
                    }
                    k++;
                }
                // Saving happens once after the loop, not once per row.
                if (bGuardarArchivo)
                {
                    Global.GuardarCambiosLocalesGeneralDirecto(false);
                }
                // Called on every successful return, whether or not a revision dataset was loaded
                // in the loop.
                GestorArchivos.CloseZonaRevision(true);
                return lGrupoSeleccionAnomalia;
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Returns the distinct attribute texts recorded for the given equipment type, zone and
        /// revision code. A system type (Sistema 1) is matched against
        /// IdObjTipoEquipamientoSistema, any other type against IdObjTipoEquipamientoHijo.
        /// Comparisons are exact, case-sensitive equality, and an empty list comes back when
        /// nothing matches.
        /// </summary>
        public List<string> GetAtributosAnomalias(TipoEquipamiento pTipoEquipamiento,Zona pZona, string pCodigoRevision)
        {
            try
            {
                List<string> lResutltado = new List<string>();
                List<DataRow> lSelect = null;

                if (pTipoEquipamiento.Sistema == 1)
                {
                    lSelect =
                    dtZonaDetalleAnomalia.AsEnumerable()
                        .Where(x => x.RowState != DataRowState.Deleted)
                        .Where(x => x.RowState != DataRowState.Detached)
                        .Where(y => y["CodigoRevision"] != DBNull.Value)
                        .Where(da => 
                        {
                            if (da.Field<int>("IdObjTipoEquipamientoSistema").Equals(pTipoEquipamiento.IdObjeto))
                            {
                                if (da.Field<int>("IdObjZona").Equals(pZona.IdObjeto)) {
                                    return da.Field<string>("CodigoRevision").Equals(pCodigoRevision);
                                }
                            }
                            return false;
                        })
                        .ToList();
                }
                else
                {
                    lSelect =
                    dtZonaDetalleAnomalia.AsEnumerable()
                        .Where(x => x.RowState != DataRowState.Deleted)
                        .Where(x => x.RowState != DataRowState.Detached)
                        .Where(y => y["CodigoRevision"] != DBNull.Value)
                        .Where(da =>
                        {
                            if (da.Field<int>("IdObjTipoEquipamientoHijo").Equals(pTipoEquipamiento.IdObjeto))
                            {
                                if (da.Field<int>("IdObjZona").Equals(pZona.IdObjeto))
                                {
                                    return da.Field<string>("CodigoRevision").Equals(pCodigoRevision);
                                }
                            }
                            return false;
                        })
                        .ToList();
                }

                // Several rows for different equipment with the same attribute text yield a single
                // entry.
                lResutltado = lSelect.Select(zd => zd.Field<string>("Atributo")).AsEnumerable().Distinct().ToList();

                return lResutltado;
            }
            catch (Exception e)
            {
                throw e;
            }
        }
        
        /// <summary>
        /// Returns a flat list meant to be shown as groups. It holds a header entry for each run of
        /// rows with the same system type, each followed by one detail entry per attribute with its
        /// distinct-equipment counts.
        /// </summary>
        public List<ZonaGrupoDetalleAnomalia> GetDetalleAnomalias(string filtro = "", string orden = "")
        {
            // Records each attribute text already emitted. It spans the whole call, so an
            // attribute seen under one system type is not repeated under a later one.
            Dictionary<string, int> lTest = new Dictionary<string, int>();
            try
            {
                DataRow[] drResult;
                // Sorting by system type puts rows of one type next to each other, which the
                // header logic below relies on.
                drResult = dtZonaDetalleAnomalia.Select(filtro, "IdObjTipoEquipamientoSistema ASC");

                // Running id given to entries. It advances once per input row, so a header shares
                // its number with the detail that follows it. Example: system ids 5, 5, 8 with
                // attributes A, B, A yield header 1, A 1, B 2, header 3, and the second A is
                // skipped.
                int k = 1;
                int actualTipoEquipamientoSistema = 0;

                List<ZonaGrupoDetalleAnomalia> lZonaGrupoDetalle = new List<ZonaGrupoDetalleAnomalia>();

                // An empty selection returns an empty list with no header.
                if (drResult.Length > 0)
                {
                    actualTipoEquipamientoSistema = drResult[0].Field<int>("IdObjTipoEquipamientoSistema");

                    // The first header always uses the system type id, without the heritable check
                    // applied to later headers.
                    ZonaGrupoDetalleAnomalia sisLoop = new ZonaGrupoDetalleAnomalia();
                    sisLoop.IdObjeto = k;
                    sisLoop.IdObjZona = drResult[0].Field<int>("IdObjZona");
                    sisLoop.IdObjTipoEquipamientoSistema = actualTipoEquipamientoSistema;
                    sisLoop.Sistema = drResult[0].Field<string>("Sistema");
                    sisLoop.IdObjCentro = drResult[0].Field<int>("IdObjCentro");
                    sisLoop.EsZona = drResult[0].Field<int>("EsZona");
                    sisLoop.CodigoRevision = drResult[0].Field<string>("CodigoRevision");
                    sisLoop.TipoEquipamientoHijo = drResult[0].Field<string>("TipoEquipamientoHijo");

                    lZonaGrupoDetalle.Add(sisLoop);

                    foreach (DataRow drRow in drResult)
                    {
                        int idObjTipoEquipamientoSistema = drRow.Field<int>("IdObjTipoEquipamientoSistema");

                        // Looked up for each row to learn whether the system type is heritable,
                        // which decides the type id of both the header and the detail.
                        TipoEquipamiento oTipoEquipamiento = oTipoEquipamientoNE.GetByID(idObjTipoEquipamientoSistema.ToString(),true);

                        // A new header starts whenever the system type differs from the previous
                        // row's. Since the rows are sorted, each type gets one header.
                        if (!(actualTipoEquipamientoSistema == idObjTipoEquipamientoSistema))
                        {
                            ZonaGrupoDetalleAnomalia sistema = new ZonaGrupoDetalleAnomalia();
                            if (oTipoEquipamiento.SistemaHeredable == 1)
                            {
                                sistema.SistemaHeredable = true;
                            }
                            sistema.IdObjeto = k;
                            sistema.IdObjZona = drRow.Field<int>("IdObjZona");
                            sistema.Sistema = drRow.Field<string>("Sistema");
                            // For a heritable system the group keeps the system type id. Otherwise
                            // it takes the child equipment type id.
                            if (sistema.SistemaHeredable)
                            {
                                sistema.IdObjTipoEquipamientoSistema = drRow.Field<int>("IdObjTipoEquipamientoSistema");
                            }
                            else
                            {
                                sistema.IdObjTipoEquipamientoSistema = drRow.Field<int>("IdObjTipoEquipamientoHijo");
                            }
                            sistema.IdObjCentro = drRow.Field<int>("IdObjCentro");
                            sistema.EsZona = drRow.Field<int>("EsZona");
                            sistema.CodigoRevision = drRow.Field<string>("CodigoRevision");
                            sistema.TipoEquipamientoHijo = drRow.Field<string>("TipoEquipamientoHijo");

                            lZonaGrupoDetalle.Add(sistema);
                        }
                        ZonaGrupoDetalleAnomalia detalle = new ZonaGrupoDetalleAnomalia();

                        if (oTipoEquipamiento.SistemaHeredable == 1)
                        {
                            detalle.SistemaHeredable = true;
                        }
                        detalle.IdObjeto = k;
                        detalle.IdObjZona = drRow.Field<int>("IdObjZona");
                        detalle.Sistema = drRow.Field<string>("Sistema");
                        detalle.Atributo = drRow.Field<string>("Atributo");
                        detalle.IdObjAtributoRevision = drRow.Field<int>("IdObjAtributoRevision");
                        
                        if (detalle.SistemaHeredable)
                        {
                            detalle.IdObjTipoEquipamientoSistema = drRow.Field<int>("IdObjTipoEquipamientoSistema");
                        }
                        else
                        {
                            detalle.IdObjTipoEquipamientoSistema = drRow.Field<int>("IdObjTipoEquipamientoHijo");
                        }
                        detalle.IdObjCentro = drRow.Field<int>("IdObjCentro");
                        detalle.EsZona = drRow.Field<int>("EsZona");
                        detalle.ValorRevision = drRow.Field<string>("ValorRevision");
                        detalle.CodigoRevision = drRow.Field<string>("CodigoRevision");
                        detalle.TipoEquipamientoHijo = drRow.Field<string>("TipoEquipamientoHijo");

                        // The first occurrence of an attribute wins; later rows with the same text
                        // add no detail entry.
                        if (!lTest.ContainsKey(detalle.Atributo))
                        {
                            // The counts use the row's raw IdObjTipoEquipamientoSistema, not the
                            // adjusted id stored in the detail, because that column is what the
                            // count methods filter on.
                            detalle.CantEquiposAnomalia = GetCantEquiposAnomalia(detalle.Atributo,
                                detalle.IdObjZona, drRow.Field<int>("IdObjTipoEquipamientoSistema"),
                                detalle.CodigoRevision);
                            detalle.CantEquiposEnCorrectivo = GetCantEquiposEnCorrectivo(detalle.Atributo,
                                detalle.IdObjZona, drRow.Field<int>("IdObjTipoEquipamientoSistema"),
                                detalle.CodigoRevision);
                            lZonaGrupoDetalle.Add(detalle);
                            lTest.Add(detalle.Atributo, 1);
                        }
                        // The current type advances only after the entries are built, so the
                        // comparison above always sees the previous row's type.
                        actualTipoEquipamientoSistema = drRow.Field<int>("IdObjTipoEquipamientoSistema");
                        k++;
                    }
                }
                return lZonaGrupoDetalle;
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Counts distinct equipment ids among live rows whose attribute text, zone, revision code
        /// and system type id all match exactly. Rows with a null CodigoRevision or Atributo are
        /// skipped before comparing. Example: matching rows for equipment 10, 10 and 12 give 2.
        /// </summary>
        public int GetCantEquiposAnomalia(string pAtributoRevision, int pIdZona, int pIdTipoEquipamiento, string pCodigoRevision)
        {
            try
            {
                int cantidad = 0;

                cantidad = dtZonaDetalleAnomalia.AsEnumerable()
                    .Where(x => x.RowState != DataRowState.Deleted)
                    .Where(x => x.RowState != DataRowState.Detached)
                    .Where(x => x.RowState != DataRowState.Detached)
                    .Where(y => y["CodigoRevision"] != DBNull.Value)
                    .Where(z => z["Atributo"] != DBNull.Value)
                    .Where(za =>
                    {
                        if (za.Field<string>("Atributo").Equals(pAtributoRevision))
                        {
                            if (za.Field<int>("IdObjZona").Equals(pIdZona) && za.Field<string>("CodigoRevision").Equals(pCodigoRevision))
                            {
                                return za.Field<int>("IdObjTipoEquipamientoSistema").Equals(pIdTipoEquipamiento);
                            }
                        }
                        return false;
                    })
                    .Select(zo => zo.Field<int>("IdObjEquipamiento")).Distinct()
                    .Count();


                return cantidad;
            }
            catch (Exception e)
            {
                throw e;
            }
        }

        /// <summary>
        /// Uses the same matching as GetCantEquiposAnomalia, but a row counts only when it has a
        /// non-empty corrective code or its resuelto flag is 1. Example: equipment 10 with code
        /// "AC1" and equipment 12 with an empty code and resuelto 0 give 1.
        /// </summary>
        public int GetCantEquiposEnCorrectivo(string pIdAtributoRevision, int pIdZona, int pIdTipoEquipamiento, string pCodigoRevision)
        {
            try
            {
                int cantidad = 0;

                cantidad = dtZonaDetalleAnomalia.AsEnumerable()
                    .Where(x => x.RowState != DataRowState.Deleted)
                    .Where(x => x.RowState != DataRowState.Detached)
                    .Where(x => x.RowState != DataRowState.Detached)
                    .Where(x => x.RowState != DataRowState.Detached)
                    .Where(y => y["CodigoRevision"] != DBNull.Value)
                    .Where(z => z["Atributo"] != DBNull.Value)
                    .Where(za => 
                    {
                        if (za.Field<string>("Atributo").Equals(pIdAtributoRevision)) {
                            if (za.Field<int>("IdObjZona").Equals(pIdZona) && za.Field<string>("CodigoRevision").Equals(pCodigoRevision)){
                                if (za.Field<int>("IdObjTipoEquipamientoSistema").Equals(pIdTipoEquipamiento)) {
                                    return za.Field<string>("CodigoCorrectivo") != "" || za.Field<byte>("resuelto") == 1;
                                }
                            }
                        }
                        return false;
                    })
                    .Select(zo => zo.Field<int>("IdObjEquipamiento")).Distinct()
                    .Count();

                return cantidad;
            }
            catch (Exception e)
            {
                throw e;
            }
        }
        #endregion

        #region Guardar
        //Debemos guardar la anomalia que se selecciono
        public bool AgregarAnomalia(ResultadoRevision pResultadoRevision, Zona pZona, TipoEquipamiento pTipoEquipamientoSistema,
            string pCodigoRevision, string pCodigoCorrectivo = "", bool pGuardarArchivo = true, string pValorAnomalia = "")
        {
            try
            {
                Equipamiento oEquipamiento = oEquipamientoNE.GetByID(pResultadoRevision.GetValor("IdObjEquipamiento").ToString(),false);
                AtributoRevision oAtributoRevision = oAtributoRevisionNE.GetByID(pResultadoRevision.GetValor("IdObjAtributoRevision").ToString());

                int idObjTipoEquipamiento = (int)oEquipamiento.GetValor("IdObjTipoEquipamiento");
                TipoEquipamiento oTipoEquipamiento = oTipoEquipamientoNE.GetByID(idObjTipoEquipamiento.ToString(),true);

                DataTable dtRevisionPlanificada =  oRevisionPlanificadaNE.GetDataTable();

                // The planned revision is matched by its Codigo. When none matches, the
                // periodicity id stays 0, and that id is still looked up and stored.
                DataRow drRevisionPlan = dtRevisionPlanificada.AsEnumerable()
                .Where(x => x.RowState != DataRowState.Deleted)
                .Where(x => x.RowState != DataRowState.Detached)
                .Where(r => r.Field<string>("Codigo").Equals(pCodigoRevision)).FirstOrDefault();

                int idObjPeriodicidad = 0;
                if (drRevisionPlan != null)
                {
                    idObjPeriodicidad = drRevisionPlan.Field<int>("IdObjPeriodicidad");
                }
                    
                Periodicidad oPeridicidad = oPeriodicidadNE.GetByID(idObjPeriodicidad.ToString());

                if (!(dtZonaDetalleAnomalia.Rows.Contains(pResultadoRevision.IdObjeto)))
                {
                    DataRow drNew = dtZonaDetalleAnomalia.NewRow();
                    // All three id columns take the revision result's id, which is also the
                    // primary key tested above.
                    drNew.SetField<int>("IdObjeto", pResultadoRevision.IdObjeto);
                    drNew.SetField<int>("IdCliente", pResultadoRevision.IdObjeto);
                    drNew.SetField<int>("IdServer", pResultadoRevision.IdObjeto);

                    drNew.SetField<int>("IdObjEquipamiento", oEquipamiento.IdObjeto);
                    drNew.SetField<int>("IdObjAtributoRevision", oAtributoRevision.IdObjeto);
                    // Stored as code and description joined with " - ". This text is what the
                    // selection methods group and count by.
                    drNew.SetField<string>("Atributo", oAtributoRevision.Codigo + " - " + oAtributoRevision.Descripcion);

                    drNew.SetField<int>("IdObjZona", pZona.IdObjeto);
                    // Rows added here are always marked as zone rows.
                    drNew.SetField<byte>("EsZona", (byte)1);
                    drNew.SetField<string>("Zona", pZona.Descripcion);
                    drNew.SetField<string>("Sistema", pTipoEquipamientoSistema.Descripcion); 
                    drNew.SetField<string>("TipoEquipamientoHijo", oTipoEquipamiento.Descripcion);
                    drNew.SetField<string>("Periodicidad", oPeridicidad.Descripcion);

                    drNew.SetField<int>("IdObjPeriodicidad", idObjPeriodicidad);
                    drNew.SetField<int>("IdObjCentro", pZona.IdObjCentro);
                    drNew.SetField<int>("IdObjGrupoEquipamiento", (int)oEquipamiento.GetValor("IdObjGrupoEquipamiento"));

                    // For a heritable system the row is filed under the system type. Otherwise it
                    // goes under the equipment's own type, which then equals
                    // IdObjTipoEquipamientoHijo.
                    if (pTipoEquipamientoSistema.SistemaHeredable == 1)
                    {
                        drNew.SetField<int>("IdObjTipoEquipamientoSistema", pTipoEquipamientoSistema.IdObjeto);
                    }
                    else
                    {
                        drNew.SetField<int>("IdObjTipoEquipamientoSistema", oTipoEquipamiento.IdObjeto);
                    }
                    drNew.SetField<int>("IdObjTipoEquipamientoHijo", oTipoEquipamiento.IdObjeto);
                    drNew.SetField<string>("CodigoRevision", pCodigoRevision);
                    drNew.SetField<string>("CodigoCorrectivo", pCodigoCorrectivo);
                    drNew.SetField<int>("IdObjResultadoRevision", pResultadoRevision.IdObjeto);
                    drNew.SetField<int>("IdObjRevision", (int)pResultadoRevision.GetValor("IdObjRevision"));

                    DataRow drResultadoRevision = pResultadoRevision.GetDataRow();

                    // The result's own ValorRevision wins over the argument when it is not null.
                    // Example: argument "3" with stored "5" gives "5"; argument "3" with a null
                    // stored value gives "3"; neither gives "".
                    string valorAnomalia = "";
                    if (!string.IsNullOrEmpty(pValorAnomalia))
                    {
                        valorAnomalia = pValorAnomalia;
                    }
                    if (!drResultadoRevision.IsNull("ValorRevision"))
                    {
                        valorAnomalia = drResultadoRevision.Field<String>("ValorRevision");
                    }
                    
                    drNew.SetField<string>("ValorRevision", valorAnomalia);
                    drNew.SetField<byte>("Resuelta", (byte)0);
                    drNew.SetField<byte>("resuelto", (byte)0);

                    // Clears the solved flag on the result object as well as on the new row, so
                    // both start unsolved.
                    pResultadoRevision.SetValor("resuelto", 0);
                    // Rows.Add throws a ConstraintException for a primary key already present; the
                    // Contains check above keeps this from happening.
                    dtZonaDetalleAnomalia.Rows.Add(drNew);

                    if (GestorArchivos.ArchivoDat.Ds.Tables.Contains("ResultadoRevisionAnomalia"))
                    {
                        DataTable dtResultadoRevisionAnomalia = GestorArchivos.ArchivoDat.Ds.Tables["ResultadoRevisionAnomalia"];
                        // The mirror row uses the same id and is skipped when that id already
                        // exists. A failure while building it is only written to the console and
                        // does not stop the save below.
                        if (!(dtResultadoRevisionAnomalia.Rows.Contains(pResultadoRevision.IdObjeto)))
                        {
                            try
                            {
                                DataRow drResultadoRevisionAnomalia = dtResultadoRevisionAnomalia.NewRow();
                                drResultadoRevisionAnomalia.SetField<int>("IdObjeto", pResultadoRevision.IdObjeto);
                                drResultadoRevisionAnomalia.SetField<int>("IdCliente", pResultadoRevision.IdObjeto);
                                drResultadoRevisionAnomalia.SetField<int>("IdServer", pResultadoRevision.IdObjeto);
                                drResultadoRevisionAnomalia.SetField<string>("CodigoRevision", pCodigoRevision);
                                drResultadoRevisionAnomalia.SetField<int>("IdObjAtributoRevision", oAtributoRevision.IdObjeto);
                                drResultadoRevisionAnomalia.SetField<int>("IdObjEquipamiento", oEquipamiento.IdObjeto);
                                drResultadoRevisionAnomalia.SetField<int>("IdObjRevision", (int)pResultadoRevision.GetValor("IdObjRevision"));
                                drResultadoRevisionAnomalia.SetField<string>("valorrevision", valorAnomalia);
                                drResultadoRevisionAnomalia.SetField<byte>("resuelto", (byte)0);
                                dtResultadoRevisionAnomalia.Rows.Add(drResultadoRevisionAnomalia);
                            }
                            catch (Exception e)
                            {
                                Consola.WriteLine("Error al agregar dtResultadoRevisionAnomalia " + e.Message);
                            }
                        }
                    }

                    // With pGuardarArchivo false the new rows stay in memory until a later save,
                    // so callers can add several anomalies and save once.
                    if (pGuardarArchivo)
                    {
                        Global.GuardarCambiosLocalesGeneralDirecto(false);
                    }
                }
                return true;
            }
            catch (Exception ex)
            {
                throw ex;
            }
        } 

        /// <summary>
        /// Variant of AgregarAnomalia that takes raw ids. It adds nothing unless the planned
        /// revision with pCodigoRevision exists, and it always files the row under the passed
        /// system type whether or not that type is heritable. It stores ValorRevision as given,
        /// touches no revision result object and writes no ResultadoRevisionAnomalia row. It
        /// returns true whether or not a row was added.
        /// </summary>
        public bool AgregarAnomaliaGeneral(int idResultadoRevision, int idAtributoRevision, int idEquipamiento, int idRevision, string ValorRevision, Zona pZona, TipoEquipamiento pTipoEquipamientoSistema,
            string pCodigoRevision, string pCodigoCorrectivo = "", bool pGuardarArchivo = true)
        {
            try
            {
                Equipamiento oEquipamiento = oEquipamientoNE.GetByID(idEquipamiento.ToString(), false);
                AtributoRevision oAtributoRevision = oAtributoRevisionNE.GetByID(idAtributoRevision.ToString());

                int idObjTipoEquipamiento = (int)oEquipamiento.GetValor("IdObjTipoEquipamiento");
                TipoEquipamiento oTipoEquipamiento = oTipoEquipamientoNE.GetByID(idObjTipoEquipamiento.ToString(),true);

                DataTable dtRevisionPlanificada = oRevisionPlanificadaNE.GetDataTable();

                DataRow drRevisionPlan = dtRevisionPlanificada.AsEnumerable()
                .Where(x => x.RowState != DataRowState.Deleted)
                .Where(x => x.RowState != DataRowState.Detached)
                .Where(r => r.Field<string>("Codigo").Equals(pCodigoRevision)).FirstOrDefault();

                int idObjPeriodicidad = 0;
                if (drRevisionPlan != null)
                {
                    idObjPeriodicidad = drRevisionPlan.Field<int>("IdObjPeriodicidad");
                }

                if (drRevisionPlan != null)
                {
                    Periodicidad oPeridicidad = oPeriodicidadNE.GetByID(idObjPeriodicidad.ToString());

                    // A row already present for this result id is left unchanged, so repeated
                    // calls add nothing.
                    if (!(dtZonaDetalleAnomalia.Rows.Contains(idResultadoRevision)))
                    {
                        DataRow drNew = dtZonaDetalleAnomalia.NewRow();
                        drNew.SetField<int>("IdObjeto", idResultadoRevision);
                        drNew.SetField<int>("IdCliente", idResultadoRevision);
                        drNew.SetField<int>("IdServer", idResultadoRevision);

                        drNew.SetField<int>("IdObjEquipamiento", oEquipamiento.IdObjeto);
                        drNew.SetField<int>("IdObjAtributoRevision", oAtributoRevision.IdObjeto);
                        drNew.SetField<string>("Atributo", oAtributoRevision.Codigo + " - " + oAtributoRevision.Descripcion);

                        drNew.SetField<int>("IdObjZona", pZona.IdObjeto);
                        drNew.SetField<byte>("EsZona", (byte)1);
                        drNew.SetField<string>("Zona", pZona.Descripcion);
                        drNew.SetField<string>("Sistema", pTipoEquipamientoSistema.Descripcion);
                        drNew.SetField<string>("TipoEquipamientoHijo", oTipoEquipamiento.Descripcion);
                        drNew.SetField<string>("Periodicidad", oPeridicidad.Descripcion);

                        drNew.SetField<int>("IdObjPeriodicidad", idObjPeriodicidad);
                        drNew.SetField<int>("IdObjCentro", pZona.IdObjCentro);
                        drNew.SetField<int>("IdObjGrupoEquipamiento", (int)oEquipamiento.GetValor("IdObjGrupoEquipamiento"));

                        drNew.SetField<int>("IdObjTipoEquipamientoSistema", pTipoEquipamientoSistema.IdObjeto);

                        drNew.SetField<int>("IdObjTipoEquipamientoHijo", oTipoEquipamiento.IdObjeto);
                        drNew.SetField<string>("CodigoRevision", pCodigoRevision);
                        drNew.SetField<string>("CodigoCorrectivo", pCodigoCorrectivo);
                        drNew.SetField<int>("IdObjResultadoRevision", idResultadoRevision);
                        drNew.SetField<int>("IdObjRevision", idRevision);

                        drNew.SetField<string>("ValorRevision", ValorRevision);
                        drNew.SetField<byte>("Resuelta", (byte)0);
                        drNew.SetField<byte>("resuelto", (byte)0);

                        dtZonaDetalleAnomalia.Rows.Add(drNew);

                        if (pGuardarArchivo)
                        {
                            Global.GuardarCambiosLocalesGeneralDirecto(false);
                        }
                    }
                }
                
                return true;
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        //Debemos quitar la anomalia de la revision actual
        public bool QuitarAnomalia(int pIdResultadoRevision, int pIdEquipamiento, bool pGuardarArchivo = true, bool pDesdeCorrectivo = false)
        {
            try
            {
                // Re-reading makes this method use whatever ZonaDetalleAnomalia table the dataset
                // holds now, and it also updates the cached field for later calls.
                dtZonaDetalleAnomalia = GestorArchivos.ArchivoDat.Ds.Tables["ZonaDetalleAnomalia"];

                DataRow drZdAnom = dtZonaDetalleAnomalia.AsEnumerable()
                    .Where(x => x.RowState != DataRowState.Deleted)
                    .Where(x => x.RowState != DataRowState.Detached)
                    .Where(y => y["IdObjResultadoRevision"] != DBNull.Value)
                    .Where(y => y["IdObjEquipamiento"] != DBNull.Value)
                    .Where(zda => zda.Field<int>("IdObjResultadoRevision").Equals(pIdResultadoRevision)
                        && zda.Field<int>("IdObjEquipamiento").Equals(pIdEquipamiento)).FirstOrDefault();
                
                if (drZdAnom != null)
                {
                    if (!pDesdeCorrectivo)
                    {
                        // DataRowCollection.Remove takes the row out of the collection rather than
                        // marking it Deleted, so no deleted row stays in the table for change
                        // tracking.
                        dtZonaDetalleAnomalia.Rows.Remove(drZdAnom);
                    }
                    else
                    {
                        drZdAnom.SetField<byte>("Resuelta", (byte)0);
                        drZdAnom.SetField<string>("COdigoCorrectivo", "");
                    }

                    if(pGuardarArchivo)
                    {
                        Global.GuardarCambiosLocalesGeneralDirecto(false);
                    }
                }

                // After a removal no row matches, so this call only changes a row kept by the
                // corrective path, setting its resuelto and Resuelta to 0.
                ActualizarEstadoAnomalia2(pIdResultadoRevision, pIdEquipamiento, 0);

                return true;
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        //Debemos quitar las anomalias del equipo en la revision indicada
        public bool QuitarTodasAnomalias(int pIdRevision, int pIdEquipamiento, bool pGuardarArchivo = true)
        {
            try
            {
                List<DataRow> drZdAnom = dtZonaDetalleAnomalia.AsEnumerable()
                    .Where(x => x.RowState != DataRowState.Deleted)
                    .Where(x => x.RowState != DataRowState.Detached)
                    .Where(zda => zda.Field<int>("IdObjRevision").Equals(pIdRevision)
                    && zda.Field<int>("IdObjEquipamiento").Equals(pIdEquipamiento)).ToList();

                if (drZdAnom != null)
                {
                    foreach (var item in drZdAnom)
                    {
                        dtZonaDetalleAnomalia.Rows.Remove(item);
                    }

                    if (pGuardarArchivo)
                    {
                        Global.GuardarCambiosLocalesGeneralDirecto(false);
                    }
                }

                return true;
            }
            catch (Exception)
            {
                return true;
            }
        }

        /// <summary>
        /// Sets both solved flags of the first live row for this result and equipment to bEstado,
        /// and returns true whether or not a row was found. Nothing is saved here, so callers must
        /// save.
        /// </summary>
        public bool ActualizarEstadoAnomalia(int pIdResultadoRevision, int pIdEquipamiento, byte bEstado)
        {
            try
            {
                DataRow drZdAnom = dtZonaDetalleAnomalia.AsEnumerable()
                    .Where(x => x.RowState != DataRowState.Deleted)
                    .Where(x => x.RowState != DataRowState.Detached)
                    .Where(y => y["IdObjResultadoRevision"] != DBNull.Value)
                    .Where(y => y["IdObjEquipamiento"] != DBNull.Value)
                    .Where(zda => zda.Field<int>("IdObjResultadoRevision").Equals(pIdResultadoRevision)
                        && zda.Field<int>("IdObjEquipamiento").Equals(pIdEquipamiento)).FirstOrDefault();

                if (drZdAnom != null)
                {
                    drZdAnom.SetField<byte>("Resuelta", bEstado);
                    drZdAnom.SetField<byte>("resuelto", bEstado);
                }

                return true;
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Same lookup and effect as ActualizarEstadoAnomalia, but it writes resuelto before
        /// Resuelta. It also leaves saving to the caller.
        /// </summary>
        public bool ActualizarEstadoAnomalia2(int pIdResultadoRevision, int pIdEquipamiento, byte bEstado)
        {
            try
            {
                DataRow drZdAnom = dtZonaDetalleAnomalia.AsEnumerable()
                    .Where(x => x.RowState != DataRowState.Deleted)
                    .Where(x => x.RowState != DataRowState.Detached)
                    .Where(y => y["IdObjResultadoRevision"] != DBNull.Value)
                    .Where(y => y["IdObjEquipamiento"] != DBNull.Value)
                    .Where(zda => zda.Field<int>("IdObjResultadoRevision").Equals(pIdResultadoRevision)
                        && zda.Field<int>("IdObjEquipamiento").Equals(pIdEquipamiento)).FirstOrDefault();

                if (drZdAnom != null)
                {
                    drZdAnom.SetField<byte>("resuelto", bEstado);
                    drZdAnom.SetField<byte>("Resuelta", bEstado);
                }

                return true;
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }
        #endregion
    }
}
