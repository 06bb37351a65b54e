using System.Collections.Generic;

namespace Datos
{
    /// <summary>Objects a screen leaves for the next one under a key, held until replaced.</summary>
    public static class Base
    {
        private static readonly Dictionary<string, object> oObjetos = new Dictionary<string, object>();

        public static void StoreStrongObject(string pClave, object pObjeto)
        {
            lock (oObjetos) { oObjetos[pClave] = pObjeto; }
        }
    }
}
