/*
 * Thin layer over BaseNE for equipment groups: GetByID and GetAll forward to the base with 0 as
 * intTop, and GetByCodigo looks up one group by its code within a centre.
 */
using Data;
using Entidades;
using BaseNegocio;
using System;
using System.Collections.Generic;
using Datos;


namespace Negocio
{
    public class GrupoEquipamientoNE : BaseNE<GrupoEquipamiento>
    {
        public GrupoEquipamientoNE()
            : base()
        {
            this.Iniciar();
        }

        public GrupoEquipamiento GetByID(string strID)
        {
            GrupoEquipamiento obj = base.GetByID(strID);
            return obj;
        }


        public List<GrupoEquipamiento> GetAll(string filtro = "", string orden = "")
        {
            try
            {
                List<GrupoEquipamiento> tc1 = base.GetAll(filtro, orden ,0);
                return tc1;
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Single quotes in codigo are doubled for the filter expression, so code A'1 in centre 5
        /// gives Codigo='A''1' and IdObjCentro=5. Returns the first match in the base list's order,
        /// or null when nothing matches.
        /// </summary>
        public GrupoEquipamiento GetByCodigo(string codigo, int idCentro)
        {
            try
            {
                List<GrupoEquipamiento> tc1 = base.GetAll("Codigo='" + codigo.ToString().Replace("'", "''") + "' and IdObjCentro=" + idCentro.ToString(), "", 0);
                if (tc1.Count > 0)
                {
                    return tc1[0];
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
