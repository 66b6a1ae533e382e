/*
 * Lets the user set a nickname and an optional profile picture, then sends both to
 * RestUtils.UpdateProfile. OnCreate wires the handlers. Tapping the picture offers camera or
 * gallery, and each result comes back through OnActivityResult, which forwards it to CropImage.
 * The crop result is then decoded, compressed into the image byte array and shown. The continue
 * button checks the name with ValidateName, runs the update on a thread-pool thread and posts
 * toasts and navigation back to the UI thread. The editFlag intent extra decides whether the
 * cached profile is preloaded and whether DashboardActivity opens after saving.
 */
using System;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.OS;
using Android.Widget;
using Java.IO;
using System.IO;
using System.Threading;
using Android.Net;
using Android.Provider;
using Android.Graphics;
using System.Reactive.Linq;
using System.Linq;
using Gem.SQLite.BL;
using Android.Graphics.Drawables;
using System.Collections.Generic;

namespace Gem.Droid
{   
    [Activity(Label = "UserInfoActivity",  ScreenOrientation = Android.Content.PM.ScreenOrientation.Portrait, Theme = "@android:style/Theme.Holo.Light.NoActionBar")]			
    public class UserInfoActivity : BaseActivity 
    {
        /// <summary>
        /// Request codes for StartActivityForResult; OnActivityResult dispatches on them, so
        /// PickImageId, CropImageId and CameraImageId (0) must stay distinct.
        /// </summary>
        public static readonly int PickImageId = 1000;
        public static readonly int CropImageId = 100;
        /// <summary>
        /// Static holder shared across activity instances: _dir is set by
        /// CreateDirectoryForPictures, _file is replaced on each camera launch and read back when
        /// the camera returns, and bitmap is cleared in OnCreate when a camera app exists.
        /// </summary>
        public static class App {  
            public static Java.IO.File _file;  
            public static Java.IO.File _dir;  
            public static Bitmap bitmap; 
        }

       
        ImageView btnContinue;
        ImageView btnFacebook;
        EditText etName;
        TextView tvEnterName;
        ImageView ivPicture;
        LinearLayout llUserInfo;
        /// <summary>
        /// JPEG bytes of the cropped picture, filled in OnActivityResult; it stays null until a
        /// crop succeeds and is passed as-is to UpdateProfile.
        /// </summary>
        byte[] image;
        Bitmap profileImage;
        public string code;
        public string guid;
        public static readonly int CameraImageId = 0; 

        /// <summary>
        /// Set in OnCreate to the most recently created instance and passed to UriUtils.getPath
        /// when a gallery Uri is resolved.
        /// </summary>
        public static UserInfoActivity Instance;
        AlertDialog.Builder builder;
        AlertDialog alert;
       
