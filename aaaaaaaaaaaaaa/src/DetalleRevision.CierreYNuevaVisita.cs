/*
 * Handles the end-of-work actions of the revision detail screen. These are quitting the app,
 * opening the equipment-revision screen for each equipment a search found, linking corrective
 * equipment, opening the closing screen, and capturing or removing the technician and client
 * signatures. It also saves a new visit by writing those signatures and an observation into every
 * matching revision row. The search handlers step through their result arrays with the
 * intIndiceEquipoBuscar and intIndiceEquipoBuscarCorrectivo fields, each advanced by one per
 * confirmation. The signature handlers keep the signature bytes and stroke points in fields that
 * GuardarNuevaVisita reads later, so signatures must be taken or removed before saving.
 */
using Android.App;
using Android.Content;
using Android.Graphics;
using Android.Views;
using Android.Widget;
using AndroidX.Core.App;
using Entidades;
using Negocio;
using FlatUI;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;

namespace aaaaaaaaaaaaaa
{
    public partial class DetalleRevision : Activity
    {
        #region Salir de la aplicación
        /// <summary>
        /// Shuts the app down in a fixed order: record the automatic stop, close the confirmation
        /// dialog, stop the background service, release resources, finish every activity of the
        /// task and finally kill the process. Any exception is swallowed, so a failure partway
        /// leaves the app running with the steps before it already done.
        /// </summary>
        private void SalirDeLaAplicacion(Dialog dialogConfirmacion)
        {
            try
            {
                ControlActividad.RegistrarParadaAutomatico(this);
                dialogConfirmacion.Dismiss();
                // Stopping the service has its own try so that a failure here still lets the
                // disposal, finishing and process kill run.
                try
                {
                    Intent intentServicio = Global.GetItentService(this);
                    StopService(intentServicio);
                }
                catch (System.Exception)
                {
                }
                Dispose();
                Global.Dispose();
                // FinishAffinity closes this activity and those below it in the task; KillProcess
                // then ends the process itself, so nothing after it runs.
                ActivityCompat.FinishAffinity(this);
                Android.OS.Process.KillProcess(Android.OS.Process.MyPid());
            }
            catch (System.Exception)
            {
            }
        }
        #endregion

