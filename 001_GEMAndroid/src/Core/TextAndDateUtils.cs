using System;

namespace Gem.Core
{
  public abstract class TextAndDateUtils
  {
    public abstract double GetGMT();

    public abstract void ShowMessage(string message);

    // A path the server gives relative to its base address becomes a full URL; full URLs stay as they are.
    public string NormilezeAvatarImageUrl(string url)
    {
      if (string.IsNullOrEmpty(url))
      {
        return url;
      }

      return new Uri(new Uri(Constants.ServiceBaseUrl), url).AbsoluteUri;
    }

    public long CurrentTimeMillis()
    {
      return DateTimeOffset.UtcNow.ToUnixTimeMilliseconds();
    }
  }
}
