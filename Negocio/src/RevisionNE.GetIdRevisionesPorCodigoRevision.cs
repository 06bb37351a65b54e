/*
 * Finds, for one revision code, the newest revision id per equipment type by joining the revision
 * table with the programmed-revision-equipment table in memory. Both tables are loaded, rows
 * marked deleted or detached are dropped, and each revision is matched to its programme row
 * through IdObjProgRevisionEq = IdObjeto. Only pairs with the requested code and an
 * IdObjSeguimientoInternoEquipo of 0 are kept. A zone given as non-zero and the planning
 * configuration flag choose one of four otherwise identical queries, each grouping by equipment
 * type and keeping the highest revision IdObjeto.
 */
using System.Collections.Generic;
using BaseNegocio;
using System.Data;
using System.Linq;
using System;
using Entidades;

namespace Negocio
{
    /// <summary>
    /// Clase de negocio para la entidad Revision.
    /// </summary>
    public partial class RevisionNE : BaseNE<Revision>
    {
        /// <summary>
        /// Obtiene los IdRevision a partir del CodigoRevision
        /// </summary>
        /// <param name="pCodigoRevision">CodigoRevision</param>
        /// <param name="idZona">IdZona</param>
        /// <returns>Diccionario (IdTipoEquipamiento, IdRevision)</returns>
        public Dictionary<int, int> GetIdRevisionesPorCodigoRevision(string pCodigoRevision, int idZona)
        {
            try
            {
                // Paired with the closing call before the return; if a query throws, only this
                // starting call has run.
                Global.StopClock("Inicia GetIdRevisionesPorCodigoRevision", true);

                // Revision rows of this business class; the programme rows come from the separate
                // oProgRevisionEqNE instance.
                DataTable dtRevision = GetDataTable();
                DataTable dtProgRevisionEquipo = oProgRevisionEqNE.GetDataTable();
                // Every branch replaces this value, and ToDictionary over no matches yields an
                // empty dictionary, so the caller never receives null.
                Dictionary<int, int> oDictIdRevisionesPorIdTipoEquipamiento = new Dictionary<int, int>();
                // An idZona of 0 means no zone filter at all, not a zone whose id is 0.
                if (idZona == 0)
                {
                    // When planning is not required (flag 0), revisions must also belong to a
                    // technician group listed in DataProvider.GruposTecnico; otherwise group
                    // membership is not checked.
                    if (oConfig.RequierePlanificacionTrabajoTecnico == 0)
                    {
                        // Deleted rows are filtered out before Field is read, because reading a
                        // deleted DataRow's current values throws. Codes are compared with
                        // string.Equals, which is case-sensitive. Example: revisions 10 and 15 on
                        // equipment type 3 and revision 12 on type 5 sort as 15, 12, 10; GroupBy
                        // keeps that order inside each group, so First gives {3: 15, 5: 12}.
                        oDictIdRevisionesPorIdTipoEquipamiento = dtRevision.AsEnumerable()
                        .Where((DataRow dataRow) => dataRow.RowState != DataRowState.Deleted && dataRow.RowState != DataRowState.Detached)
                        .Join(dtProgRevisionEquipo.AsEnumerable().Where((DataRow dataRow) => dataRow.RowState != DataRowState.Deleted && dataRow.RowState != DataRowState.Detached),
                        r => r.Field<int>("IdObjProgRevisionEq"),
                        pr => pr.Field<int>("IdObjeto"),
                        (r, pr) => new { r, pr })
                        .Where(a => a.r.Field<string>("codigo").Equals(pCodigoRevision) && a.pr.Field<int>("IdObjSeguimientoInternoEquipo").Equals(0) && DataProvider.GruposTecnico.Contains(a.r.Field<int>("IdObjGrupoTecnico")))
                        .OrderByDescending(a => a.r.Field<int>("IdObjeto"))
                        .Select(a => new { IdObjTipoEquipamiento = a.pr.Field<int>("IdObjTipoEquipamiento"), IdObjRevision = a.r.Field<int>("IdObjeto") })
                        .GroupBy(item => item.IdObjTipoEquipamiento)
                        .ToDictionary(group => group.Key, group => group.First().IdObjRevision);
                    }
                    else
                    {
                        // Same join, code match and newest-per-type selection as the flag-0
                        // branch, but without the technician group restriction.
                        oDictIdRevisionesPorIdTipoEquipamiento = dtRevision.AsEnumerable()
                        .Where((DataRow dataRow) => dataRow.RowState != DataRowState.Deleted && dataRow.RowState != DataRowState.Detached)
                        .Join(dtProgRevisionEquipo.AsEnumerable().Where((DataRow dataRow) => dataRow.RowState != DataRowState.Deleted && dataRow.RowState != DataRowState.Detached),
                        r => r.Field<int>("IdObjProgRevisionEq"),
                        pr => pr.Field<int>("IdObjeto"),
                        (r, pr) => new { r, pr })
                        .Where(a => a.r.Field<string>("codigo").Equals(pCodigoRevision) && a.pr.Field<int>("IdObjSeguimientoInternoEquipo").Equals(0))
                        .OrderByDescending(a => a.r.Field<int>("IdObjeto"))
                        .Select(a => new { IdObjTipoEquipamiento = a.pr.Field<int>("IdObjTipoEquipamiento"), IdObjRevision = a.r.Field<int>("IdObjeto") })
                        .GroupBy(item => item.IdObjTipoEquipamiento)
                        .ToDictionary(group => group.Key, group => group.First().IdObjRevision);
                    }
                }
                else
                {
                    // With a zone given, the programme row's IdObjZona must equal idZona in
                    // addition to the other conditions.
                    if (oConfig.RequierePlanificacionTrabajoTecnico == 0)
                    {
                        // Zone filter plus technician group restriction; grouping and ordering
                        // work as in the first branch.
                        oDictIdRevisionesPorIdTipoEquipamiento = dtRevision.AsEnumerable()
                        .Where((DataRow dataRow) => dataRow.RowState != DataRowState.Deleted && dataRow.RowState != DataRowState.Detached)
                        .Join(dtProgRevisionEquipo.AsEnumerable().Where((DataRow dataRow) => dataRow.RowState != DataRowState.Deleted && dataRow.RowState != DataRowState.Detached),
                        r => r.Field<int>("IdObjProgRevisionEq"),
                        pr => pr.Field<int>("IdObjeto"),
                        (r, pr) => new { r, pr })
                        .Where(a => a.r.Field<string>("codigo").Equals(pCodigoRevision) && a.pr.Field<int>("IdObjZona").Equals(idZona) && a.pr.Field<int>("IdObjSeguimientoInternoEquipo").Equals(0) && DataProvider.GruposTecnico.Contains(a.r.Field<int>("IdObjGrupoTecnico")))
                        .OrderByDescending(a => a.r.Field<int>("IdObjeto"))
                        .Select(a => new { IdObjTipoEquipamiento = a.pr.Field<int>("IdObjTipoEquipamiento"), IdObjRevision = a.r.Field<int>("IdObjeto") })
                        .GroupBy(item => item.IdObjTipoEquipamiento)
                        .ToDictionary(group => group.Key, group => group.First().IdObjRevision);
                    }
                    else
                    {
                        // Zone filter without the technician group restriction.
                        oDictIdRevisionesPorIdTipoEquipamiento = dtRevision.AsEnumerable()
                        .Where((DataRow dataRow) => dataRow.RowState != DataRowState.Deleted && dataRow.RowState != DataRowState.Detached)
                        .Join(dtProgRevisionEquipo.AsEnumerable().Where((DataRow dataRow) => dataRow.RowState != DataRowState.Deleted && dataRow.RowState != DataRowState.Detached),
                        r => r.Field<int>("IdObjProgRevisionEq"),
                        pr => pr.Field<int>("IdObjeto"),
                        (r, pr) => new { r, pr })
                        .Where(a => a.r.Field<string>("codigo").Equals(pCodigoRevision) && a.pr.Field<int>("IdObjZona").Equals(idZona) && a.pr.Field<int>("IdObjSeguimientoInternoEquipo").Equals(0))
                        .OrderByDescending(a => a.r.Field<int>("IdObjeto"))
                        .Select(a => new { IdObjTipoEquipamiento = a.pr.Field<int>("IdObjTipoEquipamiento"), IdObjRevision = a.r.Field<int>("IdObjeto") })
                        .GroupBy(item => item.IdObjTipoEquipamiento)
                        .ToDictionary(group => group.Key, group => group.First().IdObjRevision);
                    }
                }
                Global.StopClock("Fin GetIdRevisionesPorCodigoRevision", true);
                // Keys are IdObjTipoEquipamiento values and values are revision IdObjeto values;
                // an equipment type with no matching revision is simply absent.
                return oDictIdRevisionesPorIdTipoEquipamiento;
            }
            catch (Exception ex) { throw ex; }
        }

    }
}
