/*
 * Base activity for the fragment-hosting screens. OnCreate resolves the shared JabberWrapper,
 * attaches a global unhandled-exception logger and subscribes five wrapper events to virtual no-op
 * handlers that subclasses override. OnDestroy detaches the same handlers. It also offers one
 * progress dialog shared by all instances, helpers that tint dialog titles, pass-through UserName
 * and Token properties backed by CacheUtils, asset font getters, and action-bar title helpers that
 * delegate to BaseActivity's static implementations.
 */
using Android.App;
using Android.Content;
using Android.OS;
using Android.Support.V4.App;
using Android.Preferences;
using Android.Support.V4.View;
using Android.Support.V4.Widget;
using Android.Views;

using System;

using Android.Content.PM;

using Android.Runtime;
using Android.Widget;
using Java.Security;
using Jabber;
using Android.Support.V4.Content;
using System.Reactive.Linq;
using Android.Graphics;
using Android.Util;
using Gem.SQLite.BL;
using Android.Locations;
using static Gem.SQLite.BL.Enums;
using System.Reactive;
using Java.Util;
using Gem.SQLite.BL.Managers;
using Gem.SQLite;
using Gem.Jabber;


namespace Gem.Droid
{
    [Activity(Label = "BaseFragmentActivity")]			
    public class BaseFragmentActivity : FragmentActivity
    {
        private const string TAG = "GEM.BaseFragmentActivity";

        /// <summary>
        /// Resolved in OnCreate. Every subscription made there is undone in OnDestroy with the same
        /// method groups, which is what lets each -= find and remove its handler.
        /// </summary>
        private JabberWrapper _jabberWrapper;

        private ISharedPreferences prefs;
        /// <summary>
        /// Static, so one dialog slot is shared by every instance of this class and its subclasses;
        /// ShowDialog replaces the dialog and HideDialog clears the slot.
        /// </summary>
        private static ProgressDialog progressDialog;

		protected override void OnCreate(Bundle bundle)
        {
            base.OnCreate(bundle);

            _jabberWrapper = GemApp.Bootstrapper.Resolve<JabberWrapper>();

            prefs = PreferenceManager.GetDefaultSharedPreferences(this);

            // Attached per activity instance, so while several of these activities are alive, each
            // one logs the same exception.
            AndroidEnvironment.UnhandledExceptionRaiser += UnhandledExceptionHandler;

            _jabberWrapper.Authenticated += AuthentificateChanged;
            _jabberWrapper.Disconnected += DisconnectChanged;
            _jabberWrapper.Error += ErrorChanged;
            _jabberWrapper.PresenceReceived += PresenceChanged;
            _jabberWrapper.GroupChatInviteReceived += InviteChanged;
        }

        protected override void OnDestroy()
        {
            AndroidEnvironment.UnhandledExceptionRaiser -= UnhandledExceptionHandler;

            _jabberWrapper.Authenticated -= AuthentificateChanged;
            _jabberWrapper.Disconnected -= DisconnectChanged;
            _jabberWrapper.Error -= ErrorChanged;
            _jabberWrapper.PresenceReceived -= PresenceChanged;
            _jabberWrapper.GroupChatInviteReceived -= InviteChanged;

            base.OnDestroy();
        }

        /// <summary>
        /// Only logs: it writes the exception to logcat and sends it to InsightsUtils. It does not
        /// change how the runtime handles the throwable.
        /// </summary>
        private void UnhandledExceptionHandler(object sender, RaiseThrowableEventArgs e)
        {
            Log.Error(TAG, e.Exception + e.Exception.Message + e.Exception.StackTrace);
            GemApp.Bootstrapper.Resolve<InsightsUtils>().LogCritical(e.Exception);   
        }

        /// <summary>
        /// This and the following handlers are empty hooks. Subclasses override them to react to
        /// the wrapper events wired in OnCreate.
        /// </summary>
        public virtual void DisconnectChanged(object sender, EventArgs data)
        {
        }

        public virtual void ErrorChanged(object sender, ErrorEventArgs data)
        {
        }

        public virtual void AuthentificateChanged(object sender, AuthentificateEventArgs data)
        {
        }

        public virtual void PresenceChanged(object sender, PresenceEventArgs data)
        {
        }

