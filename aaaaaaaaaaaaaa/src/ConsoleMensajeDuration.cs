namespace aaaaaaaaaaaaaa
{
    /// <summary>How long Consola.MostrarMensaje shows a message, in milliseconds.</summary>
    public static class ConsoleMensajeDuration
    {
        public const int Medium = 3000;
    }
}
