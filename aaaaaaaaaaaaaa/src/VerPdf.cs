/*
 * Displays a PDF passed in through intent extras: OnCreate reads the bytes either from the file
 * named by PDFPath or from the Base64 text in PDF, titles the custom action bar by the source
 * used, writes the bytes to a temporary file and launches the DocumentActivity viewer on that
 * file's URI. The back key and the header arrow both end in Finish, while the home menu item asks
 * before closing every activity and killing the process. If setup fails and
 * GestorArchivos.IdTecnico is empty, the catch block tries to reload shared data through Global
 * and otherwise shuts the app down.
 */
using Android.App;
using Android.Content;
using Android.Content.Res;
using Android.OS;
using Android.Provider;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using Datos;
using Entidades;
using FlatUI;
using Java.IO;
using System;

namespace aaaaaaaaaaaaaa
{
    /// <summary>
    /// Declaring orientation and screen size changes makes rotation call OnConfigurationChanged on
    /// the same instance instead of recreating it, so OnCreate does not run again and launch the
    /// viewer a second time.
    /// </summary>
    [Activity(Label ="Telrator", ConfigurationChanges =Android.Content.PM.ConfigChanges.Orientation | Android.Content.PM.ConfigChanges.ScreenSize)]
    public class VerPdf : Activity
    {
        IMenu oMenuConfig;

        protected override void OnDestroy()
        {
           
            try
            {
                // Drawables are unbound from the whole view tree before base.OnDestroy; afterwards
                // a forced collection of all generations runs, and GetTotalMemory(true) may wait
                // for that collection before returning.
                UIHelper.UnbindDrawables(Window.DecorView);
                base.OnDestroy();
                System.GC.Collect(System.GC.MaxGeneration, System.GCCollectionMode.Forced);
                System.GC.GetTotalMemory(true);
            }
            catch (Exception e)
            {
            }
        }

        Com.Github.Barteksc.Pdfviewer.PDFView pdfView;
        string pdfFileName;
        int pageNumber = 0;

        public override void OnConfigurationChanged(Configuration newConfig)
        {
            try
            {
                base.OnConfigurationChanged(newConfig);
                if (newConfig.Orientation != Android.Content.Res.Orientation.Landscape)
                {
                }
                else if (newConfig.Orientation == Android.Content.Res.Orientation.Landscape)
                {
                }
            }
            catch (Exception e)
            {
            }
        }

        /// <summary>
        /// Builds an explicit intent for the DocumentActivity viewer with the view action and the
        /// document URI as its data; OnCreate calls it once the PDF has been written to a temporary
        /// file.
        /// </summary>
        public void StartMuPDFActivity(Android.Net.Uri documentUri)
        {
            Intent intent = new Intent(this, typeof(Com.Artifex.Mupdf.Viewer.DocumentActivity));
            intent.SetAction(Intent.ActionView);
            intent.SetData(documentUri);

            StartActivity(intent);
        }

        protected override void OnActivityResult(int requestCode, Android.App.Result resultCode, Android.Content.Intent data)
        {

            try
            {
                base.OnActivityResult(requestCode, resultCode, data);
            }
            catch (Exception ex)
            {
                Datos.Consola.WriteLine(ex.Message);
            }
        }

        public override bool OnCreateOptionsMenu(IMenu menu)
        {
            return true;
        }

        public override void OnCreateContextMenu(IContextMenu menu, Android.Views.View v, IContextMenuContextMenuInfo menuInfo)
        {
            try
            {
                base.OnCreateContextMenu(menu, v, menuInfo);
            }
            catch (Exception e)
            {

            }

        }

        /// <summary>
        /// The base handler is not called; instead the header's back arrow is clicked in code, and
        /// its handler from OnCreate calls Finish. If the arrow is not in the layout, pressing back
        /// does nothing.
        /// </summary>
        public override void OnBackPressed()
        {
            try
            {
                ImageView btnMenu = FindViewById<ImageView>(Resource.Id.idFlechaAtras);
                if (btnMenu != null)
                {
                    btnMenu.PerformClick();
                }
            }
            catch (Exception ee)
            {

            }
        }

