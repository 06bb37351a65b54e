using Android.App;

namespace aaaaaaaaaaaaaa
{
    /// <summary>The signatures, opened from the signatures icon of Trabajos. The screen has no views of its own.</summary>
    [Activity(Label = "Firmas")]
    public class Firmas : Activity
    {
    }
}
