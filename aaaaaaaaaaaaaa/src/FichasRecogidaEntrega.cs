/*
 * Drives the date, customer, centre and equipment actions of a form that works on one record,
 * loaded through oRecogidaNE.GetRecogida when tipoTrabajo is 1 and through oEntregaNE.GetEntrega
 * otherwise. The handlers share class state: the static oView for finding controls, the
 * oRecogidaEntrega row, oCliente and oCentro, and the bSeModificoGeneral flag that accepted
 * changes set. Date handlers open a dialog with pickers and write the result both to the tapped
 * field and to a backing value. Searches use the single dialogBuscar slot, so only one is open at
 * a time. Equipment actions build a filter and start another activity for a result, told apart by
 * request code.
 */
using Android.App;
using Android.Content;
using Android.OS;
using Android.Views;
using Entidades;
using Data;
using Negocio;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using FlatUI;
using Android.Widget;

namespace aaaaaaaaaaaaaa
{
    public partial class FichasRecogidaEntrega
    {
        /// <summary>
        /// Root view of the form. Every handler finds its controls and its dialog context through
        /// it, so it must be set before any of them runs. Being static, it is shared by all
        /// instances.
        /// </summary>
        public static View oView;
        /// <summary>
        /// Holds the open search dialog, or null when none is open. A non-null value makes
        /// BuscarCliente and BuscarCentro do nothing.
        /// </summary>
        Dialog dialogBuscar = null;
        ConfTipoEqNE oConfTipoEqNE = new ConfTipoEqNE();
        /// <summary>
        /// Set only when the first-attention dialog accepts; holds the parsed date and time, while
        /// the field shows the formatted text.
        /// </summary>
        DateTime fecha_asignacion_aux;
        /// <summary>
        /// Set only when the planned-end dialog accepts, in the same way as fecha_asignacion_aux.
        /// </summary>
        DateTime fecha_prevista_fin_aux;
        /// <summary>
        /// Reloads the record, decides whether its planned end may change, and prepares a
        /// date-and-time dialog. The dialog is shown only when changing is allowed; otherwise a
        /// toast explains why. Any exception, including a sender that is not a TextView, is
        /// swallowed by the empty catch.
        /// </summary>
        public void clickFechaPrevistaFin(object sender, EventArgs e)
        {
            try
            {
                bool bPermitirModificarFechaPrevista = true;

                // The row is read again here so the lock check below uses the stored values, not
                // an older copy.
                if (tipoTrabajo == 1)
                {
                    oRecogidaEntrega = oRecogidaNE.GetRecogida(IDPrincipal);
                }
                else
                {
                    oRecogidaEntrega = oEntregaNE.GetEntrega(IDPrincipal);
                }

                if (oRecogidaEntrega != null)
                {
                    // A code ending in "/T" always locks the date, whatever the configuration
                    // says. For example, "105/T" is locked and "105" goes on to the configuration
                    // check.
                    if (oRecogidaEntrega.Field<string>("Codigo").EndsWith("/T"))
                    {
                        bPermitirModificarFechaPrevista = false;
                    }
                    else
                    {
                        ConfigApp oConfigApp = new ConfigNE().Get();

                        // A tipoOrdenTrabajo of 1 is checked against
                        // RequierePlanificarCorrectivos; any other value is checked against
                        // RequierePlanificarInstalaciones. A flag equal to 1 locks the date.
                        if (Convert.ToInt32(oRecogidaEntrega["tipoOrdenTrabajo"]) == 1)
                        {
                            if (oConfigApp.RequierePlanificarCorrectivos == 1)
                            {
                                bPermitirModificarFechaPrevista = false;
                            }
                        }
                        else
                        {
                            if (oConfigApp.RequierePlanificarInstalaciones == 1)
                            {
                                bPermitirModificarFechaPrevista = false;
                            }
                        }
                    }
                }

                TextView txtFechaPrevistaFin = (TextView)sender;

                // The dialog and its handlers are built even when the record is locked; the
                // decision is applied only at the end.
                var oDialogFecha = new TelratorDialog(oView.Context, (int)TelratorDialog.TipoDialogo.Cualquiera);
                oDialogFecha.SetTitle("Fecha Prevista Fin");
                oDialogFecha.SetCancelable(true);
                oDialogFecha.SetContentView(Resource.Layout.lecturafecha);

                var edValorHora = oDialogFecha.FindViewById<TimePicker>(Resource.Id.timepicker);
                edValorHora.SetIs24HourView(Java.Lang.Boolean.True);

                if (oRecogidaEntrega != null)
                {
                    // Both DBNull and null are ruled out before the cast below, which would fail
                    // on either.
                    if (oRecogidaEntrega["FechaPrevistaFin"] != DBNull.Value && oRecogidaEntrega["FechaPrevistaFin"] != null)
                    {
                        var datePicker = oDialogFecha.FindViewById<DatePicker>(Resource.Id.datepicker);

                        edValorHora = oDialogFecha.FindViewById<TimePicker>(Resource.Id.timepicker);

                        // DateTime.MinValue counts as "no date". In that case the pickers start on
                        // today at 00:00, and the field keeps its text.
                        if ((DateTime)oRecogidaEntrega["FechaPrevistaFin"] != DateTime.MinValue)
                        {
                            // Opening the dialog also refreshes the field with the stored value,
                            // so it matches what the pickers show.
                            txtFechaPrevistaFin.Text = oRecogidaEntrega.Field<DateTime>("FechaPrevistaFin").ToFullDateHHMMString();
                            datePicker.DateTime = oRecogidaEntrega.Field<DateTime>("FechaPrevistaFin");

                            edValorHora.CurrentHour = new Java.Lang.Integer(oRecogidaEntrega.Field<DateTime>("FechaPrevistaFin").Hour);
                            edValorHora.CurrentMinute = new Java.Lang.Integer(oRecogidaEntrega.Field<DateTime>("FechaPrevistaFin").Minute);
                        }
                        else
                        {
                            datePicker.DateTime = DateTime.Now.ToDMY();
                            edValorHora.CurrentHour = new Java.Lang.Integer(0);
                            edValorHora.CurrentMinute = new Java.Lang.Integer(0);
                        }
                    }
                }

                oDialogFecha.FindViewById<Button>(Resource.Id.btnAceptar).Click += (a, b) =>
                {
                    var datePicker = oDialogFecha.FindViewById<DatePicker>(Resource.Id.datepicker);
                    edValorHora = oDialogFecha.FindViewById<TimePicker>(Resource.Id.timepicker);

                    // Years before 2000 are refused with a message, and the dialog stays open so
                    // the user can pick again.
                    if (datePicker.DateTime.Year >= 2000)
                    {
                        string fechaFormat = datePicker.DateTime.ToShortDateString2();
                        // The hour and minute are not zero-padded. For example, 9 and 5 give
                        // "9:5:00", which is joined to the short date and passed through
                        // ToDateTimeTime.
                        string horaString = edValorHora.CurrentHour.ToString() + ":" + edValorHora.CurrentMinute.ToString() + ":00";

                        txtFechaPrevistaFin.Text = (fechaFormat + " " + horaString).ToDateTimeTime().ToFullDateHHMMString();
                        fecha_prevista_fin_aux = (fechaFormat + " " + horaString).ToDateTimeTime();

                        // Marks the form as changed; only an accepted date does this, not cancel
                        // or clear.
                        bSeModificoGeneral = true;

                        // Of the date dialogs in this class, only the planned-end dialog sets
                        // intPlanificada, and it sets it to 1.
                        intPlanificada = 1;

                        oDialogFecha.Dismiss();
                    }
                    else
                    {
                        Consola.MostrarMensaje("La fecha seleccionada no es valida. Debe ser mayor o igual al año 2000", "", 0, true, false, false, false);
                    }
                };

                oDialogFecha.FindViewById<Button>(Resource.Id.btnCancelar).Click += (a, b) =>
                {
                    oDialogFecha.Dismiss();
                };

                // Clearing empties only the field's text. The dialog stays open, and
                // fecha_prevista_fin_aux and bSeModificoGeneral keep their values.
                oDialogFecha.FindViewById<Button>(Resource.Id.btnNulo).Click += (a, b) =>
                {
                    txtFechaPrevistaFin.Text = "";
                };

                // The lock worked out above is applied here: a locked record gets a toast instead
                // of the dialog.
                if (bPermitirModificarFechaPrevista)
                {
                    oDialogFecha.Show();
                }
                else
                {
                    Toast.MakeText(oView.Context, "No esta permitido modificar la fecha / hora prevista de fin de este registro", ToastLength.Long).Show();
                }
            }
            catch (Exception ex)
            {

            }
        }

