using Android.App;

namespace aaaaaaaaaaaaaa
{
    /// <summary>The expenses of a job, opened from Trabajos and DetalleRevision (request 2005). The screen's own code is not in the first commit: only its name is used.</summary>
    [Activity(Label = "Gastos")]
    public class GastosActividad : Activity
    {
    }
}
