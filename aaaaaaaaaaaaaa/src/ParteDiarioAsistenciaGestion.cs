/*
 * Creates or edits one daily attendance sheet for a linked document code and work type, together
 * with its worker entries, each worker's time periods and its consumed materials. OnCreate reads
 * the Intent extras and calls EditarParte, which fills the sheet, wires its buttons and builds the
 * worker and material lists. Worker rows open EditarParteTecnico, whose period rows open
 * EditarParteTecnicoHorario, and material rows open EditarParteMaterial. Each Guardar* method
 * writes a DataRow, stamps it with a Global sync id and saves local changes; all but the sheet's
 * also refresh their list. The current-id fields carry state between levels, and each add button
 * first saves its parent when that parent has no id yet.
 */
using System;
using Android.App;
using Android.Views;
using Android.OS;
using Entidades;
using BaseNegocio;
using Negocio;
using System.Collections.Generic;
using Android.Widget;
using System.Data;
using Datos;
using Android.Graphics;
using Android.Locations;
using System.Drawing;
using Plugin.Media;
using System.Threading.Tasks;
using Android.Util;
using Android.Content;
using Android.Runtime;
using Android.Text;
using Plugin.FirebaseCrashlytics;
using System.Linq;

namespace aaaaaaaaaaaaaa
{
    /// <summary>
    /// Declaring ScreenSize and Orientation in ConfigurationChanges keeps Android from recreating
    /// the activity on rotation. OnConfigurationChanged is called instead, so the static lists,
    /// adapters and signatures stay as they are. AdjustPan pans the window rather than resizing it
    /// when the soft keyboard opens.
    /// </summary>
    [Activity(Label = "Parte Diario de Asistencia", WindowSoftInputMode = SoftInput.AdjustPan, ConfigurationChanges = global::Android.Content.PM.ConfigChanges.ScreenSize | global::Android.Content.PM.ConfigChanges.Orientation)]

    public class ParteDiarioAsistenciaGestion : Android.App.Activity
    {
        /// <summary>
        /// Code of the linked document, read from the Intent in OnCreate. It appears in the action
        /// bar title and is stored as codigoDocumentoVinculado on a new sheet. It is also passed to
        /// ExisteParteTrabajoFecha and selects the planned workers in EditarParteTecnico.
        /// </summary>
        private string IdObjDocumentoVinculado = "";
        /// <summary>
        /// False when the caller opens the sheet read-only (Intent extra "editable", default true).
        /// The add buttons are then hidden, the text fields and accept buttons disabled, and the
        /// lists' second row icon is not shown.
        /// </summary>
        private bool bEditable = true;
        /// <summary>
        /// Start and end of the period being edited. DateTime.MinValue means not chosen yet, and
        /// GuardarParteTecnicoHorario refuses to save while either holds it. The add-period button
        /// resets both, EditarParteTecnicoHorario loads them from an existing period, and the time
        /// pickers overwrite them through GuardarFechaEvent.
        /// </summary>
        private DateTime dtHoraInicio = DateTime.MinValue;
        private DateTime dtHoraFin = DateTime.MinValue;
        private ListView lstGeneral;

        // menu configurable
        IMenu oMenuConfig;
        /// <summary>
        /// Set by OnCreateContextMenu to the last context menu built.
        /// </summary>
        IContextMenu oContextMenu;

        private static GeneralListViewAdapter<DataRow> oAdapter = null;
        private static GeneralListViewAdapter<DataRow> adapter = null;

        /// <summary>
        /// Each list has two static fields. adapterX is created on a background thread in
        /// EditarParte or EditarParteTecnico; oAdapterX is then set to the same instance on the UI
        /// thread before it is configured, so afterwards both names refer to one adapter. Being
        /// static, they outlive the activity instance.
        /// </summary>
        private static GeneralListViewAdapter<DataRow> oAdapterTecnico = null;
        private static GeneralListViewAdapter<DataRow> adapterTecnico = null;

        private static GeneralListViewAdapter<DataRow> oAdapterMateriales = null;
        private static GeneralListViewAdapter<DataRow> adapterMateriales = null;

        private static GeneralListViewAdapter<DataRow> oAdapterHorario = null;
        private static GeneralListViewAdapter<DataRow> adapterHorario = null;

        /// <summary>
        /// Rows currently shown in the worker, period and material lists. They are replaced
        /// wholesale by a fresh query result from oParteDiarioAsistenciaNE after each save or
        /// delete, then pushed to the adapters with ActualizarListaItems.
        /// </summary>
        private static List<DataRow> oListPartesTecnico = new List<DataRow>();
        private static List<DataRow> oListPartesTecnicoHorario = new List<DataRow>();
        private static List<DataRow> oListPartesMateriales = new List<DataRow>();

        /// <summary>
        /// Business objects shared by every instance. Each object's GetDataTable supplies the table
        /// that new rows are added to. oParteDiarioAsistenciaNE also serves the row lookups, list
        /// queries, existence checks and deletions used here.
        /// </summary>
        private static Negocio.ParteDiarioAsistenciaNE oParteDiarioAsistenciaNE = new Negocio.ParteDiarioAsistenciaNE();
        private static Negocio.ParteDiarioAsistenciaTecnicoNE oParteDiarioAsistenciaTecnicoNE = new Negocio.ParteDiarioAsistenciaTecnicoNE();
        private static Negocio.ParteDiarioAsistenciaTecnicoHorarioNE oParteDiarioAsistenciaTecnicoHorarioNE = new Negocio.ParteDiarioAsistenciaTecnicoHorarioNE();
        private static Negocio.ParteDiarioAsistenciaMaterialNE oParteDiarioAsistenciaMaterialNE = new Negocio.ParteDiarioAsistenciaMaterialNE();
        /// <summary>
        /// oRegistroTiempoTrabajoNE receives each saved period through
        /// ArrastrarTiemposTrabajoInicioFin in GuardarParteTecnicoHorario.
        /// </summary>
        private static Negocio.RegistroTiempoTrabajoNE oRegistroTiempoTrabajoNE = new Negocio.RegistroTiempoTrabajoNE();
        private static Negocio.RegistroTiempoTrabajoDetalleNE oRegistroTiempoTrabajoDetalleNE = new Negocio.RegistroTiempoTrabajoDetalleNE();
        /// <summary>
        /// Source of the period types listed when oConfig.SyncroprivoLor is 1.
        /// </summary>
        private static Negocio.TipoHorarioNE oTipoHorarioNE = new Negocio.TipoHorarioNE();

        private static Negocio.ConfigNE oConfigNE = new Negocio.ConfigNE();

        /// <summary>
        /// Work type from the Intent extra "TipoTrabajo" (0 if absent). It is stored as
        /// IdObjTipoDocumentoVinculado on a new sheet and chooses the title prefix (100, 101, 102).
        /// In GuardarParte it also selects the table searched for the parent document (101, 102,
        /// 105, 107).
        /// </summary>
        private int intTipoTrabajo;

        /// <summary>
        /// Configuration loaded in OnCreate before EditarParte runs. SyncroprivoLor == 1 turns on
        /// period types and is passed as a flag to the total-time queries. SaltoMinutosImputacion
        /// sets the time picker step, and RequierePlanificacionTrabajoTecnico chooses how the
        /// worker combo is filtered.
        /// </summary>
        private static ConfigApp oConfig = null;

        public static string _imageUri = "";

        /// <summary>
        /// Id of the sheet: 0 until GuardarParte inserts the row, after which it holds the new id.
        /// Handlers read this field rather than the pId captured by EditarParte, so they see the id
        /// assigned by a later save. For example, accept after an add button updates the row
        /// inserted earlier instead of inserting another.
        /// </summary>
        private int IdParteActual = 0;
        /// <summary>
        /// Set to the activity itself by EditarParte, and every sheet view is looked up through it.
        /// This includes GuardarParteTecnico, which updates the sheet's total time label while a
        /// worker dialog is open.
        /// </summary>
        private static Activity dialogParte = null;
        /// <summary>
        /// Most recently built worker, material and period dialogs. GuardarParteTecnicoHorario
        /// takes its toast context from dialogParteTecnicoHorario and writes the worker total into
        /// dialogParteTecnico.
        /// </summary>
        private static TelratorDialog dialogParteTecnico = null;
        private static TelratorDialog dialogParteMaterial = null;
        private static TelratorDialog dialogParteTecnicoHorario = null;
        private static List<TipoHorario> oListTipoHorario = new List<TipoHorario>();
        /// <summary>
        /// Period type chosen in the type combo. The add-period button clears it, and
        /// GuardarParteTecnicoHorario requires it when SyncroprivoLor is 1. Choosing the combo's
        /// placeholder leaves the previous value in place.
        /// </summary>
        private TipoHorario oTipoHorario;
        /// <summary>
        /// Worker chosen in the worker combo, or 0 for none; GuardarParteTecnico refuses to save
        /// with 0. When editing, EditarParteTecnico sets it from the stored row.
        /// </summary>
        private int IdObjTecnico = 0;
        /// <summary>
        /// Sheet row. GuardarParte sets it after each save and EditarParteTecnicoHorario reloads it
        /// when opening. GuardarParteTecnicoHorario reads the linked code, document type and
        /// fechaRegistro from it.
        /// </summary>
        private DataRow drParteActual = null;

        /// <summary>
        /// Id and row of the worker entry being edited; 0 and null mean a new entry. When loading a
        /// saved sheet and after accepting, EditarParte also stores the sheet row in
        /// drParteTecnicoActual.
        /// </summary>
        private int IdParteTecnicoActual = 0;
        private DataRow drParteTecnicoActual = null;

        /// <summary>
        /// Id and row of the period being edited, or 0 and null for a new period.
        /// </summary>
        private int idParteHorarioActual = 0;
        private DataRow drParteHorarioActual = null;

        /// <summary>
        /// Id and row of the material being edited, or 0 and null for a new one.
        /// </summary>
        private int idParteMaterialActual = 0;
        private DataRow drParteMaterialActual = null;

        /// <summary>
        /// Client and worker signatures, held both as drawn points and as image bytes. They are
        /// static, so every dialog and save method shares them, and TelratorFirmaDialog receives
        /// the current pair. GuardarParte writes firma_cliente to the sheet's "firma" column, while
        /// GuardarParteTecnico writes firma_tecnico to an existing worker row.
        /// </summary>
        public static System.Drawing.PointF[] oPointsFirmaCliente = null;
        public static System.Drawing.PointF[] oPointsFirmaTecnico = null;
        public static byte[] firma_cliente = null;
        public static byte[] firma_tecnico = null;

        /// <summary>
        /// Set when the client signature is removed in this session and reset by EditarParte. While
        /// it is set, GuardarParte marks an existing sheet with refirmado = 1.
        /// </summary>
        private bool bQuitoFirmaCliente = false;
        /// <summary>
        /// Centre and technician group ids from the Intent. The centre is passed on with each saved
        /// period. The group, when not 0 and when planning is not required, limits the worker
        /// combo.
        /// </summary>
        private int intIdCentro = 0;
        private int intIdGrupoTecnicoTrabajo = 0;

        /// <summary>
        /// Gives the context menu the cog header icon and keeps the menu in oContextMenu; any
        /// exception is passed to Consola.MostrarMensaje.
        /// </summary>
        public override void OnCreateContextMenu(IContextMenu menu, View v, IContextMenuContextMenuInfo menuInfo)
        {
            try
            {
                base.OnCreateContextMenu(menu, v, menuInfo);
                menu.SetHeaderIcon(Resource.Drawable.cog);
                this.oContextMenu = menu;

            }
            catch (System.Exception e)
            {
                Consola.MostrarMensaje(e.Message.ToString(), "TELRATOR");
            }
        }

        /// <summary>
        /// Asks oAdapter for its selected id without using the result, then lets the base class
        /// handle the item. Returns false if anything throws.
        /// </summary>
        public override bool OnContextItemSelected(IMenuItem item)
        {
            try
            {
                oAdapter.getSelectedId();
                return base.OnContextItemSelected(item);
            }
            catch (System.Exception e)
            {
                Consola.MostrarMensaje(e.Message, "");
                return false;
            }
        }

        /// <summary>
        /// Views are unbound and a full GC is forced to release bitmaps.
        /// </summary>
        protected override void OnDestroy()
        {
            try
            {
                // Drawables are unbound from the whole view tree before the base call. Any
                // exception in this method, including one from the collection, is swallowed.
                UIHelper.UnbindDrawables(this.Window.DecorView);
                base.OnDestroy();

                System.GC.Collect(System.GC.MaxGeneration, GCCollectionMode.Forced);
                // Passing true lets GetTotalMemory wait for a collection to finish before
                // returning, following the forced full collection above.
                System.GC.GetTotalMemory(true);
            }
            catch (System.Exception)
            {

            }
        }

        /// <summary>
        /// Called on rotation and screen size changes because the Activity attribute declares them.
        /// Nothing is rebuilt; the existing views and adapters stay in place.
        /// </summary>
        public override void OnConfigurationChanged(Android.Content.Res.Configuration newConfig)
        {
            try
            {
                base.OnConfigurationChanged(newConfig);
            }
            catch (System.Exception)
            {

            }
        }

        /// <summary>
        /// ClickVolver is async void, so control returns here at its first await.
        /// base.OnBackPressed therefore runs before any server save finishes, and ClickVolver calls
        /// Finish itself later. Exceptions are swallowed.
        /// </summary>
        public override void OnBackPressed()
        {
            try
            {
                ClickVolver();
                base.OnBackPressed();
            }
            catch (System.Exception)
            {

            }
        }

        /// <summary>
        /// Points Consola and UIHelper at this activity and its options menu again, as OnCreate and
        /// OnActivityResult also do. base.OnResume sits outside the try, so it runs even if that
        /// fails.
        /// </summary>
        protected override void OnResume()
        {
            try
            {
                Consola.SetContext(this);
                UIHelper.Init(this, this.oMenuConfig);
            }
            catch (System.Exception)
            {
            }

            base.OnResume();
        }

        /// <summary>
        /// Used when opening a saved sheet. Resets the worker, period and material ids and the
        /// sheet, worker and period rows. It keeps IdParteActual from the Intent and the static
        /// signatures.
        /// </summary>
        public void ClearDataEdit()
        {
            this.IdParteTecnicoActual = 0;
            this.idParteHorarioActual = 0;
            this.idParteMaterialActual = 0;
            this.drParteActual = null;
            this.drParteTecnicoActual = null;
            this.drParteHorarioActual = null;
        }

        /// <summary>
        /// Used for a new sheet: the same resets as ClearDataEdit, plus IdParteActual and all four
        /// static signature fields. Because those fields are static, they would otherwise still
        /// hold values from an earlier sheet.
        /// </summary>
        public void ClearDataNew()
        {
            this.IdParteActual = 0;
            this.idParteHorarioActual = 0;
            this.IdParteTecnicoActual = 0;
            this.idParteMaterialActual = 0;
            this.drParteActual = null;
            this.drParteTecnicoActual = null;
            this.drParteHorarioActual = null;
            oPointsFirmaCliente = null;
            oPointsFirmaTecnico = null;
            firma_cliente = null;
            firma_tecnico = null;
        }

        /// <summary>
        /// Only re-registers this activity with Consola and UIHelper on return from another
        /// activity. Errors go to Consola.MostrarError with the failing method and source.
        /// </summary>
        protected override void OnActivityResult(int requestCode, [GeneratedEnum] Result resultCode, Intent data)

        {
            try
            {
                base.OnActivityResult(requestCode, resultCode, data);

                Consola.SetContext(this);
                UIHelper.Init(this, this.oMenuConfig);
            }
            catch (System.Exception e)
            {
                Consola.MostrarError(e.Message, e.TargetSite.Name.ToString() + " en " + e.Source.ToString(), "");
            }
        }

        /// <summary>
        /// Asks the package manager for activities that answer ACTION_IMAGE_CAPTURE with
        /// MatchDefaultOnly, and returns true when there is at least one. A null list, an empty
        /// list or an exception yields false.
        /// </summary>
        private bool IsThereAnAppToTakePictures()
        {
            try
            {
                var intent = new Intent(Android.Provider.MediaStore.ActionImageCapture);

                IList<Android.Content.PM.ResolveInfo> availableActivities =
                this.PackageManager.QueryIntentActivities(intent, Android.Content.PM.PackageInfoFlags.MatchDefaultOnly);
                return availableActivities != null && availableActivities.Count > 0;
            }
            catch (Exception ex)
            {
                Consola.MostrarMensaje(ex.Message.ToString(), "Telrator");
                return false;
            }
        }

