namespace aaaaaaaaaaaaaa
{
    /// <summary>States the screens compare the store's state ids with.</summary>
    public static class Estado
    {
        /// <summary>State of a pickup of equipment (IdObjEstadoRecogida): from 3 on it is closed.</summary>
        public enum ESTADOEQUIPO { CERRADA = 3 }
    }
}
