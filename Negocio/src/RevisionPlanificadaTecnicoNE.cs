/*
 * Business-layer queries for planned technician revisions, built on
 * BaseNE<RevisionPlanificadaTecnico>. It offers lookups by id, code or revision id, and list loads
 * that attach each revision's Centro from a preloaded dictionary, write its EstadoAvance back into
 * the cached DataRow and drop NoVisible entries. It also has searches that decide which revisions
 * touch an equipment type in a zone, using the zone-detail and anomaly tables. Most filters are
 * text expressions, with EscaparComillas doubling single quotes inside quoted values.
 * GetSistemasRevision and GetZonasRevision turn a revision's zone-detail rows into display
 * strings, and the helper types at the end support those strings and base-class callers.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using Entidades;
using BaseNegocio;

namespace Negocio
{
    /// <summary>
    /// Each helper NE below is created per instance, so every RevisionPlanificadaTecnicoNE holds
    /// its own set of them for the lookups its methods make.
    /// </summary>
    public class RevisionPlanificadaTecnicoNE : BaseNE<RevisionPlanificadaTecnico>
    {
        ZonaNE oZonaNE = new ZonaNE();
        ZonaDetalleRevisionNE oZonaDetalleNE = new ZonaDetalleRevisionNE();
        CentroNE oCentroNE = new CentroNE();
        ClienteNE oClienteNE = new ClienteNE();
        PeriodicidadNE oPeriodicidadNE = new PeriodicidadNE();
        InformeAsistenciaNE oInformeIntervencionNE = new InformeAsistenciaNE();
        MaterialAsistenciaNE oMaterialAsistenciaNE = new MaterialAsistenciaNE();
        ZonaDetalleRevisionNE oZonaDetalleRevisionNE = new ZonaDetalleRevisionNE();
        TipoEquipamientoNE oTipoEquipamientoNE = new TipoEquipamientoNE();

        /// <summary>
        /// Iniciar runs on construction, before any of the methods below can be called on this
        /// instance.
        /// </summary>
        public RevisionPlanificadaTecnicoNE()
        {
            Iniciar();
        }

        /// <summary>
        /// Prepares a value for a single-quoted literal inside a filter expression: null becomes ""
        /// and each ' is doubled, so a'b becomes a''b and the quote cannot end the literal early.
        /// </summary>
        private static string EscaparComillas(string pValor)
        {
            return pValor == null ? "" : pValor.Replace("'", "''");
        }

        /// <summary>
        /// Loads the revision through the base class, then fills in its Centro and, when the centro
        /// names a client, that client; a missing revision returns null before any related lookup.
        /// </summary>
        public override RevisionPlanificadaTecnico GetByID(string strId)
        {
            RevisionPlanificadaTecnico oRpt = base.GetByID(strId);
            if (oRpt == null)
                return null;
            oRpt.Centro = oCentroNE.GetByID(oRpt.IdObjCentro.ToString());
            // IdObjCliente is tested for both null and "" because either means the centro has no
            // client to load, and Cliente is then left as it was.
            if (oRpt.Centro != null && oRpt.Centro.IdObjCliente != "" && oRpt.Centro.IdObjCliente != null)
            {
                oRpt.Centro.Cliente = oClienteNE.GetByID(oRpt.Centro.IdObjCliente.ToString());
            }

            return oRpt;
        }

        /// <summary>
        /// Returns the first revision whose idrevision matches, or null when none does; strId is
        /// appended without quotes, so it is meant to be numeric text.
        /// </summary>
        public RevisionPlanificadaTecnico GetByIDRevision(string strId)
        {
            List<RevisionPlanificadaTecnico> lstRevisiones = base.GetAll("idrevision=" + strId);

            RevisionPlanificadaTecnico oRev = null;

            if (lstRevisiones.Count > 0)
            {
                oRev = lstRevisiones[0];
            }

            return oRev;
        }

        /// <summary>
        /// Runs the synchronous GetByCodigo on a thread-pool task; its exceptions are already
        /// absorbed there, so the task ends with null rather than faulting when the lookup fails.
        /// </summary>
        public System.Threading.Tasks.Task<RevisionPlanificadaTecnico> GetByCodigoAsync(string strCodigo, bool estructura_completa = true)
        {
            return System.Threading.Tasks.Task.Run(() => GetByCodigo(strCodigo, estructura_completa));
        }

        /// <summary>
        /// Finds the first revision whose Codigo equals strCodigo and, when estructura_completa is
        /// true, attaches its Centro and the centro's Cliente; any failure of the main query yields
        /// null.
        /// </summary>
        public RevisionPlanificadaTecnico GetByCodigo(string strCodigo, bool estructura_completa = true)
        {
            try
            {
                // The code is escaped and quoted so a code containing an apostrophe still produces
                // a valid equality filter.
                List<RevisionPlanificadaTecnico> lstRevisiones = base.GetAll("Codigo='" + EscaparComillas(strCodigo) + "'");

                RevisionPlanificadaTecnico oRev = null;

                if (lstRevisiones.Count > 0)
                {
                    oRev = lstRevisiones[0];

                    // Errors while loading Centro or Cliente are swallowed by the inner catch, so
                    // the revision is still returned, just with those references unset.
                    if (estructura_completa)
                    {
                        try { 
                            oRev.Centro = oCentroNE.GetByID(oRev.IdObjCentro.ToString());
                        if (oRev.Centro != null && oRev.Centro.IdObjCliente != "" && oRev.Centro.IdObjCliente != null)
                        {
                            oRev.Centro.Cliente = oClienteNE.GetByID(oRev.Centro.IdObjCliente.ToString());
                         }
                        }
                        catch (Exception ex)
                        {

                        }


                    }
                }

                return oRev;
            }
            catch (Exception ex)
            {
                return null;
            }
        }

        /// <summary>
        /// Returns the base list for the filter and order exactly as the base class builds it,
        /// without the Centro linking, EstadoAvance write-back, visibility filter or date ordering
        /// that the GetAll override adds; the completa flag does not change the result.
        /// </summary>
        public List<RevisionPlanificadaTecnico> GetAllLimpia(string pFiltro = "", string pOrden = "", bool completa = true)
        {
            try
            {
                Dictionary<int, Entidades.Periodicidad> oDicPeriodicidad = new Dictionary<int, Entidades.Periodicidad>();
                Dictionary<int, Entidades.Centro> oDicCentro = new Dictionary<int, Entidades.Centro>();

                List<RevisionPlanificadaTecnico> lstrptfinal = base.GetAll(pFiltro, pOrden);

                return lstrptfinal;

            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Picks the revisions of a centro that have zone-detail rows for the given equipment type,
        /// zone and revision code. The rule depends on the type: a non-system type matches its own
        /// rows, while a system type matches through its child types or through rows tagged with
        /// the system itself.
        /// </summary>
        public List<RevisionPlanificadaTecnico> GetRevisionesTipoEquipamiento(int idCentro, int idZona, int idTipoEquipamiento, string pCodigoRevision)
        {
            try
            {
                DataTable dtZonaDetalleRevision = oZonaDetalleRevisionNE.GetDataTable();

                // All candidate revisions of the centro are loaded once and then filtered in
                // memory, one zone-detail test per revision.
                List<RevisionPlanificadaTecnico> lstRevisionesSistema = base.GetAll("IdObjCentro=" + idCentro);

                List<RevisionPlanificadaTecnico> lstRevisiones = null;

                List<RevisionPlanificadaTecnico> lstRevisionesresult = new List<RevisionPlanificadaTecnico>();
                TipoEquipamiento oTipo = oTipoEquipamientoNE.GetByID(idTipoEquipamiento.ToString(), true);

                DataTable dttipoequipamiento = oTipoEquipamientoNE.GetDataTable();

                // Sistema == 0 marks a plain equipment type; its zone-detail rows carry it
                // directly as IdObjTipoEquipamientoHijo, so a single count per revision decides
                // the match and the result is returned without the Distinct step below.
                if (oTipo.Sistema == (byte)0)
                {
                    // Each revision issues its own GetCount whose filter pairs the revision's
                    // FechaPrevista, formatted by ToShortDateString2, with the fixed code, type,
                    // zone and centro; a revision is kept when the count is at least one.
                    lstRevisiones =
                    (from r in lstRevisionesSistema.AsEnumerable()
                     where oZonaDetalleRevisionNE.GetCount("CodigoRevision='" + EscaparComillas(pCodigoRevision) + "' AND IdObjTipoEquipamientoHijo = " + idTipoEquipamiento + " AND IdObjZona=" + idZona + " AND IdObjCentro=" + idCentro + " AND FechaPrevista='" + r.FechaPrevista.ToShortDateString2() + "'") > 0
                     select r).ToList();
                }
                else
                {
                    // For a system type, collect the ids of every type whose
                    // IdObjTipoEquipamiento_Padre is this type; rows with a null parent are
                    // skipped first because Field<int> cannot read DBNull.
                    int[] arrhijos = (from t in dttipoequipamiento.AsEnumerable()
                                      where t["IdObjTipoEquipamiento_Padre"] != DBNull.Value
                                      where

                                      t.Field<int>("IdObjTipoEquipamiento_Padre").Equals(oTipo.IdObjeto)
                                      select t.Field<int>("IdObjeto")).ToArray<int>();



                    // SistemaHeredable == 0 means detail rows are recorded per child type, so each
                    // child is tested separately through TineneDetalleRevision and every child's
                    // matches are accumulated in lstRevisionesresult.
                    if (oTipo.SistemaHeredable == (byte)0)
                    {
                        foreach (int idTipo in arrhijos)
                        {
                            lstRevisiones =
                            (from r in lstRevisionesSistema.AsEnumerable()
                             where this.TineneDetalleRevision(idTipo, idZona, r.FechaPrevista, r.IdObjCentro, r.IdObjPeriodicidad, pCodigoRevision) == (true)
                             select r).ToList();
                             lstRevisionesresult.AddRange(lstRevisiones);
                        }


                    }
                    else
                    {
                        // Otherwise the detail rows carry the system type itself in
                        // IdObjTipoEquipamientoSistema, so one count per revision against that
                        // column is enough.
                        lstRevisiones =
                        (from r in lstRevisionesSistema.AsEnumerable()
                         where oZonaDetalleRevisionNE.GetCount("CodigoRevision='" + EscaparComillas(pCodigoRevision) + "' AND IdObjTipoEquipamientoSistema = " + idTipoEquipamiento + " AND IdObjZona=" + idZona + " AND IdObjCentro=" + idCentro + " AND FechaPrevista='" + r.FechaPrevista.ToShortDateString2() + "'") > 0
                         select r).ToList();
                        lstRevisionesresult.AddRange(lstRevisiones);

                    }

                    // Each child pass filters the same lstRevisionesSistema list, so a revision
                    // matched under two child types appears twice as the same object; Distinct
                    // folds those repeats into one entry.
                    lstRevisiones =
                    (from r in lstRevisionesresult.AsEnumerable().Select(r => r).Distinct()
                     select r).ToList();

                }

                return lstRevisiones;

            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Builds placeholder revisions for the codes that still have open anomalies for a type in
        /// a zone. An anomaly counts when its CodigoCorrectivo is empty and resuelta is 0,
        /// optionally limited to one revision code. idCentro is only copied onto the results, since
        /// the anomaly rows are matched by type and zone.
        /// </summary>
        public List<RevisionPlanificadaTecnico> GetRevisionesTipoEquipamientoConAnomalias(int idCentro, int idZona, int idTipoEquipamiento, string pCodigoRevision)
        {
            try
            {
                // Reads the ZonaDetalleAnomalia table straight from the dataset held by
                // GestorArchivos.ArchivoDat, not through an NE class.
                DataTable dtAnomalias = GestorArchivos.ArchivoDat.Ds.Tables["ZonaDetalleAnomalia"];

                List<RevisionPlanificadaTecnico> lstRevisionesSistema = new List<RevisionPlanificadaTecnico>();

                List<string> arrSistemas = null;
                List<string> arrSistemasresult = new List<string>();
                TipoEquipamiento oTipo = oTipoEquipamientoNE.GetByID(idTipoEquipamiento.ToString(), true);

                DataTable dttipoequipamiento = oTipoEquipamientoNE.GetDataTable();

                // For a plain equipment type, anomalies are matched on IdObjTipoEquipamientoHijo
                // equal to the type itself; for a system type, the else branch repeats the same
                // query for each child type.
                if (oTipo.Sistema == (byte)0)
                {
                    // An empty pCodigoRevision means any revision code; otherwise the query is
                    // narrowed to rows of that code, which then yields at most that one code.
                    if (pCodigoRevision != "")
                    {
                        try
                        {
                            // The resuelta column is first read as byte; the DBNull test sits
                            // before that read because Field<byte> throws on DBNull. ToList runs
                            // the query inside the try, so a cast failure is caught here and not
                            // later.
                            arrSistemas = (from r in dtAnomalias.AsEnumerable()
                                           where r.Field<string>("CodigoCorrectivo").Equals("")
                                           where r["resuelta"] != DBNull.Value
                                           where r.Field<byte>("resuelta").Equals(Convert.ToByte(0))
                                           where r.Field<string>("CodigoRevision").Equals(pCodigoRevision)
                                           where r.Field<int>("IdObjTipoEquipamientoHijo").Equals(oTipo.IdObjeto)
                                           where r.Field<int>("IdObjZona").Equals(idZona)
                                           select r.Field<string>("CodigoRevision")
                                           ).Distinct().ToList();
                        }
                        catch (Exception ex)
                        {
                            // When resuelta is held as a double, Field<byte> throws and this retry
                            // reads it as double; Equals(Convert.ToByte(0)) resolves to
                            // Equals(double), so the test compares against 0.0.
                            arrSistemas = (from r in dtAnomalias.AsEnumerable()
                                           where r.Field<string>("CodigoCorrectivo").Equals("")
                                           where r["resuelta"] != DBNull.Value
                                           where r.Field<double>("resuelta").Equals(Convert.ToByte(0))
                                           where r.Field<string>("CodigoRevision").Equals(pCodigoRevision)
                                           where r.Field<int>("IdObjTipoEquipamientoHijo").Equals(oTipo.IdObjeto)
                                           where r.Field<int>("IdObjZona").Equals(idZona)
                                           select r.Field<string>("CodigoRevision")
                                           ).Distinct().ToList();
                        }
                    }
                    else
                    {
                        try
                        {
                            arrSistemas = (from r in dtAnomalias.AsEnumerable()
                                           where r["resuelta"] != DBNull.Value
                                           where r.Field<string>("CodigoCorrectivo").Equals("")
                                           where r.Field<byte>("resuelta").Equals(Convert.ToByte(0))
                                           where r.Field<int>("IdObjTipoEquipamientoHijo").Equals(oTipo.IdObjeto)
                                           where r.Field<int>("IdObjZona").Equals(idZona)
                                           select r.Field<string>("CodigoRevision")
                                            ).Distinct().ToList();
                        }
                        catch (Exception ex)
                        {
                            try
                            {
                                // Second attempt for the any-code case, reading resuelta as double
                                // and comparing with 0.0 through the implicit int-to-double
                                // conversion.
                                arrSistemas = (from r in dtAnomalias.AsEnumerable()
                                               where r["resuelta"] != DBNull.Value
                                               where r.Field<string>("CodigoCorrectivo").Equals("")
                                               where r.Field<double>("resuelta").Equals(Convert.ToInt32(0))
                                               where r.Field<int>("IdObjTipoEquipamientoHijo").Equals(oTipo.IdObjeto)
                                               where r.Field<int>("IdObjZona").Equals(idZona)
                                               select r.Field<string>("CodigoRevision")
                                            ).Distinct().ToList();
                            }
                            catch (Exception ex1)
                            {
                                // Last fallback for the any-code case: it keeps every
                                // non-null-resuelta row with an empty CodigoCorrectivo for the
                                // type and zone, whatever the resuelta value.
                                arrSistemas = (from r in dtAnomalias.AsEnumerable()
                                               where r["resuelta"] != DBNull.Value
                                               where r.Field<string>("CodigoCorrectivo").Equals("")
                                               where r.Field<int>("IdObjTipoEquipamientoHijo").Equals(oTipo.IdObjeto)
                                               where r.Field<int>("IdObjZona").Equals(idZona)
                                               select r.Field<string>("CodigoRevision")
                                            ).Distinct().ToList();
                            }
                        }
                    }
                }
                else
                {
                    // Same child-type lookup as in GetRevisionesTipoEquipamiento: ids of types
                    // whose parent is the requested system type, skipping rows with no parent.
                    int[] arrhijos = (from t in dttipoequipamiento.AsEnumerable()
                                      where t["IdObjTipoEquipamiento_Padre"] != DBNull.Value
                                      where

                                      t.Field<int>("IdObjTipoEquipamiento_Padre").Equals(oTipo.IdObjeto)
                                      select t.Field<int>("IdObjeto")).ToArray<int>();



                    // arrSistemas is reassigned on every child pass, so each pass's codes are
                    // copied into arrSistemasresult before the next one; with no children the
                    // result list stays empty.
                    foreach (int idTipo in arrhijos)
                    {
                        if (pCodigoRevision != "")
                        {
                            try
                            {
                                arrSistemas = (from r in dtAnomalias.AsEnumerable()
                                               where r.Field<string>("CodigoCorrectivo").Equals("")
                                               where r["resuelta"] != DBNull.Value
                                               where r.Field<byte>("resuelta").Equals(Convert.ToByte(0))
                                               where r.Field<string>("CodigoRevision").Equals(pCodigoRevision)
                                               where r.Field<int>("IdObjTipoEquipamientoHijo").Equals(idTipo)
                                               where r.Field<int>("IdObjZona").Equals(idZona)
                                               select r.Field<string>("CodigoRevision")
                                              ).Distinct().ToList();
                            }
                            catch (Exception ex)
                            {
                                arrSistemas = (from r in dtAnomalias.AsEnumerable()
                                               where r.Field<string>("CodigoCorrectivo").Equals("")
                                               where r["resuelta"] != DBNull.Value
                                               where r.Field<double>("resuelta").Equals(0)
                                               where r.Field<string>("CodigoRevision").Equals(pCodigoRevision)
                                               where r.Field<int>("IdObjTipoEquipamientoHijo").Equals(idTipo)
                                               where r.Field<int>("IdObjZona").Equals(idZona)
                                               select r.Field<string>("CodigoRevision")
                                              ).Distinct().ToList();
                            }
                        }
                        else
                        {
                            try
                            {
                                // In the any-code case for a child type, resuelta is read as byte
                                // with the double retry below as the only fallback.
                                arrSistemas =
                                     (from r in dtAnomalias.AsEnumerable()
                                      where r.Field<string>("CodigoCorrectivo").Equals("")
                                      where r.Field<byte>("resuelta").Equals(Convert.ToByte(0))
                                      where r.Field<int>("IdObjTipoEquipamientoHijo").Equals(idTipo)
                                      where r.Field<int>("IdObjZona").Equals(idZona)
                                      select r.Field<string>("CodigoRevision")
                                        ).Distinct().ToList();
                            }
                            catch (Exception ex)
                            {
                                arrSistemas =
                                     (from r in dtAnomalias.AsEnumerable()
                                      where r.Field<string>("CodigoCorrectivo").Equals("")
                                      where r.Field<double>("resuelta").Equals(Convert.ToInt32(0))
                                      where r.Field<int>("IdObjTipoEquipamientoHijo").Equals(idTipo)
                                      where r.Field<int>("IdObjZona").Equals(idZona)
                                      select r.Field<string>("CodigoRevision")
                                        ).Distinct().ToList();
                            }
                        }

                        arrSistemasresult.AddRange(arrSistemas);
                    }
                    // From here on arrSistemas holds the codes from all children, which may repeat
                    // across children until the Distinct below.
                    arrSistemas = arrSistemasresult;
                }

                // Distinct leaves each revision code once, so one placeholder revision is built
                // per code.
                List<string> CodigosSistemas =
                       (from r in arrSistemas.AsEnumerable().Select(r => r).Distinct()
                        select r).ToList();

                if (CodigosSistemas != null)
                {
                    // Placeholders get a random IdObjeto between 1 and 999998 from a single Random
                    // created for this call, so ids are not tied to stored revisions and can
                    // differ on every call.
                    System.Random rnd = new System.Random();
                    foreach (string s in CodigosSistemas)
                    {
                        int iGUidAlt = rnd.Next(1, 999999);

                        // Only IdObjeto, Codigo and IdObjCentro are set; every other property
                        // keeps its default, so callers should treat these objects as code
                        // carriers.
                        RevisionPlanificadaTecnico oRpt = new RevisionPlanificadaTecnico();
                        oRpt.IdObjeto = iGUidAlt;
                        oRpt.Codigo = s;
                        oRpt.IdObjCentro = idCentro;
                        lstRevisionesSistema.Add(oRpt);
                    }
                }

                return lstRevisionesSistema;

            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Counts the zone-detail rows for one revision date with the same filter that the
        /// plain-type branch of GetRevisionesTipoEquipamiento builds inline; idPeriodicidad is not
        /// part of that filter.
        /// </summary>
        private int GetCantRegistrosDetalleRevision(int idTipoEquipamiento, int idZona, DateTime fechaprevista, int idCentro, int idPeriodicidad, string pCodigoRevision)//si la revision dentro de la zona idcentro,idzona,equipamiento,idperiodicidad,fechaprevista tiene registros en detalle revision
        {
            try
            {
                int cant = oZonaDetalleRevisionNE.GetCount("CodigoRevision='" + EscaparComillas(pCodigoRevision) + "' AND IdObjTipoEquipamientoHijo=" + idTipoEquipamiento + " AND IdObjZona=" + idZona + " AND IdObjCentro=" + idCentro + " AND FechaPrevista='" + fechaprevista.ToShortDateString2() + "'");

                return cant;
            }
            catch (Exception ex)
            {
                throw ex;
            }

        }

        /// <summary>
        /// Answers the same question as GetCantRegistrosDetalleRevision, but scans the zone-detail
        /// DataTable in memory instead of issuing a count. FechaPrevista is stored there as text
        /// and compared with the ToShortDateString2 form of the date, so both sides must use that
        /// same format.
        /// </summary>
        private bool TineneDetalleRevision(int idTipoEquipamiento, int idZona, DateTime fechaprevista, int idCentro, int idPeriodicidad, string pCodigoRevision)//si la revision dentro de la zona idcentro,idzona,equipamiento,idperiodicidad,fechaprevista tiene registros en detalle revision
        {
            try
            {
                bool result = false;
                DataTable dtzdrevision = oZonaDetalleRevisionNE.GetDataTable();

                // Any() stops at the first matching row; a DBNull in one of the int columns makes
                // Field<int> throw, and the exception is rethrown to the caller.
                result = (from zd in dtzdrevision.AsEnumerable()
                          where zd.Field<int>("IdObjZona").Equals(idZona)
                          where zd.Field<int>("IdObjTipoEquipamientoHijo").Equals(idTipoEquipamiento)
                          where zd.Field<string>("FechaPrevista").Equals(fechaprevista.ToShortDateString2())
                          where zd.Field<string>("CodigoRevision").Equals(pCodigoRevision)
                          where zd.Field<int>("IdObjCentro").Equals(idCentro)
                          select zd).Any();

                return result;
            }
            catch (Exception ex)
            {
                throw ex;
            }

        }

        /// <summary>
        /// Counts revision rows that pass pFiltro, leaving out deleted and detached rows; pOrden
        /// has no effect on a count. Any error, including an invalid filter expression, returns 0,
        /// so 0 may also mean the count failed.
        /// </summary>
        public int GetCantRevisiones(string pFiltro = "", string pOrden = "")
        {
            try
            {
                int iCant = 0;
                DataTable dtTablaOrigen = GetDataTable();
                // On an empty table the filter is never evaluated, so even a malformed filter
                // returns 0 there without reaching the catch.
                if (dtTablaOrigen.Rows.Count > 0)
                {
                    iCant = dtTablaOrigen.Select(pFiltro).AsEnumerable().Where(dataRow => dataRow.RowState != DataRowState.Deleted && dataRow.RowState != DataRowState.Detached).Count();
                }


                return iCant;
            }
            catch (Exception ex)
            {
                return 0;
            }
        }

        /// <summary>
        /// Main list load. It indexes the filtered cached rows by IdObjeto, preloads every centro,
        /// attaches each revision's Centro and copies its EstadoAvance into the cached row.
        /// Revisions lacking a row or centro entry are left out, NoVisible ones are dropped, and
        /// the rest are ordered by planned day and then by the formatted planned date and time.
        /// </summary>
        public override List<RevisionPlanificadaTecnico> GetAll(string pFiltro = "", string pOrden = "", int intTop = 0)
        {
            try
            {
                Dictionary<int, Entidades.Periodicidad> oDicPeriodicidad = new Dictionary<int, Entidades.Periodicidad>();
                Dictionary<int, Entidades.Centro> oDicCentro = new Dictionary<int, Entidades.Centro>();
                Dictionary<int, System.Data.DataRow> oDicRevisiones = new Dictionary<int, System.Data.DataRow>();


                System.Data.DataTable dtZonaDetalle = oZonaDetalleRevisionNE.GetDataTable();
                System.Data.DataTable dtRevisiones = GetDataTable();
                // The same pFiltro is applied to the raw table here and to base.GetAll below, so
                // the row dictionary is expected to hold a row for each returned object.
                System.Data.DataRow[] arrFilRevisiones = dtRevisiones.Select(pFiltro);
                foreach (System.Data.DataRow dr in arrFilRevisiones)
                {
                    int iId = dr.Field<int>("IdObjeto");
                    // Remove before Add makes a repeated IdObjeto overwrite the earlier entry
                    // instead of throwing, so the last row with that id wins; the centro and
                    // periodicidad dictionaries below use the same pattern.
                    oDicRevisiones.Remove(iId);
                    oDicRevisiones.Add(iId, dr);
                }

                // All centros are loaded once, which replaces a GetByID per revision with
                // dictionary lookups in the loop below.
                List<Entidades.Centro> lstCentroTodos = oCentroNE.GetAll("", "", false);

                // Revisions that match with no centro loaded at all would all be dropped by the
                // loop, so this case is raised as an error instead of returning an empty list.
                if (arrFilRevisiones.Length > 0 && lstCentroTodos.Count == 0) throw new Exception("No se encontraron datos vinculados de centro");

                foreach (Entidades.Centro cen in lstCentroTodos)
                {
                    if (cen != null)
                    {
                            oDicCentro.Remove(cen.IdObjeto);
                            oDicCentro.Add(cen.IdObjeto, cen);
                    }
                }


                List<Periodicidad> lstperiodicidadtodos = oPeriodicidadNE.GetAll();
                foreach (Entidades.Periodicidad per in lstperiodicidadtodos)
                {
                        oDicPeriodicidad.Remove(per.IdObjeto);
                        oDicPeriodicidad.Add(per.IdObjeto, per);
                }

                List<RevisionPlanificadaTecnico> listado = new List<RevisionPlanificadaTecnico>();
                // These are the objects returned; the DataRows in oDicRevisions are used only to
                // write EstadoAvance back.
                List<RevisionPlanificadaTecnico> lstRptinicial = base.GetAll(pFiltro, pOrden);

                foreach (RevisionPlanificadaTecnico oRpt in lstRptinicial)
                {
                    try
                    {
                        if (oRpt != null)
                        {
                            // Both indexers throw KeyNotFoundException when the row or centro is
                            // missing; the catch below swallows it, so that revision is simply not
                            // added to listado.
                            System.Data.DataRow oDr = oDicRevisiones[oRpt.IdObjeto];
                            oRpt.Centro = oDicCentro[oRpt.IdObjCentro];

                            //ACTUALIZA EL ESTADO DE AVANCE
                            bool bChanged = false;
                            // EstadoAvance is written into the cached row without making it look
                            // edited. A row that was Unchanged gets AcceptChanges right after the
                            // write and stays Unchanged. A row already Added or Modified keeps its
                            // pending state, and the new value becomes part of that pending
                            // change.
                            if (oDr.RowState == DataRowState.Unchanged)
                            {
                                bChanged = true;
                            }
                            oDr.SetField<int>("EstadoAvance", oRpt.EstadoAvance);
                            if (bChanged)
                            {
                                oDr.AcceptChanges();
                            }

                            listado.Add(oRpt);
                        }
                    }
                    catch (Exception ex)
                    {

                    }
                }

                    lstRptinicial = listado;

                    // Visible equal to NoVisible (0) removes the revision; within one day, entries
                    // are ordered by the ToFullDateHHMMString text of FechaPlanificada.
                    lstRptinicial = lstRptinicial.Where(r => !r.Visible.Equals((byte)(VisualizarRevisionEnGrid.NoVisible))).OrderBy(x => x.FechaPlanificada.Date).ThenBy(x => x.FechaPlanificada.ToFullDateHHMMString()).ToList();

                return lstRptinicial;
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Asynchronous form of the GetAll override, loading centros, periodicidades and revisions
        /// through the awaited base calls. Unlike the synchronous version, it does not raise an
        /// error when no centro is loaded, and a revision whose lookups fail is still returned.
        /// </summary>
        public override async Task<List<RevisionPlanificadaTecnico>> GetAllAsync(string pFiltro = "", string pOrden = "", int pTop = 0)
        {
            try
            {
                Dictionary<int, Entidades.Periodicidad> oDicPeriodicidad = new Dictionary<int, Entidades.Periodicidad>();
                Dictionary<int, Entidades.Centro> oDicCentro = new Dictionary<int, Entidades.Centro>();
                Dictionary<int, System.Data.DataRow> oDicRevisiones = new Dictionary<int, System.Data.DataRow>();


                System.Data.DataTable dtZonaDetalle = oZonaDetalleRevisionNE.GetDataTable();
                System.Data.DataTable dtRevisiones = GetDataTable();
                System.Data.DataRow[] arrFilRevisiones = dtRevisiones.Select(pFiltro);
                foreach (System.Data.DataRow dr in arrFilRevisiones)
                {
                    int iId = dr.Field<int>("IdObjeto");
                    oDicRevisiones.Remove(iId);
                    oDicRevisiones.Add(iId, dr);
                }

                List<Entidades.Centro> lstCentroTodos = await oCentroNE.GetAllAsync("", "", false);

                foreach (Entidades.Centro cen in lstCentroTodos)
                {
                    if (cen != null)
                    {
                        oDicCentro.Remove(cen.IdObjeto);
                        oDicCentro.Add(cen.IdObjeto, cen);

                    }
                }


                List<Periodicidad> lstperiodicidadtodos = await oPeriodicidadNE.GetAllAsync("", "", 0);
                foreach (Entidades.Periodicidad per in lstperiodicidadtodos)
                {

                    oDicPeriodicidad.Remove(per.IdObjeto);
                    oDicPeriodicidad.Add(per.IdObjeto, per);

                }

                List<RevisionPlanificadaTecnico> oListFinal = new List<RevisionPlanificadaTecnico>();

                // The revision objects come from the awaited base query with the same filter and
                // order used for the row dictionary above.
                List<RevisionPlanificadaTecnico> oListRevisiones = await base.GetAllAsync(pFiltro, pOrden, 0);

                foreach (RevisionPlanificadaTecnico oRpt in oListRevisiones)
                {
                    try
                    {
                        if (oRpt != null)
                        {
                            // A failed lookup here leaves Centro unset and skips the EstadoAvance
                            // write, but execution still reaches the finally block.
                            System.Data.DataRow oDr = oDicRevisiones[oRpt.IdObjeto];
                            oRpt.Centro = oDicCentro[oRpt.IdObjCentro];

                            //ACTUALIZA EL ESTADO DE AVANCE
                            bool bChanged = false;
                            if (oDr.RowState == DataRowState.Unchanged)
                            {
                                bChanged = true;
                            }
                            oDr.SetField<int>("EstadoAvance", oRpt.EstadoAvance);
                            if (bChanged)
                            {
                                oDr.AcceptChanges();
                            }


                        }

                    }
                    catch (Exception ex1)
                    {

                    }
                    finally
                    {
                        // Because the add sits in finally, every object from the base list reaches
                        // oListFinal, including one whose Centro or row lookup failed.
                        oListFinal.Add(oRpt);
                    }
                }
                oListRevisiones = oListFinal;
                // The visibility filter reads r.Visible on each entry, so the list returned by the
                // base query must not contain null entries at this point.
                oListRevisiones = oListRevisiones.Where(r => !r.Visible.Equals((byte)(VisualizarRevisionEnGrid.NoVisible))).OrderBy(x => x.FechaPlanificada.Date).ThenBy(x => x.FechaPlanificada.ToFullDateHHMMString()).ToList();

                return oListRevisiones;
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Asynchronous list load with an optional planned-date window. When
        /// pRequierePlanificacionTecnico is 0, only revisions whose FechaPlanificada day falls
        /// between pFechaDesde and pFechaHasta, both inclusive, are kept; any other value ignores
        /// the dates and loads everything matching pFiltro.
        /// </summary>
        public async Task<List<RevisionPlanificadaTecnico>> GetAllAsync(DateTime pFechaDesde, DateTime pFechaHasta, byte pRequierePlanificacionTecnico, string pFiltro = "", string pOrden = "", int pTop = 0)
        {
            try
            {
                Dictionary<int, Periodicidad> oDicPeriodicidad = new Dictionary<int, Periodicidad>();
                Dictionary<int, Entidades.Centro> oDicCentro = new Dictionary<int, Entidades.Centro>();
                Dictionary<int, System.Data.DataRow> oDicRevisiones = new Dictionary<int, System.Data.DataRow>();

                DataTable dtZonaDetalle = oZonaDetalleRevisionNE.GetDataTable();
                DataTable dtRevisiones = GetDataTable();

                // dtFechaHastaFin is pFechaHasta's day at 23:59:59, but both comparisons use
                // .Date, so the window is whole days: desde day 3 and hasta day 5 at 10:00 keep
                // rows planned on days 3, 4 and 5, at any hour.
                DateTime dtFechaHastaFin = pFechaHasta.Date.AddHours(23);
                dtFechaHastaFin = dtFechaHastaFin.AddMinutes(59);
                dtFechaHastaFin = dtFechaHastaFin.AddSeconds(59);

                DataRow[] arrFilRevisiones = null;

                arrFilRevisiones = dtRevisiones.Select(pFiltro);
                // The date window is applied to the rows used for the dictionary so that it lines
                // up with the object list built further down under the same condition.
                if (pRequierePlanificacionTecnico == 0)
                {
                    arrFilRevisiones =
                      (from r in arrFilRevisiones.AsEnumerable()
                       where r.Field<DateTime>("FechaPlanificada").Date >= pFechaDesde.Date &&
                           r.Field<DateTime>("FechaPlanificada").Date <= dtFechaHastaFin.Date
                       select r).ToArray<DataRow>();


                }

                foreach (System.Data.DataRow dr in arrFilRevisiones)
                {
                    int iId = dr.Field<int>("IdObjeto");
                    oDicRevisiones.Remove(iId);
                    oDicRevisiones.Add(iId, dr);
                }


                List<Entidades.Centro> lstCentroTodos = await oCentroNE.GetAllAsync("", "", false);

                foreach (Entidades.Centro cen in lstCentroTodos)
                {
                    if (cen != null)
                    {

                        oDicCentro.Remove(cen.IdObjeto);
                        oDicCentro.Add(cen.IdObjeto, cen);


                    }
                }


                List<Periodicidad> lstperiodicidadtodos = await oPeriodicidadNE.GetAllAsync("", "", 0);
                foreach (Entidades.Periodicidad per in lstperiodicidadtodos)
                {

                    oDicPeriodicidad.Remove(per.IdObjeto);
                    oDicPeriodicidad.Add(per.IdObjeto, per);


                }

                List<RevisionPlanificadaTecnico> oListFinal = new List<RevisionPlanificadaTecnico>();

                List<RevisionPlanificadaTecnico> oListRevisiones = new List<RevisionPlanificadaTecnico>();

                if (pRequierePlanificacionTecnico == 0)
                {

                    // With the date window on, raw rows are fetched, filtered by day and then
                    // turned into objects, so only revisions inside the window are built.
                    List<System.Data.DataRow> lstDrRevisiones = base.GetAllRows(pFiltro, pOrden, 0);

                    lstDrRevisiones = (from r in lstDrRevisiones.AsEnumerable()
                                       where r.Field<DateTime>("FechaPlanificada").Date >= pFechaDesde.Date &&
                                       r.Field<DateTime>("FechaPlanificada").Date <= dtFechaHastaFin.Date
                                       select r).ToList();


                    // BuildObjectsList is handed rows that are already filtered by date, so the
                    // loop below sees only revisions from the window.
                    oListRevisiones = base.BuildObjectsList(lstDrRevisiones);

                }
                else
                {
                    // Without the date window, the objects come from the regular asynchronous base
                    // query.
                    oListRevisiones = await base.GetAllAsync(pFiltro, pOrden, 0);
                }

                // Same linking and EstadoAvance write-back as in GetAllAsync, and the finally
                // block again keeps every revision whether or not its lookups succeed.
                foreach (RevisionPlanificadaTecnico oRpt in oListRevisiones)
                {
                    try
                    {
                        if (oRpt != null)
                        {
                            System.Data.DataRow oDr = oDicRevisiones[oRpt.IdObjeto];
                            oRpt.Centro = oDicCentro[oRpt.IdObjCentro];


                            //ACTUALIZA EL ESTADO DE AVANCE
                            bool bChanged = false;
                            if (oDr.RowState == DataRowState.Unchanged)
                            {
                                bChanged = true;
                            }
                            oDr.SetField<int>("EstadoAvance", oRpt.EstadoAvance);
                            if (bChanged)
                            {
                                oDr.AcceptChanges();
                            }


                        }

                    }
                    catch (Exception ex1)
                    {

                    }
                    finally
                    {
                        oListFinal.Add(oRpt);
                    }
                }
                oListRevisiones = oListFinal;
                oListRevisiones = oListRevisiones.Where(r => !r.Visible.Equals((byte)(VisualizarRevisionEnGrid.NoVisible))).OrderBy(x => x.FechaPlanificada.Date).ThenBy(x => x.FechaPlanificada.ToFullDateHHMMString()).ToList();

                return oListRevisiones;
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Synchronous counterpart of the date-window GetAllAsync. It raises an error when
        /// revisions match but no centro is loaded, and, like the GetAll override, it leaves out
        /// any revision whose row or centro lookup fails.
        /// </summary>
        public List<RevisionPlanificadaTecnico> GetAll(DateTime pFechaDesde, DateTime pFechaHasta, byte pRequierePlanificacionTecnico, string pFiltro = "", string pOrden = "", int intTop = 0)
        {
            try
            {
                Dictionary<int, Periodicidad> oDicPeriodicidad = new Dictionary<int, Periodicidad>();
                Dictionary<int, Entidades.Centro> oDicCentro = new Dictionary<int, Entidades.Centro>();
                Dictionary<int, System.Data.DataRow> oDicRevisiones = new Dictionary<int, System.Data.DataRow>();

                DataTable dtZonaDetalle = oZonaDetalleRevisionNE.GetDataTable();
                DataTable dtRevisiones = GetDataTable();

                DateTime dtFechaHastaFin = pFechaHasta.Date.AddHours(23);
                dtFechaHastaFin = dtFechaHastaFin.AddMinutes(59);
                dtFechaHastaFin = dtFechaHastaFin.AddSeconds(59);

                DataRow[] arrFilRevisiones = null;

                arrFilRevisiones = dtRevisiones.Select(pFiltro);
                if (pRequierePlanificacionTecnico == 0)
                {
                    arrFilRevisiones =
                      (from r in arrFilRevisiones.AsEnumerable()
                       where r.Field<DateTime>("FechaPlanificada").Date >= pFechaDesde.Date &&
                           r.Field<DateTime>("FechaPlanificada").Date <= dtFechaHastaFin.Date
                       select r).ToArray<DataRow>();


                }

                foreach (System.Data.DataRow dr in arrFilRevisiones)
                {
                    int iId = dr.Field<int>("IdObjeto");
                    oDicRevisiones.Remove(iId);
                    oDicRevisiones.Add(iId, dr);
                }


                List<Entidades.Centro> lstCentroTodos = oCentroNE.GetAll("", "", false);

                // This check runs after the date window is applied, so an empty window never
                // raises the no-centro error.
                if (arrFilRevisiones.Length > 0 && lstCentroTodos.Count == 0) throw new Exception("No se encontraron datos vinculados de centro");

                foreach (Entidades.Centro cen in lstCentroTodos)
                {
                    if (cen != null)
                    {
                        oDicCentro.Remove(cen.IdObjeto);
                        oDicCentro.Add(cen.IdObjeto, cen);

                    }
                }


                List<Periodicidad> lstperiodicidadtodos = oPeriodicidadNE.GetAll();
                foreach (Entidades.Periodicidad per in lstperiodicidadtodos)
                {

                    oDicPeriodicidad.Remove(per.IdObjeto);
                    oDicPeriodicidad.Add(per.IdObjeto, per);
                }

                List<RevisionPlanificadaTecnico> listado = new List<RevisionPlanificadaTecnico>();
                List<RevisionPlanificadaTecnico> lstRptinicial = new List<RevisionPlanificadaTecnico>();

                // pRequierePlanificacionTecnico == 0 selects the day-window path with the same
                // bounds as the asynchronous version; any other value takes the plain filtered
                // base list.
                if (pRequierePlanificacionTecnico == 0)
                {

                    List<System.Data.DataRow> lstDrRevisiones = base.GetAllRows(pFiltro, pOrden, 0);

                    lstDrRevisiones = (from r in lstDrRevisiones.AsEnumerable()
                                       where r.Field<DateTime>("FechaPlanificada").Date >= pFechaDesde.Date &&
                                       r.Field<DateTime>("FechaPlanificada").Date <= dtFechaHastaFin.Date
                                       select r).ToList();


                    lstRptinicial = base.BuildObjectsList(lstDrRevisiones);

                }
                else
                {
                    lstRptinicial = base.GetAll(pFiltro, pOrden);
                }

                // Only revisions that pass both dictionary lookups reach listado, so the returned
                // list can be shorter than lstRptinicial.
                foreach (RevisionPlanificadaTecnico oRpt in lstRptinicial)
                {
                    try
                    {
                        if (oRpt != null)
                        {
                            System.Data.DataRow oDr = oDicRevisiones[oRpt.IdObjeto];
                            oRpt.Centro = oDicCentro[oRpt.IdObjCentro];

                            //ACTUALIZA EL ESTADO DE AVANCE
                            bool bChanged = false;
                            if (oDr.RowState == DataRowState.Unchanged)
                            {
                                bChanged = true;
                            }
                            oDr.SetField<int>("EstadoAvance", oRpt.EstadoAvance);
                            if (bChanged)
                            {
                                oDr.AcceptChanges();
                            }

                            listado.Add(oRpt);
                        }
                    }
                    catch (Exception ex)
                    {

                    }

                }

                lstRptinicial = listado;


                // The same visibility filter and day-then-time ordering as the other list loads.
                lstRptinicial = lstRptinicial.Where(r => !r.Visible.Equals((byte)(VisualizarRevisionEnGrid.NoVisible))).OrderBy(x => x.FechaPlanificada.Date).ThenBy(x => x.FechaPlanificada.ToFullDateHHMMString()).ToList();

                return lstRptinicial;
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Returns the hidden revisions: every one whose Visible is anything other than Visible
        /// (1), ordered like the other lists. Centro is not attached here.
        /// </summary>
        public List<RevisionPlanificadaTecnico> GetAllOcultas()
        {
            try
            {
                List<RevisionPlanificadaTecnico> lstRpt = base.GetAll();

                lstRpt = lstRpt.Where(r => !r.Visible.Equals((byte)(VisualizarRevisionEnGrid.Visible))).OrderBy(x => x.FechaPlanificada.Date).ThenBy(x => x.FechaPlanificada.ToFullDateHHMMString()).ToList();

                return lstRpt;
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Progress flag for one revision: 1 when any of its zone-detail rows is 'En proceso' or
        /// 'Completada', otherwise 0. Errors and a null revision code both fall back to 0 or to the
        /// empty-code filter.
        /// </summary>
        private int GetEstadoAvance(Entidades.RevisionPlanificadaTecnico pRevision)
        {
            try
            {
                int icant = oZonaDetalleNE.GetCount("(TipoEstadoItem='En proceso' or TipoEstadoItem='Completada') AND CodigoRevision='" + EscaparComillas(pRevision.Codigo) + "'");
                if (icant > 0)
                {
                    return 1;
                }
                else
                {
                    return 0;
                }
            }
            catch (Exception ex)
            {
                return 0;
            }
        }

        /// <summary>
        /// Linear scan of every revision for the first whose Codigo equals pCodigorevision with an
        /// ordinal, case-sensitive == comparison; returns null when nothing matches.
        /// </summary>
        public RevisionPlanificadaTecnico GetRevisionTecnico(string pCodigorevision)
        {
            try
            {
                List<RevisionPlanificadaTecnico> lstRpt = base.GetAll();
                RevisionPlanificadaTecnico oRptResult = null;

                foreach (RevisionPlanificadaTecnico oRpt in lstRpt)
                {
                    if (oRpt.Codigo == pCodigorevision)
                    {
                        oRptResult = oRpt;
                        break;
                    }
                }


                return oRptResult;
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Materials used on this revision within one intervention: the InformeAsistencia for the
        /// intervention and revision pair is looked up first, and its id then selects the
        /// MaterialAsistencia rows.
        /// </summary>
        public List<MaterialAsistencia> GetMaterialesRevision(int pIdIntervencion, int pIdRevision)
        {
            InformeAsistencia oItRev = oInformeIntervencionNE.GetInformeRevision(pIdIntervencion, pIdRevision);

            if (oItRev != null)
            {
                List<MaterialAsistencia> lstMatRev = oMaterialAsistenciaNE.GetAll("idobjinformeasistencia=" + oItRev.IdObjeto);
                return lstMatRev;
            }

            // No report for that pair gives an empty list rather than null.
            return new List<MaterialAsistencia>();
        }

        /// <summary>
        /// Builds a summary of the systems that one revision touches, grouped by DetalleSistema.
        /// With rows (A,x), (A,y), (B,x), (B,z), the result is "A(x, y),B(" followed by ")". Any
        /// exception, such as a null column value, returns "".
        /// </summary>
        public string GetSistemasRevision(RevisionPlanificadaTecnico oRevisionPlanificada)
        {
            try
            {
                Dictionary<string, int> oDicSistemas = new Dictionary<string, int>();
                DataTable dtZona = oZonaNE.GetDataTable();
                DataTable dtZonaDetalle = oZonaDetalleRevisionNE.GetDataTable();
                DataTable dtTipoEquipamiento = oTipoEquipamientoNE.GetDataTable();

                StringBuilder oSbsistema = new StringBuilder();

                string s = "";
                // Rows are ordered by DetalleSistema and then by Sistema, so the rows of one
                // DetalleSistema are adjacent.
                DataRow[] lstdrZonasdetallerev =
                (from rZD in dtZonaDetalle.AsEnumerable()
                 where rZD.Field<string>("CodigoRevision").Equals(oRevisionPlanificada.Codigo)
                 orderby rZD.Field<string>("DetalleSistema"), rZD.Field<string>("Sistema")
                 select rZD).ToArray();

                // The groups depend on the sort above putting all rows of one DetalleSistema
                // together, since a group closes as soon as the next row has a different
                // DetalleSistema.
                if (lstdrZonasdetallerev != null)
                {
                    if (lstdrZonasdetallerev.Length > 0)
                    {
                        int i = 0;
                        string ss = "";
                        foreach (var rowsis_rpt in lstdrZonasdetallerev)
                        {
                            // This header check is a substring search over everything appended so
                            // far, so a DetalleSistema whose text already appears anywhere in the
                            // builder gets no new header. s is still "" here, so s + value appends
                            // only the value.
                            if (oSbsistema.IndexOf(((DataRow)rowsis_rpt).Field<string>("DetalleSistema")) == -1)
                            {
                                oSbsistema.Append(s + ((DataRow)rowsis_rpt).Field<string>("DetalleSistema"));
                                oSbsistema.Append(s + "(");
                            }

                            string ssist = "";
                            ssist = ((DataRow)rowsis_rpt).Field<string>("Sistema");

                            // oDicSistemas covers the whole revision, not one group, so a Sistema
                            // already listed under an earlier DetalleSistema is not repeated in a
                            // later group; that is why B lists only z in the example.
                            if (!oDicSistemas.ContainsKey(ssist))
                            {
                                if (ss == "")
                                {
                                    ss = ssist;
                                }
                                else
                                {
                                    ss = ss + ", " + ssist;
                                }

                                oDicSistemas.Add(ssist, 1);
                            }
                            i++;



                            // i now indexes the row after the current one: a different
                            // DetalleSistema there closes the group with ")," and resets ss, and
                            // reaching the end closes the last group with ")" only.
                            if (i < lstdrZonasdetallerev.Length)
                            {
                                if (((DataRow)lstdrZonasdetallerev[i]).Field<string>("DetalleSistema") != ((DataRow)rowsis_rpt).Field<string>("DetalleSistema"))
                                {
                                    oSbsistema.Append(ss + ")" + ",");
                                    ss = "";
                                }
                            }
                            else
                            {
                                oSbsistema.Append(ss + ")");
                            }

                        }

                    }

                }
                s = oSbsistema.ToString();


                return s;
            }
            catch (Exception ex)
            {
                return "";
            }
        }

        /// <summary>
        /// Lists the descriptions of the centro's zones that have zone-detail rows for this
        /// revision, joined by commas with no spaces, in zone-table order and without repeats. A
        /// missing Centro is loaded first and stored on the revision.
        /// </summary>
        public string GetZonasRevision(RevisionPlanificadaTecnico oRevisionPlanificada)
        {
            try
            {
                string zonasrevision = "";
                Dictionary<string, int> oDicZonas = new Dictionary<string, int>();

                DataTable dtZona = oZonaNE.GetDataTable();
                DataTable dtZonaDetalle = oZonaDetalleRevisionNE.GetDataTable();

                // If the centro still cannot be found, the query below throws on the null Centro
                // and the catch returns "".
                if (oRevisionPlanificada.Centro == null)
                {
                    Centro oCentro = oCentroNE.GetByID(oRevisionPlanificada.IdObjCentro.ToString());
                    oRevisionPlanificada.Centro = oCentro;
                }

                var zonas = (from rZona in dtZona.AsEnumerable()
                             where rZona.Field<int>("IdObjCentro").Equals(oRevisionPlanificada.Centro.IdObjeto)
                             select rZona);

                foreach (var rZona in zonas)
                {
                    int idZona = rZona.Field<int>("IdObjeto");

                    // The detail query is lazy and never null, so the null test always passes; an
                    // empty result simply adds nothing for this zone.
                    var zonaDetRevision = (from rZD in dtZonaDetalle.AsEnumerable()
                                           where rZD.Field<string>("CodigoRevision").Equals(oRevisionPlanificada.Codigo) && rZD.Field<int>("IdObjZona").Equals(idZona)
                                           select rZD);
                    if (zonaDetRevision != null)
                    {
                        foreach (var zdr in zonaDetRevision)
                        {
                            string zona = rZona.Field<string>("Descripcion");


                            // oDicZonas keeps a description that has several matching detail rows,
                            // or that belongs to two zones, from being listed more than once.
                            if (!oDicZonas.ContainsKey(zona))
                            {
                                if (zonasrevision == "")
                                {
                                    zonasrevision = zona;
                                }
                                else
                                {
                                    zonasrevision = zonasrevision + "," + zona;
                                }

                                oDicZonas.Add(zona, 1);
                            }
                        }
                    }
                }
                return zonasrevision;
            }
            catch (Exception ex)
            {
                return "";
            }
        }

        /// <summary>
        /// Static, so a single pair of dictionaries is shared by every instance of this class and
        /// lasts for the whole process.
        /// </summary>
        public static Dictionary<string, string> oDicZonasRevision = new Dictionary<string, string>();
        public static Dictionary<string, string> oDicSistemasRevision = new Dictionary<string, string>();
    }

    /// <summary>
    /// Values of RevisionPlanificadaTecnico.Visible: 0 when the job went to another group, 1
    /// when it is shown.
    /// </summary>
    public enum VisualizarRevisionEnGrid : byte
    {
        NoVisible = 0,
        Visible = 1
    }

    /// <summary>
    /// Lets code search a StringBuilder the way it would search a string, as GetSistemasRevision
    /// does before adding a header.
    /// </summary>
    public static class StringBuilderExtensions
    {
        /// <summary>
        /// Position of the text in what the builder holds so far, or -1.
        /// </summary>
        public static int IndexOf(this StringBuilder pSb, string pValor)
        {
            // Copies the whole builder into a string on each call and uses string.IndexOf(string),
            // which compares using the current culture.
            return pSb.ToString().IndexOf(pValor);
        }
    }

    /// <summary>The planned-revision lookups the corrective form makes through the base class.</summary>
    public static class RevisionPlanificadaTecnicoNEExtensiones
    {
        /// <summary>
        /// The planned revisions that meet the WHERE clause given (" WHERE Campo = valor"), one row each:
        /// Codigo, FDate (the planned date) and RPTBloqueada ("S" when blocked). The flags change nothing here.
        /// </summary>
        public static DataTable GetRevisiones(this BaseNE<RevisionPlanificadaTecnico> pNE, string pCampos, string pWhere, params bool[] pOpciones)
        {
            // Trims the WHERE clause and strips a leading WHERE keyword in any case, so " WHERE
            // Codigo = 'R1'" becomes " Codigo = 'R1'" and can be passed to DataTable.Select. An
            // empty clause selects every row.
            string strFiltro = pWhere.Trim();
            if (strFiltro.StartsWith("WHERE", StringComparison.OrdinalIgnoreCase))
                strFiltro = strFiltro.Substring(5);
            // The result table has only three untyped columns, filled row by row from the base
            // class's cached table, and pCampos is not used to choose them.
            DataTable dt = new DataTable();
            dt.Columns.Add("Codigo");
            dt.Columns.Add("FDate");
            dt.Columns.Add("RPTBloqueada");
            DataTable dtRevisiones = pNE.GetDataTable();
            // A null source table returns the empty three-column table. FDate is the
            // current-culture short date, or "" when FechaPrevista is not a DateTime. RPTBloqueada
            // is copied when that column exists and is otherwise "N".
            if (dtRevisiones != null)
                foreach (DataRow dr in dtRevisiones.Select(strFiltro))
                    dt.Rows.Add(dr["Codigo"], dr["FechaPrevista"] is DateTime ? ((DateTime)dr["FechaPrevista"]).ToShortDateString() : "", dtRevisiones.Columns.Contains("RPTBloqueada") ? dr["RPTBloqueada"] : "N");
            return dt;
        }
    }
}
