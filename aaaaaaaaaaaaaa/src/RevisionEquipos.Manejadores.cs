/*
 * Implements several actions of the equipment revision screen: building a date and category filter
 * for an equipment's history and showing the PDF the sync service returns, saving a captured photo
 * as a revision capture, generating a pickup from selected equipment, and adding an equipment type
 * to the revision. Most actions follow one pattern. A small handler object holds the inputs and
 * results as public fields, a worker task fills them, and a ContinueWith continuation reads them
 * back on the UI thread through RunOnUiThread to close the progress bar and show the outcome.
 * Because the continuation runs only after the worker task ends, fields such as ret, mensaje or
 * drRecogida are already final when it reads them.
 */
using System;
using System.Data;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using Android.App;
using Android.OS;
using Android.Views;
using Android.Widget;
using Android.Content;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.Runtime;
using Android.Content.PM;
using System.Threading.Tasks;
using System.IO;
using FlatUI;
using Datos;
using Entidades;
using Java.IO;
using Negocio;
using Plugin.Media;
using Android;
using Plugin.Media.Abstractions;
using Newtonsoft.Json;
using Com.Artifex.Mupdf.Viewer;
using Activity = Android.App.Activity;

namespace aaaaaaaaaaaaaa
{
    public partial class RevisionEquipos : Activity
    {
        /// <summary>
        /// Opens the history filter dialog for the selected equipment. Nothing is fetched here. The
        /// request to the server runs only when the apply button in the dialog is pressed, using
        /// whatever dates and checkboxes are set at that moment.
        /// </summary>
        private void ImgHistorialEquipo_Click(object sender, EventArgs e)
        {
            try
            {
                // Two guards run before the dialog is built: an equipment must be selected, and
                // the provider must not be in disconnected mode, because the report is produced by
                // the remote sync service.
                if (oEquipamientoSelected != null)
                {
                    if (!DataProvider.Desconectado)
                    { 
                        dFechaDesdeActual = DateTime.Today;
                        dFechaHastaActual = DateTime.Today;

                        // The default range is the whole current month. DaysInMonth supplies the
                        // last day, so a 30-day month gives the 1st to the 30th, and February in a
                        // leap year ends on the 29th.
                        dFechaDesdeActual = new DateTime(DateTime.Now.Year, DateTime.Now.Month, 1);
                        dFechaHastaActual = new DateTime(DateTime.Now.Year, DateTime.Now.Month, DateTime.DaysInMonth(DateTime.Now.Year, DateTime.Now.Month));

                        // This flag decides below whether real dates or the literal "NULL" are
                        // sent to the service.
                        historia_con_fecha = true;
                        dialogFiltros = new TelratorDialog(this, (int)TelratorDialog.TipoDialogo.Cualquiera);
                        dialogFiltros.SetTitle("Historial de equipo");
                        dialogFiltros.SetCancelable(true);
                        dialogFiltros.SetContentView(Resource.Layout.historial_equipo);

                        // The date-filter checkbox starts unchecked, and its change handler is
                        // called once by hand so the dialog starts in the state that handler sets
                        // for an unchecked box.
                        var chkFiltrarFechas = dialogFiltros.FindViewById<CheckBox>(Resource.Id.chkFiltrarFechas);
                        chkFiltrarFechas.Checked = false;
                        ChkFiltrarFechas_CheckedChange(null, null);

                        var lblFechaDesde = dialogFiltros.FindViewById<TextView>(Resource.Id.lblFechaDesde);
                        lblFechaDesde.Text = dFechaDesdeActual.ToShortDateString2();

                        var btnFechaDesde = dialogFiltros.FindViewById<FlatButton>(Resource.Id.btnFechaDesde);
                        btnFechaDesde.Theme = FlatUI.FlatUI.GetTheme(Global.Theme);

                        var lblFechaHasta = dialogFiltros.FindViewById<TextView>(Resource.Id.lblFechaHasta);
                        lblFechaHasta.Text = dFechaHastaActual.ToShortDateString2();

                        var btnFechaHasta = dialogFiltros.FindViewById<FlatButton>(Resource.Id.btnFechaHasta);
                        btnFechaHasta.Theme = FlatUI.FlatUI.GetTheme(Global.Theme);

                        // tipoFecha and the second argument of SeleccionarFecha use 1 for the
                        // start date and 2 for the end date. The same code comes back in
                        // SelectFechaEventArgs.Tipo, which is how the shared event handler below
                        // tells the two pickers apart.
                        btnFechaDesde.Click += (object g, EventArgs h) =>
                        {
                            tipoFecha = 1;
                            UIHelper.SeleccionarFecha(lblFechaDesde, 1, "Seleccione fecha desde", false, dialogFiltros);
                        };

                        btnFechaHasta.Click += (object i, EventArgs l) =>
                        {
                            tipoFecha = 2;
                            UIHelper.SeleccionarFecha(lblFechaHasta, 2, "Seleccione fecha hasta", false, dialogFiltros);
                        };

                        // Receives the picked date from UIHelper. Tipo 1 writes the start date,
                        // and any other value writes the end date. The handler then shows the
                        // filter dialog again so the user can go on editing the filter.
                        UIHelper.SelectFechaEvent += delegate (object sender2, SelectFechaEventArgs e1)
                        {
                            try
                            {
                                if (e1.Tipo == 1)
                                    dFechaDesdeActual = e1.Fecha;
                                else
                                    dFechaHastaActual = e1.Fecha;

                                if (dialogFiltros != null)
                                    dialogFiltros.Show();
                            }
                            catch (Exception ex2)
                            {
                            }
                        };

                        var btnCancelarFiltro = dialogFiltros.FindViewById<FlatButton>(Resource.Id.btnCancelarFiltro);
                        btnCancelarFiltro.Theme = FlatUI.FlatUI.GetTheme(Global.Theme);
                        // Cancel unlocks screen rotation through Global.QuitarFijacionRotacion
                        // before closing the dialog.
                        btnCancelarFiltro.Click += (object s, EventArgs ev) =>
                        {
                            try
                            {
                                Global.QuitarFijacionRotacion(this);
                                dialogFiltros.Dismiss();
                            }
                            catch (Exception ex2)
                            {
                                Consola.MostrarError(ex2.Message, ex2.TargetSite.Name + " en " + ex2.Source, "");
                            }
                        };

                        var btnSeleccionarTodosFiltro = dialogFiltros.FindViewById<FlatButton>(Resource.Id.btnSeleccionarTodosFiltro);
                        btnSeleccionarTodosFiltro.Theme = FlatUI.FlatUI.GetTheme(Global.Theme);

                        // Resets the filter to its defaults: the current month, all seven category
                        // checkboxes checked, and the date-filter checkbox cleared. The labels are
                        // looked up again from the dialog so the displayed dates match the reset
                        // fields.
                        btnSeleccionarTodosFiltro.Click += (object s, EventArgs ev) =>
                        {
                            try
                            {
                                dFechaDesdeActual = new DateTime(DateTime.Now.Year, DateTime.Now.Month, 1);
                                dFechaHastaActual = new DateTime(DateTime.Now.Year, DateTime.Now.Month, DateTime.DaysInMonth(DateTime.Now.Year, DateTime.Now.Month));

                                lblFechaDesde = dialogFiltros.FindViewById<TextView>(Resource.Id.lblFechaDesde);
                                lblFechaDesde.Text = dFechaDesdeActual.ToShortDateString2();

                                lblFechaHasta = dialogFiltros.FindViewById<TextView>(Resource.Id.lblFechaHasta);
                                lblFechaHasta.Text = dFechaHastaActual.ToShortDateString2();

                                var chkMostrarRevisiones = dialogFiltros.FindViewById<CheckBox>(Resource.Id.chkMostrarRevisiones);
                                var chkMostrarCorrectivos = dialogFiltros.FindViewById<CheckBox>(Resource.Id.chkMostrarCorrectivos);
                                var chkMostrarPeriodicas = dialogFiltros.FindViewById<CheckBox>(Resource.Id.chkMostrarPeriodicas);
                                var chkMostrarOperacionInventario = dialogFiltros.FindViewById<CheckBox>(Resource.Id.chkMostrarOperacionInventario);
                                var chkMostrarTrabajosTaller = dialogFiltros.FindViewById<CheckBox>(Resource.Id.chkMostrarTrabajosTaller);
                                var chkMostrarInstalaciones = dialogFiltros.FindViewById<CheckBox>(Resource.Id.chkMostrarInstalaciones);
                                var chkMostrarTranspasosClienteCentro = dialogFiltros.FindViewById<CheckBox>(Resource.Id.chkMostrarTranspasosClienteCentro);

                                chkMostrarRevisiones.Checked = true;
                                chkMostrarCorrectivos.Checked = true;
                                chkMostrarPeriodicas.Checked = true;
                                chkMostrarOperacionInventario.Checked = true;
                                chkMostrarTrabajosTaller.Checked = true;
                                chkMostrarInstalaciones.Checked = true;
                                chkMostrarTranspasosClienteCentro.Checked = true;

                                // Clearing the checkbox here also raises its CheckedChange event,
                                // because the handler is attached just below before the user can
                                // press this button.
                                if (chkFiltrarFechas != null)
                                    chkFiltrarFechas.Checked = false;
                            }
                            catch (Exception ex2)
                            {
                                Consola.MostrarError(ex2.Message, ex2.TargetSite.Name + " en " + ex2.Source, "");
                            }
                        };

                        // Removing the handler before adding it keeps a single subscription, so
                        // ChkFiltrarFechas_CheckedChange runs once per change.
                        if (chkFiltrarFechas != null)
                        {
                            chkFiltrarFechas.CheckedChange -= ChkFiltrarFechas_CheckedChange;
                            chkFiltrarFechas.CheckedChange += ChkFiltrarFechas_CheckedChange;
                        }

                        var btnAplicarFiltro = dialogFiltros.FindViewById<FlatButton>(Resource.Id.btnAplicarFiltro);
                        btnAplicarFiltro.Theme = FlatUI.FlatUI.GetTheme(Global.Theme);

                        // Reads the filter and asks the sync service for the equipment's history
                        // report as PDF bytes. The request runs on a worker task while a progress
                        // bar is shown, and the result is opened in a document viewer on the UI
                        // thread.
                        btnAplicarFiltro.Click += (object s, EventArgs ev) =>
                        {
                            try
                            {
                                var chkMostrarRevisiones = dialogFiltros.FindViewById<CheckBox>(Resource.Id.chkMostrarRevisiones);
                                var chkMostrarCorrectivos = dialogFiltros.FindViewById<CheckBox>(Resource.Id.chkMostrarCorrectivos);
                                var chkMostrarPeriodicas = dialogFiltros.FindViewById<CheckBox>(Resource.Id.chkMostrarPeriodicas);
                                var chkMostrarOperacionInventario = dialogFiltros.FindViewById<CheckBox>(Resource.Id.chkMostrarOperacionInventario);
                                var chkMostrarTrabajosTaller = dialogFiltros.FindViewById<CheckBox>(Resource.Id.chkMostrarTrabajosTaller);
                                var chkMostrarTranspasosClienteCentro = dialogFiltros.FindViewById<CheckBox>(Resource.Id.chkMostrarTranspasosClienteCentro);
                                var chkMostrarInstalaciones = dialogFiltros.FindViewById<CheckBox>(Resource.Id.chkMostrarInstalaciones);

                                // The checkbox states are copied into locals so the worker task
                                // only uses plain values and never touches the views.
                                bool mostrar_revisiones = chkMostrarRevisiones.Checked;
                                bool mostrar_correctivos = chkMostrarCorrectivos.Checked;
                                bool mostrar_periodicas = chkMostrarPeriodicas.Checked;
                                bool mostrar_operacion_invetario = chkMostrarOperacionInventario.Checked;
                                bool mostrar_trabajos_taller = chkMostrarTrabajosTaller.Checked;
                                bool mostrar_instalaciones = chkMostrarInstalaciones.Checked;
                                bool mostrar_transpasos_clienteCentro = chkMostrarTranspasosClienteCentro.Checked;


                                var intent = new Intent(BaseContext, typeof(VerPdf));
                                intent.PutExtra("IdEquipo", oEquipamientoSelected.IdObjeto);
                                intent.PutExtra("idSeguimientoInterno", (int)oEquipamientoSelected.GetValor("IdSeguimientoInterno"));

                                // When historia_con_fecha is false, both dates go out as the
                                // literal string "NULL" instead of formatted dates.
                                string fecha_desde = "";
                                string fecha_hasta = "";
                                if (historia_con_fecha)
                                {
                                    intent.PutExtra("FechaDesde", dFechaDesdeActual.ToShortDateString2());
                                    intent.PutExtra("FechaHasta", dFechaHastaActual.ToShortDateString2());
                                    fecha_desde = dFechaDesdeActual.ToShortDateString2();
                                    fecha_hasta = dFechaHastaActual.ToShortDateString2();
                                }
                                else
                                {
                                    intent.PutExtra("FechaDesde", "NULL");
                                    intent.PutExtra("FechaHasta", "NULL");
                                    fecha_desde = "NULL";
                                    fecha_hasta = "NULL";
                                }

                                intent.PutExtra("MostrarRevisiones", mostrar_revisiones);
                                intent.PutExtra("MostrarCorrectivos", mostrar_correctivos);
                                intent.PutExtra("MostrarPeriodicas", mostrar_periodicas);
                                intent.PutExtra("MostrarOperaciones", mostrar_operacion_invetario);
                                intent.PutExtra("MostrarInstalaciones", mostrar_instalaciones);
                                intent.PutExtra("MostrarTrabajosTaller", mostrar_trabajos_taller);
                                intent.PutExtra("MostrarTranspasosCentroCliente", mostrar_transpasos_clienteCentro);

                                // The worker task and the continuation share these three locals.
                                // PDF64 being non-empty is the success signal, and mensaje keeps
                                // the exception text when the call fails.
                                byte[] bytes = null;
                                string PDF64 = "";
                                string mensaje = "";

                                // The progress bar is closed by FinalizarProgressBar inside the
                                // continuation, on both the success and the failure path.
                                UIHelper.CrearProgressBar("Telrator", "Generando. Por favor espere...", 0, false, false, "Ocultar", false);

                                IniciarTarea();
                                // The same tokenTask is passed to both the worker task and its
                                // continuation.
                                Task.Factory.StartNew(() =>
                                {
                                    try
                                    {
                                        // GetHojaVida gets the equipment id, its
                                        // IdSeguimientoInterno value, the two date strings and the
                                        // seven category flags. If it returns an empty array,
                                        // ToBase64String gives "" and the continuation shows the
                                        // generic failure message. If it returns null, Convert
                                        // throws, and the exception text is stored in mensaje
                                        // instead.
                                        bytes = Sincronizacion.SyncroServiceCliente.GetHojaVida(oEquipamientoSelected.IdObjeto, (int)oEquipamientoSelected.GetValor("IdSeguimientoInterno"), true, fecha_desde, fecha_hasta, mostrar_revisiones, mostrar_correctivos, mostrar_periodicas, mostrar_operacion_invetario, mostrar_transpasos_clienteCentro, mostrar_instalaciones, mostrar_trabajos_taller);
                                        PDF64 = System.Convert.ToBase64String(bytes);
                                    }
                                    catch (Exception er)
                                    {
                                        mensaje = er.Message;
                                    }
                                }
                                , tokenTask).ContinueWith((task) =>
                                {
                                    // Everything from here touches views and starts activities, so
                                    // it is marshalled onto the UI thread.
                                    RunOnUiThread(delegate
                                    {
                                        try
                                        {
                                            UIHelper.FinalizarProgressBar();

                                            if (PDF64 != "")
                                            {
                                                // The bytes are written to a new temporary file with
                                                // prefix "pdf" and suffix "telrator". The viewer is
                                                // then opened with a file URI pointing at that file.
                                                Java.IO.File documentFile = Java.IO.File.CreateTempFile("pdf", "telrator");
                                                FileOutputStream stream = new FileOutputStream(documentFile);
                                                stream.Write(bytes);
                                                Android.Net.Uri uri = Android.Net.Uri.FromFile(documentFile);

                                                Intent docViewer = new Intent(this, typeof(DocumentActivity));
                                                docViewer.SetAction(Intent.ActionView);
                                                docViewer.SetData(uri);
                                                StartActivity(docViewer);
                                                // StopTrackingProcess is called only on this success
                                                // path.
                                                Global.PerformanceMonitor.StopTrackingProcess();
                                            }
                                            else
                                            {
                                                // An exception message from the worker is shown if
                                                // there is one. Otherwise, for example when the
                                                // service returned no bytes, a fixed "could not
                                                // generate" message is shown.
                                                if (mensaje != "")
                                                    Consola.MostrarMensaje(mensaje, "", 0, true);
                                                else
                                                    Consola.MostrarMensaje("No se pudo generar el informe", "", 0, true);
                                            }
                                        }
                                        catch (Exception er)
                                        {
                                            Consola.MostrarMensaje(er.Message, "", 0, true);
                                        }
                                    });
                                }
                                , tokenTask);
                            }
                            catch (Exception ex2)
                            {
                                Consola.MostrarError(ex2.Message, ex2.TargetSite.Name.ToString(), "");
                            }
                        };
                        dialogFiltros.Show();
                    }
                    else
                        Consola.MostrarMensaje("Esta funcion solo esta disponible con conexion a internet. Verifique el estado de su conexion y vuelva a intentarlo", "", 0, true);
                }
                else
                    Consola.MostrarMensaje("Seleccione un equipo", "", 0, true);
            }
            catch (Exception ex)
            {
                Consola.MostrarError(ex.Message, ex.TargetSite.Name.ToString() + " en " + ex.Source, "");
            }
        }

