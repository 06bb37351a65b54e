/*
 * Handles the dialogs and list events of a pickup or delivery job screen. Date and time dialogs
 * write the planned start, planned end and first-attention dates into the screen. One helper
 * downloads a centre's equipment-type-by-zone rows, merges the new ones into the local data set
 * and refills the type spinner. Warehouse pickers run before equipment is added or removed, and
 * when a connection is available the centre's equipment is downloaded first. Background work runs
 * as a task, and a Continuar method then posts the finishing step to the UI thread; the helpers
 * share state through the outer instance (oFicha) and static fields such as oCentro, oView,
 * tipoTrabajo and tokenTask.
 */
using Android.App;
using Android.Content;
using Android.Graphics;
using Android.Views;
using Android.Widget;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Threading.Tasks;
using Datos;
using Negocio;
using Entidades;
using Sincronizacion;

namespace aaaaaaaaaaaaaa
{

    public partial class FichasRecogidaEntrega
    {
        /// <summary>
        /// The equipment ListView, looked up again from the shared view each time MostrarAdaptador
        /// runs.
        /// </summary>
        ListView lstEquipos;
        /// <summary>
        /// Starts at 0; the planned start and end date dialogs set it to 1 when a valid date is
        /// accepted, while the first-attention dialog leaves it unchanged.
        /// </summary>
        int intPlanificada = 0;
        /// <summary>
        /// Holds the state of the planned-start date dialog: the owning screen, the dialog and the
        /// label that shows the chosen value. Its methods are wired as click handlers for the
        /// dialog's buttons.
        /// </summary>
        private sealed class SeleccionFechaPrevista
        {
            public FichasRecogidaEntrega oFicha;
            public Dialog dialog;
            public TimePicker edValorHora;
            public TextView txtFechaPrevista;

            /// <summary>
            /// Accepts only dates in the year 2000 or later; any other date shows a message and
            /// leaves the dialog open. The date part comes from ToShortDateString2, and the time
            /// part is built as hour:minute:00 with no zero padding, so 9 h 5 min gives "9:5:00".
            /// The combined string is parsed by ToDateTimeTime both for the label and for
            /// fecha_prevista_aux.
            /// </summary>
            internal void Aceptar(object a, EventArgs b)
            {
                DatePicker edValorFecha = (DatePicker)dialog.FindViewById(Resource.Id.datepickerFechaPrevista);
                edValorHora = (TimePicker)dialog.FindViewById(Resource.Id.timepickerFechaPrevista);
                if (edValorFecha.DateTime.Year >= 2000)
                {
                    string fecha = Entidades.DateTimeExtensions.ToShortDateString2(edValorFecha.DateTime);
                    string hora = edValorHora.CurrentHour.ToString() + ":" + edValorHora.CurrentMinute.ToString() + ":00";
                    txtFechaPrevista.Text = Negocio.DateTimeExtensions.ToFullDateHHMMString(StringExtensions.ToDateTimeTime(fecha + " " + hora));
                    oFicha.fecha_prevista_aux = StringExtensions.ToDateTimeTime(fecha + " " + hora);
                    // This static flag is shared by the whole screen and marks the record as
                    // changed.
                    FichasRecogidaEntrega.bSeModificoGeneral = true;
                    oFicha.intPlanificada = 1;
                    dialog.Dismiss();
                    return;
                }
                Consola.MostrarMensaje("La fecha seleccionada no es valida. Debe ser mayor o igual al año 2000", "", 0, true, false, false, false);
            }

            internal void Cancelar(object a, EventArgs b)
            {
                dialog.Dismiss();
            }

            /// <summary>
            /// Clears only the shown text; fecha_prevista_aux keeps whatever value was accepted
            /// before.
            /// </summary>
            internal void Limpiar(object a, EventArgs b)
            {
                txtFechaPrevista.Text = "";
            }
        }

        /// <summary>
        /// Same flow as SeleccionFechaPrevista but for the planned end, writing
        /// fecha_prevista_fin_aux. It reads the same date and time picker ids, so both dialogs rely
        /// on pickers with those ids.
        /// </summary>
        private sealed class SeleccionFechaPrevistaFin
        {
            public FichasRecogidaEntrega oFicha;
            public Dialog dialog;
            public TimePicker edValorHora;
            public TextView txtFechaPrevistaFin;

