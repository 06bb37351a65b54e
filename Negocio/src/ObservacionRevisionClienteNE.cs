/*
 * Reads customer observations on revisions through the base class, with no extra logic.
 */
using Entidades;

namespace Negocio
{
    public class ObservacionRevisionClienteNE:BaseNegocio.BaseNE<ObservacionRevisionCliente>
    {
        public ObservacionRevisionClienteNE() { this.Iniciar(); }
    }
}
