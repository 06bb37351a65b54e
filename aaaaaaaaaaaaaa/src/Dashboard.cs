/*
 * Builds the technician's home screen. OnCreate loads the planned interventions into a static
 * list, fills the summary counters and the technician name, and sets the sync icon from the
 * connection state. It then binds a one-column grid whose nested adapter reads that same static
 * list and count. Tapping an item resolves its id, puts it on an intent and starts DasboardCentro
 * in a new, cleared task. The exit button asks for confirmation, runs DataProvider.UpdateGeneral
 * and finishes the activity; the Finish override runs that update again before closing.
 */
using System;
using System.Collections.Generic;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Runtime;
using Android.Util;
using Android.Views;
using Android.Widget;
using Negocio;
using Sincronizacion;
using Entidades;
using Android.Content.PM;
using Java.Lang;
using Android.Graphics;

namespace aaaaaaaaaaaaaa
{
    [Activity(Label = "TELRATOR", ClearTaskOnLaunch = true)]
    public class Dashboard : Activity
    {
        //********************************************************************
        //********************************************************************
        // Nombre: Dashboard
        // Objetivo: Pantalla inicio de todos los usuarios.
        //********************************************************************
        //********************************************************************

        GridView grdIntervenciones;
        /// <summary>
        /// Business object shared by OnCreate, which loads the list, and the item-click handler,
        /// which resolves a tapped row by id.
        /// </summary>
        Negocio.IntervencionPlanificadaTecnicoNE oIntervencionPlanificadaTecnicoNE = new Negocio.IntervencionPlanificadaTecnicoNE();
        /// <summary>
        /// Static so the nested adapter can read the rows without a reference to the activity;
        /// OnCreate replaces it on each creation.
        /// </summary>
        public static List<IntervencionPlanificadaTecnico> oListIntervencionTecnico = new List<IntervencionPlanificadaTecnico>();
        /// <summary>
        /// Row count taken from the list in OnCreate; the adapter's Count returns it, so it must
        /// stay in step with oListIntervencionTecnico or GetView can index past the end.
        /// </summary>
        public static int intCantidad = 0;
        private ProgressDialog d;
        /// <summary>
        /// Id of the last tapped intervention, resolved through GetByID and passed as the
        /// "IdIntervencion" extra.
        /// </summary>
        private static int IdIntervencion;
        private string strMensaje = "";
        /// <summary>
        /// Set to true once an item click has started the detail screen.
        /// </summary>
        public bool NoCerrarAplicacion = false;
        /// <summary>
        /// Static intent reused for every item click; OnCreate rebuilds it against the current
        /// BaseContext, and each click overwrites the same extra and adds the flags again.
        /// </summary>
        private static Intent oDashBoardCentro = new Intent();

        /// <summary>
        /// Screen helper created in OnCreate and passed to the adapter, so header rows and item
        /// rows are sized by the same instance.
        /// </summary>
        public screen oScreen = null;

        #region hideTitleBar_UnHandleException
        /// <summary>
        /// Every close of the activity, whether by the exit dialog or by the system, first runs
        /// UpdateGeneral with false; if it throws, the exception is swallowed and the activity
        /// still finishes.
        /// </summary>
        public override void Finish()
        {
            try
            {
                // Out values required by UpdateGeneral's ref parameters; their results are
                // discarded here.
                double pBytesDownload = 0; string pStrMessage = ""; string pStrMessageSync = "";
                DataProvider.UpdateGeneral(false, ref pBytesDownload, ref pStrMessage, ref pStrMessageSync);
                base.Finish();
            }
            catch (System.Exception)
            {
                base.Finish();
            }
        }

        /// <summary>
        /// Uncaught-exception handler for Java threads; it only writes a line to the console and
        /// does nothing else with the throwable.
        /// </summary>
        private class JavaErrorCatcher :
          Java.Lang.Object, Java.Lang.Thread.IUncaughtExceptionHandler
        {
            public void UncaughtException(Java.Lang.Thread thread, Java.Lang.Throwable ex)
            {
                Consola.WriteLine("Java: Exception handling completed");
            }
        }
        #endregion hideTitleBar_UnHandleException

