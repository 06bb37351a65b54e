/*
 * Shows the detail screen of one revision: a custom action bar with its code, order number,
 * customer reference and centre, an options menu for time entry and exiting the app, and a context
 * menu that filters the equipment list by zone, equipment set or state. Slow work such as fetching
 * a viewer URL or updating equipment counters runs on Task.Factory with tokenTask, and the result
 * returns to the main thread through RunOnUiThread. Rotation is fixed while that work runs and
 * released afterwards. Sending local data goes through the
 * DataProvider.UpdateSincroClienteServidor calls, which are skipped while the timer sync or
 * another save is running. The zone and set filters are kept in two places, the
 * intZona/intConjunto fields and the adapter's ZonaFiltro/Conjuntofiltro, and both are set before
 * every ActualizarLista call.
 */
using Android.App;
using Android.Content;
using Android.OS;
using Android.Util;
using Android.Views;
using Android.Widget;
using Entidades;
using Negocio;
using System;
using System.Collections.Generic;
using System.Data;
using System.Threading.Tasks;
using AlertDialog = Android.App.AlertDialog;
using static Android.Provider.Settings;
using Android.Locations;
using Android.Graphics;
using Xamarin.Essentials;

namespace aaaaaaaaaaaaaa
{
    public partial class DetalleRevision : Activity
    {
        /// <summary>
        /// Asks the sync service for a URL for the linked object in pSyncprivoLor, then opens it in
        /// VisorWeb with request code 4000, so the viewer's result comes back to this activity
        /// under that code. The service call runs on a worker task. The continuation removes the
        /// progress bar and then either starts the viewer or shows the error text.
        /// </summary>
        public void AbrirPedidoAlbaranVentas(SyncprivoLor pSyncprivoLor)
        {
            // Written by the worker task and read in the continuation, which only starts after the
            // task ends. An empty value means the service call did not throw.
            string mensaje_error = "";
            IniciarTarea();
            // Locks rotation for the whole operation. The lock is released in the continuation's
            // finally block, so it is released even when starting the viewer throws.
            Global.FijarRotacion(this);
            string strUrl = "";
            CrearProgressBar("Telrator", "Se encontro un pedido vinculado al trabajo, por favor espere...", 0, false, false);
            Task.Factory.StartNew(() =>
            {
                try
                {
                    // Pauses the GPS sync timer only for the length of the service call. The
                    // finally block turns it back on, so a thrown exception does not leave it off.
                    SincroTimerGPS.Activado = false;
                    // Passes the object id and linked class from pSyncprivoLor, together with the
                    // fixed operation name and two empty strings.
                    strUrl = Sincronizacion.SyncroServiceCliente.GetUrlprivoLor(pSyncprivoLor.IdObjTelrator, pSyncprivoLor.ClaseVinculada, "ven_sel_lineas_pasar_albaran", pSyncprivoLor.IdObjprivoLor, "", "");
                    SincroTimerGPS.Activado = true;
                }
                catch (Exception ex)
                {
                    mensaje_error = ex.Message;
                }
                finally
                {
                    SincroTimerGPS.Activado = true;
                }
            }, tokenTask).ContinueWith(task =>
            {
                // ContinueWith is given no options, so this runs whether the task finished, failed
                // or was cancelled. Views and activity starts must happen on the main thread,
                // which is why the work is wrapped in RunOnUiThread.
                RunOnUiThread(() =>
                {
                    FinalizarProgressBar();
                    try
                    {
                        if (mensaje_error == "")
                        {
                            // A null URL means there is nothing to open: only the progress bar is
                            // removed and no viewer starts.
                            if (strUrl != null)
                            {
                                Intent intentError = new Intent(this, typeof(VisorWeb));
                                intentError.PutExtra("url", strUrl);
                                intentError.PutExtra("titulo", "TELRATOR - Pasar pedido a Albaran");
                                // BroughtToFront lets an already running viewer come forward
                                // instead of stacking another copy of it.
                                intentError.AddFlags(ActivityFlags.BroughtToFront);
                                StartActivityForResult(intentError, 4000);
                            }
                        }
                        else
                        {
                            // Shows the exception message caught on the worker thread.
                            Consola.MostrarMensaje(mensaje_error);
                        }
                    }
                    catch (Exception ex)
                    {
                        Consola.WriteLine(ex.ToString());
                    }
                    finally
                    {
                        Global.QuitarFijacionRotacion(this);
                    }
                });
            });
        }

        /// <summary>
        /// Sends local changes through UpdateSincroClienteServidor2 while
        /// DataProvider.SincronizarAlSalirRevision is forced to true, and puts the caller's value
        /// back on both the normal path and the exception path. Returns false without syncing when
        /// SincroTimer.Proceso is set. Also returns false when the call throws; in that case the
        /// message is kept in the mensaje field.
        /// </summary>
        private bool ActualizarRevisiones()
        {
            // Saved so the flag can be restored after the forced sync.
            bool vlSA = DataProvider.SincronizarAlSalirRevision;
            double latitud = 0;
            double longitud = 0;
            try
            {
                DataProvider.SincronizarAlSalirRevision = true;
                // PermitirGuardar is turned on here and is not turned back off by this method.
                Data.DataService.PermitirGuardar = true;
                bool vProximaSincro = false;
                bool guardado = false;
                // While the timer sync is running no call is made, and guardado stays false.
                if (!SincroTimer.Proceso)
                {
                    string mensaje_error = "";
                    string mensaje_server = "";
                    DateTimeOffset? ProximaSincro = null;
                    // The ref arguments receive the next sync time, coordinates and messages into
                    // locals that are dropped afterwards. Only the boolean result reaches the
                    // caller.
                    guardado = DataProvider.UpdateSincroClienteServidor2("", 0, ref ProximaSincro, ref vProximaSincro, false, ref latitud, ref longitud, ref mensaje_error, ref mensaje_server);
                }
                DataProvider.SincronizarAlSalirRevision = vlSA;
                return guardado;
            }
            catch (Exception ex)
            {
                // Restored on the exception path too, so a failed sync does not leave the
                // exit-sync flag stuck on true.
                DataProvider.SincronizarAlSalirRevision = vlSA;
                mensaje = ex.Message;
                return false;
            }
        }


