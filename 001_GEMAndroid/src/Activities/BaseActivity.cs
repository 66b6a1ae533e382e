/*
 * Gives the plain activities shared plumbing. On create it initializes the cache if the database
 * repository is not yet set, then subscribes to the XMPP wrapper's Authenticated event, and
 * OnDestroy unsubscribes again. The session properties keep no local state: each read or write
 * passes straight through to the CacheUtils instance resolved from the container. One progress
 * dialog at a time lives in a field, with show, edit and hide helpers. Static helpers swap the
 * action bar title for a centred custom view, so activities that do not derive from this class can
 * use them too.
 */
using Android.App;
using Android.Content;
using Android.Graphics;
using Android.OS;
using Android.Views;
using Android.Widget;
using Gem.Jabber;
using Gem.SQLite.BL.Managers;

namespace Gem.Droid
{
    /// <summary>
    /// The base of the plain (not fragment) activities: the session and registration state kept by CacheUtils,
    /// the device's data, the fonts, the progress dialog, the centred action-bar titles and the XMPP login result.
    /// </summary>
    public class BaseActivity : Activity
    {
        /// <summary>
        /// Kept so that OnDestroy detaches the handler from the same instance it was attached to.
        /// </summary>
        private JabberWrapper _jabberWrapper;
        private ProgressDialog progressDialog;

        protected override void OnCreate(Bundle bundle)
        {
            base.OnCreate(bundle);

            // A null repository is taken as the sign that CacheUtils has not been initialized in
            // this process yet.
            if (DBManager._repository == null)
            {
                GemApp.Bootstrapper.Resolve<CacheUtils>().Initialize(ApplicationContext);
            }

            _jabberWrapper = GemApp.Bootstrapper.Resolve<JabberWrapper>();
            // Without the matching removal in OnDestroy, the wrapper would keep a reference to
            // this activity and call into it after it is gone.
            _jabberWrapper.Authenticated += OnAuthenticated;
        }

        protected override void OnDestroy()
        {
            _jabberWrapper.Authenticated -= OnAuthenticated;
            base.OnDestroy();
        }

        /// <summary>
        /// Does nothing here; derived activities override it to react to the XMPP login result.
        /// </summary>
        public virtual void OnAuthenticated(object sender, AuthentificateEventArgs data)
        {
        }

        // A key that reached the progress dialog (the back key, which cancels a cancelable one).
        public virtual void DialogKeyListener(Keycode keyCode, KeyEvent e)
        {
        }

        #region Session and registration state

        /// <summary>
        /// Resolved on every access rather than stored, so each property below goes to whatever
        /// CacheUtils the container returns.
        /// </summary>
        private static CacheUtils Cache
        {
            get { return GemApp.Bootstrapper.Resolve<CacheUtils>(); }
        }

        public bool FirstLaunch
        {
            get { return Cache.FirstLaunch; }
        }

        public string UserName
        {
            get { return Cache.UserName; }
            set { Cache.UserName = value; }
        }

        public string Token
        {
            get { return Cache.Token; }
            set { Cache.Token = value; }
        }

        public bool JabberRegistered
        {
            get { return Cache.JabberRegistered; }
            set { Cache.JabberRegistered = value; }
        }

        public bool CodeSended
        {
            get { return Cache.CodeSended; }
            set { Cache.CodeSended = value; }
        }

        public string CodeSendedTime
        {
            get { return Cache.CodeSendedTime; }
            set { Cache.CodeSendedTime = value; }
        }

        public string CountryCode
        {
            get { return Cache.CountryCode; }
            set { Cache.CountryCode = value; }
        }

        public bool OnlyValidationOfAccount
        {
            get { return Cache.OnlyValidationOfAccount; }
            set { Cache.OnlyValidationOfAccount = value; }
        }

        public string CodeHash
        {
            get { return Cache.CodeHash; }
            set { Cache.CodeHash = value; }
        }

        public string GuidString
        {
            get { return Cache.GuidString; }
            set { Cache.GuidString = value; }
        }

        public string ReferalInvitationText
        {
            get { return Cache.ReferalInvitationText; }
            set { Cache.ReferalInvitationText = value; }
        }

        public string DeviceUniqueId
        {
            get { return Cache.DeviceUniqueId; }
        }

        public bool IsOnline()
        {
            return Cache.IsOnline;
        }

        public string DeviceName()
        {
            return Cache.DeviceName;
        }

