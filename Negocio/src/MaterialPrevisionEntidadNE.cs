/*
 * Gives plain access to detail forecast rows through the base data layer. Its GetAll always asks
 * the base with 0 as the top count, whatever intTop holds.
 */
using System.Collections.Generic;
using Datos;
using Entidades;

namespace Negocio
{
    public class MaterialPrevisionEntidadNE : BaseNegocio.BaseNE<MaterialPrevisionEntidad>
    {
        public MaterialPrevisionEntidadNE()
        {
            Iniciar();
        }

        public override List<MaterialPrevisionEntidad> GetAll(string filtro = "", string orden = "", int intTop = 0)
        {
            List<MaterialPrevisionEntidad> lstMaterialListados = base.GetAll(filtro, orden, 0);
            return lstMaterialListados;
        }
    }
}
