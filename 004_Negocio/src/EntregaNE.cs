using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using BaseNegocio;
using Entidades;
using static GestorArchivos;

namespace Negocio
{
    /// <summary>
    /// Deliveries of equipment (Entrega), in the general data file; shaped as TallerNE.
    /// </summary>
    public class EntregaNE : RecogidaEntregaNE<Entrega>
    {
        private DataTable dtEntrega;

        public EntregaNE()
        {
            try
            {
                if (ArchivoDat.Ds != null)
                {
                    dtEntrega = GetDataTable();
                }
                Iniciar();
            }
            catch (Exception) { }
        }

        public DataRow GetByCodigo(string pCodigo)
        {
            return dtEntrega.AsEnumerable().Where(r => r.RowState != DataRowState.Deleted && r["Codigo"] != DBNull.Value)
                .FirstOrDefault(r => r.Field<string>("Codigo").Equals(pCodigo));
        }

        /// <summary>
        /// The latest open delivery (state below 3, completed) made for this revision code,
        /// equipment type and centre, or null.
        /// </summary>
        public DataRow GetByCodigoRevision(string pCodigoRevision, int idTipoEquipamiento, int idCentro)
        {
            return dtEntrega.AsEnumerable().Where(r => r.RowState != DataRowState.Deleted && r["codigorevision"] != DBNull.Value)
                .Where(r => r.Field<string>("codigorevision").Equals(pCodigoRevision)
                    && r.Field<int>("IdObjTipoEquipamiento").Equals(idTipoEquipamiento)
                    && r.Field<int>("IdObjCentro").Equals(idCentro)
                    && r.Field<int>("IdObjEstadoEntrega") < 3)
                .OrderByDescending(r => r.Field<DateTime>("FechaRegistro")).FirstOrDefault();
        }

        /// <summary>
        /// The deliveries for the lists: those with a planned date first, by day and time, then the
        /// undated ones in table order. With estado only the open ones (state below 3, completed);
        /// with pNoIniciada only the pending ones (state 1).
        /// </summary>
        public List<DataRow> GetAllDataRow(bool estado = false, bool pNoIniciada = false)
        {
            var rows = dtEntrega.AsEnumerable().Where(r => r.RowState != DataRowState.Deleted)
                .Where(r => (!estado || r.Field<int>("IdObjEstadoEntrega") < 3) && (!pNoIniciada || r.Field<int>("IdObjEstadoEntrega") == 1));
            return rows.Where(r => r["FechaPrevista"] != DBNull.Value).OrderBy(r => r.Field<DateTime>("FechaPrevista"))
                .Concat(rows.Where(r => r["FechaPrevista"] == DBNull.Value)).ToList();
        }

        /// <summary>The deliveries as entities; with estado only the open ones (state below 3).</summary>
        public List<Entrega> GetAllList(bool estado = false)
        {
            return GetAll(estado ? "IdObjEstadoEntrega < 3" : "");
        }

        /// <summary>The deliveries of the technician, in the order of GetAllDataRow.</summary>
        public List<DataRow> SetFiltroTorreDeControl(int pIdTecnico)
        {
            return GetAllDataRow().Where(r => r["IdObjTecnico"] != DBNull.Value && r.Field<int>("IdObjTecnico") == pIdTecnico).ToList();
        }

