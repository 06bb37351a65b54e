/*
 * Adds the handlers behind a corrective-action form. One handler opens the selected centre's
 * observations editor, passing equipment-type lists built from the in-memory
 * "TipoEquipamientoZona" and "TipoEquipamiento" tables. Four handlers open the same date/time
 * dialog layout, each bound to one date. Each copies a stored value into the pickers, writes the
 * accepted value to the tapped view and to a matching *_aux field, and sets bSeModificoGeneral.
 * Two search handlers share dialogBuscar, so only one search dialog can be open at a time. Picking
 * a client writes its details into oAccionCorrectiva and reloads the centre combo through
 * RecargarCentros.
 */
using Android.Views;
using Android.Widget;
using BaseNegocio;
using Datos;
using Entidades;
using Negocio;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using AlertDialog = Android.App.AlertDialog;
using Android.Content;
using Android.Text;
using Android.Provider;
using Object = Java.Lang.Object;
using Boolean = System.Boolean;
using Android.Text.Method;
using Android.App;
using Android.OS;
using Android.Graphics;
using Android.Graphics.Drawables;
using String = System.String;
using TimePicker = Android.Widget.TimePicker;

namespace aaaaaaaaaaaaaa
{
    public partial class FichasCorrectivo
    {
        /// <summary>
        /// Shared by BuscarProducto and BuscarCliente. While it is non-null, both handlers do
        /// nothing, so a second tap cannot stack dialogs. Each exit path of those dialogs sets it
        /// back to null.
        /// </summary>
        private TelratorDialogCustom dialogBuscar;
        /// <summary>
        /// Set to 1 when the planned, notification or planned-end date is accepted. Accepting the
        /// first-attention date does not change it.
        /// </summary>
        private int intPlanificada;
        /// <summary>
        /// Receives the chosen product's description. Its Tag ends up holding the product id as an
        /// int.
        /// </summary>
        private EditText edProducto;
        /// <summary>
        /// Receives the chosen client's description, with the client id (as returned by the search)
        /// in its Tag.
        /// </summary>
        private TextView tvCliente;

        /// <summary>Reloads the centre list with the active centres of client pIdCliente.</summary>
        private void RecargarCentros(int pIdCliente)
        {
            // The filter is built by string concatenation with the id in quotes, keeps only rows
            // with activo=1, and sorts the list by Descripcion.
            oListCentro = oCentroNE.GetAll("IdObjCliente='" + pIdCliente + "' AND activo=1", "Descripcion ASC", true);
            // The final flag is true only when IDPrincipal is non-zero.
            CargarComboLista<Centro>("Centro", cmbCentro, oListCentro, "Descripcion", this.IDPrincipal != 0);
        }

        #region observaciones y datos centro

