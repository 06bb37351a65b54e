using System;
using System.Collections.Generic;
using Datos;
using Entidades;

namespace Negocio
{
    /// <summary>
    /// Business access to the technician hour entries of a daily attendance report.
    /// </summary>
    public class ParteDiarioAsistenciaTecnicoHorarioNE : BaseNegocio.BaseNE<ParteDiarioAsistenciaTecnicoHorario>
    {
        /// <summary>
        /// Contructor de la clase
        /// </summary>
        public ParteDiarioAsistenciaTecnicoHorarioNE()
        {
            // Iniciar el DataTable 
            this.Iniciar();
        }

        /// <summary>
        /// Obtener una entidad por su identificador
        /// </summary>
        /// <param name="strID">Identificador de la Entidad</param>
        public ParteDiarioAsistenciaTecnicoHorario GetByID(string strID)
        {
            // Hides the base GetByID and returns its result unchanged.
            ParteDiarioAsistenciaTecnicoHorario oParteDiarioAsistenciaTecnicoHorario = base.GetByID(strID);

            return oParteDiarioAsistenciaTecnicoHorario;
        }

        /// <summary>
        /// Obtiener todos los Registros
        /// </summary>
        /// <returns>Listado de Registros</returns>
        public List<ParteDiarioAsistenciaTecnicoHorario> GetAll(string filtro = "", string orden = "")
        {
            // Same filter and order as the base; exceptions go to the caller.
            try
            {
                var ParteDiarioAsistenciaTecnicoHorario = base.GetAll(filtro,orden);

                return ParteDiarioAsistenciaTecnicoHorario;
            }
            catch (Exception exc)
            {
                throw exc;
            }
        }
    }
}