        public string AppVersion()
        {
            return Cache.AppVersion;
        }

        // Leaves the chat session and forgets the account on this device.
        public void Logout()
        {
            // The chat session is closed before the stored credentials are cleared; the setters
            // write the cleared values through to CacheUtils.
            GemApp.Bootstrapper.Resolve<JabberUtils>().Logout();
            UserName = null;
            Token = null;
            JabberRegistered = false;
        }

        #endregion

        #region Fonts

        public Typeface BoldFont
        {
            // A new Typeface is created from the asset on every get.
            get { return Typeface.CreateFromAsset(Application.Context.Assets, GemConstants.BoldFont); }
        }

        public Typeface MediumFont
        {
            get { return Typeface.CreateFromAsset(Application.Context.Assets, GemConstants.MediumFont); }
        }

        #endregion

        #region Dialogs

        public void ShowDialog(string title, string message, bool cancelable)
        {
            // Any dialog already showing is dismissed first, so progressDialog holds at most one.
            HideDialog();
            // The true argument makes the dialog indeterminate: a spinner with no progress value.
            progressDialog = ProgressDialog.Show(this, title, message, true, cancelable);
            // A cancel (the back key on a cancelable dialog) reaches DialogKeyListener as a
            // synthetic back-key down event, so subclasses handle it like a key press.
            progressDialog.CancelEvent += (sender, e) => DialogKeyListener(Keycode.Back, new KeyEvent(KeyEventActions.Down, Keycode.Back));
            SetRedLineDialog(progressDialog);
        }

        /// <summary>
        /// Only the message changes; title and cancelable are not used, and nothing happens when no
        /// dialog is showing.
        /// </summary>
        public void EditDialog(string title, string message, bool cancelable)
        {
            if (progressDialog != null)
            {
                progressDialog.SetMessage(message);
            }
        }

        public void HideDialog()
        {
            if (progressDialog != null)
            {
                progressDialog.Dismiss();
                progressDialog = null;
            }
        }

        public void SetRedLineDialog(Dialog dialog)
        {
            // The platform's title divider is looked up by name at run time; on a theme without it
            // no view is found and the null-conditional below skips the colouring.
            int titleDividerId = dialog.Context.Resources.GetIdentifier("android:id/titleDivider", null, null);
            View titleDivider = dialog.FindViewById(titleDividerId);
            titleDivider?.SetBackgroundColor(Resources.GetColor(Resource.Color.red));
        }

        public void SetRedLineAlertDialog(AlertDialog dialog)
        {
            SetRedLineDialog(dialog);
        }

        #endregion

        #region Action bar

        public void CenterActionBarTitle()
        {
            CenterActionBarTitleImpl(this);
        }

        public void SetActionBarTitles(string title, string subtitle)
        {
            SetActionBarTitlesImpl(this, title, subtitle);
        }

        public static void CenterActionBarTitleImpl(Activity activity)
        {
            // No subtitle is passed, so only the activity's title is centred.
            SetActionBarTitlesImpl(activity, activity.Title, null);
        }

        public static void CenterActionBarSubTitleImpl(Activity activity)
        {
            SetActionBarTitlesImpl(activity, activity.Title, activity.ActionBar.Subtitle);
        }

        // The title (and the subtitle under it, if any) in the middle of the action bar, in the app's font.
        public static void SetActionBarTitlesImpl(Activity activity, string title, string subtitle)
        {
            var layout = new LinearLayout(activity) { Orientation = Orientation.Vertical };
            layout.SetGravity(GravityFlags.Center);
            layout.AddView(new TextView(activity) { Text = title, Typeface = Typeface.CreateFromAsset(activity.Assets, GemConstants.BoldFont) });
            // A null or empty subtitle adds no second line, so the title alone sits in the middle.
            if (!string.IsNullOrEmpty(subtitle))
            {
                layout.AddView(new TextView(activity) { Text = subtitle, Typeface = Typeface.CreateFromAsset(activity.Assets, GemConstants.MediumFont) });
            }

            // The stock title is hidden so it does not show beside the custom view, and custom
            // display is enabled so that SetCustomView appears.
            activity.ActionBar.SetDisplayShowTitleEnabled(false);
            activity.ActionBar.SetDisplayShowCustomEnabled(true);
            activity.ActionBar.SetCustomView(layout);
        }

        #endregion
    }
}
