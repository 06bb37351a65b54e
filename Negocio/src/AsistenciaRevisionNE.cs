/*
 * Business class for AsistenciaRevision records: the constructor calls Iniciar, and a lookup by ID
 * and a filtered read pass through to BaseNE.
 */
using System.Collections.Generic;
using BaseNegocio;
using Entidades;
namespace Negocio
{
    public class AsistenciaRevisionNE : BaseNE<AsistenciaRevision>
    {
        public AsistenciaRevisionNE()
            : base()
        {
            Iniciar();
        }
        public AsistenciaRevision GetByID(string strID)
        {
            AsistenciaRevision o = base.GetByID(strID);
            return o;
        }
        public List<AsistenciaRevision> GetAll(string strFiltro)
        {
            // Passes an empty order string to the two-argument base read.
            List<AsistenciaRevision> items = GetAll(strFiltro, "");
            return items;
        }
    }
}
