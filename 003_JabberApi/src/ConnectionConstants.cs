/*
 * Holds the connection settings that the jabber wrapper copies onto its clients: the XMPP domain,
 * the network host (overridable by environment), the port, and the auto-behaviour flags.
 */
namespace Gem.Jabber {
public static class ConnectionConstants
{
    public static string Server = "chat-server.example";
    public static string NetworkHost = System.Environment.GetEnvironmentVariable("GEM_CHAT_HOST") ?? "chat-server.example";
    /// <summary>
    /// Computed once when the type initializes, so assigning Server later does not update this
    /// suffix.
    /// </summary>
    public static string AtServer = ("@" + Server);

    public static int Port = 5222;

    #region TLS (STARTTLS) for login; SASL PLAIN then goes over the encrypted stream.

    public static bool AutoStartTLS = true;

    #endregion

    public static bool AutoPresence = true;
    public static float AutoReconnect = 3.0f;
    public static bool AutoRoster = true;
}
}
