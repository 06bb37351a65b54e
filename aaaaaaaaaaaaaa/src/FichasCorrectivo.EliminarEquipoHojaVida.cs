/*
 * Marks a piece of equipment as removed in the local dataset, and lets the user request that
 * equipment's history PDF from the server through a filter dialog. EliminarEquipo finds the
 * equipment row in the EquipamientoGeneral table of GestorArchivos.ArchivoDat.Ds. It applies each
 * change both to the plain object loaded through EquipamientoGeneralNE.GetByID and to the DataRow.
 * It then records a "Baja" operation and saves local changes. clickHojaVidaEquipo builds the
 * dialog, keeps the chosen date range in the shared fields below, and on accept calls the sync
 * service on a background task. The returned bytes are written to a temp file and opened in
 * DocumentActivity on the UI thread.
 */
using Android.App;
using System.Threading.Tasks;
using Datos;
using Negocio;
using System;
using System.Data;
using System.Linq;
using Android.Content;
using Android.Graphics;
using FlatUI;
using Android.Views;
using Android.Widget;
using Java.IO;
using Plugin.Media;
using Xamarin.Essentials;
using Android.Net;
using Android;
using Com.Artifex.Mupdf.Viewer;
using Entidades;

namespace aaaaaaaaaaaaaa
{
    public partial class FichasCorrectivo
    {
        /// <summary>
        /// Recreated on every history click; the date-picked handler reshows whichever instance
        /// this field holds at that moment.
        /// </summary>
        private TelratorDialog dialogFiltros;
        /// <summary>
        /// Upper bound of the history range, defaulting to the last day of the current month; sent
        /// as FechaHasta when historia_con_fecha is true.
        /// </summary>
        private DateTime dFechaHastaActual;
        /// <summary>
        /// Lower bound of the history range, defaulting to day 1 of the current month; replaced
        /// when a date event arrives with Tipo 1.
        /// </summary>
        private DateTime dFechaDesdeActual;
        /// <summary>
        /// Set to true each time the dialog opens in this file; when false, accept sends the
        /// literal "NULL" for both dates instead of real dates.
        /// </summary>
        private bool historia_con_fecha;
        /// <summary>
        /// Written as 1 or 2 just before a date picker opens, matching the Tipo passed to
        /// UIHelper.SeleccionarFecha.
        /// </summary>
        private int tipoFecha;

