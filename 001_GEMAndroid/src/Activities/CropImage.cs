/*
 * Shows a picture from the path in the intent cut to a square, and when the user saves, hands the
 * saved file's path back to the caller. OnCreate decodes and squares the bitmap once and keeps it
 * in croppedImage. SaveImage later compresses that bitmap, run through BackgroundJob together with
 * the Handler created in OnCreate. A missing path or an unreadable file ends the activity as
 * cancelled before any button is wired up.
 */
using System;
using System.IO;
using Android.App;
using Android.Content;
using Android.Graphics;
using Android.OS;
using Android.Widget;

namespace Gem.Droid
{
    /// <summary>
    /// Crops the picture at GemConstants.ImageUrl square (scaled down when "scale" is set), saves it and
    /// returns the saved file's path in GemConstants.ImageUrl.
    /// </summary>
    [Activity(Label = "CropImage", Theme = "@android:style/Theme.Holo.Light.NoActionBar", ScreenOrientation = Android.Content.PM.ScreenOrientation.Portrait)]
    public class CropImage : MonitoredActivity
    {
        /// <summary>
        /// Side of the saved picture when it is scaled.
        /// </summary>
        private const int OutputSize = 400;

        /// <summary>
        /// GUI.
        /// </summary>
        private ImageView ivCropImage;

        /// <summary>
        /// GUI.
        /// </summary>
        private Button btnSave, btnDiscard;

        /// <summary>
        /// The square picture to save.
        /// </summary>
        private Bitmap croppedImage;

        private Handler handler;

        protected override void OnCreate(Bundle bundle)
        {
            base.OnCreate(bundle);
            SetContentView(Resource.Layout.CropImage);
            handler = new Handler();

            ivCropImage = FindViewById<ImageView>(Resource.Id.ivCropImage);
            btnSave = FindViewById<Button>(Resource.Id.btnSave);
            btnDiscard = FindViewById<Button>(Resource.Id.btnDiscard);

            var path = Intent.GetStringExtra(GemConstants.ImageUrl);
            // An empty path skips decoding, and DecodeFile gives null for a file it cannot decode;
            // both cases end as cancelled below.
            var image = string.IsNullOrEmpty(path) ? null : BitmapFactory.DecodeFile(path);
            if (image == null)
            {
                SetResult(Result.Canceled);
                Finish();
                return;
            }
            croppedImage = BitmapUtils.GetSquaredBitmap(image, OutputSize, OutputSize);
            // With "scale" set, the square is resized with filtering to exactly 400 x 400 pixels;
            // otherwise it keeps the size GetSquaredBitmap gave it.
            if (Intent.GetBooleanExtra("scale", false))
            {
                croppedImage = Bitmap.CreateScaledBitmap(croppedImage, OutputSize, OutputSize, true);
            }
            ivCropImage.SetImageBitmap(croppedImage);

            btnDiscard.Click += (sender, e) =>
            {
                SetResult(Result.Canceled);
                Finish();
            };

            btnSave.Click += (sender, e) =>
            {
                // Disabled at once so that a second tap cannot start a second save; the failure
                // path in SaveImage turns it back on.
                btnSave.Enabled = false;
                BackgroundJob.StartBackgroundJob(this, Resources.GetString(Resource.String.progress_dialog_title),
                    Resources.GetString(Resource.String.progress_dialog_message), SaveImage, handler);
            };
        }

        /// <summary>
        /// Writes the square picture as JPEG beside the app's other pictures and returns its path.
        /// </summary>
        private void SaveImage()
        {
            // Each UI change below is posted through RunOnUiThread, so it reaches the views on the
            // UI thread whichever thread runs this job.
            var dir = new Java.IO.File(
                Android.OS.Environment.GetExternalStoragePublicDirectory(
                    Android.OS.Environment.DirectoryPictures), Resources.GetString(Resource.String.appName));
            if (!dir.Exists())
            {
                dir.Mkdirs();
            }
            // A new GUID in the name keeps each save from overwriting an earlier crop.
            var file = new Java.IO.File(dir, string.Format("cropped_{0}.jpg", Guid.NewGuid()));
            try
            {
                using (var stream = new FileStream(file.AbsolutePath, FileMode.Create))
                {
                    // Quality is 90 of 100; the using block closes the stream even when Compress
                    // throws.
                    croppedImage.Compress(Bitmap.CompressFormat.Jpeg, 90, stream);
                }
            }
            catch (Exception ex)
            {
                GemApp.Bootstrapper.Resolve<InsightsUtils>().LogError(ex);
                RunOnUiThread(() =>
                {
                    Toast.MakeText(this, Resource.String.Something_bad_happened_try_again_later, ToastLength.Short).Show();
                    btnSave.Enabled = true;
                });
                // Returning here leaves the activity open with Save enabled, so the user can try
                // again.
                return;
            }
            RunOnUiThread(() =>
            {
                var intent = new Intent();
                intent.PutExtra(GemConstants.ImageUrl, file.Path);
                SetResult(Result.Ok, intent);
                Finish();
            });
        }
    }
}
