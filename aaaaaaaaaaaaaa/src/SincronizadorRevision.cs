using System.Threading.Tasks;

namespace aaaaaaaaaaaaaa
{
    /// <summary>Sends the revisions' pending data to the server (Negocio.Global.EnviarDatosRevisiones). The numbers and
    /// flags callers pass tune how a phone schedules it; they don't change what is sent here.</summary>
    public static class SincronizadorRevision
    {
        public static bool Sincronizar(decimal p1, bool pSeCierraRevision, bool pSoloCamposModificados, int p4, bool p5, decimal p6, bool p7)
        {
            string mensaje = "", mensajePrivolor = "";
            return Negocio.Global.EnviarDatosRevisiones(ref mensaje, ref mensajePrivolor);
        }

        public static Task<bool> SincronizarAsincrono(bool pSeCierraRevision, bool pSoloCamposModificados, bool p3, bool p4)
        {
            return Task.Run(() => Sincronizar(0, pSeCierraRevision, pSoloCamposModificados, 0, p3, 0, p4));
        }
    }
}
