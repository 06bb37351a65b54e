using Android.App;

namespace aaaaaaaaaaaaaa
{
    /// <summary>The operators, opened from their icon in Trabajos. The screen's own code is not in the first commit: only its name is used.</summary>
    [Activity(Label = "Operarios")]
    public class AbmOperario : Activity
    {
    }
}
