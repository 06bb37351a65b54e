using Android.App;

namespace aaaaaaaaaaaaaa
{
    /// <summary>The operators, opened from their icon in Trabajos. The screen has no views of its own.</summary>
    [Activity(Label = "Operarios")]
    public class AbmOperario : Activity
    {
    }
}
