/*
 * Extends BaseNE for RecogidaEquipamiento; construction caches a table from GetDataTable when
 * ArchivoDat.Ds is set and then calls Iniciar in every case.
 */
using System;
using System.Data;
using BaseNegocio;
using Entidades;
using static GestorArchivos;
namespace Negocio
{
    public class RecogidaEquipamientoNE:BaseNE<RecogidaEquipamiento>
    {
        private DataTable dtRecogidaEquipamiento;
        public RecogidaEquipamientoNE()
        {
            try
            {
                if (ArchivoDat.Ds != null)
                {
                    dtRecogidaEquipamiento = GetDataTable();                    
                }
                Iniciar();
            }
            catch (Exception)
            {
                // A bare throw rethrows any failure with its original stack trace intact.
                throw;
            }
        }
    }
}
