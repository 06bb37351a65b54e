/*
 * Lists the daily attendance reports for one linked document and work type, and offers three
 * levels of nested dialogs to edit a report, the worker entries under it, and each worker's time
 * ranges. OnCreate reads the intent extras, builds the list adapter on a background thread and
 * wires it on the UI thread. Adding or editing a row opens ParteDiarioAsistenciaGestion for a
 * result, and OnActivityResult reloads the list. EditarParte, EditarParteTecnico and
 * EditarParteTecnicoHorario each open one dialog level; their accept and add buttons call
 * GuardarParte, GuardarParteTecnico and GuardarParteTecnicoHorario, which write DataRows, stamp
 * sync ids and save locally. The levels share the current ids, rows, adapters and signatures
 * through instance and static fields, so a child level only works after its parent has set and
 * saved its own id. ClickVolver syncs or saves pending dataset changes, then finishes the activity
 * with a "volver" result.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.OS;
using Android.Provider;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using System.Drawing;
using Android.Graphics;
using Android.Content.Res;
using System.Data;
using Android.Text;
using Java.IO;
using FlatUI;
using Negocio;
using Entidades;
using Plugin.Media;
using Plugin.Media.Abstractions;

namespace aaaaaaaaaaaaaa
{    
    [Activity(Label = "Parte Diario de Asistencia",
        WindowSoftInputMode = SoftInput.AdjustPan,
        ConfigurationChanges = Android.Content.PM.ConfigChanges.Orientation | Android.Content.PM.ConfigChanges.ScreenSize)]
    public class ParteDiarioAsistencia : Activity
    {        
        /// <summary>
        /// Main report list. It is assigned inside the UI-thread callback that OnCreate posts from
        /// its background thread, so it stays null until that callback has run.
        /// </summary>
        private ListView lstGeneral;        
        /// <summary>
        /// Options menu captured in OnCreateOptionsMenu and handed to UIHelper.Init. OnCreate and
        /// the first OnResume run before the menu exists, so they pass null here.
        /// </summary>
        private IMenu oMenuConfig;        
        private IContextMenu oContextMenu;

        /// <summary>
        /// Key of the linked document, read from the intent in OnCreate. Together with
        /// intTipoTrabajo it selects which reports GetPartesTrabajo returns, and it is forwarded to
        /// the management activity and stored on new report rows.
        /// </summary>
        private String IdObjDocumentoVinculado = "";
        /// <summary>
        /// Work type, centre and technician-group ids from the intent. Each defaults to 0 when the
        /// extra is absent. The group id filters the technician combo in EditarParteTecnico only
        /// when it is non-zero.
        /// </summary>
        int intTipoTrabajo = 0;
        int intIdCentro = 0;
        int intIdGrupoTecnicoTrabajo = 0;

        /// <summary>
        /// Read from the "editable" extra, defaulting to true. When false, the add button is
        /// hidden, the main list's second icon is off, signature buttons are disabled, and the
        /// worker and time-range dialogs hide their add buttons.
        /// </summary>
        private bool bEditable = true;
        /// <summary>
        /// Id of the report being edited in the dialogs; 0 means a new report. GuardarParte inserts
        /// a new row and then stores the new id here, so that worker rows saved afterwards can
        /// reference it in IdObjParteDiarioAsistencia.
        /// </summary>
        int IdParteActual = 0;
        DataRow drParteActual = null;
        /// <summary>
        /// Id of the worker entry being edited; 0 means new. GuardarParteTecnico sets it after an
        /// insert, and GuardarParteTecnicoHorario links time ranges to it. The row field beside it
        /// also holds the report row while EditarParte runs.
        /// </summary>
        int IdParteTecnicoActual = 0;
        DataRow drParteTecnicoActual = null;
        /// <summary>
        /// Id and row of the time range being edited; 0 means a new range.
        /// GuardarParteTecnicoHorario creates a new row into drParteHorarioActual when the id is 0,
        /// and stores the new id once the row is added.
        /// </summary>
        int idParteHorarioActual = 0;
        DataRow drParteHorarioActual = null;
        /// <summary>
        /// Schedule type picked in the time-range combo. It is reset to null when a new range is
        /// added, and GuardarParteTecnicoHorario writes it only when it is set.
        /// </summary>
        TipoHorario oTipoHorario = null;
        /// <summary>
        /// Technician picked in the worker combo; 0 means none. GuardarParteTecnico refuses to save
        /// while it is 0, and an existing worker row loads its own value into it.
        /// </summary>
        int IdObjTecnico = 0;
        /// <summary>
        /// Set when the user removes the client signature in the report dialog. GuardarParte then
        /// writes refirmado = 1 on the existing row. EditarParte resets it to false each time it
        /// opens.
        /// </summary>
        private bool bQuitoFirmaCliente;
        /// <summary>
        /// Static adapters for the main list. The background thread in OnCreate builds adapter and
        /// the UI callback copies it into oAdapter and wires its events. Because they are static
        /// they outlive one activity instance, which is why OnCreate clears the old one when
        /// restoring.
        /// </summary>
        static GeneralListViewAdapter<DataRow> oAdapter = null;
        static GeneralListViewAdapter<DataRow> adapter = null;

        /// <summary>
        /// Static adapter pair for the worker list inside the report dialog. The worker delete
        /// handler and GuardarParteTecnico refresh the list through oAdapterTecnico.
        /// </summary>
        static GeneralListViewAdapter<DataRow> oAdapterTecnico = null;
        static GeneralListViewAdapter<DataRow> adapterTecnico = null;

        /// <summary>
        /// Static adapter pair for the time-range list inside the worker dialog. Signature changes
        /// toggle its icons, and GuardarParteTecnicoHorario reloads it.
        /// </summary>
        static GeneralListViewAdapter<DataRow> oAdapterHorario = null;
        static GeneralListViewAdapter<DataRow> adapterHorario = null;
        /// <summary>
        /// Rows shown in the worker list. EditarParte loads them together with the total
        /// accumulated time, or starts with an empty list for a new report.
        /// </summary>
        static List<DataRow> oListPartesTecnico = new List<DataRow>();
        /// <summary>
        /// Rows shown in the time-range list. Its count must be above zero before the worker
        /// signature dialog will open.
        /// </summary>
        static List<DataRow> oListPartesTecnicoHorario = new List<DataRow>();


        /// <summary>
        /// Static business-layer objects shared by every instance. oParteDiarioAsistenciaNE is also
        /// recreated at each OnCreate.
        /// </summary>
        static Negocio.ParteDiarioAsistenciaNE oParteDiarioAsistenciaNE = new ParteDiarioAsistenciaNE();
        static Negocio.ParteDiarioAsistenciaTecnicoNE oParteDiarioAsistenciaTecnicoNE = new ParteDiarioAsistenciaTecnicoNE();
        static Negocio.ParteDiarioAsistenciaTecnicoHorarioNE oParteDiarioAsistenciaTecnicoHorarioNE = new ParteDiarioAsistenciaTecnicoHorarioNE();
        static Negocio.TipoHorarioNE oTipoHorarioNE = new TipoHorarioNE();
        /// <summary>
        /// Configuration loaded in OnCreate. SyncroprivoLor == 1 shows the schedule-type combo,
        /// makes the schedule type mandatory and is passed to the detail queries. EditarParte and
        /// the save methods dereference oConfig, so they need OnCreate to have run first.
        /// </summary>
        static Negocio.ConfigNE oConfigNE = new ConfigNE();
        static ConfigApp oConfig = null;

        public static string _imageUri = "";

        /// <summary>
        /// Static handles to the open dialog at each level. GuardarParteTecnico writes the total
        /// time into dialogParte. GuardarParteTecnicoHorario toasts on dialogParteTecnicoHorario
        /// and updates the summary in dialogParteTecnico. Opening a new dialog at a level replaces
        /// the handle.
        /// </summary>
        static TelratorDialog dialogParte = null;
        static TelratorDialog dialogParteTecnico = null;
        static TelratorDialog dialogParteTecnicoHorario = null;
        /// <summary>
        /// Start and end of the time range being edited. DateTime.MinValue means not chosen, and
        /// GuardarParteTecnicoHorario rejects the save while either one still holds it. Adding a
        /// new range resets both to MinValue.
        /// </summary>
        DateTime dtHoraInicio = DateTime.MinValue;
        DateTime dtHoraFin = DateTime.MinValue;
        /// <summary>
        /// Static list of schedule types. EditarParteTecnicoHorario declares a local list with the
        /// same name, and its combo handler indexes that local list rather than this field.
        /// </summary>
        static List<TipoHorario> oListTipoHorario = new List<TipoHorario>();

        public delegate void SelectItemComboHandler(object sender, SelectItemComboEventArgs e);

        public event SelectItemComboHandler SelectItemComboEvent;
        
        /// <summary>
        /// Static signature state shared by the report and worker dialogs and the signature dialog:
        /// stroke points for redrawing, and encoded bytes. GuardarParte stores firma_cliente in the
        /// report's "firma" column. GuardarParteTecnico stores firma_tecnico on existing worker
        /// rows.
        /// </summary>
        public static System.Drawing.PointF[] oPointsFirmaCliente = null;
        public static System.Drawing.PointF[] oPointsFirmaTecnico = null;
        public static byte[] firma_cliente = null;
        public static byte[] firma_tecnico = null;
  
        /// <summary>
        /// Sets the delete icon as the header of the context menu and keeps the menu in
        /// oContextMenu. Errors appear as a short toast.
        /// </summary>
        public override void OnCreateContextMenu(IContextMenu menu, View v,IContextMenuContextMenuInfo menuInfo)
        {
            try
            {
                base.OnCreateContextMenu(menu, v, menuInfo);                
                menu.SetHeaderIcon(Resource.Drawable.delete_red);  
                oContextMenu = menu;                                
            }
            catch (Exception ex)
            {
                Consola.MostrarMensaje(ex.Message.ToString(), "TELRATOR", (int)ToastLength.Short, true);
            }
        }

        /// <summary>
        /// Queries the main adapter's selected id, then lets the base class handle the item. Any
        /// exception, including a null oAdapter before the list is wired, shows a toast and returns
        /// false.
        /// </summary>
        public override bool OnContextItemSelected(IMenuItem item)
        {
            try
            {
                oAdapter.getSelectedId();

                return base.OnContextItemSelected(item);
            }
            catch (Exception ex)
            {
                Consola.MostrarMensaje(ex.Message, "", (int)ToastLength.Short, true);
                return false;
            }
        }
        /// <summary>
        /// Unbinds drawables from the whole view tree to release bitmaps, calls base, then forces a
        /// full collection; GetTotalMemory(true) waits for it to finish. All exceptions are
        /// swallowed.
        /// </summary>
        protected override void OnDestroy()
        {
            try
            {
                UIHelper.UnbindDrawables(Window.DecorView);

                base.OnDestroy();


                System.GC.Collect(GC.MaxGeneration, GCCollectionMode.Forced);
                System.GC.GetTotalMemory(true);
            }
            catch (Exception ex)
            {

            }
        }

        /// <summary>
        /// The Activity attribute declares Orientation and ScreenSize changes, so rotation calls
        /// this method instead of recreating the activity and its list. Only base is called.
        /// </summary>
        public override void OnConfigurationChanged(Android.Content.Res.Configuration newConfig)
        {
            try
            {
                base.OnConfigurationChanged(newConfig);
            }
            catch (Exception ex)
            {

            }
        }

        /// <summary>
        /// ClickVolver is async void, so this call returns at its first await. base.OnBackPressed
        /// then runs without waiting for a pending sync to finish.
        /// </summary>
        public override void OnBackPressed()
        {
            try
            {   
                ClickVolver();   

                base.OnBackPressed();                        
            }
            catch (Exception ex)
            {
                
            }
        }

        /// <summary>
        /// Points the console helper and UIHelper back at this activity, so toasts and progress
        /// bars target it after a child activity or dialog returns. base.OnResume is called outside
        /// the try so it always runs.
        /// </summary>
        protected override void OnResume()
        {
            try
            {
                Consola.SetContext(this);
                UIHelper.Init(this, oMenuConfig);
            }
            catch (Exception ex)
            {

            }
            
            base.OnResume();
        }

        /// <summary>
        /// Reloads the report list for every returned request and result code, including a
        /// cancelled one, because the management activity may have added or changed reports. Errors
        /// report the throwing method and source.
        /// </summary>
        protected override void OnActivityResult(int requestCode, Result resultCode, Intent data)
        {
            try
            {
                base.OnActivityResult(requestCode, resultCode, data);
                List<DataRow> oListPartes = oParteDiarioAsistenciaNE.GetPartesTrabajo(IdObjDocumentoVinculado, intTipoTrabajo);
                oAdapter.ActualizarListaItems(oListPartes);
                oAdapter.ActualizarLista();
                Consola.SetContext(this);
                UIHelper.Init(this, oMenuConfig);
            }
            catch (Exception ex)
            {
                Consola.MostrarError(ex.Message, ex.TargetSite.Name.ToString() + " en " + ex.Source.ToString(), "");
            }
        }

        /// <summary>
        /// Asks the package manager for activities that accept ACTION_IMAGE_CAPTURE with
        /// MATCH_DEFAULT_ONLY. Returns true only when at least one exists, and false on any error
        /// after a toast.
        /// </summary>
        private bool IsThereAnAppToTakePictures()
        {
            try
            {
                Intent intent = new Intent(MediaStore.ActionImageCapture);
                IList<ResolveInfo> availableActivities = this.PackageManager.QueryIntentActivities(intent, PackageInfoFlags.MatchDefaultOnly);
                bool isAvailable = availableActivities != null && availableActivities.Count() > 0;
                return isAvailable;
            }
            catch (Exception ex)
            {
                Consola.MostrarMensaje(ex.Message.ToString(), "Telrator", (int)ToastLength.Short, true);
                return false;
            }
        }

        /// <summary>
        /// Marked async only so the recovery path in the catch can await the repository reload. In
        /// the normal path it reads the extras, wires the buttons, and starts a thread that fills
        /// the list, returning before the list appears.
        /// </summary>
        protected async override void OnCreate(Bundle bundle)
        {
            try
            {
                base.OnCreate(bundle);

                SetContentView(Resource.Layout.parte_diario_asistencia);

                #region "Global y Helper"
                Consola.SetContext(this);
                // Adds a handler with an empty body to Android's unhandled-exception event. Each
                // OnCreate adds one more.
                AndroidEnvironment.UnhandledExceptionRaiser += delegate (object sender, RaiseThrowableEventArgs args) {
                };
                               
                UIHelper.Init(this, oMenuConfig);
                FlatUI.FlatUI.SetActivityTheme(this, FlatUI.FlatUI.GetTheme(Global.Theme));
                #endregion

                #region "Inicio: Cargamos valores de pasados por parámetro"                
                // Column keys and display aliases for the main list, passed by the caller.
                // oColumnas.Count sizes the fixed header, so without the "Columnas" extra the UI
                // callback throws and its catch shows the error.
                System.Collections.Generic.IList<string> oColumnas = Intent.GetStringArrayListExtra("Columnas");

                System.Collections.Generic.IList<string> oColumnasAlias = Intent.GetStringArrayListExtra("ColumnasAlias");
                                
                string strTitulo = Intent.GetStringExtra("Titulo");
                

                // A missing extra leaves IdObjDocumentoVinculado null. The int extras default to 0
                // and "editable" defaults to true.
                IdObjDocumentoVinculado = Intent.GetStringExtra("IdObjDocumentoVinculado");
                intTipoTrabajo = Intent.GetIntExtra("TipoTrabajo",0);
                intIdCentro = Intent.GetIntExtra("IdCentro",0);
                intIdGrupoTecnicoTrabajo = Intent.GetIntExtra("IdGrupoTecnico", 0);
                bEditable = Intent.GetBooleanExtra("editable", true);                                

                // Whatever title the caller passed is replaced by this fixed text. The same value
                // is assigned again after the action bar is configured.
                strTitulo = "Partes de Diario de Asistencia";

                // Loads the configuration once per OnCreate. The dialog methods read
                // oConfig.SyncroprivoLor from it.
                oConfig = oConfigNE.Get();

                oParteDiarioAsistenciaNE = new ParteDiarioAsistenciaNE();

                // When the activity is restored from saved state, the static adapter still holds
                // rows from the previous instance. Clearing it stops stale rows showing before the
                // new adapter replaces it.
                if (bundle != null && oAdapter != null)
                {
                    oAdapter.Clear();
                }

                #endregion                

                #region "ImageButton Volver"
                // Back icon in the layout. It uses the same shared touch and hover feedback as the
                // other icons, and its click runs the same exit path as the back key.
                ImageView imgOverflow = (ImageView)FindViewById(Resource.Id.imageViewOverflow);
                imgOverflow.Touch += Global.TouchIcon;
                // Hover events are only registered on API levels above 10.
                if (System.Convert.ToInt32(Android.OS.Build.VERSION.SdkInt) > 10)
                {
                    imgOverflow.Hover += Global.HoverIcon;
                }
                imgOverflow.Click += delegate
                {
                    try
                    {
                        ClickVolver();
                    }
                    catch (Exception ex)
                    {
                        Consola.MostrarMensaje(ex.Message, "", (int)ToastLength.Short, true);
                    }
                };
                #endregion


                #region "ImageButton Agregar"
                ImageView imgAdd = (ImageView)FindViewById(Resource.Id.imageViewAdd);
                imgAdd.Touch += Global.TouchIcon;                
                if (System.Convert.ToInt32(Android.OS.Build.VERSION.SdkInt) > 10)
                {
                    imgAdd.Hover += Global.HoverIcon;
                }

                // In read-only mode the add icon is removed from the layout entirely, not just
                // disabled.
                if (bEditable == false)
                {
                    imgAdd.Visibility = ViewStates.Gone;
                }
                imgAdd.Click += delegate
                {

                    try
                    {

                        // Clears every current id and row so that state from a previously edited
                        // report cannot leak into the new one.
                        IdParteActual = 0;
                        idParteHorarioActual = 0;
                        IdParteTecnicoActual = 0;
                        drParteActual = null;
                        drParteTecnicoActual = null;
                        drParteHorarioActual = null;

                        //Evitamos arrastre de datos ya usados por otro parte
                        oPointsFirmaCliente = null;
                        oPointsFirmaTecnico = null;
                        firma_cliente = null;
                        firma_tecnico = null;

                        // Opens the management activity with IdParteDiario 0, which means a new
                        // report. The linked-document keys are forwarded. The result, whatever its
                        // code, is handled in OnActivityResult.
                        Intent intent = new Intent();
                        intent = new Intent(this.BaseContext, typeof(ParteDiarioAsistenciaGestion));
                        intent.PutExtra("IdParteDiario", 0);
                        intent.PutExtra("editable", true);
                        intent.PutExtra("IdObjDocumentoVinculado", IdObjDocumentoVinculado);
                        intent.PutExtra("TipoTrabajo", intTipoTrabajo); 
                        intent.PutExtra("IdCentro", intIdCentro);
                        intent.PutExtra("IdGrupoTecnico", intIdGrupoTecnicoTrabajo);
                        StartActivityForResult(intent, 6000);
                    }
                    catch (Exception ex)
                    {                   
                        Consola.MostrarMensaje(ex.Message, "", (int)ToastLength.Short, true);
                    }                    
                };
                #endregion

                #region "TitleBar"                               
                // Builds the custom action-bar title; on API levels up to 10 this does nothing.
                configureActionBar(strTitulo);
                #endregion

                strTitulo = "Partes de Diario de Asistencia";

                // The layout's own title view is optional; when it is present it shows the same
                // fixed title.
                TextView txtTituloView = (TextView)FindViewById(Resource.Id.txtTituloForm);

                if (txtTituloView != null)
                {
                    txtTituloView.Text = strTitulo;
                }                

                #region "Lista"
                // The reports are loaded synchronously on the UI thread before the progress bar
                // appears. Only adapter creation and wiring are deferred.
                List<DataRow> oListPartes = oParteDiarioAsistenciaNE.GetPartesTrabajo(IdObjDocumentoVinculado, intTipoTrabajo);


                // This progress bar is closed in the finally block of the UI-thread callback
                // below, so it closes even when wiring fails.
                UIHelper.CrearProgressBar("Cargando...", "Cargando " + strTitulo + ", por favor espere");

                //Primero se mostrara el formulario, pero con un proceso no bloqueante vamos a mostrar en segundo plano los datos en los listview
                Thread thread = new Thread(() =>
                {
                    // The adapter is built on a worker thread, and all view work is posted back
                    // with RunOnUiThread, because Android views may only be touched on the UI
                    // thread. The lambda captures oListPartes, oColumnas and strTitulo from
                    // OnCreate.
                    adapter = new GeneralListViewAdapter<DataRow>(
                        this, this, oColumnas,
                        "", "", strTitulo, oListPartes, false, oColumnasAlias);

                    RunOnUiThread(() =>
                    {
                        try
                        {
                            //Lista
                            lstGeneral = ((ListView)FindViewById(Resource.Id.lstgeneral));
                            // Registers the shared global-layout handler on the list's view tree.
                            lstGeneral.ViewTreeObserver.GlobalLayout += Global.OnGlobalLayoutWithPosition;


                            // Icon 1 is always shown. Icon 2 follows bEditable and icon 3 is
                            // hidden, and no icon shows a text label. Only one row can be selected
                            // at a time.
                            oAdapter = adapter;
                            oAdapter.MostrarIcono1 = true;
                            oAdapter.MostrarIcono2 = bEditable;
                            oAdapter.MostrarIcono3 = false;
                            oAdapter.FontSize = 12;
                            oAdapter.MostrarTextoIcono1 = false;
                            oAdapter.MostrarTextoIcono2 = false;
                            oAdapter.MostrarTextoIcono3 = false;

                            oAdapter.SeleccionMultiple = false;

                            //Primero generamos la cabecera de la tabla de manera fija, y justo despues se mostraran en el listview con scroll
                            oAdapter.FontSizeCabecera = 12;

                            View view = this.Window.DecorView;
                            // The header is drawn into the fixed_header view outside the scrolling
                            // list, with one cell per column key, so it stays visible while rows
                            // scroll.
                            oAdapter.CreateFixedHeader(oColumnas.Count, view, Resource.Id.fixed_header);

                            lstGeneral.Adapter = adapter;

                            // Row taps go to the static listView_ItemClick, which marks the row as
                            // selected in oAdapter.
                            lstGeneral.ItemClick += new EventHandler<AdapterView.ItemClickEventArgs>(listView_ItemClick);

                            oAdapter.NotifyDataSetChanged();

                            oAdapter.OnDrawRowEvent += delegate (object sender, System.EventArgs e)
                            {

                            };

                            // Reacts only to the "Opt" field and converts its parameter to an int;
                            // nothing is written back to the row. Errors are swallowed.
                            oAdapter.SetFieldValueEvent += delegate (object sender, System.EventArgs e)
                            {
                                try
                                {                                   
                                    SetFieldValueEventArgs oParametros = (SetFieldValueEventArgs)e;
                                    if (oParametros.Field == "Opt")
                                    {
                                        int id = System.Convert.ToInt32(oParametros.Parameter);                                        
                                    }

                                }
                                catch (Exception ex)
                                {                                   
                                }
                            };

                            // The adapter passes the row id as the parameter. The handler resets
                            // the current-edit state and opens the management activity for that id
                            // with editable forced to true. It uses the same request code as
                            // adding, so OnActivityResult reloads the list afterwards.
                            oAdapter.EditEvent += delegate (object sender, System.EventArgs e)
                            {
                                try
                                {
                                    View viewSender = (View)sender;
                                    int id = System.Convert.ToInt32(((ListadoEventArgs)e).Parameter);
                                    DataRow parteEditado = oParteDiarioAsistenciaNE.GetParteDiarioTecnico(id);

                                    IdParteActual = 0;
                                    IdParteTecnicoActual = 0;
                                    idParteHorarioActual = 0;
                                    drParteActual = null;
                                    drParteTecnicoActual = null;
                                    drParteHorarioActual = null;


                                    Intent intent = new Intent();
                                    intent = new Intent(this.BaseContext, typeof(ParteDiarioAsistenciaGestion));
                                    intent.PutExtra("IdParteDiario", id);
                                    intent.PutExtra("editable", true);
                                    intent.PutExtra("IdObjDocumentoVinculado", IdObjDocumentoVinculado);
                                    intent.PutExtra("TipoTrabajo", intTipoTrabajo);
                                    intent.PutExtra("IdCentro", intIdCentro);
                                    intent.PutExtra("IdGrupoTecnico", intIdGrupoTecnicoTrabajo);
                                    StartActivityForResult(intent, 6000);
                                }
                                catch (Exception ex)
                                {
                                    Consola.MostrarError(ex.Message, ex.TargetSite.Name.ToString(), "");
                                }
                            };


                            // Asks for confirmation before deleting. The message warns that linked
                            // records are removed as well.
                            oAdapter.DeleteEvent += delegate (object sender, EventArgs e)
                            {
                                try
                                {
                                    var viewSender = (View)sender;

                                    //Vamos a extraer cual es el icono que se ha pulsado, 1,2 o 3
                                    ListadoEventArgs argumentos = (ListadoEventArgs)e;

                                    int intId = System.Convert.ToInt32(argumentos.Parameter);                                    
                                    DataRow parteEditado = oParteDiarioAsistenciaNE.GetParteDiario(intId);

                                    
                                    #region "Cuadro de mensaje antes de eliminar parte"

                                    //Primero generamos un dialogo para pedir confirmación de peticion                             
                                    Dialog dialogConfirmacion = new TelratorDialog(this, (int)TelratorDialog.TipoDialogo.Cualquiera);
                                    dialogConfirmacion.SetTitle("Eliminar parte de diario");
                                    dialogConfirmacion.SetCancelable(true);
                                    dialogConfirmacion.SetContentView(Resource.Layout.dialogmensaje_siono);
                                    TextView txtDialog = (TextView)dialogConfirmacion.FindViewById(Resource.Id.txtMensaje);
                                    txtDialog.Text = "Se eliminaran todos los registros vinculados. ¿Seguro quiere eliminar el parte seleccionado?";
                                    Button btn_ok = (Button)dialogConfirmacion.FindViewById(Resource.Id.btnSi);


                                    btn_ok.Click += delegate
                                    {
                                        try
                                        {
                                            // The report is read again when the user confirms. If
                                            // it no longer exists, nothing happens and the dialog
                                            // stays open.
                                            DataRow parteDiarioEliminar =  oParteDiarioAsistenciaNE.GetParteDiario(intId);

                                            if (parteDiarioEliminar != null)
                                            {
                                                // Only unsigned reports, where the "firma" column
                                                // holds DBNull, may be deleted. A signed report
                                                // closes the dialog and explains why.
                                                if (parteDiarioEliminar["firma"] == System.DBNull.Value)
                                                {

                                                    bool bEliminado = oParteDiarioAsistenciaNE.EliminarParteDiario(intId);

                                                    if (bEliminado == true)
                                                    {
                                                        // Reassigns the oListPartes local captured from
                                                        // OnCreate and refreshes the adapter. The dialog
                                                        // closes only when EliminarParteDiario returns true;
                                                        // otherwise it stays open with no message.
                                                        oListPartes = oParteDiarioAsistenciaNE.GetPartesTrabajo(IdObjDocumentoVinculado, intTipoTrabajo);

                                                        oAdapter.ActualizarListaItems(oListPartes);
                                                        dialogConfirmacion.Dismiss();                                                        
                                                    }
                                                }
                                                else
                                                {
                                                    dialogConfirmacion.Dismiss();
                                                    Consola.MostrarMensaje("No se puede eliminar el parte diario de asistencia porque se encuentra firmado por el cliente", "");
                                                }
                                                
                                            }
                                            

                                        }
                                        catch (Exception ex)
                                        {
                                            Consola.MostrarError(ex.Message, ex.TargetSite.Name.ToString(), "");
                                        }

                                    };

                                    Button btn_cancel = (Button)dialogConfirmacion.FindViewById(Resource.Id.btnNo);
                                    btn_cancel.Click += delegate
                                    {
                                        dialogConfirmacion.Dismiss();
                                    };

                                    dialogConfirmacion.Show();

                                    
                                    #endregion
                                }
                                catch (Exception ex)
                                {
                                    Consola.MostrarError(ex.Message, ex.TargetSite.Name.ToString(), "");

                                }
                            };
                        }
                        catch (Exception ex)
                        {
                            Consola.MostrarError(ex.Message, ex.TargetSite.Name.ToString() + " en " + ex.Source.ToString(), "");
                        }
                        finally
                        {
                            // Closes the progress bar opened before the thread started, whether
                            // the wiring succeeded or threw.
                            UIHelper.FinalizarProgressBar();
                        }
                    });
                });

                // Starts the loader thread. OnCreate returns right away, while the list fills once
                // the posted callback runs.
                thread.Start();
                #endregion
            }
            catch (Exception ex)
            {
                try
                {
                    // An empty technician id in GestorArchivos is treated as a sign that the
                    // process was restarted by the OS and lost its in-memory session. A non-empty
                    // id only logs the exception.
                    if (string.IsNullOrEmpty(GestorArchivos.IdTecnico))
                    {
                        //Nueva implementación, creamos un intent nuevo y restauramos el dataset para evitar perdida de datos
                        Datos.Consola.WriteLine("Se detecto un cierre forzado de la app desde el SO por el error: " + ex.Message);
                        // Logs the message and full trace, then awaits a reload of the general
                        // repository.
                        Datos.Consola.WriteLine("El detalle del error es el siguiente: " + ex.ToString());
                        Datos.Log.RegisterException(ex);
                        bool restored = await Global.RecargarRepositorioGeneral();
                        if (restored)
                        {
                            // On a successful reload, "restaurada" = 1 is placed on the intent;
                            // ClickVolver later returns it to the caller as "restaurar". The user
                            // is offered a chance to leave, and OnCreate is run again through the
                            // two-argument overload with null bundles.
                            Intent.PutExtra("restaurada", 1);
                            Global.PreguntarSalirApp(this, "Se están detectando falta de recursos disponibles en el dispositivo y TELRATOR puede experimentar problemas al restaurarse desde segundo plano. Por favor cierre otras aplicaciones. Se intentara reiniciar TELRATOR para evitar comportamiento no deseado. Si después de unos segundos no se reinicia, ábrala manualmente. ¿Desea salir?");                       
                            OnCreate(null, null);
                        }
                        else
                        {
                            // When the reload fails, it forces a collection, finishes every
                            // activity in the task and kills the process. The outer catch swallows
                            // anything this path throws.
                            try { System.GC.Collect(GC.MaxGeneration, GCCollectionMode.Forced); System.GC.GetTotalMemory(true); } catch (Exception ex2) { }

                            AndroidX.Core.App.ActivityCompat.FinishAffinity(this);
                            Android.OS.Process.KillProcess(Android.OS.Process.MyPid());
                        }
                    }
                    else
                    {
                        Datos.Log.RegisterException(ex);
                    }
                }
                catch (Exception ex2) { }
            }
        }

        /// <summary>
        /// Has three exit paths, each ending in a Result.Ok intent with action "volver" and
        /// "restaurar" copied from "restaurada" (0 unless recovery set it). Online with unsaved
        /// dataset changes, it syncs first. Online with no changes, it finishes at once. Offline,
        /// it saves locally and finishes.
        /// </summary>
        public async void ClickVolver()
        {
            try
            {
                string mensaje_guardar = "";

                if (Sincronizacion.SyncroServiceCliente.Desconectado == false)
                {
                    if (GestorArchivos.ArchivoDat.Ds.HasChanges())
                    {
                        // Waits for any sync already running, so two syncs never overlap, before
                        // showing the blocking progress bar.
                        await Global.EsperarTareaSincronizacion();
                        UIHelper.CrearProgressBar("Guardando...", "Por favor espere, se estan sincronizando los cambios al servidor...");
                        await Task.Factory.StartNew(() =>
                        {
                            // The save is skipped while SincroTimer.Proceso is set. The
                            // continuation still runs and finishes the activity.
                            if (!SincroTimer.Proceso)
                            {
                                //Aqui el punto de sincronización
                                try
                                {
                                    // GuardarGeneral takes these three values by ref. An exception
                                    // from it is caught and only its message is kept in
                                    // mensaje_guardar, so the exit continues after a failed sync.
                                    double mbequipo = 0;
                                    string UserManager = "";
                                    string PasswordManager = "";
                                    DataProvider.GuardarGeneral(ref mbequipo, ref UserManager, ref PasswordManager);
                                }
                                catch (Exception ex)
                                {
                                    mensaje_guardar = ex.Message;
                                }
                            }
                        }).ContinueWith(task =>
                        {
                            // ContinueWith runs even when the task faulted. It posts to the UI
                            // thread because it closes the progress bar, releases the sync lock,
                            // unlocks rotation and finishes the activity.
                            RunOnUiThread(() =>
                            {
                                Global.FinalizarTareaSincronizacion();
                                UIHelper.FinalizarProgressBar();
                                Global.QuitarFijacionRotacion(this);

                                Intent intent = new Intent();
                                intent.SetAction("volver");
                                intent.PutExtra("restaurar", Intent.GetIntExtra("restaurada", 0));
                                this.SetResult(Result.Ok, intent);
                                base.Finish();
                            });
                        });
                    }
                    else
                    {
                        Intent intent = new Intent();
                        intent.SetAction("volver");
                        intent.PutExtra("restaurar", Intent.GetIntExtra("restaurada", 0));
                        this.SetResult(Result.Ok, intent);
                        base.Finish();
                    }
                }
                else
                {
                    // With no connection, pending changes are written to local storage without
                    // syncing, and the activity finishes at once.
                    Global.GuardarCambiosLocalesGeneralDirecto(false);
                    Intent intent = new Intent();
                    intent.SetAction("volver");
                    intent.PutExtra("restaurar", Intent.GetIntExtra("restaurada", 0));
                    this.SetResult(Result.Ok, intent);
                    base.Finish();
                }
                
            }
            catch (Exception)
            {
                
            }
        }

        /// <summary>
        /// Static so that every list can subscribe to it. It always selects the tapped position in
        /// oAdapter, the main list's adapter, whichever list raised the event. Errors are
        /// swallowed.
        /// </summary>
        static void listView_ItemClick(object sender, AdapterView.ItemClickEventArgs e)
        {
            try
            {
				oAdapter.SetSelectedItem(e.Position, false);
            }
            catch (Exception ex)
            {
                
            }
        }

        /// <summary>
        /// Inflates the general activity menu and stores it for UIHelper. It hides the first item
        /// (time registration) and lets ControlActividad set up the second. The menu must have at
        /// least two items; any failure returns false and no menu is shown.
        /// </summary>
        public override bool OnCreateOptionsMenu(IMenu menu)
        {
            try
            {
                MenuInflater.Inflate(Resource.Menu.menu_actividad_general, menu);

                oMenuConfig = menu;
                UIHelper.Init(this, oMenuConfig);
                oMenuConfig.GetItem(0).SetVisible(false); //ocultamos el item de registrar tiempo
                ControlActividad.ConfigurarEstadoInicial(menu.GetItem(1));
                return true;
            }
            catch (Exception ex)
            {
                return false;
            }
        }

        /// <summary>
        /// Returns true for the two items handled here and defers every other item to base.
        /// </summary>
        public override bool OnOptionsItemSelected(IMenuItem item)
        {
            switch (item.ItemId)
            {
                case Resource.Id.accion_incidencia:

                    // Constructing ControlActividad with the tapped item is all this case does;
                    // the object is not kept.
                    ControlActividad oControlActividad = new ControlActividad(this, item);

                    break;

                case Resource.Id.menu_salir:

                    try
                    {
                        // Asks for confirmation before closing the app. Cancel only closes the
                        // dialog.
                        Dialog dialogConfirmacion = new TelratorDialog(this, (int)TelratorDialog.TipoDialogo.Cualquiera);
                        dialogConfirmacion.SetTitle("Salir de Telrator");
                        dialogConfirmacion.SetCancelable(true);
                        dialogConfirmacion.SetContentView(Resource.Layout.dialo_salirapp);
                        TextView txtDialog = (TextView)dialogConfirmacion.FindViewById(Resource.Id.txtMensaje);
                        txtDialog.Text = "¿Seguro quiere salir de la aplicación?";
                        Button btn_ok = (Button)dialogConfirmacion.FindViewById(Resource.Id.btnSi);


                        btn_ok.Click += delegate
                        {
                            try
                            {
                                // On confirmation, local changes are saved first, ignoring errors.
                                // The background service is then stopped, every activity in the
                                // task is finished and the process is killed, so nothing after
                                // this runs.
                                Global.GuardarCambiosLocalesGeneralDirecto(false);
                            }
                            catch (Exception ex)
                            {                                
                            }
                            dialogConfirmacion.Dismiss();

                            try
                            {
                                Intent itent = Global.GetItentService(this);
                                this.StopService(itent);
                            }
                            catch (Exception ex2)
                            {                                
                            }

                            AndroidX.Core.App.ActivityCompat.FinishAffinity(this);
                            Android.OS.Process.KillProcess(Android.OS.Process.MyPid());

                        };

                        Button btn_cancel = (Button)dialogConfirmacion.FindViewById(Resource.Id.btnNo);
                        btn_cancel.Click += delegate
                        {
                            dialogConfirmacion.Dismiss();
                        };

                        dialogConfirmacion.Show();
                    }
                    catch (Exception exc)
                    {
                        Consola.MostrarError(exc.Message, exc.TargetSite.Name.ToString() + " en " + exc.Source.ToString(), "");
                    }

                    break;

                default:
                    return base.OnOptionsItemSelected(item);
            }
            return true;
        }

        /// <summary>
        /// Replaces the stock action-bar title with a custom view showing pTitulo at 16sp, with the
        /// menu label and overflow icon hidden. It only runs above API level 10, and any exception
        /// leaves the default bar in place.
        /// </summary>
        public void configureActionBar(String pTitulo)
        {	
            if (Convert.ToInt32(Android.OS.Build.VERSION.SdkInt) > 10)
            {
                try
                {
                    ActionBar actionBar = ActionBar;
                    actionBar.SetDisplayHomeAsUpEnabled(false);
                    actionBar.SetDisplayShowHomeEnabled(false);
                    actionBar.SetHomeButtonEnabled(false);
                    actionBar.SetDisplayShowTitleEnabled(false);
                    actionBar.SetDisplayShowCustomEnabled(true);

                    actionBar.SetBackgroundDrawable(this.Resources.GetDrawable(Resource.Drawable.action_bar_color));
                    View viewActionBar = LayoutInflater.Inflate(Resource.Layout.actionbar_custom_title, null);
                    var txt_titulo = (TextView)viewActionBar.FindViewById(Resource.Id.txtTituloView);
                    txt_titulo.Text = pTitulo;
                    txt_titulo.SetTextSize(Android.Util.ComplexUnitType.Sp, 16);

                    TextView txtmenus = (TextView)viewActionBar.FindViewById(Resource.Id.txtMenus);
                    txtmenus.Visibility = ViewStates.Invisible;

                    ImageView imgmenus = (ImageView)viewActionBar.FindViewById(Resource.Id.imageViewOverflow);
                    imgmenus.Visibility = ViewStates.Invisible;

                    actionBar.SetCustomView(viewActionBar, new ActionBar.LayoutParams(ViewGroup.LayoutParams.WrapContent, ViewGroup.LayoutParams.WrapContent));
                    actionBar.Show();

                    if (Convert.ToInt32(Android.OS.Build.VERSION.SdkInt) > 19)
                    {
                        // Above API level 19 the custom view's parent is cast to a Toolbar and its
                        // content insets are set to 0, so the title starts at the left edge.
                        Toolbar parentActionbar = (Toolbar)viewActionBar.Parent;

                        parentActionbar.SetContentInsetsAbsolute(0, 0);
                    }
                }
                catch (Exception ex)
                {
                }
            }
        }
        
        /// <summary>
        /// Opens the report dialog. pId 0 starts a new report dated today; any other value loads
        /// that report, its worker list and its total time. The client's signature and bEditable
        /// decide which fields and buttons stay usable. The add-worker button saves a new report
        /// before opening the worker dialog. Accept saves through GuardarParte, and failures
        /// rethrow to the caller.
        /// </summary>
        public void EditarParte(Activity pContexto, int pId, string pIdDocumentoVinculado, int pTipoTrabajo, Android.App.Dialog pDialog = null)
        {
            try
            {   
                bQuitoFirmaCliente = false;
                IdParteActual = pId;
                // When a parent dialog is given, the new dialog uses its context, so it stacks
                // over that dialog; otherwise it uses pContexto.
                if (pDialog != null)
                {
                    dialogParte = new TelratorDialog(pDialog.Context, (int)TelratorDialog.TipoDialogo.Cualquiera);
                }
                else
                {
                    dialogParte = new TelratorDialog(pContexto, (int)TelratorDialog.TipoDialogo.Cualquiera);
                }   
                
                // Not cancelable, so only the accept and cancel buttons close it.
                dialogParte.SetCancelable(false);
                dialogParte.SetContentView(Resource.Layout.parte_diario_asistencia_dialogo);
                FlatButton btn_aceptar = (FlatButton)dialogParte.FindViewById(Resource.Id.btn_aceptar);
                TextView txtFechaParte = (TextView)dialogParte.FindViewById(Resource.Id.txt_fecha_parte);

                TextView txtObservacionesCliente = (TextView)dialogParte.FindViewById(Resource.Id.txt_observaciones);
                TextView txtObservacionesTecnico = (TextView)dialogParte.FindViewById(Resource.Id.txt_observaciones_tecnico);
                TextView txtDni = (TextView)dialogParte.FindViewById(Resource.Id.txt_dni);
                TextView txtEmail = (TextView)dialogParte.FindViewById(Resource.Id.txt_email);
                TextView txtNombreCliente = (TextView)dialogParte.FindViewById(Resource.Id.txt_nombreapellidos);
                ((TextView)dialogParte.FindViewById(Resource.Id.txt_total_tiempo_acumulado)).Enabled = false;

                FlatUI.FlatButton btnFirmarCliente = (FlatUI.FlatButton)dialogParte.FindViewById(Resource.Id.btnFirmaCliente);

                if (pId != 0)
                {
                    // Clears the in-memory client signature before loading the saved one, so a
                    // signature from another report is not carried over.
                    firma_cliente = null;
                    oPointsFirmaCliente = null;
                    DataRow parteEditar = oParteDiarioAsistenciaNE.GetParteDiario(pId);

                    string strtiempoTotalAcumulado = "";
                    // Loads the worker rows together with the total accumulated time, which comes
                    // back through the ref string, for display in the read-only total field.
                    oListPartesTecnico = oParteDiarioAsistenciaNE.GetPartesTrabajoTecnicoDetalle(pId, ref strtiempoTotalAcumulado, oConfig.SyncroprivoLor == 1);
                    
                    TextView txt_tiempoTotalAcumulado = (TextView)dialogParte.FindViewById(Resource.Id.txt_total_tiempo_acumulado);
                    if (txt_tiempoTotalAcumulado != null)
                    {
                        txt_tiempoTotalAcumulado.Text = strtiempoTotalAcumulado;
                    }                   

                    dialogParte.SetTitle("Editar parte de asistencia");

                    // drParteTecnicoActual holds the report row here, read with GetParteDiario,
                    // and not a worker row. The add-worker and worker-edit handlers overwrite it
                    // later.
                    drParteTecnicoActual = oParteDiarioAsistenciaNE.GetParteDiario(pId);

                    if (drParteTecnicoActual != null)
                    {
                        txtFechaParte.Enabled = false;

                        txtFechaParte.Text = drParteTecnicoActual.Field<DateTime>("FechaRegistro").ToShortDateString2();


                        txtObservacionesCliente.Text = drParteTecnicoActual.Field<string>("Observaciones");
                        txtDni.Text = drParteTecnicoActual.Field<string>("dnicliente");
                        txtEmail.Text = drParteTecnicoActual.Field<string>("emailEnvioAlternativo");
                        txtNombreCliente.Text = drParteTecnicoActual.Field<string>("nombreapellidoscliente");
                        txtObservacionesTecnico.Text = drParteTecnicoActual.Field<string>("observacionesTecnico");

                        byte[] bFirmaC = drParteTecnicoActual.Field<byte[]>("firma");

                        // Reached when the report is signed or the screen is read-only.
                        // bEditableEdicion can only be true for an unsigned, editable report,
                        // which takes the else branch instead. So in this branch every client
                        // field is disabled: for example a signed, editable report gives false,
                        // and an unsigned, read-only one also gives false.
                        if (bFirmaC != null || bEditable == false)
                        {
                            firma_cliente = bFirmaC;

                            bool bEditableEdicion = false;
                            if (bFirmaC == null)
                            {
                                if (bEditable == true)
                                {
                                    bEditableEdicion = true;
                                }
                            }

                            //Desactivamos el control del cliente
                            txtObservacionesCliente.Enabled = bEditableEdicion;
                            txtDni.Enabled = bEditableEdicion;
                            txtEmail.Enabled = bEditableEdicion;
                            txtNombreCliente.Enabled = bEditableEdicion;
                            txtObservacionesTecnico.Enabled = bEditableEdicion;

                            if (bFirmaC != null)
                            {
                                btnFirmarCliente.Text = "Ver firma";
                                dialogParte.SetTitle("Editar parte de asistencia (Firmado)");
                            }
                        }
                        else
                        {
                            // Unsigned and editable: the fields keep their default enabled state
                            // and the button offers to sign.
                            firma_cliente = null;
                            btnFirmarCliente.Text = "Firmar";
                        }

                        // In read-only mode even viewing an existing signature is blocked, because
                        // the button is disabled.
                        btnFirmarCliente.Enabled = bEditable;
                    }
                }
                else
                {
                    // New report: all signature state, the worker list and current ids are
                    // cleared. The date is fixed to today and cannot be edited.
                    firma_cliente = null;
                    firma_tecnico = null;
                    oPointsFirmaCliente = null;
                    oPointsFirmaTecnico = null;

                    oListPartesTecnico = new List<DataRow>();                  
                    
                    dialogParte.SetTitle("Nuevo parte de asístencia");
                    txtFechaParte.Text = DateTime.Today.ToShortDateString2();
                    txtFechaParte.Enabled = false;

                    firma_cliente = null;
                    firma_tecnico = null;

                    idParteHorarioActual = 0;
                    IdParteTecnicoActual = 0;

                    drParteHorarioActual = null;
                    drParteTecnicoActual = null;
                }

                dialogParte.Show();

                FlatButton btn_agregar_tecnico = (FlatButton)dialogParte.FindViewById(Resource.Id.btn_agregar_horario);
                
                //Si hay una firma cliente desactivamos la posibilidad de añadir mas trabajadores
                if (firma_cliente != null || bEditable == false)
                {
                    // Hidden both for a signed report and in read-only mode, matching the locked
                    // flag passed to the worker dialog.
                    btn_agregar_tecnico.Visibility = ViewStates.Gone;                    
                }

                btn_agregar_tecnico.Theme = FlatUI.FlatUI.GetTheme(Global.Theme);
                // Resets the worker and time-range state. A report that is still new
                // (IdParteActual 0) is saved first, so worker rows get a valid parent id. If that
                // save fails, for example on an invalid email, the worker dialog does not open.
                // The worker dialog opens locked when the client has signed or the screen is
                // read-only.
                btn_agregar_tecnico.Click += delegate
                {
                    try
                    {
                        IdParteTecnicoActual = 0;
                        drParteTecnicoActual = null;
                        idParteHorarioActual = 0;
                        drParteHorarioActual = null;
                        bool bGuardarResult = true;
                        if (IdParteActual == 0)
                        {
                            bGuardarResult = GuardarParte(IdObjDocumentoVinculado, intTipoTrabajo, dialogParte);
                        }
                        if (bGuardarResult == true)
                        {
                            EditarParteTecnico(dialogParte.Context, 0, null, firma_cliente != null || bEditable == false);
                        }
                    }
                    catch (Exception ex)
                    {

                    }
                };

                // Always starts hidden. It is shown below for a loaded signature when editable, or
                // after a new signature is captured.
                FlatUI.FlatButton btnQuitarFirmaCliente = (FlatUI.FlatButton)dialogParte.FindViewById(Resource.Id.btnQuitarFirmaCliente);
                btnQuitarFirmaCliente.Visibility = ViewStates.Gone;

                // The signature dialog starts from the current strokes and bytes, so an existing
                // signature is shown for viewing or redrawing. The result stays only in the static
                // fields until accept calls GuardarParte.
                btnFirmarCliente.Click += delegate
                {
                    try
                    {
                        //Vamos a abrir el dialogo de firma
                        TelratorFirmaDialog dialogNombreEditar = new TelratorFirmaDialog(pContexto, oPointsFirmaCliente, firma_cliente);

                        dialogNombreEditar.SetTitle("Introduzca la firma");

                        dialogNombreEditar.TituloFirma = "Firma de Cliente";

                        dialogNombreEditar.SetCancelable(true);
                        dialogNombreEditar.SetContentView(Resource.Layout.editfirma_dialog);
                        dialogNombreEditar.NoCerrarDialogoAnterior = true;

                        dialogNombreEditar.GuardarFirmaEvent += delegate (object send, GuardarFirmaEventArgs ev)
                        {
                            try
                            {
                                // A null Firma from the signature dialog counts as no signature:
                                // the button reverts to "Firmar" and the remove button hides.
                                firma_cliente = ev.Firma;
                                oPointsFirmaCliente = ev.Points;

                                if (firma_cliente != null)
                                {
                                    btnFirmarCliente.Text = "Ver firma";
                                    btnQuitarFirmaCliente.Visibility = ViewStates.Visible;
                                }
                                else
                                {
                                    btnFirmarCliente.Text = "Firmar";
                                    btnQuitarFirmaCliente.Visibility = ViewStates.Gone;
                                }
                            }
                            catch (Exception ex)
                            {

                            }
                        };


                        dialogNombreEditar.Show();
                    }
                    catch (Exception ex)
                    {

                    }
                };

                // A loaded signature can only be removed when the screen is editable.
                if (firma_cliente != null && bEditable == true)
                {
                    btnQuitarFirmaCliente.Visibility = ViewStates.Visible;
                }

                // Asks for confirmation before removing the client signature. The change stays in
                // memory until accept saves the report.
                btnQuitarFirmaCliente.Click += delegate
                {
                    try
                    {
                        TelratorDialog dialogConfirmacion = new TelratorDialog(pContexto, (int)TelratorDialog.TipoDialogo.Cualquiera);
                        dialogConfirmacion.SetTitle("Quitar la firma del cliente");
                        dialogConfirmacion.SetCancelable(true);
                        dialogConfirmacion.SetContentView(Resource.Layout.dialogmensaje_siono);
                        dialogConfirmacion.NoCerrarDialogoAnterior = true;
                        TextView txtDialog = (TextView)dialogConfirmacion.FindViewById(Resource.Id.txtMensaje);
                        txtDialog.Text = "¿Seguro quiere quitar la firma del cliente?";
                        Button btn_ok = (Button)dialogConfirmacion.FindViewById(Resource.Id.btnSi);


                        btn_ok.Click += delegate
                        {
                            try
                            {

                                // After the signature is cleared, bEditableEdicion simply equals
                                // bEditable. For example, an editable screen re-enables every
                                // client field and accept. Accept is always enabled after removal
                                // because firma_cliente is now null. bQuitoFirmaCliente makes
                                // GuardarParte mark the row as refirmado.
                                firma_cliente = null;
                                oPointsFirmaCliente = null;

                                bool bEditableEdicion = false;
                                if (firma_cliente == null)
                                {
                                    if (bEditable == true)
                                    {
                                        bEditableEdicion = true;
                                    }
                                }

                                //Desactivamos el control del cliente
                                txtObservacionesCliente.Enabled = bEditableEdicion;
                                txtDni.Enabled = bEditableEdicion;
                                txtEmail.Enabled = bEditableEdicion;
                                txtNombreCliente.Enabled = bEditableEdicion;
                                txtObservacionesTecnico.Enabled = bEditableEdicion;

                                btn_aceptar.Enabled = (firma_cliente == null || bEditable == false);

                                btnFirmarCliente.Text = "Firmar";
                                btnQuitarFirmaCliente.Visibility = ViewStates.Gone;
                                this.bQuitoFirmaCliente = true;

                                dialogConfirmacion.Dismiss();

                            }
                            catch (Exception ex)
                            {
                                Consola.MostrarError(ex.Message, ex.TargetSite.Name.ToString(), "");
                            }

                        };

                        Button btn_cancel = (Button)dialogConfirmacion.FindViewById(Resource.Id.btnNo);
                        btn_cancel.Click += delegate
                        {
                            dialogConfirmacion.Dismiss();
                        };

                        dialogConfirmacion.Show();
                    }
                    catch (Exception ex)
                    {

                    }
                };
                                
                ListView lstTecnicos = null;

                // Column keys for the worker list, with their short header aliases in the same
                // order. The key count also sizes the fixed header, so both lists must keep equal
                // length.
                List<string> oAtributos = new List<string>();
                List<string> oAtributosAlias = new List<string>();
                oAtributos.Add("Trabajador");
                oAtributos.Add("HoraInicio");
                oAtributos.Add("HoraFin");
                oAtributos.Add("Periodos");
                oAtributos.Add("TiempoAcu");
                oAtributos.Add("Horarios");
                oAtributos.Add("Firmado");

                oAtributosAlias.Add("Trabajador");
                oAtributosAlias.Add("HInicio"); 
                oAtributosAlias.Add("HFin");
                oAtributosAlias.Add("Period.");
                oAtributosAlias.Add("T.Acum.");
                oAtributosAlias.Add("Horarios");
                oAtributosAlias.Add("Firm.");


                UIHelper.CrearProgressBar("Cargando...", "Cargando técnicos, por favor espere");

                //Primero se mostrara el formulario, pero con un proceso no bloqueante vamos a mostrar en segundo plano los datos en los listview
                Thread thread = new Thread(() =>
                {
                    // Same pattern as the main list: the adapter is built on a worker thread, then
                    // wired on pContexto's UI thread inside this dialog.
                    adapterTecnico = new GeneralListViewAdapter<DataRow>(
                        pContexto, pContexto, oAtributos,
                        "", "", "Tecnicos", oListPartesTecnico, true, oAtributosAlias);

                    pContexto.RunOnUiThread(() =>
                    {
                        try
                        {
                            lstTecnicos = ((ListView)dialogParte.FindViewById(Resource.Id.lstgeneral));
                            lstTecnicos.ViewTreeObserver.GlobalLayout += Global.OnGlobalLayoutWithPosition;

                            oAdapterTecnico = adapterTecnico;
                            oAdapterTecnico.MostrarIcono1 = true;
                            
                            // Icon 2 is shown only while the report is unsigned and editable.
                            if(firma_cliente == null && bEditable == true)
                            {
                                oAdapterTecnico.MostrarIcono2 = true;
                            }
                            else
                            {
                                oAdapterTecnico.MostrarIcono2 = false;
                            }
                            oAdapterTecnico.MostrarIcono3 = false;
                            oAdapterTecnico.VistaPreviaImagen = false;
                            oAdapterTecnico.MostrarTextoIcono1 = false;
                            oAdapterTecnico.MostrarTextoIcono2 = false;
                            oAdapterTecnico.MostrarTextoIcono3 = false;
                            oAdapterTecnico.AnchoColumnaImagen = 64;
                            oAdapterTecnico.FontSizeCabecera = 11;
                            oAdapterTecnico.FontSize = 12;
                            oAdapterTecnico.FondoCabecera = Resource.Drawable.row_button_blue;
                            oAdapterTecnico.SeleccionMultiple = false;

                            //Primero generamos la cabecera de la tabla de manera fija, y justo despues se mostraran en el listview con scroll
                            lstTecnicos.ItemClick += new EventHandler<AdapterView.ItemClickEventArgs>(ParteDiarioAsistencia.listView_ItemClick);

                            // The fixed header is built from this dialog's own view tree, not the
                            // activity's.
                            View viewTecnico = dialogParte.Window.DecorView;
                            oAdapterTecnico.CreateFixedHeader(oAtributos.Count, viewTecnico, Resource.Id.fixed_header);

                            lstTecnicos.Adapter = adapterTecnico;

                            
                            oAdapterTecnico.NotifyDataSetChanged();

                            // Reads the row id by unboxing the parameter as an int and reads the
                            // field name, without changing anything. A parameter that is not a
                            // boxed int is logged to the console.
                            oAdapterTecnico.SetFieldValueEvent += delegate (object sender, System.EventArgs e)
                            {
                                try
                                {
                                    SetFieldValueEventArgs part = e as SetFieldValueEventArgs;
                                    int id = (int)part.Parameter;
                                    string strCampo = part.Field;

                                }
                                catch (Exception ex)
                                {

                                    Consola.WriteLine(ex.Message);
                                }
                            };

                            // Loads the tapped worker row, makes it current, and opens the worker
                            // dialog over this one. The worker dialog is locked when the client
                            // has signed or the screen is read-only.
                            oAdapterTecnico.EditEvent += delegate (object sender, System.EventArgs e)
                            {
                                try
                                {
                                    View viewSender = (View)sender;
                                    int id = System.Convert.ToInt32(((ListadoEventArgs)e).Parameter);

                                    drParteTecnicoActual = oParteDiarioAsistenciaNE.GetParteDiarioTecnico(id);

                                    if (drParteTecnicoActual != null)
                                    {
                                        IdParteTecnicoActual = drParteTecnicoActual.Field<int>("IdObjeto");

                                        EditarParteTecnico(dialogParte.Context, IdParteTecnicoActual, null, firma_cliente != null || bEditable == false);
                                    }
                                }
                                catch (Exception ex)
                                {
                                    Consola.MostrarError(ex.Message, ex.TargetSite.Name.ToString(), "");
                                }
                            };

                            // Asks for confirmation before deleting a worker entry.
                            oAdapterTecnico.DeleteEvent += delegate (object sender, EventArgs e)
                            {
                                try
                                {
                                    View viewSender = (View)sender;

                                    //Vamos a extraer cual es el icono que se ha pulsado, 1,2 o 3
                                    ListadoEventArgs argumentos = (ListadoEventArgs)e;

                                    int intId = System.Convert.ToInt32(argumentos.Parameter);
                                    
                                    #region "Cuadro de mensaje antes de eliminar parte"

                                    //Primero generamos un dialogo para pedir confirmación de peticion                             
                                    TelratorDialog dialogConfirmacion = new TelratorDialog(pContexto, (int)TelratorDialog.TipoDialogo.EliminarParteTecnico);
                                    dialogConfirmacion.SetTitle("Eliminar parte de técnico");
                                    dialogConfirmacion.SetCancelable(true);
                                    dialogConfirmacion.SetContentView(Resource.Layout.dialogmensaje_siono);
                                    dialogConfirmacion.NoCerrarDialogoAnterior = true;
                                    TextView txtDialog = (TextView)dialogConfirmacion.FindViewById(Resource.Id.txtMensaje);
                                    txtDialog.Text = "¿Seguro quiere eliminar el parte de tecnico seleccionado?";
                                    Button btn_ok = (Button)dialogConfirmacion.FindViewById(Resource.Id.btnSi);


                                    btn_ok.Click += delegate
                                    {
                                        try
                                        {
                                            // The worker row is read again on confirmation. Only
                                            // an unsigned entry (DBNull "firma") is deleted; a
                                            // signed one closes the dialog with a message.
                                            DataRow rowFirmado = oParteDiarioAsistenciaNE.GetParteDiarioTecnico(intId);
                                            if(rowFirmado["firma"] == System.DBNull.Value)
                                            {
                                                bool bEliminado = oParteDiarioAsistenciaNE.EliminarParteDiarioTecnico(intId);
                                                if (bEliminado == true)
                                                {
                                                    //Guardamos
                                                    Global.GuardarCambiosLocalesGeneralDirecto(false);

                                                    string tiempoTotalAcumulado = "";
                                                    oListPartesTecnico = oParteDiarioAsistenciaNE.GetPartesTrabajoTecnicoDetalle(IdParteActual, ref tiempoTotalAcumulado, oConfig.SyncroprivoLor == 1);
                                                    oAdapterTecnico.ActualizarListaItems(oListPartesTecnico);
                                                    dialogConfirmacion.Dismiss();

                                                    TextView txt_total_tiempo_acumulado = (TextView)dialogParte.FindViewById(Resource.Id.txt_total_tiempo_acumulado);
                                                    if (txt_total_tiempo_acumulado != null)
                                                    {
                                                        txt_total_tiempo_acumulado.Text = tiempoTotalAcumulado;
                                                    }     
                                                }
                                            }
                                            else
                                            {
                                                dialogConfirmacion.Dismiss();
                                                Consola.MostrarMensaje("El registro de horario del técnico no puede eliminarse porque ya ha sido firmado");
                                            }
                                             

                                        }
                                        catch (Exception ex)
                                        {
                                            Consola.MostrarError(ex.Message, ex.TargetSite.Name.ToString(), "");
                                        }

                                    };

                                    Button btn_cancel = (Button)dialogConfirmacion.FindViewById(Resource.Id.btnNo);
                                    btn_cancel.Click += delegate
                                    {
                                        dialogConfirmacion.Dismiss();
                                    };

                                    dialogConfirmacion.Show();

                                    #endregion
                                }
                                catch (Exception ex)
                                {
                                    Consola.MostrarError(ex.Message, ex.TargetSite.Name.ToString(), "");

                                }
                            };

                            // Reads the tapped icon's drawable and row id and reads the worker
                            // row.
                            oAdapterTecnico.IconClickEvent += delegate (object sender, System.EventArgs e)
                            {
                                try
                                {
                                    Android.Graphics.Drawables.Drawable oDialogImg = ((ImageView)sender).Drawable;
                                    object oId = ((ListadoEventArgs)e).Parameter;
                                    int id = System.Convert.ToInt32(oId);

                                    oParteDiarioAsistenciaNE.GetParteDiarioTecnico(id);
                                }
                                catch (Exception ex)
                                {
                                    Consola.MostrarError(ex.Message, ex.TargetSite.Name.ToString() + " en " + ex.Source.ToString(), "");
                                }
                            };

                            oAdapterTecnico.FieldClickEvent += delegate (object sender, FieldClickEventArgs e)
                            {

                            };
                        }
                        catch (Exception ex)
                        {
                            // Wiring errors are reported, and the progress bar still closes in
                            // finally.
                            Consola.MostrarError(ex.Message, ex.TargetSite.Name.ToString() + " en " + ex.Source.ToString(), "");

                        }
                        finally
                        {
                            UIHelper.FinalizarProgressBar();
                        }
                    });
                });

                thread.Start();


                btn_aceptar.Theme = FlatUI.FlatUI.GetTheme(Global.Theme);
                // Enabled unless the report is signed and editable. Signed and editable gives
                // false; signed and read-only gives true; unsigned gives true either way.
                btn_aceptar.Enabled = (firma_cliente == null || bEditable == false);
                btn_aceptar.Click += delegate
                {
                    try
                    {
                        // Saves the report, writes local storage again, and re-reads the saved row
                        // into drParteTecnicoActual. The dialog closes only when GuardarParte
                        // returns true.
                        if (GuardarParte(pIdDocumentoVinculado, pTipoTrabajo, dialogParte) == true)
                        {                            
                            Global.GuardarCambiosLocalesGeneralDirecto(false);                            
                            drParteTecnicoActual = oParteDiarioAsistenciaNE.GetParteDiario(IdParteActual);
                            dialogParte.Dismiss();
                        }

                    }
                    catch (Exception ex)
                    {
                        // GuardarParte rethrows after logging. The failure is recorded again
                        // locally and in Firebase Crashlytics, and the dialog stays open.
                        Datos.Log.RegisterException(ex);
                        Plugin.FirebaseCrashlytics.CrossFirebaseCrashlytics.Current.RecordException(ex);                       
                    }
                };


                FlatButton btnCancelar = (FlatButton)dialogParte.FindViewById(Resource.Id.btn_cancelar);
                btnCancelar.Theme = FlatUI.FlatUI.GetTheme(Global.Theme);
                btnCancelar.Click += delegate
                {
                    try
                    {
                        // Closes without saving the form. Rows already saved through the
                        // add-worker path stay saved.
                        dialogParte.Dismiss();
                    }
                    catch (Exception ex)
                    {
                        Datos.Log.RegisterException(ex);
                        Plugin.FirebaseCrashlytics.CrossFirebaseCrashlytics.Current.RecordException(ex);
                    }
                };

                dialogParte.Show();
            }
            catch (Exception ex)
            {
                // Rethrows to the caller; this method does no logging of its own.
                throw ex;
            }
        }

        /// <summary>
        /// Opens the time-range dialog for the current worker entry. pId 0 adds a range; any other
        /// value loads one. IdParteTecnicoActual must already point to a saved worker, because
        /// GuardarParteTecnicoHorario reads that row. Errors while building the dialog are
        /// swallowed.
        /// </summary>
        public void EditarParteTecnicoHorario(Android.Content.Context pContext, int pId = 0)
        {
            try
            {
                TelratorDialog diaHorario = new TelratorDialog(pContext, (int)TelratorDialog.TipoDialogo.EditarParteHorario);
                if (pId != 0)
                {
                    diaHorario.SetTitle("Editar horario");
                }
                else
                {
                    diaHorario.SetTitle("Agregar horario");
                }
                diaHorario.SetCancelable(true);
                diaHorario.SetContentView(Resource.Layout.parte_diario_asistencia_tecnico_horario);

                diaHorario.NoCerrarDialogoAnterior = true;

                // Kept in a static field so that GuardarParteTecnicoHorario can show its toasts on
                // this dialog's context.
                dialogParteTecnicoHorario = diaHorario;

                TextView txt_hora_inicio = (TextView)diaHorario.FindViewById(Resource.Id.txt_hora_inicio);
                TextView txt_hora_fin = (TextView)diaHorario.FindViewById(Resource.Id.txt_hora_fin);

                if (pId != 0)
                {
                    // Loads the saved range and copies its times both into the shared fields and,
                    // as hours and minutes, into the two text views.
                    drParteHorarioActual = oParteDiarioAsistenciaNE.GetParteDiarioTecnicoHorario(pId);
                    idParteHorarioActual = pId;
                    dtHoraInicio = drParteHorarioActual.Field<DateTime>("HoraInicio");
                    dtHoraFin = drParteHorarioActual.Field<DateTime>("HoraFin");
                    txt_hora_inicio.Text = dtHoraInicio.ToHHMMString();
                    txt_hora_fin.Text = dtHoraFin.ToHHMMString();
                }
                

                // The report's registration date seeds both pickers, so the chosen times fall on
                // the report day. If the row is missing, today is used. drParteActual is refreshed
                // here as a side effect.
                drParteActual = oParteDiarioAsistenciaNE.GetParteDiario(IdParteActual);
                DateTime dtFechaParte = DateTime.Today;                              
                if (drParteActual != null)
                {
                    dtFechaParte = drParteActual.Field<DateTime>("fechaRegistro");  
                }


                Spinner cmbTipoHorario = (Spinner)diaHorario.FindViewById(Resource.Id.cmbTipohorario);

                //Vamos a obtener el tipo de horario
                if (oConfig.SyncroprivoLor == 1)
                {
                    // The schedule-type label and combo are shown only when SyncroprivoLor is 1,
                    // the same condition under which GuardarParteTecnicoHorario requires a type.
                    TextView textTipoHorario = (TextView)diaHorario.FindViewById(Resource.Id.textTipoHorario);
                    textTipoHorario.Visibility = ViewStates.Visible;
                    cmbTipoHorario.Visibility = ViewStates.Visible;

                    List<TipoHorario> oListTipoHorario = oTipoHorarioNE.GetAll();
                    UIHelper.CargarComboLista("Tipo de Horario", cmbTipoHorario, oListTipoHorario, "Descripcion", false);

                    // Id 0 is treated as no selection and leaves oTipoHorario unchanged. Id n maps
                    // to list index n−1, so the combo holds one leading entry before the list
                    // items. For example, picking the third type gives id 3 and
                    // oListTipoHorario[2].
                    cmbTipoHorario.ItemSelected += delegate (object sender, AdapterView.ItemSelectedEventArgs e)
                    {
                        try
                        {
                            if (e.Id > 0)
                            {
                                oTipoHorario = oListTipoHorario[(int)e.Id - 1];
                            }
                        }
                        catch (Exception ex)
                        {
                            Consola.MostrarError(ex.Message, ex.TargetSite.Name.ToString() + " en " + ex.Source.ToString(), "");
                        }
                    };

                    if (pId != 0)
                    {
                        // For an existing range with a saved non-zero type, the combo is
                        // preselected by matching IdObjeto.
                        if (drParteHorarioActual["IdObjTipoHorario"] != System.DBNull.Value)
                        {
                            int iIdObjTipoHorario = drParteHorarioActual.Field<int>("IdObjTipoHorario");
                            if (iIdObjTipoHorario != 0)
                            {
                                UIHelper.SeleccionarItemCombo(cmbTipoHorario, iIdObjTipoHorario.ToString(), oListTipoHorario, "IdObjeto", 1);
                            }
                        }
                    }
                }
                

                // The picker receives dtHoraInicio by ref, the text view to update and the report
                // date. Its save event, subscribed after Show, stores the chosen value in
                // dtHoraInicio.
                txt_hora_inicio.Click += delegate (object sender, EventArgs e)
                {
                    try
                    {
                        TelratorFechaHoraDialog oDiaFecha = new TelratorFechaHoraDialog(diaHorario.Context, ref dtHoraInicio, txt_hora_inicio, true, dtFechaParte);
                        oDiaFecha.SetCancelable(true);
                        oDiaFecha.NoCerrarDialogoAnterior = true;

                        oDiaFecha.Show();

                        oDiaFecha.GuardarFechaEvent += delegate (object send, GuardarFechaEventArgs ev)
                        {
                            try
                            {
                                dtHoraInicio = ev.FechaHora;
                            }
                            catch (Exception ex)
                            {

                            }
                        };
                    }
                    catch (Exception ex)
                    {

                    }
                };


                // Same as the start picker, writing to dtHoraFin and txt_hora_fin.
                txt_hora_fin.Click += delegate (object sender, EventArgs e)
                {
                    try
                    {
                        TelratorFechaHoraDialog oDiaFecha = new TelratorFechaHoraDialog(diaHorario.Context, ref dtHoraFin, txt_hora_fin, true, dtFechaParte);
                        oDiaFecha.SetCancelable(true);
                        oDiaFecha.NoCerrarDialogoAnterior = true;

                        oDiaFecha.Show();

                        oDiaFecha.GuardarFechaEvent += delegate (object send, GuardarFechaEventArgs ev)
                        {
                            try
                            {
                                dtHoraFin = ev.FechaHora;
                            }
                            catch (Exception ex)
                            {

                            }
                        };
                    }
                    catch (Exception ex)
                    {

                    }
                };



                FlatButton btn_aceptar = (FlatButton)diaHorario.FindViewById(Resource.Id.btn_aceptar);
                if (btn_aceptar != null)
                {
                    btn_aceptar.Click += delegate (object sender, EventArgs e)
                    {
                        try
                        {
                            // The dialog closes only on a successful save. Validation failures
                            // have already shown their toast, and exceptions rethrown by the save
                            // are swallowed here, leaving the dialog open.
                            if (GuardarParteTecnicoHorario() == true)
                            {
                                diaHorario.Dismiss();
                            }
                        }
                        catch (Exception ex)
                        {

                        }
                    };
                }

                FlatButton btn_cancelar = (FlatButton)diaHorario.FindViewById(Resource.Id.btn_cancelar);
                if (btn_cancelar != null)
                {
                    // Only the cancel button gets the theme. Cancel closes the dialog and keeps
                    // the shared times, which the next add resets.
                    btn_cancelar.Theme = FlatUI.FlatUI.GetTheme(Global.Theme);

                    btn_cancelar.Click += delegate (object sender, EventArgs e)
                    {

                        try
                        {
                            diaHorario.Dismiss();

                        }
                        catch (Exception ex)
                        {

                        }

                    };
                }

                diaHorario.Show();
            }
            catch (Exception ex)
            {

            }
        }

        /// <summary>
        /// Opens the worker dialog over the report dialog. pId 0 adds a worker; any other value
        /// loads the entry and its time ranges. firmado_cliente, the worker's own signature and
        /// bEditable lock the technician combo, observations, signature and range buttons. Adding a
        /// range saves a new worker first. Errors while building the dialog are swallowed.
        /// </summary>
        public void EditarParteTecnico(Android.Content.Context pContexto, int pId = 0, Android.App.Dialog pDialog = null, bool firmado_cliente = false)
        {
            try
            {
                TelratorDialog diaParteAsistenciaTecnico = new TelratorDialog(pContexto, (int)TelratorDialog.TipoDialogo.EditarParteTecnico);
                if (pId != 0)
                {
                    diaParteAsistenciaTecnico.SetTitle("Editar horarios trabajador");
                }
                else
                {
                    diaParteAsistenciaTecnico.SetTitle("Agregar horarios trabajador");
                }
                diaParteAsistenciaTecnico.SetCancelable(true);
                diaParteAsistenciaTecnico.SetContentView(Resource.Layout.parte_diario_asistencia_tecnico);

                diaParteAsistenciaTecnico.NoCerrarDialogoAnterior = true;

                // Stored statically so that GuardarParteTecnicoHorario can refresh the start–end
                // summary in this dialog.
                dialogParteTecnico = diaParteAsistenciaTecnico;
                var txtObservacionesTecnico = (TextView)dialogParteTecnico.FindViewById(Resource.Id.txt_observaciones_tecnico);

                if (pId != 0)
                {
                    drParteTecnicoActual = oParteDiarioAsistenciaNE.GetParteDiarioTecnico(pId);
                    IdParteTecnicoActual = pId;

                    string strHoraInicioFin = "";
                    // Loads the worker's ranges; the ref string returns the start–end summary
                    // shown in txt_horainicio.
                    oListPartesTecnicoHorario = oParteDiarioAsistenciaNE.GetPartesTrabajoTecnicoHorario(pId, ref strHoraInicioFin, oConfig.SyncroprivoLor == 1);
                    if (dialogParteTecnico != null)
                    {
                        
                        TextView txt_horainicio = (TextView)dialogParteTecnico.FindViewById(Resource.Id.txt_horainicio);
                        if (txt_horainicio != null)
                        {
                            txt_horainicio.Text = strHoraInicioFin;
                        }

                        if (txtObservacionesTecnico != null)
                        {
                            txtObservacionesTecnico.Text = drParteTecnicoActual.Field<string>("Observaciones");
                        }
                        
                    }
                }
                else
                {
                    // New worker: no ranges yet, and any worker signature left from another entry
                    // is cleared.
                    oListPartesTecnicoHorario = new List<DataRow>();
                    firma_tecnico = null;
                    oPointsFirmaTecnico = null;
                }

                ListView lstHorarios = null;

                // Range list columns with header aliases in matching order; the key count sizes
                // the fixed header.
                List<string> oAtributos = new List<string>();
                List<string> oAtributosAlias = new List<string>();
                oAtributos.Add("HoraInicio");
                oAtributos.Add("HoraFin");
                oAtributos.Add("TiempoAcumulado");
                oAtributos.Add("Horarios");
                

                oAtributosAlias.Add("Hora Entrada");
                oAtributosAlias.Add("Hora Salida");
                oAtributosAlias.Add("Tiempo Acum.");
                oAtributosAlias.Add("Horarios");


                UIHelper.CrearProgressBar("Cargando...", "Cargando horarios, por favor espere");

                //Primero se mostrara el formulario, pero con un proceso no bloqueante vamos a mostrar en segundo plano los datos en los listview
                Thread thread = new Thread(() =>
                {
                    // The adapter gets the dialog's context and this activity; it is built on a
                    // worker thread and wired on the UI thread, as with the other lists.
                    adapterHorario = new GeneralListViewAdapter<DataRow>(
                        diaParteAsistenciaTecnico.Context, this, oAtributos,
                        "", "", "Horarios", oListPartesTecnicoHorario, true, oAtributosAlias);

                    RunOnUiThread(() =>
                    {
                        try
                        {
                            lstHorarios = (ListView)diaParteAsistenciaTecnico.FindViewById(Resource.Id.lstgeneral);
                            lstHorarios.ViewTreeObserver.GlobalLayout += Global.OnGlobalLayoutWithPosition;

                            oAdapterHorario = adapterHorario;
                            oAdapterHorario.MostrarIcono1 = false;
                            oAdapterHorario.MostrarIcono2 = false;
                            // Row icons are shown only when neither the worker nor the client has
                            // signed and the screen is editable. The signature handlers below
                            // recompute this same rule.
                            if(firma_tecnico == null && firma_cliente == null && bEditable == true)
                            {
                                oAdapterHorario.MostrarIcono1 = true;
                                oAdapterHorario.MostrarIcono2 = true;
                            }
                            oAdapterHorario.MostrarIcono3 = false;
                            oAdapterHorario.VistaPreviaImagen = false;
                            oAdapterHorario.MostrarTextoIcono1 = false;
                            oAdapterHorario.MostrarTextoIcono2 = false;
                            oAdapterHorario.MostrarTextoIcono3 = false;
                            oAdapterHorario.AnchoColumnaImagen = 64;
                            oAdapterHorario.FontSizeCabecera = 12;
                            oAdapterHorario.FontSize = 12;
                            oAdapterHorario.FondoCabecera = Resource.Drawable.row_button_blue;
                            oAdapterHorario.SeleccionMultiple = false;


                            //Primero generamos la cabecera de la tabla de manera fija, y justo despues se mostraran en el listview con scroll
                            lstHorarios.ItemClick += new EventHandler<AdapterView.ItemClickEventArgs>(listView_ItemClick);

                            View viewTecnicoHorario = diaParteAsistenciaTecnico.Window.DecorView;
                            oAdapterHorario.CreateFixedHeader(oAtributos.Count, viewTecnicoHorario, Resource.Id.fixed_header);

                            lstHorarios.Adapter = adapterHorario;


                            oAdapterHorario.NotifyDataSetChanged();

                            oAdapterHorario.SetFieldValueEvent += delegate (object sender, System.EventArgs e)
                            {
                                try
                                {
                                    SetFieldValueEventArgs part = e as SetFieldValueEventArgs;
                                    int id = (int)part.Parameter;
                                    string strCampo = part.Field;

                                }
                                catch (Exception ex)
                                {

                                    Consola.WriteLine(ex.Message);
                                }
                            };


                            // Loads the tapped range and opens the range dialog over this one; a
                            // missing row does nothing.
                            oAdapterHorario.EditEvent += delegate (object sender, System.EventArgs e)
                            {
                                try
                                {
                                    View viewSender = (View)sender;
                                    int id = System.Convert.ToInt32(((ListadoEventArgs)e).Parameter);

                                    drParteHorarioActual = oParteDiarioAsistenciaNE.GetParteDiarioTecnicoHorario(id);
                                    if (drParteHorarioActual != null)
                                    {
                                        EditarParteTecnicoHorario(diaParteAsistenciaTecnico.Context, id);
                                    }
                                }
                                catch (Exception ex)
                                {
                                    Consola.MostrarError(ex.Message, ex.TargetSite.Name.ToString(), "");
                                }
                            };

                            // Asks for confirmation before deleting a time range.
                            oAdapterHorario.DeleteEvent += delegate (object sender, EventArgs e)
                            {
                                try
                                {
                                    View viewSender = (View)sender;

                                    //Vamos a extraer cual es el icono que se ha pulsado, 1,2 o 3
                                    ListadoEventArgs argumentos = (ListadoEventArgs)e;

                                    int intId = System.Convert.ToInt32(argumentos.Parameter);
                                    #region "Cuadro de mensaje antes de eliminar parte"

                                    //Primero generamos un dialogo para pedir confirmación de peticion                             
                                    TelratorDialog dialogConfirmacion = new TelratorDialog(pContexto, (int)TelratorDialog.TipoDialogo.EliminarParteHorario);
                                    dialogConfirmacion.SetTitle("Eliminar horario");
                                    dialogConfirmacion.SetCancelable(true);
                                    dialogConfirmacion.SetContentView(Resource.Layout.dialogmensaje_siono);
                                    dialogConfirmacion.NoCerrarDialogoAnterior = true;
                                    TextView txtDialog = (TextView)dialogConfirmacion.FindViewById(Resource.Id.txtMensaje);
                                    txtDialog.Text = "¿Seguro quiere eliminar el horario seleccionado?";
                                    Button btn_ok = (Button)dialogConfirmacion.FindViewById(Resource.Id.btnSi);


                                    btn_ok.Click += delegate
                                    {
                                        try
                                        {
                                            
                                            // On success, it saves locally, reloads the worker's
                                            // ranges and summary, and updates the label. The
                                            // confirmation stays open when the delete returns
                                            // false.
                                            if (oParteDiarioAsistenciaNE.EliminarParteDiarioTecnicoHorario(intId) == true)
                                            {
                                                Global.GuardarCambiosLocalesGeneralDirecto(false);

                                                string strHoraInicioFin = "";
                                                oListPartesTecnicoHorario = oParteDiarioAsistenciaNE.GetPartesTrabajoTecnicoHorario(IdParteTecnicoActual, ref strHoraInicioFin, oConfig.SyncroprivoLor == 1);
                                                oAdapterHorario.ActualizarListaItems(oListPartesTecnicoHorario);
                                                TextView txt_horainicio = (TextView)diaParteAsistenciaTecnico.FindViewById(Resource.Id.txt_horainicio);
                                                if (txt_horainicio != null)
                                                {
                                                    txt_horainicio.Text = strHoraInicioFin;
                                                }
                                                dialogConfirmacion.Dismiss();
                                                 
                                            }
                                        }
                                        catch (Exception ex)
                                        {
                                            Consola.MostrarError(ex.Message, ex.TargetSite.Name.ToString(), "");
                                        }
                                    };

                                    Button btn_cancel = (Button)dialogConfirmacion.FindViewById(Resource.Id.btnNo);
                                    btn_cancel.Click += delegate
                                    {
                                        dialogConfirmacion.Dismiss();
                                    };

                                    dialogConfirmacion.Show();

                                    #endregion
                                }
                                catch (Exception ex)
                                {
                                    Consola.MostrarError(ex.Message, ex.TargetSite.Name.ToString(), "");

                                }
                            };

                            oAdapterHorario.FieldClickEvent += delegate (object sender, FieldClickEventArgs e)
                            {

                            };
                        }
                        catch (Exception ex)
                        {
                            Consola.MostrarError(ex.Message, ex.TargetSite.Name.ToString() + " en " + ex.Source.ToString(), "");

                        }
                        finally
                        {
                            UIHelper.FinalizarProgressBar();
                        }
                    });
                });

                thread.Start();

                // Offers only active technicians when the table has an "activo" column, and every
                // technician otherwise. Any error falls back to the full list.
                Negocio.TecnicoNE oTecnicoNE = new Negocio.TecnicoNE();
                List<Tecnico> oListTecnico = null;
                try
                {
                    if (oTecnicoNE.GetDataTable().Columns.Contains("activo"))
                    {
                        oListTecnico = oTecnicoNE.GetAll("activo=1", "");
                    }
                    else
                    {
                        oListTecnico = oTecnicoNE.GetAll();
                    }
                }
                catch (Exception ex)
                {
                    oListTecnico = oTecnicoNE.GetAll();
                }


                // With a work group set and no planning required, only technicians linked to the
                // group are kept. For example, with group 5 and link rows (5,12), (5,14) and
                // (7,12), the ids are [12,14] and only those two stay.
                if (this.intIdGrupoTecnicoTrabajo != 0 && oConfigNE.Get().RequierePlanificacionTrabajoTecnico == 0)
                {
                    //Filtramos los técnicos pertenencientes a este grupo
                    Negocio.TecnicoGrupoTecnicoNE oTecnicoGrupoTecnicoNE = new TecnicoGrupoTecnicoNE();
                    DataTable dtDatos = oTecnicoGrupoTecnicoNE.GetDataTable();
                    int[] idsTecnicosGrupo = dtDatos.AsEnumerable().Where(t => t.Field<int>("IdObjGrupoTecnico").Equals(this.intIdGrupoTecnicoTrabajo)).Select(t => t.Field<int>("IdObjTecnico")).ToArray();

                    oListTecnico = oListTecnico.AsEnumerable().Where(te => idsTecnicosGrupo.Contains(te.IdObjeto)).ToList();

                }

                // Uses the same leading-entry mapping as the schedule-type combo: id n selects
                // oListTecnico[n−1], and id 0 sets IdObjTecnico to 0, which GuardarParteTecnico
                // refuses.
                Spinner cmbTecnico = (Spinner)diaParteAsistenciaTecnico.FindViewById(Resource.Id.cmbTecnico);
                if (cmbTecnico != null)
                {
                    UIHelper.CargarComboLista("Tecnico", cmbTecnico, oListTecnico, "NombreApellido", false);
                    cmbTecnico.ItemSelected += delegate (object sender, AdapterView.ItemSelectedEventArgs e)
                    {
                        try
                        {
                            if ((int)e.Id > 0)
                            {
                                IdObjTecnico = System.Convert.ToInt32(oListTecnico[(int)e.Id - 1].IdObjeto);
                            }
                            else
                            {
                                IdObjTecnico = 0;
                            }
                        }
                        catch (Exception ex)
                        {

                        }
                    };
                }


                // Callers clear drParteTecnicoActual before opening a new worker, so this block
                // only runs for an existing entry. It preselects the technician and fills the
                // observations. The combo is locked when the client has signed or firma_tecnico is
                // set.
                if (drParteTecnicoActual != null)
                {
                    
                    IdObjTecnico = drParteTecnicoActual.Field<int>("IdObjTecnico");
                    UIHelper.SeleccionarItemCombo(cmbTecnico, IdObjTecnico.ToString(), oListTecnico, "IdObjeto", 1);
                    txtObservacionesTecnico.Text = drParteTecnicoActual.Field<string>("Observaciones");

                    cmbTecnico.Enabled = (firmado_cliente == false && firma_tecnico == null);
                    txtObservacionesTecnico.Enabled = (firmado_cliente == false);
                }

                FlatUI.FlatButton btnFirmaTecnico = (FlatUI.FlatButton)diaParteAsistenciaTecnico.FindViewById(Resource.Id.btnFirmaTecnico);


                if (drParteTecnicoActual != null)
                {
                    // When the row has a signature, bEditableFirma is always false, because
                    // firma_tecnico was just set; the observations are locked and the button only
                    // views the signature.
                    byte[] bFirmaTecnico = drParteTecnicoActual.Field<byte[]>("firma");
                    if (bFirmaTecnico != null)
                    {
                        firma_tecnico = bFirmaTecnico;

                        bool bEditableFirma = (firmado_cliente == false && firma_tecnico == null);

                        txtObservacionesTecnico.Enabled = bEditableFirma;
                        btnFirmaTecnico.Text = "Ver firma";

                        diaParteAsistenciaTecnico.SetTitle("Editar horarios trabajador (Firmado)");
                    }
                    else
                    {
                        // Unsigned worker: the in-memory signature is cleared, and signing is
                        // allowed only while the client has not signed.
                        firma_tecnico = null;
                        oPointsFirmaTecnico = null;
                        bool bEditableFirma = (firmado_cliente == false);

                        btnFirmaTecnico.Enabled = bEditableFirma;

                        btnFirmaTecnico.Text = "Firmar";
                    }
                }
                else
                {
                    btnFirmaTecnico.Text = "Firmar";
                }


                FlatUI.FlatButton btn_agregar_horario = (FlatUI.FlatButton)diaParteAsistenciaTecnico.FindViewById(Resource.Id.btn_agregar_horario);
                btn_agregar_horario.Theme = FlatUI.FlatUI.GetTheme(Global.Theme);
                // Adding ranges is blocked by either signature or by read-only mode.
                if (firma_cliente != null || firma_tecnico != null  || this.bEditable == false)
                {
                    btn_agregar_horario.Visibility = ViewStates.Gone;
                }

                // Clears the shared times, type and current range. A new worker
                // (IdParteTecnicoActual 0) is saved first, which checks the technician choice and
                // the no-duplicate rule, so the range gets a valid parent. The range dialog opens
                // only if that save succeeds.
                btn_agregar_horario.Click += delegate
                {
                    try
                    {
                        dtHoraInicio = DateTime.MinValue;
                        dtHoraFin = DateTime.MinValue;
                        oTipoHorario = null;
                        idParteHorarioActual = 0;
                        drParteHorarioActual = null;
                        bool bGuardarResult = true;
                        if (IdParteTecnicoActual == 0)
                        {
                            bGuardarResult = GuardarParteTecnico(diaParteAsistenciaTecnico);
                        }
                        if (bGuardarResult == true)
                        {
                            EditarParteTecnicoHorario(diaParteAsistenciaTecnico.Context, 0);
                        }
                    }
                    catch (Exception ex)
                    {
                        Datos.Log.RegisterException(ex);
                        Plugin.FirebaseCrashlytics.CrossFirebaseCrashlytics.Current.RecordException(ex);
                    }
                };

                // Always starts hidden. It is shown for a loaded signature when the client has not
                // signed, or after a new signature is captured.
                FlatUI.FlatButton btnQuitarFirmaTecnico = (FlatUI.FlatButton)diaParteAsistenciaTecnico.FindViewById(Resource.Id.btnQuitarFirmaTecnico);
                btnQuitarFirmaTecnico.Visibility = ViewStates.Gone;
                

                FlatUI.FlatButton btn_firmar_tecnico = (FlatUI.FlatButton)diaParteAsistenciaTecnico.FindViewById(Resource.Id.btnFirmaTecnico);
                btn_firmar_tecnico.Click += delegate
                {
                    try
                    {
                        // A worker cannot sign before at least one time range exists; a toast
                        // explains why.
                        if(oListPartesTecnicoHorario.Count == 0)
                        {
                            Toast.MakeText(dialogParteTecnico.Context, "Para poder firmar primero debe agregar uno o mas horarios de trabajo", ToastLength.Short).Show();
                        }
                        else
                        {
                            //Vamos a abrir el dialogo de firma
                            TelratorFirmaDialog dialogNombreEditar = new TelratorFirmaDialog(diaParteAsistenciaTecnico.Context, oPointsFirmaTecnico, firma_tecnico);
                            dialogNombreEditar.TituloFirma = "Firma de Técnico";
                            dialogNombreEditar.SetTitle("Introduzca la firma");
                            dialogNombreEditar.SetCancelable(true);
                            dialogNombreEditar.NoCerrarDialogoAnterior = true;

                            dialogNombreEditar.GuardarFirmaEvent += delegate (object send, GuardarFirmaEventArgs ev)
                            {
                                try
                                {
                                    // A captured signature locks the add-range button, the
                                    // observations and the combo, and shows the remove button.
                                    // Since firma_tecnico is now set, the recomputed icon rule
                                    // gives false and the row icons disappear. The bytes are
                                    // stored only when accept calls GuardarParteTecnico.
                                    firma_tecnico = ev.Firma;
                                    oPointsFirmaTecnico = ev.Points;

                                    if (firma_tecnico != null)
                                    {
                                        btn_firmar_tecnico.Text = "Ver Firma";

                                        btn_agregar_horario.Visibility = ViewStates.Gone;
                                        txtObservacionesTecnico.Enabled = false;
                                        cmbTecnico.Enabled = false;
                                        btnQuitarFirmaTecnico.Visibility = ViewStates.Visible;


                                        if (oAdapterHorario != null)
                                        {
                                            oAdapterHorario.MostrarIcono1 = false;
                                            oAdapterHorario.MostrarIcono2 = false;
                                            if (firma_tecnico == null && firma_cliente == null && bEditable == true)
                                            {
                                                oAdapterHorario.MostrarIcono1 = true;
                                                oAdapterHorario.MostrarIcono2 = true;
                                            }
                                            oAdapterHorario.ActualizarListaItems(oListPartesTecnicoHorario);
                                        }
                                    }
                                    else
                                    {
                                        btn_firmar_tecnico.Text = "Firmar";
                                    }
                                }
                                catch (Exception ex)
                                {
                                }
                            };


                            dialogNombreEditar.Show();
                        }
                    }
                    catch (Exception ex)
                    {
                    }
                };

                // A loaded worker signature can be removed only while the client has not signed;
                // otherwise the button stays hidden and disabled.
                if (firma_tecnico != null)
                {
                    bool bPuedeQuitarFirma = (firmado_cliente == false);
                    btnQuitarFirmaTecnico.Enabled = bPuedeQuitarFirma;
                    if (bPuedeQuitarFirma)
                    {
                        btnQuitarFirmaTecnico.Visibility = ViewStates.Visible;
                    }
                }
                
                // Asks for confirmation before removing the worker signature.
                btnQuitarFirmaTecnico.Click += delegate
                {
                    try
                    {
                        TelratorDialog dialogConfirmacion = new TelratorDialog(pContexto, (int)TelratorDialog.TipoDialogo.Cualquiera);
                        dialogConfirmacion.SetTitle("Quitar la firma del técnico");
                        dialogConfirmacion.SetCancelable(true);
                        dialogConfirmacion.SetContentView(Resource.Layout.dialogmensaje_siono);
                        dialogConfirmacion.NoCerrarDialogoAnterior = true;
                        TextView txtDialog = (TextView)dialogConfirmacion.FindViewById(Resource.Id.txtMensaje);
                        txtDialog.Text = "¿Seguro quiere quitar la firma del técnico?";
                        Button btn_ok = (Button)dialogConfirmacion.FindViewById(Resource.Id.btnSi);


                        btn_ok.Click += delegate
                        {
                            try
                            {

                                // After clearing, signing and observations are re-enabled only if
                                // the client has not signed. The row icons return when the client
                                // has not signed and the screen is editable. The add-range button
                                // and the combo stay as they were.
                                firma_tecnico = null;
                                oPointsFirmaTecnico = null;

                                btnQuitarFirmaTecnico.Visibility = ViewStates.Gone;

                                bool bEditableFirma = (firmado_cliente == false);

                                btnFirmaTecnico.Enabled = bEditableFirma;

                                btnFirmaTecnico.Text = "Firmar";

                                txtObservacionesTecnico.Enabled = bEditableFirma; 

                                if (oAdapterHorario != null)
                                {
                                    oAdapterHorario.MostrarIcono1 = false;
                                    oAdapterHorario.MostrarIcono2 = false;
                                    if (firma_tecnico == null && firma_cliente == null && bEditable == true)
                                    {
                                        oAdapterHorario.MostrarIcono1 = true;
                                        oAdapterHorario.MostrarIcono2 = true;
                                    }
                                    oAdapterHorario.ActualizarListaItems(oListPartesTecnicoHorario);
                                }

                                dialogConfirmacion.Dismiss();
                            }
                            catch (Exception ex)
                            {
                                Consola.MostrarError(ex.Message, ex.TargetSite.Name.ToString(), "");
                            }

                        };

                        Button btn_cancel = (Button)dialogConfirmacion.FindViewById(Resource.Id.btnNo);
                        btn_cancel.Click += delegate
                        {
                            dialogConfirmacion.Dismiss();
                        };

                        dialogConfirmacion.Show();
                    }
                    catch (Exception ex)
                    {

                    }
                };
                                
                FlatUI.FlatButton btn_aceptar = (FlatUI.FlatButton)diaParteAsistenciaTecnico.FindViewById(Resource.Id.btn_aceptar);
                // Accept works only while the client has not signed and the screen is editable.
                btn_aceptar.Enabled = (firma_cliente == null && bEditable == true);
                btn_aceptar.Click += delegate
                {
                    try
                    {
                        // Saves through the static dialogParteTecnico, which refers to this dialog
                        // unless another worker dialog opened since. The dialog closes only when
                        // the save returns true; errors are logged locally and to Firebase
                        // Crashlytics.
                        if (GuardarParteTecnico(dialogParteTecnico) == true)
                        {
                            diaParteAsistenciaTecnico.Dismiss();
                        }

                    }
                    catch (Exception ex)
                    {
                        Datos.Log.RegisterException(ex);
                        Plugin.FirebaseCrashlytics.CrossFirebaseCrashlytics.Current.RecordException(ex);
                    }
                };

                FlatUI.FlatButton btn_cancelar = (FlatUI.FlatButton)diaParteAsistenciaTecnico.FindViewById(Resource.Id.btn_cancelar);
                btn_cancelar.Click += delegate
                {
                    try
                    {
                        diaParteAsistenciaTecnico.Dismiss();
                        
                    }
                    catch (Exception ex)
                    {
                        Datos.Log.RegisterException(ex);
                        Plugin.FirebaseCrashlytics.CrossFirebaseCrashlytics.Current.RecordException(ex);
                    }
                };
                
                diaParteAsistenciaTecnico.Show();
            }
            catch (Exception ex)
            {
                
            }
        }

        /// <summary>
        /// Inserts or updates the current report from the dialog fields. It returns false only for
        /// an invalid alternative email; on success it saves locally, refreshes the main list and
        /// returns true. On an exception it cancels the row edit, logs, and rethrows.
        /// </summary>
        public bool GuardarParte(string IdObjDocumentoAsociado, int TipoDocumento, Dialog dialogParte)
        {
            DataRow FilaEdicion = null;
            try
            {
                DataTable dtDatos = oParteDiarioAsistenciaNE.GetDataTable();


                if (IdParteActual == 0)
                {
                    // A new row is only created for a new report; existing reports are read back
                    // further down.
                    FilaEdicion = dtDatos.NewRow();
                }

                TextView txtFechaParte = (TextView)dialogParte.FindViewById(Resource.Id.txt_fecha_parte);
                
                
                TextView txtObservaciones = (TextView)dialogParte.FindViewById(Resource.Id.txt_observaciones);
                TextView txtDni = (TextView)dialogParte.FindViewById(Resource.Id.txt_dni);
                TextView txtEmail = (TextView)dialogParte.FindViewById(Resource.Id.txt_email);
                TextView txtNombreCliente = (TextView)dialogParte.FindViewById(Resource.Id.txt_nombreapellidos);
                TextView txtObservacionesTecnico = (TextView)dialogParte.FindViewById(Resource.Id.txt_observaciones_tecnico);

                // An empty email is accepted; only a non-blank one is checked.
                bool bEmailValido = true;              
                string strEmail = txtEmail.Text;
                if (strEmail.Trim() != "")
                {
                    bEmailValido = UIHelper.IsValidEmail(strEmail);
                }
                

                if (bEmailValido == true)
                {

                    // Si es un parte_diario nuevo.

                    int intIdServer = 0;
                    if (IdParteActual == 0)
                    {
                        // The one new id fills IdObjeto, IdServer and IdCliente, and is remembered
                        // so that IdParteActual can take it after the insert.
                        Int32 nuevoId = dtDatos.NewId();
                        intIdServer = nuevoId;

                        FilaEdicion.BeginEdit();
                        FilaEdicion.SetField<int>("IdObjeto", nuevoId);
                        FilaEdicion.SetField<int>("IdServer", nuevoId);
                        FilaEdicion.SetField<int>("IdCliente", nuevoId);                        

                        FilaEdicion.SetField<String>("codigoDocumentoVinculado", IdObjDocumentoAsociado);
                        FilaEdicion.SetField<int>("IdObjTipoDocumentoVinculado", TipoDocumento);
                        // The date is parsed from the dialog text using the current culture;
                        // fechaCierre starts as MinValue.
                        FilaEdicion.SetField<DateTime>("fechaRegistro", Convert.ToDateTime(txtFechaParte.Text));

                        FilaEdicion.SetField<DateTime>("fechaCierre", DateTime.MinValue);

                        // A new report stores the in-memory client signature, which may be null,
                        // and starts with refirmado 0.
                        FilaEdicion.SetField<byte[]>("firma", firma_cliente);
                        FilaEdicion.SetField<int>("refirmado", 0);
                    }
                    else //Si es actualización de un parte_diario existente
                    {
                        FilaEdicion = oParteDiarioAsistenciaNE.GetParteDiario(IdParteActual);

                        // Each update overwrites the signature with the in-memory value, so a
                        // removed signature is saved as null. refirmado is only raised to 1 here,
                        // never lowered. fechaCierre is stamped on every update.
                        FilaEdicion.SetField<byte[]>("firma", firma_cliente);
                        if(this.bQuitoFirmaCliente == true)
                        {
                            FilaEdicion.SetField<int>("refirmado", 1);
                        }
                        FilaEdicion.SetField<DateTime>("fechaCierre", DateTime.Now.ToDMY());

                        //Vamos a capturar la geolocalización en el momento de picar sobre el guardado del parte
                        if(firma_cliente != null)
                        {
                            // When the saved report carries a client signature, the device
                            // location is recorded in a new GPS row linked through IdObjGPS.
                            GPSTracker gps = new GPSTracker(dialogParte.Context);

                            Android.Locations.Location locationGPS = gps.getLocation();

                            DataTable dtDatosGPS = GestorArchivos.ArchivoDat.Ds.Tables["GPS"];
                            DataRow FilaEdicionGPS = dtDatosGPS.NewRow();
                            int nuevoIdGPS = 1;

                            // The new GPS id is one more than the highest non-deleted IdObjeto, or
                            // 1 for an empty table. For example, live ids 3 and 5 give 6.
                            if (dtDatosGPS.Rows.Count > 0)
                            {
                                nuevoIdGPS = dtDatosGPS.AsEnumerable().Where(dataRow => dataRow.RowState != DataRowState.Deleted).Max(gp => gp.Field<int>("IdObjeto")) + 1;
                            }

                            FilaEdicionGPS.SetField<int>("IdObjeto", nuevoIdGPS);
                            FilaEdicionGPS.SetField<int>("IdCliente", nuevoIdGPS);
                            FilaEdicionGPS.SetField<int>("IdServer", nuevoIdGPS);

                            FilaEdicionGPS.SetField<DateTime>("Fecha", DateTime.Now.ToDMY());
                            FilaEdicionGPS.SetField<Double>("Longitud", locationGPS.Longitude);
                            FilaEdicionGPS.SetField<Double>("Latitud", locationGPS.Latitude);

                            // The technician comes from DataProvider, not from the worker combo.
                            FilaEdicionGPS.SetField<int>("IdObjTecnico", DataProvider.IdObjTecnico);            

                            Global.GenerarIDSincroAlta(FilaEdicionGPS);
                            dtDatosGPS.Rows.Add(FilaEdicionGPS);

                            FilaEdicion.SetField<int>("IdObjGPS", FilaEdicionGPS.Field<int>("IdObjeto"));
                        }
                    }


                    // Empty observation fields are skipped, so clearing the text does not erase a
                    // saved value. The client name, id number and email are always written.
                    if (txtObservaciones.Text != "")
                    {
                        FilaEdicion.SetField<string>("observaciones", txtObservaciones.Text);
                    }

                    if (txtObservacionesTecnico.Text != "")
                    {
                        FilaEdicion.SetField<string>("observacionesTecnico", txtObservacionesTecnico.Text);
                    }

                    FilaEdicion.SetField<string>("nombreapellidoscliente", txtNombreCliente.Text);
                    FilaEdicion.SetField<string>("dnicliente", txtDni.Text);
                    FilaEdicion.SetField<string>("emailEnvioAlternativo", txtEmail.Text);

                    FilaEdicion.EndEdit();
                    // New rows get their sync id and are added to the table. IdParteActual then
                    // takes the new id, so later worker saves reference it. Existing rows are
                    // flagged as modified instead.
                    if (IdParteActual == 0)
                    {
                        Global.GenerarIDSincroAlta(FilaEdicion);
                        dtDatos.Rows.Add(FilaEdicion);
                        IdParteActual = intIdServer;
                    }
                    else
                    {
                        Global.GenerarIDSincroModificacion(FilaEdicion, false);
                    }
                    drParteActual = FilaEdicion;

                    Global.GuardarCambiosLocalesGeneralDirecto(false);

                    List<DataRow> oListPartes = oParteDiarioAsistenciaNE.GetPartesTrabajo(IdObjDocumentoAsociado, TipoDocumento);

                    // The main list reflects the change right away; this requires oAdapter to have
                    // been wired.
                    oAdapter.ActualizarListaItems(oListPartes);

                    return true;
                }
                else
                {
                    Consola.MostrarMensaje("El formato de la dirección de email alternativo no es valida");
                    return false;
                }
            }
            catch (Exception ex)
            {
                // Undoes the uncommitted field changes on the row before logging and rethrowing.
                if (FilaEdicion != null)
                {
                    FilaEdicion.CancelEdit();
                }
                Datos.Log.RegisterException(ex);
                Plugin.FirebaseCrashlytics.CrossFirebaseCrashlytics.Current.RecordException(ex);
                throw ex;
            }
        }

        /// <summary>
        /// Inserts or updates the current worker entry. It requires a technician, and allows each
        /// technician only once per report. On success it saves locally, reloads the worker list
        /// and the report dialog's total time, and returns true. Exceptions cancel the edit, log,
        /// and rethrow.
        /// </summary>
        public bool GuardarParteTecnico(Dialog dialogParteTecnico)
        {
            DataRow FilaEdicion = null;
            try
            {
                DataTable dtDatos = oParteDiarioAsistenciaTecnicoNE.GetDataTable();


                if (IdParteTecnicoActual == 0)
                {
                    // Created before validation; an early return leaves it detached and never
                    // added.
                    FilaEdicion = dtDatos.NewRow();
                }

                
                TextView txtObservacionesTecnico = (TextView)dialogParteTecnico.FindViewById(Resource.Id.txt_observaciones_tecnico);


                if (IdObjTecnico == 0)
                {
                    Toast.MakeText(dialogParteTecnico.Context, "Seleccione un técnico", ToastLength.Short).Show();
                    return false;
                }

                // Looks for another live row, neither deleted nor detached, in the same report
                // with the same technician, excluding the row being edited. For example, report 10
                // has worker row 4 for technician 12: adding a new row for 12 is refused, while
                // saving row 4 with 12 is allowed.
                if (dtDatos.AsEnumerable().Where(dataRow => dataRow.RowState != DataRowState.Deleted
                                                            && dataRow.RowState != DataRowState.Detached)
                                            .Where(t => t.Field<int>("IdObjeto").Equals(IdParteTecnicoActual) == false &&
                                                        t.Field<int>("IdObjParteDiarioAsistencia").Equals(IdParteActual) == true &&
                                                        t.Field<int>("IdObjTecnico").Equals(IdObjTecnico) == true)
                                            .Any() == false)
                {

                    // Si es un parte_diario nuevo.                    
                    int intIdServer = 0;
                
                    if (IdParteTecnicoActual == 0)
                    {
                        Int32 nuevoId = dtDatos.NewId();
                        intIdServer = nuevoId;

                        FilaEdicion.BeginEdit();
                        FilaEdicion.SetField<int>("IdObjeto", nuevoId);
                        FilaEdicion.SetField<int>("IdServer", nuevoId);
                        FilaEdicion.SetField<int>("IdCliente", nuevoId);

                        FilaEdicion.SetField<int>("IdObjTecnico", IdObjTecnico);
                        FilaEdicion.SetField<int>("IdObjParteDiarioAsistencia", IdParteActual);
                                                
                        // A new worker row always starts unsigned, whatever firma_tecnico holds.
                        FilaEdicion.SetField<byte[]>("firma", null);
                        
                    }
                    else //Si es actualización de un parte_diario existente
                    {
                        
                        FilaEdicion = oParteDiarioAsistenciaNE.GetParteDiarioTecnico(IdParteTecnicoActual);

                        // Existing rows take the in-memory signature, so a removed signature is
                        // saved as null, along with the current technician choice.
                        FilaEdicion.SetField<byte[]>("firma", firma_tecnico);

                        FilaEdicion.SetField<int>("IdObjTecnico", IdObjTecnico);
                    }



                    // Blank observations leave the saved value untouched.
                    if (txtObservacionesTecnico.Text != "")
                    {
                        FilaEdicion.SetField<string>("observaciones", txtObservacionesTecnico.Text);
                    }

                    FilaEdicion.EndEdit();
                    if (IdParteTecnicoActual == 0)
                    {
                        Global.GenerarIDSincroAlta(FilaEdicion);
                        dtDatos.Rows.Add(FilaEdicion);
                        // Remembers the new id, so ranges added right after this save reference
                        // it.
                        IdParteTecnicoActual = intIdServer;
                    }
                    else
                    {
                        Global.GenerarIDSincroModificacion(FilaEdicion, false);
                    }

                    Global.GuardarCambiosLocalesGeneralDirecto(false);
                    string strTiempoTotalAcumulado = "";

                    // Reloads the worker list and writes the total time into the report dialog via
                    // the static dialogParte.
                    List<DataRow> oListPartes = oParteDiarioAsistenciaNE.GetPartesTrabajoTecnicoDetalle(IdParteActual, ref strTiempoTotalAcumulado, oConfig.SyncroprivoLor == 1);
                    oAdapterTecnico.ActualizarListaItems(oListPartes);
                    TextView txt_total_tiempo_acumulado = (TextView)dialogParte.FindViewById(Resource.Id.txt_total_tiempo_acumulado);
                    if (txt_total_tiempo_acumulado != null)
                    {
                        txt_total_tiempo_acumulado.Text = strTiempoTotalAcumulado;
                    }
                    return true;
                }
                else
                {
                    Consola.MostrarMensaje("El tecnico seleccionado ya tiene horarios registrados");
                    return false;
                }
            }
            catch (Exception ex)
            {
                if (FilaEdicion != null)
                {
                    FilaEdicion.CancelEdit();
                }
                Datos.Log.RegisterException(ex);
                Plugin.FirebaseCrashlytics.CrossFirebaseCrashlytics.Current.RecordException(ex);
                throw ex;
            }

        }

        /// <summary>
        /// Inserts or updates the current time range. Both times are required, and so is a type
        /// when SyncroprivoLor is 1; ValidarPeriodo must accept the period. On success it saves
        /// locally, reloads the range list and summary, and returns true. Exceptions cancel the
        /// edit, log, and rethrow.
        /// </summary>
        public bool GuardarParteTecnicoHorario()
        {
            try
            {
                DataTable dtDatos = oParteDiarioAsistenciaTecnicoHorarioNE.GetDataTable();

                if (idParteHorarioActual == 0)
                {
                    // A fresh row is prepared for a new range before validation. If validation
                    // fails, it stays detached in drParteHorarioActual until the next attempt
                    // replaces it.
                    drParteHorarioActual = dtDatos.NewRow();
                }

                // MinValue marks a time the user never picked.
                if (dtHoraInicio == DateTime.MinValue || dtHoraFin == DateTime.MinValue)
                {
                    Toast.MakeText(dialogParteTecnicoHorario.Context, "Seleccione la hora de inicio y fin", ToastLength.Short).Show();
                    return false;
                }

                // The schedule type is required only when SyncroprivoLor is 1. That is also the
                // only case in which the combo is shown and oTipoHorario can be set.
                if (oConfig.SyncroprivoLor == 1)
                {
                    if(this.oTipoHorario == null)
                    {
                        Toast.MakeText(dialogParteTecnicoHorario.Context, "Selecciona un tipo de horario", ToastLength.Short).Show();
                        return false;
                    }
                }

                int intIdServer = 0;
                string strMensaje = "";

                //Vamos a controlar que no deje registrar fechas seguidas, por ejemplo 14:30 a las 15:30 y luego 15:30 a 16:30
                int IdObjTecnicoActualNumerico = oParteDiarioAsistenciaNE.GetParteDiarioTecnico(IdParteTecnicoActual).Field<int>("IdObjTecnico");
                string strUsuarioTecnico = "";
                if (oParteDiarioAsistenciaNE.ValidarPeriodo(IdParteTecnicoActual, dtHoraInicio, dtHoraFin, idParteHorarioActual, IdObjTecnicoActualNumerico, ref strMensaje, ref strUsuarioTecnico) == true)
                {
                    // Si es un parte_diario nuevo.
                    if (idParteHorarioActual == 0)
                    {
                        // The new id fills all three id columns, and the range is linked to the
                        // current worker entry.
                        Int32 nuevoId = dtDatos.NewId();
                        intIdServer = nuevoId;

                        drParteHorarioActual.BeginEdit();
                        drParteHorarioActual.SetField<int>("IdObjeto", nuevoId);
                        drParteHorarioActual.SetField<int>("IdServer", nuevoId);
                        drParteHorarioActual.SetField<int>("IdCliente", nuevoId);
                        drParteHorarioActual.SetField<int>("IdObjParteDiarioAsistenciaTecnico", IdParteTecnicoActual);                      

                    }
                    else //Si es actualización de un parte_diario existente
                    {
                        // Existing ranges are re-read, replacing the row the dialog loaded.
                        drParteHorarioActual = oParteDiarioAsistenciaNE.GetParteDiarioTecnicoHorario(idParteHorarioActual);
                    }                    

                    drParteHorarioActual.SetField<DateTime>("horaInicio", dtHoraInicio);
                    drParteHorarioActual.SetField<DateTime>("horaFin", dtHoraFin);

                    // The type is written only when one was picked; otherwise the stored type
                    // stays as it is.
                    if (this.oTipoHorario != null)
                    {
                        drParteHorarioActual.SetField<int>("IdObjTipoHorario", this.oTipoHorario.IdObjeto);
                    }
                    
                    drParteHorarioActual.EndEdit();
                    // New ranges get their sync id, are added to the table, and become the current
                    // range. Existing ones are flagged as modified.
                    if (idParteHorarioActual == 0)
                    {
                        Global.GenerarIDSincroAlta(drParteHorarioActual);
                        dtDatos.Rows.Add(drParteHorarioActual);
                        idParteHorarioActual = intIdServer;
                    }
                    else
                    {
                        Global.GenerarIDSincroModificacion(drParteHorarioActual, false);
                    }

                    Global.GuardarCambiosLocalesGeneralDirecto(false);
                    
                    string strHoraInicioFin = "";
                    // Reloads the worker's ranges and refreshes both the list and the start–end
                    // summary in the worker dialog.
                    oListPartesTecnicoHorario = oParteDiarioAsistenciaNE.GetPartesTrabajoTecnicoHorario(IdParteTecnicoActual, ref strHoraInicioFin, oConfig.SyncroprivoLor == 1);
                    oAdapterHorario.ActualizarListaItems(oListPartesTecnicoHorario);

                    if (dialogParteTecnico != null)
                    {
                        TextView txt_horainicio = (TextView)dialogParteTecnico.FindViewById(Resource.Id.txt_horainicio);
                        if (txt_horainicio != null)
                        {
                            txt_horainicio.Text = strHoraInicioFin;
                        }
                    }

                    return true;
                }
                else
                {
                    Toast.MakeText(dialogParteTecnicoHorario.Context, strMensaje + strUsuarioTecnico, ToastLength.Short).Show(); 
                    return false;
                }
            }
            catch (Exception ex)
            {
                // Undoes the uncommitted changes on the range row before logging and rethrowing.
                if (drParteHorarioActual != null)
                {
                    drParteHorarioActual.CancelEdit();
                }
                Datos.Log.RegisterException(ex);
                Plugin.FirebaseCrashlytics.CrossFirebaseCrashlytics.Current.RecordException(ex);
                throw ex;
            }
        }
    }
}
