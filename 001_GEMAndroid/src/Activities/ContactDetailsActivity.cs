/*
 * Shows one contact's name, phones and picture, found by the phone number passed in the intent,
 * and offers actions that depend on whether that number belongs to a registered app user. The
 * device address book supplies the name, phones and local photo; the cached app users supply the
 * app nickname and large avatar. Registered users get direct and group message buttons, and others
 * get only an invitation button. Each action opens its activity and finishes this one.
 */
using Android.App;
using Android.Content;
using Android.Provider;
using Android.Views;
using Android.Widget;
using Android.OS;
using Android.Net;
using Android.Graphics.Drawables;
using Gem.SQLite.BL;

namespace Gem.Droid
{
    /// <summary>
    /// Contact details view.
    /// </summary>
    [Activity (Label = "ContactDetailsActivity", ScreenOrientation = Android.Content.PM.ScreenOrientation.Portrait, Theme = "@style/Theme.Gem", ParentActivity = typeof(DashboardActivity))]
	public class ContactDetailsActivity : BaseActivity
	{
        /// <summary>
        /// GUI.
        /// </summary>
        private RelativeLayout btnSendMessage, btnSendGroupMessage, btnSendInvitation;

        /// <summary>
        /// GUI.
        /// </summary>
        private LinearLayout llInvite, llGroupChat;

        /// <summary>
        /// GUI.
        /// </summary>
		private TextView tvPhone;

        /// <summary>
        /// GUI.
        /// </summary>
		private ImageView ivContactPicture;

        protected override void OnCreate (Bundle bundle)
		{
            GemApp.Bootstrapper.Resolve<InsightsUtils>().Track("ContactDetailsActivity OnCreate");
            Flurry.Analytics.FlurryAgent.LogEvent("ContactDetails Activity");
            GemApp.Bootstrapper.Resolve<GoogleAnalyticsService>().LogScreen("ContactDetails Activity");

            base.OnCreate(bundle);

            SetContentView(Resource.Layout.ContactDetailsLayout);

            // Both lookups use the same receiver phone extra: user comes from the device contacts
            // and userGem from the cached app users. A null userGem means the number is not
            // registered.
            var user = GemApp.Bootstrapper.Resolve<CacheUtils>().GetContactFromDevice(Intent.GetStringExtra(GemConstants.ReceiverPhoneNumber));
            var userGem = GemApp.Bootstrapper.Resolve<CacheUtils>().GetGemUserFromPhones(Intent.GetStringExtra(GemConstants.ReceiverPhoneNumber));

            ActionBar.SetDisplayHomeAsUpEnabled(true);
            ActionBar.SetDisplayShowHomeEnabled(false);
			CenterActionBarTitle ();

			btnSendMessage = FindViewById<RelativeLayout> (Resource.Id.btnSendMessage);
			btnSendGroupMessage = FindViewById<RelativeLayout> (Resource.Id.btnSendGroupMessage);
			btnSendInvitation = FindViewById<RelativeLayout> (Resource.Id.btnSendInvitation);
			llInvite = FindViewById<LinearLayout> (Resource.Id.llInvite);
			llGroupChat = FindViewById<LinearLayout> (Resource.Id.llGroupChat);
			tvPhone = FindViewById<TextView> (Resource.Id.tvPhone);
			ivContactPicture = FindViewById<ImageView> (Resource.Id.ivContactPicture);
			ImageView imageViewStatus = FindViewById<ImageView> (Resource.Id.ivStatus);

            if (userGem != null)
            {
                btnSendMessage.Visibility = ViewStates.Visible;
                btnSendGroupMessage.Visibility = ViewStates.Visible;
                llInvite.Visibility = ViewStates.Gone;
                btnSendInvitation.Visibility = ViewStates.Gone;

                // The title joins the address book name with the app nickname, as "Name (nick)".
                SetActionBarTitles(string.Format("{0} ({1})", user.Nickname, userGem.Nickname), null);

                // Several numbers are stored separated by semicolons; adding a newline after each
                // puts them on separate lines.
                tvPhone.Text = !string.IsNullOrEmpty(user.Phone) ? user.Phone.Replace(";", ";\n") : string.Empty;
            }
            else
            {
                btnSendMessage.Visibility = ViewStates.Gone;
                btnSendGroupMessage.Visibility = ViewStates.Gone;
                llGroupChat.Visibility = ViewStates.Gone;
                llInvite.Visibility = ViewStates.Gone;
                btnSendInvitation.Visibility = ViewStates.Visible;

                SetActionBarTitles(user.Nickname, null);

                tvPhone.Text = !string.IsNullOrEmpty(user.Phone) ? user.Phone.Replace(";", ";\n") : string.Empty;
            }

            if (userGem != null && !string.IsNullOrEmpty(userGem.LargePhotoUrl))
			{
                UrlImageViewHelper.SetUrlDrawable(ivContactPicture, GemApp.Bootstrapper.Resolve<TextAndDateUtils>().NormilezeAvatarImageUrl(userGem.LargePhotoUrl), Resource.Drawable.missingAvatar);
			}
			else
			{
                // Without an app avatar, the photo comes from the device contacts provider, using
                // the contact's URI with "photo" appended. A DbId of 0 means there is no device
                // row, so the placeholder is shown instead.
                Android.Net.Uri person = ContentUris.WithAppendedId (ContactsContract.Contacts.ContentUri, user.DbId);
				Android.Net.Uri img = Android.Net.Uri.WithAppendedPath (person, "photo");

				if (user.DbId != 0) {
					ivContactPicture.SetImageURI (img);
				} else {
					ivContactPicture.SetImageResource (Resource.Drawable.missingAvatar);
				}
			}

			// The message buttons are visible only when userGem is set, which is why their
			// handlers read its phone.
			btnSendMessage.Click += (object a, System.EventArgs b) => 
			{
				Intent i = new Intent(this, typeof(ChatActivity));
				i.PutExtra(GemConstants.ReceiverPhoneNumber,userGem.Phone);
				i.AddFlags(ActivityFlags.NoAnimation);
				StartActivity(i);
				Finish();
			};

			btnSendGroupMessage.Click += (object a, System.EventArgs b) => 
			{
				Intent i = new Intent(this, typeof(InitiateGroupMessage));
				i.PutExtra(GemConstants.ReceiverPhoneNumber,userGem.Phone);
				i.AddFlags(ActivityFlags.NoAnimation);
				StartActivity(i);
				Finish();
			};

			// The invitation passes the device contact's phone string, which may hold several
			// numbers separated by semicolons.
			btnSendInvitation.Click += (object a, System.EventArgs b) => 
			{
				Intent i = new Intent(this, typeof(ReferalActivity));
				i.PutExtra(GemConstants.ReceiverPhoneNumber,user.Phone);
				StartActivity(i);
				Finish();
			};
		}
	}
}