        /// <summary>
        /// Makes a long press on a row do the same as tapping that row's imgVerEquipo icon, by
        /// calling the icon's click handler. If the row has no such view, FindViewById returns null
        /// and the resulting exception is swallowed. The rotation lock is released in either case.
        /// </summary>
        private void LongClick(AdapterView.ItemLongClickEventArgs e)
        {
            try
            {
                e.View.FindViewById<ImageView>(Resource.Id.imgVerEquipo).PerformClick();
            }
            catch (Exception)
            {

            }
            finally
            {
                Global.QuitarFijacionRotacion(this);
            }
        }

        /// <summary>
        /// Reloads the screen with the "Recargada" extra set to "1" on the current Intent. When
        /// intCantSincCompletas is above 1, OnCreate runs again on this same instance. Otherwise
        /// the adapter is cleared, the activity finishes, and a new instance starts from the same
        /// Intent with request code 1000. The zone filter calls this when "Todas las zonas" is
        /// chosen.
        /// </summary>
        private void RestartActivity()
        {
            if (intCantSincCompletas > 1)
            {
                // The extra is set on this activity's own Intent, so the repeated OnCreate sees
                // it.
                Intent.PutExtra("Recargada", "1");
                OnCreate(null);
            }
            else
            {
                if (oAdapter != null)
                {
                    oAdapter.Clear();
                }
                // The new instance is started after Finish, from the finishing activity and with
                // the same Intent object, so the extras set here are carried over.
                Finish();
                Intent.PutExtra("Recargada", "1");
                StartActivityForResult(Intent, 1000);
            }
        }

        /// <summary>
        /// Reloads the revision by its code and sets the result intent that the calling screen
        /// receives: id, code, state, equipment count and the "restaurar" echo. The state is worked
        /// out as 0 open, 1 pre-closed, 2 closed, or 3 when the revision is open and EstadoAvance
        /// is 1. Only open revisions (state 0 or 3) first update the equipment counters on a worker
        /// task. All exceptions are swallowed, and no result is set in that case.
        /// </summary>
        private void SetearParametrosActualizarLista()
        {
            int estadorevision;
            try
            {
                // The reloaded revision replaces the field. If it comes back null, the method sets
                // no result.
                oRevision = oRevisionPlanificadaNE.GetByCodigo(oRevision.Codigo, true);
                estadorevision = 0;
                if (oRevision != null)
                {
                    if (oRevision.PreCerrado == 1)
                    {
                        estadorevision = 1;
                    }

                    // Closed is checked after pre-closed, so a revision flagged both ways ends as
                    // 2. For example, PreCerrado 1 and Cerrado 1 gives 1 first and then 2.
                    if (oRevision.Cerrado == 1)
                    {
                        estadorevision = 2;
                    }

                    // This tests the state before the EstadoAvance step, so state 3 still takes
                    // the background update path. For example, PreCerrado 0, Cerrado 0 and
                    // EstadoAvance 1 gives state 3, the counters are updated, and the result is
                    // set afterwards.
                    if (estadorevision == 0)
                    {
                        if (oRevision.EstadoAvance == 1)
                        {
                            estadorevision = 3;
                        }


                        IniciarTarea();

                        CrearProgressBar("Actualizando estado de revision...", "Por favor espere.", 0, false, false);

                        // The counter update uses the oListZonasFinal field, not the local list of
                        // the same name in OnContextItemSelected.
                        Task.Factory.StartNew(() =>
                        {
                            Global.ActualizarContadorEquipos(oRevision, oListZonasFinal);
                        }, tokenTask).ContinueWith(task =>
                        {
                            // The result intent is built only after the counter update has run, so
                            // TotalEquipos is read after that update.
                            RunOnUiThread(() =>
                            {
                                try
                                {
                                    Intent intent = new Intent();
                                    intent.PutExtra("idRevisionEditada", oRevision.IdObjeto);
                                    intent.PutExtra("CodigoRevisionActualizar", oRevision.Codigo);
                                    intent.PutExtra("estado", estadorevision);
                                    intent.PutExtra("CantEquipos", oRevision.TotalEquipos);
                                    // Echoes the "restaurada" extra of the Intent that started
                                    // this activity, or 0 when that extra is missing.
                                    intent.PutExtra("restaurar", Intent.GetIntExtra("restaurada", 0));
                                    SetResult(Result.Ok, intent);
                                }
                                catch (Exception) { }
                                finally
                                {
                                    // Runs in finally, so the progress bar is removed even when
                                    // building the result throws.
                                    FinalizarProgressBar();
                                }
                            });
                        }, tokenTask);

                    }
                    else
                    {
                        // Closed and pre-closed revisions need no counter update, so the same
                        // result extras are set straight away.
                        Intent intent = new Intent();
                        intent.PutExtra("idRevisionEditada", oRevision.IdObjeto);
                        intent.PutExtra("CodigoRevisionActualizar", oRevision.Codigo);
                        intent.PutExtra("estado", estadorevision);
                        intent.PutExtra("CantEquipos", oRevision.TotalEquipos);
                        intent.PutExtra("restaurar", Intent.GetIntExtra("restaurada", 0));
                        SetResult(Result.Ok, intent);
                    }
                }
            }
            catch (Exception)
            {

            }
        }

