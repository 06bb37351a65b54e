/*
 * Reads SAP_Config settings through BaseNE: the constructor runs Iniciar, GetByID and GetAll pass
 * their arguments to the base, and Get returns one settings record.
 */
using System.Collections.Generic;
using BaseNegocio;
using Datos;
using Entidades;

namespace Negocio
{
    public class SAP_ConfigNE : BaseNE<SAP_Config>
    {
        public SAP_ConfigNE()
        {
            this.Iniciar();
        }

        public override SAP_Config GetByID(string strID)
        {
            SAP_Config lEnt = base.GetByID(strID);
            return lEnt;
        }

        public override List<SAP_Config> GetAll(string pFiltro, string pOrden, int intTop = 0)
        {
            List<SAP_Config> lLista = base.GetAll(pFiltro, pOrden, intTop);
            return lLista;
        }

        public SAP_Config Get()
        {
            // Empty filter and order fetch all rows; callers get the first or null, so they must
            // handle a missing record.
            List<SAP_Config> lLista = base.GetAll("", "");
            if(lLista.Count > 0)
            {
                return lLista[0];
            }
            else
            {
                return null;
            }
        }
    }
}