        partial class Controles
        {
            public Android.Widget.ImageView imgAgregarEquipos;
            public Android.Widget.ImageView imgBuscarEquipo;
            public Android.Widget.ImageView imgAplicarValorAtributo;
            public string codigo_revision;
            public Android.Widget.ImageView btnListarObservaciones;
            public int IdTipoEquipamientoSistema;
            public DateTime dFecha;
            public Entidades.Centro oCentro;
            public Periodicidad oPeriodicidad;
            public GrupoEquipamiento oGrupoEquipamiento;
            public int IdTipoEquipamientoHijo;
            public ImageView imgLeerEquipoRecogida;
            public System.Data.DataRow drRecogidaRevision;
            /// <summary>
            /// Each remaining field of this holder is only declared here. None of them is read in
            /// the members shown.
            /// </summary>
            public int[] intEquipoBuscar;
            public RevisionEquipos this_;

            public EventHandler clickHandler;

            public Action accionUi;

            /// <summary>
            /// Opens the context menu registered for the add-equipment image. It only does so when
            /// TecnicoNE allows the current technician to edit equipment. Otherwise a message
            /// explains that the function is not enabled for this user.
            /// </summary>
            public void imgAgregarEquipos_Click(object sender, EventArgs e)
            {
                try
                {
                    if (TecnicoNE.SePermiteEdicionEquipos())
                        this_.OpenContextMenu(imgAgregarEquipos);
                    else
                        Consola.MostrarMensaje("No se encuentra activado el acceso a esta función para el usuario actual", "Telrator", 0, true);
                }
                catch (Exception ex)
                {
                    Consola.MostrarMensaje(ex.Message, "Telrator", 0, true);
                }
            }
        }

