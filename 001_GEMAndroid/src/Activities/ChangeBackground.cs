using Android.App;
using Android.Content;
using Android.OS;
using Android.Widget;

namespace Gem.Droid
{
    /// <summary>
    /// Chooses the background of a chat from a grid; the pick goes back in GemConstants.BackgroundId.
    /// </summary>
    [Activity(Label = "@string/change_background", Theme = "@style/Theme.Gem", ScreenOrientation = Android.Content.PM.ScreenOrientation.Portrait)]
    public class ChangeBackground : Activity
    {
        /// <summary>
        /// Thumbnails of the backgrounds, by background id.
        /// </summary>
        public static int[] imageId = { Resource.Drawable.chat_background_1, Resource.Drawable.chat_background_2, Resource.Drawable.chat_background_3 };

        /// <summary>
        /// Backgrounds of the chat screen, by background id.
        /// </summary>
        public static int[] imageBgId = { Resource.Drawable.chat_background_1, Resource.Drawable.chat_background_2, Resource.Drawable.chat_background_3 };

        /// <summary>
        /// GUI.
        /// </summary>
        private GridView gvBackgrounds;

        protected override void OnCreate(Bundle bundle)
        {
            base.OnCreate(bundle);
            SetContentView(Resource.Layout.ChangeBackground);

            gvBackgrounds = FindViewById<GridView>(Resource.Id.gvBackgrounds);
            // Thumbnails are 100 dp, converted to pixels for this screen.
            gvBackgrounds.Adapter = new BackgroundAdapter(this, BitmapUtils.dpToPx(100));
            gvBackgrounds.ItemClick += (sender, e) =>
            {
                var intent = new Intent();
                // The grid position is sent back as the background id.
                // ChatActivity.GetBackgroundBitmap uses it to index imageBgId, so grid positions
                // must line up with that array.
                intent.PutExtra(GemConstants.BackgroundId, e.Position);
                SetResult(Result.Ok, intent);
                Finish();
            };
        }
    }
}
