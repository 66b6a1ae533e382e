/*
 * Adapter for the chat history list. Each History entry becomes a row with a name, avatar, online
 * dot, last message, time and unseen count. GetView recycles rows through a ChatHistoryViewHolder
 * stored in the view Tag and looks up the receiver's cached contact in CacheUtils on every bind.
 * UpdateChatHistory swaps the whole list on the UI thread. ImageReceiver handles finished avatar
 * downloads and refreshes ChatHistoryTabFragment's static adapter only while the row is still
 * visible.
 */
using System;
using System.Collections.Generic;
using Android.App;
using Android.Widget;
using Android.Views;
using Gem.SQLite.BL;
using Android.Graphics;
using Android.Net;
using Android.Graphics.Drawables;
using Android.Provider;
using Android.Content;

namespace Gem.Droid
{
	public class ChatHistoryAdapter : BaseAdapter 
    {
        /// <summary>
        /// Caches a row's child views so FindViewById runs once per inflated row; it derives from
        /// Java.Lang.Object so it can be stored in View.Tag.
        /// </summary>
        private class ChatHistoryViewHolder : Java.Lang.Object 
        {           
            public TextView contactName {
                get;
                set;
            }

            public TextView lastMessageText {
                get;
                set;
            }

            public TextView lastMessageDateTime {
                get;
                set;
            }

            public TextView unseenMessagesCount {
                get;
                set;
            }

            public ImageView contactImage {
                get;
                set;
            }

            public ImageView circleImage {
                get;
                set;
            }
        }

		private Activity _activity;
        /// <summary>
        /// Replaced by reference in the constructor and in UpdateChatHistory, so RemoveAt edits the
        /// same list object the caller passed in.
        /// </summary>
        private List<History> chatHistoryList = new List<History>();  

		public ChatHistoryAdapter(Activity activity, List<History> list)
		{
			_activity = activity;
            chatHistoryList = list;
		}

        /// <summary>
        /// The list assignment and the refresh are posted together to the UI thread, so the list
        /// view never sees Count change without a matching notification.
        /// </summary>
        public void UpdateChatHistory(List<History> newList)
        {
            _activity.RunOnUiThread(()=>{
                chatHistoryList = newList;
                Refresh();
            });
        }

        /// <summary>
        /// Each get builds a new Typeface from the asset; GetView reads MediumFont once per newly
        /// inflated row.
        /// </summary>
        public Typeface BoldFont
        {
            get{                
                return Typeface.CreateFromAsset(Android.App.Application.Context.Assets, GemConstants.BoldFont);
            }
        }

        public Typeface MediumFont
        {
            get{               
                return Typeface.CreateFromAsset(Android.App.Application.Context.Assets, GemConstants.MediumFont);
            }
        }

		public override int Count
		{
            get{ 
                return chatHistoryList.Count; 
            }
		}

		public override Java.Lang.Object GetItem(int position)
		{
			return null;
		}

		public string GetReceiverName(int position)
		{
			return chatHistoryList[position].Receiver;
		}

        public string GetReceiverChatName(int position)
        {
            return chatHistoryList[position].DisplayName;
        }

		/// <summary>
		/// Returns the History Id, so a row's id follows its record rather than its position.
		/// </summary>
		public override long GetItemId(int position)
		{
			return chatHistoryList[position].Id;
		}

        /// <summary>
        /// Notifies immediately, so this must be called on the UI thread, unlike UpdateChatHistory.
        /// </summary>
        public void RemoveAt(int position)
        {
            chatHistoryList.RemoveAt(position);
            NotifyDataSetChanged();
        }