        #region Equipos encontrados
        /// <summary>
        /// Finds the zone detail row for the selected equipment type, the result zone, the revision
        /// code, the planned date and the centre, and takes the first one by ascending IdObjZona.
        /// It then opens RevisionEquipos for the single equipment at intIndiceEquipoBuscar. If no
        /// row matches, nothing happens and the confirmation dialog stays open.
        /// </summary>
        private void AbrirRevisionEquipoEncontrado(Dialog dialogConfirmacion, Entidades.Zona oZonaResultado, int[] pListaEquiposEncontrados, bool pBusquedaQR)
        {
            try
            {
                string cantEquipos = "";
                ZonaDetalleRevision oZonaDetalle = null;
                List<ZonaDetalleRevision> oListZonaDetalle = null;
                // A default ConfigApp is used when none is stored, so the VerificacionPresencial
                // check below always has an object to read.
                ConfigApp config = new ConfigNE().Get();
                if (config == null)
                {
                    config = new ConfigApp();
                }
                // Single quotes are doubled because the code is placed inside a quoted literal of
                // the filter expression; a null code becomes an empty string.
                string codigoRevisionFiltro = (oRevision.Codigo ?? "").Replace("'", "''");
                // The planned date is converted to UTC before formatting, the same form
                // AbrirCierreRevision sends.
                oListZonaDetalle = oZonaDetalleRevisionNE.GetAll("IdObjTipoEquipamientoSistema=" + oTipoEquipamientoSeleccionado.IdObjeto.ToString() + " AND IdObjZona=" + oZonaResultado.IdObjeto.ToString() + " AND CodigoRevision='" + codigoRevisionFiltro + "' AND IdObjZona > 0 AND FechaPrevista='" + Entidades.DateTimeExtensions.ToShortDateString2(oRevision.FechaPrevista.ToUniversalTime()) + "' AND IdObjCentro=" + oRevision.Centro.IdObjeto.ToString(), "IdObjZona ASC");
                if (oListZonaDetalle.Count > 0)
                {
                    oZonaDetalle = oListZonaDetalle[0];
                }
                if (oZonaDetalle != null)
                {
                    try
                    {
                        // Reads the equipment count from EstadoItem, starting two characters after
                        // "l:". The length argument reduces to fin - 6. For example, with "Total:
                        // 5 Rev" inicio is 4 and fin is 9, so Substring(6, 3) gives " 5 ".
                        int inicio = oZonaDetalle.EstadoItem.IndexOf("l:");
                        int fin = oZonaDetalle.EstadoItem.IndexOf("Rev");
                        // If a marker is missing or the range overruns, the exception is swallowed
                        // and cantEquipos stays empty.
                        cantEquipos = oZonaDetalle.EstadoItem.Substring(inicio + 2, oZonaDetalle.EstadoItem.ToString().Length - (oZonaDetalle.EstadoItem.ToString().Length - fin + 6));
                    }
                    catch (System.Exception)
                    {
                    }
                    // The dialog may be null when this is called without a confirmation step.
                    if (dialogConfirmacion != null)
                    {
                        dialogConfirmacion.Dismiss();
                    }
                    // Activity is recorded as working on this revision before the next screen
                    // opens.
                    ControlActividad.RegistrarTrabajandoAutomatico(this, codigo_revision);
                    Intent intentRevision = new Intent(this, typeof(RevisionEquipos));
                    intentRevision.PutExtra("IdZonaDetalle", oZonaDetalle.IdObjeto.ToString());
                    intentRevision.PutExtra("IdRevision", oZonaDetalle.IdRevisionPlanificada);
                    intentRevision.PutExtra("CodigoRevision", oRevision.Codigo);
                    // An empty or non-numeric cantEquipos makes Convert.ToInt32 throw. The outer
                    // catch only logs it, so the revision screen is not opened, although the
                    // dialog has already been dismissed.
                    intentRevision.PutExtra("CantEquipos", Convert.ToInt32(cantEquipos.Trim()));
                    intentRevision.PutExtra("IdConjunto", 0);
                    List<int> listaEquipos = new List<int>();
                    // Only the equipment at the current search index is passed, as a one-element
                    // array.
                    listaEquipos.Add(pListaEquiposEncontrados[intIndiceEquipoBuscar]);
                    // Presence is recorded only for QR searches when the configuration flag equals
                    // 1. The equipment's own revision id is looked up, and a result of 0 means no
                    // matching revision, so nothing is saved.
                    if (pBusquedaQR && config.VerificacionPresencial == 1)
                    {
                        Equipamiento oEquipo = oEquipamientoNE.GetByID(pListaEquiposEncontrados[intIndiceEquipoBuscar].ToString(), false);
                        int idRevision = oRevisionNE.GetIdRevisionCentroPorIds(oRevision.IdObjCentro, (int)oEquipo.GetValor("IdObjTipoEquipamiento"), oRevision.FechaPrevista, oRevision.IdObjPeriodicidad, oZonaDetalle.IdObjZona, oEquipo.IdObjeto, oRevision.Codigo, true);
                        if (idRevision != 0)
                        {
                            oEquipamientoNE.GuardarVerificacionPresencial(idRevision, oEquipo.IdObjeto, DataProvider.IdObjTecnico);
                        }
                    }
                    intentRevision.PutExtra("IdEquipoBuscar", listaEquipos.ToArray());
                    // SingleTop with ClearTop reuses an existing RevisionEquipos instance in the
                    // task and removes any activities above it.
                    intentRevision.AddFlags(ActivityFlags.SingleTop);
                    intentRevision.AddFlags(ActivityFlags.ClearTop);
                    // Request code 0 identifies this launch when the result comes back.
                    StartActivityForResult(intentRevision, 0);
                    try
                    {
                        // Passing 0 for both animations turns off the transition; failures are
                        // ignored.
                        OverridePendingTransition(0, 0);
                    }
                    catch (System.Exception)
                    {
                    }
                }
            }
            catch (System.Exception ex)
            {
                Consola.WriteLine(ex.ToString());
            }
        }

