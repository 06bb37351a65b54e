using System;
using System.Data;
using Android.Views;

namespace aaaaaaaaaaaaaa
{
    /// <summary>
    /// What the attendance-report, work-time and intervention screens call on Global: the sync ids
    /// of the rows they save (Negocio.Global's), and the list and icon handlers.
    /// </summary>
    public static partial class Global
    {
        public static string GenerarIDSincroAlta(DataRow pFila)
        {
            return Negocio.Global.GenerarIDSincroAlta(pFila);
        }

        /// <summary>A modified row gets a new sync id on its first change since the last sync; the
        /// other arguments the screens pass change nothing in that.</summary>
        public static string GenerarIDSincroModificacion(DataRow pFila, bool pMarca = false, string pTexto = "")
        {
            return Negocio.Global.GenerarIDSincroModificacion(pFila);
        }

        public static DateTimeOffset? GetFechaUltimaSincronizacionZonaRevision()
        {
            return Negocio.Global.GetFechaUltimaSincronizacionZonaRevision();
        }

        /// <summary>Runs after a list's layout pass. Restores no scroll position.</summary>
        public static void OnGlobalLayoutWithPosition(object sender, EventArgs e) { }

        /// <summary>A pointer over an icon: it goes on to the icon, like a touch (TouchIcon).</summary>
        public static void HoverIcon(object sender, View.HoverEventArgs e)
        {
            e.Handled = false;
        }
    }
}
