/*
 * Runs the SMS-code step of sign-up and re-validation: on creation it requests a code unless one
 * is already marked as sent, then waits for the user to enter it. The continue button checks
 * connectivity, code length and the stored guid, then follows one of three paths: sign-in with the
 * code when only the account is being validated, Jabber registration first (whose result arrives
 * in OnAuthenticated, which then calls Register), or Register directly. Shared state such as
 * CodeSended, CodeSendedTime, GuidString, Token and JabberRegistered is read and written here, and
 * Splash reads the same values to decide where to route. Network calls run on Task.Run, and UI
 * changes go back through RunOnUiThread or the handler.
 */
using Android.App;
using Android.OS;
using Android.Widget;
using Android.Views;
using System;
using System.Runtime;
using System.Security.Cryptography;
using System.Text;
using Android.Content;
using Gem.Rest;
using Android.Views.InputMethods;
using Gem.Jabber;
using Gem.SQLite.BL;
using System.Threading.Tasks;

namespace Gem.Droid
{
    [Activity(Label = "RegistrationActivity", ScreenOrientation = global::Android.Content.PM.ScreenOrientation.Portrait, Theme = "@android:style/Theme.Holo.Light.NoActionBar")]
    public class RegistrationActivity : BaseActivity
    {
        const string TAG = "GEM.RegistrationActivity";
        JabberWrapper _jabberWrapper;
        /// <summary>
        /// Held so that callbacks posted through the handler, such as the failure toast in
        /// OnAuthenticated, have an activity context to use.
        /// </summary>
        global::Android.App.Activity Instance;
        /// <summary>
        /// Created in OnCreate on the UI thread, so work posted to it (the resend timer and the
        /// Jabber failure toast) runs on that thread.
        /// </summary>
        global::Android.OS.Handler handler;


        ImageView btnRegistrationContinue;
        EditText etSmsCode;
        TextView tvMessageWasSent;
        TextView tvEnterSmsCode;
        TextView tvResendText;
        ImageView ivEditPhone;
        ImageView ivResendSms;

        LinearLayout llRegistration;

        /// <summary>
        /// Set once Jabber registration has succeeded and Register has been started, so a repeated
        /// authentication event cannot call Register a second time.
        /// </summary>
        bool RegistrationApiFlag = false;
        /// <summary>
        /// Set only when this screen itself starts Jabber registration; OnAuthenticated ignores
        /// events that arrive while it is false.
        /// </summary>
        bool RegistrationJabberFlag = false;