        /// <summary>
        /// Moves to the next found equipment and queries it, or finishes the search when the
        /// current one was the last. For example, with 3 results the index advances from 0 to 1 and
        /// from 1 to 2. At 2 the rotation lock is released and the zone revision file is closed.
        /// The dialog is dismissed in both cases.
        /// </summary>
        private void ConsultarSiguienteEquipoEncontrado(Dialog dialogConfirmacion, int[] pListaEquiposEncontrados, string pCampoBuscar, Entidades.Zona oZonaResultado, bool pBusquedaQR)
        {
            if (intIndiceEquipoBuscar < pListaEquiposEncontrados.Length - 1)
            {
                // In a global search the selected type is cleared so that the previous equipment's
                // type does not carry over to the next one.
                if (bBusquedaGlobal)
                {
                    oTipoEquipamientoSeleccionado = null;
                }
                intIndiceEquipoBuscar = intIndiceEquipoBuscar + 1;
                ConsultarEquipoEncontrado(pListaEquiposEncontrados, pCampoBuscar, oZonaResultado, pBusquedaQR);
            }
            else
            {
                Global.QuitarFijacionRotacion(this);
                GestorArchivos.CloseZonaRevision(true);
            }
            dialogConfirmacion.Dismiss();
        }

        /// <summary>
        /// Delegates to the adapter, which adds the equipment type and links the row to the
        /// corrective action; errors are only logged.
        /// </summary>
        private void VincularEquipoCorrectivo(DataRow drEquipo, int IdAccionCorrectiva, TipoEquipamiento pTipoEquipoPadre, Entidades.Zona oZonaResultado)
        {
            try
            {
                oAdapter.AgregarTipoEquipamientoYVincularEquipoInstalacionCorrectivo(drEquipo, IdAccionCorrectiva, pTipoEquipoPadre, oZonaResultado);
            }
            catch (System.Exception ex)
            {
                Consola.WriteLine(ex.ToString());
            }
        }

        /// <summary>
        /// Same stepping as ConsultarSiguienteEquipoEncontrado, but over DataRow results with the
        /// corrective index. The selected type is always cleared. At the end only the rotation lock
        /// is released, and no zone file is closed.
        /// </summary>
        private void ConsultarSiguienteEquipoCorrectivo(Dialog dialogConfirmacion, DataRow[] pListaEquiposEncontrados, List<ConfTipoEq> oCamposBuscarAux, Entidades.Zona oZonaResultado, TipoEquipamiento pTipoEquipoPadre, int IdAccionCorrectiva)
        {
            if (intIndiceEquipoBuscarCorrectivo < pListaEquiposEncontrados.Length - 1)
            {
                oTipoEquipamientoSeleccionado = null;
                intIndiceEquipoBuscarCorrectivo = intIndiceEquipoBuscarCorrectivo + 1;
                ConsultarEquipoEncontradoBusquedaCorrectivo(pListaEquiposEncontrados, oCamposBuscarAux, oZonaResultado, pTipoEquipoPadre, IdAccionCorrectiva);
            }
            else
            {
                Global.QuitarFijacionRotacion(this);
            }
            dialogConfirmacion.Dismiss();
        }
        #endregion

        #region Cierre y nueva visita
        /// <summary>
        /// Opens CierreRevision with the centre, planned date, periodicity, planned-revision id and
        /// code of the current revision. Request code 3000 identifies its result.
        /// </summary>
        private void AbrirCierreRevision(Dialog dialogConfirmacionVisita)
        {
            dialogConfirmacionVisita.Dismiss();
            Intent intentCierre = new Intent(BaseContext, typeof(CierreRevision));
            intentCierre.PutExtra("IdCentro", oRevision.IdObjCentro);
            // The date is formatted from UTC, matching the filter in
            // AbrirRevisionEquipoEncontrado; GuardarNuevaVisita formats FechaPrevista without this
            // conversion.
            intentCierre.PutExtra("FechaPrevista", Entidades.DateTimeExtensions.ToShortDateString2(oRevision.FechaPrevista.ToUniversalTime()));
            intentCierre.PutExtra("IdPeriodicidad", oRevision.IdObjPeriodicidad);
            intentCierre.PutExtra("IdRevisionPlanificada", oRevision.IdObjeto);
            intentCierre.PutExtra("CodigoRevision", oRevision.Codigo);
            // BroughtToFront with ClearTop brings an existing CierreRevision forward and drops the
            // activities above it.
            intentCierre.AddFlags(ActivityFlags.BroughtToFront);
            intentCierre.AddFlags(ActivityFlags.ClearTop);
            StartActivityForResult(intentCierre, 3000);
            try
            {
                OverridePendingTransition(0, 0);
            }
            catch (System.Exception)
            {
            }
        }