        /// <summary>
        /// Builds two lists for Global.EditarObservacionCentro. The first, equipos, holds the
        /// parent types of the equipment types present at the centre in state "10". The second,
        /// tiposEquipamiento, is chosen by order type and by whether the current equipment type is
        /// a family.
        /// </summary>
        public void clickEditarObservacionesCentro(object sender, System.EventArgs e)
        {
            try
            {
                // With no centre selected, the user gets a message and no editor opens.
                if (oCentro != null)
                {
                    // Starts empty and stays empty unless a branch below fills it, so the editor
                    // gets an empty list rather than null.
                    List<TipoEquipamiento> tiposEquipamiento = new List<TipoEquipamiento>();

                    // Stays null when the centre has no qualifying parent types.
                    List<TipoEquipamiento> equipos = null;
                    //IdObjTipoEquipamiento indica el TIPO DE TE (GENÉRICO) = TipodeTE normales (abuelo) PADRE
                    // Recuperamos TIPOS DE TE PARA ORDENES DIFERENTES DE INSTALACION
                    DataTable dtTipoEquipamientoZona = GestorArchivos.ArchivoDat.Ds.Tables["TipoEquipamientoZona"];
                    DataTable dtTipoEquipamiento = GestorArchivos.ArchivoDat.Ds.Tables["TipoEquipamiento"];
                    // EstadoEquipos is compared as the string "10". Distinct removes repeats
                    // across zones of the same centre.
                    int[] idsTiposEquipamientosCentro = (from tz in dtTipoEquipamientoZona.AsEnumerable() where tz.Field<Int32>("IdObjCentro").Equals(oCentro.IdObjeto) && tz.Field<String>("EstadoEquipos").Equals("10") select tz.Field<Int32>("idObjTipoEquipamiento")).Distinct().ToArray();
                    // Rows whose parent is DBNull are dropped before the nullable read, and a
                    // parent of 0 is also excluded. For example, centre types {5, 7} that both
                    // have parent 2 give {2}.
                    int[] idTiposAllEquipamiento = (from x in dtTipoEquipamiento.AsEnumerable() where x["IdObjTipoEquipamiento_Padre"] != DBNull.Value select x)
                    .Where(t => t.Field<Int32?>("IdObjTipoEquipamiento_Padre") != 0 && idsTiposEquipamientosCentro.Contains(t.Field<Int32>("IdObjeto"))).Select(t => t.Field<Int32>("IdObjTipoEquipamiento_Padre")).Distinct().ToArray();

                    // String.Join returns "" for an empty array. The check below then skips the
                    // query instead of sending "IN ()".
                    string idsAllEquipamiento = String.Join(",", idTiposAllEquipamiento);

                    // Only types with esGeneral=0 and esVisibleAppAndroid=1 are loaded.
                    if (idsAllEquipamiento != "")
                        equipos = oTipoEquipamientoNE.GetAll("esGeneral=0 AND  esVisibleAppAndroid=1 AND IdObjeto IN (" + idsAllEquipamiento + ")");


                    // tiposEquipamiento is filled only when both the corrective action and its
                    // equipment type are set.
                    if (oAccionCorrectiva != null)
                    {
                        if (oTipoEquipamiento != null)
                        {
                            // Order type 1 depends on whether the current type is a family. Every
                            // other order type takes the else branch further down.
                            if (tipoOrdenTrabajo == 1)
                            {
                                if (!oTipoEquipamientoNE.EsFamilia(oTipoEquipamiento.IdObjeto)) //NO ES FAMILIA
                                {
                                    // A type with Sistema == 1 is used as it is. Any other
                                    // non-family type is replaced by its parent.
                                    if (oTipoEquipamiento.Sistema == 1)
                                        tiposEquipamiento= new List<TipoEquipamiento> { oTipoEquipamiento };
                                    else //saco el padre
                                    {
                                        // The parent id is passed to GetByID as a string.
                                        TipoEquipamiento TEPadre = oTipoEquipamientoNE.GetByID(oTipoEquipamiento.IdObjTipoEquipamiento_Padre.ToString(),true);
                                        tiposEquipamiento = new List<TipoEquipamiento> { TEPadre };
                                    }
                                }
                                else //ES FAMILIA
                                {
                                    //recojo los tipos de equipamiento de la OT para saber que familias y subtipos coger del Centro
                                    List<DataRow> eqs = oAccionCorrectivaNE.GetEquipamientos(IDPrincipal);
                                    // When the order has no equipment, tiposEquipamiento stays
                                    // empty.
                                    if (eqs.Count > 0)
                                    {
                                        // Distinct equipment-type ids of the order identified by
                                        // IDPrincipal.
                                        int[] idsTiposEquipos = eqs.AsEnumerable().Select(eq => eq.Field<Int32>("IdObjTipoEquipamiento")).Distinct().ToArray();

                                        // Same parent mapping as for the centre, applied to the
                                        // order's own types: DBNull and 0 parents are skipped and
                                        // duplicates removed.
                                        int[] idsAllPadresFamilias = (from x in dtTipoEquipamiento.AsEnumerable() where x["IdObjTipoEquipamiento_Padre"] != DBNull.Value select x)
                                        .Where(t => t.Field<Int32?>("IdObjTipoEquipamiento_Padre") != 0 && idsTiposEquipos.Contains(t.Field<Int32>("IdObjeto"))).Select(t => t.Field<Int32>("IdObjTipoEquipamiento_Padre")).Distinct().ToArray();

                                        string idsAllHijosFamilias = String.Join(",", idsAllPadresFamilias);

                                        // Same empty-join guard and visibility filters as the
                                        // centre query.
                                        if (idsAllHijosFamilias != "")
                                            tiposEquipamiento = oTipoEquipamientoNE.GetAll("esGeneral=0 AND  esVisibleAppAndroid=1 AND IdObjeto IN (" + idsAllHijosFamilias + ")");
                                    }
                                }
                            }
                            else  //otros tipos de OT
                            {
                                //recojo los tipos de equipamiento de la OT para saber que familias y subtipos coger del Centro
                                List <DataRow> eqs = oAccionCorrectivaNE.GetEquipamientos(IDPrincipal);
                                // The order's equipment count decides whether this block runs at
                                // all.
                                if (eqs.Count > 0)
                                {
                                    // Distinct equipment-type ids of the order.
                                    int[] idsTiposEquipos = eqs.AsEnumerable().Select(eq => eq.Field<Int32>("IdObjTipoEquipamiento")).Distinct().ToArray();

                                    // Parent ids here are taken from idsTiposEquipamientosCentro,
                                    // the same input used for equipos, not from idsTiposEquipos.
                                    int[] idsAllPadresFamilias = (from x in dtTipoEquipamiento.AsEnumerable() where x["IdObjTipoEquipamiento_Padre"] != DBNull.Value select x)
                                    .Where(t => t.Field<Int32?>("IdObjTipoEquipamiento_Padre") != 0 && idsTiposEquipamientosCentro.Contains(t.Field<Int32>("IdObjeto"))).Select(t => t.Field<Int32>("IdObjTipoEquipamiento_Padre")).Distinct().ToArray();

                                    // An empty array joins to "", which skips the query below.
                                    string idsAllHijosFamilias = String.Join(",", idsAllPadresFamilias);

                                    // Loads the parent types that pass the visibility filters.
                                    if (idsAllHijosFamilias != "")
                                        tiposEquipamiento = oTipoEquipamientoNE.GetAll("esGeneral=0 AND  esVisibleAppAndroid=1 AND IdObjeto IN (" + idsAllHijosFamilias + ")");
                                }
                            }
                        }
                    }

                    // equipos may be null here and tiposEquipamiento may be empty.
                    Global.EditarObservacionCentro(oActivity, oCentro, equipos, tiposEquipamiento, true);
                }
                else
                    Consola.MostrarMensaje("No se ha seleccionado un centro", "");
            }
            catch (Exception ex)
            {
                // Errors are only written to the console; the user sees nothing.
                Datos.Consola.WriteLine("Error al editar observaciones de centro " + ex.Message);
            }
        }

