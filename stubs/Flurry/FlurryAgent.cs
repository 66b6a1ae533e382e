// Stands in for the Flurry Analytics SDK's Flurry.Analytics.FlurryAgent (no registry serves it): instead of
// sending an event to Flurry's servers, it writes it to standard error.
using System;

namespace Flurry.Analytics
{
    public static class FlurryAgent
    {
        public static void LogEvent(string eventId)
        {
            Console.Error.WriteLine("Flurry: event " + eventId);
        }
    }
}