        /// <summary>
        /// Opens the signature dialog preloaded with the technician's current points and image, so
        /// an existing signature can be viewed or redrawn. On save the bytes and points replace the
        /// fields. A non-null image switches the button to "Ver firma", shows the remove button,
        /// and decodes the bytes into the image view of dialogTextoFirmar. A null image resets the
        /// button and hides the remove button.
        /// </summary>
        private void FirmarTecnico(FlatButton btnFirmarTecnico, FlatButton btnQuitarFirmaTecnico)
        {
            try
            {
                TelratorFirmaDialog dialogFirma = new TelratorFirmaDialog(dialogTextoFirmar.Context, oPointsFirmaTecnico, firma_tecnico);
                dialogFirma.SetTitle("Introduzca la firma");
                dialogFirma.TituloFirma = "Firma del Técnico";
                dialogFirma.SetCancelable(true);
                dialogFirma.SetContentView(Resource.Layout.firma_revision);
                dialogFirma.NoCerrarDialogoAnterior = true;
                dialogFirma.GuardarFirmaEvent += (sender, ev) =>
                {
                    try
                    {
                        firma_tecnico = ev.Firma;
                        oPointsFirmaTecnico = ev.Points;
                        if (firma_tecnico != null)
                        {
                            btnFirmarTecnico.Text = "Ver firma";
                            btnQuitarFirmaTecnico.Visibility = ViewStates.Visible;
                            ImageView ivFirma = (ImageView)dialogTextoFirmar.FindViewById(Resource.Id.imgFirmaTecnicoRevision);
                            // The bytes must be an encoded image that BitmapFactory can read; a
                            // decode failure is swallowed by the handler's catch.
                            Bitmap bmpFirma = BitmapFactory.DecodeByteArray(firma_tecnico, 0, firma_tecnico.Length);
                            ivFirma.SetImageBitmap(bmpFirma);
                            ivFirma.Visibility = ViewStates.Visible;
                        }
                        else
                        {
                            btnFirmarTecnico.Text = "Firmar";
                            btnQuitarFirmaTecnico.Visibility = ViewStates.Gone;
                        }
                    }
                    catch (System.Exception)
                    {
                    }
                };
                dialogFirma.Show();
            }
            catch (System.Exception)
            {
            }
        }

        /// <summary>
        /// Client counterpart of FirmarTecnico. It uses the client fields, the client image view
        /// and the "Firma del Cliente" title; the flow is otherwise identical.
        /// </summary>
        private void FirmarCliente(FlatButton btnFirmarCliente, FlatButton btnQuitarFirmaCliente)
        {
            try
            {
                TelratorFirmaDialog dialogFirma = new TelratorFirmaDialog(dialogTextoFirmar.Context, oPointsFirmaCliente, firma_cliente);
                dialogFirma.SetTitle("Introduzca la firma");
                dialogFirma.TituloFirma = "Firma del Cliente";
                dialogFirma.SetCancelable(true);
                dialogFirma.SetContentView(Resource.Layout.firma_revision);
                dialogFirma.NoCerrarDialogoAnterior = true;
                dialogFirma.GuardarFirmaEvent += (sender, ev) =>
                {
                    try
                    {
                        firma_cliente = ev.Firma;
                        oPointsFirmaCliente = ev.Points;
                        if (firma_cliente != null)
                        {
                            btnFirmarCliente.Text = "Ver firma";
                            btnQuitarFirmaCliente.Visibility = ViewStates.Visible;
                            ImageView ivFirma = (ImageView)dialogTextoFirmar.FindViewById(Resource.Id.imgFirmaClienteRevision);
                            Bitmap bmpFirma = BitmapFactory.DecodeByteArray(firma_cliente, 0, firma_cliente.Length);
                            ivFirma.SetImageBitmap(bmpFirma);
                            ivFirma.Visibility = ViewStates.Visible;
                        }
                        else
                        {
                            btnFirmarCliente.Text = "Firmar";
                            btnQuitarFirmaCliente.Visibility = ViewStates.Gone;
                        }
                    }
                    catch (System.Exception)
                    {
                    }
                };
                dialogFirma.Show();
            }
            catch (System.Exception)
            {
            }
        }

