using System.Collections.Generic;
using Datos;
using Entidades;

namespace Negocio
{
    /// <summary>
    /// Clase Negocio de Periodicidad.
    /// </summary>
    public class PeriodicidadNE : BaseNegocio.BaseNE<Periodicidad>
    {
        /// <summary>
        /// Iniciar runs in the constructor so the base service is prepared before GetById or GetAll
        /// can reach it.
        /// </summary>
        public PeriodicidadNE() { Iniciar(); }

        /// <summary>
        /// Obtiene un registro por su llave primaria generada en la bd.
        /// </summary>
        /// <param name="strID">Identificador del registro</param>
        /// <returns>Instancia de Periodicidad</returns>
        public Periodicidad GetById(string strID)
        {
            Periodicidad pertenece;
            // The lookup is handed to the base GetByID unchanged.
            pertenece = this.GetByID(strID);
            return pertenece;
        }


        /// <summary>
        ///  Trae todos los registros no borrados.
        /// </summary>
        /// <returns>Lista de Periodicidad</returns>
        public List<Periodicidad> GetAll()
        {
            List<Periodicidad> lstPertenece;
            // The empty strings and zero go to the base overload; the summary above says this
            // returns every record not deleted.
            lstPertenece = this.GetAll("", "", 0);
            return lstPertenece;
        }
    }
}