        protected override void OnCreate(Bundle bundle)
        {
            // Resolved before base.OnCreate, so the wrapper is already set when the base class
            // starts running.
            _jabberWrapper = GemApp.Bootstrapper.Resolve<JabberWrapper>();

            base.OnCreate(bundle);

            SetContentView(Resource.Layout.Registration);

            Instance = this;

            handler = new global::Android.OS.Handler();

            // Passed on to the code request in SendSms together with UserName.
            CountryCode = Intent.GetStringExtra(GemConstants.CountryCode);

            llRegistration = FindViewById<LinearLayout>(Resource.Id.llRegistration);
            btnRegistrationContinue = FindViewById<ImageView>(Resource.Id.btnRegistrationContinue);
            etSmsCode = FindViewById<EditText>(Resource.Id.etSmsCode);
            tvMessageWasSent = FindViewById<TextView>(Resource.Id.tvMessageWasSent);
            tvEnterSmsCode = FindViewById<TextView>(Resource.Id.tvEnterSmsCode);
            tvResendText = FindViewById<TextView>(Resource.Id.tvResendText);
            ivEditPhone = FindViewById<ImageView>(Resource.Id.ivEditPhone);
            ivResendSms = FindViewById<ImageView>(Resource.Id.ivResendSms);


            etSmsCode.Typeface = MediumFont;
            etSmsCode.ImeOptions = ImeAction.Done;

            this.tvEnterSmsCode.Typeface = this.MediumFont;
            this.tvMessageWasSent.Typeface = this.BoldFont;


            // A tap on the background layout dismisses the soft keyboard.
            llRegistration.Click += (a, b) =>
            {
                var imm = (InputMethodManager)GetSystemService(global::Android.Content.Context.InputMethodService);
                imm.HideSoftInputFromWindow(etSmsCode.WindowToken, 0);
            };

            // Re-enables the button and clears the length error that ValidateSmsCode may have set,
            // so the user can retry after correcting the code.
            etSmsCode.Click += (a, b) =>
             {
                 btnRegistrationContinue.Enabled = true;
                 etSmsCode.Error = null;
             };

            // The Done key triggers the same validation and submit path as tapping the continue
            // button; other editor actions are left unhandled so the default behaviour still
            // applies.
            etSmsCode.EditorAction += (sender, e) =>
              {
                  if (e.ActionId == ImeAction.Done)
                  {
                      btnRegistrationContinue.PerformClick();
                      HideKeyboard();
                  }
                  else
                  {
                      e.Handled = false;
                  }
              };

            // Returns to HomeActivity to enter a different number. The cached code state is
            // cleared first, so Splash and a later visit here do not reuse a code sent to the old
            // number.
            ivEditPhone.Click += (sender, e) => {
                var intent = new Intent(this, typeof(HomeActivity));
                intent.AddFlags(ActivityFlags.NoAnimation);
                StartActivity(intent);

                CodeSended = false;
                CodeSendedTime = null;
                OnlyValidationOfAccount = false;
                Logout();
                Finish();
            };

            // Available only after UpdateResendSms has shown the icon once the timeout has passed;
            // it sends a fresh code through the same SendSms path.
            ivResendSms.Click += (sender, e) =>
            {
                ShowDialog(Resources.GetString(Resource.String.pleaseWait), Resources.GetString(Resource.String.sms_is_sending), false);
                SendSms();
            };

            btnRegistrationContinue.Click += (a, b) =>
              {
                  if (GemApp.Bootstrapper.Resolve<CacheUtils>().IsOnline)
                  {
                      if (ValidateSmsCode(etSmsCode.Text))
                      {
                          if (!String.IsNullOrEmpty(GuidString)) // the server checks the code against the guid it was sent with
                          {
                              ShowDialog(Resources.GetString(Resource.String.pleaseWait), Resources.GetString(Resource.String.login_wait), false);

                              // Validation-only mode signs in with the code instead of
                              // registering, and it goes straight to the dashboard when a token
                              // comes back.
                              if (OnlyValidationOfAccount)
                              {
                                  Task.Run(new Action(() =>
                                  {
                                      var responce = GemApp.Bootstrapper.Resolve<RestUtils>().SignInWithCode(UserName, DeviceName(), etSmsCode.Text, GuidString, AppVersion());

                                      RunOnUiThread(() =>
                                      {
                                          if (responce != null && responce.isSuccess)
                                          {
                                              CodeSended = false;
                                              JabberRegistered = true;
                                              OnlyValidationOfAccount = false;
                                              Token = responce.data.token;

                                              // A successful response without a token is treated
                                              // as a failed sign-in and is passed to Exit instead
                                              // of opening the dashboard.
                                              if (String.IsNullOrEmpty(Token))
                                              {
                                                  HideDialog();
                                                  GemApp.Bootstrapper.Resolve<RestUtils>().Exit(Token);
                                              }
                                              else
                                              {

                                                  var intent = new Intent(this, typeof(DashboardActivity));
                                                  intent.AddFlags(ActivityFlags.NoAnimation);
                                                  StartActivity(intent);
                                                  HideDialog();
                                                  Finish();
                                              }
                                          }
                                          else
                                          {
                                              HideDialog();
                                              Toast.MakeText(this, Resources.GetString(Resource.String.wrong_sms), ToastLength.Short).Show();
                                          }
                                      });
                                  }));
                              }
                              else if (!JabberRegistered && !RegistrationApiFlag) // once registered in Jabber here, a new code goes to Register() alone
                              {
                                  RegistrationJabberFlag = true;
                                  _jabberWrapper.RegisterUser(UserName);
                              }
                              else
                              {
                                  GemApp.Bootstrapper.Resolve<InsightsUtils>().Track("RegistrationActivity Already registered in Jabber");
                                  Register();
                              }
                          }
                          else
                          {
                              Toast.MakeText(this, Resources.GetString(Resource.String.wrong_sms), ToastLength.Short).Show();
                          }
                      }
                  }
                  else
                  {
                      Toast.MakeText(this, Resource.String.noInternetConnection, ToastLength.Short).Show();
                  }
              };

            // When a code is already marked as sent, for example after the app was reopened, no
            // new SMS is requested and the cached guid is used.
            if (CodeSended == false)
            {
                ShowDialog(Resources.GetString(Resource.String.pleaseWait), Resources.GetString(Resource.String.sms_is_sending), false);
                SendSms();
            }
            else
            {
                GemApp.Bootstrapper.Resolve<InsightsUtils>().Track("RegistrationActivity Used cached sms");
            }

            GemApp.Bootstrapper.Resolve<GoogleAnalyticsService>().LogScreen("RegistrationActivity");
        }