        /// <summary>
        /// Returns true both when the row was updated and saved and when no row has that key;
        /// returns false only when an exception is caught, after its message is shown.
        /// </summary>
        private bool EliminarEquipo(int intIdEquipo, string pMotivoEliminacion = "")
        {
            try
            {

                // Business object used to load the plain entity for the same id, so the entity and
                // the DataRow can be changed side by side.
                var oEquipamientoGeneralNE = new EquipamientoGeneralNE();

                DataRow drNuevoEquipamiento = null;
                var dtEquipamientoGeneral =
                    GestorArchivos.ArchivoDat.Ds.Tables[nameof(EquipamientoGeneral)];

                // Rows.Contains and Rows.Find search by the table's primary key, and both throw if
                // the table has none; that exception ends in the catch and yields false.
                if (dtEquipamientoGeneral.Rows.Contains(intIdEquipo))
                {
                    drNuevoEquipamiento = dtEquipamientoGeneral.Rows.Find(intIdEquipo);

                    // El equipo
                    var oEquipamientoGeneralPlain =
                        oEquipamientoGeneralNE.GetByID(
                            intIdEquipo.ToString(),
                            true);

                    // The same table is read again from the dataset, and its column set decides
                    // which optional fields below are written.
                    dtEquipamientoGeneral =
                        GestorArchivos.ArchivoDat.Ds.Tables[nameof(EquipamientoGeneral)];
                    // Every optional field is written only when the schema has that column;
                    // ExcluirRevision is the one field written without such a check.
                    var colsTablaEquipamiento = dtEquipamientoGeneral.Columns;

                    // y el datarow del mismo
                    Global.GenerarIDSincroModificacion(drNuevoEquipamiento, false);

                    // Each change is made twice, via SetValor on the entity and by indexer on the
                    // DataRow, so both copies hold the same values.
                    oEquipamientoGeneralPlain.SetValor("ExcluirRevision", 1);
                    drNuevoEquipamiento[nameof(oEquipamientoGeneralPlain.ExcluirRevision)] = 1;

                    // si el campo activo existe 
                    if (colsTablaEquipamiento.Contains("activo"))
                    {
                        // An existing activo column is forced to 0 whatever its previous value.
                        oEquipamientoGeneralPlain.SetValor("activo", 0);
                        drNuevoEquipamiento["activo"] = 0;
                    }

                    // Sunendomos que existe fechaBaja
                    if (colsTablaEquipamiento.Contains("fechaBaja"))
                    {
                        // The removal date is set whenever the column exists, overwriting any
                        // earlier fechaBaja.
                        oEquipamientoGeneralPlain.SetValor(
                            "fechaBaja",
                            DateTime.Now.ToDMY());
                        drNuevoEquipamiento["fechaBaja"] = DateTime.Now.ToDMY();
                    }

                    // si no tiene grupo de equipamiento, ponemos 0
                    if (colsTablaEquipamiento.Contains("IdObjGrupoEquipamiento") &&
                        (drNuevoEquipamiento["IdObjGrupoEquipamiento"] != null))
                    {
                        // A DataRow returns DBNull.Value rather than null for an empty field, so
                        // this inner test is what finds a missing group and sets it to 0.
                        if (drNuevoEquipamiento["IdObjGrupoEquipamiento"] == DBNull.Value)
                        {
                            oEquipamientoGeneralPlain.SetValor("IdObjGrupoEquipamiento", 0);
                            drNuevoEquipamiento["IdObjGrupoEquipamiento"] = 0;
                        }
                    }

                    // Ponemos una fecha de alta si no existia
                    if (colsTablaEquipamiento.Contains("fechaalta"))
                    {
                        // An existing alta date is kept; only an empty one is filled with the
                        // current date.
                        if (drNuevoEquipamiento["fechaalta"] == DBNull.Value || drNuevoEquipamiento["fechaalta"] == null)
                        {
                            oEquipamientoGeneralPlain.SetValor("fechaalta", DateTime.Now.ToDMY());
                            drNuevoEquipamiento["fechaalta"] = DateTime.Now.ToDMY();
                        }
                    }



                    //  Buscamos la columna auditoria dentro de la tabla (tiene un campo de nombre aux)
                    if (colsTablaEquipamiento.Contains("aux"))
                    {
                        // rellenamos el campo aux (id principal+marca de eliminacion+id del tecnico+fechahora+motivo)
                        oEquipamientoGeneralPlain.SetValor("aux", IDPrincipal + "|$eliminacion_instalacion$|" + DataProvider.IdObjTecnico + "|" + DateTime.Now.ToDateTimeString() + "|" + pMotivoEliminacion);
                        // Audit text layout is
                        // IDPrincipal|$eliminacion_instalacion$|IdObjTecnico|date-time|motivo;
                        // with IDPrincipal 15, technician 3 and motivo "Averiado" it ends in
                        // "|3|<date-time>|Averiado", and the default empty motivo leaves a
                        // trailing "|".
                        drNuevoEquipamiento.SetField<string>("aux", IDPrincipal + "|$eliminacion_instalacion$|" + DataProvider.IdObjTecnico + "|" + DateTime.Now.ToDateTimeString() + "|" + pMotivoEliminacion);
                    }

                    // si no hay cambios, ponemos rowstate en modificacion, pq sino se manglan las cosas
                    if (drNuevoEquipamiento.RowState == DataRowState.Unchanged)
                    {
                        // DataRow.SetModified throws on rows that are not Unchanged, so the guard
                        // calls it only in that state to make sure the row counts as changed.
                        drNuevoEquipamiento.SetModified();
                    }

                    // Records the removal as a "Baja" operation tied to IDPrincipal and this
                    // equipment, with the same motivo placed in aux.
                    oAccionCorrectivaNE.ActualizarOperacion(IDPrincipal, intIdEquipo, "Baja", pMotivoEliminacion);

                    // Local persistence runs last, after both the row edits and the operation
                    // record.
                    Global.GuardarCambiosLocalesGeneralDirecto(false);

                    return true;
                }
                else
                {
                    // Equipment that is not in the local table counts as success; nothing is
                    // changed or saved.
                    return true;
                }
            }
            catch (Exception e)
            {
                // Edits already made to the row before a failure stay in memory; the caller only
                // sees false.
                Consola.MostrarError(e.Message, "");
                return false;
            }
        }




