// The resources the intervention screens (Dashboard, DasboardCentro, MainTabs) use that
// Resource.designer.cs lacks (numbers clear of the other Resource files').
namespace aaaaaaaaaaaaaa
{
    public partial class Resource
    {
        public partial class String
        {
            public const int intervencion_cerrar = 2131826800;
            public const int intervencion_gestionar = 2131826801;
        }
    }
}
