/*
 * Lets the user reopen a closed pickup or delivery by sending it back to the technician for
 * review. RegenerarRecogida shows a warning dialog. Accepting it starts a background task that
 * resets the record's state, closure, signature and client fields. The task saves the changes
 * locally and then calls DataProvider.GuardarGeneral. A continuation on the UI thread reloads the
 * form and reports the outcome. The shared bGuardando flag stops a second dialog from opening
 * while one is pending.
 */
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.OS;
using Android.Views;
using Android.Views.InputMethods;
using Android.Widget;
using Entidades;
using FlatUI;
using Java.Util;
using SignaturePad;
using System;
using System.Collections.Immutable;
using System.Data;
using System.Threading.Tasks;
using Environment = Android.OS.Environment;

namespace aaaaaaaaaaaaaa
{
    public partial class FichasRecogidaEntrega
    {
        /// <summary>
        /// Static, so every instance shares it. The same token is passed to both the background
        /// save and its UI continuation.
        /// </summary>
        static System.Threading.CancellationToken tokenTask;       
        /// <summary>
        /// Declared async void but awaits nothing. It returns as soon as the dialog is shown, and
        /// all the work happens in the button handlers.
        /// </summary>
        private async void RegenerarRecogida()
        {            
            Android.App.Dialog dialogConfirmacion = new Dialog(oActivity, Resource.Style.AppTheme);            
            dialogConfirmacion.SetContentView(Resource.Layout.dialogoConfirmacion);            
            TextView txtDescripcion = dialogConfirmacion.FindViewById<TextView>(Resource.Id.txtDescripcionConfirmacion);
            FlatButton btnAceptar = dialogConfirmacion.FindViewById<FlatButton>(Resource.Id.btnAceptarConfirmacion);
            FlatButton btnCancelar = dialogConfirmacion.FindViewById<FlatButton>(Resource.Id.btnCancelarConfirmacion);
            LinearLayout lnBotones = dialogConfirmacion.FindViewById<LinearLayout>(Resource.Id.lnBotones);
            LinearLayout lnBotonera = dialogConfirmacion.FindViewById<LinearLayout>(Resource.Id.lnBotonera);
            ImageView imgIcono = dialogConfirmacion.FindViewById<ImageView>(Resource.Id.imgIconoConfirmacion);
            TextView txtTituloDialogo = dialogConfirmacion.FindViewById<TextView>(Resource.Id.txtTituloDialogoConfirmacion);
            imgIcono.SetBackgroundResource(Resource.Drawable.warning_red);

            EditText txtDescripcionCondiciones = dialogConfirmacion.FindViewById<EditText>(Resource.Id.txtDescripcionCondiciones);
           
            // Shows the lnBotonera container and hides lnBotones, which selects the button layout
            // this dialog uses.
            lnBotonera.Visibility = ViewStates.Visible;
            lnBotones.Visibility = ViewStates.Gone;
            string mensaje_guardar = "";
            // While bGuardando is true a call does nothing, so repeated taps cannot stack dialogs.
            // The flag is set here and cleared by either button handler.
            if (bGuardando == false)
            {
                txtTituloDialogo.Text = "Atención";
                bGuardando = true;               
                // The text tells the user the state will become "En Proceso". That matches the
                // value 2 written to the state column below.
                txtDescripcion.Text = string.Format("!Atención!, Un trabajo debe volver a revisión por el técnico. Realice este proceso solo si es imprescindible. Al continuar el estado de la entrega pasará a \"En Proceso\"");                               
                btnAceptar.Click += (object sender, EventArgs e) =>
                {
                    try
                    {

                        IniciarTarea();
                        // Rotation is locked here and released by QuitarFijacionRotacion at the
                        // end of the UI continuation, so the two calls must stay paired.
                        Global.FijarRotacion(oActivity);
                        UIHelper.CrearProgressBar("Telrator", "Guardando, por favor espere...", 0);
                        Task.Factory.StartNew(() =>
                        {
                            try
                            {
                                DataRow oRow = null;
                                // tipoTrabajo 1 means a pickup (recogida). Any other value is
                                // treated as a delivery (entrega), both here and in the later
                                // branches.
                                if (tipoTrabajo == 1)
                                {
                                    oRow = oRecogidaNE.GetRecogida(IDPrincipal);
                                }
                                else
                                {
                                    oRow = oEntregaNE.GetEntrega(IDPrincipal);
                                }

                                // Called on the row before any field changes are made to it.
                                Global.GenerarIDSincroModificacion(oRow);

                                if (tipoTrabajo == 1)
                                {
                                    oRow.SetField<int>("IdObjEstadoRecogida", 2);
                                }
                                else
                                {
                                    oRow.SetField<int>("IdObjEstadoEntrega", 2);
                                }

                                // Undoes the closure: the closing date becomes DateTime.MinValue,
                                // both signatures and the client's DNI and name are cleared, the
                                // technician id becomes 0, and cerrada is set to 2.
                                oRow.SetField<DateTime>("fechacierre", DateTime.MinValue);
                                oRow.SetField<byte[]>("Firma", null);
                                oRow.SetField<byte[]>("FirmaCliente", null);
                                oRow.SetField<string>("dnicliente", "");
                                oRow.SetField<string>("nombreapellidoscliente", "");
                                oRow.SetField<int>("IdObjTecnico", 0);
                                oRow.SetField<byte>("cerrada", 2);
                                if (tipoTrabajo == 1)
                                {
                                    oRow.SetField<DateTime>("FechaEntregaPrevista", DateTime.MinValue);
                                }
                                // Dropping the captured signature points and image bytes keeps
                                // the form from showing or saving old signatures after the Firma
                                // columns have been set to null.
                                oPointsCliente = null;
                                oPointsTecnico = null;
                                firma_cliente = null;
                                firma_tecnico = null;
                                // Local changes are persisted first, and only then is
                                // GuardarGeneral called. The progress value and both error strings
                                // it fills in are never read.
                                Global.GuardarCambiosLocalesGeneralDirecto();

                                double pProgreso = 0;
                                string observacionerror = "", obserrorvacion_interna = "";
                                DataProvider.GuardarGeneral(ref pProgreso, ref observacionerror, ref obserrorvacion_interna);
                            }
                            catch (Exception ex)
                            {
                                // Any failure in the background block lands here. The continuation
                                // shows this message in place of the success toast.
                                mensaje_guardar = ex.Message;
                            }

                        }, tokenTask).ContinueWith(task =>
                        {
                            // The continuation does not run on the UI thread, so the progress bar,
                            // form reload and toasts are marshalled with RunOnUiThread.
                            oActivity.RunOnUiThread(() =>
                            {                                
                                UIHelper.FinalizarProgressBar();
                                // Reloads the form from the data so it shows the reopened state.
                                CargarFichaDatosRecogidaEntrega(null);
                                // An error message takes priority. Otherwise the success text
                                // depends on tipoTrabajo, with 1 giving the pickup wording.
                                if (!string.IsNullOrEmpty(mensaje_guardar))
                                {
                                    Toast.MakeText(oActivity, mensaje_guardar, ToastLength.Long).Show();
                                }
                                else if (tipoTrabajo == 1)
                                {
                                    Toast.MakeText(oActivity, "La recogida se re abrio correctamente", ToastLength.Short).Show();
                                }
                                else
                                {
                                    Toast.MakeText(oActivity, "La entrega se re abrio correctamente", ToastLength.Short).Show();
                                }

                                Global.QuitarFijacionRotacion(oActivity);

                            });
                        }, tokenTask);
                        // Closes the dialog right after the save is scheduled, without waiting for
                        // it to finish.
                        dialogConfirmacion.Dismiss();

                    }
                    catch (Exception ex)
                    {
                        Consola.MostrarError(ex.Message, ex.TargetSite.Name);
                    }
                    // Runs when the Accept handler returns, which is after the task is only
                    // scheduled. The flag is cleared even if the save is still running.
                    bGuardando = false;
                };
                btnCancelar.Click += (object sender, EventArgs e) =>
                {
                    // Cancelling clears the flag so the dialog can be opened again.
                    bGuardando = false;
                    dialogConfirmacion.Dismiss();
                };
                dialogConfirmacion.Show();
            }            
        }        
    }
}
