using System;
using Android.App;

namespace aaaaaaaaaaaaaa
{
    public static partial class Consola
    {
        /// <summary>
        /// A message with one button, which runs pAccion (with true); without pDialogo it is only
        /// shown as MostrarMensaje shows it.
        /// </summary>
        public static void MostrarMensajeBoton1(string pMensaje, string pTitulo, int pDuracion, bool pDialogo, string pTextoBoton, Action<bool> pAccion)
        {
            if (!pDialogo)
            {
                MostrarMensaje(pMensaje, pTitulo, pDuracion);
                return;
            }
            Mostrar(c => new AlertDialog.Builder(c).SetTitle(pTitulo).SetMessage(pMensaje)
                .SetPositiveButton(pTextoBoton, delegate { pAccion(true); }).Show());
        }
    }
}
