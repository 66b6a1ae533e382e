// Stands in for jabber-net's jabber.client.JabberClient as forked for GEM (with XEP-0198 stream management),
// plus the jabber.connection states, the Jabber.Net enums and the bedrock.collections the wrapper names.
// Real XMPP over TCP: stream, STARTTLS, SASL PLAIN, XEP-0077 registration, bind, roster and presence,
// messages with XEP-0184 receipt requests, XEP-0085 chat states, XEP-0198 enable/ack/resume.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Net.Security;
using System.Net.Sockets;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Threading;
using System.Xml;
using jabber.connection;
using jabber.protocol;
using jabber.protocol.client;
using jabber.protocol.iq;

namespace jabber.client {
public class JabberClient {
    private const string NS_STREAM = "http://etherx.jabber.org/streams";
    private const string NS_SASL = "urn:ietf:params:xml:ns:xmpp-sasl";
    private const string NS_TLS = "urn:ietf:params:xml:ns:xmpp-tls";
    private const string NS_SM = "urn:xmpp:sm:3";
    private const string NS_RECEIPTS = "urn:xmpp:receipts";

    public JabberClient() {
        Port = 5222;
        AutoStartTLS = AutoPresence = AutoRoster = AutoLogin = true;
        AutoReconnect = 3;
        State = new BaseState();
        Document = new StanzaDocument();
    }

    public string User { get; set; }
    public string Password { get; set; }
    public string Server { get; set; }
    public string Resource { get; set; }
    public string NetworkHost { get; set; }
    public int Port { get; set; }
    public int Priority { get; set; }
    /// <summary>STARTTLS when the server offers it (on by default, as in jabber-net).</summary>
    public bool AutoStartTLS { get; set; }
    public bool AutoPresence { get; set; }
    public bool AutoRoster { get; set; }
    public bool AutoLogin { get; set; }

    /// <summary>Seconds before connecting again after the connection was lost; negative: never.</summary>
    public float AutoReconnect { get; set; }

    public XmlDocument Document { get; private set; }
    public BaseState State { get; private set; }
    public bool IsAuthenticated { get { return State is RunningState; } }

    #region Stream management (XEP-0198).

    /// <summary>The session to resume on Connect; set from the server's enabled id.</summary>
    public string StreamResumptionId { get; set; }
    /// <summary>The last count of our stanzas the server acknowledged.</summary>
    public string LastHandledStanza { get; set; }
    /// <summary>The count of stanzas received from the server and handled.</summary>
    public int ReceivedStanzaCounter { get; set; }
    /// <summary>True while OnAuthenticate comes from a resumed session rather than a new one.</summary>
    public bool IsStreamResumptionInprogress { get; private set; }

    public event Action<string> OnStreamManagementEnabled;
    public event Action<string> OnLastHandledStanza;
    public event Action<int> OnReceivedStanzaAcknowledged;

    #endregion

    /// <summary>
    /// Events are raised on whatever thread produced them, mostly the connection's own reader
    /// thread, and nothing here marshals them to a UI thread as jabber-net's InvokeControl can.
    /// </summary>
    public event Action<object, Exception> OnError;
    /// <summary>Decides on the server's certificate when its chain or host name has errors; none: refused.</summary>
    public event RemoteCertificateValidationCallback OnInvalidCertificate;
    public event Action<object, string> OnReadText;
    public event Action<object, string> OnWriteText;
    public event Action<object, IQ> OnIQ;
    public event Action<object, Message> OnMessage;
    public event Action<object, Presence> OnPresence;
    public event Action<object> OnAuthenticate;
    public event Action<object> OnDisconnect;
    public event Action<object> OnLoginRequired;
    public event Action<object, XmlElement> OnAuthError;
    public event Func<object, Register, bool> OnRegisterInfo;
    public event Action<object, IQ> OnRegistered;

