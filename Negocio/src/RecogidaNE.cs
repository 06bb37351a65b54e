using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using BaseNegocio;
using Entidades;
using static GestorArchivos;

namespace Negocio {
    /// <summary>
    /// Pickups of equipment from a centre (Recogida) and the equipment of each
    /// (RecogidaEquipamiento), in the general data file; shaped as TallerNE.
    /// </summary>
    public class RecogidaNE : RecogidaEntregaNE<Recogida> {
        private DataTable dtRecogida, dtRecogidaEquipamiento, dtEquipamientosGeneral;
        private RecogidaEquipamientoNE oRecogidaEquipamientoNE = new RecogidaEquipamientoNE();

        public RecogidaNE() {
            try {
                if (ArchivoDat.Ds != null) {
                    dtRecogida = GetDataTable();
                    dtRecogidaEquipamiento = oRecogidaEquipamientoNE.GetDataTable();
                    dtEquipamientosGeneral = ArchivoDat.Ds.Tables["EquipamientoGeneral"];
                }
                Iniciar();
            } catch (Exception) { }
        }

        /// <summary>Whether pickups made for this revision code are still open (state below 3, completed).</summary>
        public bool ExistenTrabajosSinCerrarRevision(string pCodigoRevision) {
            return dtRecogida.AsEnumerable().Any(r => r.RowState != DataRowState.Deleted && r["codigorevision"] != DBNull.Value
                && r.Field<string>("codigorevision") == pCodigoRevision && r.Field<int>("IdObjEstadoRecogida") < 3);
        }

        /// <summary>
        /// Next code of the centre's pickup series, PREFIJO/yy/00001/R (ACC without a series, as
        /// TallerNE), numbered per series and year.
        /// </summary>
        public string GenerarCodigoSiguiente(ref DataRow drRecogida, int idCentro, DateTime pFechaRegistro) {
            if (!ArchivoDat.Ds.Tables.Contains("Serie"))
                return "";
            DataTable dtSerie = ArchivoDat.Ds.Tables["Serie"];
            Centro oCentro = new CentroNE().GetByID(idCentro.ToString());
            string sPrefijo = "ACC";
            if (oCentro.idObjSerie_Recogida != 0) {
                drRecogida.SetField("IdObjSerie", oCentro.idObjSerie_Recogida);
                DataRow drSerie = dtSerie.Rows.Find(oCentro.idObjSerie_Recogida);
                if (drSerie != null)
                    sPrefijo = drSerie.Field<string>("Codigo");
            }
            int iNumero = dtRecogida.AsEnumerable().Where(r => r.RowState != DataRowState.Deleted && r["FechaRegistro"] != DBNull.Value)
                .Where(r => r.Field<DateTime>("FechaRegistro").Year.Equals(pFechaRegistro.Year) && r.Field<int>("IdObjSerie").Equals(oCentro.idObjSerie_Recogida))
                .Select(r => r.Field<int>("Numero")).DefaultIfEmpty(0).Max() + 1;
            drRecogida.SetField("Numero", iNumero);
            string sCodigo = sPrefijo + "/" + string.Format("{0:yy}", pFechaRegistro) + "/" + iNumero.ToString("00000") + "/R";
            drRecogida.SetField("Codigo", sCodigo);
            return sCodigo;
        }

