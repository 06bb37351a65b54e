/*
 * Tells where an equipment is now, using its tracking history. The constructor takes the tracking
 * table only if the shared ArchivoDat dataset is loaded, and then calls Iniciar. EstaEnAlmacen and
 * EstaEnCentro both read the equipment's row with the latest fecharegistro and treat null fields
 * as 0. An equipment counts as in a warehouse or a centre only when that one place is set on the
 * latest row and the workshop flag is 0. An equipment with no history is in neither.
 */
using BaseNegocio;
using Entidades;
using System;
using System.Data;
using System.Linq;

namespace Negocio
{
    public class TrackingEquipamientoNE : BaseNE<TrackingEquipamiento>
    {
        /// <summary>
        /// This stays null when the dataset was not loaded at construction. Both queries then throw
        /// on Select, and the exception is rethrown to the caller.
        /// </summary>
        private DataTable dtTrackingEquipamiento;
        public TrackingEquipamientoNE()
        {
            try
            {
                if (GestorArchivos.ArchivoDat.Ds != null)
                {
                    dtTrackingEquipamiento = GetDataTable();
                }
                Iniciar();
            }
            catch (Exception)
            {
                throw;
            }
        }
   

        public bool EstaEnAlmacen(int IdEquipo, int IdAlmacen)
        {
            bool devolver = false;
            try
            {
                DataRow drEquipoLast = null;
                // Sorting by fecharegistro in descending order puts the latest record first, so
                // older rows never affect the answer.
                DataRow[] drEquipoLasts = dtTrackingEquipamiento.Select("IdObjEquipamiento=" + IdEquipo.ToString(), "fecharegistro DESC");
                if (drEquipoLasts.Length > 0)
                {
                    drEquipoLast = drEquipoLasts[0];
                }
                if (drEquipoLast != null)
                {


                    byte intEnTallerDr = 0;
                    if (drEquipoLast["EnTaller"] != DBNull.Value)
                    {
                        // EnTaller is read as a byte, so a column stored as another type throws
                        // here, and the exception reaches the caller.
                        intEnTallerDr = (byte)drEquipoLast["EnTaller"];
                    }
                    int intIdAlmacenDr = 0;
                    if (drEquipoLast["IdObjAlmacen"] != DBNull.Value)
                    {
                        intIdAlmacenDr = (int)drEquipoLast["IdObjAlmacen"];
                    }
                    int intIdCentroDr = 0;
                    if (drEquipoLast["IdObjCentro"] != DBNull.Value)
                    {
                        intIdCentroDr = (int)drEquipoLast["IdObjCentro"];
                    }

                    // Example: a latest row with IdObjAlmacen 3 and null EnTaller and IdObjCentro
                    // gives true for IdAlmacen 3. Calling with 0 is true when all three fields of
                    // the latest row are unset.
                    if (intIdAlmacenDr == IdAlmacen && intEnTallerDr == 0 && intIdCentroDr == 0)
                    {
                        devolver = true;
                    }
                }
                return devolver;
            }

            catch (Exception exc)
            {
                throw exc;
            }
        }

        public bool EstaEnCentro(int IdEquipo, int IdCentro)
        {
            bool devolver = false;
            try
            {
                DataRow drEquipoLast = null;
                DataRow[] drEquipoLasts = dtTrackingEquipamiento.Select("IdObjEquipamiento=" + IdEquipo.ToString(), "fecharegistro DESC");
                if (drEquipoLasts.Length > 0)
                {
                    drEquipoLast = drEquipoLasts[0];
                }
                if (drEquipoLast != null)
                {


                    byte intEnTallerDr = 0;
                    if (drEquipoLast["EnTaller"] != DBNull.Value)
                    {
                        intEnTallerDr = (byte)drEquipoLast["EnTaller"];
                    }
                    int intIdAlmacenDr = 0;
                    if (drEquipoLast["IdObjAlmacen"] != DBNull.Value)
                    {
                        intIdAlmacenDr = (int)drEquipoLast["IdObjAlmacen"];
                    }
                    int intIdCentroDr = 0;
                    if (drEquipoLast["IdObjCentro"] != DBNull.Value)
                    {
                        intIdCentroDr = (int)drEquipoLast["IdObjCentro"];
                    }

                    // As in EstaEnAlmacen, calling with IdCentro 0 returns true when the latest
                    // row has all three fields unset.
                    if (intIdAlmacenDr == 0 && intEnTallerDr == 0 && intIdCentroDr == IdCentro)
                    {
                        devolver = true;
                    }
                }
                return devolver;
            }

            catch (Exception exc)
            {
                throw exc;
            }
        }

    }
}
