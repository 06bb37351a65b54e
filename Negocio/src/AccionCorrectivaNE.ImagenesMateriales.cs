/*
 * Reads the corrective-action DataTables held by AccionCorrectivaNE to return the equipment,
 * images and materials linked to one action, either as DataRows or as counts. Each method first
 * joins dtAccionCorrectiva with a child table on the action's IdObjeto equal to the child's
 * IdObjAccionCorrectiva. Rows in state Deleted are dropped on both sides, so pending deletions are
 * left out while added and modified rows still take part. The tables are fields shared across the
 * partial class and must be filled before any of these methods is called. Errors are caught and
 * rethrown to the caller.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Data;
using BaseNegocio;
using Entidades;
using Negocio;
using Datos;

namespace Negocio
{
    public partial class AccionCorrectivaNE : BaseNE<AccionCorrectiva>
    {
        /// <summary>
        /// Counts the distinct equipment rows that lie in zone pIdZona (column IdObjZona_Centro)
        /// and are linked to the action through dtAccionCorrectivaEquipamientos. With pHeredable
        /// false the equipment must have exactly type pIdTipoEquipamiento; with pHeredable true it
        /// must have one of that type's direct child types instead.
        /// </summary>
        public int GetCantEquipamientosTipoEquipamiento(int pIdAccionCorrectiva, int pIdTipoEquipamiento, int pIdZona, bool pHeredable = false)
        {
            IEnumerable<DataRow> oIE;
            DataTable dtTipoEquipamiento;
            try
            {
                Global.StopClock("Inicia GetCantEquipamientosTipoEquipamiento()", true);
                // Deferred query of the action's non-deleted equipment links; it is evaluated only
                // when a branch below enumerates it in its join.
                oIE = from ac in dtAccionCorrectiva.AsEnumerable()
                      where ac.RowState != DataRowState.Deleted
                      join pm in dtAccionCorrectivaEquipamientos.AsEnumerable().Where(dataRow => dataRow.RowState != DataRowState.Deleted)
                      on
                      ac.Field<int>("IdObjeto") equals pm.Field<int>("IdObjAccionCorrectiva")
                      where ac.Field<int>("IdObjeto").Equals(pIdAccionCorrectiva)
                      select pm;
                dtTipoEquipamiento = oTipoEquipamientoNE.GetDataTable();
                if (pHeredable)
                {
                    // Takes only the direct children, the rows whose parent column equals
                    // pIdTipoEquipamiento; the DBNull check keeps Field<int> from being read on
                    // rows with no parent. Example: if types 7 and 9 have parent 3, passing 3
                    // matches equipment of type 7 or 9, but not of type 3 itself and not of any
                    // child of 7 or 9.
                    var arrayTiposEquiposHijos = (from x in dtTipoEquipamiento.AsEnumerable()
                                                  where x["IdObjTipoEquipamiento_Padre"] != DBNull.Value && x.Field<int>("IdObjTipoEquipamiento_Padre").Equals(pIdTipoEquipamiento)
                                                  select x.Field<int>("Idobjeto")
                                  ).ToArray();

                    // Distinct makes equipment linked to the action by more than one link row
                    // count once. This branch returns here, so only the other branch logs the
                    // closing StopClock message.
                    return (from e in dtEquipamientosGeneral.AsEnumerable().Where(dataRow => dataRow.RowState != DataRowState.Deleted)
                            join ae in oIE
                            on
                            e.Field<int>("IdObjeto") equals ae.Field<int>("IdObjEquipamiento")
                            where arrayTiposEquiposHijos.Contains(e.Field<int>("IdObjTipoEquipamiento"))
                            && e.Field<int>("IdObjZona_Centro").Equals(pIdZona)
                            select e).Distinct().Count();
                }
                else
                {
                    // Exact type match: equipment whose own IdObjTipoEquipamiento equals
                    // pIdTipoEquipamiento, in the same zone, again deduplicated.
                    var resEquipamientos = (from e in dtEquipamientosGeneral.AsEnumerable().Where(dataRow => dataRow.RowState != DataRowState.Deleted)
                                            join ae in oIE
                                            on
                                            e.Field<int>("IdObjeto") equals ae.Field<int>("IdObjEquipamiento")
                                            where e.Field<int>("IdObjTipoEquipamiento").Equals(pIdTipoEquipamiento)
                                            && e.Field<int>("IdObjZona_Centro").Equals(pIdZona)
                                            select e).Distinct();
                    Global.StopClock("Fin GetCantEquipamientosTipoEquipamiento()", true);
                    return resEquipamientos.Count();
                }
            }
            catch (Exception exc)
            {
                throw exc;
            }

        }
        /// <summary>
        /// Returns the non-deleted rows of dtAccionCorrectivaImagen that belong to the action; an
        /// action with no images gives an empty list.
        /// </summary>
        public List<DataRow> GetImagenes(int pIdAccionCorrectiva)
        {
            try
            {
                var oIE = from ac in dtAccionCorrectiva.AsEnumerable()
                          where ac.RowState != DataRowState.Deleted
                          join aci in dtAccionCorrectivaImagen.AsEnumerable().Where(dataRow => dataRow.RowState != DataRowState.Deleted)
                          on
                          ac.Field<int>("IdObjeto") equals aci.Field<int>("IdObjAccionCorrectiva")
                          where ac.Field<int>("IdObjeto").Equals(pIdAccionCorrectiva)
                          select aci;
                if (oIE != null)
                {

                    return oIE.ToList();
                }
                return new List<DataRow>();
            }
            catch (Exception exc)
            {
                throw exc;
            }
        }

        /// <summary>
        /// Links images to one equipment of one action in two steps: first the link rows for that
        /// action and equipment pair, then a join with dtAccionCorrectivaEquipamientosImagen on
        /// IdObjAccionCorrectivaEquipamiento.
        /// </summary>
        public List<DataRow> GetImagenesEquipamiento(int pIdAccionCorrectiva, int pIdEquipamiento)
        {
            try
            {
                var oIE = from ac in dtAccionCorrectiva.AsEnumerable()
                          where ac.RowState != DataRowState.Deleted
                          join pm in dtAccionCorrectivaEquipamientos.AsEnumerable().Where(dataRow => dataRow.RowState != DataRowState.Deleted)
                          on
                          ac.Field<int>("IdObjeto") equals pm.Field<int>("IdObjAccionCorrectiva")
                          where ac.Field<int>("IdObjeto").Equals(pIdAccionCorrectiva)
                          && pm.Field<int>("IdObjEquipamiento").Equals(pIdEquipamiento)
                          select pm;
                // The join selects y, so the returned rows come from the link side: the link row
                // appears once for each image row that points to it.
                var resImagen = from x in dtAccionCorrectivaEquipamientosImagen.AsEnumerable().Where(dataRow => dataRow.RowState != DataRowState.Deleted)
                                join y in oIE.AsEnumerable().Where(dataRow => dataRow.RowState != DataRowState.Deleted)
                                on
                                x.Field<int>("IdObjAccionCorrectivaEquipamiento") equals y.Field<int>("IdObjeto")
                                select y;

                return resImagen.ToList();
            }
            catch (Exception exc)
            {
                throw exc;
            }
        }
        /// <summary>
        /// Same two-step join as GetImagenesEquipamiento, but it returns the number of matched
        /// pairs. Example: one link row with three non-deleted image rows gives 3, and a pair with
        /// no link row gives 0.
        /// </summary>
        public int GetCantidadImagenesEquipamiento(int pIdAccionCorrectiva, int pIdEquipamiento)
        {
            try
            {
                var oIE = from ac in dtAccionCorrectiva.AsEnumerable()
                          where ac.RowState != DataRowState.Deleted
                          join pm in dtAccionCorrectivaEquipamientos.AsEnumerable().Where(dataRow => dataRow.RowState != DataRowState.Deleted)
                          on
                          ac.Field<int>("IdObjeto") equals pm.Field<int>("IdObjAccionCorrectiva")
                          where ac.Field<int>("IdObjeto").Equals(pIdAccionCorrectiva)
                          && pm.Field<int>("IdObjEquipamiento").Equals(pIdEquipamiento)
                          select pm;
                var resImagen = from x in dtAccionCorrectivaEquipamientosImagen.AsEnumerable().Where(dataRow => dataRow.RowState != DataRowState.Deleted)
                                join y in oIE.AsEnumerable().Where(dataRow => dataRow.RowState != DataRowState.Deleted)
                                on
                                x.Field<int>("IdObjAccionCorrectivaEquipamiento") equals y.Field<int>("IdObjeto")
                                select y;

                return resImagen.Count();
            }
            catch (Exception exc)
            {
                throw exc;
            }
        }
        /// <summary>
        /// Returns all non-deleted material rows of the action, with no product filter; the
        /// two-argument overload calls this one when its product argument is empty.
        /// </summary>
        public List<DataRow> GetAccionMateriales(int pIdAccionCorrectiva)
        {
            try
            {
                var oIE = from ac in dtAccionCorrectiva.AsEnumerable()
                          where ac.RowState != DataRowState.Deleted
                          join pm in dtAccionCorrectivaMaterial.AsEnumerable().Where(dataRow => dataRow.RowState != DataRowState.Deleted)
                          on
                          ac.Field<int>("IdObjeto") equals pm.Field<int>("IdObjAccionCorrectiva")
                          where ac.Field<int>("IdObjeto").Equals(pIdAccionCorrectiva)
                          select pm;

                return oIE.ToList();
            }
            catch (Exception exc)
            {
                throw exc;
            }
        }
        /// <summary>
        /// Filters the action's materials by product id, compared as a string. Only the exact empty
        /// string skips the filter; any other value, null included, takes the filtered branch.
        /// </summary>
        public List<DataRow> GetAccionMateriales(int pIdAccionCorrectiva, string pIdObjProducto)
        {
            try
            {
                if (pIdObjProducto != "")
                {
                    var oIE = from ac in dtAccionCorrectiva.AsEnumerable()
                              where ac.RowState != DataRowState.Deleted
                              join pm in dtAccionCorrectivaMaterial.AsEnumerable().Where(dataRow => dataRow.RowState != DataRowState.Deleted)
                              on
                              ac.Field<int>("IdObjeto") equals pm.Field<int>("IdObjAccionCorrectiva")

                              where ac.Field<int>("IdObjeto").Equals(pIdAccionCorrectiva)
                              && pm.Field<string>("IdObjProducto").Equals(pIdObjProducto)
                              select pm;

                    return oIE.ToList();
                }
                else
                {
                    // Delegates to the one-argument overload; ToList then copies its result into a
                    // new list.
                    var oIE = GetAccionMateriales(pIdAccionCorrectiva);
                    return oIE.ToList();
                }
            }
            catch (Exception exc)
            {
                throw exc;
            }
        }
        /// <summary>
        /// Looks up one material row by its own IdObjeto, and only if that row belongs to
        /// pIdAccionCorrectiva. FirstOrDefault gives null when there is no such row or the row is
        /// marked Deleted, so callers must check for null.
        /// </summary>
        public DataRow GetAccionMaterial(int pIdAccionCorrectiva, int pIdMaterial)
        {
            try
            {
                var oAccionMaterial = (from ac in dtAccionCorrectiva.AsEnumerable()
                                       where ac.RowState != DataRowState.Deleted
                                       join pm in dtAccionCorrectivaMaterial.AsEnumerable().Where(dataRow => dataRow.RowState != DataRowState.Deleted)
                                       on
                                       ac.Field<int>("IdObjeto") equals pm.Field<int>("IdObjAccionCorrectiva")
                                       where ac.Field<int>("IdObjeto").Equals(pIdAccionCorrectiva)
                                       && pm.Field<int>("IdObjeto").Equals(pIdMaterial)
                                       select pm).FirstOrDefault();
                return oAccionMaterial;
            }
            catch (Exception exc)
            {
                throw exc;
            }
        }
    }
}
