/*
 * Business class for AccionCorrectivaEquipamientoImagen whose constructor only runs the base
 * Iniciar.
 */
using BaseNegocio;
using Entidades;

namespace Negocio
{
    public class AccionCorrectivaEquipamientoImagenNE : BaseNE<AccionCorrectivaEquipamientoImagen>
    {
        public AccionCorrectivaEquipamientoImagenNE()
        {
            Iniciar();
        }
    }
}