        #region Configuracion Action Bar con Superior Nuevo v1.0.5
        /// <summary>
        /// Replaces the standard action bar content with the inflated cabecera_plantillaequipo
        /// header, showing titulo at 16 sp and hiding its save label and check icon. It runs only
        /// on SDK levels above 10, and any exception is caught and discarded so a header failure
        /// never stops the activity.
        /// </summary>
        public void configureActionBar(string titulo)
        {
            try
            {
                if (Convert.ToInt32(Build.VERSION.SdkInt) > 10)
                {
                    ActionBar ab = ActionBar;
                    ab.SetDisplayHomeAsUpEnabled(false);
                    ab.SetDisplayShowHomeEnabled(false);
                    ab.SetHomeButtonEnabled(false);
                    ab.SetDisplayShowTitleEnabled(false);
                    ab.SetDisplayUseLogoEnabled(false);
                    ab.SetDisplayShowCustomEnabled(true);
                    ab.SetDisplayOptions(ActionBarDisplayOptions.ShowCustom, ActionBarDisplayOptions.ShowCustom);
                    ab.SetBackgroundDrawable(Resources.GetDrawable(Resource.Drawable.cabecera_crearavisotablet));
                    Android.Views.View v = LayoutInflater.Inflate(Resource.Layout.cabecera_plantillaequipo, null);
                    TextView tvTitulo = (TextView)v.FindViewById(Resource.Id.idTituloEquipo);
                    tvTitulo.SetTextSize(Android.Util.ComplexUnitType.Sp, 16);
                    tvTitulo.Text = titulo;
                    ((TextView)v.FindViewById(Resource.Id.idTituloBtnGuardar)).Visibility = Android.Views.ViewStates.Invisible;
                    ((ImageView)v.FindViewById(Resource.Id.id_icono_comprobacion)).Visibility = Android.Views.ViewStates.Invisible;
                    ab.SetCustomView(v, new ActionBar.LayoutParams(-2, -2));
                    ab.Show();
                    // Above SDK level 19 the custom view's parent is cast to Toolbar and its
                    // content insets set to zero, so the header can start at the bar's left edge.
                    if (Convert.ToInt32(Build.VERSION.SdkInt) > 19)
                    {
                        var parent = (Android.Widget.Toolbar)v.Parent;
                        parent.SetContentInsetsAbsolute(0, 0);
                    }

                }
            }
            catch (Exception ee)
            {
            }
        }
        #endregion

        public override bool OnOptionsItemSelected(IMenuItem item)
        {
            switch (item.ItemId)
            {
                // The home item opens a confirmation dialog: Aceptar dismisses it, closes every
                // activity in this task with FinishAffinity and kills the current process, while
                // Cancelar only dismisses it. true is returned even when building the dialog
                // fails.
                case Resource.Id.idDefaultHome:
                    try
                    {
                        Android.App.Dialog dialogConfirmacion = new TelratorDialog(this, (int)TelratorDialog.TipoDialogo.Cualquiera);
                        dialogConfirmacion.SetTitle("Salir de Telrator");
                        dialogConfirmacion.SetCancelable(true);
                        dialogConfirmacion.SetContentView(Resource.Layout.dialogconfirmacion_mensajeaceptar);
                        TextView tvMensaje = (TextView)dialogConfirmacion.FindViewById(Resource.Id.id_mensajedialog);
                        tvMensaje.Text = "¿Seguro quiere salir de la aplicación?";
                        FlatUI.FlatButton fbtnAceptar = (FlatUI.FlatButton)dialogConfirmacion.FindViewById(Resource.Id.idbtnAceptar);
                        FlatUI.FlatButton fbtnCancelar = (FlatUI.FlatButton)dialogConfirmacion.FindViewById(Resource.Id.idbtnCancelar);
                        fbtnAceptar.Click += delegate
                        {
                            dialogConfirmacion.Dismiss();
                            FinishAffinity();
                            Android.OS.Process.KillProcess(Android.OS.Process.MyPid());
                        };
                        fbtnCancelar.Click += delegate
                        {
                            dialogConfirmacion.Dismiss();
                        };
                        dialogConfirmacion.Show();


                    }
                    catch (Exception e1)
                    {
                        Consola.MostrarError(e1.Message, e1.TargetSite.Name + " en " + e1.Source, "");
                    }
                    return true;
                default:
                    return base.OnOptionsItemSelected(item);
            }
        }

