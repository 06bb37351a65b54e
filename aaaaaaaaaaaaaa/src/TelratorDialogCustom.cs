/*
 * Provides a dialog with the ThemeTranslucentNoTitleBar style that locks the host activity's
 * rotation while shown and releases it on close. A static single slot makes showing any instance
 * force-close the one shown before. Show replaces the slot occupant, themes known FlatButtons,
 * locks rotation and then displays the dialog. Dismiss releases the lock unless the close is
 * forced or NoQuitarFijacion is set, and the two listener setters release it at the moment they
 * are called.
 */
using System;
using System.Collections.Generic;

using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.Graphics.Drawables;
using Android.OS;
using Android.Runtime;
using Android.Text;
using Android.Views;
using Android.Widget;
using FlatUI;
using Datos;
using Negocio;

namespace aaaaaaaaaaaaaa
{
    public class TelratorDialogCustom : Dialog
    {
        Drawable icon;
        private Activity _activity;


        /// <summary>
        /// Separate from TelratorDialog's registry, so showing one of these never closes a
        /// TelratorDialog.
        /// </summary>
        private static Dictionary<int, TelratorDialogCustom> oDicDialogs = new Dictionary<int, TelratorDialogCustom>();

        /// <summary>
        /// Indica si el cierre del diálogo es forzado, los cierres forzados ocultan el diálogo pero no quitan la fijación de rotación.
        /// </summary>
        public bool CierreForzado = false;

        /// <summary>
        /// Indica si el cierre del diálogo disparará la petición de quitar la fijación de rotación.
        /// </summary>
        public bool NoQuitarFijacion = false;
        
        /// <summary>
        /// The cast throws for a context that is not an Activity, unlike in TelratorDialog.
        /// </summary>
        public TelratorDialogCustom(Context context) : base(context, Resource.Style.ThemeTranslucentNoTitleBar)
        {
            // Back presses and outside taps do not close this dialog.
            SetCancelable(false);
            SetCanceledOnTouchOutside(false);

            try
            {
                FlatButton oBtnCancelar = (FlatButton)FindViewById(Resource.Id.btnCancelFechaGasto);
                if (oBtnCancelar != null)
                {
                    oBtnCancelar.Theme = FlatUI.FlatUI.GetTheme(Global.Theme);
                }

                FlatButton oBtnAceptar1 = (FlatButton)FindViewById(Resource.Id.btnOkEditarFechasGasto);
                if (oBtnAceptar1 != null)
                {
                    oBtnAceptar1.Theme = FlatUI.FlatUI.GetTheme(Global.Theme);
                }

                FlatButton oBtnAceptar2 = (FlatButton)FindViewById(Resource.Id.buttonOkEditarFechaGasto);
                if (oBtnAceptar2 != null)
                {
                    oBtnAceptar2.Theme = FlatUI.FlatUI.GetTheme(Global.Theme);
                }

                FlatButton oButtonCancelarEditarComentarioGasto = (FlatButton)FindViewById(Resource.Id.buttonCancelarEditarComentarioGasto);
                if (oButtonCancelarEditarComentarioGasto != null)
                {
                    oButtonCancelarEditarComentarioGasto.Theme = FlatUI.FlatUI.GetTheme(Global.Theme);
                }

                FlatButton oButtonCancelarEditarParte = (FlatButton)FindViewById(Resource.Id.buttonCancelarParteTecnicoEditar);
                if (oButtonCancelarEditarParte != null)
                {
                    oButtonCancelarEditarParte.Theme = FlatUI.FlatUI.GetTheme(Global.Theme);
                }

                FlatButton oButtonOKEditarComentarioGasto = (FlatButton)FindViewById(Resource.Id.btnOkEditarMaterial);
                if (oButtonOKEditarComentarioGasto != null)
                {
                    oButtonOKEditarComentarioGasto.Theme = FlatUI.FlatUI.GetTheme(Global.Theme);
                }
            }
            catch (System.Exception e2)
            {
            }

            _activity = (Activity)context;

        }

        protected override void OnStart()
        {
            base.OnStart();
        }

        /// <summary>
        /// Unlike TelratorDialog, this releases the lock for any instance, with no type check. A
        /// forced close from Show keeps the lock for the dialog taking over.
        /// </summary>
        public override void Dismiss()
        {
            try
            {
                if (CierreForzado == false && NoQuitarFijacion == false)
                {
                    Global.QuitarFijacionRotacion(_activity);
                }
            }
            catch (Exception e)
            {
            }
            base.Dismiss();
        }

