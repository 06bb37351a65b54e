using System;
using System.Collections.Generic;
using Entidades;

namespace Negocio
{
    /// <summary>
    /// Business access to the material lines of a daily attendance report.
    /// </summary>
    public class ParteDiarioAsistenciaMaterialNE : BaseNegocio.BaseNE<ParteDiarioAsistenciaMaterial>
    {
        /// <summary>
        /// Contructor de la clase
        /// </summary>
        public ParteDiarioAsistenciaMaterialNE()
        {
            // Iniciar el DataTable 
            this.Iniciar();
        }

        /// <summary>
        /// Obtener un registro por su identificador
        /// </summary>
        /// <param name="strID">Identificador del registro</param>
        public ParteDiarioAsistenciaMaterial GetByID(string strID)
        {
            // Hides the base GetByID and returns its result unchanged.
            ParteDiarioAsistenciaMaterial oParteDiarioAM = base.GetByID(strID);

            return oParteDiarioAM;
        }
        /// <summary>
        /// Obtener todos los Registros
        /// </summary>
        /// <returns>Listado de Registros</returns>

        public List<ParteDiarioAsistenciaMaterial> GetAll(string filtro = "", string orden = "")
        {
            // Passes the filter and order straight to the base; errors are rethrown.
            try
            {
                var ParteDiarioAsistenciaMaterial = base.GetAll(filtro,orden);

                return ParteDiarioAsistenciaMaterial;
            }
            catch (Exception exc)
            {
                throw exc;
            }
        }
    }
}
