/*
 * Wraps jabber-net clients behind a lazily created singleton and turns their callbacks into this
 * class's own events. Reconnect opens a login JabberClient, and RegisterUser opens a separate
 * registration client. Both feed shared handlers for errors, logging, IQs and messages. Once the
 * login client authenticates, Initialize binds roster, presence and conference managers to that
 * stream and subscribes to the stored phones; the chat, room and roster methods depend on that
 * stream and those managers. Incoming messages are routed by type into received, delivered, sent,
 * invite or subject events. Stream-management values are passed in at login and are reset to empty
 * or zero when a connection closes.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net.Security;
using System.Security.Cryptography.X509Certificates;
using System.Text.RegularExpressions;
using System.Xml;
using bedrock.collections;
using jabber.client;
using jabber.connection;
using jabber.protocol;
using jabber.protocol.client;
using jabber.protocol.iq;
using System.Runtime;

namespace Gem.Jabber {
public class JabberWrapper {
    private static JabberWrapper _instance = null;
    private static readonly object _lockPad = new object();

    /// <summary>
    /// Every read takes the lock, so two threads racing on first access still get the same single
    /// instance.
    /// </summary>
    public static JabberWrapper Instance {
        get {
            lock (_lockPad) {
                if (_instance == null) {
                    _instance = new JabberWrapper();
                }

                return _instance;
            }
        }
    }

    #region For logic of Register / Login.

    private JabberClient _jcLogin;
    private JabberClient _jcRegister;

    private RosterManager _rosterManager;
    private PresenceManager _presenceManager;
    private ConferenceManager _conferenceManager;

    private List<string> _phoneList;

    #region Authenticated event.

    private EventHandler<AuthentificateEventArgs> _authenticated;

    public event EventHandler<AuthentificateEventArgs> Authenticated {
        add {
            // Adding a handler that is already subscribed is ignored, so a handler runs at most
            // once per raise; remove does no such check.
            if (_authenticated == null ||
                !_authenticated.GetInvocationList().Contains(value)) {
                this._authenticated += value;
            }
        }
        remove { this._authenticated -= value; }
    }

    #endregion

    #region StreamResumptionFinished event.

    private EventHandler<EventArgs> _streamResumptionFinished;

    public event EventHandler<EventArgs> StreamResumptionFinished {
        add {
            if (_streamResumptionFinished == null ||
                !_streamResumptionFinished.GetInvocationList().Contains(value)) {
                this._streamResumptionFinished += value;
            }
        }
        remove { this._streamResumptionFinished -= value; }
    }

    #endregion

    public event EventHandler<RegisterEventArgs> Registered;
    public event EventHandler Disconnected;

    #endregion

    #region For chat.

    #region MessageReceived event.

    private EventHandler<ReceiveMesageEventArgs> _messageReceived;

    public event EventHandler<ReceiveMesageEventArgs> MessageReceived {
        add {
            if (_messageReceived == null ||
                !_messageReceived.GetInvocationList().Contains(value)) {
                this._messageReceived += value;
            }
        }
        remove { this._messageReceived -= value; }
    }

    #endregion

    #region MessageSent event.

    private EventHandler<MessageSentEventArgs> _messageSent;

    public event EventHandler<MessageSentEventArgs> MessageSent {
        add {
            if (_messageSent == null ||
                !_messageSent.GetInvocationList().Contains(value)) {
                this._messageSent += value;
            }
        }
        remove { this._messageSent -= value; }
    }

    #endregion

    #region MessageDelivered event.

    private EventHandler<MessageDeliveredEventArgs> _messageDelivered;

    public event EventHandler<MessageDeliveredEventArgs> MessageDelivered {
        add {
            if (_messageDelivered == null ||
                !_messageDelivered.GetInvocationList().Contains(value)) {
                this._messageDelivered += value;
            }
        }
        remove { this._messageDelivered -= value; }
    }

    #endregion

    public event EventHandler<ErrorEventArgs> Error;
    public event EventHandler<GetProfileEventArgs> GetProfile;
    public event EventHandler<PresenceEventArgs> PresenceReceived;
    public event EventHandler<GroupChatEventArgs> GroupChatInviteReceived;

    /// <summary>
    /// Keyed by the roster item's JID string. The LinkedList values are never filled; only whether
    /// a key exists matters to OnPrimarySessionChange.
    /// </summary>
    private IDictionary _items = new SkipList();
    /// <summary>
    /// Cache for GetRoom, keyed by the room-and-nick JID, so each room gets its OnRoomMessage
    /// hookup only once.
    /// </summary>
    private Hashtable _rooms = new Hashtable();

    #endregion

    // Wrappers for raising events.

    #region Event raising.

    private void OnMessageReceived(ReceiveMesageEventArgs data) {
        // The delegate is copied to a local first, so an unsubscribe between the null check and
        // the call cannot leave a null to invoke.
        EventHandler<ReceiveMesageEventArgs> handler = this._messageReceived;
        if (handler != null) handler(this, data);
    }

    private void OnMessageSent(MessageSentEventArgs data) {
        EventHandler<MessageSentEventArgs> handler = this._messageSent;
        if (handler != null) handler(this, data);
    }

    private void OnMessageDelivered(MessageDeliveredEventArgs data) {
        EventHandler<MessageDeliveredEventArgs> handler = this._messageDelivered;
        if (handler != null) handler(this, data);
    }

    private void OnAuthenticated(AuthentificateEventArgs data) {
        EventHandler<AuthentificateEventArgs> handler = this._authenticated;
        if (handler != null) handler(this, data);
    }

    private void OnStreamResumptionFinished(EventArgs data) {
        EventHandler<EventArgs> handler = this._streamResumptionFinished;
        if (handler != null) handler(this, data);
    }

    private void OnRegistered(RegisterEventArgs data) {
        if (Registered != null) {
            Registered(this, data);
        }
    }

    private void OnDisconnected(EventArgs data) {
        if (Disconnected != null) {
            Disconnected(this, data);
        }
    }

    private void OnError(ErrorEventArgs data) {
        if (Error != null) {
            Error(this, data);
        }
    }

    private void OnGetProfile(GetProfileEventArgs data) {
        if (GetProfile != null) {
            GetProfile(this, data);
        }
    }

    private void OnPresence(PresenceEventArgs data) {
        if (PresenceReceived != null) {
            PresenceReceived(this, data);
        }
    }

    private void OnGroupChatInviteReceived(GroupChatEventArgs data) {
        if (GroupChatInviteReceived != null) {
            GroupChatInviteReceived(this, data);
        }
    }

    #endregion

    #region Reconnect.

    /// <summary>
    /// The flag indicate when reconnect is triggered.
    /// </summary>
    private volatile bool _reconnectFlag = false;

    /// <summary>
    /// Returns false and does nothing if the user name is empty, phones is null, the login client
    /// is already authenticated, or an attempt is pending. True only means a connect was started;
    /// the outcome arrives through Authenticated, StreamResumptionFinished or Error.
    /// </summary>
    public bool Reconnect(string userName, List<string> phones, string device, string streamResumptionId = "", string lastHandledStanza = "", int receivedStanzaCount = 0) {
        if (string.IsNullOrEmpty(userName) || phones == null || IsAuthenticated || _reconnectFlag) {
            Console.WriteLine("userName = {0}, phones = {1}, IsAuthenticated = {2}, reconnect_flag = {3}",
                userName, phones != null ? phones.Count : 0, IsAuthenticated, _reconnectFlag);
            return false;
        }
        // Stored before connecting because Initialize subscribes to each of these phones after
        // authentication.
        _phoneList = phones;
        Console.WriteLine("[Jabber reconnect]");
        _reconnectFlag = true;
        Login(userName,  device, streamResumptionId, lastHandledStanza, receivedStanzaCount);

        return true;
    }

    private void Login(string userName, string device, string streamResumptionId, string lastHandledStanza, int receivedStanzaCount) {
        // The client is built and wired only when the field is null. Later calls reuse it, so a
        // new user name, device or resumption value is ignored until CloseConnectionLogin clears
        // the field.
        if (this._jcLogin == null) {
            this._jcLogin = new JabberClient();
            this._jcLogin.User = userName;
            // The password is derived from the user name the same way as in RegisterUser, so an
            // account created there can log in here.
            this._jcLogin.Password = Security.GetHashString(userName);
            this._jcLogin.Server = ConnectionConstants.Server;
            this._jcLogin.Port = ConnectionConstants.Port;
            this._jcLogin.NetworkHost = ConnectionConstants.NetworkHost;
            _jcLogin.Resource = device;
            _jcLogin.AutoStartTLS = ConnectionConstants.AutoStartTLS;
            _jcLogin.AutoPresence = ConnectionConstants.AutoPresence;
            _jcLogin.AutoReconnect = ConnectionConstants.AutoReconnect;
            _jcLogin.AutoRoster = ConnectionConstants.AutoRoster;
            this._jcLogin.Priority = 50;

            _jcLogin.OnError += OnError;
            _jcLogin.OnInvalidCertificate += OnInvalidCertificate;
            _jcLogin.OnReadText += OnReadText;
            _jcLogin.OnWriteText += OnWriteText;
            _jcLogin.OnIQ += OnIQ;
            _jcLogin.OnAuthenticate += OnAuthenticated;
            _jcLogin.OnMessage += OnMessage;
            _jcLogin.OnDisconnect += OnDisconnected;
            _jcLogin.OnAuthError += OnAuthError;
            // Inside this class the event name refers to its backing delegate, so the client
            // receives the handlers subscribed at this moment; handlers added to this event
            // afterwards are not reached from the client.
            _jcLogin.OnStreamManagementEnabled += this.OnStreamManagementEnabled;
            // Resumption id, last handled stanza and received count from a previous session are
            // handed to the client; empty strings and zero describe a fresh session.
            _jcLogin.StreamResumptionId = streamResumptionId;
            _jcLogin.OnLastHandledStanza += this.OnLastHandledStanza;
            _jcLogin.LastHandledStanza = lastHandledStanza;
            _jcLogin.OnReceivedStanzaAcknowledged += this.OnReceivedStanzaAcknowledged;
            _jcLogin.ReceivedStanzaCounter = receivedStanzaCount;

            // Presences without a sender are dropped. Otherwise the sender's user part is reported
            // as online only when the type is available. OnPrimarySessionChange also raises
            // PresenceReceived for roster contacts.
            _jcLogin.OnPresence += (sender, pres) => {
                if (pres != null && pres.From != null) {
                    OnPresence(new PresenceEventArgs(pres.From.User, pres.Type == Presence.PresenceType.available));
                }
            };
        }
        this._jcLogin.Connect();
    }

    #endregion

    /// <summary>
    /// This function try to register and connect to the server.
    /// </summary>
    /// <param name="userName"></param>
    public void RegisterUser(string userName) {
        // Registration uses its own client. With AutoLogin off, the sequence runs OnLoginRequired
        // (Register), then OnRegistered (Login on success), then OnRegisterAuthenticated.
        if (this._jcRegister == null) {
            this._jcRegister = new JabberClient();
            this._jcRegister.User = userName;
            this._jcRegister.Password = Security.GetHashString(userName);
            this._jcRegister.Server = ConnectionConstants.Server;
            this._jcRegister.Port = ConnectionConstants.Port;
            _jcRegister.NetworkHost = ConnectionConstants.NetworkHost;

            // The client wouldn't generate presence by default when registering itself.
            this._jcRegister.AutoPresence = false;
            this._jcRegister.AutoRoster = false;
            this._jcRegister.AutoReconnect = -1;
            this._jcRegister.AutoLogin = false;


            _jcRegister.OnError += OnError;
            _jcRegister.OnInvalidCertificate += OnInvalidCertificate;
            _jcRegister.OnReadText += OnReadText;
            _jcRegister.OnWriteText += OnWriteText;
            _jcRegister.OnIQ += OnIQ;
            _jcRegister.OnLoginRequired += OnLoginRequired;
            _jcRegister.OnRegisterInfo += OnRegisterInfo;
            _jcRegister.OnRegistered += OnRegistered;
            _jcRegister.OnAuthenticate += OnRegisterAuthenticated;
            _jcRegister.OnMessage += OnMessage;
            _jcRegister.OnDisconnect += OnDisconnected;
            _jcRegister.OnAuthError += OnAuthError;
        }

        this._jcRegister.Connect();
    }

    /// <summary>
    /// Gets the sibling conference Room for roomAndNick if it already exists, otherwise creates it.
    /// </summary>
    /// <param name="roomAndNick">RoomName@Conference.Server/Nick</param>
    /// 
    /// <returns>The sibling conference Room for roomAndNick if it already exists, otherwise new object.</returns>
    public Room GetRoom(JID roomAndNick) {
        // Precondition: Initialize must have created _conferenceManager before a room not yet
        // cached is requested.
        if (roomAndNick == null) {
            throw new ArgumentNullException("roomAndNick");
        }

        // Use the cached instance if already created.
        Room room = _rooms[roomAndNick] as Room;
        if (room != null) {
            return room;
        }

        // Otherwise create the instance and let the ConferenceManager retrieve it.
        room = _conferenceManager.GetRoom(roomAndNick);
        // Subscribed only when the room first enters the cache, so room messages reach OnMessage
        // once.
        room.OnRoomMessage += OnMessage;
        _rooms[roomAndNick] = room;
        return room;
    }

    /// <summary>
    /// Sends a Group message.
    /// </summary>
    public string SendGroupMessage(string chatName, string phone, string text, string id = null) {
        Room room = _conferenceManager.GetRoom(new JID(chatName, "conference." + ConnectionConstants.Server, phone));

        if (room.IsParticipating) {
            return room.PublicMessage(phone + ConnectionConstants.AtServer, text, id);
        }

        return null;
    }

    /// <summary>
    /// Sends a Group subject.
    /// </summary>
    public bool SendGroupSubject(string chatName, string phone, string text, string id = null) {
        // True reports that the client is authenticated, not that the subject went out; a room
        // that is not joined is skipped silently.
        if (!IsAuthenticated) {
            return false;
        }

        Room room = _conferenceManager.GetRoom(new JID(chatName, "conference." + ConnectionConstants.Server, phone));
        if (room.IsParticipating) {
            room.PublicSubject(phone + ConnectionConstants.AtServer, text);
        }

        return true;
    }

    public string SendMessage(string receiverName, string message, string id = null) {
        Console.WriteLine("[Sending message]");
        // receiverName is only the user part; "555" is sent to 555@chat-server.example. Requires
        // _jcLogin to be non-null.
        return _jcLogin.Message(receiverName + ConnectionConstants.AtServer, message, id);
    }

    public void SendAction(string receiverName, global::Jabber.Net.ActionType type) {
        Console.WriteLine("[Sending action]");
        _jcLogin.Message(receiverName + ConnectionConstants.AtServer, type);
    }

    public bool InviteToGroupChat(string chatName, string phone, List<string> phoneList) {
        if (!IsAuthenticated) {
            return false;
        }

        Room room = _conferenceManager.GetRoom(new JID(chatName, "conference." + ConnectionConstants.Server, phone));
        // The participation check runs for each phone, so when the room is not joined no invites
        // are sent, yet the method still returns true.
        foreach (var phoneNum in phoneList) {
            if (room.IsParticipating) {
                room.Invite(new JID(phoneNum, ConnectionConstants.Server, null), "123");
            }
        }

        return true;
    }

    /// <summary>
    /// Joins with since, which is passed to Join, only if not already participating. Exceptions
    /// from building or joining the room are logged and turned into false.
    /// </summary>
    public bool ConnectToChat(string chatName, string phone, DateTime since) {
        if (!IsAuthenticated) {
            return false;
        }

        try {
            Room room = _conferenceManager.GetRoom(new JID(chatName, "conference." + ConnectionConstants.Server, phone));
            if (!room.IsParticipating) {
                room.Join(since);
            }

            return true;
        }
        catch (Exception ex) {
            Console.Error.WriteLine(ex.Message + ex.StackTrace);
            return false;
        }
    }

    /// <summary>
    /// Returns false when not authenticated or when Initialize has not run; otherwise it leaves
    /// with an empty status.
    /// </summary>
    public bool LeaveChat(string chatName, string phone) {
        if (!IsAuthenticated || _conferenceManager == null) {
            return false;
        }
        Room room = _conferenceManager.GetRoom(new JID(chatName, "conference." + ConnectionConstants.Server, phone));
        if (room != null) {
            room.Leave(string.Empty);
            return true;
        }
        return false;
    }

    public void Subscribe(string phone) {
        if (_jcLogin != null && _jcLogin.IsAuthenticated) {
            _jcLogin.Subscribe(new JID(phone, ConnectionConstants.Server, null), phone, null);
        }
    }

    public void UpdateRoster(List<string> phones) {
        if (!IsAuthenticated) {
            return;
        }

        // Replaces the stored list, which also narrows the contacts that OnPrimarySessionChange
        // reports.
        this._phoneList = phones;
        foreach (var phone in _phoneList) {
            Subscribe(phone);
        }
    }

    /// <summary>
    /// Nulling the field makes the next Login build a new client with fresh arguments. The three
    /// stream-management events are then raised with empty and zero values so subscribers drop the
    /// saved resumption state.
    /// </summary>
    public void CloseConnectionLogin() {
        if (this._jcLogin != null) {
            this._jcLogin.Close();
            this._jcLogin = null;
            this.OnStreamManagementEnabled(String.Empty);
            this.OnLastHandledStanza(String.Empty);
            this.OnReceivedStanzaAcknowledged(0);
        }
    }

    /// <summary>
    /// Also raises the stream-management resets, although the registration client was never given
    /// those values.
    /// </summary>
    public void CloseConnectionRegister() {
        if (this._jcRegister != null) {
            this._jcRegister.Close();
            this._jcRegister = null;
            this.OnStreamManagementEnabled(String.Empty);
            this.OnLastHandledStanza(String.Empty);
            this.OnReceivedStanzaAcknowledged(0);
        }
    }

    /// <summary>
    /// Only the login client counts; an authenticated registration client leaves this false.
    /// </summary>
    public bool IsAuthenticated {
        get { return this._jcLogin != null && _jcLogin.IsAuthenticated; }
    }

    public global::Jabber.Net.StreamState StreamState {
        get {
            if (this._jcLogin != null) {
                // The state is tested by type in order and the first match wins. Any other state,
                // or a null client, maps to Initial.
                if (this._jcLogin.State is RunningState) {
                    return global::Jabber.Net.StreamState.Running;
                }

                if (this._jcLogin.State is ClosedState) {
                    return global::Jabber.Net.StreamState.Closed;
                }

                if (this._jcLogin.State is ClosingState) {
                    return global::Jabber.Net.StreamState.Closing;
                }

                if (this._jcLogin.State is ConnectedState) {
                    return global::Jabber.Net.StreamState.Connected;
                }

                if (this._jcLogin.State is ConnectingState) {
                    return global::Jabber.Net.StreamState.Connecting;
                }

                if (this._jcLogin.State is ReconnectingState) {
                    return global::Jabber.Net.StreamState.Reconnecting;
                }

                if (this._jcLogin.State is RunningState) {
                    return global::Jabber.Net.StreamState.Running;
                }
            }

            return global::Jabber.Net.StreamState.Initial;
        }
    }

    #region Functions to obtain messages from wrapper.

    /// <summary>
    /// Creates new managers bound to the current _jcLogin on each call, replacing earlier ones.
    /// Subscription requests are auto-allowed and answered with subscriptions. Then a subscription
    /// is sent for every stored phone, so _phoneList must be non-null here.
    /// </summary>
    private void Initialize() {
        _rosterManager = new RosterManager();
        _rosterManager.AutoAllow = AutoSubscriptionHanding.AllowAll;
        _rosterManager.AutoSubscribe = true;
        _rosterManager.OverrideFrom = null;
        _rosterManager.Stream = _jcLogin;
        _rosterManager.OnRosterEnd += OnRosterEnd;
        _rosterManager.OnSubscription += OnSubscription;
        _rosterManager.OnUnsubscription += OnUnsubscription;
        _rosterManager.OnRosterItem += OnRosterItem;

        _conferenceManager = new ConferenceManager();
        _conferenceManager.OverrideFrom = null;
        _conferenceManager.Stream = _jcLogin;

        this._presenceManager = new PresenceManager();
        this._presenceManager.OverrideFrom = null;
        this._presenceManager.Stream = this._jcLogin;
        this._presenceManager.OnPrimarySessionChange += this.OnPrimarySessionChange;

        foreach (var phone in _phoneList) {
            this.Subscribe(phone);
        }
    }

    /// <summary>
    /// Keeps _items in step with the roster. A new JID gets an empty list unless the item is a
    /// removal, and an existing JID is dropped when its subscription is remove.
    /// </summary>
    private void OnRosterItem(object sender, Item ri) {
        var needToRemove = (ri.Subscription == Subscription.remove);
        var list = (LinkedList)_items[ri.JID.ToString()];
        if (list == null) {
            if (!needToRemove) {
                list = new LinkedList();
                _items.Add(ri.JID.ToString(), list);
            }
        } else {
            if (needToRemove) {
                _items.Remove(ri.JID.ToString());
            }
        }
        if (needToRemove) {
            return;
        }
    }

    private void OnRosterEnd(object sender) {
    }

    /// <summary>
    /// Every incoming subscription request is accepted.
    /// </summary>
    private void OnSubscription(RosterManager manager, Item ri, Presence pres) {
        manager.ReplyAllow(pres);
    }

    private void OnUnsubscription(RosterManager manager, Presence pres, ref bool remove) {
    }

    #region Presence.

    /// <summary>
    /// Reports a contact only if its bare JID is in the roster and its user part is in _phoneList.
    /// Online means the presence manager holds a primary presence for it, that is, a non-null
    /// value.
    /// </summary>
    private void OnPrimarySessionChange(object sender, JID bare) {
        Presence pres = this._presenceManager[bare];

        LinkedList list = (LinkedList)this._items[bare.ToString()];
        if (list == null) {
            // Only items in Roster.
            return;
        }

        if (_phoneList.Contains(bare.User)) {
            OnPresence(new PresenceEventArgs(bare.User, pres != null));
        }
    }

    #endregion

    #region Authorization and Registration.

    /// <summary>
    /// Fired on the registration client because AutoLogin is off. It restores the login-style auto
    /// flags so the session behaves like a normal login after registration, then registers
    /// user@server.
    /// </summary>
    private void OnLoginRequired(object sender) {
        JabberClient jc = (JabberClient)sender;
        jc.AutoPresence = ConnectionConstants.AutoPresence;
        jc.AutoReconnect = ConnectionConstants.AutoReconnect;
        jc.AutoRoster = ConnectionConstants.AutoRoster;

        jc.Register(new JID(jc.User, jc.Server, null));
    }

    /// <summary>
    /// Always answers true without inspecting r.
    /// </summary>
    private bool OnRegisterInfo(object sender, Register r) {
        // Server registration information (required fields, data form, etc.)
        return true;
    }

    private void OnRegistered(object sender, IQ iq) {
        // Successful registration
        JabberClient jc = (JabberClient)sender;
        // Login is attempted only on a result; Registered is raised for both outcomes with the
        // type name, such as "result" or "error".
        if (iq.Type == IQType.result) {
            jc.Login();
        }

        OnRegistered(new RegisterEventArgs(iq.Type.ToString()));
    }

    /// <summary>
    /// Without a user name no To is set, which per the vCard convention asks for the caller's own
    /// card.
    /// </summary>
    private void GetProfileRequest(string userName) {
        var vCardIq = new VCardIQ(_jcLogin.Document);
        if (!String.IsNullOrEmpty(userName)) {
            vCardIq.To = userName;
        }
        vCardIq.Type = IQType.get;
        _jcLogin.Write(vCardIq);
        Console.WriteLine("SEND " + vCardIq);
    }

    private void OnIQ(object sender, IQ iq) {
        var element = iq.Query;
        // For a vCard IQ, the profile is read from the response built by GetResponse, taking the
        // full name and nickname.
        if (element is VCard) {
            iq = iq.GetResponse(_jcLogin.Document);
            var vCard = iq.Query as VCard;
            var profile = new UserProfile() {
                FirstName = vCard.FullName,
                Nickname = vCard.Nickname
            };
            OnGetProfile(new GetProfileEventArgs(profile));
            Console.WriteLine("RECEIVE " + profile.FirstName + " " + profile.Nickname);
        }

        // An error IQ carrying a registration query triggers Reconnect with the sender's user and
        // resource and an empty phone list. Reconnect still refuses if authenticated or if an
        // attempt is pending.
        if (iq.Type == IQType.error) {
            JabberClient jc = (JabberClient)sender;
            iq = iq.GetResponse(jc.Document);
            Console.WriteLine("RECEIVE " + iq.Query);
            var reg = iq.Query as Register;
            if (reg != null) {
                this.Reconnect(jc.User, new List<string>(), jc.Resource, string.Empty, string.Empty, 0);
            }
        }
    }

    public void SendPing() {
        // Builds an IQ get addressed to the server with a ping child and the full
        // user@server/resource as sender; requires _jcLogin.
        IQ iq = new IQ(_jcLogin.Document);
        iq.To = _jcLogin.Server;
        iq.Type = IQType.get;
        iq.From = new JID(_jcLogin.User, _jcLogin.Server, _jcLogin.Resource);
        iq.Query = new Ping(_jcLogin.Document);

        _jcLogin.Write(iq);
    }

    #endregion

    #region Chat.

    private void OnMessage(object sender, Message message) {
        // Types not listed, such as error or headline, are ignored.
        switch (message.Type) {
            case MessageType.chat:
                this.ChatMessageReceived(message);
                break;
            case MessageType.normal:
                this.NormalMessageReceived(message);
                break;
            case MessageType.groupchat:
                this.GroupChatMessageReceived(message);
                break;
        }
    }

    private void ChatMessageReceived(Message message) {
        // Both parses write their out value, so a stamp that neither format accepts leaves
        // DateTime.MinValue rather than the current time. The fallback reads the compact form with
        // a 'T' separator as UTC.
        DateTime stamp = DateTime.Now;
        if (message.Delay != null) {
            if (!DateTime.TryParse(message.Delay.GetAttribute("stamp"), out stamp)) {
                DateTime.TryParseExact(message.Delay.GetAttribute("stamp"), "yyyyMMdd'T'HH:mm:ss", CultureInfo.InvariantCulture, DateTimeStyles.AssumeUniversal, out stamp);
            }

            // Delayed messages are reported as "chathistory" and never acknowledged, even when the
            // body is null.
            if (message.ID != null && message.From.User != null) {
                OnMessageReceived(new ReceiveMesageEventArgs(message.ID, message.From.User, null, message.Body, "chathistory", stamp));
            }
        }
        else {
            // A live message with body, id and sender is reported as "chat" and acknowledged. If
            // the body is present but the id or user is missing, the message is dropped.
            if (message.ID != null && message.From.User != null && message.Body != null) {
                OnMessageReceived(new ReceiveMesageEventArgs(message.ID, message.From.User, null, message.Body, "chat", stamp));
                this.SendAcknowledgement(message);
            }
            else if (message.Body == null) {
                // A body-less message with a receipt raises MessageDelivered with the receipt's id
                // and the sender's full JID. Any other body-less message is reported as
                // "composing", whatever its id.
                if (message.Received != null) {
                    OnMessageDelivered(new MessageDeliveredEventArgs(message.Received.GetAttribute("id"), (string)message.From));
                }
                else {
                    OnMessageReceived(new ReceiveMesageEventArgs(message.ID, message.From.User, null, message.Body, "composing", stamp));
                }
            }
        }
    }

    private void NormalMessageReceived(Message message) {
        // Any body containing "invite" counts as an invitation from the sender's user part;
        // otherwise a receipt on a normal message raises MessageSent rather than MessageDelivered.
        if (message.Body != null && message.Body.Contains("invite")) {
            OnGroupChatInviteReceived(new GroupChatEventArgs(message.From.User));
        }
        else if (message.Received != null) {
            string id = message.Received.GetAttribute("id");
            OnMessageSent(new MessageSentEventArgs(id, null));
        }
    }

    private void GroupChatMessageReceived(Message message) {
        DateTime stamp = DateTime.Now;
        // The timestamp parsing here works the same way as in ChatMessageReceived. In room JIDs
        // the resource is the sender's nick and the user part is the room name.
        if (message.Delay != null) {
            if (!DateTime.TryParse(message.Delay.GetAttribute("stamp"), out stamp)) {
                DateTime.TryParseExact(message.Delay.GetAttribute("stamp"), "yyyyMMdd'T'HH:mm:ss", CultureInfo.InvariantCulture, DateTimeStyles.AssumeUniversal, out stamp);
            }

            // A delayed message reports its body as "groupchathistory" even when it only carries a
            // subject.
            if (message.ID != null && message.From.Resource != null) {
                OnMessageReceived(new ReceiveMesageEventArgs(message.ID, message.From.Resource, message.From.User, message.Body, "groupchathistory", stamp));
            }
        }
        else {
            if (message.ID != null && message.From.Resource != null) {
                OnMessageReceived(new ReceiveMesageEventArgs(message.ID, message.From.Resource, message.From.User, message.Body, "groupchat", stamp));
            }
            else if (message.Subject != null) {
                OnMessageReceived(new ReceiveMesageEventArgs(message.ID, message.From.Resource, message.From.User, message.Subject, "subject", stamp));
            }
        }
    }

    private string SendAcknowledgement(Message receivedMessage) {
        Console.WriteLine("[Sending acknowledgement]");
        // Delegates the receipt for the incoming message to the library and returns the id it
        // gives back.
        return this._jcLogin.SendAckMessage(receivedMessage);
    }

    #endregion

    #region Token.

    private void OnDisconnected(object sender) {
        Console.WriteLine("[Disconnect]");
        OnDisconnected(new System.EventArgs());
    }

    private void OnAuthError(object sender, XmlElement rp) {
        JabberClient jc = (JabberClient)sender;
        // The pending flag is cleared only for the login client. The field is not nulled, so the
        // next Login reuses the closed client.
        if (jc == _jcLogin) {
            _reconnectFlag = false;
        }
        // The failure reason is the name of the last child element; for
        // <failure><not-authorized/></failure> that is "not-authorized".
        OnAuthenticated(new AuthentificateEventArgs(false, rp.LastChild.Name));
        jc.Close();
        Console.WriteLine("[Authentificate error] " + rp);
    }

    #endregion

    #region Serial streams log.

    private bool OnInvalidCertificate(object sender, X509Certificate certificate, X509Chain chain, SslPolicyErrors sslPolicyErrors) {
        // The certificate is accepted only when there are no policy errors; the log line is
        // written either way.
        bool trust = sslPolicyErrors == SslPolicyErrors.None;

        Console.WriteLine("[Trust to sertificate]");
        return trust;
    }

    private void OnWriteText(object sender, string txt) {
        // Blank text is skipped; everything else is logged as raw stream XML.
        if (String.IsNullOrWhiteSpace(txt)) {
            return;
        }

        Console.WriteLine("[SEND]: " + txt);
    }

    private void OnReadText(object sender, string txt) {
        if (String.IsNullOrWhiteSpace(txt)) {
            return;
        }
        Console.WriteLine("[RECV]: " + txt);
    }

    #endregion

    /// <summary>
    /// The registration client reports success without running Initialize, so no managers are bound
    /// to it.
    /// </summary>
    private void OnRegisterAuthenticated(object sender) {
        Console.WriteLine("[Authenticated]");
        this.OnAuthenticated(new AuthentificateEventArgs(true, String.Empty));
    }

    private void OnAuthenticated(object sender) {
        Console.WriteLine("[Authenticated]");

        // Clearing the flag first lets a later Reconnect run once this session ends.
        this._reconnectFlag = false;

        // A fresh session always rebuilds the managers and raises Authenticated. A resumed session
        // keeps any existing managers, builds them only if all three are null, and raises
        // StreamResumptionFinished instead.
        if (!this._jcLogin.IsStreamResumptionInprogress) {
            this.Initialize();

            this.OnAuthenticated(new AuthentificateEventArgs(true, String.Empty));
        }
        else {

            if (this._conferenceManager == null && _rosterManager == null && _presenceManager == null) {
                Initialize();
            }

            OnStreamResumptionFinished(new EventArgs());
        }
    }

    private void OnError(object sender, Exception ex) {
        Console.WriteLine("[Error]: " + ex);
        // Any client error clears the pending flag, so Reconnect can be tried again.
        _reconnectFlag = false;
        OnError(new ErrorEventArgs(ex));
    }

    #endregion

    #region Stream Management.

    /// <summary>
    /// Initialized with empty lambdas so raising these events never meets a null delegate; the
    /// close methods raise them with empty or zero values.
    /// </summary>
    public event Action<string> OnStreamManagementEnabled = (string h) => {};

    public event Action<string> OnLastHandledStanza = (string h) => {};

    public event Action<int> OnReceivedStanzaAcknowledged = (int h) => {};

    #endregion
}
}

namespace Gem.Jabber {
/// <summary>
/// Plain data filled from a vCard's full name and nickname in OnIQ and delivered through
/// GetProfile.
/// </summary>
public class UserProfile
{
    public UserProfile() { }

    public string FirstName { get; set; }
    public string Nickname { get; set; }
}
}
