using Android.App;

namespace aaaaaaaaaaaaaa
{
    /// <summary>The hours booking, opened from its icon in Trabajos. The screen's own code is not in the first commit: only its name is used.</summary>
    [Activity(Label = "Imputar horas")]
    public class ImputarHora : Activity
    {
    }
}
