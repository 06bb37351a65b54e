namespace aaaaaaaaaaaaaa
{
    /// <summary>The message calls the corrective-action screens make.</summary>
    public static partial class Consola
    {
        /// <summary>A message of the given kind (its value is passed on as the display length, as FichasIncidencia does).</summary>
        public static void MostrarMensaje(string pMensaje, string pTitulo, Entidades.Consola.TipoMensaje pTipo)
        {
            MostrarMensaje(pMensaje, pTitulo, (int)pTipo);
        }

        /// <summary>A message with a link, with MostrarMensaje's display options (the link message shows as MostrarMensajeUrl shows it).</summary>
        public static void MostrarMensajeUrl(Java.Lang.ICharSequence pMensaje, string pTitulo, int duracionMostrarMensaje, bool animacionEntradaMensaje, bool pOpcion1)
        {
            MostrarMensajeUrl(pMensaje, pTitulo);
        }
    }
}
