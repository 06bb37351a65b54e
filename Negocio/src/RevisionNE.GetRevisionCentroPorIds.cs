/*
 * Looks up revisions (Revision) for a centre and equipment type on a planned date, in two steps.
 * First it takes the equipment revision programme rows from oProgRevisionEqNE.GetDataTable(),
 * filtered by zone, centre and equipment type and walked from the highest IdObjeto down. Then, for
 * each programme, it searches this class's own GetDataTable() for revision rows that match the
 * date text, the programme id, the revision code and, depending on
 * oConfig.RequierePlanificacionTrabajoTecnico, the technician group. Each matching id is loaded
 * with GetByID. The two single-result methods stop at the first non-null revision, and the list
 * method gathers every match.
 */
using BaseNegocio;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;
using Datos;
using Entidades;
using System.Data;
using System.Web;
using System.Collections;
using System.Net.Http;

namespace Negocio
{
    public partial class RevisionNE : BaseNE<Revision>
    {
        /// <summary>
        /// Returns the first revision found for the given centre, equipment type, date and code,
        /// trying newer programmes and newer revisions first. An idZona of 0 searches only
        /// programmes that have no zone. A nonzero idZona searches only programmes in that zone.
        /// </summary>
        public Revision GetRevisionCentroPorIds(int idObjCentro, int IdObjTipoEq, DateTime pFechaPrevista, int idObjPeriodicidad, int idZona = 0, string pCodigoRevision = "")
        {
            try
            {
                // Stays null unless GetByID returns a revision, so null is the "not found" result.
                Revision oRevision = null;

                // Programme rows for equipment revisions. Each row's IdObjeto is what the revision
                // rows point to through IdObjProgRevisionEq.
                var dtRevEquipamientos = oProgRevisionEqNE.GetDataTable();

                IEnumerable<DataRow> x = null;

                // Zone 0 stands for "no zone", and it matches only rows whose IdObjZona is DBNull,
                // never a row whose zone is 0.
                if (idZona == 0)
                {
                    x = dtRevEquipamientos.AsEnumerable()
                       .Where(x => x["IdObjZona"] == DBNull.Value)
                       .Where(row => row.Field<int>("IdObjCentro").Equals(idObjCentro)
                       && row.Field<int>("IdObjTipoEquipamiento").Equals(IdObjTipoEq))
                       .OrderByDescending(row => row.Field<int>("IdObjeto"));
                }
                else
                {
                    // Rows with a null zone are dropped first, so the check below only compares
                    // real zone values.
                    x = dtRevEquipamientos.AsEnumerable()
                       .Where(x => x["IdObjZona"] != DBNull.Value)
                       .Where(row => 
                             {
                                 // The raw column value is compared with the boxed idZona through
                                 // object.Equals, so it matches only when the stored value is an
                                 // equal int.
                                 if (row["IdObjZona"].Equals(idZona))
                                 {
                                     if (row.Field<int>("IdObjCentro").Equals(idObjCentro))
                                     {
                                         if (row.Field<int>("IdObjTipoEquipamiento").Equals(IdObjTipoEq))
                                             return true;
                                     }
                                 }
                                 return false;
                             })
                       .OrderByDescending(row => row.Field<int>("IdObjeto"));
                }

                // Revision rows for this entity, searched once for each candidate programme.
                var dtProgramaciones = GetDataTable();
                // Programmes are visited from the highest IdObjeto down, so the newest matching
                // programme is used first.
                foreach (DataRow row in x)
                {
                    int idObjProgRevEq = row.Field<int>("IdObjeto");
                    // When the setting is 0, only revisions whose IdObjGrupoTecnico is listed in
                    // DataProvider.GruposTecnico count. Any other value skips the group check.
                    if(oConfig.RequierePlanificacionTrabajoTecnico == 0)
                    {
                        // FechaPrevista is stored as text, so the date is matched as the string
                        // that ToShortDateString2 produces, and codigo must equal pCodigoRevision
                        // exactly, including the empty default. Example: if revision rows 40, 40
                        // and 35 match, Distinct gives 40 then 35.
                        var y = dtProgramaciones.AsEnumerable()
                            .Where(row => (
                                    row.Field<string>("FechaPrevista").Equals(pFechaPrevista.ToShortDateString2())
                                    && row.Field<int>("IdObjProgRevisionEq").Equals(idObjProgRevEq)
                                    && (DataProvider.GruposTecnico.Contains(row.Field<int>("IdObjGrupoTecnico")))
                                    && row.Field<string>("codigo").Equals(pCodigoRevision)
                                    ))
                            .OrderByDescending(row => row.Field<int>("IdObjeto"))
                            .Select(row => row.Field<int>("IdObjeto"))
                            .Distinct();

                        // Following the example, GetByID("40") is tried first. If it returns null,
                        // 35 is tried, and if both are null the next programme is searched.
                        foreach (var _IdObjeto in y)
                        {
                            oRevision = GetByID(_IdObjeto.ToString());

                            if (!(oRevision == null))
                                break;
                        }

                        // The inner break only leaves the id loop. This second check also ends the
                        // programme loop once a revision is found.
                        if (!(oRevision == null))
                            break;
                    }
                    else
                    {
                        // Same search as above without the technician-group condition.
                        var y = dtProgramaciones.AsEnumerable()
                            .Where(row => (
                                    row.Field<string>("FechaPrevista").Equals(pFechaPrevista.ToShortDateString2())
                                    && row.Field<int>("IdObjProgRevisionEq").Equals(idObjProgRevEq)
                                    && row.Field<string>("codigo").Equals(pCodigoRevision)
                                    ))
                            .OrderByDescending(row => row.Field<int>("IdObjeto"))
                            .Select(row => row.Field<int>("IdObjeto"))
                            .Distinct();

                        foreach (var _IdObjeto in y)
                        {
                            oRevision = GetByID(_IdObjeto.ToString());

                            if (!(oRevision == null))
                                break;
                        }

                        if (!(oRevision == null))
                            break;
                    }
                }

                // Null when no programme produced a revision that GetByID could load.
                return oRevision;
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Works like GetRevisionCentroPorIds, but takes nullable ids and keeps only programme rows
        /// whose IdObjSeguimientoInternoEquipo is 0.
        /// </summary>
        public Revision GetRevisionCentroPorIdsNoIndividual(int? idObjCentro, int? IdObjTipoEq, DateTime pFechaPrevista, int? idObjPeriodicidad, int? idZona = 0, string pCodigoRevision = "")
        {
            try
            {
                Revision oRevision = null;

                var dtRevEquipamientos = oProgRevisionEqNE.GetDataTable();

                IEnumerable<DataRow> x = null;

                // Null ids are turned into 0 before filtering, so a null idZona searches zone-less
                // programmes, as 0 does.
                if (idObjCentro == null) { idObjCentro = 0; }
                if (IdObjTipoEq == null) { IdObjTipoEq = 0; }
                if (idObjPeriodicidad == null) { idObjPeriodicidad = 0; }
                if (idZona == null) { idZona = 0; }

                if (idZona == 0)
                {
                    // Rows with a null IdObjSeguimientoInternoEquipo or IdObjTipoEquipamiento are
                    // dropped before Field<int> reads them. Only a stored value of 0 passes, not a
                    // null one.
                    x = dtRevEquipamientos.AsEnumerable()
                       .Where(x => x["IdObjZona"] == DBNull.Value && x["IdObjSeguimientoInternoEquipo"] != DBNull.Value && x["IdObjTipoEquipamiento"] != DBNull.Value)
                       .Where(row => row.Field<int>("IdObjCentro").Equals(idObjCentro)
                       && row.Field<int>("IdObjTipoEquipamiento").Equals(IdObjTipoEq)
                       && row.Field<int>("IdObjSeguimientoInternoEquipo").Equals(0))
                       .OrderByDescending(row => row.Field<int>("IdObjeto"));
                }
                else
                {
                    x = dtRevEquipamientos.AsEnumerable()
                       .Where(x => x["IdObjZona"] != DBNull.Value && x["IdObjSeguimientoInternoEquipo"] != DBNull.Value && x["IdObjTipoEquipamiento"] != DBNull.Value)
                       .Where(row =>
                       {
                          
                           // idZona is a nullable int here, but it has already been given a value,
                           // so it boxes to a plain int for this comparison.
                           if (row["IdObjZona"].Equals(idZona))
                           {
                               if (row.Field<int>("IdObjCentro").Equals(idObjCentro))
                               {
                                   if (row.Field<int>("IdObjTipoEquipamiento").Equals(IdObjTipoEq)
                                    && row.Field<int>("IdObjSeguimientoInternoEquipo").Equals(0))
                                       return true;
                               }
                           }
                           return false;
                       })
                       .OrderByDescending(row => row.Field<int>("IdObjeto"));
                }

                var dtProgramaciones = GetDataTable();
               
                foreach (DataRow row in x)
                {
                    // Programme rows without an IdObjeto are skipped rather than read as an int.
                    if (row["IdObjeto"] != DBNull.Value)
                    {
                        int idObjProgRevEq = row.Field<int>("IdObjeto");
                        if (oConfig.RequierePlanificacionTrabajoTecnico == 0)
                        {
                            // Rows missing the programme id, the own id or the technician group
                            // are removed first, so the int reads in the next filter do not meet
                            // DBNull.
                            var y = dtProgramaciones.AsEnumerable()
                                .Where(x => x["IdObjProgRevisionEq"] != DBNull.Value && x["IdObjeto"] != DBNull.Value && x["IdObjGrupoTecnico"] != DBNull.Value)
                                .Where(row => (
                                        row.Field<string>("FechaPrevista").Equals(pFechaPrevista.ToShortDateString2())
                                        && row.Field<int>("IdObjProgRevisionEq").Equals(idObjProgRevEq)
                                        && (DataProvider.GruposTecnico.Contains(row.Field<int>("IdObjGrupoTecnico")))
                                        && row.Field<string>("codigo").Equals(pCodigoRevision)
                                        ))
                                .OrderByDescending(row => row.Field<int>("IdObjeto"))
                                .Select(row => row.Field<int>("IdObjeto"))
                                .Distinct();

                            foreach (var _IdObjeto in y)
                            {
                                oRevision = GetByID(_IdObjeto.ToString());

                                if (!(oRevision == null))
                                    break;
                            }

                            if (!(oRevision == null))
                                break;
                        }
                        else
                        {
                            // When planning is required there is no group condition, matching the
                            // other method's behaviour.
                            var y = dtProgramaciones.AsEnumerable()
                                .Where(row => (
                                        row.Field<string>("FechaPrevista").Equals(pFechaPrevista.ToShortDateString2())
                                        && row.Field<int>("IdObjProgRevisionEq").Equals(idObjProgRevEq)
                                        && row.Field<string>("codigo").Equals(pCodigoRevision)
                                        ))
                                .OrderByDescending(row => row.Field<int>("IdObjeto"))
                                .Select(row => row.Field<int>("IdObjeto"))
                                .Distinct();

                            foreach (var _IdObjeto in y)
                            {
                                oRevision = GetByID(_IdObjeto.ToString());

                                if (!(oRevision == null))
                                    break;
                            }

                            if (!(oRevision == null))
                                break;
                        }
                    }
                }


                // Null when no matching programme led to a loadable revision.
                return oRevision;
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }


        /// <summary>
        /// Same search as GetRevisionCentroPorIds, but it never stops early. It returns every
        /// revision id found across all matching programmes, ordered by programme and then by
        /// revision, highest first.
        /// </summary>
        public List<Revision> GetRevisionesCentroPorIds(int idObjCentro, int IdObjTipoEq, DateTime pFechaPrevista, int idObjPeriodicidad, int idZona = 0, string pCodigoRevision = "")
        {
            try
            {
                Revision oRevision = null;

                var dtRevEquipamientos = oProgRevisionEqNE.GetDataTable();

                IEnumerable<DataRow> x = null;

                // Always returned, so a search with no matches gives an empty list and never null.
                List<Revision> oRevisiones = new List<Revision>();

                if (idZona == 0)
                {
                    x = dtRevEquipamientos.AsEnumerable()
                       .Where(x => x["IdObjZona"] == DBNull.Value)
                       .Where(row => row.Field<int>("IdObjCentro").Equals(idObjCentro)
                       && row.Field<int>("IdObjTipoEquipamiento").Equals(IdObjTipoEq))
                       .OrderByDescending(row => row.Field<int>("IdObjeto"));
                }
                else
                {
                    x = dtRevEquipamientos.AsEnumerable()
                       .Where(x => x["IdObjZona"] != DBNull.Value)
                       .Where(row =>
                       {
                           if (row["IdObjZona"].Equals(idZona))
                           {
                               if (row.Field<int>("IdObjCentro").Equals(idObjCentro))
                               {
                                   if (row.Field<int>("IdObjTipoEquipamiento").Equals(IdObjTipoEq))
                                       return true;
                               }
                           }
                           return false;
                       })
                       .OrderByDescending(row => row.Field<int>("IdObjeto"));
                }

                var dtProgramaciones = GetDataTable();
                foreach (DataRow row in x)
                {
                    int idObjProgRevEq = row.Field<int>("IdObjeto");
                    if (oConfig.RequierePlanificacionTrabajoTecnico == 0)
                    {
                        var y = dtProgramaciones.AsEnumerable()
                            .Where(row => (
                                    row.Field<string>("FechaPrevista").Equals(pFechaPrevista.ToShortDateString2())
                                    && row.Field<int>("IdObjProgRevisionEq").Equals(idObjProgRevEq)
                                    && (DataProvider.GruposTecnico.Contains(row.Field<int>("IdObjGrupoTecnico")))
                                    && row.Field<string>("codigo").Equals(pCodigoRevision)
                                    ))
                            .OrderByDescending(row => row.Field<int>("IdObjeto"))
                            .Select(row => row.Field<int>("IdObjeto"))
                            .Distinct();

                        // Every distinct matching id is loaded and added, so the list has one
                        // entry per id, whatever GetByID returns.
                        foreach (var _IdObjeto in y)
                        {
                            oRevision = GetByID(_IdObjeto.ToString());
                            oRevisiones.Add(oRevision);
                        }
                    }
                    else
                    {
                        var y = dtProgramaciones.AsEnumerable()
                            .Where(row => (
                                    row.Field<string>("FechaPrevista").Equals(pFechaPrevista.ToShortDateString2())
                                    && row.Field<int>("IdObjProgRevisionEq").Equals(idObjProgRevEq)
                                    && row.Field<string>("codigo").Equals(pCodigoRevision)
                                    ))
                            .OrderByDescending(row => row.Field<int>("IdObjeto"))
                            .Select(row => row.Field<int>("IdObjeto"))
                            .Distinct();

                        foreach (var _IdObjeto in y)
                        {
                            oRevision = GetByID(_IdObjeto.ToString());
                            oRevisiones.Add(oRevision);
                        }

                       
                    }
                }

                // Holds the results from all programmes, in the order the programmes were visited.
                return oRevisiones;
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

    }
}
