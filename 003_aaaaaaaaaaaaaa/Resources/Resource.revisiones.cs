// The resources the revision screens use that Resource.designer.cs lacks (group revisiones: numbers from the highest + 3000 up).
namespace aaaaaaaaaaaaaa
{
    public partial class Resource
    {
        public partial class Id
        {
            public const int btnFinalizarPrecerrada = 2131365991;
            /// <summary>The list of DetalleRevisionEquipo, made in code.</summary>
            public const int lstDetalleRevisionEquipo = 2131365992;
        }

        public partial class Layout
        {
            /// <summary>The same layout as DialogoCambioContrase (the name as the code writes it).</summary>
            public const int DialogoCambioContraseña = DialogoCambioContrase;
        }

        public partial class String
        {
            public const int Revisión_completada_correctamente = 2131823579;
        }
    }
}
