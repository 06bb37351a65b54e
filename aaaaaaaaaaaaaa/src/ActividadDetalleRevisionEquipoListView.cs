namespace aaaaaaaaaaaaaa
{
    /// <summary>The equipment list's choice of characteristic: picked by itself, and which one.</summary>
    public static class ActividadDetalleRevisionEquipoListView
    {
        public static bool AutoSeleccionarCaracteristica;
        public static int CaracteristicaSeleccionadaPorDefecto;
    }
}
