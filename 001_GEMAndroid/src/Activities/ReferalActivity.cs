/*
 * Shows the user's referrals, fetched over REST on a background task, split into connected ones
 * (signed up) and pending ones. The plus menu offers three ways to add one: editing the email
 * invitation text, picking from contacts through SelectReferalActivity, or typing a number. Every
 * add path ends in AddReferal. AddReferal registers the number over REST, appends it to
 * pendingList, rebuilds the pending adapter and opens the SMS app with the invitation. A phone
 * string containing semicolons is first shown as a list to choose one number. RemoveReferal drops
 * a number from both the server and pendingList.
 */
using System.Collections.Generic;
using Android.App;
using Android.Content;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.OS;
using Android.Views;
using Android.Widget;
using Gem.Rest;
using System;
using System.Threading.Tasks;

namespace Gem.Droid
{
	[Activity (Label = "@string/connect_friend", Theme = "@style/Theme.Gem", ScreenOrientation = Android.Content.PM.ScreenOrientation.Portrait)]
	public class ReferalActivity : BaseActivity
	{
		/// <summary>
		/// Set in OnCreate. Used as the context for dialogs and adapters built inside event
		/// handlers.
		/// </summary>
		public static ReferalActivity instance;
		/// <summary>
		/// Request code for the contact picker, matched in OnActivityResult.
		/// </summary>
		public static readonly int SelectReferalId = 6;
		private TextView tvConnected, tvPending;
		private ListView lvConnectedList, lvPendingList;
		private LinearLayout llReferal;
		public List<ReferalItem> connectedList = new List<ReferalItem>();
		/// <summary>
		/// Static and replaced on every load. AddReferal and RemoveReferal change it in place, then
		/// rebuild the pending adapter from it.
		/// </summary>
		public static List<ReferalItem> pendingList = new List<ReferalItem>();
		private ReferalsConnectedListAdapter	 connectedAdapter;
		private ReferalsPendingListAdapter pendingAdapter;
		private AlertDialog.Builder builder;
		private AlertDialog alert;
		private string phoneList;

		protected override void OnCreate(Bundle bundle)
		{
			GemApp.Bootstrapper.Resolve<InsightsUtils>().Track("ReferalActivity OnCreate");
			Flurry.Analytics.FlurryAgent.LogEvent("Referal Activity");
			GemApp.Bootstrapper.Resolve<GoogleAnalyticsService>().LogScreen("Referal Activity");
			base.OnCreate(bundle);
			instance = this;
			SetContentView(Resource.Layout.ConnectedFriendsList);
			// May hold one number or several separated by semicolons. When non-empty, it is
			// offered through ShowListDialog once the referrals have loaded.
			phoneList = Intent.GetStringExtra (GemConstants.ReceiverPhoneNumber);
			ActionBar.SetHomeButtonEnabled(true);
			ActionBar.SetDisplayHomeAsUpEnabled(true);
			ActionBar.SetIcon(new ColorDrawable(Resources.GetColor(Android.Resource.Color.Transparent)));
			CenterActionBarTitle();

			tvConnected = FindViewById<TextView>(Resource.Id.tvConnectedTitle);
			tvPending = FindViewById<TextView>(Resource.Id.tvPendingTitle);
			lvConnectedList = FindViewById<ListView>(Resource.Id.lvConnectedList);
			lvConnectedList.EmptyView = FindViewById<TextView>(Resource.Id.tvConnectedEmptyView);
			lvPendingList = FindViewById<ListView>(Resource.Id.lvPendingList);
			lvPendingList.EmptyView = FindViewById<TextView>(Resource.Id.tvPendingEmptyView);
			llReferal = FindViewById<LinearLayout> (Resource.Id.llReferal);
			// Kept hidden until the fetched lists are bound, then shown in the UI-thread block
			// below.
			llReferal.Visibility = ViewStates.Gone;
			ShowDialog(Resources.GetString(Resource.String.progress_dialog_title),Resources.GetString(Resource.String.progress_dialog_message),true);
			Task.Run(async () => {
				var referals = await RestApiHelper.Instance.GetReferals(UserName);
				pendingList = new List<ReferalItem>();
				connectedList = new List<ReferalItem>();

				// A null response leaves both lists empty, so both titles show a count of 0.
				if(referals != null){
					foreach(var item in referals){
						if(item.signUp)
							connectedList.Add(item);
						else
							pendingList.Add(item);
					}
				}
				// Adapters are built on the background task but only attached to the lists on the
				// UI thread.
				connectedAdapter = new ReferalsConnectedListAdapter(this,connectedList);
				pendingAdapter = new ReferalsPendingListAdapter(this,pendingList);
			RunOnUiThread(() => {
					lvConnectedList.Adapter = connectedAdapter;
					lvPendingList.Adapter = pendingAdapter;
					// Produces titles such as "Connected (3)", using the list sizes at bind time.
					tvConnected.Text = string.Format("{0} ({1})", Resources.GetString(Resource.String.Connected), connectedList.Count);
					tvPending.Text = string.Format("{0} ({1})", Resources.GetString(Resource.String.Pending), pendingList.Count);
					llReferal.Visibility = ViewStates.Visible;
                    if(!string.IsNullOrEmpty(phoneList))
                        ShowListDialog(phoneList);

					HideDialog();
				});
				
				
			});
		}


