/*
 * Reads the NAVISION_MasterMind_Config settings through the generic BaseNE layer. The constructor
 * runs the base Iniciar setup, GetByID and GetAll call the matching base methods, and Get treats
 * the stored rows as one settings record.
 */
using System.Collections.Generic;
using BaseNegocio;
using Datos;
using Entidades;

namespace Negocio
{
    public class NAVISION_MasterMind_ConfigNE : BaseNE<NAVISION_MasterMind_Config>
    {
        public NAVISION_MasterMind_ConfigNE()
        {
            this.Iniciar();
        }

        public override NAVISION_MasterMind_Config GetByID(string strID)
        {
            NAVISION_MasterMind_Config lEnt = base.GetByID(strID);
            return lEnt;
        }

        public override List<NAVISION_MasterMind_Config> GetAll(string pFiltro, string pOrden, int intTop = 0)
        {
            List<NAVISION_MasterMind_Config> lLista = base.GetAll(pFiltro, pOrden);
            return lLista;
        }

        public NAVISION_MasterMind_Config Get()
        {
            // Empty filter and order strings ask the base for every row; the first row returned is
            // used, and null comes back when there are none.
            List<NAVISION_MasterMind_Config> lLista = base.GetAll("", "");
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
