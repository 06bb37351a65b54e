namespace NAVISIONEnums
{
    public static partial class Enums
    {
        /// <summary>tipoOrdenTrabajo of a corrective order, as TipoOrdenTrabajoCorrectivo numbers it.</summary>
        public enum CorrectivoTipoOperacionExterno { Reparaciones = 1, Instalaciones = 2 }
    }
}
