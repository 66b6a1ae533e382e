/*
 * Shows and edits the settings of one chat, found by the service name passed in the intent, and
 * hands the edited values back to the calling activity as its result. OnCreate loads the cached
 * history item and wires each settings row to a dialog or a child activity. For group chats while
 * online, it first refreshes the name and participant list from the REST service on a background
 * task, then redraws. The rename dialog's listeners fill chatNewChatName, child activities report
 * invitations and a background choice through OnActivityResult, and the save menu item packs these
 * fields into the result intent.
 */
using System.Collections.Generic;
using System.Linq;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Views;
using Android.Widget;
using Android.Graphics;
using Android.Graphics.Drawables;
using Gem.SQLite.BL;
using static Gem.SQLite.BL.Enums;
using Gem.SQLite.BL.Managers;
using Gem.Jabber;
using Gem.Rest;

namespace Gem.Droid
{
    /// <summary>
    /// Chat settings view.
    /// </summary>
    [Activity(Label = "@string/chat_settings", Theme = "@style/Theme.Gem", ScreenOrientation = Android.Content.PM.ScreenOrientation.Portrait)]
	public class ChatSettings : BaseActivity,IDialogInterfaceOnDismissListener,IDialogInterfaceOnCancelListener
	{
        /// <summary>
        /// Request Id of the InitiateGroupMessage activity.
        /// </summary>
        public static readonly int InvitationId = 4;

        /// <summary>
        /// Request Id of the ChangeBackground activity.
        /// </summary>
        public static readonly int BackgroundId = 5;
 
        /// <summary>
        /// GUI.
        /// </summary>
        private LinearLayout llChatName,llBackground,llAddParticipants,llCleanHistory,llLeaveAndDelete,llParticipants;

        /// <summary>
        /// GUI.
        /// </summary>
        private TextView textViewName, textViewBg, textViewParticipants, textViewLeaveAndDelete;

        /// <summary>
        /// GUI.
        /// </summary>
        private EditText name;

        /// <summary>
        /// GUI.
        /// </summary>
        private ImageView imageViewBackground;

        /// <summary>
        /// GUI.
        /// </summary>
        private CheckBox cbNotifications;

        /// <summary>
        /// GUI.
        /// </summary>
        private Button btnSave;
        
        /// <summary>
        /// GUI.
        /// </summary>
        private LayoutInflater li;

        /// <summary>
        /// GUI.
        /// </summary>
		private Android.App.AlertDialog.Builder builder;

        /// <summary>
        /// GUI.
        /// </summary>
		private Android.App.AlertDialog alert;

        /// <summary>
        /// Chat history settings.
        /// </summary>
        private History settings;

        /// <summary>
        /// Chat type.
        /// </summary>
        private ChatType ChatType;

        /// <summary>
        /// Servise name of the chat.
        /// </summary>
        private string chatServiceName;

        /// <summary>
        ///  New chat name.
        /// </summary>
        private string chatNewChatName;

        /// <summary>
        /// Chat background id.
        /// </summary>
        private int backgroundId;

        /// <summary>
        /// Chat mute state.
        /// </summary>
        private bool isMuteChat;

        /// <summary>
        /// Dialog change state.
        /// </summary>
        private bool canceled;

        /// <summary>
        /// List of invitation.
        /// </summary>
        private  List<string> invitationList;