        /// <summary>Whether any delivery table has changes not yet sent; false with no data loaded.</summary>
        public static bool HayCambiosEntregas()
        {
            try
            {
                return ArchivoDat.Ds != null && (ArchivoDat.Ds.Tables["Entrega"].GetChanges() != null ||
                    ArchivoDat.Ds.Tables["EntregaEquipamiento"].GetChanges() != null ||
                    ArchivoDat.Ds.Tables["EntregaEquipamientoPropio"].GetChanges() != null);
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>The delivery's equipment that still exists in EquipamientoGeneral, as TallerNE counts it.</summary>
        public int GetCantidadEquipamientos(int pIdEntrega)
        {
            DataTable dtEquipamientosGeneral = ArchivoDat.Ds.Tables["EquipamientoGeneral"];
            if (dtEquipamientosGeneral == null) return 0;
            return (from re in ArchivoDat.Ds.Tables["EntregaEquipamiento"].AsEnumerable().Where(r => r.RowState != DataRowState.Deleted && r.Field<int>("IdObjEntrega") == pIdEntrega)
                    join e in dtEquipamientosGeneral.AsEnumerable().Where(r => r.RowState != DataRowState.Deleted)
                    on re.Field<int>("IdObjEquipamiento") equals e.Field<int>("IdObjeto")
                    select e).Count();
        }

        /// <summary>The client's own equipment listed on the delivery.</summary>
        public int GetCantidadEquipamientosPropios(int pIdEntrega)
        {
            return ArchivoDat.Ds.Tables["EntregaEquipamientoPropio"].AsEnumerable()
                .Count(r => r.RowState != DataRowState.Deleted && r.Field<int>("IdObjEntrega") == pIdEntrega);
        }

        /// <summary>
        /// The workshop job made for the same revision, centre and equipment type as the delivery,
        /// as "Taller: code", or "" when there is none.
        /// </summary>
        public string GetTaller(int pIdEntrega)
        {
            DataRow drEntrega = dtEntrega.Rows.Find(pIdEntrega);
            if (drEntrega == null || drEntrega["codigorevision"] == DBNull.Value || !ArchivoDat.Ds.Tables.Contains("Taller")) return "";
            DataRow drTaller = ArchivoDat.Ds.Tables["Taller"].AsEnumerable().FirstOrDefault(r => r.RowState != DataRowState.Deleted
                && r["codigorevision"] != DBNull.Value && r.Field<string>("codigorevision") == drEntrega.Field<string>("codigorevision")
                && r.Field<int>("IdObjCentro") == drEntrega.Field<int>("IdObjCentro")
                && r.Field<int>("IdObjTipoEquipamiento") == drEntrega.Field<int>("IdObjTipoEquipamiento"));
            return drTaller == null ? "" : "Taller: " + drTaller.Field<string>("Codigo");
        }

        public DataRow GetEntrega(int pIdEntrega) => GetFicha(pIdEntrega);

        public void ComenzarEntrega(int pIdEntrega) => Comenzar(pIdEntrega);

        /// <summary>
        /// Next code of the centre's delivery series, PREFIJO/yy/00001/E (ACC without a series),
        /// numbered per series and year, as RecogidaNE numbers pickups.
        /// </summary>
        public string GenerarCodigoSiguiente(ref DataRow drEntrega, int idCentro, DateTime pFechaRegistro)
        {
            if (!ArchivoDat.Ds.Tables.Contains("Serie"))
                return "";
            Centro oCentro = new CentroNE().GetByID(idCentro.ToString());
            string sPrefijo = "ACC";
            if (oCentro.idObjSerie_Entrega != 0)
            {
                drEntrega.SetField("IdObjSerie", oCentro.idObjSerie_Entrega);
                DataRow drSerie = ArchivoDat.Ds.Tables["Serie"].Rows.Find(oCentro.idObjSerie_Entrega);
                if (drSerie != null)
                    sPrefijo = drSerie.Field<string>("Codigo");
            }
            int iNumero = dtEntrega.AsEnumerable().Where(r => r.RowState != DataRowState.Deleted && r["FechaRegistro"] != DBNull.Value)
                .Where(r => r.Field<DateTime>("FechaRegistro").Year.Equals(pFechaRegistro.Year) && r.Field<int>("IdObjSerie").Equals(oCentro.idObjSerie_Entrega))
                .Select(r => r.Field<int>("Numero")).DefaultIfEmpty(0).Max() + 1;
            drEntrega.SetField("Numero", iNumero);
            string sCodigo = sPrefijo + "/" + string.Format("{0:yy}", pFechaRegistro) + "/" + iNumero.ToString("00000") + "/E";
            drEntrega.SetField("Codigo", sCodigo);
            return sCodigo;
        }
    }
}
