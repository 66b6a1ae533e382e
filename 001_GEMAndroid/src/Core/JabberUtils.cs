using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Gem.Jabber;
using Gem.SQLite.BL;
using Gem.SQLite.BL.Managers;
using static Gem.SQLite.BL.Enums;

namespace Gem.Core
{
  // The XMPP session as the app keeps it: what comes in is stored and notified, what went out moves on to
  // Sent and Delivered, the group chats are joined, and the stream-management state is kept for the next login.
  public abstract class JabberUtils
  {
    private readonly JabberWrapper _jabberWrapper;
    private readonly CacheUtils _cacheUtils;
    private readonly TextAndDateUtils _textAndDateUtils;
    private readonly RestUtils _restUtils;
    private readonly HashSet<string> _sentIds = new HashSet<string>();
    private bool _subscribed;

    protected JabberUtils(JabberWrapper jabberWrapper, CacheUtils cacheUtils, TextAndDateUtils textAndDateUtils, RestUtils restUtils)
    {
      _jabberWrapper = jabberWrapper;
      _cacheUtils = cacheUtils;
      _textAndDateUtils = textAndDateUtils;
      _restUtils = restUtils;
    }

    protected abstract void ErrorChanged(object sender, ErrorEventArgs data);

    protected abstract string DefaultGroupChatName { get; }

    protected abstract void RefreshChatHistory();

    protected abstract void RefreshChatHistoryListUI();

    protected abstract void RefreshAllListUI();

    protected abstract void RefreshContactListUI();

    // Listens to the wrapper (once), then logs in, resuming the last stream if the server still keeps it.
    public void Initialize()
    {
      // The lock also guards _subscribed, so handlers are attached only once when Initialize runs
      // again. Attaching them twice would handle every event twice.
      lock (_sentIds)
      {
        if (!_subscribed)
        {
          _subscribed = true;
          _jabberWrapper.MessageReceived += MessageReceived;
          _jabberWrapper.MessageSent += (s, e) => _cacheUtils.UpdateMessageStatus(e.Id, MessageStatus.Sent);
          _jabberWrapper.MessageDelivered += (s, e) => _cacheUtils.UpdateMessageStatus(e.Id, MessageStatus.Delivered);
          _jabberWrapper.GroupChatInviteReceived += GroupChatInviteReceived;
          _jabberWrapper.PresenceReceived += PresenceReceived;
          _jabberWrapper.Authenticated += Authenticated;
          _jabberWrapper.Error += ErrorChanged;
          // These three values are saved so that the next Reconnect can resume the stream.
          _jabberWrapper.OnStreamManagementEnabled += id => _cacheUtils.XmppStreamResumptionId = id;
          _jabberWrapper.OnLastHandledStanza += h => _cacheUtils.XmppLastHandledStanza = h;
          _jabberWrapper.OnReceivedStanzaAcknowledged += h => _cacheUtils.XmppReceivedStanzaCount = h;
        }
      }

      // This runs on every call, also when the handlers were already attached.
      _jabberWrapper.Reconnect(_cacheUtils.UserName, OtherUsersPhones(), _cacheUtils.DeviceName,
        _cacheUtils.XmppStreamResumptionId, _cacheUtils.XmppLastHandledStanza, _cacheUtils.XmppReceivedStanzaCount);
    }

    public void Logout()
    {
      _jabberWrapper.CloseConnectionLogin();
      // Cleared so that ids from this session are not matched after the next login.
      lock (_sentIds) _sentIds.Clear();
    }

    // Ids of the messages this device sent, so that a room's copy of them is not taken for a new message.
    public void AddSentId(string id)
    {
      lock (_sentIds)
      {
        if (id != null)
        {
          _sentIds.Add(id);
        }
      }
    }

    // The GEM users whose presence the roster follows: all but the phone's own account (no subscription to oneself).
    public List<string> OtherUsersPhones()
    {
      return DBManager._repository.GetUsersPhones().Where(x => x != _cacheUtils.UserName).ToList();
    }

    public bool CheckSentId(string id)
    {
      lock (_sentIds) return id != null && _sentIds.Contains(id);
    }

