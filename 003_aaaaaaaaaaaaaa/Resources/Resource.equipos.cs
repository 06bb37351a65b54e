// The resources the equipment screens use that Resource.designer.cs lacks (group equipos: raw ids the
// code writes keep their numbers; new ones count from the highest + 4000 up).
namespace aaaaaaaaaaaaaa
{
    public partial class Resource
    {
        public partial class Id
        {
            /// <summary>The equipment list of RevisionEquipos (FindViewById(2131231385)).</summary>
            public const int lstEquipos = 2131231385;
            /// <summary>The list of ListadoGeneral and of the forms' embedded lists (FindViewById(2131231386)).</summary>
            public const int lstListado = 2131231386;
            /// <summary>The fixed header row of those lists (CreateFixedHeader(..., 2131231463)).</summary>
            public const int llCabeceraListado = 2131231463;
        }

        public partial class Layout
        {
            /// <summary>The layout of ListadoGeneral (the "Layout" extra a forecast's consumptions are opened with).</summary>
            public const int ListadoGeneral = 2131427466;
            /// <summary>The add/edit material dialog of ListadoGeneral.</summary>
            public const int AgregarMaterialRevision = 2131562715;
        }
    }
}
