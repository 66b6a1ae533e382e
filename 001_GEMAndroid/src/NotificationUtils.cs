/*
 * Android side of the shared NotificationUtils singleton. GetInstance creates the single instance
 * and a main-looper Handler under a static lock. CreateInfoNotification decides whether a message
 * should notify, builds the notification with GenerateNotification and hands it to
 * ShowAndroidNotification. That method posts the Notify call to the main thread. The inherited
 * notifications dictionary maps each owner to an id, a count and a last time. The id lets later
 * messages replace that owner's notification, while the count and time drive the badge number, the
 * sound and the skipping of stale messages.
 */
namespace Gem.Droid
{
    using System;
    using Android.App;
    using Android.Content;
    using Android.Content.Res;
    using Android.Graphics;
    using Android.Media;
    using Gem.SQLite.BL;
    using static Gem.SQLite.BL.Enums;
    using Android.OS;
    using Android.Support.V4.App;
    using Gem.SQLite;
    using Gem.Core;
    using Constants = Gem.Core.Constants;
    using Message = Gem.SQLite.BL.Message;
    using System.Threading;
    using System.Collections.Generic;

    public class NotificationUtils : Core.NotificationUtils
    {
        /// <summary>
        /// The static locker guards singleton creation; notificationLocker guards dictionary
        /// inserts and Notify calls inside posted runnables.
        /// </summary>
        static object locker = new object();
        object notificationLocker = new object();

        Context context;
        /// <summary>
        /// Created together with the instance; runnables posted to it run on the main thread.
        /// </summary>
        static Handler handler;

        NotificationManager manager;

        public NotificationUtils(Context context)
        {
            this.context = context;
            this.manager = (NotificationManager)context.GetSystemService(Context.NotificationService);
            this.notifications = new Dictionary<string, DataContainer>();
        }

        /// <summary>
        /// Only the first caller's context is kept; contexts passed later are ignored once the
        /// instance exists.
        /// </summary>
        public static NotificationUtils GetInstance(Context context)
        {
            lock (locker)
            {
                if (Core.NotificationUtils.Instance == null)
                {
                    Core.NotificationUtils.Instance = new NotificationUtils(context);
                    handler = new Handler(Looper.MainLooper);
                }

                return Core.NotificationUtils.Instance as NotificationUtils;
            }
        }

        /// <summary>
        /// A known owner is re-notified under its existing id, which replaces the shown
        /// notification. For a new owner, lastId is copied now because CreateInfoNotification
        /// increments it before the posted runnable runs. The runnable checks again under the lock,
        /// and if another post already added the owner, this notification is dropped.
        /// </summary>
        public void ShowAndroidNotification(string owner, Android.App.Notification notification)
        {
            if (notifications.ContainsKey(owner))
            {
                handler.Post(() =>
                {
                    lock (notificationLocker)
                    {
                        this.manager.Notify(notifications[owner].NotificationId, notification);
                    }
                });
            }
            else
            {
                int id = lastId;
                handler.Post(() =>
                    {
                        lock (notificationLocker)
                        {
                            if (!notifications.ContainsKey(owner))
                            {
                                notifications.Add(owner, new DataContainer(id, 1, DateTime.Now));
                                this.manager.Notify(id, notification);
                            }
                        }
                    });
            }
        }

        /// <summary>
        /// Notifies only when owner differs from Sender or Sender is empty, and the history entry
        /// is missing or not muted. For example, owner "A" with Sender "A" shows nothing and
        /// returns lastId unchanged.
        /// </summary>
        public override int CreateInfoNotification(Message message, string owner, string name = null)
        {
            History history = CacheUtils.Instance.GetHistoryListItem(owner);

            if (history != null && !history.IsMutChat && (owner != this.Sender || string.IsNullOrEmpty(this.Sender)) ||
                history == null && (owner != this.Sender || string.IsNullOrEmpty(this.Sender)))
            {
				// A message stamped before the owner's last notification time is skipped, and
				// lastId is returned without incrementing.
				if (notifications.ContainsKey (owner) && notifications [owner].Time > message.Stamp) {
					return lastId;
				}

                Android.App.Notification notify = GenerateNotification(message, owner, name);

                this.ShowAndroidNotification(owner, notify);

                // Post-increment: the id just used is returned and the next new owner gets a fresh
                // one.
                return lastId++;
            }

            return lastId;
        }

        public override void CleanNotifications()
        {
            base.CleanNotifications();

            this.manager.CancelAll();
        }

        /// <summary>
        /// Cancel is posted to the main thread, but Count is zeroed immediately. The dictionary
        /// entry stays, so the owner keeps its id.
        /// </summary>
        public override void CleanNotificationByPhone(string phone)
        {
            if (notifications != null && notifications.ContainsKey(phone))
            {
                handler.Post(() =>
                {
                    this.manager.Cancel(notifications[phone].NotificationId);
                });

                notifications[phone].Count = 0;
            }
        }

        /// <summary>
        /// A URL starting with "https" is returned as-is; anything else gets ServiceBaseUrl
        /// prepended, so "/a.png" becomes base + "/a.png" and null yields the base alone.
        /// </summary>
        public string NormilezeAvatarImageUrl(string url)
        {
            if (url != null && url.StartsWith("https"))
            {
                return url;
            }

            return Constants.ServiceBaseUrl + url;
        }

