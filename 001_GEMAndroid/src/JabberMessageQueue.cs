using System;
using System.Threading;
using System.Threading.Tasks;
using Gem.Jabber;
using Jabber.Net;
using static Gem.SQLite.BL.Enums;

namespace Gem.Droid
{
  // Sends the chat's messages one after another. A message that cannot go now keeps its id and stays Sending
  // in its chat's table (CacheUtils.AddMessage); it goes when the session is back.
  public class JabberMessageQueue
  {
    private readonly JabberUtils _jabberUtils;
    private readonly JabberWrapper _jabberWrapper;
    private readonly object _lock = new object();
    /// <summary>
    /// Tail of the chain. Each send continues after the previous one, whether that finished or
    /// faulted.
    /// </summary>
    private Task _last = Task.FromResult(0);

    public JabberMessageQueue(JabberUtils jabberUtils, JabberWrapper jabberWrapper)
    {
      _jabberUtils = jabberUtils;
      _jabberWrapper = jabberWrapper;
      _jabberWrapper.Authenticated += (s, e) =>
      {
        if (e.Result)
        {
          SendNotSentMessages();
        }
      };
      _jabberWrapper.StreamResumptionFinished += (s, e) => SendNotSentMessages();
      // Also runs on construction, for a session that is already authenticated.
      SendNotSentMessages();
    }

    // The message's id (a new one when id is null), whether it went now or waits.
    public Task<string> SendMessage(string receiver, string text, string id)
    {
      return Enqueue(() => Send(id, sendId => _jabberWrapper.SendMessage(receiver, text, sendId)));
    }

    public Task<string> SendGroupMessage(string chatId, string userName, string text, string id)
    {
      return Enqueue(() => Send(id, sendId => SendToRoom(chatId, userName, text, sendId)));
    }

    // A chat state is only worth sending now.
    public void SendAction(string receiver, ActionType action)
    {
      try
      {
        if (_jabberWrapper.IsAuthenticated)
        {
          _jabberWrapper.SendAction(receiver, action);
        }
      }
      catch (Exception ex)
      {
        Console.WriteLine(ex);
      }
    }

    private Task<T> Enqueue<T>(Func<T> send)
    {
      lock (_lock)
      {
        // ContinueWith runs whatever the previous outcome, so one failed send does not stop later
        // ones. The lock keeps the callers' order.
        var task = _last.ContinueWith(t => send());
        _last = task;
        return task;
      }
    }

    private string Send(string id, Func<string, string> send)
    {
      // The id is fixed before the attempt, so a waiting message and its later resend share it.
      id = id ?? Guid.NewGuid().ToString("N");
      try
      {
        if (_jabberWrapper.IsAuthenticated)
        {
          // Without a session nothing goes, but the id is still returned.
          send(id);
        }
      }
      catch (Exception ex)
      {
        Console.WriteLine(ex);
      }
      return id;
    }

    // Joins the room first when this session is not in it (the join takes a round trip to the server).
    private string SendToRoom(string chatId, string userName, string text, string id)
    {
      var sent = _jabberWrapper.SendGroupMessage(chatId, userName, text, id);
      // Joins once, then retries every 100 ms up to 50 times (about 5 s), stopping early if the
      // session drops. Returns null if the room never accepts.
      for (int i = 0; sent == null && i < 50 && _jabberWrapper.IsAuthenticated; i++)
      {
        if (i == 0)
        {
          _jabberWrapper.ConnectToChat(chatId, userName, DateTime.UtcNow);
        }
        Thread.Sleep(100);
        sent = _jabberWrapper.SendGroupMessage(chatId, userName, text, id);
      }
      return sent;
    }

    // The messages still Sending, again under their own ids (a peer that has one already keeps one copy).
    private void SendNotSentMessages()
    {
      // Without a session nothing could go; the next authentication or stream resumption calls
      // this again.
      if (!_jabberWrapper.IsAuthenticated)
      {
        return;
      }

      Enqueue(() =>
      {
        foreach (var chat in CacheUtils.Instance.GetNotSentMessages())
        {
          foreach (var message in chat.Item3)
          {
            if (chat.Item2 == ChatType.GroupChat)
            {
              _jabberUtils.AddSentId(message.JabberId);
              Send(message.JabberId, id => SendToRoom(chat.Item1, message.Sender, message.Text, id));
            }
            else
            {
              Send(message.JabberId, id => _jabberWrapper.SendMessage(chat.Item1, message.Text, id));
            }
          }
        }
        return 0;
      });
    }
  }
}