            internal void Aceptar(object a, EventArgs b)
            {
                DatePicker edValorFecha = (DatePicker)dialog.FindViewById(Resource.Id.datepickerFechaPrevista);
                edValorHora = (TimePicker)dialog.FindViewById(Resource.Id.timepickerFechaPrevista);
                if (edValorFecha.DateTime.Year >= 2000)
                {
                    string fecha = Entidades.DateTimeExtensions.ToShortDateString2(edValorFecha.DateTime);
                    string hora = edValorHora.CurrentHour.ToString() + ":" + edValorHora.CurrentMinute.ToString() + ":00";
                    txtFechaPrevistaFin.Text = Negocio.DateTimeExtensions.ToFullDateHHMMString(StringExtensions.ToDateTimeTime(fecha + " " + hora));
                    oFicha.fecha_prevista_fin_aux = StringExtensions.ToDateTimeTime(fecha + " " + hora);
                    FichasRecogidaEntrega.bSeModificoGeneral = true;
                    // Accepting an end date also marks the record as planned, as the start date
                    // does.
                    oFicha.intPlanificada = 1;
                    dialog.Dismiss();
                    return;
                }
                Consola.MostrarMensaje("La fecha seleccionada no es valida. Debe ser mayor o igual al año 2000", "", 0, true, false, false, false);
            }

            internal void Cancelar(object a, EventArgs b)
            {
                dialog.Dismiss();
            }

            /// <summary>
            /// Clears only the label; fecha_prevista_fin_aux is not reset.
            /// </summary>
            internal void Limpiar(object a, EventArgs b)
            {
                txtFechaPrevistaFin.Text = "";
            }
        }

        /// <summary>
        /// Date dialog for the first attention, writing fecha_asignacion_aux; unlike the two
        /// planned-date dialogs it does not set intPlanificada.
        /// </summary>
        private sealed class SeleccionFechaPrimeraAtencion
        {
            public FichasRecogidaEntrega oFicha;
            public Dialog dialog;
            public TimePicker edValorHora;
            public EditText txtFechaPrevistaPrimeraAtencion;

            internal void Aceptar(object a, EventArgs b)
            {
                DatePicker edValorFecha = (DatePicker)dialog.FindViewById(Resource.Id.datepickerFechaPrevista);
                edValorHora = (TimePicker)dialog.FindViewById(Resource.Id.timepickerFechaPrevista);
                // Uses the same year check as the other dialogs: a picker set to 1999 shows the
                // message and keeps the dialog open.
                if (edValorFecha.DateTime.Year >= 2000)
                {
                    string fecha = Entidades.DateTimeExtensions.ToShortDateString2(edValorFecha.DateTime);
                    string hora = edValorHora.CurrentHour.ToString() + ":" + edValorHora.CurrentMinute.ToString() + ":00";
                    txtFechaPrevistaPrimeraAtencion.Text = Negocio.DateTimeExtensions.ToFullDateHHMMString(StringExtensions.ToDateTimeTime(fecha + " " + hora));
                    oFicha.fecha_asignacion_aux = StringExtensions.ToDateTimeTime(fecha + " " + hora);
                    FichasRecogidaEntrega.bSeModificoGeneral = true;
                    dialog.Dismiss();
                    return;
                }
                Consola.MostrarMensaje("La fecha seleccionada no es valida. Debe ser mayor o igual al año 2000", "", 0, true, false, false, false);
            }

            internal void Cancelar(object a, EventArgs b)
            {
                dialog.Dismiss();
            }

            internal void Limpiar(object a, EventArgs b)
            {
                txtFechaPrevistaPrimeraAtencion.Text = "";
            }
        }

        /// <summary>
        /// Downloads the selected centre's equipment-type-by-zone rows, merges the new ones into
        /// the local TipoEquipamientoZona table and refreshes the equipment type spinner. Descargar
        /// does the download, and Continuar hands the rest to the UI thread.
        /// </summary>
        private sealed class DescargaTiposEquipamientoCentro
        {
            public DataSet dtTipoEquipamientoZonaServer;
            public FichasRecogidaEntrega oFicha;

            /// <summary>
            /// Reconnects first. If the device is still offline, the server call is skipped and
            /// dtTipoEquipamientoZonaServer stays null, which CargarTiposEquipamiento reports as a
            /// connection failure.
            /// </summary>
            internal async Task Descargar()
            {
                DataProvider.ResstablecerConexion(true);
                if (!DataProvider.Desconectado)
                {
                    dtTipoEquipamientoZonaServer = Sincronizacion.SyncroServiceCliente.GetTipoEquipamientoZonaCentro(FichasRecogidaEntrega.oCentro.IdObjeto);
                }
            }

