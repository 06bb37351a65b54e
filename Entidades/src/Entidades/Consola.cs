/*
 * Offers a static Enabled switch, true by default and checked by WriteLine, and a TipoMensaje enum
 * (INFO = 0, ERROR = 1). #define TRACE affects this file only.
 */
#define TRACE





namespace Entidades
{
    public static class Consola
    {
        /// <summary>What kind of message is shown.</summary>
        public enum TipoMensaje { INFO = 0, ERROR = 1 }

        private static bool _enabled = true;



        public static bool Enabled
        {
            get
            {
                return _enabled;
            }
            set
            {
                _enabled = value;
            }
        }
        public static void WriteLine(string pMensaje)
        {
            if (Enabled)
            {
            }
        }
    }
}
