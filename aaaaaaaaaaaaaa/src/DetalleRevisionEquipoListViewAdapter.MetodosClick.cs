/*
 * Handles the clicks and selections of an equipment review list. The comment handlers refresh the
 * result table from oResultadoRevisionNE, find the row keyed by the icon's Tag, and write its
 * trimmed Observacion back before saving locally with Global.GuardarCambiosLocales. A photo moves
 * through imgFotos_Click, which records the selected attribute and starts a thread running
 * TomarFoto. TomarFoto passes the camera result back to the UI thread and into
 * Prepro_imgFotos_Click, which asks for an observation, saves the capture on a background task and
 * finishes on the UI thread. The set spinner and the collect button store the chosen set or create
 * and open a collection (recogida) through the business classes.
 */
using System;
using Android.Content.Res;
using Android.Graphics;
using Android.Views;
using Android.Widget;
using System.Collections.Generic;
using Entidades;
using Negocio;
using System.Data;
using System.Threading;
using System.Threading.Tasks;
using Android.Text;
using Android.OS;
using FlatUI;
using Datos;
using Java.Util;
using Plugin.Media.Abstractions;
using System.IO;
using Newtonsoft.Json;
using Plugin.FirebaseCrashlytics;

namespace aaaaaaaaaaaaaa
{
    partial class DetalleRevisionEquipoListViewAdapter : BaseExpandableListAdapter
    {
        /// <summary>
        /// Read from the hosting activity on every access. The comment icons use it to decode the
        /// note and add drawables.
        /// </summary>
        private Android.Content.Res.Resources res
        {
            get { return _activity.Resources; }
        }
        /// <summary>
        /// imgComentario_Click declares a local with this same name, which hides this field there.
        /// Only the accept handler of imgComentarioCopiarRevAnterior_Click changes this field's
        /// image.
        /// </summary>
        private ImageView imgComentario;
        /// <summary>
        /// Backs the set spinner. spConjunto_ItemSelected treats item id 0 as "no set" and maps id
        /// n to index n - 1, so id 3 selects oListConjuntos[2].
        /// </summary>
        private List<GrupoEquipamiento> oListConjuntos;

        /// <summary>The group of the equipment under review.</summary>
        private GrupoEquipo oGrupo
        {
            // Always the entry for the first id in _lstGroupID. btnRecoger_Click reads its
            // Equipamiento.IdObjeto as the equipment to collect.
            get { return _dictGroup[_lstGroupID[0]]; }
        }

        /// <summary>
        /// Takes a rear-camera photo as the equipment list does (at most 2000 px a side, quality
        /// 40, not saved to the album) and hands it to Prepro_imgFotos_Click on the UI thread. A
        /// camera failure is only logged, and the photo is then null.
        /// </summary>
        private async void TomarFoto()
        {
            // Stays null when TakePhotoAsync throws or returns no file. Prepro_imgFotos_Click then
            // does nothing.
            MediaFile file = null;
            try
            {
                file = await Plugin.Media.CrossMedia.Current.TakePhotoAsync(new StoreCameraMediaOptions
                {
                    Directory = "Telrator",
                    SaveToAlbum = false,
                    CompressionQuality = 40,
                    CustomPhotoSize = 50,
                    PhotoSize = PhotoSize.MaxWidthHeight,
                    MaxWidthHeight = 2000,
                    DefaultCamera = CameraDevice.Rear
                });
            }
            catch (System.Exception ex)
            {
                Datos.Consola.WriteLine("Error al tomar foto a nivel de sistema:" + ex.Message);
            }
            // This runs after a failure as well, on the UI thread because Prepro_imgFotos_Click
            // builds a dialog. With a null file it returns without showing anything.
            _activity.RunOnUiThread(() => Prepro_imgFotos_Click(file));
        }

        #region MetodosClick