        /// <summary>
        /// Returns the display density scale truncated to an integer by the cast, so 1.5 gives 1
        /// and 2.625 gives 2.
        /// </summary>
        public int getDensity()
        {
            var oDispaly = WindowManager.DefaultDisplay;
            var oMetric = new DisplayMetrics();
            oDispaly.GetMetrics(oMetric);
            return (int)oMetric.Density;

        }

        #region Ciclos de Vida Activity

        protected override void OnDestroy()
        {
            // The base OnDestroy is called on every destroy; a forced full collection follows
            // on every destroy to release memory from the grid and lists.
            base.OnDestroy();

            try
            {
                System.GC.Collect(System.GC.MaxGeneration, GCCollectionMode.Forced);
                // Passing true makes the call wait for the collection to settle before returning;
                // the value is ignored, and any exception from either call is discarded.
                GC.GetTotalMemory(true);
            }
            catch (System.Exception)
            {
            }

        }

        protected override void OnResume()
        {
            
            // actualiza la consola para los mensajes
            Consola.SetContext(this);
            // Rebinding the console context before the base call lets messages shown after
            // returning to this screen use this activity rather than a stale one.
            base.OnResume();
        }

        #endregion Ciclos de Vida Activity

        //---------------------------------
        protected override void OnCreate(Bundle bundle)
        {
            base.OnCreate(bundle);

            // Any exception during setup, including one rethrown from CargarGridIntervencion, ends
            // here and is reported through Consola.MostrarError; setup steps after the failing one
            // are skipped.
            try
            {
                
                //Permite setear nuestra vista personalizada
                SetContentView(Resource.Layout.Dashboard);

                // actualiza la consola para los mensajes
                Consola.SetContext(this);

                // The handler subscribed here has an empty body.
                AndroidEnvironment.UnhandledExceptionRaiser +=
                    delegate (object sender, RaiseThrowableEventArgs args)
                    {
                    };

                //Pantalla
                oScreen = new screen();             

                // Built once per creation; the item-click handler adds the id extra and flags
                // before starting it.
                oDashBoardCentro = new Intent(this.BaseContext, new DasboardCentro().Class);

                TableRow oTableRow;

                // The four header rows are all adjusted with the same flags (false, true), while
                // item rows in GetView use (false, false).
                oTableRow = (TableRow)FindViewById(Resource.Id.fila);
                oScreen.AjustarTabla(oTableRow, false, true);

                oTableRow = (TableRow)FindViewById(Resource.Id.filacompleta);
                oScreen.AjustarTabla(oTableRow, false, true);

                oTableRow = (TableRow)FindViewById(Resource.Id.filaFechaSincro);
                oScreen.AjustarTabla(oTableRow, false, true);

                oTableRow = (TableRow)FindViewById(Resource.Id.filaSubTitulos);
                oScreen.AjustarTabla(oTableRow, false, true);

                //Captura los datos del usuario en DashBoard               
                TextView txtFechaSincro = (TextView)FindViewById(Resource.Id.txtFechaSincro);
                // Prefixes whatever DataProvider.GetLastSincro returns with a fixed label.
                txtFechaSincro.Text = "Ultima sincro: " + DataProvider.GetLastSincro();

                //Capturar Datos
                oListIntervencionTecnico = oIntervencionPlanificadaTecnicoNE.GetAll("", true);
                // Must be set before CargarGridIntervencion, because the adapter sizes its id
                // array from the list count and reports intCantidad as its Count.
                intCantidad = oListIntervencionTecnico.Count;

                // The three summary counters are read from the first record only; with an empty
                // list the labels keep their layout text.
                if (intCantidad > 0)
                {
                    //Capturar Datos
                    Entidades.IntervencionPlanificadaTecnico oIntervenciones = oListIntervencionTecnico[0];

                    TextView txtIncidencia = (TextView)FindViewById(Resource.Id.txtCantIncidencias);
                    TextView txtVisita = (TextView)FindViewById(Resource.Id.txtCantVisitas);
                    TextView txtRevision = (TextView)FindViewById(Resource.Id.txtCantRevision);

                    txtIncidencia.Text = oIntervenciones.CantIncidencias.ToString();
                    txtVisita.Text = oIntervenciones.CantVisitas.ToString();
                    txtRevision.Text = oIntervenciones.CantRevisiones.ToString();
                }

                Negocio.TecnicoGrupoTecnicoNE oTecnicpGrupoTecnicoNE = new Negocio.TecnicoGrupoTecnicoNE();
                // Filter is a text expression built from the current technician id; only the first
                // match's name is shown, and with no match the label is left unchanged.
                List<TecnicoGrupoTecnico> lstTecnicoGrupoTecnico = oTecnicpGrupoTecnicoNE.GetAll("IdObjTecnico=" + DataProvider.IdObjTecnico, "", 0);

                if (lstTecnicoGrupoTecnico.Count > 0)
                {
                    TextView txtTecnico = (TextView)FindViewById(Resource.Id.txtTecnico);
                    txtTecnico.Text = lstTecnicoGrupoTecnico[0].NombreApellido;
                }

                CargarGridIntervencion();

                //Si la aplicación esta desconectada, debe remplazar el icono Sincro
                if (Sincronizacion.SyncroServiceCliente.Desconectado)
                {
                    // Both branches look up the same refresh image and differ only in the
                    // drawable, which shows whether the sync client is disconnected.
                    ImageView oButton = FindViewById<ImageView>(Resource.Id.btnRefresh);
                    oButton.SetImageResource(Resource.Drawable.refresh_disabled);
                }
                else
                {
                    ImageView oButton = FindViewById<ImageView>(Resource.Id.btnRefresh);
                    oButton.SetImageResource(Resource.Drawable.refresh);
                }

                // The exit button opens a confirmation dialog rather than closing directly.
                Button btnSalir = FindViewById<Button>(Resource.Id.btnSalir);
                btnSalir.Click += delegate
                {
                    try
                    {
                        TelratorDialog dialogConfirmacion = new TelratorDialog(this, (int)TelratorDialog.TipoDialogo.Cualquiera);
                        dialogConfirmacion.SetTitle("Salir de la aplicación");
                        dialogConfirmacion.SetCancelable(true);
                        dialogConfirmacion.SetContentView(Resource.Layout.advertencia);

                        TextView oLabelDialog = (TextView)dialogConfirmacion.FindViewById(Resource.Id.modaltextmessage);
                        oLabelDialog.Text = "¿Seguro quiere salir de la aplicación?";
                        Button btnNo = (Button)dialogConfirmacion.FindViewById(Resource.Id.btnNo);
                        Button btnSi = (Button)dialogConfirmacion.FindViewById(Resource.Id.btnSi);

                        // Confirming runs UpdateGeneral here and then calls the overridden Finish,
                        // which runs it once more before base.Finish; on an exception the dialog
                        // is only dismissed and the activity stays open.
                        btnSi.Click += delegate
                        {
                            try
                            {
                                double pBytesDownload = 0; string pStrMessage = ""; string pStrMessageSync = "";
                                DataProvider.UpdateGeneral(false, ref pBytesDownload, ref pStrMessage, ref pStrMessageSync);
                                Finish();
                                dialogConfirmacion.Dismiss();
                            }
                            catch (System.Exception)
                            {
                                dialogConfirmacion.Dismiss();
                            }
                        };
                        btnNo.Click += delegate
                        {
                            dialogConfirmacion.Dismiss();
                        };
                        dialogConfirmacion.Show();
                    }
                    catch (System.Exception e)
                    {
                        // Errors from building the dialog are reported with the failing method's
                        // name instead of being propagated.
                        Consola.MostrarError(e.Message, e.TargetSite.Name.ToString(), "");
                    }
                };

                #region hideTitleBar_UnHandleException
                // Installed last, so it only applies if every earlier step succeeded; it is
                // attached to the thread running OnCreate.
                Java.Lang.Thread.CurrentThread().UncaughtExceptionHandler = new JavaErrorCatcher();
                #endregion hideTitleBar_UnHandleException
            }
            catch (System.Exception e)
            {
                Consola.MostrarError(e.Message, e.TargetSite.Name.ToString(), "");
            }

        }

