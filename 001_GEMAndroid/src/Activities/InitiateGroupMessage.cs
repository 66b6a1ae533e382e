/*
 * Lets the user tick several contacts and then either creates a group chat with them or hands the
 * picks back to the calling activity. The adapter's checkedIndicatorList holds the selection, and
 * ItemClick flips its entries. If the intent carried a receiver, Done opens a name dialog. Its
 * OnDismiss callback registers the chat and participants over REST on a background task, and for a
 * new chat it also joins and invites over Jabber and seeds local history. It then opens
 * ChatActivity on the UI thread. Without a receiver, Done returns the selected phones as an
 * InviteList result.
 */
using System;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Views;
using Android.Widget;
using Gem.Jabber;
using Gem.SQLite.BL;
using static Gem.SQLite.BL.Enums;
using System.Threading.Tasks;
using System.Threading;
using Gem.SQLite.BL.Managers;
using System.Linq;
using Android.Graphics.Drawables;
using Android.Graphics;

namespace Gem.Droid
{
	[Activity (Label = "@string/members", Theme = "@style/Theme.Gem", ScreenOrientation = Android.Content.PM.ScreenOrientation.Portrait)]			
    public class InitiateGroupMessage : BaseActivity, IDialogInterfaceOnDismissListener, IDialogInterfaceOnCancelListener
    {

        /// <summary>
        /// Static so the static ContactsPositionVisible can reach it. Each OnCreate replaces it, so
        /// it always refers to the list of the most recently created instance.
        /// </summary>
        private static ListView lvContacts;
        private LayoutInflater li;
        private AlertDialog.Builder builder;
        private AlertDialog alert;
        private EditText name;
        /// <summary>
        /// Set true by the Cancel button or by OnCancel. Read by OnDismiss, which fires after OK
        /// and Cancel alike, to decide whether to go on and create the chat.
        /// </summary>
        private bool canceled;
        /// <summary>
        /// Rebuilt in every OnCreate, so it reflects only the latest instance's contacts and
        /// checked flags.
        /// </summary>
        public static InviteMessageAdapter inviteMessageAdapter;
        private string receiverName, chatNewChatName, guid;
        private bool newChat;
        private string ignorePhoneList;

        protected override void OnCreate(Bundle bundle)
        {
            GemApp.Bootstrapper.Resolve<InsightsUtils>().Track("InitiateGroupMessage OnCreate");
            Flurry.Analytics.FlurryAgent.LogEvent("InitiateGroupMessage Activity");
            GemApp.Bootstrapper.Resolve<GoogleAnalyticsService>().LogScreen("InitiateGroupMessage Activity");
            base.OnCreate(bundle);
            SetContentView(Resource.Layout.ContactsList);
            ActionBar.SetHomeButtonEnabled(true);
            ActionBar.SetDisplayHomeAsUpEnabled(true);
            ActionBar.SetIcon(new ColorDrawable(Resources.GetColor(Android.Resource.Color.Transparent)));

            CenterActionBarTitle();

            receiverName = Intent.GetStringExtra(GemConstants.ReceiverPhoneNumber);
            // Defaults to true when the extra is absent, so the Jabber setup in OnDismiss runs
            // unless the caller opts out.
            newChat = Intent.GetBooleanExtra(GemConstants.IsNewChat, true);
            ignorePhoneList = Intent.GetStringExtra(GemConstants.IgnorePhoneList);

            inviteMessageAdapter = new InviteMessageAdapter(this,receiverName,ignorePhoneList);
            lvContacts = FindViewById<ListView>(Resource.Id.lvContacts);          
            lvContacts.Adapter = inviteMessageAdapter;
            lvContacts.ChoiceMode = ChoiceMode.Multiple;
            li = LayoutInflater.From(this);

            lvContacts.ItemClick += ItemClick;
        }

