/*
 * Business class over AccionIncidencia records; its only code is a constructor that calls the base
 * Iniciar.
 */
using BaseNegocio;
using Entidades;
namespace Negocio
{
    public class AccionIncidenciaNE : BaseNegocio.BaseNE<Entidades.AccionIncidencia>
    {
        public AccionIncidenciaNE()
            : base()
        {
            Iniciar();
        }
    }
}
