/*
 * Business class for AsistenciaIncidencia records: the constructor calls Iniciar, and a lookup by
 * ID and a filtered read both pass through to BaseNE.
 */
using System.Collections.Generic;
using BaseNegocio;
using Entidades;
namespace Negocio
{
    public class AsistenciaIncidenciaNE : BaseNE<AsistenciaIncidencia>
    {
        public AsistenciaIncidenciaNE()
            : base()
        {
            Iniciar();
        }
        public AsistenciaIncidencia GetByID(string strID)
        {
            AsistenciaIncidencia o = base.GetByID(strID);
            return o;
        }
        public List<AsistenciaIncidencia> GetAll(string strFiltro)
        {
            // Passes an empty order, so rows come in whatever order the base read returns.
            List<AsistenciaIncidencia> items = GetAll(strFiltro, "");
            return items;
        }
    }
}
