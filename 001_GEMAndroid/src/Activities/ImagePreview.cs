/*
 * Shows one image from a URL passed in the intent, in a zoomable WebView. On creation a background
 * Task runs GetImage. GetImage saves the image under the public Pictures album folder, named after
 * the URL's last path segment, unless that file is already there. Download progress appears in the
 * wait dialog. Failures or an empty download close the screen. Back or the dialog's Back key
 * cancels the shared token and closes it. The static App class holds the album directory and file
 * so they are shared by every instance.
 */
using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

using Android.App;
using Android.Views;
using Android.Webkit;
using Android.Widget;

namespace Gem.Droid
{
    [Activity(Label = "ImagePreview", Theme = "@android:style/Theme.Holo.Light.NoActionBar")]
    public class ImagePreview : BaseActivity
    {
        WebView wvImage;
        string imageUrl;
        CancellationTokenSource cts;
        Task t;
        string tag = "GEM.ImagePreview";

        /// <summary>
        /// Last path segment of the URL, for example ".../img/photo.png" gives "photo.png". A null
        /// URL gives "IMG_000".
        /// </summary>
        string ImageName
        {
            get
            {
                if (imageUrl != null)
                {
                    return imageUrl.Split('/').ToList().Last();
                }
                else
                {
                    return "IMG_000";
                }
            }
        }

        protected override void OnCreate(Android.OS.Bundle bundle)
        {
            GemApp.Bootstrapper.Resolve<InsightsUtils>().Track("ImagePreview OnCreate");
            base.OnCreate(bundle);
            SetContentView(Resource.Layout.ImagePreview);
            imageUrl = Intent.GetStringExtra(Gem.GemConstants.ImageUrl);
            wvImage = FindViewById<WebView>(Resource.Id.wvPreview);
            // A wide viewport with overview mode fits the image to the screen width, and built-in
            // zoom controls allow pinch zoom. An initial scale of 0 leaves the starting scale to
            // the WebView.
            wvImage.Settings.UseWideViewPort = true;
            wvImage.Settings.LoadWithOverviewMode = true;
            wvImage.Settings.SetSupportZoom(true);
            wvImage.Settings.DefaultZoom = WebSettings.ZoomDensity.Far;
            wvImage.Settings.BuiltInZoomControls = true;
            wvImage.SetInitialScale(0);
            wvImage.Settings.DefaultZoom = WebSettings.ZoomDensity.Close;

            ShowDialog(this.Resources.GetString(Resource.String.PLEASEWAIT), this.Resources.GetString(Resource.String.Downloading), true);
            cts = new CancellationTokenSource();
            // The same token reaches the download, so OnBackPressed stops both the Task and the
            // transfer.
            t = new Task(() => { GetImage(cts.Token); }, cts.Token);
            t.Start();
        }

        /// <summary>
        /// Points App._dir at the album folder under the public Pictures directory and creates it
        /// if it is missing.
        /// </summary>
        void CreateDirectoryForPictures()
        {
            App._dir = new Java.IO.File(
                Android.OS.Environment.GetExternalStoragePublicDirectory(
                    Android.OS.Environment.DirectoryPictures), this.Resources.GetString(Resource.String.album_name));
            App._file = new Java.IO.File(App._dir, ImageName);
            if (!App._dir.Exists())
            {
                App._dir.Mkdirs();
            }
        }
        public void GetImage(CancellationToken token)
        {
            CreateDirectoryForPictures();
            var imageFile = new Java.IO.File(App._dir, ImageName);
            // An existing file acts as a cache and is shown without downloading.
            if (!imageFile.Exists())
            {
                BitmapUtils.GetFileFromUrlWithCancellation((s, e) =>
                    RunOnUiThread(() =>
                    {
                        // Progress callback: each step updates the dialog text with the
                        // percentage, for example "Downloading (42%)".
                        EditDialog(string.Empty, this.Resources.GetString(Resource.String.Downloading) + $" ({e.ProgressPercentage}%)", false);
                    }),
                    (data) =>
                    {
                        if (data != null)
                        {
                            Java.IO.File file = new Java.IO.File(App._dir, ImageName);
                            try
                            {
                                // The downloaded bytes are decoded and written as JPEG at quality
                                // 50, replacing any file of the same name.
                                using (var os = new System.IO.FileStream(file.AbsolutePath, System.IO.FileMode.Create))
                                using (var bitmap = Android.Graphics.BitmapFactory.DecodeByteArray(data, 0, data.Length))
                                {
                                    bitmap.Compress(Android.Graphics.Bitmap.CompressFormat.Jpeg, 50, os);
                                }
                            }
                            catch (OperationCanceledException)
                            {
                            }
                            catch (Exception ex)
                            {
                                // The partly written file is deleted so that a later visit does
                                // not treat it as cached.
                                Android.Util.Log.Error(tag, ex + ex.Message + ex.StackTrace);
                                file.Delete();
                                RunOnUiThread(() =>
                                {
                                    HideDialog();
                                    Finish();
                                });
                                return;
                            }
                            RunOnUiThread(() =>
                            {
                                wvImage.LoadUrl("file:///" + imageFile);
                                HideDialog();
                            });
                        }
                        else
                        {
                            RunOnUiThread(() =>
                            {
                                HideDialog();
                                Finish();
                            });
                        }
                    }, GemApp.Bootstrapper.Resolve<TextAndDateUtils>().NormilezeAvatarImageUrl(imageUrl),
                    cts.Token);
            }
            else
            {
                RunOnUiThread(() =>
                {
                    wvImage.LoadUrl("file:///" + imageFile);
                    HideDialog();
                });
            }
        }

        /// <summary>
        /// Lets Back pressed while the wait dialog has focus cancel the download the same way as
        /// the activity's Back.
        /// </summary>
        public override void DialogKeyListener(Keycode keyCode, KeyEvent e)
        {
            if (keyCode == Keycode.Back)
                OnBackPressed();
        }

        public override void OnBackPressed()
        {
            cts.Cancel();
            HideDialog();
            Finish();
        }

        public static class App
        {
            public static Java.IO.File _file;
            public static Java.IO.File _dir;
            public static Android.Graphics.Bitmap bitmap;
        }
    }
}
