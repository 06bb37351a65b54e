using Android.App;

namespace aaaaaaaaaaaaaa
{
    /// <summary>The signatures, opened from the signatures icon of Trabajos. The screen's own code is not in the first commit: only its name is used.</summary>
    [Activity(Label = "Firmas")]
    public class Firmas : Activity
    {
    }
}
