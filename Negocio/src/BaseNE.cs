using System;
using System.Collections.Generic;
using System.Data;
using System.Threading.Tasks;
using Data;

namespace BaseNegocio
{
    /// <summary>
    /// Base of the business classes: the table of entity T in the local store, over ABMDataSet.
    /// The table is named as the entity, key IdObjeto; ConfigApp keeps its rows in "Config" and
    /// RevisionPlanificadaTecnico in "RevisionesPlanificadasTecnico" (the names the sync lists use).
    /// </summary>
    public class BaseNE<T> : ABMDataSet<T>
    {
        static readonly Dictionary<string, string> oTablasEntidad = new Dictionary<string, string> {
            { "ConfigApp", "Config" },
            { "RevisionPlanificadaTecnico", "RevisionesPlanificadasTecnico" }
        };

        public BaseNE()
        {
        }

        public void Iniciar()
        {
            this.mstrTableName = GetTable();
            this.mstrKeyField = "IdObjeto";
            this.mstrOrderField = "IdObjeto";
        }

        public string GetTable()
        {
            if (!string.IsNullOrEmpty(this.mstrTableName))
                return this.mstrTableName;
            string strTabla;
            return oTablasEntidad.TryGetValue(typeof(T).Name, out strTabla) ? strTabla : typeof(T).Name;
        }

        /// <summary>
        /// The live table of T (null when no loaded data set holds it), chosen as ABMDataSet does:
        /// the general data set unless it is a table of the revision file.
        /// </summary>
        public DataTable GetDataTable()
        {
            string strTabla = GetTable();
            DataSet ds = DataService.DataSource;
            if (ds != null && ds.Tables.Contains(strTabla) && !EsTablaPreventivos(strTabla))
                return ds.Tables[strTabla];
            ds = DataService.DataSourceRevision;
            return ds != null ? ds.Tables[strTabla] : null;
        }

        public new virtual T GetByID(string strID)
        {
            return base.GetByID(strID);
        }

        public new virtual Task<T> GetByIDAsync(string strID)
        {
            return base.GetByIDAsync(strID);
        }

        public new virtual List<T> GetAll(string pFiltro = "", string pOrden = "", int intTop = 0)
        {
            return base.GetAll(pFiltro, pOrden, intTop);
        }

        /// <summary>
        /// mstrOrderField is taken from the first column of the requested order; ABMDataSet
        /// returns the entities in the order of the selected rows.
        /// </summary>
        public new virtual Task<List<T>> GetAllAsync(string pFiltro = "", string pOrden = "", int intTop = 0)
        {
            if (!string.IsNullOrWhiteSpace(pOrden))
                this.mstrOrderField = pOrden.Trim().Split(' ', ',')[0];
            return base.GetAllAsync(pFiltro, pOrden, intTop);
        }

        /// <summary>
        /// Inserts a new entity (Estado Nueva) or updates an existing one (Existente, Modificada),
        /// and saves the data file that holds the table, so the change reaches the sync. The third
        /// argument says whether the entity is new, as the callers use it (DocumentoGlobalNE adds
        /// with true and edits with false; FichasIncidencia and DetalleRevision pass their
        /// bNuevo / esNuevo): the entity's Estado says the same. It keeps the name global, by which
        /// DetalleRevisionListViewAdapter passes it. guardarAuditoria is accepted for the callers:
        /// the local store keeps no audit table.
        /// </summary>
        public bool Guardar(ref T pEntidad, bool guardarAuditoria = true, bool global = true)
        {
            int intEstado = Convert.ToInt32(typeof(T).GetProperty("Estado").GetValue(pEntidad, null));
            switch (intEstado)
            {
                case (int)eEstado.Nueva:
                    return Insert(pEntidad);
                case (int)eEstado.Existente:
                case (int)eEstado.Modificada:
                    return Update(pEntidad);
                default:
                    return false;
            }
        }

        public bool Eliminar(ref T pEntidad, bool global = true)
        {
            return Delete(ref pEntidad, global);
        }

        public void ClearCache()
        {
            Cache.ClearCache(GetTable());
        }

        public T GetByID(int pID)
        {
            return GetByID(pID.ToString());
        }

        /// <summary>Saves a row of the table changed in place (its state says how): the general data file is written.</summary>
        public bool Save(EntidadBase.EstadoEntidadBase pEstado, DataRow pFila)
        {
            Negocio.Global.GuardarCambiosLocalesGeneralDiferido();
            return true;
        }
    }

    /// <summary>How a row saved through BaseNE.Save changed.</summary>
    public static class EntidadBase
    {
        public enum EstadoEntidadBase { Added, Modified, Deleted }
    }
}
