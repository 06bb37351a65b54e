/*
 * Reads predefined attribute values through the base class; AccionValorPredefinidoAtribNE2 loads
 * them by id.
 */
using Entidades;

namespace Negocio
{
    public class ValorPredefinidoAtribNE:BaseNegocio.BaseNE<ValorPredefinidoAtrib>
    {
        public ValorPredefinidoAtribNE() { this.Iniciar(); }
    }
}