        public override View GetView(int position, View convertView, ViewGroup parent)
        {
            ChatHistoryViewHolder holder = null;
            View view = convertView;

            // Any exception while binding is logged and reported, and the partly bound view is
            // still returned so the list keeps drawing.
            try{
                // A recycled view without a holder tag is ignored, and a new row is inflated.
                if (view != null) 
                    holder = view.Tag as ChatHistoryViewHolder;
                
                if (holder == null)
                {
                    holder = new ChatHistoryViewHolder();
                    view = _activity.LayoutInflater.Inflate(Resource.Layout.ChatHistoryItem, parent, false);
                    holder.contactName = view.FindViewById<TextView>(Resource.Id.tvContactName);
                    holder.lastMessageText = view.FindViewById<TextView>(Resource.Id.tvLastMessage);
                    holder.lastMessageDateTime = view.FindViewById<TextView>(Resource.Id.tvDateTime);
                    holder.unseenMessagesCount = view.FindViewById<TextView>(Resource.Id.tvUnseenMessages);
                    holder.contactImage = view.FindViewById<ImageView>(Resource.Id.ivChatHistory);
                    holder.circleImage = view.FindViewById<ImageView>(Resource.Id.circle);

                    holder.contactName.Typeface = MediumFont;
                    holder.lastMessageText.Typeface = MediumFont;
                    holder.lastMessageDateTime.Typeface = MediumFont;
                    holder.unseenMessagesCount.Typeface = MediumFont;
                    view.Tag = holder;
                }            

                var model = chatHistoryList[position];
                // The online dot comes from the cached contact; with no contact it shows offline.
                var contact = GemApp.Bootstrapper.Resolve<CacheUtils>().GetMyGemUser(model.Receiver);
                if(contact != null && contact.IsOnline){
                    holder.circleImage.SetImageResource(Resource.Drawable.circleOnline);
                }else{
                    holder.circleImage.SetImageResource(Resource.Drawable.circleOffline);
                }
                // One-to-one chats show the contact nickname, or the receiver if there is no
                // contact, and pick an avatar in order: remote small photo URL, then device
                // contact photo by DbId, then the silhouette. Other chat types show DisplayName or
                // "unknown", hide the dot and use the group icon.
                if(model.Type == Gem.SQLite.BL.Enums.ChatType.Chat){                    
                    holder.circleImage.Visibility = ViewStates.Visible;
                    holder.contactName.Text = contact != null ? contact.Nickname : model.Receiver;

                    if(contact != null && !string.IsNullOrEmpty(contact.SmallPhotoUrl)){
                        // The position is passed to the loader so ImageReceiver can check whether
                        // this row is still visible when the download finishes.
                        UrlImageViewHelper.SetUrlDrawable(holder.contactImage, GemApp.Bootstrapper.Resolve<TextAndDateUtils>().NormilezeAvatarImageUrl(contact.SmallPhotoUrl), Resource.Drawable.silhouette2, UrlImageViewHelper.CACHE_DURATION_ONE_DAY, new ImageReceiver (), position);
                    }else if(contact != null && contact.DbId != 0){                                              
                        var uri = ContentUris.WithAppendedId (ContactsContract.Contacts.ContentUri, contact.DbId);
                        var contactUri = Android.Net.Uri.WithAppendedPath (uri, ContactsContract.Contacts.Photo.ContentDirectory);
                        holder.contactImage.SetImageURI(contactUri);
                    }else {
                        holder.contactImage.SetImageResource(Resource.Drawable.silhouette2);
                    }
                }else{
                    holder.contactName.Text = model.DisplayName ?? _activity.Resources.GetString(Resource.String.unknown);
                    holder.circleImage.Visibility = ViewStates.Invisible;
                    holder.contactImage.SetImageResource(Resource.Drawable.group);
                }

                holder.lastMessageText.Text = model.LastMessageText;
                // The plain text is set first, then SpannableToolsUtils reformats it with smileys.
                holder.lastMessageText.TextFormatted = SpannableToolsUtils.GetSmiledText(_activity, holder.lastMessageText.TextFormatted); 
                // Compares the message's calendar date with this time yesterday. For example, at
                // 10:00 today a message from yesterday at 23:00 has Date yesterday 00:00, which is
                // before yesterday 10:00, so it shows a short date; a message from today at 01:00
                // shows 01:00.
                if (model.LastMessageDate.Date > DateTime.Now.AddDays(-1))
                {
                    holder.lastMessageDateTime.Text = model.LastMessageDate.ToString("HH:mm");
                }
                else
                {
                    holder.lastMessageDateTime.Text = model.LastMessageDate.ToShortDateString();
                }
                // A DateTime.MinValue date hides the time field.
                if (model.LastMessageDate == DateTime.MinValue)
                {
                    holder.lastMessageDateTime.Visibility = ViewStates.Invisible;
                    holder.lastMessageDateTime.Visibility = ViewStates.Invisible;
                }
                else
                {
                    holder.lastMessageDateTime.Visibility = ViewStates.Visible;
                    holder.lastMessageDateTime.Visibility = ViewStates.Visible;
                }
                holder.unseenMessagesCount.Text = model.UnseenMessageCount.ToString();
                // Unread rows get a bold last message and a visible counter; read rows reset both,
                // which matters because rows are recycled.
                if (model.UnseenMessageCount > 0)
                {
                    holder.lastMessageText.SetTypeface(null, TypefaceStyle.Bold);
                    holder.unseenMessagesCount.Visibility = ViewStates.Visible;
                }
                else
                {
                    holder.lastMessageText.SetTypeface(null, TypefaceStyle.Normal);
                    holder.unseenMessagesCount.Visibility = ViewStates.Gone;
                }
            }catch(Exception e){
                Android.Util.Log.Error("ChatHistoryAdapter", e.Message, e.StackTrace);
                GemApp.Bootstrapper.Resolve<InsightsUtils>().LogError(e);

            }

            return view;
        }

        public void Refresh () {
              NotifyDataSetChanged();
        }

        /// <summary>
        /// Callback that UrlImageViewHelper invokes once an avatar URL has loaded.
        /// </summary>
        public class ImageReceiver : IUrlImageViewCallback
        {
            void IUrlImageViewCallback.OnLoaded (ImageView imageView, Drawable loadedDrawable, string url, bool loadedFromCache, int position)
            {
                // The drawable is applied only while the position is on screen, because a recycled
                // ImageView may belong to another row by then.
                if (ChatHistoryTabFragment.HistoryPositionVisible (position)) {
                    if (imageView != null) {
                        imageView.SetImageDrawable (loadedDrawable);
                    }
                    if (ChatHistoryTabFragment.chatHistoryAdapter != null) {
                        ChatHistoryTabFragment.chatHistoryAdapter.NotifyDataSetChanged ();
                    }
                }
            }
        }
	}
}
