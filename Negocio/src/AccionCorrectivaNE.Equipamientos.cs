/*
 * Answers questions about the equipment linked to a corrective action by running LINQ queries over
 * DataTables held in class fields: the corrective actions, their equipment links, the general
 * equipment list, revision anomalies and the results of revisions per action. Rows in the Deleted
 * state are skipped throughout. Most link queries also skip Added rows, so a link created in
 * memory but not yet accepted is not seen. GetCantidadEquipamientos reloads the action and link
 * tables into the shared fields. The other equipment methods read whatever those fields already
 * hold, so those tables must be loaded beforehand.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Data;
using BaseNegocio;
using Entidades;
using Datos;

namespace Negocio
{
    public partial class AccionCorrectivaNE : BaseNE<AccionCorrectiva>
    {
        /// <summary>
        /// Counts the revision results of one corrective action that point at anomalies of one
        /// equipment in one revision. It first collects the IdObjeto of every matching anomaly,
        /// then counts action result rows whose IdObjResultadoRevision is in that set. For example,
        /// if anomalies 5 and 9 belong to equipment 3 in revision "R1", and the action's rows
        /// reference 5, 9, 9 and 12, the result is 3, because duplicates are counted.
        /// </summary>
        public int GetCantAnomaliasEquipamientoAccionCorrectiva(int pIdAccionCorrectiva, int pIdEquipamiento, string pCodigoRevision = "")
        {
            try
            {
                int cantidad = 0;

                // An empty revision code skips both queries and returns 0.
                if (pCodigoRevision != "")
                {
                    int[] idanomalias = (from dataRow in dtResultadoRevisionAnomalia.AsEnumerable()
                             where
                             dataRow.RowState != DataRowState.Deleted
                                 && dataRow.Field<int>("IdObjEquipamiento").Equals(pIdEquipamiento)
                                 && dataRow.Field<string>("CodigoRevision").Equals(pCodigoRevision)
                             select dataRow.Field<int>("IdObjeto"))
                        .ToArray();

                    cantidad = (from dataRow in dtResultadoRevisionAccionCorrectiva.AsEnumerable()
                                where
                                    dataRow.RowState != DataRowState.Deleted
                                    && dataRow.Field<int>("IdObjAccionCorrectiva").Equals(pIdAccionCorrectiva)
                                    && idanomalias.Contains(dataRow.Field<int>("IdObjResultadoRevision"))
                                select dataRow).Count();
                }
                return cantidad;
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Same count, but built from row arrays that the caller passes in instead of the class
        /// tables. Result rows that are not Deleted are joined to anomaly rows on
        /// IdObjResultadoRevision = IdObjeto, and only pairs whose anomaly has the given equipment
        /// are kept. In this branch pIdAccionCorrectiva and pCodigoRevision are not used in the
        /// query, so the arrays alone decide which action and revision are counted. An anomaly id
        /// that appears twice in pListaAnomaliasRevision doubles the count of every result row that
        /// matches it.
        /// </summary>
        public int GetCantAnomaliasEquipamientoAccionCorrectivaDesdeArray(DataRow[] pListaAnomaliasRevision, DataRow[] pListaResultadoRevisionAccionCorrectiva,
            int pIdAccionCorrectiva, int pIdEquipamiento, string pCodigoRevision)
        {
            try
            {
                int cantidad = 0;

                if (pCodigoRevision != "")
                {
                    cantidad = (from rrac in pListaResultadoRevisionAccionCorrectiva.AsEnumerable()
                                .Where(dataRow => dataRow.RowState != DataRowState.Deleted)
                                join an in pListaAnomaliasRevision.AsEnumerable()
                                    on rrac.Field<int>("IdObjResultadoRevision")
                                    equals an.Field<int>("IdObjeto")
                                select new { rrac, an }).Where(a => a.an.Field<int>("IdObjEquipamiento").Equals(pIdEquipamiento))
                           .Select(a => a.rrac).Count();
                }
                else
                {
                    // With an empty code this delegates to the method above, which itself returns
                    // 0 for an empty code.
                    cantidad = GetCantAnomaliasEquipamientoAccionCorrectiva(pIdAccionCorrectiva, pIdEquipamiento, pCodigoRevision);
                }

                return cantidad;
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Returns the valorrevision of the first non-deleted result row that matches the action,
        /// the revision attribute and the equipment. If no row matches, FirstOrDefault yields null.
        /// If several rows match, the table's row order decides which one is returned.
        /// </summary>
        public string GetValorAnomaliaEquipamientoAccionCorrectiva(int pIdAccionCorrectiva, int pIdAtributoRevision, int pIdEquipamiento)
        {
            try
            {
                string valorrevision = (from dataRow in dtResultadoRevisionAccionCorrectiva.AsEnumerable()
                                        where dataRow.RowState != DataRowState.Deleted
                                        && dataRow.Field<int>("IdObjAccionCorrectiva").Equals(
                                                    pIdAccionCorrectiva)
                                            && dataRow.Field<int>("IdObjAtributoRevision").Equals(
                                                    pIdAtributoRevision)
                                            && dataRow.Field<int>("IdObjEquipamiento").Equals(
                                                    pIdEquipamiento)
                                        select dataRow.Field<string>("valorrevision")).FirstOrDefault();
                return valorrevision;
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Counts the equipment of a corrective action by joining the action's link rows with
        /// dtEquipamientosGeneral. The count is not distinct, so an equipment linked twice is
        /// counted twice. If dtEquipamientosGeneral is null, the method returns 0.
        /// </summary>
        public int GetCantidadEquipamientos(int pIdAccionCorrectiva)
        {
            try
            {
                // Cargar las tablas de relaciones
                dtAccionCorrectiva = GetDataTable();
                // Both reloads overwrite the shared fields that ExisteEquipoVinculado,
                // GetEquipamientos and GetEquipamientosTipoEquipamiento later read.
                dtAccionCorrectivaEquipamientos = oAccionCorrectivaEquipamientoNE.GetDataTable();

                // Obtener los Equipamientos de una Acción correctiva (IdAccionCorrectiva)
                var ObtenerEquipamientos = (from a in dtAccionCorrectiva.AsEnumerable().Where(dataRow => dataRow.RowState != DataRowState.Deleted)
                                    join ae in dtAccionCorrectivaEquipamientos.AsEnumerable().Where(dataRow => dataRow.RowState != DataRowState.Deleted && dataRow.RowState != DataRowState.Added)
                                    on a.Field<int>("IdObjeto") equals ae.Field<int>("IdObjAccionCorrectiva")
                                    select new { a, ae })
                                    .Where(a => a.a.Field<int>("IdObjeto").Equals(pIdAccionCorrectiva))
                                    .Select(a => a.ae);

                int cantidad = 0;

                // A null equipment table skips the join and leaves the count at 0.
                if (dtEquipamientosGeneral != null)
                {
                    try
                    {
                        // ObtenerEquipamientos is deferred, so the join over the link table also
                        // runs here, and its failures land in the inner handler too. The DBNull
                        // filters come first because Field<int> cannot read a DBNull value.
                        cantidad = (from e in dtEquipamientosGeneral.AsEnumerable().Where(dataRow => dataRow.RowState != DataRowState.Deleted).Where(x => x["IdObjeto"] != System.DBNull.Value)
                                      join ae in ObtenerEquipamientos.AsEnumerable().Where(x => x["IdObjEquipamiento"] != System.DBNull.Value)
                                        on e.Field<int>("IdObjeto") equals ae.Field<int>("IdObjEquipamiento")
                                      select e).Count();

                    }
                    catch (Exception ex)
                    {
                        // Errors in the join are only written out. Because the assignment never
                        // finished, the method returns 0 instead of failing.
                        Consola.WriteLine(ex.Message);
                    }
                }
                return cantidad;
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Reads the already-loaded action and link tables. Returns true when at least one link row
        /// that is neither Deleted nor Added ties the equipment to the action. An equipment just
        /// linked in memory therefore reports false until its row leaves the Added state.
        /// </summary>
        public bool ExisteEquipoVinculado(int pIdAccionCorrectiva, int pIdEquipo)
        {
            try
            {
                var ObtenerEquipamientos = (from a in dtAccionCorrectiva.AsEnumerable().Where(dataRow => dataRow.RowState != DataRowState.Deleted)
                                    join ae in dtAccionCorrectivaEquipamientos.AsEnumerable().Where(dataRow => dataRow.RowState != DataRowState.Deleted && dataRow.RowState != DataRowState.Added)
                                    on a.Field<int>("IdObjeto") equals ae.Field<int>("IdObjAccionCorrectiva")
                                    select new { a, ae })
                                    .Where(a => a.a.Field<int>("IdObjeto").Equals(pIdAccionCorrectiva)
                                        && a.ae.Field<int>("IdObjEquipamiento").Equals(pIdEquipo))
                                        .Select(a => a.ae);

                return ObtenerEquipamientos.ToList().Count > 0;
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Returns the general equipment rows linked to the action. Unlike
        /// GetCantidadEquipamientos, there is no null check on dtEquipamientosGeneral and no DBNull
        /// filtering, so such values surface as exceptions.
        /// </summary>
        public List<DataRow> GetEquipamientos(int pIdAccionCorrectiva)
        {
            try
            {
                IEnumerable<DataRow> ObtenerEquipamientos = (from a in dtAccionCorrectiva.AsEnumerable().Where(dataRow => dataRow.RowState != DataRowState.Deleted)
                                                             join ae in dtAccionCorrectivaEquipamientos.AsEnumerable().Where(dataRow => dataRow.RowState != DataRowState.Deleted && dataRow.RowState != DataRowState.Added)
                                                             on a.Field<int>("IdObjeto") equals ae.Field<int>("IdObjAccionCorrectiva")
                                                             select new { a, ae })
                                 .Where(a => a.a.Field<int>("IdObjeto").Equals(pIdAccionCorrectiva))
                                 .Select(a => a.ae);

                // Distinct uses DataRow reference equality, so an equipment linked several times
                // appears once in the list.
                IEnumerable<DataRow> resultado = (from e in dtEquipamientosGeneral.AsEnumerable().Where(dataRow => dataRow.RowState != DataRowState.Deleted)
                                                  join ae in ObtenerEquipamientos.AsEnumerable()
                                                    on e.Field<int>("IdObjeto") equals ae.Field<int>("IdObjEquipamiento")
                                                  select e).Distinct();

                return resultado.ToList();

            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Returns the action's equipment in the given zone (IdObjZona_Centro) that has the given
        /// equipment type. Unlike the other methods, link rows in the Added state are included
        /// here; only Deleted ones are dropped. When pHeredable is true, the type filter uses the
        /// direct child types instead of the type itself.
        /// </summary>
        public List<DataRow> GetEquipamientosTipoEquipamiento(int pIdAccionCorrectiva, int pIdTipoEquipamiento, int pIdZona, bool pHeredable = false)
        {
            try
            {
                // Obtener los Equipamientos de una Ación correctiva (IdAccionCorrectiva) de acuerdo a su Tipo de Equipamiento
                IEnumerable<DataRow> ObtenerEquipamientos = (from a in dtAccionCorrectiva.AsEnumerable().Where(dataRow => dataRow.RowState != DataRowState.Deleted)
                                                             join ae in dtAccionCorrectivaEquipamientos.AsEnumerable().Where(dataRow => dataRow.RowState != DataRowState.Deleted)
                                                             on a.Field<int>("IdObjeto") equals ae.Field<int>("IdObjAccionCorrectiva")
                                                             select new { a, ae })
                                                             .Where(a => a.a.Field<int>("IdObjeto").Equals(pIdAccionCorrectiva))
                                                             .Select(a => a.ae);

                // The type table is fetched on every call; it is only needed to find child types.
                DataTable dtTipoEquipamiento = oTipoEquipamientoNE.GetDataTable();

                if (pHeredable)
                {
                    // Collects the types whose parent is pIdTipoEquipamiento; only one level down
                    // is included. For example, if type 4 has children 7 and 8, and 7 has child
                    // 11, the set is {7, 8}. Equipment of type 4 or 11 is then left out.
                    int[] idsTiposEquipos = (from x in dtTipoEquipamiento.AsEnumerable().Where(x => x["IdObjTipoEquipamiento_Padre"] != System.DBNull.Value)
                                             where x.Field<int>("IdObjTipoEquipamiento_Padre").Equals(pIdTipoEquipamiento)
                                             select x.Field<int>("Idobjeto"))
                            .ToArray();

                    // Keeps only linked equipment whose type is in the child set and whose zone
                    // matches. Distinct removes repeats caused by multiple links.
                    var resultadoHeredados = (from e in dtEquipamientosGeneral.AsEnumerable().Where(dataRow => dataRow.RowState != DataRowState.Deleted)
                                              join ae in ObtenerEquipamientos.AsEnumerable() on e.Field<int>("IdObjeto") equals ae.Field<int>("IdObjEquipamiento")
                                              select new { e, ae })
                                             .Where(a => idsTiposEquipos.Contains(a.e.Field<int>("IdObjTipoEquipamiento"))
                                                 && a.e.Field<int>("IdObjZona_Centro").Equals(pIdZona))
                                             .Select(a => a.e).Distinct();
                    return resultadoHeredados.ToList();
                }
                else
                {
                    // Without inheritance, the equipment type must equal pIdTipoEquipamiento
                    // exactly, and the zone must match.
                    IEnumerable<DataRow> resultado = (from e in dtEquipamientosGeneral.AsEnumerable().Where(dataRow => dataRow.RowState != DataRowState.Deleted)
                                                      join ae in ObtenerEquipamientos.AsEnumerable()
                                                        on e.Field<int>("IdObjeto") equals ae.Field<int>("IdObjEquipamiento")
                                                      select new { e, ae })
                                     .Where(a => a.e.Field<int>("IdObjTipoEquipamiento").Equals(pIdTipoEquipamiento)
                                         && a.e.Field<int>("IdObjZona_Centro").Equals(pIdZona))
                                     .Select(a => a.e).Distinct();
                    return resultado.ToList();
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

    }
}