        /// <summary>
        /// No dialog is built for any id, so ShowDialog calls on this activity produce nothing.
        /// </summary>
        protected override Dialog OnCreateDialog(int id)
        {
            return null;
        }

        /// <summary>
        /// Binds the grid to the adapter and wires item clicks; any exception is rethrown to
        /// OnCreate's handler.
        /// </summary>
        private void CargarGridIntervencion()
        {
            try
            {
                grdIntervenciones = FindViewById<GridView>(Resource.Id.gridIntervencionPlanificadaTecnico);

                oScreen.AjustarGrid(grdIntervenciones, false);

                // One column makes the grid behave as a vertical list of intervention cards.
                grdIntervenciones.SetNumColumns(1);

                grdIntervenciones.Adapter = new GridIntervencionesAdapter(this, oScreen);

                grdIntervenciones.ItemClick += delegate (object sender, AdapterView.ItemClickEventArgs args)
                {
                    // Asks the sync client to connect, with the arguments true, 6000 and true,
                    // before the lookup runs.
                    Sincronizacion.SyncroServiceCliente.Conectar(true, 6000, true);
                    // Position to id goes through the adapter's GetItemId, which only returns what
                    // GetView stored for that position, then GetByID loads the record and its
                    // IdObjeto is kept.
                    IdIntervencion = oIntervencionPlanificadaTecnicoNE.GetByID(grdIntervenciones.Adapter.GetItemId(args.Position).ToString(), true).IdObjeto;

                    oDashBoardCentro.PutExtra("IdIntervencion", IdIntervencion);                    

                    // NewTask with ClearTask starts the detail screen in a fresh task and clears
                    // the current one, so this dashboard is not left underneath it.
                    oDashBoardCentro.AddFlags(ActivityFlags.NewTask);
                    oDashBoardCentro.AddFlags(ActivityFlags.ClearTask);
                    StartActivity(oDashBoardCentro);
                    // Dismisses and drops a held progress dialog if one exists, so it is not left
                    // attached to a closing window.
                    if (d != null)
                    {
                        d.Dismiss();
                        d = null;
                    }
                    NoCerrarAplicacion = true;
                };
            }
            catch (System.Exception e)
            {
                throw e;
            }
        }

