/*
 * Answers questions about the zones of a centre: whether one exists, has child zones, has
 * equipment or takes part in a revision. Revision membership is read from ZonaDetalleRevision rows
 * keyed by zone id and revision code. GetZonaCentro falls back to the sync service when a zone
 * code is not known locally. It then appends the zone to the local table and saves the local
 * changes.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Threading.Tasks;
using BaseNegocio;
using Entidades;
namespace Negocio
{
    public class ZonaNE : BaseNE<Zona>
    {
        public ZonaNE()
            : base()
        {
            Iniciar();
        }
        public override Zona GetByID(string strID)
        {
            try
            {
                Zona item = base.GetByID(strID);

                return item;
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Returns the first zone of the centre, by description, that has at least one detail row
        /// for the revision code. It returns null if no zone matches, if the centre has no zones,
        /// or on any error.
        /// </summary>
        public Zona GetPrimeraZonaEnRevision(int pIdCentro, string pCodigoRevision)
        {
            try
            {
                ZonaDetalleRevisionNE oZonaDetalleRevision = new ZonaDetalleRevisionNE();
                Zona primeraZonaEnRevision = null;
                List<Zona> items = GetAll("IdObjCentro=" + pIdCentro.ToString(), "descripcion ASC");
                if (items.Count > 0)
                {
                    foreach (Zona oZona in items)
                    {
                        // One count query runs per zone until a match is found. A null revision
                        // code concatenates as empty, so the filter compares against ''.
                        int countZDR = oZonaDetalleRevision.GetCount("IdObjZona=" + oZona.IdObjeto.ToString() + " and CodigoRevision='" + pCodigoRevision?.Replace("'", "''") + "'");
                        if (countZDR > 0)
                        {
                            primeraZonaEnRevision = oZona;
                            break;
                        }
                    }
                    return primeraZonaEnRevision;
                }
                return null;
            }
            catch (Exception ex)
            {
                // Errors are swallowed and reported as "no zone".
                return null;
            }
        }

        /// <summary>
        /// intTop is passed on, so a positive value limits the zones returned.
        /// </summary>
        public override List<Zona> GetAll(string filtro = "", string orden = "", int intTop = 0)
        {
            try
            {
                List<Zona> items = base.GetAll(filtro, orden, intTop);

                return items;
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }


        public bool TieneZonasHijas(int idZona)
        {
            try
            {
                if (idZona != 0)
                {

                    // A zone has children when any zone names it as IdObjZona_Padre. An id of 0 is
                    // answered false without a query.
                    int intZonasHijas = GetCount("IdObjZona_Padre=" + idZona.ToString());
                    if (intZonasHijas > 0)
                    {
                        return true;
                    }
                    else
                    {
                        return false;
                    }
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

        /// <summary>
        /// An id of 0 returns true. Otherwise the zone must exist locally, and the answer is
        /// whether its CantEquipos is above zero.
        /// </summary>
        public bool TieneEquipos(int idZona)
        {
            try
            {
                if (idZona != 0)
                {
                    Zona oZona = base.GetByID(idZona.ToString());
                    int le_equiposC = oZona.CantEquipos;
                    if (le_equiposC > 0)
                    {
                        return true;
                    }
                    else
                    {
                        return false;
                    }
                }
                else
                {
                    return true;
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }
        /// <summary>
        /// Counts zones that have the trimmed, quote-escaped code in the centre. A null code
        /// returns false, and so does any error.
        /// </summary>
        public bool ExisteZona(string pCodigoZona, int pIdCentro)
        {
            try
            {
                bool done = false;

                if (pCodigoZona != null)
                {
                    int countItems = GetCount("codigo='" + pCodigoZona.Trim().Replace("'", "''") + "' and IdObjCentro=" + pIdCentro.ToString());

                    if (countItems > 0)
                    {
                        done = true;
                    }
                }
                return done;
            }
            catch(Exception e)
            {
                return false;
            }
        }

        /// <summary>
        /// The local table is searched first. On a miss, when the device is online, the server is
        /// asked for the zone, and a found zone is also stored locally. It returns null on a miss
        /// while offline, when the server returns no description, when the code is null, or on any
        /// error.
        /// </summary>
        public Zona GetZonaCentro(string pCodigoZona, int pIdCentro, string pCodigoRevision)
        {
            try
            {
                Zona Item = null;
                int pIdZona = 0;
                bool done = false;
                string pDescripcion = "";
                if (pCodigoZona != null)
                {
                    List<Zona> items = base.GetAll("codigo='" + pCodigoZona.Trim().Replace("'", "''") + "' and IdObjCentro=" + pIdCentro.ToString());

                    if (items.Count > 0)
                    {
                        Item = items[0];
                    }
                    if (Item == null)
                    {
                        if (!DataProvider.Desconectado)
                        {
                            // ComprobarZona fills pIdZona and pDescripcion through ref. A
                            // non-empty description is taken to mean that the server knows the
                            // zone.
                            done = Sincronizacion.SyncroServiceCliente.ComprobarZona(pCodigoZona, pIdCentro, pCodigoRevision, ref pIdZona, ref pDescripcion);

                            if (pDescripcion != "")
                            {
                                Item = new Zona();
                                Item.IdObjeto = pIdZona;
                                Item.Descripcion = pDescripcion;
                                Item.IdObjCentro = pIdCentro;

                                DataTable dt = GetDataTable();
                                DataRow row = null; ;
                                row = dt.NewRow();
                                row["IdObjeto"] = Item.IdObjeto;
                                row["Descripcion"] = Item.Descripcion;
                                row["IdObjCentro"] = Item.IdObjCentro;
                                // Zones fetched this way are stored with no parent zone and with
                                // the trimmed code.
                                row["idobjZona_Padre"] = 0;
                                row["codigo"] = pCodigoZona.Trim();
                                dt.Rows.Add(row);
                                // AcceptChanges turns the new row from Added into Unchanged, and
                                // SetModified then marks it as Modified before the local changes
                                // are saved.
                                row.AcceptChanges();
                                row.SetModified();
                                Global.GuardarCambiosLocalesGeneralDirecto(false);

                                return Item;
                            }
                        }
                    }
                }
                return Item;
            }
            catch (Exception ex)
            {
                return null;
            }
        }

        /// <summary>The zones (of a centre, not the centre itself) that the revision pCodigoRevision covers, by description.</summary>
        public Task<List<Zona>> GetByCodigoRevision(string pCodigoRevision)
        {
            // Runs on a thread-pool thread and reads both tables through their business classes.
            return Task.Run(() =>
            {
                // Deleted rows are skipped first, because reading fields from a deleted DataRow
                // throws. Zone ids of zero or below are also left out.
                HashSet<int> ids = new HashSet<int>(new ZonaDetalleRevisionNE().GetDataTable().AsEnumerable()
                    .Where(r => r.RowState != DataRowState.Deleted && r.Field<string>("CodigoRevision") == pCodigoRevision && r.Field<int>("IdObjZona") > 0)
                    .Select(r => r.Field<int>("IdObjZona")));
                // Every zone is read ordered by description and then filtered by the id set, so
                // the result keeps description order.
                return GetAll("", "descripcion ASC").Where(z => ids.Contains(z.IdObjeto)).ToList();
            });
        }

        /// <summary>
        /// pZona must not be null. It returns true when at least one detail row links the zone to
        /// the revision code.
        /// </summary>
        public bool ExisteZonaEnRevision(Zona pZona, string pCodigoRevision)
        {
            try
            {
                ZonaDetalleRevisionNE oZonaDetalleRevision = new ZonaDetalleRevisionNE();
                int countZDR = oZonaDetalleRevision.GetCount("IdObjZona=" + pZona.IdObjeto.ToString() + " AND CodigoRevision='" + pCodigoRevision?.Replace("'", "''") + "'");

                return countZDR > 0;
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }
    }
}
