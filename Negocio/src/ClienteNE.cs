using BaseNegocio;
using Entidades;
using System;
using System.Collections.Generic;
using Datos;
using System.Threading.Tasks;
using static Negocio.Global;

namespace Negocio
{
    /// <summary>
    /// Customer reads delegated to the base class; each override only rethrows what the base
    /// throws.
    /// </summary>
    public class ClienteNE : BaseNE<Cliente>
    {
        public ClienteNE()
        {
            Iniciar();
        }

        public override Cliente GetByID(string strID)
        {
            try
            {
                Cliente pClass = base.GetByID(strID);
                return pClass;
            }
            catch (Exception ex)
            {

                // Rethrowing with "throw ex" resets the stack trace to this method, so errors
                // appear to originate here.
                throw ex;
            }
        }

        /// <summary>The client with the numeric id pIdCliente (completo as the other readers take it; a
        /// client has no parts of its own to load).</summary>
        public Cliente GetByIDCliente(int pIdCliente, bool completo = true)
        {
            return GetByID(pIdCliente.ToString());
        }

        public override async Task<Cliente> GetByIDAsync(string strID)
        {
            try
            {
                Cliente pClass = await base.GetByIDAsync(strID);
                return pClass;
            }
            catch (Exception ex)
            {

                throw ex;
            }
        }

        /// <summary>
        /// The intTop argument is passed through, so the synchronous list is limited the same way
        /// as the async overload.
        /// </summary>
        public override List<Cliente> GetAll(string pFiltro, string pOrden, int intTop = 0)
        {
            try
            {
                List<Cliente> objArray = base.GetAll(pFiltro, pOrden, intTop);
                return objArray;
            }
            catch (Exception ex)
            {

                throw ex;
            }
        }


        public override async Task<List<Cliente>> GetAllAsync(string pFiltro, string pOrden, int intTop = 0)
        {
            try
            {
                List<Cliente> objArray = await base.GetAllAsync(pFiltro, pOrden, intTop);
                return objArray;
            }
            catch (Exception ex)
            {

                throw ex;
            }
        }
    
        public bool Exists(string pId)
        {
            return GetByID(pId) != null;
        }
}
}
