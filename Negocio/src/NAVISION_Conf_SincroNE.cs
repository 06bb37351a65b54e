using System;
using System.Linq;
using Entidades;

namespace Negocio
{
    /// <summary>The sync settings kept among the app's system variables.</summary>
    public class NAVISION_Conf_SincroNE
    {
        /// <summary>Fills the list with the last sync's errors (DataProvider.ErrorSincro), one per line.</summary>
        public void ObtenerLstAccioneErrorSincronizacion(NAVISION_Conf_Sincro pConf)
        {
            pConf.lst_tipos_acciones_error = (DataProvider.ErrorSincro ?? "").Split('\n', StringSplitOptions.RemoveEmptyEntries).ToList();
        }
    }
}
