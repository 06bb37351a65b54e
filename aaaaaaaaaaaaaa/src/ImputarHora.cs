using Android.App;

namespace aaaaaaaaaaaaaa
{
    /// <summary>The hours booking, opened from its icon in Trabajos. The screen has no views of its own.</summary>
    [Activity(Label = "Imputar horas")]
    public class ImputarHora : Activity
    {
    }
}
