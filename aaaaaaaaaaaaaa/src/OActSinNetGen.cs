using System.Collections.Generic;
using System.Threading.Tasks;
using Android.App;
using Entidades;
using Negocio;

namespace aaaaaaaaaaaaaa
{
    /// <summary>
    /// The inspection service's part of a full sync (privoLor): the server passes the local
    /// changes on and answers with that service's message, which is shown when there is one.
    /// </summary>
    public static class OActSinNetGen
    {
        public static Task ActualizarTodoPrivolor(bool pSincroAutomatica, ConfigApp pConfig, Activity pActivity, Dictionary<string, int> oEstadosRevisionAnterior = null)
        {
            return Task.Run(() =>
            {
                if (pConfig == null || pConfig.SyncroprivoLor != 1)
                    return;
                string mensaje = "", mensajeprivoLor = "";
                double porc = 0;
                DataProvider.UpdateGeneral(false, ref porc, ref mensaje, ref mensajeprivoLor);
                if (!string.IsNullOrEmpty(mensajeprivoLor) && !pSincroAutomatica)
                    Consola.MostrarMensaje(mensajeprivoLor);
            });
        }
    }
}
