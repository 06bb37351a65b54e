/*
 * Extends BaseNE for RecogidaEquipamientoPropio; the constructor stores GetDataTable's result if
 * ArchivoDat.Ds exists and then calls Iniciar.
 */
using System;
using System.Data;
using BaseNegocio;
using Entidades;
using static GestorArchivos;
namespace Negocio
{
    public class RecogidaEquipamientoPropioNE : BaseNE<RecogidaEquipamientoPropio>
    {
        private DataTable dtRecogidaEquipamientoPropio;
        public RecogidaEquipamientoPropioNE()
        {
            try
            {
                // Skipping this leaves the field null, but construction still goes on to Iniciar.
                if (ArchivoDat.Ds != null)
                {
                    dtRecogidaEquipamientoPropio = GetDataTable();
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
