/*
 * Event handlers for the controls of a revision screen. They search for equipment by barcode
 * scanner or typed value, apply an attribute value to a chosen equipment type, take a photo on a
 * worker thread, ask for confirmation before marking every equipment as reviewed, and build and
 * show the equipment list. They share the activity's state through this_, chiefly oAdapter,
 * strAtributoBusqueda and the static oTipoEquipoSeleccionado, plus drRecogidaRevision and
 * intEquipoBuscar. CargarAdapter creates the adapter and then runs MostrarListado on the UI
 * thread. MostrarListado is the step that assigns this_.oAdapter, which BuscarEquipoClick reads
 * later.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Threading;
using Android.App;
using Android.Content;
using Android.Graphics;
using Android.Text;
using Android.Views;
using Android.Widget;
using Entidades;
using Negocio;
using Plugin.Media.Abstractions;
using Plugin.FirebaseCrashlytics;

namespace aaaaaaaaaaaaaa
{
    //Pantalla para realizar una revisión
    public partial class RevisionEquipos : Activity
    {
        private sealed partial class Controles
        {
            /// <summary>
            /// Handles the search icon. With search mode 2 it launches the barcode scanner at once.
            /// Otherwise it opens a dialog where the user picks a search attribute and either
            /// barcode or text search. Text search matches the IDs returned by BuscarEquipo against
            /// the equipment shown in the list. The finally block runs as soon as the dialog is
            /// shown, not when the dialog closes, because Show does not block.
            /// </summary>
            internal void BuscarEquipoClick(object sender, EventArgs e)
            {
                try
                {
                    // The icon is disabled for the length of this handler to absorb repeated taps.
                    // The finally block always re-enables it, including on the early return and on
                    // errors.
                    imgBuscarEquipo.Enabled = false;
                    imgBuscarEquipo.Clickable = false;

                    // The text-search handler compares found IDs against this snapshot of the
                    // adapter's list, taken when the icon is tapped.
                    this_.oListaEquipos = this_.oAdapter.GetEquipamientos();

                    // In mode 2 no attribute is chosen, so strAtributoBusqueda is not assigned on
                    // this path. The scan result is delivered to the activity with request code 0.
                    if (Config.getSearchMode() == 2)
                    {
                        try
                        {
                            // The scan intent is first addressed to PaqueteBarcode2. If starting
                            // it throws, the same intent is retried against PaqueteBarcode.
                            Intent intent = null;
                            try
                            {
                                intent = new Intent("com.google.zxing.client.android.SCAN");
                                intent.SetPackage(Global.PaqueteBarcode2);
                                this_.StartActivityForResult(intent, 0);
                            }
                            catch (Exception exPrimario)
                            {
                                try
                                {
                                    intent.SetPackage(Global.PaqueteBarcode);
                                    this_.StartActivityForResult(intent, 0);
                                }
                                catch (Exception)
                                {
                                    // When both packages fail, the first failure is rethrown to
                                    // the surrounding catch, which shows the not-installed message
                                    // instead of the generic one.
                                    throw exPrimario;
                                }
                            }
                        }
                        catch (Exception)
                        {
                            Consola.MostrarMensaje("No se ha instalado correctamente la aplicación necesaria para lectura de códigos de barra", "", 0, true, false, false, false);
                        }
                        // Returning here still runs the finally block, so the icon is re-enabled.
                        return;
                    }

                    // The dialog is not cancelable, so only its accept and cancel buttons dismiss
                    // it.
                    Dialog dialogTipoBusqueda = new TelratorDialog(this_, (int)TelratorDialog.TipoDialogo.Cualquiera);
                    dialogTipoBusqueda.SetTitle("Seleccione tipo de busqueda");
                    dialogTipoBusqueda.SetCancelable(false);
                    dialogTipoBusqueda.SetContentView(Resource.Layout.dialogo_tipo_busqueda_equipo);

                    // When no search attributes exist, the spinner is left unfilled. The accept
                    // handler's own count check then makes it do nothing, and the dialog stays
                    // open until the user cancels.
                    List<ConfTipoEq> oListaAtributosBusqueda = this_.oAdapter.GetAtributosNoRevisablesBusqueda();
                    if (oListaAtributosBusqueda.Count > 0)
                    {
                        this_.CargarComboDialogConfTipoEq(oListaAtributosBusqueda, dialogTipoBusqueda);
                    }

                    ((Button)dialogTipoBusqueda.FindViewById(Resource.Id.btnAceptarBusqueda)).Click += (a, b) =>
                    {
                        try
                        {
                            // The spinner's selected row index is used directly to index the list
                            // fetched again below. The spinner items must therefore be in the same
                            // order as GetAtributosNoRevisablesBusqueda returns them.
                            Spinner spCampos = (Spinner)dialogTipoBusqueda.FindViewById(Resource.Id.spnCombo);
                            string strCampo = spCampos.SelectedItem.ToString();
                            // The spinner text is kept for the dialog title, while strCampo may be
                            // replaced by the attribute's stored name for the query.
                            string strDescripcionCampo = strCampo;
                            int intPosicionCampo = (int)spCampos.SelectedItemId;

                            List<ConfTipoEq> oListaAtributos = this_.oAdapter.GetAtributosNoRevisablesBusqueda();
                            if (oListaAtributos.Count > 0)
                            {
                                ConfTipoEq oConfTipoEq = oListaAtributos[intPosicionCampo];
                                // An empty NombreAtributo keeps the spinner text as the field to
                                // search. For example, with NombreAtributo "" and the selected
                                // item "Serie", the search uses "Serie".
                                if (oConfTipoEq.NombreAtributo != "")
                                {
                                    strCampo = oConfTipoEq.NombreAtributo;
                                }

                                // strAtributoBusqueda is set before each StartActivityForResult
                                // call so that the result handler knows which field the scanned
                                // code refers to. The dialog is dismissed before the scanner is
                                // launched.
                                if (((RadioButton)dialogTipoBusqueda.FindViewById(Resource.Id.rbBusquedaCodigoBarras)).Checked)
                                {
                                    dialogTipoBusqueda.Dismiss();
                                    try
                                    {
                                        Intent intent = null;
                                        try
                                        {
                                            intent = new Intent("com.google.zxing.client.android.SCAN");
                                            intent.SetPackage(Global.PaqueteBarcode2);
                                            this_.strAtributoBusqueda = strCampo;
                                            this_.StartActivityForResult(intent, 0);
                                        }
                                        catch (Exception exPrimario)
                                        {
                                            try
                                            {
                                                intent.SetPackage(Global.PaqueteBarcode);
                                                this_.strAtributoBusqueda = strCampo;
                                                this_.StartActivityForResult(intent, 0);
                                            }
                                            catch (Exception)
                                            {
                                                throw exPrimario;
                                            }
                                        }
                                    }
                                    catch (Exception)
                                    {
                                        Consola.MostrarMensaje("No se ha instalado correctamente la aplicación necesaria para lectura de códigos de barra", "", 0, true, false, false, false);
                                    }
                                }

                                // Text search replaces the choice dialog with a second, cancelable
                                // dialog whose title names the chosen field.
                                if (((RadioButton)dialogTipoBusqueda.FindViewById(Resource.Id.rbBusquedaTexto)).Checked)
                                {
                                    dialogTipoBusqueda.Dismiss();

                                    Dialog dialogTexto = new TelratorDialog(this_, (int)TelratorDialog.TipoDialogo.Cualquiera);
                                    dialogTexto.SetTitle("Buscar equipo por " + strDescripcionCampo);
                                    dialogTexto.SetCancelable(true);
                                    dialogTexto.SetContentView(Resource.Layout.dialogo_valor_busqueda_equipo);

                                    TextView txtValorBusqueda = (TextView)dialogTexto.FindViewById(Resource.Id.txtValorBusqueda);
                                    if (oConfTipoEq != null)
                                    {
                                        // Data types 1 and 2 get a numeric keyboard and type 3
                                        // gets text. Any other value keeps the input type defined
                                        // in the layout.
                                        switch (oConfTipoEq.IdObjTipoDato)
                                        {
                                            case 1:
                                            case 2:
                                                txtValorBusqueda.InputType = InputTypes.ClassNumber;
                                                break;
                                            case 3:
                                                txtValorBusqueda.InputType = InputTypes.ClassText;
                                                break;
                                        }
                                    }

                                    // The dialog is shown before its buttons are wired. This works
                                    // because the handlers only fire on later taps.
                                    dialogTexto.Show();

                                    ((Button)dialogTexto.FindViewById(Resource.Id.btnAceptarBusqueda)).Click += (s, ev) =>
                                    {
                                        TextView txtValor = (TextView)dialogTexto.FindViewById(Resource.Id.txtValorBusqueda);
                                        string strValor = txtValor.Text;

                                        // An empty value does nothing and leaves the dialog open.
                                        if (txtValor.Text != "")
                                        {
                                            // BuscarEquipo is limited to the current equipment
                                            // type and the zone detail's center. It can return
                                            // several IDs or null.
                                            int[] intEquiposEncontrados = this_.oEquipamientoNE.BuscarEquipo(strValor, strCampo, this_.oTipoEquipamiento.IdObjeto, this_.oZonaDetalleRevision.IdObjCentro);
                                            bool bEncontrado = false;
                                            Equipamiento oEquipoEncontrado = null;

                                            // The outer loop is never broken, so when several
                                            // listed equipments match, the last one in list order
                                            // wins. For example, with a snapshot of [5, 9] and
                                            // results {9, 5}, equipment 9 is opened.
                                            foreach (Equipamiento oEq in this_.oListaEquipos)
                                            {
                                                if (intEquiposEncontrados != null)
                                                {
                                                    foreach (int intIdEquipo in intEquiposEncontrados)
                                                    {
                                                        if (oEq.IdObjeto == intIdEquipo)
                                                        {
                                                            oEquipoEncontrado = oEq;
                                                            bEncontrado = true;
                                                            break;
                                                        }
                                                    }
                                                }
                                            }

                                            if (bEncontrado)
                                            {
                                                dialogTexto.Dismiss();

                                                // In normal mode the found equipment is opened for
                                                // review. In installation or corrective mode the
                                                // add-equipment screen opens for its ID instead.
                                                if (!this_._bModoEquiposInstalacion && !this_._bModoEquiposCorrectivo)
                                                {
                                                    this_.oAdapter.EntrarARevisarEquipo(oEquipoEncontrado);
                                                    return;
                                                }

                                                this_.AbrirPantallaAgregarEquipo(null, oEquipoEncontrado.IdObjeto, this_.oTipoEquipamiento);
                                                return;
                                            }

                                            // The text dialog stays open after this message, so
                                            // another value can be tried.
                                            Consola.MostrarMensaje("No se encontro el equipo especificado", "Telrator", 0, true, false, false, false);
                                        }
                                    };

                                    ((Button)dialogTexto.FindViewById(Resource.Id.btnCancelarBusqueda)).Click += (s, ev) =>
                                    {
                                        dialogTexto.Dismiss();
                                    };
                                }
                            }
                        }
                        catch (Exception ex)
                        {
                            // Errors thrown while handling accept are reported with the name of
                            // the method that threw them. The dialog is not dismissed.
                            Consola.MostrarError(ex.Message, ex.TargetSite.Name.ToString(), "");
                        }
                    };

                    ((Button)dialogTipoBusqueda.FindViewById(Resource.Id.btnCancelarBusqueda)).Click += (a, b) =>
                    {
                        dialogTipoBusqueda.Dismiss();
                    };

                    // Show returns immediately, so the finally block below re-enables the icon
                    // while this dialog is still on screen.
                    dialogTipoBusqueda.Show();
                }
                catch (Exception ex)
                {
                    Consola.MostrarMensaje(ex.Message, "Telrator", 0, true, false, false, false);
                }
                finally
                {
                    imgBuscarEquipo.Enabled = true;
                    imgBuscarEquipo.Clickable = true;
                }
            }

            /// <summary>
            /// Applies an attribute value for a revision. The static oTipoEquipoSeleccionado
            /// defaults to the child equipment type. When the system type is heritable, the user
            /// first chooses among its child types that have both a revision and live equipment.
            /// Otherwise the value is applied at once to the default type.
            /// </summary>
            internal void AplicarValorAtributoClick(object sender, EventArgs e)
            {
                try
                {
                    // This assignment happens before any dialog, so the non-heritable branch and
                    // any later reader see the child type unless the dialog replaces it.
                    RevisionEquipos.oTipoEquipoSeleccionado = this_.oTipoEquipamientoHijo;

                    imgAplicarValorAtributo.Enabled = false;
                    imgAplicarValorAtributo.Clickable = false;

                    ControlActividad.RegistrarTrabajandoAutomatico(this_, codigo_revision);

                    if (this_.oTipoEquipamientoSistema.SistemaHeredable == 1)
                    {
                        Dialog dialogTipoEq = new TelratorDialog(this_, (int)TelratorDialog.TipoDialogo.Cualquiera);
                        dialogTipoEq.SetTitle("Seleccione tipo de equipamiento");
                        dialogTipoEq.SetCancelable(false);
                        dialogTipoEq.SetContentView(Resource.Layout.dialogo_tipo_equipamiento_sistema);

                        Spinner spComboValores = (Spinner)dialogTipoEq.FindViewById(Resource.Id.spnCombo);
                        ArrayAdapter<string> adapterTiposEquipamiento = new ArrayAdapter<string>(this_, Resource.Layout.spinner_item_tipo_equipamiento);

                        DataTable dtEquipamientos = this_.oEquipamientoNE.GetDataTable();

                        // Loads child types that are not general, are visible on Android and whose
                        // parent is the current system type, sorted by orden.
                        List<TipoEquipamiento> oListTiposEquipamientosHijos = this_.oTipoEquipamientoNE.GetAll("esGeneral=0 AND esVisibleAppAndroid=1 AND IdObjTipoEquipamiento_Padre=" + this_.oTipoEquipamientoSistema.IdObjeto.ToString(), "orden ASC", 0);
                        List<TipoEquipamiento> oListTiposEquipamientosHijosConRevision = new List<TipoEquipamiento>();

                        foreach (TipoEquipamiento oTipoAux in oListTiposEquipamientosHijos)
                        {
                            // A child type is kept only if a revision exists for the same center,
                            // UTC planned date, periodicity, zone and code, and if the equipment
                            // table has at least one row of that type.
                            if (this_.oRevisionNE.GetRevisionCentroPorIds(this_.oRevisionPlanificada.IdObjCentro, oTipoAux.IdObjeto, this_.oRevisionPlanificada.FechaPrevista.ToUniversalTime(), this_.oRevisionPlanificada.IdObjPeriodicidad, this_.oZonaDetalleRevision.IdObjZona, this_.oRevisionPlanificada.Codigo) != null)
                            {
                                // Detached and deleted rows are skipped, so equipment removed in
                                // memory does not make a type eligible.
                                if (dtEquipamientos.AsEnumerable()
                                    .Where(dataRow => dataRow.RowState != DataRowState.Detached && !(dataRow.RowState == DataRowState.Deleted))
                                    .Where(eq => eq.Field<int>("IdObjTipoEquipamiento").Equals(oTipoAux.IdObjeto))
                                    .Count() > 0)
                                {
                                    oListTiposEquipamientosHijosConRevision.Add(oTipoAux);
                                }
                            }
                        }

                        // Inserting at increasing positions appends the items in list order. The
                        // spinner index therefore matches oListTiposEquipamientosHijosConRevision,
                        // which the accept handler indexes by SelectedItemId.
                        int intPosicion = 0;
                        foreach (TipoEquipamiento oTipo in oListTiposEquipamientosHijosConRevision)
                        {
                            adapterTiposEquipamiento.Insert(oTipo.Descripcion.ToString(), intPosicion);
                            intPosicion++;
                        }

                        adapterTiposEquipamiento.SetDropDownViewResource(Resource.Layout.spinner_desplegable_tipo_equipamiento);
                        spComboValores.Adapter = adapterTiposEquipamiento;

                        dialogTipoEq.Show();

                        Button btnAceptar = (Button)dialogTipoEq.FindViewById(Resource.Id.btnAceptarBusqueda);
                        if (btnAceptar != null)
                        {
                            btnAceptar.Click += (a, b) =>
                            {
                                try
                                {
                                    // With an empty list there is nothing to select, so indexing
                                    // throws. MostrarError reports it and the dialog stays open,
                                    // because Dismiss comes after.
                                    RevisionEquipos.oTipoEquipoSeleccionado = oListTiposEquipamientosHijosConRevision[(int)spComboValores.SelectedItemId];
                                    this_.SeleccionarAtributoAplicarValorRevision(RevisionEquipos.oTipoEquipoSeleccionado);
                                    dialogTipoEq.Dismiss();
                                }
                                catch (Exception ex)
                                {
                                    Consola.MostrarError(ex.Message, ex.TargetSite.Name.ToString(), "");
                                }
                            };
                        }

                        Button btnCancelar = (Button)dialogTipoEq.FindViewById(Resource.Id.btnCancelarBusqueda);
                        if (btnCancelar != null)
                        {
                            btnCancelar.Click += (a, b) =>
                            {
                                dialogTipoEq.Dismiss();
                            };
                        }
                    }
                    else
                    {
                        // This uses the child type assigned at the start of the method.
                        this_.SeleccionarAtributoAplicarValorRevision(RevisionEquipos.oTipoEquipoSeleccionado);
                    }
                }
                catch (Exception ex)
                {
                    Consola.MostrarMensaje(ex.Message, "Telrator", 0, true, false, false, false);
                }
                finally
                {
                    imgAplicarValorAtributo.Enabled = true;
                    imgAplicarValorAtributo.Clickable = true;
                }
            }

            /// <summary>
            /// Resets the photo state flag and runs TomarFoto on a new thread so that the click
            /// returns at once. The catch blocks only see exceptions raised while the thread is
            /// created and started. Anything thrown inside TomarFoto stays on that thread.
            /// </summary>
            internal async void SacarFotoClick(object a, EventArgs b)
            {
                try
                {
                    this_.intSacandoFoto = 0;
                    new Thread(new ThreadStart(TomarFoto)).Start();
                }
                catch (Java.Lang.SecurityException)
                {
                    // A missing camera permission shows this message and then opens the app's
                    // system settings page.
                    Consola.MostrarMensaje("No se puede realizar la operación porque faltan permisos sobre la camara. Verifique desde la sección Ajustes -> Aplicaciones -> Telrator", "Telrator", 0, true, false, false, false);

                    //Abro la pantalla de detalles de la app
                    this_.StartActivity(new Intent(Android.Provider.Settings.ActionApplicationDetailsSettings, Android.Net.Uri.Parse("package:" + Application.Context.PackageName)));
                }
                catch (Exception ex)
                {
                    Consola.MostrarMensaje(ex.Message, "Telrator", 0, true, false, false, false);
                }
            }

            /// <summary>
            /// Captures a rear-camera photo scaled to at most 2000 px per side with quality 40 and
            /// no copy to the album. The result is handed to the UI thread through FotoObservaciones.
            /// </summary>
            internal async void TomarFoto()
            {
                // The FotoObservaciones instance carries this Controles and the photo result to
                // the UI thread. Its fields are cleared first, so a failed capture arrives as
                // nulls.
                FotoObservaciones fotoTomada = new FotoObservaciones();
                fotoTomada.contexto = this;
                fotoTomada.file = null;
                fotoTomada.bitmapData = null;

                try
                {
                    // After this await, execution resumes on a thread without the UI context,
                    // because the method was started on a plain Thread.
                    fotoTomada.file = await Plugin.Media.CrossMedia.Current.TakePhotoAsync(new StoreCameraMediaOptions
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
                catch (Exception ex)
                {
                    // A camera failure is only logged. file stays null, and MostrarDialogoObservaciones still runs on the
                    // UI thread, so it has to handle the null case.
                    Datos.Consola.WriteLine("Error al tomar foto a nivel de sistema:" + ex.Message);
                }

                // Because the code after the await is not on the UI thread, the dialog must be
                // marshalled here with RunOnUiThread.
                this_.RunOnUiThread(fotoTomada.MostrarDialogoObservaciones);
            }

            /// <summary>
            /// Asks for confirmation before marking every equipment as inspected. The yes and no
            /// buttons are wired to ConfirmacionRevisarTodos.Confirmar and .Cancelar, which hold the dialog.
            /// </summary>
            internal void RevisarTodosClick(object sender, EventArgs e)
            {
                try
                {
                    // contexto is set to this Controles so that Confirmar and Cancelar can reach
                    // the screen through it.
                    ConfirmacionRevisarTodos confirmacion = new ConfirmacionRevisarTodos();
                    confirmacion.contexto = this;

                    // Activity is registered before the dialog opens, whatever the user later
                    // answers.
                    ControlActividad.RegistrarTrabajandoAutomatico(this_, codigo_revision);

                    confirmacion.dialogConfirmacion = new TelratorDialog(this_, (int)TelratorDialog.TipoDialogo.Cualquiera);
                    confirmacion.dialogConfirmacion.SetTitle("Telrator");
                    // The dialog is cancelable, so back or an outside tap closes it without
                    // calling Confirmar or Cancelar.
                    confirmacion.dialogConfirmacion.SetCancelable(true);
                    confirmacion.dialogConfirmacion.SetContentView(Resource.Layout.dialogo_confirmacion_si_no);

                    ((TextView)confirmacion.dialogConfirmacion.FindViewById(Resource.Id.txtConfirmacionPregunta)).Text = "¿Seguro quiere pasar a revisados todos los equipos?";

                    ((Button)confirmacion.dialogConfirmacion.FindViewById(Resource.Id.btnConfirmacionSi)).Click += confirmacion.Confirmar;
                    ((Button)confirmacion.dialogConfirmacion.FindViewById(Resource.Id.btnConfirmacionNo)).Click += confirmacion.Cancelar;

                    confirmacion.dialogConfirmacion.Show();
                }
                catch (Exception ex)
                {
                    // The error location combines the name of the method that threw and the
                    // exception's source.
                    Consola.MostrarError(ex.Message, ex.TargetSite.Name.ToString() + " en " + ex.Source.ToString(), "");
                }
            }

            internal void ListarObservacionesClick(object a, EventArgs b)
            {
                // The observations button opens the activity's context menu for itself instead of
                // acting directly.
                this_.OpenContextMenu(btnListarObservaciones);
            }

            /// <summary>
            /// Builds a new list adapter from the screen's current filters and modes. It wires the
            /// collection icon once and subscribes to the adapter's refresh event. It then
            /// schedules MostrarListado on the UI thread, which makes it safe to call from a
            /// background thread.
            /// </summary>
            internal void CargarAdapter()
            {
                this_.adapter = new RevisionListViewAdapter(this_, this_, IdTipoEquipamientoSistema, dFecha, oCentro, this_.oZona, oPeriodicidad, oGrupoEquipamiento, IdTipoEquipamientoHijo, this_.oRevisionPlanificada.IdObjeto, this_.oRevisionPlanificada.Codigo, this_._bModoEquiposInstalacion, this_._bModoEquiposCorrectivo);

                try
                {
                    // HasOnClickListeners is false only until the Click handler below is attached,
                    // so drRecogidaRevision is looked up on the first successful load and kept on
                    // later calls. If GetEquipamientos returns null, nothing is attached and the
                    // next call tries again.
                    if (!imgLeerEquipoRecogida.HasOnClickListeners)
                    {
                        List<Equipamiento> oListaEquiposAdapter = this_.adapter.GetEquipamientos();

                        if (oListaEquiposAdapter != null)
                        {
                            int[] intIdsEquipos = oListaEquiposAdapter.AsEnumerable().Select(eq => eq.IdObjeto).ToArray();

                            // The collection record is searched with the revision code and the IDs
                            // of every listed equipment.
                            drRecogidaRevision = this_.oRecogidaNE.GetRecogidaRevision(this_.oRevisionPlanificada.Codigo, intIdsEquipos);

                            // Removing the touch handler before adding it prevents a second
                            // subscription.
                            imgLeerEquipoRecogida.Touch -= Global.TouchIcon;
                            imgLeerEquipoRecogida.Touch += Global.TouchIcon;
                            imgLeerEquipoRecogida.Click += LeerEquipoRecogidaClick;
                        }
                    }
                }
                catch (Exception ex)
                {
                    // Failures here are only logged and sent to Crashlytics, so the list still
                    // loads without the collection icon.
                    Datos.Consola.WriteLine(ex.Message);
                    CrossFirebaseCrashlytics.Current.RecordException(ex);
                }

                this_.adapter.RefreshEvent -= this_.ActualizarLista;
                // Unsubscribing first keeps a single ActualizarLista subscription, even though the
                // handler is attached to a new adapter each call.
                this_.adapter.RefreshEvent += this_.ActualizarLista;

                this_.RunOnUiThread(MostrarListado);
            }

            /// <summary>
            /// Does nothing until CargarAdapter has found a collection row. Otherwise it loads the
            /// collection by the row's IdObjeto and opens it.
            /// </summary>
            internal void LeerEquipoRecogidaClick(object a, EventArgs b)
            {
                try
                {
                    if (drRecogidaRevision != null)
                    {
                        ListadoRecogidaEntrega<Entidades.Recogida>.EntrarRecogida(this_.oRecogidaNE.GetByID(drRecogidaRevision.Field<int>("IdObjeto").ToString()), this_, true, 1000);
                    }
                }
                catch (Exception ex)
                {
                    Consola.MostrarError(ex.Message, ex.TargetSite.Name.ToString() + " en " + ex.Source.ToString(), "");
                }
            }

            /// <summary>
            /// Runs on the UI thread. Binds the adapter to the ListView, copies the edit and mode
            /// flags, and creates the fixed header. It opens the equipment named in
            /// intEquipoBuscar, if any, and tints the observations button with a count badge. It
            /// finally enables SincroTimer. The progress bar is always closed in finally.
            /// </summary>
            internal void MostrarListado()
            {
                try
                {
                    this_.lstEquipos = (ListView)this_.FindViewById(Resource.Id.lstEquipos);
                    this_.lstEquipos.ViewTreeObserver.GlobalLayout += Global.OnGlobalLayoutWithPosition;

                    // From here on, oAdapter refers to the new adapter, which the search and
                    // attribute handlers read.
                    this_.oAdapter = this_.adapter;
                    this_.oAdapter.Editable = this_.bEditable;
                    this_.oAdapter.ModoEquiposInstalacion = this_._bModoEquiposInstalacion;

                    try
                    {
                        // The collection icon appears only in normal mode, when the config has a
                        // workshop and a collection row was found. Otherwise its visibility is
                        // left as it was.
                        if (!this_._bModoEquiposInstalacion && !this_._bModoEquiposCorrectivo && RevisionEquipos.oConfig.tieneTaller == 1 && drRecogidaRevision != null)
                        {
                            imgLeerEquipoRecogida.Visibility = ViewStates.Visible;
                        }
                    }
                    catch (Exception ex)
                    {
                        Datos.Consola.WriteLine(ex.Message);
                        CrossFirebaseCrashlytics.Current.RecordException(ex);
                    }

                    if (this_.oZonaDetalleRevision != null)
                    {
                        this_.oAdapter.IdDetalleZonaRevision = this_.oZonaDetalleRevision.IdObjeto;
                    }

                    this_.oAdapter.CreateFixedHeader(this_.Window.DecorView);

                    this_.lstEquipos.Adapter = this_.adapter;
                    this_.lstEquipos.ItemClick -= this_.listView_ItemClick;
                    // Each handler is removed before it is added, so repeated loads do not stack
                    // duplicate item-click handlers.
                    this_.lstEquipos.ItemClick += this_.listView_ItemClick;
                    // ItemLongClick is removed before it is added, so the ListView keeps a
                    // single long-click handler across calls to this method.
                    this_.lstEquipos.ItemLongClick -= this_.listView_ItemLongClick;
                    this_.lstEquipos.ItemLongClick += this_.listView_ItemLongClick;

                    this_.oAdapter.NotifyDataSetChanged();

                    // Both loops break on the first match, so intPosicion ends at the first listed
                    // equipment whose ID is in intEquipoBuscar. For example, list IDs [3, 7, 9]
                    // and search {9, 7} give position 1, equipment 7.
                    if (intEquipoBuscar != null && intEquipoBuscar.Length != 0)
                    {
                        List<Equipamiento> oListaEquiposAdapter = this_.adapter.GetEquipamientos();
                        int intPosicion = 0;
                        bool bEncontrado = false;
                        Equipamiento oEquipoEncontrado = null;

                        foreach (Equipamiento oEq in oListaEquiposAdapter)
                        {
                            foreach (int intIdEquipo in intEquipoBuscar)
                            {
                                if (oEq.IdObjeto == intIdEquipo)
                                {
                                    bEncontrado = true;
                                    oEquipoEncontrado = oEq;
                                    break;
                                }
                            }

                            if (bEncontrado)
                            {
                                break;
                            }

                            intPosicion++;
                        }

                        if (bEncontrado)
                        {
                            // The match is selected in the adapter and then opened for review
                            // directly.
                            this_.oAdapter.SetSelectedItem(intPosicion, true, true);

                            if (oEquipoEncontrado != null)
                            {
                                this_.oAdapter.EntrarARevisarEquipo(oEquipoEncontrado);
                            }
                        }
                    }

                    // A selected ID of 0 means nothing is selected, and the observation badge is
                    // then left untouched.
                    int intIdEquipoSeleccionado = this_.oAdapter.GetSeletectId();

                    if (!this_._bModoEquiposInstalacion && !this_._bModoEquiposCorrectivo && intIdEquipoSeleccionado != 0)
                    {
                        // Builds a revision filter. A heritable system covers all revisions of the
                        // system type in this center, zone and period. Otherwise it is the single
                        // revision of the selected equipment.
                        string strFiltroRevisiones = "";

                        try
                        {
                            if (this_.oTipoEquipamientoSistema != null)
                            {
                                if (this_.oTipoEquipamientoSistema.SistemaHeredable == 1)
                                {
                                    if (this_.oRevisionNE != null)
                                    {
                                        int[] intIdsRevisiones = this_.oRevisionNE.GetRevisionesCentroTipoEquipamientoSistema(this_.oRevisionPlanificada.IdObjCentro, this_.oTipoEquipamientoSistema.IdObjeto, this_.oRevisionPlanificada.FechaPrevista, this_.oRevisionPlanificada.IdObjPeriodicidad, this_.oZona.IdObjeto, this_.oRevisionPlanificada.Codigo);

                                        // A null or empty result leaves the filter as "", which
                                        // skips the counts below.
                                        if (intIdsRevisiones != null && intIdsRevisiones.Length != 0)
                                        {
                                            // The IDs are joined with OR inside parentheses. For
                                            // example, {12, 15} gives "(IdObjRevision=12 OR
                                            // IdObjRevision=15)", and a single ID 12 gives
                                            // "(IdObjRevision=12)".
                                            strFiltroRevisiones = "(";
                                            foreach (int intIdRevision in intIdsRevisiones)
                                            {
                                                if (strFiltroRevisiones == "(")
                                                {
                                                    strFiltroRevisiones = strFiltroRevisiones + "IdObjRevision=" + intIdRevision.ToString();
                                                }
                                                else
                                                {
                                                    strFiltroRevisiones = strFiltroRevisiones + " OR IdObjRevision=" + intIdRevision.ToString();
                                                }
                                            }
                                            strFiltroRevisiones += ")";
                                        }
                                    }
                                }
                                else if (intIdEquipoSeleccionado != 0 && this_.oEquipamientoNE != null)
                                {
                                    Equipamiento oEquipoSeleccionado = this_.oEquipamientoNE.GetByID(intIdEquipoSeleccionado.ToString(), false);
                                    int intIdRevisionEquipo = this_.oAdapter.GetIdRevisionEquipamiento(oEquipoSeleccionado);
                                    // For a non-heritable system the filter names the selected
                                    // equipment's revision ID. For example, revision 40 gives
                                    // "IdObjRevision IN (40)".
                                    strFiltroRevisiones = "IdObjRevision IN (" + intIdRevisionEquipo.ToString() + ")";
                                }
                            }
                        }
                        catch (Exception ex)
                        {
                            // On failure the filter keeps whatever it held, possibly empty, and
                            // the count below is skipped when it is empty.
                            Datos.Consola.WriteLine("Error en OnResume RevisionEquipos:" + ex.Message);
                        }

                        Equipamiento oEquipo = this_.oEquipamientoNE.GetByID(intIdEquipoSeleccionado.ToString(), true);

                        // Counting happens only when the selected equipment has a revision and the
                        // filter is not empty. Otherwise the button's tint and badge stay as they
                        // were.
                        if (this_.oAdapter.GetIdRevisionEquipamiento(oEquipo) != 0 && strFiltroRevisiones != "")
                        {
                            // Technician observations are counted only when not tied to an
                            // equipment, meaning the ID is null or 0. Client observations are
                            // counted for every matching revision.
                            int intObservacionesTecnico = this_.oObservacionRevisionTecnicoNE.GetCount("(IdObjEquipamiento is null OR IdObjEquipamiento = 0)  AND " + strFiltroRevisiones);
                            int intObservacionesCliente = this_.oObservacionRevisionClienteNE.GetCount(strFiltroRevisiones);

                            if (intObservacionesTecnico > 0 || intObservacionesCliente > 0)
                            {
                                // Any observation tints the button light blue and shows a badge
                                // with the combined total. For example, 2 technician and 1 client
                                // observation show 3.
                                btnListarObservaciones.SetColorFilter(Color.LightBlue, PorterDuff.Mode.Multiply);
                                Global.CrearBurbujaEnIcono(this_, btnListarObservaciones, intObservacionesTecnico + intObservacionesCliente, 2131165442, 21, 10, 11);
                            }
                            else
                            {
                                // With no observations the tint is cleared.
                                btnListarObservaciones.SetColorFilter(null);
                            }
                        }
                    }

                    // Synchronization is enabled only after the list is fully shown. When an
                    // exception is thrown earlier, this step is skipped.
                    SincroTimer.Activado = true;
                }
                catch (Exception ex)
                {
                    Consola.MostrarError(ex.Message, ex.TargetSite.Name.ToString() + " en " + ex.Source.ToString(), "");
                }
                finally
                {
                    // The progress bar is closed whether or not loading succeeded.
                    this_.FinalizarProgressBar();
                }
            }
        }
    }
}
