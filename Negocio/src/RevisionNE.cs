using BaseNegocio;
using System.Collections.Generic;
using Entidades;
using Datos;
using Negocio;
using System;
using System.Data;
using System.Linq;

namespace Negocio
{
    public partial class RevisionNE : BaseNE<Revision>
    {
        /// <summary>
        /// Constructor
        /// </summary>
        public RevisionNE() : base()
        {
            // The configuration is read once here, so later changes to it are not seen by this
            // instance.
            Iniciar();
            //Cargarnos de parámetros las configuraciones
            this.oConfig = oConfigNE.Get();
        }

        /// <summary>
        /// Obtiene el número total de equipos de revisión de la planificación
        /// </summary>
        /// <returns></returns>
        public int GetTotalEquipos(string pCodigoRevision)
        {
            try
            {
                DataTable tableRevisiones = base.GetDataTable();
                DataTable tableEquipos = oProgRevisionEqNE.GetDataTable();

                int total = 0;
                // The join is lazy and re-runs for every result row tested by Contains below. Only
                // revisions whose planning row carries exactly pCodigoRevision are kept; the
                // comparison is ordinal and case-sensitive.
                var revisiones = tableRevisiones.AsEnumerable().Where(dataRow => dataRow.RowState != DataRowState.Deleted
                                    && dataRow.RowState != DataRowState.Detached)
                            .Join(tableEquipos.AsEnumerable().Where(dataRow => dataRow.RowState != DataRowState.Deleted
                                    && dataRow.RowState != DataRowState.Detached),
                                r => r.Field<int>("IdObjProgRevisionEq"),
                                pr => pr.Field<int>("IdObjeto"),
                                (r, pr) => new { r, pr }).Where(a => a.pr.Field<string>("CodigoRevision").Equals(pCodigoRevision)).Select(
                                    a => a.r.Field<int>("IdObjeto"));

                // The count comes from the results, so equipment that is planned but not yet
                // inspected does not add to it.
                DataTable tableResultados = oResultadoRevisionNE.GetDataTable();
                // With no results table the count stays at 0.
                if(tableResultados != null)
                {
                    // This counts distinct equipment, not results. For example, results for
                    // equipment 7, 7 and 9 give 2. Only Deleted result rows are skipped here,
                    // while Detached rows are still counted.
                    int resultados = tableResultados.AsEnumerable().Where(dataRow => dataRow.RowState != DataRowState.Deleted)
                            .Where(rr => revisiones.Contains(rr.Field<int>("IdObjRevision"))).Select(
                                    rr => rr.Field<int>("IdObjEquipamiento")).Distinct().Count();

                    total = resultados;
                }
             
                return total;
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Comprueba si existe la revisión en local
        /// </summary>
        /// <param name="pIdCentro"></param>
        /// <param name="pFechaPrevista"></param>
        /// <param name="pIdPeriodicidad"></param>
        /// <param name="pIdZona"></param>
        /// <param name="pCodigoRevision"></param>
        /// <returns></returns>
        public bool ExisteRevision(int pIdCentro, DateTime pFechaPrevista, int pIdPeriodicidad,int pIdZona, string pCodigoRevision = "")
        {
            try
            {
                // The file id is the centre, periodicity, date, zone and code joined with no
                // separator. Slashes and dashes are removed from the date and the code, so
                // "AB-1/2" becomes "AB12". ExisteRevision2 must build the id the same way so both
                // methods look for the same file.
                string codigoRevision = pCodigoRevision.Replace("/", "").Replace("-", "");
                string fecha = pFechaPrevista.ToShortDateString2();
                string idFicheroRevision = pIdCentro.ToString() + pIdPeriodicidad.ToString() + fecha.Replace("/", "").Replace("-", "") + pIdZona.ToString() + codigoRevision;
                // Only this instance method logs the id and resets the clock. The static variant
                // has no such side effect.
                Global.StopClock("ID de fichero: " +idFicheroRevision, true);
                Datos.Global.SetClock(Global.GetClock(), Global.GetSuymmary(), Global.GetTitle());

                return GestorArchivos.ExisteArchivoRevisionByID(idFicheroRevision);
            }
            catch (System.Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// Comprueba si existe la revisión en local
        /// </summary>
        /// <param name="pIdCentro"></param>
        /// <param name="pFechaPrevista"></param>
        /// <param name="pIdPeriodicidad"></param>
        /// <param name="pIdZona"></param>
        /// <param name="pCodigoRevision"></param>
        /// <returns></returns>
        public static bool ExisteRevision2(int pIdCentro, DateTime pFechaPrevista, int pIdPeriodicidad, int pIdZona, string pCodigoRevision)
        {
            // This is the static form, usable without loading configuration or the business
            // objects.
            try
            {
                string codigoRevision = pCodigoRevision.Replace("/", "").Replace("-", "");
                string fecha = pFechaPrevista.ToShortDateString2();
                string idFicheroRevision = pIdCentro.ToString() + pIdPeriodicidad.ToString() + fecha.Replace("/", "").Replace("-", "") + pIdZona.ToString() + codigoRevision;

                return GestorArchivos.ExisteArchivoRevisionByID(idFicheroRevision);
            }
            catch (System.Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// Obtiene la revisión en base a un centro con un tipo de equipamiento de mantenimiento
        /// y una fecha prevista para su ejecución
        /// </summary>
        /// <param name="pCentro">Centro que lleva a cabo su ejecución (Id)</param>
        /// <param name="pTipoEquipamiento">Tipo de equipamiento de ejecución (Id)</param>
        /// <param name="pFechaPrevista">Fecha en la que se va a llevar a cabo la revisión</param>
        /// <param name="pPeriodicidad">Periodicidad de la revisión</param>
        /// <param name="pCodigoRevision">Código de la revisión a llevar a cabo</param>
        /// <returns>Revision con la fecha prevista en el centro y tipo de equipamiento</returns>
        public Revision GetRevisionCentro(Centro pCentro, TipoEquipamiento pTipoEquipamiento
            , DateTime pFechaPrevista, Periodicidad pPeriodicidad, string pCodigoRevision)
        {
            try
            {
                List<Revision> revisiones = null;
                Revision rev = null;

                // The ids are integers, so they are put into the filter unquoted. Only the text
                // code needs quoting.
                List<ProgRevisionEq> planificacionesrevision = oProgRevisionEqNE.GetAll("IdObjTipoEquipamiento=" + pTipoEquipamiento.IdObjeto.ToString()
                    + " AND IdObjCentro=" + pCentro.IdObjeto.ToString(), true);
                foreach (ProgRevisionEq miEquipole in planificacionesrevision)
                {
                    // A null code is searched as an empty string, and single quotes are doubled so
                    // the filter stays valid.
                    revisiones = base.GetAll("CodigoRevision='" + (pCodigoRevision ?? "").Replace("'", "''") + "'" +
                        " AND FechaPrevista='" + pFechaPrevista.ToShortDateString2() + "'" +
                        " AND IdObjProgRevisionEq=" + miEquipole.IdObjeto.ToString());
                    // The first planning row with a matching revision wins, so the order of
                    // planningRevisiones decides the result when several match.
                    if (revisiones.Count() > 0)
                    {
                        rev = revisiones[0];
                        // The matched planning row is attached so callers need not look it up
                        // again.
                        rev.ProgRevisionEq = miEquipole;
                        break;
                    }
                }
                // Returns null when no planning row has a revision for that code and date.
                return rev;
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }


        /// <summary>
        /// Obtiene la revisión en base a un centro con un tipo de equipamiento de mantenimiento
        /// y una fecha prevista para su ejecución
        /// </summary>
        /// Además devuelve las revisiones de los tipos de equipamiento hijos
        /// <param name="pCentro">Centro que lleva a cabo su ejecución (Id)</param>
        /// /// <param name="pTipoEquipamientoSistema">Tipo de equipamiento de ejecución (Id)</param>
        /// <param name="pFechaPrevista">Fecha en la que se va a llevar a cabo la revisión</param>
        /// <param name="pPeriodicidad">Periodicidad de la revisión</param>
        /// <param name="pCodigoRevision">Código de la revisión a llevar a cabo</param>
        /// <returns>Revision con la fecha prevista en el centro y tipo de equipamiento</returns>
        public int[] GetRevisionesCentroTipoEquipamientoSistema(int pCentro, int pTipoEquipamientoSistema
            , DateTime pFechaPrevista, int pPeriodicidad,int pZona = 0, string pCodigoRevision = "")
        {
            try
            {
                List<Revision> revisiones = new List<Revision>();
                DataTable tiposEquiposTable = oTipoEquipoNE.GetDataTable();
                // Only direct children of the system type are taken; grandchildren and the system
                // type itself are not included. The parent value is compared as a boxed object, so
                // it matches only when the column holds an Int32.
                EnumerableRowCollection<int> idTiposEquipos = tiposEquiposTable.AsEnumerable().Where(f => f["IdObjTipoEquipamiento_Padre"] != System.DBNull.Value)
                    .Where(r => r["IdObjTipoEquipamiento_Padre"].Equals(pTipoEquipamientoSistema)).Select(
                    r => r.Field<int>("IdObjeto"));

                DataTable planificacionRevisionTable = oProgRevisionEqNE.GetDataTable();
                IEnumerable<DataRow> rows = null;
                // A zone of 0 means every zone of the centre.
                if(pZona == 0)
                {
                    rows = planificacionRevisionTable.AsEnumerable().Where(row => row.Field<int>("IdObjCentro").Equals(pCentro)
                                                    && idTiposEquipos.Contains(row.Field<int>("IdObjTipoEquipamiento")));
                }
                else
                {
                    // The zone is compared as a boxed object, so a DBNull zone never matches.
                    rows = planificacionRevisionTable.AsEnumerable().Where(row => { if (row["IdObjZona"].Equals(pZona))
                        { return row.Field<int>("IdObjCentro").Equals(pCentro) && idTiposEquipos.Contains(row.Field<int>("IdObjTipoEquipamiento")); } return false;  });
                }

                DataTable revisionesTable = GetDataTable();
                List<int> miRevisiones = new List<int>();

                foreach (DataRow rw in rows)
                {
                    int idObjProgRevEq = rw.Field<int>("IdObjeto");
                    int idTipoEquipamiento = rw.Field<int>("IdObjTipoEquipamiento");

                    // When technician planning is not required, revisions are further limited to
                    // the technician groups in DataProvider.GruposTecnico. When it is required,
                    // every group is accepted.
                    if (oConfig.RequierePlanificacionTrabajoTecnico == 0)
                    {
                        // The date is compared as text, so the stored FechaPrevista must use the
                        // same format that ToShortDateString2 produces.
                        var revisionesDelEquipo = revisionesTable.AsEnumerable().Where(row => { if(row.Field<string>("FechaPrevista").Equals(pFechaPrevista.ToShortDateString2())
                                                                            && row.Field<int>("IdObjProgRevisionEq").Equals(idObjProgRevEq) && DataProvider.GruposTecnico.Contains(row.Field<int>("IdObjGrupoTecnico")))
                        { return row.Field<string>("codigo").Equals(pCodigoRevision);  } return false;  })
                        .Select(row => row.Field<int>("IdObjeto")).Distinct();
                        foreach (int idRevision in revisionesDelEquipo)
                        {
                            miRevisiones.Add(idRevision);
                        }
                        // Skips the unfiltered query below for this planning row.
                        continue;
                    }
                    var revisions = revisionesTable.AsEnumerable().Where(row => { if (row.Field<string>("FechaPrevista").Equals(pFechaPrevista.ToShortDateString2())
                                                                            && row.Field<int>("IdObjProgRevisionEq").Equals(idObjProgRevEq))
                    { return row.Field<string>("codigo").Equals(pCodigoRevision); } return false; })
                    .Select(row => row.Field<int>("IdObjeto")).Distinct();
                    foreach (int idRevision in revisions)
                    {
                        miRevisiones.Add(idRevision);
                    }

                }

                // Each planning row adds its own distinct revisions in the order the rows are
                // enumerated. An empty array means nothing matched.
                int[] rev = miRevisiones.ToArray();
                return rev;

            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Obtiene la revisión en base a un centro con un tipo de equipamiento de mantenimiento
        /// y una fecha prevista para su ejecución
        /// </summary>
        /// Además devuelve las revisiones de los tipos de equipamiento hijos
        /// <param name="pCentro">Centro que lleva a cabo su ejecución (Id)</param>
        /// /// <param name="pTipoEquipamientoSistema">Tipo de equipamiento de ejecución (Id)</param>
        /// <param name="pFechaPrevista">Fecha en la que se va a llevar a cabo la revisión</param>
        /// <param name="pPeriodicidad">Periodicidad de la revisión</param>
        /// <param name="pCodigoRevision">Código de la revisión a llevar a cabo</param>
        /// <returns>Revision con la fecha prevista en el centro y tipo de equipamiento</returns>
        public int[] GetRevisionesCentroTipoEquipamientoSistemaNew(int pCentro, int pTipoEquipamientoSistema
            , DateTime pFechaPrevista, int pPeriodicidad,int pZona = 0, string pCodigoRevision = "")
        {
            try
            {
                List<Revision> revisiones = new List<Revision>();
                DataTable tiposEquiposTable = oTipoEquipoNE.GetDataTable();
                EnumerableRowCollection<int> idTiposEquipos = tiposEquiposTable.AsEnumerable().Where(f => f["IdObjTipoEquipamiento_Padre"] != System.DBNull.Value)
                    .Where(r => r["IdObjTipoEquipamiento_Padre"].Equals(pTipoEquipamientoSistema)).Select(
                    r => r.Field<int>("IdObjeto"));

                DataTable planificacionRevisionTable = oProgRevisionEqNE.GetDataTable();

                DataTable revisionesTable = GetDataTable();
                List<int> miRevisiones = new List<int>();

                // Same selection as GetRevisionesCentroTipoEquipamientoSistema, done as a single
                // join. A pZona of 0 means every zone of the centre.
                if (oConfig.RequierePlanificacionTrabajoTecnico == 0)
                {
                    // This is an inner join, so revisions with no matching planning row are
                    // dropped.
                    var revisiones2 = revisionesTable.AsEnumerable().Join(planificacionRevisionTable.AsEnumerable(),
                        row => row.Field<int>("IdObjProgRevisionEq"),
                        pr => pr.Field<int>("IdObjeto"),
                        (row, pr) => new { row, pr })
                        .Where(a =>
                        {
                            if(a.row.Field<string>("FechaPrevista").Equals(pFechaPrevista.ToShortDateString2()) &&
                                                            a.pr.Field<int>("IdObjCentro").Equals(pCentro) &&
                                                            (pZona == 0 || a.pr["IdObjZona"].Equals(pZona)) &&
                                                            idTiposEquipos.Contains(a.pr.Field<int>("IdObjTipoEquipamiento")) &&
                                                            DataProvider.GruposTecnico.Contains(a.row.Field<int>("IdObjGrupoTecnico")))
                            {
                                return a.row.Field<string>("codigo").Equals(pCodigoRevision);
                            }
                            return false;
                        }).Select(a => a.row.Field<int>("IdObjeto")).Distinct();
                    // Distinct is applied across the whole join, not per planning row.
                    miRevisiones = revisiones2.ToList();
                }
                else
                {
                    var revisiones2 = revisionesTable.AsEnumerable().Join(planificacionRevisionTable.AsEnumerable(),
                        row => row.Field<int>("IdObjProgRevisionEq"),
                        pr => pr.Field<int>("IdObjeto"),
                        (row, pr) => new { row, pr })
                        .Where(a =>
                        {
                            if (a.row.Field<string>("FechaPrevista").Equals(pFechaPrevista.ToShortDateString2()) &&
                                                            a.pr.Field<int>("IdObjCentro").Equals(pCentro) &&
                                                            (pZona == 0 || a.pr["IdObjZona"].Equals(pZona)) &&
                                                            idTiposEquipos.Contains(a.pr.Field<int>("IdObjTipoEquipamiento")))
                            {
                                return a.row.Field<string>("codigo").Equals(pCodigoRevision);
                            }
                            return false;
                        }).Select(a => a.row.Field<int>("IdObjeto")).Distinct();
                    miRevisiones = revisiones2.ToList();
                }
       

                int[] rev = miRevisiones.ToArray();
                return rev;
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Obtiene la revisión en base a un centro con un tipo de equipamiento de mantenimiento
        /// y una fecha prevista para su ejecución
        /// </summary>
        /// Además devuelve las revisiones de los tipos de equipamiento hijos
        /// <param name="pCentro">Centro que lleva a cabo su ejecución (Id)</param>
        /// /// <param name="pTipoEquipamientoSistema">Tipo de equipamiento de ejecución (Id)</param>
        /// <param name="pFechaPrevista">Fecha en la que se va a llevar a cabo la revisión</param>
        /// <param name="pPeriodicidad">Periodicidad de la revisión</param>
        /// <param name="pCodigoRevision">Código de la revisión a llevar a cabo</param>
        /// <returns>Revision con la fecha prevista en el centro y tipo de equipamiento</returns>
        public async System.Threading.Tasks.Task<int[]> GetRevisionesCentroTipoEquipamientoSistemaAsync(int pCentro, int pTipoEquipamientoSistema
            , DateTime pFechaPrevista, int pPeriodicidad,int pZona = 0, string pCodigoRevision = "")
        {
            try
            {
                List<Revision> revisiones = new List<Revision>();
                DataTable tiposEquiposTable = oTipoEquipoNE.GetDataTable();
                EnumerableRowCollection<int> idTiposEquipos = tiposEquiposTable.AsEnumerable().Where(f => f["IdObjTipoEquipamiento_Padre"] != System.DBNull.Value)
                    .Where(r => r["IdObjTipoEquipamiento_Padre"].Equals(pTipoEquipamientoSistema)).Select(
                    r => r.Field<int>("IdObjeto"));

                DataTable planificacionRevisionTable = oProgRevisionEqNE.GetDataTable();
                IEnumerable<DataRow> rows = null;
                // A zone of 0 means every zone of the centre, as in the synchronous version.
                if(pZona == 0)
                {
                    rows = planificacionRevisionTable.AsEnumerable().Where(row => row.Field<int>("IdObjCentro").Equals(pCentro)
                                                    && idTiposEquipos.Contains(row.Field<int>("IdObjTipoEquipamiento")));
                }
                else
                {
                    rows = planificacionRevisionTable.AsEnumerable().Where(row => { if (row["IdObjZona"].Equals(pZona))
                        { return row.Field<int>("IdObjCentro").Equals(pCentro) && idTiposEquipos.Contains(row.Field<int>("IdObjTipoEquipamiento")); } return false;  });
                }

                DataTable revisionesTable = GetDataTable();
                List<int> miRevisiones = new List<int>();

                foreach (DataRow rw in rows)
                {
                    int idObjProgRevEq = rw.Field<int>("IdObjeto");
                    int idTipoEquipamiento = rw.Field<int>("IdObjTipoEquipamiento");

                    // When technician planning is not required, revisions are limited to the
                    // groups in DataProvider.GruposTecnico.
                    if (oConfig.RequierePlanificacionTrabajoTecnico == 0)
                    {
                        var revisionesDelEquipo = revisionesTable.AsEnumerable().Where(row => { if(row.Field<string>("FechaPrevista").Equals(pFechaPrevista.ToShortDateString2())
                                                                            && row.Field<int>("IdObjProgRevisionEq").Equals(idObjProgRevEq) && DataProvider.GruposTecnico.Contains(row.Field<int>("IdObjGrupoTecnico")))
                        { return row.Field<string>("codigo").Equals(pCodigoRevision);  } return false;  })
                        .Select(row => row.Field<int>("IdObjeto")).Distinct();
                        foreach (int idRevision in revisionesDelEquipo)
                        {
                            miRevisiones.Add(idRevision);
                        }
                        continue;
                    }
                    var revisions = revisionesTable.AsEnumerable().Where(row => { if (row.Field<string>("FechaPrevista").Equals(pFechaPrevista.ToShortDateString2())
                                                                            && row.Field<int>("IdObjProgRevisionEq").Equals(idObjProgRevEq))
                    { return row.Field<string>("codigo").Equals(pCodigoRevision); } return false; })
                    .Select(row => row.Field<int>("IdObjeto")).Distinct();
                    foreach (int idRevision in revisions)
                    {
                        miRevisiones.Add(idRevision);
                    }

                }
                int[] rev = miRevisiones.ToArray();
                return rev;

            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// The RequierePlanificacionTrabajoTecnico value read from this configuration selects
        /// whether revisions are filtered by technician group.
        /// </summary>
        private ConfigApp oConfig;
        /// <summary>
        /// Each instance creates its own business objects for planning, equipment types, results
        /// and configuration.
        /// </summary>
        private ProgRevisionEqNE oProgRevisionEqNE = new ProgRevisionEqNE();
        private TipoEquipamientoNE oTipoEquipoNE = new TipoEquipamientoNE();
        private ResultadoRevisionNE oResultadoRevisionNE = new ResultadoRevisionNE();
        private ConfigNE oConfigNE = new ConfigNE();

        /// <summary>Marks the planned revision open again (not closed nor pre-closed, no revision date) and saves it;
        /// pIdRevision gets its revision's id. The message says "OK", or why it could not.</summary>
        public Mensaje ReAbrirRevision(int pIdRevisionPlanificada, out int pIdRevision)
        {
            RevisionPlanificadaTecnicoNE oRevisionPlanificadaNE = new RevisionPlanificadaTecnicoNE();
            RevisionPlanificadaTecnico oRevision = oRevisionPlanificadaNE.GetByID(pIdRevisionPlanificada.ToString());
            pIdRevision = oRevision?.IdRevision ?? 0;
            if (oRevision == null)
                return new Mensaje { Texto = "No existe la revision " + pIdRevisionPlanificada };
            oRevision.Cerrado = 0;
            oRevision.PreCerrado = 0;
            oRevision.FechaRevision = DateTime.MinValue;
            return new Mensaje { Texto = oRevisionPlanificadaNE.Guardar(ref oRevision, false, false) ? "OK" : "No se pudo reabrir la revision " + oRevision.Codigo };
        }

        /// <summary>The text of an error the revision screens show (1: closed by the master too long ago; #NUM# is the days).</summary>
        public static Mensaje MensajesError(int pIdMensaje)
        {
            return new Mensaje
            {
                Texto = pIdMensaje == 1 ? "La revision fue cerrada por el maestro (#NUM# dias) y ya no puede reabrirse." : "Error " + pIdMensaje
            };
        }

        /// <summary>Has the server generate the revision's delivery note; returns what the server gives for it.</summary>
        public string GenerarAlbaranRevision(string pCodigoRevision)
        {
            return Sincronizacion.SyncroServiceCliente.GenerarAlbaran(pCodigoRevision, 0);
        }
    }
}
