/*
 * Closes a corrective action or installation record from the form: the signature-clear handlers
 * can reopen it, the save handler checks and writes the closure, and the confirmation handlers
 * save only the observations. Both save paths follow the same order. They copy view values on the
 * UI thread, call IniciarTarea, and await any running sync task. Then they write fields into a
 * DataRow on a background task and push changes through DataProvider.GuardarGeneral when a
 * connection is available. A continuation then reports the result on the UI thread. Shared state
 * includes the drAccionCorrectiva row, the bCerrando re-entry flag, the tokenTask token and the
 * signature pads.
 */
using System;
using System.Data;
using System.Threading.Tasks;
using Android.App;
using Android.Views;
using Android.Widget;
using Datos;
using Entidades;
using Negocio;
using Task = System.Threading.Tasks.Task;

namespace aaaaaaaaaaaaaa
{
    public partial class FichasCorrectivo
    {
        /// <summary>
        /// Row of the record being closed; both clear handlers and the closure save write into it,
        /// so it must be assigned before any of those handlers run.
        /// </summary>
        private DataRow drAccionCorrectiva;
        /// <summary>
        /// Passed to both the background save and its UI continuation in each save path.
        /// </summary>
        private System.Threading.CancellationToken tokenTask;
        private FlatUI.FlatButton btnGuardarCierre;
        private Button imgGuardarObservaciones;
        private FlatUI.FlatButton btn_limpiar_firma_cliente;
        private FlatUI.FlatButton btn_limpiar_firma;
        private EditText etObservTecnico;
        private EditText etObservCliente;
        private EditText dtNombreApellido;
        private EditText dtDniCliente;
        private TextView txtFechaCierre;
        private ImageView imgFirmaCliente;
        private ImageView imgFirmaTecnico;

        /// <summary>
        /// Clears the technician pad, drops its stored points and bytes, and hides the preview
        /// image. The form reopens only when both pads are blank, e.g. clearing the technician pad
        /// while the client pad still has strokes changes no row fields.
        /// </summary>
        protected void btnLimpiarFirma_Click(object sender, EventArgs e)
        {
            try
            {
                if (!mSignature.IsBlank)
                {
                    mSignature.Clear();
                }
                // Nulling firma_tecnico matters because the closure save copies it straight into
                // the Firma column, so a stale value would be saved again.
                oPointsTecnico = null;
                firma_tecnico = null;
                imgFirmaTecnico.Visibility = ViewStates.Gone;
                if (mSignature.IsBlank && mSignatureCliente.IsBlank)
                {
                    mSignature.EnabledPad = true;
                    mSignatureCliente.EnabledPad = true;
                    dtDniCliente.Enabled = true;
                    dtNombreApellido.Enabled = true;
                    etObservCliente.Enabled = true;
                    etObservTecnico.Enabled = true;
                    btnGuardarCierre.Visibility = ViewStates.Visible;
                    btnGuardarCierre.Enabled = true;
                    mSignature.Visibility = ViewStates.Visible;
                    mSignatureCliente.Visibility = ViewStates.Visible;
                    // Reopening re-enables every input and the save button, sets cerrada back to 0
                    // and nulls both signature columns; the sync modification id is regenerated
                    // first, as it is before every row change in this file.
                    Global.GenerarIDSincroModificacion(drAccionCorrectiva);
                    drAccionCorrectiva.SetField<byte>("cerrada", 0);
                    drAccionCorrectiva["firma"] = DBNull.Value;
                    drAccionCorrectiva["firmacliente"] = DBNull.Value;
                }
            }
            catch (Exception E)
            {
            }
        }
        /// <summary>
        /// Mirror of the technician handler for the client pad; the same reopen block runs once
        /// both pads are blank.
        /// </summary>
        protected void btnLimpiarFirmaCliente_Click(object sender, EventArgs e)
        {
            try
            {
                if (!mSignatureCliente.IsBlank)
                {
                    mSignatureCliente.Clear();
                }
                firma_cliente = null;
                oPointsCliente = null;
                imgFirmaCliente.Visibility = ViewStates.Gone;
                if (mSignature.IsBlank && mSignatureCliente.IsBlank)
                {
                    mSignature.EnabledPad = true;
                    mSignatureCliente.EnabledPad = true;
                    dtDniCliente.Enabled = true;
                    dtNombreApellido.Enabled = true;
                    etObservCliente.Enabled = true;
                    etObservTecnico.Enabled = true;
                    btnGuardarCierre.Visibility = ViewStates.Visible;
                    btnGuardarCierre.Enabled = true;
                    mSignature.Visibility = ViewStates.Visible;
                    mSignatureCliente.Visibility = ViewStates.Visible;
                    Global.GenerarIDSincroModificacion(drAccionCorrectiva);
                    drAccionCorrectiva.SetField<byte>("cerrada", 0);
                    drAccionCorrectiva["firma"] = DBNull.Value;
                    drAccionCorrectiva["firmacliente"] = DBNull.Value;
                }
            }
            catch (Exception E)
            {
            }
        }