        /// <summary>
        /// Works like clickFechaPrevistaFin but on fechaasignacion, with an EditText as sender. It
        /// does not reload the row and has no lock, so it uses oRecogidaEntrega as the class last
        /// loaded it, and it always shows the dialog.
        /// </summary>
        public void clickFechaPrevistaPrimeraAtencion(object sender, EventArgs e)
        {
            try
            {
                EditText txtFechaPrevistaPrimeraAtencion = (EditText)sender;

                var oDialogFecha = new TelratorDialog(oView.Context, (int)TelratorDialog.TipoDialogo.Cualquiera);
                oDialogFecha.SetTitle("Fecha Primera Atención");
                oDialogFecha.SetCancelable(true);
                oDialogFecha.SetContentView(Resource.Layout.lecturafecha);

                var edValorHora = oDialogFecha.FindViewById<TimePicker>(Resource.Id.timepicker);
                edValorHora.SetIs24HourView(Java.Lang.Boolean.True);

                if (oRecogidaEntrega != null)
                {
                    if (oRecogidaEntrega["fechaasignacion"] != DBNull.Value && oRecogidaEntrega["fechaasignacion"] != null)
                    {
                        var datePicker = oDialogFecha.FindViewById<DatePicker>(Resource.Id.datepicker);

                        edValorHora = oDialogFecha.FindViewById<TimePicker>(Resource.Id.timepicker);

                        // MinValue means "no date", so the pickers start on today at 00:00.
                        if ((DateTime)oRecogidaEntrega["fechaasignacion"] != DateTime.MinValue)
                        {
                            txtFechaPrevistaPrimeraAtencion.Text = oRecogidaEntrega.Field<DateTime>("fechaasignacion").ToFullDateHHMMString();
                            datePicker.DateTime = oRecogidaEntrega.Field<DateTime>("fechaasignacion");

                            edValorHora.CurrentHour = new Java.Lang.Integer(oRecogidaEntrega.Field<DateTime>("fechaasignacion").Hour);
                            edValorHora.CurrentMinute = new Java.Lang.Integer(oRecogidaEntrega.Field<DateTime>("fechaasignacion").Minute);
                        }
                        else
                        {
                            datePicker.DateTime = DateTime.Now.ToDMY();
                            edValorHora.CurrentHour = new Java.Lang.Integer(0);
                            edValorHora.CurrentMinute = new Java.Lang.Integer(0);
                        }
                    }
                }

                oDialogFecha.FindViewById<Button>(Resource.Id.btnAceptar).Click += (a, b) =>
                {
                    var datePicker = oDialogFecha.FindViewById<DatePicker>(Resource.Id.datepicker);
                    edValorHora = oDialogFecha.FindViewById<TimePicker>(Resource.Id.timepicker);

                    // The same year-2000 rule applies; a rejected date keeps the dialog open.
                    if (datePicker.DateTime.Year >= 2000)
                    {
                        string fechaFormat = datePicker.DateTime.ToShortDateString2();
                        string horaString = edValorHora.CurrentHour.ToString() + ":" + edValorHora.CurrentMinute.ToString() + ":00";

                        txtFechaPrevistaPrimeraAtencion.Text = (fechaFormat + " " + horaString).ToDateTimeTime().ToFullDateHHMMString();
                        fecha_asignacion_aux = (fechaFormat + " " + horaString).ToDateTimeTime();
                        // Accepting marks the form as changed but leaves intPlanificada as it was.
                        bSeModificoGeneral = true;
                        oDialogFecha.Dismiss();
                    }
                    else
                    {
                        Consola.MostrarMensaje("La fecha seleccionada no es valida. Debe ser mayor o igual al año 2000", "", 0, true, false, false, false);
                    }
                };

                oDialogFecha.FindViewById<Button>(Resource.Id.btnCancelar).Click += (a, b) =>
                {
                    oDialogFecha.Dismiss();
                };

                // Clears only the text; fecha_asignacion_aux keeps its last accepted value.
                oDialogFecha.FindViewById<Button>(Resource.Id.btnNulo).Click += (a, b) =>
                {
                    txtFechaPrevistaPrimeraAtencion.Text = "";
                };

                oDialogFecha.Show();
            }
            catch (Exception ex)
            {

            }
        }

