/*
 * Saves the general tab of a pickup or delivery form, choosing the table by tipoTrabajo (1 is a
 * pickup, anything else a delivery), and also saves the technician and customer notes.
 * GuardarFichaGeneral builds a new row or loads the existing one on a worker task. It validates
 * the required fields, runs a customer risk check for new records when configured, copies the form
 * values in and stores the result locally and, when connected, on the server. Its UI-thread
 * continuation then reports the outcome or opens a risk confirmation dialog that calls
 * GuardarFichaGeneral again. The two halves talk only through instance fields such as the risk
 * flags, the row and the error text, which also carry over from one call to the next.
 */
using Android.Views;
using Android.Widget;
using Datos;
using Entidades;
using Negocio;
using Plugin.FirebaseCrashlytics;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Threading.Tasks;

namespace aaaaaaaaaaaaaa
{
    public partial class FichasRecogidaEntrega
    {
        /// <summary>
        /// Reset to false in the finally block of the save continuation, whatever the outcome.
        /// </summary>
        bool bGuardandoRegistro = false;
        /// <summary>
        /// The row being saved, shared between the worker task and the UI continuation. After a
        /// successful save the continuation replaces it with a fresh load by id.
        /// </summary>
        DataRow drRecogidaEntrega = null;
        DataTable dtRecogidaEntrega
        {
            // tipoTrabajo 1 selects the pickup table and any other value the delivery table, so
            // every NewRow and Rows.Add below targets the matching table.
            get { return tipoTrabajo == 1 ? oRecogidaNE.GetDataTable() : oEntregaNE.GetDataTable(); }
        }
        // The dates the form shows (loaded or picked) are the ones saved.
        DateTime fecha_prevista
        {
            get { return fecha_prevista_aux; }
        }
        DateTime fecha_prevista_fin
        {
            get { return fecha_prevista_fin_aux; }
        }
        ConfigNE oConfigNE = new ConfigNE();
        PlanificacionTrabajoTecnicoNE oPlanificacionTrabajoTecnicoNE = new PlanificacionTrabajoTecnicoNE();
        string codigo_recogida_entrega = "";
        bool es_nuevo = false;
        /// <summary>
        /// Written by the worker task and read by the continuation, which shows the missing-field
        /// toasts when it is false.
        /// </summary>
        bool valido_obligatorios = false;
        string sMensajeRiesgo = "";
        /// <summary>
        /// These flags persist between calls. After a risk message, bRiesgoAsumido stays false
        /// until the user confirms in the dialog; the confirm handler then sets it true, so the
        /// next call skips the risk check. They are reset after a successful save or after an error
        /// message is shown.
        /// </summary>
        bool bRiesgoAsumido = false, bNoTieneError = false, bBloquearOperacion = false;
        string mensaje_guardar = "";
        Android.App.Dialog dialogConfirmacion;
        /// <summary>
        /// async void, so a caller regains control at the first await, before the save finishes.
        /// sincronico only decides whether the action icons and the success toast appear after a
        /// successful save.
        /// </summary>
        async void GuardarFichaGeneral(bool sincronico)
        {
            // Each id stays 0 when nothing is selected. ValidarObligatorio rejects a missing
            // centre or equipment type, but a warehouse of 0 is saved as it is.
            int idCentro = 0;
            if (FichasRecogidaEntrega.oCentro != null)
                idCentro = FichasRecogidaEntrega.oCentro.IdObjeto;

            int idTipoEquipamiento = 0;
            if (FichasRecogidaEntrega.oTipoEquipamiento != null)
                idTipoEquipamiento = FichasRecogidaEntrega.oTipoEquipamiento.IdObjeto;
            int idAlmacen = 0;
            if (FichasRecogidaEntrega.oAlmacen != null)
                idAlmacen = FichasRecogidaEntrega.oAlmacen.IdObjeto;

            var txtDescripcion = oView.FindViewById<TextView>(Resource.Id.txtDescripcion);
            var txtNotas = oView.FindViewById<TextView>(Resource.Id.txtObservacion);

            string descripcion = txtDescripcion.Text;

            TecnicoGrupoTecnicoNE oTecnicoGrupoTecnicoNE = new TecnicoGrupoTecnicoNE();

            // StartNew with an async lambda yields a Task<Task>. The Unwrap below makes the
            // continuation wait for the whole inner work, not just its first await.
            await Task.Factory.StartNew(async () =>
            {
                // While a timer or general synchronisation is running, nothing is built or saved.
                // The continuation still runs and acts on whatever the flag fields hold from
                // earlier.
                if (!SincroTimer.Proceso && !DataProvider.SincronizandoGeneral)
                {
                    try
                    {
                        // An IDPrincipal of 0 marks a record that does not exist yet.
                        if (IDPrincipal == 0)
                        {

                            es_nuevo = true;
                            //Obtenemos un listado de los grupos a los que pertenece el técnico, y escogemos automáticamente el primero
                            List<TecnicoGrupoTecnico> oLista = await oTecnicoGrupoTecnicoNE.GetAllAsync("IdObjTecnico=" + DataProvider.IdObjTecnico, "", 0);
                            // Stays 0 when the technician belongs to no group.
                            int idObjGrupoTecnico = 0;
                            if (oLista.Count > 0)
                            {
                                idObjGrupoTecnico = oLista[0].IdObjGrupoTecnico;
                            }

                            // NewRow only creates a detached row with the table's schema. It joins
                            // the table further down, and only once validation and the risk check
                            // have passed.
                            drRecogidaEntrega = dtRecogidaEntrega.NewRow();

                            // New local ids are negative and decrease. The view sorts ascending,
                            // so row 0 holds the smallest IdObjeto, and a positive minimum is
                            // clamped to 0 before subtracting 1. Examples: a minimum of -3 gives
                            // -4, and a minimum of 5 gives -1. With no rows at all the value stays
                            // 1.
                            int max_id = 1;
                            if (dtRecogidaEntrega.Rows.Count > 0)
                            {
                                dtRecogidaEntrega.DefaultView.Sort = "IdObjeto ASC";
                                // The default view hides deleted rows, so a table whose rows are
                                // all deleted yields 0 here and then -1.
                                if (dtRecogidaEntrega.DefaultView.Count > 0)
                                {
                                    max_id = (int)dtRecogidaEntrega.DefaultView[0]["IdObjeto"];
                                }
                                else
                                {
                                    max_id = 0;
                                }
                                if (max_id > 0)
                                {
                                    max_id = 0;
                                }
                                max_id = max_id - 1;
                            }

                            // The code is generated from the centre and today's date and is passed
                            // the row by ref. The same code is later stored in Codigo and reused
                            // for the service, the planning row and the time register.
                            if (FichasRecogidaEntrega.tipoTrabajo == 1)
                                codigo_recogida_entrega = oRecogidaNE.GenerarCodigoSiguiente(ref drRecogidaEntrega, idCentro, DateTime.Today);
                            else
                                codigo_recogida_entrega = oEntregaNE.GenerarCodigoSiguiente(ref drRecogidaEntrega, idCentro, DateTime.Today);


                            // The one local id goes into all three id columns.
                            drRecogidaEntrega["IdObjeto"] = max_id;
                            drRecogidaEntrega["IdCliente"] = max_id;
                            drRecogidaEntrega["IdServer"] = max_id;
                            drRecogidaEntrega["Codigo"] = codigo_recogida_entrega;
                            drRecogidaEntrega["FechaRegistro"] = DateTime.Now;
                            drRecogidaEntrega["IdObjGrupoTecnico"] = idObjGrupoTecnico;

                            if (FichasRecogidaEntrega.tipoTrabajo == 1)
                                drRecogidaEntrega["IdObjEstadoRecogida"] = 1;
                            else
                                drRecogidaEntrega["IdObjEstadoEntrega"] = 1;

                            drRecogidaEntrega["IdObjTecnicoPlanifica"] = DataProvider.IdObjTecnico;
                            drRecogidaEntrega["IdObjTecnico"] = 0;
                            // DateTime.MinValue is used as the "no date" value in these columns.
                            // Both planned dates are placeholders that the form's dates overwrite
                            // before saving.
                            drRecogidaEntrega["fechacierre"] = DateTime.MinValue;
                            drRecogidaEntrega["FechaPrevista"] = DateTime.Now;
                            drRecogidaEntrega["fechaPrevistaFin"] = DateTime.Now;
                            drRecogidaEntrega["planificada"] = intPlanificada;

                        }
                        else
                        {
                            if (FichasRecogidaEntrega.tipoTrabajo == 1)
                                drRecogidaEntrega = oRecogidaNE.GetRecogida(IDPrincipal);
                            else
                                drRecogidaEntrega = oEntregaNE.GetEntrega(IDPrincipal);
                            // Runs right after loading, before any field of the existing row is
                            // edited.
                            Global.GenerarIDSincroModificacion(drRecogidaEntrega, true);
                            // Replaces DBNull with MinValue so the date columns of an existing row
                            // hold a DateTime, just as a new row's do.
                            if (drRecogidaEntrega["fechacierre"] == DBNull.Value)
                                drRecogidaEntrega["fechacierre"] = DateTime.MinValue;
                            if (drRecogidaEntrega["FechaPrevista"] == DBNull.Value)
                                drRecogidaEntrega["FechaPrevista"] = DateTime.MinValue;
                            if (drRecogidaEntrega["fechaPrevistaFin"] == DBNull.Value)
                                drRecogidaEntrega["fechaPrevistaFin"] = DateTime.MinValue;
                        }

                        // When the lookup returns no row, nothing is validated or saved.
                        if (drRecogidaEntrega != null)
                        {
                            valido_obligatorios = ValidarObligatorio(descripcion);
                            if (valido_obligatorios)
                            {

                                // Edits are held until EndEdit. If the UI continuation throws, its
                                // catch calls CancelEdit on this row.
                                drRecogidaEntrega.BeginEdit();

                                if (IDPrincipal == 0)
                                {

                                    ConfigApp configApp = oConfigNE.Get();

                                    string sMensaje = "";
                                    // The risk check applies only to new records, and only when
                                    // both configuration switches equal 1. Otherwise the risk
                                    // counts as accepted with no error.
                                    if (configApp.SyncroprivoLor == 1 && configApp.ControlaRiesgosCliente == 1)
                                    {
                                        // Skipped once the user has confirmed the risk dialog,
                                        // because the confirm handler sets bRiesgoAsumido before
                                        // calling this method again.
                                        if (!bRiesgoAsumido)
                                        {
                                            bNoTieneError = privoLor.Global.VerificarRiesgosCliente(oCentro, "recogida", oActivity, out bBloquearOperacion, out sMensaje);
                                            // Example: a non-empty message with no block leaves
                                            // bRiesgoAsumido false, so the continuation asks for
                                            // confirmation. A block sets it true, but the check
                                            // below still stops the save and the continuation
                                            // shows the message. An empty message lets the save go
                                            // ahead.
                                            bRiesgoAsumido = bBloquearOperacion || string.IsNullOrEmpty(sMensaje);
                                            sMensajeRiesgo = sMensaje;
                                        }
                                    }
                                    else
                                    {
                                        bRiesgoAsumido = true;
                                        bNoTieneError = true;
                                    }

                                }
                                else
                                {
                                    bRiesgoAsumido = true;
                                    bNoTieneError = true;
                                }

                                // The save goes ahead only with the risk accepted, no check error
                                // and no block. Otherwise the row is left unsaved and the
                                // continuation decides what to show.
                                if (bRiesgoAsumido && bNoTieneError && !bBloquearOperacion)
                                {

                                    if (IDPrincipal == 0)
                                    {
                                        // Only new rows get a creation sync id here. Existing rows
                                        // received a modification id when they were loaded.
                                        Global.GenerarIDSincroAlta(drRecogidaEntrega);
                                    }

                                    drRecogidaEntrega["Descripcion"] = txtDescripcion.Text;
                                    drRecogidaEntrega["observacion"] = txtNotas.Text;

                                    // Both branches store the form's date, with MinValue kept as
                                    // the "no date" value.
                                    if (this.fecha_prevista != DateTime.MinValue)
                                    {
                                        drRecogidaEntrega["FechaPrevista"] = this.fecha_prevista;
                                    }
                                    else
                                    {
                                        drRecogidaEntrega["FechaPrevista"] = DateTime.MinValue;
                                    }

                                    if (this.fecha_prevista_fin != DateTime.MinValue)
                                    {
                                        drRecogidaEntrega["fechaPrevistaFin"] = this.fecha_prevista_fin;
                                    }
                                    else
                                    {
                                        drRecogidaEntrega["fechaPrevistaFin"] = DateTime.MinValue;
                                    }

                                    drRecogidaEntrega["IdObjCentro"] = idCentro;
                                    drRecogidaEntrega["IdObjTipoEquipamiento"] = idTipoEquipamiento;
                                    drRecogidaEntrega["IdObjAlmacen"] = idAlmacen;

                                    // Only pickups get the delivery warehouse set from the chosen
                                    // warehouse.
                                    if (FichasRecogidaEntrega.tipoTrabajo == 1)
                                        this.oRecogidaNE.EstablecerAlmacenEntrega(drRecogidaEntrega, idAlmacen);

                                    drRecogidaEntrega.EndEdit();

                                    if (IDPrincipal == 0)
                                    {
                                        // A new row is added only here, so the table never holds a
                                        // new record that failed validation or the risk check.
                                        dtRecogidaEntrega.Rows.Add(drRecogidaEntrega);
                                        if (FichasRecogidaEntrega.tipoTrabajo == 1)
                                        {
                                            string DescripcionServicio = txtDescripcion.Text;

                                            ServicioNE oServicioNE = new ServicioNE();
                                            // Pickups also create a free service for the same
                                            // centre, equipment type, code, description and
                                            // warehouse. It is given an empty list and both flags
                                            // false, and the row is passed by ref.
                                            oServicioNE.GenerarServicioLibre(oCentro, oTipoEquipamiento, codigo_recogida_entrega, DescripcionServicio, new List<string>(), idAlmacen,false,false,ref drRecogidaEntrega);

                                        }
                                        // A failure while creating the planning row is only logged
                                        // to the console and Crashlytics. The record itself is
                                        // still saved and synchronised below.
                                        try
                                        {

                                            if (new ConfigNE().Get().RequierePlanificacionTrabajoTecnico==1)
                                            {
                                                DataTable dtPlT = oPlanificacionTrabajoTecnicoNE.GetDataTable();
                                                DataRow drPlanificacionTrabajoTecnico = dtPlT.NewRow();

                                                int max_idPrPlT = 0;

                                                max_idPrPlT = dtPlT.NewId();

                                                drPlanificacionTrabajoTecnico["IdObjeto"] = max_idPrPlT;
                                                drPlanificacionTrabajoTecnico["IdCliente"] = max_idPrPlT;
                                                drPlanificacionTrabajoTecnico["IdServer"] = max_idPrPlT;
                                                // FechaPrevista was always assigned a DateTime
                                                // above, so Field<DateTime> does not meet DBNull
                                                // here.
                                                drPlanificacionTrabajoTecnico["fechahorainicio"] = drRecogidaEntrega.Field<DateTime>("FechaPrevista");

                                                if (drRecogidaEntrega["FechaPrevistaFin"] != DBNull.Value)
                                                    drPlanificacionTrabajoTecnico["fechahorafin"] = drRecogidaEntrega.Field<DateTime>("FechaPrevistaFin");
                                                drPlanificacionTrabajoTecnico["IdObjCentro"] = idCentro;
                                                drPlanificacionTrabajoTecnico["descripcion"] = drRecogidaEntrega.Field<string>("descripcion");
                                                drPlanificacionTrabajoTecnico["cantidadEquipo"] = 0f;
                                                drPlanificacionTrabajoTecnico["idObjTecnico"] = DataProvider.IdObjTecnico;

                                                if (FichasRecogidaEntrega.tipoTrabajo == 1)
                                                    drPlanificacionTrabajoTecnico["idObjTipoDocumentoVinculado"] = 105;
                                                else
                                                    drPlanificacionTrabajoTecnico["idObjTipoDocumentoVinculado"] = 107;

                                                drPlanificacionTrabajoTecnico["CodigoDocumentoVinculado"] = drRecogidaEntrega.Field<string>("codigo");
                                                drPlanificacionTrabajoTecnico["lanzada"] = (byte)1;

                                                Global.GenerarIDSincroAlta(drPlanificacionTrabajoTecnico);

                                                dtPlT.Rows.Add(drPlanificacionTrabajoTecnico);
                                            }
                                        }
                                        catch (Exception ex)
                                        {
                                            Datos.Consola.WriteLine(ex.Message);
                                            CrossFirebaseCrashlytics.Current.RecordException(ex);
                                        }

                                    }

                                    // Runs for both new and existing records and uses the document
                                    // type 105 or 107 chosen by tipoTrabajo.
                                    new RegistroTiempoTrabajoNE().GuardarCabeceraRegistroTiempos(codigo_recogida_entrega, FichasRecogidaEntrega.tipoTrabajo == 1 ? 105 : 107, idCentro);


                                    // Marks the general tab as unmodified once the row has been
                                    // written.
                                    FichasRecogidaEntrega.bSeModificoGeneral = false;

                                    double progreso = 0;
                                    // Local changes are stored first, so the record is kept even
                                    // when the server cannot be reached.
                                    Global.GuardarCambiosLocalesGeneralDirecto(false);


                                    MainTabsRecogidasEntregas mainTabsRecogidasEntregas = this.oActivity;
                                    mainTabsRecogidasEntregas.intEstadoGuardado = 2;

                                    string sMensaje_sincro = "";
                                    string errores = "";
                                    // The server push happens only if the connection is up after
                                    // the reconnect attempt. Otherwise the data stays local until
                                    // a later synchronisation.
                                    DataProvider.ResstablecerConexion(true);
                                    if (!DataProvider.Desconectado)
                                    {
                                        DataProvider.GuardarGeneral(ref progreso, ref sMensaje_sincro, ref errores);

                                        if (progreso == 100)
                                        {
                                            mainTabsRecogidasEntregas.intEstadoGuardado = 2;
                                        }
                                    }
                                }
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        // The exception text is kept in mensaje_guardar for the continuation,
                        // which checks it for ERROR_APP_PROCESS, and in sMensajeRiesgo, which it
                        // shows as the error.
                        mensaje_guardar = ex.Message;
                        // Once the required fields have passed, a false bNoTieneError sends the
                        // continuation to the last branch, which shows the exception text.
                        bNoTieneError = false;
                        sMensajeRiesgo = ex.Message;
                    }
                }
            }).Unwrap().ContinueWith(task =>
            {
                // ContinueWith runs on a pool thread, so all view and toast work is moved to the
                // UI thread.
                oActivity.RunOnUiThread(() =>
                {
                    try
                    {
                        Global.FinalizarTareaSincronizacion();
                        // Forces the error branch below after showing the process-termination
                        // notice.
                        if (mensaje_guardar.Contains("ERROR_APP_PROCESS"))
                        {
                            Toast.MakeText(oView.Context, "Se ha producido un error de ejecución debido a un cierre repentino del proceso de la App Telrator que fue originado por Android. Reinicie la App y verifique los ultimos datos registrados", ToastLength.Long).Show();
                            bNoTieneError = false;
                        }

                        // Each missing item gets its own toast, so several can appear at once.
                        if (!valido_obligatorios)
                        {
                            if (FichasRecogidaEntrega.oCentro == null)
                                Toast.MakeText(oView.Context, "Seleccione un centro", ToastLength.Short).Show();
                            if (FichasRecogidaEntrega.oTipoEquipamiento == null)
                                Toast.MakeText(oView.Context, "Seleccione un tipo de equipamiento", ToastLength.Short).Show();
                            if (descripcion == "")
                                Toast.MakeText(oView.Context, "Introduzca la descripción", ToastLength.Short).Show();
                        }
                        else if (bNoTieneError && bRiesgoAsumido && !bBloquearOperacion)
                        {
                            // For a new record this is the negative local id. The row is then
                            // reloaded by that id so the screen shows the stored code.
                            IDPrincipal = drRecogidaEntrega.Field<int>("IdObjeto");
                            TextView txtCodigo = oView.FindViewById<TextView>(Resource.Id.txtCodigo);
                            if (FichasRecogidaEntrega.tipoTrabajo == 1)
                                drRecogidaEntrega = oRecogidaNE.GetRecogida(IDPrincipal);
                            else
                                drRecogidaEntrega = oEntregaNE.GetEntrega(IDPrincipal);
                            txtCodigo.Text = drRecogidaEntrega.Field<string>("Codigo");
                            oActivity.UpdateID(IDPrincipal);

                            if (sincronico)
                            {
                                oActivity.FindViewById<ImageView>(Resource.Id.imgFirma).Visibility = ViewStates.Visible;
                                oActivity.FindViewById<ImageView>(Resource.Id.imgFotos).Visibility = ViewStates.Visible;
                                oActivity.FindViewById<ImageView>(Resource.Id.imgMateriales).Visibility = ViewStates.Visible;
                                oActivity.FindViewById<ImageView>(Resource.Id.imgCerrar).Visibility = ViewStates.Visible;
                                // The planning icon needs both the re-plan and the create-work
                                // permission.
                                if (TecnicoNE.PuedeRePlanificar() && TecnicoNE.PuedeCrearTrabajo())
                                    oActivity.FindViewById<ImageView>(Resource.Id.imgPlanificar).Visibility = ViewStates.Visible;
                                Toast.MakeText(oView.Context, "Los datos se han guardado correctamente", ToastLength.Long).Show();
                            }

                            // Starts automatic activity tracking only after a save that created
                            // the row, using its code.
                            if (es_nuevo && drRecogidaEntrega != null)
                                ControlActividad.RegistrarTrabajandoAutomatico(oActivity, drRecogidaEntrega.Field<string>("Codigo"));

                            // Resets the flags so the next new record is checked for risk again.
                            bRiesgoAsumido = false;
                            bNoTieneError = true;
                        }
                        else if (bNoTieneError && !bRiesgoAsumido && valido_obligatorios && sMensajeRiesgo!="")
                        {
                            // Reached only when the check returned a warning without a block.
                            // Confirming accepts the risk and saves again; cancelling leaves the
                            // record unsaved.
                            TelratorDialog dialogConfirmacionRiesgo = new TelratorDialog(oActivity, (int)TelratorDialog.TipoDialogo.Cualquiera);
                            dialogConfirmacionRiesgo.SetTitle("Telrator");
                            dialogConfirmacionRiesgo.SetCancelable(true);
                            dialogConfirmacionRiesgo.SetContentView(Resource.Layout.confirmar_riesgo);


                            TextView txtRiesgo = (TextView)dialogConfirmacionRiesgo.FindViewById(Resource.Id.txtRiesgo);
                            txtRiesgo.Text = sMensajeRiesgo;

                            Button btnConfirmar = (Button)dialogConfirmacionRiesgo.FindViewById(Resource.Id.btnConfirmar);
                            btnConfirmar.Click += (a, b) =>
                            {
                                try
                                {
                                    FichasRecogidaEntrega.bGuardando = true;
                                    this.bRiesgoAsumido = true;
                                    // GuardarFichaGeneral is async void, so bGuardando is cleared
                                    // and the dialog dismissed as soon as it reaches its first
                                    // await, while the save is still running.
                                    GuardarFichaGeneral(true);
                                    FichasRecogidaEntrega.bGuardando = false;
                                    dialogConfirmacionRiesgo.Dismiss();
                                }
                                catch (Exception ex)
                                {
                                    Consola.MostrarError(ex.Message, ex.TargetSite.Name.ToString(), "");
                                }
                            };
                            Button btnCandelar = (Button)dialogConfirmacionRiesgo.FindViewById(Resource.Id.btnCancelar);
                            btnCandelar.Click += (a, b) =>
                            {
                                dialogConfirmacionRiesgo.Dismiss();
                            };
                            dialogConfirmacionRiesgo.Show();
                        }
                        else if (!bNoTieneError || bBloquearOperacion)
                        {
                            // An empty message here means the risk check failed without explaining
                            // why.
                            if (sMensajeRiesgo=="")
                            sMensajeRiesgo = "No se pudo verificar el riesgo del cliente. Verifique su conexion a internet";
                            Consola.MostrarMensaje(sMensajeRiesgo, "");
                            // Clears the flags so the next attempt starts from a fresh risk check.
                            bRiesgoAsumido = false;
                            bNoTieneError = true;
                            bBloquearOperacion = false; ;
                        }
                    }
                    catch (Exception)
                    {
                        // Discards the field edits buffered since BeginEdit when showing the
                        // result fails.
                        if (drRecogidaEntrega != null)
                            drRecogidaEntrega.CancelEdit();
                    }
                    finally
                    {
                        // Runs after every outcome, including the dialog path, so the progress bar
                        // never stays open.
                        bGuardandoRegistro = false;
                        UIHelper.FinalizarProgressBar();
                    }
                });
            });
        }

        /// <summary>
        /// Saves only the two note fields of the current record. The note texts are read on the UI
        /// thread before the worker task starts, and the task waits for any running synchronisation
        /// to end first.
        /// </summary>
        private async void ButtonGuardarObservaciones_Click(object sender, EventArgs e)
        {
            dialogConfirmacion.Dismiss();

            // This local and the row below hide the fields of the same name. The lambdas capture
            // them, so the general save's state is not touched.
            string mensaje_guardar;
            DataRow drRecogidaEntrega = null;

            if (FichasRecogidaEntrega.tipoTrabajo == 1)
            {
                drRecogidaEntrega = this.oRecogidaNE.GetRecogida(this.IDPrincipal);
            }
            else
            {
                drRecogidaEntrega = this.oEntregaNE.GetEntrega(this.IDPrincipal);
            }

            var txtObservacionTecnico = oView.FindViewById<EditText>(Resource.Id.txtObservacionTecnico);
            var txtObservacionCliente = oView.FindViewById<EditText>(Resource.Id.txtObservacionCliente);

            string observaciontecnico = txtObservacionTecnico.Text;
            string observacioncliente = txtObservacionCliente.Text;

            mensaje_guardar = "";

            IniciarTarea();
            await Global.EsperarTareaSincronizacion();
            UIHelper.CrearProgressBar("Telrator", "Guardando observaciones, por favor espere...", 0);

            await Task.Factory.StartNew(() =>
            {
                try
                {
                    Global.GenerarIDSincroModificacion(drRecogidaEntrega, false);

                    drRecogidaEntrega.SetField<string>("observaciontecnico", observaciontecnico);
                    drRecogidaEntrega.SetField<string>("observacioncliente", observacioncliente);

                    bool mantener_estado = false;
                    // Example: cerrada 1 on a row that is Unchanged or Modified keeps 1. A null or
                    // other value, or a row still in the Added state, becomes 3. Since the
                    // SetField calls above already changed the row, an existing row normally
                    // counts as Modified.
                    if (drRecogidaEntrega["cerrada"] != DBNull.Value )
                    {
                        if (drRecogidaEntrega.Field<byte>("cerrada") == 1)
                        {
                            if (drRecogidaEntrega.RowState == DataRowState.Unchanged || drRecogidaEntrega.RowState == DataRowState.Modified)
                            {
                                mantener_estado = true;
                            }
                        }
                    }

                    if (!mantener_estado)
                    {
                        drRecogidaEntrega.SetField<byte>("cerrada", 3);
                    }



                    double progreso = 0;
                    string mensaje = "";
                    string errores = "";

                    //Si el servidor no se puede guardar solo en local se actualizan de momento, no importa si es recogida o entrega
                    DataProvider.ResstablecerConexion(true);
                    // A failed connection leaves the notes saved only locally.
                    if (!DataProvider.Desconectado)
                    {
                        DataProvider.GuardarGeneral(ref progreso, ref mensaje, ref errores);
                    }


                }
                catch (Exception ex)
                {
                    mensaje_guardar = ex.Message;
                }
            }, FichasRecogidaEntrega.tokenTask).ContinueWith(task =>
            {
                oActivity.RunOnUiThread(() =>


                {
                    Global.FinalizarTareaSincronizacion();
                    FichasRecogidaEntrega.bCerrando = false;

                    // An empty message means the worker task finished without an exception.
                    if (mensaje_guardar != "")
                    {
                        // Mostrar cualquier error que notifique las Tasks
                        try
                        {
                            UIHelper.FinalizarProgressBar();
                            Toast.MakeText(this.oActivity, mensaje_guardar, ToastLength.Short).Show();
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
                            if (FichasRecogidaEntrega.tipoTrabajo == 1)
                                Toast.MakeText(this.oActivity, "Las observaciones de la recogida se ha guardado correctamente", ToastLength.Short).Show();
                            else
                                Toast.MakeText(this.oActivity, "El observaciones de la entrega se ha guardado correctamente", ToastLength.Short).Show();
                        }
                        catch (Exception)
                        {
                        }
                    }


                    // Runs after either outcome.
                    Global.QuitarFijacionRotacion(oActivity);
                });
            }, FichasRecogidaEntrega.tokenTask);
        }

        private void ButtonObservacionesCancel_Click(object sender, EventArgs e)
        {
            dialogConfirmacion.Dismiss();
        }

        /// <summary>Asks to confirm saving the notes of the closing page (ButtonGuardarObservaciones_Click).</summary>
        private void ImgGuardarObservaciones_Click(object sender, EventArgs e)
        {
            // Kept in a field so the accept and cancel handlers can dismiss it. A new dialog with
            // fresh handlers is built on each click.
            dialogConfirmacion = new TelratorDialog(oActivity, (int)TelratorDialog.TipoDialogo.Cualquiera);
            dialogConfirmacion.SetTitle("Guardar observaciones");
            dialogConfirmacion.SetCancelable(true);
            dialogConfirmacion.SetContentView(Resource.Layout.dialogsimple);
            ((TextView)dialogConfirmacion.FindViewById(Resource.Id.textoDialog)).Text = "¿Seguro quiere guardar las observaciones?";
            ((Button)dialogConfirmacion.FindViewById(Resource.Id.btnaceptar)).Click += ButtonGuardarObservaciones_Click;
            ((Button)dialogConfirmacion.FindViewById(Resource.Id.btncancelar)).Click += ButtonObservacionesCancel_Click;
            dialogConfirmacion.Show();
        }

        /// <summary>The fields a new pickup or delivery needs: centre, equipment type and description.</summary>
        public bool ValidarObligatorio(string descripcion)
        {
            // Only the empty string fails the description check, so whitespace counts as filled
            // in.
            return oCentro != null && oTipoEquipamiento != null && descripcion != "";
        }
    }
}
