/*
 * Answers questions about equipment types on top of the generic entity layer: whether a type is
 * inheritable, whether it is a family (has no parent), and which types apply to a centre or a
 * zone. The zone queries take type entities from the base class and join them in memory against
 * the TipoEquipamientoZona table of the GestorArchivos dataset. They then append qualifying parent
 * types and sort by Sistema and Orden. Lookups by ID also resolve one level of parent, and
 * AgregarTipoEquipamientoZona writes to the same TipoEquipamientoZona table that the zone queries
 * read.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Data;
using Entidades;
using Datos;
using BaseNegocio;

namespace Negocio
{
    /// <summary>
    /// Business class for TipoEquipamiento entities; it relies on BaseNE for loading entities
    /// (GetByID, GetAll and their async forms) and for the raw table returned by GetDataTable.
    /// </summary>
    public class TipoEquipamientoNE : BaseNE<TipoEquipamiento>
    {
        #region " Atributos "
        /// <summary>
        /// Table of equipment types captured once in the constructor; only EsHeredable reads it,
        /// looking rows up by key.
        /// </summary>
        private DataTable dtTiposEquipos;
        #endregion

        #region " Constructores "
        public TipoEquipamientoNE()
        {
            // The table is taken right after Iniciar and kept for the object's lifetime, so
            // EsHeredable answers from it without another load.
            this.Iniciar();
            dtTiposEquipos = GetDataTable();
        }
        #endregion

        #region "Metodos Costom"
        /// <summary>
        /// Returns the SistemaHeredable byte of the type widened to int, or 0 when no row has that
        /// key, so an unknown id reads the same as a non-inheritable type. Rows.Find needs the
        /// cached table to have a primary key or it throws, and a DBNull in SistemaHeredable also
        /// throws because Field&lt;byte&gt; cannot hold null. Any exception is rethrown to the
        /// caller.
        /// </summary>
        public int EsHeredable(int idTipoEquipamiento)
        {
            try
            {
                DataRow row = dtTiposEquipos.Rows.Find(idTipoEquipamiento);

                if (row != null)
                    return row.Field<byte>("SistemaHeredable");
                else
                    return 0; // Devuelve 0 si no se encuentra el tipo de equipamiento
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Obtiene un Tipo de Equipamiento por el ID proporcionado
        /// </summary>
        /// <param name="pID">ID a buscar</param>
        /// <returns>La entidad del Tipo de Equipamiento</returns>
        public new TipoEquipamiento GetByID(string pID, bool pCompleto = true)
        {
            // The result is used straight away, so the base lookup must return an object for this
            // id.
            TipoEquipamiento vObj = base.GetByID(pID);
            if (vObj.IdObjTipoEquipamiento_Padre != 0)
            {
                if (pCompleto)
                {
                    // Only one level is filled: the parent is loaded through base.GetByID, so its
                    // own TipoEquipamiento_Padre stays unresolved. A parent id of 0 means no
                    // parent.
                    vObj.TipoEquipamiento_Padre = base.GetByID(vObj.IdObjTipoEquipamiento_Padre.ToString());
                }
            }

            return vObj;
        }

        /// <summary>
        /// Async counterpart of GetByID without the pCompleto switch: when
        /// IdObjTipoEquipamiento_Padre is non-zero the parent is always loaded, again one level
        /// deep through the base method.
        /// </summary>
        public new async Task<TipoEquipamiento> GetByIDAsync(string pID)
        {
            TipoEquipamiento oTipoEquipamiento = await base.GetByIDAsync(pID);
            if (oTipoEquipamiento.IdObjTipoEquipamiento_Padre != 0)
            {
                oTipoEquipamiento.TipoEquipamiento_Padre = await base.GetByIDAsync(oTipoEquipamiento.IdObjTipoEquipamiento_Padre.ToString());
            }

            return oTipoEquipamiento;
        }

        /// <summary>
        /// Lists the types linked to one zone (idZona non-zero) or to a whole centre (idZona 0)
        /// through TipoEquipamientoZona rows, optionally keeping only rows whose EstadoEquipos is
        /// "10". Only types that are non-general and visible in the Android app are candidates, and
        /// the linking row must also have esVisibleAppAndroidPadre 1 and esGeneral 0. On any
        /// exception the error goes to Consola and an empty list is returned, so callers cannot
        /// tell a failure from no matches.
        /// </summary>
        public List<TipoEquipamiento> GetTiposEquiposCentroZona(int idCentro, int idZona = 0, bool solo_equipos_activos = false,bool general=false)
        {
            try
            {
                List<TipoEquipamiento> olistFiltrada = new List<TipoEquipamiento>();

                DataTable dtEquipamientoGeneral = GestorArchivos.ArchivoDat.Ds.Tables["EquipamientoGeneral"];

                //TIPO EQUIPAMIENTO ZONA

                DataTable dtTipoEquipamientoZona = GestorArchivos.ArchivoDat.Ds.Tables["TipoEquipamientoZona"];

                // The base layer filters with this expression and orders by Descripcion; Join
                // keeps that outer order, so it survives as the tie-break of the final stable
                // sort.
                List<TipoEquipamiento> TiposEquipos_ = GetAll("esGeneral=0 AND esVisibleAppAndroid=1", "Descripcion ASC", 0);

                // In this method idCentro only matters when idZona is 0.
                if (idZona != 0)
                {
                    if (solo_equipos_activos)
                    {
                        // Each type joins once per matching zone row, so a type linked through
                        // three rows appears three times until Distinct collapses the repeated
                        // instance. The flag columns are read as byte? here, so a null flag fails
                        // the comparison instead of throwing.
                        olistFiltrada =
                               TiposEquipos_
                               .AsEnumerable()
                               .Join(dtTipoEquipamientoZona
                               .AsEnumerable().Where(dataRow => dataRow["IdObjZona_Centro"] != DBNull.Value),
                                        t => t.IdObjeto,
                                       e => e.Field<int>("IdObjTipoEquipamiento"),
                                       (t, e) => new { t = t, e = e })
                               .Where(a => a.e.Field<int>("IdObjZona_Centro").Equals(idZona) &&
                                           a.e.Field<string>("EstadoEquipos").Equals("10") &&
                                           a.e.Field<byte?>("esVisibleAppAndroidPadre") == 1 &&
                                           a.e.Field<byte?>("esGeneral") == 0)
                                          .Select(a => a.t)
                                          .Distinct()
                                          .ToList();
                    }
                    else
                    {
                        olistFiltrada =
                                TiposEquipos_
                                .AsEnumerable()
                                .Join(dtTipoEquipamientoZona
                                .AsEnumerable()
                                .Where(dataRow => dataRow["IdObjZona_Centro"] != DBNull.Value),
                                      t => t.IdObjeto,
                                      e => e.Field<int>("IdObjTipoEquipamiento"),
                                      (t, e) => new { t = t, e = e })
                                .Where(a => a.e.Field<int>("IdObjZona_Centro").Equals(idZona) &&
                                            a.e.Field<byte?>("esVisibleAppAndroidPadre") == 1 &&
                                            a.e.Field<byte?>("esGeneral") == 0)
                                        .Select(a => a.t)
                                        .Distinct()
                                        .ToList();
                    }
                }
                else
                {
                    DataTable dtZonas = GestorArchivos.ArchivoDat.Ds.Tables["Zona"];

                    List<int> idsZona = dtZonas.AsEnumerable()
                                 .Where(z => z.Field<int>("IdObjCentro").Equals(idCentro))
                                 .Select(z => z.Field<int>("IdObjeto"))
                                 .Distinct()
                                 .ToList();

                    if (solo_equipos_activos)
                    {
                        // For a centre, rows are matched on IdObjCentro, and any row with a null
                        // in a column read below is dropped first, because Field<byte> and
                        // Field<int> throw on DBNull and a null EstadoEquipos string would throw
                        // on Equals.
                        olistFiltrada =
                                 TiposEquipos_
                                 .AsEnumerable()
                                 .Join(dtTipoEquipamientoZona
                                 .AsEnumerable().Where(dataRow => !(dataRow["IdObjZona_Centro"] == DBNull.Value
                                                                || dataRow["IdObjCentro"] == DBNull.Value
                                                                || dataRow["EstadoEquipos"] == DBNull.Value
                                                                || dataRow["esVisibleAppAndroidPadre"] == DBNull.Value
                                                                || dataRow["esGeneral"] == DBNull.Value)),
                                            t => t.IdObjeto,
                                       e => e.Field<int>("IdObjTipoEquipamiento"),
                                       (t, e) => new { t = t, e = e })
                                .Where(a => a.e.Field<int>("IdObjCentro").Equals(idCentro) &&
                                             a.e.Field<string>("EstadoEquipos").Equals("10") &&
                                             a.e.Field<byte>("esVisibleAppAndroidPadre").Equals(1) &&
                                             a.e.Field<byte>("esGeneral").Equals(0))
                                            .Select(a => a.t)
                                            .Distinct()
                                            .ToList();
                    }
                    else
                    {
                        // Same centre query without the EstadoEquipos condition, so that column is
                        // not required to be non-null here.
                        olistFiltrada =
                                TiposEquipos_
                                .AsEnumerable()
                                .Join(dtTipoEquipamientoZona
                                .AsEnumerable().Where(dataRow => !(dataRow["IdObjZona_Centro"] == DBNull.Value
                                                                || dataRow["IdObjCentro"] == DBNull.Value
                                                                || dataRow["esVisibleAppAndroidPadre"] == DBNull.Value
                                                                || dataRow["esGeneral"] == DBNull.Value)),
                                            t => t.IdObjeto,
                                       e => e.Field<int>("IdObjTipoEquipamiento"),
                                       (t, e) => new { t = t, e = e })
                                .Where(a => a.e.Field<int>("IdObjCentro").Equals(idCentro) &&
                                            a.e.Field<byte>("esVisibleAppAndroidPadre").Equals(1) &&
                                            a.e.Field<byte>("esGeneral").Equals(0))
                                        .Select(a => a.t)
                                        .Distinct()
                                        .ToList();
                    }
                }

                // oDic holds the ids of parents already added, so a parent shared by several
                // children is fetched and added once; a parent that fails the test is not recorded
                // and is fetched again for each of its children.
                Dictionary<int, int> oDic = new Dictionary<int, int>();
                List<TipoEquipamiento> oListTiposEquiposSistema = new List<TipoEquipamiento>();
                foreach (TipoEquipamiento tipoEquipamiento in olistFiltrada)
                {
                    if (tipoEquipamiento.IdObjTipoEquipamiento_Padre != 0 && !oDic.ContainsKey(tipoEquipamiento.IdObjTipoEquipamiento_Padre))
                    {
                        // With one argument this call resolves to the GetByID of this class with
                        // pCompleto true, so the parent's own parent is loaded as well. A parent
                        // qualifies only when it is non-general, visible in the Android app and
                        // has Sistema 1.
                        TipoEquipamiento padre = GetByID(tipoEquipamiento.IdObjTipoEquipamiento_Padre.ToString());
                        if (padre.EsGeneral == 0 && padre.EsVisibleAppAndroid == 1 && padre.Sistema == 1)
                        {
                            oListTiposEquiposSistema.Add(padre);
                            oDic.Add(padre.IdObjeto, 1);
                        }
                         
                    }
                }
                // Parents are appended after the matched types, so before sorting they follow
                // them.
                olistFiltrada.AddRange(oListTiposEquiposSistema);

                // OrderBy is stable, so equal Sistema and Orden keep the earlier order. Example:
                // (Sistema 1, Orden 2), (0, 5), (0, 1) come out as (0, 1), (0, 5), (1, 2), putting
                // Sistema 0 types before Sistema 1 ones.
                olistFiltrada = olistFiltrada.Distinct().OrderBy(a => a.Sistema).ThenBy(x => x.Orden).ToList();
             
                return olistFiltrada;
            }
            catch (Exception ex)
            {
                Consola.WriteLine("Error en GetTiposEquiposCentroZona " + ex.Message);
                return new List<TipoEquipamiento>();
            }
        }

        /// <summary>
        /// Async variant with different filters: the candidate query has no visibility or esGeneral
        /// condition, neither do the zone rows, and for a centre with solo_equipos_activos rows are
        /// matched by the centre's zones from the Zona table rather than by IdObjCentro. Parents
        /// are appended when SistemaHeredable is 1, and errors are logged and give an empty list as
        /// in the sync method.
        /// </summary>
        public async Task<List<TipoEquipamiento>> GetTiposEquiposCentroZonaAsync(int idCentro, int idZona = 0, bool solo_equipos_activos = false)
        {
            try
            {
                List<TipoEquipamiento> oListFiltrada = new List<TipoEquipamiento>();

                DataTable dtEquipamientoGeneral = GestorArchivos.ArchivoDat.Ds.Tables["EquipamientoGeneral"];

                DataTable dtTipoEquipamientoZona = GestorArchivos.ArchivoDat.Ds.Tables["TipoEquipamientoZona"];

                // The filter argument is empty here, unlike the sync method's, and the candidates
                // come back ordered by Descripcion.
                List<TipoEquipamiento> TiposEquipos_Total = await GetAllAsync("", "Descripcion ASC", 0);

                if (idZona != 0)
                {
                    if (solo_equipos_activos)
                    {
                        oListFiltrada =
                               TiposEquipos_Total
                               .AsEnumerable()
                               .Join(dtTipoEquipamientoZona
                               .AsEnumerable().Where(dataRow => dataRow["IdObjZona_Centro"] != DBNull.Value),
                                        t => t.IdObjeto,
                                       e => e.Field<int>("IdObjTipoEquipamiento"),
                                       (t, e) => new { t = t, e = e })
                               .Where(a => a.e.Field<int>("IdObjZona_Centro").Equals(idZona) &&
                                           a.e.Field<string>("EstadoEquipos").Equals("10"))
                                          .Select(a => a.t)
                                          .Distinct()
                                          .ToList();
                    }
                    else
                    {
                        oListFiltrada =
                                TiposEquipos_Total
                                .AsEnumerable()
                                .Join(dtTipoEquipamientoZona
                                .AsEnumerable()
                                .Where(dataRow => dataRow["IdObjZona_Centro"] != DBNull.Value),
                                      t => t.IdObjeto,
                                      e => e.Field<int>("IdObjTipoEquipamiento"),
                                      (t, e) => new { t = t, e = e })
                                .Where(a => a.e.Field<int>("IdObjZona_Centro").Equals(idZona))
                                        .Select(a => a.t)
                                        .Distinct()
                                        .ToList();
                    }
                }
                else
                {
                    DataTable dtZonas = GestorArchivos.ArchivoDat.Ds.Tables["Zona"];

                    // Ids of the zones whose IdObjCentro is the given centre; only the
                    // active-equipment branch below uses them.
                    List<int> oIdsZonas = dtZonas.AsEnumerable()
                                 .Where(z => z.Field<int>("IdObjCentro").Equals(idCentro))
                                 .Select(z => z.Field<int>("IdObjeto"))
                                 .Distinct()
                                 .ToList();

                    if (solo_equipos_activos)
                    {
                        // A row counts when its zone is one of those ids, whatever its own
                        // IdObjCentro holds.
                        oListFiltrada =
                                 TiposEquipos_Total
                                 .AsEnumerable()
                                 .Join(dtTipoEquipamientoZona
                                 .AsEnumerable().Where(dataRow => dataRow["IdObjZona_Centro"] != DBNull.Value),
                                            t => t.IdObjeto,
                                       e => e.Field<int>("IdObjTipoEquipamiento"),
                                       (t, e) => new { t = t, e = e })
                                .Where(a => oIdsZonas.Contains(a.e.Field<int>("IdObjZona_Centro")) &&
                                             a.e.Field<string>("EstadoEquipos").Equals("10"))
                                            .Select(a => a.t)
                                            .Distinct()
                                            .ToList();
                    }
                    else
                    {

                        // Without the state condition the centre is matched directly on the row's
                        // own IdObjCentro column.
                        oListFiltrada =
                                TiposEquipos_Total
                                .AsEnumerable()
                                .Join(dtTipoEquipamientoZona
                                .AsEnumerable().Where(dataRow =>  dataRow["IdObjZona_Centro"] != DBNull.Value),
                                            t => t.IdObjeto,
                                       e => e.Field<int>("IdObjTipoEquipamiento"),
                                       (t, e) => new { t = t, e = e })
                                .Where(a => a.e.Field<int>("IdObjCentro").Equals(idCentro))
                                        .Select(a => a.t)
                                        .Distinct()
                                        .ToList();
                    }
                }

                Dictionary<int, int> oDic = new Dictionary<int, int>();
                List<TipoEquipamiento> oListTiposEquiposSistema = new List<TipoEquipamiento>();
                foreach (TipoEquipamiento tipoEquipamiento in oListFiltrada)
                {
                    if (tipoEquipamiento.IdObjTipoEquipamiento_Padre != 0 && !oDic.ContainsKey(tipoEquipamiento.IdObjTipoEquipamiento_Padre))
                    {
                        // GetByIDAsync of this class is used, so each added parent also has its
                        // own parent loaded.
                        TipoEquipamiento padre = await GetByIDAsync(tipoEquipamiento.IdObjTipoEquipamiento_Padre.ToString());
                        // Unlike the sync method, the only test is SistemaHeredable equal to 1;
                        // the parent's Sistema, visibility and esGeneral are not checked.
                        if (padre.SistemaHeredable == 1)
                        {
                            oListTiposEquiposSistema.Add(padre);
                            oDic.Add(padre.IdObjeto, 1);
                        }
                       
                    }
                }

                oListFiltrada.AddRange(oListTiposEquiposSistema);


                // Same stable sort by Sistema then Orden as the sync method, with ties keeping the
                // earlier order.
                oListFiltrada = oListFiltrada.Distinct().OrderBy(a => a.Sistema).ThenBy(x => x.Orden).ToList();

                return oListFiltrada;
            }
            catch (Exception ex)
            {
                Consola.WriteLine("Error en GetTiposEquiposCentroZona " + ex.Message);
                return new List<TipoEquipamiento>();
            }
        }

        /// <summary>
        /// Adds a row linking a type, a zone, a centre and a state to the TipoEquipamientoZona
        /// table of GestorArchivos.ArchivoDat.Ds unless an identical live row exists. When the
        /// dataset or table is missing it does nothing, and errors are logged to Consola and
        /// swallowed, so the caller gets no signal either way.
        /// </summary>
        public static void AgregarTipoEquipamientoZona(int pIdTipoEquipo, int pIdZona, int pIdCentro, string pEstado)
        {
            try
            {
                if (GestorArchivos.ArchivoDat.Ds != null && GestorArchivos.ArchivoDat.Ds.Tables.Contains("TipoEquipamientoZona"))
                {
                    DataTable dt = GestorArchivos.ArchivoDat.Ds.Tables["TipoEquipamientoZona"];
                    // Deleted rows are skipped because reading their current fields throws;
                    // detached rows are skipped too. All four values must match, so the same type
                    // and zone with another state becomes a new row.
                    bool existe = dt.AsEnumerable().Where(dataRow => dataRow.RowState != DataRowState.Detached && !(dataRow.RowState == DataRowState.Deleted))
                                    .Where(tez => tez.Field<int>("IdObjTipoEquipamiento").Equals(pIdTipoEquipo) &&
                                    tez.Field<int>("IdObjZona_Centro").Equals(pIdZona) &
                                    tez.Field<int>("IdObjCentro").Equals(pIdCentro) &
                                    tez.Field<string>("EstadoEquipos").Equals(pEstado)).Any();
                    if (!existe)
                    {
                        // New ids are local and negative: the smallest existing IdObjeto, capped
                        // at 0, minus one. Example: ids 15, -1 and -3 give -4; ids 5 and 8 only,
                        // or an empty table, give -1.
                        int id = 0;

                        if (dt.Rows.Count > 0)
                        {
                            id = 0;

                            foreach (DataRow dr in dt.Rows)
                            {
                                // A deleted row's current values are inaccessible, so its Original
                                // IdObjeto is read; counting deleted rows keeps their negative ids
                                // from being handed out again.
                                int IdGenerado = Convert.ToInt32(dr.RowState == DataRowState.Deleted ? dr["IdObjeto", DataRowVersion.Original] : dr["IdObjeto"]);
                                if (IdGenerado < id)
                                {
                                    id = IdGenerado;
                                }
                            }
                            if (id > 0)
                                id = 0;
                        }

                        id--;

                        // The same negative id goes into IdObjeto, IdCliente and IdServer, and
                        // other columns keep whatever NewRow gives them; adding the row leaves it
                        // in the Added state.
                        DataRow row = dt.NewRow();
                        row.SetField("IdObjeto", id);
                        row.SetField("IdCliente", id);
                        row.SetField("IdServer", id);
                        row.SetField("IdObjTipoEquipamiento", pIdTipoEquipo);
                        row.SetField("IdObjZona_Centro", pIdZona);
                        row.SetField("IdObjCentro", pIdCentro);
                        row.SetField("EstadoEquipos", pEstado);

                        dt.Rows.Add(row);
                    }
                }

            }
            catch (Exception ex)
            {

                Consola.WriteLine("Error al agregar TipoEquipamientoZona:" + ex.Message);
            }
        }

        /// <summary>
        /// Returns true when the type has no parent (IdObjTipoEquipamiento_Padre 0), and false when
        /// it has one or the lookup returns null; exceptions are rethrown to the caller.
        /// </summary>
        public bool EsFamilia(int pIdTipoEquipo)
        {
            try
            {
                // This resolves to the GetByID of this class with pCompleto true, so a type that
                // has a parent also triggers a lookup of that parent.
                TipoEquipamiento oTipoEq = GetByID(pIdTipoEquipo.ToString());
                if (oTipoEq != null)
                {
                    return oTipoEq.IdObjTipoEquipamiento_Padre == 0;
                }
                else
                {
                    return false;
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