		public override bool OnCreateOptionsMenu(IMenu menu)
		{
			MenuInflater.Inflate(Resource.Menu.plus_menu, menu);
			return base.OnCreateOptionsMenu(menu);
		}

		public override bool OnOptionsItemSelected(IMenuItem item)
		{
			switch (item.ItemId)
			{
				case Android.Resource.Id.Home:
					Finish();
					return true;
				case Resource.Id.plus:
					// Option positions 0, 1 and 2 map to email text, contacts and manual input in
					// the click handler below.
					Dialog dialog = new Dialog(instance, Resource.Style.AppCompatAlertDialog);
					dialog.SetContentView(Resource.Layout.single_list);
					var lv = dialog.FindViewById<ListView>(Resource.Id.listView);
					var values = new[] { Resources.GetString(Resource.String.Email), Resources.GetString(Resource.String.Contacts), Resources.GetString(Resource.String.ManualInput) };
					var adapter = new ArrayAdapter<string>(instance, Resource.Layout.colored_row,Resource.Id.tvRowTitle, values);
					lv.Adapter = adapter;
					lv.ItemClick += (sender, e) => {
						if(e.Position == 0){

							builder = new AlertDialog.Builder(instance, Resource.Style.AppCompatAlertDialog);
							var view = LayoutInflater.From(instance).Inflate (Resource.Layout.email, null);
							builder.SetView(view);
							builder.SetTitle(Resources.GetString(Resource.String.Email) + ":");
							var email = view.FindViewById<EditText> (Resource.Id.etName);
							// Prefilled with the current invitation text, which AddReferal later
							// uses as the SMS body.
							email.Text = ReferalInvitationText;
							builder.SetPositiveButton(Resources.GetString(Resource.String.ok), (s,ee) => {
								// Saves the edited text, then clicks the plus view again so the
								// option list can be reached once more.
								ReferalInvitationText = email.Text;
								FindViewById(Resource.Id.plus).PerformClick();
							});
							builder.SetNegativeButton(Resources.GetString(Resource.String.Cancel), (s,ee) => {
								// Cancel closes the dialog and detaches its view.
								alert.Dismiss();
								alert.SetView(null);
							});
							alert = builder.Create();
							alert.Show();
							SetRedLineAlertDialog(alert);
						}else
						if(e.Position == 1){
							// The chosen number comes back through OnActivityResult with request
							// code SelectReferalId.
							Intent intent = new Intent(this, typeof(SelectReferalActivity));
							StartActivityForResult(intent, SelectReferalId);
						}else{
							builder = new AlertDialog.Builder(instance, Resource.Style.AppCompatAlertDialog);
							var view = LayoutInflater.From(instance).Inflate (Resource.Layout.ManualReferalInput, null);
							builder.SetView(view);
							builder.SetTitle(Resources.GetString(Resource.String.PhoneWithCountryCode));
							builder.SetPositiveButton(Resources.GetString(Resource.String.ok), (s,ee) => {
								// The typed text is passed to AddReferal as entered.
								var name = view.FindViewById<EditText> (Resource.Id.etName);
								AddReferal(name.Text);                                 
							});
							builder.SetNegativeButton(Resources.GetString(Resource.String.Cancel), (s,ee) => {
								alert.Dismiss();
								alert.SetView(null);
							});
							alert = builder.Create();
							alert.Show();
							SetRedLineAlertDialog(alert);
						}
						// The option dialog is closed after any choice.
						dialog.Dismiss();
					};
					dialog.SetCancelable(true);
					// Cancelling the option list also hides any progress dialog.
					dialog.CancelEvent += (a, b) => {
						RunOnUiThread(HideDialog);
					};
					dialog.SetTitle(Resource.String.AddReferal);
					dialog.Show();
					SetRedLineDialog(dialog);
					return true;

				default:
					return base.OnOptionsItemSelected(item);
			}
		}

