using System.Net;

namespace Gem.Droid
{
    /// <summary>
    /// The web client BitmapUtils downloads files with (data, progress and completion as WebClient has them).
    /// </summary>
    public class WebClientEx : WebClient
    {
    }
}
