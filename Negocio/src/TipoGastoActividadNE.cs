/*
 * Binds TipoGastoActividad to BaseNE, adding only a constructor that calls Iniciar.
 */
using z = System.Linq.Expressions;
using BaseNegocio;

using Entidades;
namespace Negocio
{
    public class TipoGastoActividadNE : BaseNE<TipoGastoActividad>
    {
        public TipoGastoActividadNE()
            : base()
        {
            this.Iniciar();
        }
    }
}
