// Stands in for the Facebook SDK's sign-in state (Xamarin.Facebook.AccessToken; no registry serves the SDK, and
// Facebook's sign-in cannot be had from here): nobody signs in to Facebook on this device, so there is never a
// current access token and the app sees "not signed in".
namespace Xamarin.Facebook
{
    public class AccessToken
    {
        /// <summary>
        /// The token of the Facebook user signed in on this device; null when nobody is.
        /// </summary>
        public static AccessToken CurrentAccessToken
        {
            get { return null; }
        }
    }
}
