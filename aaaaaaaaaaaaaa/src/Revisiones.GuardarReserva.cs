/*
 * Saves an equipment reservation. On a background task it stores one tracking record per id for
 * the given warehouse and equipment type, then calls DataProvider.GuardarGeneral. A continuation
 * on the UI thread shows a success or failure message. It then restores the screen state: progress
 * bar, sincronizando flag, GPS timer and sync task.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Android.App;
using Android.Content.PM;
using Android.Locations;
using Datos;
using Entidades;
using Negocio;
using BaseNegocio;

namespace aaaaaaaaaaaaaa
{
	public partial class Revisiones : Activity, ILocationListener
	{
        private void guardarReserva(IList<string> pListIds, int IdAlmacen, int IdTipoEquipamiento)
        {
            // Any exception inside this task faults it, and the continuation turns that into the
            // failure message.
            Task.Run(() =>
            {
                var oTrackingEquipamientoNE = new TrackingEquipamientoNE();
                new EquipamientoGeneralNE();
                foreach (var id in pListIds)
                {
                    TrackingEquipamiento o = new TrackingEquipamiento();
                    o.FechaRegistro = DateTime.Now.ToDMY();
                    o.IdObjAlmacen = IdAlmacen;
                    o.IdObjCentro = 0;
                    o.IdObjTecnico = DataProvider.IdObjTecnico;
                    o.IdObjTipoEquipamiento = IdTipoEquipamiento;
                    o.EnTaller = 0;
                    // A non-numeric id makes Convert.ToInt32 throw, which ends the loop; records
                    // saved for earlier ids stay saved.
                    o.IdObjEquipamiento = Convert.ToInt32(id);
                    oTrackingEquipamientoNE.Guardar(ref o, false, true);
                }

                string pVectorCampos = "";
                string pVectorId = "";
                double pPorcentaje = 0d;
                // The device id is read from the device only when still empty, so that it is set
                // before GuardarGeneral runs.
                if (Sincronizacion.SyncroServiceCliente.DeviceID == "")
                {
                    Sincronizacion.SyncroServiceCliente.DeviceID = Global.getDeviceID(this);
                }

                DataProvider.GuardarGeneral(ref pPorcentaje, ref pVectorCampos, ref pVectorId);
            }).ContinueWith(task =>
            {
                // ContinueWith gives no UI context here, so the message and state reset are
                // marshalled with RunOnUiThread.
                RunOnUiThread(() =>
                {
                    try
                    {
                        if (task.IsFaulted)
                            Consola.MostrarMensaje("No se pudo registrar la reserva de los equipos: " + task.Exception.GetBaseException().Message, "", 0, true, false, false, false);
                        else
                            Consola.MostrarMensaje("La reserva de los equipos se registro correctamente", "", 0, true, false, false, false);
                    }
                    catch (Exception)
                    {
                    }
                    finally
                    {
                        // This runs even if showing the message throws, so the sincronizando flag
                        // and the timer are always restored.
                        FinalizarProgressBar();
                        sincronizando = false;
                        SincroTimerGPS.Activado = true;
                        Global.QuitarFijacionRotacion(this);
                        Global.FinalizarTareaSincronizacion();
                    }
                });
            }) ;
         
        }
    }

    /// <summary>
    /// Deriving from Java.Lang.Object lets instances be handed to Android APIs that expect Java
    /// objects.
    /// </summary>
    public class GrupoZona : Java.Lang.Object
    {
        public int ID;
        public RevisionPlanificadaTecnico Cabecera;
        public Zona Zona;
        public List<ZonaDetalleRevision> ListDetalle;
        public GrupoEquipamiento GrupoEquipamiento;
    }
}