        /// <summary>
        /// The history item is read before any view is set up, because backgroundId, isMuteChat,
        /// ChatType and the participant string all come from it.
        /// </summary>
        protected override void OnCreate (Bundle bundle)
		{
            // The screen is recorded with three analytics services before the base activity setup
            // runs.
            GemApp.Bootstrapper.Resolve<InsightsUtils>().Track("ChatSettings OnCreate");
            Flurry.Analytics.FlurryAgent.LogEvent("ChatSettings Activity");
            GemApp.Bootstrapper.Resolve<GoogleAnalyticsService>().LogScreen("ChatSettings Activity");

            base.OnCreate(bundle);
	
			SetContentView (Resource.Layout.ChatSettings);
			
			ActionBar.SetHomeButtonEnabled(true);
			ActionBar.SetDisplayHomeAsUpEnabled(true);
            ActionBar.SetIcon(new ColorDrawable(Resources.GetColor(Android.Resource.Color.Transparent)));

            CenterActionBarTitle();

			// The service name is the key for the cached history item, the REST calls and the
			// Jabber leave call below.
			chatServiceName = Intent.GetStringExtra (GemConstants.ChatServiceName);

            settings = GemApp.Bootstrapper.Resolve<CacheUtils>().GetHistoryListItem(chatServiceName);	

			backgroundId = settings.BackgroundId;
			isMuteChat = settings.IsMutChat;
			ChatType = settings.Type;
			  
			llChatName = FindViewById<LinearLayout> (Resource.Id.llChatName);
			llBackground = FindViewById<LinearLayout> (Resource.Id.llChatBackground);
			llAddParticipants = FindViewById<LinearLayout> (Resource.Id.llAddParticipants);
			llCleanHistory = FindViewById<LinearLayout> (Resource.Id.llCleanHistory);
			llLeaveAndDelete = FindViewById<LinearLayout> (Resource.Id.llLeaveAndDelete);
			llParticipants = FindViewById<LinearLayout> (Resource.Id.llParticipants);
			textViewName = FindViewById<TextView> (Resource.Id.tvName);
			textViewBg = FindViewById<TextView> (Resource.Id.tvBackground);
			textViewParticipants = FindViewById<TextView> (Resource.Id.tvParticipants);
			textViewLeaveAndDelete = FindViewById<TextView> (Resource.Id.tvLeaveAndDelete);
			imageViewBackground = FindViewById<ImageView> (Resource.Id.ivBackground);
			cbNotifications = FindViewById<CheckBox> (Resource.Id.cbNotifications);
			btnSave = FindViewById<Button> (Resource.Id.btnSave);
			li  = LayoutInflater.From (this);


            textViewName.Typeface = MediumFont;
            textViewBg.Typeface = MediumFont;
            textViewParticipants.Typeface = MediumFont;
            textViewLeaveAndDelete.Typeface = MediumFont;

            // The checkbox means notifications are on, so it holds the inverse of the stored mute
            // flag; the save handler inverts it back.
            cbNotifications.Checked = !isMuteChat;
            btnSave.Typeface = BoldFont;
	
			// Only group chats are refreshed, and only while online. The progress dialog opened
			// here is closed by HideDialog at the end of ShowParticipants, after the task
			// finishes.
			if(ChatType == ChatType.GroupChat && GemApp.Bootstrapper.Resolve<CacheUtils>().IsOnline)
			{
                ShowDialog(Resources.GetString(Resource.String.plaese_wait), Resources.GetString(Resource.String.updating_chats), false);
				// The network and database work runs on a task off the UI thread, so it must not
				// touch views; ShowParticipants moves its drawing back through RunOnUiThread.
				new System.Threading.Tasks.Task(()=>
				                                {
						// Update chat name.
						string chatName = GemApp.Bootstrapper.Resolve<RestUtils>().GetChatName(chatServiceName,Token);
						
						// Update chat participants
						ChatParticipants response = GemApp.Bootstrapper.Resolve<RestUtils>().GetChatsParticipants(chatServiceName,UserName,Token);
						// Participants are stored as one string of phone numbers joined by
						// semicolons, e.g. "111;222". If the response or its data is null, the
						// stored list becomes empty.
						string participants = string.Empty;
						if(response != null && response.data != null)
						{
							participants = string.Join(";",response.data.participants.Select(x=>x.phone));
						}
						// The server's name and participant string overwrite the cached item
						// before the redraw, so ShowParticipants reads the refreshed list.
						settings.DisplayName = chatName;
						settings.Participants = participants;
						GemApp.Bootstrapper.Resolve<CacheUtils>().InsertOrUpdateHistoryItem(settings);
						
						// Update participants in local db.
						List<string> gemUsers = DBManager._repository.GetUsersPhones();
						IEnumerable<string> participantsList = participants.Split(';').Distinct();
						if(response != null && response.data != null)
						{
							foreach (ChatParticipant gemUser in response.data.participants) 
							{
								// insert or update user.
							    if(!gemUsers.Contains(gemUser.phone))
	                            {
	                                // A new contact is built from the server's profile id,
	                                // nickname, phone and both avatar URLs; phones already known
	                                // are left untouched.
	                                GemApp.Bootstrapper.Resolve<CacheUtils>().InsertOrUpdateGemListItem (new Contact
	                                                                                                     {
	                                                                                                         Id = gemUser.profileId,
	                                                                                                         Nickname = gemUser.nickname,
	                                                                                                         Phone = gemUser.phone,
	                                                                                                         SmallPhotoUrl = gemUser.avatarSmall,
	                                                                                                         LargePhotoUrl = gemUser.avatarBig
	                                                                                                     });
	                            }
							}
						}
						// Reload participants.
						ShowParticipants();
						
					}).Start();
			}
			else
			{
				// Direct chats and offline group chats skip the refresh and draw from the cached
				// string; ShowParticipants draws nothing for non-group types.
				ShowParticipants();
			}

          
			// backgroundId is used as an index into ChangeBackground.imageId, so it must stay
			// within that array's range.
			imageViewBackground.SetImageResource(ChangeBackground.imageId[backgroundId]);

			// Direct chats have no name, no added members and no leave option, so those rows are
			// hidden.
			if(ChatType == ChatType.Chat)
			{
				llChatName.Visibility = ViewStates.Gone;
				llAddParticipants.Visibility = ViewStates.Gone;
				llLeaveAndDelete.Visibility = ViewStates.Gone;
			}

			// Opens a rename dialog prefilled with the current display name. The activity itself
			// is the dismiss and cancel listener, so canceled is reset to false before each
			// showing.
			llChatName.Click += (sender, e) => 
			{
				RunOnUiThread(()=>
				              {
						canceled = false;
						builder = new AlertDialog.Builder(this,Resource.Style.AlertDialogTheme);
                        var view = li.Inflate(Resource.Layout.rename_dialog_layout, null);
                        name = view.FindViewById<EditText>(Resource.Id.etName);
						name.Text = settings.DisplayName;
						builder.SetView(view);
						builder.SetTitle(Resources.GetString(Resource.String.rename_chat));
						builder.SetOnDismissListener(this);
						builder.SetOnCancelListener(this);
				        // OK stores only a non-empty name; an empty one is caught in OnDismiss,
				        // which shows the error and reopens the dialog.
				        builder.SetPositiveButton(Resources.GetString(Resource.String.ok), (object s, DialogClickEventArgs ee) => 
						                                     {
														if(!string.IsNullOrEmpty(name.Text))
														{
															chatNewChatName = name.Text;
														}
													});
						// Cancel sets canceled, so the dismissal that follows neither checks nor
						// stores the text.
						builder.SetNegativeButton(Resources.GetString(Resource.String.cancel), (object s, DialogClickEventArgs ee) => 
						{ canceled = true;});
						alert = builder.Create();
						alert.Show();
                        SetRedLineAlertDialog(alert);
				});
			};

			// The chosen background comes back under request code BackgroundId in
			// OnActivityResult.
			llBackground.Click += (sender, e) => 
			{
					Intent intent = new Intent(this,typeof(ChangeBackground));
                    StartActivityForResult(intent, BackgroundId);
			};

			llAddParticipants.Click += (sender, e) => 
			{
					// Opens the participant picker in add mode and passes the current semicolon
					// list, so those phones are excluded from the choice; the picks return under
					// InvitationId.
					Intent intent = new Intent(this,typeof(InitiateGroupMessage));
					intent.PutExtra(GemConstants.IsNewChat,false);
					intent.PutExtra(GemConstants.IgnorePhoneList, settings.Participants);
					StartActivityForResult(intent, InvitationId);
			};

			// History is not cleared here. The screen finishes with an OK result carrying only the
			// CleanHistory flag, so no other edits made on this screen are returned.
			llCleanHistory.Click += (sender, e) => 
			{
				Intent intent = new Intent();
				intent.PutExtra(GemConstants.CleanHistory,true);
				SetResult(Result.Ok, intent);
				Finish();
			};

			llLeaveAndDelete.Click += (sender, e) => 
			{
				// Local history, the chat table and the server-side participant entry are removed
				// only when the Jabber leave call returns true; otherwise a toast is shown and
				// nothing is deleted.
				if(GemApp.Bootstrapper.Resolve<JabberWrapper>().LeaveChat(chatServiceName,UserName))
				{
					GemApp.Bootstrapper.Resolve<CacheUtils>().DeleteHistory(chatServiceName);
					DBManager._repository.DeleteChatTable(chatServiceName);
					GemApp.Bootstrapper.Resolve<RestUtils>().DeleteParticipant(chatServiceName,UserName,Token);
					// ClearTop removes the activities above a dashboard already in the task, so
					// the chat screens under this one are closed as well.
					Intent intent = new Intent(this,typeof(DashboardActivity));
					intent.AddFlags(ActivityFlags.ClearTop);
					StartActivity(intent);
					Finish();
				}
				else
				{
                    Toast.MakeText (this, Resource.String.leave_chat_error, ToastLength.Short).Show ();
				}
			};
	}
	
