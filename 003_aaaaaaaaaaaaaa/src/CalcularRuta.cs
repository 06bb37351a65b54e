using Android.App;

namespace aaaaaaaaaaaaaa
{
    /// <summary>The route of the day, opened from the route icon of Trabajos. The screen's own code is not in the first commit: only its name is used.</summary>
    [Activity(Label = "Hoja de ruta")]
    public class CalcularRuta : Activity
    {
    }
}