        /// <summary>
        /// The sender's Tag holds the primary key of a row in the review result table. The handler
        /// opens an observation dialog for that row, which can be edited only when bEditable is
        /// set.
        /// </summary>
        internal void imgComentario_Click(object sender, EventArgs e)
        {
            try
            {
                ImageView imgComentario = (ImageView)sender;
                int i = (int)imgComentario.Tag;
                // The table is fetched again on each click so Rows.Find works on current data. If
                // the key is missing, Find returns null and the indexing below throws. The outer
                // catch swallows that, so no dialog opens.
                dtResultadoRevision = oResultadoRevisionNE.GetDataTable();
                DataRow oFilaResultadoAux = dtResultadoRevision.Rows.Find(i);
                String valor = "";

                // A DBNull and an empty string both count as "no observation" and leave valor
                // empty.
                if (oFilaResultadoAux["Observacion"] != DBNull.Value && oFilaResultadoAux.Field<String>("Observacion") != "") { valor = oFilaResultadoAux.Field<String>("Observacion"); }

                // This reduces to bEditable || valor != "". In edit mode the dialog always opens.
                // In read-only mode it opens only when there is existing text to show.
                if ((valor != "" && !bEditable) || (bEditable))
                {
                    Android.App.Dialog dialogTexto = new TelratorDialog(_activity, (int)TelratorDialog.TipoDialogo.Cualquiera);

                    dialogTexto.SetTitle("Agregar observación al resultado del atributo revisado");
                    dialogTexto.SetCancelable(true);
                    dialogTexto.SetContentView(Resource.Layout.DialogIngresoTextoRevisionEquipo);

                    TextView edValor = (TextView)dialogTexto.FindViewById(Resource.Id.edValor);
                    edValor.Text = valor;
                    // The text is capped at 4000 characters, and TextInputFilter is applied as
                    // well.
                    edValor.SetFilters(new Android.Text.IInputFilter[]
                    {
                        new Android.Text.InputFilterLengthFilter(4000),
                        new TextInputFilter()
                    });

                    Button btAceptar = (Button)dialogTexto.FindViewById(Resource.Id.btAceptar);
                    // Read-only mode disables the field and hides the accept button, so the dialog
                    // can only be cancelled.
                    if (!bEditable)
                    {
                        edValor.Enabled = false;
                        btAceptar.Visibility = ViewStates.Gone;
                    }
                    btAceptar.Click += (a, b) => {
                        try
                        {
                            edValor = (TextView)dialogTexto.FindViewById(Resource.Id.edValor);
                            if (oFilaResultadoAux != null)
                            {
                                String texto = "";
                                if (edValor.Text != null) { texto = edValor.Text; }

                                // The stored text is trimmed, so whitespace-only input is saved as
                                // an empty string. The icon then switches to "add" instead of
                                // "note".
                                oFilaResultadoAux.SetField("Observacion", texto.Trim());
                                if (oFilaResultadoAux["Observacion"] != DBNull.Value)
                                {
                                    if (oFilaResultadoAux.Field<String>("Observacion") != "")
                                    { imgComentario.SetImageBitmap(BitmapFactory.DecodeResource(res, Resource.Drawable.note)); }
                                    else
                                    { imgComentario.SetImageBitmap(BitmapFactory.DecodeResource(res, Resource.Drawable.add)); }

                                    // Each accepted edit is saved locally, marks the review as
                                    // touched through _revisado, and redraws the list so the new
                                    // icon shows.
                                    Global.GuardarCambiosLocales();
                                    _revisado = true;
                                    if (oListView != null) { oListView.Invalidate(); }
                                }
                                // The dialog closes only when the row exists. If an exception
                                // happens first, the error is shown and the dialog stays open.
                                dialogTexto.Dismiss();
                            }
                        }
                        catch (System.Exception ex)
                        {
                            Consola.MostrarError(ex.Message, ex.TargetSite.Name.ToString(), "");
                        }
                    };

                    Button btCancelar = (Button)dialogTexto.FindViewById(Resource.Id.btCancelar);
                    btCancelar.Click += (a, b) =>
                    {
                        dialogTexto.Dismiss();
                    };
                    dialogTexto.Show();
                }
            }
            catch (System.Exception)
            {
            }
        }

