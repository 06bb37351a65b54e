/*
 * Shows one work item (an intervention, incidence or revision) as four tab buttons over a shared
 * panel. The captions, layout ids and record ids all come from the intent extras the dashboard
 * sets. OnCreate reads those extras, loads the centre named by intIDCentro for the header, sizes
 * the buttons, records the first button's default text colour and loads the first tab. Each tab
 * click runs CargarVistaContenido, which highlights the button and swaps the panel's only child
 * for the inflated layout. It then refreshes the sync indicator and hands the new view, with the
 * parent and content ids, to CargadorFichas.
 */
using System;
using Android.App;
using Android.Content;
using Android.Graphics;
using Android.OS;
using Android.Util;
using Android.Views;
using Android.Widget;
using Negocio;  
using Entidades;

namespace aaaaaaaaaaaaaa
{
    [Activity(Label = "Intervencion")]
    public class MainTabs : TabActivity
    {
        private RelativeLayout panel_contenedor;
        private int intIdLayout;
        private int intIdLayoutBotonUno;
        private int intIdLayoutBotonDos;
        private int intIdLayoutBotonTres;
        private int intIdLayoutBotonCuatro;
        private int intTipoContenido;
        /// <summary>
        /// Default text colour of btnUno, captured in OnCreate and used by CambiarColorBoton to
        /// reset unselected tabs; it stays 0 if reading it fails.
        /// </summary>
        private int intColorSinPresionar = 0;
        private int intIDContenido = 0;
        /// <summary>
        /// Parent id from the intIDPadre extra; 0 when the caller sends none, as the intervention
        /// button does.
        /// </summary>
        private int intIDPadre = 0;
        private int intIDCentro = 0;
        private string strCodigoContenido = "";
        private string strLblCodigoContenido = "";
        private Button btnUno;
        private Button btnDos;
        private Button btnTres;
        private Button btnCuatro;
        private CentroNE oCentroNE = new CentroNE();
        private Centro oCentro;
        private int intCurrentLayout = 1;
        /// <summary>
        /// Last tab shown; set only after CargarVistaContenido completes without an exception.
        /// </summary>
        private Button CurrentButton;
        private string strBotonUnoText = "";
        private string strBotonDosText = "";
        private string strBotonTresText = "";
        private string strBotonCuatroText = "";
        private screen oScreen;

        /// <summary>
        /// Same truncating density read as the dashboard, so 2.75 gives 2.
        /// </summary>
        public int getDensity()
        {
            Display display = WindowManager.DefaultDisplay;
            DisplayMetrics outMetrics = new DisplayMetrics();
            display.GetMetrics(outMetrics);
            return (int)outMetrics.Density;
        }
        protected override void OnResume()
        {
            base.OnResume();
        }

        /// <summary>
        /// Removes the handler OnCreate adds, so the environment event stops referencing this
        /// activity.
        /// </summary>
        protected override void OnDestroy()
        {
            Android.Runtime.AndroidEnvironment.UnhandledExceptionRaiser -= AndroidEnvironment_UnhandledExceptionRaiser;
            base.OnDestroy();
        }

