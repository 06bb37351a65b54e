// The ids the attendance-report and time-log buttons of DetalleRevision need that Resource.designer.cs lacks (numbers from the highest + 5000 up).
namespace aaaaaaaaaaaaaa
{
    public partial class Resource
    {
        public partial class Id
        {
            public const int btnPartesAsistencia = 2131367991;
            public const int btnRegistroTiempos = 2131367992;
        }
    }
}
