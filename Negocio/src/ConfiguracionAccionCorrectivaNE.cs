/*
 * Reads ConfiguracionAccionCorrectiva records through the base data layer, and Get picks the
 * active one.
 */
using System.Collections.Generic;
using Datos;
using Entidades;

namespace Negocio
{
    public class ConfiguracionAccionCorrectivaNE : BaseNegocio.BaseNE<ConfiguracionAccionCorrectiva>
    {
        public ConfiguracionAccionCorrectivaNE()
        {
            this.Iniciar();
        }

        public override ConfiguracionAccionCorrectiva GetByID(string strID)
        {
            ConfiguracionAccionCorrectiva oConfiguracionAccionCorrectiva = null;
            oConfiguracionAccionCorrectiva = base.GetByID(strID);
            return oConfiguracionAccionCorrectiva;
        }

        /// <summary>
        /// Whatever intTop holds, the base is always asked with 0 as the top count.
        /// </summary>
        public override List<ConfiguracionAccionCorrectiva> GetAll(string pFiltro, string pOrden, int intTop = 0)
        {
            List<ConfiguracionAccionCorrectiva> lstConfiguracionAccionCorrectivas = null;

            lstConfiguracionAccionCorrectivas = base.GetAll(pFiltro, pOrden, 0);
            return lstConfiguracionAccionCorrectivas;
        }

        /// <summary>
        /// Returns the first row matching Activo=1, or null when none matches. If several rows are
        /// active, the first one returned by the base wins, since no order is given.
        /// </summary>
        public ConfiguracionAccionCorrectiva Get()
        {
            List<ConfiguracionAccionCorrectiva> lst = this.GetAll("Activo=1", "", 0);
            if(lst.Count>0)
            {
                return lst[0];
            }else
            {
                return null;
            }
        }
    }
}
