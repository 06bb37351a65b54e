/*
 * An internal class holding only an empty parameterless constructor.
 */
using Datos;
namespace Entidades
{
    class IntervencionPlanificadaTecnico
    {
        public IntervencionPlanificadaTecnico()
        { }
    }
}
