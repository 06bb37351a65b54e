namespace aaaaaaaaaaaaaa
{
    /// <summary>Whether the sync the job list's refresh asked for (Global.LlamadaSincronizacion) is running.</summary>
    public static class Querys
    {
        public static bool bSincronizando;
    }
}
