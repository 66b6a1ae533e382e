// Stands in for jabber-net's jabber.connection.ConferenceManager and Room (XEP-0045 multi-user chat) as
// forked for GEM: join with history since a time, instant rooms, invite, public message and subject, leave.
using System;
using System.Collections;
using System.Globalization;
using System.Xml;
using jabber.client;
using jabber.protocol;
using jabber.protocol.client;

namespace jabber.connection {
public class ConferenceManager {
    private readonly Hashtable _rooms = new Hashtable();

    public JID OverrideFrom { get; set; }
    public JabberClient Stream { get; set; }

    /// <summary>The room for room@service/nick, made (without traffic) the first time.</summary>
    public Room GetRoom(JID roomAndNick) {
        lock (_rooms) {
            Room room = (Room)_rooms[roomAndNick];
            if (room == null) _rooms[roomAndNick] = room = new Room(Stream, roomAndNick);
            return room;
        }
    }
}

public class Room {
    private const string NS_MUC = "http://jabber.org/protocol/muc";
    private readonly JabberClient _stream;
    private readonly JID _jid;

    internal Room(JabberClient stream, JID roomAndNick) {
        _stream = stream;
        _jid = roomAndNick;
        stream.OnPresence += GotPresence;
        stream.OnMessage += GotMessage;
    }

    /// <summary>True from our own presence in the room coming back until we leave.</summary>
    public bool IsParticipating { get; private set; }

    public event Action<object, Message> OnRoomMessage;

    /// <summary>Enters the room, asking for the history since the given time (written as UTC as it is).</summary>
    public void Join(DateTime since) {
        Presence p = new Presence(_stream.Document) { To = _jid };
        XmlElement history = Element.Add(Element.Add(p, "x", NS_MUC), "history", NS_MUC);
        history.SetAttribute("since", since.ToString("yyyy-MM-dd'T'HH:mm:ss'Z'", CultureInfo.InvariantCulture));
        _stream.Write(p);
    }

    /// <summary>Sends a message to everyone in the room; returns its id (a new one if id is null).</summary>
    public string PublicMessage(string from, string body, string id) {
        Message m = new Message(_stream.Document) { To = _jid.Bare, Type = MessageType.groupchat, ID = id ?? Element.NewId(), Body = body };
        _stream.Write(m);
        return m.ID;
    }

    public void PublicSubject(string from, string subject) {
        _stream.Write(new Message(_stream.Document) { To = _jid.Bare, Type = MessageType.groupchat, Subject = subject });
    }

    /// <summary>Invites through the room (mediated invitation).</summary>
    public void Invite(JID invitee, string reason) {
        Message m = new Message(_stream.Document) { To = _jid.Bare };
        XmlElement invite = Element.Add(Element.Add(m, "x", NS_MUC + "#user"), "invite", NS_MUC + "#user");
        invite.SetAttribute("to", invitee);
        Element.Add(invite, "reason", NS_MUC + "#user").InnerText = reason;
        _stream.Write(m);
    }

    public void Leave(string reason) {
        _stream.Write(new Presence(_stream.Document) { To = _jid, Type = Presence.PresenceType.unavailable, Status = reason });
    }

    private void GotPresence(object sender, Presence pres) {
        if (!_jid.Equals(pres.From)) return;
        if (pres.Type != Presence.PresenceType.available) {
            IsParticipating = false;
            return;
        }
        XmlElement x = pres["x", NS_MUC + "#user"];
        if (x == null) return;
        foreach (XmlElement status in x.GetElementsByTagName("status", NS_MUC + "#user")) {
            if (status.GetAttribute("code") == "201") {
                // A new room: accept the default configuration (instant room).
                XmlElement query = _stream.Document.CreateElement("query", NS_MUC + "#owner");
                Element.Add(query, "x", "jabber:x:data").SetAttribute("type", "submit");
                _stream.Write(new IQ(_stream.Document) { To = _jid.Bare, Type = IQType.set, Query = query });
            }
        }
        IsParticipating = true;
    }

    private void GotMessage(object sender, Message msg) {
        if (msg.Type == MessageType.groupchat && msg.From != null && msg.From.Bare == _jid.Bare) {
            OnRoomMessage?.Invoke(this, msg);
        }
    }
}
}