        /// <summary>
        /// Opens a dialog prefilled with the previous revision's observation for the row keyed by
        /// the Tag. The user can edit it, and accept overwrites the current row's Observacion.
        /// </summary>
        internal void imgComentarioCopiarRevAnterior_Click(object sender, EventArgs e)
        {
            try
            {
                ImageView imgComentarioCopiarRevAnterior = (ImageView)sender;
                int i = (int)imgComentarioCopiarRevAnterior.Tag;
                dtResultadoRevision = oResultadoRevisionNE.GetDataTable();
                DataRow oFilaResultadoAux = dtResultadoRevision.Rows.Find(i);

                Android.App.Dialog dialogTexto = new TelratorDialog(_activity, (int)TelratorDialog.TipoDialogo.Cualquiera);

                dialogTexto.SetTitle("Copiar observaciónes de revision anterior");
                dialogTexto.SetCancelable(true);
                dialogTexto.SetContentView(Resource.Layout.DialogIngresoTextoRevisionEquipoCopiarObsAnterior);

                TextView edValor = (TextView)dialogTexto.FindViewById(Resource.Id.edValor);
                // The previous observation is looked up by the same row key i that selects the
                // current row.
                edValor.Text = oResultadoRevisionNE.GetObservacionAnteriorResultadoRevision(i);

                Button btAceptar = (Button)dialogTexto.FindViewById(Resource.Id.btAceptar);
                btAceptar.Click += (a, b) =>
                {
                    try
                    {
                        edValor = (TextView)dialogTexto.FindViewById(Resource.Id.edValor);
                        if (oFilaResultadoAux != null)
                        {
                            String texto = "";
                            if (edValor.Text != null) { texto = edValor.Text; }

                            oFilaResultadoAux.SetField("Observacion", texto.Trim());
                            // The row is always overwritten. Only a non-empty result switches the
                            // icon, shows the toast, saves locally and redraws. An empty text is
                            // written to the row without a save here.
                            if (oFilaResultadoAux["Observacion"] != DBNull.Value && oFilaResultadoAux.Field<String>("Observacion") != "")
                            {
                                imgComentario.SetImageBitmap(BitmapFactory.DecodeResource(res, Resource.Drawable.note));
                                Android.Widget.Toast.MakeText(_activity, "Las observaciones se copiaron a la revision actual", ToastLength.Long).Show();

                                Global.GuardarCambiosLocales();
                                if (oListView != null) { oListView.Invalidate(); }
                            }
                            dialogTexto.Dismiss();
                        }
                    }
                    catch (System.Exception ex)
                    {
                        Consola.MostrarError(ex.Message, ex.TargetSite.Name.ToString(), "");
                    }
                    finally
                    {
                        // Unlike imgComentario_Click, the dialog is dismissed even when saving
                        // throws.
                        dialogTexto.Dismiss();
                    }
                };

                Button btCancelar = (Button)dialogTexto.FindViewById(Resource.Id.btCancelar);
                btCancelar.Click += (a, b) =>
                {
                    dialogTexto.Dismiss();
                };
                dialogTexto.Show();
            }
            catch (System.Exception)
            {
            }
        }

        /// <summary>
        /// Here the Tag holds an AtributoRevision object, not a row key. Its IdObjeto becomes the
        /// attribute that the next photo is attached to.
        /// </summary>
        internal async void imgFotos_Click(object sender, EventArgs e)
        {
            ImageView imgFotos = (ImageView)sender;

            try
            {
                // Stored in a field because the capture is saved later, in another callback, after
                // the camera returns.
                intIdAtributoRevisionSeleccionado = ((AtributoRevision)imgFotos.Tag).IdObjeto;

                ((DetalleRevisionEquipo)_activity).intSacandoFoto = 0;

                // The two events are raised together or not at all. They receive the current _file
                // and the selected attribute id.
                if (SetPicturePathEvent != null && SetUltimoAtributoEvent != null)
                {
                    SetPicturePathEvent(_file, null);
                    SetUltimoAtributoEvent(intIdAtributoRevisionSeleccionado, null);
                }

                // TakePhotoAsync is awaited on this new thread. TomarFoto posts the result back to
                // the UI thread itself.
                Thread t = new Thread(TomarFoto);
                t.Start();
            }
            catch (Java.Lang.SecurityException)
            {
                // Shown when a camera permission error reaches this method. The next line opens
                // the system app-details screen for this package so the permission can be granted.
                Consola.MostrarMensaje("No se puede realizar la operación porque faltan permisos sobre la camara. Verifique desde la sección Ajustes -> Aplicaciones -> Telrator", "Telrator", 0, true, false, false, false);
                _activity.StartActivity(new Android.Content.Intent(Android.Provider.Settings.ActionApplicationDetailsSettings, Android.Net.Uri.Parse("package:" + Android.App.Application.Context.PackageName)));
            }
            catch (System.Exception ex)
            {
                Consola.MostrarError(ex.Message, ex.TargetSite.Name.ToString(), "");
            }
        }