        /// <summary>
        /// Opens the history filter dialog for the selected equipment; it needs a non-zero
        /// selection and an online state, and otherwise only shows a message.
        /// </summary>
        public void clickHojaVidaEquipo(object sender, EventArgs ev)
        {
            try
            {
                // Zero means no equipment is selected in the adapter.
                var idEquipamientoAccion = oEquiposAdapter.getSelectedId();

                if (idEquipamientoAccion != 0)
                {
                    // The report is generated by the sync service, so the dialog is offered only
                    // when DataProvider.Desconectado is false.
                    if (!DataProvider.Desconectado)
                    {
                        // filtrado por fechas de la hoja de vida (mirar el informe generar pdf movil)
                        dFechaDesdeActual = DateTime.Today;
                        dFechaHastaActual = DateTime.Today;
                        // Year and month come from ToDMY(DateTime.Now); the start is day 1 and the
                        // end is DaysInMonth, e.g. 30 for month 4 and 29 for month 2 of a leap
                        // year.
                        dFechaDesdeActual = new DateTime(Negocio.DateTimeExtensions.ToDMY(DateTime.Now).Year, Negocio.DateTimeExtensions.ToDMY(DateTime.Now).Month, 1);
                        dFechaHastaActual = new DateTime(Negocio.DateTimeExtensions.ToDMY(DateTime.Now).Year, Negocio.DateTimeExtensions.ToDMY(DateTime.Now).Month, DateTime.DaysInMonth(Negocio.DateTimeExtensions.ToDMY(DateTime.Now).Year, Negocio.DateTimeExtensions.ToDMY(DateTime.Now).Month));

                        // Dates are included by default every time the dialog is opened.
                        historia_con_fecha = true;

                        // A fresh dialog replaces the previous one in dialogFiltros, so the
                        // closures below act on this instance.
                        dialogFiltros = new TelratorDialog(oActivity, (int)TelratorDialog.TipoDialogo.Cualquiera);
                        dialogFiltros.SetTitle("Historial de equipo");
                        dialogFiltros.SetCancelable(true);
                        dialogFiltros.SetContentView(Resource.Layout.CuadroFiltroGeneracionDocumento);

                        var chkFiltrarFechas = (CheckBox)dialogFiltros.FindViewById(Resource.Id.chkFiltrarFechas);
                        // The box starts unchecked, and the handler is called directly with null
                        // sender and args to apply that state once without a real event.
                        chkFiltrarFechas.Checked = false;
                        ChkFiltrarFechas_CheckedChange(null, null);

                        // fecha de la revision (desde)
                        var lblFechaDesde = (TextView)dialogFiltros.FindViewById(Resource.Id.txtFechaDesde);

                        // por defecto, primer y ultimo dia del mes
                        lblFechaDesde.Text = dFechaDesdeActual.ToShortDateString2();
                        // Each FlatButton takes its theme from Global.Theme; the same is done for
                        // every button in the dialog.
                        var btnFechaDesde = (FlatButton)dialogFiltros.FindViewById(Resource.Id.btnSeleccionarFechaDesde);
                        btnFechaDesde.Theme = FlatUI.FlatUI.GetTheme(Global.Theme);

                        // fecha de revision (hasta)
                        var lblFechaHasta = (TextView)dialogFiltros.FindViewById(Resource.Id.txtFechaHasta);
                        // Labels start with the default range in ToShortDateString2 format.
                        lblFechaHasta.Text = dFechaHastaActual.ToShortDateString2();
                        var btnFechaHasta = (FlatButton)dialogFiltros.FindViewById(Resource.Id.btnSeleccionarFechaHasta);
                        btnFechaHasta.Theme = FlatUI.FlatUI.GetTheme(Global.Theme);

                        // The picker gets the label and Tipo 1; the chosen date comes back later
                        // through UIHelper.SelectFechaEvent, not from this call.
                        btnFechaDesde.Click += delegate
                        {
                            tipoFecha = 1;
                            UIHelper.SeleccionarFecha(lblFechaDesde, 1, "Seleccione fecha desde", false, dialogFiltros);
                        };

                        btnFechaHasta.Click += delegate
                        {
                            // Tipo 2 marks the end date for the shared SelectFechaEvent handler.
                            tipoFecha = 2;
                            UIHelper.SeleccionarFecha(lblFechaHasta, 2, "Seleccione fecha hasta", false, dialogFiltros);
                        };

                        // A new handler is attached each time the dialog is opened and none is
                        // detached here; each attached handler writes the same fields and reshows
                        // the current dialogFiltros.
                        UIHelper.SelectFechaEvent += (sender2, e1) =>
                        {
                            try
                            {
                                // Tipo 1 updates the start date; any other Tipo, including 2,
                                // updates the end date.
                                if (e1.Tipo == 1)
                                {
                                    dFechaDesdeActual = e1.Fecha;
                                }
                                else
                                {
                                    dFechaHastaActual = e1.Fecha;
                                }

                                // Brings the filter dialog back after a date is picked; any
                                // exception in this handler is swallowed.
                                if (dialogFiltros != null)
                                {
                                    dialogFiltros.Show();
                                }
                            }
                            catch (Exception)
                            {
                            }
                        };

                        var btnCancelarFiltro = (FlatButton)dialogFiltros.FindViewById(Resource.Id.btnCancelarFiltro);
                        btnCancelarFiltro.Theme = FlatUI.FlatUI.GetTheme(Global.Theme);
                        btnCancelarFiltro.Click += (s, ev3) =>
                        {
                            try
                            {
                                // Global.QuitarFijacionRotacion is called on the activity before
                                // the dialog is dismissed.
                                Global.QuitarFijacionRotacion(oActivity);
                                dialogFiltros.Dismiss();
                            }
                            catch (Exception e)
                            {
                                // The error text names the failing method and source from the
                                // exception.
                                Consola.MostrarError(e.Message, $"{e.TargetSite.Name} en {e.Source}");
                            }
                        };

                        var btnLimpiarFiltro = (FlatButton)dialogFiltros.FindViewById(Resource.Id.btnLimpiarFiltro);
                        btnLimpiarFiltro.Theme = FlatUI.FlatUI.GetTheme(Global.Theme);
                        btnLimpiarFiltro.Click += (s, ev2) =>
                        {
                            try
                            {
                                // Clearing restores the current-month range, like the initial
                                // defaults, and rewrites both labels.
                                dFechaDesdeActual = new DateTime(Negocio.DateTimeExtensions.ToDMY(DateTime.Now).Year, Negocio.DateTimeExtensions.ToDMY(DateTime.Now).Month, 1);
                                dFechaHastaActual = new DateTime(Negocio.DateTimeExtensions.ToDMY(DateTime.Now).Year, Negocio.DateTimeExtensions.ToDMY(DateTime.Now).Month, DateTime.DaysInMonth(Negocio.DateTimeExtensions.ToDMY(DateTime.Now).Year, Negocio.DateTimeExtensions.ToDMY(DateTime.Now).Month));

                                lblFechaDesde = (TextView)dialogFiltros.FindViewById(Resource.Id.txtFechaDesde);
                                lblFechaDesde.Text = dFechaDesdeActual.ToShortDateString2();

                                lblFechaHasta = (TextView)dialogFiltros.FindViewById(Resource.Id.txtFechaHasta);
                                lblFechaHasta.Text = dFechaHastaActual.ToShortDateString2();

                                var chkVerTodasRevisiones = (CheckBox)dialogFiltros.FindViewById(Resource.Id.chkVerTodasRevisiones);
                                var chkVerTodosPartes = (CheckBox)dialogFiltros.FindViewById(Resource.Id.chkVerTodosPartes);
                                var chkVerTodasCorrectivas = (CheckBox)dialogFiltros.FindViewById(Resource.Id.chkVerTodasCorrectivas);
                                var chkVerOperacionesInventario = (CheckBox)dialogFiltros.FindViewById(Resource.Id.chkVerOperacionesInventario);
                                // Only these four content boxes are reset to checked; the
                                // transfer, workshop and installation boxes keep their state.
                                chkVerTodasRevisiones.Checked = true;
                                chkVerTodosPartes.Checked = true;
                                chkVerTodasCorrectivas.Checked = true;
                                chkVerOperacionesInventario.Checked = true;

                                // chkFiltrarFechas is captured from the enclosing method and
                                // unchecked as part of the reset.
                                if (chkFiltrarFechas != null)
                                {
                                    chkFiltrarFechas.Checked = false;
                                }
                            }
                            catch (Exception e)
                            {
                                Consola.MostrarError(e.Message, $"{e.TargetSite.Name} en {e.Source}");
                            }
                        };

                        if (chkFiltrarFechas != null)
                        {
                            // Subscribing after the direct call above means that initial call is
                            // the only time the handler runs before the user toggles the box.
                            chkFiltrarFechas.CheckedChange += ChkFiltrarFechas_CheckedChange;
                        }

                        var btnAceptarFiltro = (FlatButton)dialogFiltros.FindViewById(Resource.Id.btnAceptarFiltro);
                        btnAceptarFiltro.Theme = FlatUI.FlatUI.GetTheme(Global.Theme);
                        // Accept reads all seven content checkboxes, fixes the date strings, and
                        // requests the PDF in the background.
                        btnAceptarFiltro.Click += delegate
                        {
                            try
                            {
                                CheckBox chkTodasRevisiones = (CheckBox)dialogFiltros.FindViewById(Resource.Id.chkVerTodasRevisiones);
                                CheckBox chkCorrectivas = (CheckBox)dialogFiltros.FindViewById(Resource.Id.chkVerTodasCorrectivas);
                                CheckBox chkPartes = (CheckBox)dialogFiltros.FindViewById(Resource.Id.chkVerTodosPartes);
                                CheckBox chkEntradasSalidas = (CheckBox)dialogFiltros.FindViewById(Resource.Id.chkVerOperacionesInventario);
                                CheckBox chkTranspasosCentroCliente = (CheckBox)dialogFiltros.FindViewById(Resource.Id.chkVertranspasosCentroCliente);
                                CheckBox chkTrabajosTaller = (CheckBox)dialogFiltros.FindViewById(Resource.Id.chkVerTrabajosTaller);

                                CheckBox chkInstalaciones = (CheckBox)dialogFiltros.FindViewById(Resource.Id.chkVerInstalaciones);

                                // The checkbox values are copied into locals so the background
                                // task uses the values seen at click time.
                                var mostrar_revisiones = chkTodasRevisiones.Checked;
                                var mostrar_correctivos = chkCorrectivas.Checked;
                                var mostrar_periodicas = chkPartes.Checked;
                                var mostrar_operacion_invetario = chkEntradasSalidas.Checked;
                                var mostrar_transpasos_clienteCentro = chkTranspasosCentroCliente.Checked;
                                var mostrar_trabajos_taller = chkTrabajosTaller.Checked;
                                var mostrar_instalaciones = chkInstalaciones.Checked;

                                Intent intent = new Intent(oActivity, typeof(VerPdf));
                                // The same equipment id is passed as both IdEquipo and
                                // idSeguimientoInterno, matching the two id arguments of
                                // GetHojaVida.
                                intent.PutExtra("IdEquipo", idEquipamientoAccion);
                                intent.PutExtra("idSeguimientoInterno", idEquipamientoAccion);

                                var fecha_desde = "";
                                var fecha_hasta = "";

                                // With dates enabled, both bounds are formatted with
                                // ToShortDateString2; the same strings go into the intent and the
                                // service call.
                                if (historia_con_fecha)
                                {
                                    intent.PutExtra("FechaDesde", dFechaDesdeActual.ToShortDateString2());
                                    intent.PutExtra("FechaHasta", dFechaHastaActual.ToShortDateString2());

                                    fecha_desde = dFechaDesdeActual.ToShortDateString2();
                                    fecha_hasta = dFechaHastaActual.ToShortDateString2();
                                }
                                else
                                {
                                    // The literal string "NULL", not an empty value, is what marks
                                    // an unbounded range.
                                    intent.PutExtra("FechaDesde", "NULL");
                                    intent.PutExtra("FechaHasta", "NULL");

                                    fecha_desde = "NULL";
                                    fecha_hasta = "NULL";
                                }

                                intent.PutExtra("MostrarRevisiones", mostrar_revisiones);
                                intent.PutExtra("MostrarCorrectivos", mostrar_correctivos);
                                intent.PutExtra("MostrarPeriodicas", mostrar_periodicas);
                                intent.PutExtra("MostrarOperaciones", mostrar_operacion_invetario);
                                intent.PutExtra("MostrarTranspasosCentroCliente", mostrar_transpasos_clienteCentro);
                                intent.PutExtra("MostrarInstalaciones", mostrar_instalaciones);
                                intent.PutExtra("MostrarTrabajosTaller", mostrar_trabajos_taller);

                                var PDF64 = "";
                                var mensaje = "";

                                // The progress bar is shown before the task starts and is closed
                                // only in the continuation on the UI thread.
                                UIHelper.CrearProgressBar("Telrator", "Generando. Por favor espere...", 0, false, false, "Ocultar", false);

                                byte[] bytes = null;

                                // Called before the task that runs with tokenTask is started.
                                IniciarTarea();

                                // The service call runs off the UI thread; bytes, PDF64 and
                                // mensaje are captured locals that the continuation reads
                                // afterwards.
                                Task.Factory.StartNew(() =>
                                {
                                    try
                                    {
                                        bytes = Sincronizacion.SyncroServiceCliente.GetHojaVida(
                                            idEquipamientoAccion,
                                            idEquipamientoAccion,
                                            true,
                                            fecha_desde,
                                            fecha_hasta,
                                            mostrar_revisiones,
                                            mostrar_correctivos,
                                            mostrar_periodicas,
                                            mostrar_operacion_invetario,
                                            mostrar_transpasos_clienteCentro,
                                            mostrar_instalaciones,
                                            mostrar_trabajos_taller);

                                        // A non-empty PDF64 is the success signal; null bytes make
                                        // ToBase64String throw, setting mensaje, and an empty
                                        // array gives "" and falls into the failure branch.
                                        PDF64 = Convert.ToBase64String(bytes);
                                    }
                                    catch (Exception ex)
                                    {
                                        // Only the message is kept, so the continuation can show
                                        // it to the user.
                                        mensaje = ex.Message;
                                    }

                                }, tokenTask).ContinueWith(task =>
                                {
                                    // The continuation runs after the task whether or not the call
                                    // failed; the UI work is moved to the UI thread.
                                    oActivity.RunOnUiThread(() =>
                                    {
                                        UIHelper.FinalizarProgressBar();

                                        if (PDF64 != "")
                                        {
                                            // The temp file gets prefix "pdf" and suffix
                                            // "telrator" in the default temp directory.
                                            var file = Java.IO.File.CreateTempFile("pdf", "telrator", null);
                                            var myOutput = new FileOutputStream(file);
                                            myOutput.Write(bytes);

                                            // A file Uri to the temp PDF is passed as the data of
                                            // an ActionView intent for DocumentActivity.
                                            var uri = Android.Net.Uri.FromFile(file);

                                            var pdfIntent = new Intent(oActivity, typeof(DocumentActivity));
                                            pdfIntent.SetAction(Intent.ActionView);
                                            pdfIntent.SetData(uri);
                                            oActivity.StartActivity(pdfIntent);

                                            // Performance tracking is stopped only on the success
                                            // path.
                                            Global.PerformanceMonitor.StopTrackingProcess();
                                        }
                                        else
                                        {
                                            // An exception message is preferred; the generic text
                                            // covers an empty result with no exception.
                                            if (mensaje != "")
                                            {
                                                Consola.MostrarMensaje(mensaje, duracionMostrarMensaje: 0, animacionEntradaMensaje: true);
                                            }
                                            else
                                            {
                                                Consola.MostrarMensaje("No se pudo generar el informe", duracionMostrarMensaje: 0, animacionEntradaMensaje: true);
                                            }
                                        }
                                    });
                                }, tokenTask);
                            }
                            catch (Exception e)
                            {
                                // Any error while reading the dialog or starting the task is
                                // reported here; errors inside the task go through mensaje
                                // instead.
                                Consola.MostrarError(e.Message, $"{e.TargetSite.Name}");
                            }
                        };

                        // The dialog is shown only after every button and event handler has been
                        // wired.
                        dialogFiltros.Show();
                    }
                    else
                    {
                        // Offline case: no dialog is created and the fields keep their previous
                        // values.
                        Consola.MostrarMensaje("Esta funcion solo esta disponible con conexion a internet. Verifique el estado de su conexion y vuelva a intentarlo");
                    }
                }
                else
                {
                    // Shown when the adapter returns 0 as the selected id.
                    Consola.MostrarMensaje("Seleccione un equipo para poder ver su historial");
                }
            }
            catch (Exception e)
            {
                // Any exception while building the dialog is reported with the failing method's
                // name.
                Consola.MostrarError(e.Message, $"{e.TargetSite.Name}");
            }
        }
    }
}