        /// <summary>
        /// Backs the text dialog shown after a photo capture. The fields supply the description
        /// text, the equipment type, the zone, the dialog itself and the owning activity. It also
        /// reads _imageUri, _file, _dir and oEquipamientoSelected with no instance in front, so
        /// these are static members of the activity shared by every handler instance.
        /// </summary>
        class CapturaImagenHandler
        {
            public TextView edValor;
            public TipoEquipamiento oTipoEquipoCaptura;
            public int idZona;
            public Android.App.Dialog dialogTexto;
            public RevisionEquipos this_;
            /// <summary>
            /// Saves the captured photo as a new capture. The path must be set in _imageUri, the
            /// file object must exist and the file must be on disk. The image is read on the UI
            /// thread. The database write and file cleanup run on a worker task, and the capture
            /// badge is refreshed afterwards on the UI thread.
            /// </summary>
            public void btnGuardar_Click(object a, EventArgs b)
            {
                try
                {
                    byte[] bitmapData = null;
                    // An empty path and a missing file both reset intSacandoFoto to 0 and ask for
                    // a new capture. A null _file falls through both branches, shows no message
                    // and leaves the counter unchanged.
                    if (_imageUri != "")
                    {
                        if (_file != null)
                        {
                            if (_file.Exists())
                            {
                                // Builds the byte array from the file at _imageUri. The worker
                                // task below saves nothing if this comes back null or empty.
                                bitmapData = Global.CrearImagenCapturada(_imageUri, this_);
                                CapturaRevision oCaptura = null;
                                this_.CrearProgressBar("Guardando imagen", "Por favor espere...", 0, false, true);

                                // oCaptura is assigned inside the worker and read in the
                                // continuation. This works because ContinueWith starts the
                                // continuation only after the worker has finished.
                                Task.Factory.StartNew(() =>
                                {
                                    if (bitmapData != null && bitmapData.Length != 0)
                                    {
                                        // The capture is only stored while intSacandoFoto is 0.
                                        // After a successful save it becomes 1, so a second press
                                        // before it is reset elsewhere saves nothing.
                                        if (this_.intSacandoFoto == 0)
                                        {
                                            int idRevisionEquipamiento = 0;
                                            // With no equipment selected, the capture is stored
                                            // with revision-equipment id 0, meaning it is linked
                                            // to the revision, zone and equipment type only.
                                            if (oEquipamientoSelected != null)
                                            {
                                                idRevisionEquipamiento = this_.oAdapter.GetIdRevisionEquipamiento(oEquipamientoSelected);
                                            }
                                            // Stores the capture with the current technician, the
                                            // text typed in edValor, the image bytes, the
                                            // equipment type, the zone, the revision code and the
                                            // captured file's name.
                                            oCaptura = this_.oCapturaNE.GuardarNuevaCapturaEquipo(idRevisionEquipamiento, DataProvider.IdObjTecnico, 0, edValor.Text, bitmapData, 0, oTipoEquipoCaptura.IdObjeto, idZona, this_.oRevisionPlanificada.Codigo, _file.Name);
                                        }

                                        // Only a saved capture leads to the counter increment, the
                                        // local save, and the removal of the files under _dir. A
                                        // failure during the cleanup is only written to the
                                        // console, so it cannot undo the saved capture.
                                        if (oCaptura != null)
                                        {
                                            this_.intSacandoFoto += 1;
                                            Global.GuardarCambiosLocales();
                                            try
                                            {
                                                if (_file != null)
                                                {
                                                    if (_file.Exists())
                                                    {
                                                        Global.EliminarArchivosDirectorio(_dir);
                                                    }
                                                }
                                            }
                                            catch (Exception er)
                                            {
                                                Consola.WriteLine(er.ToString());
                                            }
                                        }

                                    }
                                }).ContinueWith((task) =>
                                {
                                    // On the UI thread the progress bar is closed. If a capture
                                    // was saved, the badge on the revision captures icon is
                                    // refreshed and the stored path is cleared.
                                    this_.RunOnUiThread(delegate
                                    {
                                        this_.FinalizarProgressBar();
                                        if (oCaptura != null)
                                        {
                                            var imgCapturasRevisiones = (ImageView)this_.FindViewById(Resource.Id.imgCapturasRevisiones);
                                            if (imgCapturasRevisiones != null)
                                            {
                                                // Counts the captures that belong to this revision
                                                // code, zone and equipment type but to no single
                                                // equipment or attribute, where both ids are 0 or
                                                // null. Single quotes in the code are doubled so the
                                                // value stays one SQL string literal.
                                                string strWhere = "CodigoRevision='" + (this_.oRevisionPlanificada.Codigo ?? "").Replace("'", "''") + "' AND IdObjZona=" + this_.oZona.IdObjeto + " AND IdObjTipoEquipamiento = " + this_.oTipoEquipamientoSistema.IdObjeto + "  AND (IdObjEquipamiento=0 or IdObjEquipamiento is null) AND (IdObjAtributoRevision=0 or IdObjAtributoRevision is null)";
                                                int n = this_.oCapturaNE.GetCount(strWhere);
                                                // When at least one such capture exists, the icon is
                                                // tinted light blue and a bubble showing the count
                                                // is drawn on it. With a count of 0 the icon is left
                                                // as it is.
                                                if (n > 0)
                                                {
                                                    imgCapturasRevisiones.SetColorFilter(Android.Graphics.Color.LightBlue, PorterDuff.Mode.Multiply);
                                                    Global.CrearBurbujaEnIcono(this_, imgCapturasRevisiones, n, Resource.Drawable.canvasnotification, 21, 10, 11);
                                                }
                                            }
                                            // Clearing _imageUri means a later press without a new
                                            // photo takes the "file not found" branch.
                                            _imageUri = "";
                                        }
                                    });
                                });
                                // The text dialog is dismissed right after the task is queued,
                                // without waiting for the save to finish. The progress bar stays
                                // up until the continuation closes it.
                                dialogTexto.Dismiss();
                            }
                            else
                            {
                                this_.intSacandoFoto = 0;
                                Consola.MostrarMensaje("No se ha podido encontrar el fichero de foto capturada. Intente capturar una nueva imagen", "Telrator", 0, true);
                            }
                        }
                    }
                    else
                    {
                        this_.intSacandoFoto = 0;
                        Consola.MostrarMensaje("No se ha podido encontrar el fichero de foto capturada. Intente capturar una nueva imagen", "Telrator", 0, true);
                    }
                }
                catch (Exception ex)
                {
                    Consola.MostrarError(ex.Message, ex.TargetSite.Name + " en " + ex.Source, "");
                }
                finally
                {
                    // Rotation is unlocked in finally, so it is released on every path, including
                    // exceptions. It happens before the background save ends.
                    Global.QuitarFijacionRotacion(this_);
                }
            }

