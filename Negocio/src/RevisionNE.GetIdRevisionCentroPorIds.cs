/*
 * Finds the id of a revision that is already planned for a centre, an equipment type and a planned
 * date, and never creates one. It joins the in-memory revision table with the equipment revision
 * programming table. One of four query variants is chosen by whether a zone is given and whether
 * technician work planning is configured. A zone adds zone and revision-code filters, and the
 * no-planning configuration limits revisions to the current technician groups. Each variant first
 * looks for rows tied to the given equipment and, if there are none, for rows programmed with no
 * equipment. The caller gets the highest matching id, or the highest one listing the equipment in
 * EquipamientoRevisar when asked, and 0 when nothing matches.
 */
using BaseNegocio;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using Entidades;

namespace Negocio
{
    public partial class RevisionNE : BaseNE<Revision>
    {

        /// <summary>
        /// Funcíon que obtiene el idObjRevisión de la revisión de prevista planificada (Las revisiones efectuadas se muestran en el propio módulo de revisión). 
        /// No se planificaran nuevas revisiones. Siempre se hará sobre una planificación creada por un PLC.
        /// </summary>
        /// <param name="idObjCentro">CodigoMantis 2796. Confirmada la inclusión de criterios en el where.</param>
        /// <param name="pFechaPrevista">Fecha en la que estamos planificando la visita</param>
        /// <param name="pControlarResultadoRevision">Si es true, solo devuelve revisiones en las que el equipo está pendiente de revisar, para poder tomar resultado. CodigoMantis 2796.</param>
        public int GetIdRevisionCentroPorIds(int idObjCentro, int IdObjTipoEq, DateTime pFechaPrevista, int idObjPeriodicidad, int idZona = 0, int idEquipo = 0,
                                            string pCodigoRevision = "", bool pControlarResultadoRevision = false)
        {
            // Any exception raised while reading the tables or evaluating the queries reaches the
            // catch at the end and is passed on to the caller, so a failure never turns into a 0
            // result.
            try
            {
                // Starts the timed section; the matching end call runs only on the success path,
                // just before the return.
                Global.StopClock("Inicia GetIdRevisionCentroPorIds", true);
                int result;
                // 0 is the not-found value, returned when no query or equipment check yields a
                // revision.
                result = 0;
                // Revision rows of this business object; each is joined below through
                // IdObjProgRevisionEq to the IdObjeto of a programming row, which carries the
                // centre, zone, equipment type and equipment.
                DataTable dtRevision = GetDataTable();
                DataTable dtProgRevisionEq = oProgRevisionEqNE.GetDataTable();
                // Read only when pControlarResultadoRevision is true; its rows link a revision
                // (IdObjRevision) to a piece of equipment (IdObjEquipamiento).
                DataTable dtRevisionesEquipoARevisar = GestorArchivos.ArchivoDatRevision.Ds.Tables["EquipamientoRevisar"];

                // Holds a lazy LINQ query that runs again on every enumeration: once for Count(),
                // then again in FirstOrDefault() or the foreach. Each run reads the tables as they
                // are at that moment.
                IEnumerable<int> query = null;
                int idRevision = 0;
                // Zone 0 means no zone. These two variants ignore IdObjZona and the revision
                // codigo, so pCodigoRevision has no effect on this path.
                if (idZona == 0)
                {
                    // 0 means technician work planning is not required. In that case revisions are
                    // also limited to those whose IdObjGrupoTecnico is in
                    // DataProvider.GruposTecnico.
                    if (oConfig.RequierePlanificacionTrabajoTecnico == 0)
                    {
                        #region Metemos idEquipo en la query
                        #region Resultado revisión cuando no tiene equipo APUNTADO y el centro está Sin Planificación
                        // Deleted and Detached rows are dropped from both tables before the join,
                        // because reading fields of a Deleted row through Field throws.
                        // FechaPrevista is matched as text against pFechaPrevista formatted by
                        // ToShortDateString2, so the stored value must use that same format.
                        // Descending IdObjeto order puts the highest id first, which is what the
                        // final selection relies on.
                        query = (from r in dtRevision.AsEnumerable().Where(r => r.RowState != DataRowState.Deleted && r.RowState != DataRowState.Detached)
                                 join pr in dtProgRevisionEq.AsEnumerable().Where(pr => pr.RowState != DataRowState.Deleted && pr.RowState != DataRowState.Detached)
                                        on r.Field<int>("IdObjProgRevisionEq") equals pr.Field<int>("IdObjeto")
                                 where
                                        pr.Field<int>("IdObjCentro").Equals(idObjCentro) &&
                                        r.Field<string>("FechaPrevista").Equals(pFechaPrevista.ToShortDateString2()) &&
                                        pr.Field<int>("IdObjTipoEquipamiento").Equals(IdObjTipoEq) &&
                                        DataProvider.GruposTecnico.Contains(r.Field<int>("IdObjGrupoTecnico")) &&
                                        pr.Field<int>("IdObjSeguimientoInternoEquipo").Equals(idEquipo)
                                 orderby r.Field<int>("IdObjeto") descending
                                 select r.Field<int>("IdObjeto"));
                        #endregion

                        #region Resultado revisión cuando no tiene equipo APUNTADO y el centro está Sin Planificación SIN RESULTADO
                        // Fallback for when nothing is programmed for this equipment: look for
                        // revisions programmed with no equipment (IdObjSeguimientoInternoEquipo
                        // 0). For example, with idEquipo 7, no rows for 7 and two rows for 0,
                        // those two are returned. When idEquipo is itself 0, this repeats the
                        // first search.
                        if (query.OfType<int>().Count() == 0)
                        {
                            query = (from r in dtRevision.AsEnumerable().Where(r => r.RowState != DataRowState.Deleted && r.RowState != DataRowState.Detached)
                                     join pr in dtProgRevisionEq.AsEnumerable().Where(pr => pr.RowState != DataRowState.Deleted && pr.RowState != DataRowState.Detached)
                                            on r.Field<int>("IdObjProgRevisionEq") equals pr.Field<int>("IdObjeto")
                                     where
                                            pr.Field<int>("IdObjCentro").Equals(idObjCentro) &&
                                            r.Field<string>("FechaPrevista").Equals(pFechaPrevista.ToShortDateString2()) &&
                                            pr.Field<int>("IdObjTipoEquipamiento").Equals(IdObjTipoEq) &&
                                            pr.Field<int>("IdObjSeguimientoInternoEquipo").Equals(0) &&
                                            DataProvider.GruposTecnico.Contains(r.Field<int>("IdObjGrupoTecnico"))
                                     orderby r.Field<int>("IdObjeto") descending
                                     select r.Field<int>("IdObjeto"));
                        }
                        #endregion
                        #endregion
                    }
                    else
                    {
                        #region Metemos idEquipo en la query PTT
                        #region Resultado revisión cuando no tiene equipo APUNTADO y el centro está CON Planificación
                        // Planning-required variant: it uses the same join, date, centre, type and
                        // equipment filters, but without the technician-group filter, so revisions
                        // of any group can match.
                        query = (from r in dtRevision.AsEnumerable().Where(r => r.RowState != DataRowState.Deleted && r.RowState != DataRowState.Detached)
                                 join pr in dtProgRevisionEq.AsEnumerable().Where(pr => pr.RowState != DataRowState.Deleted && pr.RowState != DataRowState.Detached)
                                        on r.Field<int>("IdObjProgRevisionEq") equals pr.Field<int>("IdObjeto")
                                 where
                                        pr.Field<int>("IdObjCentro").Equals(idObjCentro) &&
                                        r.Field<string>("FechaPrevista").Equals(pFechaPrevista.ToShortDateString2()) &&
                                        pr.Field<int>("IdObjTipoEquipamiento").Equals(IdObjTipoEq) &&
                                        pr.Field<int>("IdObjSeguimientoInternoEquipo").Equals(idEquipo)
                                 orderby r.Field<int>("IdObjeto") descending
                                 select r.Field<int>("IdObjeto"));
                        #endregion

                        #region Resultado revisión cuando no tiene equipo APUNTADO y el centro está CON Planificación SIN RESULTADO
                        // Same fallback to revisions programmed without equipment, still without
                        // the technician-group filter.
                        if (query.OfType<int>().Count() == 0)
                        {
                            query = (from r in dtRevision.AsEnumerable().Where(r => r.RowState != DataRowState.Deleted && r.RowState != DataRowState.Detached)
                                     join pr in dtProgRevisionEq.AsEnumerable().Where(pr => pr.RowState != DataRowState.Deleted && pr.RowState != DataRowState.Detached)
                                            on r.Field<int>("IdObjProgRevisionEq") equals pr.Field<int>("IdObjeto")
                                     where
                                            pr.Field<int>("IdObjCentro").Equals(idObjCentro) &&
                                            r.Field<string>("FechaPrevista").Equals(pFechaPrevista.ToShortDateString2()) &&
                                            pr.Field<int>("IdObjTipoEquipamiento").Equals(IdObjTipoEq) &&
                                            pr.Field<int>("IdObjSeguimientoInternoEquipo").Equals(0)
                                     orderby r.Field<int>("IdObjeto") descending
                                     select r.Field<int>("IdObjeto"));
                        }
                        #endregion
                        #endregion
                    }
                }
                else
                {
                    // With a zone, every variant also requires a matching IdObjZona and an exact,
                    // case-sensitive match between the revision codigo and pCodigoRevision.
                    if (oConfig.RequierePlanificacionTrabajoTecnico == 0)
                    {
                        #region Metemos idEquipo en la query
                        #region Resultado revisión cuando no tiene equipo APUNTADO y el centro está Sin Planificación
                        // No-planning configuration with a zone: centre, date, zone, type, codigo,
                        // equipment and technician group must all match.
                        query = (from r in dtRevision.AsEnumerable().Where(r => r.RowState != DataRowState.Deleted && r.RowState != DataRowState.Detached)
                                 join pr in dtProgRevisionEq.AsEnumerable().Where(pr => pr.RowState != DataRowState.Deleted && pr.RowState != DataRowState.Detached)
                                        on r.Field<int>("IdObjProgRevisionEq") equals pr.Field<int>("IdObjeto")
                                 where
                                        pr.Field<int>("IdObjCentro").Equals(idObjCentro) &&
                                        r.Field<string>("FechaPrevista").Equals(pFechaPrevista.ToShortDateString2()) &&
                                        pr.Field<int>("IdObjZona").Equals(idZona) &&
                                        pr.Field<int>("IdObjTipoEquipamiento").Equals(IdObjTipoEq) &&
                                        r.Field<string>("codigo").Equals(pCodigoRevision) &&
                                        pr.Field<int>("IdObjSeguimientoInternoEquipo").Equals(idEquipo) &&
                                        DataProvider.GruposTecnico.Contains(r.Field<int>("IdObjGrupoTecnico"))
                                 orderby r.Field<int>("IdObjeto") descending
                                 select r.Field<int>("IdObjeto"));
                        #endregion

                        #region Resultado revisión cuando no tiene equipo APUNTADO y el centro está Sin Planificación SIN RESULTADO
                        // Falls back to the zone's revisions programmed with no equipment, keeping
                        // the codigo and technician-group filters.
                        if (query.OfType<int>().Count() == 0)
                        {
                            query = (from r in dtRevision.AsEnumerable().Where(r => r.RowState != DataRowState.Deleted && r.RowState != DataRowState.Detached)
                                     join pr in dtProgRevisionEq.AsEnumerable().Where(pr => pr.RowState != DataRowState.Deleted && pr.RowState != DataRowState.Detached)
                                            on r.Field<int>("IdObjProgRevisionEq") equals pr.Field<int>("IdObjeto")
                                     where
                                            pr.Field<int>("IdObjCentro").Equals(idObjCentro) &&
                                            r.Field<string>("FechaPrevista").Equals(pFechaPrevista.ToShortDateString2()) &&
                                            pr.Field<int>("IdObjZona").Equals(idZona) &&
                                            pr.Field<int>("IdObjTipoEquipamiento").Equals(IdObjTipoEq) &&
                                            r.Field<string>("codigo").Equals(pCodigoRevision) &&
                                            pr.Field<int>("IdObjSeguimientoInternoEquipo").Equals(0) &&
                                            DataProvider.GruposTecnico.Contains(r.Field<int>("IdObjGrupoTecnico"))
                                     orderby r.Field<int>("IdObjeto") descending
                                     select r.Field<int>("IdObjeto"));
                        }
                        #endregion
                        #endregion
                    }
                    else
                    {
                        #region Metemos idEquipo en la query PTT
                        #region Resultado revisión cuando no tiene equipo APUNTADO y el centro está CON Planificación
                        // Planning-required configuration with a zone: the same filters as the
                        // variant above, minus the technician-group restriction.
                        query = (from r in dtRevision.AsEnumerable().Where(r => r.RowState != DataRowState.Deleted && r.RowState != DataRowState.Detached)
                                 join pr in dtProgRevisionEq.AsEnumerable().Where(pr => pr.RowState != DataRowState.Deleted && pr.RowState != DataRowState.Detached)
                                        on r.Field<int>("IdObjProgRevisionEq") equals pr.Field<int>("IdObjeto")
                                 where
                                        pr.Field<int>("IdObjCentro").Equals(idObjCentro) &&
                                        r.Field<string>("FechaPrevista").Equals(pFechaPrevista.ToShortDateString2()) &&
                                        pr.Field<int>("IdObjZona").Equals(idZona) &&
                                        pr.Field<int>("IdObjTipoEquipamiento").Equals(IdObjTipoEq) &&
                                        pr.Field<int>("IdObjSeguimientoInternoEquipo").Equals(idEquipo) &&
                                        r.Field<string>("codigo").Equals(pCodigoRevision)
                                 orderby r.Field<int>("IdObjeto") descending
                                 select r.Field<int>("IdObjeto"));
                        #endregion

                        #region Resultado revisión cuando no tiene equipo APUNTADO y el centro está CON Planificación SIN RESULTADO
                        // Falls back to the zone's revisions programmed with no equipment, again
                        // without the technician-group restriction.
                        if (query.OfType<int>().Count() == 0)
                        {
                            query = (from r in dtRevision.AsEnumerable().Where(r => r.RowState != DataRowState.Deleted && r.RowState != DataRowState.Detached)
                                     join pr in dtProgRevisionEq.AsEnumerable().Where(pr => pr.RowState != DataRowState.Deleted && pr.RowState != DataRowState.Detached)
                                            on r.Field<int>("IdObjProgRevisionEq") equals pr.Field<int>("IdObjeto")
                                     where
                                            pr.Field<int>("IdObjCentro").Equals(idObjCentro) &&
                                            r.Field<string>("FechaPrevista").Equals(pFechaPrevista.ToShortDateString2()) &&
                                            pr.Field<int>("IdObjZona").Equals(idZona) &&
                                            pr.Field<int>("IdObjTipoEquipamiento").Equals(IdObjTipoEq) &&
                                            pr.Field<int>("IdObjSeguimientoInternoEquipo").Equals(0) &&
                                            r.Field<string>("codigo").Equals(pCodigoRevision)
                                     orderby r.Field<int>("IdObjeto") descending
                                     select r.Field<int>("IdObjeto"));
                        }
                        #endregion
                        #endregion
                    }
                }

                if (idRevision == 0)
                {
                    // Both outcomes come from the candidates in descending id order. Without
                    // pControlarResultadoRevision the first, highest id is taken; for example, 15
                    // from candidates 15, 12 and 9. FirstOrDefault gives 0 when there are no
                    // candidates.
                    if (query != null && query is not null)
                    {
                        // Código 2796. Si se pide, filtramos un poco más para que saque revisiones a las que podamos tomar resultado.
                        if (pControlarResultadoRevision)
                        {
                            // Walks the candidates from the highest id down and stops at the first
                            // revision whose EquipamientoRevisar rows include idEquipo, so that a
                            // result can be recorded against it. For example, with candidates 15,
                            // 12 and 9 and only 12 listed for the equipment, the result is 12. The
                            // check always uses idEquipo, even when the candidates came from the
                            // no-equipment fallback.
                            foreach (int idrevisionAux in query)
                            {
                                // Deleted and Detached rows are skipped here, as in the queries above.
                                var hayRevisionEquipo = (from drEquipamientoRevisar in dtRevisionesEquipoARevisar.AsEnumerable().Where(d => d.RowState != DataRowState.Deleted && d.RowState != DataRowState.Detached)
                                                         where drEquipamientoRevisar.Field<int>("IdObjRevision").Equals(idrevisionAux)
                                                         && drEquipamientoRevisar.Field<int>("IdObjEquipamiento").Equals(idEquipo)
                                                         select drEquipamientoRevisar).Any();
                                // If no candidate is listed for the equipment, result keeps its
                                // initial 0.
                                if (hayRevisionEquipo)
                                {
                                    result = idrevisionAux;
                                    // Stopping here keeps the highest qualifying id rather than
                                    // the last one checked.
                                    break;
                                }
                            }
                        }
                        else result = query.FirstOrDefault();
                    }
                }
                else
                {
                    result = idRevision;
                }
                // Closes the timed section started at the top; reached only when no exception was
                // thrown.
                Global.StopClock("Fin GetIdRevisionCentroPorIds", true);
                return result;
            }
            catch (Exception ex)
            {
                // Rethrows the caught exception, so callers see the failure from the table reads
                // or queries instead of a 0 id.
                throw ex;
            }
        }
    }
}
