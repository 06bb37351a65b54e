/*
 * Shows a progress dialog through UIHelper while a WebView loads a page: the first progress
 * callback of a load opens it, titled with the view's Tag, later callbacks advance it, and
 * reaching 100 closes it and rearms the next load.
 */
using System;
using Android.Webkit;
using Android.Views;
using Android.App;

namespace aaaaaaaaaaaaaa
{
    public class CustomWebChromeClient : WebChromeClient
    {
        private Activity _context;

        private ProgressDialog mProgress;

        private bool iniciado;

        public CustomWebChromeClient(Activity context)
        {
            _context = context;
        }

        public override void OnProgressChanged(WebView view, int newProgress)
        {
            base.OnProgressChanged(view, newProgress);

            try
            {
                string tag = "Cargando...";
                if(view.Tag != null)
                {
                    tag = (string)view.Tag;
                }

                // iniciado keeps the dialog from being created again on every callback; it is
                // cleared at 100 so the next page load opens a fresh one.
                if (iniciado == false)
                {
                    iniciado = true;
                    UIHelper.CrearProgressBar(tag, "Por favor espere", 100, false, false, "Ocultar");
                }

                if (newProgress == 100)
                {
                    UIHelper.FinalizarProgressBar();
                    iniciado = false;
                    
                }
                else
                {
                    UIHelper.AvanzarProgressBar();
                }
            }
            catch(Exception ee)
            {

            }
        }
    }
}