        //-----------------------
        public class GridIntervencionesAdapter : BaseAdapter
        {
            //Instancia un objeto tipo Context para actualizar la pantalla
            Context MyContext;
            private screen oScreen;

            Negocio.RevisionNE oRevisionNE = new Negocio.RevisionNE();
            /// <summary>
            /// Sized from the static list when the adapter is constructed; slots stay 0 until
            /// GetView fills them for a position.
            /// </summary>
            private int[] strIdObjeto = new int[Dashboard.oListIntervencionTecnico.Count];

            //Define un constructor de la clase GridIntervencionesAdapter() que acepta un argumento de tipo Context que renderiza la pantalla
            public GridIntervencionesAdapter(Context _MyContext, screen pScreen)
            {
                MyContext = _MyContext;
                oScreen = pScreen;
            }

            public override long GetItemId(int position)
            {
                // Returns the object id that GetView recorded for this position, so a position
                // must have been rendered first or the result is 0.
                return strIdObjeto[position];
            }

            //Devuelve la cantidad de items
            public override int Count
            {
                get
                {
                    // Uses the static count rather than the array length; both come from the same
                    // list in OnCreate.
                    return Dashboard.intCantidad;
                }
            }

            //Metodo GetItem
            public override Java.Lang.Object GetItem(int position)
            {
                // Items are not exposed as Java objects; callers go through GetItemId and the
                // static list instead.
                return null;
            }

