/*
 * Provides a dialog that locks the host activity's screen rotation while shown and asks Global to
 * release it on close. A static registry closes the previously shown dialog of the same type when
 * a new one is shown, and known FlatButtons get the app theme. Show registers the dialog, themes
 * the buttons, locks rotation and then displays it. Dismiss, under further conditions, and the
 * EscuchaFijacion wrapper around caller listeners release the lock unless CierreForzado is set. A
 * forced close happens when the registry replaces a dialog, so the lock stays for its successor.
 * The Lectura type asks for confirmation on back.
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
    public class TelratorDialog : Dialog
    {
        /// <summary>
        /// The values start at 1 and double as registry keys in Show. Cualquiera is the default and
        /// the only type whose Dismiss releases the rotation lock itself.
        /// </summary>
        public enum TipoDialogo
        {
            Cualquiera = 1,
            EditarComentarioGasto =2,
            EditarFechaGasto = 3,
            EliminarDocumentoGasto = 4,
            EditarParteTecnico = 5,
            EditarParteHorario = 6,
            EliminarParteTecnico = 7,
            EliminarParteHorario = 8,
            EditarParteMaterial = 9,
            FechasPlanificadas = 10,
            VerHorariosCentro = 11,
            Lectura = 12,
            RegistroTiempoTrabajo = 13
        }

        Drawable icon;
        private Activity _activity;
        private int _tipo_dialogo = (int)TipoDialogo.Cualquiera;
        /// <summary>
        /// Static, so it spans all instances. It holds the dialog last shown per type until a
        /// same-type Show force-dismisses it and clears the whole map; normal dismissal does not
        /// remove the entry.
        /// </summary>
        private static Dictionary<int, TelratorDialog> oDicDialogs = new Dictionary<int, TelratorDialog>();

        /// <summary>
        /// Indica si el cierre del diálogo es forzado, los cierres forzados ocultan el diálogo pero no quitan la fijación de rotación.
        /// </summary>
        public bool CierreForzado = false;

        /// <summary>
        /// Indica si el cierre del diálogo disparará la petición de quitar la fijación de rotación.
        /// </summary>
        public bool NoQuitarFijacion = false;

        /// <summary>
        /// Indica si el show actual cerrará el diálogo previo del mismo tipo.
        /// </summary>
        public bool NoCerrarDialogoAnterior = false;

        /// <summary>
        /// RequestWindowFeature has to run before any content is set, which is why it is called
        /// here. SetCancelable(false) also makes the base back handling cancel nothing. Show
        /// repeats the button theming so that buttons from content set after construction are
        /// covered. A context that is not an Activity leaves _activity null, because the cast
        /// failure is swallowed.
        /// </summary>
        public TelratorDialog(Context context, int pTipoDialogo = (int)TipoDialogo.Cualquiera) : base(context)
        {
            RequestWindowFeature((int)WindowFeatures.LeftIcon);
            icon = context.Resources.GetDrawable(Resource.Drawable.icon0);
            SetCancelable(false);
            SetCanceledOnTouchOutside(false);
            _tipo_dialogo = pTipoDialogo;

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

                FlatButton oButtonOKEditarParte = (FlatButton)FindViewById(Resource.Id.bModificarParteTecnico);
                if (oButtonOKEditarParte != null)
                {
                    oButtonOKEditarParte.Theme = FlatUI.FlatUI.GetTheme(Global.Theme);
                }

                FlatButton oButtonOKEditarMaterial = (FlatButton)FindViewById(Resource.Id.btnOkEditarMaterial);
                if (oButtonOKEditarMaterial != null)
                {
                    oButtonOKEditarMaterial.Theme = FlatUI.FlatUI.GetTheme(Global.Theme);
                }

                FlatButton oButtonOKEditarComentarioGasto = (FlatButton)FindViewById(Resource.Id.buttonOK2);
                if (oButtonOKEditarComentarioGasto != null)
                {
                    oButtonOKEditarComentarioGasto.Theme = FlatUI.FlatUI.GetTheme(Global.Theme);
                }

                FlatButton oButtonCancelarEliminarHorario = (FlatButton)FindViewById(Resource.Id.btnCancelarEliminarHorario);
                if (oButtonCancelarEliminarHorario != null)
                {
                    oButtonCancelarEliminarHorario.Theme = FlatUI.FlatUI.GetTheme(Global.Theme);
                }

                FlatButton oButtonOKEliminarHorario = (FlatButton)FindViewById(Resource.Id.btnOkEliminarHorario);
                if (oButtonOKEliminarHorario != null)
                {
                    oButtonOKEliminarHorario.Theme = FlatUI.FlatUI.GetTheme(Global.Theme);
                }
            }
            catch (System.Exception e2)
            {
            }

            try
            {
                _activity = (Activity)context;
            }
            catch (Exception e)
            {

            }
        }

        /// <summary>
        /// For a Lectura dialog, back opens a confirmation dialog. Its button with id
        /// btnCancelFechaGasto closes both this dialog and the confirmation, and the one with
        /// btnOkEditarFechasGasto closes only the confirmation. base.OnBackPressed then runs for
        /// each type but cancels nothing while the dialog is non-cancelable.
        /// </summary>
        public override void OnBackPressed()
        {
            try
            {
                if (_tipo_dialogo == (int)TipoDialogo.Lectura)
                {
                    // Built as type Cualquiera, so its own Show replaces any registered Cualquiera
                    // dialog and its Dismiss releases the rotation lock.
                    Dialog dialogConfirmacion = new TelratorDialog(_activity, (int)TipoDialogo.Cualquiera);
                    dialogConfirmacion.SetTitle("Telrator");
                    // Cancelable, so back closes just the confirmation.
                    dialogConfirmacion.SetCancelable(true);
                    dialogConfirmacion.SetContentView(Resource.Layout.dialogconsultar);
                    TextView txtMensaje = (TextView)dialogConfirmacion.FindViewById(Resource.Id.txtMensaje);
                    txtMensaje.Text = "¿Seguro quiere salir de la busqueda?";
                    ((Button)dialogConfirmacion.FindViewById(Resource.Id.btnCancelFechaGasto)).Click += delegate
                    {
                        try
                        {
                            Dismiss();
                        }
                        catch (Exception e)
                        {

                        }
                       
                        dialogConfirmacion.Dismiss();

                    };

                    ((Button)dialogConfirmacion.FindViewById(Resource.Id.btnOkEditarFechasGasto)).Click += delegate
                    {
                        dialogConfirmacion.Dismiss();

                    };

                    dialogConfirmacion.Show();

                }

                base.OnBackPressed();
            }
            catch (Exception e)
            {
                    
            }
        }

        protected override void OnStart()
        {
            // Applies the icon loaded in the constructor to the left-icon feature requested there.
            SetFeatureDrawable((int)WindowFeatures.LeftIcon, icon);
            base.OnStart();
        }

        /// <summary>
        /// Releases the lock only for type Cualquiera, and only when neither CierreForzado nor
        /// NoQuitarFijacion is set. Other types release it only through a listener installed with
        /// SetOnDismissListener or SetOnCancelListener. base.Dismiss runs in all cases, including
        /// after a failed release.
        /// </summary>
        public override void Dismiss()
        {
            try
            {
                if (CierreForzado == false && NoQuitarFijacion == false && this._tipo_dialogo == (int)TipoDialogo.Cualquiera)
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
        /// The previous same-type dialog is force-dismissed before this one is registered, and
        /// CierreForzado is reset so this dialog's own later close can release the lock. For
        /// example, a type 5 dialog is shown, then another type 5: the first is dismissed with
        /// CierreForzado true, the map is cleared, and it now holds only the new dialog. Showing
        /// the same instance again dismisses and re-adds itself. With NoCerrarDialogoAnterior set,
        /// the registry is left untouched.
        /// </summary>
        public override void Show()
        {
            try
            {
                if (this.NoCerrarDialogoAnterior == false)
                {
                    if (oDicDialogs.ContainsKey(this._tipo_dialogo) == true)
                    {
                        TelratorDialog old_dialog = oDicDialogs[this._tipo_dialogo];
                        old_dialog.CierreForzado = true;
                        try
                        {
                            old_dialog.Dismiss();
                        }
                        catch (Exception e)
                        {

                        }
                        // Clears every type, not just this one, so dialogs of other types drop out
                        // of the registry without being dismissed.
                        oDicDialogs.Clear();
                    }

                    CierreForzado = false;

                    oDicDialogs.Add(this._tipo_dialogo, this);
                }


                // Theming is repeated for content set after construction, and each button is
                // themed only if it is found.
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

                FlatButton oButtonOKEditarMaterial = (FlatButton)FindViewById(Resource.Id.bModificarParteTecnico);
                if (oButtonOKEditarMaterial != null)
                {
                    oButtonOKEditarMaterial.Theme = FlatUI.FlatUI.GetTheme(Global.Theme);
                }

                FlatButton oButtonOKEditarComentarioGasto = (FlatButton)FindViewById(Resource.Id.btnOkEditarMaterial);
                if (oButtonOKEditarComentarioGasto != null)
                {
                    oButtonOKEditarComentarioGasto.Theme = FlatUI.FlatUI.GetTheme(Global.Theme);
                }

                FlatButton oButtonCancelarEliminarHorario = (FlatButton)FindViewById(Resource.Id.btnCancelarEliminarHorario);
                if (oButtonCancelarEliminarHorario != null)
                {
                    oButtonCancelarEliminarHorario.Theme = FlatUI.FlatUI.GetTheme(Global.Theme);
                }

                FlatButton oButtonOKEliminarHorario = (FlatButton)FindViewById(Resource.Id.btnOkEliminarHorario);
                if (oButtonOKEliminarHorario != null)
                {
                    oButtonOKEliminarHorario.Theme = FlatUI.FlatUI.GetTheme(Global.Theme);
                }
            }
            catch (System.Exception e)
            {
            }

            try
            {
                // Locks rotation before displaying; a failure here is swallowed and the dialog is
                // still shown.
                Global.FijarRotacion(_activity);
            }
            catch (Exception e)
            {

            }

            try
            {
                base.Show();
            }
            catch (Exception e)
            {
                Consola.WriteLine(e.Message);
                // A failing show is written to the console and recorded by the crash reporter
                // instead of being thrown to the caller.
                Plugin.FirebaseCrashlytics.CrossFirebaseCrashlytics.Current.RecordException(e);
            }
            
        }

       

        /// <summary>
        /// Registers the listener; when the dialog is dismissed the rotation lock is released,
        /// unless the close is forced.
        /// </summary>
        public override void SetOnDismissListener(IDialogInterfaceOnDismissListener dialogInterface)
        {
            // A null caller listener is allowed; the wrapper then only releases the lock.
            base.SetOnDismissListener(new EscuchaFijacion(this, dialogInterface, null));
        }

        /// <summary>
        /// Same as SetOnDismissListener: the listener is registered and the lock is released on
        /// cancel.
        /// </summary>
        public override void SetOnCancelListener(IDialogInterfaceOnCancelListener dialogInterface)
        {
            // Setting a new listener replaces the previous wrapper of this kind, because the base
            // dialog keeps a single cancel listener.
            base.SetOnCancelListener(new EscuchaFijacion(this, null, dialogInterface));
        }

        /// <summary>
        /// Releases the rotation lock before forwarding to the wrapped caller listener, so the
        /// caller runs with rotation already unlocked.
        /// </summary>
        private class EscuchaFijacion : Java.Lang.Object, IDialogInterfaceOnDismissListener, IDialogInterfaceOnCancelListener
        {
            private readonly TelratorDialog _dialogo;
            private readonly IDialogInterfaceOnDismissListener _escuchaCierre;
            private readonly IDialogInterfaceOnCancelListener _escuchaCancelacion;

            public EscuchaFijacion(TelratorDialog pDialogo, IDialogInterfaceOnDismissListener pCierre, IDialogInterfaceOnCancelListener pCancelacion)
            {
                _dialogo = pDialogo;
                _escuchaCierre = pCierre;
                _escuchaCancelacion = pCancelacion;
            }

            /// <summary>
            /// Reads CierreForzado at callback time, so a dialog that Show replaced keeps the lock.
            /// Unlike Dismiss, it ignores NoQuitarFijacion and the dialog type.
            /// </summary>
            private void QuitarFijacion()
            {
                try
                {
                    if (_dialogo.CierreForzado == false)
                    {
                        Global.QuitarFijacionRotacion(_dialogo._activity);
                    }
                }
                catch (Exception e)
                {
                }
            }

            public void OnDismiss(IDialogInterface dialog)
            {
                QuitarFijacion();
                if (_escuchaCierre != null)
                {
                    _escuchaCierre.OnDismiss(dialog);
                }
            }

            public void OnCancel(IDialogInterface dialog)
            {
                QuitarFijacion();
                if (_escuchaCancelacion != null)
                {
                    _escuchaCancelacion.OnCancel(dialog);
                }
            }
        }

       
    }
}
