/*
 * Extends BaseNE for TallerEquipamiento, caching a table from GetDataTable when ArchivoDat.Ds is
 * set before calling Iniciar.
 */
using System;
using System.Data;
using BaseNegocio;
using Entidades;
using static GestorArchivos;
namespace Negocio
{
    public class TallerEquipamientoNE : BaseNE<TallerEquipamiento>
    {
        private DataTable dtTallerEquipamiento;
        public TallerEquipamientoNE()
        {
            try
            {
                if (ArchivoDat.Ds != null)
                {
                    dtTallerEquipamiento = GetDataTable();
                }
                Iniciar();
            }
            catch (Exception)
            {
                // Any exception from GetDataTable or Iniciar reaches the caller unchanged.
                throw;
            }
        }
    }
}
