namespace aaaaaaaaaaaaaa
{
    /// <summary>Whether the app can reach the server now.</summary>
    public static class OfflineManager
    {
        public static bool CheckForInternetConnection()
        {
            return !Sincronizacion.SyncroServiceCliente.Desconectado;
        }
    }
}