        /// <summary>
        /// Creates a pickup for the listed equipment of a centre, planned for today, with the
        /// technician's group. A partial pickup is one made on the spot: its equipment is added
        /// as already collected.
        /// </summary>
        public DataRow GenerarRecogida(Centro pCentro, TipoEquipamiento pTipoEquipamiento, IList<string> pListaEquipos, string pCodigoRevision, string pDescripcionPorDefecto = "", bool crear_tracking = true, bool crea_recogida_parcial = false, int pIdGrupoTecnico = 0) {
            DataRow drRecogidaNew = dtRecogida.NewRow();
            GenerarCodigoSiguiente(ref drRecogidaNew, pCentro.IdObjeto, DateTime.Now);
            int idRecogida = dtRecogida.NewId();
            DateTime dFechaPrevista = DateTime.Now.ToDMY();
            drRecogidaNew.SetField("IdObjeto", idRecogida);
            drRecogidaNew.SetField("IdCliente", idRecogida);
            drRecogidaNew.SetField("IdServer", idRecogida);
            drRecogidaNew.SetField("FechaRegistro", DateTime.Now);
            drRecogidaNew.SetField("FechaPrevista", dFechaPrevista);
            drRecogidaNew.SetField("fechaPrevistaFin", dFechaPrevista);
            drRecogidaNew.SetField("fechacierre", DateTime.MinValue);
            drRecogidaNew.SetField("IdObjEstadoRecogida", 1);
            drRecogidaNew.SetField("IdObjGrupoTecnico", pIdGrupoTecnico);
            drRecogidaNew.SetField("IdObjTecnicoPlanifica", DataProvider.IdObjTecnico);
            drRecogidaNew.SetField("IdObjTecnico", 0);
            drRecogidaNew.SetField("Descripcion", pDescripcionPorDefecto);
            drRecogidaNew.SetField("IdObjCentro", pCentro.IdObjeto);
            drRecogidaNew.SetField("IdObjTipoEquipamiento", pTipoEquipamiento.IdObjeto);
            drRecogidaNew.SetField("codigorevision", pCodigoRevision);
            Global.GenerarIDSincroAlta(drRecogidaNew);
            dtRecogida.Rows.Add(drRecogidaNew);

            foreach (string item in pListaEquipos) {
                DataRow drEquipo = GetEquipamiento(Convert.ToInt32(item));
                if (drEquipo != null)
                    AgregarEquipo(idRecogida, drEquipo, true, false, crea_recogida_parcial);
            }
            return drRecogidaNew;
        }

        /// <summary>
        /// The equipment row (EquipamientoGeneral, by its key), or null.
        /// </summary>
        public DataRow GetEquipamiento(int pIdEquipo) {
            return dtEquipamientosGeneral.Rows.Find(pIdEquipo);
        }

        /// <summary>
        /// Adds the equipment to the pickup once, flagged as coming from a planned revision or a
        /// technician's notice, and as collected when pCompletado.
        /// </summary>
        public void AgregarEquipo(int pIdRecogida, DataRow pEquipo, bool pRevisionPlanificada, bool pIncidenciaTecnico, bool pCompletado) {
            int idEquipo = pEquipo.Field<int>("IdObjeto");
            if (pIdRecogida == 0 || dtRecogidaEquipamiento.Select("IdObjEquipamiento=" + idEquipo + " AND IdObjRecogida=" + pIdRecogida).Length > 0)
                return;
            DataRow drRecogidaEquipamiento = dtRecogidaEquipamiento.NewRow();
            int iNewId = dtRecogidaEquipamiento.NewId();
            drRecogidaEquipamiento.SetField("IdObjeto", iNewId);
            drRecogidaEquipamiento.SetField("IdCliente", iNewId);
            drRecogidaEquipamiento.SetField("IdServer", iNewId);
            drRecogidaEquipamiento.SetField("IdObjRecogida", pIdRecogida);
            drRecogidaEquipamiento.SetField("IdObjEquipamiento", idEquipo);
            drRecogidaEquipamiento.SetField("revisionplanificada", (byte)(pRevisionPlanificada ? 1 : 0));
            drRecogidaEquipamiento.SetField("incidenciatecnico", (byte)(pIncidenciaTecnico ? 1 : 0));
            drRecogidaEquipamiento.SetField("completado", (byte)(pCompletado ? 1 : 0));
            Global.GenerarIDSincroAlta(drRecogidaEquipamiento);
            dtRecogidaEquipamiento.Rows.Add(drRecogidaEquipamiento);
        }

        /// <summary>
        /// The open workshop delivery made for the same revision, centre and equipment type as the
        /// pickup, or 0.
        /// </summary>
        public int GetIdObjEntregaTallerRecogida(DataRow pRecogida) {
            DataRow drEntrega = new EntregaNE().GetByCodigoRevision(pRecogida.Field<string>("codigorevision"), pRecogida.Field<int>("IdObjTipoEquipamiento"), pRecogida.Field<int>("IdObjCentro"));
            return drEntrega != null ? drEntrega.Field<int>("IdObjeto") : 0;
        }

        /// <summary>Whether any pickup table has changes not yet sent; false with no data loaded.</summary>
        public static bool HayCambiosRecogidas() {
            try {
                return ArchivoDat.Ds != null && (ArchivoDat.Ds.Tables["Recogida"].GetChanges() != null ||
                    ArchivoDat.Ds.Tables["RecogidaEquipamiento"].GetChanges() != null ||
                    ArchivoDat.Ds.Tables["RecogidaEquipamientoPropio"].GetChanges() != null);
            } catch (Exception) {
                return false;
            }
        }

