/*
 * Business class for TipoGastoIntervencion records: a lookup by ID and an unfiltered, unordered
 * read, both through BaseNE.
 */
using System.Collections.Generic;
using BaseNegocio;
using Entidades;
namespace Negocio
{
    public class TipoGastoIntervencionNE : BaseNE<TipoGastoIntervencion>
    {
        public TipoGastoIntervencionNE()
            : base()
        {
            Iniciar();
        }
        public TipoGastoIntervencion GetById(string strID)
        {
            TipoGastoIntervencion o = GetByID(strID);
            return o;
        }
        public List<TipoGastoIntervencion> GetAll()
        {
            List<TipoGastoIntervencion> items = GetAll("", "");
            return items;
        }
    }
}
