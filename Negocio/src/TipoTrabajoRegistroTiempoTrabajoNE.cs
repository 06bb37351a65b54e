/*
 * Passes TipoTrabajoRegistroTiempoTrabajo lookups to BaseNE: GetById fetches by key and GetAll
 * returns every record.
 */
using System.Collections.Generic;
using z = System.Linq.Expressions;
using BaseNegocio;

using Entidades;
namespace Negocio
{
    public class TipoTrabajoRegistroTiempoTrabajoNE : BaseNE<TipoTrabajoRegistroTiempoTrabajo>
    {
        public TipoTrabajoRegistroTiempoTrabajoNE()
            : base()
        {
            //Inicializo la acción en el constructor para que se realize automáticamente.
            this.Iniciar();
        }

        public TipoTrabajoRegistroTiempoTrabajo GetById(string strID)
        {
            TipoTrabajoRegistroTiempoTrabajo oEntidad = base.GetByID(strID);

            return oEntidad;
        }
        public List<TipoTrabajoRegistroTiempoTrabajo> GetAll()
        {
            // Unfiltered and unordered base load of all records, with no top limit.
            List<TipoTrabajoRegistroTiempoTrabajo> lTipoTrabajoRegistroTiempoTrabajo = base.GetAll();

            return lTipoTrabajoRegistroTiempoTrabajo;
        }
    }
}
