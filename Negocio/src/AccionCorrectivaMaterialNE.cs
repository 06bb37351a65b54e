/*
 * Business class for AccionCorrectivaMaterial whose constructor only runs the base Iniciar.
 */
using BaseNegocio;
using Entidades;

namespace Negocio
{
    public class AccionCorrectivaMaterialNE : BaseNE<AccionCorrectivaMaterial>
    {
      

        public AccionCorrectivaMaterialNE()
        {
            Iniciar();
        }

    }
}