            /// <summary>
            /// Closes the capture text dialog if it exists and always releases the rotation lock,
            /// even if Dismiss throws.
            /// </summary>
            public void btnCancelar_Click(object a, EventArgs b)
            {
                try
                {
                    if (dialogTexto != null)
                    {
                        dialogTexto.Dismiss();
                    }
                }
                catch (Exception ex)
                {
                    Consola.MostrarError(ex.Message, ex.TargetSite.Name.ToString() + " en " + ex.Source, "");
                }
                finally
                {
                    Global.QuitarFijacionRotacion(this_);
                }
            }
        }

        /// <summary>
        /// Holds the shared state of one pickup generation. GenerarServicioTarea fills
        /// idEstadoRecogida, drServicio and drRecogida on a worker thread. OnTareaFinalizada and
        /// ConfirmarRecogidaHandler then read the same instance on the UI thread to decide what to
        /// show.
        /// </summary>
        class GenerarRecogidaHandler
        {
            public RevisionEquipos this_;
            public ServicioNE oServicioNE;
            public System.Collections.Generic.IList<string> oList;
            public RecogidaNE oRecogidaNE;
            public System.Data.DataRow drRecogidaAux;
            public int idEstadoRecogida;
            public System.Data.DataRow drServicio;
            public bool generar_entrega_taller;
            public bool crea_recogida_parcial;
            public bool marcar_completos;
            public System.Data.DataRow drRecogida;
            public Action accionUi;

