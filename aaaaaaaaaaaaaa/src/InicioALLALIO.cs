namespace aaaaaaaaaaaaaa
{
    /// <summary>The app's run state: running since the launcher started, and a request to close it.</summary>
    public static class InicioALLALIO
    {
        public static bool bAplicacionEjecutandose;
        public static bool CerrarAplicacion;
    }
}
