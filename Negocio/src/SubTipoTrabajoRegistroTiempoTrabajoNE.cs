/*
 * Passes SubTipoTrabajoRegistroTiempoTrabajo lookups to BaseNE: GetById fetches by key and GetAll
 * returns every record, unfiltered.
 */
using System.Collections.Generic;
using z = System.Linq.Expressions;
using BaseNegocio;

using Entidades;
namespace Negocio
{
    public class SubTipoTrabajoRegistroTiempoTrabajoNE : BaseNE<SubTipoTrabajoRegistroTiempoTrabajo>
    {
        public SubTipoTrabajoRegistroTiempoTrabajoNE()
            : base()
        {
            //Inicializo la acción en el constructor para que se realize automáticamente.
            this.Iniciar();
        }

        public SubTipoTrabajoRegistroTiempoTrabajo GetById(string strID)
        {
            // Adds nothing to the base lookup, so an unknown id returns whatever the base gives.
            SubTipoTrabajoRegistroTiempoTrabajo oEntidad = base.GetByID(strID);

            return oEntidad;
        }
        public List<SubTipoTrabajoRegistroTiempoTrabajo> GetAll()
        {
            // Calls the base load with no filter, order or top limit.
            List<SubTipoTrabajoRegistroTiempoTrabajo> lSubTipoTrabajoRegistroTiempoTrabajo = base.GetAll();

            return lSubTipoTrabajoRegistroTiempoTrabajo;
        }
    }
}