        /// <summary>
        /// Sends pending changes through UpdateSincroClienteServidor with its last argument set to
        /// true. Returns false without sending while a save is already marked by guardando, while
        /// the timer sync runs, or while Global._guardando_local is set. On both the success and
        /// the exception path, guardando is cleared and the GPS timer is switched back on. An
        /// exception is logged and then thrown again to the caller.
        /// </summary>
        public bool Guardar()
        {
            try
            {
                SincroTimerGPS.Activado = false;
                double latitud = 0;
                double longitud = 0;
                bool guardado = false;
                bool vProximaSincro = false;
                // Any one of the three flags skips the call, and guardado stays false.
                if (!guardando && !SincroTimer.Proceso && !Global._guardando_local)
                {
                    // Marks this save as running, so a second call made while the server call is
                    // in progress returns false.
                    guardando = true;
                    string mensaje_error = "";
                    string mensaje_server = "";
                    DateTimeOffset? ProximaSincro = null;
                    guardado = DataProvider.UpdateSincroClienteServidor("", 0, ref ProximaSincro, ref vProximaSincro, false, ref latitud, ref longitud, ref mensaje_error, ref mensaje_server, true);
                }
                guardando = false;
                // Turns the GPS sync timer back on after it was paused at the start of the method.
                SincroTimerGPS.Activado = true;
                return guardado;
            }
            catch (Exception ex)
            {
                Consola.WriteLine("Error al guardar " + ex.ToString());
                guardando = false;
                // Switched back on before rethrowing, so a failed save does not leave GPS sync
                // stopped.
                SincroTimerGPS.Activado = true;
                throw ex;                
            }
        }

        /// <summary>
        /// Runs only when the SDK level is above 10. It hides the standard action bar parts and
        /// shows the TituloRevision layout in their place: the code, an optional order number, an
        /// optional customer reference, the centre and a back icon. Any exception is swallowed, and
        /// the screen keeps whatever bar state it had reached.
        /// </summary>
        public void configureActionBar()
        {
            if (Convert.ToInt32(Android.OS.Build.VERSION.SdkInt) > 10)
            {
                try
                {
                    var actionBar = ActionBar;

                    actionBar.SetDisplayHomeAsUpEnabled(false);
                    actionBar.SetDisplayShowHomeEnabled(false);
                    actionBar.SetHomeButtonEnabled(false);
                    actionBar.SetDisplayShowTitleEnabled(false);
                    actionBar.SetDisplayShowCustomEnabled(true);
                    actionBar.SetBackgroundDrawable(this.Resources.GetDrawable(Resource.Drawable.NavBarBackground));

                    View view = LayoutInflater.Inflate(Resource.Layout.TituloRevision, null);
                    TextView txtTipoEq = view.FindViewById<TextView>(Resource.Id.txTituloRevision);
                    TextView txtReferenciaPedido = view.FindViewById<TextView>(Resource.Id.txReferencPedido);

                    string Codigo = oRevision.Codigo;

                    // In corrective or installation mode the title shows the loaded corrective
                    // action row's code instead of the revision code. If that row is null, the
                    // revision code is kept.
                    if (_bModoEquiposCorrectivo || _bModoEquiposInstalacion)
                    {
                        if (drAccionCorrectiva != null)
                        {
                            Codigo = drAccionCorrectiva.Field<string>("Codigo");
                        }
                    }

                    // An empty OrdenSAP or "0" shows only the code. Otherwise the order number is
                    // appended, labelled "Job:" when oMasterMindConfig is set and "O. Sap:"
                    // otherwise. For example, code "R1", OrdenSAP "77" and no config gives "R1  O.
                    // Sap:77".
                    if (string.IsNullOrEmpty(oRevision.OrdenSAP) || oRevision.OrdenSAP == "0")
                    {
                        txtTipoEq.Text = Codigo;
                    }
                    else
                    {
                        if (oMasterMindConfig == null)
                        {
                            txtTipoEq.Text = Codigo + "  O. Sap:" + oRevision.OrdenSAP;
                        } else {
                            txtTipoEq.Text = Codigo + "  Job: " + oRevision.OrdenSAP;
                        }
                        // The longer title is shrunk to 10 dip. On devices under 6 inches the size
                        // check below later sets it to 12 dip.
                        txtTipoEq.SetTextSize(ComplexUnitType.Dip, 10);
                    }

                    // The reference view may not be present in the layout, hence the null check. A
                    // blank reference hides the line instead of showing an empty label.
                    if (txtReferenciaPedido != null)
                    {
                        txtReferenciaPedido.Visibility = ViewStates.Visible;
                        if (!string.IsNullOrEmpty(oRevision.ReferenciaExterna))
                        {
                            txtReferenciaPedido.Text = "Ref. Cliente: " + oRevision.ReferenciaExterna;
                        }
                        else
                        {
                            txtReferenciaPedido.Visibility = ViewStates.Gone;
                        }
                    }

                    TextView txtCliente = (TextView)view.FindViewById(Resource.Id.txCentro);
                    txtCliente.Text = oRevision.Centro.Codigo + " - " + oRevision.Centro.Descripcion;
                    // si el dispositivo es menor que 6 pulgadas modifica el tamaño de texto
                    if (UIHelper.DeviceSize < 6)
                    {
                        // Both the centre line and the title get 12 dip. This overrides the 10 dip
                        // set for titles that carry an order number.
                        txtCliente.SetTextSize(ComplexUnitType.Dip, 12);
                        txtTipoEq.SetTextSize(ComplexUnitType.Dip, 12);
                    }
                    ImageView ImgBtnHome = (ImageView)view.FindViewById(Resource.Id.imbAtrasTituloCabecera);
                    ImgBtnHome.Touch += new EventHandler<View.TouchEventArgs>(Global.TouchIconHighLight);
                    // The back icon records an automatic stop only outside the corrective and
                    // installation modes. It then sets the caller's result, disposes the activity
                    // and finishes it. In corrective mode the result is replaced by one that
                    // carries only "restaurar", which overwrites the result
                    // SetearParametrosActualizarLista set synchronously.
                    ImgBtnHome.Click += delegate
                    {
                        if (!_bModoEquiposInstalacion && !_bModoEquiposCorrectivo)
                        {
                            ControlActividad.RegistrarParadaAutomatico(this);
                        }
                        SetearParametrosActualizarLista();
                        Dispose();

                        if (_bModoEquiposCorrectivo)
                        {
                            Intent intent = new Intent();
                            intent.PutExtra("restaurar", Intent.GetIntExtra("restaurada", 0));
                            SetResult(Result.Ok, intent);
                        }
                        if (oAdapter != null)
                        {
                            oAdapter.Clear();
                        }
                        Finish();
                    };
                    View root = Window.DecorView;
                    // Looks up the platform's "action_bar" view id by name. Java reflection then
                    // sets the private mContentHeight field, declared on the container's
                    // superclass, to 90. If the field is not found, the exception is ignored and
                    // the default height stays.
                    int resId = Resources.GetIdentifier("action_bar", "id", "android");
                    ViewGroup container = (ViewGroup)root.FindViewById(resId);
                    try
                    {
                        //Get the container's height field
                        Java.Lang.Reflect.Field heightField = container.Class.Superclass.GetDeclaredField("mContentHeight");
                        heightField.Accessible = true;
                        heightField.Set(container, 90);
                    }
                    catch (Exception)
                    {
                    }
                    // WrapContent for both sizes lets the custom title size itself to its text.
                    actionBar.SetCustomView(view, new ActionBar.LayoutParams(ViewGroup.LayoutParams.WrapContent, ViewGroup.LayoutParams.WrapContent));

                    actionBar.Show();
                    // Above SDK 19 the custom view's parent is cast to Toolbar, and its content
                    // insets are set to zero so the title starts at the left edge. If the parent
                    // is not a Toolbar, the outer catch swallows the error.
                    if (System.Convert.ToInt32(Android.OS.Build.VERSION.SdkInt) > 19)
                    {
                        Toolbar parent = (Toolbar)view.Parent;
                        parent.SetContentInsetsAbsolute(0, 0);
                    }

                }
                catch (Exception)
                {

                }
            }
        }
        /////////////////////////////////////////////////////////////////
        // MENU
        /////////////////////////////////////////////////////////////////
        public override bool OnCreateOptionsMenu(IMenu menu)
        {
            // The menu items are reached by position: index 0 (exit) is hidden, index 1 is set up
            // by ControlActividad, and index 2 is disabled. Reordering
            // Resource.Menu.DetalleRevision changes which items these calls affect. The menu is
            // stored in oMenuConfig and passed to UIHelper.Init.
            try
            {
                MenuInflater.Inflate(Resource.Menu.DetalleRevision, menu);

                oMenuConfig = menu;
                UIHelper.Init(this, oMenuConfig);
                // ocultar el boton salir
                menu.GetItem(0).SetVisible(false);
                // Setear mostrar o no mostra el botòn tiempo
                ControlActividad.ConfigurarEstadoInicial(menu.GetItem(1));
                menu.GetItem(2).SetEnabled(false);
                return true;
            }
            catch (Exception ex)
            {
                Consola.MostrarMensaje(ex.Message.ToString(), "TELRATOR", 0, true, false, false, false);
                return false;
            }
        }

