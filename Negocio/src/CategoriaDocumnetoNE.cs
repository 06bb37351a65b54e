/*
 * Reads CategoriaDocumento records through the base data layer after the constructor's Iniciar
 * call. GetById passes the id straight to the base, and GetAll asks for every row with no filter
 * or order.
 */
using System.Collections.Generic;
using Datos;
using Entidades;

namespace Negocio
{
    public class CategoriaDocumnetoNE : BaseNegocio.BaseNE<CategoriaDocumento>
   {
       public CategoriaDocumnetoNE()
		{
			Iniciar();
	   }
       
      
       public CategoriaDocumento GetById(string strID)
       {
           
               CategoriaDocumento oCategoriaDocumento = null;

               oCategoriaDocumento = base.GetByID(strID);
               return oCategoriaDocumento;

           
       }


       public List<CategoriaDocumento> GetAll()
       {
           
               List<CategoriaDocumento> lstCategoriaDocumentos = null;

               lstCategoriaDocumentos = base.GetAll("", "", 0);
               return lstCategoriaDocumentos;

           
       }

      
   }
}
