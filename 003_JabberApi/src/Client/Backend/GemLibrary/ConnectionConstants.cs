namespace Gem.Jabber {
public static class ConnectionConstants
{
    public static string Server = "chat-server.example";
    public static string NetworkHost = System.Environment.GetEnvironmentVariable("GEM_CHAT_HOST") ?? "chat-server.example";
    public static string AServer = ("@" + Server);

    public static int Port = 5222;

    #region No ssl and plain connection for login, without SASL encryption.

    public static bool AutoStartTLS = false;

    #endregion

    public static bool AutoPresence = true;
    public static float AutoReconnect = 3.0f;
    public static bool AutoRoster = true;
}
}
