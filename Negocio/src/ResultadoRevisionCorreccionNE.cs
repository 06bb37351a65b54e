/*
 * Business object for ResultadoRevisionCorreccion entities, set up through BaseNE's Iniciar.
 */
using BaseNegocio;
using Entidades;
using Negocio;

namespace Negocio
{
    public class ResultadoRevisionCorreccionNE : BaseNE<ResultadoRevisionCorreccion>
    {
        public ResultadoRevisionCorreccionNE()
        {
            Iniciar();
        }
    }
}
