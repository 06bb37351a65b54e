/*
 * Business object for Almacen entities, set up through BaseNE's Iniciar.
 */
using BaseNegocio;
using Entidades;

namespace Negocio
{
    public class AlmacenNE : BaseNE<Almacen>
    {
        public AlmacenNE()
        {
            Iniciar();
        }

    }
}
