/*
 * Shows the app name in the medium font and the version string that BaseActivity reads from
 * CacheUtils.
 */
using Android.App;
using Android.OS;
using Android.Widget;

namespace Gem.Droid
{
    /// <summary>
    /// The app's name and version.
    /// </summary>
    [Activity(Label = "@string/about", Theme = "@style/Theme.Gem", ScreenOrientation = Android.Content.PM.ScreenOrientation.Portrait)]
    public class AboutActivity : BaseActivity
    {
        protected override void OnCreate(Bundle bundle)
        {
            base.OnCreate(bundle);
            SetContentView(Resource.Layout.About);

            var tvAppName = FindViewById<TextView>(Resource.Id.tvAppName);
            var tvVersion = FindViewById<TextView>(Resource.Id.tvVersion);
            tvAppName.Typeface = MediumFont;
            // AppVersion is read from the cache, which base.OnCreate sets up when the database
            // repository is not yet set.
            tvVersion.Text = AppVersion();
        }
    }
}