            /// <summary>
            /// Continuation callback for the generation task. The UI action is created on the first
            /// call and stored in accionUi, so later calls reuse the same delegate.
            /// </summary>
            public void OnTareaFinalizada(System.Threading.Tasks.Task task)
            {
                this_.RunOnUiThread(accionUi ?? (accionUi = () =>
                {
                    UIHelper.FinalizarProgressBar();
                    Global.QuitarFijacionRotacion(this_);
                    // A pickup exists if a new service row was produced or a pickup row was
                    // already supplied in drRecogidaAux. If neither is set, generation failed and
                    // a message says so.
                    if (drServicio != null || drRecogidaAux != null)
                    {
                        // A state below 3 means the pickup was generated or updated in this run,
                        // so it is opened directly. A state of 3 or more means the existing pickup
                        // in drRecogidaAux was reused, and the user is asked whether to view it.
                        if (idEstadoRecogida < 3)
                        {
                            ListadoRecogidaEntrega<Recogida>.EntrarRecogida(oRecogidaNE.GetByID(drRecogida.Field<int>("IdObjeto").ToString()), this_, false, 1000);
                        }
                        else
                        {
                            // Confirmation dialog for a pickup that already exists. Yes opens that
                            // pickup with the same call as the direct branch, and No only closes
                            // the dialog.
                            Android.App.Dialog dialogConfirmacion = new TelratorDialog(this_, (int)TelratorDialog.TipoDialogo.Cualquiera);
                            dialogConfirmacion.SetTitle("Telrator");
                            dialogConfirmacion.SetCancelable(true);
                            dialogConfirmacion.SetContentView(Resource.Layout.confirmar_velocidad);
                            ((TextView)dialogConfirmacion.FindViewById(Resource.Id.txtDialogConfirm)).Text = "No se puedo generar una recogida porque ya se encuentra otra precerrada para este trabajo. ¿Quiere visualizarla?";
                            Button btnDialogConfirmYes = (Button)dialogConfirmacion.FindViewById(Resource.Id.btnDialogConfirmYes);
                            btnDialogConfirmYes.Click += delegate
                            {
                                try
                                {
                                    dialogConfirmacion.Dismiss();
                                    ListadoRecogidaEntrega<Recogida>.EntrarRecogida(oRecogidaNE.GetByID(drRecogida.Field<int>("IdObjeto").ToString()), this_, false, 1000);
                                }
                                catch (Exception ex)
                                {
                                }
                            };

                            Button btnDialogConfirmNo = (Button)dialogConfirmacion.FindViewById(Resource.Id.btnDialogConfirmNo);
                            btnDialogConfirmNo.Click += (object a, EventArgs b) =>
                            {
                                dialogConfirmacion.Dismiss();
                            };

                            dialogConfirmacion.Show();
                        }
                    }
                    else
                    {
                        Consola.MostrarMensaje("No se pudo generar la recogida", "", 0, true);
                    }
                }));
            }


        }


