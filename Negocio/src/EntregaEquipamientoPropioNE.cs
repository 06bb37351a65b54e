/*
 * Extends BaseNE for EntregaEquipamientoPropio, fetching its table through GetDataTable only when
 * ArchivoDat.Ds is non-null, then calling Iniciar.
 */
using System;
using System.Data;
using BaseNegocio;
using Entidades;
using static GestorArchivos;
namespace Negocio
{
    public class EntregaEquipamientoPropioNE : BaseNE<EntregaEquipamientoPropio>
    {
        private DataTable dtEntregaEquipamientoPropio;
        public EntregaEquipamientoPropioNE()
        {
            try
            {
                if (ArchivoDat.Ds != null)
                {
                    dtEntregaEquipamientoPropio = GetDataTable();
                }
                // Iniciar runs even when no table was fetched.
                Iniciar();
            }
            catch (Exception)
            {
                throw;
            }
        }
    }
}
