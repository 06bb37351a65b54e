namespace aaaaaaaaaaaaaa
{
    /// <summary>A configuration's equipment type (a row of ConfTipoEquipoTipoEquipo): EsMantEquip, when set,
    /// whether its equipment are edited on the maintenance screen.</summary>
    public class ConfTipoEquipoTipoEquipo
    {
        public int ConfTipoEqID { get; set; }
        public int? EsMantEquip { get; set; }
    }
}