        /// <summary>
        /// Opens a date-only dialog for the planned delivery. It acts only while
        /// IdObjEstadoRecogida is below 3; from state 3 upward nothing happens and no message is
        /// shown. The accepted date is kept in dFechaPrevistaEntrega.
        /// </summary>
        public void clickFechaPrevistaEntrega(object sender, EventArgs e)
        {
            try
            {
                if ((int)oRecogidaEntrega["IdObjEstadoRecogida"] < 3)
                {
                    EditText txtFechaPrevistaEntrega = null;

                    // The exact runtime type name is compared, so only a plain EditText takes the
                    // first branch. Any other sender is cast to FlatButton, and its Tag must hold
                    // the EditText to fill.
                    if ((sender.GetType().Name).ToString() == "EditText")
                    {
                        txtFechaPrevistaEntrega = (EditText)sender;
                    }
                    else
                    {
                        FlatButton btn = (FlatButton)sender;
                        txtFechaPrevistaEntrega = (EditText)btn.Tag;
                    }

                    var oDialogFecha = new TelratorDialog(oView.Context, (int)TelratorDialog.TipoDialogo.Cualquiera);
                    oDialogFecha.SetTitle("Fecha Entrega Prevista");
                    oDialogFecha.SetCancelable(true);
                    // This layout uses lecturafechaoperario and reads no time picker, so only the
                    // date part is kept.
                    oDialogFecha.SetContentView(Resource.Layout.lecturafechaoperario);

                    if (oRecogidaEntrega != null)
                    {
                        var datePicker = oDialogFecha.FindViewById<DatePicker>(Resource.Id.datepicker);
                        // dFechaPrevistaEntrega equal to MinValue means "unset", and the picker
                        // then starts on today.
                        if (dFechaPrevistaEntrega != DateTime.MinValue)
                        {
                            txtFechaPrevistaEntrega.Text = dFechaPrevistaEntrega.ToShortDateString2();
                            datePicker.DateTime = dFechaPrevistaEntrega;
                        }
                        else
                        {
                            datePicker.DateTime = DateTime.Today;
                        }
                    }

                    oDialogFecha.FindViewById<Button>(Resource.Id.btnAceptar).Click += (a, b) =>
                    {
                        var datePicker = oDialogFecha.FindViewById<DatePicker>(Resource.Id.datepicker);

                        if (datePicker.DateTime.Year >= 2000)
                        {
                            // The pickup close date is read from the form's text field, not from
                            // the row, so it reflects what is currently shown.
                            DateTime fechaRecogida = oView.FindViewById<TextView>(Resource.Id.edEthfechaCierreRecogida).Text.ToDateTime();

                            // The comparison is strict, so a pick equal to the parsed close value
                            // is refused with a message just like an earlier one.
                            if (datePicker.DateTime > fechaRecogida)
                            {
                                string fechaFormat = datePicker.DateTime.ToShortDateString2();

                                // The date goes to a string and back, which leaves only its date
                                // part in both the field and dFechaPrevistaEntrega.
                                txtFechaPrevistaEntrega.Text = fechaFormat.ToDateTime().ToShortDateString2();
                                dFechaPrevistaEntrega = fechaFormat.ToDateTime();
                                bSeModificoGeneral = true;
                                oDialogFecha.Dismiss();
                            }
                            else
                            {
                                Consola.MostrarMensaje("La fecha prevista de entrega no puede ser menor que la fecha de cierre de la recogida", "", 0, true, false, false, false);
                            }
                        }
                        else
                        {
                            Consola.MostrarMensaje("La fecha seleccionada no es valida. Debe ser mayor o igual al año 2000", "", 0, true, false, false, false);
                        }
                    };

                    oDialogFecha.FindViewById<Button>(Resource.Id.btnCancelar).Click += (a, b) =>
                    {
                        oDialogFecha.Dismiss();
                    };

                    // Clearing empties the text only; dFechaPrevistaEntrega keeps its value.
                    oDialogFecha.FindViewById<Button>(Resource.Id.btnNulo).Click += (a, b) =>
                    {
                        txtFechaPrevistaEntrega.Text = "";
                    };

                    oDialogFecha.Show();
                }
            }
            catch (Exception ex)
            {

            }
        }