            #region coldefine

            //Define el método GetView que construye los items de la grilla
            public override View GetView(int position, View convertView, ViewGroup parent)
            {
                View v = convertView; ;

                try
                {
                    // A new item layout is inflated on every call and convertView is not reused;
                    // it is only returned if inflation itself throws.
                    v = ((LayoutInflater)MyContext.GetSystemService("layout_inflater")).Inflate(Resource.Layout.item, null);

                    IntervencionPlanificadaTecnico oIntervenciones = Dashboard.oListIntervencionTecnico[position];

                    TextView codigo = (TextView)v.FindViewById(Resource.Id.txtCodigoIntervencion);
                    TableRow oTebleRow = (TableRow)v.FindViewById(Resource.Id.filaCodigoIntervencion);
                    codigo.Text = oIntervenciones.Codigo;
                    oScreen.AjustarTabla (oTebleRow, false, false);

                    TextView prioridad = (TextView)v.FindViewById(Resource.Id.txtPrioridad);
                    TableRow oTableRow1 = (TableRow)v.FindViewById(Resource.Id.filaPrioridad);
                    oScreen.AjustarTabla(oTableRow1, false, false);
                    // Priority 1 shows "NOR" and 2 shows "URG"; any other value leaves the
                    // layout's text in place.
                    switch (oIntervenciones.Prioridad)
                    {
                        case 1:
                            prioridad.Text = "NOR";
                            break;
                        case 2:
                            prioridad.Text = "URG";
                            break;
                    }

                    // The red arrow is made visible only for priority 2; because views are never
                    // recycled, other rows keep the layout's default visibility.
                    if (oIntervenciones.Prioridad == 2)
                    {
                        ImageView flecha = (ImageView)v.FindViewById(Resource.Id.flecharoja);
                        flecha.Visibility = ViewStates.Visible;
                    }

                    TextView txtFechaCita = (TextView)v.FindViewById(Resource.Id.txtFechaCita);
                    TableRow oTableRow2 = (TableRow)v.FindViewById(Resource.Id.filaFechaCita);
                    oScreen.AjustarTabla(oTableRow2, false, false);
                    // The planned date is converted to UTC before being formatted by
                    // ToShortDateString2.
                    txtFechaCita.Text = oIntervenciones.FechaPrevista.ToUniversalTime().ToShortDateString2();

                    TextView txtNombreCentro = (TextView)v.FindViewById(Resource.Id.txtNombreCentro);
                    TableRow oTableRow3 = (TableRow)v.FindViewById(Resource.Id.filaNombreCentro);
                    oScreen.AjustarTabla(oTableRow3, false, false);
                    txtNombreCentro.Text = oIntervenciones.Centro.Descripcion;

                    TextView txtAcciones = (TextView)v.FindViewById(Resource.Id.txtIntervencionesAcciones);
                    TableRow oTableRow4 = (TableRow)v.FindViewById(Resource.Id.filaIntervencionesAcciones);
                    
                    oScreen.AjustarTabla(oTableRow4, false, false);
                    txtAcciones.Text = oIntervenciones.Acciones;

                    // Applies the configured row text size to all five text fields of the item
                    // together.
                    oScreen.AjustarTexto(Config.getRowSizeText(), prioridad, codigo, txtFechaCita, txtNombreCentro, txtAcciones);

                    // Recording the id here is what makes GetItemId, and therefore the item-click
                    // lookup, work for this position.
                    strIdObjeto[position] = oIntervenciones.IdObjeto;

                    return v;
                }
                catch (System.Exception e)
                {
                    // On failure the error is reported and whatever view exists is still returned,
                    // which may be a partly filled item.
                    Consola.MostrarError(e.Message, e.TargetSite.Name.ToString(), "");
                    return v;
                }
            }
            #endregion coldefine
        }
    }
}
