/*
 * Checks whether equipment-type schedule rows exist for a revision, zone, center or periodicity.
 * Most reads go against the ProgramacionCentro and ZonaDetalleRevision tables of the shared
 * dataset in ArchivoDat.Ds. One method reads the table of oProgRevisionEqNE instead. When a type
 * has Sistema == 1, it is replaced by its direct child types before rows are matched. The zone
 * method walks parent links through oTipoEquipoNE.GetByID and returns the matching zone ids. The
 * boolean methods report whether any row matches.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using BaseNegocio;
using Entidades;
using static GestorArchivos;
using System.Threading.Tasks;

namespace Negocio
{
    public partial class RevisionNE : BaseNE<Revision>
    {
        /// <summary>
        /// Returns the distinct zone ids that have a valid schedule row for pCodigoRevision. A row
        /// is valid when its type's grandparent equals the parent of a system type in a detail row
        /// of that revision.
        /// </summary>
        public List<int> EstaProgramadoServerZonaNew(String pCodigoRevision)
        {
            try
            {
                DataTable dtRevision = this.GetDataTable();
                DataTable dtTipoEquipo = this.oTipoEquipoNE.GetDataTable();
                DataTable dtZonaDetalleRevision = ArchivoDat.Ds.Tables["ZonaDetalleRevision"];
                var myTableProgamacion = ArchivoDat.Ds.Tables["ProgramacionCentro"];

                int cant_programacion_valida = 0;
                List<int> oListIdsValidos = new List<int>();

                var query = myTableProgamacion.AsEnumerable()
                                   .Where(x => x["IdObjRevision"] != System.DBNull.Value);
                // Only rows whose IdObjSeguimientoInternoEquipo is 0 are kept. A null
                // CodigoRevision here makes Equals throw, and the outer catch then returns null.
                var progmacionesPorRevision = query.Where(pr => pr.Field<string>("CodigoRevision").Equals(pCodigoRevision) && pr.Field<int>("IdObjSeguimientoInternoEquipo").Equals(0)).ToList();

                // Collects the zones touched by this revision's schedule rows, so the detail
                // queries below read only those zones.
                List<int> oListaIdZonas = progmacionesPorRevision.AsEnumerable().Select(p => p.Field<int>("IdObjZona")).Distinct().ToList();
                // Counts the live detail rows of this revision in each zone. Rows in the Deleted
                // or Detached state are skipped because their fields can't be read.
                var oListZonaCount = dtZonaDetalleRevision.AsEnumerable().Where(dz => dz.RowState != DataRowState.Deleted && dz.RowState != DataRowState.Detached && dz.Field<string>("CodigoRevision").Equals(pCodigoRevision) && oListaIdZonas.Contains(dz.Field<int>("IdObjZona"))).GroupBy(dz => dz.Field<int>("IdObjZona")).Select(grouped => new { IdObjZona = grouped.Key, Count = grouped.Count() }).ToList();
                // Unlike the counts above, this list keeps detail rows of every revision in the
                // candidate zones. The loop below uses those rows to tell matching-revision rows
                // from other ones.
                List<DataRow> oListDetalle = dtZonaDetalleRevision.AsEnumerable().Where(x => (x.RowState != DataRowState.Deleted && !(x.RowState == DataRowState.Detached)) && oListaIdZonas.Contains(x.Field<int>("IdObjZona"))).ToList();

                // Each schedule row is checked on a worker thread. oListIdsValidos and
                // cant_programacion_valida are shared by all threads, while each flag and counter
                // declared inside the lambda is private to one row.
                Parallel.ForEach(progmacionesPorRevision.AsEnumerable().AsParallel().AsOrdered(), oProg => {
                    bool prog_valida = false;
                    int tipoEquipoId = oProg.Field<int>("IdObjTipoEquipamiento");
                    int idZona = oProg.Field<int>("IdObjZona");

                    // A type with parent id 0 skips every check below, so prog_valida stays false
                    // and its zone is not added.
                    TipoEquipamiento oTipoEquipoSistema = this.oTipoEquipoNE.GetByID(tipoEquipoId.ToString(), false);
                    if (oTipoEquipoSistema.IdObjTipoEquipamiento_Padre != 0)
                    {
                        int tipoEquipoPadreId = oTipoEquipoSistema.IdObjTipoEquipamiento_Padre;
                        if (tipoEquipoPadreId != 0)
                        {
                            TipoEquipamiento oTipoEquioPadre = this.oTipoEquipoNE.GetByID(tipoEquipoPadreId.ToString(), false);
                            // The grandparent id is the value that detail rows are compared
                            // against.
                            int tipoEquipoAbueloId = oTipoEquioPadre.IdObjTipoEquipamiento_Padre;

                            // FirstOrDefault gives 0 when the zone has no detail rows for this
                            // revision, which sends the row to the else branch.
                            int countTiposEquipoZonas = oListZonaCount.Where(z => z.IdObjZona == idZona).Select(z => z.Count).FirstOrDefault();
                            if (countTiposEquipoZonas > 0)
                            {
                                bool es_sistema_optimizado = false;
                                int cant_tipo_eq_por_zonas_forever_sistemas = 0;
                                int cant_tipo_eq_por_zonas_forever_sistemasOptimizados = 0;

                                // Scans the candidate zones' detail rows in list order and stops
                                // at the first row of this revision whose system type qualifies.
                                // Rows from other revisions are tallied instead.
                                foreach (DataRow row in oListDetalle)
                                {
                                    string codigoRevision = row.Field<string>("CodigoRevision");
                                    if (codigoRevision == pCodigoRevision)
                                    {
                                        int v_IdObjTipoEquipamientoSistema = row.Field<int>("IdObjTipoEquipamientoSistema");

                                        // A detail row with no system type can't be compared, so
                                        // it is ignored.
                                        if (v_IdObjTipoEquipamientoSistema == 0)
                                        {
                                            continue;
                                        }

                                        TipoEquipamiento oTipoEquioSistemaPadre = this.oTipoEquipoNE.GetByID(v_IdObjTipoEquipamientoSistema.ToString(), false);
                                        int tipoEquipoPadreObet = oTipoEquioSistemaPadre.IdObjTipoEquipamiento_Padre;

                                        // A system type with no parent has nothing to match
                                        // against the grandparent.
                                        if (tipoEquipoPadreObet == 0)
                                        {
                                            continue;
                                        }
                                        // For example, with schedule type 30 whose parent is 20
                                        // and whose grandparent is 10, a detail row whose system
                                        // type has parent 10 makes the row valid. One with parent
                                        // 12 leaves it invalid, and the scan continues.
                                        prog_valida = tipoEquipoPadreObet == tipoEquipoAbueloId;
                                        if (!prog_valida)
                                        {
                                            continue;
                                        }

                                        cant_tipo_eq_por_zonas_forever_sistemas++;
                                        break;
                                    }
                                    else
                                    {
                                        // Counts detail rows of the candidate zones that belong to
                                        // another revision.
                                        cant_tipo_eq_por_zonas_forever_sistemasOptimizados++;
                                    }
                                }
                                // This branch runs only when the count is above 0, so the flag is
                                // true here.
                                es_sistema_optimizado = countTiposEquipoZonas > 0;

                                // With no matching row and at least one row from another revision,
                                // the row ends up invalid. The inner reset never fires because the
                                // flag is true.
                                if (cant_tipo_eq_por_zonas_forever_sistemas == 0 && cant_tipo_eq_por_zonas_forever_sistemasOptimizados > 0)
                                {
                                    prog_valida = false;
                                    if (!es_sistema_optimizado)
                                    {
                                        prog_valida = true;
                                    }
                                }
                            }
                            else
                            {
                                // Zones without detail rows for this revision only bump the shared
                                // counter. prog_valida stays false, so these zones never reach the
                                // result list.
                                try
                                {
                                    string codigoRev_Programacion = "";
                                    if (oProg["CodigoRevision"] != DBNull.Value)
                                    {
                                        codigoRev_Programacion = oProg.Field<string>("CodigoRevision");
                                    }

                                    if (codigoRev_Programacion == pCodigoRevision)
                                    {
                                        cant_programacion_valida++;
                                    }
                                }
                                catch (Exception)
                                {
                                    cant_programacion_valida++;
                                }
                            }
                        }
                    }

                    if (prog_valida)
                    {
                        cant_programacion_valida++;
                        // The lock makes Contains and Add one step across threads, so a zone
                        // reached by several rows is stored once.
                        lock(oListIdsValidos)
                        {
                            if (!oListIdsValidos.Contains(idZona))
                            {
                                oListIdsValidos.Add(idZona);
                            }
                        }
                    }
                });

                // The zone ids come back in the order the threads add them, not in schedule-row
                // order.
                return oListIdsValidos;
            }
            catch (Exception)
            {
                // Any failure, including the AggregateException raised by the parallel loop,
                // yields null rather than an empty list. Callers must tell the two apart.
                return null;
            }
        }

        /// <summary>
        /// Reports whether the oProgRevisionEqNE table holds a row for the type in pIdZona with
        /// IdObjSeguimientoInternoEquipo 0. A system type matches through any of its direct child
        /// types.
        /// </summary>
        public bool EstaProgramadoLocal(TipoEquipamiento pTipoEquipamiento, int pIdZona)
        {
            try
            {
                DataTable dtRevision = this.GetDataTable();
                DataTable dtProgRE = this.oProgRevisionEqNE.GetDataTable();
                DataTable dtTipoEquipo = this.oTipoEquipoNE.GetDataTable();

                int count = 0;
                // A system type is matched through its children's rows rather than its own id.
                if(pTipoEquipamiento.Sistema == 1)
                {
                   //sacar count programacion
                    int[] aTiposEquiposHijos = null;

                    // Only one level of children is taken, and rows with a null parent are dropped
                    // before Field<int> reads them.
                    aTiposEquiposHijos = dtTipoEquipo.AsEnumerable().Where(f => f["IdObjTipoEquipamiento_Padre"] != DBNull.Value).Where(t => t.Field<int>("IdObjTipoEquipamiento_Padre").Equals(pTipoEquipamiento.IdObjeto)).Select(t => t.Field<int>("IdObjeto")).ToArray();
                    count = dtProgRE.AsEnumerable().Where(pr => aTiposEquiposHijos.Contains(pr.Field<int>("IdObjTipoEquipamiento")) && pr.Field<int>("IdObjZona").Equals(pIdZona) && pr.Field<int>("IdObjSeguimientoInternoEquipo").Equals(0)).Count();
                }
                else
                {
                    count = dtProgRE.AsEnumerable().Where(pr => pr.Field<int>("IdObjTipoEquipamiento").Equals(pTipoEquipamiento.IdObjeto) && pr.Field<int>("IdObjZona").Equals(pIdZona) &&  pr.Field<int>("IdObjSeguimientoInternoEquipo").Equals(0)).Count();
                }

                // The exact count is only compared with zero.
                return count > 0;
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// True when ProgramacionCentro has a row for the type, or for its direct children when it
        /// is a system type, at pIdCentro. The row must have IdObjSeguimientoInternoEquipo 0 and
        /// one of the given periodicities.
        /// </summary>
        public bool EstaProgramadoServerCentro(TipoEquipamiento pTipoEquipamiento, int pIdCentro, List<Periodicidad> pListPeriodicidades, String pCodigoRevision)
        {
            try
            {
                DataTable dtRevision = this.GetDataTable();
                DataTable dtTipoEquipo = this.oTipoEquipoNE.GetDataTable();
                var myTableProgamacion = ArchivoDat.Ds.Tables["ProgramacionCentro"];
                
                bool programado =false;
                // Only the periodicity ids are compared. An empty list makes Contains fail for
                // every row, so the result is false.
                int[] oListPeriodicidades = pListPeriodicidades.AsEnumerable().Select(p => p.IdObjeto).ToArray();
                if(pTipoEquipamiento.Sistema == 1)
                {
                    int[] aTiposEquiposHijos = null;
                    aTiposEquiposHijos = dtTipoEquipo.AsEnumerable().Where(f => f["IdObjTipoEquipamiento_Padre"] != DBNull.Value).Where(t => t.Field<int>("IdObjTipoEquipamiento_Padre").Equals(pTipoEquipamiento.IdObjeto)).Select(t => t.Field<int>("IdObjeto")).ToArray();
                    programado = myTableProgamacion.AsEnumerable().Where(pr => aTiposEquiposHijos.Contains(pr.Field<int>("IdObjTipoEquipamiento")) && pr.Field<int>("IdObjCentro").Equals(pIdCentro) && oListPeriodicidades.Contains(pr.Field<int>("IdObjPeriodicidad")) && pr.Field<int>("IdObjSeguimientoInternoEquipo").Equals(0)).Any();
                }
                else
                {
                    programado = myTableProgamacion.AsEnumerable().Where(pr => pr.Field<int>("IdObjTipoEquipamiento").Equals(pTipoEquipamiento.IdObjeto) && pr.Field<int>("IdObjCentro").Equals(pIdCentro) && oListPeriodicidades.Contains(pr.Field<int>("IdObjPeriodicidad")) && pr.Field<int>("IdObjSeguimientoInternoEquipo").Equals(0)).Any();
                }
                return programado;
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// True when ProgramacionCentro has a row for the type, or its direct children, at the
        /// given center and zone. The row must also have IdObjSeguimientoInternoEquipo 0 and carry
        /// pCodigoRevision.
        /// </summary>
        public bool EstaProgramadoServerZonaTipoEquipamiento(TipoEquipamiento pTipoEquipamiento, int pIdCentro, int pIdZona, List<Periodicidad> pListPeriodicidades, String pCodigoRevision)
        {
            try
            {
                DataTable dtRevision = this.GetDataTable();
                DataTable dtTipoEquipo = this.oTipoEquipoNE.GetDataTable();
                var myTableProgamacion = ArchivoDat.Ds.Tables["ProgramacionCentro"];
                
                bool programado =false;
                int[] oListPeriodicidades = pListPeriodicidades.AsEnumerable().Select(p => p.IdObjeto).ToArray();
                if (pTipoEquipamiento.Sistema == 1)
                {
                    int[] aTiposEquiposHijos = null;
                    aTiposEquiposHijos = dtTipoEquipo.AsEnumerable().Where(f => f["IdObjTipoEquipamiento_Padre"] != DBNull.Value).Where(t => t.Field<int>("IdObjTipoEquipamiento_Padre").Equals(pTipoEquipamiento.IdObjeto)).Select(t => t.Field<int>("IdObjeto")).ToArray();
                    // Rows with a null CodigoRevision are removed first, because Field<string>
                    // returns null for them and the Equals call would throw.
                    programado = myTableProgamacion.AsEnumerable().Where(x => x["CodigoRevision"] != DBNull.Value).Where(pr => aTiposEquiposHijos.Contains(pr.Field<int>("IdObjTipoEquipamiento")) && pr.Field<int>("IdObjCentro").Equals(pIdCentro) && pr.Field<int>("IdObjSeguimientoInternoEquipo").Equals(0) && pr.Field<int>("IdObjZona").Equals(pIdZona) && pr.Field<string>("CodigoRevision").Equals(pCodigoRevision)).Any();
                }
                else
                {
                    programado = myTableProgamacion.AsEnumerable().Where(x => x["CodigoRevision"] != DBNull.Value).Where(pr => pr.Field<int>("IdObjTipoEquipamiento").Equals(pTipoEquipamiento.IdObjeto) && pr.Field<int>("IdObjCentro").Equals(pIdCentro) && pr.Field<int>("IdObjSeguimientoInternoEquipo").Equals(0) && pr.Field<int>("IdObjZona").Equals(pIdZona) && pr.Field<string>("CodigoRevision").Equals(pCodigoRevision)).Any();
                }
                return programado;
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }
    }
}
