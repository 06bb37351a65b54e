/*
 * Shows error messages to the user as Android alert dialogs. SetContext must be called first with
 * a Context that can host a dialog; until then MostrarError does nothing.
 */
using Android.App;
using Android.Content;

namespace Negocio
{
    public static class Consola
    {
        private static Context _context;
        private static bool _enabled = true;
        public static bool Enabled
        {
            get { return _enabled; }
            set { _enabled = value; }
        }

        public static void SetContext(Context pContext)
        {
            _context = pContext;
        }

        public static void WriteLine(string pMensaje)
        {
        }

        /// <summary>
        /// The title is pTitulo when one is given, otherwise "Error en " followed by pMetodo. The
        /// Ok button only closes the dialog, and any failure while building or showing it is
        /// swallowed, so reporting an error never throws.
        /// </summary>
        public static void MostrarError(string pMensaje, string pMetodo, string pTitulo = "")
        {
            try
            {
                if (_context != null)
                {
                    AlertDialog.Builder builder = new AlertDialog.Builder(_context);
                    builder.SetMessage(pMensaje);
                    if (pTitulo != "")
                    {
                        builder.SetTitle(pTitulo);
                    }
                    else
                    {
                        builder.SetTitle("Error en " + pMetodo);
                    }
                    builder.SetPositiveButton("Ok", delegate (object sender, DialogClickEventArgs e)
                    {

                    });
                    builder.Show();
                }
            }
            catch { }
        }
    }
}
