// Stands in for jabber-net's jabber.protocol, jabber.protocol.client and jabber.protocol.iq: the JID and
// the typed XMPP elements (message, presence, iq, vCard, register, ping, roster item) JabberWrapper uses.
// Parsed and built elements come out typed through StanzaDocument, so that `iq.Query is VCard` works.
using System;
using System.Xml;
using jabber.protocol.client;
using jabber.protocol.iq;

namespace jabber.protocol {
public class JID {
    /// <summary>
    /// This stub only lowercases the user and server and checks nothing, while jabber-net runs each
    /// part through stringprep and throws a format exception for a JID it cannot accept.
    /// </summary>
    public JID(string user, string server, string resource) {
        User = string.IsNullOrEmpty(user) ? null : user.ToLowerInvariant();
        Server = server == null ? null : server.ToLowerInvariant();
        Resource = string.IsNullOrEmpty(resource) ? null : resource;
    }

    public JID(string jid) : this(Part(jid, 0), Part(jid, 1), Part(jid, 2)) { }

    private static string Part(string jid, int part) {
        int slash = jid.IndexOf('/');
        string bare = slash < 0 ? jid : jid.Substring(0, slash);
        int at = bare.IndexOf('@');
        if (part == 0) return at < 0 ? null : bare.Substring(0, at);
        if (part == 1) return bare.Substring(at + 1);
        return slash < 0 ? null : jid.Substring(slash + 1);
    }

    public string User { get; private set; }
    public string Server { get; private set; }
    public string Resource { get; private set; }
    public string Bare { get { return User == null ? Server : User + "@" + Server; } }

    public override string ToString() { return Resource == null ? Bare : Bare + "/" + Resource; }
    public override bool Equals(object obj) { return obj is JID && obj.ToString() == ToString(); }
    public override int GetHashCode() { return ToString().GetHashCode(); }

    public static implicit operator JID(string jid) { return jid == null ? null : new JID(jid); }
    public static implicit operator string(JID jid) { return jid == null ? null : jid.ToString(); }
}

/// <summary>Builds the typed element classes for the names they stand for, when parsing and when building.</summary>
public class StanzaDocument : XmlDocument {
    public override XmlElement CreateElement(string prefix, string localName, string namespaceURI) {
        lock (this) {
            switch (namespaceURI + " " + localName) {
                case "jabber:client message": return new Message(prefix, this);
                case "jabber:client presence": return new Presence(prefix, this);
                case "jabber:client iq": return new IQ(prefix, this);
                case "vcard-temp vCard": return new VCard(prefix, this);
                case "jabber:iq:register query": return new Register(prefix, this);
                case "urn:xmpp:ping ping": return new Ping(prefix, this);
                case "jabber:iq:roster item": return new Item(prefix, this);
            }
            return base.CreateElement(prefix, localName, namespaceURI);
        }
    }

    public override XmlAttribute CreateAttribute(string prefix, string localName, string namespaceURI) {
        lock (this) {
            return base.CreateAttribute(prefix, localName, namespaceURI);
        }
    }
}

public class Element : XmlElement {
    protected Element(string prefix, string name, string ns, XmlDocument doc) : base(prefix ?? "", name, ns, doc) { }

    protected string Attr(string name) { return HasAttribute(name) ? GetAttribute(name) : null; }

    protected void SetAttr(string name, string value) {
        if (value == null) RemoveAttribute(name); else SetAttribute(name, value);
    }

    protected string Text(string name) { return this[name] == null ? null : this[name].InnerText; }

    protected void SetText(string name, string value) {
        (this[name] ?? Add(this, name, NamespaceURI)).InnerText = value;
    }

    internal static XmlElement Add(XmlElement parent, string name, string ns) {
        return (XmlElement)parent.AppendChild(parent.OwnerDocument.CreateElement(name, ns));
    }

    internal static string NewId() { return Guid.NewGuid().ToString("N").Substring(0, 16); }
}
}

namespace jabber.protocol.client {
public enum MessageType { normal, error, chat, groupchat, headline }

public enum IQType { get, set, result, error }

public class Packet : Element {
    protected Packet(string prefix, string name, XmlDocument doc) : base(prefix, name, "jabber:client", doc) { }

    public JID To { get { return Attr("to"); } set { SetAttr("to", value); } }
    public JID From { get { return Attr("from"); } set { SetAttr("from", value); } }
    public string ID { get { return Attr("id"); } set { SetAttr("id", value); } }
}

public class Message : Packet {
    internal Message(string prefix, XmlDocument doc) : base(prefix, "message", doc) { }
    public Message(XmlDocument doc) : this("", doc) { }

