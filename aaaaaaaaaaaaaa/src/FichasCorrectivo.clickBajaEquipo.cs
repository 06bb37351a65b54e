/*
 * Guards the equipment decommission button, then chains two dialogs: a confirmation, and inside
 * its accept handler a non-cancelable reason prompt whose accept runs the removal and refresh
 * helpers in sequence.
 */
using System;
using Android.App;
using Android.Widget;

namespace aaaaaaaaaaaaaa
{
    public partial class FichasCorrectivo
    {
        /// <summary>
        /// Removes the selected equipment of the order, with its reason: the confirmation, then the
        /// reason (EliminarEquipoConMotivo retires the equipment, ActualizarEquiposTrasBaja shows the
        /// list again, CancelarMotivoBajaEquipamiento closes both dialogs).
        /// </summary>
        public void clickBajaEquipo(object sender, EventArgs ev)
        {
            // A missing adapter and a missing selection both give 0, so both get the same "select
            // an equipment" message.
            int idEquipamiento = oEquiposAdapter == null ? 0 : oEquiposAdapter.getSelectedId();
            if (idEquipamiento == 0)
            {
                Consola.MostrarMensaje("Seleccione el equipo a dar de baja", "", 0, true, false, false, false);
                return;
            }

            // An equipment is decommissioned once within the order.
            if (oAccionCorrectivaNE.TieneBajaEquipo(IDPrincipal, idEquipamiento))
            {
                Consola.MostrarMensaje("El equipo seleccionado ya se encuentra dado de baja", "Telrator", 0, true, false, false, false);
                return;
            }

            Dialog dialogConfirmacion = new TelratorDialog(oActivity, (int)TelratorDialog.TipoDialogo.Cualquiera);
            dialogConfirmacion.SetTitle("Eliminar");
            dialogConfirmacion.SetCancelable(true);
            dialogConfirmacion.SetContentView(Resource.Layout.FichaConfirmacionQuitar);
            dialogConfirmacion.FindViewById<TextView>(Resource.Id.tvFichaConfirmacionQuitarDato).Text = "¿Seguro quiere dar de baja el equipo seleccionado?";
            // Cancelling the confirmation just closes it. The reason dialog is only built when
            // Aceptar is pressed.
            dialogConfirmacion.FindViewById<Button>(Resource.Id.bt_dialogFDPibe_cancelar).Click += (a, b) => dialogConfirmacion.Dismiss();
            dialogConfirmacion.FindViewById<Button>(Resource.Id.bt_dialogFDPibe_aceptar).Click += (a, b) =>
            {
                Dialog dialogMotivoBajaEquipamiento = new TelratorDialog(oActivity, (int)TelratorDialog.TipoDialogo.Cualquiera);
                dialogMotivoBajaEquipamiento.SetTitle("Motivo de la baja");
                // Not cancelable, so the back key cannot leave the reason prompt open-ended; only
                // its two buttons close it.
                dialogMotivoBajaEquipamiento.SetCancelable(false);
                dialogMotivoBajaEquipamiento.SetContentView(Resource.Layout.DialogoTexto);
                EditText txtMotivo = dialogMotivoBajaEquipamiento.FindViewById<EditText>(Resource.Id.txtTextoDialogo);
                dialogMotivoBajaEquipamiento.FindViewById<Button>(Resource.Id.btnCancelarDialogo).Click += (c, d) => CancelarMotivoBajaEquipamiento(dialogMotivoBajaEquipamiento, dialogConfirmacion);
                dialogMotivoBajaEquipamiento.FindViewById<Button>(Resource.Id.btnAceptar).Click += (c, d) =>
                {
                    bool bResultadoGuardar = false;
                    string mensaje_eliminar = "";
                    // The reason text is passed as typed, even when empty. The progress bar is
                    // raised before the removal starts.
                    UIHelper.CrearProgressBar("Telrator", "Dando de baja el equipo, por favor espere...", 2, false, false, "Ocultar", false);
                    // EliminarEquipoConMotivo fills bResultadoGuardar and mensaje_eliminar through
                    // ref, and ActualizarEquiposTrasBaja reads them next, so the order matters.
                    // The first call gets the confirmation dialog and the second the reason
                    // dialog.
                    EliminarEquipoConMotivo(dialogConfirmacion, idEquipamiento, txtMotivo.Text, ref bResultadoGuardar, ref mensaje_eliminar);
                    ActualizarEquiposTrasBaja(dialogMotivoBajaEquipamiento, bResultadoGuardar, mensaje_eliminar);
                };
                dialogMotivoBajaEquipamiento.Show();
            };
            dialogConfirmacion.Show();
        }
    }
}
