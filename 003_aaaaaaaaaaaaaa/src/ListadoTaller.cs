using Android.App;

namespace aaaaaaaaaaaaaa
{
    /// <summary>The workshop list, opened from Trabajos and Revisiones. The screen's own code is not in the first commit: only its name is used.</summary>
    [Activity(Label = "Taller")]
    public class ListadoTaller : Activity
    {
    }
}
