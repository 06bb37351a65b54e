using Android.App;

namespace aaaaaaaaaaaaaa
{
    /// <summary>The stock by serial number, opened from its icon in Trabajos. The screen has no views of its own.</summary>
    [Activity(Label = "Stock por serie")]
    public class StockSerie : Activity
    {
    }
}
