/*
 * Shows the recorded anomalies of one planned revision as an expandable list with one group per
 * zone, and lets the user narrow that list by zone or by equipment group. On a fresh start,
 * OnCreate loads the revision named by the "IdRevision" extra and builds a header group plus one
 * group per zone that has anomalies. It builds the groups on a background thread, opening each
 * needed revision data file, and then binds the adapter on the UI thread. The groups, the
 * revision, the zone list and the adapter live in static fields, so a recreated instance rebuilds
 * the list from them without querying again. Context-menu filters, the barcode scan result and the
 * "actualizar" result from child screens all end in the adapter's ActualizarLista, fed with the
 * current zone and group filters held in intZona and intConjunto.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Threading.Tasks;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.Content.Res;
using Android.OS;
using Android.Runtime;
using Android.Text;
using Android.Util;
using Android.Views;
using Android.Widget;
using Negocio;
using Entidades;
using Java.IO;
using Android.Graphics;

namespace aaaaaaaaaaaaaa
{
    /// <summary>
    /// Declaring Orientation and ScreenSize as handled changes means rotation does not recreate the
    /// activity; it calls OnConfigurationChanged instead. AdjustPan pans the window rather than
    /// resizing it when the keyboard opens.
    /// </summary>
    [Activity(Label = "Telrator", WindowSoftInputMode = SoftInput.AdjustPan, ConfigurationChanges = Android.Content.PM.ConfigChanges.Orientation | Android.Content.PM.ConfigChanges.ScreenSize)]
    public class DetalleAnomaliasRevision : Activity
    {
        /// <summary>
        /// These business-object instances are static, so every instance of this activity shares
        /// them.
        /// </summary>
        private static RevisionPlanificadaTecnicoNE oRevisionPlanificadaNE = new RevisionPlanificadaTecnicoNE();

        private static ZonaNE oZonaNE = new ZonaNE();
        private static CentroNE oCentroNE = new CentroNE();
        private static TipoEquipamientoNE oTipoEquipamientoNE = new TipoEquipamientoNE();
        private static EquipamientoNE oEquipamientoNE = new EquipamientoNE();
        private static ResultadoRevisionNE oResultadoRevisionNE = new ResultadoRevisionNE();
        private static RevisionNE oRevisionNE = new RevisionNE();

        private static GrupoEquipamientoNE oGrupoEquipamientoNE = new GrupoEquipamientoNE();
        /// <summary>
        /// Used for the anomaly counts and detail queries in OnCreate and the zone filter, and
        /// replaced with a new instance on each OnCreate.
        /// </summary>
        private ZonaDetalleAnomaliaNE oZonaDetalleAnomaliaNE = new ZonaDetalleAnomaliaNE();

        private static CapturaRevisionNE oCapturaNE = new CapturaRevisionNE();



        private static ZonaDetalleAnomaliaNE oZonaDetalleRevisionNE = new ZonaDetalleAnomaliaNE();

        /// <summary>
        /// Key 0 holds the header group, which carries the revision and has no zone or detail. Keys
        /// 1..n follow the order of oListZonasFinal. Being static, the dictionary survives activity
        /// recreation, and OnCreate clears it only when there is no saved bundle.
        /// </summary>
        private static Dictionary<int, GrupoZonaAnomalia> dictGroup = new Dictionary<int, GrupoZonaAnomalia>();
        /// <summary>
        /// Loaded from the "IdRevision" extra in OnCreate and reused by the restore path, the
        /// filters and the action bar.
        /// </summary>
        private static RevisionPlanificadaTecnico oRevision = null;
        /// <summary>
        /// Every zone of the revision's centre, sorted by description; this full list, not the
        /// filtered one, is what the adapter receives.
        /// </summary>
        private static List<Zona> oListZonas = null;
        /// <summary>
        /// Reentrancy flag for Guardar, shared across instances.
        /// </summary>
        private static bool guardando = false;
        private static Java.IO.File _dir;
        /// <summary>
        /// Set true when an anomaly's revision is not found by ExisteRevision, and overwritten with
        /// the result of ActualizarLista after refreshes.
        /// </summary>
        static bool bBloquearCierre = false;

        ExpandableListView lstDetalleRevision;
        Android.App.ProgressDialog _progressDialog = null;

        int intRevision;
        /// <summary>
        /// Turned off when the revision is precerrada or cerrada, then pushed to the adapter once
        /// it is bound.
        /// </summary>
        private bool bEditable = true;
        static DetalleRevisionAnomaliasListViewAdapter oAdapter = null;
        /// <summary>
        /// Equipment-group filter; 0 means no group filter and is the value used for the initial
        /// load.
        /// </summary>
        private int intConjunto = 0;
        /// <summary>
        /// Zone filter passed to ActualizarLista; choosing "Todas las zonas" in the zone dialog
        /// stores -1 here rather than 0.
        /// </summary>
        private int intZona = 0;
        private List<String> lstKeys = new List<string>();
        /// <summary>
        /// Zones that have anomalies, in display order. When the centre itself has anomalies, the
        /// list may start with a pseudo zone (IdObjeto 0, Tag 0). Real zones carry Tag 1, and the
        /// Tag is later used as the EsZona value in the detail query.
        /// </summary>
        List<Zona> oListZonasFinal = new List<Zona>();
        /// <summary>
        /// All detail items of every group, flattened in group order.
        /// </summary>
        private List<ZonaGrupoDetalleAnomalia> oListTodosItemsDetalle = new List<ZonaGrupoDetalleAnomalia>();
        bool esta_precerrada = false;
        bool cerrada = false;
        /// <summary>
        /// Captured in OnCreateOptionsMenu and handed to UIHelper.Init on each resume; it is null
        /// until the menu has been created.
        /// </summary>
        IMenu oMenuConfig = null;
        /// <summary>
        /// CancelarProgreso dismisses this dialog when it is set.
        /// </summary>
        Dialog dialogTexto = null;

        /// <summary>
        /// Back closes the screen without setting a result, and any error from Finish is swallowed.
        /// </summary>
        public override void OnBackPressed()
        {
            try
            {
                Finish();
            }
            catch (Exception) { }
        }

        #region Ciclo de vida de la aplicación
        /// <summary>
        /// Undoes what OnCreate set up: it detaches the crash handler, releases the drawables of
        /// the view tree, and then forces a full collection.
        /// </summary>
        protected override void OnDestroy()
        {
            try
            {
                // UnhandledExceptionRaiser is a static event, so without this removal it would
                // keep this destroyed instance alive and still call its CrashHandler.
                AndroidEnvironment.UnhandledExceptionRaiser -= CrashHandler;
                UIHelper.UnbindDrawables(Window.DecorView);

                base.OnDestroy();

                // Forces a blocking collection of all generations; GetTotalMemory(true) waits for
                // collection to settle before it returns.
                System.GC.Collect(System.GC.MaxGeneration, System.GCCollectionMode.Forced);
                System.GC.GetTotalMemory(true);
            }
            catch (Exception) { }
        }

        /// <summary>
        /// Because of the ConfigurationChanges declared on the class, rotations land here and only
        /// the base handling runs.
        /// </summary>
        public override void OnConfigurationChanged(Configuration newConfig)
        {
            try
            {
                base.OnConfigurationChanged(newConfig);
            }
            catch (Exception) { }
        }

        /// <summary>
        /// Responds to a low-memory signal with the same forced full collection used in OnDestroy
        /// before passing the signal on.
        /// </summary>
        public override void OnLowMemory()
        {
            try
            {
                System.GC.Collect(System.GC.MaxGeneration, System.GCCollectionMode.Forced);
                System.GC.GetTotalMemory(true);
                base.OnLowMemory();
            }
            catch (Exception) { }
        }

        /// <summary>
        /// Turns off the SincroTimer while this screen is in front and points Consola and UIHelper
        /// at this instance.
        /// </summary>
        protected override void OnResume()
        {
            try
            {
                SincroTimer.Activado = false;
                Consola.SetContext(this);
                UIHelper.Init(this, oMenuConfig);
            }
            catch (Exception)
            { }
            // Called outside the try so the base resume always runs, as Android requires, even if
            // the setup above throws.
            base.OnResume();

        }
        #endregion

        /// <summary>
        /// Photos go to a "Telrator" folder under the public Pictures directory. The folder is
        /// created only when missing.
        /// </summary>
        private void CreateDirectoryForPictures()
        {
            // The folder path is rebuilt on every call and stored in the static _dir shared by all
            // instances.
            _dir = new Java.IO.File(
                Android.OS.Environment.GetExternalStoragePublicDirectory(Android.OS.Environment.DirectoryPictures), "Telrator");
            if (!_dir.Exists())
            {
                _dir.Mkdirs();
            }
        }

        /// <summary>
        /// Asks the package manager which activities can handle the image-capture action with
        /// MatchDefaultOnly. It returns false for a null or empty list, and also after showing the
        /// message of any exception.
        /// </summary>
        private bool IsThereAnAppToTakePictures()
        {
            try
            {
                Intent intent = new Intent(Android.Provider.MediaStore.ActionImageCapture);
                IList<Android.Content.PM.ResolveInfo> availableActivities =
                    this.PackageManager.QueryIntentActivities(intent, Android.Content.PM.PackageInfoFlags.MatchDefaultOnly);
                return availableActivities != null && availableActivities.Count > 0;
            }
            catch (Exception ex)
            {
                Consola.MostrarMensaje(ex.Message.ToString(), "Telrator", 0, true);
                return false;
            }
        }

        /// <summary>
        /// Returns the current display rotation, or Rotation90 when reading it throws.
        /// </summary>
        public Android.Views.SurfaceOrientation getRotation()
        {
            try
            {
                Display display = WindowManager.DefaultDisplay;
                DisplayMetrics outMetrics = new DisplayMetrics();
                return display.Rotation;
            }
            catch (Exception e)
            {
                return SurfaceOrientation.Rotation90;
            }
        }

        /// <summary>
        /// Handles two kinds of results: a barcode scan and an "actualizar" notice from a child
        /// screen. Both end by reloading the adapter with the current filters.
        /// </summary>
        protected override void OnActivityResult(int requestCode, [GeneratedEnum] Result resultCode, Intent data)
        {
            try
            {
                base.OnActivityResult(requestCode, resultCode, data);
                Consola.SetContext(this);

                // Cancelled results and results for request code 1001 are ignored.
                if (resultCode == Result.Ok && requestCode != 1001)
                {
                    // The scan started in OnContextItemSelected comes back here. The trimmed
                    // barcode is looked up as an equipment-group id, and when a group is found it
                    // becomes the group filter and the list is reloaded for the current zone. Any
                    // failure is dropped silently.
                    if (data.Action == "com.google.zxing.client.android.SCAN")
                    {
                        try
                        {
                            String barcode = data.GetStringExtra("SCAN_RESULT");
                            String format = data.GetStringExtra("SCAN_RESULT_FORMAT");
                            GrupoEquipamiento oGrupoEquipCapturado = null;
                            oGrupoEquipCapturado = oGrupoEquipamientoNE.GetByID(barcode.Trim());
                            if (oGrupoEquipCapturado != null)
                            {
                                intConjunto = oGrupoEquipCapturado.IdObjeto;
                                oAdapter.ActualizarLista(oRevision, intZona, intConjunto);
                            }
                        }
                        catch (Exception)
                        {
                        }
                    }

                    // A child screen reports back with zone, system and group ids; the list is
                    // reloaded only when its "HuboCambios" extra is 1.
                    if (data.Action == "actualizar")
                    {
                        if (oAdapter != null && lstDetalleRevision != null)
                        {
                            SincroTimer.Activado = false;
                            int idZonaActualizar = data.GetIntExtra("idZonaActualizar", 0);
                            int idSistemaActualizar = data.GetIntExtra("idSistemaActualizar", 0);
                            // A missing "idConjunto" extra resets the group filter to 0, which is
                            // no group filter.
                            intConjunto = data.GetIntExtra("idConjunto", 0);
                            int HuboCambios = data.GetIntExtra("HuboCambios", 0);
                            if (HuboCambios == 1)
                            {
                                // The call passes no progress advance and cancellable, so the
                                // dialog offers only the "Ocultar" button and the reload keeps
                                // running when it is hidden.
                                CrearProgressBar("Actualizando detalle de anomalias...", "Por favor espere.", 0, false, true);
                                // The reload runs on a thread-pool task and its bool result is
                                // stored in bBloquearCierre. The continuation also runs off the UI
                                // thread, so it posts all view work back with RunOnUiThread.
                                Task.Factory.StartNew(() =>
                                                            {
                                                                return bBloquearCierre = oAdapter.ActualizarLista(oRevision, intZona, intConjunto, false, idZonaActualizar, idSistemaActualizar, string.Empty);
                                                            }
                                                    ).ContinueWith((Task<bool> task) =>
                                                    {
                                                        RunOnUiThread(() =>
                                                        {

                                                            FinalizarProgressBar();
                                                                
                                                            oAdapter.NotifyDataSetChanged();
                                                            lstDetalleRevision.Invalidate();
                                                            // Spins on the UI thread until the adapter's
                                                            // AreAllItemsEnabled returns true, and only then
                                                            // expands the requested group.
                                                            do
                                                            {
                                                            } while (oAdapter.AreAllItemsEnabled() == false);
                                                            
                                                            // The group to reopen comes from a static on the
                                                            // anomalies adapter; -1 means none.
                                                            int intExpandir = DetalleRevisionAnomaliasListViewAdapter.GrupoExpandir;
                                                            if (intExpandir != -1)
                                                            {
                                                                lstDetalleRevision.ExpandGroup(intExpandir);
                                                            }

                                                        });

                                                    });

                            }

                        }
                    }

                }
            }
            catch (Exception ex)
            {
                // Any error in handling the result is only logged.
                Consola.WriteLine("Da error:" + ex.Message);
            }
        }



        /// <summary>
        /// A fresh start queries the database and builds the groups in the background. A restored
        /// instance reuses the static groups instead. Any exception reaches the outer catch, which
        /// can reload the repository and restart the screen or end the process.
        /// </summary>
        protected override async void OnCreate(Bundle bundle)
        {
            try
            {
                base.OnCreate(bundle);
                SetContentView(Resource.Layout.DetalleRevisionAnomalia);

                Consola.SetContext(this);

                // With no saved bundle, static state left by an earlier instance is dropped so the
                // load below starts empty. With a bundle, the statics are kept for the restore
                // branch.
                if (bundle == null)
                {
                    dictGroup.Clear();
                    oAdapter = null;
                    lstDetalleRevision = null;
                    oRevision = null;
                    oListZonas = null;
                }

                // Must be paired with the removal in OnDestroy. When it fires, CrashHandler saves
                // general data and restarts this screen.
                AndroidEnvironment.UnhandledExceptionRaiser += CrashHandler;
                // Both branches set _dir to the same path; the folder is created only when a
                // camera app is available.
                if (IsThereAnAppToTakePictures())
                {
                    CreateDirectoryForPictures();
                }
                else
                {
                    DetalleAnomaliasRevision._dir = new Java.IO.File(
                    Android.OS.Environment.GetExternalStoragePublicDirectory(Android.OS.Environment.DirectoryPictures), "Telrator");
                }
                FindViewById<LinearLayout>(Resource.Id.layoutMensajeRevisionInfo).Visibility = ViewStates.Gone;

                // The revision id defaults to 0 when the extra is missing.
                intRevision = Intent.GetIntExtra("IdRevision", 0);

                oRevision = oRevisionPlanificadaNE.GetByID(intRevision.ToString());

                // A revision with PreCerrado or Cerrado equal to 1 makes the list read-only
                // through bEditable.
                if (oRevision != null)
                {
                    if (oRevision.PreCerrado == 1 || oRevision.Cerrado == 1)
                    {
                        bEditable = false;
                    }
                }

                // The new, resolve and view-detail buttons are hidden on this screen.
                FindViewById<ImageView>(Resource.Id.btnNuevaAnomalia).Visibility = ViewStates.Gone;//ocultar
                FindViewById<ImageView>(Resource.Id.btnResolverAnomalia).Visibility = ViewStates.Gone;//ocultar
                FindViewById<ImageView>(Resource.Id.btnVerDetalleAnomalia).Visibility = ViewStates.Gone;//ocultar

                //imgFiltrarConjunto
                var imgFiltrarConjunto = FindViewById<ImageView>(Resource.Id.btnFiltrarConjunto);
                // Touch gives visual feedback on the icon, and hover handling is attached only
                // above API level 10.
                imgFiltrarConjunto.Touch += Global.TouchIcon;
                if (Convert.ToInt32(Android.OS.Build.VERSION.SdkInt) > 10)
                {
                    imgFiltrarConjunto.Hover += Global.HoverIcon;
                }
                imgFiltrarConjunto.Focusable = true;
                imgFiltrarConjunto.Clickable = true;
                // A click opens the context menu built in OnCreateContextMenu, which holds the
                // zone and equipment-group filters.
                RegisterForContextMenu(imgFiltrarConjunto);
                imgFiltrarConjunto.Click += delegate
                {
                    OpenContextMenu(imgFiltrarConjunto);
                };

                // Returns to the revision detail screen for the same revision. SingleTop and
                // ClearTop bring an existing instance forward instead of stacking a new one, and
                // this screen then finishes.
                var btnVolver = FindViewById<ImageView>(Resource.Id.btnVolverDetalle);
                btnVolver.Touch += Global.TouchIcon;
                if (Convert.ToInt32(Android.OS.Build.VERSION.SdkInt) > 10)
                {
                    btnVolver.Hover += Global.HoverIcon;
                }
                btnVolver.Click += delegate
                {
                    try
                    {
                        Intent i = new Intent(this.BaseContext, typeof(DetalleRevision));
                        i.PutExtra("IdRevision", oRevision.IdObjeto);
                        i.AddFlags(ActivityFlags.SingleTop);
                        i.AddFlags(ActivityFlags.BroughtToFront);
                        i.AddFlags(ActivityFlags.ClearTop);
                        StartActivityForResult(i, 1000);
                        Finish();
                    }

                    catch (Exception ex)
                    {
                        Consola.MostrarMensaje(ex.Message.ToString(), "Telrator", 0, true);
                    }


                };

                var btnCerrar = FindViewById<ImageView>(Resource.Id.btnCerrarDetalle);
                btnCerrar.Touch += Global.TouchIcon;
                if (Convert.ToInt32(Android.OS.Build.VERSION.SdkInt) > 10)
                {
                    btnCerrar.Hover += Global.HoverIcon;
                }
                btnCerrar.Click += delegate
                {
                    try
                    {
                        Finish();
                    }
                    catch (Exception) { }
                };
                // Keeps the closed and pre-closed states in instance fields, separately from
                // bEditable.
                if (oRevision.Cerrado == 1)
                {
                    cerrada = true;
                }
                if (oRevision.PreCerrado == 1)
                {
                    esta_precerrada = true;
                }
                configureActionBar();
                // Each creation gets a fresh instance for the count and detail queries below.
                oZonaDetalleAnomaliaNE =new ZonaDetalleAnomaliaNE();
                // Fresh-start load: it builds the zone list here and then the groups on a
                // background thread.
                if (bundle == null)
                {
                    // Resets a static flag kept by the revision detail adapter.
                    DetalleRevisionListViewAdapter.bSacaFoto = false;

                    dictGroup.Clear();

                    // Indexes every equipment-group row by IdObjeto. Dictionary.Add throws on a
                    // repeated id, which would end OnCreate in the outer catch.
                    Dictionary<int, DataRow> dictEquipos = new Dictionary<int, DataRow>();

                    foreach (DataRow rowEquipo in oGrupoEquipamientoNE.GetDataTable().Rows)
                        dictEquipos.Add((int)rowEquipo["IdObjeto"], rowEquipo);

                    // The header group is stored under key 0 and has no zone and no detail list;
                    // its ID field is set to 1.
                    GrupoZonaAnomalia group0 = new GrupoZonaAnomalia();
                    group0.ID = 1;
                    group0.Cabecera = oRevision;
                    group0.ListDetalle = null;
                    group0.Zona = null;

                    dictGroup.Add(0, group0);

                    // Counts the centre-level anomalies (EsZona=0) of this revision code in the
                    // revision's centre. If any exist, a pseudo zone named after the centre, with
                    // IdObjeto 0 and Tag 0, is put first so those anomalies get their own group.
                    int iCantidad = oZonaDetalleAnomaliaNE.GetCount("CodigoRevision='" + oRevision.Codigo + "' AND EsZona=0  AND IdObjCentro=" + oRevision.Centro.IdObjeto.ToString());
                    if (iCantidad > 0)
                    {
                        Zona oZonaNueva = new Zona();
                        oZonaNueva.IdObjeto = 0;
                        oZonaNueva.Descripcion = oRevision.Centro.Descripcion;
                        oZonaNueva.IdObjCentro = oRevision.Centro.IdObjeto;
                        oZonaNueva.Tag = 0;
                        oListZonasFinal.Add(oZonaNueva);
                    }
                    // Loads all zones of the centre sorted by description; each one is kept only
                    // if it has anomalies.
                    oListZonas = oZonaNE.GetAll("IdObjCentro=" + oRevision.Centro.IdObjeto.ToString(), "descripcion ASC");
                    foreach (var oZona in oListZonas)
                    {
                        // First counts the zone's rows for the current group filter (0 on a fresh
                        // start). If there is no group filter and that count is 0, it falls back
                        // to counting the zone-level rows (EsZona=1). For example, a zone with no
                        // group-0 rows but 2 EsZona=1 rows is kept with Tag 1.
                        iCantidad = oZonaDetalleAnomaliaNE.GetCount("CodigoRevision='" + oRevision.Codigo + "' AND IdObjGrupoEquipamiento=" + intConjunto.ToString() + " AND IdObjZona=" + oZona.IdObjeto.ToString());
                        if (intConjunto == 0 && iCantidad == 0)
                        {
                            iCantidad = oZonaDetalleAnomaliaNE.GetCount("CodigoRevision='" + oRevision.Codigo + "' AND EsZona=1 AND IdObjZona=" + oZona.IdObjeto.ToString());
                        }
                        if (iCantidad > 0)
                        {
                            oZona.Tag = 1;
                            oListZonasFinal.Add(oZona);
                        }
                    }


                    // Group keys start at 1 because key 0 is the header, so group i is the i-th
                    // entry of oListZonasFinal.
                    int i = 1;

                    // Id of the last revision file loaded; consecutive items that resolve to the
                    // same file skip the reload.
                    String nombrearchivorevisioncargado = "";


                    var oTiposEquipo = oTipoEquipamientoNE.GetDataTable();
                    // Shows the progress dialog on the UI thread before the worker thread starts;
                    // the worker closes it in the finally on the UI thread.
                    CrearProgressBar("Telrator", "Cargando detalle de anomalias de revision, por favor espere", 0, false, true);
                    // A plain thread does the database and file work, and all view changes are
                    // posted back through RunOnUiThread.
                    new System.Threading.Thread(new System.Threading.ThreadStart(delegate
                    {
                        try
                        {
                            foreach (var oZona in oListZonasFinal)
                            {
                                List<ZonaGrupoDetalleAnomalia> oTempListZonas = new List<ZonaGrupoDetalleAnomalia>();
                                List<ZonaGrupoDetalleAnomalia> oItemList = new List<ZonaGrupoDetalleAnomalia>();
                                // A zone tagged 2 skips the query and produces an empty group; the
                                // zones built above carry Tag 0 or 1.
                                if ((int)oZona.Tag != 2)
                                {
                                    // The zone's Tag becomes the EsZona filter, so the centre
                                    // pseudo zone (Tag 0, IdObjeto 0) selects centre-level rows.
                                    // Rows are ordered by system type and then by child type, and
                                    // a group filter adds IdObjGrupoEquipamiento to the query.
                                    if (intConjunto == 0)
                                    {
                                        oItemList = oZonaDetalleAnomaliaNE.GetDetalleAnomalias("CodigoRevision='" + oRevision.Codigo + "' AND IdObjCentro=" + oRevision.Centro.IdObjeto.ToString() + " AND EsZona=" + oZona.Tag + " AND IdObjZona=" + oZona.IdObjeto.ToString() + "", "IdObjTipoEquipamientoSistema ASC, IdObjTipoEquipamientoHijo ASC");
                                    }
                                    else
                                    {
                                        oItemList = oZonaDetalleAnomaliaNE.GetDetalleAnomalias("CodigoRevision='" + oRevision.Codigo + "' AND  IdObjCentro=" + oRevision.Centro.IdObjeto.ToString() + " AND IdObjGrupoEquipamiento=" + intConjunto.ToString() + " AND EsZona=" + oZona.Tag + " AND IdObjZona=" + oZona.IdObjeto.ToString() + "", "IdObjTipoEquipamientoSistema ASC, IdObjTipoEquipamientoHijo ASC");
                                    }
                                }
                                foreach (ZonaGrupoDetalleAnomalia oItemZona in oItemList)
                                {
                                    // Stamps each item with the planned revision's id before it
                                    // goes into a group.
                                    oItemZona.IdRevisionPlanificada = oRevision.IdObjeto;
                                    //Aquí validamos que exista la revisión para el centro, tg y la zona en el archvio .dat
                                    int intGrupo = 0;
                                    // Centre-level items use group 0, and zone items use their
                                    // zone id; this value is passed both to ExisteRevision and to
                                    // DataProvider.Open.
                                    if (oItemZona.EsZona == 0)
                                    {
                                        intGrupo = 0;
                                    }
                                    else
                                    {
                                        intGrupo = oItemZona.IdObjZona;
                                    }
                                    // The revision is looked up by centre, planned date,
                                    // periodicity, group and code. Only when it exists is its
                                    // data-file id built, from the centre, the planned date in UTC
                                    // as a short date string, the zone and the code.
                                    if (oRevisionNE.ExisteRevision(oItemZona.IdObjCentro, oRevision.FechaPrevista, oItemZona.IdObjPeriodicidad, intGrupo, oRevision.Codigo))
                                    {
                                        string IdArchivoRevision = GestorArchivos.GenerateIDArchivoRevision(oItemZona.IdObjCentro, 0, oRevision.FechaPrevista.ToUniversalTime().ToShortDateString2(), oItemZona.IdObjZona, oRevision.Codigo, false);// truncar la fecha
                                        // Items are loaded in zone order, so runs of items in the
                                        // same file load it only once.
                                        if (IdArchivoRevision != nombrearchivorevisioncargado)
                                        {

                                            // The current dataset is cleared first. A cached
                                            // dataset from dicArchivosRevision is reused and has
                                            // its change file applied; otherwise DataProvider.Open
                                            // reads the file.
                                            GestorArchivos.ArchivoDatRevision.Ds = null;
                                            if (GestorArchivos.dicArchivosRevision.ContainsKey(IdArchivoRevision))
                                            {
                                                GestorArchivos.ArchivoDatRevision.Ds = GestorArchivos.dicArchivosRevision[IdArchivoRevision];
                                                GestorArchivos.CargarArchivoCambiosRevision(IdArchivoRevision, false, "", false);
                                                nombrearchivorevisioncargado = IdArchivoRevision;
                                            }
                                            else
                                            {
                                                DataProvider.Open(oItemZona.IdObjCentro, oItemZona.IdObjPeriodicidad, oRevision.FechaPrevista, intGrupo, oRevision.Codigo, true);
                                                nombrearchivorevisioncargado = IdArchivoRevision;
                                            }

                                        }
                                    }
                                    else
                                    {
                                        // An anomaly whose revision cannot be found sets
                                        // bBloquearCierre, but the item is still listed.
                                        bBloquearCierre = true;
                                    }
                                    // Both branches add the item; the only difference is that, for
                                    // non-inheritable system types, Sistema is replaced by
                                    // TipoEquipamientoHijo unless the item's SistemaHeredable flag
                                    // is set.
                                    if (oTipoEquipamientoNE.EsHeredable(oItemZona.IdObjTipoEquipamientoSistema) > 0)
                                        oTempListZonas.Add(oItemZona);
                                    else
                                    {
                                        if (!oItemZona.SistemaHeredable)
                                            oItemZona.Sistema = oItemZona.TipoEquipamientoHijo;
                                        else
                                        {
                                            oItemZona.Sistema = oItemZona.Sistema;
                                        }
                                        oTempListZonas.Add(oItemZona);

                                    }
                                }

                                // One group per zone, keyed by i, carrying the revision as header,
                                // the zone and its prepared items; the items are also appended to
                                // the flattened list.
                                GrupoZonaAnomalia group = new GrupoZonaAnomalia();
                                group.ID = i;
                                group.Cabecera = oRevision;
                                group.ListDetalle = oTempListZonas;
                                group.Zona = oZona;


                                // Adding a key that already exists would throw; keys stay unique
                                // because the dictionary was cleared above and i only grows.
                                dictGroup.Add(i, group);
                                oListTodosItemsDetalle.AddRange(oTempListZonas);
                                i++;
                            }//Fin del foreach de zonas
                        }
                        catch (Exception ex)
                        {
                            // An exception stops the remaining zones, but the groups already added
                            // stay and the adapter below is still built from them.
                            Consola.MostrarError(ex.Message.ToString(), ex.TargetSite.Name.ToString() + " en " + ex.Source.ToString(), "");
                        }

                        // The adapter is built on the worker thread after the loop, whether or not
                        // it failed, and receives the full zone list rather than the filtered one.
                        oAdapter = new DetalleRevisionAnomaliasListViewAdapter(this, oListZonas, dictGroup, oRevision);

                        RunOnUiThread(() =>
                        {
                            try
                            {

                                // The list view is looked up and bound only on the UI thread.
                                // Group 0, the header, is expanded, and editability is applied
                                // after the adapter is set.
                                lstDetalleRevision = FindViewById<ExpandableListView>(Resource.Id.lsListaDetalleRevision);
                                lstDetalleRevision.ViewTreeObserver.GlobalLayout += new EventHandler(Global.OnGlobalLayoutWithPosition);
                                lstDetalleRevision.SetAdapter(oAdapter);

                                lstDetalleRevision.ExpandGroup(0);
                                oAdapter.Editable = bEditable;
                                // With no zone that has anomalies, only the header group is shown
                                // and a toast explains why.
                                if (oListZonasFinal.Count == 0)
                                {
                                    Toast.MakeText(this, "No existen anomalias registradas para la revisión actual", ToastLength.Long).Show();
                                }
                            }
                            catch (Exception ex)
                            {
                                Consola.MostrarError(ex.Message.ToString(), ex.TargetSite.Name.ToString() + " en " + ex.Source.ToString(), "");
                            }
                            finally
                            {
                                // Runs even after an error, so the rotation lock is released and
                                // the progress dialog always closes.
                                Global.QuitarFijacionRotacion(this);
                                FinalizarProgressBar();
                            }

                        });
                    })).Start();
                }
                else //Si el bundle no es null es que la aplicación se regreso al primer plano y ya no se tiene que cargar la info desde la BD
                {
                    // Restore path: it rebuilds the adapter from the static groups, revision and
                    // zones left by the earlier instance, without querying again.
                    try
                    {
                        oAdapter = new DetalleRevisionAnomaliasListViewAdapter(this, oListZonas, dictGroup, oRevision);
                        // The thread only posts to the UI thread, so all the work below runs on
                        // the UI thread.
                        new System.Threading.Thread(new System.Threading.ThreadStart(delegate
                        {
                            RunOnUiThread(() =>
                            {
                                try
                                {

                                    lstDetalleRevision = FindViewById<ExpandableListView>(Resource.Id.lsListaDetalleRevision);
                                    // Uses static state of the revision detail adapter. When it
                                    // reports changes, the list is reloaded for its current zone
                                    // with the zone and group filters at 0; otherwise the existing
                                    // data is only redrawn.
                                    if (DetalleRevisionListViewAdapter.TieneCambios)
                                    {
                                        int idZona = DetalleRevisionListViewAdapter.idZonaActual;
                                        bBloquearCierre = oAdapter.ActualizarLista(oRevision, 0, 0, false, idZona);

                                    }
                                    else
                                    {
                                        oAdapter.NotifyDataSetChanged();
                                        lstDetalleRevision.RefreshDrawableState();
                                        lstDetalleRevision.Invalidate();
                                    }
                                    // The adapter is bound only after it has been refreshed.
                                    lstDetalleRevision.SetAdapter(oAdapter);
                                    
                                    oAdapter.NotifyDataSetChanged();
                                    // Spins on the UI thread until the adapter reports all items
                                    // enabled, before any group is expanded.
                                    do
                                    {
                                    } while (oAdapter.AreAllItemsEnabled() == false);
                                                                    
                                    lstDetalleRevision.ExpandGroup(0);

                                    // Unlike the result handler, this path reads the group to
                                    // reopen from the revision detail adapter; -1 means none.
                                    int intExpandir = DetalleRevisionListViewAdapter.GrupoExpandir;
                                    if (intExpandir != -1)
                                    {
                                        lstDetalleRevision.ExpandGroup(intExpandir);
                                    }
                                    
                                }
                                catch (Exception e)
                                {
                                    Consola.WriteLine("Da un error lista " + e.Message);
                                }
                            });
                        })).Start();
                    }
                    catch (Exception ex)
                    {
                        Consola.MostrarMensaje(ex.Message, "Telrator", 0, true);
                    }
                }

            }
            catch (Exception e)
            {

                try
                {
                    // An empty technician id is treated as the process having been restored by the
                    // system after losing its state. It logs the error and tries to reload the
                    // general repository.
                    if (string.IsNullOrEmpty(GestorArchivos.IdTecnico))
                    {
                        Datos.Consola.WriteLine("Se detecto un cierre forzado de la app desde el SO por el error: " + e.Message);
                        Datos.Consola.WriteLine("El detalle del error es el siguiente: " + e.ToString());
                        Datos.Log.RegisterException(e);
                        

                        // On success, it marks the intent as restored and re-enters OnCreate with
                        // a null bundle so the fresh-start path runs, then asks the user whether
                        // to exit.
                        if (await Global.RecargarRepositorioGeneral())
                        {
                            Intent.PutExtra("restaurada", 1);
                            this.OnCreate(null, null);
                            Global.PreguntarSalirApp(this, "Se están detectando falta de recursos disponibles en el dispositivo y TELRATOR puede experimentar problemas al restaurarse desde segundo plano. Por favor cierre otras aplicaciones. Se intentara reiniciar TELRATOR para evitar comportamiento no deseado. Si después de unos segundos no se reinicia, ábrala manualmente. ¿Desea salir?");
                            return;
                        }
                        else
                        {
                            // When the repository cannot be reloaded, it forces a collection,
                            // finishes every activity in the task and kills the process.
                            try
                            {
                                System.GC.Collect(System.GC.MaxGeneration, System.GCCollectionMode.Forced);
                                System.GC.GetTotalMemory(true);
                            }
                            catch (Exception) { }
                            AndroidX.Core.App.ActivityCompat.FinishAffinity(this);
                            Android.OS.Process.KillProcess(Android.OS.Process.MyPid());
                            return;
                        }
                    }

                    // With a technician id present, the exception is only recorded.
                    Datos.Log.RegisterException(e);
                }
                catch (Exception) { }
            }
        }

        /// <summary>
        /// Starts a new instance for the same revision with no saved bundle, so it runs the
        /// fresh-start load.
        /// </summary>
        private void RestartActivity()
        {
            Finish();
            Intent intent = new Intent(this, this.Class);
            intent.PutExtra("IdRevision", intRevision);
            StartActivity(intent);
        }

        /// <summary>
        /// Runs for unhandled exceptions while this activity is subscribed. It saves general data
        /// and then restarts the screen. The size, file name and message returned by the save are
        /// not used, and any error here is swallowed.
        /// </summary>
        private void CrashHandler(object sender, RaiseThrowableEventArgs args)
        {
            try
            {
                double dTam = 0;
                string strArchivo = "";
                string strMensajeRespuesta = "";
                DataProvider.GuardarGeneral(ref dTam, ref strArchivo, ref strMensajeRespuesta);
                RestartActivity();
            }
            catch (Exception ex) { }

        }
        /// <summary>
        /// Reloads the revision and sets an Ok result carrying its id, a state code and the
        /// equipment count. Cerrado overrides PreCerrado, and 3 (in progress) is used only for a
        /// pending revision whose EstadoAvance is EnProceso. For example, PreCerrado 1 and Cerrado
        /// 1 give 2.
        /// </summary>
        private void SetearParametrosActualizarLista()
        {
            try
            {
                oRevision = oRevisionPlanificadaNE.GetByID(oRevision.IdObjeto.ToString());
                int iEstado = 0; //0:Pendiente, 1:Precerrado, 2:Cerrado
                if (oRevision.PreCerrado == 1)
                    iEstado = 1;
                if (oRevision.Cerrado == 1)
                    iEstado = 2;
                if (iEstado == 0) { if (oRevision.EstadoAvance == (int)EstadoAvanceRevisionPlanificada.EnProceso) iEstado = 3; }

                Intent oIntentResult = new Intent();
                oIntentResult.PutExtra("idRevisionEditada", oRevision.IdObjeto);
                oIntentResult.PutExtra("estado", iEstado);
                oIntentResult.PutExtra("CantEquipos", oRevision.TotalEquipos);
                SetResult(Result.Ok, oIntentResult);
            }
            catch (Exception ex)
            { }
        }
        /// <summary>
        /// Runs a client-server sync only when no save by this screen, no SincroTimer process and
        /// no local save is in progress. It returns false when the sync is skipped. The GPS timer
        /// is paused during the call and resumed afterwards, even on error.
        /// </summary>
        public bool Guardar()
        {
            try
            {
                SincroTimerGPS.Activado = false;
                bool bExito = false;
                double dTam = 0;
                string strArchivo = "";
                string strRespuesta = "";
                if (guardando == false && SincroTimer.Proceso == false && Global._guardando_local == false)
                {
                    guardando = true;
                    bExito = DataProvider.UpdateSincroClienteServidor("", 0, out DateTimeOffset? FechaServidor, out bool bImprimir, this, out dTam, out strArchivo, out strRespuesta);
                    
                }
                // The flag and the GPS timer are reset after every call, including skipped ones.
                guardando = false;
                SincroTimerGPS.Activado = true;
                return bExito;
            }
            catch (Exception exp)
            {
                Consola.WriteLine("Error al guardar " + exp.ToString());
                guardando = false;
                SincroTimerGPS.Activado = true;
                // Rethrows after resetting the flags, so the caller sees the sync failure.
                throw exp;
            }
        }
        #region Manejo del actionbar y sus componentes
        /// <summary>
        /// Above API level 10, it replaces the action bar with a custom view showing the revision
        /// code and centre name, whose back icon finishes the screen. Any error leaves the default
        /// bar.
        /// </summary>
        public void configureActionBar()
        {
            if ((Convert.ToInt32(Android.OS.Build.VERSION.SdkInt) > 10))
            {
                try
                {
                    ActionBar ac = this.ActionBar;
                    ac.SetDisplayHomeAsUpEnabled(false);
                    ac.SetDisplayShowHomeEnabled(false);
                    ac.SetHomeButtonEnabled(false);
                    ac.SetDisplayShowTitleEnabled(false);
                    ac.SetDisplayShowCustomEnabled(true);
                    ac.SetBackgroundDrawable(Resources.GetDrawable(Resource.Drawable.menubar));
                    View customAcView = LayoutInflater.Inflate(Resource.Layout.ActionBarDetalleRevision, null);
                    ((TextView)customAcView.FindViewById(Resource.Id.lblActionBarCodRevision)).Text = oRevision.Codigo;
                    ((TextView)customAcView.FindViewById(Resource.Id.lblActionBarCentro)).Text = oRevision.Centro.Descripcion;
                    View topAcView = customAcView.FindViewById<ImageView>(Resource.Id.btActionBarVolverDetalleRevision);
                    topAcView.Touch += Global.TouchIconHighLight;
                    topAcView.Click += delegate { this.Finish(); };
                    var topAcParams = new ActionBar.LayoutParams(
                        ViewGroup.LayoutParams.WrapContent,
                        ViewGroup.LayoutParams.WrapContent
                    );
                    ac.SetCustomView(customAcView, topAcParams);

                    ac.Show();
                    // From API level 20, the custom view's parent is taken as a Toolbar and its
                    // content insets are set to 0 so the view starts at the left edge.
                    if (Convert.ToInt32(Android.OS.Build.VERSION.SdkInt) > 19)
                    {
                        ((Android.Widget.Toolbar)customAcView.Parent).SetContentInsetsAbsolute(0, 0);
                    }
                }
                catch (Exception ex)
                {

                }
            }
        }
        /// <summary>
        /// The item indexes refer to the order in the shared main menu resource: item 0 is hidden,
        /// item 1 gets its activity-control state, and item 2 is disabled.
        /// </summary>
        public override bool OnCreateOptionsMenu(IMenu menu)
        {
            try
            {
                MenuInflater.Inflate(Resource.Menu.opciones_actionbar_principal, menu);
                oMenuConfig = menu;
                UIHelper.Init(this, oMenuConfig);
                menu.GetItem(0).SetVisible(false);


                ControlActividad.ConfigurarEstadoInicial(menu.GetItem(1));

                menu.GetItem(2).SetEnabled(false);
                return true;
            }
            catch (Exception e)
            {
                Consola.MostrarMensaje(e.Message.ToString(), "TELRATOR", 0, true);
            }
            return false;
        }

        /// <summary>
        /// Activity control is handled by constructing ControlActividad with the item and the
        /// revision. Exit asks for confirmation, then records an automatic stop, stops the service,
        /// finishes every activity in the task and kills the process.
        /// </summary>
        public override bool OnOptionsItemSelected(IMenuItem item)
        {
            switch (item.ItemId)
            {
                case Resource.Id.menu_control_actividad:
                    {
                        ControlActividad oControlActividad = new ControlActividad(this, item, oRevision);
                        break;
                    }
                case Resource.Id.menu_principal_salir:
                    {
                        try
                        {
                            Dialog dialogConfirmacion = new TelratorDialog(this, (int)TelratorDialog.TipoDialogo.Cualquiera);
                            dialogConfirmacion.SetTitle("Salir de Telrator");
                            dialogConfirmacion.SetCancelable(true);
                            dialogConfirmacion.SetContentView(Resource.Layout.DialogoCancelarConClaveSupervisor);

                            dialogConfirmacion.FindViewById<TextView>(Resource.Id.txtViewPreguntaCancelacion).Text = "¿Seguro quiere salir de la aplicación?";

                            dialogConfirmacion.FindViewById<Button>(Resource.Id.btnAceptarCancelar).Click += delegate
                            {
                                try
                                {
                                    ControlActividad.RegistrarParadaAutomatico(this);
                                    dialogConfirmacion.Dismiss();
                                    try
                                    {
                                        Intent oIntent = Global.GetItentService(this);
                                        StopService(oIntent);
                                    }
                                    catch (Exception) { }
                                    AndroidX.Core.App.ActivityCompat.FinishAffinity(this);
                                    Android.OS.Process.KillProcess(Android.OS.Process.MyPid());
                                }
                                catch (Exception) { }
                            };
                            dialogConfirmacion.FindViewById<Button>(Resource.Id.btnCancelarCancelar).Click += delegate
                            {
                                dialogConfirmacion.Dismiss();
                            };
                            dialogConfirmacion.Show();
                        }
                        catch (Exception ex)
                        {
                            Consola.MostrarError(ex.Message.ToString(), ex.TargetSite.Name.ToString() + " en " + ex.Source.ToString(), "");
                        }
                        break;
                    }
                default:
                    return base.OnOptionsItemSelected(item);
            }
            return true;
        }
        #endregion

        /// <summary>
        /// OnContextItemSelected matches these entries by title text, so the titles must match its
        /// case labels exactly.
        /// </summary>
        public override void OnCreateContextMenu(IContextMenu menu, View v, IContextMenuContextMenuInfo menuInfo)
        {
            try
            {
                base.OnCreateContextMenu(menu, v, menuInfo);
                menu.SetHeaderTitle("Filtrar por");
                menu.Add("Zona");
                menu.Add("Conjunto de equipos");
            }
            catch (Exception ex)
            {
                Consola.MostrarMensaje(ex.Message.ToString(), "TELRATOR", 0, true);
            }
        }

        public override bool OnContextItemSelected(IMenuItem item)
        {
            try
            {
                // The menu built above adds only the "Zona" and "Conjunto de equipos" titles.
                switch (item.TitleFormatted.ToString())
                {

                    case "Zona":
                        Dialog dialogZona = new TelratorDialog(this, (int)TelratorDialog.TipoDialogo.Cualquiera);
                        dialogZona.SetTitle("Seleccione la zona");
                        dialogZona.SetCancelable(true);
                        dialogZona.SetContentView(Resource.Layout.DialogoSeleccionPeriodicidad);

                        Spinner spComboZonas = (Spinner)dialogZona.FindViewById(Resource.Id.spMarcasEquipo);

                        var oAdapterZonas = new ArrayAdapter<String>(this, Android.Resource.Layout.SimpleSpinnerItem);

                        // This local list shadows the field. It holds only zones with zone-level
                        // anomalies, with "Todas las zonas" (id 0) at index 0, so a spinner
                        // position maps directly to a list index.
                        List<Zona> oListZonasFinal = new List<Zona>();
                        foreach (Zona oZona in oZonaNE.GetAll("IdObjCentro=" + oRevision.Centro.IdObjeto.ToString(), "descripcion ASC"))
                        {
                            if (oZonaDetalleAnomaliaNE.GetCount("CodigoRevision='" + oRevision.Codigo + "' AND EsZona=1 AND IdObjZona=" + oZona.IdObjeto.ToString()) > 0)
                            {
                                oListZonasFinal.Add(oZona);
                            }
                        }
                        Zona oZonaTodos = new Zona();
                        oZonaTodos.IdObjeto = 0;
                        oZonaTodos.Descripcion = "Todas las zonas";
                        oListZonasFinal.Insert(0, oZonaTodos);

                        int index = 0;
                        foreach (Zona oZona in oListZonasFinal)
                        {
                            oAdapterZonas.Insert(oZona.Descripcion.ToString(), index);
                            index++;
                        }

                        oAdapterZonas.SetDropDownViewResource(Android.Resource.Layout.SimpleSpinnerDropDownItem);
                        spComboZonas.Adapter = oAdapterZonas;
                        dialogZona.Show();

                        Button btnAceptarMarca = (Button)dialogZona.FindViewById(Resource.Id.btnAceptar);
                        if (btnAceptarMarca != null)
                        {
                            btnAceptarMarca.Click += delegate
                            {
                                try
                                {
                                    Zona oZonaSeleccionada = oListZonasFinal[spComboZonas.SelectedItemPosition];
                                    if (oZonaSeleccionada != null)
                                    {
                                        intZona = oZonaSeleccionada.IdObjeto;
                                        // Choosing "Todas las zonas" sends -1 as the zone filter,
                                        // and the current group filter is kept.
                                        if (intZona == 0)
                                            intZona = -1;
                                        oAdapter.ActualizarLista(oRevision, intZona, intConjunto);
                                    }
                                }
                                catch (Exception ex)
                                {
                                    Consola.MostrarError(ex.Message.ToString(), ex.TargetSite.Name.ToString(), "");
                                }
                                dialogZona.Dismiss();
                            };
                        }
                        Button btnCancelarMarca = (Button)dialogZona.FindViewById(Resource.Id.btnCancelar);
                        if (btnCancelarMarca != null)
                        {
                            btnCancelarMarca.Click += delegate { dialogZona.Dismiss(); };
                        }
                        break;
                    case "Conjunto de equipos":
                        try
                        {
                            Dialog dialogTipoBusqueda = new TelratorDialog(this, (int)TelratorDialog.TipoDialogo.Cualquiera);
                            dialogTipoBusqueda.SetTitle("Seleccione tipo de busqueda");
                            dialogTipoBusqueda.SetCancelable(true);
                            dialogTipoBusqueda.SetContentView(Resource.Layout.DetalleEquipoTipoBusqueda);
                            dialogTipoBusqueda.Show();
                            // The barcode option is hidden, so the scan branch below runs only if
                            // that radio is still checked.
                            dialogTipoBusqueda.FindViewById(Resource.Id.rbCodigoBarraDetalle).Visibility = ViewStates.Gone;
                            dialogTipoBusqueda.FindViewById<Button>(Resource.Id.btnAceptar).Click += delegate
                            {
                                if (dialogTipoBusqueda.FindViewById<RadioButton>(Resource.Id.rbCodigoBarraDetalle).Checked == true)
                                {
                                    dialogTipoBusqueda.Dismiss();
                                    try
                                    {
                                        Intent i = null;
                                        try
                                        {
                                            // It tries the main scanner package first and the
                                            // fallback package second. If both fail, the first
                                            // error is rethrown and a message tells the user the
                                            // scanner app is missing. The scan result arrives in
                                            // OnActivityResult with request code 0.
                                            i = new Intent("com.google.zxing.client.android.SCAN");
                                            i.SetPackage(Global.PaqueteBarcode2);
                                            StartActivityForResult(i, 0);
                                        }
                                        catch (Exception e)
                                        {
                                            try
                                            {
                                                i.SetPackage(Global.PaqueteBarcode);
                                                StartActivityForResult(i, 0);
                                            }
                                            catch (Exception e2)
                                            {
                                                throw e;
                                            }
                                        }

                                    }
                                    catch (Exception ex)
                                    {
                                        Consola.MostrarMensaje("No se ha instalado correctamente la aplicación necesaria para lectura de códigos de barra", "", 0, true);
                                    }
                                }
                                else if (dialogTipoBusqueda.FindViewById<RadioButton>(Resource.Id.rbConjuntoDetalle).Checked == true)
                                {
                                    dialogTipoBusqueda.Dismiss();
                                    Dialog dialogTexto = new TelratorDialog(this, (int)TelratorDialog.TipoDialogo.Cualquiera);
                                    dialogTexto.SetTitle("Buscar equipo por codigo de conjunto");
                                    dialogTexto.SetCancelable(true);
                                    dialogTexto.SetContentView(Resource.Layout.DialogoBusquedaConjunto);
                                    dialogTexto.Show();
                                    dialogTexto.FindViewById<Button>(Resource.Id.btnAceptar).Click += delegate
                                    {
                                        try
                                        {
                                            // Empty text does nothing and leaves the dialog open.
                                            // Otherwise the code is looked up among the revision
                                            // centre's equipment groups; if found it becomes the
                                            // group filter, and if not a message is shown. The
                                            // dialog closes in both cases.
                                            TextView txtViewNumeroInventario = (TextView)dialogTexto.FindViewById(Resource.Id.txtCodigoConjunto);
                                            if (txtViewNumeroInventario.Text != "")
                                            {
                                                GrupoEquipamiento gp = oGrupoEquipamientoNE.GetByCodigo(txtViewNumeroInventario.Text.Trim(), oRevision.IdObjCentro);
                                                if (gp != null)
                                                {
                                                    intConjunto = gp.IdObjeto;
                                                    oAdapter.ActualizarLista(oRevision, intZona, intConjunto);
                                                    dialogTexto.Dismiss();
                                                }
                                                else
                                                {
                                                    Consola.MostrarMensaje("El código de conjunto no se encuentra", "TELRATOR", 0, true);
                                                    dialogTexto.Dismiss();
                                                }
                                            }
                                        }
                                        catch (Exception ex)
                                        {
                                            Consola.MostrarError(ex.Message.ToString(), ex.TargetSite.Name.ToString() + " en " + ex.Source.ToString(), "");
                                        }

                                    };

                                    dialogTexto.FindViewById<Button>(Resource.Id.btnCancelar).Click += delegate
                                    {
                                        dialogTexto.Dismiss();
                                    };
                                }
                            };
                            dialogTipoBusqueda.FindViewById<Button>(Resource.Id.btnCancelar).Click += delegate { dialogTipoBusqueda.Dismiss(); };

                        }
                        catch (Exception ex)
                        {
                            Consola.MostrarError(ex.Message.ToString(), ex.TargetSite.Name.ToString() + " en " + ex.Source.ToString(), "");
                        }

                        break;

                    case "Estado de revision":
                        try
                        {
                            Dialog dialogEstadoRevision = new TelratorDialog(this, (int)TelratorDialog.TipoDialogo.Cualquiera);
                            dialogEstadoRevision.SetTitle("Seleccione el estado");
                            dialogEstadoRevision.SetCancelable(true);
                            dialogEstadoRevision.SetContentView(Resource.Layout.DialogoSeleccionPeriodicidad);

                            Spinner spComboEstado = (Spinner)dialogEstadoRevision.FindViewById(Resource.Id.spMarcasEquipo);

                            var oAdapterEstados = new ArrayAdapter<String>(this, Android.Resource.Layout.SimpleSpinnerItem);
                            oAdapterEstados.Insert("Todos", 0);
                            oAdapterEstados.Insert("Sin Comenzar", 1);
                            oAdapterEstados.Insert("En Proceso", 2);
                            oAdapterEstados.Insert("Completado", 3);


                            oAdapterEstados.SetDropDownViewResource(Android.Resource.Layout.SimpleSpinnerDropDownItem);
                            spComboEstado.Adapter = oAdapterEstados;
                            dialogEstadoRevision.Show();

                            Button btnAceptaEstado = (Button)dialogEstadoRevision.FindViewById(Resource.Id.btnAceptar);
                            if (btnAceptaEstado != null)
                            {
                                btnAceptaEstado.Click += delegate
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
                                        Consola.MostrarError(ex.Message.ToString(), ex.TargetSite.Name.ToString(), "");
                                    }
                                    dialogEstadoRevision.Dismiss();
                                };
                            }
                            Button btnCancelarEstado = (Button)dialogEstadoRevision.FindViewById(Resource.Id.btnCancelar);
                            if (btnCancelarEstado != null)
                            {
                                btnCancelarEstado.Click += delegate { dialogEstadoRevision.Dismiss(); };
                            }
                        }
                        catch (Exception ex)
                        {
                            Consola.MostrarError(ex.Message.ToString(), ex.TargetSite.Name.ToString() + " en " + ex.Source.ToString(), "");
                        }

                        break;
                    default:
                        // Titles not handled above fall back to the base options handling.
                        return base.OnOptionsItemSelected(item);
                }


                return true;
            }
            catch (Exception ex)
            {
                Consola.MostrarError(ex.Message.ToString(), ex.TargetSite.Name.ToString() + " en " + ex.Source.ToString(), "");
            }

            return false;
        }
        
        /// <summary>
        /// Handler for the "Ocultar" button. It closes the dialog and clears the field so a later
        /// FinalizarProgressBar does nothing, while the background work keeps running.
        /// </summary>
        public void CancelarProgreso(object sender, EventArgs e)
        {
            try
            {
                if (_progressDialog != null)
                {
                    _progressDialog.Dismiss();
                    _progressDialog = null;
                    if (dialogTexto != null)
                    {
                        dialogTexto.Dismiss();//ocultar
                    }
                }
            }
            catch (Exception ex) { }
        }
        /// <summary>
        /// With pMostrarAvance, it shows a horizontal bar counting from 0 to pMax; otherwise pMax
        /// is not used. Only a cancellable dialog without a progress bar gets the "Ocultar" button.
        /// The new dialog replaces the previous reference without closing it.
        /// </summary>
        public void CrearProgressBar(string pTitulo, string pMensaje, int pMax, bool pMostrarAvance = true, bool pCancelable = true)
        {
            try
            {
                _progressDialog = new ProgressDialog(this) { Indeterminate = false };
                _progressDialog.SetTitle(pTitulo);
                _progressDialog.SetMessage(pMensaje);
                _progressDialog.SetCancelable(pCancelable);
                _progressDialog.SetCanceledOnTouchOutside(false);
                _progressDialog.SetIcon(Android.Resource.Drawable.IcDialogInfo);
                if (pCancelable && !pMostrarAvance)
                {
                    _progressDialog.SetButton("Ocultar", CancelarProgreso);
                }
                if (pMostrarAvance)
                {
                    _progressDialog.Max = pMax;
                    _progressDialog.Progress = 0;
                    _progressDialog.SetProgressStyle(ProgressDialogStyle.Horizontal);
                }
                _progressDialog.Show();
            }
            catch (Exception ex) { }
        }

        /// <summary>
        /// Advances the bar by one step; it does nothing once the dialog has been closed.
        /// </summary>
        public void AvanzarProgressBar()
        {
            try
            {
                if (_progressDialog != null)
                {
                    _progressDialog.Progress = (_progressDialog.Progress + 1);
                }
            }
            catch (Exception ex) { }
        }
        /// <summary>
        /// Closes, disposes and clears the dialog, so a second call, or one after "Ocultar", does
        /// nothing.
        /// </summary>
        public void FinalizarProgressBar()
        {
            try
            {
                if (_progressDialog != null)
                {
                    _progressDialog.Dismiss();
                    _progressDialog.Dispose();
                    _progressDialog = null;
                }
            }
            catch (Exception ex) { }
        }
    }

}
