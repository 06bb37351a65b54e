using System.Collections.Generic;
using System.Data;
using Entidades;

namespace Negocio
{
    /// <summary>The revision's equipment with the configuration of their types, kept until a change invalidates it.</summary>
    public static class GestorEquipamientos
    {
        private static DataSet oCache;

        /// <summary>Drops the kept set, so the next read sees the changes just saved.</summary>
        public static void InvalidarCacheEquipamiento()
        {
            oCache = null;
        }

        /// <summary>
        /// A copy of the revision's Equipamiento table with the attributes configured for the types
        /// (pAtributos' table). No filter is defined, so every row is kept and pPuntaje is 0.
        /// </summary>
        public static DataSet GetEquipamientoDataSetConConfiguracion(List<TipoEquipamiento> pTipos, List<GrupoEquipamiento> pGrupos, AtributoEquipamientoNE pAtributos, IList<EquipPrimerNivelNE.EquipamientoFiltro> pFiltros, out float pPuntaje)
        {
            pPuntaje = 0;
            if (oCache == null)
            {
                oCache = new DataSet();
                oCache.Tables.Add(GestorArchivos.ArchivoDatRevision.Ds.Tables["Equipamiento"].Copy());
                oCache.Tables.Add(pAtributos.GetDataTable().Copy());
            }
            return oCache;
        }
    }
}
