using Android.App;

namespace aaaaaaaaaaaaaa
{
    /// <summary>The change of route/operator Trabajos opens (request 1000). The screen's own code is not in the first commit: only its name is used.</summary>
    [Activity(Label = "Cambiar operario")]
    public class Cargando : Activity
    {
    }
}
