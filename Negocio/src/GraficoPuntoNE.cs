/*
 * Reads GraficoPunto records through the base data layer once the constructor has called Iniciar.
 * It reads one record by an id passed straight to the base, or all of them unfiltered and
 * unordered.
 */
using System.Collections.Generic;
using Datos;
using Entidades;

namespace Negocio
{
    public class GraficoPuntoNE : BaseNegocio.BaseNE<GraficoPunto>
    {
        public GraficoPuntoNE()
        {
            Iniciar();
        }


        public GraficoPunto GetById(string strID)
        {

            GraficoPunto oEntidad = null;

            oEntidad = base.GetByID(strID);
            return oEntidad;


        }


        public List<GraficoPunto> GetAll()
        {

            List<GraficoPunto> lstEntidades = null;

            lstEntidades = base.GetAll("", "", 0);
            return lstEntidades;

        }
    }
}
