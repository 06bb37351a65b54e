/*
 * Shows one planned intervention's work list, chosen by the IdIntervencion intent extra, and opens
 * the MainTabs screen for whichever item is picked. OnCreate loads the intervention, fills the
 * header labels, points the static oListTrabajos and intCantidad at its ListaAcciones, then builds
 * the grid. GridTrabajosCentroAdapter reads those statics and, while drawing each row, records
 * that row's object id and type for the click handler. An incidence opens MainTabs directly. A
 * revision first runs DescargarRevision on a background task, then FinDescargarRevision on the UI
 * thread, and the two pass the centre, date, periodicity and result text through fields.
 */
using System;
using System.Collections.Generic;
using Android.App;
using Android.Content;
using Android.Graphics;
using Android.OS;
using Android.Views;
using Android.Widget;
using Entidades;
using Negocio;
using Android.Text.Method;
using Java.IO;
using Android.Util;
using System.Threading;
using System.Threading.Tasks;
using Datos;

using Xamarin.Essentials;

namespace aaaaaaaaaaaaaa
{
    [Activity(Label = "TELRATOR")]
    public class DasboardCentro : Activity
    {
        private GridView grdTrabajosCentro;
        private ProgressDialog d;
        /// <summary>
        /// Static so the nested adapter can read it; OnCreate points it at the loaded
        /// intervention's ListaAcciones each time.
        /// </summary>
        public static List<Object> oListTrabajos = new List<Object>();
        /// <summary>
        /// Row count the adapter reports; OnCreate sets it from oListTrabajos.Count.
        /// </summary>
        public static int intCantidad = 0;
        /// <summary>
        /// Static and overwritten by each OnCreate, so every DasboardCentro instance shares the
        /// most recently loaded intervention id.
        /// </summary>
        static int IdIntervencion;

        private static Android.Content.Intent oDashBoardCentro = new Android.Content.Intent();
        private static Android.Content.Intent oEdicion = new Android.Content.Intent();

        /// <summary>
        /// Also static, so the button and grid handlers read the intervention loaded by the latest
        /// OnCreate.
        /// </summary>
        static IntervencionPlanificadaTecnico oIntervencionPlanificadaTecnico;

        IntervencionPlanificadaTecnicoNE oIntervencionPlanificadaTecnicoNE = new IntervencionPlanificadaTecnicoNE();
        RevisionPlanificadaTecnicoNE oRevisionPlanificadaTecnicoNE = new RevisionPlanificadaTecnicoNE();
        private IncidenciaNE oIncidenciaNE = new IncidenciaNE();
        public bool NoCerrarAplicacion = false;

        /// <summary>
        /// These four are set by the revision click, read by DescargarRevision on a background task
        /// and then by FinDescargarRevision.
        /// </summary>
        private static int idCentro;
        private static string strFecha;
        private static int idPeriodicidad;
        private static int idObjeto;
        /// <summary>
        /// Not assigned in this class, so DescargarRevision passes 0 as the zone.
        /// </summary>
        private int idZona;
        /// <summary>
        /// Result text that DescargarRevision writes and FinDescargarRevision branches on; "OK"
        /// opens the revision, and the other values it checks are handled there.
        /// </summary>
        private string strMensaje = "";
        private screen oScreen;
        /// <summary>
        /// Truncates the display density to an int, so 1.5 becomes 1 and 2.75 becomes 2.
        /// </summary>
        public int getDensity()
        {
            Display display = WindowManager.DefaultDisplay;
            Android.Util.DisplayMetrics outMetrics = new DisplayMetrics();
            display.GetMetrics(outMetrics);
            return (int)outMetrics.Density;
        }
        public override void Finish()
        {
            base.Finish();
        }

  