        /// <summary>
        /// Worker side of pickup generation. It reads its inputs from the shared
        /// GenerarRecogidaHandler and writes its results back there. Any exception text goes to
        /// mensaje_guardar instead of escaping the task.
        /// </summary>
        class GenerarServicioTarea
        {
            public string mensaje_guardar;
            public GenerarRecogidaHandler estado;

            /// <summary>
            /// Generates the service and pickup for the equipment ids in estado.oList. It then
            /// marks each of them completed, starts the pickup, records the time header and saves
            /// local changes.
            /// </summary>
            public void GenerarServicio()
            {
                try
                {
                    // When a previous pickup row is supplied, its IdObjEstadoRecogida decides the
                    // branch. Without one, whatever value estado.idEstadoRecogida already holds is
                    // used.
                    if (estado.drRecogidaAux != null)
                    {
                        estado.idEstadoRecogida = estado.drRecogidaAux.Field<int>("IdObjEstadoRecogida");
                    }

                    if (estado.idEstadoRecogida < 3)
                    {
                        // GenerarServicioRevision receives drRecogida by ref and can set it,
                        // together with the revision code, centre, system equipment type and the
                        // selected equipment ids. It returns the service row, and the code below
                        // needs drRecogida to be set afterwards.
                        estado.drServicio = estado.oServicioNE.GenerarServicioRevision(estado.this_.oRevisionPlanificada.Codigo, estado.this_.oRevisionPlanificada.Centro, estado.this_.oTipoEquipamientoSistema, estado.oList, new List<string>(), estado.generar_entrega_taller, estado.crea_recogida_parcial, estado.marcar_completos, ref estado.drRecogida, estado.this_.oRevisionPlanificada.IdObjGrupoTecnico);
                    }
                    else
                    {
                        // With a state of 3 or more, nothing is generated. The existing pickup row
                        // is reused so the UI continuation can offer to open it.
                        estado.drRecogida = estado.drRecogidaAux;
                    }

                    if (estado.drServicio != null || estado.drRecogidaAux != null)
                    {
                        if (estado.idEstadoRecogida < 3)
                        {
                            // Each entry of oList is parsed with Convert.ToInt32 and marked
                            // completed with flag 1 on the pickup. An entry that is not a number
                            // throws, and the text ends up in mensaje_guardar.
                            foreach (string strEquipamiento in estado.oList)
                            {
                                estado.oRecogidaNE.ActualizarCompletado(estado.drRecogida.Field<int>("IdObjeto"), Convert.ToInt32(strEquipamiento), (Byte)1);
                            }

                            // Starting the pickup and writing the time-record header both use the
                            // pickup row's IdObjeto and Codigo, with the revision's centre.
                            estado.oRecogidaNE.ComenzarRecogida(estado.drRecogida.Field<int>("IdObjeto"));

                            RegistroTiempoTrabajoNE oRegistroTiempoTrabajoNE = new RegistroTiempoTrabajoNE();
                            oRegistroTiempoTrabajoNE.GuardarCabeceraRegistroTiempos(estado.drRecogida.Field<string>("Codigo"), 105, estado.this_.oRevisionPlanificada.IdObjCentro);

                            // Local changes are saved only on the generation path. The reuse path
                            // writes nothing.
                            Global.GuardarCambiosLocalesGeneralDirecto(false);
                        }
                    }
                }
                catch (Exception ex)
                {
                    mensaje_guardar = ex.Message;
                }
            }
        }

