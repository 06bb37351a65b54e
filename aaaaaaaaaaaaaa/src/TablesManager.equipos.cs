using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using Datos;
using Negocio;

namespace aaaaaaaaaaaaaa
{
    /// <summary>The equipment-type tables RevisionEquipos reads (Global.GetTablesManager()): the rows of
    /// the store's tables of those names, none when the store has no such table.</summary>
    public partial class TablesManager
    {
        public List<FabricanteTipoEquipo> TblFabricanteTipoEquipo
        {
            get { return Tabla<FabricanteTipoEquipo>("FabricanteTipoEquipo"); }
        }

        public List<FabricanteTipoEquipoAT> TblFabricanteTipoEquipoAT
        {
            get { return Tabla<FabricanteTipoEquipoAT>("FabricanteTipoEquipoAT"); }
        }

        public List<Entidades.ConfTipoEq> TblConfTipoEq
        {
            get { return new ConfTipoEqNE().GetAll(); }
        }

        public List<ConfTipoEquipoTipoEquipo> TblConfTipoEquipoTipoEquipo
        {
            get { return Tabla<ConfTipoEquipoTipoEquipo>("ConfTipoEquipoTipoEquipo"); }
        }

        /// <summary>Each row as a T whose properties take the columns of the same name.</summary>
        static List<T> Tabla<T>(string pTabla) where T : new()
        {
            DataSet ds = GestorArchivos.ArchivoDat.Ds;
            if (ds == null || !ds.Tables.Contains(pTabla))
                return new List<T>();
            DataTable dt = ds.Tables[pTabla];
            return dt.AsEnumerable().Where(r => r.RowState != DataRowState.Deleted).Select(r =>
            {
                T o = new T();
                foreach (var p in typeof(T).GetProperties().Where(p => dt.Columns.Contains(p.Name) && r[p.Name] != DBNull.Value))
                    p.SetValue(o, Convert.ChangeType(r[p.Name], Nullable.GetUnderlyingType(p.PropertyType) ?? p.PropertyType));
                return o;
            }).ToList();
        }
    }
}
