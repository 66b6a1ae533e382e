/*
 * Runs the phone-number sign-in screen. It builds a country list from the phone-number library and
 * preselects a calling code from the SIM or locale. The entered number is checked and confirmed
 * before anything is sent. When online, CheckUserSignedIn runs on the thread pool: a number
 * matching the cached successful entry signs in over REST and opens the dashboard; any other
 * number clears the cache and database and reconnects Jabber. The authentication result is then
 * handled in OnAuthenticated, which leads to RegistrationActivity. AutorizationFlag and
 * RegistrationFlag make sure one outcome is acted on only once.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;

using Android.App;
using Android.Content;
using Android.OS;
using Android.Telephony;
using Android.Views;
using Android.Views.InputMethods;
using Android.Widget;

using PhoneNumbers;

using Gem.Jabber;
using Gem.SQLite.BL.Managers;
using Gem.Rest;


namespace Gem.Droid
{
    [Activity(Label = "GEM",
        Theme = "@android:style/Theme.Holo.Light.NoActionBar", ScreenOrientation = Android.Content.PM.ScreenOrientation.Portrait)]
    public class HomeActivity : BaseActivity
    {
        const string TAG = "GEM.HomeActivity";

        ImageView btnContinue;
        EditText etPhoneNumber;
        TextView tvEnterPhoneNumber;
        TextView tvCountryCode;
        ImageView ivPlus;
        LinearLayout llHome;

        JabberWrapper _jabberWrapper;

        /// <summary>
        /// Calling code followed by the typed digits, with no '+' (for example "44" + "7911123"
        /// gives "447911123"). If Code was never set, the null concatenates as empty and only the
        /// typed digits remain.
        /// </summary>
        string UserInputPhone
        {
            get
            {
                return Code + etPhoneNumber.Text;
            }
        }

        /// <summary>
        /// Set once the success path or the not-authorized path has started, so repeated
        /// authentication callbacks don't start a second sign-in or registration. SignIn clears
        /// both when REST gives an unhandled failure.
        /// </summary>
        bool AutorizationFlag;
        bool RegistrationFlag;
        /// <summary>
        /// Guards against opening a second country dialog, since both ivPlus and tvCountryCode open
        /// it. It is cleared on item pick or cancel.
        /// </summary>
        bool DialogVisibility;
        string Code;
        AlertDialog.Builder builder;
        AlertDialog alert;

        protected override void OnCreate(Bundle bundle)
        {
            base.OnCreate(bundle);

            _jabberWrapper = GemApp.Bootstrapper.Resolve<JabberWrapper>();

            SetContentView(Resource.Layout.HomeView);
            llHome = FindViewById<LinearLayout>(Resource.Id.llHome);
            btnContinue = FindViewById<ImageView>(Resource.Id.btnLogin);
            etPhoneNumber = FindViewById<EditText>(Resource.Id.etPhoneNumberHome);
            tvEnterPhoneNumber = FindViewById<TextView>(Resource.Id.tvEnterPhone);
            tvCountryCode = FindViewById<TextView>(Resource.Id.tvCountryCode);
            ivPlus = FindViewById<ImageView>(Resource.Id.ivPlus);
            tvEnterPhoneNumber.Typeface = MediumFont;
            etPhoneNumber.Typeface = MediumFont;
            etPhoneNumber.ImeOptions = ImeAction.Done;
            etPhoneNumber.SetImeActionLabel(Resources.GetString(Resource.String.Done), ImeAction.Done);
            tvCountryCode.Typeface = MediumFont;
            // The country list must be built before GetDefaultCountryCode, which searches it.
            PrepareCountryList();
            GetDefaultCountryCode();

            // Tapping the background closes the soft keyboard.
            llHome.Click += (a, b) =>
            {
                var imm = (InputMethodManager)GetSystemService(Context.InputMethodService);
                imm.HideSoftInputFromWindow(etPhoneNumber.WindowToken, 0);
            };

            ivPlus.Click += (s, ee) =>
            {
                ShowCountryDialog();
            };

            tvCountryCode.Click += (sender, e) =>
            {
                ShowCountryDialog();
            };

            btnContinue.Click += (a, b) =>
            {
                if (ValidatePhoneNumber())
                {
                    ShowPhoneConfirmationDialog();
                }
            };

            // A failed validation disables the button and shows an error, so tapping the field
            // again clears both.
            etPhoneNumber.Click += (a, b) =>
            {
                btnContinue.Enabled = true;
                etPhoneNumber.Error = null;
            };

            // The keyboard's Done key goes through the same validation and confirmation as the
            // button. Other actions are left unhandled so default handling applies.
            etPhoneNumber.EditorAction += (sender, e) =>
            {
                if (e.ActionId == ImeAction.Done)
                {
                    btnContinue.PerformClick();
                }
                else
                {
                    e.Handled = false;
                }
            };
        }

        /// <summary>
        /// Checks only the combined length of calling code and digits, not the format: "44" +
        /// "7911123" is 9 characters and is rejected, while "1" + "555123456" is 10 and passes.
        /// </summary>
        public bool ValidatePhoneNumber()
        {
            if (UserInputPhone.Length < 10)
            {
                etPhoneNumber.Error = Resources.GetString(Resource.String.BadPhoneNumber);
                btnContinue.Enabled = false;
                return false;
            }
            else
            {
                btnContinue.Enabled = true;
                return true;
            }
        }

        /// <summary>
        /// Re-enables the inputs that the confirmation OK button disables, for when the user
        /// returns to this screen.
        /// </summary>
        protected override void OnResume()
        {
            base.OnResume();
            btnContinue.Enabled = true;
            etPhoneNumber.Enabled = true;
            etPhoneNumber.Error = null;
        }

        public override void OnBackPressed()
        {
            if (DashboardActivity.Instance != null)
            {
                Finish(); // from settings' change number, no new number: back to the dashboard, still signed in
                return;
            }
            // Reached from a fresh start: the session is logged out, the app goes to the
            // background and the Jabber login connection is closed before finishing.
            Logout();
            MoveTaskToBack(true);
            _jabberWrapper.CloseConnectionLogin();
            Finish();
        }


        public void ShowCountryDialog()
        {
            if (!DialogVisibility)
            {
                DialogVisibility = true;
                Dialog dialog = new Dialog(this, Resource.Style.CustomDialog);
                dialog.SetContentView(Resource.Layout.DialogCountryLayout);
                var lvSettings = dialog.FindViewById<ListView>(Resource.Id.lvSettings);

                // countryNames shares its order with the displayed list, so a clicked position
                // maps back to a display name. The name is then looked up again, so if two regions
                // share a display name, the first one's code wins.
                var countryNames = _countries.Select(x => x.Item2).ToList<string>();
                var list = _countries.Select(x => x.Item2 + "  (" + x.Item3 + ")").ToList<string>();
                var adapter = new ArrayAdapter<string>(this, Resource.Layout.ListItemLayout, Resource.Id.tvEmoje, list);

                lvSettings.Adapter = adapter;
                lvSettings.ItemClick += (sender, e) =>
                {
                    Code = _countries.Where(x => x.Item2 == countryNames[e.Position]).First().Item3;
                    // Code is stored without '+', and the label shows it in parentheses, for
                    // example "(44)".
                    tvCountryCode.Text = string.Format("({0})", Code);                  
                    dialog.Dismiss();
                    DialogVisibility = false;
                };

                dialog.SetCancelable(true);
                dialog.CancelEvent += (a, b) => RunOnUiThread(() =>
                {
                    DialogVisibility = false;
                    HideDialog();
                });

                dialog.SetTitle(Resource.String.CountryDialogTitle);
                dialog.Show();

                SetRedLineDialog(dialog);
            }
        }

        public override void OnAuthenticated(object sender, AuthentificateEventArgs data)
        {
            if (data.Result)
            {
                // Success is handled on a pool thread because SignIn makes a blocking REST call.
                // UI changes are posted back with RunOnUiThread.
                ThreadPool.QueueUserWorkItem((state) =>
                {
                    if (!AutorizationFlag && !RegistrationFlag)
                    {
                        UserName = UserInputPhone;
                        AutorizationFlag = true;
                        RunOnUiThread(() =>
                        {
                            etPhoneNumber.Enabled = true;
                            btnContinue.Enabled = true;
                        });

                        _jabberWrapper.CloseConnectionLogin();
                        SignIn();
                    }
                });
            }
            else if (data.Reason == GemConstants.NotAutorized && !RegistrationFlag)
            {
                UserName = UserInputPhone;
                RegistrationFlag = true;
                var intent = new Intent(this, typeof(RegistrationActivity));
                intent.PutExtra(GemConstants.CountryCode, Code);
                intent.AddFlags(ActivityFlags.ReorderToFront);
                StartActivity(intent);
                HideDialog();
                _jabberWrapper.CloseConnectionLogin();
                Finish();
            }
        }

        /// <summary>
        /// Asks REST for a verification code for UserName and Code. A registered phone stores the
        /// code hash, guid and an expiry of now plus CodeSendTimeOut minutes, then opens
        /// RegistrationActivity in validation-only mode. Error code 2 opens registration with
        /// JabberRegistered set. Any other failure resets both flags and hides the progress dialog.
        /// </summary>
        public void SignIn()
        {
            RestUtils restUtils = GemApp.Bootstrapper.Resolve<RestUtils>();
            var codeResult = restUtils.RequestCode(UserName, Code, DeviceUniqueId, AppVersion()); //обращаемся к REST чтобы проверить существует ли такой аккаунт на сервере

            if ((codeResult != null) &&
                 codeResult.isSuccess &&
                 codeResult.data.phoneRegistered)
            {


                CodeHash = codeResult.data.phoneCodeHash;
                GuidString = codeResult.data.guid;
                CodeSended = true;
                CodeSendedTime = DateTime.Now.AddMinutes(GemConstants.CodeSendTimeOut).ToString();

                // Tells the next screen that the account already exists and only needs the code
                // confirmed.
                OnlyValidationOfAccount = true;

                Intent intent = new Intent(this, typeof(RegistrationActivity));
                intent.PutExtra(GemConstants.CountryCode, Code);
                intent.AddFlags(ActivityFlags.ReorderToFront);
                StartActivity(intent);
                Finish();
            }
            else
            {
                if ((codeResult != null) &&
                     !codeResult.isSuccess &&
                     codeResult.errorMessage.code == 2) // 2: if phone number is not registred on system
                {
                    RunOnUiThread(() =>
                    {
                        JabberRegistered = true;
                        var intent = new Intent(this, typeof(RegistrationActivity));
                        intent.PutExtra(GemConstants.CountryCode, Code);
                        intent.AddFlags(ActivityFlags.ReorderToFront);
                        StartActivity(intent);
                        HideDialog();
                        Finish();
                    });
                }
                else
                {
                    // Clearing both flags lets a later authentication result be acted on again.
                    AutorizationFlag = false;
                    RegistrationFlag = false;
                    RunOnUiThread(() =>
                    {

                        HideDialog();
                    });
                }

                // Checked apart from the branches above, so an expired token also logs out on top
                // of whichever branch ran.
                if ((codeResult != null) && 
                    (codeResult.isTokenExpired))
                {
                    RunOnUiThread(() =>
                    {
                        GemApp.Bootstrapper.Resolve<RestUtils>().Exit(Token);
                    });
                }
            }
        }
        
        /// <summary>
        /// Shows the number as "(+code) digits" for confirmation, for example "(+44) 7911123".
        /// </summary>
        public void ShowPhoneConfirmationDialog()
        {
            builder = new AlertDialog.Builder(this, Resource.Style.CustomAlertDialog);
            View v = LayoutInflater.From(this).Inflate(Resource.Layout.ConfirmationPhoneNumberLayout, null);
            builder.SetView(v);
            builder.SetTitle(Resources.GetString(Resource.String.PhoneNumber));
            TextView textView = v.FindViewById<TextView>(Resource.Id.tvEmoje);
            textView.Text = string.Format("(+{0}) {1}", Code, etPhoneNumber.Text);

            builder.SetPositiveButton(Resources.GetString(Resource.String.OK), (s, ee) =>
            {
                // OK locks the inputs and shows a wait dialog. They stay locked until OnResume or
                // one of the failure paths releases them.
                btnContinue.Enabled = false; //disable input form
                etPhoneNumber.Enabled = false;
                ShowDialog(this.Resources.GetString(Resource.String.PLEASEWAIT), this.Resources.GetString(Resource.String.WaitForAuthrization), false);

                var isOnline = GemApp.Bootstrapper.Resolve<CacheUtils>().IsOnline;
                if (isOnline)
                {
                    // Confirming a number while a dashboard exists means the number is being
                    // changed. That session is ended before the new number is checked.
                    if (DashboardActivity.Instance != null)
                    {
                        DashboardActivity.Instance.Finish(); // a new number: the signed-in account's dashboard and chat session end
                        Logout();
                    }
                    ThreadPool.QueueUserWorkItem(CheckUserSignedIn);
                }
                else
                {
                    btnContinue.Enabled = true;
                    etPhoneNumber.Enabled = true;
                    HideDialog();
                    Toast.MakeText(this, Resource.String.NoConnectionText, ToastLength.Short).Show();
                }
            });

            builder.SetNegativeButton(Resources.GetString(Resource.String.Cancel), (s, ee) =>
            {
                alert.Dismiss();
                alert.SetView(null);
            });
            alert = builder.Create();
            alert.Show();

            SetRedLineAlertDialog(alert);
        }

        PhoneNumberUtil phoneNumberUtil;
        List<Tuple<string, string, string>> _countries;

        /// <summary>
        /// Builds (region ISO code, country name in the UI language, calling code as text) for
        /// every supported region, sorted by name. Regions that share a calling code each get their
        /// own entry; for example "US" and "CA" both carry "1".
        /// </summary>
        void PrepareCountryList()
        {
            phoneNumberUtil = PhoneNumberUtil.GetInstance();

            _countries = new List<Tuple<string, string, string>>();
            var map = phoneNumberUtil.GetSupportedRegions().GroupBy(phoneNumberUtil.GetCountryCodeForRegion).ToDictionary(g => g.Key, g => g.ToList());

            foreach (KeyValuePair<int, List<string>> code in map)
            {
                foreach (string region in code.Value)
                {
                    // A locale made from the UI language and the region, so GetDisplayCountry
                    // gives the country's name in the user's language.
                    Java.Util.Locale locale = new Java.Util.Locale(Resources.Configuration.Locale.Language, region);
                    _countries.Add(new Tuple<string, string, string>(region, locale.GetDisplayCountry(locale), code.Key.ToString()));
                }
            }

            _countries = _countries.OrderBy(x => x.Item2).Select(x => new Tuple<string, string, string>(x.Item1, x.Item2, x.Item3)).ToList();
        }

        /// <summary>
        /// Prefers the SIM's country ISO and falls back to the default locale's country. The value
        /// is upper-cased to match the region codes. If no region matches, the first entry in
        /// alphabetical order is used. If both sources are empty, Code keeps its previous value and
        /// the label shows it in parentheses.
        /// </summary>
        public void GetDefaultCountryCode()
        {
            TelephonyManager mTelephonyMgr = (TelephonyManager)GetSystemService(Context.TelephonyService);
            string countryCode = mTelephonyMgr.SimCountryIso;

            if (string.IsNullOrEmpty(countryCode))
            {
                countryCode = Java.Util.Locale.Default.Country;
            }
            if (!string.IsNullOrEmpty(countryCode))
            {
                var country = _countries.Where(x => x.Item1 == countryCode.ToUpperInvariant()).FirstOrDefault() ?? _countries.FirstOrDefault();
                {
                    if (country != null)
                    {
                        Code = country.Item3;
                    }
                }
            }
            tvCountryCode.Text = String.Format("({0})", Code);
        }

        /// <summary>
        /// Runs on a pool thread. Only a number equal to the cached last successful entry tries
        /// REST sign-in. A success with a non-empty token opens the dashboard. Any other case wipes
        /// the cache and database, re-initialises the cache and reconnects Jabber with this number,
        /// whose result comes back through OnAuthenticated.
        /// </summary>
        void CheckUserSignedIn(Object state)
        {
            if ((GemApp.Bootstrapper.Resolve<CacheUtils>().GemSuccessedEntry == UserInputPhone))
            {
                UserName = UserInputPhone;
                RestUtils restUtils = GemApp.Bootstrapper.Resolve<RestUtils>();
                SignInResult signInResult = restUtils.SignIn(UserName, DeviceName(), DeviceUniqueId, AppVersion());

                if ((signInResult != null) && (signInResult.isSuccess && ((signInResult.data != null) && (signInResult.data.token != null))))
                {
                    //РЕЗУЛЬФТАТ УСПЕХ
                    CodeSended = false;
                    JabberRegistered = true;
                    OnlyValidationOfAccount = false;
                    Token = signInResult.data.token;

                    // A non-null but empty token is treated as a failure: the inputs are unlocked
                    // and the session is ended.
                    if (string.IsNullOrEmpty(Token)) //Rest arror: on some phones get Token:"" from request and cant be sent all time
                    {
                        RunOnUiThread(() =>
                        {
                            etPhoneNumber.Enabled = true;
                            btnContinue.Enabled = true;
                            HideDialog();
                        });
                        restUtils.Exit(Token);
                    }
                    else
                    {
                        RunOnUiThread(() =>
                        {
                            Intent intent = new Intent(this, typeof(DashboardActivity));
                            intent.AddFlags(ActivityFlags.ReorderToFront);
                            StartActivity(intent);
                            HideDialog();
                            Finish();
                        });
                    }
                }
                else
                {
                    // A failed sign-in is handled like a new number: local data is cleared and
                    // Jabber authentication starts over.
                    GemApp.Bootstrapper.Resolve<CacheUtils>().CleanCache();
                    DBManager._repository.CleanDatabase();
                    GemApp.Bootstrapper.Resolve<CacheUtils>().Initialize(this.ApplicationContext);
                    _jabberWrapper.Reconnect(UserInputPhone, DBManager._repository.GetUsersPhones(), DeviceName(), string.Empty, string.Empty, 0);
                }
            }
            else
            {
                GemApp.Bootstrapper.Resolve<CacheUtils>().CleanCache();
                DBManager._repository.CleanDatabase();
                GemApp.Bootstrapper.Resolve<CacheUtils>().Initialize(this.ApplicationContext);
                _jabberWrapper.Reconnect(UserInputPhone, DBManager._repository.GetUsersPhones(), DeviceName(), string.Empty, string.Empty, 0);
            }
        }

        /// <summary>
        /// Opens the dashboard, hides the progress dialog and closes this screen.
        /// </summary>
        void NewUserRegistration()
        {
            Intent intent = new Intent(this, typeof(DashboardActivity));
            intent.AddFlags(ActivityFlags.ReorderToFront);
            StartActivity(intent);
            HideDialog();
            Finish();
        }
    }
}
