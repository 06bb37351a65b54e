/*
 * Reads GrupoTecnico records through the inherited BaseNE, adding typed wrappers for lookup by id,
 * for a filtered and ordered list, and for lookup by Codigo.
 */
using System;
using System.Collections.Generic;
using Entidades;

namespace Negocio
{
    public class GrupoTecnicoNE : BaseNegocio.BaseNE<GrupoTecnico>
    {
        
        public GrupoTecnicoNE()
        {
            Iniciar();
        }
        public GrupoTecnico GetByID(string strID)
        {
            GrupoTecnico oGrupoTecnico;
            oGrupoTecnico = (GrupoTecnico)base.GetByID(strID);
            return oGrupoTecnico;
        }

        /// <summary>
        /// Passes the filter and order to the base query; empty strings are the defaults.
        /// </summary>
        public List<GrupoTecnico> GetAll(string filtro = "", string orden = "")
        {
            try
            {
                List<GrupoTecnico> lstGrupoTecnicos = base.GetAll(filtro, orden, 0);

                return lstGrupoTecnicos;

            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        public GrupoTecnico GetByCodigo(string codigo="")
        {
            try
            {
                // Builds a Codigo filter with single quotes doubled, so a code containing a quote
                // stays one literal. Returns the first match, or null when nothing matches.
                List<GrupoTecnico> lstGrupoTecnicos = base.GetAll("Codigo='"+codigo.ToString().Replace("'", "''")+"'", "", 0);

                if (lstGrupoTecnicos.Count>0)
                {
                    return lstGrupoTecnicos[0];
                }
                else
                {
                    return null;
                }

                

            }
            catch (Exception ex)
            {
                throw ex;
            }
        }


    }
}