    private readonly object _writeLock = new object();
    private readonly Dictionary<string, Tuple<XmlElement, Action<IQ>>> _pending = new Dictionary<string, Tuple<XmlElement, Action<IQ>>>();
    private readonly List<string> _unacked = new List<string>();
    private Stream _stream;
    private XmlReader _reader;
    private XmlDocument _inDoc;
    private XmlElement _features;
    private Timer _reconnect;
    private volatile bool _closing;
    private bool _tls, _sasl, _resuming, _sm, _ended;
    private int _acked;

    #region Connection.

    public void Connect() {
        _closing = false;
        State = new ConnectingState();
        new Thread(Run) { IsBackground = true, Name = "xmpp " + User }.Start();
    }

    private void Run() {
        TcpClient tcp = new TcpClient();
        try {
            if (Offline) throw new SocketException((int)SocketError.NetworkUnreachable);
            tcp.Connect(NetworkHost ?? Server, Port);
        }
        catch (Exception ex) {
            State = new ClosedState();
            OnError?.Invoke(this, ex);
            Reconnect();
            return;
        }
        // The device's network going off takes the connection with it.
        Timer watch = new Timer(_ => { if (Offline) tcp.Close(); }, null, 200, 200);
        try {
            lock (_writeLock) {
                _stream = tcp.GetStream();
                _tls = _sasl = _ended = false;
                OpenStream();
            }
            State = new ConnectedState();
            XmlElement el;
            while ((el = ReadElement()) != null) {
                try {
                    Dispatch(el);
                }
                catch (Exception ex) {
                    OnError?.Invoke(this, ex);
                }
            }
        }
        catch (Exception) {
            // The connection was lost.
        }
        lock (_writeLock) {
            watch.Dispose();
            tcp.Close();
            _stream = null;
        }
        State = new ClosedState();
        Reconnect();
        OnDisconnect?.Invoke(this);
    }

    private void Reconnect() {
        if (!_closing && AutoReconnect >= 0) {
            State = new ReconnectingState();
            _reconnect = new Timer(_ => { if (!_closing) Connect(); }, null, (int)(AutoReconnect * 1000), Timeout.Infinite);
        }
    }

    // The device's network as its stand-in (stubs/Android, the launcher's offline/online) sets it for the process.
    private static bool Offline { get { return "false".Equals(AppContext.GetData("Android.Net.Online")); } }

    private void OpenStream() {
        WriteText("<?xml version='1.0'?><stream:stream to='" + Server + "' xmlns='jabber:client' xmlns:stream='" + NS_STREAM + "' version='1.0'>");
        _reader = XmlReader.Create(_stream, new XmlReaderSettings { DtdProcessing = DtdProcessing.Prohibit, CloseInput = false });
        _inDoc = new StanzaDocument();
        _reader.MoveToContent();
    }

    /// <summary>Reads the next child of the stream, without reading past it; null at the stream's end.</summary>
    private XmlElement ReadElement() {
        XmlElement top = null, cur = null;
        while (_reader.Read()) {
            switch (_reader.NodeType) {
                case XmlNodeType.Element:
                    XmlElement el = _inDoc.CreateElement(_reader.Prefix, _reader.LocalName, _reader.NamespaceURI);
                    bool empty = _reader.IsEmptyElement;
                    while (_reader.MoveToNextAttribute()) {
                        el.SetAttributeNode(_inDoc.CreateAttribute(_reader.Prefix, _reader.LocalName, _reader.NamespaceURI)).Value = _reader.Value;
                    }
                    if (cur == null) top = el; else cur.AppendChild(el);
                    if (!empty) cur = el;
                    else if (cur == null) return top;
                    break;
                case XmlNodeType.Text:
                case XmlNodeType.CDATA:
                case XmlNodeType.Whitespace:
                case XmlNodeType.SignificantWhitespace:
                    if (cur != null) cur.AppendChild(_inDoc.CreateTextNode(_reader.Value));
                    break;
                case XmlNodeType.EndElement:
                    if (cur == null) return null;
                    if (cur == top) return top;
                    cur = (XmlElement)cur.ParentNode;
                    break;
            }
        }
        return null;
    }

