namespace aaaaaaaaaaaaaa
{
    /// <summary>A manufacturer's equipment type (a row of FabricanteTipoEquipo), with its attribute set.</summary>
    public class FabricanteTipoEquipo
    {
        public int FabTipoEquipoID { get; set; }
        public int FabTipoEquipoATID { get; set; }
    }
}
