// The ids the pickup/delivery screens use that Resource.designer.cs lacks (numbers from the highest + 2000 up;
// newer names clear of the other Resource files' numbers).
namespace aaaaaaaaaaaaaa
{
    public partial class Resource
    {
        public partial class Id
        {
            public const int imgAñadirIcono = 2131364992;
            /// <summary>The planned date's pickers of SeleccionFechaPrevista.</summary>
            public const int datepickerFechaPrevista = 2131230963;
            public const int timepickerFechaPrevista = 2131230964;
        }

        public partial class Layout
        {
            /// <summary>The planned date and time dialog of a pickup or delivery (clickFechaPrevista).</summary>
            public const int lecturafechaprevista = 2131565800;
        }
    }
}