            /// <summary>
            /// Receives the Task&lt;Task&gt; produced when the async Descargar is started through a
            /// task factory. It only posts CargarTiposEquipamiento to the UI thread, because that
            /// method touches views.
            /// </summary>
            internal void Continuar(Task<Task> task)
            {
                ((Activity)oFicha.oActivity).RunOnUiThread(new Action(CargarTiposEquipamiento));
            }

            /// <summary>
            /// Runs on the UI thread. A missing server result shows a message but does not stop the
            /// local list refresh, the closing of dialogBuscar or the release of the rotation lock.
            /// The finally block always ends the progress bar and turns SincroTimerGPS back on,
            /// even when something above throws.
            /// </summary>
            internal async void CargarTiposEquipamiento()
            {
                try
                {
                    try
                    {
                        if (dtTipoEquipamientoZonaServer == null)
                        {
                            Consola.MostrarMensaje("No se puedo conectar para descargar los datos de tipos de equipamiento del centro seleccionado. Verifique su conexion y vuelva a intentarlo", "", 0, true, false, false, false);
                        }

                        try
                        {
                            // This is the local table in the data file's data set; new rows are
                            // added here and are not sent to the server by this code.
                            DataTable dt = GestorArchivos.ArchivoDat.Ds.Tables["TipoEquipamientoZona"];
                            if (dtTipoEquipamientoZonaServer != null)
                            {
                                foreach (DataRow oFila in dtTipoEquipamientoZonaServer.Tables[0].Rows)
                                {
                                    // A server row counts as already present when its zone,
                                    // centre, equipment type and equipment state all match a local
                                    // row. Only rows with no such match are copied.
                                    if (!dt.AsEnumerable().Where(tz => tz.Field<int>("IdObjZona_Centro") == oFila.Field<int>("IdObjZona_Centro") && tz.Field<int>("IdObjCentro") == oFila.Field<int>("IdObjCentro") && tz.Field<int>("IdObjTipoEquipamiento") == oFila.Field<int>("IdObjTipoEquipamiento") && tz.Field<string>("EstadoEquipos") == oFila.Field<string>("EstadoEquipos")).Any())
                                    {
                                        DataRow oNuevaFila = dt.NewRow();
                                        // New local rows get a negative id below every live row's
                                        // id, so they cannot clash with positive server ids.
                                        // Example: live ids 5 and -2 give a minimum of -2, so the
                                        // new id is -3. Live ids 4 and 7 give 4, which is reset to
                                        // 0 and then becomes -1. An empty table starts at -1.
                                        long idNuevo = 0L;
                                        if (dt.Rows.Count > 0)
                                        {
                                            // Rows marked Deleted or Detached are skipped so that
                                            // their ids are not read.
                                            idNuevo = dt.AsEnumerable().Where(dataRow => dataRow.RowState != DataRowState.Deleted && dataRow.RowState != DataRowState.Detached).Select(t => t.Field<long>("IdObjeto")).Min();
                                        }
                                        if (idNuevo > 0L)
                                        {
                                            idNuevo = 0L;
                                        }
                                        idNuevo--;
                                        // The same negative value goes into IdObjeto, IdCliente
                                        // and IdServer.
                                        oNuevaFila.SetField<long>("IdObjeto", idNuevo);
                                        oNuevaFila.SetField<long>("IdCliente", idNuevo);
                                        oNuevaFila.SetField<long>("IdServer", idNuevo);
                                        oNuevaFila.SetField<int>("IdObjTipoEquipamiento", (int)oFila["IdObjTipoEquipamiento"]);
                                        oNuevaFila.SetField<int>("IdObjZona_Centro", (int)oFila["IdObjZona_Centro"]);
                                        oNuevaFila.SetField<int>("IdObjCentro", (int)oFila["IdObjCentro"]);
                                        oNuevaFila.SetField<byte>("esGeneral", (byte)oFila["esGeneral"]);
                                        oNuevaFila.SetField<byte>("esVisibleAppAndroidPadre", (byte)oFila["esVisibleAppAndroidPadre"]);
                                        oNuevaFila.SetField<string>("EstadoEquipos", (string)oFila["EstadoEquipos"]);
                                        dt.Rows.Add(oNuevaFila);
                                    }
                                }
                            }
                        }
                        catch (Exception e)
                        {
                            // A failure during the merge is only logged; the spinner refresh below
                            // still runs.
                            Datos.Consola.WriteLine(e.Message);
                        }

                        if (FichasRecogidaEntrega.oCentro != null)
                        {
                            // Reloads the types from the local data, so the rows just merged are
                            // included.
                            FichasRecogidaEntrega.oListTipoEquipamiento = await oFicha.oTipoEquipamientoNE.GetTiposEquiposCentroZonaAsync(FichasRecogidaEntrega.oCentro.IdObjeto, 0, false);
                            Spinner oSpinner = (Spinner)FichasRecogidaEntrega.oView.FindViewById(Resource.Id.cmbTipoEquipamiento);
                            oFicha.CargarComboLista<TipoEquipamiento>("Tipo de Equipamiento", oSpinner, FichasRecogidaEntrega.oListTipoEquipamiento, "Descripcion", false);
                        }

                        // dialogBuscar is closed and cleared here, so it must still be open when
                        // this method runs.
                        oFicha.dialogBuscar.Dismiss();
                        oFicha.dialogBuscar = null;
                        Global.QuitarFijacionRotacion(oFicha.oActivity);
                    }
                    catch (Exception)
                    {
                    }
                }
                finally
                {
                    UIHelper.FinalizarProgressBar();
                    SincroTimerGPS.Activado = true;
                }
            }
        }

