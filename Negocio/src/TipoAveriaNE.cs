/*
 * Lists the fault types defined for an equipment type.
 */
using System.Collections.Generic;
using Entidades;

namespace Negocio
{
    public class TipoAveriaNE:BaseNegocio.BaseNE<TipoAveria>
    {
        public TipoAveriaNE() { this.Iniciar(); }

        /// <summary>
        /// Filters on the type's IdObjeto; a null type gives an empty list rather than every fault
        /// type.
        /// </summary>
        public List<TipoAveria> GetTiposAverias(TipoEquipamiento pTipoEquipamiento)
        {
            if (pTipoEquipamiento != null)
            {
                return base.GetAll("IdObjTipoEquipamiento =" + pTipoEquipamiento.IdObjeto.ToString());
            }
            else
            {
                return new List<TipoAveria>();
            }
        }

    }
}