        /// <summary>
        /// Detaches the handler added in OnCreate, so the environment event no longer references
        /// this activity. It then forces a full collection; GetTotalMemory(true) waits for that
        /// collection to finish before returning.
        /// </summary>
        protected override void OnDestroy()
        {
            Android.Runtime.AndroidEnvironment.UnhandledExceptionRaiser -= AndroidEnvironment_UnhandledExceptionRaiser;
            // base.OnDestroy runs whether or not the activity is finishing.
            base.OnDestroy();

            try
            {
                System.GC.Collect(System.GC.MaxGeneration, GCCollectionMode.Forced);
                System.GC.GetTotalMemory(true);
            }
            catch (Exception e)
            {
                Consola.MostrarError(e.Message, e.TargetSite.Name.ToString(), "");
            }
        }
        /// <summary>
        /// Gives Consola this activity as its context again on each resume, after another screen
        /// such as MainTabs has set its own.
        /// </summary>
        protected override void OnResume()
        {
            Consola.SetContext(this);
            base.OnResume();
        }
        /// <summary>
        /// Everything after base.OnCreate runs in one try, so a failure at any step leaves the
        /// later labels, grid and buttons unset and is only reported through Consola.
        /// </summary>
        protected override void OnCreate(Bundle bundle)
        {
            base.OnCreate(bundle);
            try
            {
                SetContentView(Resource.Layout.DashboardLayout_Centro);

                Consola.SetContext(this);

                // Defaults to 0 when the extra is absent.
                IdIntervencion = Intent.GetIntExtra("IdIntervencion", 0);

                oIntervencionPlanificadaTecnico = oIntervencionPlanificadaTecnicoNE.GetByID(IdIntervencion.ToString(), true);
         
                // Subscribed here and removed in OnDestroy.
                Android.Runtime.AndroidEnvironment.UnhandledExceptionRaiser += AndroidEnvironment_UnhandledExceptionRaiser;
                TextView oTextView = (TextView)FindViewById(Resource.Id.lblCodigo);
                oTextView.Text = oIntervencionPlanificadaTecnico.Codigo.ToString();

                // A local screen instance, not the oScreen field, sizes the four header rows.
                screen oScreen = new screen();

                TableRow oTableRow = (TableRow)FindViewById(Resource.Id.tableRow1);
                oScreen.AjustarTabla(oTableRow, false, true);
                oTableRow = (TableRow)FindViewById(Resource.Id.tableRow2);
                oScreen.AjustarTabla(oTableRow, false, true);
                oTableRow = (TableRow)FindViewById(Resource.Id.tableRow3);
                oScreen.AjustarTabla(oTableRow, false, true);
                oTableRow = (TableRow)FindViewById(Resource.Id.tableRow4);
                oScreen.AjustarTabla(oTableRow, false, true);

                oTextView = (TextView)FindViewById(Resource.Id.lblFechaUltimoSync);
                oTextView.Text = "Ultima sincro: " + DataProvider.GetLastSincro().ToString();

                // Empties the list the static still holds from an earlier load, then points the
                // static at this intervention's ListaAcciones.
                oListTrabajos.Clear();
                oListTrabajos = oIntervencionPlanificadaTecnico.ListaAcciones;
                intCantidad = oListTrabajos.Count;

                // The incidence and preventive counters are written only when there is at least
                // one work item; with none, the layout's own text stays.
                if(intCantidad > 0)
                {
                    oTextView = (TextView)FindViewById(Resource.Id.lblCantIncidenciasDashboardCentro);
                    oTextView.Text = oIntervencionPlanificadaTecnico.CantIncidenciasIntervencion.ToString();
                    oTextView = (TextView)FindViewById(Resource.Id.lblCantPreventivosDashboardCentro);
                    oTextView.Text = oIntervencionPlanificadaTecnico.CantRevisionesIntervencion.ToString();
                }               

                oTextView = (TextView)FindViewById(Resource.Id.lblIdTecnico);
                oTextView.Text = DataProvider.getTecnico();

                // Must run after oListTrabajos and intCantidad are set, because the adapter takes
                // its array lengths from oListTrabajos.Count when it is built.
                CargarGridTrabajos();

                // Red dot when the sync client reports it is disconnected, green otherwise.
                if (Sincronizacion.SyncroServiceCliente.Desconectado)
                {
                    ImageView oImageView = (ImageView)FindViewById(Resource.Id.imageView1);
                    oImageView.SetImageResource(Resource.Drawable.puntorojo);
                }
                else
                {
                    ImageView oImageView = (ImageView)FindViewById(Resource.Id.imageView1);
                    oImageView.SetImageResource(Resource.Drawable.puntoverde);
                }

                // Replaces the current thread's Java uncaught-exception handler with one that only
                // writes a log line.
                Java.Lang.Thread.CurrentThread().UncaughtExceptionHandler = new DasboardCentro.JavaErrorCatcher();

                ((Button)FindViewById(Resource.Id.BtnSync)).Visibility = ViewStates.Invisible;

                Button oButton = (Button)FindViewById(Resource.Id.btnCerrarDashboard);
                // Finishing here leads to OnDestroy, which detaches the exception handler.
                oButton.Click += delegate
                {
                    try
                    {
                        this.Finish();
                    }
                    catch (Exception ex)
                    {
                        Consola.MostrarError(ex.Message, ex.TargetSite.Name.ToString(), "");
                    }
                };

                oButton = (Button)FindViewById(Resource.Id.btnGestionar);
                // Opens MainTabs with content type 1 for the intervention itself, together with
                // its four tab layouts and captions; no intIDPadre is sent, so MainTabs reads 0.
                oButton.Click += delegate
                {
                    try
                    {
                        Intent oDashBoardGestion = new Intent();

                        oDashBoardGestion = new Intent(this.BaseContext, typeof(MainTabs));
                        oDashBoardGestion.PutExtra("intTipoContenido", 1);
                        oDashBoardGestion.PutExtra("intIDContenido", IdIntervencion);
                        oDashBoardGestion.PutExtra("strCodigoContenido", oIntervencionPlanificadaTecnico.Codigo);
                        oDashBoardGestion.PutExtra("strLblCodigoContenido", "Intervención:");
                        oDashBoardGestion.PutExtra("intIDCentro", oIntervencionPlanificadaTecnico.IdObjCentro);
                        oDashBoardGestion.PutExtra("intIdLayoutBotonUno", Resource.Layout.IntervencionDatosGenerales);
                        oDashBoardGestion.PutExtra("intIdLayoutBotonDos", Resource.Layout.IntervencionAccion);
                        oDashBoardGestion.PutExtra("intIdLayoutBotonTres", Resource.Layout.IntervencionGasto);
                        oDashBoardGestion.PutExtra("intIdLayoutBotonCuatro", Resource.Layout.IntervencionFacturacion);

                        oDashBoardGestion.PutExtra("BotonUnoText", "Datos Intervención");
                        oDashBoardGestion.PutExtra("BotonDosText", "Acciones");
                        oDashBoardGestion.PutExtra("BotonTresText", "Gastos T.");
                        oDashBoardGestion.PutExtra("BotonCuatroText", "Facturación");

                        oDashBoardGestion.AddFlags(ActivityFlags.BroughtToFront);

                        this.StartActivity(oDashBoardGestion);
                    }
                    catch (Exception ex)
                    {
                        Consola.MostrarError(ex.Message, ex.TargetSite.Name.ToString(), "");
                    }
                };

            }
            catch (Exception ex)
            {
                Consola.MostrarError(ex.Message, ex.TargetSite.Name.ToString(), "");
            }
        }

