using System;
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
    public class EntregaNE : BaseNE<Entrega>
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
    }
}
