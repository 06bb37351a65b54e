/*
 * Gives ResultadoRevisionAccionCorrectiva the inherited BaseNE operations and calls Iniciar on
 * construction.
 */
using BaseNegocio;
using Entidades;
using Datos;

namespace Negocio
{
    public  class ResultadoRevisionAccionCorrectivaNE:BaseNE<ResultadoRevisionAccionCorrectiva>
    {
        public ResultadoRevisionAccionCorrectivaNE()
        {
            Iniciar();
        }
    }
}
