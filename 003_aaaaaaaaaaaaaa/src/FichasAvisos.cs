using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using Android.App;
using Android.Views;
using Android.Webkit;
using Android.Widget;
using Negocio;

namespace aaaaaaaaaaaaaa
{
    /// <summary>
    /// The pages of a notice (Aviso) in MainTabsAvisos, filled by CargadorFichas: its data, its
    /// activities, its messages, its documents, and a preview of it in the page's web view. Each
    /// list is added to the page that was inflated for it.
    /// </summary>
    public class FichasAvisos
    {
        public static View oView;
        private Activity oActivity;
        private int IDLayout;
        private int IDPrincipal;
        private bool bBloqueado;
        private AvisoNE oAvisoNE = new AvisoNE();

        public FichasAvisos(View pView, Activity pActivity, int pIdLayout, int pIDPrincipal, bool pBloqueado)
        {
            oView = pView;
            oActivity = pActivity;
            IDLayout = pIdLayout;
            IDPrincipal = pIDPrincipal;
            bBloqueado = pBloqueado;
        }

        public void CargarFichaDatosAvisos()
        {
            DataRow drAviso = oAvisoNE.GetAviso(IDPrincipal);
            Mostrar(drAviso == null ? new List<DataRow>() : new List<DataRow> { drAviso }, "Codigo", "FechaRegistro", "Descripcion");
        }

        public void CargarFichaActividades() => Mostrar(oAvisoNE.GetAvisoActividades(IDPrincipal), "fecha", "nombre", "descripcion");

        public void CargarFichaMensajes() => Mostrar(oAvisoNE.GetAvisoMensajes(IDPrincipal), "fecha", "nombre", "descripcion");

        public void CargarFichaDocumentos() => Mostrar(oAvisoNE.GetAvisoDocumentos(IDPrincipal), "fecha", "observacion");

        /// <summary>The notice as a page: its code, description and activities.</summary>
        public void CargarVisorWeb()
        {
            DataRow drAviso = oAvisoNE.GetAviso(IDPrincipal);
            if (drAviso == null) return;
            string strHtml = "<h3>" + drAviso["Codigo"] + "</h3><p>" + drAviso["Descripcion"] + "</p><ul>"
                + string.Concat(oAvisoNE.GetAvisoActividades(IDPrincipal).Select(a => "<li>" + a["fecha"] + " " + a["nombre"] + ": " + a["descripcion"] + "</li>")) + "</ul>";
            oView.FindViewById<WebView>(Resource.Id.webView).LoadData(strHtml, "text/html", "UTF-8");
        }

        private void Mostrar(List<DataRow> pFilas, params string[] pColumnas)
        {
            var oAdapter = new GeneralListViewAdapter<DataRow>(oActivity, oActivity, pColumnas.ToList(), "", "", "", pFilas, false, pColumnas.ToList());
            oAdapter.Editable = false;
            ((ViewGroup)oView).AddView(new ListView(oActivity) { Adapter = oAdapter });
        }
    }
}
