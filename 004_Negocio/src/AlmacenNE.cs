using BaseNegocio;
using Entidades;
using GestorDatos;

namespace Negocio
{
    /// <summary>
    /// Uses only the behaviour inherited from BaseNE.
    /// </summary>
    public class AlmacenNE : BaseNE<Almacen>
    {
        public AlmacenNE()
        {
            Iniciar();
        }

    }
}
