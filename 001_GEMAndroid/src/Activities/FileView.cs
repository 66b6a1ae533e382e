/*
 * Opens a received file in the device's viewer and downloads it first when no copy is on disk. The
 * name shown comes from the given file name, falling back to the URL's last segment, but the file
 * on disk is always named from the URL. If that file exists it opens at once. Otherwise a
 * cancelable progress dialog tracks a download task that reports percentages and then writes the
 * bytes. Back, or cancelling the dialog, trips cts so that the completion callback does nothing.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Util;
using Android.Views;
using Android.Widget;

namespace Gem.Droid
{
    /// <summary>
    /// Shows a received file: downloads GemConstants.FileUrl to the device's downloads (once, under the URL's last
    /// segment, as ImagePreview keeps pictures, so two files of one name keep their own copies) and opens it with the
    /// device; the name shown is GemConstants.FileName.
    /// </summary>
    [Activity(Label = "FileView", Theme = "@android:style/Theme.Holo.Light.NoActionBar")]
    public class FileView : BaseActivity
    {
        private const string TAG = "GEM.FileView";

        /// <summary>
        /// GUI.
        /// </summary>
        private TextView tvFileName;

        /// <summary>
        /// The downloaded file.
        /// </summary>
        private Java.IO.File file;

        /// <summary>
        /// Cancelled on back; the completion callback checks it on the UI thread, so a late result
        /// does not touch a finishing activity.
        /// </summary>
        private CancellationTokenSource cts = new CancellationTokenSource();

        protected override void OnCreate(Bundle bundle)
        {
            base.OnCreate(bundle);
            SetContentView(Resource.Layout.FileView);

            var fileUrl = Intent.GetStringExtra(GemConstants.FileUrl);
            // GetFileName strips any directory part from the given name; null becomes empty first,
            // so the URL fallback below applies.
            var fileName = System.IO.Path.GetFileName(Intent.GetStringExtra(GemConstants.FileName) ?? string.Empty);
            if (string.IsNullOrEmpty(fileName))
            {
                fileName = System.IO.Path.GetFileName(fileUrl);
            }

            tvFileName = FindViewById<TextView>(Resource.Id.tvFileName);
            tvFileName.Text = fileName;

            var dir = new Java.IO.File(
                Android.OS.Environment.GetExternalStoragePublicDirectory(
                    Android.OS.Environment.DirectoryDownloads), Resources.GetString(Resource.String.app_name));
            if (!dir.Exists())
            {
                dir.Mkdirs();
            }
            // Named from the URL rather than the shown name, so a repeat view of the same URL
            // finds this copy and skips the download.
            file = new Java.IO.File(dir, System.IO.Path.GetFileName(fileUrl));
            if (file.Exists())
            {
                OpenFile();
                return;
            }

            // Cancelable, so the back key reaches DialogKeyListener through BaseActivity's cancel
            // hook.
            ShowDialog(Resources.GetString(Resource.String.PLEASEWAIT), Resources.GetString(Resource.String.Downloading), true);
            Task.Run(() => BitmapUtils.GetFileFromUrlWithCancellation((s, e) =>
                RunOnUiThread(() =>
                {
                    EditDialog(string.Empty, Resources.GetString(Resource.String.Downloading) + $" ({e.ProgressPercentage}%)", false);
                }),
                (data) =>
                {
                    try
                    {
                        if (data != null)
                        {
                            // A null download result writes nothing and falls into the failure
                            // branch below.
                            System.IO.File.WriteAllBytes(file.AbsolutePath, data);
                        }
                    }
                    catch (Exception ex)
                    {
                        Log.Error(TAG, ex.Message + ex.StackTrace);
                        // Clearing data sends a failed write down the same failure path as a
                        // failed download.
                        data = null;
                    }
                    RunOnUiThread(() =>
                    {
                        // Back was already pressed and the activity is finishing, so the result is
                        // dropped.
                        if (cts.IsCancellationRequested)
                        {
                            return;
                        }
                        HideDialog();
                        if (data != null)
                        {
                            OpenFile();
                        }
                        else
                        {
                            Toast.MakeText(this, Resource.String.Something_bad_happened_try_again_later, ToastLength.Short).Show();
                            Finish();
                        }
                    });
                }, fileUrl, cts.Token));
        }

        /// <summary>
        /// Hands the file to the app of the device that opens it.
        /// </summary>
        private void OpenFile()
        {
            try
            {
                // If no installed app accepts the view intent, StartActivity throws and the catch
                // shows a toast instead.
                StartActivity(new Intent(Intent.ActionView, Android.Net.Uri.FromFile(file)));
            }
            catch (Exception ex)
            {
                Toast.MakeText(this, Resource.String.file_intent_no_apps_error, ToastLength.Short).Show();
                Log.Error(TAG, ex.Message + ex.StackTrace);
            }
            // Finishes in every case, so this screen only lasts for the download.
            Finish();
        }

        public override void DialogKeyListener(Keycode keyCode, KeyEvent e)
        {
            if (keyCode == Keycode.Back)
                OnBackPressed();
        }

        public override void OnBackPressed()
        {
            // Cancelling first means a completion callback that runs later returns without hiding,
            // opening or toasting.
            cts.Cancel();
            HideDialog();
            Finish();
        }
    }
}