        /// <summary>
        /// Runs whenever the name dialog closes. The OK handler is empty, so a dismissal with
        /// canceled still false is the signal to create the chat.
        /// </summary>
        public void OnDismiss(IDialogInterface dialog)
        {
            if(!canceled){
                // A blank or whitespace-only name re-shows the same dialog with an error instead
                // of proceeding. The flag is reset so the next dismissal is judged again.
                if(string.IsNullOrWhiteSpace(name.Text)){
                    name.Error = Resources.GetString(Resource.String.CannotBeEmpty);
                    name.Text = string.Empty;
                    canceled = false;
                    alert.Show();
                    return;
                }
                ShowDialog(Resources.GetString(Resource.String.progress_dialog_title),Resources.GetString(Resource.String.progress_dialog_message), false);

                Task.Run(() => {
                    guid = inviteMessageAdapter.GetGroupChatName(UserName);
                    chatNewChatName =  !string.IsNullOrEmpty(name.Text) ? name.Text : Resources.GetString(Resource.String.NewGroupChatName);    
                    // These REST calls sit outside the try below, so its error toast covers only
                    // the Jabber, cache and navigation steps.
                    GemApp.Bootstrapper.Resolve<RestUtils>().AddChat(guid, chatNewChatName, Token);
                    GemApp.Bootstrapper.Resolve<RestUtils>().AddParticipant(guid, inviteMessageAdapter.GetSelectedPhonesList(true).ToArray(),Token);                     

                    try
                    {
                        if (newChat) {
                            // Passes the current time shifted back by the offset GetGMT returns.
                            // For example, an offset of 3 gives a time three hours earlier.
                            GemApp.Bootstrapper.Resolve<JabberWrapper>().ConnectToChat(guid, UserName, DateTime.Now.AddHours(-GemApp.Bootstrapper.Resolve<TextAndDateUtils>().GetGMT()));
                            Thread.Sleep(3000);
                            GemApp.Bootstrapper.Resolve<JabberWrapper>().InviteToGroupChat(guid, UserName, inviteMessageAdapter.GetSelectedPhonesList(false));
                            Thread.Sleep(1000);
                            // The chat table is created only when the cache has no history for
                            // this guid, so reopening an existing guid does not recreate it.
                            if(!GemApp.Bootstrapper.Resolve<CacheUtils>().CheckChatHistory(guid))
                            {
                                GemApp.Bootstrapper.Resolve<DBManager>().CreateChatTable(guid);
                            }    
                            // Selected phones are joined with semicolons, e.g. two picks become
                            // "a;b", and stored with the history entry.
                            string participants = string.Join(";",inviteMessageAdapter.GetSelectedPhonesList(true));
                            GemApp.Bootstrapper.Resolve<CacheUtils>().InsertOrUpdateHistoryItem(new History(new Gem.SQLite.BL.Message(){Text = string.Empty, Receiver = guid},true,ChatType.GroupChat,chatNewChatName,participants));
                        }

						// View work must run on the UI thread. The history list is refreshed only
						// if that fragment has built its adapter, and Finish removes this screen
						// from the back stack.
						RunOnUiThread(() => {
                            if(ChatHistoryTabFragment.chatHistoryAdapter != null){
                                ChatHistoryTabFragment.chatHistoryAdapter.NotifyDataSetChanged();
                            }
                            Intent intent = new Intent(this, typeof(ChatActivity));
                            intent.PutExtra(GemConstants.ReceiverPhoneNumber, guid);
                            intent.PutExtra(GemConstants.ChatName,chatNewChatName);
                            intent.AddFlags(ActivityFlags.NoAnimation);                   
                            StartActivity(intent);
                            HideDialog();
                            Finish();
						});
					}
					catch (Exception)
					{
						RunOnUiThread(() => {
                            HideDialog();
                            Toast.MakeText(this, Resource.String.Error, ToastLength.Short).Show();                               
						});
					}
				});                
			}
		}

		public void OnCancel(IDialogInterface dialog)
		{
			canceled = true;
		}

        /// <summary>
        /// Toggles the checked flag at the tapped position and redraws the list, so the adapter
        /// shows the new state.
        /// </summary>
        private void ItemClick(object sender, AdapterView.ItemClickEventArgs e){
            var isChecked = inviteMessageAdapter.checkedIndicatorList[e.Position];            
            inviteMessageAdapter.checkedIndicatorList[e.Position] = !isChecked;            
            inviteMessageAdapter.NotifyDataSetChanged();            
        }        

		public override bool OnCreateOptionsMenu(IMenu menu)
		{
			MenuInflater.Inflate(Resource.Menu.done_menu, menu);
			return base.OnCreateOptionsMenu(menu);
		}

		public override bool OnOptionsItemSelected(IMenuItem item)
		{
            switch (item.ItemId){
                case Android.Resource.Id.Home:
                    Finish();
					return true;
                case Resource.Id.done:  
					// The group-creation path is taken only when a receiver was passed in the
					// intent.
					if(receiverName != null){
						// At least one contact must be ticked, otherwise a toast is shown and
						// nothing happens.
						if(!inviteMessageAdapter.checkedIndicatorList.Any(x => x)){
							Toast.MakeText(this, Resource.String.NoneCheckedTitle, ToastLength.Short).Show();
							return false;
						}
						canceled = false;
						builder = new AlertDialog.Builder(this, Resource.Style.AppCompatAlertDialog);
						var view = li.Inflate(Resource.Layout.InviteNameOdGroupView, null);

						name = view.FindViewById<EditText>(Resource.Id.etName);
						builder.SetView(view);
						builder.SetTitle(Resource.String.NewGroupName);
						builder.SetOnDismissListener(this);
						builder.SetOnCancelListener(this);
						// Empty handler: the button simply dismisses the dialog, and OnDismiss
						// does the work.
						builder.SetPositiveButton(Resources.GetString(Resource.String.ok), (s, ee) => { });
						// Sets canceled before the dismissal fires, so OnDismiss skips chat
						// creation. It also clears the field.
						builder.SetNegativeButton(Resources.GetString(Resource.String.Cancel), (s, ee) => {
							canceled = true;
							name.Text = string.Empty;                                
						});
						alert = builder.Create();
						alert.Show();
						SetRedLineAlertDialog(alert);
						return true;
					}
						// Without a receiver the screen acts as a picker, returning the selected
						// phones to the caller with Result.Ok.
						Intent result = new Intent();
						result.PutStringArrayListExtra(GemConstants.InviteList,inviteMessageAdapter.GetSelectedPhonesList(false));
						SetResult(Result.Ok, result);
						Finish();                   
                       
                    return false;

                default:
                    return base.OnOptionsItemSelected(item);
            }
		}

		/// <summary>
		/// Inclusive check against the static list view's visible range, e.g. position 5 is visible
		/// when rows 3 through 8 are on screen.
		/// </summary>
		public static bool ContactsPositionVisible(int position){
			return position >= lvContacts.FirstVisiblePosition && position <= lvContacts.LastVisiblePosition;
		}
        
    }
}
