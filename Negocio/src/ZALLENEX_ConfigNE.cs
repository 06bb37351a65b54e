using System.Collections.Generic;
using Datos;
using BaseNegocio;
using Entidades;

namespace Negocio
{
    public class ZALLENEX_ConfigNE : BaseNegocio.BaseNE<ZALLENEX_Config>
    {
        public ZALLENEX_ConfigNE()
            : base()
        {
            //Inicializo la acción en el constructor para que se realize automáticamente.
            this.Iniciar();
        }
        /// <summary>
        /// Obtener entidad por codigo
        /// </summary>
        /// <param name="strID"></param>
        /// <returns></returns>
        public override ZALLENEX_Config GetByID(string strID)
        {
            ZALLENEX_Config oConfig = base.GetByID(strID);

            return oConfig;
        }
        /// <summary>
        /// Obtener todas las entidades
        /// </summary>
        /// <param name="pFiltro"></param>
        /// <param name="pOrden"></param>
        /// <param name="intTop"></param>
        /// <returns></returns>
        public override List<ZALLENEX_Config> GetAll(string pFiltro, string pOrden, int intTop = 0)
        {
            // intTop is accepted but not passed on, so every matching row is returned.
            List<ZALLENEX_Config> oConfigs = base.GetAll(pFiltro, pOrden);

            return oConfigs;
        }
        /// <summary>
        /// Obtiene el objeto de configuración
        /// </summary>
        /// <returns></returns>
        public ZALLENEX_Config Get()
        {
            // Empty filter and order: all rows in table order, so which row counts as first
            // depends on that order.
            List<ZALLENEX_Config> oConfigs = base.GetAll("", "");
            if (oConfigs.Count > 0)
            {
                return oConfigs[0];
            }
            return null;
        }
    }
}