        protected override void OnCreate(Bundle bundle)
        {
            base.OnCreate(bundle);
            SetContentView(Resource.Layout.MainTabs);
            Consola.SetContext(this);
            oScreen = new screen();
            Android.Runtime.AndroidEnvironment.UnhandledExceptionRaiser += AndroidEnvironment_UnhandledExceptionRaiser;

            // Int extras default to 0, and string extras come back null when the caller omits
            // them.
            intTipoContenido = Intent.GetIntExtra("intTipoContenido", 0);
            intIDContenido = Intent.GetIntExtra("intIDContenido", 0);
            intIDPadre = Intent.GetIntExtra("intIDPadre", 0);
            strCodigoContenido = Intent.GetStringExtra("strCodigoContenido");
            strLblCodigoContenido = Intent.GetStringExtra("strLblCodigoContenido");
            intIDCentro = Intent.GetIntExtra("intIDCentro", 0);
            intIdLayoutBotonUno = Intent.GetIntExtra("intIdLayoutBotonUno", 0);
            intIdLayoutBotonDos = Intent.GetIntExtra("intIdLayoutBotonDos", 0);
            intIdLayoutBotonTres = Intent.GetIntExtra("intIdLayoutBotonTres", 0);
            intIdLayoutBotonCuatro = Intent.GetIntExtra("intIdLayoutBotonCuatro", 0);
            // The centre lookup runs before any view is touched; its Descripcion fills the header
            // zone label.
            oCentro = oCentroNE.GetByID(intIDCentro.ToString());
            strBotonUnoText = Intent.GetStringExtra("BotonUnoText");
            strBotonDosText = Intent.GetStringExtra("BotonDosText");
            strBotonTresText = Intent.GetStringExtra("BotonTresText");
            strBotonCuatroText = Intent.GetStringExtra("BotonCuatroText");
            btnUno = (Button)FindViewById(Resource.Id.btnUno);
            btnDos = (Button)FindViewById(Resource.Id.btnDos);
            btnTres = (Button)FindViewById(Resource.Id.btnTres);
            btnCuatro = (Button)FindViewById(Resource.Id.btnCuatro);
            panel_contenedor = (RelativeLayout)FindViewById(Resource.Id.panel_contenedor);

            TextView oTextView = (TextView)FindViewById(Resource.Id.lblIntervencionCabZona);
            oTextView.Text = oCentro.Descripcion;

            oTextView = (TextView)FindViewById(Resource.Id.lblIntervencionCabCodigoTitulo);
            oTextView.Text = strLblCodigoContenido;
            oTextView = (TextView)FindViewById(Resource.Id.lblIntervencionCabCodigo);
            oTextView.Text = strCodigoContenido;

            oTextView = (TextView)FindViewById(Resource.Id.lblFechaUltimoSync);
            oTextView.Text = "Ultima sincro: " + DataProvider.GetLastSincro().ToString();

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

            Button btnCerrar = (Button)FindViewById(Resource.Id.btnCerrarMainTab);

            // Sizes the four tab buttons and the close button through the screen helper before
            // their text is set.
            oScreen.Ajustar(btnUno, true);
            oScreen.Ajustar(btnDos, true);
            oScreen.Ajustar(btnTres, true);
            oScreen.Ajustar(btnCuatro, true);
            oScreen.Ajustar(btnCerrar, true);

            // Reads btnUno's colour before any tab is highlighted, so it holds the unselected
            // colour.
            try
            {
                Android.Content.Res.ColorStateList MyColorList = btnUno.TextColors;
                intColorSinPresionar = MyColorList.DefaultColor;
            }
            catch (Exception)
            {
                // ignored
            }
            btnUno.SetText(strBotonUnoText, TextView.BufferType.Normal);
            btnDos.SetText(strBotonDosText, TextView.BufferType.Normal);
            btnTres.SetText(strBotonTresText, TextView.BufferType.Normal);
            btnCuatro.SetText(strBotonCuatroText, TextView.BufferType.Normal);
            // A tab the caller gives no page (layout 0, as the revision's "Revisión Equipos") is not offered.
            if (intIdLayoutBotonDos == 0)
                btnDos.Visibility = ViewStates.Gone;

            // CurrentButton is still null in a newly created activity, so the first tab's layout
            // loads here.
            if (CurrentButton == null)
            {
                //Primera vez
                CargarVistaContenido(btnUno, intIdLayoutBotonUno);                
            }

            btnCerrar.Click += delegate (object a, EventArgs b)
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
            // Each tab click reloads its layout, even when that tab is already shown.
            btnUno.Click += delegate (object a, EventArgs b)
            {
                try
                {
                    CargarVistaContenido(btnUno, intIdLayoutBotonUno);
                }
                catch (Exception ex)
                {
                    Consola.MostrarError(ex.Message, ex.TargetSite.Name.ToString(), "");
                }
            };
            btnDos.Click += delegate (object a, EventArgs b)
            {
                try
                {
                    CargarVistaContenido(btnDos, intIdLayoutBotonDos);
                }
                catch (Exception ex)
                {
                    Consola.MostrarError(ex.Message, ex.TargetSite.Name.ToString(), "");
                }
            };
            btnTres.Click += delegate (object a, EventArgs b)
            {
                try
                {
                    CargarVistaContenido(btnTres, intIdLayoutBotonTres);
                }
                catch (Exception ex)
                {
                    Consola.MostrarError(ex.Message, ex.TargetSite.Name.ToString(), "");
                }
            };
            btnCuatro.Click += delegate (object a, EventArgs b)
            {
                try
                {
                    CargarVistaContenido(btnCuatro, intIdLayoutBotonCuatro);
                }
                catch (Exception ex)
                {
                    Consola.MostrarError(ex.Message, ex.TargetSite.Name.ToString(), "");
                }
            };
        }

