using Android.App;

namespace aaaaaaaaaaaaaa
{
    /// <summary>The stock by serial number, opened from its icon in Trabajos. The screen's own code is not in the first commit: only its name is used.</summary>
    [Activity(Label = "Stock por serie")]
    public class StockSerie : Activity
    {
    }
}
