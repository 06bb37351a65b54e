/*
 * Extends BaseNE for EntregaEquipamiento; the constructor caches GetDataTable's result when
 * ArchivoDat.Ds is set, then runs Iniciar.
 */
using System;
using System.Data;
using BaseNegocio;
using Entidades;
using static GestorArchivos;
namespace Negocio
{
    public class EntregaEquipamientoNE : BaseNE<EntregaEquipamiento>
    {
        /// <summary>
        /// Stays null if ArchivoDat.Ds was null at construction.
        /// </summary>
        private DataTable dtEntregaEquipamiento;
        public EntregaEquipamientoNE()
        {
            try
            {
                if (ArchivoDat.Ds != null)
                {
                    dtEntregaEquipamiento = GetDataTable();
                }
                Iniciar();
            }
            catch (Exception)
            {
                throw;
            }
        }
    }
}
