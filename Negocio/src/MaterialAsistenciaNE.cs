/*
 * Business class for MaterialAsistencia records, offering a lookup by ID and an unfiltered read
 * through BaseNE.
 */
using System.Collections.Generic;
using BaseNegocio;
using Entidades;
namespace Negocio
{
    public class MaterialAsistenciaNE : BaseNE<MaterialAsistencia>
    {
        public MaterialAsistenciaNE()
            : base()
        {
            Iniciar();
        }
        public MaterialAsistencia GetById(string strID)
        {
            MaterialAsistencia o = GetByID(strID);
            return o;
        }
        public List<MaterialAsistencia> GetAll()
        {
            // No filter and no order, so every row is returned.
            List<MaterialAsistencia> items = GetAll("", "");
            return items;
        }
    }
}
