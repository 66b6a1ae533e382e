/*
 * Settings tab. Each row starts an activity: referral, profile edit or Splash with EditFlag, QR
 * code, or about. The exit button asks for logout confirmation. On confirm, the hosting
 * DashboardActivity shows a progress dialog. A background task then signs out over REST, logs out
 * of Jabber, deletes the push registration and resets the cached session values. Back on the UI
 * thread it hides the dialog and calls OnBackPressed. Both the fragment's Activity and the context
 * passed in are cast to DashboardActivity.
 */
using Android.App;
using Android.Content;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using System;
using Gem.Jabber;
using Gem.SQLite.BL.Managers;
using System.Threading.Tasks;
using Flurry.Analytics;


namespace Gem.Droid
{
    public class SettingsTabFragment : BaseFragment
    {
        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            FlurryAgent.LogEvent("Settings tab");
            GemApp.Bootstrapper.Resolve<GoogleAnalyticsService>().LogScreen("Setting tab");

            View view = inflater.Inflate(Resource.Layout.FragmentSettings, container, false);

            LinearLayout refBtn = view.FindViewById<LinearLayout>(Resource.Id.referal_button);
            LinearLayout editBtn = view.FindViewById<LinearLayout>(Resource.Id.edit_profile_button);
            // QR, change-code and about rows follow the same pattern; change-code reuses Splash
            // with EditFlag set.
            LinearLayout QRBtn = view.FindViewById<LinearLayout>(Resource.Id.qr_code_button);
            LinearLayout changeBtn = view.FindViewById<LinearLayout>(Resource.Id.change_code_button);
            LinearLayout aboutBtn = view.FindViewById<LinearLayout>(Resource.Id.aboutsection_btn);

            TextView refLabel = view.FindViewById<TextView>(Resource.Id.label_referrel);
            TextView editLabel = view.FindViewById<TextView>(Resource.Id.label_edit);
            TextView aulabel = view.FindViewById<TextView>(Resource.Id.label_au);

            TextView versionLabel = view.FindViewById<TextView>(Resource.Id.version_label);

            Button btnExit = view.FindViewById<Button>(Resource.Id.btnExit);

            refBtn.Click += (sender, e) =>
            {
                var intent = new Intent(Activity, typeof(ReferalActivity));
                StartActivity(intent);
            };

            editBtn.Click += (sender, e) =>
            {
                var intent = new Intent(Activity, typeof(UserInfoActivity));
                intent.PutExtra(GemConstants.EditFlag, true);
                StartActivity(intent);
            };

            QRBtn.Click += (sender, e) =>
            {
                var intent = new Intent(Activity, typeof(QRCodeActivity));
                StartActivity(intent);
            };

            changeBtn.Click += (sender, e) =>
            {
                var intent = new Intent(Activity, typeof(Splash));
                intent.PutExtra(GemConstants.EditFlag, true);
                StartActivity(intent);
            };

            aboutBtn.Click += (sender, e) =>
            {
                var intent = new Intent(Activity, typeof(AboutActivity));
                StartActivity(intent);
            };

            btnExit.Click += (sender, e) =>
            {
                ShowExitAlert(Activity);
            };


            return view;
        }

        /// <summary>
        /// Holds the dialog so the Cancel button's delegate can dismiss it. Each call to
        /// ShowExitAlert replaces it.
        /// </summary>
        AlertDialog alert;
        public void ShowExitAlert(Context mContext)
        {
            // The custom style gives the dialog its look; the title divider is tinted separately
            // after Show.
            AlertDialog.Builder builder = new AlertDialog.Builder(mContext, Resource.Style.AlertDialogCustom);

            builder.SetTitle(mContext.Resources.GetString(Resource.String.log_out_));
            builder.SetMessage(mContext.Resources.GetString(Resource.String.logout_text));


            builder.SetNegativeButton(mContext.Resources.GetString(Resource.String.Cancel_), delegate (object s, DialogClickEventArgs ee)
            {
                alert.Dismiss();
            });
            // Confirming shows the progress dialog on the UI thread first, then moves the logout
            // work to a background task.
            builder.SetPositiveButton(mContext.Resources.GetString(Resource.String.YES_), delegate (object s, DialogClickEventArgs ee)
            {
                ((DashboardActivity)Activity).ShowDialog(Resources.GetString(Resource.String.logout), Resources.GetString(Resource.String.logout_text_2));

                // The network calls run off the UI thread; the UI is only touched again through
                // RunOnUiThread.
                Task.Run(() =>
                {
                    // Steps run in order. A throw at any step skips the rest, including the cache
                    // reset. The dialog is still hidden and back is still pressed, because those
                    // calls sit outside the try.
                    try
                    {
                        GemApp.Bootstrapper.Resolve<RestUtils>().SignOut(((DashboardActivity)mContext).Token);

                        GemApp.Bootstrapper.Resolve<JabberUtils>().Logout();

                        GemApp.Bootstrapper.Resolve<RestUtils>().DeleteByGcmId(GemApp.Bootstrapper.Resolve<CacheUtils>().GemPushGcmRegistrationId);

                        // Clears the stored session: FirstLaunch set, user name and token nulled,
                        // Jabber registration flag cleared and the contact count set to zero.
                        GemApp.Bootstrapper.Resolve<CacheUtils>().FirstLaunch = true;
                        GemApp.Bootstrapper.Resolve<CacheUtils>().UserName = null;
                        GemApp.Bootstrapper.Resolve<CacheUtils>().Token = null;
                        GemApp.Bootstrapper.Resolve<CacheUtils>().JabberRegistered = false;

                        GemApp.Bootstrapper.Resolve<CacheUtils>().UpdateContactListCount(0);
                    }
                    catch (Exception e)
                    {
                        Console.WriteLine(e);
                    }

                    Console.WriteLine("if first : " + GemApp.Bootstrapper.Resolve<CacheUtils>().FirstLaunch);

                    ((DashboardActivity)mContext).RunOnUiThread(() =>
                    {
                        ((DashboardActivity)mContext).HideDialog();
                        ((DashboardActivity)mContext).OnBackPressed();
                    });
                });
            });


            // Tinting happens after Show, once the dialog's views exist.
            alert = builder.Create();
            alert.Show();

            SetRedLineAlertDialog(alert);
        }
    }
}
