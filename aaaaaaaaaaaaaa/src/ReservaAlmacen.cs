using Android.App;
using Android.OS;

namespace aaaaaaaaaaaaaa
{
    /// <summary>
    /// The warehouse reservation, opened from its icon in Trabajos: it hosts Trabajos.ReservarAlmacen's
    /// dialog (dialog_reservar_equipo), where the technician picks an inventory centre, one of its
    /// systems or equipment types and the destination warehouse, then ticks the equipment to reserve
    /// in ListadoEquiposSustitucion (request 2005). The screen closes with the dialog.
    /// </summary>
    [Activity(Label = "Reserva de almacén")]
    public class ReservaAlmacen : Activity
    {
        protected override void OnCreate(Bundle bundle)
        {
            base.OnCreate(bundle);
            Consola.SetContext(this);

            Dialog dialogReservarEquipos = Trabajos.ReservarAlmacen(this);
            if (dialogReservarEquipos == null)
                Finish();
            else
                dialogReservarEquipos.DismissEvent += (s, e) => Finish();
        }
    }
}