        #endregion

        #region gestion de fechas

        /// <summary>
        /// Decides whether the planned date may be edited, then builds the dialog either way. When
        /// editing is blocked, only a toast is shown. Codes ending in "/T" are always locked.
        /// Otherwise the lock depends on a configuration flag chosen by order type.
        /// </summary>
        public void clickFechaPrevista(object sender, System.EventArgs e)
        {
            try
            {
                bool bModificable = true;

                // Reads the stored row for IDPrincipal, not the in-memory oAccionCorrectiva. A
                // null row leaves the field editable and the pickers at their defaults.
                DataRow planificacionAccion = oAccionCorrectivaNE.GetAccionCorrectiva(IDPrincipal);
                if (planificacionAccion != null)
                {
                    // A code ending in "/T" blocks editing without checking the configuration.
                    if (planificacionAccion.Field<String>("Codigo").EndsWith("/T"))
                        bModificable = false;
                    else
                    {
                        ConfigApp config = new ConfigNE().Get();
                        // Order type 1 is governed by RequierePlanificarCorrectivos; any other
                        // type by RequierePlanificarInstalaciones. A flag value of 1 locks the
                        // field.
                        if ((int)planificacionAccion["tipoOrdenTrabajo"] == 1)
                        {
                            if (config.RequierePlanificarCorrectivos == 1)
                                bModificable = false;
                        }
                        else
                        {
                            if (config.RequierePlanificarInstalaciones == 1)
                                bModificable = false;
                        }
                    }
                }

                // The tapped view is the target for the formatted result.
                var txtFechaPrevista = (TextView)sender;

                // Every date handler uses the date_time_dialog layout, which provides picker_date,
                // picker_hora and the ok, cancel and clean buttons.
                var dialog = new TelratorDialog(oView.Context, (int)TelratorDialog.TipoDialogo.Cualquiera);
                dialog.SetTitle("Fecha Prevista");
                dialog.SetCancelable(true);
                dialog.SetContentView(Resource.Layout.date_time_dialog);

                var timePicker = (TimePicker)dialog.FindViewById(Resource.Id.picker_hora);
                // Switches the time picker to 24-hour display, so the hour read back runs from 0
                // to 23.
                timePicker.SetIs24HourView((Java.Lang.Boolean)true);

                if (planificacionAccion != null)
                {
                    // A DBNull or null value leaves the pickers at their layout defaults.
                    // DateTime.MinValue is treated as "not set".
                    if ((planificacionAccion["FechaPrevista"] != DBNull.Value) && (planificacionAccion["FechaPrevista"] != null))
                    {
                        var datePicker = (DatePicker)dialog.FindViewById(Resource.Id.picker_date);
                        timePicker = (TimePicker)dialog.FindViewById(Resource.Id.picker_hora);

                        if ((DateTime)planificacionAccion["FechaPrevista"] != DateTime.MinValue)
                        {
                            // The stored value is also copied into the view here, before the lock
                            // check. The view therefore refreshes even when the dialog is not
                            // shown.
                            txtFechaPrevista.Text = planificacionAccion.Field<DateTime>("FechaPrevista").ToFullDateHHMMString();
                            datePicker.DateTime = planificacionAccion.Field<DateTime>("FechaPrevista");
                            timePicker.CurrentHour = (Java.Lang.Integer)planificacionAccion.Field<DateTime>("FechaPrevista").Hour;
                            timePicker.CurrentMinute = (Java.Lang.Integer)planificacionAccion.Field<DateTime>("FechaPrevista").Minute;
                        }
                        else
                        {
                            // With no real stored date, the pickers start at today's date (through
                            // ToDMY) at 00:00.
                            datePicker.DateTime = DateTime.Now.ToDMY();
                            timePicker.CurrentHour = (Java.Lang.Integer)0;
                            timePicker.CurrentMinute = (Java.Lang.Integer)0;
                        }
                    }
                }
                // On OK, reads both pickers and accepts only years of 2000 or later. An earlier
                // year shows a message and keeps the dialog open.
                dialog.FindViewById<Button>(Resource.Id.button_ok).Click += delegate {
                    var date = dialog.FindViewById<DatePicker>(Resource.Id.picker_date);
                    timePicker = (TimePicker)dialog.FindViewById(Resource.Id.picker_hora);

                    if (date.DateTime.Year >= 2000)
                    {
                        string date_prevista = date.DateTime.ToShortDateString2();
                        // Hour and minute are not zero-padded. For example, 9:05 becomes "9:5:00",
                        // and ToDateTimeTime parses it together with the date string.
                        string hora = ((int)timePicker.CurrentHour).ToString() + ":" + ((int)timePicker.CurrentMinute).ToString() + ":00";

                        // The view shows the parsed value reformatted, while the DateTime itself
                        // goes to fecha_prevista_aux.
                        txtFechaPrevista.Text = (date_prevista + " " + hora).ToDateTimeTime().ToFullDateHHMMString();
                        fecha_prevista_aux = (date_prevista + " " + hora).ToDateTimeTime();

                        // Marks the form as changed and the record as planned.
                        bSeModificoGeneral = true;
                        intPlanificada = 1;

                        dialog.Dismiss();
                    }
                    else
                        Consola.MostrarMensaje("La fecha seleccionada no es valida. Debe ser mayor o igual al año 2000", "");
                };
                dialog.FindViewById<Button>(Resource.Id.button_cancel).Click += delegate {
                    dialog.Dismiss();
                };
                // Clean only empties the view. fecha_prevista_aux keeps any earlier value and the
                // dialog stays open.
                dialog.FindViewById<Button>(Resource.Id.button_clean).Click += delegate {
                    txtFechaPrevista.Text = "";
                };

                // The dialog and its handlers are built even when editing is blocked; they are
                // simply never shown.
                if (bModificable)
                    dialog.Show();
                else
                    Toast.MakeText(oView.Context, "No esta permitido modificar la fecha / hora prevista de este registro", ToastLength.Long).Show();
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Same flow as the planned date, applied to the "fechaNotificacion" column. Whichever
        /// branch the stored code and order type select, the lock depends only on
        /// TecnicoNE.PermitirModificarFechaNotificacion. When no row exists, the field is editable.
        /// </summary>
        public void clickFechaNotificacion(object sender, System.EventArgs e)
        {
            try
            {
                bool bModificable = true;
                // A null row skips the permission check entirely.
                DataRow planificacionAccion = oAccionCorrectivaNE.GetAccionCorrectiva(IDPrincipal);
                if (planificacionAccion != null)
                {
                    if (planificacionAccion.Field<String>("Codigo").EndsWith("/T"))
                    {
                        if (!TecnicoNE.PermitirModificarFechaNotificacion())
                            bModificable = false;
                    }
                    else
                    {
                        if ((int)planificacionAccion["tipoOrdenTrabajo"] == 1)
                        {
                            if (!TecnicoNE.PermitirModificarFechaNotificacion())
                                bModificable = false;
                        }
                        else
                        {
                            if (!TecnicoNE.PermitirModificarFechaNotificacion())
                                bModificable = false;
                        }
                    }
                }

                // The tapped view shows the chosen notification date.
                var txtFechaNotificacion = (TextView)sender;

                var dialog = new TelratorDialog(oView.Context, (int)TelratorDialog.TipoDialogo.Cualquiera);
                dialog.SetTitle("Fecha Notificación");
                dialog.SetCancelable(true);
                dialog.SetContentView(Resource.Layout.date_time_dialog);

                var timePicker = (TimePicker)dialog.FindViewById(Resource.Id.picker_hora);
                timePicker.SetIs24HourView((Java.Lang.Boolean)true);

                if (planificacionAccion != null)
                {
                    // The column name here is lower camel case, "fechaNotificacion".
                    if ((planificacionAccion["fechaNotificacion"] != DBNull.Value) && (planificacionAccion["fechaNotificacion"] != null))
                    {
                        var datePicker = (DatePicker)dialog.FindViewById(Resource.Id.picker_date);
                        timePicker = (TimePicker)dialog.FindViewById(Resource.Id.picker_hora);

                        // DateTime.MinValue counts as unset, so the pickers then start at today
                        // 00:00.
                        if ((DateTime)planificacionAccion["fechaNotificacion"] != DateTime.MinValue)
                        {
                            txtFechaNotificacion.Text = planificacionAccion.Field<DateTime>("fechaNotificacion").ToFullDateHHMMString();
                            datePicker.DateTime = planificacionAccion.Field<DateTime>("fechaNotificacion");
                            timePicker.CurrentHour = (Java.Lang.Integer)planificacionAccion.Field<DateTime>("fechaNotificacion").Hour;
                            timePicker.CurrentMinute = (Java.Lang.Integer)planificacionAccion.Field<DateTime>("fechaNotificacion").Minute;
                        }
                        else
                        {
                            datePicker.DateTime = DateTime.Now.ToDMY();
                            timePicker.CurrentHour = (Java.Lang.Integer)0;
                            timePicker.CurrentMinute = (Java.Lang.Integer)0;
                        }
                    }
                }
                // Same year-2000 check and unpadded "H:M:00" composition as the planned date.
                dialog.FindViewById<Button>(Resource.Id.button_ok).Click += delegate {
                    var date = dialog.FindViewById<DatePicker>(Resource.Id.picker_date);
                    timePicker = (TimePicker)dialog.FindViewById(Resource.Id.picker_hora);

                    if (date.DateTime.Year >= 2000)
                    {
                        string date_prevista = date.DateTime.ToShortDateString2();
                        string hora = ((int)timePicker.CurrentHour).ToString() + ":" + ((int)timePicker.CurrentMinute).ToString() + ":00";

                        txtFechaNotificacion.Text = (date_prevista + " " + hora).ToDateTimeTime().ToFullDateHHMMString();
                        // The accepted value goes to fecha_notificacion_aux.
                        fecha_notificacion_aux = (date_prevista + " " + hora).ToDateTimeTime();

                        // Also sets intPlanificada to 1, as the planned-date handlers do.
                        bSeModificoGeneral = true;
                        intPlanificada = 1;

                        dialog.Dismiss();
                    }
                    else
                        Consola.MostrarMensaje("La fecha seleccionada no es valida. Debe ser mayor o igual al año 2000", "");
                };
                dialog.FindViewById<Button>(Resource.Id.button_cancel).Click += delegate {
                    dialog.Dismiss();
                };
                // Clearing the view leaves fecha_notificacion_aux unchanged.
                dialog.FindViewById<Button>(Resource.Id.button_clean).Click += delegate {
                    txtFechaNotificacion.Text = "";
                };
                // When editing is blocked, a toast explains why instead of showing the dialog.
                if (bModificable)
                    dialog.Show();
                else
                    Toast.MakeText(oView.Context, "No esta permitido modificar la fecha / hora de notificación de este registro", ToastLength.Long).Show();
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Planned-end-date version of clickFechaPrevista, with the same "/T" and configuration
        /// lock rules, reading "FechaPrevistaFin".
        /// </summary>
        public void clickFechaPrevistaFin(object sender, System.EventArgs e)
        {
            try
            {
                bool bModificable = true;

                // The stored row is read by IDPrincipal on every tap.
                DataRow planificacionAccion = oAccionCorrectivaNE.GetAccionCorrectiva(IDPrincipal);
                if (planificacionAccion != null)
                {
                    if (planificacionAccion.Field<String>("Codigo").EndsWith("/T"))
                        bModificable = false;
                    else
                    {
                        // The configuration is loaded only when the code does not end in "/T".
                        ConfigApp config = new ConfigNE().Get();
                        if ((int)planificacionAccion["tipoOrdenTrabajo"] == 1)
                        {
                            if (config.RequierePlanificarCorrectivos == 1)
                                bModificable = false;
                        }
                        else
                        {
                            if (config.RequierePlanificarInstalaciones == 1)
                                bModificable = false;
                        }
                    }
                }

                var txtFechaPrevistaFin = (TextView)sender;

                var dialog = new TelratorDialog(oView.Context, (int)TelratorDialog.TipoDialogo.Cualquiera);
                dialog.SetTitle("Fecha Prevista Fin");
                dialog.SetCancelable(true);
                dialog.SetContentView(Resource.Layout.date_time_dialog);

                var timePicker = (TimePicker)dialog.FindViewById(Resource.Id.picker_hora);
                timePicker.SetIs24HourView((Java.Lang.Boolean)true);

                if (planificacionAccion != null)
                {
                    // DBNull or null leaves the picker defaults unchanged.
                    if ((planificacionAccion["FechaPrevistaFin"] != DBNull.Value) && (planificacionAccion["FechaPrevistaFin"] != null))
                    {
                        var datePicker = (DatePicker)dialog.FindViewById(Resource.Id.picker_date);
                        timePicker = (TimePicker)dialog.FindViewById(Resource.Id.picker_hora);

                        // A MinValue end date makes the pickers start at today 00:00.
                        if ((DateTime)planificacionAccion["FechaPrevistaFin"] != DateTime.MinValue)
                        {
                            txtFechaPrevistaFin.Text = planificacionAccion.Field<DateTime>("FechaPrevistaFin").ToFullDateHHMMString();
                            datePicker.DateTime = planificacionAccion.Field<DateTime>("FechaPrevistaFin");
                            timePicker.CurrentHour = (Java.Lang.Integer)planificacionAccion.Field<DateTime>("FechaPrevistaFin").Hour;
                            timePicker.CurrentMinute = (Java.Lang.Integer)planificacionAccion.Field<DateTime>("FechaPrevistaFin").Minute;
                        }
                        else
                        {
                            datePicker.DateTime = DateTime.Now.ToDMY();
                            timePicker.CurrentHour = (Java.Lang.Integer)0;
                            timePicker.CurrentMinute = (Java.Lang.Integer)0;
                        }
                    }
                }

                // Accepts years of 2000 or later and stores the result in fecha_prevista_fin_aux.
                dialog.FindViewById<Button>(Resource.Id.button_ok).Click += delegate {
                    var date = dialog.FindViewById<DatePicker>(Resource.Id.picker_date);
                    timePicker = (TimePicker)dialog.FindViewById(Resource.Id.picker_hora);

                    if (date.DateTime.Year >= 2000)
                    {

                        string date_prevista = date.DateTime.ToShortDateString2();
                        string hora = ((int)timePicker.CurrentHour).ToString() + ":" + ((int)timePicker.CurrentMinute).ToString() + ":00";

                        txtFechaPrevistaFin.Text = (date_prevista + " " + hora).ToDateTimeTime().ToFullDateHHMMString();
                        // Parsed from the same composed date and time string that is shown in the
                        // view.
                        fecha_prevista_fin_aux = (date_prevista + " " + hora).ToDateTimeTime();

                        bSeModificoGeneral = true;
                        intPlanificada = 1;

                        dialog.Dismiss();
                    }
                    else
                        Consola.MostrarMensaje("La fecha seleccionada no es valida. Debe ser mayor o igual al año 2000", "");
                };
                dialog.FindViewById<Button>(Resource.Id.button_cancel).Click += delegate {
                    dialog.Dismiss();
                };
                // Clean empties only the view.
                dialog.FindViewById<Button>(Resource.Id.button_clean).Click += delegate {
                    txtFechaPrevistaFin.Text = "";
                };
                if (bModificable)
                    dialog.Show();
                else
                    Toast.MakeText(oView.Context, "No esta permitido modificar la fecha / hora prevista de fin de este registro", ToastLength.Long).Show();
            }
            catch (Exception)
            {
            }
        }
        /// <summary>
        /// Edits the first-attention date, stored in the "fechaasignacion" column. There is no lock
        /// check, so the dialog is shown whenever no exception occurs. Unlike the other date
        /// handlers, it reads the in-memory oAccionCorrectiva rather than re-reading the stored
        /// row, and the sender must be an EditText.
        /// </summary>
        public void clickFechaPrevistaPrimeraAtencion(object sender, System.EventArgs e)
        {
            try
            {
                var txtFechaPrevistaPrimeraAtencion = (EditText)sender;

                var dialog = new TelratorDialog(oView.Context, (int)TelratorDialog.TipoDialogo.Cualquiera);
                dialog.SetTitle("Fecha Primera Atención");
                dialog.SetCancelable(true);
                dialog.SetContentView(Resource.Layout.date_time_dialog);

                var timePicker = (TimePicker)dialog.FindViewById(Resource.Id.picker_hora);
                timePicker.SetIs24HourView((Java.Lang.Boolean)true);
                   
                // With no corrective action loaded, the pickers keep their layout defaults.
                if (oAccionCorrectiva != null)
                {
                    if ((oAccionCorrectiva["fechaasignacion"] != DBNull.Value) && (oAccionCorrectiva["fechaasignacion"] != null))
                    {
                        var datePicker = (DatePicker)dialog.FindViewById(Resource.Id.picker_date);
                        timePicker = (TimePicker)dialog.FindViewById(Resource.Id.picker_hora);

                        // MinValue counts as unset, so the pickers start at today 00:00.
                        if ((DateTime)oAccionCorrectiva["fechaasignacion"] != DateTime.MinValue)
                        {
                            txtFechaPrevistaPrimeraAtencion.Text = oAccionCorrectiva.Field<DateTime>("fechaasignacion").ToFullDateHHMMString();
                            datePicker.DateTime = oAccionCorrectiva.Field<DateTime>("fechaasignacion");
                            timePicker.CurrentHour = (Java.Lang.Integer)oAccionCorrectiva.Field<DateTime>("fechaasignacion").Hour;
                            timePicker.CurrentMinute = (Java.Lang.Integer)oAccionCorrectiva.Field<DateTime>("fechaasignacion").Minute;
                        }
                        else
                        {
                            datePicker.DateTime = DateTime.Now.ToDMY();
                            timePicker.CurrentHour = (Java.Lang.Integer)0;
                            timePicker.CurrentMinute = (Java.Lang.Integer)0;
                        }
                    }
                }

                // On OK, years of 2000 or later are accepted and stored in fecha_asignacion_aux.
                dialog.FindViewById<Button>(Resource.Id.button_ok).Click += delegate {
                    var date = dialog.FindViewById<DatePicker>(Resource.Id.picker_date);
                    timePicker = (TimePicker)dialog.FindViewById(Resource.Id.picker_hora);

                    if (date.DateTime.Year >= 2000)
                    {
                        string date_prevista = date.DateTime.ToShortDateString2();
                        string hora = ((int)timePicker.CurrentHour).ToString() + ":" + ((int)timePicker.CurrentMinute).ToString() + ":00";

                        txtFechaPrevistaPrimeraAtencion.Text = (date_prevista + " " + hora).ToDateTimeTime().ToFullDateHHMMString();
                        fecha_asignacion_aux = (date_prevista + " " + hora).ToDateTimeTime();

                        // Marks the form as changed but leaves intPlanificada untouched.
                        bSeModificoGeneral = true;
                        dialog.Dismiss();
                    }
                    else
                        Consola.MostrarMensaje("La fecha seleccionada no es valida. Debe ser mayor o igual al año 2000", "");
                };
                dialog.FindViewById<Button>(Resource.Id.button_cancel).Click += delegate {
                    dialog.Dismiss();
                };
                dialog.FindViewById<Button>(Resource.Id.button_clean).Click += delegate {
                    txtFechaPrevistaPrimeraAtencion.Text = "";
                };
                // Shown unconditionally, with no permission or configuration check.
                dialog.Show();
            }
            catch (Exception)
            {
            }
        }

        #endregion


        #region funciones de busqueda

        /// <summary>
        /// Opens the material search only when no search dialog is open. Rotation is pinned first.
        /// The chosen product's description and id are then written both to edProducto and to the
        /// corrective-action row.
        /// </summary>
        public void BuscarProducto(object sender, System.EventArgs e)
        {
            if (dialogBuscar == null)
            {
                // Pins the screen orientation while the search dialog is open.
                Global.FijarRotacion(oActivity);

                dialogBuscar = new TelratorDialogCustom(oActivity);

                try
                {
                    // Moves the dialog to the top of the screen and turns off background dimming.
                    // A failure here is ignored, and the dialog opens with default placement.
                    Window window = dialogBuscar.Window;
                    var wlp = window.Attributes;
                    wlp.Gravity = GravityFlags.Top;
                    wlp.Flags = wlp.Flags & ~WindowManagerFlags.DimBehind;
                    window.Attributes = wlp;
                }
                catch (Exception) { }

                dialogBuscar.SetTitle("Buscar Material");
                // The dialog is not cancelable, so it closes only through a selection or the
                // btAceptarFind button.
                dialogBuscar.SetCancelable(false);
                dialogBuscar.SetContentView(Resource.Layout.find_view);

                TextView tvIntro1 = (TextView)dialogBuscar.FindViewById(Resource.Id.tvBuscarCabecera1);
                tvIntro1.Text = "Introduzca descripcion:";
                tvIntro1.Visibility = ViewStates.Visible;
                ((TextView)dialogBuscar.FindViewById(Resource.Id.tvBuscarCabecera2)).Visibility = ViewStates.Visible;

                Spinner spinnerBuscar = (Spinner)dialogBuscar.FindViewById(Resource.Id.spinnerBuscar);
                spinnerBuscar.Visibility = ViewStates.Visible;
                string cadena = "";
                // Fields offered in the spinner for the product search.
                List<string> campos = new List<string> { "Codigo", "Descripcion", "Alias" };
                CargarComboCampos(spinnerBuscar, dialogBuscar.Context, campos);

                AutoCompleteTextView autocompleteBuscar = (AutoCompleteTextView)dialogBuscar.FindViewById(Resource.Id.AutoCompleteTextViewBuscar);
                ProgressBar indicador = (ProgressBar)dialogBuscar.FindViewById(Resource.Id.ProgressBarBuscar);

                // Searches the "Producto" table on strCampoBusquedaProducto, starting from an
                // empty string and ordered by descripcion ascending. The last argument is "alias".
                oProductoBuscarAdapter = new SearchAdapter(oActivity, autocompleteBuscar, strCampoBusquedaProducto, "Producto", 30, cadena, "descripcion", "ASC" , "alias");
                oProductoBuscarAdapter.LoadingIndicator = indicador;

                // On selection, the description and id go into edProducto and into the row columns
                // idObjetoMaterial and detalleMaterial.
                oProductoBuscarAdapter.SelectItemEvent += delegate (object item)
                {
                    BuscarObjeto buscarObjeto = (BuscarObjeto)item;
                    edProducto.Text = buscarObjeto.Descripcion;
                    edProducto.Tag = buscarObjeto.Id;
                    oAccionCorrectiva["idObjetoMaterial"] = buscarObjeto.Id;
                    oAccionCorrectiva["detalleMaterial"] = buscarObjeto.Descripcion;

                    int idProducto = StringExtensions.TryParseInt(buscarObjeto.Id);
                    // Replaces the string id set in the Tag above with the parsed int.
                    edProducto.Tag = idProducto;

                    dialogBuscar.Dismiss();
                    // Clearing the field lets the next tap open a fresh dialog.
                    dialogBuscar = null;
                };

                // Closes the dialog without choosing anything, leaving the row unchanged.
                FlatUI.FlatButton btnNuevoMaterial = (FlatUI.FlatButton)dialogBuscar.FindViewById(Resource.Id.btAceptarFind);
                btnNuevoMaterial.Theme = FlatUI.FlatUI.GetTheme(Global.Theme);
                btnNuevoMaterial.Click += delegate
                {
                    dialogBuscar.Dismiss();
                    dialogBuscar = null;
                };

                dialogBuscar.Show();
                // Applied after Show so the dialog window already exists when it is resized.
                UIHelper.SetFullScreenDialog(dialogBuscar);
            }
        }

        /// <summary>
        /// Opens the client search when no search dialog is open. On selection, it writes the
        /// client id and the client's details into oAccionCorrectiva, reloads the centres for that
        /// client, and releases the rotation lock.
        /// </summary>
        public void BuscarCliente(object sender, System.EventArgs e)
        {
            if (dialogBuscar == null)
            {
                Global.FijarRotacion(oActivity);

                dialogBuscar = new TelratorDialogCustom(oActivity);

                dialogBuscar.SetTitle("Buscar Cliente");
                dialogBuscar.SetCancelable(false);
                // Reuses the find_view layout without the spinner or the second header.
                dialogBuscar.SetContentView(Resource.Layout.find_view);

                TextView tvIntro1 = (TextView)dialogBuscar.FindViewById(Resource.Id.tvBuscarCabecera1);
                tvIntro1.Text = "Introduzca descripcion:";
                tvIntro1.Visibility = ViewStates.Visible;

                string cadena = "";

                AutoCompleteTextView autocompleteBuscar = (AutoCompleteTextView)dialogBuscar.FindViewById(Resource.Id.AutoCompleteTextViewBuscar);
                ProgressBar indicador = (ProgressBar)dialogBuscar.FindViewById(Resource.Id.ProgressBarBuscar);
                SearchAdapter searchAdapter;

                // Searches the "Cliente" table on the expression "IdObjeto + razonsocial", ordered
                // by razonsocial ascending, with UsarOperadorIzquierda enabled.
                searchAdapter = new SearchAdapter(oActivity, autocompleteBuscar, "IdObjeto + razonsocial", "Cliente", 30, cadena, "razonsocial", "ASC")
                {
                    UsarOperadorIzquierda = true,
                    LoadingIndicator = indicador
                };

                searchAdapter.SelectItemEvent += delegate (System.Object item)
                {
                    BuscarObjeto buscarObjeto = (BuscarObjeto)item;

                    tvCliente.Text = buscarObjeto.Descripcion;
                    tvCliente.Tag = buscarObjeto.Id;

                    // The id is stored in the row before any lookup, so it is set even if the
                    // lookup below fails.
                    oAccionCorrectiva["idObjetoCliente"] = buscarObjeto.Id;

                    // The parsed id drives both the client lookup and the centre reload.
                    int idCliente = StringExtensions.TryParseInt(buscarObjeto.Id);

                    try
                    {
                        // When a client is found, its address, tax id and name are copied into the
                        // _AC columns. When none is found, those columns keep their previous
                        // values.
                        Cliente oCliente = oClienteNE.GetByIDCliente(idCliente, true);
                        if (oCliente != null)
                        {
                            oAccionCorrectiva["razonSocialCliente_AC"] = oCliente.RazonSocial;
                            oAccionCorrectiva["direccionCliente_AC"] = oCliente.Direccion;
                            oAccionCorrectiva["poblacionCliente_AC"] = oCliente.Poblacion;
                            oAccionCorrectiva["codPostalCliente_AC"] = oCliente.CodPostal;
                            oAccionCorrectiva["provinciaCliente_AC"] = oCliente.Provincia;
                            oAccionCorrectiva["nifCliente_AC"] = oCliente.Nif;
                        }
                    }
                    catch (Exception ex)
                    {
                        // A lookup error is shown to the user, and the handler still reloads
                        // centres and closes the dialog.
                        Consola.MostrarMensaje(ex.Message + Global.GetStackTrace(ex));
                    }

                    // Refreshes cmbCentro so it lists only the active centres of the new client.
                    RecargarCentros(idCliente);

                    dialogBuscar.Dismiss();
                    dialogBuscar = null;
                    // Both exit paths of the client dialog release the rotation lock set on
                    // opening.
                    Global.QuitarFijacionRotacion(oActivity);
                };

                FlatUI.FlatButton btnNuevoMaterial = (FlatUI.FlatButton)dialogBuscar.FindViewById(Resource.Id.btAceptarFind);
                btnNuevoMaterial.Theme = FlatUI.FlatUI.GetTheme(Global.Theme);
                // Closes without selecting a client, leaving the row and the centres unchanged.
                btnNuevoMaterial.Click += delegate
                {
                    dialogBuscar.Dismiss();
                    dialogBuscar = null;
                    Global.QuitarFijacionRotacion(oActivity);
                };

                dialogBuscar.Show();
                UIHelper.SetFullScreenDialog(dialogBuscar);
            }
        }

        #endregion
    }
}
