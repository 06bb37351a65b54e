/*
 * Reads technician expense records for interventions through the base class; GetById and GetAll
 * pass straight through, and callers also use the inherited filtered GetAll.
 */
using System.Collections.Generic;

namespace Negocio
{
    public class GastoIntervencionTecnicoNE : BaseNegocio.BaseNE<Entidades.GastoIntervencionTecnico>
    {
        public GastoIntervencionTecnicoNE()
        {
            this.Iniciar();
        }

        public Entidades.GastoIntervencionTecnico GetById(string strID)
        {
            Entidades.GastoIntervencionTecnico obj = base.GetByID(strID);
            return obj;
        }

        public List<Entidades.GastoIntervencionTecnico> GetAll()
        {
            List<Entidades.GastoIntervencionTecnico> l = base.GetAll();
            return l;
        }
    }
}