        /// <summary>
        /// itemTiempo opens the ControlActividad time entry, either for the revision or, in
        /// corrective and installation modes, for the corrective action row. itemSalir asks for
        /// confirmation and then shuts the app down. Any other item goes to the base class. Both
        /// handled items return true.
        /// </summary>
        public override bool OnOptionsItemSelected(IMenuItem item)
        {
            Dialog dialogConfirmacion;
            switch (item.ItemId)
            {
                // Cierre o Tiempos
                case Resource.Id.itemTiempo:
                    if (!_bModoEquiposInstalacion && !_bModoEquiposCorrectivo)
                    {
                        // muestra la ventana para ingresar las horas de cierre
                        // Crear atributos
                        List<RevisionPlanificadaTecnico> aListaRevisiones = new List<RevisionPlanificadaTecnico>();
                        // A closed or pre-closed revision is left out of the list, so
                        // ControlActividad receives an empty revision list but still gets the
                        // centre.
                        if (oRevision.Cerrado == 0 && oRevision.PreCerrado == 0)
                        {
                            aListaRevisiones.Add(oRevision);
                        }

                        List<Centro> aListaCentros = new List<Centro>();
                        aListaCentros.Add(oRevision.Centro);

                        ControlActividad oControlActividad = new ControlActividad(this, item as IMenuItem, oRevision, aListaCentros, aListaRevisiones);
                    }
                    else
                    {
                        // muestra la ventana para ingresar las horas de cierre
                        // Crear atributos
                        DataRow dr = oAccionCorrectivaNE.GetAccionCorrectiva(oRevision.IdObjeto);
                        // The corrective action row is loaded by the revision's IdObjeto. The
                        // centre is then fetched from the row's IdObjCentro and not taken from
                        // oRevision.
                        Int32 intTipoOrdenTrabajo = dr.Field<Int32>("tipoOrdenTrabajo");
                        Int32 IdObjCentro = dr.Field<Int32>("IdObjCentro");
                        int estado = 0;
                        // A null IdObjEstadoCorrectivo counts as state 0. A row in state 3 or 4 is
                        // left out of the list handed to ControlActividad.
                        if (dr["IdObjEstadoCorrectivo"] != DBNull.Value)
                        {
                            estado = (int)dr["IdObjEstadoCorrectivo"];
                        }
                        List<DataRow> lstCorrectivo = new List<DataRow>();
                        if (estado != 3 && estado != 4)
                        {
                            lstCorrectivo.Add(dr);
                        }
                        Centro oCentro = oCentroNE.GetByID(IdObjCentro.ToString());
                        List<Centro> aListaCentros = new List<Centro>();
                        aListaCentros.Add(oCentro);
                        // Installation orders put the list in the sixth constructor argument, and
                        // every other type puts it in the seventh, so the order type chooses which
                        // parameter receives the rows.
                        if (intTipoOrdenTrabajo == (int)(TipoOrdenTrabajoCorrectivo.Instalacion))
                        {
                            ControlActividad oControlActividad = new ControlActividad(this, item as IMenuItem, dr, aListaCentros, null, lstCorrectivo,null,null,null,null,null);
                        }
                        else
                        {

                            ControlActividad oControlActividad = new ControlActividad(this, item as IMenuItem, dr, aListaCentros, null, null, lstCorrectivo,null,null,null,null);
                        }
                    }
                    break;
                // Menu Salir
                case Resource.Id.itemSalir:
                    try
                    {
                        // This reuses the password-change dialog layout. btnConexionOk and
                        // btnCancelarCambioPass are the buttons defined in that layout.
                        dialogConfirmacion = new TelratorDialog(this);
                        dialogConfirmacion.SetTitle("Salir de Telrator");
                        dialogConfirmacion.SetCancelable(true);
                        dialogConfirmacion.SetContentView(Resource.Layout.DialogoCambioContraseña);

                        TextView txtMensaje = (TextView)dialogConfirmacion.FindViewById(Resource.Id.textView22);
                        txtMensaje.Text = "¿Seguro quiere salir de la aplicación?";

                        Button btnAceptarCambioPass = (Button)dialogConfirmacion.FindViewById(Resource.Id.btnConexionOk);
                        // On confirm: record an automatic stop, close the dialog, stop the
                        // background service (a failure there is ignored), dispose this activity
                        // and Global, finish, and finally kill the app's own process.
                        btnAceptarCambioPass.Click += delegate
                        {
                            try
                            {
                                ControlActividad.RegistrarParadaAutomatico(this);
                                dialogConfirmacion.Dismiss();
                                try
                                {
                                    Intent intent = Global.GetItentService(this);
                                    StopService(intent);
                                }
                                catch (Exception) { }
                                this.Dispose();
                                Global.Dispose();
                                Finish();
                                Android.OS.Process.KillProcess(Android.OS.Process.MyPid());
                            }
                            catch (Exception)
                            {
                            }
                        };

                        Button btnCancelarCambioPass = (Button)dialogConfirmacion.FindViewById(Resource.Id.btnCancelarCambioPass);
                        btnCancelarCambioPass.Click += delegate
                        {
                            dialogConfirmacion.Dismiss();
                        };
                        dialogConfirmacion.Show();
                    }
                    catch (Exception ex)
                    {
                        // Errors while building the dialog are shown together with the throwing
                        // method's name and source.
                        Consola.MostrarError(ex.Message, ex.TargetSite.Name + " en " + ex.Source, "");
                    }
                    break;
                default:
                    return base.OnOptionsItemSelected(item);
            }
            return true;
        }