        /// <summary>
        /// Holds what is needed to add equipment to a job: the screen, the pickup or delivery row,
        /// whether the equipment is the user's own, and the current warehouse id that
        /// DescargaEquiposAlmacenActual uses.
        /// </summary>
        private sealed class AgregarEquiposFicha
        {
            public FichasRecogidaEntrega oFicha;
            public bool propios;
            public DataRow oRecogidaEntrega;
            public int idAlmacenActual;
        }

        /// <summary>
        /// Holds the warehouse picker's state while equipment is being added. Aceptar decides
        /// whether to download the centre's equipment first or to work with the local data.
        /// </summary>
        private sealed class SeleccionAlmacenEquipos
        {
            public Entidades.Almacen oAlmacenSeleccionado;
            public List<Entidades.Almacen> oListAlmacen;
            public Dialog dialogAlmacen;
            public AgregarEquiposFicha oAgregarEquipos;

            /// <summary>
            /// The spinner's item id is used directly as an index into oListAlmacen, and a negative
            /// id clears the selection. An exception from the lookup is swallowed, which leaves the
            /// previous selection in place.
            /// </summary>
            internal void AlmacenSeleccionado(object sender2, AdapterView.ItemSelectedEventArgs e2)
            {
                try
                {
                    if (e2.Id >= 0)
                    {
                        oAlmacenSeleccionado = oListAlmacen[(int)e2.Id];
                    }
                    else
                    {
                        oAlmacenSeleccionado = null;
                    }
                }
                catch (Exception)
                {
                }
            }

            /// <summary>
            /// With no warehouse selected, only a message is shown. The centre id comes from the
            /// row's IdObjCentro, and IniciarTarea runs whether or not a connection is available.
            /// </summary>
            internal void Aceptar(object a, EventArgs b)
            {
                if (oAlmacenSeleccionado != null)
                {
                    DescargaEquiposAlmacenSeleccionado oDescarga = new DescargaEquiposAlmacenSeleccionado();
                    oDescarga.oSeleccion = this;
                    oDescarga.mensaje = "";
                    oDescarga.idCentro = oAgregarEquipos.oRecogidaEntrega.Field<int>("IdObjCentro");
                    DataProvider.ResstablecerConexion(true);
                    oAgregarEquipos.oFicha.IniciarTarea();
                    if (!DataProvider.Desconectado)
                    {
                        UIHelper.CrearProgressBar("Telrator", "Descargando equipos, por favor espere...", 0, false, false, "Ocultar", false);
                        // The download runs on a task-pool thread under tokenTask. Continuar then
                        // moves to the UI thread, where Finalizar adds the equipment and closes
                        // the dialog only on success. Returning here stops the offline path below
                        // from also running.
                        Task.Factory.StartNew<string>(new Func<string>(oDescarga.Descargar), FichasRecogidaEntrega.tokenTask).ContinueWith(new Action<Task<string>>(oDescarga.Continuar), FichasRecogidaEntrega.tokenTask);
                        return;
                    }
                    // Offline path: it warns only when no local equipment flag exists for the
                    // centre, then adds equipment from the local data anyway.
                    if (!GestorArchivos.ExisteBanderaEquipos(0, oDescarga.idCentro))
                    {
                        Consola.MostrarMensaje("No se pudieron descargar los equipos actualizados del centro porque no se dispone de conexion", "Telrator", 0, true, false, false, false);
                    }
                    // The warehouse is stored on the row before AgregarEquipos runs, the same
                    // order the online path uses.
                    oAgregarEquipos.oRecogidaEntrega.SetField<int>("IdObjAlmacen", oAlmacenSeleccionado.IdObjeto);
                    oAgregarEquipos.oFicha.AgregarEquipos(oAgregarEquipos.oRecogidaEntrega, oAgregarEquipos.propios, oAlmacenSeleccionado.IdObjeto);
                    dialogAlmacen.Dismiss();
                    return;
                }
                Consola.MostrarMensaje("Seleccione un almacen", "", 0, true, false, false, false);
            }

