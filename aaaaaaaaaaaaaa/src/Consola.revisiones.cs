namespace aaaaaaaaaaaaaa
{
    /// <summary>What the revision screens call on Consola.</summary>
    public static partial class Consola
    {
        /// <summary>The message with the title held by the string resource pTitulo.</summary>
        public static void MostrarMensaje(string pMensaje, int pTitulo)
        {
            MostrarMensaje(pMensaje, Android.App.Application.Context.GetString(pTitulo));
        }

        /// <summary>A sync error: its detail, under pTitulo.</summary>
        public static void MostrarMensaje(Sincronizacion.Model.Sincro.CErr pError, string pTitulo, int duracionMostrarMensaje, bool animacionEntradaMensaje)
        {
            MostrarMensaje(pError.StackTrace, pTitulo, duracionMostrarMensaje, animacionEntradaMensaje);
        }

        /// <summary>Shows the errors the last sync left (DataProvider.ErrorSincro), if any; the two flags don't change that here.</summary>
        public static void ComprobarSincro(bool pFlag1, bool pFlag2)
        {
            if (!string.IsNullOrEmpty(DataProvider.ErrorSincro))
                MostrarMensaje(DataProvider.ErrorSincro, "Sincronizacion");
        }
    }
}
