/*
 * Lets the user pick a destination for text passed in the intent, choosing either from recent
 * chats or from contacts. The two filter labels swap which adapter backs the single list and
 * recolour themselves to show the active one. A tap opens ChatActivity with the chosen receiver
 * and the text, then closes this screen.
 */
using Android.App;
using Android.Views;
using Android.Widget;
using Android.OS;
using System;
using System.Runtime;
using Android.Content;
using Android.Content.PM;

namespace Gem.Droid
{
	[Activity (Label = "@string/сhoose_chat", Theme = "@style/Theme.Gem", ScreenOrientation = ScreenOrientation.Portrait)]			
	public class ResendMessage : BaseActivity
	{
		ChatHistoryAdapter chatHistoryAdapter;
		ContactsAdapter contactAdapter;

        ListView chatHistoryList;
		TextView emptyList;
		TextView filterRecents;
		TextView filterContacts;

        string resendText;

		/// <summary>
		/// Tracks which adapter is currently shown, so ReceiverName resolves a tapped position
		/// against the same list the user sees.
		/// </summary>
		bool isRecentFilter;

		/// <summary>
		/// Positions are valid only in the active adapter; the same index maps to different
		/// receivers in the recents list and the contacts list.
		/// </summary>
		public string ReceiverName(int position)
		{ 
			return isRecentFilter ? chatHistoryAdapter.GetReceiverName (position) : contactAdapter.GetReceiverName (position);
		}

		void InitControls ()
		{
            chatHistoryList = FindViewById <ListView>(Resource.Id.roster);
            emptyList = FindViewById<TextView>(Resource.Id.emptyContacts);
			filterRecents = FindViewById<TextView> (Resource.Id.filterRecents);
			filterContacts = FindViewById<TextView> (Resource.Id.filterContacts);
		}

		void InitAdapters()
		{
			// The recents adapter gets the chat history list once, at creation.
			chatHistoryAdapter = new ChatHistoryAdapter (this, GemApp.Bootstrapper.Resolve<CacheUtils>().GetChatHistoryList());
			contactAdapter = new ContactsAdapter (this, GemApp.Bootstrapper.Resolve <CacheUtils>().UserName);
		}

		protected override void OnCreate (Bundle bundle)
		{
			base.OnCreate (bundle);
            SetContentView(Resource.Layout.ResendMessage);

            // Carried unchanged to ChatActivity when a receiver is chosen.
            resendText = Intent.GetStringExtra(GemConstants.ResendText);

			//Initializators
			InitControls ();
			InitAdapters ();

            chatHistoryList.EmptyView = emptyList;
            chatHistoryList.ItemClick += OnChatHistoryItemClick;

			filterRecents.Click += (object sender, EventArgs e) => {
				isRecentFilter = true;
				filterRecents.SetTextColor (this.Resources.GetColor (Resource.Color.gem_primary_color));
				filterContacts.SetTextColor (this.Resources.GetColor (Resource.Color.light_grey_a));
				chatHistoryList.Adapter = chatHistoryAdapter;
				chatHistoryAdapter.NotifyDataSetChanged ();
			};

			filterContacts.Click += (object sender, EventArgs e) => {
				isRecentFilter = false;
				filterContacts.SetTextColor (this.Resources.GetColor (Resource.Color.gem_primary_color));
				filterRecents.SetTextColor (this.Resources.GetColor (Resource.Color.light_grey_a));
				chatHistoryList.Adapter = contactAdapter;
				contactAdapter.NotifyDataSetChanged ();
				chatHistoryList.EmptyView = emptyList;
			};

			// Simulated tap that makes recents the starting view, so the adapter, colours and
			// isRecentFilter are set before the user interacts.
			filterRecents.PerformClick ();
        }

        private void OnChatHistoryItemClick (object sender, AdapterView.ItemClickEventArgs e)
        {
            var intent = new Intent (this, typeof (ChatActivity));
			intent.PutExtra (GemConstants.ReceiverPhoneNumber, ReceiverName (e.Position));
			intent.PutExtra(GemConstants.ResendText,resendText);
            intent.AddFlags(ActivityFlags.NoAnimation);
            StartActivity (intent);

			// Finishing means that returning from the chat does not land back on this picker.
			this.Finish ();
        }
    }
}