        /// <summary>
        /// Receives the captured file, or null after a failed or cancelled capture. With null, no
        /// dialog is shown and rotation is not locked.
        /// </summary>
        void Prepro_imgFotos_Click(MediaFile file)
        {
            byte[] bitmapData = null;

            try
            {
                if (file != null)
                {
                    // Rotation stays locked while the dialog and the save run, and is released
                    // only after a successful save or an error thrown by the save.
                    Global.FijarRotacion(_activity);

                    Android.App.Dialog dialogTexto = new TelratorDialog(_activity, (int)TelratorDialog.TipoDialogo.Cualquiera);

                    dialogTexto.SetTitle("Observaciones de imagen");
                    dialogTexto.SetCancelable(true);
                    dialogTexto.SetContentView(Resource.Layout.DialogIngresoTextoRevisionEquipo);

                    TextView edValor = (TextView)dialogTexto.FindViewById(Resource.Id.edValor);
                    Button btAceptar = (Button)dialogTexto.FindViewById(Resource.Id.btAceptar);
                    // Accept reads the photo bytes, saves the capture with the typed observation
                    // on a background task, and then updates the UI from a continuation.
                    btAceptar.Click += async (a, b) =>
                    {
                        try
                        {
                            if (file != null)
                            {
                                // The bytes are read before the background task starts, and the
                                // task captures them.
                                bitmapData = await Global.getBytesMediaFileAsync(file);
                            }

                            CapturaRevisionNE oCapturaNE = new Negocio.CapturaRevisionNE();

                            CapturaRevision oCaptura;

                            int intIdAtributoRevisionActual = 0;
                            oCaptura = null;

                            await Task.Factory.StartNew(() =>
                            {
                                // The attribute id is taken when the save runs, from
                                // GetIdAtributoRevisionSeleccionado.
                                intIdAtributoRevisionActual = GetIdAtributoRevisionSeleccionado();

                                // A capture is stored only while intSacandoFoto is 0. The
                                // continuation sets it back to 0 after each attempt.
                                if (intSacandoFoto == 0)
                                {
                                    // The capture is linked to the revision, the technician, the
                                    // equipment and the selected attribute. It carries the
                                    // observation text, the image bytes and the temporary file
                                    // path.
                                    oCaptura = oCapturaNE.GuardarNuevaCapturaEquipo(idRevision, DataProvider.IdObjTecnico, idEquipo, edValor.Text, bitmapData, intIdAtributoRevisionActual, 0, 0, "", file.Path);
                                }

                                if (oCaptura != null)
                                {
                                    // A failed local save only shows a warning. The flow still
                                    // sets SeSacaronFotos, deletes the temporary file and updates
                                    // the photo count.
                                    if (!Global.GuardarCambiosLocales())
                                        { Consola.MostrarMensaje("Hubo un problema al guardar los datos en el dispositivo. No sigua realizando la revision si sigue recibiendo este mensaje y reinicie la aplicación", "Telrator", 0, true, false, false, false); }

                                    SeSacaronFotos = true;

                                    try
                                    {
                                        if (file != null)
                                        {
                                            bitmapData = null;
                                            // The temporary camera file is deleted once the
                                            // capture holds its bytes. A failed delete is ignored.
                                            System.IO.File.Delete(file.Path);
                                        }
                                    }
                                    catch (System.Exception) { }

                                    // Refreshes the displayed photo count after a stored capture.
                                    UpdateCantFotos();
                                }
                            }).ContinueWith((task) =>
                            {
                                // The continuation runs whether or not the task faulted, and it
                                // moves back to the UI thread because it touches the activity.
                                _activity.RunOnUiThread((Action)(() =>
                                {
                                    bitmapData = null;
                                    // On a fault, rotation is released and the innermost
                                    // exception's message is shown.
                                    if (task.IsFaulted)
                                    {
                                        Global.QuitarFijacionRotacion(_activity);
                                        Consola.MostrarError(task.Exception.GetBaseException().Message, "Prepro_imgFotos_Click", "");
                                    }
                                    if (oCaptura != null)
                                    {
                                        // If the save returns no capture, rotation stays locked, because this
                                        // release is only reached when oCaptura is not null.
                                        Global.QuitarFijacionRotacion(_activity);

                                        try
                                        {
                                            // The attribute selection is restored after the save.
                                            // A failure here is only logged.
                                            SeleccionarAtributoRevision();
                                        }
                                        catch (System.Exception ex) { Datos.Consola.WriteLine(ex.Message); }
                                    }
                                    intSacandoFoto = 0;
                                }));
                            });
                            // Reached after the background save finishes, so the observation
                            // dialog stays up while it runs.
                            dialogTexto.Dismiss();
                        }
                        catch (System.Exception ex)
                        {
                            Consola.MostrarError(ex.Message, ex.TargetSite.Name.ToString() + " en " + ex.Source.ToString(), "");
                        }
                    };

                    // This is the dialog's cancel button. It discards the photo by deleting its
                    // file and disposing the MediaFile, and it closes the dialog without saving.
                    Button btEliminar = (Button)dialogTexto.FindViewById(Resource.Id.btCancelar);
                    btEliminar.Click += (a, b) =>
                    {
                        try
                        {
                            if (file != null)
                            {
                                System.IO.File.Delete(file.Path);
                                file.Dispose();
                                file = null;
                            }                        
                        }
                        catch (System.Exception) { }
                        finally
                        {
                            dialogTexto.Dismiss();
                        }
                    };
                    dialogTexto.Show();
                }
            }
            catch (System.Exception) { }
        }