		protected override void OnActivityResult(int requestCode, Result resultCode, Intent data)
		{
			// Reacts only to the contact picker, and only on success with data present.
			if (requestCode == SelectReferalId && resultCode == Result.Ok && data != null)
			{
				RunOnUiThread(() => {
					// The progress dialog shown here is hidden at the end of AddReferal, or by
					// cancelling the choice list.
					ShowDialog(Resources.GetString(Resource.String.progress_dialog_title), Resources.GetString(Resource.String.progress_dialog_message), true);	
				});
				var phoneReferal = data.GetStringExtra(GemConstants.ReceiverPhoneNumber);
	            ShowListDialog(phoneReferal);
				
			}
		}

        /// <summary>
        /// Without a semicolon the string goes straight to AddReferal. With one, e.g. "111;222", a
        /// two-row list appears, and tapping row 1 adds "222". The argument must not be null, since
        /// Contains is called on it.
        /// </summary>
        public void ShowListDialog(string phoneReferal){
            if (phoneReferal.Contains(";")){
				Dialog dialog = new Dialog(instance, Resource.Style.AppCompatAlertDialog);
                dialog.SetContentView(Resource.Layout.single_list);
                string[] phones = phoneReferal.Split(';');
                var adapter = new ArrayAdapter<string>(instance, Resource.Layout.colored_row,Resource.Id.tvRowTitle, phones);
                var lv = dialog.FindViewById<ListView>(Resource.Id.listView);
                lv.Adapter = adapter;
                lv.ItemClick += (sender, e) => {
                    dialog.Dismiss();
                    AddReferal(phones[e.Position]);
                };
                dialog.SetCancelable(true);
                dialog.CancelEvent += (a, b) => {
                    RunOnUiThread(HideDialog);
                };
                dialog.SetTitle(Resource.String.ChooseReferal);
                dialog.Show();
                SetRedLineDialog(dialog);
            }else{
                AddReferal(phoneReferal);
            }
		}
        public void RemoveReferal(string phoneReferal)
		{
			// The server removal runs in the background without being awaited. The local list and
			// view update right away, whatever its outcome.
			Task.Run(() => RestApiHelper.Instance.RemoveReferal(phoneReferal));
			// Removes every pending entry with that phone, not just the first.
			pendingList.RemoveAll(x => x.phone == phoneReferal);
			RunOnUiThread(() => {
				// The pending adapter is rebuilt from the list rather than notified, and the count
				// in the title is refreshed.
				pendingAdapter = new ReferalsPendingListAdapter(instance, pendingList);
				lvPendingList.Adapter = pendingAdapter;
				tvPending.Text = string.Format("{0} ({1})", Resources.GetString(Resource.String.Pending), pendingList.Count);
			});
		}

        public void AddReferal(string phoneReferal){
            Task.Run(() => {
			var response = RestApiHelper.Instance.AddReferal(UserName, phoneReferal);
            // Status 0 means the referral was accepted. Statuses 1 and 2 show the exists and
            // wrong-phone messages. A null response or any other status shows nothing and just
            // hides the progress dialog.
            if(response?.status == 0){
                // A local pending item stamped with the current time is added, so the view updates
                // without refetching.
                pendingList.Add(new ReferalItem() { createdAt = DateTime.Now, phone = phoneReferal, signUp = false });
                RunOnUiThread(() => {
                    pendingAdapter = new ReferalsPendingListAdapter(instance,pendingList);
                    lvPendingList.Adapter = pendingAdapter;
                    tvPending.Text = string.Format("{0} ({1})", Resources.GetString(Resource.String.Pending), pendingList.Count);
                });
                try{
                    // Prefixes "+" and URI-encodes the number, e.g. "15551234" becomes
                    // "smsto:%2B15551234".
                    var uri = Android.Net.Uri.Parse ("smsto:" + Android.Net.Uri.Encode("+" + phoneReferal));
                    var intent = new Intent (Intent.ActionSendto, uri);
                    // Falls back to the inviteMessage resource when no custom invitation text was
                    // set.
                    intent.PutExtra ("sms_body", ReferalInvitationText ?? Resources.GetString(Resource.String.inviteMessage));
                    StartActivity (intent);
                }catch(Exception){
                    GemApp.Bootstrapper.Resolve<TextAndDateUtils>().ShowMessage(Resources.GetString(Resource.String.sms_sending_error));
                }
            }else{
				if (response?.status == 1)
					GemApp.Bootstrapper.Resolve<TextAndDateUtils>().ShowMessage(Resources.GetString(Resource.String.ReferralExist));
				
				if (response?.status == 2)
					GemApp.Bootstrapper.Resolve<TextAndDateUtils>().ShowMessage(Resources.GetString(Resource.String.ReferralWrongPhone));				
            }
			// Runs after every outcome, so the progress dialog is always hidden once the request
			// finishes.
			RunOnUiThread(HideDialog);
            });
		}
	}
}