        /// <summary>
        /// Same keyboard dismissal as the layout tap handler; it is called after Done submits the
        /// code.
        /// </summary>
        public void HideKeyboard()
        {
            var imm = (InputMethodManager)GetSystemService(global::Android.Content.Context.InputMethodService);
            imm.HideSoftInputFromWindow(etSmsCode.WindowToken, 0);
        }

        /// <summary>
        /// Starts the once-per-second polling of the resend timeout one second after the screen
        /// resumes.
        /// </summary>
        protected override void OnResume()
        {
            base.OnResume();

            this.handler.PostDelayed(() =>
            {
                this.UpdateResendSms();
            }, 1000);
        }

        /// <summary>
        /// Compares the stored expiry with the current time and swaps the resend icon and text,
        /// then reposts itself so the check repeats every second. Example: a code sent at 10:00
        /// with a timeout of 2 minutes stores 10:02, so from 10:02 the icon is shown and the text
        /// is hidden. Nothing changes while no code is marked as sent.
        /// </summary>
        public void UpdateResendSms()
        {
            if (CodeSended && CodeSendedTime != null)
            {
                // The value was written with DateTime.ToString() in SendSms, so parsing depends on
                // the same current culture being in effect.
                DateTime parsedSendedTime = DateTime.Parse(CodeSendedTime);
                if (parsedSendedTime < DateTime.Now)
                {
                    ivResendSms.Visibility = ViewStates.Visible;
                    tvResendText.Visibility = ViewStates.Invisible;
                }
                else
                {
                    ivResendSms.Visibility = ViewStates.Invisible;
                    tvResendText.Visibility = ViewStates.Visible;
                }
            }

            this.handler.PostDelayed(() =>
            {
                this.UpdateResendSms();
            }, 1000);
        }


        /// <summary>
        /// Requests a code on a background task, using RequestCode with the device id when only the
        /// account is being validated, or SendSms for a new registration. On success it stores the
        /// hash, the guid that the continue button later needs, and the expiry time. On any failed
        /// or empty response it shows an error and, after 1.5 seconds, opens HomeActivity.
        /// </summary>
        public void SendSms()
        {
            if (GemApp.Bootstrapper.Resolve<CacheUtils>().IsOnline)
            {
                Task.Run(new Action(() =>
                {
                    Gem.Rest.RequestCode requestCode = null;

                    if (OnlyValidationOfAccount)
                    {
                        requestCode = GemApp.Bootstrapper.Resolve<RestUtils>().RequestCode(UserName, CountryCode, DeviceUniqueId, AppVersion());
                    }
                    else
                    {
                        requestCode = GemApp.Bootstrapper.Resolve<RestUtils>().SendSms(UserName, CountryCode, AppVersion());
                    }

                    if (requestCode != null && requestCode.data != null && requestCode.isSuccess)
                    {
                        GemApp.Bootstrapper.Resolve<InsightsUtils>().Track("RegistrationActivity Get success sms responce");

                        RunOnUiThread(() =>
                        {
                            ivResendSms.Visibility = ViewStates.Invisible;
                            tvResendText.Visibility = ViewStates.Visible;

                            HideDialog();
                        });

                        CodeHash = requestCode.data.phoneCodeHash;
                        this.GuidString = requestCode.data.guid;

                        CodeSended = true; // code  sended , if we close application we do not need send it again
                        // The expiry is now plus GemConstants.CodeSendTimeOut minutes, stored as a
                        // string; UpdateResendSms and Splash both compare it with DateTime.Now.
                        CodeSendedTime = DateTime.Now.AddMinutes(GemConstants.CodeSendTimeOut).ToString();
                    }
                    else
                    {
                        GemApp.Bootstrapper.Resolve<InsightsUtils>().Track("RegistrationActivity Get bad sms responce");

                        RunOnUiThread(async () =>
                        {
                            HideDialog();

                            Toast.MakeText(this, Resources.GetString(Resource.String.sms_sending_error), ToastLength.Short).Show();
                            await Task.Delay(1500);
                            var intent = new Intent(this, typeof(HomeActivity));
                            intent.AddFlags(ActivityFlags.NoAnimation);
                            StartActivity(intent);
                        });
                    }
                }));
            }
            else
            {
                HideDialog();
                Toast.MakeText(this, Resource.String.noInternetConnection, ToastLength.Short).Show();
            }
        }