    private void WriteText(string text) {
        lock (_writeLock) {
            if (_ended) return; // nothing after the stream's end
            byte[] bytes = Encoding.UTF8.GetBytes(text);
            _stream.Write(bytes, 0, bytes.Length);
        }
        OnWriteText?.Invoke(this, text);
    }

    /// <summary>Sends a stanza; with stream management on, keeps it until the server acknowledges it.</summary>
    public void Write(XmlElement el) {
        string xml = el.OuterXml;
        lock (_writeLock) {
            if (_sm) _unacked.Add(xml);
            if (_sm && _stream == null) return;
            WriteText(xml);
            if (_sm) WriteText("<r xmlns='" + NS_SM + "'/>");
        }
    }

    /// <summary>Ends the session: unavailable presence, then the stream's end; no reconnect.</summary>
    public void Close() {
        _closing = true;
        if (_reconnect != null) _reconnect.Dispose();
        lock (_writeLock) {
            if (_stream == null) {
                State = new ClosedState();
                return;
            }
            try {
                if (IsAuthenticated) Write(new Presence(Document) { Type = Presence.PresenceType.unavailable, Status = "offline" });
                State = new ClosingState();
                _sm = false;
                StreamResumptionId = null;
                WriteText("</stream:stream>");
                _ended = true;
            }
            catch (IOException) {
                _stream.Close();
            }
        }
    }

    #endregion

    #region Stream, authentication, registration and session.

    private void Dispatch(XmlElement el) {
        OnReadText?.Invoke(this, el.OuterXml);
        if (_sm && (el is Message || el is Presence || el is IQ)) ReceivedStanzaCounter++;

        if (el is IQ) {
            GotIQ((IQ)el);
        }
        else if (el is Message) {
            OnMessage?.Invoke(this, (Message)el);
        }
        else if (el is Presence) {
            OnPresence?.Invoke(this, (Presence)el);
        }
        else if (el.LocalName == "features") {
            Features(el);
        }
        else if (el.NamespaceURI == NS_TLS) {
            StartTls(el);
        }
        else if (el.LocalName == "success") {
            _sasl = true;
            OpenStream();
        }
        else if (el.LocalName == "failure") {
            // The condition must be the last child (Prosody puts a <text/> after it).
            XmlElement failure = _inDoc.CreateElement("failure", NS_SASL);
            foreach (XmlNode n in el.ChildNodes) {
                if (n is XmlElement && n.LocalName != "text") failure.AppendChild(_inDoc.CreateElement(n.LocalName, NS_SASL));
            }
            OnAuthError?.Invoke(this, failure);
        }
        else if (el.LocalName == "error" && el.NamespaceURI == NS_STREAM) {
            _closing = true;
            OnError?.Invoke(this, new Exception("XMPP stream error: " + el.InnerXml));
        }
        else if (el.NamespaceURI == NS_SM) {
            StreamManagement(el);
        }
    }

    private void Features(XmlElement features) {
        _features = features;
        if (!_tls && AutoStartTLS && features["starttls", NS_TLS] != null) {
            WriteText("<starttls xmlns='" + NS_TLS + "'/>");
        }
        else if (!_sasl) {
            if (AutoLogin) Login(); else OnLoginRequired?.Invoke(this);
        }
        else if (!string.IsNullOrEmpty(StreamResumptionId) && features["sm", NS_SM] != null) {
            _resuming = _sm = true;
            WriteText("<resume xmlns='" + NS_SM + "' previd='" + StreamResumptionId + "' h='" + ReceivedStanzaCounter + "'/>");
        }
        else {
            Bind();
        }
    }

    /// <summary>On the server's proceed: TLS over the connection for the XMPP domain (Server), then a new stream.</summary>
    private void StartTls(XmlElement answer) {
        if (answer.LocalName != "proceed") throw new Exception("XMPP STARTTLS refused: " + answer.OuterXml);
        lock (_writeLock) {
            SslStream ssl = new SslStream(_stream, false, CheckCertificate);
            try {
                ssl.AuthenticateAsClient(Server);
            }
            catch (Exception) {
                ssl.Dispose(); // a failed handshake ends the connection: nothing goes on in the clear
                throw;
            }
            _stream = ssl;
            _tls = true;
            OpenStream();
        }
    }

