using System;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Provider;

namespace Gem.Droid
{
    /// <summary>
    /// Takes a picture with the device's camera and returns the picture's path in GemConstants.ImageUrl.
    /// </summary>
    [Activity(Label = "CameraActivity", Theme = "@android:style/Theme.Holo.Light.NoActionBar", ScreenOrientation = Android.Content.PM.ScreenOrientation.Portrait)]
    public class CameraActivity : Activity
    {
        /// <summary>
        /// Request Id of the camera.
        /// </summary>
        private const int CameraImageId = 0;

        /// <summary>
        /// The file the camera writes the picture to.
        /// </summary>
        private Java.IO.File file;

        /// <summary>
        /// Opens the camera with a new output file, or after recreation only restores that file's
        /// path.
        /// </summary>
        protected override void OnCreate(Bundle bundle)
        {
            base.OnCreate(bundle);

            // Recreated while the camera is open: its picture goes to the file asked for then.
            if (bundle != null)
            {
                file = new Java.IO.File(bundle.GetString("file"));
                return;
            }

            // A folder named after the app under the public Pictures directory. It is created if
            // it is missing.
            var dir = new Java.IO.File(
                Android.OS.Environment.GetExternalStoragePublicDirectory(
                    Android.OS.Environment.DirectoryPictures), Resources.GetString(Resource.String.appName));
            if (!dir.Exists())
            {
                dir.Mkdirs();
            }
            // The GUID gives each capture its own file, so a new picture never overwrites an older
            // one.
            file = new Java.IO.File(dir, string.Format("myPhoto_{0}.jpg", Guid.NewGuid()));

            var intent = new Intent(MediaStore.ActionImageCapture);
            // With ExtraOutput the camera writes the picture to this file. The result is therefore
            // read from the saved path, not from the returned intent.
            intent.PutExtra(MediaStore.ExtraOutput, Android.Net.Uri.FromFile(file));
            StartActivityForResult(intent, CameraImageId);
        }

        protected override void OnSaveInstanceState(Bundle outState)
        {
            base.OnSaveInstanceState(outState);
            // Needed by the recreated activity to find the picture the camera wrote.
            outState.PutString("file", file.Path);
        }

        protected override void OnActivityResult(int requestCode, Result resultCode, Intent data)
        {
            if (requestCode == CameraImageId && resultCode == Result.Ok)
            {
                var intent = new Intent();
                intent.PutExtra(GemConstants.ImageUrl, file.Path);
                SetResult(Result.Ok, intent);
            }
            // Finishes on every result. When no result was set, the caller gets the default
            // Canceled.
            Finish();
        }
    }
}
