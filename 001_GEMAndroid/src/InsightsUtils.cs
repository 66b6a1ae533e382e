using System;
using Android.Util;

namespace Gem.Droid
{
    /// <summary>
    /// The app's wrapper of its analytics and crash reports service (Xamarin Insights, not rebuilt):
    /// writes what it is given to the device log.
    /// </summary>
    public class InsightsUtils
    {
        private const string TAG = "GEM.Insights";

        public void Track(string trackIdentifier)
        {
            Log.Info(TAG, "track: " + trackIdentifier);
        }

        public void LogError(Exception exception)
        {
            Log.Error(TAG, "error: " + exception);
        }

        public void LogWarning(Exception exception)
        {
            Log.Warn(TAG, "warning: " + exception);
        }

        public void LogCritical(Exception exception)
        {
            Log.Error(TAG, "critical: " + exception);
        }
    }
}
