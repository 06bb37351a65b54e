// The resources the job list (Trabajos), its activity state, pushes, work time and attendance reports
// use that the other Resource files lack (numbers clear of theirs).
namespace aaaaaaaaaaaaaa
{
    public partial class Resource
    {
        public partial class Id
        {
            /// <summary>The new password's field of UIHelper.ModificarPassword's dialog.</summary>
            public const int txtNuevaPassword = 2131377000;
            /// <summary>The edit and delete buttons of an editable GeneralListViewAdapter row.</summary>
            public const int btnEditarFila = 2131377001;
            public const int btnEliminarFila = 2131377002;
        }

        public partial class Layout
        {
            /// <summary>The time picker dialog (TelratorFechaHoraDialog): its timepicker and the date dialog's buttons.</summary>
            public const int fecha_hora_dialog = 2131566400;
        }
    }
}
