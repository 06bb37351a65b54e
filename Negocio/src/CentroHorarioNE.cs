/*
 * Gives access to centre schedules (CentroHorario) through BaseNE, and its GetByID only passes the
 * call on to the base lookup.
 */
using System;
using Datos;
using Entidades;

namespace Negocio
{
    public class CentroHorarioNE : BaseNegocio.BaseNE<Entidades.CentroHorario>
    {
        public CentroHorarioNE()
            : base()
        {
            this.Iniciar();
        }


        /// <summary>
        /// Obtiener horario por codigo
        /// </summary>
        /// <param name="strID">Id. Horario</param>
        /// <returns>Entidad Horario</returns>
        public override CentroHorario GetByID(string strID)
        {
            try
            {
                // Returns whatever the base lookup gives, including its result for an unknown id,
                // and any error reaches the caller.
                var oHorario = base.GetByID(strID);

                return oHorario;
            }
            catch (Exception exc)
            {
                throw exc;
            }
        }


    }
}
