/*
 * Gives Severidad the inherited BaseNE operations and calls Iniciar on construction.
 */
using Entidades;


namespace Negocio
{
    public  class SeveridadNE : BaseNegocio.BaseNE<Severidad>
    {
         
        public SeveridadNE()
        {
            Iniciar();

        }

       
        
         }

}
