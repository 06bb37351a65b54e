/*
 * Business class for TipoIncidencia records, offering a lookup by ID and an unfiltered read
 * through BaseNE.
 */
using System.Collections.Generic;
using BaseNegocio;
using Entidades;
namespace Negocio
{
    public class TipoIncidenciaNE : BaseNE<TipoIncidencia>
    {
        public TipoIncidenciaNE()
            : base()
        {
            Iniciar();
        }
        public TipoIncidencia GetById(string strID)
        {
            TipoIncidencia o = GetByID(strID);
            return o;
        }
        public List<TipoIncidencia> GetAll()
        {
            List<TipoIncidencia> items = GetAll("", "");
            return items;
        }
    }
}
