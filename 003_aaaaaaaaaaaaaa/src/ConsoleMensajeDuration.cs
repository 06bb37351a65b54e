namespace aaaaaaaaaaaaaa
{
    /// <summary>How long Consola.MostrarMensaje shows a message, in milliseconds (a toast's short and long lengths and one between).</summary>
    public static class ConsoleMensajeDuration
    {
        public const int Short = 2000, Medium = 3000, Long = 3500;
    }
}