    public MessageType Type {
        get { MessageType t; return Enum.TryParse(Attr("type"), out t) ? t : MessageType.normal; }
        set { SetAttr("type", value == MessageType.normal ? null : value.ToString()); }
    }

    public string Body { get { return Text("body"); } set { SetText("body", value); } }
    public string Subject { get { return Text("subject"); } set { SetText("subject", value); } }

    /// <summary>XEP-0203 delay (or the older jabber:x:delay) of an offline, replayed or history message.</summary>
    public XmlElement Delay { get { return this["delay", "urn:xmpp:delay"] ?? this["x", "jabber:x:delay"]; } }

    /// <summary>XEP-0184 receipt carried by this message.</summary>
    public XmlElement Received { get { return this["received", "urn:xmpp:receipts"]; } }
}

public class Presence : Packet {
    public enum PresenceType { available, unavailable, subscribe, subscribed, unsubscribe, unsubscribed, probe, error }

    internal Presence(string prefix, XmlDocument doc) : base(prefix, "presence", doc) { }
    public Presence(XmlDocument doc) : this("", doc) { }

    public PresenceType Type {
        get { PresenceType t; return Enum.TryParse(Attr("type"), out t) ? t : PresenceType.available; }
        set { SetAttr("type", value == PresenceType.available ? null : value.ToString()); }
    }

    public int Priority {
        get { int p; return int.TryParse(Text("priority"), out p) ? p : 0; }
        set { SetText("priority", value.ToString()); }
    }

    public string Status { get { return Text("status"); } set { SetText("status", value); } }
}

public class IQ : Packet {
    internal IQ(string prefix, XmlDocument doc) : base(prefix, "iq", doc) { }
    public IQ(XmlDocument doc) : this("", doc) { ID = NewId(); }

    public IQType Type {
        get { IQType t; return Enum.TryParse(Attr("type"), out t) ? t : IQType.get; }
        set { SetAttribute("type", value.ToString()); }
    }

    /// <summary>The first child element (for an error answer, maybe the error).</summary>
    public XmlElement Query {
        get {
            foreach (XmlNode n in ChildNodes) {
                if (n is XmlElement) return (XmlElement)n;
            }
            return null;
        }
        set {
            while (FirstChild != null) RemoveChild(FirstChild);
            if (value != null) AppendChild(value.OwnerDocument == OwnerDocument ? value : OwnerDocument.ImportNode(value, true));
        }
    }

    /// <summary>A result answering this IQ, with a copy of its query.</summary>
    public IQ GetResponse(XmlDocument doc) {
        IQ iq = new IQ(doc) { To = From, From = To, ID = ID, Type = IQType.result };
        if (Query != null) iq.AppendChild(doc.ImportNode(Query, true));
        return iq;
    }
}
}

namespace jabber.protocol.iq {
public enum Subscription { none, to, from, both, remove }

public class VCardIQ : IQ {
    public VCardIQ(XmlDocument doc) : base(doc) { Query = new VCard("", doc); }
}

public class VCard : Element {
    internal VCard(string prefix, XmlDocument doc) : base(prefix, "vCard", "vcard-temp", doc) { }

    public string FullName { get { return Text("FN"); } }
    public string Nickname { get { return Text("NICKNAME"); } }
}

/// <summary>XEP-0077 in-band registration query.</summary>
public class Register : Element {
    internal Register(string prefix, XmlDocument doc) : base(prefix, "query", "jabber:iq:register", doc) { }

    internal void Fill(string username, string password) {
        SetText("username", username);
        SetText("password", password);
    }
}

/// <summary>XEP-0199 ping.</summary>
public class Ping : Element {
    internal Ping(string prefix, XmlDocument doc) : base(prefix, "ping", "urn:xmpp:ping", doc) { }
    public Ping(XmlDocument doc) : this("", doc) { }
}

/// <summary>Roster item.</summary>
public class Item : Element {
    internal Item(string prefix, XmlDocument doc) : base(prefix, "item", "jabber:iq:roster", doc) { }

    public JID JID { get { return Attr("jid"); } set { SetAttr("jid", value); } }

    public Subscription Subscription {
        get { Subscription s; return Enum.TryParse(Attr("subscription"), out s) ? s : Subscription.none; }
        set { SetAttr("subscription", value.ToString()); }
    }
}
}
