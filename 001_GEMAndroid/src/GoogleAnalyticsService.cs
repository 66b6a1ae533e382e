using Android.Content;
using Android.Util;

namespace Gem.Droid
{
    /// <summary>
    /// The app's wrapper of Google Analytics (not rebuilt): writes each screen view to the device log.
    /// </summary>
    public class GoogleAnalyticsService
    {
        private const string TAG = "GEM.Analytics";

        public GoogleAnalyticsService(Context context)
        {
        }

        public void LogScreen(string screenName)
        {
            Log.Info(TAG, "screen: " + screenName);
        }
    }
}
