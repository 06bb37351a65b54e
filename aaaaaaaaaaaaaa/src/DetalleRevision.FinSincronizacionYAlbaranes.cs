/*
 * Finishes a planned visit's sync on this screen, then runs a full sync and sets up its delivery
 * notes (albaranes). FinalizarSincronizacionRevision turns the visit-sync result string into
 * messages, a retry, or a reload of the visit that sets bEditable. AsyncGuardarCambiosGlobales
 * syncs the first zone, saves everything, and runs the SyncPrivoLor list update on a background
 * task. It then hands its error string to AsyncConfigurarAlbaranes on the UI thread. That method
 * either lets the user pick an order through CargarAlbaranConfigurado or asks the server to
 * generate an albaran. The shared state is strUrl, oSyncPrivolorNE, the GPS timer flag, the
 * rotation lock and the Global sync-task wait/finish calls.
 */
using System;
using System.Collections.Generic;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Views;
using Android.Widget;
using Negocio;
using Datos;
using Entidades;
using Sincronizacion;
using BaseNegocio;
using System.Threading.Tasks;

namespace aaaaaaaaaaaaaa
{
    public partial class DetalleRevision : Activity
    {
        #region SINCRONIZACION DE REVISION
        /// <summary>
        /// Handles the result of a visit sync. An empty or whitespace-only message means success.
        /// "revision_cerrada" locks the screen and still reloads the visit. A message containing
        /// "KO" reports a sync already in progress. "errorcentro" starts a retry, and any other
        /// text is shown to the user. mensaje_error is trimmed and lower-cased below, so it must
        /// not be null.
        /// </summary>
        private void FinalizarSincronizacionRevision(string mensaje_error, Android.App.Dialog dialogConfirmacion, bool bRequiereReiniciarRevision,
                                                     View imgSincronizarRevision, View imgRevisionesAnteriores, View imgAgregarZona, View imgFinalizarRevision)
        {
            // The progress bar is closed before any message, retry or restart below.
            FinalizarProgressBar();
            bool reintentarSincronizacion = false;

            if (mensaje_error.Trim() != "")
            {
                if (mensaje_error != "revision_cerrada")
                {
                    // The "KO" test is case-sensitive and comes before the other rules. A message
                    // containing both "KO" and "xml" therefore gets the in-progress text.
                    if (mensaje_error.IndexOf("KO") != -1)
                    {
                        Consola.MostrarMensaje("Existe una sincronizacion en curso sin completar. Espere un momento y vuelva a intentarlo", "", 0, true);
                    }
                    else
                    {
                        if (mensaje_error.ToLower().Contains("xml"))
                        {
                            mensaje_error = "Ha ocurrido un error producido por un corte de conexion durante la descarga de los datos desde el servidor. Por favor vuelva a intentarlo";
                        }

                        // The comparison uses the trimmed, lower-cased text, so " ErrorCentro "
                        // also takes the retry branch.
                        if (mensaje_error.Trim().ToLower() != "errorcentro")
                        {
                            Consola.MostrarMensaje(mensaje_error, "Telrator", 0, true);
                        }
                        else
                        {
                            Toast.MakeText(this, "Se produjo un problema con la conexion al sincronizar la revision. Vuelva a intentarlo", ToastLength.Short).Show();
                            // The flag stops the completion message and the restart further down,
                            // because a new attempt is starting.
                            reintentarSincronizacion = true;
                            // PerformClick invokes the sync button's click listener at once. The
                            // new attempt is started before this method carries on with the
                            // refresh below.
                            imgSincronizarRevision.PerformClick();
                        }
                    }
                }
                else
                {
                    // Server-closed visit: editing is turned off, the three action buttons are
                    // disabled, and every zone in oListZonasFinal gets its icon updated with
                    // false.
                    bEditable = false;
                    imgRevisionesAnteriores.Enabled = bEditable;
                    imgAgregarZona.Enabled = bEditable;
                    imgFinalizarRevision.Enabled = bEditable;
                    foreach (Zona oZona in oListZonasFinal)
                    {
                        oAdapter.ActualizarIconoZona(oZona.IdObjeto, false);
                    }
                }
            }

            // Runs for every result, including errors and the retry case.
            SincroTimerGPS.Activado = true;

            // Any exception in the refresh and reload is logged and the rotation lock is released.
            // The finally block below still stops the clock and ends the sync task.
            try
            {
                dialogConfirmacion.Dismiss();
                oAdapter.NotifyDataSetChanged();
                // A failure while redrawing the list is ignored, so it cannot skip the reload of
                // the visit state that follows.
                try
                {
                    lstDetalleRevision.RefreshDrawableState();
                    lstDetalleRevision.Invalidate();
                }
                catch (Exception)
                {

                }

                // Only success or a server-closed visit reloads the visit from local storage.
                // Other errors leave oRevision and bEditable as they were.
                if (mensaje_error.Trim() == "" || mensaje_error.Trim() == "revision_cerrada")
                {
                    oRevision = oRevisionPlanificadaNE.GetByCodigo(oRevision.Codigo, true);
                    // After a successful sync the local copy is saved as not closed, so
                    // Cerrado ends as 0 here unless the server reported the visit closed.
                    if (oRevision.Cerrado != 0 && mensaje_error.Trim() != "revision_cerrada")
                    {
                        oRevision.Cerrado = 0;
                        ((BaseNE<RevisionPlanificadaTecnico>)oRevisionPlanificadaNE).Guardar(ref oRevision, false, false);
                        Global.GuardarCambiosLocalesGeneralDirecto(false);
                    }

                    try
                    {
                        if (oListZonasFinal.Count > 0)
                        {
                            Global.CargarDataSetRevision(oRevision, oListZonasFinal[0], false);
                            if (GestorArchivos.ArchivoDatRevision.Ds != null)
                            {
                                // The old value is kept so a reopening can be detected. Example:
                                // PreCerrado was 1 and EstaPreCerradaRevision returns false, so it
                                // is saved as 0 and the reopened message appears. If it was
                                // already 0, nothing is shown.
                                byte precerradoAnterior = oRevision.PreCerrado;
                                esta_precerrada = oRevisionNE.EstaPreCerradaRevision(oRevision.FechaPrevista, oRevision.IdObjCentro, oRevision.Periodicidad.IdObjeto, oRevision.Codigo);
                                // The zone file is closed right after the pre-close query and
                                // before the visit is saved.
                                GestorArchivos.CloseZonaRevision(true);
                                // Only the change to 0 is made here. When the query reports the
                                // visit pre-closed, PreCerrado is left as it is.
                                if (!esta_precerrada)
                                {
                                    oRevision.PreCerrado = 0;
                                    ((BaseNE<RevisionPlanificadaTecnico>)oRevisionPlanificadaNE).Guardar(ref oRevision, false, false);
                                    Global.GuardarCambiosLocalesGeneralDirecto(false);
                                    if (precerradoAnterior != oRevision.PreCerrado)
                                    {
                                        Consola.MostrarMensaje("La revision ha sido reabierta desde otro dispositivo", "Telrator", 0, true);
                                    }
                                }
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        // A failure here is only logged. bEditable is still worked out below from
                        // whatever PreCerrado holds.
                        Datos.Consola.WriteLine("No se pudo actualizar el estado de revision: " + ex.Message);
                    }

                    // A blocked or server-closed visit stays read-only whatever PreCerrado says;
                    // otherwise the screen is editable exactly when PreCerrado is not 1.
                    if (!bBloqueada && mensaje_error.Trim() != "revision_cerrada")
                    {
                        if (oRevision.PreCerrado == 1)
                        {
                            bEditable = false;
                        }
                        else
                        {
                            bEditable = true;
                        }
                    }
                    else
                    {
                        bEditable = false;
                    }
                }

                // When the clock is enabled, neither the restart nor the completion message is
                // shown. The timings shown in the finally block take their place.
                if (!reintentarSincronizacion && !Negocio.Global.IsEnableClock())
                {
                    if (bRequiereReiniciarRevision)
                    {
                        RestartActivity();
                    }
                    else
                    {
                        Consola.MostrarMensaje("Proceso completado correctamente", "Telrator", 0, true);
                    }
                }
            }
            catch (Exception ex)
            {
                Global.QuitarFijacionRotacion(this);
                Consola.WriteLine(ex.ToString());
            }
            finally
            {
                // The finally block runs on every path out of the method. It stops the clock,
                // shows the collected timings if there are any, and calls
                // FinalizarTareaSincronizacion, the same end step AsyncConfigurarAlbaranes uses
                // after EsperarTareaSincronizacion.
                Negocio.Global.StopClock("Fin sincronizacion completa de revision", true);
                string tiempos = Negocio.Global.FinishClock();
                if (!string.IsNullOrEmpty(tiempos))
                {
                    Consola.MostrarMensaje(tiempos, "", 0, true);
                }
                Global.FinalizarTareaSincronizacion();
            }
        }
        #endregion

        #region SINCRONIZACION COMPLETA DG
        /// <summary>
        /// Full sync of this visit, followed by the delivery-note setup. It only runs when the
        /// visit has zone detail rows. Otherwise nothing happens and the confirmation dialog stays
        /// open.
        /// </summary>
        private async void AsyncGuardarCambiosGlobales(Android.App.Dialog dialogConfirmacion)
        {
            // The filter is built as text. Single quotes in the code are doubled (AB'1 becomes
            // 'AB''1'), the planned date is converted to UTC and formatted with
            // ToShortDateString2, and the centre id is left unquoted.
            if (oZonaDetalleRevisionNE.GetAll("CodigoRevision='" + (oRevision.Codigo ?? "").Replace("'", "''") +
                                              "' AND FechaPrevista='" + Entidades.DateTimeExtensions.ToShortDateString2(oRevision.FechaPrevista.ToUniversalTime()) +
                                              "' AND IdObjCentro=" + oRevision.Centro.IdObjeto.ToString(), "IdObjZona ASC").Count > 0)
            {
                dialogConfirmacion.Dismiss();

                string mensaje_error = "";
                string mensaje_sincronizacion = "";
                double dPorcSincro = 0;

                // Each run sets a fresh GUID as DataProvider.CurrentToken before any data call is
                // made.
                Guid pId = Guid.NewGuid();
                DataProvider.CurrentToken = pId.ToString();

                CrearProgressBar("Telrator", "Sincronizando datos de privoLor...", 0, false);

                // Rotation is locked for the whole run. The lock is released in
                // AsyncConfigurarAlbaranes, including its finally block.
                Global.FijarRotacion(this);
                // Waits for any earlier sync task before IniciarTarea and the background work
                // start.
                await Global.EsperarTareaSincronizacion();

                IniciarTarea();

                // The background work writes to mensaje_error, which the continuation reads after
                // this lambda has finished.
                await Task.Factory.StartNew(() =>
                {
                    try
                    {
                        string mensaje_error2 = "";
                        // The zone file is closed both before and after the zone sync.
                        GestorArchivos.CloseZonaRevision(true);
                        if (oListZonasFinal.Count > 0)
                        {
                            // Only the first zone in oListZonasFinal is synced, and only when the
                            // visit exists locally for its centre, UTC date, periodicity, zone and
                            // code.
                            if (oRevisionNE.ExisteRevision(oRevision.IdObjCentro,
                                                        oRevision.FechaPrevista.ToUniversalTime(),
                                                        oRevision.IdObjPeriodicidad,
                                                        oListZonasFinal[0].IdObjeto,
                                                        oRevision.Codigo))
                            {
                                mensaje_error2 = oAdapter.SincronizarZonaProceso(oListZonasFinal[0], false, false,
                                                                        true,
                                                                        true,
                                                                        true,
                                                                        false,
                                                                        false);

                                // "revision_cerrada" is not counted as an error here, so the
                                // general save below still runs for a visit closed on the server.
                                if (mensaje_error2 != "" && mensaje_error2 != "revision_cerrada")
                                {
                                    mensaje_error = mensaje_error2;
                                }
                            }
                        }
                        GestorArchivos.CloseZonaRevision(true);
                    }
                    catch (Exception ex)
                    {
                        // An exception message becomes the error, and the general save and list
                        // update are then skipped.
                        mensaje_error = ex.Message;
                    }

                    try
                    {
                        if (mensaje_error == "")
                        {
                            double dPorc = 0;
                            string mensaje = "";
                            string msgError = "";

                            // Counts as success only when GuardarGeneral returns true and dPorc is
                            // exactly 100. Otherwise its mensaje output, not msgError, becomes the
                            // error passed on.
                            if (DataProvider.GuardarGeneral(ref dPorc, ref mensaje, ref msgError) && dPorc == 100)
                            {
                                // The list update is limited to the single function name
                                // "SyncPrivoLor". Its message output becomes the result that
                                // AsyncConfigurarAlbaranes checks for "" or "OK".
                                List<string> listaFuncionesSincroCompleta = new List<string>();
                                listaFuncionesSincroCompleta.Add("SyncPrivoLor");

                                Global.IniciarActualizarLista(true, false, ref mensaje_sincronizacion, ref msgError, ref dPorcSincro,
                                    false, listaFuncionesSincroCompleta);
                                mensaje_error = mensaje_sincronizacion;
                            }
                            else
                            {
                                mensaje_error = mensaje;
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        mensaje_error = ex.Message;
                    }

                }, tokenTask).ContinueWith(task =>
                {
                    // The continuation does not run on the UI thread, so AsyncConfigurarAlbaranes
                    // is posted there with RunOnUiThread.
                    RunOnUiThread(() =>
                    {
                        AsyncConfigurarAlbaranes(mensaje_error);
                    });
                }, tokenTask);
            }
        }

        #endregion

        #region CONFIGURACION DE ALBARANES
        /// <summary>
        /// URL of the last albaran generated or found. It is shared between the background task and
        /// the dialog click handlers, which read it when clicked, so a later generation changes
        /// what an earlier dialog opens.
        /// </summary>
        string strUrl = "";
        /// <summary>
        /// Stays null until AsyncConfigurarAlbaranes creates it. CargarAlbaranConfigurado's accept
        /// handler reuses it.
        /// </summary>
        Negocio.SyncprivoLorNE oSyncPrivolorNE = null;
        /// <summary>
        /// Runs on the UI thread with the full-sync result. Only "" or "OK" go on to albaran setup;
        /// any other text is shown as an albaran error. Local sync records for orders and albaranes
        /// decide between picking an order and asking the server directly.
        /// </summary>
        private async void AsyncConfigurarAlbaranes(string mensaje_error)
        {
            try
            {
                // Closes the previous step's sync task and progress bar before new work starts.
                Global.FinalizarTareaSincronizacion();
                FinalizarProgressBar();

                if (mensaje_error == "" || mensaje_error == "OK")
                {
                    bool hay_pedidos = false;
                    oSyncPrivolorNE = new SyncprivoLorNE();
                    // Both lookups use the visit code and a table name with an empty document
                    // code. A null result means there is no local record of that kind.
                    SyncprivoLor oSynciPedidos = oSyncPrivolorNE.GetSyncprivoLor(oRevision.Codigo, "ven_pedido_cab", "", 100);
                    SyncprivoLor oSynciAlbaranes = oSyncPrivolorNE.GetSyncprivoLor(oRevision.Codigo, "ven_albaran_cab", "", 100);

                    hay_pedidos = (oSynciPedidos != null);
                    bool hay_albaranes = (oSynciAlbaranes != null);

                    strUrl = "";

                    // An order with no albaran goes to CargarAlbaranConfigurado. Every other case
                    // (an albaran exists, or neither exists) asks the server to generate one with
                    // order id 0.
                    if (!hay_albaranes && hay_pedidos)
                    {
                        CargarAlbaranConfigurado(oSynciPedidos);
                    }
                    else
                    {
                        string mensaje_error2 = "";

                        CrearProgressBar("Telrator", "Generando albaran, por favor espere...", 0, false);

                        await Global.EsperarTareaSincronizacion();

                        await Task.Factory.StartNew(() =>
                        {
                            try
                            {
                                // The GPS timer is paused around the server call and switched
                                // back on after it, also when GenerarAlbaran throws.
                                SincroTimerGPS.Activado = false;
                                strUrl = Sincronizacion.SyncroServiceCliente.GenerarAlbaran(codigo_revision, 0);
                                SincroTimerGPS.Activado = true;
                            }
                            catch (Exception ex)
                            {
                                // The exception message is kept in mensaje_error2, which the UI
                                // block reads. Besides real errors it can carry the "OK2"
                                // existing-albaran answer handled below.
                                mensaje_error2 = ex.Message;
                                SincroTimerGPS.Activado = true;
                            }
                        }).ContinueWith(task2 =>
                        {
                            RunOnUiThread(() =>
                            {
                                Global.FinalizarTareaSincronizacion();
                                FinalizarProgressBar();

                                try
                                {
                                    // No exception and a non-null URL offers to open the new
                                    // albaran. A null URL shows nothing.
                                    if (mensaje_error2 == "")
                                    {
                                        if (strUrl != null)
                                        {
                                            Android.App.Dialog dialogConfirmacionAlbaran = new TelratorDialog(this, (int)Global.TipoDialogo.INFORMACION);
                                            dialogConfirmacionAlbaran.SetTitle("Albaran Generado");
                                            dialogConfirmacionAlbaran.SetCancelable(true);
                                            dialogConfirmacionAlbaran.SetContentView(Resource.Layout.confirmacion);
                                            TextView textViewConfirmacion = (TextView)dialogConfirmacionAlbaran.FindViewById(Resource.Id.tvTextoConfirmacion);
                                            textViewConfirmacion.Text = "Albaran generado correctamente. ¿Quiere visualizarlo?";

                                            ((Button)dialogConfirmacionAlbaran.FindViewById(Resource.Id.BtnAceptarConfirmacion)).Click += (object a, EventArgs b) =>
                                            {
                                                try
                                                {
                                                    dialogConfirmacionAlbaran.Dismiss();
                                                    // Opens VisorWeb with the URL and title as extras,
                                                    // using request code 4000. strUrl is read at click
                                                    // time.
                                                    Intent intent = new Intent(this, typeof(VisorWeb));
                                                    intent.PutExtra("url", strUrl);
                                                    intent.PutExtra("titulo", "TELRATOR - Ver Albaran");
                                                    intent.AddFlags(ActivityFlags.BroughtToFront);
                                                    StartActivityForResult(intent, 4000);
                                                }
                                                catch (Exception ex)
                                                {
                                                    Consola.MostrarMensaje("No se pudo acceder a visualizar el albaran: " + ex.Message);
                                                }
                                            };
                                            ((Button)dialogConfirmacionAlbaran.FindViewById(Resource.Id.BtnCancelarConfirmacion)).Click += (object a, EventArgs b) =>
                                            {
                                                dialogConfirmacionAlbaran.Dismiss();
                                            };

                                            dialogConfirmacionAlbaran.Show();
                                        }
                                    }
                                    else if (mensaje_error2.StartsWith("OK2"))
                                    {
                                        string[] partes = mensaje_error2.Split("##", StringSplitOptions.None);
                                        strUrl = partes[1];

                                        Android.App.Dialog dialogConfirmacionAlbaran = new TelratorDialog(this, (int)Global.TipoDialogo.INFORMACION);
                                        dialogConfirmacionAlbaran.SetTitle("Albaran Existente");
                                        dialogConfirmacionAlbaran.SetCancelable(true);
                                        dialogConfirmacionAlbaran.SetContentView(Resource.Layout.confirmacion);
                                        TextView textViewConfirmacion = (TextView)dialogConfirmacionAlbaran.FindViewById(Resource.Id.tvTextoConfirmacion);
                                        textViewConfirmacion.Text = "El albaran ya existe para la revisión. ¿Quiere visualizarlo?";

                                        ((Button)dialogConfirmacionAlbaran.FindViewById(Resource.Id.BtnAceptarConfirmacion)).Click += (object a, EventArgs b) =>
                                        {
                                            try
                                            {
                                                dialogConfirmacionAlbaran.Dismiss();
                                                Intent intent = new Intent(this, typeof(VisorWeb));
                                                intent.PutExtra("url", strUrl);
                                                intent.PutExtra("titulo", "TELRATOR - Ver Albaran");
                                                intent.AddFlags(ActivityFlags.BroughtToFront);
                                                StartActivityForResult(intent, 4000);
                                            }
                                            catch (Exception ex)
                                            {
                                                Consola.MostrarMensaje("No se pudo acceder a visualizar el albaran: " + ex.Message);
                                            }
                                        };
                                        ((Button)dialogConfirmacionAlbaran.FindViewById(Resource.Id.BtnCancelarConfirmacion)).Click += (object a, EventArgs b) =>
                                        {
                                            dialogConfirmacionAlbaran.Dismiss();
                                        };

                                        dialogConfirmacionAlbaran.Show();
                                    }
                                    else
                                    {
                                        // Any other exception text is shown as a generation error.
                                        Consola.MostrarMensaje("Ocurrio un error al generar el albaran: " + mensaje_error2, "Telrator", 0, true);
                                    }
                                }
                                catch (Exception ex)
                                {
                                    Consola.WriteLine(ex.ToString());
                                }
                                finally
                                {
                                    // The rotation lock is released once the UI block has handled
                                    // the server answer.
                                    Global.QuitarFijacionRotacion(this);
                                }
                            });
                        });
                    }
                }
                else
                {
                    // A failed full sync ends here without any server call for the albaran.
                    Consola.MostrarMensaje("Ocurrio un error al generar el albaran: " + mensaje_error, "Telrator", 0, true);
                }
            }
            catch (Exception ex)
            {
                // The GPS timer is switched back on when anything in this method throws, including
                // an exception from CargarAlbaranConfigurado's server calls.
                SincroTimerGPS.Activado = true;
                Consola.WriteLine(ex.ToString());
            }
            finally
            {
                // The progress bar is closed and the rotation lock released on every exit from the
                // method.
                UIHelper.FinalizarProgressBar();
                Global.QuitarFijacionRotacion(this);
            }
        }

        /// <summary>
        /// Picks the order to build the albaran from. More than one linked order on the server
        /// opens a picker dialog; otherwise the passed local record is used. The server calls here
        /// run on the calling thread.
        /// </summary>
        private void CargarAlbaranConfigurado(SyncprivoLor oSynciPedidoRevision)
        {
            List<DocumentoVinculado> oListDocs = Sincronizacion.SyncroServiceCliente.GetListadoDocumentosVinculados(100, oRevision.Codigo, (int)Global.TipoDocumento.Pedido);

            // With 0 or 1 linked documents, oListDocs is not used, and the single-order path below
            // works from oSynciPedidoRevision.
            if (oListDocs.Count > 1)
            {
                TelratorDialog dialogPedido = new TelratorDialog(this, (int)Global.TipoDialogo.INFORMACION);
                dialogPedido.SetTitle("Seleccione un pedido de venta");
                dialogPedido.SetCancelable(true);
                dialogPedido.NoCerrarDialogoAnterior = true;
                dialogPedido.SetContentView(Resource.Layout.ventana_selecciona_pedido_albaran);
                                
                Spinner oLstPedidos = ((Spinner)dialogPedido.FindViewById(Resource.Id.spnPedidoAlbaranDialogo));
                // Both handlers capture this variable. ItemSelected sets it and the accept button
                // reads it.
                DocumentoVinculado oDocSeleccionado = null;
                // The spinner shows each document's Codigo field.
                Global.CargarComboListaItems<DocumentoVinculado>("DocumentoVinculado", oLstPedidos, oListDocs, "Codigo", false, false, Resource.Layout.spinner_item_prueba);
                // Set spinner selected value
                oLstPedidos.SetSelection(0);
                oLstPedidos.ItemSelected += (sender2, e2) =>
                {
                    try
                    {
                        // The item id is used as an index into oListDocs, so ids must match list
                        // positions. A negative id clears the choice, and an exception leaves the
                        // previous choice in place.
                        if (e2.Id >= 0) { oDocSeleccionado = oListDocs[(int)e2.Id]; }
                        else { oDocSeleccionado = null; }
                    }
                    catch (Exception)
                    {

                    }

                };

                ((Button)dialogPedido.FindViewById(Resource.Id.BtnAceptarPedidoAlbaranDialogo)).Click += (object a, EventArgs b) =>
                {
                    try
                    {
                        // With nothing selected, a prompt is shown and the picker stays open.
                        if (oDocSeleccionado != null)
                        {
                            // The chosen order is looked up again by its code so its IdObjprivoLor
                            // is known.
                            SyncprivoLor oSynciPedidos = oSyncPrivolorNE.GetSyncprivoLor(oRevision.Codigo, "ven_pedido_cab", oDocSeleccionado.Codigo, 100);

                            if (Sincronizacion.SyncroServiceCliente.VerificaPedidoAprobado(oSynciPedidos.IdObjprivoLor))
                            {
                                // An order with no sale lines gets an albaran generated from it.
                                // Otherwise the order is opened with AbrirPedidoAlbaranVentas.
                                if (!Sincronizacion.SyncroServiceCliente.TieneLineasPedidoVenta(oSynciPedidos.IdObjprivoLor))
                                {
                                    // As above, the GPS timer is paused around the server call;
                                    // the catch below switches it back on if GenerarAlbaran throws.
                                    SincroTimerGPS.Activado = false;
                                    strUrl = Sincronizacion.SyncroServiceCliente.GenerarAlbaran(codigo_revision, oSynciPedidos.IdObjprivoLor);
                                    SincroTimerGPS.Activado = true;

                                    if (strUrl != null)
                                    {
                                        Android.App.Dialog dialogConfirmacionAlbaran = new TelratorDialog(this, (int)Global.TipoDialogo.INFORMACION);
                                        dialogConfirmacionAlbaran.SetTitle("Albaran Generado");
                                        dialogConfirmacionAlbaran.SetCancelable(true);
                                        dialogConfirmacionAlbaran.SetContentView(Resource.Layout.confirmacion);
                                        TextView textViewConfirmacion = (TextView)dialogConfirmacionAlbaran.FindViewById(Resource.Id.tvTextoConfirmacion);
                                        textViewConfirmacion.Text = "Albaran generado correctamente. ¿Quiere visualizarlo?";

                                        ((Button)dialogConfirmacionAlbaran.FindViewById(Resource.Id.BtnAceptarConfirmacion)).Click += (object d, EventArgs f) =>
                                        {
                                            try
                                            {
                                                dialogConfirmacionAlbaran.Dismiss();
                                                Intent intent = new Intent(this, typeof(VisorWeb));
                                                intent.PutExtra("url", strUrl);
                                                intent.PutExtra("titulo", "TELRATOR - Ver Albaran");
                                                intent.AddFlags(ActivityFlags.BroughtToFront);
                                                StartActivityForResult(intent, 4000);
                                            }
                                            catch (Exception ex)
                                            {
                                                Consola.MostrarMensaje("No se pudo acceder a visualizar el albaran: " + ex.Message);
                                            }
                                        };
                                        ((Button)dialogConfirmacionAlbaran.FindViewById(Resource.Id.BtnCancelarConfirmacion)).Click += (object l, EventArgs m) =>
                                        {
                                            dialogConfirmacionAlbaran.Dismiss();
                                        };

                                        dialogConfirmacionAlbaran.Show();
                                    }
                                }
                                else
                                {
                                    AbrirPedidoAlbaranVentas(oSynciPedidos);
                                }

                                dialogPedido.Dismiss();
                            }
                            else
                            {
                                Consola.MostrarMensaje("El Pedido no se encuentra Aprobado/Validado y no se puede continuar con la Operación", "", 0, true);
                            }
                        }
                        else
                        {
                            Consola.MostrarMensaje("Seleccione un pedido", "", 0, true);
                        }
                    }
                    catch (Exception ex)
                    {
                        // On an exception the timer is switched back on and the error logged. The
                        // picker is not dismissed.
                        SincroTimerGPS.Activado = true;
                        Consola.WriteLine(ex.ToString());
                    }
                };
                ((Button)dialogPedido.FindViewById(Resource.Id.BtnCancelarPedidoAlbaranDialogo)).Click += (object a, EventArgs b) =>
                {
                    dialogPedido.Dismiss();
                };

                dialogPedido.Show();
            }
            else
            {
                // Single-order path: the same approval and sale-line checks as the picker. On
                // success the URL is only stored in strUrl and no viewer dialog is shown. An
                // exception here reaches AsyncConfigurarAlbaranes's catch, which switches the GPS
                // timer back on.
                if (Sincronizacion.SyncroServiceCliente.VerificaPedidoAprobado(oSynciPedidoRevision.IdObjprivoLor))
                {
                    if (!Sincronizacion.SyncroServiceCliente.TieneLineasPedidoVenta(oSynciPedidoRevision.IdObjprivoLor))
                    {
                        SincroTimerGPS.Activado = false;
                        strUrl = Sincronizacion.SyncroServiceCliente.GenerarAlbaran(codigo_revision, oSynciPedidoRevision.IdObjprivoLor);
                        SincroTimerGPS.Activado = true;
                    }
                    else
                    {
                        AbrirPedidoAlbaranVentas(oSynciPedidoRevision);
                    }
                }
                else
                {
                    Consola.MostrarMensaje("El Pedido no se encuentra Aprobado/Validado y no se puede continuar con la Operación", "", 0, true);
                }
            }
        }
        #endregion
    }
}