        /// <summary>
        /// Overwrites message.Text with the display text from CacheUtils, and the ticker and
        /// content text use that value.
        /// </summary>
        public Android.App.Notification GenerateNotification(Message message, string owner, string name = null)
        {
            MessageClass messageClass = MessageUtil.Decode(message.Text);
            message.Text = CacheUtils.Instance.GetMessageText(message);
            Android.Net.Uri sound = null;
            // A sound plays for an owner's first notification or when the last one is older than
            // timeout seconds. With timeout 10, a last notification at T and now at T+5s, it stays
            // silent.
            if(notifications.ContainsKey(owner))
            {
                if(notifications[owner].Time.AddSeconds(this.timeout) < DateTime.Now)
                {
                    sound = RingtoneManager.GetDefaultUri(RingtoneType.Notification);
                }
                else
                {
                    sound = null;
                }
            }
            else
            {
                sound = RingtoneManager.GetDefaultUri(RingtoneType.Notification);
            }

            Contact contact = null;
            History history = CacheUtils.Instance.GetHistoryListItem(owner);

            Bitmap largeImage = null;
            string textName = string.Empty;
            // A group chat uses its DisplayName and group logo. A one-to-one chat or a first chat
            // uses the name argument, then the contact's nickname, then owner, with the default
            // avatar.
            if (history != null)
            {
                if (history.Type == ChatType.Chat)
                {
                    //имя и аватар видимого собеседника
                    contact = CacheUtils.Instance.GetGemUser(owner);
                    textName = !string.IsNullOrEmpty(name) ? name : (contact != null ? contact.Nickname : owner);

                    largeImage = BitmapUtils.DecodeBitmapFromResource(context.Resources, Resource.Drawable.default_user_avatar, 150, 150);
                }
                else
                {
                    //имя и аватар группового чата
                    textName = history.DisplayName;

                    largeImage = BitmapUtils.DecodeBitmapFromResource(context.Resources, Resource.Drawable.std_muc_photo_logo, 150, 150);
                }
            }
            else
            {
                //когда чат первый
                contact = CacheUtils.Instance.GetGemUser(owner);
                textName = !string.IsNullOrEmpty(name) ? name : contact != null ? contact.Nickname : owner;

                largeImage = BitmapUtils.DecodeBitmapFromResource(context.Resources, Resource.Drawable.default_user_avatar, 150, 150);
            }


            Intent intent;

            // When a DashboardActivity instance exists, the tap opens ChatActivity with ClearTop;
            // otherwise it starts DashboardActivity with the same receiver extra.
            if (DashboardActivity.Instance != null)
			{
                intent = new Intent(context, typeof(ChatActivity));
                intent.SetFlags(ActivityFlags.ClearTop);
                intent.PutExtra(GemConstants.ReceiverPhoneNumber, owner);
            }
            else
			{
                intent = new Intent(context, typeof(DashboardActivity));
				intent.PutExtra(GemConstants.ReceiverPhoneNumber, owner);
			}

            // For a new owner the count stays 0, because its entry is only added later with Count
            // 1. The second notification shows 2. Time is updated here, which the stale check in
            // CreateInfoNotification compares against.
            int count = 0;
            if (notifications.ContainsKey(owner))
            {
                notifications[owner].Count++;
                notifications[owner].Time = DateTime.Now;
                count = notifications[owner].Count;
            }


            // With an avatar URL, the downloaded bytes are decoded, rounded to 150x150 and
            // assigned to largeImage.
            if(contact != null && !string.IsNullOrEmpty(contact.SmallPhotoUrl))
            {
                BitmapUtils.GetFileFromUrlWithCancellation(null, (data) =>
                {
                    if (data != null)
                    {
                        largeImage = BitmapUtils.RoundedBitmap(BitmapFactory.DecodeByteArray(data, 0, data.Length), 150, 150);
                    }
                }, this.NormilezeAvatarImageUrl(contact.SmallPhotoUrl), new CancellationToken());
            }

            var mc = MessageUtil.Decode(message.Text);

            // Current time in milliseconds (Ticks/10000), truncated to int. Differing request
            // codes keep each notification's PendingIntent and extras separate.
            int requestCode = (int)(DateTime.Now.Ticks / 10000);

            // AutoCancel removes the notification when tapped. SetDefaults(0) adds no default
            // sound, vibration or lights beyond the explicit sound chosen above.
            var builder = new NotificationCompat.Builder(context)
                .SetSmallIcon(Resource.Drawable.notification_icon)
                .SetLargeIcon(largeImage)
                .SetAutoCancel(true)
                .SetTicker(message.Text)
                .SetContentText(message.Text)
                .SetContentIntent(PendingIntent.GetActivity(context, requestCode, intent, 0))
                .SetWhen(GemApp.Bootstrapper.Resolve<TextAndDateUtils>().CurrentTimeMillis()).SetNumber(count)
                .SetContentTitle(textName)
                .SetSound(sound)
                .SetDefaults(0);

            return builder.Build();
        }
    }
}
