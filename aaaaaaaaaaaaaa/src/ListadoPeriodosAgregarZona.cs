using Android.App;
using Android.Content.PM;

namespace aaaaaaaaaaaaaa
{
    /// <summary>Adding a zone for the revision's own period (extras codigo_revision, edicioncompleta): the same list as
    /// ListadoAplicaciones, as the revision has that one period.</summary>
    [Activity(Label = "Nueva zona", ConfigurationChanges = ConfigChanges.Orientation | ConfigChanges.ScreenSize)]
    public class ListadoPeriodosAgregarZona : ListadoAplicaciones
    {
    }
}
