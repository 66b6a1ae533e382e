/*
 * Launcher screen that chooses the first real screen, then finishes. An edit-number request goes
 * to HomeActivity. A returning user is signed in if needed and sent to the dashboard, or back to
 * number entry or to Exit. A first launch resumes an unexpired SMS-code step, starts number entry
 * again, or continues to profile setup once registered.
 */
using Android.App;
using Android.OS;
using Android.Content;
using System.Threading;
using System;
using Gem.Rest;
using Gem.Jabber;
using Gem.Droid;
using Gem.SQLite.BL;

namespace Gem.Droid
{
    [Activity(Theme = "@style/Theme.Splash",
        MainLauncher = true, NoHistory = true,
        ScreenOrientation = global::Android.Content.PM.ScreenOrientation.Portrait)]
    public class Splash : BaseActivity
    {
        public static Splash Instance;
        /// <summary>
        /// Guards OnCreate on this instance so the routing runs at most once per object.
        /// </summary>
        bool started;

        protected override void OnCreate(Bundle bundle)
        {
            if (started)
            {
                return;
            }
            started = true;

            base.OnCreate(bundle);

            // Exposed through the static field so other code can reach the running splash screen.
            Instance = this;

            if (Intent.GetBooleanExtra(GemConstants.EditFlag, false))
            {
                StartActivity(typeof(HomeActivity)); // settings' change number: a new number over the open dashboard
            }
            else if (!FirstLaunch)
            {
                if(IsOnline())
                {
                    SignInResult signInResult = null;

                    // A sign-in request is made only when no token is stored; with a token,
                    // signInResult stays null and the final else below opens the dashboard.
                    if (String.IsNullOrEmpty(Token))
                    {
                        signInResult = GemApp.Bootstrapper.Resolve<RestUtils>().SignIn(UserName, DeviceName(), DeviceUniqueId, AppVersion());
                    }

                    if (signInResult != null && signInResult.isSuccess)
                    {
                        Token = signInResult.data.token;

                        if (String.IsNullOrEmpty(Token))
                        {
                            GemApp.Bootstrapper.Resolve<RestUtils>().Exit(Token);
                        }
                        else
                        {
                            var intent = new Intent(this, typeof(DashboardActivity));
                            intent.AddFlags(ActivityFlags.NoAnimation);
                            StartActivity(intent);
                        }
                    }
                    else if(signInResult != null && signInResult.errorMessage != null && signInResult.errorMessage.code == 2)
                    {
                        var intent = new Intent(this, typeof(HomeActivity));
                        intent.AddFlags(ActivityFlags.NoAnimation);
                        StartActivity(intent);
                        
                        HideDialog();
                        Finish();
                    }
                    else if(signInResult != null && signInResult.isTokenExpired)
                    {
                        GemApp.Bootstrapper.Resolve<RestUtils>().Exit(Token);
                    }
                    else
                    {
                        // Reached when a token is already stored, or when sign-in failed in some
                        // other way; the stored token alone then decides between the dashboard and
                        // Exit.
                        if(String.IsNullOrEmpty(Token))
                        {
                            GemApp.Bootstrapper.Resolve<RestUtils>().Exit(Token);
                        }
                        else
                        {
                            var intent = new Intent(this, typeof(DashboardActivity));
                            intent.AddFlags(ActivityFlags.NoAnimation);
                            StartActivity(intent);
                        }
                    }
                }
                else 
                {
                    if(String.IsNullOrEmpty(Token))
                    {
                        GemApp.Bootstrapper.Resolve<RestUtils>().Exit(Token);
                    }
                    else
                    {
                        var intent = new Intent(this, typeof(DashboardActivity));
                        intent.AddFlags(ActivityFlags.NoAnimation);
                        StartActivity(intent);
                    }
                }
            }
            else
            {
                // Holds the splash on screen for one second before routing a first launch.
                Thread.Sleep(1000);

                //make registration
                if(!JabberRegistered)
                {
                    // Resumes code entry only when a code is marked as sent and its stored expiry
                    // is still in the future. Example: an expiry of 10:02 checked at 10:01 opens
                    // RegistrationActivity, while the same expiry checked at 10:03 clears the flag
                    // and returns to HomeActivity.
                    if(CodeSended == true && String.IsNullOrEmpty(CodeSendedTime) == false && DateTime.Parse(CodeSendedTime) > DateTime.Now)
                    {
                        var intent = new Intent(this, typeof(RegistrationActivity));
                        // RegistrationActivity reads this extra for its next code request.
                        intent.PutExtra(GemConstants.CountryCode, CountryCode);
                        intent.AddFlags(ActivityFlags.NoAnimation);
                        StartActivity(intent);
                    }
                    else
                    {
                        CodeSended = false;

                        var intent = new Intent(this, typeof(HomeActivity));
                        intent.AddFlags(ActivityFlags.NoAnimation);
                        StartActivity(intent);
                    }
                }
                else
                {
                    GemApp.Bootstrapper.Resolve<InsightsUtils>().Track("Splash Registered in API");
                    var intent = new Intent(this, typeof(UserInfoActivity));
                    StartActivity(intent);
                }
            }
            
            // Every path closes the splash after starting the next screen, so Back does not return
            // here.
            Finish ();
        }
    }
}