        public DataRow GetRecogida(int pIdRecogida) {
            return GetFicha(pIdRecogida);
        }

        public void ComenzarRecogida(int pIdRecogida) {
            Comenzar(pIdRecogida);
        }

        /// <summary>The pickups made for this revision code, equipment type and centre, latest first.</summary>
        private IEnumerable<DataRow> RecogidasRevision(string pCodigoRevision, int idTipoEquipamiento, int idCentro) {
            return dtRecogida.AsEnumerable().Where(r => r.RowState != DataRowState.Deleted && r["codigorevision"] != DBNull.Value)
                .Where(r => r.Field<string>("codigorevision").Equals(pCodigoRevision)
                    && r.Field<int>("IdObjTipoEquipamiento").Equals(idTipoEquipamiento)
                    && r.Field<int>("IdObjCentro").Equals(idCentro))
                .OrderByDescending(r => r.Field<DateTime>("FechaRegistro"));
        }

        private bool TieneEquipo(DataRow pRecogida, int pIdEquipo) {
            return dtRecogidaEquipamiento.Select("IdObjEquipamiento=" + pIdEquipo + " AND IdObjRecogida=" + pRecogida.Field<int>("IdObjeto")).Length > 0;
        }

        /// <summary>
        /// Whether the equipment is on a pickup made for this revision code, equipment type and
        /// centre; pRecogida is the latest such pickup, or null.
        /// </summary>
        public bool EstaEquipoEnRecogidaRevision(string pCodigoRevision, int pIdEquipo, int idTipoEquipamiento, int idCentro, out DataRow pRecogida) {
            pRecogida = RecogidasRevision(pCodigoRevision, idTipoEquipamiento, idCentro).FirstOrDefault(r => TieneEquipo(r, pIdEquipo));
            return pRecogida != null;
        }

        /// <summary>Whether the equipment is marked as collected on the pickup.</summary>
        public bool EstaEquipoEnRecogidaCompletado(int pIdRecogida, int pIdEquipo) {
            return GetCompletado(pIdRecogida, pIdEquipo) == 1;
        }

        /// <summary>Whether the equipment is collected on the latest pickup of the revision that has it.</summary>
        public bool EstaEquipoEnRecogidaRevisionCompletado(string pCodigoRevision, int pIdEquipo, int idTipoEquipamiento, int idCentro) {
            return EstaEquipoEnRecogidaRevision(pCodigoRevision, pIdEquipo, idTipoEquipamiento, idCentro, out DataRow drRecogida)
                && EstaEquipoEnRecogidaCompletado(drRecogida.Field<int>("IdObjeto"), pIdEquipo);
        }

        /// <summary>The latest pickup made for this revision code, equipment type and centre, in any state, or null.</summary>
        public DataRow GetByCodigoRevisionUltima(string pCodigoRevision, int idTipoEquipamiento, int idCentro) {
            return RecogidasRevision(pCodigoRevision, idTipoEquipamiento, idCentro).FirstOrDefault();
        }

        public System.Threading.Tasks.Task<DataRow> GetByCodigoRevisionUltimaAsync(string pCodigoRevision, int idTipoEquipamiento, int idCentro) {
            return System.Threading.Tasks.Task.Run(() => GetByCodigoRevisionUltima(pCodigoRevision, idTipoEquipamiento, idCentro));
        }

        public System.Threading.Tasks.Task<DataRow> GetByCodigoRevisionAsync(string pCodigoRevision, int idTipoEquipamiento, int idCentro) {
            return System.Threading.Tasks.Task.Run(() => GetByCodigoRevision(pCodigoRevision, idTipoEquipamiento, idCentro));
        }

        /// <summary>Whether every equipment of the pickup is marked as collected.</summary>
        public bool EquiposTodosRecogidos(int pIdRecogida) {
            return GetEquipamientos(pIdRecogida).Count == GetEquipamientosCompletos(pIdRecogida).Count;
        }

        /// <summary>The latest pickup of this revision code that has any of the equipment, or null.</summary>
        public DataRow GetRecogidaRevision(string pCodigoRevision, int[] pIdsEquipos) {
            return dtRecogida.AsEnumerable().Where(r => r.RowState != DataRowState.Deleted && r["codigorevision"] != DBNull.Value
                    && r.Field<string>("codigorevision").Equals(pCodigoRevision))
                .OrderByDescending(r => r.Field<DateTime>("FechaRegistro"))
                .FirstOrDefault(r => pIdsEquipos.Any(id => TieneEquipo(r, id)));
        }
    }
}
