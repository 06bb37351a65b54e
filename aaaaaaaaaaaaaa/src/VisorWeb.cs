/*
 * Opens the URL from the url extra in a full-screen WebView under a custom header whose title
 * comes from the titulo extra. OnCreate wires the reload and back buttons, applies the WebView
 * settings, hands page progress to CustomWebChromeClient and file downloads to the system
 * DownloadManager, then builds the action bar from strTitulo. A failure during setup is handled as
 * in VerPdf: with an empty GestorArchivos.IdTecnico the app tries to reload shared data and
 * otherwise shuts itself down.
 */
using Android.App;
using Android.Content;
using Android.Content.Res;
using Android.Graphics;
using Android.OS;
using Android.Webkit;
using Android.Widget;
using Datos;
using FlatUI;
using System;
using Xamarin.Essentials;
using Android.Views;
using Android.Graphics.Drawables;

namespace aaaaaaaaaaaaaa
{

    /// <summary>
    /// AdjustPan pans the window when the soft keyboard opens instead of resizing it, and the
    /// listed configuration changes keep rotation from recreating the activity and reloading the
    /// page.
    /// </summary>
    [Activity(Label = "TELRATOR", WindowSoftInputMode = SoftInput.AdjustPan, ConfigurationChanges =Android.Content.PM.ConfigChanges.Orientation | Android.Content.PM.ConfigChanges.ScreenSize)]
    public class VisorWeb : Activity
    {
        /// <summary>
        /// strTitulo and url are filled from the intent in OnCreate; OnStart and configureActionBar
        /// read the title, and the reload button checks url.
        /// </summary>
        string strTitulo = "";
        string url = "";

        WebView visor;

        static bool cargando;

        protected override void OnActivityResult(int requestCode, Result resultCode, Intent data)
        {
            base.OnActivityResult(requestCode, resultCode, data);
        }

