namespace aaaaaaaaaaaaaa
{
    /// <summary>The local tables the screens read: ClearDataSource forgets what was read, so the
    /// next read comes from the data again.</summary>
    public partial class TablesManager
    {
        public static void ClearDataSource()
        {
            Data.Cache.ClearCache();
        }
    }
}