        /// <summary>
        /// Setup order matters: the layout must be set before EditarParte looks up its views, and
        /// oConfig must be loaded before EditarParte reads SyncroprivoLor. Any exception ends in
        /// Consola.MostrarError, including one rethrown by EditarParte.
        /// </summary>
        protected override void OnCreate(Bundle bundle)
        {
            try
            {
                base.OnCreate(bundle);

                SetContentView(Resource.Layout.ParteDiarioAsistenciaGestion);

                Consola.SetContext(this);

                AndroidEnvironment.UnhandledExceptionRaiser += delegate (object sender, RaiseThrowableEventArgs args)
                {
                };

                UIHelper.Init(this, this.oMenuConfig);

                FlatUI.FlatUI.SetActivityTheme(this, FlatUI.FlatUI.GetTheme(Global.Theme));

                oConfig = oConfigNE.Get();

                // Intent extras: "editable" defaults to true and the ids to 0. "Titulo" is read
                // but replaced below.
                string pTitulo = Intent.GetStringExtra("Titulo");
                bEditable = Intent.GetBooleanExtra("editable", true);
                IdParteActual = Intent.GetIntExtra("IdParteDiario", 0);
                IdObjDocumentoVinculado = Intent.GetStringExtra("IdObjDocumentoVinculado");
                this.intTipoTrabajo = Intent.GetIntExtra("TipoTrabajo", 0);
                this.intIdCentro = Intent.GetIntExtra("IdCentro", 0);
                this.intIdGrupoTecnicoTrabajo = Intent.GetIntExtra("IdGrupoTecnico", 0);

                // A null bundle means a fresh start rather than a restore, so the static state is
                // reset only then.
                if (bundle == null)
                {
                    // IdParteActual 0 means a new sheet, so the signatures are wiped too. For a
                    // saved sheet, EditarParte reloads firma_cliente from the row anyway.
                    if (this.IdParteActual == 0)
                    {
                        this.ClearDataNew();
                    }
                    else
                    {
                        this.ClearDataEdit();
                    }
                }

                // Builds the whole screen with this activity as both context and owner.
                this.EditarParte(this, this.IdParteActual, this.IdObjDocumentoVinculado, this.intTipoTrabajo);

                pTitulo = "Partes de Diario de Asistencia";

                if (IdParteActual == 0)
                {
                    pTitulo = "Nuevo Parte de Diario de Asistencia";
                }
                else
                {
                    pTitulo = "Editar Parte de Diario de Asistencia";
                }
                // The main title is the type prefix plus the linked code; the subtitle is the new
                // or edit label chosen above.
                configureActionBar(pTitulo, intTipoTrabajo, IdObjDocumentoVinculado);
            }
            catch (System.Exception ex)
            {
                Consola.MostrarError(ex.Message, ex.TargetSite.Name.ToString() + " en " + ex.Source.ToString(), "");
            }
        }

        /// <summary>
        /// Leaves the screen by one of three paths, each ending with Result.Ok, an Intent whose
        /// action is "volver", and Finish. Online with pending DataSet changes, it waits for the
        /// running sync task, shows a progress bar and uploads through DataProvider.GuardarGeneral
        /// on a pool thread before finishing. Online without changes, it finishes at once. Offline,
        /// it first saves locally with GuardarCambiosLocalesGeneralDirecto.
        /// </summary>
        public async void ClickVolver()
        {
            try
            {
                if (!Sincronizacion.SyncroServiceCliente.Desconectado)
                {
                    if (GestorArchivos.ArchivoDat.Ds.HasChanges())
                    {
                        string mensaje_guardar = "";

                        // EsperarTareaSincronizacion is awaited before this save begins and
                        // FinalizarTareaSincronizacion is called in the continuation, so the two
                        // calls bracket the upload.
                        await Global.EsperarTareaSincronizacion();
                        UIHelper.CrearProgressBar("Guardando...", "Por favor espere, se estan sincronizando los cambios al servidor...");
                        await System.Threading.Tasks.Task.Factory.StartNew(() =>
                        {
                            // When SincroTimer.Proceso is true the upload is skipped, but the
                            // continuation still runs and the screen closes. An upload exception
                            // is caught and its message kept in mensaje_guardar.
                            if (SincroTimer.Proceso == false)
                            {
                                try
                                {
                                    double iConsumoTotalApp = 0;
                                    string iWebError = "";
                                    string iMensaje = "";

                                    DataProvider.GuardarGeneral(ref iConsumoTotalApp, ref iWebError, ref iMensaje);
                                }
                                catch (Exception e)
                                {
                                    mensaje_guardar = e.Message;
                                }
                            }
                        }).ContinueWith(task =>
                        {
                            // The continuation does UI work, so it is posted to the UI thread. It
                            // hides the progress bar and releases the rotation lock before
                            // finishing.
                            this.RunOnUiThread(() =>
                            {
                                Global.FinalizarTareaSincronizacion();
                                UIHelper.FinalizarProgressBar();
                                Global.QuitarFijacionRotacion(this);

                                Intent oIntento = new Intent();
                                oIntento.SetAction("volver");
                                SetResult(Result.Ok, oIntento);

                                this.Finish();
                            });
                        });
                    }
                    else
                    {
                        Intent oIntento = new Intent();
                        oIntento.SetAction("volver");
                        SetResult(Result.Ok, oIntento);
                        this.Finish();
                    }
                }
                else
                {
                    Global.GuardarCambiosLocalesGeneralDirecto(false);

                    Intent oIntento = new Intent();
                    oIntento.SetAction("volver");
                    SetResult(Result.Ok, oIntento);
                    this.Finish();
                }
            }
            catch (System.Exception)
            {
            }
        }

        /// <summary>
        /// Shared by the worker, material and period lists. It selects the tapped position on
        /// oAdapter whichever list raised the click, and swallows any exception.
        /// </summary>
        private static void listView_ItemClick(object sender, AdapterView.ItemClickEventArgs e)
        {
            try
            {
                oAdapter.SetSelectedItem(e.Position, false);
            }
            catch (System.Exception)
            {

            }
        }

