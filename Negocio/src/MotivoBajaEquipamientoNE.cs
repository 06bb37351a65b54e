/*
 * Business object for MotivoBajaEquipamiento entities; construction runs the base Iniciar.
 */
using BaseNegocio;
using Entidades;

namespace Negocio
{
    public class MotivoBajaEquipamientoNE : BaseNE<MotivoBajaEquipamiento>
    {
        public MotivoBajaEquipamientoNE() : base()
        {
            Iniciar();

        }
    }

}
