using Android.App;

namespace aaaaaaaaaaaaaa
{
    /// <summary>The warehouse reservation, opened from its icon in Trabajos. The screen's own code is not in the first commit: only its name is used.</summary>
    [Activity(Label = "Reserva de almacén")]
    public class ReservaAlmacen : Activity
    {
    }
}