        protected override void OnDestroy()
        {

            try
            {
                // As in VerPdf, drawables are unbound before base.OnDestroy and a forced full
                // collection follows.
                UIHelper.UnbindDrawables(Window.DecorView);
                base.OnDestroy();
                System.GC.Collect(System.GC.MaxGeneration, System.GCCollectionMode.Forced);
                System.GC.GetTotalMemory(true);
            }
            catch (Exception e)
            {
            }
        }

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
        /// OnStart runs after OnCreate, so the Title set here is the titulo extra stored in
        /// strTitulo.
        /// </summary>
        protected override void OnStart()
        {
            try
            {
                // Set the title
                Title = strTitulo;

                // Call the base's method
                base.OnStart();
            }
            catch (Exception e)
            {
            }

        }
        protected override async void OnCreate(Bundle bundle)
        {
            // base.OnCreate sits outside the try, so an exception there never reaches the recovery
            // path below.
            base.OnCreate(bundle);

            try
            {
                // The full-screen flag is set before SetContentView, so the layout is inflated
                // into a window without the status bar.
                Window.SetFlags(WindowManagerFlags.Fullscreen, WindowManagerFlags.Fullscreen);

                SetContentView(Resource.Layout.visorweb_cabecera);
                Consola.SetContext(this);
                FlatUI.FlatUI.SetActivityTheme(this, FlatUI.FlatUI.GetTheme(Global.Theme));
                cargando = true;

                // The button held in iFlechaAtras is idRecargar and reloads the current page;
                // nothing happens unless both visor and url are set.
                FlatButton iFlechaAtras = (FlatButton)FindViewById(Resource.Id.idRecargar);
                iFlechaAtras.Click += delegate (object sender, EventArgs e)
                {
                    try
                    {
                        if (visor != null && url != null)
                        {
                            visor.Reload();
                        }


                    }
                    catch (Exception ee)
                    {

                    }
                };
                // idFlechaAtras closes the viewer with Finish.
                FlatButton iHome = (FlatButton)FindViewById(Resource.Id.idFlechaAtras);
                iHome.Click += delegate (object sender, EventArgs e)
                {
                    try
                    {
                        Finish();
                    }
                    catch (Exception e1)
                    {
                        Consola.MostrarError(e1.Message, e1.TargetSite.Name + " en " + e1.Source, "");
                    }



                };

                String urlm = Intent.GetStringExtra("url");
                String titulo = Intent.GetStringExtra("titulo");

                bool borrarcache = Intent.GetBooleanExtra("borrar_cache", true);


                url = urlm;
                Title = titulo;
                strTitulo = titulo;

                // Plain clients are set first so navigation stays inside this WebView; the chrome
                // client is replaced further down by CustomWebChromeClient.
                visor = FindViewById<WebView>(Resource.Id.web_visor);
                visor.SetWebViewClient(new WebViewClient());
                visor.SetWebChromeClient(new WebChromeClient());

                visor.LoadUrl(urlm);
                // The suffix is appended to the WebView's default user agent, so the server can
                // tell requests from this app apart.
                visor.Settings.UserAgentString = visor.Settings.UserAgentString + " (Telrator App)";
                visor.Settings.AllowFileAccess = true;
                visor.Settings.SavePassword = false;
                visor.Settings.SetSupportMultipleWindows(false);
                visor.Settings.SetAppCacheEnabled(true);
                // The application cache lives in a cache folder under the app's internal files
                // directory, capped at 5242880 bytes.
                visor.Settings.SetAppCachePath(string.Concat(this.ApplicationContext.FilesDir.AbsolutePath, "/cache"));
                visor.Settings.SetAppCacheMaxSize(5242880);
                visor.Settings.DatabaseEnabled = true;
                // Database and DOM storage together with JavaScript let the pages keep local data
                // and run scripts.
                visor.Settings.DomStorageEnabled = true;
                visor.Settings.LoadsImagesAutomatically = true;
                visor.Settings.JavaScriptEnabled = true;
                visor.Settings.BuiltInZoomControls = true;
                visor.Settings.SetSupportZoom(true);

                visor.ScrollBarStyle = ScrollbarStyles.OutsideOverlay;
                visor.ScrollbarFadingEnabled = false;
                // UseWideViewPort with LoadWithOverviewMode lays the page out at its viewport
                // width and zooms out so the whole width fits the screen at first.
                visor.Settings.UseWideViewPort = true;
                visor.Settings.LoadWithOverviewMode = true;




                // Downloads started by a page go to MWebview_Download; without this listener the
                // WebView would not act on them.
                visor.Download += MWebview_Download;

                // The last chrome client set wins, so this replaces the one above and page
                // progress drives the UIHelper dialog.
                visor.SetWebChromeClient(new CustomWebChromeClient(this));

                // SDK level 19 and above draws the WebView in a hardware layer, while older levels
                // use a software layer.
                if ((int)Android.OS.Build.VERSION.SdkInt >= 19)
                {
                    visor.SetLayerType(Android.Views.LayerType.Hardware, null);
                }
                else
                {
                    visor.SetLayerType(Android.Views.LayerType.Software, null);
                }
                // Called last, once strTitulo is set, because the header shows that title.
                configureActionBar();
            }
            catch (Exception e)
            {
                // Same recovery as VerPdf.OnCreate: with IdTecnico empty the error is logged and
                // the shared repository reloaded, finishing only this activity on success;
                // otherwise all activities are finished and the recorded process and this process
                // are killed. With IdTecnico set the exception is only registered.
                if (string.IsNullOrEmpty(GestorArchivos.IdTecnico))
                {
                    Datos.Consola.WriteLine($"Se detecto un cierre forzado de la app desde el SO por el error: {e.Message}");
                    Datos.Consola.WriteLine($"El detalle del error es el siguiente: {e.ToString()}");

                    Log.RegisterException(e);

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
        /// Turns a WebView download into a DownloadManager request. The URL's cookies from
        /// CookieManager and the page's user agent are forwarded as headers so the server sees the
        /// same session, and the file is saved to the public Downloads folder under the fixed name
        /// AlbaranVentas.pdf, whatever the URL or MIME type. A toast reports the start, and any
        /// exception is discarded without a message.
        /// </summary>
        private void MWebview_Download(object sender, DownloadEventArgs e)
        {

            try
            {

                var url = e.Url;

                var request = new Android.App.DownloadManager.Request(Android.Net.Uri.Parse(url));
                var pdf = Android.Net.Uri.Parse(url);

                string Nombre = "AlbaranVentas.pdf";

                request.SetMimeType(e.Mimetype);

                string cookies = Android.Webkit.CookieManager.Instance.GetCookie(url);
                request.AddRequestHeader("cookie", cookies);

                request.AddRequestHeader("User-Agent", e.UserAgent);
                request.SetDescription("Descargando documento...");
                request.SetTitle(Nombre);
                //Use the media scanner to detect the file and add it to the list of downloads in the system downloads.
                //Usa el escaner de medios para detectar el archivo y agregarlo a la lista de las descargas del sistema
                request.AllowScanningByMediaScanner();

                // Save the download in the default download folder with DownloadManager
                //Guardar la descarga en la carpeta predeterminada de descargas con DownloadManager
                request.SetDestinationInExternalPublicDir(Android.OS.Environment.DirectoryDownloads, Nombre);



                // Get download service
                //Obtener el servicio de descarga
                var downloadManager = (Android.App.DownloadManager)GetSystemService(Context.DownloadService);
                // Save the request in the download manager
                //Guardar la petición en el administrador de descargas
                long downloadId = downloadManager.Enqueue(request);
                Toast.MakeText(ApplicationContext, "Descargando documento...", ToastLength.Long).Show();
            }
            catch (Exception ex)
            {

            }

        }

        #region Configuracion Action Bar con Superior Nuevo v1.0.5
        /// <summary>
        /// Builds the same custom header as VerPdf.configureActionBar, titled with strTitulo, and
        /// on SDK levels above 19 clears the parent Toolbar's insets. Exceptions are written to
        /// Consola, and apart from showing the custom view, no display options are set explicitly.
        /// </summary>
        public void configureActionBar()
        {
            if (Convert.ToInt32(Build.VERSION.SdkInt) > 10)
            {
                try
                {
                    ActionBar ab = ActionBar;
                    ab.SetDisplayHomeAsUpEnabled(false);
                    ab.SetDisplayShowHomeEnabled(false);
                    ab.SetHomeButtonEnabled(false);
                    ab.SetDisplayShowTitleEnabled(false);
                    ab.SetDisplayShowCustomEnabled(true);

                    ab.SetBackgroundDrawable(Resources.GetDrawable(Resource.Drawable.cabecera_crearavisotablet));
                    Android.Views.View v = LayoutInflater.Inflate(Resource.Layout.cabecera_plantillaequipo, null);
                    TextView tvTitulo = (TextView)v.FindViewById(Resource.Id.idTituloEquipo);
                    tvTitulo.SetTextSize(Android.Util.ComplexUnitType.Sp, 16);
                    tvTitulo.Text = strTitulo;
                    ((TextView)v.FindViewById(Resource.Id.idTituloBtnGuardar)).Visibility = Android.Views.ViewStates.Invisible;
                    ((ImageView)v.FindViewById(Resource.Id.id_icono_comprobacion)).Visibility = Android.Views.ViewStates.Invisible;
                    // -2 means wrap content for both width and height.
                    ab.SetCustomView(v, new ActionBar.LayoutParams(-2, -2));
                    ab.Show();
                    if (Convert.ToInt32(Build.VERSION.SdkInt) > 19)
                    {
                        var parent = (Android.Widget.Toolbar)v.Parent;
                        parent.SetContentInsetsAbsolute(0, 0);
                    }

                }
                catch (Exception ee)
                {
                    Datos.Consola.WriteLine(ee.Message);
                }
            }
        }
        #endregion
    }
}
