/*
 * Business class for TipoAccionIncidencia records, with a lookup by ID, an unfiltered read and a
 * lookup of the default type.
 */
using System.Collections.Generic;
using BaseNegocio;
using Entidades;
namespace Negocio
{
    public class TipoAccionIncidenciaNE : BaseNE<TipoAccionIncidencia>
    {
        public TipoAccionIncidenciaNE()
            : base()
        {
            Iniciar();
        }
        public TipoAccionIncidencia GetById(string strID)
        {
            TipoAccionIncidencia o = GetByID(strID);
            return o;
        }
        public List<TipoAccionIncidencia> GetAll()
        {
            List<TipoAccionIncidencia> items = GetAll("", "");
            return items;
        }
        public TipoAccionIncidencia GetTipoPorDefecto()
        {
            // Returns the first type with pordefecto=1, or null when no type has that flag.
            List<TipoAccionIncidencia> items = GetAll("pordefecto=1");
            if (items.Count > 0)
            {
                return items[0];
            }
            return null;
        }
    }
}
