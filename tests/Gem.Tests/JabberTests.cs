/*
 * Integration tests drive JabberWrapper instances against a live chat server, with one Phone per
 * simulated device. Each Phone subscribes to every wrapper event and appends the event arguments,
 * or a marker string, to one locked list. Tests then call Wait<T> to block until a matching entry
 * appears. Accounts come from Registered, which registers a fresh random number, checks that it
 * got logged in, and closes that connection, so each test starts from a known account that is
 * offline.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using Gem.Jabber;
using Xunit;

namespace Gem.Tests
{
	// JabberWrapper (003) against the Prosody that tests/run.sh starts (GEM_CHAT_HOST=127.0.0.1): each phone is
	// its own JabberWrapper instance, as on two devices. Prosody requires STARTTLS, so every login and registration
	// here goes over TLS.
	public class JabberTests
	{
		/// <summary>
		/// Shared by all tests, which xUnit may run in parallel; System.Random is not thread-safe,
		/// hence the lock in NewNumber.
		/// </summary>
		static readonly Random Numbers = new Random();

		static string NewNumber()
		{
			// Gives 11 characters: "7900" plus a value from 1000000 to 9999998 (Next's upper bound
			// is exclusive), e.g. "79001234567"; collisions are unlikely, not impossible.
			lock (Numbers) return "7900" + Numbers.Next(1000000, 9999999);
		}

		// A wrapper whose events are recorded, with a bounded wait for the one a test expects.
		class Phone
		{
			public readonly JabberWrapper Jabber = new JabberWrapper();
			public readonly string Number;
			/// <summary>
			/// Set on the wrapper's callback thread and read by the test thread; volatile makes the
			/// latest value visible without taking the events lock.
			/// </summary>
			public volatile string LastHandled = "";
			/// <summary>
			/// Last acknowledged count, replayed by LoginWithStreamIdResumesTheSession together
			/// with LastHandled.
			/// </summary>
			public volatile int Handled;
			readonly List<object> events = new List<object>();

			public Phone(string number = null)
			{
				Number = number ?? NewNumber();
				Jabber.Authenticated += Add;
				Jabber.Registered += Add;
				Jabber.MessageReceived += Add;
				Jabber.MessageSent += Add;
				Jabber.MessageDelivered += Add;
				Jabber.PresenceReceived += Add;
				Jabber.GroupChatInviteReceived += Add;
				Jabber.Error += Add;
				// These two events are recorded as marker strings, which tests find with
				// Wait<string>.
				Jabber.Disconnected += (s, e) => Add(s, "disconnected");
				Jabber.StreamResumptionFinished += (s, e) => Add(s, "resumed");
				// The "enabled " prefix is 8 characters; LoginWithStreamIdResumesTheSession strips
				// it with Substring(8).
				Jabber.OnStreamManagementEnabled += id => Add(this, "enabled " + id);
				Jabber.OnLastHandledStanza += h => LastHandled = h;
				Jabber.OnReceivedStanzaAcknowledged += h => Handled = h;
			}

			void Add(object sender, object e)
			{
				lock (events)
				{
					events.Add(e);
					// Wakes any Wait blocked in Monitor.Wait so that it rescans the list.
					Monitor.PulseAll(events);
				}
			}

			/// <summary>
			/// Rescans from the start each pass, so an event recorded before the call still matches
			/// and one entry can satisfy several calls; entries are never removed. The 10-second
			/// deadline is fixed at entry and not reset by pulses.
			/// </summary>
			public T Wait<T>(Func<T, bool> match = null)
			{
				DateTime end = DateTime.UtcNow.AddSeconds(10);
				lock (events)
					while (true)
					{
						foreach (object e in events)
							if (e is T && (match == null || match((T)e)))
								return (T)e;
						TimeSpan left = end - DateTime.UtcNow;
						// Fails the test once the deadline passes; Monitor.Wait releases the lock
						// meanwhile so Add can record events.
						Assert.True(left > TimeSpan.Zero, Number + " waited in vain for a " + typeof(T).Name);
						Monitor.Wait(events, left);
					}
			}

			public bool Got<T>()
			{
				lock (events) return events.Exists(e => e is T);
			}

			public Phone LogIn(params string[] contacts)
			{
				// The login outcome arrives later as an AuthentificateEventArgs event, which the
				// next line awaits.
				Assert.True(Jabber.Reconnect(Number, new List<string>(contacts), "test phone"));
				Assert.True(Wait<AuthentificateEventArgs>().Result);
				return this;
			}
		}

		static string Registered()
		{
			var phone = new Phone();
			phone.Jabber.RegisterUser(phone.Number);
			Assert.Equal("result", phone.Wait<RegisterEventArgs>().Result);
			Assert.True(phone.Wait<AuthentificateEventArgs>().Result);
			// Leaves the account registered but offline, so callers can log it in again with a new
			// Phone.
			phone.Jabber.CloseConnectionRegister();
			return phone.Number;
		}

		[Fact]
		public void RegisteredUserLogsInAndClosesAndUnknownUserIsNotAuthorized()
		{
			string number = Registered();
			var phone = new Phone(number).LogIn();
			Assert.Equal(global::Jabber.Net.StreamState.Running, phone.Jabber.StreamState);
			phone.Jabber.CloseConnectionLogin();
			phone.Wait<string>(e => e == "disconnected");

			var reinstalled = new Phone(number); // registering a taken number logs it in instead
			reinstalled.Jabber.RegisterUser(number);
			Assert.Equal("error", reinstalled.Wait<RegisterEventArgs>().Result);
			Assert.True(reinstalled.Wait<AuthentificateEventArgs>().Result);
			Assert.True(reinstalled.Jabber.IsAuthenticated);

			var stranger = new Phone();
			stranger.Jabber.Authenticated += (s, e) => stranger.Jabber.CloseConnectionLogin(); // as HomeActivity does
			stranger.Jabber.Reconnect(stranger.Number, new List<string>(), "test phone");
			var refused = stranger.Wait<AuthentificateEventArgs>();
			Assert.False(refused.Result);
			Assert.Equal("not-authorized", refused.Reason);
			stranger.Wait<string>(e => e == "disconnected");
			// The refusal is reported only through the Authenticated event, never as an Error
			// event.
			Assert.False(stranger.Got<ErrorEventArgs>());
		}

		[Fact]
		public void OwnNumberAmongTheContactsIsRefusedWithoutAnError()
		{
			string a = Registered();
			var alice = new Phone(a).LogIn(a); // the server answers the roster item for oneself with an error
			alice.Wait<PresenceEventArgs>(p => p.Phone == a);
			Assert.False(alice.Got<ErrorEventArgs>());
		}

		[Fact]
		public void ChatMessageReachesPeerAndComesBackDeliveredAndSent()
		{
			string a = Registered(), b = Registered();
			var alice = new Phone(a).LogIn(b);
			var bob = new Phone(b).LogIn(a);
			// Waiting until Bob is online makes the message go to his live session rather than to
			// offline storage.
			alice.Wait<PresenceEventArgs>(p => p.Phone == b && p.IsOnline);

			string id = alice.Jabber.SendMessage(b, "hello bob");
			var got = bob.Wait<ReceiveMesageEventArgs>(m => m.Type == "chat");
			Assert.Equal(new[] { id, a, "hello bob" }, new[] { got.Id, got.Owner, got.Text });
			// Both waits scan the whole list, so the order in which the delivered and sent events
			// arrive does not matter.
			Assert.Equal(id, alice.Wait<MessageDeliveredEventArgs>().Id);
			Assert.Equal(id, alice.Wait<MessageSentEventArgs>().Id);

			alice.Jabber.SendAction(b, global::Jabber.Net.ActionType.composing);
			Assert.Equal(a, bob.Wait<ReceiveMesageEventArgs>(m => m.Type == "composing").Owner);
		}

		[Fact]
		public void MessageToOfflineUserArrivesAsHistoryAtLogin()
		{
			string a = Registered(), c = Registered();
			var alice = new Phone(a).LogIn(c);
			string id = alice.Jabber.SendMessage(c, "while you were out");
			alice.Wait<MessageSentEventArgs>(s => s.Id == id);

			// Messages stored while offline come back at login with type "chathistory", not
			// "chat".
			var got = new Phone(c).LogIn(a).Wait<ReceiveMesageEventArgs>(m => m.Id == id);
			Assert.Equal(new[] { "chathistory", a, "while you were out" }, new[] { got.Type, got.Owner, got.Text });
		}

		[Fact]
		public void GroupChatInviteMessageSubjectAndLeave()
		{
			string a = Registered(), b = Registered(), room = "room" + NewNumber();
			var alice = new Phone(a).LogIn();
			var bob = new Phone(b).LogIn();
			Assert.True(alice.Jabber.ConnectToChat(room, a, DateTime.UtcNow));
			alice.Wait<ReceiveMesageEventArgs>(m => m.Type == "subject" && m.GroupChat == room);
			Assert.True(alice.Jabber.InviteToGroupChat(room, a, new List<string> { b }));
			Assert.Equal(room, bob.Wait<GroupChatEventArgs>().GroupName);

			Assert.True(bob.Jabber.ConnectToChat(room, b, DateTime.UtcNow.AddHours(-1)));
			// The room's presence, keyed by the room name, confirms that Bob has joined before
			// Alice posts.
			bob.Wait<PresenceEventArgs>(p => p.Phone == room && p.IsOnline);
			string id = alice.Jabber.SendGroupMessage(room, a, "hello group");
			var got = bob.Wait<ReceiveMesageEventArgs>(m => m.Type == "groupchat" && m.Id == id);
			Assert.Equal(new[] { a, room, "hello group" }, new[] { got.Owner, got.GroupChat, got.Text });

			Assert.True(alice.Jabber.SendGroupSubject(room, a, "Our group"));
			Assert.Equal(a, bob.Wait<ReceiveMesageEventArgs>(m => m.Type == "subject" && m.Text == "Our group").Owner);

			Assert.True(alice.Jabber.LeaveChat(room, a));
			bob.Wait<PresenceEventArgs>(p => p.Phone == room && !p.IsOnline);
		}

		[Fact]
		public void LoginWithStreamIdResumesTheSession()
		{
			string a = Registered();
			var first = new Phone(a).LogIn();
			// Drops the "enabled " prefix and keeps the stream id.
			string streamId = first.Wait<string>(e => e.StartsWith("enabled ")).Substring(8);
			Assert.NotEqual("", streamId);
			first.Wait<PresenceEventArgs>(p => p.Phone == a);
			int seen; // let the acknowledgements settle: the counts are then those the app would have kept
			do { seen = first.Handled; Thread.Sleep(500); } while (seen != first.Handled);

			var again = new Phone(a);
			// Hands over the first connection's stream id and stanza counts, so the new wrapper
			// resumes that stream; the "resumed" marker confirms it.
			Assert.True(again.Jabber.Reconnect(a, new List<string>(), "test phone", streamId, first.LastHandled, first.Handled));
			again.Wait<string>(e => e == "resumed");
			Assert.True(again.Jabber.IsAuthenticated);
			first.Jabber.CloseConnectionLogin();
			again.Jabber.CloseConnectionLogin();
		}
	}
}
