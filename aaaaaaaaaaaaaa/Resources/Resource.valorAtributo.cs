// The layout of the revision value dialog of the equipment review that Resource.designer.cs lacks
// (highest layout + 4500, clear of Resource.equipos.cs' numbers).
namespace aaaaaaaaaaaaaa
{
    public partial class Resource
    {
        public partial class Layout
        {
            /// <summary>The dialog GuardarAtributoRevision reads (its ids dialogValorAtributo_*, oK_BTN, nO_BTN).</summary>
            public const int dialogValorAtributo = 2131563214;
        }
    }
}