        protected override void OnCreate(Bundle bundle)
        {
            GemApp.Bootstrapper.Resolve<InsightsUtils>().Track("UserInfoActivity OnCreate");
            Flurry.Analytics.FlurryAgent.LogEvent("UserInfo Activity");
            GemApp.Bootstrapper.Resolve<GoogleAnalyticsService>().LogScreen("UserInfo Activity");
            base.OnCreate(bundle);

            SetContentView(Resource.Layout.UserInfo);
            Instance = this;
            // When true the screen edits an existing profile: fields are preloaded below, and
            // saving finishes without opening the dashboard.
            var editFlag = base.Intent.GetBooleanExtra(GemConstants.EditFlag, false);
        

            llUserInfo = FindViewById<LinearLayout>(Resource.Id.llUserInfo);
            btnContinue = FindViewById<ImageView>(Resource.Id.btnContinue);
            btnFacebook = FindViewById<ImageView>(Resource.Id.btnFacebook);
            etName = FindViewById<EditText>(Resource.Id.etName);
            tvEnterName = FindViewById<TextView>(Resource.Id.tvEnterName);
            ivPicture = FindViewById<ImageView>(Resource.Id.ivPicture);

            etName.Typeface = MediumFont;
            etName.ImeOptions = Android.Views.InputMethods.ImeAction.Done;
            tvEnterName.Typeface = MediumFont;

            // Tapping the background hides the soft keyboard attached to the name field.
            llUserInfo.Click += (a, b) => 
            {
                
                Android.Views.InputMethods.InputMethodManager inputManager =
                    (Android.Views.InputMethods.InputMethodManager)GetSystemService(Context.InputMethodService);
                inputManager.HideSoftInputFromWindow(etName.WindowToken, Android.Views.InputMethods.HideSoftInputFlags.None);
            };

            // Re-enables continue and clears the error that ValidateName sets for a blank name.
            etName.Click += (a, b) =>
            {
                btnContinue.Enabled = true;
                etName.Error = null;
            };

            // Switches to the Facebook flow, forwarding editFlag, and finishes this screen so Back
            // does not return to it.
            btnFacebook.Click += (a, b) =>
            {
                var intent = new Intent(this, typeof(FacebookActivity));
                intent.PutExtra(GemConstants.EditFlag, editFlag);
                StartActivity(intent);
                Finish();
            };

			btnContinue.Click += (a, b) => 
			{
                // A blank or whitespace-only name sets the field error and disables the button, so
                // no dialog or upload starts.
                if(!ValidateName(etName.Text)){
                    return;
                }
				ShowDialog(Resources.GetString(Resource.String.loadMsg), Resources.GetString(Resource.String.cannotUpdateProfile), false);
				// The online check and profile update run off the UI thread; toasts and navigation
				// are posted back with RunOnUiThread.
				ThreadPool.QueueUserWorkItem(state =>
				{
                    if(GemApp.Bootstrapper.Resolve<CacheUtils>().IsOnline)
                    {
                        // The trimmed name is sent, so surrounding spaces are dropped; image is
                        // null when no picture was cropped.
                        if(GemApp.Bootstrapper.Resolve<RestUtils>().UpdateProfile(UserName, etName.Text.Trim(), image, Token))
                        {
                            RunOnUiThread(() =>
   			                {
                                Toast.MakeText(this, Resource.String.profile_updated, ToastLength.Short).Show();
                                HideDialog();
                                // During first-time setup the dashboard opens next; in edit mode
                                // finishing simply returns to the caller.
                                if(!editFlag){
                                    var intent = new Intent(this, typeof(DashboardActivity));
                                    StartActivity(intent);                                                                     
                                }
                                Finish();
   			                });
                        } 
                        else 
                        {
                            RunOnUiThread(() =>
   			                {
                                HideDialog();
                                Toast.MakeText(this, Resource.String.cannotUpdateProfile, ToastLength.Short).Show();                        
   			                });
                        }
                    } 
                    else 
                    {
                        HideDialog();
                        RunOnUiThread(() =>
                        {
                            Toast.MakeText(this, Resource.String.noInternet, ToastLength.Short).Show();                            
                        });
                    }                  
				});
			};

            ivPicture.Click += (a, b) =>
            {

                AlertDialog.Builder _builder = new AlertDialog.Builder(this, Android.Resource.Style.ThemeHoloLight);
                _builder.SetMessage(Resource.String.cameraOrGalery)
                    .SetPositiveButton(Resource.String.camera, (s,e) => {
                        // The camera writes to a new, uniquely named JPEG inside App._dir, and the
                        // same File is read back in OnActivityResult, so _file must not change
                        // between the launch and the result.
                        Intent _intent = new Intent(MediaStore.ActionImageCapture);
                        App._file = new Java.IO.File(App._dir, string.Format("myPhoto_{0}.jpg", Guid.NewGuid()));
                        _intent.PutExtra(MediaStore.ExtraOutput,Android.Net.Uri.FromFile(App._file));
                        StartActivityForResult(_intent,CameraImageId);
                    } )
                    .SetNegativeButton(Resource.String.galery, (s,e) => {
                        // Builds a GET_CONTENT chooser for any image type; the pick returns with
                        // PickImageId.
                        Intent = new Intent();        
                        Intent.SetType("image/*");     
                        Intent.SetAction(Intent.ActionGetContent);            
                        StartActivityForResult(Intent.CreateChooser(Intent, Resources.GetString(Resource.String.selectPicture)), PickImageId);     
                    });
                alert = _builder.Create();
                alert.Show();
                SetRedLineAlertDialog(alert);
            };       

            // The pictures directory is created only when some activity can handle image capture.
            if (IsThereAnAppToTakePictures()) {                
                CreateDirectoryForPictures();
                App.bitmap = null;
            }
            // In edit mode the cached profile fills in the nickname, and the cursor goes after its
            // last character; concatenating with string.Empty makes a null Text count as length 0.
            if (editFlag) {                
                var profile = GemApp.Bootstrapper.Resolve<CacheUtils>().GetGemUser(UserName);
                if(profile != null)
                {
                    etName.Text = profile.Nickname;
                    etName.SetSelection((string.Empty + etName.Text).Length);
                    if (string.IsNullOrEmpty(profile.LargePhotoUrl)) {
                        UrlImageViewHelper.SetUrlDrawable (ivPicture, profile.LargePhotoUrl, Resource.Drawable.silhouette);
                    } else if(App.bitmap != null) {
                        ivPicture.SetImageBitmap(App.bitmap);
                    } else {
                        UrlImageViewHelper.SetUrlDrawable (ivPicture, profile.LargePhotoUrl, Resource.Drawable.silhouette);
                    }
                }
            }

        }

