/*
 * Wraps the base data layer for Area records. The constructor calls Iniciar before any lookup, and
 * each list read hands its filter and order to the base class with a top count of 0.
 */
using System;
using System.Collections.Generic;
using Datos;
using Entidades;
using System.Threading.Tasks;

namespace Negocio
{
    public class AreaNE : BaseNegocio.BaseNE<Area>
   {
       public AreaNE()
		{
			Iniciar();
	   }


       public Area GetById(string strID)
       {
           
               Area oArea = null;

               oArea = base.GetByID(strID);
               return oArea;

           
       }


       public List<Area> GetAll()
       {
           
               List<Area> lstAreas = null;

               lstAreas = base.GetAll("", "", 0);
               return lstAreas;
          
       }

       public async Task<List<Area>> GetAllAsync(string pFiltro = "", string pOrden = "", bool completo = true)
       {
           try
           {
               List<Area> lstAreas = null;
               
               lstAreas = await base.GetAllAsync(pFiltro,pOrden,0);
               return lstAreas;
            }catch(Exception ex)
           {
               // A failure whose message matches this exact null-key text is reported as the plain
               // message ErrorArea. Any other exception is rethrown unchanged.
               if (ex.Message == "Value cannot be null.\nParameter name: key")
               {
                   throw new Exception("ErrorArea");
               }
               throw ex;
           }
       }
   }
}