            internal void Cancelar(object a, EventArgs b)
            {
                dialogAlmacen.Dismiss();
            }
        }

        /// <summary>
        /// Downloads the centre's equipment in the background before equipment is added from the
        /// chosen warehouse. The result string is kept in mensaje for Finalizar.
        /// </summary>
        private sealed class DescargaEquiposAlmacenSeleccionado
        {
            public string mensaje;
            public int idCentro;
            public SeleccionAlmacenEquipos oSeleccion;

            /// <summary>
            /// Runs on a worker thread and calls DescargarEquipos with 0 as its first argument and
            /// the centre id as its second.
            /// </summary>
            internal string Descargar()
            {
                return mensaje = oSeleccion.oAgregarEquipos.oFicha.DescargarEquipos(0, idCentro);
            }

            internal void Continuar(Task<string> task)
            {
                ((Activity)oSeleccion.oAgregarEquipos.oFicha.oActivity).RunOnUiThread(new Action(Finalizar));
            }

            /// <summary>
            /// Handles the download result. Exactly "OK", or any text containing "OK2", counts as
            /// success. "NO" shows a generic failure, and any other text is shown as the error
            /// itself. On failure the warehouse dialog stays open, so the user can retry or cancel.
            /// </summary>
            internal void Finalizar()
            {
                try
                {
                    UIHelper.FinalizarProgressBar();
                    if (mensaje == "OK" || mensaje.Contains("OK2"))
                    {
                        oSeleccion.oAgregarEquipos.oRecogidaEntrega.SetField<int>("IdObjAlmacen", oSeleccion.oAlmacenSeleccionado.IdObjeto);
                        oSeleccion.oAgregarEquipos.oFicha.AgregarEquipos(oSeleccion.oAgregarEquipos.oRecogidaEntrega, oSeleccion.oAgregarEquipos.propios, oSeleccion.oAlmacenSeleccionado.IdObjeto);
                        oSeleccion.dialogAlmacen.Dismiss();
                    }
                    else if (mensaje == "NO")
                    {
                        Consola.MostrarMensaje("No se pudieron descargar los datos de equipos", "Telrator", 0, true, false, false, false);
                    }
                    else
                    {
                        Consola.MostrarMensaje(mensaje, "Telrator", 0, true, false, false, false);
                    }
                }
                catch (Exception)
                {
                }
            }
        }

        /// <summary>
        /// Downloads and handles results in the same way as DescargaEquiposAlmacenSeleccionado, but
        /// for the warehouse already held in idAlmacenActual. It neither writes IdObjAlmacen nor
        /// closes any dialog.
        /// </summary>
        private sealed class DescargaEquiposAlmacenActual
        {
            public string mensaje;
            public int idCentro;
            public AgregarEquiposFicha oAgregarEquipos;

            internal string Descargar()
            {
                return mensaje = oAgregarEquipos.oFicha.DescargarEquipos(0, idCentro);
            }

            internal void Continuar(Task<string> task)
            {
                ((Activity)oAgregarEquipos.oFicha.oActivity).RunOnUiThread(new Action(Finalizar));
            }

            internal void Finalizar()
            {
                try
                {
                    UIHelper.FinalizarProgressBar();
                    if (mensaje == "OK" || mensaje.Contains("OK2"))
                    {
                        // Uses the warehouse id stored earlier in AgregarEquiposFicha rather than
                        // a choice made in a picker.
                        oAgregarEquipos.oFicha.AgregarEquipos(oAgregarEquipos.oRecogidaEntrega, oAgregarEquipos.propios, oAgregarEquipos.idAlmacenActual);
                    }
                    else if (mensaje == "NO")
                    {
                        Consola.MostrarMensaje("No se pudieron descargar los datos de equipos del centro", "Telrator", 0, true, false, false, false);
                    }
                    else
                    {
                        Consola.MostrarMensaje(mensaje, "Telrator", 0, true, false, false, false);
                    }
                }
                catch (Exception)
                {
                }
            }
        }

        /// <summary>
        /// Holds the warehouse picker's state before one equipment item is removed from the job.
        /// </summary>
        private sealed class SeleccionAlmacenQuitarEquipo
        {
            public FichasRecogidaEntrega oFicha;
            public Entidades.Almacen oAlmacenSeleccionado;
            public List<Entidades.Almacen> oListAlmacen;
            public Dialog dialogAlmacen;

