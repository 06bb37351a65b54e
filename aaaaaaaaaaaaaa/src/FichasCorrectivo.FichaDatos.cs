/*
 * Drives the general-data tab of a corrective or installation work-order form. It loads one order
 * row through AccionCorrectivaNE into the tab's views, captures technician and client signatures
 * in dialogs, and writes edited selections back to the row before saving it locally or through the
 * deferred general save. CargarFichaDatosCorrectivo resets and refills the shared state: the
 * selected centre, client, zone, urgency, equipment type, technician, group, revision and linked
 * order, plus the signature bytes and points. The Guardar* methods then compare that state with
 * the stored row and save only when a field differs. IDPrincipal names the row (0 for an order not
 * yet saved). The bGuardando flag and the activity's bEstoyCargandoDatos flag keep saves and loads
 * from overlapping.
 */
using Android.App;
using Android.Content;
using Android.Graphics;
using Android.Locations;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using BaseNegocio;
using Entidades;
using Negocio;
using Plugin.Media;
using Plugin.Media.Abstractions;
using Serializacion;
using SignaturePad;
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Net.NetworkInformation;
using System.Threading.Tasks;
using PointF = System.Drawing.PointF;

namespace aaaaaaaaaaaaaa
{
    public partial class FichasCorrectivo
	{
        /// <summary>
        /// Host activity for this tab. It supplies dialogs, RunOnUiThread, the shared NE lookups,
        /// the loading flag, the risk message and the values passed in through datosMostrar.
        /// </summary>
        private MainTabsCorrectivos oActivity;
        /// <summary>
        /// Id of the order row this tab edits. A value of 0 makes the load treat the form as new
        /// and makes HuboCambios report pending changes; the load sets it from
        /// datosMostrar.IdPrincipal near its end.
        /// </summary>
        private int IDPrincipal;
        /// <summary>
        /// Business object used for every read and write of the order row in this tab:
        /// GetAccionCorrectiva, GetByID, Save and EstablecerFechaPrimeraAtencion.
        /// </summary>
        private AccionCorrectivaNE oAccionCorrectivaNE = new AccionCorrectivaNE();
        /// <summary>
        /// Client lookup by id, used when a centre is picked, when an order is loaded and when the
        /// save check needs the centre's client.
        /// </summary>
        private ClienteNE oClienteNE = new ClienteNE();
        /// <summary>
        /// Holds the notification date last read from the row, or DateTime.MinValue when the column
        /// is DBNull; it is set only when an existing order is loaded.
        /// </summary>
        private DateTime fecha_notificacion_aux;
        /// <summary>
        /// Holds the assignment date last read from the row, or DateTime.MinValue when the column
        /// is DBNull; like the notification copy, it is set only on load.
        /// </summary>
        private DateTime fecha_asignacion_aux;
        /// <summary>
        /// Folder that makedirs creates when missing and then empties on every call.
        /// </summary>
        private string tempDir;
        /// <summary>
        /// Set to 1 when IDPrincipal is 0 at load time and to 0 otherwise. A nonzero value picks
        /// the new-order branch and the immediate save at the end of the load.
        /// </summary>
        private int nuevo;

        #region Observaciones

        /// <summary>
        /// Click handler for saving observations. It asks for confirmation, and only the Yes button
        /// saves, through GuardarFichaGeneral(true, true). Any exception while the dialog is built
        /// (for example, a missing view id) is swallowed, so no dialog and no message appear.
        /// </summary>
        private void ImgGuardarObservaciones_Click(object sender, EventArgs e)
        {
            try
            {
                #region Dialogo confirmacion
                // The dialog type enum is passed as an int, as the TelratorDialog constructor
                // expects.
                TelratorDialog dialogConfirmacion = new TelratorDialog(oActivity, (int)TelratorDialog.TipoDialogo.Cualquiera);
                dialogConfirmacion.SetTitle("Guardar observaciones");
                dialogConfirmacion.SetCancelable(true);
                dialogConfirmacion.SetContentView(Resource.Layout.dialogMensajePantallaCompleta);
                (dialogConfirmacion.FindViewById<TextView>(Resource.Id.dialog_message)).Text = "¿Seguro quiere guardar las observaciones?";

                (dialogConfirmacion.FindViewById<Button>(Resource.Id.btnSi)).Click += (a, b) =>
                {
                    // The save finishes before Dismiss, so the dialog stays on screen while
                    // GuardarFichaGeneral runs on the UI thread.
                    GuardarFichaGeneral(true, true);
                    dialogConfirmacion.Dismiss();
                };
                (dialogConfirmacion.FindViewById<Button>(Resource.Id.btnNo)).Click += (a, b) =>
                {
                    // No leaves the row and the in-memory state as they were.
                    dialogConfirmacion.Dismiss();
                };
                dialogConfirmacion.Show();
                #endregion
            }
            catch (Exception)
            {
            }
        }
        #endregion


        #region ImagenAcciones

        /// <summary>
        /// Opens the technician signature dialog only while no points are held in memory, once
        /// per touch (on its down event). The stored signature is loaded from the order first. A
        /// locked form (bBloqueado) never shows the dialog.
        /// </summary>
        private void MSignature_Touch(object sender, View.TouchEventArgs e)
        {          
            // The dialog opens only while no technician points are held, and only on the Down
            // event. Move and Up events from the same gesture therefore cannot open more dialogs.
            // Once a signature is saved, oPointsTecnico is non-null and later touches do nothing
            // here.
            if (oPointsTecnico == null && e.Event.Action == MotionEventActions.Down)
            {
                // The row is read again on each opening, so a signature stored in the firma column
                // replaces whatever bytes were in memory. When the column is DBNull, the bytes
                // already held are kept.
                DataRow drAccionCorrectiva = oAccionCorrectivaNE.GetAccionCorrectiva(IDPrincipal);
                if (drAccionCorrectiva["firma"] != DBNull.Value)
                {
                    firma_tecnico = (byte[])drAccionCorrectiva["firma"];
                }

                if (firma_tecnico == null)
                {
                    oPointsTecnico = null;
                }

                // The dialog receives the current points and bytes, so it can show an earlier
                // signature.
                TelratorFirmaDialog dialogFirma = new TelratorFirmaDialog(oActivity, oPointsTecnico, firma_tecnico);
                dialogFirma.SetTitle("Introduzca la firma");
                dialogFirma.TituloFirma = "Firma de Técnico";
                dialogFirma.SetCancelable(true);
                dialogFirma.SetContentView(Resource.Layout.layoutdialogfirma);
                dialogFirma.NoCerrarDialogoAnterior = true;
                // The save callback stores the bytes and points first. Only when points came back
                // does it swap the pad for an image view showing the bytes.
                dialogFirma.GuardarFirmaEvent += delegate (object sender2, GuardarFirmaEventArgs ev)
                {
                    try
                    {
                        firma_tecnico = ev.Firma;
                        oPointsTecnico = ev.Points;

                        if (oPointsTecnico != null)
                        {
                            ImageView image = (ImageView)oView.FindViewById(Resource.Id.imgFirmaTecnico);

                            // The saved bytes are decoded straight into a bitmap. If the decode
                            // fails or the bytes are null, the catch below leaves firma_tecnico
                            // and oPointsTecnico already updated.
                            Bitmap bmp = BitmapFactory.DecodeByteArray(firma_tecnico, 0, firma_tecnico.Length);
                            image.SetImageBitmap(bmp);
                            image.Visibility = ViewStates.Visible;
                            // The pad is hidden and the image takes its place, so the user sees
                            // the captured image rather than live strokes.
                            mSignature.Visibility = ViewStates.Gone;

                            List<PointF> points = new List<PointF>();
                            points.Add(new PointF(0, 0));

                            // The pad gets a single (0,0) point instead of the real strokes. The
                            // hidden pad is then no longer empty, while the visible image shows
                            // the signature.
                            mSignature.LoadPoints(points.ToArray());
                        }
                    }
                    catch (Exception)
                    {
                    }

                };

                // On a locked form the dialog is built and its handler attached, but it is never
                // shown, so no signature can be changed.
                if (!bBloqueado) 
				{
                	dialogFirma.Show();
				}
            }
            
        }

        /// <summary>
        /// Client counterpart of MSignature_Touch. It uses the firmacliente column, firma_cliente,
        /// oPointsCliente, imgFirmaCliente and mSignatureCliente, and opens only on a Down touch
        /// while no client points are held and the form is not locked.
        /// </summary>
        private void MSignatureCliente_Touch(object sender, View.TouchEventArgs e)
        {
            if (oPointsCliente == null && e.Event.Action == MotionEventActions.Down)
            {
                // Re-reads the row so that a stored client signature takes priority over the bytes
                // in memory; a DBNull column leaves firma_cliente as it is.
                DataRow drAccionCorrectiva = oAccionCorrectivaNE.GetAccionCorrectiva(IDPrincipal);
                if (drAccionCorrectiva["firmacliente"] != DBNull.Value)
                {
                    firma_cliente = (byte[])drAccionCorrectiva["firmacliente"];
                }

                if (firma_cliente == null)
                {
                    oPointsCliente = null;
                }
                TelratorFirmaDialog dialogFirma = new TelratorFirmaDialog(oActivity, oPointsCliente, firma_cliente);
                dialogFirma.SetTitle("Introduzca la firma");
                dialogFirma.TituloFirma = "Firma de Cliente";
                dialogFirma.SetCancelable(true);
                dialogFirma.SetContentView(Resource.Layout.layoutdialogfirma);
                dialogFirma.NoCerrarDialogoAnterior = true;
                // On save, the client bytes and points are stored. When points exist, the bytes
                // are decoded into imgFirmaCliente and the client pad is hidden.
                dialogFirma.GuardarFirmaEvent += delegate (object sender2, GuardarFirmaEventArgs ev)
                {
                    try
                    {
                        firma_cliente = ev.Firma;
                        oPointsCliente = ev.Points;

                        if (oPointsCliente != null)
                        {
                            ImageView image = (ImageView)oView.FindViewById(Resource.Id.imgFirmaCliente);

                            Bitmap bmp = BitmapFactory.DecodeByteArray(firma_cliente, 0, firma_cliente.Length);
                            image.SetImageBitmap(bmp);
                            image.Visibility = ViewStates.Visible;
                            mSignatureCliente.Visibility = ViewStates.Gone;

                            List<PointF> points = new List<PointF>();
                            points.Add(new PointF(0, 0));

                            // As for the technician, a lone (0,0) point stands in for the strokes,
                            // and oPointsCliente being non-null stops further dialogs.
                            mSignatureCliente.LoadPoints(points.ToArray());
                        }
                    }
                    catch (Exception)
                    {
                    }

                };

                // The locked form never shows the client dialog.
                if (!bBloqueado) 
				{
                	dialogFirma.Show();
				}
            }
        }