        /// <summary>
        /// Shows the selected context item's title in a short toast and returns true to mark the
        /// selection as handled.
        /// </summary>
        public override bool OnContextItemSelected(IMenuItem item)
        {
            Android.Widget.Toast.MakeText(this, item.TitleFormatted, ToastLength.Short).Show();
            return true;
        }

        /// <summary>
        /// Opens _pdffile in an external viewer only when the file exists: its file URI goes out
        /// with a view intent typed application/pdf and restricted to the package set below.
        /// NoHistory keeps that viewer out of the back stack once the user leaves it, and if no
        /// activity can take the intent, the exception from StartActivity is discarded.
        /// </summary>
        public void printPdfToCloud(string _pdffile)
        {
            try
            {
                if (System.IO.File.Exists(_pdffile))
                {
                    Android.Net.Uri uri = Android.Net.Uri.FromFile(new Java.IO.File(_pdffile));

                    Intent intent = new Intent("android.intent.action.VIEW");
                    intent.SetPackage("com.adobe.reader");
                    intent.SetDataAndType(uri, "application/pdf");
                    intent.SetFlags(ActivityFlags.NoHistory);


                    this.StartActivity(intent);
                }

            }
            catch (Exception e)
            {
            }

        }

        /// <summary>
        /// These fields are static, so every VerPdf instance shares them; bytes holds the PDF
        /// content last read by OnCreate.
        /// </summary>
        static Java.IO.File _dir;
        static Java.IO.File _file;
        static byte[] bytes;

        /// <summary>
        /// The parameter shadows the static bytes field. pdfView is recycled, then the builder
        /// chain configures the document from the given bytes and must end with Load for anything
        /// to be shown.
        /// </summary>
        private void DisplayFromBytes(byte[] bytes)
        {
            pdfView.Recycle();
            pdfView
                .FromBytes(bytes)
            .DefaultPage(1)
            .EnableAnnotationRendering(true)
            .Spacing(10)
            .Load();
        }



        /// <summary>
        /// Points the static _dir at a subfolder of the shared Pictures directory and creates it,
        /// with any missing parents, when it does not exist yet.
        /// </summary>
        void CreateDirectoryForPictures()
        {
            _dir = new Java.IO.File(
                Android.OS.Environment.GetExternalStoragePublicDirectory(
                    Android.OS.Environment.DirectoryPictures), "Telrator");
            if (!_dir.Exists())
            {
                _dir.Mkdirs();
            }
        }

