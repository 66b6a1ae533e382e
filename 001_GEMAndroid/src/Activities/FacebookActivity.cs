using Android.App;
using Android.Content;
using Android.OS;
using Android.Widget;
using Xamarin.Facebook;

namespace Gem.Droid
{
    /// <summary>
    /// Profile import from Facebook: it needs a user signed in to Facebook; without one it says so and goes back
    /// to the profile screen (in the mode of GemConstants.EditFlag).
    /// </summary>
    [Activity(Label = "FacebookActivity", Theme = "@android:style/Theme.Holo.Light.NoActionBar", ScreenOrientation = Android.Content.PM.ScreenOrientation.Portrait)]
    public class FacebookActivity : Activity
    {
        protected override void OnCreate(Bundle bundle)
        {
            base.OnCreate(bundle);

            // A missing token only shows a toast. Either way the flow goes on to the profile
            // screen.
            if (AccessToken.CurrentAccessToken == null)
            {
                Toast.MakeText(this, Resource.String.facebook_not_signed_in, ToastLength.Long).Show();
            }

            var intent = new Intent(this, typeof(UserInfoActivity));
            // The edit mode is passed through unchanged. It is false when the caller sent none.
            intent.PutExtra(GemConstants.EditFlag, Intent.GetBooleanExtra(GemConstants.EditFlag, false));
            StartActivity(intent);
            // Finished so that back never returns to this screen.
            Finish();
        }
    }
}