        /// <summary>
        /// Wraps makedirs and turns any exception (for example, on a path that cannot be created)
        /// into false.
        /// </summary>
        private bool PrepareDirectory()
        {
            try
            {
                if (makedirs())
                {
                    return true;
                }
                return false;
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// Creates tempDir and any missing parents, then deletes each entry directly inside it. It
        /// returns whether the path ends up as a directory.
        /// </summary>
        private bool makedirs()
        {
            Java.IO.File oFile = new Java.IO.File(tempDir);
            if (!oFile.Exists())
            {
                oFile.Mkdirs();
            }
            // The IsDirectory check comes before ListFiles, so the listing is only requested for a
            // real directory.
            if (oFile.IsDirectory)
            {
                foreach (Java.IO.File file in oFile.ListFiles())
                {
                    file.Delete();
                }
            }
            return oFile.IsDirectory;
        }
        
        /// <summary>
        /// Turns a signature pad into image bytes. A blank pad returns null without touching the
        /// file system. Otherwise the image is written to a new file and read back as bytes through
        /// BinarySerializer.
        /// </summary>
        public byte[] GetFirma(LinearLayout v, SignaturePadView s)
        {
            string fileName = null;
            byte[] arrFirma = null;
            FileStream fileOutput;
            Bitmap saveBitmap = null;
            try
            {
                if (!s.IsBlank)
                {
                    // The bitmap is taken before any file work, so the catch below can dispose it
                    // if a later step throws.
                    saveBitmap = s.GetImage(true, true);

                    // Combining with an empty string leaves the Personal folder path as it is; the
                    // file goes there, not into tempDir.
                    string location = System.IO.Path.Combine(System.Environment.GetFolderPath(System.Environment.SpecialFolder.Personal), "");

                    // Empties tempDir as a side step; its boolean result does not affect what
                    // follows.
                    PrepareDirectory();

                    // GetRandomFileName returns an 8.3-style name. For example, "k2j4m8p1.x9z"
                    // loses its dot to become "k2j4m8p1x9z", and the fixed suffix and ".png" are
                    // appended, so each call writes a new file.
                    fileName = System.IO.Path.GetRandomFileName().Replace(".", "") + "asdasd2" + ".png";
                    fileOutput = new FileStream(System.IO.Path.Combine(location, fileName), FileMode.Create);

                    if (fileOutput != null)
                    {
                        // The bitmap is compressed in JPEG format at quality 50 into the open file
                        // stream.
                        saveBitmap.Compress(Bitmap.CompressFormat.Jpeg, 50, fileOutput);

                        // The bytes are produced while the stream is still open; flushing and
                        // closing follow.
                        arrFirma = new BinarySerializer().ConvertirStreamABinario(fileOutput, false);

                        fileOutput.Flush();
                        fileOutput.Close();
                        saveBitmap.Dispose();
                    }

                    return arrFirma;
                }
                return null;
            }
            catch (Exception)
            {
                if (saveBitmap != null)
                {
                    saveBitmap.Dispose();
                }
                return arrFirma;
            }
        }
        #endregion
		
        /// <summary>
        /// Reports pending changes when the general tab was edited, or when the order has no id yet
        /// (IDPrincipal 0), since an unsaved order always counts as changed.
        /// </summary>
        public bool HuboCambios()
        {
            return bSeModificoGeneral || IDPrincipal == 0;
        }

        /// <summary>
        /// Writes the closing tab back to the order row: the resolving technician and the closing
        /// date. Each field is set only when it differs from the row, and the save runs only when
        /// at least one did. The opening DataTable read has no effect on the result.
        /// </summary>
        public void GuardarFichaCierre(string pFechaCierre)
        {
            try
            {               
                DataTable dtAccionCorrectiva = oAccionCorrectivaNE.GetDataTable();

                DataRow drAccionCorrectiva = oAccionCorrectivaNE.GetAccionCorrectiva(IDPrincipal);

                bool bGuardar = false;

                // A missing row means nothing is written and no save happens.
                if (drAccionCorrectiva != null)
                {
                    // With no technician selected, IdObjTecnico_Resuelve is left as it is and is
                    // never cleared.
                    if (oTecnico != null)
                    {
                        // A DBNull column counts as different from any technician, so it is always
                        // filled. A stored id is replaced only when it differs from
                        // oTecnico.IdObjeto.
                        if (drAccionCorrectiva["IdObjTecnico_Resuelve"] != DBNull.Value)
                        {
                            if (drAccionCorrectiva.Field<int>("IdObjTecnico_Resuelve") != oTecnico.IdObjeto)
                            {
                                drAccionCorrectiva.SetField("IdObjTecnico_Resuelve", oTecnico.IdObjeto);
                                bGuardar = true;
                            }
                        }
                        else
                        {
                            drAccionCorrectiva.SetField("IdObjTecnico_Resuelve", oTecnico.IdObjeto);
                            bGuardar = true;
                        }
                    }
                    
                    // An empty string means "no change": this method never clears a stored closing
                    // date.
                    if(pFechaCierre != "")
                    {
                        string sFechacierreFicha = "";
                        // The stored date is formatted with ToFullDateString so both sides compare
                        // as text. An input that matches the stored text exactly causes no write.
                        if (drAccionCorrectiva["FechaCierre"] != DBNull.Value)
                            sFechacierreFicha = drAccionCorrectiva.Field<DateTime>("FechaCierre").ToFullDateString();
                        if (pFechaCierre != sFechacierreFicha)
                        {
                            // Only a differing text is parsed, with ToDateTimeTime, and stored in
                            // FechaCierre.
                            DateTime fechaCierre = pFechaCierre.ToDateTimeTime();
                            drAccionCorrectiva.SetField("FechaCierre", fechaCierre);
                            bGuardar = true;
                        }
                    }

                    // The first-attention date is set before the deferred general save, so the
                    // save includes it.
                    if (bGuardar)
                    {
                        oAccionCorrectivaNE.EstablecerFechaPrimeraAtencion(IDPrincipal);
                        Global.GuardarGeneralDiferido(oActivity);
                    }
                }
            }
            catch (Exception ex)
            {
                // Any failure goes back to the caller.
                throw ex;
            }
        }

        /// <summary>
        /// Fills the contact tab from the order, as GuardarFichaContacto saves it: the technicians' group
        /// and the assignment date (MinValue shows as empty).
        /// </summary>
        public void CargarFichaContactoCorrectivo()
        {
            DataRow drAccionCorrectiva = oAccionCorrectivaNE.GetAccionCorrectiva(IDPrincipal);
            if (drAccionCorrectiva == null)
                return;
            // An id of 0 stands for no group, and the in-memory selection becomes null. The button
            // keeps its earlier text in that case, because it is only written when a group is
            // found.
            int idGrupoTecnico = drAccionCorrectiva.Field<int>("IdObjGrupoTecnico");
            oGrupoTecnico = idGrupoTecnico == 0 ? null : oActivity.oGrupoTecnicoNE.GetByID(idGrupoTecnico);
            TextView btnGrupoTecnico = oView.FindViewById<TextView>(Resource.Id.btnGrupoTecnico);
            if (btnGrupoTecnico != null && oGrupoTecnico != null)
                btnGrupoTecnico.Text = oGrupoTecnico.Codigo + " - " + oGrupoTecnico.Nombre;
            EditText edtFechaAsignacion = oView.FindViewById<EditText>(Resource.Id.txtFechaAsignacion);
            // A date is shown only when the column is not DBNull and is not MinValue;
            // GuardarFichaContacto writes MinValue when the field is emptied.
            if (edtFechaAsignacion != null && drAccionCorrectiva["FechaAsignacion"] != DBNull.Value && drAccionCorrectiva.Field<DateTime>("FechaAsignacion") != DateTime.MinValue)
                edtFechaAsignacion.Text = drAccionCorrectiva.Field<DateTime>("FechaAsignacion").ToFullDateHHMMString();
        }

        /// <summary>
        /// Writes the contact tab back: the technicians' group and the assignment date. When either
        /// changes, the order phase and the status banner are set from the group and the row is
        /// saved locally.
        /// </summary>
        public void GuardarFichaContacto(string pFechaAsignacion)
        {
            try
            {
                DataRow drAccionCorrectiva = oAccionCorrectivaNE.GetAccionCorrectiva(IDPrincipal);
                if (drAccionCorrectiva != null)
                {
                    // This runs on the row before any comparison, whether or not a field changes
                    // afterwards.
                    Global.GenerarIDSincroModificacion(drAccionCorrectiva, false);
                    bool bGuardar = false;

                    if (oGrupoTecnico != null)
                    {
                        // A null group leaves IdObjGrupoTecnico as stored. Only a different id
                        // counts as a change.
                        if (drAccionCorrectiva.Field<int>("IdObjGrupoTecnico") != oGrupoTecnico.IdObjeto)
                        {
                            drAccionCorrectiva.SetField("IdObjGrupoTecnico", oGrupoTecnico.IdObjeto);
                            bGuardar = true;
                        }
                    }

                    if (pFechaAsignacion != "")
                    {
                        string sFechaAsignacionFicha = "";
                        if (drAccionCorrectiva["FechaAsignacion"] != DBNull.Value)
                            sFechaAsignacionFicha = drAccionCorrectiva.Field<DateTime>("FechaAsignacion").ToFullDateHHMMString();
                        if (pFechaAsignacion != sFechaAsignacionFicha)
                        {
                            DateTime fechaAsignacion = pFechaAsignacion.ToDateTimeTime();
                            drAccionCorrectiva.SetField("FechaAsignacion", fechaAsignacion);
                            bGuardar = true;
                        }
                    }
                    else
                    {
                        // An empty field writes MinValue but does not set bGuardar, so clearing
                        // the date alone triggers no save in this method.
                        drAccionCorrectiva.SetField("FechaAsignacion", DateTime.MinValue);
                    }


                    if (bGuardar)
                    {
                        // The phase comes from the group. A nonzero group id gives idFaseAccion 1
                        // and "Pendiente Trabajo"; a group whose id is 0 gives 0 and "Pendiente
                        // Asignar". With no group selected, the phase is left as it is.
                        if (oGrupoTecnico != null)
                        {
                            if (oGrupoTecnico.IdObjeto != 0)
                            {
                                drAccionCorrectiva["idFaseAccion"] = 1;

                                // The banner is updated through RunOnUiThread, so this method can
                                // be called from a background task.
                                oActivity.RunOnUiThread(() =>
                                {
                                    MainTabsCorrectivos.txtEstado.Text = "Pendiente Trabajo";
                                    MainTabsCorrectivos.txtEstado.SetBackgroundColor(Android.Graphics.Color.ParseColor("#FFC800"));
                                });
                            }
                            else
                            {
                                drAccionCorrectiva["idFaseAccion"] = 0;
                                oActivity.RunOnUiThread(() =>
                                {
                                    MainTabsCorrectivos.txtEstado.Text = "Pendiente Asignar";
                                    MainTabsCorrectivos.txtEstado.SetBackgroundColor(Android.Graphics.Color.ParseColor("#FFC800"));
                                });
                            }
                        }
                        // The first-attention date is set before the local save so that both are
                        // stored together.
                        oAccionCorrectivaNE.EstablecerFechaPrimeraAtencion(IDPrincipal);
                        Global.GuardarCambiosLocalesGeneralDirecto(false);
                    }

                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Writes the equipment tab back: the planned revision code and the linked corrective
        /// order. The caller can pass the view to use from now on as oView.
        /// </summary>
        public void GuardarFichaEquipos(View pView = null)
        {
            try
            {
                if (pView != null)
                {
                    oView = pView;
                }

                DataRow drAccionCorrectiva = oAccionCorrectivaNE.GetAccionCorrectiva(IDPrincipal);
                if (drAccionCorrectiva != null)
                {
                    // As in the contact save, this runs on the row before any field is compared.
                    Global.GenerarIDSincroModificacion(drAccionCorrectiva, false);

                    bool bGuardar = false;
                    if (oRevisionPlanificadaTecnico != null)
                    {
                        // The code is compared as a string, so a null stored code differs from any
                        // non-null revision code and is replaced.
                        if (drAccionCorrectiva.Field<string>("CodigoRevision") != oRevisionPlanificadaTecnico.Codigo)
                        {
                            drAccionCorrectiva.SetField("CodigoRevision", oRevisionPlanificadaTecnico.Codigo);
                            bGuardar = true;
                        }
                    }

                    if (oAccionCorrectivaVinculada != null)
                    {
                        // Reading the link as int? turns a DBNull column into null. That null
                        // never equals a linked id, so the first link is always written.
                        if (drAccionCorrectiva.Field<int?>("IdObjAccionCorrectiva_Vinculada") != oAccionCorrectivaVinculada.IdObjeto)
                        {
                            drAccionCorrectiva.SetField("IdObjAccionCorrectiva_Vinculada", oAccionCorrectivaVinculada.IdObjeto);
                            bGuardar = true;
                        }
                    }

                    // bHayCambiosFichaEquipos lets edits tracked elsewhere on the equipment tab
                    // force the save even when neither of these two fields changed.
                    if(bGuardar || bHayCambiosFichaEquipos)
                    {
                        oAccionCorrectivaNE.EstablecerFechaPrimeraAtencion(IDPrincipal);
                        Global.GuardarCambiosLocalesGeneralDirecto(false);
                    }
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Text-change handler: a field with text gets the normal background, and an empty field
        /// gets the cancelable one.
        /// </summary>
        private void CambiaCampo(object sender,EventArgs arg)
        {
            try
            {
                // The sender must be a TextView or subclass; any other sender throws, and the
                // empty catch ignores it.
                TextView telem = (TextView)sender;
                if (telem.Text != "")
                {
                    telem.SetBackgroundDrawable(oActivity.Resources.GetDrawable(Resource.Drawable.textViewCampoNormal));
                }
                else
                {
                    telem.SetBackgroundDrawable(oActivity.Resources.GetDrawable(Resource.Drawable.textViewCampoNormalCancelable));
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Método que verifica que todos los campos obligatorios se hayan seleccionado para dar de alta el registro para el cliente seleccionado.
        /// Devuelve true si todos los campos están y false si falta alguno
        /// </summary>       
        public bool ValidarObligatorio(string descripcion_problema) 
        {
            try
            {
                // Every check runs, with no early exit, and any single failure is enough to return
                // false.
                bool b = true;

                if (oCentro == null)
                {
                    b = false;
                }
                if (oTipoEquipamiento == null)
                {
                    b = false;
                }               
                if (descripcion_problema == "")
                {
                    b = false;
                }
                // A zone is required only for work type 1 while the zone spinner is visible. The
                // load makes that spinner Invisible for type 1, so for example a loaded type-1
                // order with no zone still passes this check.
                if (tipoOrdenTrabajo == 1 && oZona == null && cmbZona.Visibility == ViewStates.Visible)
                {
                    b = false;
                }

                // The urgency, held as oSeveridad, is required for every work type.
                if (oSeveridad == null)
                {
                    b = false;
                }

                return b; 
            }
            catch (Exception ex)
            {
                // Any exception, such as cmbZona not yet found, goes back to the caller.
                throw ex;
            }
        }
        #region Eventos

        /// <summary>
        /// Evento que se mostrará recorriendo cada uno de los campos existentes en el panel General(nombre cliente,nombre de centro,etc).Si el campo esta obligatorio hay dos tipo de drawable , uno cuando se esta seleccionando el otro cuando se pasa al otro campo. 
        /// </summary>       
        public void FocusCampo(object sender, View.FocusChangeEventArgs e)
        {
            try
            {
                TextView telem = (TextView)sender;
                // A focused field gets the focus background. On leaving, it always gets the
                // cancelable background, whatever its text; CambiaCampo picks between normal and
                // cancelable by content.
                if (e.HasFocus)
                {
                    telem.SetBackgroundDrawable(oActivity.Resources.GetDrawable(Resource.Drawable.textViewCampoNormalFoco));
                }
                else 
                {
                    telem.SetBackgroundDrawable(oActivity.Resources.GetDrawable(Resource.Drawable.textViewCampoNormalCancelable));
                }
            }
            catch (Exception)
            {
            }
        }
        #endregion
		
  
        #region GestionAccionesCorrectivas

        /// <summary>
        /// Evento para guardar la averia pulsando en el boton inicio
        /// </summary>        
        public void GuardarEvento(object sender, EventArgs ev)
        {
            Dialog dialogConfirmacion;
            try
            {
                // bGuardando guards against a second tap: while a save is running or its dialog is
                // pending, the button does nothing.
                if (!bGuardando)
                {
                    string sMensaje = "";
                    if (oCentro != null)
                    {

                        // The client text is the default. A blocked centre later replaces both
                        // this text and the block type, so the centre wins. For example, client
                        // type 5 and centre type 7 give "El centro esta bloqueado" with type 7's
                        // description.
                        string sBloqueoCliente = "- El cliente esta bloqueado";
                        int idTipoBloqueo = 0;
                        // The centre's client is filled in on demand: first from oCliente,
                        // otherwise looked up by the centre's client id.
                        if (oCentro.Cliente == null)
                        {
                            oCentro.Cliente = oCliente;
                            if (oCentro.Cliente == null)
                            {
                                oCentro.Cliente = oClienteNE.GetByID(oCentro.IdObjCliente);
                            }
                        }
                        int idObjTipoBloqueoCliente = oCentro.Cliente.IdObjTipoBloqueo;
                        if (idObjTipoBloqueoCliente != 0)
                        {
                            idTipoBloqueo = idObjTipoBloqueoCliente;
                        }
                        int idObjTipoBloqueo = oCentro.IdObjTipoBloqueo;
                        if (idObjTipoBloqueo != 0)
                        {
                            sBloqueoCliente = "- El centro esta bloqueado";
                            idTipoBloqueo = idObjTipoBloqueo;
                        }
                        // A block type of 0 means not blocked. If the type id is not found,
                        // sMensaje stays empty and no block warning is shown.
                        TipoBloqueoNE oTipoBloqueoNE = new TipoBloqueoNE();

                        if (idTipoBloqueo != 0)
                        {
                            TipoBloqueo oTipoBloqueo = oTipoBloqueoNE.GetByID(idTipoBloqueo.ToString());

                            if (oTipoBloqueo != null)
                            {
                                sMensaje = sBloqueoCliente + " por el siguiente motivo " + System.Environment.NewLine + oTipoBloqueo.Descripcion;
                            }
                        }
                    }

                    // A confirmation is needed when the centre requires a prior budget, when a
                    // block message exists, or when a risk message exists. Otherwise the save runs
                    // at once.
                    if (requierePresupuesto || sMensaje != "" || sMensajeRiesgo != "")
                    {
                        if (requierePresupuesto)
                        {
                            if (sMensaje != "")
                            {
                                // The block and budget messages are separated by a blank line. A
                                // risk-only case leaves sMensaje empty, so the dialog shows only
                                // the question appended below.
                                sMensaje = sMensaje + System.Environment.NewLine + System.Environment.NewLine + "- El centro seleccionado requiere presupuesto previo";
                            }
                            else
                            {
                                sMensaje = "- El centro seleccionado requiere presupuesto previo";
                            }
                        }

                        // The question is appended in every warning case, with a leading space.
                        sMensaje += " ¿Seguro quiere continuar?";

                        #region Dialogo confirmacion
                        dialogConfirmacion = new TelratorDialog(oActivity, (int)TelratorDialog.TipoDialogo.Cualquiera);
                        dialogConfirmacion.SetTitle("Telrator");
                        dialogConfirmacion.SetCancelable(true);
                        dialogConfirmacion.SetContentView(Resource.Layout.dialogMensajePantallaCompletaConfirmacion);
                        (dialogConfirmacion.FindViewById<TextView>(Resource.Id.dialog_message)).Text = sMensaje;

                        (dialogConfirmacion.FindViewById<Button>(Resource.Id.btnSi)).Click += (a, b) =>
                        {
                            try
                            {
                                // The flag is raised for the duration of the save and lowered once
                                // GuardarFichaGeneral returns.
                                bGuardando = true;

                                GuardarFichaGeneral();

                                bGuardando = false;

                                dialogConfirmacion.Dismiss();
                            }
                            catch (Exception ex)
                            {
                                // Failures in the Yes handler are shown through
                                // Consola.MostrarError with the failing method's name.
                                Consola.MostrarError(ex.Message, ex.TargetSite.Name, "");
                            }
                        };
                        (dialogConfirmacion.FindViewById<Button>(Resource.Id.btnNo)).Click += (a, b) =>
                        {
                            dialogConfirmacion.Dismiss();
                        };
                        dialogConfirmacion.Show();
                        #endregion
                    }
                    else
                    {
                        // The direct path uses the same flag bracket around GuardarFichaGeneral as
                        // the confirmed path.
                        bGuardando = true;

                        GuardarFichaGeneral();

                        bGuardando = false;
                    }
                }
            }
            catch (Exception ex)
            {
                // The outer catch lowers the flag so the button works again, then shows the error
                // as a message.
                bGuardando = false;
                Consola.MostrarMensaje(ex.Message, "Telrator", 0, true, false, false, false);
            }
        }

        public void ReAbrirEvento(object sender, EventArgs ev)
        {
            Dialog dialogConfirmacion;
            
            try
            {
                if (!bGuardando)
                {

                    // The flag is raised before the dialog appears. No lowers it, and Yes lowers
                    // it once the background work finishes.
                    bGuardando = true;
                    string mensaje_guardar = "";
                    String sTipoTrabajo = " acción correctiva";
                    // Work type 1 is worded as a corrective action, and every other type as an
                    // installation.
                    if (tipoOrdenTrabajo != 1)
                    {
                        sTipoTrabajo = " instalación";
                    }

                    #region Dialogo confirmacion
                    dialogConfirmacion = new TelratorDialog(oActivity, (int)TelratorDialog.TipoDialogo.Cualquiera);
                    dialogConfirmacion.SetTitle("Re abrir " + sTipoTrabajo);
                    dialogConfirmacion.SetCancelable(true);
                    dialogConfirmacion.SetContentView(Resource.Layout.dialogMensajePantallaCompletaConfirmacion);
                    (dialogConfirmacion.FindViewById<TextView>(Resource.Id.dialog_message)).Text = "¿Seguro quiere abrir la " + sTipoTrabajo + "?";

                    (dialogConfirmacion.FindViewById<Button>(Resource.Id.btnSi)).Click += async (a, b) =>
                    {                        
                        try
                        {                            
                                #region Si todo es correcto
                                // With no saved order (IDPrincipal 0), nothing is reopened; the
                                // flag is lowered and the dialog closes.
                                if (this.IDPrincipal != 0)
                                {
                                    DataTable dtAccionCorrectiva = null;
                                    DataRow drAccionCorrectiva = null;

                                    UIHelper.CrearProgressBar("Telrator", "Guardando registro, por favor espere...", 0, false, false, "", false);

                                    await Task.Factory.StartNew(() =>
                                    {
                                        try
                                        {
                                            IniciarTarea();
                                            dtAccionCorrectiva = oAccionCorrectivaNE.GetDataTable();
                                            drAccionCorrectiva = oAccionCorrectivaNE.GetAccionCorrectiva(IDPrincipal);

                                            // This runs on the row before the null check below.
                                            Global.GenerarIDSincroModificacion(drAccionCorrectiva, false);

                                            if (drAccionCorrectiva != null)
                                            {
                                                // Reopening clears the assignment and closing dates
                                                // to MinValue, sets idFaseAccion 2 and IdObjEstado
                                                // 3, and shows "Pendiente Visitar".
                                                drAccionCorrectiva["FechaAsignacion"] = DateTime.MinValue;
                                                drAccionCorrectiva["FechaCierre"] = DateTime.MinValue;
                                                drAccionCorrectiva["idFaseAccion"] = 2;
                                                drAccionCorrectiva["IdObjEstado"] = 3;

                                                // View changes go through RunOnUiThread because this
                                                // code runs inside Task.Factory.StartNew.
                                                oActivity.RunOnUiThread(() =>
                                                {
                                                    TextView txtEstado = oActivity.FindViewById<TextView>(Resource.Id.txtEstado);
                                                    txtEstado.Text = "Pendiente Visitar";
                                                    txtEstado.SetBackgroundColor(Android.Graphics.Color.ParseColor("#FFC800"));
                                                });

                                                oAccionCorrectivaNE.EstablecerFechaPrimeraAtencion(IDPrincipal);
                                                // Save order: local direct save, then an operation
                                                // record of type AccionCorrectiva_ReAbierta, then
                                                // the deferred general save through the activity.
                                                Global.GuardarCambiosLocalesGeneralDirecto(false);                                                

                                                new OperacionTecnicoNE().AltaOperacionAccionCorrectiva(IDPrincipal, EnumOperacion.AccionCorrectiva_ReAbierta);

                                                Global.GuardarGeneralDiferido(oActivity);

                                                bGuardando = false;

                                                // After saving, the UI thread returns to the first
                                                // tab, rebuilds the tabs, confirms, ends the task,
                                                // and redraws the current tab's background.
                                                oActivity.RunOnUiThread(() =>
                                                {
                                                    try
                                                    {
                                                        oActivity.iPosicionActual = 0;
                                                        oActivity.InitializeTabs();
                                                        UIHelper.MostrarMensaje("Telrator", "Datos guardados correctamente.");
                                                        Global.FinalizarTarea();

                                                        TabInfo otTabInfo = (TabInfo)oActivity.mapTabInfo[oActivity.sTabActual()];

                                                        oActivity.UpdateBackground(otTabInfo.View, -1, 1200, true);

                                                        // The second UpdateBackground call, with 950 and
                                                        // false, is skipped for the "Informe técnico" and
                                                        // "Valoración" tabs; those keep only the 1200 call.
                                                        if (oActivity.sTabActual() != "Informe técnico" && oActivity.sTabActual() != "Valoración")
                                                        {
                                                            oActivity.UpdateBackground(otTabInfo.View, -1, 950, false);
                                                        }
                                                    }
                                                    catch (Exception ex)
                                                    {
                                                        Global.FinalizarTarea();
                                                        Consola.MostrarError(ex.Message, System.Reflection.MethodInfo.GetCurrentMethod().Name, "");
                                                    }
                                                });

                                            }
                                        }
                                        catch (Exception ex)
                                        {
                                            // A failure on the worker thread lowers the flag and
                                            // shows the error. The awaiting handler still goes on
                                            // to dismiss the dialog.
                                            bGuardando = false;
                                            Consola.MostrarError(ex.Message, System.Reflection.MethodInfo.GetCurrentMethod().Name);
                                        }
                                    });
                                }



                                #endregion
                                // This runs after the await whether or not the task failed.
                                bGuardando = false;
                            
                            dialogConfirmacion.Dismiss();
                        }
                        catch (Exception ex)
                        {
                            Consola.MostrarError(ex.Message, System.Reflection.MethodInfo.GetCurrentMethod().Name);
                        }
                    };
                    (dialogConfirmacion.FindViewById<Button>(Resource.Id.btnNo)).Click += (a, b) =>
                    {
                        bGuardando = false;
                        dialogConfirmacion.Dismiss();
                    };
                    dialogConfirmacion.Show();
                    #endregion
                }
            }
            catch (Exception ex)
            {
                bGuardando = false;
                Consola.MostrarMensaje(ex.Message, "Telrator", 0, true, false, false, false);
            }

            
        }
        #endregion

        private void ComprobarEstadoRevisionesTrabajo()
        {
            // No check of the job's revisions is defined.
        }

        private void MostrarPequenyaZona(View pView)
        {
            // No action is defined for the small zone view.
        }

        /// <summary>
        /// What the technician picks for a new order becomes its centre (whose zones are then
        /// offered), zone (whose equipment types are then offered), equipment type, urgency or fault
        /// type.
        /// </summary>
        private void ComboNuevoSeleccionado(object sender, SelectItemComboEventArgs e)
        {
            if (e.Parameter is Centro)
            {
                oCentro = (Centro)e.Parameter;
                // Picking a centre reloads its client, clears the zone, and offers only that
                // centre's zones, sorted by description.
                oCliente = oClienteNE.GetByID(oCentro.IdObjCliente);
                oZona = null;
                oListZona = oZonaNE.GetAll("IdObjCentro=" + oCentro.IdObjeto, "Descripcion ASC", 0);
                CargarComboLista<Zona>("Zona", oView.FindViewById<Spinner>(Resource.Id.txtZona), oListZona, "Descripcion");
            }
            else if (e.Parameter is Zona)
            {
                oZona = (Zona)e.Parameter;
                // The equipment types offered depend on both the centre and the zone, so a centre
                // must be picked before a zone.
                oListTipoEquipamiento = oTipoEquipamientoNE.GetTiposEquiposCentroZona(oCentro.IdObjeto, oZona.IdObjeto);
                CargarComboLista<TipoEquipamiento>("Tipo de Equipamiento", cmbTipoEquipamiento, oListTipoEquipamiento, "Descripcion");
            }
            else if (e.Parameter is TipoEquipamiento)
            {
                oTipoEquipamiento = (TipoEquipamiento)e.Parameter;
            }
            else if (e.Parameter is Severidad)
            {
                oSeveridad = (Severidad)e.Parameter;
            }
            else if (e.Parameter is TipoFallo)
            {
                oTipoFallo = (TipoFallo)e.Parameter;
            }
        }

		
		/// <summary>
		/// Resets every cached selection and signature, then reloads the order into the form. The
		/// bEstoyCargandoDatos flag makes a second call while loading do nothing. The view is
		/// hidden behind the progress bar until the end. If an exception is thrown, the error is
		/// shown and the flag and view are reset as at the end, so the form can be loaded again.
		/// </summary>
		public async void CargarFichaDatosCorrectivo(View oldView = null)
        {
            try
            {
                // A load that starts while another is still running returns at once and leaves the
                // view as it is.
                if (!oActivity.bEstoyCargandoDatos)
                {

                    oActivity.bEstoyCargandoDatos = true;
					// The view stays invisible and the progress bar stays visible until the final
					// lines, or until the catch, undo this.
					oView.Visibility = ViewStates.Invisible;
					ProgressBar prg = oView.FindViewById<ProgressBar>(Resource.Id.pgrCargando);
					prg.Visibility = ViewStates.Visible;
                    oView.FindViewById<View>(Resource.Id.btnConfiguracionCorrectivos).Click += GuardarEvento;
					
                    oCliente = null;
                    oCentro = null;
                    oZona = null;
                    oSeveridad = null;
                    oTipoEquipamiento = null;
                    oTipoFallo = null;
                    oRevisionPlanificadaTecnico = null;
                    oAccionCorrectivaVinculada = null;
                    oTecnico = null;
                    oGrupoTecnico = null;
                    firma_tecnico = null;
                    firma_cliente = null;
                    oPointsTecnico = null;
                    oPointsCliente = null;

                    Consola.MostrarMensaje(oView.Context.Resources.GetString(Resource.String.acc025), "Telrator");
                    
					Spinner cmbCentro = oView.FindViewById<Spinner>(Resource.Id.cmb_Centro);
                    cmbZona = oView.FindViewById<Spinner>(Resource.Id.cmbZona);
                    TextView stZona = oView.FindViewById<TextView>(Resource.Id.stZona);

                    View vEquipo = oView.FindViewById<View>(Resource.Id.panelEquipo);

                    // Work type 1 hides the zone spinner and its label with Invisible, which keeps
                    // their space. That also makes the zone optional in ValidarObligatorio.
                    if (tipoOrdenTrabajo == 1)
                    {
                        oActivity.RunOnUiThread(() =>
                        {
                            if (cmbZona.Visibility == ViewStates.Visible)
                            {
                                cmbZona.Visibility = ViewStates.Invisible;
                                stZona.Visibility = ViewStates.Invisible;
                            }
                        });
                    }
                    else
                    {
                        // Other work types remove the map link and zone label, and show the
                        // installer-technician panel and an empty external-reference field.
                        oActivity.RunOnUiThread(() =>
                        {
                            View vVerMapa = oView.FindViewById<View>(Resource.Id.viewVerMapa);
                            if (vVerMapa != null)
                            {
                                vVerMapa.Visibility = ViewStates.Gone;
                            }

                            TextView lblZona = oView.FindViewById<TextView>(Resource.Id.stZona);
                            if (lblZona != null)
                            {
                                lblZona.Visibility = ViewStates.Gone;
                            }
                                                        
                            View viewTecnicosResponsables = oView.FindViewById<View>(Resource.Id.viewTecnicoInstalador);
                            if (viewTecnicosResponsables != null)
                            {
                                viewTecnicosResponsables.Visibility = ViewStates.Visible;
                            }

                            EditText edtReferenciaExterna = oView.FindViewById<EditText>(Resource.Id.txtReferenciaExterna);
                            if (edtReferenciaExterna != null)
                            {
                                edtReferenciaExterna.Text = "";
                                edtReferenciaExterna.Visibility = ViewStates.Visible;                               
                            }

                            TextView txtLblReferenciaExterna = oView.FindViewById<TextView>(Resource.Id.txtLblReferenciaExterna);
                            if (txtLblReferenciaExterna != null)
                            {
                                txtLblReferenciaExterna.Visibility = ViewStates.Visible;
                            }

                        });
                    }

                    // For type 1, the notification date on the previous view is cleared and given
                    // the cancelable background.
                    if (oldView != null)
                    {
                        if (tipoOrdenTrabajo == 1)
                        {
                            oActivity.RunOnUiThread(() =>
                            {
                                EditText edtFechaNotificacion = oldView.FindViewById<EditText>(Resource.Id.txtFechaNotificacion);
                                if (edtFechaNotificacion != null)
                                {
                                    edtFechaNotificacion.Text = "";
                                    // Para que se actualice el estado del centro
                                    edtFechaNotificacion.ClearFocus();

                                    edtFechaNotificacion.SetBackgroundDrawable(oActivity.Resources.GetDrawable(Resource.Drawable.textViewCampoNormalCancelable));
                                }
                            });
                        }
                    }

                    //Me pasan un cliente o un centro
                    oCliente = null;
                    oCentro = null;

                    // TipoDato 1 passes both a centre and a client. Any other value passes only a
                    // client, and the centre then comes from the order row.
                    if (oActivity.datosMostrar.TipoDato == 1)
                    {
                        oCentro = oActivity.oCentroNE.GetByID(oActivity.datosMostrar.IdObjCentro);
                        oCliente = oClienteNE.GetByID(oActivity.datosMostrar.IdObjCliente);
                    }
                    else
                    {
                        oCliente = oClienteNE.GetByID(oActivity.datosMostrar.IdObjCliente);
                    }
                    DataTable dtAccionCorrectiva = oAccionCorrectivaNE.GetDataTable();
                    // nuevo is taken from IDPrincipal before the load reassigns it near the end.
                    nuevo = IDPrincipal == 0 ? 1 : 0;
                    txtPersonaContacto = oView.FindViewById<TextView>(Resource.Id.txtPersonaContacto);
                    txtTelefono = oView.FindViewById<TextView>(Resource.Id.txtTelefono);
                    txtEmail = oView.FindViewById<TextView>(Resource.Id.txtEmail);
                    txtReferenciaExterna = oView.FindViewById<TextView>(Resource.Id.txtReferenciaExterna);
                    //Si me pasan una averia creada la cargo
                    if (nuevo == 0)
                    {
                        // If the row is missing, the first field read below throws, and the catch
                        // restores the view and shows the error.
                        DataRow drAccionCorrectiva = oAccionCorrectivaNE.GetAccionCorrectiva(IDPrincipal);

                        Global.GenerarIDSincroModificacion(drAccionCorrectiva, false);

                        if (oCliente == null)
                        {
                            if (drAccionCorrectiva.Field<int>("IdObjCliente") > 0)
                            {
                                oCliente = oClienteNE.GetByID(drAccionCorrectiva.Field<int>("IdObjCliente"));
                            }
                        }

                        int idCliente = 0;
                        int idCentro = 0;
                        int idZona = 0;
                        int idSeveridad = 0;
                        int idTipoEquipamiento = 0;
                        int idTipoFallo = 0;
                        string CodigoRevision = "";
                        int numAccion = 0;
                        int idTecnico = 0;
                        int idGrupoTecnico = 0;
                        // Only ids greater than 0 are copied, so 0 and negative values both mean
                        // none.
                        if (drAccionCorrectiva.Field<int>("IdObjZona") > 0)
                            idZona = drAccionCorrectiva.Field<int>("IdObjZona");
                        if (drAccionCorrectiva.Field<int>("IdObjCentro") > 0)
                            idCentro = drAccionCorrectiva.Field<int>("IdObjCentro");
                        if (drAccionCorrectiva.Field<int>("IdObjUrgencia") > 0)
                            idSeveridad = drAccionCorrectiva.Field<int>("IdObjUrgencia");
                        if (drAccionCorrectiva.Field<int>("IdObjTipoEquipamiento") > 0)
                            idTipoEquipamiento = drAccionCorrectiva.Field<int>("IdObjTipoEquipamiento");
                        if (drAccionCorrectiva.Field<int>("IdObjTipoFallo") > 0)
                            idTipoFallo = drAccionCorrectiva.Field<int>("IdObjTipoFallo");
                        if (drAccionCorrectiva.Field<string>("Codigo") != null)
                            CodigoRevision = drAccionCorrectiva.Field<string>("Codigo");
                        if (drAccionCorrectiva.Field<int>("IdObjTecnico_Responsable") > 0)
                            idTecnico = drAccionCorrectiva.Field<int>("IdObjTecnico_Responsable");
                        if (drAccionCorrectiva.Field<int>("IdObjGrupoTecnico") > 0)
                            idGrupoTecnico = drAccionCorrectiva.Field<int>("IdObjGrupoTecnico");

                        // When no client is known yet, the centre's auxiliary client is used if
                        // that client exists. It is also written to IdObjCliente, and the row is
                        // saved as Modified during this load.
                        if(oCliente == null)
                        {
                            DataTable dtIdCliente_Auxiliar = new CentroNE().GetIdCliente_AuxiliarByIdCentro(idCentro);
                            if (dtIdCliente_Auxiliar != null)
                            {                                
                                if(dtIdCliente_Auxiliar.Rows.Count > 0)
                                {
                                    // ToInt(0) turns an unreadable first cell into 0, which then
                                    // fails the Exists check.
                                    int idCliente_Auxiliar = dtIdCliente_Auxiliar.Rows[0][0].ToInt(0);
                                    if (new ClienteNE().Exists(idCliente_Auxiliar.ToString()))
                                    {                                        
                                        idCliente = idCliente_Auxiliar;

                                        drAccionCorrectiva.SetField("IdObjCliente", idCliente);
                                        oAccionCorrectivaNE.Save(EntidadBase.EstadoEntidadBase.Modified, drAccionCorrectiva);

                                        oCliente = oClienteNE.GetByID(idCliente_Auxiliar);
                                    }
                                }
                            }
                        }

                        if (idZona != 0)
                        {
                            oZona = oActivity.oZonaNE.GetByID(idZona);
                        }

                        if (idTipoEquipamiento != 0)
                            oTipoEquipamiento = oTipoEquipamientoNE.GetByID(idTipoEquipamiento.ToString());

                        if (idCentro != 0)
                        {
                            oCentro = oActivity.oCentroNE.GetByID(idCentro);

                            if (oCentro != null)
                            {
                                // For a centre whose CAE is "N", the notification text is cleared.
                                // Otherwise, the planned start and end are filled from the
                                // notification text; for a notification on day D, the planned
                                // start shows D and the planned end shows D plus 5 days.
                                if (oCentro.CAE == "N")
                                {
                                    EditText edtNotificacionCentro = oActivity.FindViewById<EditText>(Resource.Id.txtFechaNotificacion);
                                    if (edtNotificacionCentro != null)
                                    {
                                        edtNotificacionCentro.Text = "";
                                    }
                                }
                                else
                                {
                                    EditText edtNotificacionCentro = oActivity.FindViewById<EditText>(Resource.Id.txtFechaNotificacion);
                                    if (edtNotificacionCentro != null)
                                    {
                                        // These views are found through the activity, not oView.
                                        // Non-MinValue row dates set further down replace the
                                        // texts filled here.
                                        EditText edtPrevistaCentro = oActivity.FindViewById<EditText>(Resource.Id.txtFechaPrevista);

                                        if (edtPrevistaCentro != null)
                                        {
                                            DateTime fechaPrevista = edtNotificacionCentro.Text.ToDateTime();

                                            edtPrevistaCentro.Text = fechaPrevista.ToShortDateString();
                                            TextView edtFechaPrevistaFin = oActivity.FindViewById<TextView>(Resource.Id.txtFechaPrevistaFin);

                                            edtFechaPrevistaFin.Text = fechaPrevista.AddDays(5).ToShortDateString();
                                        }
                                    }
                                }
                            }
                        }

                        //Determino que tecnico es el que ha creado la averia y establezco que sea quien la guarda
                        if (oRevisionPlanificadaTecnico == null)
                        {
                            // With no revision held yet, the responsible technician from the row
                            // is shown on the technician button.
                            idTecnico = 0;
                            if (drAccionCorrectiva.Field<int>("IdObjTecnico_Responsable") > 0)
                                idTecnico = drAccionCorrectiva.Field<int>("IdObjTecnico_Responsable");
                            if (idTecnico != 0)
                            {
                                oTecnico = oActivity.oTecnicoNE.GetByID(idTecnico);
                                TextView btnTecnico = oView.FindViewById<TextView>(Resource.Id.btntecnico);
                                btnTecnico.Text = oTecnico.Codigo + " - " + oTecnico.Nombre;
                            }
                        }

                        // A revision object always exists from here on, so the code, link and
                        // client reads below do not meet null.
                        if (oRevisionPlanificadaTecnico == null)
                            oRevisionPlanificadaTecnico = new RevisionPlanificadaTecnico();

                        oRevisionPlanificadaTecnico.AccionCorrectiva = oAccionCorrectivaNE.GetByID(IDPrincipal);

                        if (oCentro != null)
                        {
                            TextView txtRevisionPlanificada = oView.FindViewById<TextView>(Resource.Id.txtRevisionPlanificada);

                            if (txtRevisionPlanificada != null)
                            {
                                txtRevisionPlanificada.Text = "";
                                // The first revision found for the centre is shown as its code
                                // plus "Fecha Aviso", and the same text is kept in Tag.
                                DataTable dtRevisiones = oActivity.oRevisionPlanificadaTecnicoNE.GetRevisiones(null
                                    , $" WHERE IdObjCentro = {oCentro.IdObjeto}", false, false, false, false);

                                if (dtRevisiones.Rows.Count > 0)
                                {
                                    DataRow drRevision = dtRevisiones.Rows[0];

                                    if (drRevision != null)
                                    {
                                        txtRevisionPlanificada.Text = drRevision.Field<string>("Codigo") + "   Fecha Aviso: " + drRevision.Field<string>("FDate");
                                        txtRevisionPlanificada.Tag = txtRevisionPlanificada.Text;
                                    }
                                }
                            }
                        }

                        TextView txtCodigoRevisionPlanificada = oView.FindViewById<TextView>(Resource.Id.txtCodigoRevisionPlanificada);
                        if (txtCodigoRevisionPlanificada != null)
                        {
                            txtCodigoRevisionPlanificada.Text = oRevisionPlanificadaTecnico.Codigo;

                            // Single quotes in the code are doubled inside the literal. A null
                            // code gives the literal '' through the ?. operator.
                            DataTable dtRPT = oActivity.oRevisionPlanificadaTecnicoNE.GetRevisiones(null
                                , " WHERE Codigo = '" + oRevisionPlanificadaTecnico.Codigo?.Replace("'", "''") + "'");
                            if (dtRPT.Rows.Count > 0)
                            {
                                DataRow drRPT = dtRPT.Rows[0];

                                // The flag is compared after upper-casing, so both "s" and "S"
                                // count as blocked: the code turns red on white and the block mail
                                // is sent. Otherwise it shows amber on white.
                                if (drRPT.Field<string>("RPTBloqueada").ToUpper() == "S")
                                {
                                    oActivity.RunOnUiThread(() =>
                                    {
                                        txtCodigoRevisionPlanificada.SetBackgroundColor(Color.Red);
                                        txtCodigoRevisionPlanificada.SetTextColor(Color.White);
                                    });

                                    Global.EnviarMailBloqueoRPT(drRPT, "");
                                }
                                else
                                {
                                    oActivity.RunOnUiThread(() =>
                                    {
                                        txtCodigoRevisionPlanificada.SetBackgroundColor(Color.White);
                                        txtCodigoRevisionPlanificada.SetTextColor(Color.ParseColor("#FFC800"));
                                    });
                                }
                            }
                        }

                        // Orders for the revision's client and auxiliary client are scanned. The
                        // one whose code equals CodigoVinculado is linked, skipping this order
                        // itself, and the first match wins.
                        DataTable dtAccionCorrectivaVinculada = oActivity.oAccionCorrectivaNE.GetCorrectivosPorClienteCentro(oRevisionPlanificadaTecnico.IdCliente, oRevisionPlanificadaTecnico.IdCliente_Aux);
                        if (dtAccionCorrectivaVinculada != null)
                        {
                            if (dtAccionCorrectivaVinculada.Rows.Count > 0)
                            {
                                TextView txtAccionCorrectivaVinculada = oView.FindViewById<TextView>(Resource.Id.txtAccionCorrectivaVinculada);

                                if (txtAccionCorrectivaVinculada != null)
                                {                                    
                                    foreach (DataRow drAccionCorrectivaVinculada in dtAccionCorrectivaVinculada.Rows)
                                    {
                                        if (drAccionCorrectivaVinculada.Field<int>("Id") != IDPrincipal)
                                        {
                                            if (drAccionCorrectivaVinculada.Field<string>("Codigo") == oRevisionPlanificadaTecnico.CodigoVinculado)
                                            {
                                                txtAccionCorrectivaVinculada.Text = oRevisionPlanificadaTecnico.CodigoVinculado + "   Fecha Aviso: " + drAccionCorrectivaVinculada.Field<string>("FDate");
                                                txtAccionCorrectivaVinculada.Tag = txtAccionCorrectivaVinculada.Text;
                                                oAccionCorrectivaVinculada = oActivity.oAccionCorrectivaNE.GetByID(drAccionCorrectivaVinculada.Field<int>("Id"));
                                                break;
                                            }
                                        }
                                    }
                                }
                                else
                                {
                                    // Without the text view, the link comes straight from the
                                    // row's IdObjAccionCorrectiva_Vinculada when it is not DBNull.
                                    if (drAccionCorrectiva["IdObjAccionCorrectiva_Vinculada"] != DBNull.Value)
                                    {
                                        int idAccionCorrectiava = drAccionCorrectiva.Field<int>("IdObjAccionCorrectiva_Vinculada");
                                        oAccionCorrectivaVinculada = oActivity.oAccionCorrectivaNE.GetByID(idAccionCorrectiava);
                                    }
                                }
                            }
                        }

                        //Cierre del trabajo
                        if (tipoOrdenTrabajo
                            == 1)
                        {
                            // Only work type 1 loads the urgency here. An id of 0 is still passed
                            // to GetByID.
                            oSeveridad = oActivity.oSeveridadNE.GetByID(idSeveridad);

                            EditText edtFechaCierre = oView.FindViewById<EditText>(Resource.Id.txtFechaCierre);
                            if (edtFechaCierre != null)
                            {
                                if (drAccionCorrectiva["FechaCierre"] != DBNull.Value)
                                {
                                    edtFechaCierre.Text = Negocio.DateTimeExtensions.ToFullDateTimeString(drAccionCorrectiva.Field<DateTime>("FechaCierre"));

                                    // The literal is the text shape of DateTime.MinValue, so an
                                    // unset closing date shows as empty.
                                    if (edtFechaCierre.Text == "01/01/0001 0:00")
                                    {
                                        edtFechaCierre.Text = "";
                                    }
                                    else
                                    {
                                        // With that intent extra, the field shows today's date.
                                        // Otherwise Substring(0, 10) keeps just the day/month/year
                                        // part of a text shaped like "01/01/0001 0:00".
                                        if (oActivity.Intent.Extras.ContainsKey("sPonerFechaCompletaAHoraActual"))
                                        {
                                            edtFechaCierre.Text = System.DateTime.Now.ToFullDateString();
                                        }
                                        else
                                        {
                                            edtFechaCierre.Text = edtFechaCierre.Text.Substring(0, 10);
                                        }

                                        edtFechaCierre.SetBackgroundDrawable(oActivity.Resources.GetDrawable(Resource.Drawable.textViewCampoNormal));
                                    }
                                }
                                else
                                {
                                    edtFechaCierre.Text = "";
                                }
                            }


                            // A resolving technician replaces the responsible one on the button
                            // and the activity header. The group then comes from the first row of
                            // that technician's group table, replacing the row's group id.
                            if (drAccionCorrectiva["IdObjTecnico_Resuelve"] != DBNull.Value)
                            {
                                idTecnico = drAccionCorrectiva.Field<int>("IdObjTecnico_Resuelve");
                                if (idTecnico != 0)
                                {                                    
                                    oTecnico = oActivity.oTecnicoNE.GetByID(idTecnico);
                                    TextView btnTecnico = oView.FindViewById<TextView>(Resource.Id.btntecnico);
                                    btnTecnico.Text = oTecnico.Codigo + " - " + oTecnico.Nombre;
                                    oActivity.txtTecnico.Text = btnTecnico.Text;
                                    DataTable dtTecnicoGrupoTecnico = new TecnicoGrupoTecnicoNE().GetDataTableByIdTecnico(oTecnico.IdObjeto);
                                    if (dtTecnicoGrupoTecnico != null)
                                    {
                                        if (dtTecnicoGrupoTecnico.Rows.Count > 0)
                                        {
                                            DataRow drTecnicoGrupoTecnico = dtTecnicoGrupoTecnico.Rows[0];
                                            idGrupoTecnico = drTecnicoGrupoTecnico.Field<int>("IdObjGrupoTecnico");
                                        }
                                    }
                                }
                            }
											
                        }

                        // The group button is filled only for a nonzero id; 0 leaves oGrupoTecnico
                        // null.
                        if (idGrupoTecnico != 0)
                        {
                            oGrupoTecnico = oActivity.oGrupoTecnicoNE.GetByID(idGrupoTecnico);

                            TextView btnGrupoTecnico = oView.FindViewById<TextView>(Resource.Id.btnGrupoTecnico);                            

                            btnGrupoTecnico.Text = oGrupoTecnico.Codigo + " - " + oGrupoTecnico.Nombre;
                        }

                        if (oCliente != null)
                        {
                            TextView btnCliente = oView.FindViewById<TextView>(Resource.Id.btnCliente);                            
                            btnCliente.Text = oCliente.Nombre;                         
                        }                        

                        if (oCentro != null)
                        {
                            TextView btnCentro = oView.FindViewById<TextView>(Resource.Id.btnCentro);                            
                            btnCentro.Text = oCentro.Codigo + " - " + oCentro.Nombre;                            
                        }

                        if (oZona != null)
                        {
                            TextView txtZona = (TextView)oView.FindViewById(Resource.Id.btnzona);
                            txtZona.Text = oZona.Codigo + " - " + oZona.Nombre;

                            // Risk texts come from the technician's unblocked centres in the zone.
                            // When the centre is not among them, a zone technician who is still
                            // active (Alta "S" and FDateBaja in the future) is tried by code.
                            DataTable dtCentrosZona = oCentroNE.GetCentrosTecnicoSinBloqueo("", "", "", oZona.IdObjeto, "", oActivity.oTecnico.IdObjeto, true, tipoOrdenTrabajo == 2);
                            DataRow[] dataCentros = dtCentrosZona.Select("IdObjCentro = " + oCentro.IdObjeto);

                            if (dataCentros.Length == 0)
                            {
                                if (oZona.Tecnico != null)
                                {
                                    if (oZona.Tecnico.FDateBaja > System.DateTime.Now
                                        && oZona.Tecnico.Alta == "S")
                                    {
                                        dataCentros = dtCentrosZona.Select("idAuxTecnico = " + oZona.Tecnico.Codigo + " and IdObjCentro = " + oCentro.IdObjeto);
                                    }
                                }
                            }

                            if (dataCentros.Length > 0)
                            {
                                foreach (DataRow dataRow in dataCentros)
                                {                                    
                                    // Each match appends two newlines and its Riesgo text to the
                                    // activity's message. For example, risks "A" and "B" add
                                    // "\n\nA\n\nB" to whatever was there.
                                    oActivity.sMensajeRiesgo = oActivity.sMensajeRiesgo + "\n\n" + dataRow["Riesgo"].ToString();
                                }
                            }

                            // Centre key information is requested only when some risk text exists
                            // and an internet connection is found.
                            if (oActivity.sMensajeRiesgo.Trim().Length > 0 && OfflineManager.CheckForInternetConnection())
                            {
                                oActivity.ObtenerInformacionCentroClave();
                            }
                        }

                        // The centre's own client is the last fallback for oCliente.
                        if (oCliente == null)
                        {
                            oCliente = oCentro.Cliente;
                        }

                        #region Datos Generales de la averia
                        TextView txtDescripcionProblema = oView.FindViewById<TextView>(Resource.Id.txtDescripcionProblema);
                        TextView txtNotas = oView.FindViewById<TextView>(Resource.Id.txtNotas);
                        EditText edtFechaPrevista = oView.FindViewById<EditText>(Resource.Id.txtFechaPrevista);
                        TextView txtFechaPrevistaFin = oView.FindViewById<TextView>(Resource.Id.txtFechaPrevistaFin);
                        EditText edtFechaAsignacion = oView.FindViewById<EditText>(Resource.Id.txtFechaAsignacion);
                        EditText edtFechaNotificacion = oView.FindViewById<EditText>(Resource.Id.txtFechaNotificacion);
                                                
                        // Each text field is filled only when its column is not DBNull, so a
                        // DBNull column leaves the view's earlier text.
                        if (drAccionCorrectiva["PersonaContacto"] != DBNull.Value) txtPersonaContacto.Text = drAccionCorrectiva.Field<string>("PersonaContacto");
                        if (drAccionCorrectiva["TelefonoContacto"] != DBNull.Value) txtTelefono.Text = drAccionCorrectiva.Field<string>("TelefonoContacto");
                        if (drAccionCorrectiva["EmailContacto"] != DBNull.Value) txtEmail.Text = drAccionCorrectiva.Field<string>("EmailContacto");
                        if (drAccionCorrectiva["Descripcion"] != DBNull.Value) txtDescripcionProblema.Text = drAccionCorrectiva.Field<string>("Descripcion");
                        if (drAccionCorrectiva["notas"] != DBNull.Value) txtNotas.Text = drAccionCorrectiva.Field<string>("notas");
                        if (drAccionCorrectiva["referenciaExterna"] != DBNull.Value) txtReferenciaExterna.Text = drAccionCorrectiva.Field<string>("referenciaExterna");

                        // A planned date is shown only when it is not MinValue. The matching _aux
                        // field keeps the row value, or MinValue for DBNull.
                        if (drAccionCorrectiva["FechaPrevista"] != DBNull.Value)
                        {
                            DateTime fecha_prevista = drAccionCorrectiva.Field<DateTime>("FechaPrevista");
                            if (fecha_prevista != DateTime.MinValue)
                            {
                                edtFechaPrevista.Text = fecha_prevista.ToShortDateString();
                            }
                                
                            fecha_prevista_aux = fecha_prevista;
                        }
                        else
                        {
                            fecha_prevista_aux = DateTime.MinValue;
                        }

                        if (drAccionCorrectiva["FechaPrevistaFin"] != DBNull.Value)
                        {
                            DateTime fecha_prevista_fin = drAccionCorrectiva.Field<DateTime>("FechaPrevistaFin");
                            if (fecha_prevista_fin != DateTime.MinValue)
                            {
                                txtFechaPrevistaFin.Text = fecha_prevista_fin.ToShortDateString();
                            }
                                
                            fecha_prevista_fin_aux = fecha_prevista_fin;
                        }
                        else
                        {
                            fecha_prevista_fin_aux = DateTime.MinValue;
                        }

                        if (drAccionCorrectiva["FechaAsignacion"] != DBNull.Value)
                        {
                            DateTime fecha_asignacion = drAccionCorrectiva.Field<DateTime>("FechaAsignacion");
                            if (fecha_asignacion != DateTime.MinValue)
                            {
                                edtFechaAsignacion.Text = fecha_asignacion.ToFullDateHHMMString();
                                // If the formatted assignment date matches the minimum-date text,
                                // the field is emptied.
                                if (edtFechaAsignacion.Text == "01/01/0001 0:00")
                                {
                                    edtFechaAsignacion.Text = "";
                                }
                            }

                            fecha_asignacion_aux = fecha_asignacion;
                        }
                        else
                        {
                            fecha_asignacion_aux = DateTime.MinValue;
                        }

                        if (drAccionCorrectiva["FechaNotificacion"] != DBNull.Value)
                        {
                            DateTime fecha_notificacion = drAccionCorrectiva.Field<DateTime>("FechaNotificacion");

                            if (fecha_notificacion != DateTime.MinValue)
                            {
                                edtFechaNotificacion.Text = fecha_notificacion.ToFullDateString();
                            }

                            fecha_notificacion_aux = fecha_notificacion;
                        }
                        else
                        {
                            fecha_notificacion_aux = DateTime.MinValue;
                        }

                        // Only the signature bytes are loaded, not points, so the touch handlers
                        // still open their dialogs and show these bytes.
                        if (drAccionCorrectiva["firma"] != DBNull.Value)
                        {
                            firma_tecnico = (byte[])drAccionCorrectiva["firma"];
                        }

                        if (drAccionCorrectiva["firmacliente"] != DBNull.Value)
                        {
                            firma_cliente = (byte[])drAccionCorrectiva["firmacliente"];
                        }

                        // For work type 1, the assignment and notification texts filled above are
                        // emptied again, so that tab shows them blank.
                        if(tipoOrdenTrabajo == 1)
                        {
                            EditText edtFechaAssignacion = (EditText)oView.FindViewById(Resource.Id.txtFechaAsignacion);
                            edtFechaAssignacion.Text = "";
                        }

                        if(tipoOrdenTrabajo == 1)
                        {
                            if (edtFechaNotificacion != null)
                            {
                                edtFechaNotificacion.Text = "";
                            }
                        }
                        #endregion

                        // A closed order (cerrada 1, or states 3 and 4) or a blocked one opens
                        // locked, as its other tabs do: cerrada 2 stays editable, and a technician
                        // who may not create work edits only the notes.
                        byte cerrada = drAccionCorrectiva.Field<byte>("cerrada");
                        // States 3 and 4 force the order closed whatever its cerrada byte holds.
                        int estado = drAccionCorrectiva.Field<int>("IdObjEstadoCorrectivo");
                        if (estado == 3 || estado == 4)
                        {
                            cerrada = 1;
                        }

                        // 0 and 2 are editable; any other value counts as closed through
                        // Convert.ToBoolean. For example, cerrada 5 gives able false.
                        bool able = cerrada == 2 || !Convert.ToBoolean(cerrada);
                        if (!TecnicoNE.PuedeCrearTrabajo())
                        {
                            able = false;
                            bSoloOservaciones = true;
                        }

                        if (bBloqueado)
                        {
                            able = false;
                        }

                        bEditable = able;
                        txtDescripcionProblema.Enabled = able;
                        // Notes and the save button stay enabled in notes-only mode even when
                        // everything else is locked.
                        txtNotas.Enabled = able || bSoloOservaciones;
                        txtPersonaContacto.Enabled = able;
                        txtTelefono.Enabled = able;
                        txtEmail.Enabled = able;
                        txtReferenciaExterna.Enabled = able;
                        oView.FindViewById<View>(Resource.Id.btnConfiguracionCorrectivos).Enabled = able || bSoloOservaciones;

                        //Compruebo si todos los campos obligatorios han sido rellenados
                        ValidarObligatorio(txtDescripcionProblema.Text);

                        // The notify-scheduling panel is shown only when all five hold: internet
                        // is available, a notification date is stored, the phase is 3, the order
                        // is not sent, and the certificate is not received.
                        if (!oActivity.bHayInternet || drAccionCorrectiva["FechaNotificacion"] == DBNull.Value || drAccionCorrectiva["idFaseAccion"].ToInt() != 3 || drAccionCorrectiva["EnviadaOrden"].ToString() == "S"
                            || drAccionCorrectiva["RecepCertificado"].ToString() == "S")
                        {
                            oActivity.RunOnUiThread(() =>
                            {
                                RelativeLayout rlNotificarProgramacion = (RelativeLayout)oView.FindViewById(Resource.Id.viewNotificarProgramacion);
                                rlNotificarProgramacion.Visibility = ViewStates.Gone;
                            });
                        }
                        else
                        {
                            oActivity.RunOnUiThread(() =>
                            {
                                RelativeLayout rlNotificarProgramacion = (RelativeLayout)oView.FindViewById(Resource.Id.viewNotificarProgramacion);
                                rlNotificarProgramacion.Visibility = ViewStates.Visible;
                            });
                        }                        
                    }
                    else
                    {
                        // A new order: the technician picks its centre, zone, equipment type,
                        // urgency and fault type (ComboNuevoSeleccionado keeps them) and its dates.
                        vEquipo.Visibility = ViewStates.Visible;
                        // For a new order, the centre, urgency and fault-type lists are loaded;
                        // zones and equipment types follow the centre and zone picks.
                        cmbFechaPrevista = oView.FindViewById<View>(Resource.Id.cmbFechaPrevista);
                        cmbFechaPrevistaFin = oView.FindViewById<View>(Resource.Id.cmbFechaPrevistaFin);
                        cmbCentro = oView.FindViewById<Spinner>(Resource.Id.txtCentro);
                        cmbTipoEquipamiento = oView.FindViewById<Spinner>(Resource.Id.cmbTipoEquipamiento);
                        CargarComboLista<Centro>("Centro", cmbCentro, oCentroNE.GetAll("activo=1", "Descripcion ASC", false), "Descripcion");
                        CargarComboLista<Severidad>("Nivel de Urgencia", oView.FindViewById<Spinner>(Resource.Id.txtNivelUrgencia), oSeveridadNE.GetAll("", "Descripcion ASC", 0), "Descripcion");
                        CargarComboLista<TipoFallo>("Tipo de Correctivo", oView.FindViewById<Spinner>(Resource.Id.txtCorrectivo), oTipoFalloNE.GetAll("", "Descripcion ASC", 0), "Descripcion");
                        // The handler is removed before it is added, so repeated loads leave it
                        // attached once.
                        SelectItemComboEvent -= ComboNuevoSeleccionado;
                        SelectItemComboEvent += ComboNuevoSeleccionado;

                        if (oRevisionPlanificadaTecnico == null)
                        {
                            // Here IDPrincipal is 0, so the revision is looked up with that id; a
                            // new empty revision takes its place when none is found.
                            oRevisionPlanificadaTecnico = oActivity.oRevisionPlanificadaTecnicoNE.GetByID(IDPrincipal);
                            if (oRevisionPlanificadaTecnico == null)
                            {
                                oRevisionPlanificadaTecnico = new RevisionPlanificadaTecnico();
                            }

                            if (oRevisionPlanificadaTecnico.AccionCorrectiva == null && IDPrincipal != 0)
                            {
                                oRevisionPlanificadaTecnico.AccionCorrectiva = oAccionCorrectivaNE.GetByID(IDPrincipal);
                            }

                            // A centre exists at this point only when datosMostrar passed one
                            // (TipoDato 1). Its first revision is then shown as in the
                            // loaded-order path.
                            if (oCentro != null)
                            {
                                TextView txtRevisionPlanificada = oView.FindViewById<TextView>(Resource.Id.txtRevisionPlanificada);

                                if (txtRevisionPlanificada != null)
                                {
                                    txtRevisionPlanificada.Text = "";
                                    DataTable dtRevisiones = oActivity.oRevisionPlanificadaTecnicoNE.GetRevisiones(null
                                        , $" WHERE IdObjCentro = {oCentro.IdObjeto}", false, false, false, false);

                                    if (dtRevisiones.Rows.Count > 0)
                                    {
                                        DataRow drRevision = dtRevisiones.Rows[0];

                                        if (drRevision != null)
                                        {
                                            txtRevisionPlanificada.Text = drRevision.Field<string>("Codigo") + "   Fecha Aviso: " + drRevision.Field<string>("FDate");
                                            txtRevisionPlanificada.Tag = txtRevisionPlanificada.Text;
                                        }
                                    }
                                }
                            }
                        }

                        // The same code display and block check as for a loaded order, using the
                        // revision held now.
                        TextView txtCodigoRevisionPlanificada = oView.FindViewById<TextView>(Resource.Id.txtCodigoRevisionPlanificada);
                        if (txtCodigoRevisionPlanificada != null)
                        {
                            txtCodigoRevisionPlanificada.Text = oRevisionPlanificadaTecnico.Codigo;

                            DataTable dtRPT = oActivity.oRevisionPlanificadaTecnicoNE.GetRevisiones(null
                                , " WHERE Codigo = '" + oRevisionPlanificadaTecnico.Codigo?.Replace("'", "''") + "'");
                            if (dtRPT.Rows.Count > 0)
                            {
                                DataRow drRPT = dtRPT.Rows[0];

                                if (drRPT.Field<string>("RPTBloqueada").ToUpper() == "S")
                                {
                                    oActivity.RunOnUiThread(() =>
                                    {
                                        txtCodigoRevisionPlanificada.SetBackgroundColor(Color.Red);
                                        txtCodigoRevisionPlanificada.SetTextColor(Color.White);
                                    });

                                    Global.EnviarMailBloqueoRPT(drRPT, "");
                                }
                                else
                                {
                                    oActivity.RunOnUiThread(() =>
                                    {
                                        txtCodigoRevisionPlanificada.SetBackgroundColor(Color.White);
                                        txtCodigoRevisionPlanificada.SetTextColor(Color.ParseColor("#FFC800"));
                                    });
                                }
                            }
                        }

                        if (tipoOrdenTrabajo == 2)
                        {
                            if (oGrupoTecnico == null)
                            {
                                // The ?. and ?? operators turn a missing row into group id 0, so
                                // no group is shown.
                                int idGrupoTecnico = oAccionCorrectivaNE.GetAccionCorrectiva(IDPrincipal)?.Field<int>("IdObjGrupoTecnico") ?? 0;
                                if (idGrupoTecnico != 0)
                                {
                                    oGrupoTecnico = oActivity.oGrupoTecnicoNE.GetByID(idGrupoTecnico);

                                    TextView btnGrupoTecnico = oView.FindViewById<TextView>(Resource.Id.btnGrupoTecnico);                                    

                                    btnGrupoTecnico.Text = oGrupoTecnico.Codigo + " - " + oGrupoTecnico.Nombre;
                                }
                            }
                        }
                    }
                    
                    // The validation uses the previous view's description, or an empty one when
                    // there is no previous view.
                    ValidarObligatorio(oldView==null?"":oldView.FindViewById<TextView>(Resource.Id.txtDescripcionProblema).Text);

                    // Both flags are cleared before the new-order save, so they describe the
                    // freshly loaded state.
                    bGuardandoRegistro = false;
                    bSeModificoGeneral = false;

                    // When nuevo is nonzero, the form is treated as a new order and saved at once.
                    // GuardarFichaGeneral still runs only if IDPrincipal is 0 or
                    // bSeModificoGeneral is set, and bSeModificoGeneral was just cleared above.
                    if (nuevo != 0)
                    {
                        GuardarFichaGeneral();
                    }

                    // The id is refreshed after the save above, so that save runs with the id the
                    // form had when the load began.
                    IDPrincipal = oActivity.datosMostrar.IdPrincipal;





                    ComprobarEstadoRevisionesTrabajo();
                    


                    // The equipment-change flag is cleared, so GuardarFichaEquipos saves next only
                    // on a real field difference or a new edit.
                    bHayCambiosFichaEquipos = false;
                    MostrarPequenyaZona(oView);

                    // Lowering the loading flag last lets the next CargarFichaDatosCorrectivo call
                    // proceed.
                    oActivity.bEstoyCargandoDatos = false;
					prg.Visibility = ViewStates.Gone;
					oView.Visibility = ViewStates.Visible;


                }
            }
            catch (Exception ex)
            {
                oActivity.bEstoyCargandoDatos = false;
                // The progress bar is looked up again here, because the local found at the start
                // may never have been assigned when the failure happened.
                oView.FindViewById<ProgressBar>(Resource.Id.pgrCargando).Visibility = ViewStates.Gone;
                oView.Visibility = ViewStates.Visible;
                Consola.MostrarError(ex.Message, System.Reflection.MethodInfo.GetCurrentMethod().Name, "");
            }
        }

    }
}
