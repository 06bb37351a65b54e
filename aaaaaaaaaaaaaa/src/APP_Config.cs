namespace aaaaaaaaaaaaaa
{
    /// <summary>App-wide switches. ActivacionNuevaVersion adds the new version's tables (EquipamientoGeneral...) to a revisions sync; off unless set.</summary>
    public static class APP_Config
    {
        public static bool ActivacionNuevaVersion;
    }
}
