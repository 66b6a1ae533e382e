// Stands in for jabber-net's jabber.client.RosterManager and PresenceManager: the roster (items, pushes,
// subscription requests answered by AutoAllow) and the best available session of each contact.
using System;
using System.Collections.Generic;
using System.Xml;
using jabber.protocol;
using jabber.protocol.client;
using jabber.protocol.iq;

namespace jabber.client {
/// <summary>
/// Only two values here, whereas jabber-net's enum also has DenyAll and AllowIfSubscribed.
/// </summary>
public enum AutoSubscriptionHanding { NONE, AllowAll }

public delegate void UnsubscriptionHandler(RosterManager manager, Presence pres, ref bool remove);

public class RosterManager {
    private const string NS_ROSTER = "jabber:iq:roster";
    private readonly Dictionary<string, Item> _items = new Dictionary<string, Item>();
    private JabberClient _stream;

    public AutoSubscriptionHanding AutoAllow { get; set; }
    /// <summary>Ask for the contact's presence in return when allowing a subscription.</summary>
    public bool AutoSubscribe { get; set; }
    public JID OverrideFrom { get; set; }

    public JabberClient Stream {
        get { return _stream; }
        set {
            _stream = value;
            _stream.OnIQ += GotIQ;
            _stream.OnPresence += GotPresence;
        }
    }

    public event Action<object, Item> OnRosterItem;
    public event Action<object> OnRosterEnd;
    public event Action<RosterManager, Item, Presence> OnSubscription;
    public event UnsubscriptionHandler OnUnsubscription;

    private void GotIQ(object sender, IQ iq) {
        XmlElement query = iq.Query;
        if (query == null || query.NamespaceURI != NS_ROSTER || (iq.Type != IQType.result && iq.Type != IQType.set)) {
            return;
        }
        foreach (XmlNode node in query.ChildNodes) {
            Item item = node as Item;
            if (item == null) continue;
            lock (_items) _items[item.JID.Bare] = item;
            OnRosterItem?.Invoke(this, item);
        }
        if (iq.Type == IQType.set) {
            _stream.Write(new IQ(_stream.Document) { ID = iq.ID, Type = IQType.result });
        }
        else {
            OnRosterEnd?.Invoke(this);
        }
    }

    private void GotPresence(object sender, Presence pres) {
        if (pres.From == null) return;
        switch (pres.Type) {
            case Presence.PresenceType.subscribe:
                if (AutoAllow == AutoSubscriptionHanding.AllowAll) {
                    ReplyAllow(pres);
                }
                else if (OnSubscription != null) {
                    Item item;
                    lock (_items) _items.TryGetValue(pres.From.Bare, out item);
                    OnSubscription(this, item, pres);
                }
                break;
            case Presence.PresenceType.unsubscribe:
                Send(pres.From.Bare, Presence.PresenceType.unsubscribed);
                break;
            case Presence.PresenceType.unsubscribed:
                bool remove = true;
                OnUnsubscription?.Invoke(this, pres, ref remove);
                if (remove) {
                    XmlElement query = _stream.Document.CreateElement("query", NS_ROSTER);
                    Item item = (Item)Element.Add(query, "item", NS_ROSTER);
                    item.JID = pres.From.Bare;
                    item.Subscription = Subscription.remove;
                    _stream.Write(new IQ(_stream.Document) { Type = IQType.set, Query = query });
                }
                break;
        }
    }

    /// <summary>Allows the subscription request (and asks back if AutoSubscribe).</summary>
    public void ReplyAllow(Presence pres) {
        Send(pres.From.Bare, Presence.PresenceType.subscribed);
        if (AutoSubscribe) Send(pres.From.Bare, Presence.PresenceType.subscribe);
    }

    private void Send(string to, Presence.PresenceType type) {
        _stream.Write(new Presence(_stream.Document) { To = to, Type = type });
    }
}

public class PresenceManager {
    // bare JID -> full JID -> last available presence
    private readonly Dictionary<string, Dictionary<string, Presence>> _sessions = new Dictionary<string, Dictionary<string, Presence>>();

    public JID OverrideFrom { get; set; }

    public JabberClient Stream {
        set { value.OnPresence += GotPresence; }
    }

    /// <summary>Raised with the bare JID when its best available session changes (or it has none left).</summary>
    public event Action<object, JID> OnPrimarySessionChange;

    /// <summary>The best available presence of the bare JID (highest non-negative priority), or null.</summary>
    public Presence this[JID bare] {
        get {
            lock (_sessions) return Primary(bare.Bare);
        }
    }

    private void GotPresence(object sender, Presence pres) {
        if (pres.From == null || (pres.Type != Presence.PresenceType.available && pres.Type != Presence.PresenceType.unavailable)) {
            return;
        }
        Presence before, after;
        lock (_sessions) {
            Dictionary<string, Presence> all;
            if (!_sessions.TryGetValue(pres.From.Bare, out all)) _sessions[pres.From.Bare] = all = new Dictionary<string, Presence>();
            before = Primary(pres.From.Bare);
            if (pres.Type == Presence.PresenceType.available) all[pres.From] = pres; else all.Remove(pres.From);
            after = Primary(pres.From.Bare);
        }
        if (before != after) {
            OnPrimarySessionChange?.Invoke(this, new JID(pres.From.User, pres.From.Server, null));
        }
    }

    private Presence Primary(string bare) {
        Dictionary<string, Presence> all;
        Presence best = null;
        if (_sessions.TryGetValue(bare, out all)) {
            foreach (Presence p in all.Values) {
                if (p.Priority >= 0 && (best == null || p.Priority > best.Priority)) best = p;
            }
        }
        return best;
    }
}
}