            internal void AlmacenSeleccionado(object sender2, AdapterView.ItemSelectedEventArgs e2)
            {
                try
                {
                    if (e2.Id >= 0)
                    {
                        oAlmacenSeleccionado = oListAlmacen[(int)e2.Id];
                    }
                    else
                    {
                        oAlmacenSeleccionado = null;
                    }
                }
                catch (Exception)
                {
                }
            }

            /// <summary>
            /// The chosen warehouse is stored on the row and passed to EstablecerAlmacenEntrega
            /// before QuitarEquipo runs, so the removal sees the new warehouse.
            /// </summary>
            internal void Aceptar(object a, EventArgs b)
            {
                if (oAlmacenSeleccionado != null)
                {
                    oFicha.oRecogidaEntrega.SetField<int>("IdObjAlmacen", oAlmacenSeleccionado.IdObjeto);
                    oFicha.oRecogidaNE.EstablecerAlmacenEntrega(oFicha.oRecogidaEntrega, oAlmacenSeleccionado.IdObjeto);
                    oFicha.QuitarEquipo();
                    dialogAlmacen.Dismiss();
                    return;
                }
                Consola.MostrarMensaje("Seleccione un almacen", "", 0, true, false, false, false);
            }

            internal void Cancelar(object a, EventArgs b)
            {
                dialogAlmacen.Dismiss();
            }
        }

        /// <summary>
        /// Same as SeleccionAlmacenQuitarEquipo, but it ends in QuitarEquipoPropio, for the user's
        /// own equipment.
        /// </summary>
        private sealed class SeleccionAlmacenQuitarEquipoPropio
        {
            public FichasRecogidaEntrega oFicha;
            public Entidades.Almacen oAlmacenSeleccionado;
            public List<Entidades.Almacen> oListAlmacen;
            public Dialog dialogAlmacen;

            internal void AlmacenSeleccionado(object sender2, AdapterView.ItemSelectedEventArgs e2)
            {
                try
                {
                    if (e2.Id >= 0)
                    {
                        oAlmacenSeleccionado = oListAlmacen[(int)e2.Id];
                    }
                    else
                    {
                        oAlmacenSeleccionado = null;
                    }
                }
                catch (Exception)
                {
                }
            }

            internal void Aceptar(object a, EventArgs b)
            {
                if (oAlmacenSeleccionado != null)
                {
                    oFicha.oRecogidaEntrega.SetField<int>("IdObjAlmacen", oAlmacenSeleccionado.IdObjeto);
                    oFicha.oRecogidaNE.EstablecerAlmacenEntrega(oFicha.oRecogidaEntrega, oAlmacenSeleccionado.IdObjeto);
                    oFicha.QuitarEquipoPropio();
                    dialogAlmacen.Dismiss();
                    return;
                }
                Consola.MostrarMensaje("Seleccione un almacen", "", 0, true, false, false, false);
            }

            internal void Cancelar(object a, EventArgs b)
            {
                dialogAlmacen.Dismiss();
            }
        }

        /// <summary>
        /// Sets the equipment list's check boxes from the stored data.
        /// </summary>
        private sealed class ListaEquiposFicha
        {
            public DataRow oRecogidaEntrega;
            public FichasRecogidaEntrega oFicha;

            /// <summary>
            /// Handles the adapter's SetCheckEvent, whose parameter is the equipment id. When
            /// tipoTrabajo is 1, completion is read from the pickup data; any other value reads it
            /// from the delivery data. A stored 0 unticks the box, and any other value ticks it.
            /// </summary>
            internal void MarcarCompletado(object sender, EventArgs e)
            {
                try
                {
                    int idEquipo = (int)((ListadoEventArgs)e).Parameter;
                    byte completado = 0;
                    if (FichasRecogidaEntrega.tipoTrabajo == 1)
                    {
                        completado = oFicha.oRecogidaNE.GetCompletado(oRecogidaEntrega.Field<int>("IdObjeto"), idEquipo);
                    }
                    else
                    {
                        completado = oFicha.oEntregaNE.GetCompletado(oRecogidaEntrega.Field<int>("IdObjeto"), idEquipo);
                    }
                    CheckedTextView oCheck = (CheckedTextView)sender;
                    if (completado == 0)
                    {
                        oCheck.Checked = false;
                    }
                    else
                    {
                        oCheck.Checked = true;
                    }
                }
                catch (Exception)
                {
                }
            }
        }