        /// <summary>
        /// For example, dialog A is shown, then B. A gets CierreForzado true and is dismissed
        /// without releasing the lock, the slot is cleared and then holds B. Showing A again while
        /// it occupies the slot dismisses and re-adds A itself.
        /// </summary>
        public override void Show()
        {
            try
            {
                // Key 1 is the single slot for all TelratorDialogCustom instances.
                if (oDicDialogs.ContainsKey(1) == true)
                {
                    TelratorDialogCustom old_dialog = oDicDialogs[1];
                    old_dialog.CierreForzado = true;
                    try
                    {
                        old_dialog.Dismiss();
                    }
                    catch (Exception e)
                    {

                    }
                    oDicDialogs.Clear();
                }

                // Reset because this instance may have been force-closed earlier and shown again;
                // otherwise its next Dismiss would keep the lock.
                CierreForzado = false;
                oDicDialogs.Add(1, this);


                // Themes whichever of these buttons exist in the current content; a missing button
                // is skipped.
                FlatButton oBtnCancelar = (FlatButton)FindViewById(Resource.Id.btnCancelFechaGasto);
                if (oBtnCancelar != null)
                {
                    oBtnCancelar.Theme = FlatUI.FlatUI.GetTheme(Global.Theme);
                }

                FlatButton oBtnAceptar1 = (FlatButton)FindViewById(Resource.Id.btnOkEditarFechasGasto);
                if (oBtnAceptar1 != null)
                {
                    oBtnAceptar1.Theme = FlatUI.FlatUI.GetTheme(Global.Theme);
                }

                FlatButton oBtnAceptar2 = (FlatButton)FindViewById(Resource.Id.buttonOkEditarFechaGasto);
                if (oBtnAceptar2 != null)
                {
                    oBtnAceptar2.Theme = FlatUI.FlatUI.GetTheme(Global.Theme);
                }

                FlatButton oButtonCancelarEditarComentarioGasto = (FlatButton)FindViewById(Resource.Id.buttonCancelarEditarComentarioGasto);
                if (oButtonCancelarEditarComentarioGasto != null)
                {
                    oButtonCancelarEditarComentarioGasto.Theme = FlatUI.FlatUI.GetTheme(Global.Theme);
                }

                FlatButton oButtonCancelarEditarParte = (FlatButton)FindViewById(Resource.Id.buttonCancelarParteTecnicoEditar);
                if (oButtonCancelarEditarParte != null)
                {
                    oButtonCancelarEditarParte.Theme = FlatUI.FlatUI.GetTheme(Global.Theme);
                }

                FlatButton oButtonCancelarEliminarHorario = (FlatButton)FindViewById(Resource.Id.btnOk);
                if (oButtonCancelarEliminarHorario != null)
                {
                    oButtonCancelarEliminarHorario.Theme = FlatUI.FlatUI.GetTheme(Global.Theme);
                }

                FlatButton oButtonOKEliminarHorario = (FlatButton)FindViewById(Resource.Id.btnCancelar);
                if (oButtonOKEliminarHorario != null)
                {
                    oButtonOKEliminarHorario.Theme = FlatUI.FlatUI.GetTheme(Global.Theme);
                }

                FlatButton oButtonOKEditarComentarioGasto = (FlatButton)FindViewById(Resource.Id.btnOkEditarMaterial);
                if (oButtonOKEditarComentarioGasto != null)
                {
                    oButtonOKEditarComentarioGasto.Theme = FlatUI.FlatUI.GetTheme(Global.Theme);
                }
            }
            catch (System.Exception e)
            {
            }


           try
            {
                // Lock failures are swallowed, so the dialog is still shown.
                Global.FijarRotacion(_activity);
            }
            catch (Exception e)
            {

            }
            
            // Not guarded, unlike TelratorDialog, so a failure here propagates to the caller.
            base.Show();
        }



        /// <summary>
        /// Releases the lock at the moment this setter is called, not when the dialog closes,
        /// unless CierreForzado is set. The listener argument is not handed to the base dialog.
        /// </summary>
        public override void SetOnDismissListener(IDialogInterfaceOnDismissListener dialogInterface)
        {
            
            try
            {
                if (CierreForzado == false)
                {
                    Global.QuitarFijacionRotacion(_activity);
                }
            }
            catch (Exception e)
            {
            }
        }

        /// <summary>
        /// Releases the lock immediately at call time, unless CierreForzado is set, and does not
        /// hand the cancel listener to the base dialog.
        /// </summary>
        public override void SetOnCancelListener(IDialogInterfaceOnCancelListener dialogInterface)
        {
           
            try
            {
                if (CierreForzado == false)
                {
                    Global.QuitarFijacionRotacion(_activity);
                }
            }
            catch (Exception e)
            {
            }
            
        }
        

    }
}
