/*
 * Keeps the app's in-memory caches (chat list, phone book, GEM users, downloaded files and open
 * file requests) and moves chat entries and messages between them and the database reached through
 * DBManager._repository. Each list is guarded by locking on itself, and _sentMessages and
 * _earlyStatuses share the lock on _sentMessages. Settings, and the loading of the phone book, GEM
 * users and downloaded files, are left abstract for the platform subclass. Sent messages are
 * tracked by XMPP id from AddMessage until UpdateMessageStatus reports Delivered. A status that
 * arrives before AddMessage is parked and applied once the id is stored, and changes reach the
 * open chat through the single callback given to SetChatMessageAction.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Gem.Rest;
using Gem.SQLite.BL;
using Gem.SQLite.BL.Managers;
using static Gem.SQLite.BL.Enums;

namespace Gem.Core
{
  // The app's settings (kept by the platform half), the chat list, the phone book and the GEM users in memory,
  // and the chat messages in the database (DBManager._repository).
  public abstract class CacheUtils
  {
    /// <summary>
    /// Chat entries, kept sorted newest LastMessageDate first by LoadChatHistoryList and
    /// InsertOrUpdateHistoryItem.
    /// </summary>
    protected List<History> _chatHistoryList = new List<History>();
    protected List<Contact> _contactList = new List<Contact>();
    protected List<Contact> _gemList = new List<Contact>();
    /// <summary>
    /// Paths filled by the platform's GetDownloadedFileList; AddToFileDownloadedList does not check
    /// for duplicates.
    /// </summary>
    protected List<string> _fileDownloadedList = new List<string>();
    /// <summary>
    /// URLs from AddToFileRequestList until RemoveFromFileRequestList. List.Remove drops one
    /// occurrence only, so a URL added twice stays listed after one removal.
    /// </summary>
    private readonly List<string> _fileRequestList = new List<string>();

    // Sent messages by their XMPP id (with their chat), until the peer has them; statuses that came first.
    private readonly Dictionary<string, Tuple<string, Message>> _sentMessages = new Dictionary<string, Tuple<string, Message>>();
    /// <summary>
    /// Statuses that UpdateMessageStatus got for ids AddMessage had not stored yet. Only the
    /// highest is kept per id, and AddMessage takes and removes it.
    /// </summary>
    private readonly Dictionary<string, MessageStatus> _earlyStatuses = new Dictionary<string, MessageStatus>();
    /// <summary>
    /// Set and cleared without a lock; readers copy it to a local first, so it cannot turn null
    /// between the check and the call.
    /// </summary>
    private Action<Message, MessageStatus> _chatMessageAction;

    #region Settings (the platform half keeps them)

    public abstract void CleanPreference();
    public abstract string XmppStreamResumptionId { get; set; }
    public abstract string XmppLastHandledStanza { get; set; }
    public abstract int XmppReceivedStanzaCount { get; set; }
    public abstract bool FirstLaunch { get; set; }
    public abstract string Token { get; set; }
    public abstract string UserName { get; set; }
    public abstract string ReferalInvitationText { get; set; }
    public abstract bool CodeSended { get; set; }
    public abstract bool OnlyValidationOfAccount { get; set; }
    public abstract string CodeSendedTime { get; set; }
    public abstract string GuidString { get; set; }
    public abstract string CodeHash { get; set; }
    public abstract string CountryCode { get; set; }
    public abstract bool JabberRegistered { get; set; }
    public abstract string DeviceName { get; }
    public abstract string DeviceUniqueId { get; }
    public abstract string AppVersion { get; }
    public abstract AllStickersPacks StickerPacks { get; set; }
    public abstract bool IsOnline { get; }
    public abstract DateTime GetGemPushEndDate();
    public abstract void UpdateGemPushEndDate(DateTime date);
    public abstract string GemPushGcmRegistrationId { get; set; }
    public abstract string GemPushAzureRegistrationId { get; set; }
    public abstract string GemSuccessedEntry { get; }
    public abstract void UpdateGemSuccessedEntry(string phone);
    public abstract int GetCachedContactListCount();
    public abstract void UpdateContactListCount(int value);

    #endregion

    #region Platform

    // The files already downloaded, into _fileDownloadedList.
    public abstract void GetDownloadedFileList();

    // The phone book, into _contactList.
    public abstract void UpdateContactsFromDevice();

    // The GEM users kept in the database, into _gemList.
    public abstract void LoadGemList();

    // The chat list's line for a message (its text, or what kind of message it is).
    public abstract string GetMessageText(Message message);

    public abstract void UpdateChatHistoryListUI();

    #endregion

    /// <summary>
    /// Only empties the caches; filling them is left to the Load methods and the platform.
    /// </summary>
    public void Initialize()
    {
      CleanCache();
    }

    /// <summary>
    /// Clears every collection, each under its own lock; nothing in the database is touched.
    /// </summary>
    public void CleanCache()
    {
      lock (_chatHistoryList) _chatHistoryList.Clear();
      lock (_contactList) _contactList.Clear();
      lock (_gemList) _gemList.Clear();
      lock (_fileDownloadedList) _fileDownloadedList.Clear();
      lock (_fileRequestList) _fileRequestList.Clear();
      lock (_sentMessages)
      {
        _sentMessages.Clear();
        _earlyStatuses.Clear();
      }
    }

    #region Chat list

    public void LoadChatHistoryList()
    {
      lock (_chatHistoryList)
      {
        _chatHistoryList.Clear();
        // Replaces the whole list with the database's chat entries. These objects are the ones
        // later updates change in place.
        _chatHistoryList.AddRange(DBManager._repository.GetChatHistoryTable().OrderByDescending(x => x.LastMessageDate));
      }
    }

    public List<History> GetChatHistoryList()
    {
      // A copy of the list, so callers can enumerate it while other threads change it; the History
      // objects in it are still the cached ones.
      lock (_chatHistoryList) return _chatHistoryList.ToList();
    }

    public History GetHistoryListItem(string receiver)
    {
      // Returns the cached object itself, so changing its fields changes the cache before
      // InsertOrUpdateHistoryItem saves it.
      lock (_chatHistoryList) return _chatHistoryList.FirstOrDefault(x => x.Receiver == receiver);
    }

    public bool CheckChatHistory(string receiver)
    {
      return GetHistoryListItem(receiver) != null;
    }

    // A new chat gets its table and its entry; a known one is saved (as the given object). Newest chat first.
    public void InsertOrUpdateHistoryItem(History history)
    {
      lock (_chatHistoryList)
      {
        var old = _chatHistoryList.FirstOrDefault(x => x.Receiver == history.Receiver);
        // Every save stamps ModifyDateTime with local time, even when nothing else changed.
        history.ModifyDateTime = DateTime.Now;
        if (old == null)
        {
          // An unknown receiver gets its message table before its history row.
          DBManager._repository.CreateChatTable(history.Receiver);
          DBManager._repository.AddChatHistory(history);
          _chatHistoryList.Add(history);
        }
        else
        {
          // A different object for a known receiver takes the old one's Id and its place in the
          // list, so the update hits the same row. When the caller passes the cached object
          // itself, only the update runs.
          if (old != history)
          {
            history.Id = old.Id;
            _chatHistoryList[_chatHistoryList.IndexOf(old)] = history;
          }
          DBManager._repository.UpdateHistoryItem(history);
        }
        // Re-sorted after every insert or update; List.Sort is not stable, so chats with equal
        // dates may swap places.
        _chatHistoryList.Sort((x, y) => y.LastMessageDate.CompareTo(x.LastMessageDate));
      }
    }

    // The chat's entry shows the message as its last; an unseen one adds to the unseen count.
    public void InsertOrUpdateChatHistoryItem(Message message, string receiver, ChatType type)
    {
      // Monitor locks are re-entrant, so GetHistoryListItem and InsertOrUpdateHistoryItem can lock
      // again on this thread. Holding the lock across read, change and save keeps two messages for
      // one new chat from both creating an entry.
      lock (_chatHistoryList)
      {
        var history = GetHistoryListItem(receiver) ?? new History { Receiver = receiver, Type = type };
        // Only a message at least as new as the current last one replaces the preview. For
        // example, with the last message at 10:05, a late one stamped 10:03 leaves the text and
        // date but may still raise the unseen count.
        if (message.Stamp >= history.LastMessageDate)
        {
          history.LastMessageDate = message.Stamp;
          history.LastMessageText = GetMessageText(message);
        }
        if (!message.Seen)
        {
          // Counted once per call; AddReceivedMessage only calls this after CheckMessage found no
          // stored copy.
          history.UnseenMessageCount++;
        }
        InsertOrUpdateHistoryItem(history);
      }
      // Called after the lock is released.
      UpdateChatHistoryListUI();
    }

    public void UpdateLastChatMessage(string receiver)
    {
      var history = GetHistoryListItem(receiver);
      if (history == null)
      {
        return;
      }
      // The first row GetChatHistory(receiver, 0, 1) returns becomes the preview; with no row the
      // date is DateTime.MinValue and the text empty.
      var last = DBManager._repository.GetChatHistory(receiver, 0, 1).FirstOrDefault();
      history.LastMessageDate = last != null ? last.Stamp : DateTime.MinValue;
      history.LastMessageText = last != null ? GetMessageText(last) : string.Empty;
      InsertOrUpdateHistoryItem(history);
      UpdateChatHistoryListUI();
    }

    public void SetAllMessageSeen(string receiver, ChatType type)
    {
      // The database is updated even when the chat has no cached entry; the unseen count is reset
      // only on an entry that exists.
      DBManager._repository.SetAllMessageSeen(receiver, type);
      var history = GetHistoryListItem(receiver);
      if (history != null)
      {
        history.UnseenMessageCount = 0;
        InsertOrUpdateHistoryItem(history);
        UpdateChatHistoryListUI();
      }
    }

    public void RefreshChatName(string receiver, string displayName, string participants)
    {
      var history = GetHistoryListItem(receiver);
      if (history != null)
      {
        history.DisplayName = displayName;
        history.Participants = participants;
        InsertOrUpdateHistoryItem(history);
        UpdateChatHistoryListUI();
      }
    }

    public void DeleteHistory(string receiver)
    {
      var history = GetHistoryListItem(receiver);
      if (history != null)
      {
        lock (_chatHistoryList) _chatHistoryList.Remove(history);
        DBManager._repository.DeleteChat(history);
        UpdateChatHistoryListUI();
      }
    }

    // The participants ("phone;phone") by the names the user knows them by.
    public string GetGroupChatUsers(string participants)
    {
      if (string.IsNullOrEmpty(participants))
      {
        return string.Empty;
      }
      // For example, "111;222", where 111 is a GEM user the phone book names "Mum" and 222 is
      // unknown, gives "Mum, 222".
      return string.Join(", ", participants.Split(';').Select(phone =>
      {
        var user = GetMyGemUser(phone);
        return user != null && !string.IsNullOrEmpty(user.Nickname) ? user.Nickname : phone;
      }));
    }

    #endregion

    #region Messages

    // A sent message goes into its chat's table under its XMPP id, Sending until the server has it.
    public void AddMessage(string id, string receiver, Message message)
    {
      MessageStatus status;
      lock (_sentMessages)
      {
        message.JabberId = id;
        // The status is one that arrived early for this id, or Sending.
        message.Status = _earlyStatuses.TryGetValue(id, out status) ? status : MessageStatus.Sending;
        // Removed after use, so an early status is applied once.
        _earlyStatuses.Remove(id);
        // Relies on the MessageStatus order: a message already Delivered is not tracked, since
        // nothing can move it on; others wait in _sentMessages for UpdateMessageStatus.
        if (message.Status < MessageStatus.Delivered)
        {
          _sentMessages[id] = Tuple.Create(receiver, message);
        }
      }
      // Written outside the lock, with the status chosen above.
      DBManager._repository.InsertMessage(message, receiver);
      var action = _chatMessageAction;
      // Here only a status taken from _earlyStatuses can be above Sending.
      if (action != null && message.Status > MessageStatus.Sending)
      {
        action(message, message.Status); // the status came before the id was stored: the open chat shows it now
      }
    }

    // Moves a sent message's status on (never back) and tells the open chat.
    public void UpdateMessageStatus(string id, MessageStatus status)
    {
      Tuple<string, Message> sent;
      lock (_sentMessages)
      {
        // Checked before the dictionaries, whose TryGetValue throws ArgumentNullException on a
        // null key.
        if (id == null)
        {
          return;
        }
        // Unknown id: the status is parked for AddMessage. A lower or equal one arriving later
        // leaves the parked one unchanged.
        if (!_sentMessages.TryGetValue(id, out sent))
        {
          MessageStatus early;
          if (!_earlyStatuses.TryGetValue(id, out early) || early < status)
          {
            _earlyStatuses[id] = status;
          }
          return;
        }
        // Statuses never go back: an equal or lower one is dropped, with no database write and no
        // callback.
        if (sent.Item2.Status >= status)
        {
          return;
        }
        sent.Item2.Status = status;
        // Delivered ends tracking; any later status for this id is parked in _earlyStatuses as for
        // an unknown id.
        if (status == MessageStatus.Delivered)
        {
          _sentMessages.Remove(id);
        }
      }
      // Item1 holds the chat the message was stored under.
      DBManager._repository.UpdateMessage(sent.Item2, sent.Item1);
      var action = _chatMessageAction;
      if (action != null)
      {
        action(sent.Item2, status);
      }
    }

    // A received message goes into its chat's table once; false when it was there already.
    public bool AddReceivedMessage(Message message, string receiver, ChatType type)
    {
      // The table is made first so that the first message of a chat can be checked and stored.
      DBManager._repository.CreateChatTable(receiver);
      // Whether two messages match is the repository's rule; a match is neither stored nor
      // counted.
      if (DBManager._repository.CheckMessage(message, receiver))
      {
        return false;
      }
      DBManager._repository.InsertMessage(message, receiver);
      InsertOrUpdateChatHistoryItem(message, receiver, type);
      return true;
    }

    // Own messages still Sending, by chat, oldest first.
    public List<Tuple<string, ChatType, List<Message>>> GetNotSentMessages()
    {
      // Only chats in the cached chat list are searched, so a chat missing from it is skipped.
      var tables = GetChatHistoryList().Select(x => Tuple.Create(x.Receiver, x.Type)).ToList();
      var user = UserName;
      // Which rows count as not sent is the repository's rule. Each chat then keeps only messages
      // from the current UserName that have an XMPP id, oldest Stamp first, and chats left with
      // none are dropped.
      return DBManager._repository.GetNotSentMessages(tables)
        .Select(x => Tuple.Create(x.Item1, x.Item2, x.Item3.Where(m => m.Sender == user && m.JabberId != null).OrderBy(m => m.Stamp).ToList()))
        .Where(x => x.Item3.Count > 0).ToList();
    }

    /// <summary>
    /// One listener at a time: a new one replaces the old, and CleanChatMessageAction removes
    /// whichever is set.
    /// </summary>
    public void SetChatMessageAction(Action<Message, MessageStatus> action)
    {
      _chatMessageAction = action;
    }

    public void CleanChatMessageAction()
    {
      _chatMessageAction = null;
    }

    #endregion

    #region Contacts and GEM users

    public void LoadContactList()
    {
      // The lock is held while the platform refills _contactList, so readers wait for the full
      // list.
      lock (_contactList) UpdateContactsFromDevice();
    }

    /// <summary>
    /// Returns the cached object itself; GetMyGemUser and GetGemUserFromPhones look users up
    /// through this overridable method.
    /// </summary>
    public virtual Contact GetGemUser(string phone)
    {
      lock (_gemList) return _gemList.FirstOrDefault(x => x.Phone == phone);
    }

    public void InsertOrUpdateGemListItem(Contact contact)
    {
      lock (_gemList)
      {
        // A user with the same phone is replaced, but keeps the online flag SetGemUserOnline gave
        // the old entry.
        var old = _gemList.FirstOrDefault(x => x.Phone == contact.Phone);
        if (old != null)
        {
          contact.IsOnline = old.IsOnline;
          _gemList.Remove(old);
        }
        _gemList.Add(contact);
      }
      // Saved to the database outside the lock.
      DBManager._repository.AddUser(contact);
    }

    public void SetGemUserOnline(string phone, bool isOnline)
    {
      lock (_gemList)
      {
        // Every entry with that phone is updated; an unknown phone changes and adds nothing.
        foreach (var user in _gemList.Where(x => x.Phone == phone))
        {
          user.IsOnline = isOnline;
        }
      }
    }

    // The phone-book entry with this number (an entry may hold several, "phone;phone").
    public Contact GetContactFromDevice(string phone)
    {
      if (string.IsNullOrEmpty(phone))
      {
        return null;
      }
      // An exact match, or any ';'-separated number; for example an entry "111;222" is found by
      // "222". Numbers are compared as given.
      lock (_contactList) return _contactList.FirstOrDefault(x => x.Phone != null && (x.Phone == phone || x.Phone.Split(';').Contains(phone)));
    }

    // The GEM user as the user knows them: the phone book's name and photo where there is an entry.
    public Contact GetMyGemUser(string phone)
    {
      var user = GetGemUser(phone);
      var device = GetContactFromDevice(phone);
      if (user == null)
      {
        // Not a GEM user: the phone-book entry, or null when there is none either.
        return device;
      }
      // A copy, so the phone-book name and DbId do not overwrite the cached GEM user.
      user = new Contact(user);
      if (device != null)
      {
        user.Nickname = device.Nickname;
        user.DbId = device.DbId;
      }
      return user;
    }

    // The first GEM user among the numbers of a phone-book entry.
    public Contact GetGemUserFromPhones(string phones)
    {
      if (string.IsNullOrEmpty(phones))
      {
        return null;
      }
      // Numbers are tried in order; for "111;222" where only 222 is a user, that user is returned.
      return phones.Split(';').Select(GetGemUser).FirstOrDefault(x => x != null);
    }

    public List<Contact> GetContactList()
    {
      lock (_contactList) return _contactList.ToList();
    }

    // Entries whose name or number holds the text (callers pass it upper-case).
    public List<Contact> GetFilteredContactList(string text)
    {
      lock (_contactList)
      {
        // Only the name is upper-cased; the number is matched as given.
        return _contactList.Where(x => (x.Nickname != null && x.Nickname.ToUpperInvariant().Contains(text))
          || (x.Phone != null && x.Phone.Contains(text))).ToList();
      }
    }

    // Phone-book entries that are GEM users: the entry's name and photo with the user's GEM number.
    public List<Contact> MyGemContactsFromDevice
    {
      get
      {
        var result = new List<Contact>();
        foreach (var device in GetContactList())
        {
          Contact user;
          // The lock on _gemList is taken per phone-book entry, not for the whole loop; each entry
          // takes the first GEM user whose phone is among its numbers.
          lock (_gemList) user = device.Phone == null ? null : _gemList.FirstOrDefault(x => device.Phone.Split(';').Contains(x.Phone));
          if (user != null)
          {
            // A new Contact, so cached objects stay unchanged; an entry holding several GEM
            // numbers still gives one result.
            result.Add(new Contact(user) { Nickname = device.Nickname, DbId = device.DbId });
          }
        }
        return result;
      }
    }

    #endregion

    #region Files

    public bool CheckFileDownloadedList(string path)
    {
      lock (_fileDownloadedList) return _fileDownloadedList.Contains(path);
    }

    public void AddToFileDownloadedList(string path)
    {
      // A path already listed is added again.
      lock (_fileDownloadedList) _fileDownloadedList.Add(path);
    }

    public bool CheckFileRequestList(string url)
    {
      lock (_fileRequestList) return _fileRequestList.Contains(url);
    }

    public void AddToFileRequestList(string url)
    {
      lock (_fileRequestList) _fileRequestList.Add(url);
    }

    public void RemoveFromFileRequestList(string url)
    {
      lock (_fileRequestList) _fileRequestList.Remove(url);
    }

    #endregion
  }
}
