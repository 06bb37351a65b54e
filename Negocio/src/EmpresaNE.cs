/*
 * Reads Empresa records through the base data layer, by id or as a full list, either sync or
 * async. Both lists are sorted by Nombre ascending and have no filter.
 */
using System;
using System.Collections.Generic;
using Datos;
using Entidades;
using System.Threading.Tasks;
namespace Negocio
{
   public class EmpresaNE : BaseNegocio.BaseNE<Empresa>
   {
       public EmpresaNE()
		{
			Iniciar();
	   }
       
      
       public Empresa GetById(string strID)
       {
           try
           {
               Empresa oEmpresa = null;

               oEmpresa = base.GetByID(strID);
               return oEmpresa;
           }
           catch (Exception ex)
           {
               throw ex;
           }
       }


       public List<Empresa> GetAll()
       {
           try
           {
               List<Empresa> lstEmpresas = null;

               // The order text goes to the base as is. GetAllAsync uses the same Nombre ASC, so
               // both lists come back in the same order.
               lstEmpresas = base.GetAll("", "Nombre ASC", 0);
               return lstEmpresas;
           }catch(Exception ex)
           {
               throw ex;
           }
          
       }

       public async Task<List<Empresa>> GetAllAsync()
       {
           try
           {
               List<Empresa> lstEmpresas = null;

               lstEmpresas = await base.GetAllAsync("", "Nombre ASC", 0);
               return lstEmpresas;
           }
           catch (Exception ex)
           {
               throw ex;
           }

       }
   }
}
