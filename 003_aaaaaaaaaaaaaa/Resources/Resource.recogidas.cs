// The ids the pickup/delivery screens use that Resource.designer.cs lacks (group recogidas: numbers from the highest + 2000 up).
namespace aaaaaaaaaaaaaa
{
    public partial class Resource
    {
        public partial class Id
        {
            public const int imgAñadirIcono = 2131364992;
        }
    }
}