        /// <summary>
        /// Opens the customer search. Because dialogBuscar is tested for null, a second dialog
        /// cannot open while one exists; choosing a customer (SelectCliente) or cancelling
        /// (dialogBuscar_Cancelar) resets the field.
        /// </summary>
        public void BuscarCliente(object sender, EventArgs e)
        {

            if (dialogBuscar == null)
            {

                Global.FijarRotacion(oActivity);

                dialogBuscar = new Android.App.Dialog(oActivity, Resource.Style.AppTheme_Dialog);
                dialogBuscar.SetTitle("Buscar Cliente");
                // With the dialog not cancelable, the back key cannot close it and leave
                // dialogBuscar set; only a selection or the cancel button closes it.
                dialogBuscar.SetCancelable(false);
                dialogBuscar.SetContentView(Resource.Layout.buscardialog);

                var edTexto = dialogBuscar.FindViewById<TextView>(Resource.Id.edTextoBuscar);
                edTexto.Text = "Introduzca descripcion:";
                edTexto.Visibility = ViewStates.Visible;

                string strWhere = "";

                var autotext = dialogBuscar.FindViewById<AutoCompleteTextView>(Resource.Id.ednombrebusqueda);
                var loading = dialogBuscar.FindViewById<ProgressBar>(Resource.Id.LoadingIndicator);
                // Searches Cliente, shows "IdObjeto + razonsocial" and sorts by razonsocial
                // ascending. The where clause is empty, so every customer is a candidate.
                new SearchAdapter(oActivity, autotext, "IdObjeto + razonsocial", "Cliente", 30, strWhere, "razonsocial", "ASC", "", "") { UsarOperadorIzquierda = true, LoadingIndicator = loading }.SelectItemEvent += (sender2, e2) =>
                {
                    // The chosen row arrives as e2.Parameter. Here IdObjeto is read as a string,
                    // while the centre search reads it as an int.
                    oCliente = oClienteNE.GetByID(e2.Parameter.Field<string>("IdObjeto"));

                    // The record is reloaded here only to check that it exists. The customer is
                    // written to the form's fields, not into the row.
                    if (tipoTrabajo == 1)
                    {
                        oRecogidaEntrega = oRecogidaNE.GetRecogida(IDPrincipal);
                    }
                    else
                    {
                        oRecogidaEntrega = oEntregaNE.GetEntrega(IDPrincipal);
                    }

                    if (oRecogidaEntrega != null)
                    {
                        // Both field sets, edEth… and edRec…, get the same customer, so the two
                        // sections stay in step.
                        TextView txt = (TextView)oView.FindViewById(Resource.Id.edEthIdObjCliente);

                        txt.Text = oCliente.IdObjeto.ToString();

                        txt = (TextView)oView.FindViewById(Resource.Id.edRecIdObjCliente);

                        txt.Text = oCliente.IdObjeto.ToString();

                        var ethRazonSocial = oView.FindViewById<AutoCompleteTextView>(Resource.Id.edEthRazonSocial);

                        // An empty RazonSocial falls back to nbcomercial, in both sections.
                        if (oCliente.RazonSocial != "")
                        {
                            ethRazonSocial.Text = oCliente.RazonSocial;
                        }
                        else
                        {
                            ethRazonSocial.Text = oCliente.nbcomercial;
                        }

                        var recRazonSocialCliente = oView.FindViewById<AutoCompleteTextView>(Resource.Id.edRecRazonSocialCliente);

                        if (oCliente.RazonSocial != "")
                        {
                            recRazonSocialCliente.Text = oCliente.RazonSocial;
                        }
                        else
                        {
                            recRazonSocialCliente.Text = oCliente.nbcomercial;
                        }
                    }

                    dialogBuscar.Dismiss();
                    // The form's client and centre lists follow the chosen client, and the search is freed.
                    SelectCliente(sender2, e2);
                };

                var btnCancelBuscar = dialogBuscar.FindViewById<FlatButton>(Resource.Id.btnCancelBuscar);

                btnCancelBuscar.Theme = FlatUI.FlatUI.GetTheme(Global.Theme);
                // Two handlers are attached to the same click. The first closes the dialog, and
                // dialogBuscar_Cancelar then resets the search state.
                btnCancelBuscar.Click += delegate
                {
                    dialogBuscar.Dismiss();
                };
                // Cancelling frees the search for the next one and the rotation.
                btnCancelBuscar.Click += dialogBuscar_Cancelar;

                dialogBuscar.Show();
            }
        }

