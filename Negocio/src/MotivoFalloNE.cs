/*
 * Business class for MotivoFallo records: a lookup by ID and an unfiltered, unordered read, both
 * through BaseNE.
 */
using System.Collections.Generic;
using BaseNegocio;
using Entidades;
namespace Negocio
{
    public class MotivoFalloNE : BaseNE<MotivoFallo>
    {
        public MotivoFalloNE()
            : base()
        {
            Iniciar();
        }
        public MotivoFallo GetById(string strID)
        {
            MotivoFallo o = GetByID(strID);
            return o;
        }
        public List<MotivoFallo> GetAll()
        {
            List<MotivoFallo> items = GetAll("", "");
            return items;
        }
    }
}