        protected override async void OnCreate(Bundle bundle)
        {
            try
            {
                base.OnCreate(bundle);
                Consola.SetContext(this);

                EventHandler<Android.Runtime.RaiseThrowableEventArgs> handler = delegate (object sender, Android.Runtime.RaiseThrowableEventArgs args)
                {
                    if (args != null)
                    {
                        Consola.MostrarMensaje(args.Exception.Message, "");
                    }

                };
                AndroidEnvironment.UnhandledExceptionRaiser += handler;


                SetContentView(Resource.Layout.verpdf_layout);
                // Global.TouchIcon gives touch feedback on the back arrow and its click finishes
                // the activity; OnBackPressed reuses this click.
                View iFlechaAtras = (View)FindViewById<ImageView>(Resource.Id.idFlechaAtras);
                iFlechaAtras.Touch += Global.TouchIcon;
                iFlechaAtras.Click +=delegate(object sender,EventArgs e){
                    try
                    {
                        Finish();
                    }
                    catch (Exception e1)
                    {
                        Consola.MostrarError(e1.Message, e1.TargetSite.Name + " en " + e1.Source, "");
                    }



                };

                int IdEquipo = Intent.GetIntExtra("IdEquipo", 0);
                int idSeguimientoInterno = Intent.GetIntExtra("idSeguimientoInterno", 0);

                string FechaDesde = Intent.GetStringExtra("FechaDesde");
                string FechaHasta = Intent.GetStringExtra("FechaHasta");
                bool MostrarRevisiones = Intent.GetBooleanExtra("MostrarRevisiones", false);
                bool MostrarCorrectivos = Intent.GetBooleanExtra("MostrarCorrectivos", false);
                bool MostrarPeriodicas = Intent.GetBooleanExtra("MostrarPeriodicas", false);
                bool MostrarOperaciones = Intent.GetBooleanExtra("MostrarOperaciones", false);

                // PDFPath wins when present: its file is read from disk and the header gets the
                // centro title. Otherwise PDF must hold Base64 text; if it is null,
                // Convert.FromBase64String throws ArgumentNullException and control jumps to the
                // catch block.
                string PDF = Intent.GetStringExtra("PDF");
                string PDFPath = Intent.GetStringExtra("PDFPath");



                if (PDFPath != null)
                {
                    bytes = System.IO.File.ReadAllBytes(PDFPath);
                    configureActionBar("Hoja de vida de centro");
                }
                else
                {
                    bytes = System.Convert.FromBase64String(PDF);
                    configureActionBar("Hoja de vida de equipo");
                }



                LinearLayout MLayout = this.FindViewById<LinearLayout>(Resource.Id.presencial_linearlayout);

                // CreateTempFile gives a new, uniquely named file on every call using the prefix
                // and suffix shown; the bytes are written to it so the viewer can open the PDF by
                // file URI.
                File temporaryFile = File.CreateTempFile("pdf", "telrator");
                FileOutputStream Fow = new FileOutputStream(temporaryFile);
                Fow.Write(bytes);

                Android.Net.Uri documentUri = Android.Net.Uri.FromFile(temporaryFile);


                StartMuPDFActivity(documentUri);
            }
            catch (Exception e)
            {
                // An empty IdTecnico leads to recovery: the error is logged and registered, then
                // Global.RecargarRepositorioGeneral is awaited, and true just finishes this
                // activity. Otherwise memory is collected, the process recorded in
                // ProcesosRecogidaEntrega is killed when its id is set, and all activities are
                // finished before this process is killed. With IdTecnico set, the exception is
                // only registered.
                if (string.IsNullOrEmpty(GestorArchivos.IdTecnico))
                {
                    Datos.Consola.WriteLine($"Se detecto un cierre forzado de la app desde el SO por el error: {e.Message}");
                    Datos.Consola.WriteLine($"El detalle del error es el siguiente: {e.ToString()}");

                    Log.RegisterException(e);

                    // OnCreate is async void, so this await returns control to the framework
                    // before the reload result arrives.
                    if (await Global.RecargarRepositorioGeneral())
                    {
                        this.Finish();

                        return;
                    }

                    try
                    {
                        GC.Collect(GC.MaxGeneration, GCCollectionMode.Forced);
                        GC.GetTotalMemory(true);
                    }
                    catch (Exception ex2)
                    {
                    }
                    if (ProcesosRecogidaEntrega.IdProcesoRecogidaEntrega != null)
                    {
                        Android.OS.Process.KillProcess((int)ProcesosRecogidaEntrega.IdProcesoRecogidaEntrega);
                    }
                    FinishAffinity();
                    Android.OS.Process.KillProcess(Android.OS.Process.MyPid());
                }
                else
                {
                    Log.RegisterException(e);
                }
                
            }
        }

        /// <summary>
        /// Finish only schedules this instance to close, so the StartActivity that follows still
        /// launches a new instance of the same activity class, with no extras on its intent.
        /// </summary>
        void RestartActivity()
        {
            Finish();
            var intent = new Intent(this, this.Class);
            StartActivity(intent);
        }
    }
}