        /// <summary>
        /// Builds and shows the equipment list adapter. estado is the job state, and it decides
        /// whether completion ticks are saved.
        /// </summary>
        private sealed class AdaptadorEquiposFicha
        {
            public List<string> oColumnas;
            public List<DataRow> oListEquipos;
            public List<string> oColumnasAlias;
            public int estado;
            public ListaEquiposFicha oLista;

            /// <summary>
            /// The adapter is built on whatever thread calls this method; MostrarAdaptador is then
            /// posted to the UI thread to attach it to the ListView.
            /// </summary>
            internal void CrearAdaptador()
            {
                oLista.oFicha.oEquiposAdapter = new GeneralListViewAdapter<DataRow>(oLista.oFicha.oActivity.BaseContext, oLista.oFicha.oActivity, oColumnas, "", "", "Listado de Equipos", oListEquipos, true, oColumnasAlias);
                ((Activity)oLista.oFicha.oActivity).RunOnUiThread(new Action(MostrarAdaptador));
            }

            /// <summary>
            /// Sets up the adapter, builds the fixed header from the column count and wires the
            /// events before assigning the adapter to the list, then asks it to redraw. Whatever
            /// happens, the finally block re-initialises UIHelper with the activity and ends the
            /// progress bar.
            /// </summary>
            internal void MostrarAdaptador()
            {
                FichasRecogidaEntrega oFicha = oLista.oFicha;
                try
                {
                    oFicha.lstEquipos = (ListView)FichasRecogidaEntrega.oView.FindViewById(Resource.Id.lstListado);
                    oFicha.lstEquipos.ViewTreeObserver.GlobalLayout += new EventHandler(Global.OnGlobalLayoutWithPosition);
                    oFicha.oEquiposAdapter.Editable = oFicha.bEditable;
                    // Item recycling is turned off, so each row view is built fresh.
                    oFicha.oEquiposAdapter.UsarRecicladoItems = false;
                    oFicha.oEquiposAdapter.FontSize = 12f;
                    oFicha.oEquiposAdapter.BackgroundColor = Android.Graphics.Color.Rgb(245, 245, 245);
                    oFicha.oEquiposAdapter.MostrarIcono1 = false;
                    oFicha.oEquiposAdapter.Icono1 = oFicha.oActivity.Resources.GetDrawable(2131165363);
                    oFicha.oEquiposAdapter.MostrarIcono2 = false;
                    oFicha.oEquiposAdapter.Icono2 = oFicha.oActivity.Resources.GetDrawable(2131165382);
                    oFicha.oEquiposAdapter.MostrarIcono3 = false;
                    oFicha.oEquiposAdapter.Icono3 = oFicha.oActivity.Resources.GetDrawable(2131165399);
                    oFicha.oEquiposAdapter.MostrarTextoIcono1 = false;
                    oFicha.oEquiposAdapter.MostrarTextoIcono2 = false;
                    oFicha.oEquiposAdapter.TextoCheck = "Completado";
                    oFicha.oEquiposAdapter.SeleccionMultiple = true;
                    try
                    {
                        // A failure to build the header is swallowed, so the list itself is still
                        // shown.
                        oFicha.oEquiposAdapter.CreateFixedHeader(oColumnas.Count, FichasRecogidaEntrega.oView, Resource.Id.llCabeceraListado);
                    }
                    catch (Exception)
                    {
                    }
                    EnlazarEventos();
                    oFicha.lstEquipos.ItemClick += oFicha.LstEquipos_ItemClick;
                    oFicha.lstEquipos.ItemLongClick += oFicha.LstEquipos_ItemLongClick;
                    oFicha.lstEquipos.Adapter = (IListAdapter)oFicha.oEquiposAdapter;
                    oFicha.oEquiposAdapter.NotifyDataSetChanged();
                }
                catch (Exception)
                {
                }
                finally
                {
                    UIHelper.Init(oFicha.oActivity, null);
                    UIHelper.FinalizarProgressBar();
                }
            }

            /// <summary>Hooks the screen's handlers and the rows' completed check to the equipment adapter
            /// (here and when FichasRecogidaEntrega builds the picker rows' adapter).</summary>
            internal void EnlazarEventos()
            {
                FichasRecogidaEntrega oFicha = oLista.oFicha;
                oFicha.oEquiposAdapter.EditEvent += oFicha.EditarEquipo;
                oFicha.oEquiposAdapter.DeleteEvent += oFicha.EliminarEquipo;
                oFicha.oEquiposAdapter.IconClickEvent += oFicha.IconoEquipoClick;
                oFicha.oEquiposAdapter.SetFieldValueEvent += oFicha.EstablecerValorEquipo;
                // SetCheckEvent fills in a row's tick from the stored data, while CheckEvent saves
                // a tick that the user changes.
                oFicha.oEquiposAdapter.SetCheckEvent += oLista.MarcarCompletado;
                oFicha.oEquiposAdapter.CheckEvent += CambiarCompletado;
            }

