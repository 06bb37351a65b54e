using Android.App;

namespace aaaaaaaaaaaaaa
{
    /// <summary>The replanning of jobs, opened from Trabajos (request 1000). The screen's own code is not in the first commit: only its name is used.</summary>
    [Activity(Label = "Replanificar trabajos")]
    public class ListadoReplanificarTrabajos : Activity
    {
    }
}