        /// <summary>
        /// Resets all four tab texts to the captured default colour, then paints only the chosen
        /// one RGB 69, 128, 186.
        /// </summary>
        private void CambiarColorBoton(Button pBoton)
        {
            try
            {
                Color oColorBackManteo = new Color(intColorSinPresionar);

                btnUno.SetTextColor(oColorBackManteo);
                btnDos.SetTextColor(oColorBackManteo);
                btnTres.SetTextColor(oColorBackManteo);
                btnCuatro.SetTextColor(oColorBackManteo);

                Color oColorBack = new Color(69, 128, 186);
                pBoton.SetTextColor(oColorBack);                
            }
            catch (Exception ex)
            {
                Consola.MostrarError(ex.Message, ex.TargetSite.Name.ToString(), "");
            }
        }

        /// <summary>
        /// Returns without setting Handled, so the exception keeps its default handling.
        /// </summary>
        private void AndroidEnvironment_UnhandledExceptionRaiser(object sender, Android.Runtime.RaiseThrowableEventArgs e)
        {
            return;
        }

        /// <summary>
        /// Loads the layout pLayout into panel_contenedor as its only child. The colour change
        /// comes before inflating, so if inflating fails the new tab is highlighted while the old
        /// page stays. CurrentButton and intCurrentLayout change only after every step has
        /// succeeded.
        /// </summary>
        private void CargarVistaContenido(Button pBoton, int pLayout)
        {
            try
            {
                LayoutInflater oInflater = (LayoutInflater)base.GetSystemService(Context.LayoutInflaterService);

                CambiarColorBoton(pBoton);

                // Inflated without a parent; AddView below attaches it.
                View oNewView = oInflater.Inflate(pLayout, null);

                // Removes every existing child so the panel holds one page at a time.
                if (panel_contenedor.ChildCount > 0)
                {
                    panel_contenedor.RemoveViews(0, panel_contenedor.ChildCount);
                    panel_contenedor.RefreshDrawableState();
                }
                panel_contenedor.AddView(oNewView);

                // These lookups run after AddView, so a lblMensajeSincro inside the new page can
                // be found; the null checks cover pages without that label.
                if (Sincronizacion.SyncroServiceCliente.Desconectado)
                {
                    ImageView oImageView = (ImageView)FindViewById(Resource.Id.imageView1);
                    oImageView.SetImageResource(Resource.Drawable.puntorojo);
                    TextView lblMensajeSincro = (TextView)FindViewById(Resource.Id.lblMensajeSincro);
                    if(lblMensajeSincro != null)
                        lblMensajeSincro.Text = "No conectado a central";
                }
                else
                {
                    ImageView oImageView = (ImageView)FindViewById(Resource.Id.imageView1);
                    oImageView.SetImageResource(Resource.Drawable.puntoverde);
                    TextView lblMensajeSincro = (TextView)FindViewById(Resource.Id.lblMensajeSincro);
                    if(lblMensajeSincro != null)
                        lblMensajeSincro.Text = "Conectado a central";
                }

                // Passes the page, this activity, the layout id and the parent and content ids to
                // CargadorFichas; the instance is not stored.
                new CargadorFichas(oNewView, this, pLayout, intIDPadre, intIDContenido);

                CurrentButton = pBoton;
                intCurrentLayout = pLayout;
            }
            catch (Exception ex)
            {
                Consola.MostrarError(ex.Message, ex.TargetSite.Name.ToString(), "");
            }

        }
    }
}
