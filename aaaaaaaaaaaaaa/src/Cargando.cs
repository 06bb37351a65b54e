using Android.App;

namespace aaaaaaaaaaaaaa
{
    /// <summary>The change of route/operator Trabajos opens (request 1000). The screen has no views of its own.</summary>
    [Activity(Label = "Cambiar operario")]
    public class Cargando : Activity
    {
    }
}
