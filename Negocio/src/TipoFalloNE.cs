/*
 * Business class for TipoFallo records, offering a lookup by ID and an unfiltered read through
 * BaseNE.
 */
using System.Collections.Generic;
using BaseNegocio;
using Entidades;
namespace Negocio
{
    public class TipoFalloNE : BaseNE<TipoFallo>
    {
        public TipoFalloNE()
            : base()
        {
            Iniciar();
        }
        public TipoFallo GetById(string strID)
        {
            TipoFallo o = GetByID(strID);
            return o;
        }
        public List<TipoFallo> GetAll()
        {
            List<TipoFallo> items = GetAll("", "");
            return items;
        }
    }
}