        /// <summary>
        /// Returns without setting the event's Handled flag, so the exception keeps its default
        /// handling.
        /// </summary>
        private void AndroidEnvironment_UnhandledExceptionRaiser(object sender, Android.Runtime.RaiseThrowableEventArgs e)
        {
            return;
        }

        /// <summary>
        /// Installed as the Java uncaught-exception handler in OnCreate; it logs a fixed line and
        /// does not inspect the thread or throwable.
        /// </summary>
        private class JavaErrorCatcher : Java.Lang.Object, Java.Lang.Thread.IUncaughtExceptionHandler
        {
            public void UncaughtException(Java.Lang.Thread thread, Java.Lang.Throwable ex)
            {
                Consola.WriteLine("Java: Exception handling completed");
            }


        }

        /// <summary>
        /// No dialog is created for any id.
        /// </summary>
        protected override Dialog OnCreateDialog(int id)
        {
            return null;

        }

        /// <summary>
        /// Binds a single-column grid to a new adapter and wires a click that routes on the row's
        /// recorded type: 0 for an incidence, anything else for a revision. Ids and types come from
        /// arrays the adapter fills in GetView, so they hold real values for rows that have been
        /// drawn.
        /// </summary>
        private void CargarGridTrabajos()
        {
            try
            {                
                screen oScreen = new screen();
                grdTrabajosCentro = FindViewById<GridView>(Resource.Id.grdTrabajosCentro);
                oScreen.AjustarGrid(grdTrabajosCentro, false);
                grdTrabajosCentro.SetNumColumns(1);
                grdTrabajosCentro.Adapter = new GridTrabajosCentroAdapter(this, oScreen);

                grdTrabajosCentro.ItemClick += delegate (object sender, Android.Widget.AdapterView.ItemClickEventArgs args)
                {
                    // Asks the sync client to connect before either branch fetches data.
                    Sincronizacion.SyncroServiceCliente.Conectar(true, 6000, true);

                    if (((GridTrabajosCentroAdapter)grdTrabajosCentro.Adapter).GetTipo(args.Position) == 0)
                    {
                        // The recorded object id, narrowed to int for the intIDContenido extra.
                        long itemvalue = ((GridTrabajosCentroAdapter)grdTrabajosCentro.Adapter).GetItemId(args.Position);


                        // Loads the incidence by intervention id and object id, here only to show
                        // its Codigo as the header code in MainTabs.
                        Incidencia oIncidencia = oIncidenciaNE.GetByID(IdIntervencion, ((GridTrabajosCentroAdapter)grdTrabajosCentro.Adapter).GetItemId(args.Position).ToString());

                        Android.Content.Intent oEdicion = new Android.Content.Intent();
                        oEdicion = new Android.Content.Intent(this.BaseContext, typeof(MainTabs));
                        // Content type 2 with intIDPadre set to the intervention;
                        // FinDescargarRevision uses the same type for revisions.
                        oEdicion.PutExtra("intTipoContenido", 2);
                        oEdicion.PutExtra("intIDContenido", (int)itemvalue);
                        oEdicion.PutExtra("intIDPadre", IdIntervencion);
                        oEdicion.PutExtra("strCodigoContenido", oIncidencia.Codigo);
                        oEdicion.PutExtra("strLblCodigoContenido", "Código:");
                        oEdicion.PutExtra("intIDCentro", oIntervencionPlanificadaTecnico.IdObjCentro);
                        oEdicion.PutExtra("intIdLayoutBotonUno", Resource.Layout.IncidenciaDatosGenerales);
                        oEdicion.PutExtra("intIdLayoutBotonDos", Resource.Layout.IncidenciaAccion);
                        oEdicion.PutExtra("intIdLayoutBotonTres", Resource.Layout.IncidenciaDiagnostico);
                        oEdicion.PutExtra("intIdLayoutBotonCuatro", Resource.Layout.IncidenciaMaterial);

                        oEdicion.PutExtra("BotonUnoText", "Datos Incidencia");
                        oEdicion.PutExtra("BotonDosText", "Acciones Realizadas");
                        oEdicion.PutExtra("BotonTresText", "Diagnostico");
                        oEdicion.PutExtra("BotonCuatroText", "Materiales");

                        oEdicion.AddFlags(ActivityFlags.NewTask);
                        oEdicion.AddFlags(ActivityFlags.BroughtToFront);

                        this.StartActivity(oEdicion);
                    }
                    else
                    {
                        // Looks up the revision by its object id and copies its date, centre,
                        // periodicity and object id into static fields for the background
                        // download.
                        RevisionPlanificadaTecnico oRevisionPlanificadaTecnico = oRevisionPlanificadaTecnicoNE.GetByID(((GridTrabajosCentroAdapter)grdTrabajosCentro.Adapter).GetItemId(args.Position).ToString());
                        // The date travels as text and DescargarRevision turns it back with
                        // ToDateTime, so ToShortDateString2 and ToDateTime must use matching
                        // formats.
                        strFecha = oRevisionPlanificadaTecnico.FechaPrevista.ToShortDateString2();
                        idCentro = oRevisionPlanificadaTecnico.IdObjCentro;
                        idPeriodicidad = oRevisionPlanificadaTecnico.IdObjPeriodicidad;
                        idObjeto = oRevisionPlanificadaTecnico.IdObjeto;

                        Centro oCentro = new CentroNE().GetByID(idCentro.ToString());

                        d = new ProgressDialog(this);
                        d.SetTitle("Cargando revisión...");
                        // This local strMensaje hides the field of the same name, so the dialog
                        // text never becomes the result the background task reports.
                        string strMensaje = String.Format("Por favor espere\r\n{0}", oCentro.Descripcion);
                        d.SetMessage(strMensaje);
                        d.Show();

                        // ContinueWith runs whether or not the task faults, and RunOnUiThread
                        // moves FinDescargarRevision onto the UI thread, where it dismisses the
                        // dialog and may start an activity.
                        Task.Factory.StartNew(() => DescargarRevision()).ContinueWith(task => RunOnUiThread(() => FinDescargarRevision()));
                    }
                };
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Runs off the UI thread and reports only through strMensaje. When
        /// RevisionNE.ExisteRevision returns false, the text comes from
        /// GetDatosResultadoRevisionAnterior, called with the last zone-revision sync time.
        /// Otherwise the cached revision data set is dropped, DataProvider reopens it with a final
        /// argument of true, and the result is "OK".
        /// </summary>
        private void DescargarRevision()
        {
            try
            {
                // Cleared first so a value left by an earlier click can't be read as this
                // download's result.
                strMensaje = "";
                if (!new RevisionNE().ExisteRevision(idCentro, strFecha.ToDateTime(), idPeriodicidad, idZona))
                {
                    DateTimeOffset? oFechaUltimaSincronizacion = new DateTimeOffset();
                    oFechaUltimaSincronizacion = null;

                    oFechaUltimaSincronizacion = Global.GetFechaUltimaSincronizacionZonaRevision();

                    RevisionHistoricoCentroNE oRevisionHistoricoNE = new RevisionHistoricoCentroNE();
                    strMensaje = oRevisionHistoricoNE.GetDatosResultadoRevisionAnterior(idCentro, strFecha.ToDateTime(), 
                        idPeriodicidad, idZona, oFechaUltimaSincronizacion);
                }
                else
                {
                    // Si ya los equipos están descargados forzar reload
                    GestorArchivos.ArchivoDatRevision.Ds = null;
                    // Parses the date text back from the form the click stored it in.
                    DateTime dt = strFecha.ToDateTime();
                    DataProvider.Open(idCentro, idPeriodicidad, dt, idZona, "", true);

                    strMensaje = "OK";
                }

               
            }
            catch (Exception ex)
            {
                // On an exception strMensaje stays empty, so FinDescargarRevision only
                // closes the progress dialog.
                Consola.MostrarError(ex.Message, ex.TargetSite.Name.ToString(), "");
            }
        }

        /// <summary>
        /// Turns strMensaje into an outcome on the UI thread. "OK" opens the revision in MainTabs
        /// and closes the progress dialog. "NO" closes it and shows the connection notice. Any
        /// other non-empty text except "OKWaitLogin" closes it and shows the text in an error
        /// alert, while empty text or "OKWaitLogin" only closes it. Exceptions raised here are
        /// swallowed.
        /// </summary>
        private void FinDescargarRevision()
        {
            try
            {
                if (strMensaje == "OK")
                {
                    strMensaje = "";

                    // Looked up by idObjeto, the object id the click stored, to read its Codigo
                    // for the header.
                    RevisionPlanificadaTecnico oRevisionPlanificadaTecnico = oRevisionPlanificadaTecnicoNE.GetByID(idObjeto.ToString());

                    Android.Content.Intent oEdicion = new Android.Content.Intent();
                    oEdicion = new Android.Content.Intent(this.BaseContext, typeof(MainTabs));
                    oEdicion.PutExtra("intTipoContenido", 2);
                    oEdicion.PutExtra("intIDContenido", idObjeto);
                    oEdicion.PutExtra("intIDPadre", IdIntervencion);
                    oEdicion.PutExtra("strCodigoContenido", oRevisionPlanificadaTecnico.Codigo);
                    oEdicion.PutExtra("strLblCodigoContenido", "Código:");
                    oEdicion.PutExtra("intIDCentro", oRevisionPlanificadaTecnico.IdObjCentro);
                    // No intIdLayoutBotonDos extra is sent, so MainTabs reads 0 for the second tab
                    // and hides it, even though its caption is set.
                    oEdicion.PutExtra("intIdLayoutBotonUno", Resource.Layout.RevisionDatosGenerales);
                    oEdicion.PutExtra("intIdLayoutBotonTres", Resource.Layout.RevisionIncidencia);
                    oEdicion.PutExtra("intIdLayoutBotonCuatro", Resource.Layout.RevisionMaterial);

                    oEdicion.PutExtra("BotonUnoText", "Datos Revisión");
                    oEdicion.PutExtra("BotonDosText", "Revisión Equipos");
                    oEdicion.PutExtra("BotonTresText", "Incidencias");
                    oEdicion.PutExtra("BotonCuatroText", "Materiales");

                    oEdicion.AddFlags(ActivityFlags.NewTask);
                    oEdicion.AddFlags(ActivityFlags.BroughtToFront);

                    this.StartActivity(oEdicion);

                    if(d != null)
                    {
                        d.Dismiss();
                        d = null;
                    }

                    NoCerrarAplicacion = true;
                }
                else if (strMensaje == "NO")
                {
                    d.Dismiss();
                    d = null;
                    Consola.MostrarError("Se requiere conexión a internet para poder acceder a la revision por primera vez.", "OnTimeEvent", "Aviso");
                }
                else if (strMensaje != "OKWaitLogin" && strMensaje != "")
                {
                    if (d != null)
                    {
                        d.Dismiss();
                        d = null;
                    }

                    AlertDialog.Builder builder = new AlertDialog.Builder(this);
                    builder.SetMessage(strMensaje);
                    builder.SetTitle("Error");
                    builder.Show();
                }
                else if (d != null)
                {
                    d.Dismiss();
                    d = null;
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Draws each work item from the static oListTrabajos and, as a side effect of GetView,
        /// records each item's IdObjeto and a type flag (0 incidence, 1 revision) by position;
        /// GetItemId and GetTipo return these to the click handler. Until a row is drawn its slots
        /// hold 0, so GetTipo reports 0 for it.
        /// </summary>
        public class GridTrabajosCentroAdapter : BaseAdapter
        {
            Context MyContext;
            private screen oScreen;
            /// <summary>
            /// Both arrays are sized from oListTrabajos.Count when the adapter is constructed;
            /// positions must be below that length.
            /// </summary>
            int[] strIdObjeto = new int[DasboardCentro.oListTrabajos.Count];
            int[] intTipo = new int[DasboardCentro.oListTrabajos.Count];

            RevisionNE oRevisionNE = new RevisionNE();

            public GridTrabajosCentroAdapter(Context _MyContext, screen pScreen)
            {
                MyContext = _MyContext;
                oScreen = pScreen;
            }

            public override long GetItemId(int position)
            {
                return strIdObjeto[position];
            }
            public long GetTipo(int position)
            {
                return intTipo[position];
            }
            /// <summary>
            /// Reports intCantidad, which OnCreate sets to the same list's count, instead of
            /// reading the list.
            /// </summary>
            public override int Count
            {
                get
                {
                    return DasboardCentro.intCantidad;
                }
            }
            /// <summary>
            /// Returns null for every row; callers use GetItemId and GetTipo instead.
            /// </summary>
            public override Java.Lang.Object GetItem(int position)
            {
                return null;
            }
            /// <summary>
            /// Inflates a fresh row each time instead of reusing convertView, fills it from the
            /// item at position and records that item's id and type.
            /// </summary>
            public override View GetView(int position, View convertView, ViewGroup parent)
            {
                View view = convertView;
                try
                {
                    view = (LayoutInflater.From(MyContext).Inflate(Resource.Layout.GridTrabajosLayout, null));
                    Object oTemp = DasboardCentro.oListTrabajos[position];
                    Incidencia oIncidencia = null;
                    RevisionPlanificadaTecnico oRevisionPlanificada = null;
                    // Anything that is not an Incidencia is cast to RevisionPlanificadaTecnico;
                    // any other type throws, and the catch returns the inflated but unfilled row.
                    if (oTemp is Incidencia)
                    {
                        oIncidencia = (Incidencia)oTemp;
                    }
                    else
                    {
                        oRevisionPlanificada = (RevisionPlanificadaTecnico)oTemp;
                    }
                    TableRow oTr1 = (TableRow)view.FindViewById(Resource.Id.tableRow1);
                    TableRow oTr2 = (TableRow)view.FindViewById(Resource.Id.tableRow2);
                    TableRow oTr3 = (TableRow)view.FindViewById(Resource.Id.tableRow3);
                    TableRow oTr4 = (TableRow)view.FindViewById(Resource.Id.tableRow4);

                    oScreen.AjustarTabla(oTr1, false, false);
                    oScreen.AjustarTabla(oTr2, false, false);
                    oScreen.AjustarTabla(oTr3, false, false);
                    oScreen.AjustarTabla(oTr4, false, false);
                    TextView lblTextoTrabajos = (TextView)view.FindViewById(Resource.Id.lblTextoTrabajos);
                    TextView lblFechaTrabajos = (TextView)view.FindViewById(Resource.Id.lblFechaTrabajos);
                    TextView lblTipoTrabajos = (TextView)view.FindViewById(Resource.Id.lblTipoTrabajos);
                    TextView lblDescripcionTrabajos = (TextView)view.FindViewById(Resource.Id.lblDescripcionTrabajos);
                    // Applies the fixed size 12 from Config.getRowSizeText to all four labels.
                    oScreen.AjustarTexto(Config.getRowSizeText(), lblTextoTrabajos, lblFechaTrabajos, lblTipoTrabajos, lblDescripcionTrabajos);

                    if (oIncidencia != null)
                    {
                        // Shows the severity code, or an empty label when the severity or its code
                        // is null.
                        if (oIncidencia.Severidad != null)
                        {
                            lblTextoTrabajos.Text = oIncidencia.Severidad.Cod != null ? oIncidencia.Severidad.Cod : "";
                        }
                        else
                        {
                            lblTextoTrabajos.Text = "";
                        }
                        // The urgent marker is made visible only when Urgente equals 1; otherwise
                        // the layout's default visibility stays.
                        if(oIncidencia.Severidad != null && oIncidencia.Severidad.Urgente == 1)
                        {
                            ((ImageView)view.FindViewById(Resource.Id.imageView1)).Visibility = ViewStates.Visible;
                        }
                        // Dates are converted to UTC before formatting, for incidences and
                        // revisions alike.
                        lblFechaTrabajos.Text = oIncidencia.FechaPrevista.ToUniversalTime().ToShortDateString2();
                        lblTipoTrabajos.Text = "Incidencia";
                        lblDescripcionTrabajos.Text = oIncidencia.Problema;
                        strIdObjeto[position] = oIncidencia.IdObjeto;
                        intTipo[position] = 0;
                    }
                    else
                    {
                        // Revisions show the fixed texts "NOR" and "Preventivo"; each label is
                        // null-checked in this branch.
                        if (lblTextoTrabajos != null)
                            lblTextoTrabajos.Text = "NOR";

                        if (lblFechaTrabajos != null)
                            lblFechaTrabajos.Text = oRevisionPlanificada.FechaPrevista.ToUniversalTime().ToShortDateString2();

                        if (lblTipoTrabajos != null)
                            lblTipoTrabajos.Text = "Preventivo";

                        if (lblDescripcionTrabajos != null)
                            lblDescripcionTrabajos.Text = oRevisionPlanificada.Concepto;

                        strIdObjeto[position] = oRevisionPlanificada.IdObjeto;
                        intTipo[position] = 1;
                    }

                    return view;
                }
                catch (Exception)
                {

                    return view;
                }

            }
        }
    }
}