		/// <summary>
		/// Runs after every dismissal, including after OK. Unless the dialog was cancelled, an
		/// empty name puts an error on the field and reopens the same dialog; otherwise the text
		/// becomes the new name.
		/// </summary>
		public void OnDismiss (IDialogInterface dialog)
		{
			if(!canceled)
			{
				if(string.IsNullOrEmpty(name.Text))
				{
                    name.Error = Resources.GetString(Resource.String.required_data);
					canceled = false;
					alert.Show();
				}
				else
				{
					chatNewChatName = name.Text;
				}
			}
		}

		/// <summary>
		/// Back press or a touch outside the dialog lands here and marks it cancelled, so OnDismiss
		/// skips the check.
		/// </summary>
		public void OnCancel (IDialogInterface dialog)
		{
			canceled = true;
		}

		/// <summary>
		/// Rebuilds the participant rows from the semicolon string in settings, on the UI thread,
		/// so it can also be called from the background task.
		/// </summary>
		public void ShowParticipants()
		{
			RunOnUiThread(()=>
			              {
					if(settings.Type == ChatType.GroupChat)
					{
						int participantsCount = 0;
						if(!string.IsNullOrEmpty(settings.Participants))
						{
							// Duplicate phones are counted once: "111;222;111" gives 2.
							participantsCount = settings.Participants.Split(';').Distinct().Count();
						}
						textViewParticipants.Text = string.Format("{0}   ({1})",Resources.GetString(Resource.String.participants),participantsCount);
						
						llParticipants.RemoveAllViews();
						
						var participants = new List<string>();
						var contacts = new List<Contact>();
						if(!string.IsNullOrEmpty(settings.Participants))
						{
							participants = settings.Participants.Split(';').Distinct().ToList();
						}
						
						foreach(string part in participants)
						{
							// Each phone is matched to a cached contact. An unknown phone gets a
							// bare Contact holding only the phone, so it shows with no nickname or
							// avatar.
							Contact user = GemApp.Bootstrapper.Resolve<CacheUtils>().GetMyGemUser(part);
							if(user != null)
							{
								contacts.Add(user);
							}
							else
							{
								contacts.Add(new Contact{Phone = part});
							}
						}
						
						// The default string ordering puts contacts with a null nickname before
						// the named ones.
						contacts = contacts.OrderBy(x => x.Nickname).ToList();
						
						foreach(Contact contact in contacts)
						{
							var partView = LayoutInflater.Inflate (Resource.Layout.GroupParticipantList,null);
							ImageView imageView = partView.FindViewById<ImageView> (Resource.Id.ivParticipantPhoto);
							TextView textView = partView.FindViewById<TextView> (Resource.Id.tvNickName);
							ImageView status = partView.FindViewById<ImageView> (Resource.Id.ivStatus);

							if(contact != null)
							{
                                if (!string.IsNullOrEmpty(contact.SmallPhotoUrl))
								{
                                    UrlImageViewHelper.SetUrlDrawable(imageView, GemApp.Bootstrapper.Resolve<TextAndDateUtils>().NormilezeAvatarImageUrl(contact.SmallPhotoUrl), Resource.Drawable.missingAvatar);
								}
								else
								{
									imageView.SetImageResource(Resource.Drawable.missingAvatar);
								}
								// The current user is always shown online, whatever the cached
								// state says.
								if(contact.IsOnline || contact.Phone == UserName)
								{
									status.SetImageResource(Resource.Drawable.status_online_on);
								}
								else
								{
									status.SetImageResource(Resource.Drawable.status_online_off);
								}
                                status.Visibility = ViewStates.Visible;
                                // The nickname is shown when present, falling back to the phone
                                // number.
                                textView.Text = !string.IsNullOrEmpty(contact.Nickname) ? contact.Nickname : contact.Phone;
							}
							else
							{
								textView.Text = contact.Phone;
								imageView.SetImageResource(Resource.Drawable.missingAvatar);
							}
							
							llParticipants.AddView(partView);	
						}	
						
						// Closes the progress dialog opened in OnCreate for the group refresh.
						HideDialog();
					}
				});
		}