        /// <summary>
        /// Checks only the length, not whether the characters are digits. Example: "1234" sets the
        /// error and disables the button, returning false; "12345" enables the button and returns
        /// true.
        /// </summary>
        public bool ValidateSmsCode(string text)
        {
            if (text.Length != 5)
            {
                this.etSmsCode.Error = Resources.GetString(Resource.String.sms_code_must_contains_5_digitals);
                this.btnRegistrationContinue.Enabled = false;

                return false;
            }
            else
            {
                this.btnRegistrationContinue.Enabled = true;
                return true;
            }
        }

        /// <summary>
        /// Receives the Jabber authentication result that follows RegisterUser. On success the
        /// registration connection is closed and the API sign-up in Register runs once. On failure
        /// the dialog is hidden and an error toast is posted to the UI thread.
        /// </summary>
        public override void OnAuthenticated(object sender, Jabber.AuthentificateEventArgs data)
        {
            if (RegistrationJabberFlag)
            {
                if (data.Result)
                {
                    if (!RegistrationApiFlag)
                    {
                        RegistrationApiFlag = true;
                        GemApp.Bootstrapper.Resolve<InsightsUtils>().Track("RegistrationActivity Registered in Jabber");
                        _jabberWrapper.CloseConnectionRegister();
                        Register();
                    }
                }
                else
                {
                    handler.Post(() =>
                    {
                        HideDialog();
                        Toast.MakeText(Instance, Resources.GetString(Resource.String.jabber_login_error), ToastLength.Short).Show();
                    });
                }
            }
        }

        /// <summary>
        /// Signs up through the REST API with the entered code and the stored guid. An empty token
        /// is reported as a wrong code. A token marks registration done, clears the cached-code
        /// flag and moves on to UserInfoActivity.
        /// </summary>
        public void Register()
        {
            RunOnUiThread(() =>
            {
                ShowDialog(Resources.GetString(Resource.String.pleaseWait), Resources.GetString(Resource.String.sms_is_sending), false);
            });

            Task.Run(new Action(() =>
            {
                Token = GemApp.Bootstrapper.Resolve<RestUtils>().SignUp(UserName, UserName, DeviceName(), DeviceUniqueId, AppVersion(), etSmsCode.Text, GuidString);
                if (String.IsNullOrEmpty(Token))
                {
                    RunOnUiThread(() =>
                    {
                        HideDialog();
                        Toast.MakeText(this, Resources.GetString(Resource.String.wrong_sms), ToastLength.Short).Show();
                    });
                }
                else
                {
                    CodeSended = false;
                    JabberRegistered = true;

                    GemApp.Bootstrapper.Resolve<InsightsUtils>().Track("RegistrationActivity Registered in API");

                    RunOnUiThread(() =>
                    {
                        var intent = new Intent(this, typeof(UserInfoActivity));
                        StartActivity(intent);
                        HideDialog();
                        Finish();
                    });
                }
            }));
        }

        /// <summary>
        /// Hashes the UTF-8 bytes of the input with MD5 and writes each of the 16 bytes as two
        /// lowercase hex characters, which gives a 32-character string.
        /// </summary>
        private static string GetMD5Hash(string input)
        {
            var sBuilder = new StringBuilder();
            var data = MD5.Create().ComputeHash(Encoding.UTF8.GetBytes(input));
            foreach (var t in data)
            {
                sBuilder.Append(t.ToString("X2").ToLower());
            }
            return sBuilder.ToString();
        }
    }
}
