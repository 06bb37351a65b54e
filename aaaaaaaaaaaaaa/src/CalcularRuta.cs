using Android.App;

namespace aaaaaaaaaaaaaa
{
    /// <summary>The route of the day, opened from the route icon of Trabajos. The screen has no views of its own.</summary>
    [Activity(Label = "Hoja de ruta")]
    public class CalcularRuta : Activity
    {
    }
}