        /// <summary>
        /// Asks for confirmation before removing the technician's signature. Accept clears both the
        /// bytes and the points, so the next FirmarTecnico starts empty and GuardarNuevaVisita
        /// writes a null Firma. It also resets the button label, hides the remove button and blanks
        /// the image. Cancel only closes the dialog.
        /// </summary>
        private void QuitarFirmaTecnico(FlatButton btnFirmarTecnico, FlatButton btnQuitarFirmaTecnico)
        {
            try
            {
                TelratorDialog dialogConfirmacion = new TelratorDialog(dialogTextoFirmar.Context, (int)TelratorDialog.TipoDialogo.Cualquiera);
                dialogConfirmacion.SetTitle("Eliminar firma");
                dialogConfirmacion.SetCancelable(true);
                dialogConfirmacion.SetContentView(Resource.Layout.show_dialog_confirmation);
                dialogConfirmacion.NoCerrarDialogoAnterior = true;
                ((TextView)dialogConfirmacion.FindViewById(Resource.Id.tvMessage)).Text = "Se borraran la firma del técnico. ¿Seguro quiere continuar?";
                ((Button)dialogConfirmacion.FindViewById(Resource.Id.btn_accept)).Click += (c, e) =>
                {
                    firma_tecnico = null;
                    oPointsFirmaTecnico = null;
                    btnFirmarTecnico.Text = "Firmar Técnico";
                    btnQuitarFirmaTecnico.Visibility = ViewStates.Gone;
                    ((ImageView)dialogTextoFirmar.FindViewById(Resource.Id.imgFirmaTecnicoRevision)).SetImageBitmap(null);
                    dialogConfirmacion.Dismiss();
                };
                ((Button)dialogConfirmacion.FindViewById(Resource.Id.btn_cancel)).Click += (x, f) =>
                {
                    dialogConfirmacion.Dismiss();
                };
                dialogConfirmacion.Show();
            }
            catch (System.Exception)
            {
            }
        }

        /// <summary>
        /// Client counterpart of QuitarFirmaTecnico, clearing firma_cliente and its points and the
        /// client image view.
        /// </summary>
        private void QuitarFirmaCliente(FlatButton btnFirmarCliente, FlatButton btnQuitarFirmaCliente)
        {
            try
            {
                TelratorDialog dialogConfirmacion = new TelratorDialog(dialogTextoFirmar.Context, (int)TelratorDialog.TipoDialogo.Cualquiera);
                dialogConfirmacion.SetTitle("Eliminar firma");
                dialogConfirmacion.SetCancelable(true);
                dialogConfirmacion.SetContentView(Resource.Layout.show_dialog_confirmation);
                dialogConfirmacion.NoCerrarDialogoAnterior = true;
                ((TextView)dialogConfirmacion.FindViewById(Resource.Id.tvMessage)).Text = "Se borraran la firma del cliente. ¿Seguro quiere continuar?";
                ((Button)dialogConfirmacion.FindViewById(Resource.Id.btn_accept)).Click += (c, e) =>
                {
                    firma_cliente = null;
                    oPointsFirmaCliente = null;
                    btnFirmarCliente.Text = "Firmar Cliente";
                    btnQuitarFirmaCliente.Visibility = ViewStates.Gone;
                    ((ImageView)dialogTextoFirmar.FindViewById(Resource.Id.imgFirmaClienteRevision)).SetImageBitmap(null);
                    dialogConfirmacion.Dismiss();
                };
                ((Button)dialogConfirmacion.FindViewById(Resource.Id.btn_cancel)).Click += (x, f) =>
                {
                    dialogConfirmacion.Dismiss();
                };
                dialogConfirmacion.Show();
            }
            catch (System.Exception)
            {
            }
        }

