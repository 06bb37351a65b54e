/*
 * Lists the solution types for an equipment type, filtered by its IdObjeto; a null type gives an
 * empty list rather than all of them.
 */
using System.Collections.Generic;
using Entidades;

namespace Negocio
{
    public class TipoSolucionNE : BaseNegocio.BaseNE<TipoSolucion>
    {
        public TipoSolucionNE() { this.Iniciar(); }

        public List<TipoSolucion> GetTiposSolucion(TipoEquipamiento pTipoEquipamiento)
        {
            if(pTipoEquipamiento!=null)
                return base.GetAll("IdObjTipoEquipamiento =" + pTipoEquipamiento.IdObjeto.ToString());
            else
                return new List<TipoSolucion>();
        }
    }
}