        public virtual void InviteChanged(object sender, GroupChatEventArgs data)
        {
        }
		
		/// <summary>
		/// Hides any earlier dialog first, so the static slot holds at most one. The final true
		/// makes the dialog indeterminate. The platform title divider and title views are then
		/// looked up by resource name and tinted tealish. The divider lookup tolerates a missing
		/// view through ?.
		/// </summary>
		public void ShowDialog(string title, string message)
		{
			HideDialog();
			progressDialog = ProgressDialog.Show(this, title, message, true);

		    int titleDividerId = progressDialog.Context.Resources.GetIdentifier("android:id/titleDivider", null, null);
		    View titleDivider = progressDialog.FindViewById(titleDividerId);
            titleDivider?.SetBackgroundColor(Resources.GetColor(Resource.Color.tealish));


            int alertTitleId = progressDialog.Context.Resources.GetIdentifier("android:id/alertTitle", null, null);
            TextView alertTitle = progressDialog.FindViewById<TextView>(alertTitleId);
            alertTitle.SetTextColor(Resources.GetColor(Resource.Color.tealish));
        }

        /// <summary>
        /// Only the message of the dialog currently showing changes; title and setCancellable are
        /// not used. Does nothing when no dialog is showing.
        /// </summary>
        public void EditDialog(string title, string message, bool setCancellable=false)
        {
            if(progressDialog!=null)
            {
                progressDialog.SetMessage(message);
            }
        }

        /// <summary>
        /// Same divider tint as ShowDialog, applied to any dialog passed in; SettingsTabFragment
        /// calls the AlertDialog variant after Show.
        /// </summary>
        public void SetRedLineDialog(Dialog dialog)
        {
            int titleDividerId = dialog.Context.Resources.GetIdentifier("android:id/titleDivider", null, null);
            View titleDivider = dialog.FindViewById(titleDividerId);
            titleDivider?.SetBackgroundColor(Resources.GetColor(Resource.Color.tealish));
        }
        public void SetRedLineAlertDialog(AlertDialog dialog)
        {
            int titleDividerId = dialog.Context.Resources.GetIdentifier("android:id/titleDivider", null, null);
            View titleDivider = dialog.FindViewById(titleDividerId);
            titleDivider?.SetBackgroundColor(Resources.GetColor(Resource.Color.tealish));
        }


        /// <summary>
        /// Cancels the dialog, then nulls the slot so a later EditDialog or HideDialog sees no
        /// dialog.
        /// </summary>
        public void HideDialog()
        {
            if (progressDialog!=null)
			{
				progressDialog.Cancel();
				progressDialog = null;
			}
		}

		/// <summary>
		/// Not stored here; every get or set resolves CacheUtils again, so the value always
		/// reflects the cache.
		/// </summary>
		public string UserName {get
			{
				return GemApp.Bootstrapper.Resolve<CacheUtils>().UserName;					
			}
			set{
				GemApp.Bootstrapper.Resolve<CacheUtils>().UserName = value;
			}
		}

		public string Token {get
			{
				return GemApp.Bootstrapper.Resolve<CacheUtils> ().Token;
			}
			set{
				GemApp.Bootstrapper.Resolve<CacheUtils>().Token = value;
			}
		}
			
		/// <summary>
		/// Builds a new Typeface from assets on every read; callers that use it several times get
		/// separate objects.
		/// </summary>
		public Typeface BoldFont
        {
            get
            {
                return Typeface.CreateFromAsset(Application.Context.Assets, GemConstants.BoldFont);
            }
        }

        public Typeface MediumFont
        {
            get
            {
                return Typeface.CreateFromAsset(Application.Context.Assets, GemConstants.MediumFont);
            }
        }

        /// <summary>
        /// Delegates to BaseActivity so both activity bases share one implementation.
        /// </summary>
        public void CenterActionBarTitle()
        {
            BaseActivity.CenterActionBarTitleImpl(this);
        }

        public void CenterActionBarSubTitle()
        {
            BaseActivity.CenterActionBarSubTitleImpl(this);
        }

        protected void SetActionBarTitles(string title, string subtitle = null)
        {
            BaseActivity.SetActionBarTitlesImpl(this, title, subtitle);
        }
        
    }
}