        #endregion

        /// <summary>
        /// Item id 0 means no set and stores null. Any other id selects oListConjuntos[id - 1] and
        /// stores that set's IdObjeto as a string through GuardarAtributoNoRevisable.
        /// </summary>
        void spConjunto_ItemSelected(object sender, AdapterView.ItemSelectedEventArgs e)
        {
            try
            {
                if (e.Id > 0)
                    { oConjuntoSeleccionado = oListConjuntos[((int)e.Id) - 1]; }
                else
                    { oConjuntoSeleccionado = null; }

                // Exactly one of the two GuardarAtributoNoRevisable calls runs for each selection.
                if (oConjuntoSeleccionado != null)
                    { GuardarAtributoNoRevisable(oConjuntoSeleccionado.IdObjeto.ToString(), null); }

                if (oConjuntoSeleccionado == null)
                { GuardarAtributoNoRevisable(null, null); }
            }
            catch (System.Exception) { }
        }
        
        /// <summary>
        /// The button's Tag holds an operation code. Code 2 creates a collection service for this
        /// equipment, and code 3 opens the latest saved collection for the revision. The automatic
        /// stop is recorded for any code, before the switch.
        /// </summary>
        void btnRecoger_Click(object sender, EventArgs e)
        {
            try
            {
                FlatButton btnRecoger = (FlatButton)sender;
                int operacion = (int)btnRecoger.Tag;

                ControlActividad.RegistrarParadaAutomaticoDirecto(_activity);

                switch (operacion)
                {
                    case 2: //ejecuta solo el servicio de recogida
                        ServicioNE oServicioNE = new ServicioNE();

                        int idEquipo = this.oGrupo.Equipamiento.IdObjeto;

                        // The service is generated for a single equipment id, the one of the group
                        // under review.
                        List<string> oListIDEquipos = new List<string>();
                        oListIDEquipos.Add(idEquipo.ToString());

                        DataRow drRecogida = null;
                        TipoEquipamiento oTipoEquipamientoServicio = oTipoEquipamientoNE.GetByID(idTipoEquipamientoSistema.ToString(), true);

                        bool generarCopiaParaTodosLosEquipos = false;
                        bool recogerEquiposPuntuales = false;
                        bool entregarEquiposPuntuales = false;

                        // drRecogida is filled by reference. If it comes back null, no collection
                        // row was produced and the case ends without further action.
                        oServicioNE.GenerarServicioRevision(codigo_revision, oRevisionPlan.Centro, oTipoEquipamientoServicio, oListIDEquipos, new List<string>(), generarCopiaParaTodosLosEquipos, recogerEquiposPuntuales, entregarEquiposPuntuales, ref drRecogida, oRevisionPlan.IdObjGrupoTecnico);

                        String mensaje_guardar;
                        if (drRecogida != null)
                        {
                            // An empty mensaje_guardar marks success. The background catch stores
                            // the exception message there for the UI continuation.
                            mensaje_guardar = "";
                            Global.FijarRotacion(_activity);
                            UIHelper.CrearProgressBar("Telrator", "Guardando, por favor espere...", 0, false, false, "Ocultar", false);

                            // On a background thread this marks the equipment as completed, starts
                            // the collection, saves a time-record header under the collection's
                            // code, and saves general changes. It then flags _cambios_generales.
                            Task.Factory.StartNew(() =>
                            {
                                try
                                {
                                    oRecogidaNE.ActualizarCompletado(drRecogida.Field<int>("IdObjeto"), idEquipo, (byte)1);
                                    oRecogidaNE.ComenzarRecogida(drRecogida.Field<int>("IdObjeto"));

                                    RegistroTiempoTrabajoNE oTiempoNE = new RegistroTiempoTrabajoNE();
                                    oTiempoNE.GuardarCabeceraRegistroTiempos(drRecogida.Field<String>("Codigo"), 105, oRevisionPlan.IdObjCentro);

                                    Global.GuardarCambiosLocalesGeneralDirecto(false);
                                    _cambios_generales = true;
                                }
                                catch (System.Exception ex) { mensaje_guardar = ex.Message; }

                            }).ContinueWith((task) =>
                            {
                                _activity.RunOnUiThread((Action)(() =>
                                {
                                    UIHelper.FinalizarProgressBar();
                                    // On error, the progress bar and the rotation lock are
                                    // released, the error is shown, and nothing else happens.
                                    if (mensaje_guardar != "")
                                    {
                                        Global.QuitarFijacionRotacion(_activity);
                                        Consola.MostrarError(mensaje_guardar, "btnRecoger_Click", "");
                                        return;
                                    }
                                    // The collection state read here chooses the dialog text. A
                                    // state below CERRADA offers a substitute equipment, otherwise
                                    // the collection is pre-closed and the dialog offers to view
                                    // it. Accept opens the collection either way.
                                    int estadoRecogida = drRecogida.Field<Int32>("IdObjEstadoRecogida");
                                    Android.App.Dialog dialogConfirmacion = new TelratorDialog(_activity, (int)TelratorDialog.TipoDialogo.Cualquiera);
                                    dialogConfirmacion.SetTitle("Telrator");
                                    dialogConfirmacion.SetCancelable(true);
                                    dialogConfirmacion.SetContentView(Resource.Layout.DialogInformacion);
                                    TextView etInformacion = (TextView)dialogConfirmacion.FindViewById(Resource.Id.etInformacion);
                                    if (estadoRecogida < (int)Estado.ESTADOEQUIPO.CERRADA)
                                        { etInformacion.Text = "¿Desea dejar un equipo de sustitución?"; }
                                    else
                                    { etInformacion.Text = "La recogida se ecnuentra precerrada. ¿Desea visualizarla?"; }                                    
                                    Button btAceptar = (Button)dialogConfirmacion.FindViewById(Resource.Id.btAceptar);
                                    btAceptar.Click += (a, b) => {
                                        try
                                        {
                                            dialogConfirmacion.Dismiss();
                                            ListadoRecogidaEntrega<Recogida>.EntrarRecogida(oRecogidaNE.GetByID(drRecogida.Field<Int32>("IdObjeto").ToString()), _activity, false, 1000);
                                        }
                                        catch (System.Exception ex) { Consola.WriteLine(ex.ToString()); }
                                    };
                                    Button btCancelar = (Button)dialogConfirmacion.FindViewById(Resource.Id.btCancelar);
                                    // Cancel refreshes the list. For codes not ending in "/T", it
                                    // asks whether to close the collection when all its equipment
                                    // has been collected.
                                    btCancelar.Click += (a, b) => {
                                        dialogConfirmacion.Dismiss();
                                        ActualizarLista(false);
                                        if (!drRecogida.Field<String>("Codigo").EndsWith("/T"))
                                        {
                                            bool equiposRecogidos = oRecogidaNE.EquiposTodosRecogidos(drRecogida.Field<Int32>("IdObjeto"));
                                            if (equiposRecogidos == true)
                                                {
                                                    Android.App.Dialog dialogConfirCerrarReco = new TelratorDialog(_activity, (int)TelratorDialog.TipoDialogo.Cualquiera);
                                                    dialogConfirCerrarReco.SetTitle("Telrator");
                                                    dialogConfirCerrarReco.SetCancelable(true);
                                                    dialogConfirCerrarReco.SetContentView(Resource.Layout.DialogInformacion);
                                                    TextView etInformacion1 = (TextView)dialogConfirCerrarReco.FindViewById(Resource.Id.etInformacion);
                                                    etInformacion1.Text = "Ha recogido todos los equipos y debe cerrar la recogida. ¿Desea cerrar la recogida ahora?";
                                                    Button btAceptar1 = (Button)dialogConfirCerrarReco.FindViewById(Resource.Id.btAceptar);
                                                    btAceptar1.Click += (c, d) => {
                                                    try
                                                        {
                                                            dialogConfirCerrarReco.Dismiss();
                                                            ListadoRecogidaEntrega<Recogida>.EntrarRecogida(oRecogidaNE.GetByID(drRecogida.Field<Int32>("IdObjeto").ToString()), _activity, false, 1000);
                                                        }
                                                        catch (System.Exception ex) { Consola.WriteLine(ex.ToString()); }
                                                    };
                                                    Button btCancelar1 = (Button)dialogConfirCerrarReco.FindViewById(Resource.Id.btCancelar);
                                                    btCancelar1.Click += (g, h) => {
                                                        dialogConfirCerrarReco.Dismiss();
                                                    };
                                                    dialogConfirCerrarReco.Show();
                                                }
                                            
                                           
                                        }
                                    };
                                    dialogConfirmacion.Show();
                                    // Rotation is released as soon as the dialog is shown, not
                                    // when it is closed.
                                    Global.QuitarFijacionRotacion(_activity);
                                }));
                            });
                        }
                        break;

                    case 3://abre la recogida previa guardada del equipo
                        // Rotation is locked before opening the latest collection found for this
                        // revision code, equipment type and centre. If no row is found, the field
                        // access throws and the outer catch swallows it.
                        Global.FijarRotacion(_activity);

                        TipoEquipamiento oTipoEquipamientoRecogida = oTipoEquipamientoNE.GetByID(idTipoEquipamientoSistema.ToString(), true);

                        DataRow oRecogida = oRecogidaNE.GetByCodigoRevisionUltima(codigo_revision, oTipoEquipamientoRecogida.IdObjeto, oRevisionPlan.IdObjCentro);

                        // The collection is reloaded by id through GetByID before being opened,
                        // with 1200 where case 2 passes 1000.
                        ListadoRecogidaEntrega<Recogida>.EntrarRecogida(oRecogidaNE.GetByID(oRecogida.Field<Int32>("IdObjeto").ToString()), _activity, false, 1200);
                        break;
                }

            }
            catch (System.Exception) { }
        }
    }
}