        /////////////////////////////////////////////////////////////////
        // CONTEXT MENU
        /////////////////////////////////////////////////////////////////
        public override void OnCreateContextMenu(IContextMenu menu, View v, IContextMenuContextMenuInfo menuInfo)
        {
            // Adds two filter entries. OnContextItemSelected matches them by their title text, so
            // these strings must stay the same as its case labels.
            try
            {
                base.OnCreateContextMenu(menu, v, menuInfo);
                menu.SetHeaderTitle("Filtrar por");
                menu.SetHeaderIcon(Resource.Drawable.filtroSP);
                menu.Add("Zona");
                menu.Add("Conjunto de equipos");
            }
            catch (Exception ex)
            {
                Consola.MostrarMensaje(ex.Message.ToString(), "TELRATOR", 0, true, false, false, false);
            }
        }

        /// <summary>
        /// Dispatches on the chosen item's title text. Each choice opens a dialog, and confirming
        /// it stores the filter in intZona/intConjunto and in the adapter's
        /// ZonaFiltro/Conjuntofiltro before calling ActualizarLista. The zone and set filters
        /// exclude each other: setting one resets the other to 0. Exceptions show an error and
        /// return false.
        /// </summary>
        public override bool OnContextItemSelected(IMenuItem item)
        {
            // This local shadows the oListZonasFinal field. The zone dialog fills and reads only
            // the local.
            List<Zona> oListZonasFinal;
            Spinner spComboZonas;
            Dialog dialogZona;
            ArrayAdapter spinnerZonasArrayAdapter;
            Android.App.Dialog dialogEstadoRevision;
            Spinner spComboEstado;
            ArrayAdapter spinnerEstadosArrayAdapter;
            try
            {
                string strTituloMenu = item.TitleFormatted.ToString();
                switch (strTituloMenu)
                {
                    case "Zona":
                        // Las zonas de las revisiones son las que se van a selecionar
                        // buscar las zonas que no estan en las revisiones seleccionadas
                        dialogZona = new TelratorDialog(this);
                        dialogZona.SetTitle("Seleccione la zona");
                        dialogZona.SetCancelable(true);
                        // Usar la misma interfaz que el grupo del detalle
                        dialogZona.SetContentView(Resource.Layout.DialogoDetalleRevisionCorrectivo);

                        // Cargar el combobox con el layout
                        spComboZonas = (Spinner)dialogZona.FindViewById(Resource.Id.cmDetalleRevision);
                        spinnerZonasArrayAdapter = new ArrayAdapter<string>(this, Resource.Layout.spinner_white);

                        // Cargo las zonas de la revision seleccionada
                        oListZonasFinal = new List<Zona>();

                        // Takes the centre's zones sorted by description and keeps a zone only
                        // when at least one zone-detail row matches the revision code, centre,
                        // planned date (UTC short date) and that zone. Single quotes in the code
                        // are doubled before being placed in the filter text.
                        foreach (Zona item1 in oZonaNE.GetAll("IdObjCentro=" + oRevision.Centro.IdObjeto.ToString(), "descripcion ASC"))
                        {
                            if (oZonaDetalleRevisionNE.GetCount("CodigoRevision='" + (oRevision.Codigo ?? "").Replace("'", "''") + "' AND IdObjCentro=" + oRevision.Centro.IdObjeto.ToString() + " AND FechaPrevista='" + oRevision.FechaPrevista.ToUniversalTime().ToShortDateString2() + "' AND IdObjCentro=" + oRevision.Centro.IdObjeto.ToString() + " AND IdObjZona=" + item1.IdObjeto.ToString()) > 0)
                            {
                                oListZonasFinal.Add(item1);
                            }
                        }

                        // Agrego la opción TODAS en la primer posición del combo
                        Zona oZonaTodas = new Zona();
                        // The pseudo-zone with id 0 goes at index 0. With it there, spinner
                        // position N is always oListZonasFinal[N].
                        oZonaTodas.IdObjeto = 0;
                        oZonaTodas.Descripcion = "Todas las zonas";
                        oListZonasFinal.Insert(0, oZonaTodas);

                        int i = 0;
                        foreach (Zona Z in oListZonasFinal)
                        {
                            // Inserting each entry at i keeps the adapter in the same order as the
                            // list.
                            spinnerZonasArrayAdapter.Insert(Z.Descripcion.ToString(), i);
                            i++;
                        }

                        spinnerZonasArrayAdapter.SetDropDownViewResource(Resource.Layout.spinner_dropdown);
                        spComboZonas.Adapter = spinnerZonasArrayAdapter;

                        dialogZona.Show();
                        Button btnGuardar = (Button)dialogZona.FindViewById(Resource.Id.btnAceptarDetalleRevision);
                        if (btnGuardar != null)
                            btnGuardar.Click += delegate
                            {
                                try
                                {
                                    // The spinner position is used directly as the list index,
                                    // which depends on the one-to-one order built above.
                                    Zona oZona = oListZonasFinal[spComboZonas.SelectedItemPosition];
                                    if (oZona != null)
                                    {
                                        // Id 0 ("Todas las zonas") becomes -1, which reloads the
                                        // activity through RestartActivity instead of filtering.
                                        // For example, picking a zone with id 12 sets intConjunto
                                        // to 0 and ZonaFiltro to 12, and the list is filtered to
                                        // that zone.
                                        intZona = oZona.IdObjeto;
                                        if (intZona == 0)
                                            intZona = -1;

                                        if (intZona != -1)
                                        {
                                            intConjunto = 0;
                                            oAdapter.Conjuntofiltro = 0;
                                            oAdapter.ZonaFiltro = intZona;

                                            oAdapter.ActualizarLista(oRevision, intZona, intConjunto, true);
                                        }
                                        else
                                        {
                                            RestartActivity();
                                        }
                                    }
                                }
                                catch (Exception ex)
                                {
                                    Consola.MostrarError(ex.Message, ex.TargetSite.Name, "");
                                }
                                // The dialog closes on success and after an error alike.
                                dialogZona.Dismiss();
                            };

                        Button btnCancelarZona = (Button)dialogZona.FindViewById(Resource.Id.btnAgregarDetalleCancelar);
                        if (btnCancelarZona != null)
                            btnCancelarZona.Click += delegate
                            {
                                dialogZona.Dismiss();
                            };
                        break;
                    case "Conjunto de equipos":
                        try
                        {
                            // Opens the search-type dialog with the zone option hidden. It offers
                            // scanning, typing a set code, or picking a set from a list.
                            Dialog dialogTipoBusqueda = new TelratorDialog(this);
                            dialogTipoBusqueda.SetTitle("Seleccione tipo de busqueda");
                            dialogTipoBusqueda.SetCancelable(true);
                            dialogTipoBusqueda.SetContentView(Resource.Layout.DialogoTipoBusqueda);
                            dialogTipoBusqueda.Show();

                            dialogTipoBusqueda.FindViewById(Resource.Id.rbFiltroZona).Visibility = ViewStates.Gone;
                            dialogTipoBusqueda.FindViewById(Resource.Id.rbFiltroConjunto).Visibility = ViewStates.Visible;

                            Button btnDialogTipoBusquedaAceptar = (Button)dialogTipoBusqueda.FindViewById(Resource.Id.btnDialogTipoBusquedaAceptar);
                            btnDialogTipoBusquedaAceptar.Click += delegate
                            {
                                // Starts the SCAN intent limited to Global.PaqueteBarcode2 with
                                // request code 0, so the scanned value arrives in this activity's
                                // activity-result callback. Before starting, strAtributoBusqueda
                                // is cleared, or set to "$GlobalSearch$" when bBusquedaGlobal is
                                // true.
                                if (((RadioButton)dialogTipoBusqueda.FindViewById(Resource.Id.rbScanner)).Checked)
                                {
                                    dialogTipoBusqueda.Dismiss();
                                    strAtributoBusqueda = "";
                                    try
                                    {
                                        Intent intent = null;
                                        try
                                        {
                                            intent = new Intent("com.google.zxing.client.android.SCAN");
                                            intent.SetPackage(Global.PaqueteBarcode2);
                                            if (bBusquedaGlobal)
                                            {
                                                strAtributoBusqueda = "$GlobalSearch$";
                                            }
                                            StartActivityForResult(intent, 0);
                                        }
                                        catch (Exception exxx)
                                        {
                                            try
                                            {
                                                // If the first package cannot be started, the same
                                                // intent is tried with Global.PaqueteBarcode. If
                                                // that also fails, the first exception is thrown
                                                // again, and the outer catch tells the user the
                                                // barcode app is not installed properly.
                                                intent.SetPackage(Global.PaqueteBarcode);
                                                StartActivityForResult(intent, 0);
                                            }
                                            catch (Exception)
                                            {
                                                throw exxx;
                                            }
                                        }
                                    }
                                    catch (Exception)
                                    {
                                        Consola.MostrarMensaje("No se ha instalado correctamente la aplicación necesaria para lectura de códigos de barra");
                                    }
                                }

                                if (((RadioButton)dialogTipoBusqueda.FindViewById(Resource.Id.rbCodigoManual)).Checked)
                                {
                                    dialogTipoBusqueda.Dismiss();
                                    // simular buscar por codigo con barcode scanner
                                    Dialog dialogTexto = new TelratorDialog(this);
                                    // Set the title
                                    dialogTexto.SetTitle("Buscar equipo por codigo de conjunto");
                                    // Make it cancelable
                                    dialogTexto.SetCancelable(true);
                                    // Set the content view
                                    dialogTexto.SetContentView(Resource.Layout.DialogoTextoConfirmacion);
                                    TextView txtTextoDialogo = (TextView)dialogTexto.FindViewById(Resource.Id.txtTextoDialogoConfirmacion);

                                    dialogTexto.Show();
                                    Button btnGuardarCodigo = (Button)dialogTexto.FindViewById(Resource.Id.btnAceptarCodigo);
                                    btnGuardarCodigo.Click += delegate
                                    {
                                        try
                                        {
                                            TextView edCodigo = (TextView)dialogTexto.FindViewById(Resource.Id.txtDialogoTextoConfirmacion);
                                            // An empty code does nothing and leaves the dialog
                                            // open. Otherwise the trimmed code is looked up among
                                            // the revision centre's sets.
                                            if (edCodigo.Text != "")
                                            {
                                                GrupoEquipamiento oGrupoEquipamiento = oGrupoEquipamientoNE.GetByCodigo(edCodigo.Text.Trim(), oRevision.IdObjCentro);
                                                if (oGrupoEquipamiento != null)
                                                {
                                                    // A found set clears the zone filter and filters the
                                                    // list by that set's id. An unknown code shows a
                                                    // message and closes the dialog.
                                                    intZona = 0;
                                                    intConjunto = oGrupoEquipamiento.IdObjeto;

                                                    oAdapter.Conjuntofiltro = intConjunto;
                                                    oAdapter.ZonaFiltro = 0;

                                                    oAdapter.ActualizarLista(oRevision, intZona, intConjunto, true);
                                                    dialogTexto.Dismiss();
                                                }
                                                else
                                                {
                                                    Consola.MostrarMensaje("El código de conjunto no se encuentra", "TELRATOR", 0, true, false, false, false);
                                                    dialogTexto.Dismiss();
                                                }
                                            }
                                        }
                                        catch (Exception ex)
                                        {
                                            Consola.MostrarError(ex.Message, ex.TargetSite.Name + " en " + ex.Source, "");
                                        }
                                    };

                                    Button btnCancelarCodigo = (Button)dialogTexto.FindViewById(Resource.Id.btnCancelarCodigo);
                                    btnCancelarCodigo.Click += delegate
                                    {
                                        dialogTexto.Dismiss();
                                    };
                                }
                                if (((RadioButton)dialogTipoBusqueda.FindViewById(Resource.Id.rbFiltroConjunto)).Checked)
                                {
                                    dialogTipoBusqueda.Dismiss();
                                    // simular buscar por codigo con barcode scanner
                                    Dialog dialogConjuntos = new TelratorDialog(this);
                                    // Set the title
                                    dialogConjuntos.SetTitle("Buscar equipo por conjunto");
                                    // Make it cancelable
                                    dialogConjuntos.SetCancelable(true);
                                    // Set the content view
                                    dialogConjuntos.SetContentView(Resource.Layout.DialogoDetalleRevisionCorrectivo);

                                    // Cargar el combobox con el layout
                                    Spinner spComboConjuntos = (Spinner)dialogConjuntos.FindViewById(Resource.Id.cmDetalleRevision);

                                    GrupoEquipamiento oGrupoEquipamiento=null;

                                    // Loads the centre's sets sorted by description into the
                                    // spinner with the "Conjuntos" label. The ItemSelected handler
                                    // keeps the current choice in the local oGrupoEquipamiento,
                                    // which the accept button then reads.
                                    List<GrupoEquipamiento> oListaConjuntos = oGrupoEquipamientoNE.GetAll("IdObjCentro=" + oRevision.IdObjCentro.ToString(), "Descripcion ASC"); UIHelper.CargarComboLista<GrupoEquipamiento>("Conjuntos", spComboConjuntos, oListaConjuntos, "Descripcion");
                                    spComboConjuntos.SetSelection(0);
                                    spComboConjuntos.ItemSelected += (sender2, e2) =>
                                    {
                                        try
                                        {
                                            // Id 0 is the empty row: no set is selected.
                                            // Otherwise the spinner item id, less that row, is
                                            // the index into oListaConjuntos.
                                            if (e2.Id > 0)
                                                oGrupoEquipamiento = oListaConjuntos[(int)e2.Id - 1];
                                            else
                                                oGrupoEquipamiento = null;
                                        }
                                        catch (Exception)
                                        {

                                        }
                                    };
                                    dialogConjuntos.Show();

                                    Button btnGuardarZona = (Button)dialogConjuntos.FindViewById(Resource.Id.btnAceptarDetalleRevision);
                                    if (btnGuardarZona != null)
                                        btnGuardarZona.Click += delegate
                                        {
                                            try
                                            {
                                                // When no set is chosen a message is shown, but the
                                                // dialog still closes, because Dismiss follows the
                                                // try block.
                                                if (oGrupoEquipamiento != null)
                                                {
                                                    intZona = 0;
                                                    intConjunto = oGrupoEquipamiento.IdObjeto;

                                                    oAdapter.Conjuntofiltro = intConjunto;
                                                    oAdapter.ZonaFiltro = intZona;

                                                    oAdapter.ActualizarLista(oRevision, intZona, intConjunto, true);
                                                    dialogConjuntos.Dismiss();
                                                }
                                                else
                                                {
                                                    Consola.MostrarMensaje("Seleccione un conjuunto", "TELRATOR", 0, true, false, false, false);
                                                }
                                            }
                                            catch (Exception ex)
                                            {
                                                Consola.MostrarError(ex.Message, ex.TargetSite.Name, "");
                                            }
                                            dialogConjuntos.Dismiss();
                                        };

                                    Button btnCancelarZona = (Button)dialogConjuntos.FindViewById(Resource.Id.btnAgregarDetalleCancelar);
                                    if (btnCancelarZona != null)
                                        btnCancelarZona.Click += delegate
                                        {
                                            dialogConjuntos.Dismiss();
                                        };
                                }
                            };
                            Button btnCancelarTipoBusqueda = (Button)dialogTipoBusqueda.FindViewById(Resource.Id.btnDialogTipoBusquedaCancelar);
                            btnCancelarTipoBusqueda.Click += delegate
                            {
                                dialogTipoBusqueda.Dismiss();
                            };
                        }
                        catch (Exception ex)
                        {
                            Consola.MostrarError(ex.Message, ex.TargetSite.Name + " en " + ex.Source, "");
                        }
                        break;
                    case "Estado de revision":
                        try
                        {
                            // Offers a fixed list of states. The current zone and set filters are
                            // passed on unchanged together with the chosen state.
                            dialogEstadoRevision = new TelratorDialog(this);
                            dialogEstadoRevision.SetTitle("Seleccione el estado");

                            dialogEstadoRevision.SetCancelable(true);
                            dialogEstadoRevision.SetContentView(Resource.Layout.DialogoDetalleRevisionCorrectivo);

                            spComboEstado = (Spinner)dialogEstadoRevision.FindViewById(Resource.Id.cmDetalleRevision);
                            // Cargo la lista que contendra el combobox
                            spinnerEstadosArrayAdapter = new ArrayAdapter<string>(this, Resource.Layout.spinner_white);

                            // Agrego la opción TODAS en la primer posición del combo
                            spinnerEstadosArrayAdapter.Insert("Todos", 0);
                            spinnerEstadosArrayAdapter.Insert("Sin Comenzar", 1);
                            spinnerEstadosArrayAdapter.Insert("En Proceso", 2);
                            spinnerEstadosArrayAdapter.Insert("Completado", 3);

                            spinnerEstadosArrayAdapter.SetDropDownViewResource(Resource.Layout.spinner_dropdown);
                            spComboEstado.Adapter = spinnerEstadosArrayAdapter;
                            dialogEstadoRevision.Show();
                            Button btnGuardarEstado = (Button)dialogEstadoRevision.FindViewById(Resource.Id.btnAceptarDetalleRevision);
                            if (btnGuardarEstado != null)
                                btnGuardarEstado.Click += delegate
                                {
                                    try
                                    {
                                        string strEstado = (string)spComboEstado.SelectedItem;
                                        if (strEstado == "Todos")
                                        {
                                            strEstado = "";
                                        }
                                        oAdapter.ActualizarLista(oRevision, intZona, intConjunto, true, 0, 0, strEstado);
                                    }
                                    catch (Exception ex)
                                    {
                                        Consola.MostrarError(ex.Message, ex.TargetSite.Name, "");
                                    }
                                    dialogEstadoRevision.Dismiss();
                                };

                            Button btnCancelarEstado = (Button)dialogEstadoRevision.FindViewById(Resource.Id.btnAgregarDetalleCancelar);
                            if (btnCancelarEstado != null)
                                btnCancelarEstado.Click += delegate
                                {
                                    dialogEstadoRevision.Dismiss();
                                };

                        }
                        catch (Exception ex)
                        {
                            Consola.MostrarError(ex.Message, ex.TargetSite.Name + " en " + ex.Source, "");
                        }
                        break;
                    default:
                        // Titles that match no case are handed to the base class.
                        return base.OnOptionsItemSelected(item);
                }

                return true;
            }
            catch (Exception ex)
            {
                // Any exception that escapes a case shows an error and returns false, meaning the
                // selection was not handled.
                Consola.MostrarError(ex.Message, ex.TargetSite.Name + " en " + ex.Source, "");
                return false;
            }
        }
    }
}
