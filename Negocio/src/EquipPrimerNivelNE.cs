namespace Negocio
{
    /// <summary>The first-level equipment of the equipment lists.</summary>
    public class EquipPrimerNivelNE
    {
        /// <summary>A filter on the equipment list; the screens pass none.</summary>
        public class EquipamientoFiltro
        {
        }
    }
}
