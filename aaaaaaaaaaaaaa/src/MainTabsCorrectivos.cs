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

namespace aaaaaaaaaaaaaa
{
    /// <summary>A loaded tab of MainTabsCorrectivos: its page.</summary>
    public class TabInfo
    {
        public View View;
    }

    /// <summary>
    /// Tab screen of a corrective action (or installation): the caller sends the order id
    /// (intIDContenido, 0 for a new one), its code label and the layouts of the tab buttons; each tab
    /// loads its page through CargadorFichas, on one FichasCorrectivo form per order.
    /// </summary>
    [Activity(Label = "Acciones Correctivas")]
    public class MainTabsCorrectivos : Activity
    {
        /// <summary>The client or centre a new order starts from (TipoDato 1: centre and client).</summary>
        public class DatosMostrar
        {
            public int TipoDato;
            public string IdObjCentro = "0";
            public string IdObjCliente = "0";
            /// <summary>The order shown (the screen's intIDContenido, kept by UpdateID).</summary>
            public int IdPrincipal;
        }

        public static int intCurrentLayout;
        public static Button CurrentButton;
        public static TextView txtEstado;

        public AccionCorrectivaNE oAccionCorrectivaNE = new AccionCorrectivaNE();
        public RevisionPlanificadaTecnicoNE oRevisionPlanificadaTecnicoNE = new RevisionPlanificadaTecnicoNE();
        public TecnicoNE oTecnicoNE = new TecnicoNE();
        public GrupoTecnicoNE oGrupoTecnicoNE = new GrupoTecnicoNE();
        public CentroNE oCentroNE = new CentroNE();
        public ZonaNE oZonaNE = new ZonaNE();
        public SeveridadNE oSeveridadNE = new SeveridadNE();
        public Tecnico oTecnico;
        public DatosMostrar datosMostrar = new DatosMostrar();
        public Dictionary<string, TabInfo> mapTabInfo = new Dictionary<string, TabInfo>();
        public Button btnUno, btnDos, btnTres, btnCuatro, btnCinco, btnSeis;
        public View barra1, barra2;
        public TextView txtTecnico;
        public bool bEstoyCargandoDatos;
        public bool bHayInternet;
        public bool userIsInteracting;
        public string sMensajeRiesgo = "";
        public int iPosicionActual;

        private readonly Dictionary<string, FichasCorrectivo> oDicFichas = new Dictionary<string, FichasCorrectivo>();
        private RelativeLayout panel_contenedor;
        private int intIDContenido;
        private readonly Dictionary<Button, int> oLayoutBoton = new Dictionary<Button, int>();

        protected override void OnCreate(Bundle bundle)
        {
            base.OnCreate(bundle);
            SetContentView(Resource.Layout.MainTabsCorrectivos);
            Consola.SetContext(this);

            intIDContenido = Intent.GetIntExtra("intIDContenido", 0);
            datosMostrar.IdPrincipal = intIDContenido;
            oTecnico = oTecnicoNE.GetByID(DataProvider.IdObjTecnico.ToString());
            bHayInternet = !Sincronizacion.SyncroServiceCliente.Desconectado;

            btnUno = (Button)FindViewById(Resource.Id.btnUno);
            btnDos = (Button)FindViewById(Resource.Id.btnDos);
            btnTres = (Button)FindViewById(Resource.Id.btnTres);
            btnCuatro = (Button)FindViewById(Resource.Id.btnCuatro);
            btnCinco = (Button)FindViewById(Resource.Id.btnCinco);
            btnSeis = (Button)FindViewById(Resource.Id.btnSeis);
            panel_contenedor = (RelativeLayout)FindViewById(Resource.Id.panel_contenedor);
            txtEstado = (TextView)FindViewById(Resource.Id.txtEstado);
            txtTecnico = (TextView)FindViewById(Resource.Id.txtTecnico);
            ((TextView)FindViewById(Resource.Id.lblIntervencionCabCodigoTitulo)).Text = Intent.GetStringExtra("strLblCodigoContenido");

            // The extras name the tab buttons' layouts (the caller sends none for the general tab,
            // only its image); each tab shows its page.
            Pestana(btnUno, "Equipos", Resource.Layout.Correctivos_Equipos);
            Pestana(btnDos, "Datos", Resource.Layout.Correctivos_Datos);
            Pestana(btnTres, "Materiales", Resource.Layout.Correctivos_MaterialesPrevision);
            Pestana(btnCuatro, "Tiempos", Resource.Layout.Correctivos_Tiempos);
            // The callers also send the images (button five) and signature (button six) tabs.
            Pestana(btnCinco, "Imágenes", Resource.Layout.Correctivos_Documentos);
            Pestana(btnSeis, "Cierre", Resource.Layout.Correctivos_Cierre);

            ((Button)FindViewById(Resource.Id.btnCerrarMainTab)).Click += (a, b) => Finish();

            if (CurrentButton == null)
                CargarVistaContenido(btnDos, oLayoutBoton[btnDos]);
        }

