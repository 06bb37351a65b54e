using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using BaseNegocio;
using Entidades;
using static GestorArchivos;

namespace Negocio {
    /// <summary>
    /// Deliveries of equipment (Entrega), in the general data file; shaped as TallerNE.
    /// </summary>
    public class EntregaNE : RecogidaEntregaNE<Entrega> {
        private DataTable dtEntrega;

        public EntregaNE() {
            try {
                if (ArchivoDat.Ds != null) {
                    dtEntrega = GetDataTable();
                }
                Iniciar();
            } catch (Exception) { }
        }

        /// <summary>Whether any delivery table has changes not yet sent; false with no data loaded.</summary>
        public static bool HayCambiosEntregas() {
            try {
                return ArchivoDat.Ds != null && (ArchivoDat.Ds.Tables["Entrega"].GetChanges() != null ||
                    ArchivoDat.Ds.Tables["EntregaEquipamiento"].GetChanges() != null ||
                    ArchivoDat.Ds.Tables["EntregaEquipamientoPropio"].GetChanges() != null);
            } catch (Exception) {
                return false;
            }
        }

        /// <summary>
        /// The workshop job made for the same revision, centre and equipment type as the delivery,
        /// as "Taller: code", or "" when there is none.
        /// </summary>
        public string GetTaller(int pIdEntrega) {
            DataRow drEntrega = dtEntrega.Rows.Find(pIdEntrega);
            if (drEntrega == null || drEntrega["codigorevision"] == DBNull.Value || !ArchivoDat.Ds.Tables.Contains("Taller")) return "";
            DataRow drTaller = ArchivoDat.Ds.Tables["Taller"].AsEnumerable().FirstOrDefault(r => r.RowState != DataRowState.Deleted
                && r["codigorevision"] != DBNull.Value && r.Field<string>("codigorevision") == drEntrega.Field<string>("codigorevision")
                && r.Field<int>("IdObjCentro") == drEntrega.Field<int>("IdObjCentro")
                && r.Field<int>("IdObjTipoEquipamiento") == drEntrega.Field<int>("IdObjTipoEquipamiento"));
            return drTaller == null ? "" : "Taller: " + drTaller.Field<string>("Codigo");
        }

        public DataRow GetEntrega(int pIdEntrega) {
            return GetFicha(pIdEntrega);
        }

        public void ComenzarEntrega(int pIdEntrega) {
            Comenzar(pIdEntrega);
        }

        /// <summary>
        /// Next code of the centre's delivery series, PREFIJO/yy/00001/E (ACC without a series),
        /// numbered per series and year, as RecogidaNE numbers pickups.
        /// </summary>
        public string GenerarCodigoSiguiente(ref DataRow drEntrega, int idCentro, DateTime pFechaRegistro) {
            if (!ArchivoDat.Ds.Tables.Contains("Serie"))
                return "";
            Centro oCentro = new CentroNE().GetByID(idCentro.ToString());
            string sPrefijo = "ACC";
            if (oCentro.idObjSerie_Entrega != 0) {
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
