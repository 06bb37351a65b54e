using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Threading.Tasks;
using BaseNegocio;

namespace Negocio
{
    /// <summary>
    /// What pickups (Recogida) and deliveries (Entrega) share: the job row, and its equipment,
    /// linked in [table]Equipamiento and [table]EquipamientoPropio by IdObj[table] and
    /// IdObjEquipamiento, each link with its completado flag (1 once collected or delivered).
    /// </summary>
    public class RecogidaEntregaNE<T> : BaseNE<T>
    {
        DataTable Tabla(string pSufijo = "")
        {
            return GetDataTable().DataSet.Tables[GetTable() + pSufijo];
        }

        IEnumerable<DataRow> Enlaces(int pId, bool pPropio)
        {
            return Tabla(pPropio ? "EquipamientoPropio" : "Equipamiento").AsEnumerable()
                .Where(r => r.RowState != DataRowState.Deleted && r.RowState != DataRowState.Detached && r.Field<int>("IdObj" + GetTable()) == pId);
        }

        /// <summary>The job's equipment rows (EquipamientoGeneral); only the collected ones with pCompletos.</summary>
        List<DataRow> Equipos(int pId, bool pPropio, bool pCompletos)
        {
            DataTable dtEquipos = Tabla().DataSet.Tables["EquipamientoGeneral"];
            if (dtEquipos == null) return new List<DataRow>();
            return (from e in dtEquipos.AsEnumerable().Where(r => r.RowState != DataRowState.Deleted)
                    join l in Enlaces(pId, pPropio).Where(l => !pCompletos || Completado(l) == 1)
                    on e.Field<int>("IdObjeto") equals l.Field<int>("IdObjEquipamiento")
                    select e).Distinct().ToList();
        }

        string Estado
        {
            get { return "IdObjEstado" + GetTable(); }
        }

        public DataRow GetByCodigo(string pCodigo)
        {
            return Tabla().AsEnumerable().Where(r => r.RowState != DataRowState.Deleted && r["Codigo"] != DBNull.Value)
                .FirstOrDefault(r => r.Field<string>("Codigo").Equals(pCodigo));
        }

        /// <summary>
        /// The latest open job (state below 3, completed) made for this revision code,
        /// equipment type and centre, or null.
        /// </summary>
        public DataRow GetByCodigoRevision(string pCodigoRevision, int idTipoEquipamiento, int idCentro)
        {
            return Tabla().AsEnumerable().Where(r => r.RowState != DataRowState.Deleted && r["codigorevision"] != DBNull.Value)
                .Where(r => r.Field<string>("codigorevision").Equals(pCodigoRevision)
                    && r.Field<int>("IdObjTipoEquipamiento").Equals(idTipoEquipamiento)
                    && r.Field<int>("IdObjCentro").Equals(idCentro)
                    && r.Field<int>(Estado) < 3)
                .OrderByDescending(r => r.Field<DateTime>("FechaRegistro")).FirstOrDefault();
        }

        /// <summary>
        /// The jobs for the lists: those with a planned date first, by day and time, then the
        /// undated ones in table order. With estado only the open ones (state below 3, completed);
        /// with pNoIniciada only the pending ones (state 1).
        /// </summary>
        public List<DataRow> GetAllDataRow(bool estado = false, bool pNoIniciada = false)
        {
            var rows = Tabla().AsEnumerable().Where(r => r.RowState != DataRowState.Deleted)
                .Where(r => (!estado || r.Field<int>(Estado) < 3) && (!pNoIniciada || r.Field<int>(Estado) == 1));
            return rows.Where(r => r["FechaPrevista"] != DBNull.Value).OrderBy(r => r.Field<DateTime>("FechaPrevista"))
                .Concat(rows.Where(r => r["FechaPrevista"] == DBNull.Value)).ToList();
        }

        /// <summary>The jobs as entities; with estado only the open ones (state below 3).</summary>
        public List<T> GetAllList(bool estado = false)
        {
            return GetAll(estado ? Estado + " < 3" : "");
        }

        /// <summary>The jobs of the technician, in the order of GetAllDataRow.</summary>
        public List<DataRow> SetFiltroTorreDeControl(int pIdTecnico)
        {
            return GetAllDataRow().Where(r => r["IdObjTecnico"] != DBNull.Value && r.Field<int>("IdObjTecnico") == pIdTecnico).ToList();
        }

        /// <summary>The job's equipment that still exists in EquipamientoGeneral, as TallerNE counts it.</summary>
        public int GetCantidadEquipamientos(int pId)
        {
            DataTable dtEquipos = Tabla().DataSet.Tables["EquipamientoGeneral"];
            if (dtEquipos == null) return 0;
            return (from re in Enlaces(pId, false)
                    join e in dtEquipos.AsEnumerable().Where(r => r.RowState != DataRowState.Deleted)
                    on re.Field<int>("IdObjEquipamiento") equals e.Field<int>("IdObjeto")
                    select e).Count();
        }

        /// <summary>The client's own equipment listed on the job.</summary>
        public int GetCantidadEquipamientosPropios(int pId)
        {
            return Enlaces(pId, true).Count();
        }

        static byte Completado(DataRow pEnlace)
        {
            return pEnlace["completado"] == DBNull.Value ? (byte)0 : Convert.ToByte(pEnlace["completado"]);
        }