        /// <summary>
        /// Validates, then saves the closure in the background. bCerrando blocks a second tap while
        /// a save is running; it is reset in the continuation or at once when validation fails.
        /// </summary>
        private async void BtnGuardarCierre_Click(object sender, EventArgs e)
        {
            try
            {
                if (!bCerrando)
                {

                    bCerrando = true;
                    bool valido = true;
                    // Validation does not stop at the first failure: each failed check shows its
                    // own toast, and valido only decides whether to save.
                    if (oTecnico == null)
                    {
                        valido = false;
                        Toast.MakeText(oActivity, "Seleccione el técnico de cierre", ToastLength.Short).Show();
                    }
                    if (mSignature.IsBlank)
                    {
                        valido = false;
                        Toast.MakeText(oActivity, "La firma del técnico no puede estar vacia", ToastLength.Short).Show();
                    }
                    // Picks which client-signature rule applies: tipoOrdenTrabajo 2 gives 102 and
                    // checks the Instalacion setting, while any other value, e.g. 1, stays 101 and
                    // checks the AccionCorrectiva setting.
                    int idMenuOT = 101;
                    if (Global.tipoOrdenTrabajo == 2)
                    {
                        idMenuOT = 102;
                    }

                    if (idMenuOT == 101)
                    {
                        if (ConfigNE.EsObligatoriaFirmaCliente(ConfigNE.eTipoDocumento.AccionCorrectiva) && mSignatureCliente.IsBlank)
                        {
                            valido = false;
                            Toast.MakeText(oActivity, "La firma del cliente es obligatoria", ToastLength.Long).Show();
                        }
                    }
                    else
                    {
                        if (ConfigNE.EsObligatoriaFirmaCliente(ConfigNE.eTipoDocumento.Instalacion) && mSignatureCliente.IsBlank)
                        {
                            valido = false;
                            Toast.MakeText(oActivity, "La firma del cliente es obligatoria", ToastLength.Long).Show();
                        }
                    }

                    if (valido)
                    {
                        // Rotation is locked for the whole save and released at the end of the UI
                        // continuation on both success and failure.
                        Global.FijarRotacion(oActivity);
                        // All view values are copied here on the UI thread because the background
                        // task below must not read views.
                        byte[] firmatecnico = firma_tecnico;
                        byte[] firmacliente = firma_cliente;
                        string mensaje_guardar = "";
                        string observaciontecnico = etObservTecnico.Text;
                        string observacioncliente = etObservCliente.Text;
                        string dnicliente = dtDniCliente.Text;
                        string nombre_cliente = dtNombreApellido.Text;
                        string fechacierre = "";
                        // An empty date field falls back to the current time, formatted as text
                        // and parsed back with ToDateTimeTime inside the task.
                        if (txtFechaCierre.Text != "")
                        {
                            fechacierre = txtFechaCierre.Text;
                        }
                        else
                        {
                            fechacierre = DateTime.Now.ToFullDateHHMMString();
                        }



                        UIHelper.CrearProgressBar("Telrator", "Guardando cierre, por favor espere...", 0, false, false, "Ocultar");

                        // IniciarTarea comes before waiting on the sync task;
                        // FinalizarTareaSincronizacion in the continuation closes the pair.
                        IniciarTarea();

                        await Global.EsperarTareaSincronizacion();

                        // Any exception inside is caught into mensaje_guardar, which the
                        // continuation uses to choose between the error and success paths.
                        await Task.Factory.StartNew(() =>
                        {
                            try
                            {

                                Global.GenerarIDSincroModificacion(drAccionCorrectiva);

                                // Fills FechaPrevista and FechaprevistaFin from the table row with
                                // the same IDPrincipal when the edited row has them null. Errors
                                // here are swallowed, so the closure still goes ahead.
                                try
                                {
                                    // Rows.Contains and Rows.Find need the table to have a primary
                                    // key; without one they throw, which the catch below absorbs.
                                    DataTable dtAccionCorrectiva = oAccionCorrectivaNE.GetDataTable();
                                    // The column names differ only in letter case from those read
                                    // below; DataRow column lookup falls back to a
                                    // case-insensitive match.
                                    if (drAccionCorrectiva.IsNull("Fechaprevista"))
                                    {
                                        if (dtAccionCorrectiva.Rows.Contains(IDPrincipal))
                                        {
                                            DataRow drAC = dtAccionCorrectiva.Rows.Find(IDPrincipal);
                                            if (!drAC.IsNull("FechaPrevista"))
                                            {
                                                DateTime fecha_prevista = drAC.Field<DateTime>("FechaPrevista");
                                                drAccionCorrectiva.SetField<DateTime>("FechaPrevista", fecha_prevista);
                                            }
                                        }
                                    }
                                    if (drAccionCorrectiva.IsNull("FechaprevistaFin"))
                                    {
                                        if (dtAccionCorrectiva.Rows.Contains(IDPrincipal))
                                        {
                                            DataRow drAC = dtAccionCorrectiva.Rows.Find(IDPrincipal);
                                            if (!drAC.IsNull("FechaprevistaFin"))
                                            {
                                                DateTime fecha_prevista_fin = drAC.Field<DateTime>("FechaprevistaFin");
                                                drAccionCorrectiva.SetField<DateTime>("FechaprevistaFin", fecha_prevista_fin);
                                            }
                                        }
                                    }
                                }
                                catch (Exception)
                                {
                                }

                                // The first-attendance date is set through the business layer
                                // before the closure fields are written.
                                oAccionCorrectivaNE.EstablecerFechaPrimeraAtencion(IDPrincipal);
                                drAccionCorrectiva.SetField<string>("observaciontecnico", observaciontecnico);
                                drAccionCorrectiva.SetField<string>("observacioncliente", observacioncliente);
                                drAccionCorrectiva.SetField<byte[]>("Firma", firmatecnico);
                                drAccionCorrectiva.SetField<byte[]>("FirmaCliente", firmacliente);
                                drAccionCorrectiva.SetField<string>("dnicliente", dnicliente);
                                drAccionCorrectiva.SetField<string>("nombreapellidoscliente", nombre_cliente);

                                // If the date text cannot be parsed, the closure date becomes
                                // today at midnight rather than the current time set as the
                                // default.
                                DateTime FechaCierre = DateTime.Now;
                                try
                                {
                                    FechaCierre = fechacierre.ToDateTimeTime();
                                }
                                catch (Exception)
                                {
                                    FechaCierre = DateTime.Today;
                                }
                                drAccionCorrectiva.SetField<DateTime>("FechaCierre", FechaCierre);

                                if (oTecnico != null)
                                {
                                    drAccionCorrectiva.SetField<int>("IdObjTecnico_Resuelve", oTecnico.IdObjeto);
                                }


                                // Closing means state 3, cerrada 1 and planificada 1; the real end
                                // date is then set using the row's IdObjeto.
                                drAccionCorrectiva.SetField<int>("IdObjEstadoCorrectivo", 3);
                                drAccionCorrectiva.SetField<byte>("cerrada", 1);
                                drAccionCorrectiva.SetField<byte>("planificada", 1);
                                oAccionCorrectivaNE.EstablecerFechaFinReal(drAccionCorrectiva.Field<int>("IdObjeto"));

                                double totalEnviados = 0;
                                string errores = "";
                                string erroresLog = "";
                                // A reconnection is tried first, and GuardarGeneral runs only if
                                // that leaves the provider connected. Otherwise the changes stay
                                // in the local row. The counters and error strings it fills are
                                // not read here.
                                DataProvider.ResstablecerConexion();
                                if (!DataProvider.Desconectado)
                                {
                                    DataProvider.GuardarGeneral(ref totalEnviados, ref errores, ref erroresLog);
                                }

                                // Refreshes the cached state object to match the
                                // IdObjEstadoCorrectivo of 3 written above.
                                oEstadoCorrectivo = oEstadoCorrectivoNE.GetByID("3");

                            }
                            catch (Exception ex)
                            {
                                // A non-empty message marks the save as failed and is shown as the
                                // toast text.
                                mensaje_guardar = ex.Message;
                            }
                        }, tokenTask).ContinueWith(task =>
                        {
                            // The continuation runs off the UI thread, so all view work is
                            // marshalled with RunOnUiThread.
                            oActivity.RunOnUiThread(() =>
                            {
                                // The observation save button is disabled after any closure
                                // attempt, whether it succeeded or failed.
                                if (imgGuardarObservaciones != null)
                                {
                                    imgGuardarObservaciones.Enabled = false;
                                }
                                Global.FinalizarTareaSincronizacion();
                                bCerrando = false;
                                // On failure the form stays editable so the user can retry.
                                if (mensaje_guardar != "")
                                {
                                    try
                                    {
                                        UIHelper.FinalizarProgressBar();
                                        Toast.MakeText(oActivity, mensaje_guardar, ToastLength.Short).Show();
                                    }
                                    catch (Exception)
                                    {

                                    }
                                }
                                else
                                {
                                    try
                                    {
                                        UIHelper.FinalizarProgressBar();
                                        if (Global.tipoOrdenTrabajo == 1)
                                        {
                                            Toast.MakeText(oActivity, "El cierre del correctivo se ha guardado correctamente", ToastLength.Short).Show();
                                        }
                                        else
                                        {
                                            Toast.MakeText(oActivity, "El cierre de la instalación se ha guardado correctamente", ToastLength.Short).Show();
                                        }
                                        // On success the form is locked, except the technician
                                        // observation field, which stays enabled.
                                        mSignature.EnabledPad = false;
                                        mSignatureCliente.EnabledPad = false;
                                        dtDniCliente.Enabled = false;
                                        dtNombreApellido.Enabled = false;
                                        etObservCliente.Enabled = false;
                                        btnGuardarCierre.Visibility = ViewStates.Invisible;
                                        btn_limpiar_firma_cliente.Enabled = false;
                                        btn_limpiar_firma.Enabled = false;
                                        // Records an automatic stop for the activity once the
                                        // closure has been saved.
                                        ControlActividad.RegistrarParadaAutomatico(oActivity);
                                    }
                                    catch (Exception)
                                    {

                                    }

                                }
                                Global.QuitarFijacionRotacion(oActivity);
                            });
                        }, tokenTask);
                    }
                    else
                    {
                        bCerrando = false;
                    }
                }
            }
            catch (Exception ex)
            {
                // Any exception escaping the steps above, including a cancelled awaited
                // continuation, ends up here as a toast.
                Toast.MakeText(oActivity, ex.Message, ToastLength.Short).Show();
            }
        }

