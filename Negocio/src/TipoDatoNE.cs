/*
 * Business-layer class for TipoDato whose constructor only calls Iniciar, adding no methods.
 */
using Entidades;

namespace Negocio
{
    internal class TipoDatoNE : BaseNegocio.BaseNE<TipoDato>
    {
        #region Constructors methods
        public TipoDatoNE()
            : base()
        {
            Iniciar();
        }
        #endregion
    }
}
