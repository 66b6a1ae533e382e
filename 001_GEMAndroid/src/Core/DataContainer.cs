using System;

namespace Gem.Core
{
  // A chat's notification: its id, how many messages it counts, when the last came.
  public class DataContainer
  {
    /// <summary>
    /// Count and Time change as messages arrive; the notification id stays fixed.
    /// </summary>
    public DataContainer(int notificationId, int count, DateTime time)
    {
      NotificationId = notificationId;
      Count = count;
      Time = time;
    }

    public int NotificationId { get; private set; }

    public int Count { get; set; }

    public DateTime Time { get; set; }
  }
}
