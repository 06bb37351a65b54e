using Android.App;

namespace aaaaaaaaaaaaaa
{
    /// <summary>The replanning of jobs, opened from Trabajos (request 1000). The screen has no views of its own.</summary>
    [Activity(Label = "Replanificar trabajos")]
    public class ListadoReplanificarTrabajos : Activity
    {
    }
}