    private bool CheckCertificate(object sender, X509Certificate certificate, X509Chain chain, SslPolicyErrors errors) {
        if (errors == SslPolicyErrors.None) return true;
        RemoteCertificateValidationCallback handler = OnInvalidCertificate;
        return handler != null && handler(this, certificate, chain, errors);
    }

    /// <summary>Authenticates on the open stream (SASL PLAIN).</summary>
    public void Login() {
        // Only SASL PLAIN is tried here, whatever mechanisms the server's features list, whereas
        // jabber-net's client can also choose others such as DIGEST-MD5.
        string token = Convert.ToBase64String(Encoding.UTF8.GetBytes("\0" + User + "\0" + Password));
        WriteText("<auth xmlns='" + NS_SASL + "' mechanism='PLAIN'>" + token + "</auth>");
    }

    private void Bind() {
        _resuming = _sm = false;
        XmlElement bind = _inDoc.CreateElement("bind", "urn:ietf:params:xml:ns:xmpp-bind");
        if (!string.IsNullOrEmpty(Resource)) Element.Add(bind, "resource", bind.NamespaceURI).InnerText = Resource;
        SendIQ(IQType.set, null, bind, result => {
            if (result.Type == IQType.error) throw new Exception("XMPP bind failed: " + result.InnerXml);
            if (_features["sm", NS_SM] != null) WriteText("<enable xmlns='" + NS_SM + "' resume='true'/>");
            else Authenticated(false);
        });
    }

    private void Authenticated(bool resumed) {
        IsStreamResumptionInprogress = resumed;
        State = new RunningState();
        OnAuthenticate?.Invoke(this);
        if (resumed) return;
        if (AutoRoster) SendIQ(IQType.get, null, _inDoc.CreateElement("query", "jabber:iq:roster"), null);
        if (AutoPresence) Write(new Presence(_inDoc) { Status = "online", Priority = Priority });
    }

    /// <summary>XEP-0077: asks the server for its form, then registers User with Password.</summary>
    public void Register(JID jid) {
        SendIQ(IQType.get, jid.Server, _inDoc.CreateElement("query", "jabber:iq:register"), form => {
            Register r = form.Query as Register;
            if (form.Type != IQType.result || r == null) {
                OnRegistered?.Invoke(this, form);
                return;
            }
            // Fields the OnRegisterInfo handler writes into r are not sent: this stub builds its
            // own form holding only the user name and Password, whereas in jabber-net the handler
            // fills in the form that gets submitted.
            if (OnRegisterInfo != null && !OnRegisterInfo(this, r)) return;
            Register set = (Register)_inDoc.CreateElement("query", "jabber:iq:register");
            set.Fill(jid.User ?? User, Password);
            SendIQ(IQType.set, jid.Server, set, done => OnRegistered?.Invoke(this, done));
        });
    }

    private void SendIQ(IQType type, string to, XmlElement query, Action<IQ> answered) {
        IQ iq = new IQ(query.OwnerDocument) { Type = type, To = to, Query = query };
        lock (_pending) _pending[iq.ID] = Tuple.Create(query, answered);
        Write(iq);
    }

    private void GotIQ(IQ iq) {
        Tuple<XmlElement, Action<IQ>> sent = null;
        if (iq.Type == IQType.result || iq.Type == IQType.error) {
            lock (_pending) {
                if (iq.ID != null && _pending.TryGetValue(iq.ID, out sent)) _pending.Remove(iq.ID);
            }
        }
        // An error answer carries the query it answers (Prosody leaves it out).
        if (sent != null && iq.Type == IQType.error && (iq.Query == null || iq.Query.LocalName == "error")) {
            iq.PrependChild(iq.OwnerDocument.ImportNode(sent.Item1, true));
        }
        if (sent != null && sent.Item2 != null) sent.Item2(iq);
        OnIQ?.Invoke(this, iq);
    }