            /// <summary>
            /// Does nothing when estado is 3 or 4, so ticks are not saved in those states.
            /// Otherwise it stores the row's current check state as 1 or 0 for this job and
            /// equipment: in the pickup data when tipoTrabajo is 1, and in the delivery data
            /// otherwise. In every case it then calls the job's start method with IDPrincipal and
            /// sets bHayCambiosFichaEquipos.
            /// </summary>
            internal void CambiarCompletado(object sender, EventArgs e)
            {
                try
                {
                    if (estado != 3 && estado != 4)
                    {
                        int idEquipo = (int)((ListadoEventArgs)e).Parameter;
                        FichasRecogidaEntrega oFicha = oLista.oFicha;
                        int idFicha = oLista.oRecogidaEntrega.Field<int>("IdObjeto");
                        if (((CheckedTextView)sender).Checked)
                        {
                            if (FichasRecogidaEntrega.tipoTrabajo == 1)
                            {
                                oFicha.oRecogidaNE.ActualizarCompletado(idFicha, idEquipo, (byte)1);
                                oFicha.oRecogidaNE.ComenzarRecogida(oFicha.IDPrincipal);
                            }
                            else
                            {
                                oFicha.oEntregaNE.ActualizarCompletado(idFicha, idEquipo, (byte)1);
                                oFicha.oEntregaNE.ComenzarEntrega(oFicha.IDPrincipal);
                            }
                        }
                        else if (FichasRecogidaEntrega.tipoTrabajo == 1)
                        {
                            oFicha.oRecogidaNE.ActualizarCompletado(idFicha, idEquipo, (byte)0);
                            oFicha.oRecogidaNE.ComenzarRecogida(oFicha.IDPrincipal);
                        }
                        else
                        {
                            oFicha.oEntregaNE.ActualizarCompletado(idFicha, idEquipo, (byte)0);
                            oFicha.oEntregaNE.ComenzarEntrega(oFicha.IDPrincipal);
                        }
                        oFicha.bHayCambiosFichaEquipos = true;
                    }
                }
                catch (Exception)
                {
                }
            }
        }

        /// <summary>Opens the detail of the equipment of the row (its anomalies).</summary>
        void EditarEquipo(object sender, EventArgs e)
        {
            SeleccionarAnomaliasEquipo((int)((ListadoEventArgs)e).Parameter);
        }

        /// <summary>Selects the equipment of the row, then takes it out of the job as btnQuitarEquipo does
        /// (its warehouse and workshop checks, then the confirmation).</summary>
        void EliminarEquipo(object sender, EventArgs e)
        {
            int idEquipo = (int)((ListadoEventArgs)e).Parameter;
            // Compares each row's item id with the equipment id; if several rows match, the last
            // one stays selected.
            for (int i = 0; i < oEquiposAdapter.Count; i++)
            {
                if (oEquiposAdapter.GetItemId(i) == idEquipo)
                {
                    oEquiposAdapter.SetSelectedItem(i);
                }
            }
            clickQuitarEquipo(sender, e);
        }

        /// <summary>
        /// Clicking a row's icon opens the same anomaly detail as editing the row.
        /// </summary>
        void IconoEquipoClick(object sender, EventArgs e)
        {
            SeleccionarAnomaliasEquipo((int)((ListadoEventArgs)e).Parameter);
        }

        /// <summary>
        /// Any field value edited in the list only raises the change flag here.
        /// </summary>
        void EstablecerValorEquipo(object sender, EventArgs e)
        {
            bHayCambiosFichaEquipos = true;
        }

        /// <summary>
        /// A short tap only selects the row.
        /// </summary>
        void LstEquipos_ItemClick(object sender, AdapterView.ItemClickEventArgs e)
        {
            oEquiposAdapter.SetSelectedItem(e.Position);
        }

        /// <summary>
        /// A long press selects the row and then opens the anomaly detail for the selected row's
        /// id.
        /// </summary>
        void LstEquipos_ItemLongClick(object sender, AdapterView.ItemLongClickEventArgs e)
        {
            oEquiposAdapter.SetSelectedItem(e.Position);
            SeleccionarAnomaliasEquipo(oEquiposAdapter.getSelectedId());
        }
    }
}