        /// <summary>
        /// Confirmation dialog built elsewhere; both the confirm and cancel handlers dismiss it
        /// first.
        /// </summary>
        Dialog dialogConfirmacion;
        /// <summary>
        /// Saves only the two observation texts. It fetches a fresh row by IDPrincipal into a local
        /// that hides the field of the same name, and it reads the views through oView.
        /// </summary>
        protected async void btnConfirmacion_Click(object a, EventArgs b)
        {
            dialogConfirmacion.Dismiss();
            DataRow drAccionCorrectiva = oAccionCorrectivaNE.GetAccionCorrectiva(IDPrincipal);
            EditText etObservacionTecnico = (EditText)oView.FindViewById(Resource.Id.etObservTecnico);
            EditText etObservacionCliente = (EditText)oView.FindViewById(Resource.Id.etObservCliente);

            string observaciontecnico = etObservacionTecnico.Text;
            string observacioncliente = etObservacionCliente.Text;
            string mensaje_guardar = "";

            // Uses the same order as the closure save, but here the progress bar appears only
            // after the sync wait.
            IniciarTarea();

            await Global.EsperarTareaSincronizacion();

            UIHelper.CrearProgressBar("Telrator", "Guardando observaciones, por favor espere...", 0, false, false, "Ocultar");

            await Task.Factory.StartNew(() =>
            {
                try
                {
                    Global.GenerarIDSincroModificacion(drAccionCorrectiva);
                    oAccionCorrectivaNE.EstablecerFechaPrimeraAtencion(IDPrincipal);
                    drAccionCorrectiva.SetField<string>("observaciontecnico", observaciontecnico);
                    drAccionCorrectiva.SetField<string>("observacioncliente", observacioncliente);
                    // Keeps cerrada at 1 when the row holds a closure that is still pending
                    // (Modified or Added); otherwise cerrada becomes 3. For example, an Unchanged
                    // row with cerrada 1, or any row with cerrada null, ends with 3.
                    bool bcambio_estado = false;
                    if (drAccionCorrectiva["cerrada"] != DBNull.Value && drAccionCorrectiva.Field<byte>("cerrada") == 1 && (drAccionCorrectiva.RowState == DataRowState.Modified || drAccionCorrectiva.RowState == DataRowState.Added))
                    {
                        bcambio_estado = true;
                    }
                    if (!bcambio_estado)
                    {
                        drAccionCorrectiva.SetField<byte>("cerrada", 3);
                    }
                    double totalEnviados = 0;
                    string errores = "";
                    string erroresLog = "";
                    // The push is again attempted only when the reconnection leaves the provider
                    // connected.
                    DataProvider.ResstablecerConexion();
                    if (!DataProvider.Desconectado)
                    {
                        DataProvider.GuardarGeneral(ref totalEnviados, ref errores, ref erroresLog);
                    }

                }
                catch (Exception ex)
                {
                    mensaje_guardar = ex.Message;
                }
            }, tokenTask).ContinueWith(task =>
            {
                oActivity.RunOnUiThread(() =>
                {
                    Global.FinalizarTareaSincronizacion();
                    // Resets bCerrando as well, even though this path never sets it.
                    bCerrando = false;
                    if (mensaje_guardar != "")
                    {
                        try
                        {
                            UIHelper.FinalizarProgressBar();
                            Toast.MakeText(oActivity, mensaje_guardar, ToastLength.Short).Show();
                        }
                        catch (Exception)
                        {

                        }
                    }
                    else
                    {
                        try
                        {
                            UIHelper.FinalizarProgressBar();
                            if (Global.tipoOrdenTrabajo == 1)
                            {
                                Toast.MakeText(oActivity, "Las observaciones del correctivo se ha guardado correctamente", ToastLength.Short).Show();
                            }
                            else
                            {
                                Toast.MakeText(oActivity, "El observaciones de la instalación se ha guardado correctamente", ToastLength.Short).Show();
                            }
                        }
                        catch (Exception)
                        {

                        }
                    }
                    // Releases rotation at the end of both outcomes, as in the closure save.
                    Global.QuitarFijacionRotacion(oActivity);
                });
            }, tokenTask);
        }

        /// <summary>
        /// Cancelling only dismisses the dialog; nothing is saved.
        /// </summary>
        protected void btnCancelarConfirmacion_Click(object a, EventArgs b)
        {
            dialogConfirmacion.Dismiss();
        }
    }
}