        public override bool OnCreateOptionsMenu(IMenu menu)
        {
            MenuInflater.Inflate(Resource.Menu.SettingsMenu, menu);
            return base.OnCreateOptionsMenu(menu);
        }

        public override bool OnOptionsItemSelected(IMenuItem item)
        {
            switch (item.ItemId)
            {
                case Android.Resource.Id.Home:
                    Finish();
                    return true;
                // Save returns every editable value at once: the invitations (null if none were
                // picked), the new name (null if not renamed), the mute flag as the inverse of the
                // checkbox, and the background index.
                case Resource.Id.chatSave:
                    // Save results.
                    Intent intent = new Intent();
                    intent.PutStringArrayListExtra(GemConstants.InviteList, invitationList);
                    intent.PutExtra(GemConstants.ChatName,chatNewChatName);
                    intent.PutExtra(GemConstants.IsMuteChat,!cbNotifications.Checked);
                    intent.PutExtra(GemConstants.BackgroundId,backgroundId);
                    SetResult(Result.Ok, intent);
                    Finish();
                    return true;
                default:
                    return base.OnOptionsItemSelected(item);
            }
        }

		protected override void OnActivityResult (int requestCode, Result resultCode, Intent data)
		{
			if(requestCode == InvitationId && resultCode == Result.Ok && data != null)
			{
                IList<string> chatInvitationList = data.GetStringArrayListExtra(GemConstants.InviteList);
                if (chatInvitationList != null)
                {
                    invitationList = chatInvitationList.ToList();
					// Newly picked phones are appended to the stored string, e.g. "111;222" plus
					// ["333"] gives "111;222;333". This changes only the in-memory settings; the
					// invitation list itself is sent back on save.
					settings.Participants = !string.IsNullOrEmpty(settings.Participants)?settings.Participants+";"+string.Join(";",invitationList.ToArray()):string.Join(";",invitationList.ToArray());
					ShowParticipants();
				}
			}
		
			if(requestCode == BackgroundId && resultCode == Result.Ok && data != null)
			{
					// If the extra is missing, the index falls back to 0.
					backgroundId = data.GetIntExtra(GemConstants.BackgroundId,0);
				using (Bitmap image = BitmapFactory.DecodeResource (Resources, ChangeBackground.imageId[backgroundId])) 
				{
						// The preview is a 30 by 30 dp scaled copy; the full-size decoded bitmap
						// is disposed when the using block ends.
						imageViewBackground.SetImageBitmap(Bitmap.CreateScaledBitmap (image, BitmapUtils.dpToPx(30), BitmapUtils.dpToPx(30), false));
				}
			}
		}

	}
}
