namespace aaaaaaaaaaaaaa
{
    /// <summary>The attribute set of a manufacturer's equipment type (a row of FabricanteTipoEquipoAT), with its configuration.</summary>
    public class FabricanteTipoEquipoAT
    {
        public int FabTipoEquipoATID { get; set; }
        public int conftipoeqid { get; set; }
    }
}