    private void StreamManagement(XmlElement el) {
        switch (el.LocalName) {
            case "enabled":
                _sm = true;
                ReceivedStanzaCounter = 0;
                StreamResumptionId = el.GetAttribute("id");
                OnStreamManagementEnabled?.Invoke(StreamResumptionId);
                Authenticated(false);
                break;
            case "resumed":
                Acknowledged(el);
                lock (_writeLock) {
                    foreach (string xml in _unacked) WriteText(xml);
                }
                Authenticated(true);
                break;
            case "failed":
                if (_resuming) {
                    StreamResumptionId = null;
                    Bind();
                }
                else {
                    Authenticated(false);
                }
                break;
            case "r":
                int h = ReceivedStanzaCounter;
                WriteText("<a xmlns='" + NS_SM + "' h='" + h + "'/>");
                OnReceivedStanzaAcknowledged?.Invoke(h);
                break;
            case "a":
                Acknowledged(el);
                break;
        }
    }

    private void Acknowledged(XmlElement el) {
        int h = int.Parse(el.GetAttribute("h"));
        lock (_writeLock) {
            _unacked.RemoveRange(0, Math.Min(_unacked.Count, Math.Max(0, h - _acked)));
            _acked = h;
        }
        LastHandledStanza = h.ToString();
        OnLastHandledStanza?.Invoke(LastHandledStanza);
    }

    #endregion

    #region Messages and subscriptions.

    /// <summary>Sends a chat message asking for a receipt; returns its id (a new one if id is null).</summary>
    public string Message(string to, string body, string id) {
        Message m = new Message(Document) { To = to, Type = MessageType.chat, ID = id ?? Element.NewId(), Body = body };
        Element.Add(m, "request", NS_RECEIPTS);
        Write(m);
        return m.ID;
    }

    /// <summary>Sends a chat state (XEP-0085).</summary>
    public void Message(string to, global::Jabber.Net.ActionType action) {
        Message m = new Message(Document) { To = to, Type = MessageType.chat };
        Element.Add(m, action.ToString(), "http://jabber.org/protocol/chatstates");
        Write(m);
    }

    /// <summary>Sends the receipt (XEP-0184) for a received message; returns the receipt's id.</summary>
    public string SendAckMessage(Message received) {
        Message m = new Message(Document) { To = received.From, Type = MessageType.chat, ID = Element.NewId() };
        Element.Add(m, "received", NS_RECEIPTS).SetAttribute("id", received.ID);
        Write(m);
        return m.ID;
    }

    /// <summary>Adds the contact to the roster and asks for its presence.</summary>
    public void Subscribe(JID to, string nickname, string[] groups) {
        XmlElement query = Document.CreateElement("query", "jabber:iq:roster");
        Item item = (Item)Element.Add(query, "item", query.NamespaceURI);
        item.JID = to;
        if (nickname != null) item.SetAttribute("name", nickname);
        foreach (string group in groups ?? new string[0]) Element.Add(item, "group", query.NamespaceURI).InnerText = group;
        SendIQ(IQType.set, null, query, null);
        Write(new Presence(Document) { To = to, Type = Presence.PresenceType.subscribe });
    }

    #endregion
}
}

namespace jabber.connection {
public class BaseState { }
public class ConnectingState : BaseState { }
public class ConnectedState : BaseState { }
public class RunningState : BaseState { }
public class ClosingState : BaseState { }
public class ClosedState : BaseState { }
public class ReconnectingState : BaseState { }
}

namespace Jabber.Net {
public enum StreamState { Initial, Connecting, Connected, Running, Closing, Closed, Reconnecting }

/// <summary>XEP-0085 chat states.</summary>
public enum ActionType { active, composing, paused, inactive, gone }
}

namespace bedrock.collections {
/// <summary>
/// Enumeration here follows Hashtable order, whereas bedrock's SkipList keeps its keys sorted.
/// </summary>
public class SkipList : Hashtable { }

/// <summary>
/// An empty class with no members here, whereas bedrock's LinkedList is a working list.
/// </summary>
public class LinkedList { }
}
