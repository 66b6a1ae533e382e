/*
 * Backs a chat list view with one flat list of message items, into which it inserts extra
 * date-header rows and at most one "new messages" marker row. The constructor, AddRangeToTop and
 * Add keep a Date row ahead of the first message of each day, and track covered days in the dates
 * list. SetAllMessageSeen marks all messages seen and drops the marker. GetView gives the header
 * and marker rows their own layouts. It binds real messages through a reusable ChatViewHolder: it
 * hides every sub-view, then shows only those the message type needs. Secured messages schedule
 * their own removal on the shared Handler, and voice messages download their audio before the play
 * button appears; OnClick then toggles playback.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Reactive.Linq;
using System.Threading.Tasks;
using System.Threading;
using Android;
using Android.App;
using Android.Content;
using Android.Graphics;
using Android.OS;
using Android.Text;
using Android.Text.Method;
using Android.Util;
using Android.Views;
using Android.Widget;
using Autofac;
using Gem.Core;
using Gem.Rest;
using Gem.SQLite.BL;
using static Gem.SQLite.BL.Enums;
using Gem.SQLite.BL.Managers;
using Java.Lang;
using Java.Util;
using Newtonsoft.Json;
using Message = Gem.SQLite.BL.Message;


namespace Gem.Droid
{
	/// <summary>
	/// The adapter is its own click listener, so the play buttons of all recycled rows route to the
	/// same OnClick.
	/// </summary>
	public class DiscussArrayAdapter: BaseAdapter, View.IOnClickListener
	{
		/// <summary>
		/// Rows in display order. Date rows carry a Message stamped at midnight with Seen set to
		/// true; UnseenStart rows carry no Message, so lookups below filter on message != null.
		/// </summary>
		private List<MessageAdapterItem> messages = new List<MessageAdapterItem>();
		/// <summary>
		/// Distinct days that already have a Date row; Add checks it to decide whether a new day
		/// needs a header.
		/// </summary>
		private List<DateTime> dates = new List<DateTime>();
		private Activity ctx;
		public string LeftImage;
		public string RightImage;
		/// <summary>
		/// Returns the row before the first unseen real message, so the row above it stays in view.
		/// When nothing is unseen, First throws, the catch swallows it, and the last index is kept
		/// (-1 for an empty list). Example: [Date, m1 seen, UnseenStart, m2 unseen]: m2 is at 3, so
		/// the result is 2, the marker row.
		/// </summary>
		public int FirstUnseenPositionOrLast
		{
			get
			{
				var scrollPosition = messages.Count - 1;
				try {
					scrollPosition = messages.IndexOf (messages.Where (x => x.message != null && !x.message.Seen).First ());
					if (scrollPosition != 0) {
						scrollPosition--;
					}
				} catch {
				}
				return scrollPosition;
			}
		}

		/// <summary>
		/// Modifies the caller's list in place and then adopts it; for a null or empty list the
		/// adapter keeps its own empty list. Every item must have a non-null message, because Stamp
		/// is read from each one.
		/// </summary>
		public DiscussArrayAdapter (Activity context, List<MessageAdapterItem> _messages, string leftImage, string rightImage)
		{
			LeftImage = leftImage;
			RightImage = rightImage;
			ctx = context;
			if (_messages != null && _messages.Count () > 0) {
				// Example: stamps Mon 10:00, Mon 11:00, Tue 09:00 become [Date Mon, m1, m2, Date
				// Tue, m3]. Each header goes before the first message of its day.
				dates = _messages.Select (x => x.message.Stamp.Date).Distinct().ToList();
				foreach (var date in dates) {
					var indexer = _messages.IndexOf (_messages.Where (x => x.message.Stamp.Date == date).First ());
					_messages.Insert (indexer, new MessageAdapterItem{ message = new Message{ Stamp = date, Seen = true },
						chatType = ChatType.Date
					});
				}
				// Runs after the headers are inserted, and headers are Seen. So when the first
				// unseen message opens its day, the marker sits between the header and that
				// message.
				if (_messages.Where (x => !x.message.Seen).Count () > 0) {
					var firstNewMessage = _messages.IndexOf (_messages.Where (x => !x.message.Seen).First ());
					_messages.Insert (firstNewMessage, new MessageAdapterItem{ chatType=ChatType.UnseenStart });
				}
				messages = _messages;
			}
		}

		/// <summary>
		/// Bound to the looper of the thread that constructs the adapter. The delayed
		/// secured-message removals and the voice download start-up run there.
		/// </summary>
		private Handler handler = new Handler();
		public bool IsLastMessage(int position)
		{
			// True for the last index and any position past it, and for every position when the
			// list is empty.
			return position >= messages.Count () - 1;
		}
		/// <summary>
		/// Prepends older items, then rebuilds the header of each day they cover. The caller must
		/// call NotifyDataSetChanged. Every item in topMessages, and every item the searches reach,
		/// needs a non-null message.
		/// </summary>
		public void AddRangeToTop(List<MessageAdapterItem> topMessages)
		{
			messages.InsertRange (0, topMessages);
			if (messages != null && messages.Count () > 0) {
				var topDates = topMessages.Select (x => x.message.Stamp.Date).Distinct().ToList();
				dates = dates.Union (topDates).ToList ();
				foreach (var date in topDates) {
					// The insert index is taken before the old header of that day is removed. The
					// old header lies after the prepended items, so removing it does not shift the
					// index. Example: [Date Tue, m3] plus [m1 Mon, m2 Tue] gives [Date Mon, m1,
					// Date Tue, m2, m3].
					var indexer = messages.IndexOf (messages.Where (x => x.message.Stamp.Date == date).First ());
					var newChatDate = new MessageAdapterItem{ message = new Message{ Stamp = date, Seen = true },
						chatType = ChatType.Date
					}; 
					// Matches the exact midnight Stamp that header rows carry.
					messages.RemoveAll (x => x.chatType == ChatType.Date && x.message.Stamp ==date);
					messages.Insert (indexer, newChatDate);
				}
			}
		}
		/// <summary>
		/// Assumes obj is the newest message. A header is appended only for a day not yet in dates,
		/// so a message from an older, already-covered day lands at the end without its own header.
		/// Does not refresh the view.
		/// </summary>
		public void Add (MessageAdapterItem obj)
		{
			if (dates.IndexOf (obj.message.Stamp.Date) == -1) {
				dates.Add (obj.message.Stamp.Date);
				messages.Add (new MessageAdapterItem{ chatType = ChatType.Date,
					message=new Message{Stamp=obj.message.Stamp.Date,Seen=true}});
			}
			messages.Add (obj);
		}

		/// <summary>
		/// Each read loads a new Typeface from assets; MediumFont is read three times for every new
		/// holder.
		/// </summary>
		public Android.Graphics.Typeface BoldFont
		{
			get{ return Android.Graphics.Typeface.CreateFromAsset (Android.App.Application.Context.Assets, GemConstants.BoldFont); }
		}
		public Android.Graphics.Typeface MediumFont
		{
			get{ return Android.Graphics.Typeface.CreateFromAsset (Android.App.Application.Context.Assets, GemConstants.MediumFont); }
		}

		public override int Count {
			get{
				return messages.Count;
			}
		}

		/// <summary>
		/// GetView casts this back to MessageAdapterItem.
		/// </summary>
		public override Java.Lang.Object GetItem (int position)
		{
			return messages [position];
		}

		public MessageAdapterItem GetMessage(int position)
		{
			return messages [position];
		}
		/// <summary>
		/// Updates only the first row with a matching JabberId and does not refresh the view.
		/// </summary>
		public void UpdateMessage(MessageStatus status,Message mes)
		{
			if (this.messages != null) {
				var message = messages.Where (x => x.message != null && x.message.JabberId == mes.JabberId).FirstOrDefault ();
				if (message != null && message.message != null) {
					message.message.Status = status;
				}
			}
		}

		public override long GetItemId (int position)
		{
			// Every row reports id 0, so ids cannot tell rows apart.
			return 0;
		}

		/// <summary>
		/// очищает адаптер
		/// </summary>
		public void Clear ()
		{
			messages.Clear ();
			NotifyDataSetChanged ();
		}

		/// <summary>
		/// удаляет сообщение из адаптера
		/// </summary>
		/// <param name="obj">Object.</param>
		public void Remove (MessageAdapterItem obj)
		{
			messages.Remove (obj);
			NotifyDataSetChanged ();
		}

		/// <summary>
		/// An out-of-range position is ignored. Unlike Remove, this does not notify the view.
		/// </summary>
		public void RemoveAt (int position)
		{
			var mes = messages.ElementAtOrDefault (position);
			if (mes != null) {
				messages.Remove (mes);
			}
		}

		public bool IsExist(Message message)
		{
			var result = messages.Where (x => x.message != null && x.message.JabberId == message.JabberId).ToList ();
			return result.Count () > 0;
		}

		/// <summary>
		/// Also removes the marker row; the caller must refresh the view.
		/// </summary>
		public void SetAllMessageSeen()
		{
			foreach (var mes in messages.Where (x => x.message != null && !x.message.Seen)) {
				mes.message.Seen = true;
			}
			messages.RemoveAll (x => x.chatType == ChatType.UnseenStart);
		}

		/// <summary>
		/// Date and marker rows inflate a new view on every call and ignore convertView. Message
		/// rows reuse convertView only when its Tag is a ChatViewHolder, so a recycled header view
		/// is replaced. Any exception is logged and the view is returned as far as it got.
		/// </summary>
		public override global::Android.Views.View GetView (int position, global::Android.Views.View convertView, ViewGroup parent)
		{
			ChatViewHolder holder = null;
			View view = convertView;
			var coment = (MessageAdapterItem)GetItem (position);
			try {
				if (coment.chatType == ChatType.UnseenStart) {
					var inflater = (LayoutInflater)ctx.GetSystemService (Context.LayoutInflaterService);
					view = inflater.Inflate (Resource.Layout.custom_newmessage_layout, parent, false);
				} else if (coment.chatType == ChatType.Date) {
					var inflater = (LayoutInflater)ctx.GetSystemService (Context.LayoutInflaterService);
					view = inflater.Inflate (Resource.Layout.custom_chatdate_layout, parent, false);
					((TextView)view.FindViewById (Resource.Id.chatDate)).Text =(coment.message.Stamp.Date==DateTime.Now.Date)?ctx.Resources.GetString(Resource.String.today):
						(coment.message.Stamp.Date==DateTime.Now.AddDays(-1).Date)?ctx.Resources.GetString(Resource.String.yesterday):coment.message.Stamp.Date.ToShortDateString();
				} else {
					if (view != null) {
						holder = view.Tag as ChatViewHolder;
					}
					if (holder == null) {
						holder = new ChatViewHolder ();
						var inflater = (LayoutInflater)ctx.GetSystemService (Context.LayoutInflaterService);
						view = inflater.Inflate (Resource.Layout.custom_chat_layout, parent, false);
						holder.llIcon = view.FindViewById<LinearLayout> (Resource.Id.LlIcon);
						holder.llIcons = view.FindViewById<LinearLayout> (Resource.Id.LlIcons);
						holder.llData = view.FindViewById<LinearLayout> (Resource.Id.LlData);
						holder.tvText = view.FindViewById<TextView> (Resource.Id.chatSmsText);
						holder.tvDate = view.FindViewById<TextView> (Resource.Id.chatDate);
						holder.tvFileName = view.FindViewById<TextView> (Resource.Id.chatFileName);
						holder.tvStatus = view.FindViewById<TextView> (Resource.Id.chatStatus);
						holder.ivMessagePicture = view.FindViewById<ImageView> (Resource.Id.IvImageMessage);
						holder.ivEmoticon = view.FindViewById<RoundedImageViewWithShadow> (Resource.Id.IvEmoticon);
						holder.ivSticker = view.FindViewById<ImageView> (Resource.Id.IvSticker);
						holder.ivIcon = view.FindViewById<RoundedImageView> (Resource.Id.IvUserImage);
						holder.ivChatSmallIcon = view.FindViewById<ImageView> (Resource.Id.IvChatSmallIcon);
						holder.ivLockLeft = view.FindViewById<ImageView> (Resource.Id.IvChatLockLeft);
						holder.ivLockRight = view.FindViewById<ImageView> (Resource.Id.IvChatLockRight);
						holder.ivPlayStop = view.FindViewById<ImageView> (Resource.Id.IvChatPlayStop);
						holder.ivMimeType = view.FindViewById<ImageView> (Resource.Id.IvMimeIcon);
						holder.gifAnimatedSticker = view.FindViewById<GifAnimatedView> (Resource.Id.IvStickerGif);
						holder.llImage = view.FindViewById<LinearLayout> (Resource.Id.LlImage);
						holder.llText = view.FindViewById<LinearLayout> (Resource.Id.LlText);
						holder.llAnimatedSmiles = view.FindViewById<FlowLayout> (Resource.Id.LlAnimatedSmiles);
						holder.tvText.Typeface = MediumFont;		
						holder.tvDate.Typeface = MediumFont;		
						holder.tvStatus.Typeface = MediumFont;	
						view.Tag = holder;
					}
					if (coment.chatType != ChatType.Date && coment.chatType != ChatType.UnseenStart) {
						// messageClass supplies type, body and the Par1/Image parameters; message
						// supplies stamp, status, seen flag and validity.
						var mes = coment.messageClass;
						var stamp = coment.message.Stamp.ToString ("HH:mm");
						// Incoming group rows put the sender's nickname in red after the time and
						// use the cached contact's avatar. Without a cached contact, they fall
						// back to the raw sender value and the default avatar.
						if (coment.chatType == ChatType.GroupChat && coment.left == false) {
							var contact = GemApp.Bootstrapper.Resolve<CacheUtils> ().GetMyGemUser (coment.sender);
							string nickname = coment.sender;
							if (contact != null) {
								nickname = contact.Nickname;
							}
							holder.tvDate.SetText (new SpannableString (Html.FromHtml (string.Format ("{0} <font color='#EE0000'>{1}</font>", stamp, nickname))), TextView.BufferType.Spannable);
							UrlImageViewHelper.SetUrlDrawable (holder.ivIcon, contact != null && !string.IsNullOrEmpty (contact.SmallPhotoUrl) ? 
								GemApp.Bootstrapper.Resolve<TextAndDateUtils>().NormilezeAvatarImageUrl (contact.SmallPhotoUrl) : null, Resource.Drawable.default_avatar, int.MaxValue);
						} else {
							holder.tvDate.Text = stamp;
							// Rows with left set get RightImage. Other rows get LeftImage only in
							// one-to-one chats, so other avatars keep whatever image the recycled
							// view held.
							if (coment.left == true)
							{
								UrlImageViewHelper.SetUrlDrawable(holder.ivIcon, RightImage, Resource.Drawable.default_avatar, int.MaxValue);
							} else if (coment.chatType == ChatType.Chat)
							{
								UrlImageViewHelper.SetUrlDrawable(holder.ivIcon, LeftImage, Resource.Drawable.default_avatar, int.MaxValue);
							}
						}
						// Recycled views keep the previous row's state, so every optional part is
						// hidden and every background cleared before the switch shows what this
						// type needs. Removing all smile views stops them from piling up across
						// rebinds.
						holder.ivLockLeft.Visibility = ViewStates.Gone;
						holder.ivLockRight.Visibility = ViewStates.Gone;
						holder.ivPlayStop.Visibility = ViewStates.Gone;
						holder.ivEmoticon.Visibility = ViewStates.Gone;
						holder.ivMimeType.Visibility = ViewStates.Gone;
						holder.gifAnimatedSticker.Visibility = ViewStates.Gone;
						holder.ivSticker.Visibility = ViewStates.Gone;
						holder.ivMessagePicture.Visibility = ViewStates.Gone;
						holder.ivChatSmallIcon.Visibility = ViewStates.Gone;
						holder.ivIcon.Visibility = ViewStates.Visible;
						holder.tvText.SetBackgroundColor (ctx.Resources.GetColor (Android.Resource.Color.Transparent));	
						holder.tvText.Visibility = ViewStates.Gone;
						holder.tvFileName.Visibility = ViewStates.Gone;
						holder.llText.SetBackgroundColor (ctx.Resources.GetColor (Android.Resource.Color.Transparent));				
						holder.llText.Visibility = ViewStates.Gone;
						holder.llIcons.Visibility = ViewStates.Gone;
						holder.llImage.SetBackgroundColor (ctx.Resources.GetColor (Android.Resource.Color.Transparent));	
						holder.llImage.Visibility = ViewStates.Gone;
						holder.llAnimatedSmiles.Visibility = ViewStates.Gone;
						holder.llAnimatedSmiles.RemoveAllViews ();
						switch (mes.Type) {
						case MessageType.Secured:
							holder.llText.Visibility = ViewStates.Visible;
							holder.tvText.Text = mes.Body;
							holder.tvText.TextFormatted = SpannableToolsUtils.GetSmiledText (ctx, holder.tvText.TextFormatted);
							holder.tvText.Visibility = ViewStates.Visible;
							holder.llText.SetBackgroundResource(coment.left ? Resource.Drawable.message_left : Resource.Drawable.message_right);
							if (coment.left) {
								holder.ivLockLeft.Visibility = ViewStates.Visible;
							} else {
								holder.ivLockRight.Visibility = ViewStates.Visible;
							}
							// Par1 holds the lifetime in seconds; a value that does not parse
							// falls back to the constant.
							var securitySeconds = GemConstants.SecuritySeconds;
							if (!int.TryParse (mes.Par1, out securitySeconds)) {
								securitySeconds = GemConstants.SecuritySeconds;
							}
							// Validity is set once, at first display, and saved, so the countdown
							// survives rebinds. Example: Par1 "10" shown at 12:00:00 gives
							// 12:00:10; a rebind at 12:00:04 schedules removal in 6000 ms, and one
							// after expiry uses 0.
							if (coment.message.Validity == DateTime.MinValue) {
								coment.message.Validity = DateTime.Now.AddSeconds (securitySeconds);
								DBManager._repository.UpdateMessage (coment.message,ChatActivity.Instance.receiverName);
							}
							// Removes the row from the adapter, refreshes, and deletes the message
							// from the repository under the current chat's receiver name.
							handler.PostDelayed (() => {
								Remove (coment);
								NotifyDataSetChanged ();                                 
								DBManager._repository.DeleteMessage (coment.message,ChatActivity.Instance.receiverName);
							}, System.Math.Max (0, (long)(coment.message.Validity - DateTime.Now).TotalMilliseconds));
							break;
						case MessageType.Text:
							holder.llText.Visibility = ViewStates.Visible;
							holder.tvText.Text = mes.Body;
							holder.tvText.TextFormatted = SpannableToolsUtils.GetSmiledText (ctx, holder.tvText.TextFormatted);
							holder.tvText.Visibility = ViewStates.Visible;
							holder.tvText.SetBackgroundResource(coment.left ? Resource.Drawable.message_left : Resource.Drawable.message_right);
							break;
						case MessageType.Emoticons:
							holder.llImage.Visibility = ViewStates.Visible;
							holder.ivEmoticon.Visibility = ViewStates.Visible;
							UrlImageViewHelper.SetUrlDrawable (holder.ivEmoticon, mes.Image, Resource.Drawable.default_avatar);
							break;
						case MessageType.Image:
							holder.llImage.Visibility = ViewStates.Visible;
							holder.llImage.SetBackgroundResource(coment.left ? Resource.Drawable.message_left : Resource.Drawable.message_right);
							holder.ivMessagePicture.Visibility = ViewStates.Visible;
							UrlImageViewHelper.SetUrlDrawable (holder.ivMessagePicture, 	GemApp.Bootstrapper.Resolve<TextAndDateUtils>().NormilezeAvatarImageUrl (mes.Image), Resource.Drawable.newchat_bg);
							break;
						case MessageType.Sticker:
							holder.llImage.Visibility = ViewStates.Visible;
							holder.llImage.SetBackgroundColor (ctx.Resources.GetColor (Android.Resource.Color.Transparent));	
							holder.ivSticker.Visibility = ViewStates.Visible;
							// Without an image URL, Par1 is read as a pack index and Body as a
							// sticker index. The existence check matches the pack's index field,
							// but the lookup uses list position, so the two must match. A
							// non-numeric Body throws, which the outer catch logs.
							if (string.IsNullOrEmpty (mes.Image)) {
								var stickerpack = 0;
								int.TryParse (mes.Par1, out stickerpack);
								if (GemApp.Bootstrapper.Resolve<StickerUtils>().StaticStickers.Where (x => x.index == stickerpack).Count () > 0) {
									UrlImageViewHelper.SetUrlDrawable (holder.ivSticker, GemApp.Bootstrapper.Resolve<StickerUtils>().StaticStickers [stickerpack].stickers [int.Parse (mes.Body)].link);
								}
							} else {
								UrlImageViewHelper.SetUrlDrawable (holder.ivSticker, mes.Image);
							}
							break;
						case MessageType.AnimatedSticker:
							holder.llImage.Visibility = ViewStates.Visible;
							holder.gifAnimatedSticker.Visibility = ViewStates.Visible;
							// A body shorter than 5 characters is read as a short code: its first
							// two characters are dropped and the rest is parsed as a sticker
							// number in the pack at position 2. The resolved link replaces Body,
							// so later binds load it directly. Example: "xx3" becomes the link of
							// sticker 3. A body under 2 characters makes Remove throw.
							if (mes.Body.Length < 5) {
								var box = 2;
								var ct = 0;
								int.TryParse (mes.Body.Remove (0, 2), out ct);
								if (GemApp.Bootstrapper.Resolve<StickerUtils>().StaticStickers.Where (x => x.index == box).Count () > 0) {
									mes.Body = GemApp.Bootstrapper.Resolve<StickerUtils>().StaticStickers [box].stickers [ct].link;
								}
							} 
							holder.gifAnimatedSticker.LoadByGifUrl (mes.Body);
							break;
						// Body is shown as the file name and Par1 is loaded as the file-type icon.
						case MessageType.File:
							holder.llIcons.Visibility = ViewStates.Visible;
							holder.tvFileName.Visibility = ViewStates.Visible;
							holder.tvFileName.Text = mes.Body;
							holder.ivMimeType.Visibility = ViewStates.Visible;
							UrlImageViewHelper.SetUrlDrawable (holder.ivMimeType, mes.Par1);
							holder.llImage.Visibility = ViewStates.Visible;
							holder.llImage.SetBackgroundResource(coment.left ? Resource.Drawable.message_left : Resource.Drawable.message_right);
							holder.ivChatSmallIcon.Visibility = ViewStates.Visible;
							holder.ivChatSmallIcon.SetImageResource (Resource.Drawable.icon_file);
							break;
						case MessageType.VoiceMessage:
							holder.llIcons.Visibility = ViewStates.Visible;
							holder.llImage.Visibility = ViewStates.Visible;
							holder.llImage.SetBackgroundResource(coment.left ? Resource.Drawable.message_left : Resource.Drawable.message_right);
							holder.ivChatSmallIcon.Visibility = ViewStates.Visible;
							holder.ivChatSmallIcon.SetImageResource (Resource.Drawable.icon_voice);
							holder.ivPlayStop.SetOnClickListener (this);
							// Body names the local file in the download directory; Image is the
							// remote URL it is fetched from.
							var localPath = CreateDirectoryForPictures (mes.Body);

							// The tag carries the path and play state that OnClick reads and
							// flips.
							holder.ivPlayStop.Tag=new VoicePlayStopViewHolder{ Path=localPath, IsPlaying=false, Image=holder.ivPlayStop};
							holder.ivPlayStop.SetImageResource (Resource.Drawable.play);

							holder.ivPlayStop.SetOnClickListener (this);
							// The play button stays hidden until the path is in the downloaded
							// list. The posted download is skipped if the file already exists or
							// the URL is already requested. A successful write records the path
							// and refreshes the view, so this row rebinds with the button shown.
							if (!GemApp.Bootstrapper.Resolve<CacheUtils>().CheckFileDownloadedList (localPath)) {
								handler.Post (() => {
									if (!File.Exists (localPath) && !GemApp.Bootstrapper.Resolve<CacheUtils>().CheckFileRequestList (mes.Image)) {
										GemApp.Bootstrapper.Resolve<CacheUtils>().AddToFileRequestList (mes.Image);
										BitmapUtils.GetFileFromUrlWithCancellation ((s, e) => {
										}, (data) => {

											if (data != null) {
												try {
													File.WriteAllBytes (localPath, data);
													GemApp.Bootstrapper.Resolve<CacheUtils>().AddToFileDownloadedList (localPath);
													ctx.RunOnUiThread (() => {
														NotifyDataSetChanged ();
													});
												} catch (OperationCanceledException) {
												} catch (System.Exception ex) {
													global::Android.Util.Log.Error ("DiscussArrayAdapter", ex.Message + ex.StackTrace);
												}
												GemApp.Bootstrapper.Resolve<CacheUtils>().RemoveFromFileRequestList (mes.Image);
											}
										}, mes.Image, CancellationToken.None);
									}
								});
							} else {
								holder.ivPlayStop.Visibility = ViewStates.Visible;
							}
							break;
						case MessageType.Location:
							holder.llIcons.Visibility = ViewStates.Visible;
							holder.llImage.Visibility = ViewStates.Visible;
							holder.llImage.SetBackgroundResource(coment.left ? Resource.Drawable.message_left : Resource.Drawable.message_right);
							holder.ivChatSmallIcon.Visibility = ViewStates.Visible;
							holder.ivChatSmallIcon.SetImageResource (Resource.Drawable.icon_location);
							break;
						case MessageType.AnimatedSmile:
							holder.llImage.Visibility = ViewStates.Visible;
							holder.llImage.SetBackgroundResource(coment.left ? Resource.Drawable.message_left : Resource.Drawable.message_right);
							holder.llAnimatedSmiles.Visibility = ViewStates.Visible;
							SetAnimatedSmiles (holder.llAnimatedSmiles, mes.Body);
							break;
						}
						// Rows with left set are aligned right.
						holder.llData.SetGravity (coment.left ? GravityFlags.Right : GravityFlags.Left);
						holder.llIcon.SetGravity (coment.left ? GravityFlags.Right : GravityFlags.Left);
						// Rows still sending are drawn at alpha 80 of 255.
						if (coment.message.Status == MessageStatus.Sending) {
							SetTextAlpha (80, holder);
						} else {
							SetTextAlpha (255, holder);
						}
						// For left rows, the status label shows only on the last row or where the
						// next row's status differs, so a run of equal statuses is labelled once
						// at its end. Example: Delivered, Delivered, Sent shows only the second
						// and third labels. A following marker row (null message) hides the label,
						// and Sending hides it too.
						var nextMessage=messages.ElementAtOrDefault (position + 1);
						if (coment.left) {
							if (position == messages.Count - 1 || (nextMessage!=null && nextMessage.message!=null && nextMessage.message.Status != coment.message.Status)) {
								holder.tvStatus.Visibility = ViewStates.Visible;
								switch (coment.message.Status) {
								case MessageStatus.Sending:
									holder.tvStatus.Visibility = ViewStates.Gone;
									break;
								case MessageStatus.Sent:
									holder.tvStatus.Text = ctx.Resources.GetString (Resource.String.sended);
									break;
								case MessageStatus.Delivered:
									holder.tvStatus.Text = ctx.Resources.GetString (Resource.String.delivered);
									break;
								}
							} else {
								holder.tvStatus.Visibility = ViewStates.Gone;
							}
							
						} else {
							holder.tvStatus.Visibility = ViewStates.Gone;
						}

					}
				}
				
			} catch (System.Exception e) {
				global::Android.Util.Log.Error ("ChatHistoryAdapter", e.Message + e.StackTrace);
				GemApp.Bootstrapper.Resolve<InsightsUtils>().LogError (e);
			}
			return view;
		}

		/// <summary>
		/// Body is a comma-separated list of emoticon codes; each is trimmed and turned into its
		/// index in Emoticons, as a string, for LoadByGifName. An unknown code gives "-1". Yielding
		/// lets the UI thread run between GIFs. Because the method is async void, GetView's catch
		/// does not see its exceptions.
		/// </summary>
		private async void SetAnimatedSmiles(FlowLayout layout, string body)
		{
			var smiles = body.Split (',').Select (it => SpannableToolsUtils.Emoticons.IndexOf (it.Trim ()).ToString ()).ToList ();
			foreach (var smile in smiles) {
				var gif= new GifAnimatedView (ctx);
				layout.AddView (gif);
				gif.LoadByGifName (smile);
				await Task.Yield ();
			}
		}

		/// <summary>
		/// Builds the path under the public Downloads folder, in the AssetsDir subfolder. It
		/// compares canonical paths and throws ArgumentException when the name leads outside that
		/// folder, for example "../x". The trailing separator stops a sibling folder whose name
		/// starts the same way from passing the prefix test. Creates the folder if needed but not
		/// the file.
		/// </summary>
		public string CreateDirectoryForPictures (string fileName)
		{
			App._dir = new Java.IO.File (
				Android.OS.Environment.GetExternalStoragePublicDirectory (
					Android.OS.Environment.DirectoryDownloads), ctx.Resources.GetString (Resource.String.AssetsDir));
			var file = new Java.IO.File (App._dir, fileName);
			var dirPath = App._dir.CanonicalPath;
			if (!dirPath.EndsWith (Java.IO.File.Separator, StringComparison.Ordinal)) {
				dirPath += Java.IO.File.Separator;
			}
			if (!file.CanonicalPath.StartsWith (dirPath, StringComparison.Ordinal)) {
				throw new ArgumentException ("File name must stay inside the download directory", "fileName");
			}
			// Results go into App's static fields, which every call overwrites.
			App._file = file;
			if (!App._dir.Exists ()) {
				App._dir.Mkdirs ();
			}
			return App._file.Path;
		}

		/// <summary>
		/// Derives from Java.Lang.Object so it can be stored in View.Tag.
		/// </summary>
		public class ChatViewHolder: Java.Lang.Object
		{
			public	TextView tvText;
			public 	TextView tvDate;
			public 	TextView tvFileName;
			public	TextView tvStatus;
			public	ImageView ivMessagePicture;
			public 	ImageView ivSticker;
			public	ImageView ivChatSmallIcon;
			public	ImageView ivLockLeft;
			public	ImageView ivLockRight;
			public	ImageView ivPlayStop;
			public	ImageView ivMimeType;
			public	RoundedImageViewWithShadow ivEmoticon;
			public	RoundedImageView ivIcon;
			public GifAnimatedView gifAnimatedSticker;
			public	LinearLayout llImage;
			public	LinearLayout llText;
			public FlowLayout llAnimatedSmiles;
			public 	LinearLayout llData;
			public 	LinearLayout llIcon;
			public 	LinearLayout llIcons;
		}

		/// <summary>
		/// On play, switches to the pause icon and subscribes once to the player's Stopped status,
		/// which restores the play icon and disposes itself. On stop, the icon is reset only
		/// through that subscription.
		/// </summary>
		void View.IOnClickListener.OnClick (View v)
		{
			switch (v.Id) {
			case Resource.Id.IvChatPlayStop:
					var holder = v.Tag as VoicePlayStopViewHolder;
				var player = AudioPlayerAndRecorder.Instance;
				if (!holder.IsPlaying) {
					player.Play (holder.Path);
					holder.Image.SetImageResource (Resource.Drawable.pause);
					holder.IsPlaying = true;
					IDisposable subscription = null;
					subscription = player.Observable 
						.Where (it => it==AudioPlayerAndRecorder.StatusTypes.Stopped)
						.Subscribe (it => {
							holder.Image.SetImageResource (Resource.Drawable.play);
							holder.IsPlaying=false;
							if (subscription != null) {
								subscription.Dispose ();
							}
						});
				} else {
					player.Stop ();
				}
					break;
			}
		}

		/// <summary>
		/// Static, so these values are shared by all adapter instances.
		/// </summary>
		public static class App
		{
			public static Java.IO.File _file;
			public static Java.IO.File _dir;
			public static byte[] file;
		}
		/// <summary>
		/// Applies the alpha to every direct child of llData, recursing into nested LinearLayouts.
		/// </summary>
		public void SetTextAlpha(int alpha, ChatViewHolder holder)
		{
			for (var i = 0; i < holder.llData.ChildCount; i++) {
				SetAlphaToGroup (holder.llData.GetChildAt(i),alpha);
			}
		}
		/// <summary>
		/// TextViews get the alpha on their text colour, ImageViews on the image, and LinearLayouts
		/// on their children and background. Other view types are left unchanged.
		/// </summary>
		public void SetAlphaToGroup(View child, int alpha)
		{
			if (child is TextView) {
				((TextView)child).SetTextColor (((TextView)child).TextColors.WithAlpha(alpha));
			}
			if (child is ImageView) {
				((ImageView)child).SetAlpha (alpha);
				return;
			} 
			if (child is LinearLayout) {
				for (var i = 0;i < ((LinearLayout)child).ChildCount;i++) {
					SetAlphaToGroup (((LinearLayout)child).GetChildAt(i),alpha);
				}
				var drawable = ((LinearLayout)child).Background;
				if(  drawable!= null){
					(drawable).SetAlpha (alpha);
				}
			}
		}
	}
}
