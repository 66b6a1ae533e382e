using System;
using System.Collections.Generic;
using Gem.SQLite.BL;

namespace Gem.Core
{
  // The new-message notifications, one per chat; the platform half shows and removes them.
  public abstract class NotificationUtils
  {
    /// <summary>
    /// May be null; callers check it before use.
    /// </summary>
    public static NotificationUtils Instance { get; set; }

    // The chat open on screen: its messages raise no notification.
    public string Sender { get; set; }

    // Per chat (phone or group id): its notification id, how many messages it counts, when the last came.
    protected Dictionary<string, DataContainer> notifications = new Dictionary<string, DataContainer>();

    protected int lastId;

    // Seconds after a chat's last notification before the next one sounds again.
    protected int timeout = 10;

    public abstract int CreateInfoNotification(Message message, string owner, string name = null);

    /// <summary>
    /// Forgets every chat's entry, so the next message in any chat starts a new count.
    /// </summary>
    public virtual void CleanNotifications()
    {
      notifications.Clear();
    }

    public abstract void CleanNotificationByPhone(string phone);
  }
}