        public override bool OnCreateOptionsMenu(IMenu menu)
        {
            // Inflate the menu:
            try
            {
                // The menu arrives after OnCreate, so UIHelper is initialised again here with it.
                // Items are addressed by position: the first is hidden and the second goes to
                // ControlActividad.ConfigurarEstadoInicial, so reordering preferencias_salir
                // changes which item each call affects.
                this.MenuInflater.Inflate(Resource.Menu.preferencias_salir, menu);
                oMenuConfig = menu;
                UIHelper.Init(this, this.oMenuConfig);

                menu.GetItem(0).SetVisible(false);

                ControlActividad.ConfigurarEstadoInicial(menu.GetItem(1));
                return true;
            }
            catch (System.Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// Handles the activity-control and exit items and returns true for them; any other item
        /// goes to the base class.
        /// </summary>
        public override bool OnOptionsItemSelected(IMenuItem item)
        {
            Dialog dialogConfirmacion;

            switch (item.ItemId)
            {
                case Resource.Id.item_control_actividad:
                    // Constructing ControlActividad with this activity and the item is the whole
                    // action for this entry.
                    new ControlActividad(this, item);
                    break;

                case Resource.Id.item_salir:
                    try
                    {
                        dialogConfirmacion = new TelratorDialog(this, (int)TelratorDialog.TipoDialogo.Cualquiera);
                        dialogConfirmacion.SetTitle("Salir de Telrator");
                        dialogConfirmacion.SetCancelable(true);
                        dialogConfirmacion.SetContentView(Resource.Layout.dialog_confirmacion_salir);

                        TextView txtMensaje = (TextView)dialogConfirmacion.FindViewById(Resource.Id.txt_dialog_confirmacion_salir_mensaje);
                        txtMensaje.Text = "¿Seguro quiere salir de la aplicación?";

                        Button btn_aceptar = (Button)dialogConfirmacion.FindViewById(Resource.Id.btn_dialogconfirmacion_aceptar);
                        if (btn_aceptar != null)
                        {
                            // Exit sequence: save local changes (errors ignored), dismiss, stop
                            // the service returned by Global.GetItentService (errors ignored),
                            // then kill the app's own process. Nothing after KillProcess runs.
                            btn_aceptar.Click += (object sender, EventArgs e) =>
                            {
                                try
                                {
                                    Global.GuardarCambiosLocalesGeneralDirecto(false);
                                }
                                catch (Exception)
                                {
                                }

                                dialogConfirmacion.Dismiss();
                                try
                                {
                                    var intentService = Global.GetItentService(this);
                                    this.StopService(intentService);
                                }
                                catch (Exception)
                                {
                                }
                                Android.OS.Process.KillProcess(Android.OS.Process.MyPid());
                            };
                        }

                        Button btn_cancelar = (Button)dialogConfirmacion.FindViewById(Resource.Id.btn_dialogconfirmacion_cancelar);
                        if (btn_cancelar != null)
                        {
                            btn_cancelar.Click += (object sender, EventArgs e) =>
                            {
                                dialogConfirmacion.Dismiss();
                            };
                        }

                        dialogConfirmacion.Show();
                    }
                    catch (Exception ex)
                    {
                        Consola.MostrarError(ex.Message, ex.TargetSite.Name.ToString() + " en " + ex.Source.ToString(), "");
                    }
                    break;
                default:
                    return base.OnOptionsItemSelected(item);
            }

            return true;
        }

        /// <summary>
        /// On API level 11 and above, where the framework ActionBar exists, hides the standard
        /// title and home items and shows a custom view instead. The custom view has a main title,
        /// a subtitle and a back image. Any exception is swallowed and the default bar remains.
        /// </summary>
        public void configureActionBar(string pTitulo, int pTipoDocumento, string pCodigoDocumento)
        {
            /// Configuramos la action bar personalizada
            if (Convert.ToInt32(Android.OS.Build.VERSION.SdkInt) > 10)
            {
                try
                {
                    Android.App.ActionBar oActionBar = ActionBar;
                    oActionBar.SetDisplayHomeAsUpEnabled(false);
                    oActionBar.SetDisplayShowHomeEnabled(false);
                    oActionBar.SetHomeButtonEnabled(false);
                    oActionBar.SetDisplayShowTitleEnabled(false);
                    oActionBar.SetDisplayShowCustomEnabled(true);

                    Android.Graphics.Drawables.Drawable oColor = Resources.GetDrawable(Resource.Drawable.actionbar_background);
                    oActionBar.SetBackgroundDrawable(oColor);

                    View viewActionBar = LayoutInflater.Inflate(Resource.Layout.actionbar_singletext_imagen, null);

                    TextView oTextView = (TextView)viewActionBar.FindViewById(Resource.Id.txt_actionbar_title);

                    string oTipoDocName = "";
                    // Only types 100, 101 and 102 get a prefix; any other type shows the code
                    // alone. For type 101 the main title is "Correctivo" followed by two spaces
                    // and the code.
                    switch (pTipoDocumento)
                    {
                        case 100:
                            oTipoDocName = "Revision ";
                            break;
                        case 101:
                            oTipoDocName = "Correctivo  ";
                            break;
                        case 102:
                            oTipoDocName = "Intalación ";
                            break;
                    }
                    oTextView.Text = oTipoDocName + pCodigoDocumento;
                    TextView oTextViewS = (TextView)viewActionBar.FindViewById(Resource.Id.txt_actionbar_title_secundario);
                    oTextViewS.Text = pTitulo;
                    oTextViewS.SetTextSize(Android.Util.ComplexUnitType.Sp, 12);
                    // Below a UIHelper.DeviceSize of 6, the subtitle drops from 12 sp to 10 sp and
                    // the main title is set to 12 sp.
                    if (UIHelper.DeviceSize < 6)
                    {
                        oTextViewS.SetTextSize(Android.Util.ComplexUnitType.Sp, 10);
                        oTextView.SetTextSize(Android.Util.ComplexUnitType.Sp, 12);
                    }

                    ImageView oImageViewVolver = (ImageView)viewActionBar.FindViewById(Resource.Id.actionbar_imagen_volver);
                    oImageViewVolver.Touch += Global.TouchIconHighLight;
                    // The back image calls Finish directly and skips ClickVolver. On this path
                    // there is no server save and no Ok result is set.
                    oImageViewVolver.Click += (object sender, EventArgs e) =>
                    {
                        this.Finish();
                    };
                    oActionBar.SetCustomView(viewActionBar, new Android.App.ActionBar.LayoutParams(ViewGroup.LayoutParams.WrapContent, ViewGroup.LayoutParams.WrapContent));
                    oActionBar.Show();

                    // Above API 19 the custom view's parent is cast to Toolbar and its content
                    // insets are set to zero, so the view starts at the bar's edge.
                    if (Convert.ToInt32(Android.OS.Build.VERSION.SdkInt) > 19)
                    {
                        Toolbar parent = (Toolbar)viewActionBar.Parent;
                        parent.SetContentInsetsAbsolute(0, 0);
                    }
                }
                catch (System.Exception)
                {
                }
            }
        }

        /// <summary>
        /// Fills the sheet screen for id pId (0 for new) and wires every button and list.
        /// Signatures are reset or reloaded from the row first, because the enabled state of fields
        /// and buttons is derived from them. The worker and material adapters are built on
        /// background threads and attached in their UI-thread halves. Exceptions are rethrown to
        /// OnCreate.
        /// </summary>
        public void EditarParte(Activity pContexto, int pId, string pIdDocumentoVinculado, int pTipoTrabajo, Dialog pDialog = null)
        {
            try
            {
                // A removal made during an earlier call must not mark this sheet as re-signed.
                this.bQuitoFirmaCliente = false;
                IdParteActual = pId;
                dialogParte = this;

                // Looked up now because the remove-signature handler below enables it again.
                FlatUI.FlatButton btn_aceptar = (FlatUI.FlatButton)dialogParte.FindViewById(Resource.Id.btn_dialogconfirmacion_aceptar);

                /// Encuentro TextView donde se escribira la Fecha...
                bool bTieneRegistros = false;
                // Once any period exists for the sheet, its date is locked. The check is repeated
                // on every tap, with IdParteActual, because a new sheet may be saved and periods
                // added after the screen opens.
                if (pId != 0)
                {
                    bTieneRegistros = oParteDiarioAsistenciaNE.TieneHorariosParte(pId);
                }

                // Tapping the date opens the date picker dialog unless periods exist. There is no
                // other way to change the date, since its KeyListener is removed below.
                TextView textViewFecha = (TextView)dialogParte.FindViewById(Resource.Id.tvFechaParte);
                textViewFecha.Click += (sender2, e2) =>
                {
                    if (IdParteActual != 0)
                    {
                        bTieneRegistros = oParteDiarioAsistenciaNE.TieneHorariosParte(IdParteActual);
                    }

                    if (!bTieneRegistros)
                    {
                        Dialog dialogFecha = new TelratorDialog(this, (int)TelratorDialog.TipoDialogo.Cualquiera);
                        dialogFecha.SetContentView(Resource.Layout.fecha_dialog);
                        dialogFecha.SetTitle("Fecha de Parte de Asistencia");
                        this.AbrirDialogFecha(dialogFecha, textViewFecha);
                    }
                    else
                    {
                        Consola.MostrarMensaje("La fecha no se puede editar porque este parte ya tiene registrados horarios");
                    }
                };

                /// Encuentro TextView donde se escribira la Observaciones
                TextView txtObservacionesTecnico = (TextView)dialogParte.FindViewById(Resource.Id.txt_observaciones_tecnico_dialogparteasistencia);
                TextView txtObservacionesCliente = (TextView)dialogParte.FindViewById(Resource.Id.txt_observaciones_dialogparteasistencia);
                TextView txtDni = (TextView)dialogParte.FindViewById(Resource.Id.txt_dni_dialogparteasistencia);
                TextView txtEmail = (TextView)dialogParte.FindViewById(Resource.Id.txt_email_dialogparteasistencia);
                TextView txtNombreCliente = (TextView)dialogParte.FindViewById(Resource.Id.txt_nombrecliente_dialogparteasistencia);

                FlatUI.FlatButton btnFirmarCliente = (FlatUI.FlatButton)dialogParte.FindViewById(Resource.Id.btnFirma_dialogparteasistencia_volver);
                FlatUI.FlatButton btnQuitarFirmaCliente = (FlatUI.FlatButton)dialogParte.FindViewById(Resource.Id.btnQuitarFirma_dialogparteasistencia_volver);

                TextView txtTiempoTotalAsistencia = (TextView)dialogParte.FindViewById(Resource.Id.txt_tiempoTotalAsistencia_dialogparteasistencia);
                txtTiempoTotalAsistencia.Enabled = false;

                // Length limits: 2000 characters for both observation fields, 50 for DNI and
                // email, and 250 for the client name, each combined with TextInputFilter.
                txtObservacionesTecnico.SetFilters(new IInputFilter[] { new InputFilterLengthFilter(2000), new TextInputFilter() });
                txtDni.SetFilters(new IInputFilter[] { new InputFilterLengthFilter(50), new TextInputFilter() });
                txtEmail.SetFilters(new IInputFilter[] { new InputFilterLengthFilter(50), new TextInputFilter() });
                txtNombreCliente.SetFilters(new IInputFilter[] { new InputFilterLengthFilter(250), new TextInputFilter() });
                txtObservacionesCliente.SetFilters(new IInputFilter[] { new InputFilterLengthFilter(2000), new TextInputFilter() });

                FlatUI.FlatButton btnAgregarMaterial = (FlatUI.FlatButton)dialogParte.FindViewById(Resource.Id.btn_addmaterial_dialogparteasistencia);

                /// Acciones correspondientes... Agregar o Editar un parte
                if (pId != 0)
                {
                    // Cleared before the row is read, so a signature left in the static field by
                    // another sheet does not survive when this sheet has none.
                    firma_cliente = null;
                    oPointsFirmaCliente = null;
                    oParteDiarioAsistenciaNE.GetParteDiario(pId);

                    string sTiempoTotalTrabajo = "";
                    // Returns the worker rows and, through the ref argument, the sheet's total
                    // time text. An empty text is shown as "00:00 h"; any other text gets " h"
                    // appended. The same pattern recurs wherever a total is refreshed.
                    oListPartesTecnico = oParteDiarioAsistenciaNE.GetPartesTrabajoTecnicoDetalle(pId, ref sTiempoTotalTrabajo, oConfig.SyncroprivoLor == 1);

                    TextView txtTiempoTotalAsistenciaParte = (TextView)dialogParte.FindViewById(Resource.Id.txt_tiempoTotalAsistencia_dialogparteasistencia);
                    if (txtTiempoTotalAsistenciaParte != null)
                    {
                        if (sTiempoTotalTrabajo != "")
                        {
                            txtTiempoTotalAsistenciaParte.Text = sTiempoTotalTrabajo + " h";
                        }
                        else
                        {
                            txtTiempoTotalAsistenciaParte.Text = "00:00 h";
                        }
                    }

                    // The sheet row is fetched again and kept in drParteTecnicoActual while its
                    // fields fill the form.
                    drParteTecnicoActual = oParteDiarioAsistenciaNE.GetParteDiario(pId);

                    if (drParteTecnicoActual != null)
                    {
                        textViewFecha.Text = drParteTecnicoActual.Field<DateTime>("FechaRegistro").ToShortDateString2();
                        txtObservacionesCliente.Text = drParteTecnicoActual.Field<string>("Observaciones");
                        txtDni.Text = drParteTecnicoActual.Field<string>("dnicliente");
                        txtEmail.Text = drParteTecnicoActual.Field<string>("emailEnvioAlternativo");
                        txtNombreCliente.Text = drParteTecnicoActual.Field<string>("nombreapellidoscliente");
                        txtObservacionesTecnico.Text = drParteTecnicoActual.Field<string>("observacionesTecnico");

                        byte[] bImgFirma = drParteTecnicoActual.Field<byte[]>("firma");

                        // Three states. Signed, whether editable or not: the signature is kept,
                        // the fields are disabled and the button reads "Ver firma". Unsigned and
                        // read-only: the fields are disabled and the button keeps its default
                        // label. Unsigned and editable: the signature is cleared and the button
                        // reads "Firmar". The button is enabled only when the sheet is editable,
                        // so a read-only sheet cannot open the signature dialog.
                        if (bImgFirma != null || !bEditable)
                        {
                            firma_cliente = bImgFirma;
                            bool enable = bImgFirma == null && bEditable;
                            txtObservacionesTecnico.Enabled = enable;
                            txtDni.Enabled = enable;
                            txtEmail.Enabled = enable;
                            txtNombreCliente.Enabled = enable;
                            txtObservacionesCliente.Enabled = enable;

                            if (bImgFirma != null)
                            {
                                btnFirmarCliente.Text = "Ver firma";
                            }
                        }
                        else
                        {
                            firma_cliente = null;
                            btnFirmarCliente.Text = "Firmar";
                        }

                        btnFirmarCliente.Enabled = bEditable;
                    }

                    textViewFecha.KeyListener = null;
                }
                else
                {
                    // New sheet: no stored signatures or workers, and the date defaults to today.
                    firma_cliente = null;
                    firma_tecnico = null;
                    oPointsFirmaCliente = null;
                    oPointsFirmaTecnico = null;

                    oListPartesTecnico = new List<DataRow>();
                    textViewFecha.Text = DateTime.Today.ToShortDateString2();
                    firma_cliente = null;
                    firma_tecnico = null;

                    idParteHorarioActual = 0;
                    IdParteTecnicoActual = 0;

                    drParteHorarioActual = null;
                    drParteTecnicoActual = null;
                }

                // With no key listener the date text cannot be typed; it can only be set by the
                // picker.
                textViewFecha.KeyListener = null; // No se requiere introducir manualmente

                // The date is tappable only while there is no client signature and, for a saved
                // sheet, no periods yet.
                if (firma_cliente == null)
                {
                    textViewFecha.Clickable = !bTieneRegistros;
                }
                else
                {
                    textViewFecha.Clickable = false;
                }

                FlatUI.FlatButton btnAgregarTecnico = (FlatUI.FlatButton)dialogParte.FindViewById(Resource.Id.btn_addtecnico_dialogparteasistencia);
                // A client signature or read-only mode hides the add-worker button.
                if (firma_cliente != null || !bEditable)
                {
                    btnAgregarTecnico.Visibility = ViewStates.Gone;
                }

                btnAgregarTecnico.Theme = FlatUI.FlatUI.GetTheme(Global.Theme);

                btnAgregarTecnico.Click += (sender, e) =>
                {
                    try
                    {
                        // Resetting the worker and period state makes EditarParteTecnico open in
                        // add mode.
                        this.IdParteTecnicoActual = 0;
                        this.drParteTecnicoActual = null;
                        this.idParteHorarioActual = 0;
                        this.drParteHorarioActual = null;

                        TextView dia_text_view_fecha__parte_asistencia = (TextView)dialogParte.FindViewById(Resource.Id.tvFechaParte);

                        // The date text is parsed with Convert.ToDateTime under the current
                        // culture; an empty text falls back to today.
                        DateTime dtFecha;
                        if (dia_text_view_fecha__parte_asistencia.Text != "")
                        {
                            dtFecha = Convert.ToDateTime(dia_text_view_fecha__parte_asistencia.Text);
                        }
                        else
                        {
                            dtFecha = DateTime.Today;
                        }

                        // Refuses a second sheet for the same date, linked code and work type,
                        // with IdParteActual passed along. The sheet is then saved
                        // unconditionally, inserting it if new, so the worker row gets a valid
                        // IdObjParteDiarioAsistencia. The worker dialog is told it is read-only
                        // when the client signed or the sheet is read-only.
                        if (!oParteDiarioAsistenciaNE.ExisteParteTrabajoFecha(dtFecha, this.IdObjDocumentoVinculado, this.intTipoTrabajo, this.IdParteActual))
                        {
                            if (GuardarParte(this.IdObjDocumentoVinculado, this.intTipoTrabajo, dialogParte))
                            {
                                this.EditarParteTecnico(ParteDiarioAsistenciaGestion.dialogParte, 0, null, firma_cliente != null || !bEditable);
                            }
                        }
                        else
                        {
                            Consola.MostrarMensaje("Ya se ha creado un parte de asistencia para la fecha y trabajo actual");
                        }
                    }
                    catch (Exception)
                    {
                    }
                };

                // Same rule as for the add-worker button.
                if (firma_cliente != null || !bEditable)
                {
                    btnAgregarMaterial.Visibility = ViewStates.Gone;
                }

                btnAgregarMaterial.Click += (sender, e) =>
                {
                    try
                    {
                        this.IdParteTecnicoActual = 0;
                        this.drParteTecnicoActual = null;
                        this.idParteHorarioActual = 0;
                        this.drParteHorarioActual = null;

                        this.idParteMaterialActual = 0;
                        this.drParteMaterialActual = null;

                        // The sheet is saved here only if it has no id yet. Unlike the add-worker
                        // button, there is no date check and an existing sheet is not saved again.
                        bool bGuardo = true;
                        if (this.IdParteActual == 0)
                        {
                            bGuardo = GuardarParte(this.IdObjDocumentoVinculado, this.intTipoTrabajo, dialogParte);
                        }

                        if (bGuardo)
                        {
                            this.EditarParteMaterial(ParteDiarioAsistenciaGestion.dialogParte, 0, null, firma_cliente != null || !bEditable);
                        }
                    }
                    catch (Exception)
                    {
                    }
                };

                // Hidden by default; shown below only when a signature exists and the sheet is
                // editable.
                btnQuitarFirmaCliente.Visibility = ViewStates.Gone;

                btnFirmarCliente.Click += (object a, EventArgs b) =>
                {
                    try
                    {
                        // The dialog receives the current points and bytes so an existing
                        // signature can be shown. Its result is kept only in the static fields and
                        // reaches the sheet row when GuardarParte next runs, for example from the
                        // accept button.
                        TelratorFirmaDialog oFirmaDialog = new TelratorFirmaDialog(pContexto, oPointsFirmaCliente, firma_cliente);
                        oFirmaDialog.SetTitle("Introduzca la firma");
                        oFirmaDialog.TituloFirma = "Firma de Cliente";
                        oFirmaDialog.SetCancelable(true);
                        oFirmaDialog.SetContentView(Resource.Layout.firma_dialog);

                        oFirmaDialog.NoCerrarDialogoAnterior = true;

                        oFirmaDialog.GuardarFirmaEvent += (object sender, GuardarFirmaEventArgs ev) =>
                        {
                            try
                            {
                                firma_cliente = ev.Firma;
                                oPointsFirmaCliente = ev.Points;
                                // A new signature locks the date and hides the lists' second icon;
                                // a null result undoes both. Both lists are then reloaded from the
                                // data.
                                if (firma_cliente != null)
                                {
                                    btnFirmarCliente.Text = "Ver firma";
                                    btnQuitarFirmaCliente.Visibility = ViewStates.Visible;

                                    textViewFecha.Clickable = false;
                                    textViewFecha.FocusableInTouchMode = false;
                                    textViewFecha.Enabled = false;

                                    adapterTecnico.MostrarIcono2 = false;
                                    adapterMateriales.MostrarIcono2 = false;
                                }
                                else
                                {
                                    btnFirmarCliente.Text = "Firmar";
                                    btnQuitarFirmaCliente.Visibility = ViewStates.Gone;

                                    textViewFecha.Clickable = true;
                                    textViewFecha.FocusableInTouchMode = true;
                                    textViewFecha.Enabled = true;

                                    adapterTecnico.MostrarIcono2 = true;
                                    adapterMateriales.MostrarIcono2 = true;
                                }

                                string sTiempoTotalTrabajo = "";
                                ParteDiarioAsistenciaGestion.oListPartesTecnico = oParteDiarioAsistenciaNE.GetPartesTrabajoTecnicoDetalle(IdParteActual, ref sTiempoTotalTrabajo, ParteDiarioAsistenciaGestion.oConfig.SyncroprivoLor == 1);
                                adapterTecnico.Clear();
                                adapterTecnico.ActualizarListaItems(ParteDiarioAsistenciaGestion.oListPartesTecnico);
                                adapterTecnico.ActualizarLista();

                                ParteDiarioAsistenciaGestion.oListPartesMateriales.Clear();

                                ParteDiarioAsistenciaGestion.oListPartesMateriales = oParteDiarioAsistenciaNE.GetPartesDiarioMateriales(IdParteActual);

                                ParteDiarioAsistenciaGestion.oAdapterMateriales.ActualizarListaItems(ParteDiarioAsistenciaGestion.oListPartesMateriales);
                                ParteDiarioAsistenciaGestion.oAdapterMateriales.ActualizarLista();
                            }
                            catch (Exception e)
                            {

                            }
                        };

                        oFirmaDialog.Show();

                    }
                    catch (Exception e)
                    {

                    }
                };

                // Removing the signature is offered only when the sheet is signed and editable.
                if (firma_cliente != null && bEditable)
                {
                    btnQuitarFirmaCliente.Visibility = ViewStates.Visible;
                }

                // After confirmation, the signature is cleared in memory. The client fields are
                // re-enabled for an editable sheet, the date and accept button are enabled again,
                // and bQuitoFirmaCliente is set so the next GuardarParte marks the sheet
                // refirmado. Both lists are reloaded with their second icon visible.
                btnQuitarFirmaCliente.Click += (object a, EventArgs b) =>
                {
                    try
                    {
                        TelratorDialog dialogConfirmacion = new TelratorDialog(pContexto, (int)TelratorDialog.TipoDialogo.Cualquiera);
                        dialogConfirmacion.SetTitle("Eliminar la firma del cliente");
                        dialogConfirmacion.SetCancelable(true);
                        dialogConfirmacion.SetContentView(Resource.Layout.dialog_confirmacion);

                        dialogConfirmacion.NoCerrarDialogoAnterior = true;

                        TextView txtMensaje = (TextView)dialogConfirmacion.FindViewById(Resource.Id.txt_dialog_confirmacion_mensaje);
                        txtMensaje.Text = "¿Seguro quiere eliminar la firma del cliente?";

                        Button btn_aceptar_confirmacion = (Button)dialogConfirmacion.FindViewById(Resource.Id.btn_dialogconfirmacion_aceptar);
                        if (btn_aceptar_confirmacion != null)
                        {
                            btn_aceptar_confirmacion.Click += (object sender, EventArgs e) =>
                            {
                                try
                                {
                                    firma_cliente = null;
                                    oPointsFirmaCliente = null;

                                    // firma_cliente was just cleared, so this equals bEditable.
                                    bool enable = firma_cliente == null && bEditable;
                                    txtObservacionesCliente.Enabled = enable;
                                    txtDni.Enabled = enable;
                                    txtEmail.Enabled = enable;
                                    txtNombreCliente.Enabled = enable;
                                    txtObservacionesTecnico.Enabled = enable;

                                    btn_aceptar.Enabled = firma_cliente == null || !bEditable;

                                    btnFirmarCliente.Text = "Firmar";
                                    btnQuitarFirmaCliente.Visibility = ViewStates.Gone;

                                    textViewFecha.Clickable = true;
                                    textViewFecha.FocusableInTouchMode = true;
                                    textViewFecha.Enabled = true;

                                    bQuitoFirmaCliente = true;

                                    adapterTecnico.MostrarIcono2 = true;
                                    adapterMateriales.MostrarIcono2 = true;

                                    string sTiempoTotalTrabajo = "";
                                    ParteDiarioAsistenciaGestion.oListPartesTecnico = oParteDiarioAsistenciaNE.GetPartesTrabajoTecnicoDetalle(IdParteActual, ref sTiempoTotalTrabajo, ParteDiarioAsistenciaGestion.oConfig.SyncroprivoLor == 1);
                                    adapterTecnico.Clear();
                                    adapterTecnico.ActualizarListaItems(ParteDiarioAsistenciaGestion.oListPartesTecnico);
                                    adapterTecnico.ActualizarLista();

                                    ParteDiarioAsistenciaGestion.oListPartesMateriales.Clear();

                                    ParteDiarioAsistenciaGestion.oListPartesMateriales = oParteDiarioAsistenciaNE.GetPartesDiarioMateriales(IdParteActual);

                                    ParteDiarioAsistenciaGestion.oAdapterMateriales.ActualizarListaItems(ParteDiarioAsistenciaGestion.oListPartesMateriales);
                                    ParteDiarioAsistenciaGestion.oAdapterMateriales.ActualizarLista();

                                    dialogConfirmacion.Dismiss();
                                }
                                catch (Exception ex)
                                {
                                    Consola.MostrarError(ex.Message, ex.TargetSite.Name.ToString(), "");
                                }
                            };
                        }

                        Button btn_cancelar_confirmacion = (Button)dialogConfirmacion.FindViewById(Resource.Id.btn_dialogconfirmacion_cancelar);
                        if (btn_cancelar_confirmacion != null)
                        {
                            btn_cancelar_confirmacion.Click += (object sender, EventArgs e) =>
                            {
                                dialogConfirmacion.Dismiss();
                            };
                        }
                        dialogConfirmacion.Show();
                    }
                    catch (Exception e)
                    {

                    }
                };

                ListView lstTecnicos = null;

                // Column names and their header aliases pair by index, seven each; adding a column
                // needs an entry in both lists.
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

                // Two progress bars are started, one here and one for the materials, and each
                // background thread's finally block closes one of them.
                UIHelper.CrearProgressBar("Cargando...", "Cargando técnicos, por favor espere");

                new System.Threading.Thread(new System.Threading.ThreadStart(() =>
                {
                    // The adapter is constructed off the UI thread and the rest is posted back
                    // with RunOnUiThread, because the ListView and its header may only be touched
                    // on the UI thread.
                    adapterTecnico = new GeneralListViewAdapter<DataRow>(pContexto, pContexto, oAtributos, "", "", "Tecnicos", oListPartesTecnico, true, oAtributosAlias);

                    pContexto.RunOnUiThread(() =>
                    {
                        try
                        {
                            lstTecnicos = (ListView)dialogParte.FindViewById(Resource.Id.listaParteDiarioTecnico);

                            lstTecnicos.ViewTreeObserver.GlobalLayout += new EventHandler(Global.OnGlobalLayoutWithPosition);

                            oAdapterTecnico = adapterTecnico;
                            oAdapterTecnico.MostrarIcono1 = true;
                            // The second icon is shown only while the sheet is unsigned and
                            // editable; the signature handlers flip the same flag later.
                            oAdapterTecnico.MostrarIcono2 = firma_cliente == null && bEditable;
                            oAdapterTecnico.MostrarIcono3 = false;
                            oAdapterTecnico.VistaPreviaImagen = false;
                            oAdapterTecnico.MostrarTextoIcono1 = false;
                            oAdapterTecnico.MostrarTextoIcono2 = false;
                            oAdapterTecnico.MostrarTextoIcono3 = false;
                            oAdapterTecnico.AnchoColumnaImagen = 64;
                            oAdapterTecnico.FontSizeCabecera = 11;
                            oAdapterTecnico.FontSize = 12;
                            oAdapterTecnico.AltoFila = 45;
                            oAdapterTecnico.FondoCabecera = Resource.Drawable.btn_relleno_naranja_activity;

                            oAdapterTecnico.SeleccionMultiple = false;

                            lstTecnicos.ItemClick += listView_ItemClick;

                            View vRvista = this.Window.DecorView;
                            // Builds the fixed header with one cell per column inside the view
                            // with id cabecera_fija_tecnicos in the activity's decor view, before
                            // the adapter is attached.
                            oAdapterTecnico.CreateFixedHeader(oAtributos.Count, vRvista, Resource.Id.cabecera_fija_tecnicos);
                            lstTecnicos.Adapter = adapterTecnico;
                            oAdapterTecnico.NotifyDataSetChanged();

                            oAdapterTecnico.SetFieldValueEvent += new GeneralListViewAdapter<DataRow>.SetFieldValueEventHandler(delegate (object sender, EventArgs e)
                            {
                                try
                                {
                                    SetFieldValueEventArgs ev = (SetFieldValueEventArgs)e;
                                    int intIndex = (int)ev.Parameter;
                                    string sField = ev.Field;
                                }
                                catch (Exception ex)
                                {
                                    Consola.WriteLine(ex.Message);
                                }
                            });
                            // Edit: the event parameter is the worker row id. For an editable,
                            // unsigned sheet, the sheet fields are saved first. The worker row is
                            // then loaded and its dialog opened, passing as firmado_cliente
                            // whether the client signed or the sheet is read-only.
                            oAdapterTecnico.EditEvent += new GeneralListViewAdapter<DataRow>.EditEventHandler((object sender, EventArgs e) =>
                            {
                                try
                                {
                                    View button = (View)sender;
                                    int intId = Convert.ToInt32(((ListadoEventArgs)e).Parameter);

                                    if (bEditable && firma_cliente == null)
                                    {
                                        GuardarParte(this.IdObjDocumentoVinculado, this.intTipoTrabajo, dialogParte);
                                    }

                                    this.drParteTecnicoActual = oParteDiarioAsistenciaNE.GetParteDiarioTecnico(intId);
                                    if (drParteTecnicoActual != null)
                                    {
                                        this.IdParteTecnicoActual = drParteTecnicoActual.Field<int>("IdObjeto");

                                        this.EditarParteTecnico(ParteDiarioAsistenciaGestion.dialogParte, this.IdParteTecnicoActual, null, firma_cliente != null || !bEditable);
                                    }
                                }
                                catch (Exception ex)
                                {
                                    Consola.MostrarError(ex.Message, ex.TargetSite.Name.ToString(), "");
                                }
                            });
                            // Delete asks for confirmation, then re-reads the worker row. It
                            // deletes the row only when its "firma" is DBNull; a signed worker is
                            // refused with a message. A failed lookup or deletion goes to
                            // Consola.MostrarError.
                            oAdapterTecnico.DeleteEvent += new GeneralListViewAdapter<DataRow>.DeleteEventHandler(delegate (object sender, EventArgs e)
                            {
                                try
                                {
                                    View button = (View)sender;
                                    ListadoEventArgs args = (ListadoEventArgs)e;

                                    int intId = Convert.ToInt32(args.Parameter);

                                    TelratorDialog dialogConfirmacion = new TelratorDialog(pContexto, (int)TelratorDialog.TipoDialogo.EliminarParteTecnico);
                                    dialogConfirmacion.SetTitle("Eliminar parte de técnico");
                                    dialogConfirmacion.SetCancelable(true);
                                    dialogConfirmacion.SetContentView(Resource.Layout.dialog_confirmacion);

                                    dialogConfirmacion.NoCerrarDialogoAnterior = true;

                                    TextView txtMensaje = (TextView)dialogConfirmacion.FindViewById(Resource.Id.txt_dialog_confirmacion_mensaje);
                                    txtMensaje.Text = "¿Seguro quiere eliminar el parte de tecnico seleccionado?";

                                    Button btn_aceptar_confirmacion = (Button)dialogConfirmacion.FindViewById(Resource.Id.btn_dialogconfirmacion_aceptar);
                                    if (btn_aceptar_confirmacion != null)
                                    {
                                        btn_aceptar_confirmacion.Click += (object sender2, EventArgs e2) =>
                                        {
                                            try
                                            {
                                                if (oParteDiarioAsistenciaNE.GetParteDiarioTecnico(intId)["firma"] == DBNull.Value)
                                                {
                                                    if (oParteDiarioAsistenciaNE.EliminarParteDiarioTecnico(intId))
                                                    {
                                                        // After deletion, local changes are saved and the
                                                        // list and the sheet's total time are recomputed
                                                        // from the data.
                                                        Global.GuardarCambiosLocalesGeneralDirecto(false);

                                                        string sTiempoTotalTrabajo = "";
                                                        ParteDiarioAsistenciaGestion.oListPartesTecnico = oParteDiarioAsistenciaNE.GetPartesTrabajoTecnicoDetalle(IdParteActual, ref sTiempoTotalTrabajo, ParteDiarioAsistenciaGestion.oConfig.SyncroprivoLor == 1);
                                                        oAdapterTecnico.ActualizarListaItems(ParteDiarioAsistenciaGestion.oListPartesTecnico);

                                                        dialogConfirmacion.Dismiss();

                                                        TextView txtTiempoTotalAsistenciaParte = (TextView)dialogParte.FindViewById(Resource.Id.txt_tiempoTotalAsistencia_dialogparteasistencia);
                                                        if (txtTiempoTotalAsistenciaParte != null)
                                                        {
                                                            if (sTiempoTotalTrabajo != "")
                                                            {
                                                                txtTiempoTotalAsistenciaParte.Text = sTiempoTotalTrabajo + " h";
                                                            }
                                                            else
                                                            {
                                                                txtTiempoTotalAsistenciaParte.Text = "00:00 h";
                                                            }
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
                                    }

                                    Button btn_cancelar_confirmacion = (Button)dialogConfirmacion.FindViewById(Resource.Id.btn_dialogconfirmacion_cancelar);
                                    if (btn_cancelar_confirmacion != null)
                                    {
                                        btn_cancelar_confirmacion.Click += (object sender2, EventArgs e2) =>
                                        {
                                            dialogConfirmacion.Dismiss();
                                        };
                                    }

                                    dialogConfirmacion.Show();
                                }
                                catch (Exception ex)
                                {
                                    Consola.MostrarError(ex.Message, ex.TargetSite.Name.ToString(), "");
                                }
                            });

                            oAdapterTecnico.IconClickEvent += new GeneralListViewAdapter<DataRow>.IconClickEventHandler(delegate (object sender, EventArgs e)
                            {
                                try
                                {
                                    var button = (ImageView)sender;
                                    Android.Graphics.Drawables.Drawable buttonImage = button.Drawable;
                                    var xargs = ((ListadoEventArgs)e).Parameter;

                                    int intId = Convert.ToInt32(xargs);
                                    DataRow drCorrectivo = oParteDiarioAsistenciaNE.GetParteDiarioTecnico(intId);

                                }
                                catch (Exception ex)
                                {
                                    Consola.MostrarError(ex.Message, ex.TargetSite.Name.ToString() + " en " + ex.Source.ToString(), "");
                                }
                            });

                            oAdapterTecnico.FieldClickEvent += new GeneralListViewAdapter<DataRow>.FieldClickEventHandler(delegate (object sender, FieldClickEventArgs e)
                            {
                            });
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
                })).Start();

                /* MATERIAL */
                ListView lstMateriales = null;

                // Loaded synchronously before the thread starts; for a new sheet the id is 0.
                oListPartesMateriales = oParteDiarioAsistenciaNE.GetPartesDiarioMateriales(pId);

                // Two columns, concept and quantity, paired by index with their aliases.
                List<string> oAtributosMat = new List<string>();
                List<string> oAtributosAliasMat = new List<string>();
                oAtributosMat.Add("Concepto");
                oAtributosMat.Add("Cantidad");
                oAtributosAliasMat.Add("Concepto");
                oAtributosAliasMat.Add("Cantidad");

                UIHelper.CrearProgressBar("Cargando...", "Cargando consumos, por favor espere");

                new System.Threading.Thread(new System.Threading.ThreadStart(() =>
                {
                    adapterMateriales = new GeneralListViewAdapter<DataRow>(pContexto, pContexto, oAtributosMat, "", "", "Consumos", oListPartesMateriales, true, oAtributosAliasMat);

                    pContexto.RunOnUiThread(() =>
                    {
                        try
                        {
                            lstMateriales = (ListView)dialogParte.FindViewById(Resource.Id.listaParteDiarioMateriales);

                            lstMateriales.ViewTreeObserver.GlobalLayout += new EventHandler(Global.OnGlobalLayoutWithPosition);

                            oAdapterMateriales = adapterMateriales;
                            oAdapterMateriales.MostrarIcono1 = true;
                            // Same visibility rule for the second icon as in the worker list.
                            oAdapterMateriales.MostrarIcono2 = firma_cliente == null && bEditable;
                            oAdapterMateriales.MostrarIcono3 = false;
                            oAdapterMateriales.VistaPreviaImagen = false;
                            oAdapterMateriales.MostrarTextoIcono1 = false;
                            oAdapterMateriales.MostrarTextoIcono2 = false;
                            oAdapterMateriales.MostrarTextoIcono3 = false;
                            oAdapterMateriales.AnchoColumnaImagen = 64;
                            oAdapterMateriales.FontSizeCabecera = 11;
                            oAdapterMateriales.FontSize = 12;
                            oAdapterMateriales.AltoFila = 45;
                            oAdapterMateriales.FondoCabecera = Resource.Drawable.btn_relleno_naranja_activity;

                            oAdapterMateriales.SeleccionMultiple = false;

                            lstMateriales.ItemClick += listView_ItemClick;

                            View vRvista = this.Window.DecorView;
                            oAdapterMateriales.CreateFixedHeader(oAtributosMat.Count, vRvista, Resource.Id.cabecera_fija_materiales);
                            lstMateriales.Adapter = adapterMateriales;
                            oAdapterMateriales.NotifyDataSetChanged();

                            oAdapterMateriales.SetFieldValueEvent += new GeneralListViewAdapter<DataRow>.SetFieldValueEventHandler(delegate (object sender, EventArgs e)
                            {
                                try
                                {
                                    SetFieldValueEventArgs ev = (SetFieldValueEventArgs)e;
                                    int intIndex = (int)ev.Parameter;
                                    string sField = ev.Field;
                                }
                                catch (Exception ex)
                                {
                                    Consola.WriteLine(ex.Message);
                                }
                            });
                            // Unlike the worker list, editing a material does not save the sheet
                            // first.
                            oAdapterMateriales.EditEvent += new GeneralListViewAdapter<DataRow>.EditEventHandler((object sender, EventArgs e) =>
                            {
                                try
                                {
                                    View button = (View)sender;
                                    int intId = Convert.ToInt32(((ListadoEventArgs)e).Parameter);

                                    this.drParteMaterialActual = oParteDiarioAsistenciaNE.GetParteDiarioMaterial(intId);
                                    if (drParteMaterialActual != null)
                                    {
                                        this.idParteMaterialActual = drParteMaterialActual.Field<int>("IdObjeto");

                                        this.EditarParteMaterial(ParteDiarioAsistenciaGestion.dialogParte, this.idParteMaterialActual, null, firma_cliente != null || !bEditable);
                                    }
                                }
                                catch (Exception ex)
                                {
                                    Consola.MostrarError(ex.Message, ex.TargetSite.Name.ToString(), "");
                                }
                            });
                            oAdapterMateriales.DeleteEvent += new GeneralListViewAdapter<DataRow>.DeleteEventHandler(delegate (object sender, EventArgs e)
                            {
                                try
                                {
                                    View button = (View)sender;
                                    ListadoEventArgs args = (ListadoEventArgs)e;

                                    int intId = Convert.ToInt32(args.Parameter);

                                    TelratorDialog dialogConfirmacion = new TelratorDialog(pContexto, (int)TelratorDialog.TipoDialogo.EliminarParteTecnico);
                                    dialogConfirmacion.SetTitle("Eliminar material");
                                    dialogConfirmacion.SetCancelable(true);
                                    dialogConfirmacion.SetContentView(Resource.Layout.dialog_confirmacion);

                                    dialogConfirmacion.NoCerrarDialogoAnterior = true;

                                    TextView txtMensaje = (TextView)dialogConfirmacion.FindViewById(Resource.Id.txt_dialog_confirmacion_mensaje);
                                    txtMensaje.Text = "¿Seguro quiere eliminar el consumo seleccionado?";

                                    Button btn_aceptar_confirmacion = (Button)dialogConfirmacion.FindViewById(Resource.Id.btn_dialogconfirmacion_aceptar);
                                    if (btn_aceptar_confirmacion != null)
                                    {
                                        // No signature check is made for a single material. After
                                        // a successful deletion, local changes are saved and the
                                        // material list is reloaded for IdParteActual.
                                        btn_aceptar_confirmacion.Click += (object sender2, EventArgs e2) =>
                                        {
                                            try
                                            {
                                                DataRow drPartePrevia = oParteDiarioAsistenciaNE.GetParteDiarioMaterial(intId);

                                                if (oParteDiarioAsistenciaNE.EliminarParteDiarioMaterial(intId))
                                                {
                                                    Global.GuardarCambiosLocalesGeneralDirecto(false);

                                                    oListPartesMateriales = oParteDiarioAsistenciaNE.GetPartesDiarioMateriales(IdParteActual);
                                                    oAdapterMateriales.ActualizarListaItems(oListPartesMateriales);

                                                    dialogConfirmacion.Dismiss();
                                                }
                                            }
                                            catch (Exception ex)
                                            {
                                                Consola.MostrarError(ex.Message, ex.TargetSite.Name.ToString(), "");
                                            }
                                        };
                                    }

                                    Button btn_cancelar_confirmacion = (Button)dialogConfirmacion.FindViewById(Resource.Id.btn_dialogconfirmacion_cancelar);
                                    if (btn_cancelar_confirmacion != null)
                                    {
                                        btn_cancelar_confirmacion.Click += (object sender2, EventArgs e2) =>
                                        {
                                            dialogConfirmacion.Dismiss();
                                        };
                                    }

                                    dialogConfirmacion.Show();
                                }
                                catch (Exception ex)
                                {
                                    Consola.MostrarError(ex.Message, ex.TargetSite.Name.ToString(), "");
                                }
                            });

                            oAdapterMateriales.IconClickEvent += new GeneralListViewAdapter<DataRow>.IconClickEventHandler(delegate (object sender, EventArgs e)
                            {
                                try
                                {
                                    var button = (ImageView)sender;

                                }
                                catch (Exception ex)
                                {
                                    Consola.MostrarError(ex.Message, ex.TargetSite.Name.ToString() + " en " + ex.Source.ToString(), "");
                                }
                            });

                            oAdapterMateriales.FieldClickEvent += new GeneralListViewAdapter<DataRow>.FieldClickEventHandler(delegate (object sender, FieldClickEventArgs e)
                            {
                            });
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
                })).Start();

                btn_aceptar.Theme = FlatUI.FlatUI.GetTheme(Global.Theme);

                // Evaluated once, so a sheet opened signed and editable starts with accept
                // disabled. Signing during this session leaves it as is, and removing the
                // signature enables it again.
                btn_aceptar.Enabled = firma_cliente == null || !bEditable;

                // Accept repeats the duplicate-date check, saves the sheet with the arguments
                // EditarParte received, saves local changes and closes the activity. Exceptions
                // are logged to Log and Crashlytics, and the screen stays open.
                btn_aceptar.Click += (object a, EventArgs b) =>
                {
                    try
                    {
                        TextView dia_text_view_fecha__parte_asistencia = (TextView)dialogParte.FindViewById(Resource.Id.tvFechaParte);

                        DateTime dtFecha;
                        if (dia_text_view_fecha__parte_asistencia.Text != "")
                        {
                            dtFecha = Convert.ToDateTime(dia_text_view_fecha__parte_asistencia.Text);
                        }
                        else
                        {
                            dtFecha = DateTime.Today;
                        }

                        if (!oParteDiarioAsistenciaNE.ExisteParteTrabajoFecha(dtFecha, this.IdObjDocumentoVinculado, this.intTipoTrabajo, this.IdParteActual))
                        {
                            if (GuardarParte(pIdDocumentoVinculado, pTipoTrabajo, dialogParte))
                            {
                                Global.GuardarCambiosLocalesGeneralDirecto(false);

                                this.drParteTecnicoActual = oParteDiarioAsistenciaNE.GetParteDiario(this.IdParteActual);

                                this.Finish();
                            }
                        }
                        else
                        {
                            Consola.MostrarMensaje("Ya se ha creado un parte de asistencia para la fecha y trabajo actual");
                        }

                    }
                    catch (Exception e)
                    {
                        Datos.Log.RegisterException(e);
                        Plugin.FirebaseCrashlytics.CrossFirebaseCrashlytics.Current.RecordException(e);
                    }

                };

                FlatUI.FlatButton btn_volver = (FlatUI.FlatButton)dialogParte.FindViewById(Resource.Id.btn_dialogconfirmacion_cancelar);
                btn_volver.Theme = FlatUI.FlatUI.GetTheme(Global.Theme);
                // Closes without saving the sheet fields; rows already saved by the add buttons
                // remain.
                btn_volver.Click += (object a, EventArgs b) =>
                {
                    try
                    {
                        this.Finish();
                    }
                    catch (Exception e)
                    {
                        Datos.Log.RegisterException(e);
                        Plugin.FirebaseCrashlytics.CrossFirebaseCrashlytics.Current.RecordException(e);
                    }
                };
            }
            catch (Exception oE)
            {
                // Rethrows to OnCreate, which shows the error.
                throw oE;
            }
        }

        /// <summary>
        /// Opens the period dialog for period pId, or an empty one when pId is 0, for the worker
        /// entry in IdParteTecnicoActual. Saving goes through GuardarParteTecnico, then
        /// GuardarParteTecnicoHorario, which reads the times and type this dialog leaves in the
        /// instance fields.
        /// </summary>
        public void EditarParteTecnicoHorario(Context pContext, int pId = 0)
        {
            try
            {
                TelratorDialog diaHorario = new TelratorDialog(pContext, (int)TelratorDialog.TipoDialogo.EditarParteHorario);
                if (IdParteActual != 0)
                {
                    drParteActual = oParteDiarioAsistenciaNE.GetParteDiario(IdParteActual);
                }

                if (pId != 0)
                {
                    diaHorario.SetTitle("Editar horario");
                }
                else
                {
                    diaHorario.SetTitle("Agregar horario");
                }

                diaHorario.SetCancelable(true);
                diaHorario.SetContentView(Resource.Layout.diahorario_dialog);

                diaHorario.NoCerrarDialogoAnterior = true;

                // Kept static so GuardarParteTecnicoHorario can use its context for toasts.
                dialogParteTecnicoHorario = diaHorario;

                TextView txt_hora_inicio = (TextView)diaHorario.FindViewById(Resource.Id.tv_hora_inicio_diahorario_dialog);
                TextView txt_hora_fin = (TextView)diaHorario.FindViewById(Resource.Id.tv_hora_fin_diahorario_dialog);

                if (pId != 0)
                {
                    // Editing loads the stored times into dtHoraInicio and dtHoraFin and shows
                    // them as HH:MM.
                    drParteHorarioActual = oParteDiarioAsistenciaNE.GetParteDiarioTecnicoHorario(pId);
                    idParteHorarioActual = pId;
                    dtHoraInicio = drParteHorarioActual.Field<DateTime>("HoraInicio");
                    dtHoraFin = drParteHorarioActual.Field<DateTime>("HoraFin");

                    txt_hora_inicio.Text = dtHoraInicio.ToHHMMString();
                    txt_hora_fin.Text = dtHoraFin.ToHHMMString();
                }

                // Reloaded whether or not IdParteActual is set, because GuardarParteTecnicoHorario
                // reads drParteActual. Its fechaRegistro is the day the time pickers work on;
                // today is used when no row is found.
                drParteActual = oParteDiarioAsistenciaNE.GetParteDiario(IdParteActual);

                DateTime dtFechaParte = DateTime.Today;

                if (drParteActual != null)
                {
                    dtFechaParte = drParteActual.Field<DateTime>("fechaRegistro");
                }

                Spinner cmbTipoHorario = (Spinner)diaHorario.FindViewById(Resource.Id.spTipoHorario_dialog);
                TextView txtLTipoHorario = (TextView)diaHorario.FindViewById(Resource.Id.textViewTipoHorario);
                // Period types are shown and required only when SyncroprivoLor is 1. Otherwise the
                // combo stays hidden and oTipoHorario is not checked.
                if (oConfig.SyncroprivoLor == 1)
                {
                    txtLTipoHorario.Visibility = ViewStates.Visible;
                    cmbTipoHorario.Visibility = ViewStates.Visible;

                    List<TipoHorario> oListTipoHorario = oTipoHorarioNE.GetAll();
                    UIHelper.CargarComboLista<TipoHorario>("Tipo de Horario", cmbTipoHorario, oListTipoHorario, "Descripcion", false, true, Resource.Layout.spinnerlayout, Resource.Layout.spinneritem, "");

                    // Item ids start at 1 after a placeholder at 0, so id n maps to index n - 1;
                    // id 3 selects the list's third entry. Id 0 leaves oTipoHorario unchanged.
                    cmbTipoHorario.ItemSelected += (sender, e) =>
                    {
                        try
                        {
                            if (e.Id > 0)
                            {
                                oTipoHorario = oListTipoHorario[(int)e.Id - 1];
                            }
                        }
                        catch (System.Exception ex)
                        {
                            Consola.MostrarError(ex.Message, ex.TargetSite.Name.ToString() + " en " + ex.Source.ToString(), "");
                        }
                    };

                    // An existing period's type, when set and not 0, is preselected by matching
                    // IdObjeto with an offset of 1.
                    if (pId != 0 && drParteHorarioActual["IdObjTipoHorario"] != DBNull.Value)
                    {
                        int intIdTipoHorario = drParteHorarioActual.Field<int>("IdObjTipoHorario");
                        if (intIdTipoHorario != 0)
                        {
                            UIHelper.SeleccionarItemCombo<TipoHorario>(cmbTipoHorario, intIdTipoHorario.ToString(), oListTipoHorario, "IdObjeto", 1);
                        }
                    }
                }

                txt_hora_inicio.Click += (object sender, EventArgs e) =>
                {
                    try
                    {
                        // The picker works on the sheet's date with SaltoMinutosImputacion as its
                        // minute step. The chosen time reaches dtHoraInicio through
                        // GuardarFechaEvent.
                        TelratorFechaHoraDialog timePicker = new TelratorFechaHoraDialog(diaHorario.Context, ref dtHoraInicio, txt_hora_inicio, true, dtFechaParte);
                        timePicker.SetCancelable(true);

                        timePicker.NoCerrarDialogoAnterior = true;
                        timePicker.Step = oConfig.SaltoMinutosImputacion;

                        timePicker.Show();
                        timePicker.GuardarFechaEvent += (object sender2, GuardarFechaEventArgs ev) =>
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
                    catch (System.Exception ex)
                    {
                    }
                };

                txt_hora_fin.Click += (object sender, EventArgs e) =>
                {
                    try
                    {
                        // Same as the start time, writing dtHoraFin.
                        TelratorFechaHoraDialog timePicker = new TelratorFechaHoraDialog(diaHorario.Context, ref dtHoraFin, txt_hora_fin, true, dtFechaParte);
                        timePicker.SetCancelable(true);

                        timePicker.NoCerrarDialogoAnterior = true;
                        timePicker.Step = oConfig.SaltoMinutosImputacion;

                        timePicker.Show();
                        timePicker.GuardarFechaEvent += (object sender2, GuardarFechaEventArgs ev) =>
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
                    catch (System.Exception ex)
                    {
                    }
                };

                FlatUI.FlatButton btn_guardar = (FlatUI.FlatButton)diaHorario.FindViewById(Resource.Id.btn_dialogconfirmacion_aceptar);
                if (btn_guardar != null)
                {
                    btn_guardar.Click += (sender, e) =>
                    {
                        try
                        {
                            // The worker entry is saved first, writing its current combo choice,
                            // observations and firma_tecnico; the period is saved second. The
                            // dialog closes only if both succeed. A rejected period leaves the
                            // dialog open with the worker already saved.
                            if (GuardarParteTecnico(dialogParteTecnico))
                            {
                                if (GuardarParteTecnicoHorario())
                                {
                                    diaHorario.Dismiss();
                                }
                            }
                            else
                            {
                                Consola.MostrarMensaje("No se pudo actualizar el parte del tecnico");
                            }
                        }
                        catch (System.Exception ex)
                        {

                        }
                    };
                }

                FlatUI.FlatButton btn_cancelar = (FlatUI.FlatButton)diaHorario.FindViewById(Resource.Id.btn_dialogconfirmacion_cancelar);
                if (btn_cancelar != null)
                {
                    btn_cancelar.Theme = FlatUI.FlatUI.GetTheme(Global.Theme);
                    btn_cancelar.Click += (sender, e) =>
                    {
                        try
                        {
                            diaHorario.Dismiss();
                        }
                        catch (System.Exception ex)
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
        /// Opens the worker dialog for worker entry pId, or an empty one when pId is 0.
        /// firmado_cliente is true when the client signed or the sheet is read-only, and it
        /// disables the worker combo, observations and signing. The period list is built on a
        /// background thread like the sheet lists, and the worker combo is filtered by planning or
        /// group.
        /// </summary>
        public void EditarParteTecnico(Context pContexto, int pId = 0, Dialog pDialog = null, bool firmado_cliente = false)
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
            diaParteAsistenciaTecnico.SetContentView(Resource.Layout.parteasistenciatecnico_dialog);
            diaParteAsistenciaTecnico.NoCerrarDialogoAnterior = true;

            // Static so the period dialog and GuardarParteTecnicoHorario can update this dialog's
            // total label.
            dialogParteTecnico = diaParteAsistenciaTecnico;

            TextView txtObservacionesTecnico = (TextView)dialogParteTecnico.FindViewById(Resource.Id.txt_observaciones_tecnico_dialogparteasistencia);

            FlatUI.FlatButton btn_firmar_tecnico = (FlatUI.FlatButton)diaParteAsistenciaTecnico.FindViewById(Resource.Id.btnFirma_dialogparteasistencia_volver);
            FlatUI.FlatButton btn_quitar_firma_tecnico = (FlatUI.FlatButton)diaParteAsistenciaTecnico.FindViewById(Resource.Id.btnQuitarFirma_dialogparteasistencia_volver);

            if (pId != 0)
            {
                drParteTecnicoActual = oParteDiarioAsistenciaNE.GetParteDiarioTecnico(pId);
                IdParteTecnicoActual = pId;

                string sTiempoTotalTrabajo = "";

                // Loads this worker's periods, with their total time returned through the ref
                // argument.
                oListPartesTecnicoHorario = oParteDiarioAsistenciaNE.GetPartesTrabajoTecnicoHorario(pId, ref sTiempoTotalTrabajo, oConfig.SyncroprivoLor == 1);

                if (dialogParteTecnico != null)
                {
                    TextView txtTiempoTotalAsitencia = (TextView)dialogParteTecnico.FindViewById(Resource.Id.txt_tiempoTotalAsistenciaEdit_dialogparteasistenciatecnico);
                    if (txtTiempoTotalAsitencia != null)
                    {
                        if (sTiempoTotalTrabajo != "")
                        {
                            txtTiempoTotalAsitencia.Text = sTiempoTotalTrabajo + " h";
                        }
                        else
                        {
                            txtTiempoTotalAsitencia.Text = "00:00 h";
                        }
                    }

                    if (txtObservacionesTecnico != null)
                    {
                        txtObservacionesTecnico.Text = drParteTecnicoActual.Field<string>("Observaciones");
                    }
                }
            }
            else
            {
                // New entry: no periods and no worker signature.
                oListPartesTecnicoHorario = new List<DataRow>();

                firma_tecnico = null;
                oPointsFirmaTecnico = null;
            }

            ListView lstHorarios = null;

            // Four columns paired by index with their aliases.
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

            new System.Threading.Thread(new System.Threading.ThreadStart(() =>
            {
                adapterHorario = new GeneralListViewAdapter<DataRow>(diaParteAsistenciaTecnico.Context, this, oAtributos, "", "", "Horarios", oListPartesTecnicoHorario, true, oAtributosAlias);

                this.RunOnUiThread(() =>
                {
                    try
                    {
                        lstHorarios = (ListView)diaParteAsistenciaTecnico.FindViewById(Resource.Id.listaParteDiarioTecnico);

                        lstHorarios.ViewTreeObserver.GlobalLayout += new EventHandler(Global.OnGlobalLayoutWithPosition);

                        oAdapterHorario = adapterHorario;
                        // Both icons are shown only while neither the worker nor the client has
                        // signed and the sheet is editable.
                        oAdapterHorario.MostrarIcono1 = firma_tecnico == null && firma_cliente == null && bEditable;
                        oAdapterHorario.MostrarIcono2 = firma_tecnico == null && firma_cliente == null && bEditable;
                        oAdapterHorario.MostrarIcono3 = false;
                        oAdapterHorario.VistaPreviaImagen = false;
                        oAdapterHorario.MostrarTextoIcono1 = false;
                        oAdapterHorario.MostrarTextoIcono2 = false;
                        oAdapterHorario.MostrarTextoIcono3 = false;
                        oAdapterHorario.AnchoColumnaImagen = 64;
                        oAdapterHorario.FontSizeCabecera = 11;
                        oAdapterHorario.FontSize = 12;
                        oAdapterHorario.AltoFila = 45;
                        oAdapterHorario.FondoCabecera = Resource.Drawable.btn_relleno_naranja_activity;

                        oAdapterHorario.SeleccionMultiple = false;

                        lstHorarios.ItemClick += listView_ItemClick;

                        View vRvista = diaParteAsistenciaTecnico.Window.DecorView;
                        oAdapterHorario.CreateFixedHeader(oAtributos.Count, vRvista, Resource.Id.cabecera_fija_tecnicos);
                        lstHorarios.Adapter = adapterHorario;
                        oAdapterHorario.NotifyDataSetChanged();

                        oAdapterHorario.SetFieldValueEvent += new GeneralListViewAdapter<DataRow>.SetFieldValueEventHandler(delegate (object sender, EventArgs e)
                        {
                            try
                            {
                                SetFieldValueEventArgs ev = (SetFieldValueEventArgs)e;
                                int intIndex = (int)ev.Parameter;
                                string sField = ev.Field;
                            }
                            catch (Exception ex)
                            {
                                Consola.WriteLine(ex.Message);
                            }
                        });

                        // Edit opens the period dialog, in this dialog's context, for the row id
                        // in the event parameter.
                        oAdapterHorario.EditEvent += new GeneralListViewAdapter<DataRow>.EditEventHandler((object sender, EventArgs e) =>
                        {
                            try
                            {
                                View button = (View)sender;
                                int intId = Convert.ToInt32(((ListadoEventArgs)e).Parameter);

                                this.drParteHorarioActual = oParteDiarioAsistenciaNE.GetParteDiarioTecnicoHorario(intId);
                                if (drParteHorarioActual != null)
                                {
                                    this.EditarParteTecnicoHorario(diaParteAsistenciaTecnico.Context, intId);
                                }
                            }
                            catch (Exception ex)
                            {
                                Consola.MostrarError(ex.Message, ex.TargetSite.Name.ToString(), "");
                            }
                        });
                        // Delete asks for confirmation, removes the period and saves local
                        // changes. It then recomputes the list and the worker total for
                        // IdParteTecnicoActual.
                        oAdapterHorario.DeleteEvent += new GeneralListViewAdapter<DataRow>.DeleteEventHandler(delegate (object sender, EventArgs e)
                        {
                            try
                            {
                                View button = (View)sender;
                                ListadoEventArgs args = (ListadoEventArgs)e;

                                int intId = Convert.ToInt32(args.Parameter);

                                TelratorDialog dialogConfirmacion = new TelratorDialog(pContexto, (int)TelratorDialog.TipoDialogo.EliminarParteHorario);
                                dialogConfirmacion.SetTitle("Eliminar horario");
                                dialogConfirmacion.SetCancelable(true);
                                dialogConfirmacion.SetContentView(Resource.Layout.dialog_confirmacion);

                                dialogConfirmacion.NoCerrarDialogoAnterior = true;

                                TextView txtMensaje = (TextView)dialogConfirmacion.FindViewById(Resource.Id.txt_dialog_confirmacion_mensaje);
                                txtMensaje.Text = "¿Seguro quiere eliminar el horario seleccionado?";

                                Button btn_aceptar_confirmacion = (Button)dialogConfirmacion.FindViewById(Resource.Id.btn_dialogconfirmacion_aceptar);
                                if (btn_aceptar_confirmacion != null)
                                {
                                    btn_aceptar_confirmacion.Click += (object sender2, EventArgs e2) =>
                                    {
                                        try
                                        {
                                            if (oParteDiarioAsistenciaNE.EliminarParteDiarioTecnicoHorario(intId))
                                            {
                                                Global.GuardarCambiosLocalesGeneralDirecto(false);

                                                string sTiempoTotalTrabajo = "";
                                                ParteDiarioAsistenciaGestion.oListPartesTecnicoHorario = oParteDiarioAsistenciaNE.GetPartesTrabajoTecnicoHorario(this.IdParteTecnicoActual, ref sTiempoTotalTrabajo, oConfig.SyncroprivoLor == 1);
                                                oAdapterHorario.ActualizarListaItems(oListPartesTecnicoHorario);

                                                if (dialogParteTecnico != null)
                                                {
                                                    TextView txtTiempoTotalAsitencia = (TextView)dialogParteTecnico.FindViewById(Resource.Id.txt_tiempoTotalAsistenciaEdit_dialogparteasistenciatecnico);
                                                    if (txtTiempoTotalAsitencia != null)
                                                    {
                                                        if (sTiempoTotalTrabajo != "")
                                                        {
                                                            txtTiempoTotalAsitencia.Text = sTiempoTotalTrabajo + " h";
                                                        }
                                                        else
                                                        {
                                                            txtTiempoTotalAsitencia.Text = "00:00 h";
                                                        }
                                                    }
                                                }

                                                dialogConfirmacion.Dismiss();
                                            }
                                        }
                                        catch (Exception ex)
                                        {
                                            Consola.MostrarError(ex.Message, ex.TargetSite.Name.ToString(), "");
                                        }
                                    };
                                }

                                Button btn_cancelar_confirmacion = (Button)dialogConfirmacion.FindViewById(Resource.Id.btn_dialogconfirmacion_cancelar);
                                if (btn_cancelar_confirmacion != null)
                                {
                                    btn_cancelar_confirmacion.Click += (object sender2, EventArgs e2) =>
                                    {
                                        dialogConfirmacion.Dismiss();
                                    };
                                }

                                dialogConfirmacion.Show();
                            }
                            catch (Exception ex)
                            {
                                Consola.MostrarError(ex.Message, ex.TargetSite.Name.ToString(), "");
                            }
                        });

                        oAdapterHorario.FieldClickEvent += new GeneralListViewAdapter<DataRow>.FieldClickEventHandler(delegate (object sender, FieldClickEventArgs e)
                        {
                        });

                        UIHelper.FinalizarProgressBar();
                    }
                    catch (Exception ex)
                    {
                        UIHelper.FinalizarProgressBar();
                        Consola.MostrarError(ex.Message, ex.TargetSite.Name.ToString() + " en " + ex.Source.ToString(), "");
                    }
                });
            })).Start();

            // Lists active workers only when the table has an "activo" column; if that check
            // throws, all workers are listed.
            TecnicoNE oTecnicoNE = new TecnicoNE();
            List<Tecnico> oListTecnico;

            try
            {
                if (oTecnicoNE.GetDataTable().Columns.Contains("activo"))
                {
                    oListTecnico = oTecnicoNE.GetAll("activo=1", "", 0);
                }
                else
                {
                    oListTecnico = oTecnicoNE.GetAll("", "", 0);
                }
            }
            catch (Exception)
            {
                oListTecnico = oTecnicoNE.GetAll("", "", 0);
            }

            // Without required planning, a non-zero group limits the list to workers linked to
            // that group in TecnicoGrupoTecnico. With planning, only active workers planned for
            // this linked code and work type are offered, or any planned worker when the code is
            // empty. For planning rows naming workers 4, 4 and 7, Distinct yields 4 and 7, and
            // only those two can be picked.
            if (oConfig.RequierePlanificacionTrabajoTecnico == 0)
            {
                if (this.intIdGrupoTecnicoTrabajo != 0)
                {
                        int[] idsTecnicosGrupo = new TecnicoGrupoTecnicoNE().GetDataTable().AsEnumerable().Where(t => t.Field<int>("IdObjGrupoTecnico").Equals(this.intIdGrupoTecnicoTrabajo))
                            .Select(t => t.Field<int>("IdObjTecnico")).ToArray();
                    oListTecnico = oListTecnico.AsEnumerable().Where(te => idsTecnicosGrupo.Contains(te.IdObjeto)).ToList();
                }
            }
            else
            {
                int[] idsTecnicos = null;
                if (this.IdObjDocumentoVinculado != "")
                {
                    idsTecnicos = new PlanificacionTrabajoTecnicoNE().GetDataTable().AsEnumerable().Where(p => p.Field<string>("CodigoDocumentoVinculado").Equals(this.IdObjDocumentoVinculado)
                    && p.Field<int>("IdobjTipoDocumentoVinculado").Equals(this.intTipoTrabajo)).Select(p => p.Field<int>("IdObjTecnico")).Distinct().ToArray();
                }
                else
                {
                    idsTecnicos = new PlanificacionTrabajoTecnicoNE().GetDataTable().AsEnumerable()
                        .Select(p => p.Field<int>("IdObjTecnico")).Distinct().ToArray();
                }
                oListTecnico = oTecnicoNE.GetAll("activo=1", "", 0);
                oListTecnico = oListTecnico.AsEnumerable().Where(t => idsTecnicos.Contains(t.IdObjeto)).ToList();
            }

            Spinner cmbTecnico = (Spinner)diaParteAsistenciaTecnico.FindViewById(Resource.Id.cmbTecnico_dialogparteasistenciatecnico);
            if (cmbTecnico != null)
            {
                UIHelper.CargarComboLista<Tecnico>("Tecnico", cmbTecnico, oListTecnico, "NombreApellido", false, true, Resource.Layout.spinnerlayout, Resource.Layout.spinneritem, "");

                // Id 0 is the placeholder and sets IdObjTecnico to 0, which GuardarParteTecnico
                // then rejects; id n picks the worker at index n - 1.
                cmbTecnico.ItemSelected += (sender, e) =>
                {
                    try
                    {
                        if (e.Id > 0)
                        {
                            IdObjTecnico = Convert.ToInt32(oListTecnico[(int)e.Id - 1].IdObjeto);
                        }
                        else
                        {
                            IdObjTecnico = 0;
                        }
                    }
                    catch (Exception)
                    {
                    }
                };
            }

            // Editing preselects the stored worker. The combo is locked when the client has signed
            // or a worker signature is held; observations are locked when the client has signed.
            if (drParteTecnicoActual != null)
            {
                IdObjTecnico = drParteTecnicoActual.Field<int>("IdObjTecnico");
                UIHelper.SeleccionarItemCombo<Tecnico>(cmbTecnico, IdObjTecnico.ToString(), oListTecnico, "IdObjeto", 1);
                txtObservacionesTecnico.Text = drParteTecnicoActual.Field<string>("Observaciones");
                cmbTecnico.Enabled = !firmado_cliente && firma_tecnico == null;
                txtObservacionesTecnico.Enabled = !firmado_cliente;
            }

            btn_firmar_tecnico = (FlatUI.FlatButton)diaParteAsistenciaTecnico.FindViewById(Resource.Id.btnFirma_dialogparteasistencia_volver);

            byte[] bImgFirma = null;

            // A stored worker signature is copied into firma_tecnico, which locks observations and
            // labels the button "Ver firma". Without one, the static signature is cleared and
            // signing is allowed only if the client has not signed.
            if (drParteTecnicoActual != null)
            {
                bImgFirma = drParteTecnicoActual.Field<byte[]>("firma");

                if (bImgFirma != null)
                {
                    firma_tecnico = bImgFirma;
                    bool enable1 = !firmado_cliente && firma_tecnico == null;
                    txtObservacionesTecnico.Enabled = enable1;

                    btn_firmar_tecnico.Text = "Ver firma";
                }
                else
                {
                    firma_tecnico = null;
                    oPointsFirmaTecnico = null;

                    bool enable1 = !firmado_cliente;
                    btn_firmar_tecnico.Enabled = enable1;

                    btn_firmar_tecnico.Text = "Firmar";
                }
            }
            else
            {
                btn_firmar_tecnico.Text = "Firmar";
            }

            FlatUI.FlatButton btnAgregarTecnicoHorario = (FlatUI.FlatButton)diaParteAsistenciaTecnico.FindViewById(Resource.Id.btn_addtecnico_dialogparteasistencia);
            btnAgregarTecnicoHorario.Theme = FlatUI.FlatUI.GetTheme(Global.Theme);

            // Any signature or read-only mode hides the add-period button.
            if (firma_cliente != null || firma_tecnico != null || !bEditable)
            {
                btnAgregarTecnicoHorario.Visibility = ViewStates.Gone;
            }

            // Resets the period state so the period dialog opens empty. A new worker entry is
            // saved first so the period gets its IdObjParteDiarioAsistenciaTecnico.
            btnAgregarTecnicoHorario.Click += (object a, EventArgs b) =>
            {
                try
                {
                    dtHoraInicio = DateTime.MinValue;
                    dtHoraFin = DateTime.MinValue;
                    oTipoHorario = null;
                    idParteHorarioActual = 0;
                    drParteHorarioActual = null;

                    bool bGuardo = true;

                    if (this.IdParteTecnicoActual == 0)
                    {
                        bGuardo = GuardarParteTecnico(diaParteAsistenciaTecnico);
                    }

                    if (bGuardo)
                    {
                        this.EditarParteTecnicoHorario(diaParteAsistenciaTecnico.Context);
                    }
                }
                catch (Exception e)
                {
                    Datos.Log.RegisterException(e);
                    Plugin.FirebaseCrashlytics.CrossFirebaseCrashlytics.Current.RecordException(e);
                }
            };

            btn_quitar_firma_tecnico.Visibility = ViewStates.Gone;

            btn_firmar_tecnico = (FlatUI.FlatButton)diaParteAsistenciaTecnico.FindViewById(Resource.Id.btnFirma_dialogparteasistencia_volver);
            btn_firmar_tecnico.Click += (object a, EventArgs b) =>
            {
                try
                {
                    // Signing needs at least one period. Periods can be added only once the worker
                    // row is saved, so a worker reaching the signature dialog already has an id.
                    // GuardarParteTecnico then takes its update path, which is the one that writes
                    // firma_tecnico.
                    if (oListPartesTecnicoHorario.Count == 0)
                    {
                        Toast.MakeText(dialogParteTecnico.Context, "Para poder firmar primero debe agregar uno o mas horarios de trabajo", ToastLength.Short).Show();
                    }
                    else
                    {
                        TelratorFirmaDialog oFirmaDialog = new TelratorFirmaDialog(diaParteAsistenciaTecnico.Context, oPointsFirmaTecnico, firma_tecnico);
                        oFirmaDialog.TituloFirma = "Firma de Técnico";
                        oFirmaDialog.SetTitle("Introduzca la firma");
                        oFirmaDialog.SetCancelable(true);
                        oFirmaDialog.NoCerrarDialogoAnterior = true;
                        oFirmaDialog.GuardarFirmaEvent += (object sender, GuardarFirmaEventArgs ev) =>
                        {
                            try
                            {
                                firma_tecnico = ev.Firma;
                                oPointsFirmaTecnico = ev.Points;
                                // A signature locks the worker combo and observations, hides the
                                // add-period button and the period row icons, and shows the remove
                                // button. The signature itself is stored only when accept saves
                                // the worker.
                                if (firma_tecnico != null)
                                {
                                    btn_firmar_tecnico.Text = "Ver Firma";
                                    btnAgregarTecnicoHorario.Visibility = ViewStates.Gone;
                                    txtObservacionesTecnico.Enabled = false;
                                    cmbTecnico.Enabled = false;
                                    btn_quitar_firma_tecnico.Visibility = ViewStates.Visible;

                                    if (oAdapterHorario != null)
                                    {
                                        oAdapterHorario.MostrarIcono1 = firma_tecnico == null && firma_cliente == null && bEditable;
                                        oAdapterHorario.MostrarIcono2 = firma_tecnico == null && firma_cliente == null && bEditable;
                                        oAdapterHorario.ActualizarListaItems(oListPartesTecnicoHorario);
                                    }
                                }
                                else
                                {
                                    btn_firmar_tecnico.Text = "Firmar";
                                }
                            }
                            catch (Exception e)
                            {
                            }
                        };
                        oFirmaDialog.Show();
                    }
                }
                catch (Exception e)
                {
                }
            };

            // Removing the worker signature is allowed only while the client has not signed.
            if (firma_tecnico != null)
            {
                bool bPuedeQuitarFirma = !firmado_cliente;
                btn_quitar_firma_tecnico.Enabled = bPuedeQuitarFirma;
                if (bPuedeQuitarFirma)
                {
                    btn_quitar_firma_tecnico.Visibility = ViewStates.Visible;
                }
            }

            btn_quitar_firma_tecnico.Click += (object a, EventArgs b) =>
            {
                try
                {
                    TelratorDialog dialogConfirmacion = new TelratorDialog(pContexto, (int)TelratorDialog.TipoDialogo.Cualquiera);
                    dialogConfirmacion.SetTitle("Eliminar la firma del técnico");
                    dialogConfirmacion.SetCancelable(true);
                    dialogConfirmacion.SetContentView(Resource.Layout.dialog_confirmacion);

                    dialogConfirmacion.NoCerrarDialogoAnterior = true;

                    TextView txtMensaje = (TextView)dialogConfirmacion.FindViewById(Resource.Id.txt_dialog_confirmacion_mensaje);
                    txtMensaje.Text = "¿Seguro quiere eliminar la firma del técnico?";

                    Button btn_aceptar_confirmacion = (Button)dialogConfirmacion.FindViewById(Resource.Id.btn_dialogconfirmacion_aceptar);
                    if (btn_aceptar_confirmacion != null)
                    {
                        // Clears the worker signature in memory, re-enables signing and
                        // observations when the client has not signed, and recomputes the period
                        // row icons.
                        btn_aceptar_confirmacion.Click += (object sender, EventArgs e) =>
                        {
                            try
                            {
                                firma_tecnico = null;
                                oPointsFirmaTecnico = null;
                                btn_quitar_firma_tecnico.Visibility = ViewStates.Gone;

                                bool enable1 = !firmado_cliente;
                                btn_firmar_tecnico.Enabled = enable1;
                                btn_firmar_tecnico.Text = "Firmar";

                                txtObservacionesTecnico.Enabled = enable1;

                                if (oAdapterHorario != null)
                                {
                                    oAdapterHorario.MostrarIcono1 = firma_tecnico == null && firma_cliente == null && bEditable;
                                    oAdapterHorario.MostrarIcono2 = firma_tecnico == null && firma_cliente == null && bEditable;
                                    oAdapterHorario.ActualizarListaItems(oListPartesTecnicoHorario);
                                }

                                dialogConfirmacion.Dismiss();
                            }
                            catch (Exception ex)
                            {
                                Consola.MostrarError(ex.Message, ex.TargetSite.Name.ToString(), "");
                            }
                        };
                    }
                    Button btn_cancelar_confirmacion = (Button)dialogConfirmacion.FindViewById(Resource.Id.btn_dialogconfirmacion_cancelar);
                    if (btn_cancelar_confirmacion != null)
                    {
                        btn_cancelar_confirmacion.Click += (object sender, EventArgs e) =>
                        {
                            dialogConfirmacion.Dismiss();
                        };
                    }
                    dialogConfirmacion.Show();
                }
                catch (Exception e)
                {

                }
            };

            FlatUI.FlatButton btn_aceptar = (FlatUI.FlatButton)diaParteAsistenciaTecnico.FindViewById(Resource.Id.btn_dialogconfirmacion_aceptar);

            // Accept is enabled only for an editable sheet without a client signature; it saves
            // the worker and closes on success.
            btn_aceptar.Enabled = firma_cliente == null && bEditable;

            if (btn_aceptar != null)
            {
                btn_aceptar.Click += (sender, e) =>
                {
                    try
                    {
                        if (GuardarParteTecnico(dialogParteTecnico))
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
            }

            FlatUI.FlatButton btn_cancelar = (FlatUI.FlatButton)diaParteAsistenciaTecnico.FindViewById(Resource.Id.btn_dialogconfirmacion_cancelar);
            if (btn_cancelar != null)
            {
                btn_cancelar.Click += (sender, e) =>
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
            }

            diaParteAsistenciaTecnico.Show();
            }
            catch (Exception e)
            {

            }
        }

        /// <summary>
        /// Opens the material dialog for material pId. When pId is 0, a new material is shown
        /// because the caller has cleared drParteMaterialActual. GuardarParteMaterial reads the
        /// fields back from dialogParteMaterial.
        /// </summary>
        public void EditarParteMaterial(Context pContexto, int pId = 0, Dialog pDialog = null, bool firmado_cliente = false)
        {
            try
            {
            TelratorDialog diaParteAsistenciaMaterial = new TelratorDialog(pContexto, (int)TelratorDialog.TipoDialogo.EditarParteMaterial);

            if (pId != 0)
            {
                diaParteAsistenciaMaterial.SetTitle("Editar elemento consumido");
            }
            else
            {
                diaParteAsistenciaMaterial.SetTitle("Agregar elemento consumido");
            }

            diaParteAsistenciaMaterial.SetCancelable(true);
            diaParteAsistenciaMaterial.SetContentView(Resource.Layout.partematerial_dialog);

            diaParteAsistenciaMaterial.NoCerrarDialogoAnterior = true;

            dialogParteMaterial = diaParteAsistenciaMaterial;

            TextView txtConcepto = (TextView)dialogParteMaterial.FindViewById(Resource.Id.txt_concepto_partematerial_dialogparteasistencia);
            TextView txtCantidad = (TextView)dialogParteMaterial.FindViewById(Resource.Id.txt_cantidad_partematerial_dialogparteasistencia);

            // Quantity accepts digits, '.', ',' and '-', at most 7 characters, with a
            // DecimalDigitsInputFilter built with 2. Either separator is accepted because
            // GuardarParteMaterial turns ',' into '.'.
            txtCantidad.InputType = Android.Text.InputTypes.NumberFlagDecimal | Android.Text.InputTypes.NumberFlagSigned | Android.Text.InputTypes.ClassNumber;
            txtCantidad.KeyListener = Android.Text.Method.DigitsKeyListener.GetInstance("0123456789.," + "-");
            txtCantidad.SetFilters(new IInputFilter[] { new InputFilterLengthFilter(7), new DecimalDigitsInputFilter(2) });

            // Editing reloads the material row and its id; the fields are filled below from
            // drParteMaterialActual.
            if (pId != 0)
            {
                drParteMaterialActual = oParteDiarioAsistenciaNE.GetParteDiarioMaterial(pId);
                idParteMaterialActual = pId;

                if (dialogParteMaterial != null)
                {
                    if (txtConcepto != null)
                    {
                        txtConcepto.Text = drParteMaterialActual.Field<string>("concepto");
                    }
                }
            }

            // Quantity is shown with double.ToString under the current culture. A client signature
            // makes both fields read-only.
            if (drParteMaterialActual != null)
            {
                txtConcepto.Text = drParteMaterialActual.Field<string>("concepto");
                txtCantidad.Text = drParteMaterialActual.Field<double>("Cantidad").ToString();

                txtConcepto.Enabled = !firmado_cliente;
                txtCantidad.Enabled = !firmado_cliente;
            }


            FlatUI.FlatButton btn_aceptar = (FlatUI.FlatButton)diaParteAsistenciaMaterial.FindViewById(Resource.Id.btn_dialogconfirmacion_aceptar);

            // Accept follows the same rule as in the worker dialog.
            btn_aceptar.Enabled = firma_cliente == null && bEditable;

            btn_aceptar.Click += (sender, e) =>
            {
                try
                {
                    if (GuardarParteMaterial(dialogParteMaterial))
                    {
                        diaParteAsistenciaMaterial.Dismiss();
                    }
                }
                catch (Exception ex)
                {
                    Datos.Log.RegisterException(ex);
                    Plugin.FirebaseCrashlytics.CrossFirebaseCrashlytics.Current.RecordException(ex);
                }
            };

            FlatUI.FlatButton btn_cancelar = (FlatUI.FlatButton)diaParteAsistenciaMaterial.FindViewById(Resource.Id.btn_dialogconfirmacion_cancelar);
            btn_cancelar.Click += (sender, e) =>
            {
                try
                {
                    diaParteAsistenciaMaterial.Dismiss();
                }
                catch (Exception ex)
                {
                    Datos.Log.RegisterException(ex);
                    Plugin.FirebaseCrashlytics.CrossFirebaseCrashlytics.Current.RecordException(ex);
                }
            };
            diaParteAsistenciaMaterial.Show();
            }
            catch (Exception e)
            {
                Consola.WriteLine(e.Message);
            }
        }

        /// <summary>
        /// Inserts the sheet when IdParteActual is 0, else updates it, from the fields of
        /// dialogParte and the static client signature. It returns false only for an invalid
        /// non-blank email, and then writes nothing. On success local changes are saved; any
        /// exception cancels the edit, is logged and is rethrown.
        /// </summary>
        public bool GuardarParte(string IdObjDocumentoAsociado, int TipoDocumento, Activity dialogParte)
        {
            DataRow drParte = null;

            try
            {
                System.Data.DataTable table = oParteDiarioAsistenciaNE.GetDataTable();

                if (IdParteActual == 0)
                {
                    // The new row is created before validation; if the email check fails it is
                    // never added to the table.
                    drParte = table.NewRow();
                }

                TextView txtFecha = (TextView)dialogParte.FindViewById(Resource.Id.tvFechaParte);
                TextView txtObservacionesTecnico = (TextView)dialogParte.FindViewById(Resource.Id.txt_observaciones_tecnico_dialogparteasistencia);
                TextView txtDni = (TextView)dialogParte.FindViewById(Resource.Id.txt_dni_dialogparteasistencia);
                TextView txtEmail = (TextView)dialogParte.FindViewById(Resource.Id.txt_email_dialogparteasistencia);
                TextView txtNombreCliente = (TextView)dialogParte.FindViewById(Resource.Id.txt_nombrecliente_dialogparteasistencia);
                TextView txtObservacionesCliente = (TextView)dialogParte.FindViewById(Resource.Id.txt_observaciones_dialogparteasistencia);
                bool bEmailCorrecto = true;
                string sMensajeemail = txtEmail.Text;
                // A blank email skips validation; any other text must pass UIHelper.IsValidEmail.
                if (sMensajeemail.Trim() != "")
                    bEmailCorrecto = UIHelper.IsValidEmail(sMensajeemail);
                if (bEmailCorrecto == true)
                {
                    int intNuevoId = 0;

                    if (IdParteActual == 0)
                    {
                        // One new id fills IdObjeto, IdServer and IdCliente alike, as in the other
                        // Guardar methods.
                        intNuevoId = table.NewId();

                        drParte.BeginEdit();
                        drParte.SetField<int>("IdObjeto", intNuevoId);
                        drParte.SetField<int>("IdServer", intNuevoId);
                        drParte.SetField<int>("IdCliente", intNuevoId);
                        drParte.SetField<string>("codigoDocumentoVinculado", IdObjDocumentoAsociado);
                        drParte.SetField<int>("IdObjTipoDocumentoVinculado", TipoDocumento);
                        drParte.SetField<DateTime>("fechaRegistro", Convert.ToDateTime(txtFecha.Text));
                        // fechaCierre starts at DateTime.MinValue and refirmado at 0; the update
                        // path sets the close date to now.
                        drParte.SetField<DateTime>("fechaCierre", DateTime.MinValue);
                        drParte.SetField<byte[]>("firma", ParteDiarioAsistenciaGestion.firma_cliente);

                        drParte.SetField<int>("refirmado", 0);

                        // Written only when the table has the column.
                        if (drParte.Table.Columns.Contains("IdObjTecnicoSincroniza"))
                        {
                            drParte.SetField<int>("IdObjTecnicoSincroniza", DataProvider.IdObjTecnico);
                        }

                        // Finds the parent record's IdObjeto by code among rows that are neither
                        // deleted nor detached. Types 101 and 102 search AccionCorrectiva by
                        // "codigo", 105 searches Recogida by "codigo", and 107 searches Entrega by
                        // its "Entrega" column. No match, or any other type, leaves 0. The result
                        // is written only when the column exists, and any exception here is
                        // ignored.
                        int idPadreBase = 0;
                        try
                        {
                            if (!string.IsNullOrEmpty(IdObjDocumentoAsociado))
                            {
                                if (TipoDocumento == 101)
                                {
                                    idPadreBase = GestorArchivos.ArchivoDat.Ds.Tables["AccionCorrectiva"]
                                        .AsEnumerable().Where(dataRow => dataRow.RowState != DataRowState.Deleted && dataRow.RowState != DataRowState.Detached)
                                        .Where(c => c.Field<string>("codigo").Equals(IdObjDocumentoAsociado)).Select(c => c.Field<int>("IdObjeto")).FirstOrDefault();
                                }
                                else if (TipoDocumento == 102)
                                {
                                    idPadreBase = GestorArchivos.ArchivoDat.Ds.Tables["AccionCorrectiva"]
                                        .AsEnumerable().Where(dataRow => dataRow.RowState != DataRowState.Deleted && dataRow.RowState != DataRowState.Detached)
                                        .Where(c => c.Field<string>("codigo").Equals(IdObjDocumentoAsociado)).Select(c => c.Field<int>("IdObjeto")).FirstOrDefault();
                                }
                                else if (TipoDocumento == 105)
                                {
                                    idPadreBase = GestorArchivos.ArchivoDat.Ds.Tables["Recogida"]
                                        .AsEnumerable().Where(dataRow => dataRow.RowState != DataRowState.Deleted && dataRow.RowState != DataRowState.Detached)
                                        .Where(c => c.Field<string>("codigo").Equals(IdObjDocumentoAsociado)).Select(c => c.Field<int>("IdObjeto")).FirstOrDefault();
                                }
                                else if (TipoDocumento == 107)
                                {
                                    idPadreBase = GestorArchivos.ArchivoDat.Ds.Tables["Entrega"]
                                        .AsEnumerable().Where(dataRow => dataRow.RowState != DataRowState.Deleted && dataRow.RowState != DataRowState.Detached)
                                        .Where(c => c.Field<string>("Entrega").Equals(IdObjDocumentoAsociado)).Select(c => c.Field<int>("IdObjeto")).FirstOrDefault();
                                }

                                if (drParte.Table.Columns.Contains("IdObjDocumentoVinculado"))
                                {
                                    drParte["IdObjDocumentoVinculado"] = idPadreBase;
                                }
                            }
                        }
                        catch (Exception e)
                        {
                        }
                    }
                    else
                    {
                        // Update path: signature and date are always rewritten from the current
                        // state, so a removed signature is saved as null.
                        drParte = oParteDiarioAsistenciaNE.GetParteDiario(IdParteActual);

                        drParte.SetField<byte[]>("firma", ParteDiarioAsistenciaGestion.firma_cliente);
                        drParte.SetField<DateTime>("fechaRegistro", Convert.ToDateTime(txtFecha.Text));

                        // Only a removal in this session sets refirmado; otherwise the stored
                        // value is kept.
                        if (bQuitoFirmaCliente)
                        {
                            drParte.SetField<int>("refirmado", 1);
                        }

                        drParte.SetField<DateTime>("fechaCierre", Negocio.DateTimeExtensions.ToDMY(DateTime.Now));


                        // A signed sheet gets a GPS record: the current location goes into a new
                        // row of the GPS table, and that row's id is linked as IdObjGPS. Any
                        // failure is logged and the sheet is saved without it.
                        if (ParteDiarioAsistenciaGestion.firma_cliente != null)
                        {
                            try
                            {
                                GPSTracker gpsService = new GPSTracker(dialogParte);
                                Location localizacionEjecucion = gpsService.getLocation();

                                //Guardar un registro GPS y vincularlo
                                System.Data.DataTable oDataTable = GestorArchivos.ArchivoDat.Ds.Tables["GPS"];

                                DataRow oDataRow = oDataTable.NewRow();

                                // The next GPS id is one more than the highest among rows not
                                // deleted, or 1 for an empty table; for example, ids 3 and 8 give
                                // 9. If rows exist but all are deleted, Max throws on the empty
                                // sequence and no GPS record is made.
                                int intNewIdGPS = 1;
                                if (oDataTable.Rows.Count > 0)
                                {
                                    intNewIdGPS = oDataTable.AsEnumerable().Where(dataRow => !dataRow.RowState.Equals(DataRowState.Deleted))
                                        .Select(gp => gp.Field<int>("IdObjeto")).Max() + 1;
                                }

                                oDataRow.SetField<int>("IdObjeto", intNewIdGPS);
                                oDataRow.SetField<int>("IdCliente", intNewIdGPS);
                                oDataRow.SetField<int>("IdServer", intNewIdGPS);
                                oDataRow.SetField<DateTime>("Fecha", Negocio.DateTimeExtensions.ToDMY(DateTime.Now));
                                oDataRow.SetField<double>("Longitud", localizacionEjecucion.Longitude);
                                oDataRow.SetField<double>("Latitud", localizacionEjecucion.Latitude);
                                oDataRow.SetField<int>("IdObjTecnico", DataProvider.IdObjTecnico);

                                Global.GenerarIDSincroAlta(oDataRow);

                                oDataTable.Rows.Add(oDataRow);

                                drParte.SetField<int>("IdObjGPS", oDataRow.Field<int>("IdObjeto"));
                            }
                            catch (Exception e)
                            {
                                Datos.Consola.WriteLine(e.Message);
                                Plugin.FirebaseCrashlytics.CrossFirebaseCrashlytics.Current.RecordException(e);
                            }
                        }
                    }

                    // Observations are written only when non-empty, so clearing a field keeps the
                    // stored text. Name, DNI and email are always written, blanks included.
                    if (txtObservacionesTecnico.Text != "") drParte.SetField<string>("observacionesTecnico", txtObservacionesTecnico.Text);
                    if (txtObservacionesCliente.Text != "") drParte.SetField<string>("observaciones", txtObservacionesCliente.Text);
                    drParte.SetField<string>("nombreapellidoscliente", txtNombreCliente.Text);
                    drParte.SetField<string>("dnicliente", txtDni.Text);
                    drParte.SetField<string>("emailEnvioAlternativo", txtEmail.Text);

                    drParte.EndEdit();

                    // The sync id is generated before a new row joins the table. IdParteActual
                    // then takes the new id, so later calls update this row.
                    if (IdParteActual == 0)
                    {
                        Global.GenerarIDSincroAlta(drParte);
                        table.Rows.Add(drParte);
                        IdParteActual = intNuevoId;
                    }
                    else
                    {
                        Global.GenerarIDSincroModificacion(drParte);
                    }

                    // Kept for GuardarParteTecnicoHorario, which reads the linked code, type and
                    // date from it.
                    drParteActual = drParte;


                    Global.GuardarCambiosLocalesGeneralDirecto(false);

                    return true;
                }
                else
                {
                    Consola.MostrarMensaje("El formato de la dirección de email alternativo no es valida");
                    return false;
                }
            }
            catch (System.Exception oE)
            {
                // The exception is rethrown after logging, so each caller's own catch decides
                // whether the user sees it.
                if (drParte != null)
                {
                    drParte.CancelEdit();
                }

                Datos.Log.RegisterException(oE);
                Plugin.FirebaseCrashlytics.CrossFirebaseCrashlytics.Current.RecordException(oE);
                throw oE;
            }
        }

        /// <summary>
        /// Inserts or updates worker entry IdParteTecnicoActual of sheet IdParteActual. It returns
        /// false without writing when no worker is chosen or the worker already has another entry
        /// in this sheet. On success it saves local changes and refreshes the sheet's worker list
        /// and total.
        /// </summary>
        public bool GuardarParteTecnico(Dialog dialogParteTecnico)
        {
            DataRow drParteTecnico = null;

            try
            {
                System.Data.DataTable table = oParteDiarioAsistenciaTecnicoNE.GetDataTable();

                if (IdParteTecnicoActual == 0)
                {
                    drParteTecnico = table.NewRow();
                }
                TextView txtObservacionesTecnico = (TextView)dialogParteTecnico.FindViewById(Resource.Id.txt_observaciones_tecnico_dialogparteasistencia);

                if (IdObjTecnico == 0)
                {
                    Toast.MakeText(dialogParteTecnico.Context, "Seleccione un técnico", ToastLength.Short).Show();
                    return false;
                }

                // Duplicate check over rows that are not deleted or detached: any entry other than
                // this one, in the same sheet, for the same worker. If sheet 5 has entry 12 for
                // worker 4, a new entry for worker 4 is refused. Saving entry 12 again with worker
                // 4 passes because its own id is excluded.
                if (!table.AsEnumerable().Where(dataRow => dataRow.RowState != DataRowState.Deleted && dataRow.RowState != DataRowState.Detached)
                    .Any(t => !t.Field<int>("IdObjeto").Equals(IdParteTecnicoActual) && t.Field<int>("IdObjParteDiarioAsistencia").Equals(IdParteActual) && t.Field<int>("IdObjTecnico").Equals(IdObjTecnico)))
                {
                    int intNuevoId = 0;

                    if (IdParteTecnicoActual == 0)
                    {
                        intNuevoId = table.NewId();

                        drParteTecnico.BeginEdit();
                        drParteTecnico.SetField<int>("IdObjeto", intNuevoId);
                        drParteTecnico.SetField<int>("IdServer", intNuevoId);
                        drParteTecnico.SetField<int>("IdCliente", intNuevoId);
                        drParteTecnico.SetField<int>("IdObjTecnico", IdObjTecnico);
                        drParteTecnico.SetField<int>("IdObjParteDiarioAsistencia", IdParteActual);

                        // A new entry carries no signature; firma_tecnico is written only on
                        // update.
                        drParteTecnico.SetField<byte[]>("firma", null);
                    }
                    else
                    {
                        drParteTecnico = oParteDiarioAsistenciaNE.GetParteDiarioTecnico(IdParteTecnicoActual);

                        drParteTecnico.SetField<byte[]>("firma", ParteDiarioAsistenciaGestion.firma_tecnico);
                        drParteTecnico.SetField<int>("IdObjTecnico", IdObjTecnico);
                    }

                    // Observations go to "observaciones" only when non-empty.
                    if (txtObservacionesTecnico.Text != "") drParteTecnico.SetField<string>("observaciones", txtObservacionesTecnico.Text);

                    drParteTecnico.EndEdit();

                    if (IdParteTecnicoActual == 0)
                    {
                        Global.GenerarIDSincroAlta(drParteTecnico);
                        table.Rows.Add(drParteTecnico);
                        IdParteTecnicoActual = intNuevoId;
                    }
                    else
                    {
                        Global.GenerarIDSincroModificacion(drParteTecnico);
                    }

                    Global.GuardarCambiosLocalesGeneralDirecto(false);

                    string sTiempoTotalTrabajo = "";
                    List<DataRow> oListPartesTecnicoPrev =
                    oParteDiarioAsistenciaNE.GetPartesTrabajoTecnicoDetalle(IdParteActual, ref sTiempoTotalTrabajo, oConfig.SyncroprivoLor == 1);

                    // The activity's worker list and total are refreshed, since a worker change
                    // can alter both.
                    oAdapterTecnico.ActualizarListaItems(oListPartesTecnicoPrev);

                    TextView txtTiempoTotalAsistenciaParte = (TextView)dialogParte.FindViewById(Resource.Id.txt_tiempoTotalAsistencia_dialogparteasistencia);
                    if (txtTiempoTotalAsistenciaParte != null)
                    {
                        if (sTiempoTotalTrabajo != "")
                        {
                            txtTiempoTotalAsistenciaParte.Text = sTiempoTotalTrabajo + " h";
                        }
                        else
                        {
                            txtTiempoTotalAsistenciaParte.Text = "00:00 h";
                        }
                    }

                    return true;
                }
                else
                {
                    Consola.MostrarMensaje("El tecnico seleccionado ya tiene horarios registrados");
                    return false;
                }

            }
            catch (System.Exception oE)
            {
                if (drParteTecnico != null)
                {
                    drParteTecnico.CancelEdit();
                }

                Datos.Log.RegisterException(oE);
                Plugin.FirebaseCrashlytics.CrossFirebaseCrashlytics.Current.RecordException(oE);
                throw oE;
            }
        }

        /// <summary>
        /// Saves the period held in dtHoraInicio, dtHoraFin and oTipoHorario for worker entry
        /// IdParteTecnicoActual. Checks run in order: both times set, times not equal, a type when
        /// SyncroprivoLor is 1, then ValidarPeriodo. It reads drParteActual, which
        /// EditarParteTecnicoHorario loads on opening.
        /// </summary>
        public bool GuardarParteTecnicoHorario()
        {
            try
            {
                System.Data.DataTable table = oParteDiarioAsistenciaTecnicoHorarioNE.GetDataTable();

                if (idParteHorarioActual == 0)
                {
                    drParteHorarioActual = table.NewRow();
                }

                // MinValue is the unset marker for either time.
                if (dtHoraInicio == DateTime.MinValue || dtHoraFin == DateTime.MinValue)
                {
                    Toast.MakeText(dialogParteTecnicoHorario.Context, "Seleccione la hora de inicio y fin",
                    ToastLength.Short).Show();
                    return false;
                }
                else if (dtHoraInicio.Equals(dtHoraFin))
                {
                    Toast.MakeText(dialogParteTecnicoHorario.Context, "La hora de inicio no puede ser igual a la hora de fin",
                    ToastLength.Short).Show();
                    return false;
                }

                // In the SyncroprivoLor == 1 mode, a period type is required. oTipoHorario is set
                // by the type combo's ItemSelected handler.
                if (oConfig.SyncroprivoLor == 1 && oTipoHorario == null)
                {
                    Toast.MakeText(dialogParteTecnicoHorario.Context, "Selecciona un tipo de horario",
                    ToastLength.Short).Show();
                    return false;
                }

                int intNuevoId = 0;

                // The worker id comes from the stored worker row, not the combo, so it reflects
                // what GuardarParteTecnico just wrote.
                DataRow dataRow = oParteDiarioAsistenciaNE.GetParteDiarioTecnico(IdParteTecnicoActual);
                int intIdObjTecnico = dataRow.Field<int>("IdObjTecnico");

                string sError = "";
                string sErrorUsuario = "";
                // ValidarPeriodo receives the worker entry, both times, this period's id (0 when
                // new) and the worker. When it rejects, it fills sError and sErrorUsuario, and
                // both are shown concatenated.
                if (oParteDiarioAsistenciaNE.ValidarPeriodo(
                    IdParteTecnicoActual, dtHoraInicio, dtHoraFin, this.idParteHorarioActual, intIdObjTecnico,
                    ref sError, ref sErrorUsuario))
                {
                    if (idParteHorarioActual == 0)
                    {
                        intNuevoId = table.NewId();

                        drParteHorarioActual.BeginEdit();
                        drParteHorarioActual.SetField<int>("IdObjeto", intNuevoId);
                        drParteHorarioActual.SetField<int>("IdServer", intNuevoId);
                        drParteHorarioActual.SetField<int>("IdCliente", intNuevoId);
                        drParteHorarioActual.SetField<int>("IdObjParteDiarioAsistenciaTecnico", IdParteTecnicoActual);
                    }
                    else
                    {
                        // On update the row is fetched again by id rather than reusing the one
                        // loaded when the dialog opened.
                        drParteHorarioActual = oParteDiarioAsistenciaNE.GetParteDiarioTecnicoHorario(idParteHorarioActual);
                    }

                    drParteHorarioActual.SetField<DateTime>("horaInicio", dtHoraInicio);
                    drParteHorarioActual.SetField<DateTime>("horaFin", dtHoraFin);


                    // The type is written only when one is selected; without one, an existing
                    // period keeps its stored type.
                    if (oTipoHorario != null)
                    {
                        drParteHorarioActual.SetField<int>("IdObjTipoHorario", oTipoHorario.IdObjeto);
                    }

                    drParteHorarioActual.EndEdit();

                    // The sync id returned for the insert or update is passed on to the work-time
                    // records.
                    string sGuid = "";

                    if (idParteHorarioActual == 0)
                    {
                        //insert
                        sGuid = Global.GenerarIDSincroAlta(drParteHorarioActual);
                        table.Rows.Add(drParteHorarioActual);
                        idParteHorarioActual = intNuevoId;
                    }
                    else
                    {
                        sGuid = Global.GenerarIDSincroModificacion(drParteHorarioActual);
                    }


                    int intIdTipoHorario = 0;
                    if (oTipoHorario != null)
                    {
                        intIdTipoHorario = oTipoHorario.IdObjeto;
                    }

                    // Passes the period on to the work-time records: the sheet's linked code and
                    // document type, the centre, and both times. It also passes the constant 2,
                    // this period's id and sync id, the sheet date, the type id (0 when none), the
                    // worker, 0 and true.
                    oRegistroTiempoTrabajoNE.ArrastrarTiemposTrabajoInicioFin(
                            drParteActual.Field<string>("codigoDocumentoVinculado"),
                            drParteActual.Field<int>("IdObjTipoDocumentoVinculado"),
                            this.intIdCentro,
                            this.dtHoraInicio, this.dtHoraFin,

                            2, drParteHorarioActual.Field<int>("Idobjeto"), sGuid,
                            drParteActual.Field<DateTime>("fechaRegistro"),
                            intIdTipoHorario, intIdObjTecnico
                            , 0,
                            true
                    );

                    // Saved after both the period and the work-time call; the period list and the
                    // worker total are then refreshed.
                    Global.GuardarCambiosLocalesGeneralDirecto(false);

                    string sTiempoTotalTrabajo = "";
                    oListPartesTecnicoHorario = oParteDiarioAsistenciaNE.GetPartesTrabajoTecnicoHorario(IdParteTecnicoActual, ref sTiempoTotalTrabajo, oConfig.SyncroprivoLor == 1);


                    oAdapterHorario.ActualizarListaItems(oListPartesTecnicoHorario);

                    if (dialogParteTecnico != null)
                    {
                        TextView txtTiempoTotalAsitencia = (TextView)dialogParteTecnico.FindViewById(Resource.Id.txt_tiempoTotalAsistenciaEdit_dialogparteasistenciatecnico);
                        if (txtTiempoTotalAsitencia != null)
                        {
                            if (sTiempoTotalTrabajo != "")
                            {
                                txtTiempoTotalAsitencia.Text = sTiempoTotalTrabajo + " h";
                            }
                            else
                            {
                                txtTiempoTotalAsitencia.Text = "00:00 h";
                            }
                        }
                    }

                    return true;
                }
                else
                {
                    Consola.MostrarMensaje(sError + sErrorUsuario);
                    return false;
                }
            }
            catch (System.Exception oE)
            {
                if (drParteHorarioActual != null)
                {
                    drParteHorarioActual.CancelEdit();
                }

                Datos.Log.RegisterException(oE);
                Plugin.FirebaseCrashlytics.CrossFirebaseCrashlytics.Current.RecordException(oE);
                throw oE;
            }
        }

        /// <summary>
        /// Inserts or updates material idParteMaterialActual of sheet IdParteActual from the dialog
        /// fields. An empty concept or quantity returns false with a toast and writes nothing. On
        /// success, local changes are saved and the material list is refreshed.
        /// </summary>
        public bool GuardarParteMaterial(Dialog dialogParteMaterial)
        {
            DataRow drParteMaterial = null;

            try
            {
                System.Data.DataTable table = oParteDiarioAsistenciaMaterialNE.GetDataTable();

                if (idParteMaterialActual == 0)
                {
                    drParteMaterial = table.NewRow();
                }

                TextView txtConcepto = (TextView)dialogParteMaterial.FindViewById(Resource.Id.txt_concepto_partematerial_dialogparteasistencia);
                TextView txtCantidad = (TextView)dialogParteMaterial.FindViewById(Resource.Id.txt_cantidad_partematerial_dialogparteasistencia);

                if (txtConcepto.Text == "" || txtCantidad.Text == "")
                {
                    Toast.MakeText(dialogParteMaterial.Context, "Faltan datos requeridos", ToastLength.Short).Show();
                    return false;
                }

                int intNuevoId = 0;

                if (idParteMaterialActual == 0)
                {
                    intNuevoId = table.NewId();

                    drParteMaterial.BeginEdit();
                    drParteMaterial.SetField<int>("IdObjeto", intNuevoId);
                    drParteMaterial.SetField<int>("IdServer", intNuevoId);
                    drParteMaterial.SetField<int>("IdCliente", intNuevoId);
                    drParteMaterial.SetField<int>("IdObjParteDiarioAsistencia", IdParteActual);
                }
                else
                {
                    drParteMaterial = oParteDiarioAsistenciaNE.GetParteDiarioMaterial(idParteMaterialActual);
                }

                if (txtConcepto.Text != "") drParteMaterial.SetField<string>("concepto", txtConcepto.Text);
                // Commas become dots before an invariant-culture parse, so "1,5" and "1.5" both
                // store 1.5. Text with both separators, such as "1.234,5", becomes "1.234.5" and
                // throws; the edit is cancelled and the exception rethrown.
                if (txtCantidad.Text != "") drParteMaterial.SetField<double>("cantidad", Convert.ToDouble(txtCantidad.Text.Replace(",", "."), System.Globalization.CultureInfo.InvariantCulture));

                drParteMaterial.EndEdit();

                if (idParteMaterialActual == 0)
                {
                    // Same insert and update stamping as in the other Guardar methods.
                    Global.GenerarIDSincroAlta(drParteMaterial);
                    table.Rows.Add(drParteMaterial);
                    idParteMaterialActual = intNuevoId;
                }
                else
                {
                    Global.GenerarIDSincroModificacion(drParteMaterial);
                }

                Global.GuardarCambiosLocalesGeneralDirecto(false);

                //Actualizar lista en pantalla
                List<DataRow> oListPartesMaterialesPrev = oParteDiarioAsistenciaNE.GetPartesDiarioMateriales(IdParteActual);
                oAdapterMateriales.ActualizarListaItems(oListPartesMaterialesPrev);

                return true;
            }
            catch (System.Exception oE)
            {
                if (drParteMaterial != null)
                {
                    drParteMaterial.CancelEdit();
                }

                Datos.Log.RegisterException(oE);
                Plugin.FirebaseCrashlytics.CrossFirebaseCrashlytics.Current.RecordException(oE);
                throw oE;
            }
        }

        /// <summary>
        /// Shows a date picker for pTextViewOrigen and writes the chosen date back as text.
        /// pOrigen, when given, is shown again after cancel or accept.
        /// </summary>
        private void AbrirDialogFecha(Dialog pDialog, TextView pTextViewOrigen, Dialog pOrigen = null)
        {
            try
            {
                pDialog.SetContentView(Resource.Layout.fecha_dialog);

                TextView tvItemSelFecha = pTextViewOrigen;
                DatePicker edValorFecha = (DatePicker)pDialog.FindViewById(Resource.Id.edValorFecha);

                // The picker starts at today when the text is blank or equals "01/01/1900";
                // otherwise the text is parsed with ToDateTime.
                if (tvItemSelFecha.Text.Trim() != "")
                {
                    if (tvItemSelFecha.Text == "01/01/1900")
                    {
                        edValorFecha.DateTime = System.DateTime.Today;
                    }
                    else
                    {
                        edValorFecha.DateTime = tvItemSelFecha.Text.ToDateTime();
                    }
                }
                else
                {
                    edValorFecha.DateTime = System.DateTime.Today;
                }

                Button btnCancelaFecha = (Button)pDialog.FindViewById(Resource.Id.btnCancelaFecha);
                if (btnCancelaFecha != null)
                {
                    btnCancelaFecha.Click += (object a, EventArgs b) =>
                    {
                        pDialog.Dismiss();

                        if (pOrigen != null)
                        {
                            pOrigen.Show();
                        }
                    };
                }

                Button btnAceptaFecha = (Button)pDialog.FindViewById(Resource.Id.btnAceptaFecha);
                if (btnAceptaFecha != null)
                {
                    btnAceptaFecha.Click += (object a, EventArgs b) =>
                    {
                        try
                        {
                            // Dates before the year 2000 are refused with a message and the dialog
                            // stays open; pOrigen is shown again in both cases.
                            if (edValorFecha.DateTime.Year >= 2000)
                            {
                                pTextViewOrigen.Text = edValorFecha.DateTime.ToShortDateString2();
                                pDialog.Dismiss();
                            }
                            else
                            {
                                Consola.MostrarMensaje("La fecha seleccionada no es valida. Debe ser mayor o igual al año 2000");
                            }

                            if (pOrigen != null)
                            {
                                pOrigen.Show();
                            }
                        }
                        catch (Exception e)
                        {
                        }
                    };
                }

                Button btnLimpiaFecha = (Button)pDialog.FindViewById(Resource.Id.btnLimpiaFecha);
                btnLimpiaFecha.Visibility = ViewStates.Invisible; // No se usa este botón de momento

                if (btnLimpiaFecha != null)
                {
                    btnLimpiaFecha.Click += (object a, EventArgs b) =>
                    {
                        try
                        {
                            tvItemSelFecha.Text = "";
                            pDialog.Dismiss();
                        }
                        catch (Exception e)
                        {
                        }
                    };
                }

                pDialog.Show();
            }
            catch (Exception oE)
            {
            }
        }
    }
}