        /// <summary>
        /// Saves a new visit from the text in edValor; empty text only shows a prompt. The method
        /// loads the revision data file for oZonaAux, from the cached dictionary if present and
        /// otherwise through DataProvider.Open. It then updates every live revision row of this
        /// centre, date and code, saves the changes, and marks the linked planning as completed.
        /// Finally it saves the planned revision, makes the screen read-only and closes the signing
        /// dialog. Any exception is logged and the dialog stays open.
        /// </summary>
        private void GuardarNuevaVisita(TextView edValor, Entidades.Zona oZonaAux)
        {
            try
            {
                if (edValor.Text != "")
                {
                    int contador = 0;
                    // Local date form, used both in the file id and to match each row's
                    // FechaPrevista text.
                    string strFechaPrevista = Entidades.DateTimeExtensions.ToShortDateString2(oRevision.FechaPrevista);
                    // The value is discarded; the read only matters in that it can throw, which
                    // ends the method in the outer catch before any file is closed.
                    _ = oListZonasFinal[0];
                    ProgRevisionEqNE oProgRevisionEqNE = new ProgRevisionEqNE();
                    // The current zone file is closed and its dataset cleared so the tables below
                    // read the file of oZonaAux rather than a stale one.
                    GestorArchivos.CloseZonaRevision(true);
                    GestorArchivos.ArchivoDatRevision.Ds = null;
                    string idArchivo = GestorArchivos.GenerateIDArchivoRevision(oZonaAux.IdObjCentro, 0, strFechaPrevista, oZonaAux.IdObjeto, oRevision.Codigo, true);
                    if (GestorArchivos.dicArchivosRevision.ContainsKey(idArchivo))
                    {
                        GestorArchivos.ArchivoDatRevision.Ds = GestorArchivos.dicArchivosRevision[idArchivo];
                    }
                    else
                    {
                        DataProvider.Open(oZonaAux.IdObjCentro, oRevision.IdObjPeriodicidad, oRevision.FechaPrevista, oZonaAux.IdObjeto, oRevision.Codigo, false);
                    }
                    DataTable dtRevision = oRevisionNE.GetDataTable();
                    DataTable dtProgRevisionEq = oProgRevisionEqNE.GetDataTable();
                    GestorArchivos.ArchivoDatRevision.Ds.HasChanges();
                    // Joins revision rows to their programmed-equipment rows on
                    // IdObjProgRevisionEq and keeps those of this centre, date and code. Detached
                    // and deleted rows on either side are skipped.
                    IEnumerable<DataRow> revisiones = from r in dtRevision.AsEnumerable().Where(dataRow => dataRow.RowState != DataRowState.Detached && !(dataRow.RowState == DataRowState.Deleted))
                                                      join pr in dtProgRevisionEq.AsEnumerable().Where(dataRow => dataRow.RowState != DataRowState.Detached && !(dataRow.RowState == DataRowState.Deleted))
                                                      on r.Field<int>("IdObjProgRevisionEq") equals pr.Field<int>("IdObjeto")
                                                      where pr.Field<int>("IdObjCentro").Equals(oRevision.IdObjCentro) && r.Field<string>("FechaPrevista").Equals(strFechaPrevista) && r.Field<string>("Codigo").Equals(oRevision.Codigo)
                                                      select r;
                    if (revisiones != null)
                    {
                        // Both signatures are read once, so every matched row gets the same
                        // arrays.
                        byte[] firmaCliente = firma_cliente;
                        byte[] firmaTecnico = firma_tecnico;
                        foreach (DataRow drRevision in revisiones)
                        {
                            bool bSinCambiosPrevios = false;
                            // Detached and deleted rows were filtered out, so this flag is true
                            // only for rows that were Unchanged before this save.
                            if (drRevision.RowState != DataRowState.Added && drRevision.RowState != DataRowState.Modified)
                            {
                                bSinCambiosPrevios = true;
                            }
                            // The sync id is generated before the fields below change the row.
                            Global.GenerarIDSincroModificacion(drRevision, false);
                            // Every row is set to Cerrado 0 and PreCerrado 3, with the signatures,
                            // the current technician, the observation text and the current time as
                            // FechaRevision.
                            drRevision.SetField<byte>("Cerrado", 0);
                            drRevision.SetField<byte>("PreCerrado", 3);
                            drRevision.SetField<byte[]>("Firma", firmaTecnico);
                            drRevision.SetField<byte[]>("FirmaCliente", firmaCliente);
                            drRevision.SetField<int>("IdObjTecnico", DataProvider.IdObjTecnico);
                            drRevision.SetField<string>("observaciontecnico", edValor.Text);
                            string fechaRevision = Negocio.DateTimeExtensions.ToFullDateString(DateTime.Now);
                            drRevision.SetField<string>("FechaRevision", fechaRevision);
                            // Only the first row keeps its edits as pending changes. On later rows
                            // that had no earlier changes, AcceptChanges makes the new values the
                            // baseline. For example, with rows A and B Unchanged and C Modified, A
                            // stays Modified and its pending record is removed, B becomes
                            // Unchanged and C stays Modified.
                            if (contador > 0)
                            {
                                if (bSinCambiosPrevios)
                                {
                                    drRevision.AcceptChanges();
                                }
                            }
                            else
                            {
                                try
                                {
                                    // Rows.Contains and Rows.Find search by the table's primary
                                    // key, here the row's IdObjeto. Any failure, including a table
                                    // without a key, is only logged.
                                    DataTable dtPendientes = GestorArchivos.GetTablaCambiosRevisionPendientes(DataProvider.IdObjTecnico, "Revision");
                                    if (dtPendientes != null && dtPendientes.Rows.Contains(drRevision.Field<int>("IdObjeto")))
                                    {
                                        DataRow drPendiente = dtPendientes.Rows.Find(drRevision.Field<int>("IdObjeto"));
                                        GestorArchivos.QuitarRegistroCambiosRevisionPendientes(DataProvider.IdObjTecnico, drPendiente);
                                    }
                                }
                                catch (System.Exception ex)
                                {
                                    Datos.Consola.WriteLine(string.Concat("Error al quitar registro de datos pendientes:", ex.Message));
                                }
                            }
                            contador++;
                        }
                    }
                    // Saving is enabled only for this call and disabled again right after; mensaje
                    // receives any message from the save.
                    Data.DataService.PermitirGuardar = true;
                    Data.DataService.SaveDataSourceChangesRevision(ref mensaje, 0, true);
                    Data.DataService.PermitirGuardar = false;
                    ActualizarRevisiones();
                    PlanificacionTrabajoTecnicoNE oPlanificacionTrabajoTecnicoNE = new PlanificacionTrabajoTecnicoNE();
                    DataTable dtPlanificacionMasterMind = oNAVISION_MasterMind_PlanificacionNE.GetDataTable();
                    // Takes the first MasterMind planning row that is not yet completed and whose
                    // planning record is linked to this revision code. Only that one row is set to
                    // 1; when none matches, only the revision below is marked.
                    DataRow drPlanificacion = (from p in oPlanificacionTrabajoTecnicoNE.GetDataTable().AsEnumerable()
                                               join pm in dtPlanificacionMasterMind.AsEnumerable()
                                               on p.Field<int>("IdObjeto") equals pm.Field<int>("idObjPlanificacionTrabajoTecnico")
                                               where pm.Field<byte>("completadoMasterMind").Equals((byte)0) && p.Field<string>("codigoDocumentoVinculado").Equals(oRevision.Codigo)
                                               select pm).FirstOrDefault();
                    if (drPlanificacion != null)
                    {
                        drPlanificacion.SetField<byte>("completadoMasterMind", 1);
                    }
                    oRevision.CompletadoMasterMind = 1;
                    // The revision is passed by reference, so the save may replace oRevision.
                    oRevisionPlanificadaNE.Guardar(ref oRevision, false, false);
                    Global.GuardarCambiosLocalesGeneralDirecto(false);
                    // Edits are locked once saved, so the list can no longer change the closed
                    // data.
                    HacerEditable(false);
                    dialogTextoFirmar.Dismiss();
                    Consola.MostrarMensaje("Los datos se guardaron correctamente", "", 0, true, false, false, false);
                }
                else
                {
                    Consola.MostrarMensaje("Introduzca el motivo de la nueva visita", "", 0, true, false, false, false);
                }
            }
            catch (System.Exception ex)
            {
                Consola.WriteLine(ex.Message);
            }
        }
        #endregion

        /// <summary>Lets the revision be edited or not, in the screen and in its list.</summary>
        public void HacerEditable(bool pEditable)
        {
            // The flag is stored even when there is no adapter; when one exists,
            // NotifyDataSetChanged redraws the list so its rows pick up the new state.
            bEditable = pEditable;
            if (oAdapter != null)
            {
                oAdapter.Editable = pEditable;
                oAdapter.NotifyDataSetChanged();
            }
        }
    }
}