        /// <summary>Tells the list the order was opened from (request 1000) that it was opened new:
        /// "actualizar" with "nuevo" loads the list again.</summary>
        public override void Finish()
        {
            if (Intent.GetIntExtra("intIDContenido", 0) == 0)
                SetResult(Result.Ok, new Intent("actualizar").PutExtra("nuevo", true).PutExtra("ID", intIDContenido));
            base.Finish();
        }

        private void Pestana(Button pBoton, string pTitulo, int pPagina)
        {
            pBoton.Text = pTitulo;
            oLayoutBoton[pBoton] = pPagina;
            pBoton.Click += (a, b) => CargarVistaContenido(pBoton, pPagina);
        }

        /// <summary>
        /// Replaces the panel with the layout of the chosen tab and lets CargadorFichas fill it; with
        /// pRecargar the page before is handed over so typed text is kept.
        /// </summary>
        public void CargarVistaContenido(Button pBoton, int pLayout, bool pRecargar = false, bool pBloqueado = false)
        {
            try
            {
                View oVistaAnterior = pRecargar && panel_contenedor.ChildCount > 0 ? panel_contenedor.GetChildAt(0) : null;
                View oNewView = LayoutInflater.Inflate(pLayout, null);
                panel_contenedor.RemoveAllViews();
                panel_contenedor.AddView(oNewView);
                foreach (var oBoton in oLayoutBoton.Keys)
                    oBoton.Activated = oBoton == pBoton;

                CurrentButton = pBoton;
                intCurrentLayout = pLayout;
                mapTabInfo[sTabActual()] = new TabInfo { View = oNewView };
                new CargadorFichas(oNewView, this, pLayout, 0, intIDContenido, oDicFichas, null, oVistaAnterior, null, pBloqueado);
            }
            catch (Exception ex)
            {
                Consola.MostrarError(ex.Message, ex.TargetSite.Name.ToString(), "");
            }
        }

        /// <summary>The title of the tab on screen.</summary>
        public string sTabActual()
        {
            return CurrentButton == null ? "" : CurrentButton.Text;
        }

        /// <summary>Loads the tabs again from the first one (after the order was saved).</summary>
        public void InitializeTabs()
        {
            mapTabInfo.Clear();
            CargarVistaContenido(btnUno, oLayoutBoton[btnUno]);
        }

        /// <summary>Paints the page (color -1 keeps white) and sets its height; pVisible shows it.</summary>
        public void UpdateBackground(View pView, int pColor, int pAlto, bool pVisible)
        {
            pView.SetBackgroundColor(pColor == -1 ? Color.White : new Color(pColor));
            pView.LayoutParameters = new ViewGroup.LayoutParams(ViewGroup.LayoutParams.MatchParent, pAlto);
            pView.Visibility = pVisible ? ViewStates.Visible : pView.Visibility;
        }

        public void SetFondoBlanco(View pView)
        {
            pView?.SetBackgroundColor(Color.White);
        }

        /// <summary>A new order got its id on its first save: its form is kept under that id.</summary>
        public void UpdateID(int pID)
        {
            if (oDicFichas.TryGetValue(intIDContenido.ToString(), out var oFicha))
            {
                oDicFichas.Remove(intIDContenido.ToString());
                oDicFichas[pID.ToString()] = oFicha;
            }
            intIDContenido = pID;
            datosMostrar.IdPrincipal = pID;
        }

        /// <summary>
        /// The results the order's pages wait for: the equipment picked (1100) or added and changed
        /// (1030) shows the equipment page again; the photo taken for the order
        /// (IMAGEN_ACCION_CORRECTIVA_CAMARA, in Foto.RutaCaptura) is stored by its form.
        /// </summary>
        protected override void OnActivityResult(int requestCode, Result resultCode, Intent data)
        {
            base.OnActivityResult(requestCode, resultCode, data);
            if (resultCode != Result.Ok)
                return;
            if (requestCode == 1100 || requestCode == 1030)
                CargarVistaContenido(btnUno, oLayoutBoton[btnUno]);
            else if (requestCode == Constantes.IMAGEN_ACCION_CORRECTIVA_CAMARA && oDicFichas.TryGetValue(intIDContenido.ToString(), out var oFicha))
            {
                Dialog oDialogo = null;
                oFicha.GuardarFoto(new Plugin.Media.Abstractions.MediaFile(Foto.RutaCaptura), 0, intIDContenido, requestCode, ref oDialogo);
            }
        }

        /// <summary>Shows the centre's risk message (sMensajeRiesgo) to the technician.</summary>
        public void ObtenerInformacionCentroClave()
        {
            Consola.MostrarMensaje(sMensajeRiesgo.Trim(), "Telrator");
        }
    }
}
