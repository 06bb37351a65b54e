using System;
using Android.App;
using Android.Content;
using Android.Widget;

namespace aaaaaaaaaaaaaa
{
    /// <summary>
    /// The screens' messages: shown on the activity last given to SetContext (a dialog, or a toast
    /// when not asked for a dialog), always on the UI thread. The log goes to the data layer's.
    /// </summary>
    public static partial class Consola
    {
        static Context _context;

        /// <summary>The display density, read by the screens to scale text.</summary>
        public static float Density
        {
            get { return Application.Context.Resources.DisplayMetrics.Density; }
        }

        public static void SetContext(Context pContext)
        {
            _context = pContext;
            Negocio.Consola.SetContext(pContext);
        }

        public static void WriteLine(string pMensaje)
        {
            Datos.Consola.WriteLine(pMensaje);
        }

        public static void MostrarError(string pMensaje, string pMetodo = "", string pTitulo = "", string psOrigen = "")
        {
            WriteLine("Error en " + (psOrigen == "" ? "" : psOrigen + " ") + pMetodo + ": " + pMensaje);
            Negocio.Consola.MostrarError(pMensaje, pMetodo, pTitulo);
        }

        /// <summary>A message shown for a while (a toast of the given length), with its title
        /// first when there is one. The entry animation and the last three options, which callers
        /// not built yet pass, don't change how it shows here.</summary>
        public static void MostrarMensaje(string pMensaje, string pTitulo = "", int duracionMostrarMensaje = 0, bool animacionEntradaMensaje = false, bool pOpcion1 = false, bool pOpcion2 = false, bool pOpcion3 = false)
        {
            string texto = string.IsNullOrEmpty(pTitulo) ? pMensaje : pTitulo + ": " + pMensaje;
            Mostrar(c => Toast.MakeText(c, texto, duracionMostrarMensaje == (int)ToastLength.Long ? ToastLength.Long : ToastLength.Short).Show());
        }

        /// <summary>A dialog whose text holds links (Html.FromHtml).</summary>
        public static void MostrarMensajeUrl(Java.Lang.ICharSequence pMensaje, string pTitulo = "")
        {
            Mostrar(c =>
            {
                AlertDialog.Builder builder = new AlertDialog.Builder(c);
                builder.SetTitle(pTitulo);
                builder.SetMessage(pMensaje);
                builder.SetPositiveButton("Ok", delegate { });
                builder.Show();
            });
        }

        /// <summary>A long message, in a dialog (its text scrolls) with its title and an Ok button.</summary>
        public static void MostrarMensajeConScroll(string pMensaje, string pTitulo = "", int duracionMostrarMensaje = 0, bool animacionEntradaMensaje = false, bool pOpcion1 = false, bool pOpcion2 = false, bool pOpcion3 = false)
        {
            MostrarAlerta(pTitulo, pMensaje);
        }

        /// <summary>A dialog with a title, a message and an Ok button.</summary>
        public static void MostrarAlerta(string pTitulo, string pMensaje)
        {
            Mostrar(c => new AlertDialog.Builder(c).SetTitle(pTitulo).SetMessage(pMensaje).SetPositiveButton("Ok", delegate { }).Show());
        }

        static void Mostrar(Action<Context> pMostrar)
        {
            Context c = _context ?? Application.Context;
            Activity a = c as Activity;
            if (a != null)
                a.RunOnUiThread(() => pMostrar(c));
            else
                pMostrar(c);
        }
    }
}
