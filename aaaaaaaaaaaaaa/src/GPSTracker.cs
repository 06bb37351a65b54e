using Android.Content;
using Android.Locations;

namespace aaaaaaaaaaaaaa
{
    /// <summary>Reads the device's last known position (network, else GPS) when no fix has come in.</summary>
    public class GPSTracker
    {
        readonly Context _context;

        public GPSTracker(Context pContext)
        {
            _context = pContext;
        }

        public Location getLocation()
        {
            LocationManager oLocationManager = (LocationManager)_context.GetSystemService(Context.LocationService);
            return oLocationManager.GetLastKnownLocation(LocationManager.NetworkProvider) ?? oLocationManager.GetLastKnownLocation(LocationManager.GpsProvider);
        }
    }
}
