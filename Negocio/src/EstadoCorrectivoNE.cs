/*
 * Gives EstadoCorrectivo the inherited BaseNE operations and calls Iniciar on construction.
 */
using Entidades;
using BaseNegocio;

namespace Negocio
{
    public class EstadoCorrectivoNE : BaseNE<EstadoCorrectivo>
    {
         
        public EstadoCorrectivoNE()
        {
            Iniciar();
        }
    }
}
