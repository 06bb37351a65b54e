using System;
using System.Collections.Generic;
using System.Data;
using Android.App;
using Android.OS;
using Android.Views;
using Android.Widget;
using Negocio;

namespace aaaaaaaaaaaaaa
{
    /// <summary>
    /// Tab screen of a notice: the caller sends its id (intIDContenido) and code label; the tab
    /// buttons show, through CargadorFichas on one FichasAvisos form per notice, its data, its
    /// activities, its messages, its documents and its preview. A tab whose button layout the
    /// caller did not send (intIdLayoutBoton...) is hidden. A notice pre-closed, closed or dismissed
    /// opens locked (read-only). The header shows the notice's centre, the last sync and the connection.
    /// </summary>
    [Activity(Label = "Avisos")]
    public class MainTabsAvisos : Activity
    {
        public static int intCurrentLayout;
        public static Button CurrentButton;

        private readonly Dictionary<string, FichasAvisos> oDicFichas = new Dictionary<string, FichasAvisos>();
        private readonly Dictionary<Button, int> oPaginaBoton = new Dictionary<Button, int>();
        private RelativeLayout panel_contenedor;
        private int intIDContenido;
        private bool bBloqueado;

        protected override void OnCreate(Bundle bundle)
        {
            base.OnCreate(bundle);
            SetContentView(Resource.Layout.MainTabs);
            Consola.SetContext(this);

            intIDContenido = Intent.GetIntExtra("intIDContenido", 0);
            panel_contenedor = (RelativeLayout)FindViewById(Resource.Id.panel_contenedor);
            ((TextView)FindViewById(Resource.Id.lblIntervencionCabCodigoTitulo)).Text = Intent.GetStringExtra("strLblCodigoContenido");

            DataRow drAviso = new AvisoNE().GetAviso(intIDContenido);
            if (drAviso != null)
            {
                ((TextView)FindViewById(Resource.Id.lblIntervencionCabCodigo)).Text = drAviso.Field<string>("Codigo");
                bBloqueado = drAviso["IdObjEstadoAviso"] != DBNull.Value && drAviso.Field<int>("IdObjEstadoAviso") >= (int)AvisoNE.EstadoAviso.PreCerrado;
                Entidades.Centro oCentro = new CentroNE().GetByID(drAviso.Field<int>("IdObjCentro").ToString());
                if (oCentro != null)
                    ((TextView)FindViewById(Resource.Id.lblIntervencionCabZona)).Text = oCentro.Descripcion;
            }
            ((TextView)FindViewById(Resource.Id.lblFechaUltimoSync)).Text = "Ultima sincro: " + DataProvider.GetLastSincro().ToString();
            ((ImageView)FindViewById(Resource.Id.imageView1)).SetImageResource(Sincronizacion.SyncroServiceCliente.Desconectado ? Resource.Drawable.puntorojo : Resource.Drawable.puntoverde);

            Button btnUno = (Button)FindViewById(Resource.Id.btnUno);
            Pestana(btnUno, "intIdLayoutBotonUno", Resource.String.aviso_tab_datos, Resource.Layout.Avisos_DatosAvisos);
            Pestana((Button)FindViewById(Resource.Id.btnDos), "intIdLayoutBotonDos", Resource.String.aviso_tab_actividades, Resource.Layout.Avisos_Actividades);
            Pestana((Button)FindViewById(Resource.Id.btnTres), "intIdLayoutBotonTres", Resource.String.aviso_tab_mensajes, Resource.Layout.Avisos_Mensajes);
            Pestana((Button)FindViewById(Resource.Id.btnCuatro), "intIdLayoutBotonCuatro", Resource.String.aviso_tab_documentos, Resource.Layout.Avisos_Documentos);
            // The layout has four tab buttons: the fifth (the preview) is added next to them.
            Button btnCuatro = (Button)FindViewById(Resource.Id.btnCuatro);
            Button btnCinco = new Button(this) { Id = Resource.Id.btnCinco };
            ViewGroup oBotones = (ViewGroup)btnCuatro.Parent;
            oBotones.AddView(btnCinco, oBotones.IndexOfChild(btnCuatro) + 1);
            Pestana(btnCinco, "intIdLayoutBotonCinco", Resource.String.aviso_tab_vista_previa, Resource.Layout.RevisionWordPdf);

            ((Button)FindViewById(Resource.Id.btnCerrarMainTab)).Click += (a, b) => Finish();

            // Each notice opens on its first page, whichever screen opened it.
            CargarVistaContenido(btnUno);
        }

        private void Pestana(Button oBoton, string pExtra, int pTexto, int pPagina)
        {
            oBoton.Text = GetString(pTexto);
            if (Intent.GetIntExtra(pExtra, 0) == 0)
            {
                oBoton.Visibility = ViewStates.Gone;
                return;
            }
            oPaginaBoton[oBoton] = pPagina;
            oBoton.Click += (a, b) => CargarVistaContenido((Button)a);
        }

        /// <summary>Replaces the panel with the page of the chosen tab and lets CargadorFichas fill it.</summary>
        public void CargarVistaContenido(Button pBoton)
        {
            try
            {
                int intPagina = oPaginaBoton[pBoton];
                View oNewView = LayoutInflater.Inflate(intPagina, null);
                panel_contenedor.RemoveAllViews();
                panel_contenedor.AddView(oNewView);
                foreach (var oBoton in oPaginaBoton.Keys)
                    oBoton.Activated = oBoton == pBoton;
                CurrentButton = pBoton;
                intCurrentLayout = intPagina;
                new CargadorFichas(oNewView, this, intPagina, 0, intIDContenido, null, oDicFichas, null, null, bBloqueado);
            }
            catch (Exception ex)
            {
                Consola.MostrarError(ex.Message, ex.TargetSite.Name.ToString(), "");
            }
        }
    }
}