        /// <summary>
        /// Button handlers for the "view existing pickup" dialog. They work on the same shared
        /// GenerarRecogidaHandler state and follow the same steps as the inline dialog in
        /// GenerarRecogidaHandler.
        /// </summary>
        class ConfirmarRecogidaHandler
        {
            public Android.App.Dialog dialogConfirmacion;
            public GenerarRecogidaHandler estado;

            /// <summary>
            /// Closes the dialog and opens the pickup identified by the IdObjeto of
            /// estado.drRecogida. Any exception is swallowed.
            /// </summary>
            public void btnDialogConfirmYes_Click(object a, EventArgs b)
            {
                try
                {
                    dialogConfirmacion.Dismiss();
                    ListadoRecogidaEntrega<Recogida>.EntrarRecogida(estado.oRecogidaNE.GetByID(estado.drRecogida.Field<int>("IdObjeto").ToString()), estado.this_, false, 1000);
                }
                catch (Exception ex)
                {
                }
            }

            public void btnDialogConfirmNo_Click(object a, EventArgs b)
            {
                dialogConfirmacion.Dismiss();
            }
        }

        /// <summary>
        /// Behind the progress bar, the equipment type is added to the revision (pRet 0) or, on a
        /// retry, the revision is saved first (AgregarTipoEquipamientoHandler); its continuation
        /// closes the confirmation and opens the add screen for the type's revision.
        /// </summary>
        public void AgregarTipoEquipamientoNuevo(int pIdEquipo, TipoEquipamiento pTipoEquipamiento, Android.App.Dialog pConfirmacion, int pRet = 0)
        {
            // The handler starts with ret equal to pRet. A retry therefore carries its code into
            // the worker, and the code is only replaced once the worker succeeds.
            AgregarTipoEquipamientoHandler oHandler = new AgregarTipoEquipamientoHandler { this_ = this, pIdEquipo = pIdEquipo, pTipoEquipamiento = pTipoEquipamiento, pConfirmacion = pConfirmacion, pRet = pRet, ret = pRet, mensaje = "", retorno = "", mensaje_privolor = "" };
            UIHelper.CrearProgressBar("Telrator", "Agregando tipo de equipamiento a la revision, por favor espere...", 0, false, false, "Ocultar", false);
            // Runs the worker without a cancellation token. OnTareaFinalizada reads the handler's
            // fields after it ends.
            Task.Factory.StartNew(oHandler.AgregarTipoEquipamiento).ContinueWith(oHandler.OnTareaFinalizada);
        }

        /// <summary>
        /// Holds the inputs and results of one add-equipment-type attempt. AgregarTipoEquipamiento
        /// fills ret and mensaje on a worker thread. OnTareaFinalizada reads them on the UI thread,
        /// and btnDialogConfirmYes_Click starts a new attempt that passes ret back in as pRet.
        /// </summary>
        class AgregarTipoEquipamientoHandler
        {
            public int pRet;
            public RevisionEquipos this_;
            public TipoEquipamiento pTipoEquipamiento;
            public Android.App.Dialog pConfirmacion;
            public int pIdEquipo;
            public string mensaje_privolor;
            public double dPorc;
            public string mensaje;
            public int ret;
            public string retorno;
            public EventHandler pEventHandler;
            public Action accionUi;

