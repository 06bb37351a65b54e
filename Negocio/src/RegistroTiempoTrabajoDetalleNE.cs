using System;
using System.Data;
using BaseNegocio;
using Entidades;
using static GestorArchivos;

namespace Negocio
{
    /// <summary>
    /// Clase Negocio de la tabla RegistroTiempoTrabajoDetalle
    /// </summary>
    public class RegistroTiempoTrabajoDetalleNE : BaseNE<RegistroTiempoTrabajoDetalle>
    {

        private DataTable dtRegistroTiempoTrabajoDetalle;
        private ConfigApp oConfig;
        private ConfigNE oConfigNE = new ConfigNE();

        /// <summary>
        /// constructor de de la clase
        /// </summary>
        public RegistroTiempoTrabajoDetalleNE()
        {
            // Any exception here is passed on to the caller, so a failed start does not leave
            // the object built but possibly uninitialized.
            try
            {
                // The table and configuration are loaded only when the data file's dataset exists;
                // otherwise both stay null, and Iniciar still runs.
                if (ArchivoDat.Ds != null)
                {
                    dtRegistroTiempoTrabajoDetalle = this.GetDataTable();
                    oConfig = oConfigNE.Get();
                }
                this.Iniciar();
            }
            catch (Exception){ throw; }
        }
    }
}
