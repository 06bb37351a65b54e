/*
 * Answers yes/no and text questions about a centre's revisions for one revision code and planned
 * date by filtering in-memory DataTables with LINQ. Revision rows come from GetDataTable and link
 * to programme rows from oProgRevisionEqNE when IdObjProgRevisionEq equals the programme's
 * IdObjeto; their FechaPrevista is compared as text with ToShortDateString2 output. The
 * ProgramacionCentro, ZonaDetalleRevision and RevisionesPlanificadasTecnico tables are read from
 * GestorArchivos.ArchivoDat.Ds, and equipment types come from oTipoEquipoNE. Types with Sistema 1
 * are checked through their child types, found via IdObjTipoEquipamiento_Padre. Each method
 * fetches its tables at the start of the call, so no call order is required.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Data;
using System.Threading.Tasks;
using System.Threading;
using Entidades;
using Datos;

namespace Negocio
{
    public partial class RevisionNE : BaseNegocio.BaseNE<Revision>
    {
        /// <summary>
        /// Returns true as soon as one programme row of the centre has a revision with this code,
        /// this date and Cerrado equal to 1. A centre with no programme rows, or whose programmes
        /// have no such revision, gives false.
        /// </summary>
        public bool EstaCerradaRevision(DateTime fechaprevista, int idObjCentro, int idObjPeriodicidad, string pCodigoRevision)
        {
            try
            {
                bool estaCerrada = false;
                //Obtengo la programacion que este en el centro
                DataTable dtProgr = oProgRevisionEqNE.GetDataTable();
                // This is a deferred query. It runs when the loop below enumerates it and filters
                // the programme table by centre only.
                IEnumerable<DataRow> queryProgRevEq = (from row in dtProgr.AsEnumerable()
                                                       where row.Field<int>("IdObjCentro").Equals(idObjCentro)
                                                       select row);
                //Obtenemos el datatable de revision , para verificar si alguna programacion en especifico cumple con todas las condiciones.
                DataTable dtRevision = GetDataTable();
                foreach (DataRow drProgRev in queryProgRevEq)
                {
                    int idObjProgRevEq = drProgRev.Field<int>("IdObjeto");
                    // FechaPrevista is a string column in the Revision table, so the match is
                    // exact text equality with ToShortDateString2 output. A date stored in any
                    // other text form never matches. The count of matching ids only tests for at
                    // least one.
                    int cantidadRev = (from row in dtRevision.AsEnumerable()
                                       where row.Field<string>("FechaPrevista").Equals(fechaprevista.ToShortDateString2())
                                       && row.Field<int>("IdObjProgRevisionEq").Equals(idObjProgRevEq) && row.Field<byte>("Cerrado").Equals(1)
                                       && row.Field<string>("codigo").Equals(pCodigoRevision)
                                       select row.Field<int>("IdObjeto")).Count();
                    // Stop at the first programme with a closed revision, since later programmes
                    // cannot change the answer.
                    if (cantidadRev > 0)
                    {
                        estaCerrada = true;
                        break;
                    }
                }
                return estaCerrada;

            }
            catch (Exception ex)
            {

                throw ex;
            }

        }


        /// <summary>
        /// Returns true only when some revision for this code and date has precerrado 1 and none
        /// has precerrado 2, across all programme rows of the centre. Traced precerrado values: {1,
        /// 0} gives true, {1, 2} gives false, {2} gives false and no rows gives false.
        /// </summary>
        public bool EstaPreCerradaRevision(DateTime fechaprevista, int idObjCentro, int idObjPeriodicidad, string pCodigoRevision)
        {
            try
            {

                bool estaprecerrado = false;
                bool estaPreCerradoTotalmente = false;
                //Obtengo la programacion que este en el centro
                DataTable dtProgr = oProgRevisionEqNE.GetDataTable();
                // This deferred query is enumerated by both loops below, so the centre filter runs
                // once per loop over the same programme table.
                IEnumerable<DataRow> queryProgRevEq = (from row in dtProgr.AsEnumerable()
                                                       where row.Field<int>("IdObjCentro").Equals(idObjCentro)
                                                       select row);
                //Obtenemos el datatable de revision , para verificar si alguna programacion en especifico cumple con todas las condiciones.
                DataTable dtRevision = GetDataTable();
                foreach (DataRow drProgRev in queryProgRevEq)
                {
                    int idObjProgRevEq = drProgRev.Field<int>("IdObjeto");
                    //Verifico si al menos una está totalmente precerrada (minimo)
                    int cantidadRev = (from row in dtRevision.AsEnumerable()
                                       where row.Field<string>("FechaPrevista").Equals(fechaprevista.ToShortDateString2())
                                       && row.Field<int>("IdObjProgRevisionEq").Equals(idObjProgRevEq) && row.Field<byte>("precerrado").Equals(1)
                                       && row.Field<string>("codigo").Equals(pCodigoRevision)
                                       select row.Field<int>("IdObjeto")).Count();
                    if (cantidadRev > 0)
                    {
                        estaprecerrado = true;
                        break;
                    }
                }
                // The second pass over the same programmes looks for precerrado 2. One such
                // revision vetoes the result even when the first pass found a 1.
                foreach (DataRow drProgRev in queryProgRevEq)
                {
                    int idObjProgRevEq = drProgRev.Field<int>("IdObjeto");
                    int cantidadRev = (from row in dtRevision.AsEnumerable()
                                       where row.Field<string>("FechaPrevista").Equals(fechaprevista.ToShortDateString2())
                                       && row.Field<int>("IdObjProgRevisionEq").Equals(idObjProgRevEq) && row.Field<byte>("precerrado").Equals(2)
                                       && row.Field<string>("codigo").Equals(pCodigoRevision)
                                       select row.Field<int>("IdObjeto")).Count();
                    if (cantidadRev > 0)
                    {
                        estaPreCerradoTotalmente = true;
                        break;
                    }
                }

                Global.StopClock("Fin verificar estado de precerrado de la revision " + pCodigoRevision + " verificando el estado de cada zona", true);

                return estaprecerrado && !estaPreCerradoTotalmente;
            }
            catch (Exception ex)
            {

                throw ex;
            }

        }

        /// <summary>
        /// Looks for a revision with this code and date on a programme row of the centre whose
        /// IdObjSeguimientoInternoEquipo is 0, optionally limited to one zone. idZona 0 means every
        /// zone. pCodigoRevision defaults to empty text, which then matches only revisions whose
        /// codigo is empty.
        /// </summary>
        public bool ExisteRevisionZona(int idObjCentro, DateTime pFechaPrevista, int idObjPeriodicidad, int idZona = 0, string pCodigoRevision = "")
        {
            try
            {

                Revision oRevision = null;
                DataTable dtRevision = GetDataTable();
                DataTable dtPRevEq = oProgRevisionEqNE.GetDataTable();
                // If either table is missing, the answer is false and no query runs.
                if (dtRevision != null && dtPRevEq != null)
                {
                    IEnumerable<DataRow> query1 = null;
                    // The zone branch compares row["IdObjZona"] with Equals on the boxed value. It
                    // matches only when the stored value is a boxed int equal to idZona, so DBNull
                    // zones never match.
                    if (idZona == 0)
                    {
                        query1 = (from row in dtPRevEq.AsEnumerable()
                                  where row.Field<int>("IdObjCentro").Equals(idObjCentro) && row.Field<int>("IdObjSeguimientoInternoEquipo").Equals(0)
                                  select row);
                    }
                    else
                    {
                        //voy a ver con el dataTable los equipos que estan compuestos en la tabla tabla ProgramacionCentro
                        query1 = (from row in dtPRevEq.AsEnumerable()
                                  where row["IdObjZona"].Equals(idZona) && row.Field<int>("IdObjSeguimientoInternoEquipo").Equals(0) &&
                                  row.Field<int>("IdObjCentro").Equals(idObjCentro)
                                  select row);
                    }

                    foreach (DataRow row in query1)
                    {
                        #region MyRegion

                        int idObjProgRevEq = row.Field<int>("IdObjeto");

                        // Selects distinct revision ids matched on date text, this programme and
                        // the code. Each id is then loaded through GetByID.
                        IEnumerable<int> queryRev =
                        (from row1 in dtRevision.AsEnumerable()
                         where row1.Field<string>("FechaPrevista").Equals(pFechaPrevista.ToShortDateString2())
                         && row1.Field<int>("IdObjProgRevisionEq").Equals(idObjProgRevEq) && row1.Field<string>("codigo").Equals(pCodigoRevision)
                         select row1.Field<int>("IdObjeto")).Distinct();

                        if (queryRev != null)
                        {
                            foreach (var idRev in queryRev)
                            {
                                // Each loaded revision replaces oRevision. After all loops it
                                // holds whatever the last GetByID call returned, or null if no id
                                // was found for any programme, and that decides the result below.
                                oRevision = GetByID(idRev.ToString());
                            }
                        }
                        #endregion
                    }

                    if (oRevision != null)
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
        /// Builds a comma-separated list of equipment type descriptions, one for each programme of
        /// the centre that has at least one revision with this code and date. For example,
        /// programmes for types A and B that both have revisions give "A,B", and none gives an
        /// empty string. Nothing removes repeats, so two programmes of the same type add its
        /// description twice.
        /// </summary>
        public string GetTiposEquipamientosRevision(int pCentro, DateTime pFechaPrevista, int pPeriodicidad, string pCodigoRevision)
        {
            try
            {
                List<Revision> oListRevision = null;

                string sDescr = "";
                TipoEquipamiento oTipoEquipo = null;

                // The filter is passed as text. pCentro is an int, so its ToString needs no
                // quoting.
                var oListProgramacionTipoEquipo = oProgRevisionEqNE.GetAll("IdObjCentro=" + pCentro.ToString(), true);
                foreach (ProgRevisionEq oItem in oListProgramacionTipoEquipo)
                {
                    // The code sits inside single quotes, so each quote in it is doubled to keep
                    // the filter literal intact: a code O'X becomes 'O''X'. A null code becomes an
                    // empty literal, and the date goes in as ToShortDateString2 text.
                    oListRevision = GetAll("Codigo='" + (pCodigoRevision ?? "").Replace("'", "''") + "' AND FechaPrevista='" + pFechaPrevista.ToShortDateString2() + "' AND IdObjProgRevisionEq=" + oItem.IdObjeto.ToString());
                    if (oListRevision.Count() > 0)
                    {
                        // Types that GetByID cannot find are skipped, so a programme can have
                        // revisions yet add nothing to the list.
                        oTipoEquipo = oTipoEquipoNE.GetByID(oItem.IdObjTipoEquipamiento.ToString(), true);
                        if (oTipoEquipo != null)
                        {
                            // The first description is taken as is. Later ones are prefixed with a
                            // comma and no space.
                            if (sDescr == "")
                            {
                                sDescr = oTipoEquipo.Descripcion;
                            }
                            else
                            {
                                sDescr = sDescr + "," + oTipoEquipo.Descripcion;
                            }
                        }
                    }
                }
                return sDescr;


            }
            catch (Exception ex)
            {

                throw ex;
            }


        }

        /// <summary>
        /// Forwards a single filter to the base GetAll with its other two arguments fixed to an
        /// empty string and 0, so callers in this class can pass just the filter.
        /// </summary>
        public List<Revision> GetAll(string pFiltro = "")
        {
            List<Revision> oListRevision = base.GetAll(pFiltro, "", 0);
            return oListRevision;
        }


        /// <summary>
        /// Obtenie la maxima fecha de las revisiones planificadas de los tecnicos consultando el datatable "RevisionesPlanificadasTecnico" en GestorArchivos.ArchivoDat.Ds
        /// </summary>
        /// <returns>La maxima fecha de las revisiones planificadas de los tecnicos </returns>
        public string GetMaxFecha()
        {
            // There are three outcomes. No dataset gives today. A missing
            // RevisionesPlanificadasTecnico table, or no maximum, gives the first of January of
            // the current year. Otherwise the result is the maximum FechaPrevista reformatted with
            // ToShortDateString2.
            if (GestorArchivos.ArchivoDat.Ds != null)
            {
                DataTable dtRevPlanificadas = GestorArchivos.ArchivoDat.Ds.Tables["RevisionesPlanificadasTecnico"];
                if (dtRevPlanificadas != null)
                {
                    // Compute with an empty filter aggregates over all rows. It returns DBNull
                    // when the table has no rows or no non-null FechaPrevista, and the next check
                    // catches that.
                    object maxX = dtRevPlanificadas.Compute("Max(FechaPrevista)", "");
                    if (maxX != System.DBNull.Value)
                    {
                        // The aggregate is turned into text and parsed back with ToDateTime, so
                        // the result uses the same ToShortDateString2 form as the other returns.
                        string sMaxFecha = maxX.ToString();
                        return sMaxFecha.ToDateTime().ToShortDateString2();
                    }
                    else
                    {
                        // The literal has 01 in both the day and month positions, so
                        // Convert.ToDateTime reads the first of January whichever day/month order
                        // the current culture uses.
                        return Convert.ToDateTime("01/01/" + DateTime.Today.Year.ToString()).ToShortDateString2();
                    }
                }
                else
                {
                    return Convert.ToDateTime("01/01/" + DateTime.Today.Year.ToString()).ToShortDateString2();
                }
            }
            else
            {
                return DateTime.Today.ToShortDateString2();
            }
        }

        /// <summary>
        /// Obtenie la minima fecha de las revisiones planificadas de los tecnicos consultando el datatable "RevisionesPlanificadasTecnico" en GestorArchivos.ArchivoDat.Ds
        /// </summary>
        /// <returns>La minima fecha de las revisiones planificadas de los tecnicos</returns>
        public string GetMinFecha()
        {
            // Uses the same structure and fallbacks as GetMaxFecha but takes the minimum
            // FechaPrevista. An empty table also falls back to the first of January of the current
            // year, not to today.
            if (GestorArchivos.ArchivoDat.Ds != null)
            {
                DataTable dtRevPlanificadas = GestorArchivos.ArchivoDat.Ds.Tables["RevisionesPlanificadasTecnico"];
                if (dtRevPlanificadas != null)
                {
                    var minX = dtRevPlanificadas.Compute("Min(FechaPrevista)", "");
                    if (minX != System.DBNull.Value)
                    {
                        string sMinFecha = minX.ToString();
                        return sMinFecha.ToDateTime().ToShortDateString2();
                    }
                    else
                    {
                        return Convert.ToDateTime("01/01/" + DateTime.Today.Year.ToString()).ToShortDateString2();
                    }
                }
                else
                {
                    return Convert.ToDateTime("01/01/" + DateTime.Today.Year.ToString()).ToShortDateString2();
                }
            }
            else
            {
                return DateTime.Today.ToShortDateString2();
            }
        }

        /// <summary>
        /// Evalua si el tipo de equipamiento por parametro esta o no programado para la cantidad de elementos existentes de ese tipo de equipo, luego puede que
        /// el tecnico tenga que añadir mas o quitar elementos
        /// </summary>
        /// <param name="pTipoEquipamiento">Tipo de equipo que sera evaluado</param>
        /// <param name="pFechaPrevista">Fecha de la revision por cada zona</param>
        /// <param name="pIdCentro">IdObjeto del Centro/Instalcion</param>
        /// <param name="pIdZona">IdObjeto de la Zona</param>
        /// <param name="pIdPeriodicidad">IdObjeto de la Periodicidad de la programacion</param>
        /// <returns>Verdadero si la programacion esta programada, de lo contrario falso</returns>
        public bool EstaProgramadoServer(TipoEquipamiento pTipoEquipamiento, DateTime pFechaPrevista, int pIdCentro, int pIdZona, int pIdPeriodicidad, string pCodigoRevision)
        {
            try
            {
                DataTable dtRevision = GetDataTable();
                DataTable dtTipoEquipamiento = oTipoEquipoNE.GetDataTable();
                // ProgramacionCentro must exist in the dataset. A missing table gives null here,
                // AsEnumerable on null throws, and the catch rethrows. A null dataset fails in the
                // same way one step earlier.
                DataTable dtProgramacionCentro = GestorArchivos.ArchivoDat.Ds.Tables["ProgramacionCentro"];
                DataTable dtZonaDeEquipos = GestorArchivos.ArchivoDat.Ds.Tables["ZonaDetalleRevision"];
                List<DataRow> lstRows = new List<DataRow>();

                // pIdZona 0 drops the zone condition, so rows of every zone of the centre count.
                // Any other value keeps only rows of that zone.
                if (pIdZona != 0)
                {
                    // A type with Sistema 1 is matched through its direct child types, not through
                    // itself. Any other Sistema value matches the type's own IdObjeto.
                    if (pTipoEquipamiento.Sistema == 1)
                    {
                        //Obtenemos su tipo de equipo hijos
                        int[] aTiposEquiposHijos = null;
                        // Rows with a DBNull parent are excluded first because Field<int> would
                        // throw on them. A system type with no children yields an empty array and
                        // therefore false.
                        aTiposEquiposHijos = (from f in dtTipoEquipamiento.AsEnumerable()
                                              where f["IdObjTipoEquipamiento_Padre"] != System.DBNull.Value
                                              where f.Field<int>("IdObjTipoEquipamiento_Padre").Equals(pTipoEquipamiento.IdObjeto)
                                              select f.Field<int>("IdObjeto")).ToArray();

                        // A row counts only when IdObjRevision is set,
                        // IdObjSeguimientoInternoEquipo is 0, and centre, code, zone and date all
                        // match. Both dates go through ToShortDateString2 and back through
                        // ToDateTime, so they are compared only on what that text keeps.
                        lstRows = (from pr in dtProgramacionCentro.AsEnumerable()
                                   where (pr["IdObjRevision"] != System.DBNull.Value)
                                   where aTiposEquiposHijos.Contains(pr.Field<int>("IdObjTipoEquipamiento"))
                                   && pr.Field<int>("IdObjCentro").Equals(pIdCentro) && pr.Field<string>("CodigoRevision").Equals(pCodigoRevision)
                                   && pr.Field<int>("IdObjSeguimientoInternoEquipo").Equals(0)
                                   && pr.Field<int>("IdObjZona").Equals(pIdZona)
                                   && (pr.Field<DateTime>("fechaPrevista").ToShortDateString2().ToDateTime()).Equals(pFechaPrevista.ToShortDateString2().ToDateTime())
                                   select pr).ToList();
                    }
                    else
                    {
                        lstRows = (from pr in dtProgramacionCentro.AsEnumerable()
                                   where (pr["IdObjRevision"] != System.DBNull.Value)
                                   where pr.Field<int>("IdObjTipoEquipamiento").Equals(pTipoEquipamiento.IdObjeto)
                                   && pr.Field<int>("IdObjCentro").Equals(pIdCentro) && pr.Field<string>("CodigoRevision").Equals(pCodigoRevision)
                                   && pr.Field<int>("IdObjSeguimientoInternoEquipo").Equals(0)
                                   && pr.Field<int>("IdObjZona").Equals(pIdZona)
                                   && (pr.Field<DateTime>("fechaPrevista").ToShortDateString2().ToDateTime()).Equals(pFechaPrevista.ToShortDateString2().ToDateTime())
                                   select pr).ToList();
                    }
                }
                else
                {
                    // Covers the same two cases as above but without the zone condition.
                    if (pTipoEquipamiento.Sistema == 1)
                    {
                        //Obtenemos su tipo de equipo hijos
                        int[] aTiposEquiposHijos = null;
                        aTiposEquiposHijos = (from f in dtTipoEquipamiento.AsEnumerable()
                                              where f["IdObjTipoEquipamiento_Padre"] != System.DBNull.Value
                                              where f.Field<int>("IdObjTipoEquipamiento_Padre").Equals(pTipoEquipamiento.IdObjeto)
                                              select f.Field<int>("IdObjeto")).ToArray();

                        lstRows = (from pr in dtProgramacionCentro.AsEnumerable()
                                   where (pr["IdObjRevision"] != System.DBNull.Value)
                                   where aTiposEquiposHijos.Contains(pr.Field<int>("IdObjTipoEquipamiento"))
                                   && pr.Field<int>("IdObjCentro").Equals(pIdCentro) && pr.Field<string>("CodigoRevision").Equals(pCodigoRevision)
                                   && pr.Field<int>("IdObjSeguimientoInternoEquipo").Equals(0)
                                   && (pr.Field<DateTime>("fechaPrevista").ToShortDateString2().ToDateTime()).Equals(pFechaPrevista.ToShortDateString2().ToDateTime())
                                   select pr).ToList();
                    }
                    else
                    {
                        lstRows = (from pr in dtProgramacionCentro.AsEnumerable()
                                   where (pr["IdObjRevision"] != System.DBNull.Value)
                                   where pr.Field<int>("IdObjTipoEquipamiento").Equals(pTipoEquipamiento.IdObjeto)
                                   && pr.Field<int>("IdObjCentro").Equals(pIdCentro) && pr.Field<string>("CodigoRevision").Equals(pCodigoRevision)
                                   && pr.Field<int>("IdObjSeguimientoInternoEquipo").Equals(0)
                                   && (pr.Field<DateTime>("fechaPrevista").ToShortDateString2().ToDateTime()).Equals(pFechaPrevista.ToShortDateString2().ToDateTime())
                                   select pr).ToList();
                    }
                }

                // Returns true when at least one programme row survived the filters.
                return lstRows.Any();
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Evalua si el tipo de equipamiento por parametro existe o no en la programacion del tecnico
        /// </summary>
        /// <param name="pListTipoEquipamiento">Lista de TipoEquipamiento qque sera evaluado</param>
        /// <param name="pFechaPrevista">Fecha de la revision por cada zona</param>
        /// <param name="pIdCentro">IdObjeto del Centro/Instalcion</param>
        /// <param name="pIdZona">IdObjeto de la Zona</param>
        /// <param name="pIdPeriodicidad">IdObjeto de la Periodicidad de la programacion</param>
        /// <returns>Verdadero si esa programacion existe, falso en caso contrario</returns>
        public bool EstaProgramadoServerTiposEquipos(List<TipoEquipamiento> pListTipoEquipamiento, DateTime pFechaPrevista, int pIdCentro, int pIdZona, int pIdPeriodicidad, string pCodigoRevision)
        {
            try
            {
                DataTable dtRevision = GetDataTable();
                DataTable dtTipoEquipamiento = oTipoEquipoNE.GetDataTable();
                DataTable dtProgramacionCentro = GestorArchivos.ArchivoDat.Ds.Tables["ProgramacionCentro"];
                DataTable dtZonaDeEquipos = GestorArchivos.ArchivoDat.Ds.Tables["ZonaDetalleRevision"];
                List<DataRow> lstRows = new List<DataRow>();
                // Only the listed types' own ids are matched. Unlike EstaProgramadoServer, Sistema
                // is not consulted and no child types are added. An empty list matches nothing and
                // gives false, and a null list throws.
                List<int> oListIds = pListTipoEquipamiento.AsEnumerable().Select(t => t.IdObjeto).ToList();

                // Zone 0 again means no zone condition. The other conditions and the date round
                // trip are the same as in EstaProgramadoServer.
                if (pIdZona != 0)
                {
                    lstRows = (from pr in dtProgramacionCentro.AsEnumerable()
                               where (pr["IdObjRevision"] != System.DBNull.Value)
                               where oListIds.Contains(pr.Field<int>("IdObjTipoEquipamiento"))
                               && pr.Field<int>("IdObjCentro").Equals(pIdCentro) && pr.Field<string>("CodigoRevision").Equals(pCodigoRevision)
                               && pr.Field<int>("IdObjSeguimientoInternoEquipo").Equals(0)
                               && pr.Field<int>("IdObjZona").Equals(pIdZona)
                               && (pr.Field<DateTime>("fechaPrevista").ToShortDateString2().ToDateTime()).Equals(pFechaPrevista.ToShortDateString2().ToDateTime())
                               select pr).ToList();
                }
                else
                {
                    lstRows = (from pr in dtProgramacionCentro.AsEnumerable()
                               where (pr["IdObjRevision"] != System.DBNull.Value)
                               where oListIds.Contains(pr.Field<int>("IdObjTipoEquipamiento"))
                               && pr.Field<int>("IdObjCentro").Equals(pIdCentro) && pr.Field<string>("CodigoRevision").Equals(pCodigoRevision)
                               && pr.Field<int>("IdObjSeguimientoInternoEquipo").Equals(0)
                               && (pr.Field<DateTime>("fechaPrevista").ToShortDateString2().ToDateTime()).Equals(pFechaPrevista.ToShortDateString2().ToDateTime())
                               select pr).ToList();
                }

                return lstRows.Any();
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Verifica si la zone de equipos escogida esta en la programacion generada del tecnico
        /// </summary>
        /// <param name="pIdZona">IF de la zona que quiere verificarse</param>
        /// <param name="pCodigoRevision">Codigo de la revision</param>
        /// <returns>Verdadero si la programacion existe, falso en caso contrario</returns>
        public bool EstaProgramadoServerZonaEnRevision(int pIdZona, string pCodigoRevision)
        {
            try
            {
                // Checks only zone and code on rows whose IdObjRevision is set. Centre and date
                // play no part in this test.
                DataTable dtProgramacionCentro = GestorArchivos.ArchivoDat.Ds.Tables["ProgramacionCentro"];
                bool existe_p = (from pr in dtProgramacionCentro.AsEnumerable()
                                 where (pr["IdObjRevision"] != System.DBNull.Value)
                                 where pr.Field<int>("IdObjZona").Equals(pIdZona) && pr.Field<string>("CodigoRevision").Equals(pCodigoRevision)
                                 select pr).Any();

                return existe_p;
            }
            catch (Exception)
            {
                // Any failure, such as a missing dataset or table, makes the method answer true
                // instead of passing the exception on.
                return true;
            }
        }

        /// <summary>
        /// Decides whether a zone is programmed for this centre, code and date. Each matching
        /// ProgramacionCentro row is confirmed against ZonaDetalleRevision, directly for plain
        /// types or through child types for system types. One confirmed row is enough.
        /// </summary>
        public bool EstaProgramadoServerZona(DateTime pFechaPrevista, int pIdCentro, int pIdPeriodicidad, int pIdZona, string pCodigoRevision)
        {
            try
            {
                DataTable dtRevision = GetDataTable();
                DataTable dtTipoEquipamiento = oTipoEquipoNE.GetDataTable();
                DataTable dtZonaDetalleRevision = GestorArchivos.ArchivoDat.Ds.Tables["ZonaDetalleRevision"];
                DataTable dtProgramacionCentro = GestorArchivos.ArchivoDat.Ds.Tables["ProgramacionCentro"];
                int cant_programacion_valida = 0;

                // Candidate rows use the same filters as EstaProgramadoServer with a zone, but for
                // every equipment type. No candidates gives false.
                List<DataRow> lstRows = (from pr in dtProgramacionCentro.AsEnumerable()
                                         where (pr["IdObjRevision"] != System.DBNull.Value)
                                         where pr.Field<int>("IdObjCentro").Equals(pIdCentro) && pr.Field<string>("CodigoRevision").Equals(pCodigoRevision)
                                         && pr.Field<int>("IdObjSeguimientoInternoEquipo").Equals(0)
                                         && pr.Field<int>("IdObjZona").Equals(pIdZona)
                                         && (pr.Field<DateTime>("fechaPrevista").ToShortDateString2().ToDateTime()).Equals(pFechaPrevista.ToShortDateString2().ToDateTime())
                                         select pr).ToList();
                // Each row has its own prog_valida flag; each row's
                // result is counted through Interlocked.Increment, and only a count above zero is
                // returned.
                Parallel.ForEach(lstRows.AsParallel().AsOrdered(), drProg =>
                {
                    bool prog_valida = false;
                    // FirstOrDefault yields null when no ZonaDetalleRevision row has this
                    // equipment type; that type is then treated as a plain type.
                    int sistema = dtZonaDetalleRevision.AsEnumerable().Where(s => s.Field<int>("IdObjTipoEquipamiento").Equals(drProg.Field<int>("IdObjTipoEquipamiento"))).FirstOrDefault()?.Field<byte>("Sistema") ?? 0;
                    // A plain type is confirmed when ZonaDetalleRevision has a row with non-zero
                    // IdObjRevision for this type, centre, code and zone,
                    // IdObjSeguimientoInternoEquipo 0, and the same date after the text round
                    // trip.
                    if (sistema != 1)
                    {
                        prog_valida = dtZonaDetalleRevision.AsEnumerable().Where(x => x.Field<int>("IdObjRevision") != 0).
                            Where(pr => pr.Field<int>("IdObjTipoEquipamiento").Equals(drProg.Field<int>("IdObjTipoEquipamiento"))).
                            Where(pr => pr.Field<int>("IdObjCentro").Equals(pIdCentro) && pr.Field<string>("CodigoRevision").Equals(pCodigoRevision)).
                            Where(pr => pr.Field<int>("IdObjSeguimientoInternoEquipo").Equals(0)).
                            Where(pr => pr.Field<int>("IdObjZona").Equals(pIdZona)).
                            Where(pr => pr.Field<DateTime>("fechaPrevista").ToShortDateString2().ToDateTime().Equals(pFechaPrevista.ToShortDateString2().ToDateTime())).Count() > 0;
                    }
                    else
                    {
                        //Evaluamos
                        int[] aTiposEquiposHijos = null;
                        // For a system type, its children are found in the type table, skipping
                        // DBNull parents before Field<int> reads them. A system with no children
                        // stays unconfirmed.
                        aTiposEquiposHijos = (from f in dtTipoEquipamiento.AsEnumerable()
                                              where f["IdObjTipoEquipamiento_Padre"] != System.DBNull.Value
                                              where f.Field<int>("IdObjTipoEquipamiento_Padre").Equals(drProg.Field<int>("IdObjTipoEquipamiento"))
                                              select f.Field<int>("IdObjeto")).ToArray();

                        // Each child is tested with the same conditions as a plain type. The first
                        // confirmed child ends the loop, so prog_valida stays true.
                        foreach (var item in aTiposEquiposHijos)
                        {
                            prog_valida = dtZonaDetalleRevision.AsEnumerable().Where(x => x.Field<int>("IdObjRevision") != 0).
                                                Where(pr => pr.Field<int>("IdObjTipoEquipamiento").Equals(item)).
                                                Where(pr => pr.Field<int>("IdObjCentro").Equals(pIdCentro) && pr.Field<string>("CodigoRevision").Equals(pCodigoRevision)).
                                                Where(pr => pr.Field<int>("IdObjSeguimientoInternoEquipo").Equals(0)).
                                                Where(pr => pr.Field<int>("IdObjZona").Equals(pIdZona)).
                                                Where(pr => pr.Field<DateTime>("fechaPrevista").ToShortDateString2().ToDateTime().Equals(pFechaPrevista.ToShortDateString2().ToDateTime())).Count() > 0;

                            if (prog_valida)
                                break;
                        }
                    }

                    if (prog_valida)
                    {
                        // Threads running the loop body share this counter, and a plain ++ could
                        // lose increments. Interlocked makes each increment atomic.
                        Interlocked.Increment(ref cant_programacion_valida);
                    }
                });

                // Only whether the count is above zero matters, so the order in which rows are
                // processed has no effect on the result.
                return cant_programacion_valida > 0;
            }
            catch (Exception)
            {
                // Exceptions thrown inside Parallel.ForEach arrive here wrapped in an
                // AggregateException. throw; passes it on with its stack trace unchanged.
                throw;
            }
        }
    }
}
