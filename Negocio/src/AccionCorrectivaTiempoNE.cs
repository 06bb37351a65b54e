/*
 * Gives AccionCorrectivaTiempo the inherited BaseNE operations and calls Iniciar on construction.
 */
using BaseNegocio;
using Entidades;
using Datos;

namespace Negocio
{
    public  class AccionCorrectivaTiempoNE:BaseNE<AccionCorrectivaTiempo>
    {
        public AccionCorrectivaTiempoNE()
        {
            Iniciar();
        }
    }
}