        /// <summary>
        /// Opens the centre search in the shared dialogBuscar slot, and only when no search is
        /// already open. A selection fills the centre's data into the record row and into both
        /// field sets, and also runs SelectCentro.
        /// </summary>
        public void BuscarCentro(object sender, EventArgs e)
        {

            if (dialogBuscar == null)
            {

                Global.FijarRotacion(oActivity);

                dialogBuscar = new Android.App.Dialog(oActivity, Resource.Style.AppTheme_Dialog);
                dialogBuscar.SetTitle("Buscar Centro");
                dialogBuscar.SetCancelable(false);
                dialogBuscar.SetContentView(Resource.Layout.buscardialog);

                var edTexto = dialogBuscar.FindViewById<TextView>(Resource.Id.edTextoBuscar);
                edTexto.Text = "Introduzca descripcion:";
                edTexto.Visibility = ViewStates.Visible;

                string strWhere = "";

                // With a customer chosen, only that customer's centres with activo equal to 1 are
                // offered; ISNULL treats a null activo as inactive. Without a customer the filter
                // is empty and every centre is offered.
                if (oCliente != null)
                {
                    strWhere = " IdObjCliente='" + oCliente.IdObjeto.ToString() + "' AND ISNULL(activo,0)=1";
                }

                var autotext = dialogBuscar.FindViewById<AutoCompleteTextView>(Resource.Id.ednombrebusqueda);
                var loading = dialogBuscar.FindViewById<ProgressBar>(Resource.Id.LoadingIndicator);
                SearchAdapter busador2 = new SearchAdapter(oActivity, autotext, "Codigo + descripcion", "Centro", 30, strWhere, "descripcion", "ASC", "", "");
                busador2.LoadingIndicator = loading;
                busador2.UsarOperadorIzquierda = true;
                busador2.LoadingIndicator = loading;
                // The form's lists and the centre's equipment types follow the chosen centre, and the search is freed.
                busador2.SelectItemEvent += SelectCentro;
                // This handler is subscribed after SelectCentro on the same event.
                busador2.SelectItemEvent += (sender2, e2) =>
                {
                    // Loads the full centre by its numeric IdObjeto.
                    oCentro = oCentroNE.GetByID(e2.Parameter.Field<int>("IdObjeto").ToString());

                    if (tipoTrabajo == 1)
                    {
                        oRecogidaEntrega = oRecogidaNE.GetRecogida(IDPrincipal);
                    }
                    else
                    {
                        oRecogidaEntrega = oEntregaNE.GetEntrega(IDPrincipal);
                    }

                    if (oRecogidaEntrega != null)
                    {
                        // Unlike the customer search, the centre's data is written into the loaded
                        // row as well as into the form.
                        oRecogidaEntrega["IdObjCentro"] = oCentro.IdObjeto;
                        oRecogidaEntrega["Centro_RazonSocial"] = oCentro.Descripcion;
                        // The CIF comes from the centre's Cliente, not from the centre itself.
                        oRecogidaEntrega["CIF"] = oCentro.Cliente.CIF;
                        oRecogidaEntrega["Centro_Direccion"] = oCentro.Direccion;
                        oRecogidaEntrega["Centro_CodPostal"] = oCentro.Codpostal;
                        oRecogidaEntrega["Centro_Poblacion"] = oCentro.Localidad;
                        oRecogidaEntrega["Centro_Provincia"] = oCentro.Provincia;
                        oRecogidaEntrega["Centro_Contacto"] = oCentro.NombreContacto;
                        oRecogidaEntrega["Centro_Telefono"] = oCentro.TelefonoContacto;

                        TextView txt = (TextView)oView.FindViewById(Resource.Id.edEthIdObjCentro);
                        txt.Text = oCentro.IdObjeto.ToString();

                        TextView txtRecCentro = (TextView)oView.FindViewById(Resource.Id.edRecIdObjCentro);
                        txtRecCentro.Text = oCentro.IdObjeto.ToString();

                        var ethCentro = oView.FindViewById<AutoCompleteTextView>(Resource.Id.edEthCentro);
                        ethCentro.Text = oCentro.Descripcion;
                        // The Centro object is stored in the view's Tag, so later code can read it
                        // from the control.
                        ethCentro.Tag = oCentro;

                        var recCentro = oView.FindViewById<AutoCompleteTextView>(Resource.Id.edRecCentro);
                        recCentro.Text = oCentro.Descripcion;
                        recCentro.Tag = oCentro;

                        var Ethcif = oView.FindViewById<EditText>(Resource.Id.edEthCIF);
                        Ethcif.Text = oCentro.Cliente.CIF;

                        var Ethdireccion = oView.FindViewById<EditText>(Resource.Id.edEthDireccion);
                        Ethdireccion.Text = oCentro.Direccion;

                        var Ethcp = oView.FindViewById<EditText>(Resource.Id.edEthCP);
                        Ethcp.Text = oCentro.Codpostal;

                        var Ethpoblacion = oView.FindViewById<EditText>(Resource.Id.edEthPoblacion);
                        Ethpoblacion.Text = oCentro.Localidad;

                        var Ethprovincia = oView.FindViewById<EditText>(Resource.Id.edEthProvincia);
                        Ethprovincia.Text = oCentro.Provincia;

                        var EthContacto = oView.FindViewById<EditText>(Resource.Id.edEthContacto);
                        EthContacto.Text = oCentro.NombreContacto;

                        var Ethtelefono = oView.FindViewById<EditText>(Resource.Id.edEthTelefono);
                        Ethtelefono.Text = oCentro.TelefonoContacto;

                        var Reccif = oView.FindViewById<EditText>(Resource.Id.edRecCIF);
                        Reccif.Text = oCentro.Cliente.CIF;

                        var Recdireccion = oView.FindViewById<EditText>(Resource.Id.edRecDireccion);
                        Recdireccion.Text = oCentro.Direccion;

                        var Reccp = oView.FindViewById<EditText>(Resource.Id.edRecCP);
                        Reccp.Text = oCentro.Codpostal;

                        var Recpoblacion = oView.FindViewById<EditText>(Resource.Id.edRecPoblacion);
                        Recpoblacion.Text = oCentro.Localidad;

                        var Recprovincia = oView.FindViewById<EditText>(Resource.Id.edRecProvincia);
                        Recprovincia.Text = oCentro.Provincia;

                        var RecContacto = oView.FindViewById<EditText>(Resource.Id.edRecContacto);
                        RecContacto.Text = oCentro.NombreContacto;

                        var Rectelefono = oView.FindViewById<EditText>(Resource.Id.edRecTelefono);
                        Rectelefono.Text = oCentro.TelefonoContacto;
                    }

                    dialogBuscar.Dismiss();
                };

                FlatButton btnCancelBuscar = dialogBuscar.FindViewById<FlatButton>(Resource.Id.btnCancelBuscar);
                btnCancelBuscar.Theme = FlatUI.FlatUI.GetTheme(Global.Theme);
                btnCancelBuscar.Click += delegate
                {
                    dialogBuscar.Dismiss();
                };
                // Cancelling frees the search for the next one and the rotation.
                btnCancelBuscar.Click += dialogBuscar_Cancelar;

                dialogBuscar.Show();
            }

        }

        /// <summary>
        /// Runs RevisionHistoricoCentroNE.DescargarEquipos with DataService.PermitirGuardar
        /// switched on, and the finally block turns the flag off again even when the call fails.
        /// The call receives idCentro first and idZona second, the reverse of this method's
        /// parameter order.
        /// </summary>
        public string DescargarEquipos(int idZona, int idCentro)
        {
            try
            {
                DataService.PermitirGuardar = true;
                return new RevisionHistoricoCentroNE().DescargarEquipos(idCentro, idZona, "Equipamiento", true);
            }
            catch (Exception ex)
            {
                throw ex;
            }
            finally
            {
                DataService.PermitirGuardar = false;
            }
        }

