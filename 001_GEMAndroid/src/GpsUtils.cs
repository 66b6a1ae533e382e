using Android.App;
using Android.Content;
using Android.Locations;

namespace Gem.Droid
{
    /// <summary>
    /// The device's last known location, from GPS or else from the network; null when there is none.
    /// </summary>
    public class GpsUtils
    {
        public Location location;

        public GpsUtils(Activity activity)
        {
            var locationManager = (LocationManager)activity.GetSystemService(Context.LocationService);
            // A GPS fix is preferred and the network one is used only when GPS has none. Both may
            // be null.
            location = locationManager.GetLastKnownLocation(LocationManager.GpsProvider)
                ?? locationManager.GetLastKnownLocation(LocationManager.NetworkProvider);
        }
    }
}