    // A new session (not a resumed one) is in no room: join each group chat again, asking for what was missed.
    private void Authenticated(object sender, AuthentificateEventArgs data)
    {
      // A failed or incomplete login joins no room.
      if (!data.Result || !_jabberWrapper.IsAuthenticated)
      {
        return;
      }

      // Presence of every GEM user known by now (the contact sync may have found some since the login began).
      _jabberWrapper.UpdateRoster(OtherUsersPhones());
      foreach (var history in _cacheUtils.GetChatHistoryList().Where(x => x.Type == ChatType.GroupChat))
      {
        _jabberWrapper.ConnectToChat(history.Receiver, _cacheUtils.UserName, Since(history.LastMessageDate));
      }

      RefreshChatHistory();
      RefreshContactListUI();
    }

    private void MessageReceived(object sender, ReceiveMesageEventArgs data)
    {
      switch (data.Type)
      {
        case "chat":
        case "chathistory":
          Receive(data, data.Owner, ChatType.Chat);
          break;
        case "groupchat":
        case "groupchathistory":
          // The room echoes our own messages back, by owner or by an id recorded with AddSentId.
          if (data.Owner == _cacheUtils.UserName || CheckSentId(data.Id))
          {
            // The room's copy of our own message: the server has it.
            _cacheUtils.UpdateMessageStatus(data.Id, MessageStatus.Sent);
          }
          else
          {
            Receive(data, data.GroupChat, ChatType.GroupChat);
          }
          break;
        case "subject":
          var history = _cacheUtils.GetHistoryListItem(data.GroupChat);
          if (history != null && !string.IsNullOrEmpty(data.Text))
          {
            _cacheUtils.RefreshChatName(data.GroupChat, data.Text, history.Participants);
          }
          break;
      }
    }

    // Stores a message in its chat (once), puts it on the chat list and raises its notification.
    private void Receive(ReceiveMesageEventArgs data, string chat, ChatType type)
    {
      // Messages with no text or no chat are dropped.
      if (data.Text == null || string.IsNullOrEmpty(chat))
      {
        return;
      }

      var notifications = NotificationUtils.Instance;
      var message = new Message
      {
        JabberId = data.Id,
        Sender = data.Owner,
        Receiver = _cacheUtils.UserName,
        Stamp = data.Stamp,
        Text = data.Text,
        Seen = notifications != null && notifications.Sender == chat,
        Status = MessageStatus.Delivered
      };

      // When this returns false, neither the list nor the notification is updated.
      if (!_cacheUtils.AddReceivedMessage(message, chat, type))
      {
        return;
      }

      _cacheUtils.UpdateChatHistoryListUI();

      if (notifications != null)
      {
        notifications.CreateInfoNotification(message, chat);
      }
    }

    // Invited to a group chat: it goes on the chat list, the room is joined, its name and members come from the server.
    private void GroupChatInviteReceived(object sender, GroupChatEventArgs data)
    {
      var room = data.GroupName;
      if (!_cacheUtils.CheckChatHistory(room))
      {
        _cacheUtils.InsertOrUpdateHistoryItem(new History { Receiver = room, Type = ChatType.GroupChat, DisplayName = DefaultGroupChatName });
        _cacheUtils.UpdateChatHistoryListUI();
        // The name and participants come from REST calls made off the calling thread.
        Task.Run(() => RefreshGroupChat(room));
      }

      // The room is joined even when it was already listed. Since(DateTime.MinValue) asks for all
      // of its history.
      _jabberWrapper.ConnectToChat(room, _cacheUtils.UserName, Since(DateTime.MinValue));
    }

    private void RefreshGroupChat(string room)
    {
      var name = _restUtils.GetChatName(room, _cacheUtils.Token);
      var response = _restUtils.GetChatsParticipants(room, _cacheUtils.UserName, _cacheUtils.Token);
      // Phones are joined with ";". The result is empty when the reply lacks them.
      var participants = response != null && response.data != null && response.data.participants != null
        ? string.Join(";", response.data.participants.Select(x => x.phone)) : string.Empty;
      _cacheUtils.RefreshChatName(room, string.IsNullOrEmpty(name) ? DefaultGroupChatName : name, participants);
    }

    private void PresenceReceived(object sender, PresenceEventArgs data)
    {
      _cacheUtils.SetGemUserOnline(data.Phone, data.IsOnline);
      RefreshAllListUI();
    }

    // A room's history is asked for in UTC; no last message means all of it.
    private DateTime Since(DateTime lastMessage)
    {
      // Local time shifted by GetGMT() hours. A last message at 15:00 with GetGMT() of 3 asks from
      // 12:00.
      return lastMessage == DateTime.MinValue ? new DateTime(2000, 1, 1) : lastMessage.AddHours(-_textAndDateUtils.GetGMT());
    }
  }
}
