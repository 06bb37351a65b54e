namespace aaaaaaaaaaaaaa
{
    /// <summary>
    /// The document kinds material lots (LoteNsDocumentoMaterial) are kept under: a corrective order's
    /// material output is 101, the other work orders' 102 (as AccionCorrectivaNE picks them by tipoOrdenTrabajo).
    /// </summary>
    public static class Entity
    {
        public static class CustomDocument
        {
            public const int AccionCorrectivaMaterialSalida = 101;
            public const int AccionPreventivaMaterialSalida = 102;
        }
    }
}