        /// <summary>
        /// Asks PackageManager for activities that handle image capture in the default category; a
        /// null or empty list yields false.
        /// </summary>
        private bool IsThereAnAppToTakePictures()
        {
            Intent intent = new Intent(MediaStore.ActionImageCapture);
            IList<ResolveInfo> availableActivities = 
                PackageManager.QueryIntentActivities(intent, PackageInfoFlags.MatchDefaultOnly);
            return availableActivities != null && availableActivities.Count > 0;
        }

        /// <summary>
        /// Uses a folder named by the appName string inside the shared public Pictures directory,
        /// and Mkdirs creates it along with any missing parents.
        /// </summary>
        private void CreateDirectoryForPictures() {            
            App._dir = new Java.IO.File(
                Android.OS.Environment.GetExternalStoragePublicDirectory(
                    Android.OS.Environment.DirectoryPictures), Resources.GetString(Resource.String.appName));            
            if (!App._dir.Exists()) {
                App._dir.Mkdirs();            
            }
        }

        /// <summary>
        /// Chains picker results into cropping: a gallery pick or a camera shot starts CropImage
        /// with CropImageId, and only the crop result updates image and the preview. Results other
        /// than Ok change nothing.
        /// </summary>
        protected override void OnActivityResult(int requestCode, Result resultCode, Intent data)
        {
            if (requestCode == PickImageId) {
                if ((resultCode == Result.Ok) && (data != null))   {
                    Intent imageIntent = new Intent(this, typeof(CropImage));
                    // The scale extra is false for gallery images and true for camera photos; it
                    // is passed on to CropImage.
                    imageIntent.PutExtra("scale", false);
                    // CropImage takes a file path under GemConstants.ImageUrl, so the content Uri
                    // is converted to a path first.
                    imageIntent.PutExtra(GemConstants.ImageUrl, UriUtils.getPath(Instance, data.Data));
                    StartActivityForResult(imageIntent, CropImageId);
                }
            }
            if (requestCode == CameraImageId) {
                 
                if (resultCode == Result.Ok) {
                    
                    Intent imageIntent = new Intent(this, typeof(CropImage));
                    imageIntent.PutExtra("scale", true);
                    imageIntent.PutExtra(GemConstants.ImageUrl, App._file.Path);
                    StartActivityForResult(imageIntent, CropImageId);
                 }
            }

            if(requestCode == CropImageId)
            {
                if (resultCode == Result.Ok) {
                    var imageUrl = data.GetStringExtra(GemConstants.ImageUrl);
                    // Decodes the cropped file, compresses it as JPEG at quality 50 of 100 into
                    // image, and shows the bitmap in the preview.
                    using (Bitmap b = BitmapFactory.DecodeFile(imageUrl))
                    {
                        using (MemoryStream ms = new MemoryStream()) {
                            b.Compress(Bitmap.CompressFormat.Jpeg, 50, ms);
                            image = ms.ToArray();                            
                        }
                        ivPicture.SetImageBitmap(b);                        
                    }
                }
            }            
        }

        /// <summary>
        /// Queries the MediaStore data column for the Uri and returns the first row's file path, or
        /// null when the query gives no cursor.
        /// </summary>
        private string GetPathToImage(Android.Net.Uri uri) {
            string path = null;
            string[] projection = {MediaStore.Images.ImageColumns.Data };
            using (var cursor = ManagedQuery(uri, projection, null, null, null)) 
            {
                if (cursor != null) {   
                    var columnIndex = cursor.GetColumnIndexOrThrow(MediaStore.Images.ImageColumns.Data);
                    cursor.MoveToFirst();
                    path = cursor.GetString(columnIndex);
                }
            }

            return path;
        }

          
        /// <summary>
        /// Returns a horizontally mirrored copy: PreScale(-1, 1) negates x, so a pixel at x lands
        /// at width-1-x. The new bitmap's density is set to 160 (mdpi).
        /// </summary>
        BitmapDrawable flip(BitmapDrawable d) {
            
            var m = new Matrix();
            m.PreScale(-1, 1);
            var src = d.Bitmap;
            Bitmap dst = Bitmap.CreateBitmap(src, 0, 0, src.Width, src.Height, m, false);
            dst.Density = 160;
            return new BitmapDrawable(dst);
        }

        /// <summary>
        /// Fails for null, empty or whitespace text and shows the nickname error; otherwise
        /// re-enables continue. For example, "  " fails and " a " passes.
        /// </summary>
        public bool ValidateName(string text)
        {
            if(string.IsNullOrWhiteSpace(text)){
                etName.Error = Resources.GetString(Resource.String.validateNickname);
                btnContinue.Enabled = false;
                return false;
            } else {
                btnContinue.Enabled = true;
                return true;
            }
          
        }
    }
}