            /// <summary>
            /// With pRet 0, the type is added to the revision through oRevisionNE, which sets ret
            /// by ref. With any other pRet, the whole revision is saved through
            /// Global.GuardarRevision, and ret becomes 0 only if that returns true. Otherwise ret
            /// keeps the retry code it started with.
            /// </summary>
            public void AgregarTipoEquipamiento()
            {
                try
                {
                    // The add uses the revision's planned date converted to UTC, its periodicity,
                    // centre, zone and code.
                    if (pRet == 0)
                    {
                        this_.oRevisionNE.AgregarTipoEquipamientoRevisionSinProgramacion(pTipoEquipamiento, this_.oRevisionPlanificada.FechaPrevista.ToUniversalTime(), this_.oRevisionPlanificada.IdObjPeriodicidad, this_.oRevisionPlanificada.IdObjCentro, this_.oZona.IdObjeto, this_.oRevisionPlanificada.Codigo, ref ret);
                    }
                    else
                    {
                        bool SiHayQueCapturarFirma = false;
                        System.Nullable<DateTimeOffset> dtFinRevision3 = new DateTimeOffset?();
                        // The out values filled here, such as the finish time, signature flag,
                        // message and percentage, are kept on the handler but are not read by the
                        // code shown.
                        if (Global.GuardarRevision("", 0, ref dtFinRevision3, ref SiHayQueCapturarFirma, ref retorno, ref mensaje_privolor, ref dPorc, false, false))
                        {
                            ret = 0;
                        }
                    }
                }
                catch (Exception ex)
                {
                    mensaje = ex.Message;
                }
            }

            /// <summary>
            /// Continuation for the add attempt. Like GenerarRecogidaHandler, it caches its UI
            /// delegate in accionUi on the first call.
            /// </summary>
            public void OnTareaFinalizada(System.Threading.Tasks.Task task)
            {
                this_.RunOnUiThread(accionUi ?? (accionUi = () =>
                {
                    try
                    {
                        pConfirmacion.Dismiss();
                        UIHelper.FinalizarProgressBar();

                        // Success needs both conditions: no exception text and ret 0. In that case
                        // the newly added revision is looked up by centre, type, UTC date,
                        // periodicity, zone and code, and the add-equipment screen is opened if it
                        // is found.
                        if (mensaje == "" && ret == 0)
                        {
                            Revision oRevision = this_.oRevisionNE.GetRevisionCentroPorIds(this_.oRevisionPlanificada.IdObjCentro, pTipoEquipamiento.IdObjeto, this_.oRevisionPlanificada.FechaPrevista.ToUniversalTime(), this_.oRevisionPlanificada.IdObjPeriodicidad, this_.oZonaDetalleRevision.IdObjZona, this_.oRevisionPlanificada.Codigo);

                            if (oRevision != null)
                            {
                                this_.AbrirPantallaAgregarEquipo(oRevision, pIdEquipo, pTipoEquipamiento);
                            }
                        }
                        else
                        {
                            // Failure is split by ret. The codes -1 and 1 show mensaje, which is
                            // empty when the failure was reported only through ret. The code 2
                            // offers a retry, and any other value shows nothing.
                            switch (ret)
                            {
                                case -1:
                                    Consola.MostrarMensaje(mensaje, "Telrator", 0, true);
                                    break;
                                case 1:
                                    Consola.MostrarMensaje(mensaje, "Telrator", 0, true);
                                    break;
                                // On retry, Yes calls AgregarTipoEquipamientoNuevo with ret, here
                                // 2, as pRet, so the next attempt saves the revision instead of
                                // adding the type again. If that save fails, ret stays 2 and the
                                // same dialog returns.
                                case 2:
                                    {
                                        Android.App.Dialog dialogConfirmacion = new TelratorDialog(this_, (int)TelratorDialog.TipoDialogo.Cualquiera);
                                        dialogConfirmacion.SetTitle("Telrator");
                                        dialogConfirmacion.SetCancelable(true);
                                        dialogConfirmacion.SetContentView(Resource.Layout.confirmar_velocidad);
                                        ((TextView)dialogConfirmacion.FindViewById(Resource.Id.txtDialogConfirm)).Text = "No se pudieron enviar los datos al servidor.¿Quiere volver a intentarlo?";
                                        Button btnDialogConfirmYes = (Button)dialogConfirmacion.FindViewById(Resource.Id.btnDialogConfirmYes);
                                        // HasOnClickListeners keeps the Yes handler from being
                                        // attached twice to the same button.
                                        if (!btnDialogConfirmYes.HasOnClickListeners)
                                        {
                                            btnDialogConfirmYes.Click += btnDialogConfirmYes_Click;
                                        }

                                        Button btnDialogConfirmNo = (Button)dialogConfirmacion.FindViewById(Resource.Id.btnDialogConfirmNo);
                                        btnDialogConfirmNo.Click += (object a, EventArgs b) =>
                                        {
                                            dialogConfirmacion.Dismiss();
                                        };

                                        dialogConfirmacion.Show();
                                        break;
                                    }
                                default:
                                    break;
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                    }
                }));
            }

            public void btnDialogConfirmYes_Click(object a, EventArgs b)
            {
                try
                {
                    // The original confirmation dialog is passed on, so the new attempt can
                    // dismiss it when it ends.
                    this_.AgregarTipoEquipamientoNuevo(pIdEquipo, pTipoEquipamiento, pConfirmacion, ret);
                }
                catch (Exception ex)
                {
                    Consola.MostrarError(ex.Message, ex.TargetSite.Name.ToString(), "");
                }
            }
        }
        /// <summary>
        /// Closes the given confirmation dialog when its No button is pressed.
        /// </summary>
        class CerrarConfirmacionHandler
        {
            public Android.App.Dialog dialogConfirmacion;

            public void btnDialogConfirmNo_Click(object a, EventArgs b)
            {
                dialogConfirmacion.Dismiss();
            }
        }

        /// <summary>
        /// DebuggerHidden makes the debugger step over this method. It calls Activity.OnCreate
        /// directly, so other code of the activity can reach the base implementation through this
        /// method.
        /// </summary>
        [DebuggerHidden]
        private void BaseOnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
        }
    }
}