        byte Completado(int pId, int pIdEquipo, bool pPropio)
        {
            DataRow drEnlace = Enlaces(pId, pPropio).FirstOrDefault(r => r.Field<int>("IdObjEquipamiento") == pIdEquipo);
            return drEnlace == null ? (byte)0 : Completado(drEnlace);
        }

        /// <summary>The job row by its id, or null.</summary>
        protected DataRow GetFicha(int pId)
        {
            return Tabla().Rows.Find(pId);
        }

        public List<DataRow> GetEquipamientos(int pId)
        {
            return Equipos(pId, false, false);
        }

        public List<DataRow> GetEquipamientosPropios(int pId)
        {
            return Equipos(pId, true, false);
        }

        public List<DataRow> GetEquipamientosCompletos(int pId)
        {
            return Equipos(pId, false, true);
        }

        public List<DataRow> GetEquipamientosPropiosCompletos(int pId)
        {
            return Equipos(pId, true, true);
        }

        public byte GetCompletado(int pId, int pIdEquipo)
        {
            return Completado(pId, pIdEquipo, false);
        }

        public byte GetCompletadoPropio(int pId, int pIdEquipo)
        {
            return Completado(pId, pIdEquipo, true);
        }

        public Task<byte> GetCompletadoAsync(int pId, int pIdEquipo)
        {
            return Task.Run(() => GetCompletado(pId, pIdEquipo));
        }

        public Task<byte> GetCompletadoPropioAsync(int pId, int pIdEquipo)
        {
            return Task.Run(() => GetCompletadoPropio(pId, pIdEquipo));
        }

        /// <summary>Marks the equipment of the job as collected or delivered (pCompletado 1) or not (0).</summary>
        public void ActualizarCompletado(int pId, int pIdEquipo, byte pCompletado)
        {
            foreach (DataRow drEnlace in Enlaces(pId, false).Where(r => r.Field<int>("IdObjEquipamiento") == pIdEquipo).ToList())
            {
                Global.GenerarIDSincroModificacion(drEnlace);
                drEnlace.SetField("completado", pCompletado);
            }
        }

        public bool QuitarEquipo(int pId, int pIdEquipo)
        {
            return Quitar(pId, pIdEquipo, false);
        }

        public bool QuitarEquipoPropio(int pId, int pIdEquipo)
        {
            return Quitar(pId, pIdEquipo, true);
        }

        /// <summary>
        /// Deletes the link of the equipment to the job, as AccionCorrectivaNE.QuitarEquipo does:
        /// a stored link gets a new sync id and is deleted, a new one is just dropped.
        /// </summary>
        bool Quitar(int pId, int pIdEquipo, bool pPropio)
        {
            DataRow drEnlace = Enlaces(pId, pPropio).FirstOrDefault(r => r.Field<int>("IdObjEquipamiento") == pIdEquipo);
            if (drEnlace == null) return false;
            if (drEnlace.RowState != DataRowState.Added)
            {
                if (drEnlace.Table.Columns.Contains("id_sincro")) drEnlace["id_sincro"] = Guid.NewGuid();
                drEnlace.AcceptChanges();
            }
            drEnlace.Delete();
            return true;
        }

        /// <summary>The job has begun: its real start date is set, once.</summary>
        public void Comenzar(int pId)
        {
            EstablecerFecha(pId, "fechaRealInicio");
        }

        /// <summary>The job has ended: its real end date is set, once.</summary>
        public void EstablecerFechaFinReal(int pId)
        {
            EstablecerFecha(pId, "fechaRealFin");
        }

        void EstablecerFecha(int pId, string pCampo)
        {
            DataRow drFicha = pId != 0 ? GetFicha(pId) : null;
            if (drFicha == null || (drFicha[pCampo] != DBNull.Value && !drFicha[pCampo].Equals(DateTime.MinValue))) return;
            Global.GenerarIDSincroModificacion(drFicha);
            drFicha.SetField(pCampo, DateTime.Now.ToDMY());
        }

        /// <summary>Sets the warehouse the job's equipment goes to or comes from.</summary>
        public void EstablecerAlmacenEntrega(DataRow pFicha, int pIdAlmacen)
        {
            Global.GenerarIDSincroModificacion(pFicha);
            pFicha.SetField("IdObjAlmacen", pIdAlmacen);
        }

        /// <summary>
        /// Links the equipment to the job once (not yet collected or delivered), as
        /// RecogidaNE.AgregarEquipo does; pPropio for the client's own equipment.
        /// </summary>
        public void AgregarEquipamiento(int pId, int pIdEquipo, bool pPropio)
        {
            if (pId == 0 || Enlaces(pId, pPropio).Any(r => r.Field<int>("IdObjEquipamiento") == pIdEquipo))
                return;
            DataTable dtEnlaces = Tabla(pPropio ? "EquipamientoPropio" : "Equipamiento");
            DataRow drEnlace = dtEnlaces.NewRow();
            int iNewId = dtEnlaces.NewId();
            drEnlace.SetField("IdObjeto", iNewId);
            drEnlace.SetField("IdCliente", iNewId);
            drEnlace.SetField("IdServer", iNewId);
            drEnlace.SetField("IdObj" + GetTable(), pId);
            drEnlace.SetField("IdObjEquipamiento", pIdEquipo);
            drEnlace.SetField("completado", (byte)0);
            Global.GenerarIDSincroAlta(drEnlace);
            dtEnlaces.Rows.Add(drEnlace);
        }
    }
}