        /// <summary>
        /// Starts ListadoEquiposRecogidaEntrega to pick equipment of the record's type, leaving out
        /// items already on the record. pPropio switches both the list of items to exclude and the
        /// filter to the replacement-inventory centres. The oRecogidaEntrega parameter hides the
        /// field of the same name and is used only for IdObjTipoEquipamiento.
        /// </summary>
        public void AgregarEquipos(DataRow oRecogidaEntrega, bool pPropio = false, int pIdAlmacen = 0)
        {
            try
            {
                DataRow drTrabajo = null;

                List<DataRow> lstEquiposYaSeleccionados = null;

                // The source of excluded items depends on both tipoTrabajo and pPropio:
                // GetEquipamientos or GetEquipamientosPropios, on recogida or entrega.
                if (tipoTrabajo == 1)
                {
                    drTrabajo = this.oRecogidaNE.GetRecogida(this.IDPrincipal);

                    if (!pPropio)
                    {
                        lstEquiposYaSeleccionados = this.oRecogidaNE.GetEquipamientos(this.IDPrincipal);
                    }
                    else
                    {
                        lstEquiposYaSeleccionados = this.oRecogidaNE.GetEquipamientosPropios(this.IDPrincipal);
                    }
                }
                else
                {
                    drTrabajo = this.oEntregaNE.GetEntrega(IDPrincipal);

                    if (!pPropio)
                    {
                        lstEquiposYaSeleccionados = this.oEntregaNE.GetEquipamientos(this.IDPrincipal);
                    }
                    else
                    {
                        lstEquiposYaSeleccionados = this.oEntregaNE.GetEquipamientosPropios(this.IDPrincipal);
                    }
                }

                string idsEquiposYaSelecionados = "";
                string idsInventario = "";

                // The inventory centres become a clause, which only the pPropio filter uses. For
                // example, ids 4 and 7 give " AND IdObjCentro IN (4,7)", and no centres give an
                // empty string.
                int[] idsCentroInventario = oCentroNE.GetInventariosSustitucion().AsEnumerable().Select(ci => ci.IdObjeto).ToArray();
                idsInventario = string.Join(",", idsCentroInventario);

                if (idsInventario != "")
                {
                    idsInventario = " AND IdObjCentro IN (" + idsInventario + ")";
                }

                if (lstEquiposYaSeleccionados != null)
                {
                    // Equipment already on the record is excluded. For example, ids 12 and 15 give
                    // " AND IdObjeto not IN (12,15)"; an empty list adds nothing.
                    var idsEquiposYaSeleccionadosEntero = lstEquiposYaSeleccionados.AsEnumerable().Select(er => er.Field<int>("IdObjeto")).ToArray();

                    idsEquiposYaSelecionados = string.Join(",", idsEquiposYaSeleccionadosEntero);

                    if (idsEquiposYaSelecionados != "")
                    {
                        idsEquiposYaSelecionados = " AND IdObjeto not IN (" + idsEquiposYaSelecionados + ")";
                    }
                }

                // When the record exists, its Codigo is logged through ControlActividad before the
                // list opens.
                if (drTrabajo != null)
                {
                    ControlActividad.RegistrarTrabajandoAutomatico(oActivity, drTrabajo.Field<string>("Codigo"));
                }

                Intent oEquipamientosIntent = new Intent(oActivity.BaseContext, typeof(ListadoEquiposRecogidaEntrega));

                var columnas = new List<string>();
                var columnasAlias = new List<string>();
                string idsTipoEquipamientos = "";

                ConfTipoEq oConfTipoEqDef = null;

                List<ConfTipoEq> oListConfTipoEq = null;

                List<TipoEquipamiento> oListaTiposEquipamiento = new List<TipoEquipamiento>();

                var oTipoEquipamientoPadre = oTipoEquipamientoNE.GetByID(oRecogidaEntrega.Field<int>("IdObjTipoEquipamiento").ToString());

                // For a type with SistemaHeredable equal to 1, its child types marked esGeneral=0
                // and esVisibleAppAndroid=1 are listed, and a leading "TipoEquipamiento" column
                // tells them apart. Attributes come from the parent type.
                if (oTipoEquipamientoPadre.SistemaHeredable == 1)
                {
                    columnas.Add("TipoEquipamiento");
                    columnasAlias.Add("Tipo de Equipamiento");

                    var oLstTiposEquipamiento = oTipoEquipamientoNE.GetAll("esGeneral=0 AND esVisibleAppAndroid=1 AND IdObjTipoEquipamiento_Padre=" + oTipoEquipamientoPadre.IdObjeto.ToString());

                    foreach (TipoEquipamiento oConfTipoEq in oLstTiposEquipamiento)
                    {
                        oListaTiposEquipamiento.Add(oConfTipoEq);
                    }

                    oConfTipoEqDef = oConfTipoEqNE.GetAtributoPorDefecto(oTipoEquipamientoPadre);
                    oListConfTipoEq = oConfTipoEqNE.GetAll(oTipoEquipamientoPadre);
                }
                else
                {
                    // Otherwise only the type itself is listed. If it has no default attribute,
                    // its parent is looked up, and the parent's attributes and default are used
                    // when that parent is heritable.
                    oListaTiposEquipamiento.Add(oTipoEquipamientoPadre);
                    oListConfTipoEq = oConfTipoEqNE.GetAll(oTipoEquipamientoPadre);
                    oConfTipoEqDef = oConfTipoEqNE.GetAtributoPorDefecto(oTipoEquipamientoPadre);

                    if (oConfTipoEqDef == null)
                    {
                        var oTipoEquipamiento = oTipoEquipamientoNE.GetByID(oTipoEquipamientoPadre.IdObjTipoEquipamiento_Padre.ToString());

                        if (oTipoEquipamiento.SistemaHeredable == 1)
                        {
                            oConfTipoEqDef = oConfTipoEqNE.GetAtributoPorDefecto(oTipoEquipamiento);
                            oListConfTipoEq = oConfTipoEqNE.GetAll(oTipoEquipamiento);
                        }
                    }
                }

                // Builds a comma list of type ids, for example "3,8,9", for the IN clause of the
                // filter.
                foreach (TipoEquipamiento oConfTipoEq in oListaTiposEquipamiento)
                {
                    if (idsTipoEquipamientos == "")
                    {
                        idsTipoEquipamientos = oConfTipoEq.IdObjeto.ToString();
                    }
                    else
                    {
                        idsTipoEquipamientos = idsTipoEquipamientos + "," + oConfTipoEq.IdObjeto.ToString();
                    }
                }

                // Columns and aliases are added in the same order, so index i of columnas matches
                // index i of columnasAlias. This includes the leading TipoEquipamiento pair added
                // above.
                foreach (ConfTipoEq oConfTipoEq in oListConfTipoEq)
                {
                    columnas.Add(oConfTipoEq.NombreAtributo);
                }

                foreach (ConfTipoEq oConfTipoEq in oListConfTipoEq)
                {
                    // A non-empty alias is lower-cased and passed through UpperCaseFirst; an empty
                    // alias falls back to the attribute name.
                    if (oConfTipoEq.Alias != "")
                    {
                        columnasAlias.Add(oConfTipoEq.Alias.ToLower().UpperCaseFirst());
                    }
                    else
                    {
                        columnasAlias.Add(oConfTipoEq.NombreAtributo);
                    }
                }

                // Own equipment is not limited to the current centre, only to the inventory
                // centres. IdAlmacen is pIdAlmacen for recogida and -1 for entrega. Other
                // equipment is limited to oCentro.
                if (pPropio)
                {
                    oEquipamientosIntent.PutExtra("Filtro", "ExcluirRevision=0 AND Activo=1 AND IdObjTipoEquipamiento IN (" + idsTipoEquipamientos + ")" + idsEquiposYaSelecionados + idsInventario);

                    if (tipoTrabajo == 1)
                    {
                        oEquipamientosIntent.PutExtra("IdAlmacen", pIdAlmacen);
                    }
                    else
                    {
                        oEquipamientosIntent.PutExtra("IdAlmacen", -1);
                    }
                }
                else
                {
                    oEquipamientosIntent.PutExtra("Filtro", "ExcluirRevision=0 AND Activo=1 AND IdObjCentro=" + oCentro.IdObjeto + " And IdObjTipoEquipamiento IN (" + idsTipoEquipamientos + ") " + idsEquiposYaSelecionados);
                }

                // The list is sorted by the default attribute found above.
                oEquipamientosIntent.PutExtra("Orden", oConfTipoEqDef.NombreAtributo + " ASC");
                oEquipamientosIntent.PutExtra("Titulo", "Seleccione uno o mas equipos para agregar");
                // The title and idTipoEquipamiento come from the class field oTipoEquipamiento,
                // and IdCentro from oCentro, not from the row passed in.
                oEquipamientosIntent.PutExtra("TituloBarra", oTipoEquipamiento.Descripcion);
                oEquipamientosIntent.PutExtra("IdLayoutBoton", Resource.Drawable.seltodoayadir);
                oEquipamientosIntent.PutExtra("idTipoEquipamiento", oTipoEquipamiento.IdObjeto);
                oEquipamientosIntent.PutExtra("IdCentro", oCentro.IdObjeto);
                oEquipamientosIntent.PutExtra("MensajeConfirmacion", "Esta seguro que quiere agregar los equipos seleccionados");
                oEquipamientosIntent.PutStringArrayListExtra("Columnas", columnas);
                oEquipamientosIntent.PutStringArrayListExtra("ColumnasAlias", columnasAlias);

                // AccionReturn names what the result should trigger back in the caller.
                oEquipamientosIntent.PutExtra("AccionReturn", "actualizarequipos");

                oEquipamientosIntent.AddFlags(ActivityFlags.SingleTop);
                oEquipamientosIntent.AddFlags(ActivityFlags.BroughtToFront);
                oEquipamientosIntent.AddFlags(ActivityFlags.ClearTop);

                // Request codes set the four cases apart: 2001 for recogida, 2002 for recogida own
                // equipment, 2003 for entrega, and 2004 for entrega own equipment.
                if (tipoTrabajo == 1)
                {
                    if (!pPropio)
                    {
                        oActivity.StartActivityForResult(oEquipamientosIntent, 2001);
                    }
                    else
                    {
                        oActivity.StartActivityForResult(oEquipamientosIntent, 2002);
                    }
                }
                else
                {
                    if (!pPropio)
                    {
                        oActivity.StartActivityForResult(oEquipamientosIntent, 2003);
                    }
                    else
                    {
                        oActivity.StartActivityForResult(oEquipamientosIntent, 2004);
                    }
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Lets equipment be added only when estadoTaller is 4. The default of 4 means the recogida
        /// branch always proceeds. For entrega, when GetEntrega returns a row, the state is read
        /// from the oRecogidaEntrega field, and any value other than 4 shows a message instead.
        /// </summary>
        public void ClickAgregarEquipos(object sender, EventArgs ev)
        {
            try
            {
                int estadoTaller = 4;

                if (tipoTrabajo == 1)
                {
                    var rRecog = oRecogidaNE.GetRecogida(IDPrincipal);
                }
                else
                {
                    DataRow oEntrega = oEntregaNE.GetEntrega(IDPrincipal);

                    if (oEntrega != null)
                    {
                        estadoTaller = (int)oRecogidaEntrega["IdObjEstadoTaller"];
                    }
                }

                if (estadoTaller == 4)
                {
                    // Passes false, the same flag value AgregarEquipos uses for the non-own list.
                    SeleccionarAlmacenAgregar(false);
                }
                else
                {
                    Consola.MostrarMensaje("No se puede realizar el trabajo de entrega hasta que se complete el trabajo en taller. Verifique que el mismo se encuentra cerrado o los datos estan sincronizados con el dispositivo", "", 0, true, false, false, false);
                }
            }
            catch (Exception ex)
            {}
        }

        /// <summary>
        /// Fills the search-field spinner with each entry's Alias, or its NombreAtributo when the
        /// alias is empty. Items are inserted in list order at positions 0, 1, 2…, so a spinner
        /// position matches a list index. A null list leaves the spinner empty with position 0
        /// selected.
        /// </summary>
        private void CargarComboDialogConfTipoEq(List<ConfTipoEq> pListaValores, Dialog dialogConfTipoEq)
        {
            try
            {
                ArrayAdapter listAdapter = new ArrayAdapter<string>(oActivity, Resource.Layout.spinner_default_text);
                var itemp = 0;
                var itempd = 0;

                if (pListaValores != null)
                {
                    foreach (var item in pListaValores)
                    {
                        if (item.Alias != "")
                        {
                            listAdapter.Insert(item.Alias.ToString(), itemp);
                        }
                        else
                        {
                            listAdapter.Insert(item.NombreAtributo.ToString(), itemp);
                        }

                        // When several entries have DefectoBusqueda equal to 1, the last one wins,
                        // because each match overwrites itempd.
                        if (item.DefectoBusqueda == 1)
                        {
                            itempd = itemp;
                        }

                        itemp++;
                    }
                }

                listAdapter.SetDropDownViewResource(global::Android.Resource.Layout.SimpleSpinnerDropDownItem);
                var spinner = dialogConfTipoEq.FindViewById<Spinner>(Resource.Id.spnTipoBusqueda);
                spinner.Adapter = listAdapter;
                spinner.SetSelection(itempd);
                spinner.ItemSelected += (sender, e) =>
                {
                };
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Uses the same workshop-state gate as ClickAgregarEquipos. It then asks which attribute
        /// the scanned code should be matched against, and starts a ZXing SCAN intent with request
        /// code 0. The chosen entry is kept in oCampoBusqueda, and its attribute name in
        /// strAtributoBusqueda, for whatever handles the scan result.
        /// </summary>
        public void ClickAgregarEquiposCodigoBarras(object sender, EventArgs ev)
        {
            try
            {
                int estadoTaller = 4;

                if (tipoTrabajo == 1)
                {
                    var rRecog = oRecogidaNE.GetRecogida(IDPrincipal);
                }
                else
                {
                    DataRow oEntrega = oEntregaNE.GetEntrega(IDPrincipal);

                    if (oEntrega != null)
                    {
                        estadoTaller = (int)oRecogidaEntrega["IdObjEstadoTaller"];
                    }
                }

                if (estadoTaller == 4)
                {
                    var dialogTipoBusqueda = new TelratorDialog(oActivity, (int)TelratorDialog.TipoDialogo.Cualquiera);
                    dialogTipoBusqueda.SetTitle("Seleccione el campo de busqueda");
                    dialogTipoBusqueda.SetCancelable(true);
                    dialogTipoBusqueda.SetContentView(Resource.Layout.selecbusquedacb);

                    TipoEquipamiento oTipoEquipamientoPadre = null;

                    List<ConfTipoEq> oLista = null;

                    // The search attributes come from the parent type when it exists and has
                    // SistemaHeredable equal to 1; otherwise they come from oTipoEquipamiento
                    // itself.
                    if (oTipoEquipamiento.IdObjTipoEquipamiento_Padre != 0)
                    {
                        oTipoEquipamientoPadre = oTipoEquipamientoNE.GetByID(oTipoEquipamiento.IdObjTipoEquipamiento_Padre.ToString(), true);

                        if (oTipoEquipamientoPadre.SistemaHeredable == 1)
                        {
                            oLista = oConfTipoEqNE.GetAll(oTipoEquipamientoPadre, true);
                        }
                        else
                        {
                            oLista = oConfTipoEqNE.GetAll(oTipoEquipamiento, true);
                        }
                    }
                    else
                    {
                        oLista = oConfTipoEqNE.GetAll(oTipoEquipamiento, true);
                    }

                    // With an empty list the spinner is left unloaded, and Aceptar skips its main
                    // block.
                    if (oLista.Count > 0)
                    {
                        CargarComboDialogConfTipoEq(oLista, dialogTipoBusqueda);
                    }

                    dialogTipoBusqueda.FindViewById<Button>(Resource.Id.btnAceptar).Click += (a, b) =>
                    {
                        try
                        {
                            Spinner spinner = dialogTipoBusqueda.FindViewById<Spinner>(Resource.Id.spnTipoBusqueda);
                            string selectedItem = spinner.SelectedItem.ToString();
                            // The spinner's item id is used as an index into oLista; this works
                            // because CargarComboDialogConfTipoEq inserted the items in list
                            // order.
                            int selectedItemId = (int)spinner.SelectedItemId;

                            if (oLista.Count > 0)
                            {
                                ConfTipoEq oConfTipoEq = (ConfTipoEq)oLista[selectedItemId];

                                // A non-empty NombreAtributo replaces the shown label as the
                                // attribute to search by.
                                if (oConfTipoEq.NombreAtributo != "")
                                {
                                    selectedItem = oConfTipoEq.NombreAtributo;
                                }

                                oCampoBusqueda = oConfTipoEq;
                                dialogTipoBusqueda.Dismiss();

                                try
                                {
                                    Intent intent = null;
                                    try
                                    {
                                        // The scan is aimed first at Global.PaqueteBarcode2. If
                                        // starting it throws, the same intent is retried with
                                        // Global.PaqueteBarcode.
                                        intent = new Intent("com.google.zxing.client.android.SCAN");
                                        intent.SetPackage(Global.PaqueteBarcode2);
                                        // Set before each launch so the result handler for request
                                        // code 0 knows which attribute the code refers to.
                                        strAtributoBusqueda = selectedItem;
                                        oActivity.StartActivityForResult(intent, 0);
                                    }
                                    catch (System.Exception exp2)
                                    {
                                        try
                                        {
                                            intent.SetPackage(Global.PaqueteBarcode);
                                            strAtributoBusqueda = selectedItem;
                                            oActivity.StartActivityForResult(intent, 0);
                                        }
                                        catch (System.Exception exp3)
                                        {
                                            // When both packages fail, the first failure is passed
                                            // up to the catch below, which tells the user the
                                            // scanner app is not installed correctly.
                                            throw exp2;
                                        }
                                    }
                                }
                                catch (System.Exception ex2)
                                {
                                    Consola.MostrarMensaje("No se ha instalado correctamente la aplicación necesaria para lectura de códigos de barra", "", 0, true, false, false, false);
                                }
                            }
                        }
                        catch (Exception exp)
                        {
                            // Other errors inside Aceptar are reported with their message and the
                            // name of the method that raised them.
                            Consola.MostrarError(exp.Message, exp.TargetSite.Name.ToString(), "");
                        }
                    };

                    dialogTipoBusqueda.FindViewById<Button>(Resource.Id.btnCancelar).Click += (a, b) =>
                    {
                        dialogTipoBusqueda.Dismiss();
                    };

                    dialogTipoBusqueda.Show();
                }
                else
                {
                    Consola.MostrarMensaje("No se puede realizar el trabajo de entrega hasta que se complete el trabajo en taller. Verifique que el mismo se encuentra cerrado o los datos estan sincronizados con el dispositivo", "", 0, true, false, false, false);
                }
            }
            catch (Exception ex)
            {}
        }
    }
}
