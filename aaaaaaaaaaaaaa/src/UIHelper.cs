/*
 * Gathers shared Android UI and connectivity helpers in one static class whose fields hold
 * process-wide state: the current activity, the open progress dialog, the toolbar menu, a single
 * search dialog and the connectivity receiver. Init stores the activity and menu, and it must run
 * before any helper that reads _activity, such as the search dialogs, dialog sizing,
 * CargarComboLista, FocusCampo and SeleccionarFecha. The three search dialogs share dialogBuscar
 * and let the user pick a record through a SearchAdapter. After a pick they reload the whole list,
 * refill the spinner through CargarComboLista and select the pick with SeleccionarItemCombo. The
 * connectivity checks probe the network, set DataProvider's disconnected flag and switch the
 * menu's wifi icon, while static events pass spinner, date and search results back to the screens
 * that subscribed.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using Android.Graphics.Drawables;
using Android.Widget;
using FlatUI;
using Android.Graphics;
using Negocio;
using Entidades;
using Datos;
using System.Net;
using System.Net.NetworkInformation;
using System.Threading.Tasks;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Linq;
using System.Net.Mail;
using Netsockets = System.Net.Sockets;
using Android.Views;
using Android.Views.InputMethods;
using Android.Content;
using Android.Locations;
using Android.Util;
using Android.Runtime;
using Android.App;
using Android.Net;

namespace aaaaaaaaaaaaaa
{
    public static partial class UIHelper
    {

        /// <summary>
        /// The one progress dialog that can be open at a time. CrearProgressBar replaces it,
        /// AvanzarProgressBar moves it forward, and FinalizarProgressBar or CancelarProgreso close
        /// it and set it back to null, which turns later advances into no-ops.
        /// </summary>
        private static ProgressDialog _progressDialog = null;
        /// <summary>
        /// The activity that every _activity-based helper draws on for context, window metrics and
        /// resources. Init sets it, and isConnectedWifi overwrites it with its own argument. While
        /// it is null, those helpers throw, and most of them swallow the exception silently.
        /// </summary>
        public static Activity _activity = null;
        /// <summary>
        /// Receiver for connectivity broadcasts. Null means monitoring is off.
        /// StartMonitorConnection creates and registers it only while it is null, and Stop
        /// unregisters it and clears it so monitoring can be started again.
        /// </summary>
        private static NetworkStatusBroadcastReceiver _broadcastReceiver = null;
        /// <summary>
        /// Menu whose wifi item shows the connection state. The code reads item 0 on the login
        /// screen and item 2 on every other screen, so screens must keep that item order.
        /// </summary>
        private static IMenu oMenu;

        /// <summary>
        /// Raised only by CancelarProgreso, after the progress dialog's button has closed that
        /// dialog. Because it is private, it can only be subscribed from inside this class.
        /// </summary>
        private static event ClickButtonEventHandler ClickButtonEvent;
        /// <summary>
        /// Raised by the ItemSelected handlers that CargarComboListaString attaches, with the
        /// spinner as sender. Because the event is static, its subscribers stay attached across
        /// screens until ResetComboEvents clears them.
        /// </summary>
        public static event SelectItemComboHandler SelectItemComboEvent;
        /// <summary>
        /// Raised when the save button of SeleccionarFecha is pressed. It carries the TextView that
        /// was filled in, the chosen date and the caller's tipo value.
        /// </summary>
        public static event SelectFechaHandler SelectFechaEvent;
        /// <summary>
        /// Raised from BuscarCentro with the centro list it reloaded after a pick, so a screen can
        /// keep its own copy in step with the spinner.
        /// </summary>
        public static event BuscarCentroUpdate BuscarCentroUpdateEvent;
        /// <summary>
        /// Raised from BuscarCliente with the client list it reloaded after a pick, before that
        /// list is loaded into the spinner.
        /// </summary>
        public static event BuscarClienteUpdate BuscarClienteUpdateEvent;
        public delegate void ClickButtonEventHandler(object sender, EventArgs e);
        public delegate void SelectItemComboHandler(object sender, SelectItemComboEventArgs e);
        public delegate void SelectFechaHandler(object sender, SelectFechaEventArgs e);
        public delegate void BuscarCentroUpdate(List<Centro> pListaCentros);
        public delegate void BuscarClienteUpdate(List<Cliente> pListaClientes);

        /// <summary>
        /// Progress step counter for the percentage mode. CrearProgressBar and FinalizarProgressBar
        /// reset it to 1, and AvanzarProgressBar increases it by one after each step.
        /// </summary>
        private static int indice = 1;
        /// <summary>
        /// Number of steps expected in percentage mode, taken from pMax. AvanzarProgressBar divides
        /// by it, so it must be positive whenever percentages are used.
        /// </summary>
        private static int total = 0;
        /// <summary>
        /// Selects the progress mode. When true, the bar runs from 0 to 100 by percentage of total;
        /// when false, it moves by one unit per step up to pMax.
        /// </summary>
        private static bool b_usar_porcentaje = false;
        /// <summary>
        /// Guard against overlapping runs of isConnectedWifi. It is set while a check runs, and a
        /// call that arrives during that time returns true without probing anything.
        /// </summary>
        private static bool verificando_conexion = false;
        /// <summary>
        /// Screen diagonal in inches, computed by getScreenSize from pixels and density. It can
        /// also be set directly through DeviceSize.
        /// </summary>
        private static double dSizeDevice = 0;
        private static SearchAdapter oBuscarAdapterCentro = null;
        private static SearchAdapter oBuscarAdapterArea = null;
        /// <summary>
        /// The single search dialog that BuscarCliente, BuscarCentro and BuscarArea share. While it
        /// is not null, a call to any of the three does nothing. Both the selection handler and the
        /// cancel button set it back to null.
        /// </summary>
        private static TelratorDialogCustom dialogBuscar = null;
        /// <summary>
        /// Holds the ItemSelected handler that CargarComboListaString last attached to each
        /// Spinner, so a reload can detach the old handler first. Its keys are held weakly, so the
        /// table does not keep a discarded spinner alive.
        /// </summary>
        private static readonly ConditionalWeakTable<Spinner, EventHandler<AdapterView.ItemSelectedEventArgs>> oHandlersComboString = new ConditionalWeakTable<Spinner, EventHandler<AdapterView.ItemSelectedEventArgs>>();
        #region DIALOGOS USUARIOS



        /// <summary>
        /// Static events keep their subscribers across activities. Setting the event to null drops
        /// every subscriber, including those of other screens, so a screen should subscribe again
        /// after calling this.
        /// </summary>
        public static void ResetDateEvents()
        {
            SelectFechaEvent = null;
        }

        /// <summary>
        /// Drops every SelectItemComboEvent subscriber. The handlers that CargarComboListaString
        /// attached to spinners stay in place and will raise the event again once something
        /// subscribes.
        /// </summary>
        public static void ResetComboEvents()
        {
            SelectItemComboEvent = null;
        }

        /// <summary>
        /// Clears the subscribers of both search-update events at the same time. Handlers that
        /// BuscarCliente and BuscarCentro already attached to open adapters are not affected.
        /// </summary>
        public static void ResetFilterEvents()
        {
            BuscarClienteUpdateEvent= null;
            BuscarCentroUpdateEvent = null;
        }

        /// <summary>
        /// Tears down a view tree from the top. For a ViewGroup it first removes the event handlers
        /// of each child and recurses into it, then removes all child views, resets the background
        /// and disposes the group. A plain view only gets its background reset, its handlers
        /// removed and its managed peer disposed. The view must not be used again after this call.
        /// </summary>
        public static void UnbindDrawables(View pView)
        {
            try
            {
                // A null pView throws here on Background. The inner catch swallows that exception,
                // and the null check below then skips the rest of the work.
                try
                {
                    if (pView.Background != null)
                    {
                        pView.Background.Callback = null;

                    }
                }
                catch (Exception)
                {
                }
                if (pView != null)
                {
                    if (pView is ViewGroup)
                    {
                        // Children are handled before RemoveAllViews, because after that call
                        // ChildCount is 0 and no child would be unbound. A failure on one child is
                        // logged, and the loop moves on to the next child.
                        for (int i = 0; i < ((ViewGroup)pView).ChildCount; i++)
                        {
                            try
                            {

                                cEventHelper.RemoveAllEventHandlers(((ViewGroup)pView).GetChildAt(i));
                                UnbindDrawables(((ViewGroup)pView).GetChildAt(i));
                            }
                            catch (Exception ex55)
                            {
                                Datos.Consola.WriteLine("Error en RemoveAllEventHandlers:" + ex55.Message);
                            }

                        }




                        // Each step sits in its own try, so a failure in one step does not stop
                        // the steps after it from running.
                        try
                        {
                            ((ViewGroup)pView).RemoveAllViews();
                        }
                        catch (Exception)
                        {
                        }

                        try
                        {
                            pView.SetBackgroundResource(0);
                        }
                        catch (Exception)
                        {
                        }


                        try
                        {
                            cEventHelper.RemoveAllEventHandlers(pView);
                            pView.Dispose();
                            // Assigning null only changes the local parameter. The caller's
                            // reference to the view is unchanged and now points to a disposed
                            // object.
                            pView = null;
                        }
                        catch (Exception)
                        {
                        }


                    }
                    else
                    {
                        try
                        {
                            pView.SetBackgroundResource(0);

                        }
                        catch (Exception)
                        {

                        }


                        try
                        {
                            cEventHelper.RemoveAllEventHandlers(pView);
                            pView.Dispose();
                            pView = null;
                        }
                        catch (Exception)
                        {
                        }

                    }


                }
            }
            catch (Exception e)
            {
                Datos.Consola.WriteLine("Error en UnBindDrawables:" + e.Message);
            }
        }

        /// <summary>
        /// Recycles the bitmap only when the drawable is a BitmapDrawable, and clears the
        /// drawable's callback for any kind of drawable. An ImageView without a drawable throws on
        /// the callback line, and the exception is swallowed. The ImageView still holds the
        /// drawable afterwards, so call this only when the view will not be drawn again.
        /// </summary>
        public static void RecycleBitmap(ImageView iv)
        {
            try
            {
                Drawable d = iv.Drawable;
                if (d is BitmapDrawable)
                {
                    ((BitmapDrawable)d).Bitmap.Recycle();
                }

                d.Callback = null;
            }
            catch (Exception ex)
            {

            }
        }

        /// <summary>
        /// The order of these steps matters. _activity is set first because the later calls use the
        /// activity, and the connectivity receiver is registered before the first online check. Any
        /// exception is swallowed, and every step after the one that failed is skipped without
        /// notice.
        /// </summary>
        public static void Init(Activity pActivity, IMenu pMenu)
        {
            try
            {
                _activity = pActivity;

                Notifications.Init(_activity);
                oMenu = pMenu;
                UIHelper.StartMonitorConnection();
                Global.IsOnline(pActivity, oMenu);
                Sincronizacion.SyncroServiceCliente.DeviceID = Global.getDeviceID(pActivity);
                Notifications.ProcesarColaNotificaciones();
            }
            catch (Exception ex)
            {
            }
        }

        /// <summary>
        /// Opens the client search dialog. The sender must be an ImageView whose Tag is the client
        /// Spinner, and that Spinner's Tag holds the SQL-style filter string. If a search dialog is
        /// already open, nothing happens.
        /// </summary>
        public static void BuscarCliente (object sender, EventArgs e)
        {
            Activity oActivity = _activity;
            if (dialogBuscar== null)
            {
                Negocio.ClienteNE oClienteNE = new Negocio.ClienteNE();
                Cliente oCliente = null;
                var oSender = (ImageView)sender;
               
                Spinner cmbCliente = (Spinner)oSender.Tag;
               
                string filtro = (string)cmbCliente.Tag;
               
                    // An empty Tag is replaced by ` IdObjeto in ('')` for the search adapter. A
                    // null Tag passes through as null.
                    if (filtro == "")
                    {
                        filtro = " IdObjeto in ('')";
                    }
                
                List<Entidades.Cliente> oListCliente = new List<Cliente>();

                // The screen rotation is locked while the dialog is open. Both the selection
                // handler and the cancel button release the lock when they close the dialog.
                Global.FijarRotacion(oActivity);


                dialogBuscar = new TelratorDialogCustom(oActivity);
                dialogBuscar.SetTitle("Buscar Cliente");
                dialogBuscar.SetCancelable(false);
                dialogBuscar.SetContentView(Resource.Layout.dialog_buscar);

                TextView lblBuscar = (TextView)dialogBuscar.FindViewById(Resource.Id.lblDescripcionBuscar);
                lblBuscar.Text = "Introduzca descripcion:";
                lblBuscar.Visibility = ViewStates.Visible;

                AutoCompleteTextView txtBuscar = (AutoCompleteTextView)dialogBuscar.FindViewById(Resource.Id.txtGenericoBuscar);

                ProgressBar oProgress = (ProgressBar)dialogBuscar.FindViewById(Resource.Id.progress);

                // The adapter searches both the IdObjeto and razonsocial columns in offline mode,
                // returns at most 30 rows sorted by razonsocial and shows its progress in the
                // dialog's bar. The handler below runs when the user picks a row.
                new SearchAdapter(oActivity, txtBuscar, "IdObjeto + razonsocial", "Cliente", 30, filtro, "razonsocial", "ASC", "", "") { UsarOperadorIzquierda = true, ForzarModoDesconectado = true, LoadingIndicator = oProgress, Combo = cmbCliente }.SelectItemEvent +=
                async (object sen, SelectItemEventArgs ev) =>
                {
                    try
                    {

                        DataRow oDataRow = ev.Parameter;
                        // A client's IdObjeto is read as a string, whereas the centro and area
                        // searches read theirs as an int.
                        string idCliente = (oDataRow.Field<string>("IdObjeto")).ToString();
                        oCliente = oClienteNE.GetByID(idCliente);
                        // The Tag is read again here, without the empty-filter substitution, so
                        // the reload uses the spinner's current raw filter rather than the value
                        // the search used.
                        filtro = (string)cmbCliente.Tag;
                        oListCliente = await oClienteNE.GetAllAsync(filtro, "RazonSocial ASC", 0);
                        BuscarClienteUpdateEvent?.Invoke(oListCliente);
                        
                        CargarComboLista<Cliente>("Cliente", cmbCliente, oListCliente, "RazonSocial", false, true, Android.Resource.Layout.SimpleSpinnerItem, Resource.Layout.simple_spinner_dropdown_item, "Todos");
                        // For example, with the reloaded list [A (id "5"), B (id "9")], picking
                        // "9" selects spinner position 2.
                        SeleccionarItemCombo<Cliente>(cmbCliente, (oDataRow.Field<string>("IdObjeto")).ToString(), oListCliente);

                        // The dialog closes and the shared field is cleared only after the reload
                        // succeeds. If the reload throws, the message is logged and the dialog
                        // stays open.
                        dialogBuscar.Dismiss();
                        dialogBuscar = null;

                        Global.QuitarFijacionRotacion(oActivity);


                    }
                    catch (Exception ex)
                    {
                        Consola.WriteLine(ex.Message);
                    }
                };

                // Cancel closes the dialog and releases the rotation lock, and leaves the spinner
                // and its list as they were.
                FlatButton btnCancelarBuscar = (FlatButton)dialogBuscar.FindViewById(Resource.Id.btnCancelarBuscar);
                btnCancelarBuscar.Theme = FlatUI.FlatUI.GetTheme(Global.Theme);
                btnCancelarBuscar.Click += (se, ev) =>
                {


                    dialogBuscar.Dismiss();
                    dialogBuscar = null;

                    Global.QuitarFijacionRotacion(oActivity);

                };

                // The dialog is shown first, and its width is set to the full screen width
                // afterwards.
                dialogBuscar.Show();

                SetFullScreenDialog(dialogBuscar);
            }


        }

        /// <summary>
        /// Opens the centro search dialog. It follows the same pattern as BuscarCliente, but its
        /// filter Tag may take the form `base##filter`. The base part goes to the SearchAdapter as
        /// its last argument, and the part after ## becomes the search filter.
        /// </summary>
        public static  void BuscarCentro (object sender, EventArgs e)
        {
            Activity oActivity = _activity;
            if (dialogBuscar== null)
            {
                string sFiltroBase = "";
                var oSender = (ImageView)sender;
                
 Spinner cmbCentro = (Spinner)oSender.Tag;
              
              string  filtro = (string)cmbCentro.Tag;
               
                // For example, the Tag `A = 1##B = 2` gives the base `A = 1` and the filter `B =
                // 2`. Any text after a second ## is ignored, and an empty Tag becomes ` IdObjeto
                // in (0)`.
                if (filtro == "")
                {
                    filtro = " IdObjeto in (0)";
                }
                else if (filtro.Contains("##"))
                {
                    string[] lsFiltro = filtro.Split("##");
                    sFiltroBase = lsFiltro[0];
                    filtro = lsFiltro[1];
                }
                List<Entidades.Centro> oListCentro = new List<Centro>();
                Negocio.CentroNE oCentroNE = new Negocio.CentroNE();
                Entidades.Centro oCentro = new Centro();


                Global.FijarRotacion(oActivity);


                dialogBuscar = new TelratorDialogCustom(oActivity);
                dialogBuscar.SetTitle("Buscar Centro");
                dialogBuscar.SetCancelable(false);
                dialogBuscar.SetContentView(Resource.Layout.dialog_buscar);

                TextView lblBuscar = (TextView)dialogBuscar.FindViewById(Resource.Id.lblDescripcionBuscar);
                lblBuscar.Text = "Introduzca descripcion:";
                lblBuscar.Visibility = ViewStates.Visible;

                AutoCompleteTextView txtBuscar = (AutoCompleteTextView)dialogBuscar.FindViewById(Resource.Id.txtGenericoBuscar);

                ProgressBar oProgress = (ProgressBar)dialogBuscar.FindViewById(Resource.Id.progress);

                // The adapter is kept in a static field, so it stays referenced after the dialog
                // closes until the next centro search replaces it.
                oBuscarAdapterCentro = new SearchAdapter(oActivity, txtBuscar, "Codigo + descripcion", "Centro", 30, filtro, "descripcion", "ASC", "",sFiltroBase);
                oBuscarAdapterCentro.UsarOperadorIzquierda = true;
                oBuscarAdapterCentro.ForzarModoDesconectado = true;
                oBuscarAdapterCentro.LoadingIndicator = oProgress;
                oBuscarAdapterCentro.Combo = cmbCentro;
                oBuscarAdapterCentro.SelectItemEvent +=
                async (object sen, SelectItemEventArgs ev) =>
                {
                    try
                    {

                        DataRow oDataRow = ev.Parameter;
                        // Here IdObjeto must be an int column. A different type throws, and
                        // because the catch below is empty, the dialog simply stays open.
                        int iIdCentro = (oDataRow.Field<int>("IdObjeto"));
                        string idCentro = iIdCentro.ToString();
                        filtro = (string)cmbCentro.Tag;

                        // For the reload, the two parts are joined with AND. For example, `A =
                        // 1##B = 2` becomes `A = 1 AND B = 2`, `A = 1##` becomes `A = 1`, and `##B
                        // = 2` becomes `B = 2`. A Tag without ## is used as it is.
                        if (!string.IsNullOrEmpty(filtro) && filtro.Contains("##"))
                        {
                            string[] lsFiltro = filtro.Split("##");
                            sFiltroBase = lsFiltro[0];
                            filtro = lsFiltro[1];

                            if(!string.IsNullOrEmpty(sFiltroBase) && !string.IsNullOrEmpty(filtro))
                            {
                                filtro = sFiltroBase + " AND " + filtro;

                            }
                            else if (!string.IsNullOrEmpty(sFiltroBase))
                            {
                                filtro = sFiltroBase;
                            }

                        }
                        oCentro = oCentroNE.GetByID(idCentro);
                        oListCentro = await oCentroNE.GetAllAsync(filtro, "Descripcion ASC", true);

                        // Subscribers receive the reloaded list before the spinner is refilled
                        // from that same list.
                        BuscarCentroUpdateEvent?.Invoke(oListCentro);

                        CargarComboLista<Centro>("Centro", cmbCentro, oListCentro, "Descripcion", false, true, Android.Resource.Layout.SimpleSpinnerItem, Resource.Layout.simple_spinner_dropdown_item, "Todos");
                        SeleccionarItemCombo<Centro>(cmbCentro, (oDataRow.Field<int>("IdObjeto")).ToString(), oListCentro);
                        if (UIHelper.BuscarCentroUpdateEvent != null)
                        {
                            BuscarCentroUpdateEvent.Invoke(oListCentro);
                        }
                        oDataRow = null;
                        dialogBuscar.Dismiss();
                        dialogBuscar = null;

                        // The rotation lock is released only on this success path and on cancel,
                        // because the catch below does nothing.
                        Global.QuitarFijacionRotacion(oActivity);
                    }
                    catch (Exception ex)
                    {

                    }
                };

                FlatButton btnCancelarBuscar = (FlatButton)dialogBuscar.FindViewById(Resource.Id.btnCancelarBuscar);
                btnCancelarBuscar.Theme = FlatUI.FlatUI.GetTheme(Global.Theme);
                btnCancelarBuscar.Click += (se, ev) =>
                {


                    dialogBuscar.Dismiss();
                    dialogBuscar = null;

                    Global.QuitarFijacionRotacion(oActivity);

                };

                dialogBuscar.Show();

                SetFullScreenDialog(dialogBuscar);
            }



        }

        /// <summary>
        /// Opens the area search dialog in the same way as BuscarCentro, but without the ## filter
        /// split and without raising an update event. An empty Tag becomes ` IdObjeto in (0)`.
        /// </summary>
        public static void BuscarArea(object sender, EventArgs e)
        {
            Activity oActivity = _activity;
            if (dialogBuscar== null)
            {
                var oSender = (ImageView)sender;
                Entidades.Area oArea = new Area();
               
                Spinner cmbArea = (Spinner)oSender.Tag;
              
               string  filtro = (string)cmbArea.Tag;
             
                    if (filtro == "")
                    {
                        filtro = " IdObjeto in (0)";
                    }
                
                List<Entidades.Area> oListArea = new List<Area>();
                Negocio.AreaNE oAreaNE = new Negocio.AreaNE();

                Global.FijarRotacion(oActivity);
                dialogBuscar = new TelratorDialogCustom(oActivity);
                dialogBuscar.SetTitle("Buscar Area");
                dialogBuscar.SetCancelable(false);
                dialogBuscar.SetContentView(Resource.Layout.dialog_buscar);

                TextView lblBuscar = (TextView)dialogBuscar.FindViewById(Resource.Id.lblDescripcionBuscar);
                lblBuscar.Text = "Introduzca descripcion:";
                lblBuscar.Visibility = ViewStates.Visible;

                AutoCompleteTextView txtBuscar = (AutoCompleteTextView)dialogBuscar.FindViewById(Resource.Id.txtGenericoBuscar);

                ProgressBar oProgress = (ProgressBar)dialogBuscar.FindViewById(Resource.Id.progress);

                oBuscarAdapterArea = new SearchAdapter(oActivity, txtBuscar, "codigo + descripcion", "Area", 30, filtro, "descripcion", "ASC", "", "");
                oBuscarAdapterArea.UsarOperadorIzquierda = true;
                oBuscarAdapterArea.ForzarModoDesconectado = true;
                oBuscarAdapterArea.LoadingIndicator = oProgress;
                oBuscarAdapterArea.Combo = cmbArea;
                oBuscarAdapterArea.SelectItemEvent +=
                async (object sen, SelectItemEventArgs ev) =>
                {
                    try
                    {

                        DataRow oDataRow = ev.Parameter;
                        int iIdArea = (oDataRow.Field<int>("IdObjeto"));
                        string idArea = iIdArea.ToString();
                        filtro = (string)cmbArea.Tag;

                        oArea = oAreaNE.GetByID(idArea);
                        // The reload uses the spinner's current Tag as it stands, so a Tag that
                        // was empty when the dialog opened is passed here empty, not as the
                        // substituted filter.
                        oListArea = await oAreaNE.GetAllAsync(filtro, "Descripcion ASC", true);
                        CargarComboLista<Area>("Area", cmbArea, oListArea, "Descripcion", false, true, Android.Resource.Layout.SimpleSpinnerItem, Resource.Layout.simple_spinner_dropdown_item, "Todos");
                        SeleccionarItemCombo<Area>(cmbArea, (oDataRow.Field<int>("IdObjeto")).ToString(), oListArea);
                        dialogBuscar.Dismiss();
                        dialogBuscar=null;
                    }
                    catch (Exception ex2)
                    {
                        Datos.Consola.WriteLine(ex2.Message);
                    }
                    finally
                    {
                        // The finally block releases the rotation lock even when the reload
                        // throws, although the dialog then stays open and dialogBuscar stays set.
                        Global.QuitarFijacionRotacion(oActivity);
                    }
                };

                FlatButton btnCancelarBuscar = (FlatButton)dialogBuscar.FindViewById(Resource.Id.btnCancelarBuscar);
                btnCancelarBuscar.Theme = FlatUI.FlatUI.GetTheme(Global.Theme);
                btnCancelarBuscar.Click += (se, ev) =>
                {


                    dialogBuscar.Dismiss();
                    dialogBuscar= null;

                    Global.QuitarFijacionRotacion(oActivity);

                };

                dialogBuscar.Show();

                SetFullScreenDialog(dialogBuscar);
            }

        }

        /// <summary>
        /// Fills the sAreaFiltro spinner of pContexto with the areas of the centros named in the
        /// job rows. First it collects the distinct IdObjCentro values and loads each centro. If
        /// pIdCentro is given, only the centros it lists are kept. The method then gathers their
        /// distinct nonzero IdObjArea values and loads those areas in a single query. The areas are
        /// sorted by Descripcion, and the sorted list is returned through oListAreaFiltros.
        /// </summary>
        public static void CargarComboArea(List<DataRow> oListTrabajos, int[] pIdCentro, List<Centro> oListCentros, ref List<Area> oListAreaFiltros, Android.App.Dialog pContexto)
        {
            try
            {
                //aqui añado area
                oListCentros = new List<Centro>();
                Negocio.AreaNE oAreaNE = new Negocio.AreaNE();
                Negocio.CentroNE oCentroNE = new Negocio.CentroNE();
                List<Entidades.Area> oListAreaTodos = new List<Entidades.Area>();
                List<string> lListcentrosid = new List<string>();
                List<string> lListTodasAreasID = new List<string>();
                // For example, rows with IdObjCentro 4, 4 and 7 give the IDs "4" and "7". The
                // Contains check on the list keeps each ID once.
                foreach (DataRow oTrabajo in oListTrabajos)
                {
                    if (!lListcentrosid.Contains(oTrabajo.Field<int>("IdObjCentro").ToString()))
                    {
                        lListcentrosid.Add(oTrabajo.Field<int>("IdObjCentro").ToString());
                    }
                }
                foreach (string id in lListcentrosid)
                {
                    Centro oCentroTempo = oCentroNE.GetByID(id);
                    // A null pIdCentro keeps every centro. A non-null array, even an empty one,
                    // keeps only the centros whose IdObjeto it contains.
                    if (pIdCentro!=null)
                    {
                        if (pIdCentro.Contains(oCentroTempo.IdObjeto))
                        {
                            oListCentros.Add(oCentroTempo);
                            
                        }
                    }
                    else
                    {
                        oListCentros.Add(oCentroTempo);
                    }
                   
                   
                }
                foreach (Centro oCentroTempo in oListCentros)
                {
                    // An IdObjArea of 0 is skipped, so centros without an area add nothing. If
                    // every centro is skipped, no query runs and the spinner ends up empty.
                    if (oCentroTempo.IdObjArea.ToString() != "0")
                    {
                        if (!lListTodasAreasID.Contains(oCentroTempo.IdObjArea.ToString()))
                        {
                            lListTodasAreasID.Add(oCentroTempo.IdObjArea.ToString());
                        }
                    }
                    
                }
               string sConcatenadoTodosIdAreas = "";
                if (lListTodasAreasID.Count>0)
                {
                    sConcatenadoTodosIdAreas = string.Join(",", lListTodasAreasID);
                    if (sConcatenadoTodosIdAreas != "")
                    {
                        // For example, area IDs "2" and "5" give the filter `IdObjeto in (2,5)`.
                        oListAreaTodos = oAreaNE.GetAll("IdObjeto in (" + sConcatenadoTodosIdAreas + ")");
                    }
                }
                

                // The sort reads Descripcion through reflection as an object key, so the default
                // comparer compares the strings using the current culture's rules.
                PropertyInfo oCentroProperty = typeof(Centro).GetProperty("Descripcion");




                List<Centro> oListCentrosOrdenados = new List<Centro>();

                if (oCentroProperty != null)
                {
                    foreach (var item in oListCentros.OrderBy(x => oCentroProperty.GetValue(x, null)))
                    {

                        oListCentrosOrdenados.Add(item);

                    }
                }
                oListCentros.Clear();
                oListCentros = oListCentrosOrdenados;

                PropertyInfo oAreaProp = typeof(Area).GetProperty("Descripcion");




                List<Area> oListAreasOrdenadas = new List<Area>();

                if (oAreaProp != null)
                {
                    foreach (var item in oListAreaTodos.OrderBy(x => oAreaProp.GetValue(x, null)))
                    {

                        oListAreasOrdenadas.Add(item);

                    }
                }
                oListAreaTodos.Clear();
                oListAreaTodos = oListAreasOrdenadas;




                Spinner cboArea = (Spinner)pContexto.FindViewById(Resource.Id.sAreaFiltro);

                ArrayAdapter<String> oAdapterArea = new ArrayAdapter<String>(pContexto.Context, Android.Resource.Layout.SimpleSpinnerItem);

                if (oListAreaTodos.Count > 0)
                {
                    oAdapterArea.Insert("Todos", 0);
                }





                for (int i = 1; i <= oListAreaTodos.Count; i++)
                {

                    if (oListAreaTodos[i - 1] != null)
                    {
                        Area oArea = new Area();
                        oArea = oListAreaTodos[i - 1];
                        if (oArea.Descripcion == null)
                        {
                            oArea.Descripcion = "";
                        }
                        oAdapterArea.Insert(oArea.Descripcion, i);
                    }

                }

                oAdapterArea.SetDropDownViewResource(Resource.Layout.simple_spinner_dropdown_item);
                cboArea.Adapter = oAdapterArea;
                cboArea.Prompt = "Seleccione un area";
                // With no areas, the spinner is disabled so the user cannot open an empty list.
                if (oListAreaTodos.Count == 0)
                {
                    cboArea.Enabled = false;
                }
                else
                {
                    cboArea.Enabled = true;
                }
                // The caller gets the sorted area list. Its index k matches spinner position k+1,
                // which is how a selection in the spinner maps back to an Area.
                oListAreaFiltros = oListAreaTodos;

            }
            catch (Exception ex)
            {
                // Failures are passed on to the caller here rather than swallowed, unlike most
                // helpers in this class.
                throw ex;
            }

        }

        /// <summary>
        /// Does the same as the DataRow overload, but reads IdObjCentro from each
        /// RevisionPlanificadaTecnico. It dedupes, filters and sorts the same way and fills the
        /// same sAreaFiltro spinner.
        /// </summary>
        public static void CargarComboArea(List<RevisionPlanificadaTecnico> oListRevisiones, int[] pIdCentro, List<Centro> oListCentros, ref List<Area> oListAreaFiltros, Android.App.Dialog pContexto)
        {
            try
            {
                //aqui añado area
                oListCentros = new List<Centro>();
                Negocio.AreaNE oAreaNE = new Negocio.AreaNE();
                Negocio.CentroNE oCentroNE = new Negocio.CentroNE();
                List<Entidades.Area> oListAreaTodos = new List<Entidades.Area>();
                List<string> lListcentrosid = new List<string>();
                List<string> lListTodasAreasID = new List<string>();
                foreach (RevisionPlanificadaTecnico oRevision in oListRevisiones)
                {
                    if (!lListcentrosid.Contains(oRevision.IdObjCentro.ToString()))
                    {
                        lListcentrosid.Add(oRevision.IdObjCentro.ToString());
                    }
                }
                foreach (string id in lListcentrosid)
                {
                    Centro oCentroTempo = oCentroNE.GetByID(id);
                    if (pIdCentro != null)
                    {
                        if (pIdCentro.Contains(oCentroTempo.IdObjeto))
                        {
                            oListCentros.Add(oCentroTempo);

                        }
                    }
                    else
                    {
                        oListCentros.Add(oCentroTempo);
                    }


                }
                foreach (Centro oCentroTempo in oListCentros)
                {
                    if (oCentroTempo.IdObjArea.ToString() != "0")
                    {
                        if (!lListTodasAreasID.Contains(oCentroTempo.IdObjArea.ToString()))
                        {
                            lListTodasAreasID.Add(oCentroTempo.IdObjArea.ToString());
                        }
                    }

                }
                string sConcatenadoTodosIdAreas = "";
                if (lListTodasAreasID.Count > 0)
                {
                    sConcatenadoTodosIdAreas = string.Join(",", lListTodasAreasID);
                    if (sConcatenadoTodosIdAreas != "")
                    {
                        oListAreaTodos = oAreaNE.GetAll("IdObjeto in (" + sConcatenadoTodosIdAreas + ")");
                    }
                }


                PropertyInfo oCentroProperty = typeof(Centro).GetProperty("Descripcion");




                List<Centro> oListCentrosOrdenados = new List<Centro>();

                if (oCentroProperty != null)
                {
                    foreach (var item in oListCentros.OrderBy(x => oCentroProperty.GetValue(x, null)))
                    {

                        oListCentrosOrdenados.Add(item);

                    }
                }
                oListCentros.Clear();
                oListCentros = oListCentrosOrdenados;

                PropertyInfo oAreaProp = typeof(Area).GetProperty("Descripcion");




                List<Area> oListAreasOrdenadas = new List<Area>();

                if (oAreaProp != null)
                {
                    foreach (var item in oListAreaTodos.OrderBy(x => oAreaProp.GetValue(x, null)))
                    {

                        oListAreasOrdenadas.Add(item);

                    }
                }
                oListAreaTodos.Clear();
                oListAreaTodos = oListAreasOrdenadas;




                Spinner cboArea = (Spinner)pContexto.FindViewById(Resource.Id.sAreaFiltro);

                ArrayAdapter<String> oAdapterArea = new ArrayAdapter<String>(pContexto.Context, Android.Resource.Layout.SimpleSpinnerItem);

                if (oListAreaTodos.Count > 0)
                {
                    oAdapterArea.Insert("Todos", 0);
                }





                for (int i = 1; i <= oListAreaTodos.Count; i++)
                {

                    if (oListAreaTodos[i - 1] != null)
                    {
                        Area oArea = new Area();
                        oArea = oListAreaTodos[i - 1];
                        if (oArea.Descripcion == null)
                        {
                            oArea.Descripcion = "";
                        }
                        oAdapterArea.Insert(oArea.Descripcion, i);
                    }

                }

                oAdapterArea.SetDropDownViewResource(Resource.Layout.simple_spinner_dropdown_item);
                cboArea.Adapter = oAdapterArea;
                cboArea.Prompt = "Seleccione un area";
                // The caller's area list is assigned before the spinner is enabled or disabled.
                // That order does not change the result, because neither step reads the other's
                // output.
                oListAreaFiltros = oListAreaTodos;
                if (oListAreaTodos.Count == 0)
                {
                    cboArea.Enabled = false;
                }
                else
                {
                    cboArea.Enabled = true;
                }

            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Does the same as the DataRow overload, but reads IdObjCentro from each Trabajo.
        /// oListCentros is again rebuilt locally, and only oListAreaFiltros reaches the caller.
        /// </summary>
        public static void CargarComboArea(List<Trabajo> oListtrabajos, int[] pIdCentro, List<Centro> oListCentros, ref List<Area> oListAreaFiltros, Android.App.Dialog pContexto)
        {
            try
            {
                //aqui añado area
                oListCentros = new List<Centro>();
                Negocio.AreaNE oAreaNE = new Negocio.AreaNE();
                Negocio.CentroNE oCentroNE = new Negocio.CentroNE();
                List<Entidades.Area> oListAreaTodos = new List<Entidades.Area>();
                List<string> lListcentrosid = new List<string>();
                List<string> lListTodasAreasID = new List<string>();
                foreach (Trabajo oTrabajo in oListtrabajos)
                {
                    if (!lListcentrosid.Contains(oTrabajo.IdObjCentro.ToString()))
                    {
                        lListcentrosid.Add(oTrabajo.IdObjCentro.ToString());
                    }
                }
                foreach (string id in lListcentrosid)
                {
                    Centro oCentroTempo = oCentroNE.GetByID(id);
                    if (pIdCentro != null)
                    {
                        if (pIdCentro.Contains(oCentroTempo.IdObjeto))
                        {
                            oListCentros.Add(oCentroTempo);

                        }
                    }
                    else
                    {
                        oListCentros.Add(oCentroTempo);
                    }


                }
                foreach (Centro oCentroTempo in oListCentros)
                {
                    if (oCentroTempo.IdObjArea.ToString() != "0")
                    {
                        if (!lListTodasAreasID.Contains(oCentroTempo.IdObjArea.ToString()))
                        {
                            lListTodasAreasID.Add(oCentroTempo.IdObjArea.ToString());
                        }
                    }

                }
                string sConcatenadoTodosIdAreas = "";
                if (lListTodasAreasID.Count > 0)
                {
                    sConcatenadoTodosIdAreas = string.Join(",", lListTodasAreasID);
                    if (sConcatenadoTodosIdAreas != "")
                    {
                        oListAreaTodos = oAreaNE.GetAll("IdObjeto in (" + sConcatenadoTodosIdAreas + ")");
                    }
                }


                PropertyInfo oCentroProperty = typeof(Centro).GetProperty("Descripcion");




                List<Centro> oListCentrosOrdenados = new List<Centro>();

                if (oCentroProperty != null)
                {
                    foreach (var item in oListCentros.OrderBy(x => oCentroProperty.GetValue(x, null)))
                    {

                        oListCentrosOrdenados.Add(item);

                    }
                }
                oListCentros.Clear();
                oListCentros = oListCentrosOrdenados;

                PropertyInfo oAreaProp = typeof(Area).GetProperty("Descripcion");




                List<Area> oListAreasOrdenadas = new List<Area>();

                if (oAreaProp != null)
                {
                    foreach (var item in oListAreaTodos.OrderBy(x => oAreaProp.GetValue(x, null)))
                    {

                        oListAreasOrdenadas.Add(item);

                    }
                }
                oListAreaTodos.Clear();
                oListAreaTodos = oListAreasOrdenadas;




                Spinner cboArea = (Spinner)pContexto.FindViewById(Resource.Id.sAreaFiltro);

                ArrayAdapter<String> oAdapterArea = new ArrayAdapter<String>(pContexto.Context, Android.Resource.Layout.SimpleSpinnerItem);

                if (oListAreaTodos.Count > 0)
                {
                    oAdapterArea.Insert("Todos", 0);
                }





                for (int i = 1; i <= oListAreaTodos.Count; i++)
                {

                    if (oListAreaTodos[i - 1] != null)
                    {
                        Area oArea = new Area();
                        oArea = oListAreaTodos[i - 1];
                        if (oArea.Descripcion == null)
                        {
                            oArea.Descripcion = "";
                        }
                        oAdapterArea.Insert(oArea.Descripcion, i);
                    }

                }

                oAdapterArea.SetDropDownViewResource(Resource.Layout.simple_spinner_dropdown_item);
                cboArea.Adapter = oAdapterArea;
                cboArea.Prompt = "Seleccione un area";
                oListAreaFiltros = oListAreaTodos;
                if (oListAreaTodos.Count == 0)
                {
                    cboArea.Enabled = false;
                }
                else
                {
                    cboArea.Enabled = true;
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Handler for the button that CrearProgressBar adds to a cancelable dialog without a
        /// progress bar. It closes the dialog and clears the field before raising ClickButtonEvent,
        /// so subscribers find no open dialog.
        /// </summary>
        public static void CancelarProgreso(Object sender, EventArgs e)
        {
            try
            {
                if (_progressDialog != null)
                {
                    _progressDialog.Dismiss();
                    _progressDialog = null;

                }

                if (ClickButtonEvent != null)
                {
                    ClickButtonEvent(sender, new EventArgs());
                }
            }
            catch (Exception ex)
            {
            }
        }

        /// <summary>
        /// Widens a dialog to the full width of the display and keeps the height from the dialog's
        /// current attributes. The metrics come from _activity rather than from the dialog, and
        /// errors are logged and reported to Crashlytics.
        /// </summary>
        public static void SetFullScreenDialog(Android.App.Dialog pDialog)
        {
            try
            {
                DisplayMetrics displayMetrics = new DisplayMetrics();
                _activity.WindowManager.DefaultDisplay.GetMetrics(displayMetrics);
                int width = displayMetrics.WidthPixels;
                int height = displayMetrics.HeightPixels;
                WindowManagerLayoutParams lp = new WindowManagerLayoutParams();
                // The attributes are copied first so that gravity, height and flags are kept. Only
                // the width is changed before the whole set is assigned back.
                lp.CopyFrom(pDialog.Window.Attributes);


                lp.Width = width;


                pDialog.Window.Attributes = lp;
            }
            catch (Exception ex)
            {
                Consola.WriteLine(ex.Message);
                Plugin.FirebaseCrashlytics.CrossFirebaseCrashlytics.Current.RecordException(ex);
            }

        }

        /// <summary>
        /// Sets the dialog to the full screen width and 90 percent of the screen height. For
        /// example, 1080 by 1999 pixels gives 1080 by 1799, because (int) drops the .1 from 1799.1.
        /// </summary>
        public static void SetFullScreenDialogWidthHeigth(Android.App.Dialog pDialog)
        {
            try
            {
                DisplayMetrics displayMetrics = new DisplayMetrics();
                _activity.WindowManager.DefaultDisplay.GetMetrics(displayMetrics);
                int width = displayMetrics.WidthPixels;
                int height = displayMetrics.HeightPixels;
                WindowManagerLayoutParams lp = new WindowManagerLayoutParams();
                lp.CopyFrom(pDialog.Window.Attributes);


                lp.Width = width;
                int iHeight = (int)(height * 0.90);

                lp.Width = width;
                lp.Height = iHeight;


                pDialog.Window.Attributes = lp;
            }
            catch (Exception ex)
            {
                Consola.WriteLine(ex.Message);
                Plugin.FirebaseCrashlytics.CrossFirebaseCrashlytics.Current.RecordException(ex);
            }

        }

        /// <summary>
        /// Sets the width to a fraction of the screen width. For example, a proportion of 0.8 on a
        /// 1080-pixel display gives 864. The value is not clamped, so a proportion above 1 makes
        /// the dialog wider than the screen.
        /// </summary>
        public static void SetFullScreenDialog(Android.App.Dialog pDialog, double pProporcionAncho)
        {
            try
            {
                DisplayMetrics displayMetrics = new DisplayMetrics();
                _activity.WindowManager.DefaultDisplay.GetMetrics(displayMetrics);
                int width = displayMetrics.WidthPixels;
                int height = displayMetrics.HeightPixels;
                WindowManagerLayoutParams lp = new WindowManagerLayoutParams();
                lp.CopyFrom(pDialog.Window.Attributes);


                lp.Width = (int)(width * pProporcionAncho);


                pDialog.Window.Attributes = lp;
            }
            catch (Exception ex)
            {
                Consola.WriteLine(ex.Message);
                Plugin.FirebaseCrashlytics.CrossFirebaseCrashlytics.Current.RecordException(ex);
            }

        }

        /// <summary>
        /// Closes any previous progress dialog and opens a new determinate one. The user cannot
        /// close it by touching outside it, and it can be cancelled with the back key only when
        /// pCancelable is true.
        /// </summary>
        public static void CrearProgressBar(string pTitulo, string pMensaje, int pMax = 0, bool pMostrarAvance = true, bool pCancelable = false, string pNombreBoton = "Ocultar",bool usar_porcentaje = false)
        {
            try
            {
                FinalizarProgressBar();
                _progressDialog = new ProgressDialog(_activity)
                {
                    Indeterminate = false
                };
                _progressDialog.SetTitle(pTitulo);
                _progressDialog.SetMessage(pMensaje);
                _progressDialog.SetCancelable(pCancelable);
                _progressDialog.SetCanceledOnTouchOutside(false);
                _progressDialog.SetIcon(Resource.Drawable.Information);

                // The named button appears only on cancelable dialogs that do not show progress,
                // and it routes to CancelarProgreso.
                if (pCancelable && !pMostrarAvance)
                {
                    _progressDialog.SetButton(pNombreBoton, CancelarProgreso);
                }

                // With pMostrarAvance the counters are reset and a horizontal bar is used.
                // Otherwise the dialog keeps the default style, and the previous total and mode
                // values remain in the static fields.
                if (pMostrarAvance)
                {
                    //AVANZAR PORRCENTAJE
                    indice = 1;
                    total = pMax;
                    b_usar_porcentaje = usar_porcentaje;
                    //maximo porcentaje
                    if (b_usar_porcentaje)
                    {
                        _progressDialog.Max = 100;
                    }
                    else
                    {
                        // In count mode pMax is the maximum directly. With the default of 0 the
                        // bar has no room to move.
                        _progressDialog.Max = pMax;
                    }
                    _progressDialog.Progress = 0;
                    _progressDialog.SetProgressStyle(ProgressDialogStyle.Horizontal);
                }
                _progressDialog.Show();
            }
            catch (Exception ex)
            {
            }
        }

        /// <summary>
        /// Moves the open bar forward by one step and does nothing when no dialog is open. indice
        /// is increased in both modes, but only the percentage mode reads it.
        /// </summary>
        public static void AvanzarProgressBar()
        {
            try
            {
                if (_progressDialog != null)
                {
                    if (b_usar_porcentaje)
                    {
                        // Integer division truncates. With total 8, the steps give 12, 25, 37, 50,
                        // 62, 75, 87 and 100. A total of 0 throws a DivideByZeroException, which
                        // is swallowed, so the bar stays where it was.
                        var porcentaje = (indice * 100) / total;
                        _progressDialog.Progress = porcentaje;
                    }
                    else
                    {
                        _progressDialog.Progress = _progressDialog.Progress + 1;
                    }
                    
                    indice++;
                }
            }
            catch (Exception ex)
            {
            }
        }

        /// <summary>One step of the progress bar.</summary>
        public static void TickProgressBar()
        {
            AvanzarProgressBar();
        }

        /// <summary>
        /// Closes and disposes the progress dialog and clears the field, so later advances do
        /// nothing. indice is reset even when no dialog was open.
        /// </summary>
        public static void FinalizarProgressBar()
        {
            try
            {
                indice = 1;
                if (_progressDialog != null)
                {
                    _progressDialog.Dismiss();
                    _progressDialog.Dispose();
                    _progressDialog = null;
                }
            }
            catch (Exception ex)
            {
            }
        }

        /// <summary>
        /// Probes connectivity with a TCP connect and stores the outcome in DataProvider's
        /// disconnected flag. If pVerificarServer is set and the probe succeeded, the server
        /// connection is restored through DataProvider.ResstablecerConexion.
        /// </summary>
        public static bool isOnline(bool pVerificarServer = false)
        {
            try
            {
                bool isConected = true;
                isConected = isInternetAvailable2();

                if (isConected)
                {
                    DataProvider.SetDesconectado(false);
                }
                else
                {
                    DataProvider.SetDesconectado(true);
                }




                if (pVerificarServer && isConected)
                {
                    DataProvider.ResstablecerConexion(true);

                }



                // The result is read back from DataProvider after ResstablecerConexion may have
                // run, so that call can still turn a successful probe into false. If an exception
                // occurs, the method returns false and leaves the flag as it was last set.
                return !DataProvider.Desconectado;
            }
            catch (Exception ex3)
            {
                return false;
            }
        }

        /// <summary>
        /// Works out whether Wi-Fi or a mobile network is connected, and, when a menu is passed,
        /// updates its wifi icon and DataProvider's disconnected flag. If pMenu is null, neither
        /// the icon nor the flag is touched, and only the return value reports the state. The call
        /// also replaces _activity with pActividad.
        /// </summary>
        public static bool isConnectedWifi(IMenu pMenu, Activity pActividad,bool login = false)
        {
            try
            {
                bool isConected = false;
                IMenuItem oMenuOption = null;
                _activity = pActividad;
                // The guard is a plain static bool, so a call made while a check is running gets
                // true back at once, without any probe or icon update.
                if (!verificando_conexion)
                {
                    verificando_conexion = true;
                    if (pMenu != null)
                    {
                        oMenu = pMenu;
                        // This check compares the simple class name with "Login", whereas
                        // OnNetworkStatusChanged searches the local class name for "Login". The
                        // two can choose different menu items for the same activity.
                        if(_activity.Class.SimpleName!="Login")
                        {
                            oMenuOption = pMenu.GetItem(2);
                        }
                        else
                        {
                            oMenuOption = pMenu.GetItem(0);
                        }
                 
                    }
                    ConnectivityManager connectivityManager = (ConnectivityManager)pActividad.GetSystemService(Context.ConnectivityService);

                    NetworkInfo WIFI = connectivityManager.GetNetworkInfo(ConnectivityType.Wifi);
                    NetworkInfo MOBILE = connectivityManager.GetNetworkInfo(ConnectivityType.Mobile);
                    // If there is no plain mobile network, the code falls back through
                    // MobileHipri, MobileMms, MobileDun and MobileSupl and keeps the first one the
                    // system reports.
                    if (MOBILE == null)
                    {
                        MOBILE = connectivityManager.GetNetworkInfo(ConnectivityType.MobileHipri);
                    }
                    if (MOBILE == null)
                    {
                        MOBILE = connectivityManager.GetNetworkInfo(ConnectivityType.MobileMms);
                    }
                    if (MOBILE == null)
                    {
                        MOBILE = connectivityManager.GetNetworkInfo(ConnectivityType.MobileDun);
                    }
                    if (MOBILE == null)
                    {
                        MOBILE = connectivityManager.GetNetworkInfo(ConnectivityType.MobileSupl);
                    }
                    bool ExistConexion = false;

                    // A connected Wi-Fi network settles the result as true, and the mobile checks
                    // below are skipped.
                    if (WIFI != null)
                    {
                        if (WIFI.IsConnected)
                        {
                            if (oMenuOption != null)
                            {
                                oMenuOption.SetIcon(Resource.Drawable.wifi_orange);
                                DataProvider.SetDesconectado(false);
                            }
                            isConected = true;

                        }
                        else
                        {
                            if (oMenuOption != null)
                            {
                                oMenuOption.SetIcon(Resource.Drawable.wifi);
                                DataProvider.SetDesconectado(true);
                            }
                            isConected = false;
                        }
                    }

                    // This branch is reached when Wi-Fi is missing or not connected. The icon is
                    // set to the plain wifi image first, and a mobile network may then switch it
                    // back.
                    if (!isConected)
                    {
                        if (oMenuOption != null)
                        {
                            oMenuOption.SetIcon(Resource.Drawable.wifi);
                        }


                        if (MOBILE != null)
                        {
                            ExistConexion = true;
                            // On the mobile branch, only a connected mobile network counts as connected.
                            if (MOBILE.IsConnected)
                            {
                                if (oMenuOption != null)
                                {
                                    oMenuOption.SetIcon(Resource.Drawable.wifi_orange);
                                    DataProvider.SetDesconectado(false);
                                }
                                isConected = true;

                            }
                            else
                            {
                                if (oMenuOption != null)
                                {
                                    oMenuOption.SetIcon(Resource.Drawable.wifi);
                                    DataProvider.SetDesconectado(true);
                                }
                                isConected = false;
                            }
                        }
                        else
                        {
                            if (oMenuOption != null)
                            {
                                oMenuOption.SetIcon(Resource.Drawable.wifi);
                                DataProvider.SetDesconectado(true);
                                // This branch leaves isConected false, with or without a menu. The
                                // MobileHipri check below can then override that value.
                                isConected = false;
                            }

                            // This inner try catches its own errors and treats a failure as
                            // disconnected, so it never reaches the outer catch.
                            try
                            {
                                NetworkInfo MOBILE2 = connectivityManager.GetNetworkInfo(ConnectivityType.MobileHipri);
                                if (MOBILE2 != null)
                                {
                                    if (MOBILE2.IsConnected)
                                    {
                                        if (oMenuOption != null)
                                        {
                                            oMenuOption.SetIcon(Resource.Drawable.wifi_orange);
                                            DataProvider.SetDesconectado(false);
                                        }
                                        isConected = true;

                                    }
                                    else
                                    {
                                        if (oMenuOption != null)
                                        {
                                            oMenuOption.SetIcon(Resource.Drawable.wifi);
                                            DataProvider.SetDesconectado(true);
                                        }
                                        isConected = false;
                                    }
                                }
                            }
                            catch (Exception ex)
                            {
                                isConected = false;

                            }

                        }
                    }

                    // The guard is cleared before the method returns, and the outer catch clears
                    // it as well, so an exception does not leave later checks stuck returning
                    // true.
                    verificando_conexion = false;
                    return isConected;
                }

                else
                {
                    return true;
                }

            }
            catch (Exception ex3)
            {
                verificando_conexion = false;
                Consola.WriteLine("Error conexion " + ex3.ToString());
                return false;

            }

        }

        /// <summary>
        /// Registers the receiver once for the android.net.conn.CONNECTIVITY_CHANGE broadcast on
        /// the application context, so it does not depend on any single activity. Removing the
        /// handler before adding it ensures it is attached only once.
        /// </summary>
        public static void StartMonitorConnection()
        {
            try
            {
                if (UIHelper._broadcastReceiver == null)
                {
                    UIHelper._broadcastReceiver = new NetworkStatusBroadcastReceiver();
                    UIHelper._broadcastReceiver.ConnectionStatusChanged -= UIHelper.OnNetworkStatusChanged;
                    UIHelper._broadcastReceiver.ConnectionStatusChanged += UIHelper.OnNetworkStatusChanged;
                    Application.Context.RegisterReceiver(_broadcastReceiver, new IntentFilter("android.net.conn.CONNECTIVITY_CHANGE"));
                }
            }
            catch (Exception ex2)
            {
            }
        }

        /// <summary>
        /// Unregisters the receiver, detaches the handler and clears the field, which allows
        /// StartMonitorConnection to register a new receiver later.
        /// </summary>
        public static void Stop()
        {
            try
            {
                if (_broadcastReceiver != null)
                {
                    Application.Context.UnregisterReceiver(_broadcastReceiver);
                    _broadcastReceiver.ConnectionStatusChanged -= OnNetworkStatusChanged;
                    _broadcastReceiver = null;
                }
            }
            catch (Exception ex)
            {
            }
        }

        /// <summary>
        /// Runs on every connectivity broadcast. It probes the network again through isOnline,
        /// which also updates DataProvider, and then sets the menu icon to match. If no menu is
        /// stored, only the probe runs. If _activity is null while a menu is set, the exception is
        /// swallowed and the icon keeps its old image.
        /// </summary>
        static void OnNetworkStatusChanged(object sender, EventArgs e)
        {
            try
            {
                bool AntesDesconectado = DataProvider.Desconectado;
                bool Conectado = UIHelper.isOnline();
                if (oMenu != null)
                {
                    IMenuItem oMenuOption = null;
                    if (_activity.LocalClassName.Contains("Login"))
                    {
                        oMenuOption = oMenu.GetItem(0);

                    }
                    else
                    {
                        oMenuOption = oMenu.GetItem(2);
                    }

                    if (Conectado)
                    {
                        oMenuOption.SetIcon(Resource.Drawable.wifi_orange);

                    }
                    else
                    {
                        oMenuOption.SetIcon(Resource.Drawable.wifi);
                    }


                }


            }
            catch (Exception ex)
            {
            }
        }

        /// <summary>
        /// Pings a fixed host with a 32-byte buffer and a 1000 ms timeout. The reply that Send
        /// returns is not examined, so the result depends only on whether Send throws.
        /// </summary>
        public static bool isInternetAviable()
        {
            try
            {
                Ping ping = new Ping();
                string host = "google.com";
                byte[] buffer = new byte[32];
                int timeout = 1000;
                PingOptions pingOptions = new PingOptions();
                ping.Send(host, timeout, buffer, pingOptions);
                return true;
            }
            catch (Exception ex)
            {
                return false;
            }
        }

        /// <summary>
        /// Treats a completed TCP connect to the fixed address and port as proof of connectivity.
        /// No data is sent, and the socket is closed straight after the connect.
        /// </summary>
        public static bool isInternetAvailable2()
        {
            Netsockets.Socket oSocket = null;
            try
            {
                oSocket = new Netsockets.Socket(Netsockets.SocketType.Stream, Netsockets.ProtocolType.Tcp);
                oSocket.SendTimeout = 1500;
                oSocket.ReceiveTimeout = 1500;
                oSocket.SendBufferSize = 32768;
                oSocket.Connect("8.8.8.8", 53);
                oSocket.Close();

                return true;
            }
            catch (Netsockets.SocketException ex2)
            {
                try
                {
                    // A WouldBlock error leads to one more connect in blocking mode. Any other
                    // socket error returns false at once.
                    if (ex2.SocketErrorCode == Netsockets.SocketError.WouldBlock) // WSAEWOULDBLOCK - Ok!
                    {
                        oSocket.Blocking = true;
                        oSocket.Connect("8.8.8.8", 53);
                        oSocket.Blocking = false;
                        oSocket.Close();
                        return true;
                    }
                    return false;
                }
                catch (Exception ex)
                {
                    Datos.Consola.WriteLine("Error en isInternetAvailable segundo intento:" + ex.Message);
                    return false;
                }
            }
            catch (Exception ex)
            {
                Datos.Consola.WriteLine("Error en isInternetAvailable:" + ex.Message);
                return false;
            }
        }

        public static uint ConvertFromIpAddressToInteger(string ipAddress)
        {
            byte[] bytes = IPAddress.Parse(ipAddress).GetAddressBytes();
            // flip big-endian(network order) to little-endian
            if (BitConverter.IsLittleEndian)
                Array.Reverse(bytes);
            return BitConverter.ToUInt32(bytes, 0);
        }

        /// <summary>
        /// Asynchronous version of the connect probe. It builds the endpoint from
        /// ConvertFromIpAddressToInteger and completes a TaskCompletionSource from the result of
        /// the connect.
        /// </summary>
        public static async Task<bool> isInternetAvailable2Async()
        {
            Netsockets.Socket oSocket = null;
            try
            {
                oSocket = new Netsockets.Socket(Netsockets.SocketType.Stream, Netsockets.ProtocolType.Tcp);
                oSocket.SendTimeout = 1500;
                oSocket.ReceiveTimeout = 1500;
                oSocket.SendBufferSize = 32768;
                Netsockets.SocketAsyncEventArgs oSocketArgs = new Netsockets.SocketAsyncEventArgs();
                var ip = ConvertFromIpAddressToInteger("8.8.8.8");
                oSocketArgs.RemoteEndPoint = new IPEndPoint(ip, 53);
                // The connect result is awaited before the socket is closed, so only a completed
                // connect returns true.
                var tcsConexion = new TaskCompletionSource<bool>();
                oSocketArgs.Completed += (s, a) => tcsConexion.TrySetResult(a.SocketError == Netsockets.SocketError.Success);
                // When ConnectAsync returns false, the connect finished synchronously and
                // Completed is not raised, so the result is taken from the event args here.
                // TrySetResult ignores a second completion.
                if (!oSocket.ConnectAsync(oSocketArgs))
                {
                    tcsConexion.TrySetResult(oSocketArgs.SocketError == Netsockets.SocketError.Success);
                }
                bool bConectado = await tcsConexion.Task;
                oSocket.Close();

                return bConectado;
            }
            catch (Netsockets.SocketException ex2)
            {
                try
                {
                    // In this fallback, the method returns true as soon as the connect has been
                    // started and the socket closed, without waiting for the connect's outcome.
                    if (ex2.SocketErrorCode == Netsockets.SocketError.WouldBlock) // WSAEWOULDBLOCK - Ok!
                    {
                        oSocket.Blocking = true;
                        Netsockets.SocketAsyncEventArgs oSocketArgs = new Netsockets.SocketAsyncEventArgs();
                        var ip = ConvertFromIpAddressToInteger("8.8.8.8");
                        oSocketArgs.RemoteEndPoint = new IPEndPoint(ip, 53);
                        oSocket.ConnectAsync(oSocketArgs);
                        oSocket.Blocking = false;
                        oSocket.Close();
                        return true;
                    }
                    return false;
                }
                catch (Exception ex)
                {
                    Datos.Consola.WriteLine("Error en isInternetAvailable segundo intento:" + ex.Message);
                    return false;
                }
            }
            catch (Exception ex)
            {
                Datos.Consola.WriteLine("Error en isInternetAvailable:" + ex.Message);
                return false;
            }
        }

        /// <summary>
        /// Fills a spinner with plain strings. When pIncluirItemSeleccion is set, the placeholder
        /// "&lt;Seleccione pTipoItems&gt;" goes first and each string moves down one position. A
        /// handler is then attached that turns each selection back into the original string and
        /// raises SelectItemComboEvent. Errors are passed on to the caller.
        /// </summary>
        public static void CargarComboListaString(string pTipoItems, Spinner pCombo, List<string> pListaItems, bool pIncluirItemSeleccion, Activity pActivity)
        {
            Spinner spCombo;

            try
            {
                spCombo = pCombo;
                ArrayAdapter<string> itemAdapter = new ArrayAdapter<string>(pActivity.BaseContext, Resource.Layout.simple_spinner_item);
                if (pIncluirItemSeleccion)
                {
                    itemAdapter.Insert("<Seleccione " + pTipoItems + ">", 0);

                    for (int index = 0; index < pListaItems.Count; index++)
                    {
                        string oItem = pListaItems[index];

                        itemAdapter.Insert(oItem, index + 1);
                    }
                }
                else
                {
                    for (int index = 0; index < pListaItems.Count; index++)
                    {
                        string oItem = pListaItems[index];

                        itemAdapter.Insert(oItem, index);
                    }
                }
                itemAdapter.SetDropDownViewResource(Resource.Layout.simple_spinner_dropdown_item);
                spCombo.Adapter = itemAdapter;
                spCombo.Prompt = "Seleccione " + pTipoItems;

                // The handler from an earlier load of the same Spinner is replaced, so
                // SelectItemComboEvent is raised once per selection.
                EventHandler<AdapterView.ItemSelectedEventArgs> oHandler = (sender, e) => {
                    try
                    {


                        // The handler relies on the item id being the position, as it is for an
                        // ArrayAdapter. For example, with ["A","B"] and the placeholder, position
                        // 2 raises "B" and position 0 raises nothing. Without the placeholder,
                        // position 0 raises "A".
                        if (pListaItems.Count > 0)
                        {
                            if (pIncluirItemSeleccion)
                            {
                                if (e.Id > 0 && e.Id <= pListaItems.Count)
                                {
                                    SelectItemComboEventArgs ea = new SelectItemComboEventArgs(pListaItems[(int)e.Id - 1]);
                                    if (SelectItemComboEvent != null)
                                    {
                                        SelectItemComboEvent(spCombo, ea);
                                    }
                                }
                            }
                            else
                            {
                                if (e.Id >= 0 && e.Id <= pListaItems.Count - 1)
                                {
                                    SelectItemComboEventArgs ea = new SelectItemComboEventArgs(pListaItems[(int)e.Id]);
                                    if (SelectItemComboEvent != null)
                                    {
                                        SelectItemComboEvent(spCombo, ea);
                                    }
                                }
                            }
                        }


                    }

                    catch (Exception ex)
                    {
                        Consola.MostrarError(ex.Message, ex.TargetSite.Name.ToString() + " en " + ex.Source.ToString(), "");

                    }
                };
                // ConditionalWeakTable.Add throws if the key is already present, so the old entry
                // must be removed before the new handler is recorded.
                if (oHandlersComboString.TryGetValue(spCombo, out EventHandler<AdapterView.ItemSelectedEventArgs> oHandlerAnterior))
                {
                    spCombo.ItemSelected -= oHandlerAnterior;
                    oHandlersComboString.Remove(spCombo);
                }
                spCombo.ItemSelected += oHandler;
                oHandlersComboString.Add(spCombo, oHandler);
            }


            catch (Exception ex)
            {
                throw ex;
            }




        }

        /// <summary>
        /// Fills a spinner with the pPropiedadMostrar value of each item, read through
        /// IBase.GetPropertyValue. Every T must implement IBase, or the cast throws, and a null
        /// property value throws in ToString. The adapter is built from _activity.BaseContext, and
        /// all errors are passed on to the caller.
        /// </summary>
        public static void CargarComboLista<T>(string pTipoItems, Spinner pCombo, List<T> pListaItems, string pPropiedadMostrar, bool disabled = false, bool pAgregarItemVacio = true,int layout_combo_item =0,int layout_combo_item_seleccionar= 0, string pTextoVacio = "")
        {

            try
            {
                List<IBase> newList = pListaItems.ConvertAll(x => (IBase)x);
                Spinner spCombo;
                spCombo = pCombo;
                ArrayAdapter<string> itemAdapter = null;


                IList<string> result = (from oItem in newList.AsEnumerable()
                                        select oItem.GetPropertyValue(pPropiedadMostrar).ToString()).ToList();
             
                    // An enabled spinner uses layout_combo_item when that is nonzero and
                    // simple_spinner_item otherwise. A disabled spinner always uses
                    // simple_spinner_item_selected and ignores layout_combo_item.
                    if (!disabled)
                    {
                        itemAdapter = new ArrayAdapter<string>(_activity.BaseContext, Resource.Layout.simple_spinner_item, result);
                        pCombo.Enabled = true;
                        if (layout_combo_item != 0)
                        {
                            itemAdapter = new ArrayAdapter<string>(_activity.BaseContext, layout_combo_item, result);
                        }

                     

                }
                    else
                    {

                        itemAdapter = new ArrayAdapter<string>(_activity.BaseContext, Resource.Layout.simple_spinner_item_selected, result);
                        pCombo.Enabled = false;
                    }

                    // The empty entry (pTextoVacio, "" by default) moves every item down one
                    // position, which SeleccionarItemCombo's default start index of 1 expects.
                    // Without it, callers must pass 0 as that start index.
                    if (pAgregarItemVacio)
                    {
                        itemAdapter.Insert(pTextoVacio, 0);
                    }


                // A drop-down layout of 0 means simple_spinner_dropdown_item2 is used. Any other
                // value is used as the drop-down layout directly.
                if (layout_combo_item_seleccionar == 0)
                {
                    itemAdapter.SetDropDownViewResource(Resource.Layout.simple_spinner_dropdown_item2);
                }
                else
                {
                    itemAdapter.SetDropDownViewResource(layout_combo_item_seleccionar);
                }

                spCombo.Adapter = itemAdapter;
                spCombo.Prompt = "Seleccione " + pTipoItems;
         
            }
            catch (Exception ex)
            {
                throw ex;
            }


        
        }

        /// <summary>
        /// Focus handler for text fields. The sender must be a TextView, which gets the focused
        /// border while it has focus and the recibo border once focus leaves. Any failure,
        /// including a sender of another type, is swallowed.
        /// </summary>
        public static void FocusCampo(object sender, View.FocusChangeEventArgs e)
        {
            try
            {
                TextView oCampo = (TextView)sender;
                if (e.HasFocus)
                {

                    oCampo.SetBackgroundDrawable(_activity.Resources.GetDrawable(Resource.Drawable.textbox_bordered_with_focused));



                }
                else
                {

                    oCampo.SetBackgroundDrawable(_activity.Resources.GetDrawable(Resource.Drawable.textbox_bordered_recibo));

                }
            }
            catch (Exception ex)
            {
            }
        }

        /// <summary>
        /// Opens a date picker dialog for pFecha. It starts from the text already in the field, or
        /// from today when the field is empty. Save writes the date back as text and raises
        /// SelectFechaEvent with the given tipo. Clear empties the field without raising the event.
        /// If anything fails while the dialog is being built, the exception is swallowed and no
        /// dialog appears.
        /// </summary>
        public static void SeleccionarFecha(TextView pFecha, int tipo = 1, string titulo = "Seleccione fecha", bool pMostrarBotonLimpiar = true,Android.App.Dialog pDialog = null)
        {
            try
            {
                Android.App.Dialog dialog = new TelratorDialog(_activity, (int)TelratorDialog.TipoDialogo.Cualquiera);
                dialog.SetContentView(Resource.Layout.date_picker_dialog_fragment_compat);
                dialog.SetTitle(titulo);
                var tvItemSelFecha = pFecha;
                DatePicker edValorFecha = (DatePicker)dialog.FindViewById(Resource.Id.date_picker);
                if (tvItemSelFecha.Text != "")
                {
                    edValorFecha.DateTime = tvItemSelFecha.Text.ToDateTime();
                }
                else
                {
                    edValorFecha.DateTime = DateTime.Today;
                }
                Button btnCancelarFecha = (Button)dialog.FindViewById(Resource.Id.exit_button);
                if (btnCancelarFecha != null)
                    btnCancelarFecha.Click += (object a, EventArgs b) =>
                    {
                        // Only the cancel button shows pDialog again. Save and clear just close
                        // the picker.
                        if (pDialog != null)
                        {
                            pDialog.Show();
                        }
                        dialog.Dismiss();

                    };
                Button btnSeleccionarFecha = (Button)dialog.FindViewById(Resource.Id.save_button);
                if (btnSeleccionarFecha != null)
                    btnSeleccionarFecha.Click += (object a, EventArgs b) =>
                    {
                        // The field is filled with ToShortDateString2, so the next call reads it
                        // back through ToDateTime, and those two conversions must stay compatible.
                        tvItemSelFecha.Text = edValorFecha.DateTime.ToShortDateString2();
                        SelectFechaEventArgs ea = new SelectFechaEventArgs(edValorFecha.DateTime, tipo);
                        if (SelectFechaEvent != null)
                        {
                            SelectFechaEvent(tvItemSelFecha, ea);
                        }
                        dialog.Dismiss();

                    };
                Button btnLimpiar = (Button)dialog.FindViewById(Resource.Id.btnLimpiarFecha);
                if (!pMostrarBotonLimpiar)
                {
                    btnLimpiar.Visibility = ViewStates.Gone;
                }
                if (btnLimpiar != null)
                    btnLimpiar.Click += (object a, EventArgs b) =>
                    {
                        tvItemSelFecha.Text = "";
                        dialog.Dismiss();

                    };
                dialog.Show();

            }
            catch (Exception ex)
            {
            }
        }



        /// <summary>
        /// Reports whether any delegate in handlers has a method with the exact name pEvento. Only
        /// the method name is compared, so handlers on different types that share that name also
        /// match. A null array ends in the catch and returns false.
        /// </summary>
        public static bool HasEvent(Delegate[] handlers, string pEvento)
        {
            try
            {

                return handlers.AsEnumerable().Where(h => (h.Method.Name).ToString().Equals(pEvento)).Any();
            }
            catch (Exception ex)
            {
                return false;
            }
        }

        /// <summary>
        /// Hides the soft keyboard using the window token of the activity's focused view. It then
        /// clears focus from the decor view, so no field keeps the cursor.
        /// </summary>
        public static void HideKeyboard2()
        {
            try
            {
                var context = _activity.BaseContext;

                var imm = context.GetSystemService(Android.Content.Context.InputMethodService) as Android.Views.InputMethods.InputMethodManager;
                if (imm != null)
                {
                    var activity = _activity;
                    var token = activity.CurrentFocus?.WindowToken;
                    imm.HideSoftInputFromWindow(token, 0);

                    activity.Window.DecorView.ClearFocus();
                }

            }
            catch (System.Exception ex) {

            }
        }

        /// <summary>
        /// Hides the soft keyboard using the window token of the given view, so that view must be
        /// attached to a window. Any failure is swallowed.
        /// </summary>
        public static void HideKeyboard(View input)
        {
            try
            {
                var context = _activity.BaseContext;
                var inputMethodManager = context.GetSystemService(Context.InputMethodService).JavaCast<InputMethodManager>();
                inputMethodManager.HideSoftInputFromWindow(input.WindowToken, HideSoftInputFlags.None);
            }
            catch (System.Exception ex)
            {

            }
        }

        public static LayoutInflater GetLayoutInflater(this Context context)
        {
            return context.GetSystemService(Context.LayoutInflaterService).JavaCast<LayoutInflater>();
        }

        /// <summary>
        /// A null or missing entry counts as neither a directory nor a file. Exists and Attributes
        /// show the state cached by FileSystemInfo, which can be out of date until Refresh is
        /// called.
        /// </summary>
        public static bool IsDirectory(this FileSystemInfo fsi)
        {
            if (fsi == null || !fsi.Exists)
                return false;

            return ((fsi.Attributes & FileAttributes.Directory) == FileAttributes.Directory);
        }

        /// <summary>
        /// True only for an entry that exists and is not a directory.
        /// </summary>
        public static bool IsFile(this FileSystemInfo fsi)
        {
            if (fsi == null || !fsi.Exists)
                return false;

            return !IsDirectory(fsi);
        }

        /// <summary>
        /// An existing entry is visible unless its attributes include Hidden. A null or missing
        /// entry returns false, so it is treated as not visible.
        /// </summary>
        public static bool IsVisible(this FileSystemInfo fsi)
        {
            if (fsi == null || !fsi.Exists)
                return false;

            return !((fsi.Attributes & FileAttributes.Hidden) == FileAttributes.Hidden);
        }

        public static bool IsValidEmail(string email)
        {
            try
            {
                var addr = new System.Net.Mail.MailAddress(email);
                return addr.Address == email;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Computes the screen diagonal in inches and stores it in dSizeDevice. For example, 1080
        /// by 1920 pixels at 480 dpi gives 2.25 by 4.0 inches and a diagonal of about 4.59.
        /// DensityDpi is the generalized density bucket, so the result is approximate.
        /// </summary>
        public static void getScreenSize(Android.App.Activity pActivity)
        {
            Display display = pActivity.WindowManager.DefaultDisplay;

            DisplayMetrics displayMetrics = new DisplayMetrics();
            pActivity.WindowManager.DefaultDisplay.GetMetrics(displayMetrics);
            int width = displayMetrics.WidthPixels;
            int height = displayMetrics.HeightPixels;
            DisplayMetricsDensity density = displayMetrics.DensityDpi;

            double wi = (double)width / (double)density;
            double hi = (double)height / (double)density;
            double x = Math.Pow(wi, 2);
            double y = Math.Pow(hi, 2);
            dSizeDevice = Math.Sqrt(x + y);
        }

        /// <summary>
        /// Reads the diagonal that getScreenSize stored, which stays 0 until that method runs. The
        /// setter can override the value directly.
        /// </summary>
        public static double DeviceSize
        {
            set
            {
                dSizeDevice = value;
            }
            get
            {
                return dSizeDevice;
            }
        }

        /// <summary>
        /// Selects the spinner row whose item has pCampoComparacion equal to pId, compared as
        /// strings. Counting starts at pIndiceInicial, which must equal the number of rows placed
        /// before the list items. For example, with ids 10, 20 and 30, pId "20" and the default 1,
        /// position 2 is selected. When no item matches, position 0 is selected. A null list or a
        /// null pId leaves the selection unchanged.
        /// </summary>
        public static void SeleccionarItemCombo<T>(Spinner pCombo, String pId, List<T> pLista, string pCampoComparacion = "IdObjeto", int pIndiceInicial = 1)
        {
            try
            {
                bool EstaEnLaLista = false;
                int PosicionEstaEnLaLista = pIndiceInicial;

                if (pLista != null)
                {
                    if (pId != null)
                    {
                        foreach (Datos.IBase iItem in (pLista.ConvertAll(x => (Datos.IBase)x)))
                        {
                            if (((iItem.GetPropertyValue(pCampoComparacion)).ToString()) == pId.ToString())
                            {
                                EstaEnLaLista = true;
                                break;
                            }
                            PosicionEstaEnLaLista++;
                        }

                        if (EstaEnLaLista)
                        {
                            pCombo.SetSelection(PosicionEstaEnLaLista);
                        }
                        else
                        {
                            pCombo.SetSelection(0);
                        }
                    }
                }



            }
            catch (Exception ex)
            {
                throw ex;
            }


        }


        #endregion DIALOGOS USUARIOS

        /// <summary>
        /// Changes the technician's password: a dialog asks for the new one; it is kept in the
        /// technician's local data and in the saved login, for the offline login (the sync never
        /// sends TecnicoGrupoTecnico, and a complete sync brings the server's password back).
        /// </summary>
        public static void ModificarPassword(Activity pActivity, string pMensaje)
        {
            // The field masks the typed text as a password, and its Id lets it be found with
            // FindViewById.
            EditText txtPassword = new EditText(pActivity) { Hint = "Nueva contraseña", Id = Resource.Id.txtNuevaPassword };
            txtPassword.InputType = Android.Text.InputTypes.ClassText | Android.Text.InputTypes.TextVariationPassword;
            new AlertDialog.Builder(pActivity)
                .SetTitle("Modificar contraseña")
                .SetMessage(pMensaje)
                .SetView(txtPassword)
                .SetPositiveButton("Aceptar", delegate
                {
                    string sPass = txtPassword.Text.Trim();
                    // Input that is empty or only whitespace is ignored. The dialog still closes,
                    // and nothing is changed.
                    if (sPass == "")
                        return;
                    string sUsuario = DataProvider.GetUser();
                    // Single quotes in the user name are doubled for the DataTable filter, so
                    // `d'x` becomes `NombreUsuario = 'd''x'`. Every matching row is updated and
                    // gets a sync modification ID.
                    foreach (DataRow dr in new TecnicoGrupoTecnicoNE().GetDataTable().Select("NombreUsuario = '" + sUsuario.Replace("'", "''") + "'"))
                    {
                        dr["Password"] = sPass;
                        Negocio.Global.GenerarIDSincroModificacion(dr);
                    }
                    // The local data is saved before the new password is applied to the in-memory
                    // login, the saved login and Global.Password.
                    Global.GuardarCambiosLocalesGeneralDirecto(false);
                    DataProvider.SetLogin(sUsuario, sPass);
                    GestorArchivos.GuardarLogin(DataProvider.IdObjTecnico, sUsuario, sPass);
                    Global.Password = sPass;
                })
                .SetNegativeButton("Cancelar", delegate { })
                .Show();
        }
    }
}
