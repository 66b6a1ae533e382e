using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using System.Threading;
using Gem.Jabber;
using Gem.SQLite;
using Gem.SQLite.BL;
using Xunit;

namespace Gem.Tests
{
	// Three signed-up phones for the chat tests: Alice has Bob and Carol in her phone book, Carol has Bob, Bob has nobody.
	public sealed class ChatPhones : IDisposable
	{
		/// <summary>
		/// The three phones start before the constructor runs; their sign-ups follow in order
		/// there.
		/// </summary>
		public readonly AppPhone Alice = new AppPhone(), Bob = new AppPhone(), Carol = new AppPhone();
		public readonly string AliceId, BobId, CarolId;

		public ChatPhones()
		{
			// Phone-book entries need the peer's account and go in before that phone signs up, so
			// Bob signs up first, then Carol, then Alice.
			BobId = Bob.SignUp(AppPhone.NewNumber(), "Bob");
			Carol.WaitFor("#etPhoneNumberHome");
			Carol.Run("contact add Bob " + BobId);
			CarolId = Carol.SignUp(AppPhone.NewNumber(), "Carol");
			Alice.WaitFor("#etPhoneNumberHome");
			Alice.Run("contact add Bob " + BobId);
			Alice.Run("contact add Carol " + CarolId);
			AliceId = Alice.SignUp(AppPhone.NewNumber(), "Alice");
		}

		public void Dispose()
		{
			Alice.Dispose();
			Bob.Dispose();
			Carol.Dispose();
		}
	}

	// The chat jobs (issue 18) on the app through the launcher, against GemServer and Prosody from tests/run.sh.
	public class ChatTests : IClassFixture<ChatPhones>
	{
		/// <summary>
		/// One ChatPhones is shared by every test here, so each test uses its own texts ("j13",
		/// "j16", ...) to tell its messages from earlier ones.
		/// </summary>
		readonly AppPhone alice, bob, carol;
		readonly string aliceId, bobId;

		public ChatTests(ChatPhones phones)
		{
			alice = phones.Alice;
			bob = phones.Bob;
			carol = phones.Carol;
			aliceId = phones.AliceId;
			bobId = phones.BobId;
		}

		/// <summary>
		/// Counts exact message rows with this text, to show a message is not doubled.
		/// </summary>
		static int Count(string screen, string text)
		{
			return Regex.Matches(screen, "#chatSmsText \"" + Regex.Escape(text) + "\"").Count;
		}

		// The delivery status shown under the message with this text, once it is status (at most 20 s).
		static void WaitStatus(AppPhone phone, string text, string status)
		{
			// Takes the item index N of the message row, then the status row with the same index.
			// For a message at [4], "[4] TextView #chatStatus \"Sent\"" gives "Sent"; "" means no
			// status yet.
			Func<string> shown = () => Regex.Match(phone.Screen, "\\[" + AppPhone.Item(phone.Screen, "TextView #chatSmsText \"" + text + "\"") + "\\]\\s+TextView #chatStatus \"([^\"]*)\"").Groups[1].Value;
			for (var end = DateTime.Now.AddSeconds(20); shown() != status && DateTime.Now < end; )
				phone.Run("wait 200");
			Assert.Equal(status, shown());
		}

		// Back to the dashboard (the app started again if back closed it).
		static void Home(AppPhone phone)
		{
			// Up to four backs; if they closed the app instead, it starts again on the same data.
			for (int i = 0; i < 4 && !phone.Screen.Contains("== DashboardActivity"); i++)
				phone.Run("back");
			if (!phone.Screen.Contains("== DashboardActivity"))
				phone.Restart();
			phone.WaitFor("== DashboardActivity");
		}

		// Contacts tab, filter GEM (once the "all" list has asked GemServer who is a GEM user), the contact's details.
		static string OpenContact(AppPhone phone, string name)
		{
			Home(phone);
			phone.Run("tab 1");
			phone.Run("click filterAllBtn");
			string line = "TextView #tvContactName \"" + name + "\"";
			// filterGemBtn is clicked again until the contact is listed, since GEM users are known
			// only once GemServer has answered.
			for (var end = DateTime.Now.AddSeconds(20); !phone.Run("click filterGemBtn").Contains(line) && DateTime.Now < end; )
				phone.Run("wait 200");
			return phone.Run("item lvContacts " + AppPhone.Item(phone.Screen, line));
		}

		internal static string OpenChat(AppPhone phone, string name)
		{
			OpenContact(phone, name);
			phone.Run("click btnSendMessage");
			return phone.WaitFor("== ChatActivity");
		}

		// The chat whose last message is text, from the chat list.
		static string OpenFromList(AppPhone phone, string text)
		{
			Home(phone);
			phone.Run("tab 0");
			string line = "TextView #tvLastMessage \"" + text + "\"";
			// The index is read only once the line is on the screen.
			phone.Run("item lvChats " + AppPhone.Item(phone.WaitFor(line), line));
			return phone.WaitFor("== ChatActivity");
		}

		// J12, J13, J15, J48: an empty text opens the voice panel; a text shows at once and is delivered; the peer gets
		// it in the chat list with a notification, then in the open chat.
		[Fact]
		public void TextReachesThePeer()
		{
			Assert.DoesNotContain("#tvHoldAndTalk", OpenChat(alice, "Bob"));
			// With an empty field the send button opens the voice panel instead of sending.
			Assert.Contains("#tvHoldAndTalk", alice.Run("click ivSendMessage"));
			// Bob waits on the dashboard, so the message reaches his chat list rather than an open
			// chat.
			Home(bob);
			Assert.Contains("#chatSmsText \"j13 hello\"", alice.Send("j13 hello"));
			bob.WaitFor("\" \"j13 hello\"");
			Assert.Contains("#chatSmsText \"j13 hello\"", OpenFromList(bob, "j13 hello"));
			WaitStatus(alice, "j13 hello", "Delivered");
			alice.Send("j13 again");
			bob.WaitFor("#chatSmsText \"j13 again\"");
			Home(alice);
			Assert.Contains("#tvLastMessage \"j13 again\"", alice.Run("tab 0"));
		}

		// J16: while one types, the other's open chat shows the typing indicator.
		[Fact]
		public void TypingShowsOnThePeer()
		{
			OpenChat(alice, "Bob");
			alice.Send("j16 hi");
			// With nobody typing, the indicator is there but gone.
			Assert.Contains("#tvComposing \"typing...\" gone", OpenFromList(bob, "j16 hi"));
			// Six seconds pass before typing, so an indicator Bob shows comes from the typing that
			// follows.
			alice.Run("wait 6000");
			alice.Run("type etMessage j16 typing");
			// The line must end after the text, that is, without "gone".
			bob.WaitFor("#tvComposing \"typing...\"\n");
		}

		// J30 in the text field: backspace after a smiley code inside the text removes the code and keeps the rest.
		[Fact]
		public void BackspaceRemovesASmileyCodeInsideTheText()
		{
			OpenChat(alice, "Bob");
			alice.Run("click ivOpenSmileTab");
			alice.Run("type etMessage j30 (smile) end");
			// Position 11 is just after "(smile)": "j30 " is 4 characters and "(smile)" 7.
			// Removing the code leaves the two spaces.
			alice.Run("cursor etMessage 11");
			Assert.Contains("#etMessage \"j30  end\"", alice.Run("click llBackspace"));
		}

		// J17: a text sent with the 5-second timer shows on both phones, then disappears from both.
		[Fact]
		public void SelfDestructingTextDisappears()
		{
			OpenChat(alice, "Bob");
			alice.Send("j17 open");
			OpenFromList(bob, "j17 open");
			// A click on the field's right end opens the timer list. Item 0 is the 5-second timer;
			// the next test picks item 1.
			Assert.Contains("\"5 seconds\"", alice.Run("click etMessage right"));
			alice.Run("item listView 0");
			Assert.Contains("\"j17 secret\"", alice.Send("j17 secret"));
			bob.WaitFor("\"j17 secret\"");
			// 15 s leaves room for the 5 s timer plus delivery.
			alice.WaitGone("\"j17 secret\"", 15000);
			bob.WaitGone("\"j17 secret\"", 15000);
		}

		// J17: a text sent with the 10-second timer goes 10 s after sending, also from the chat opened again meanwhile; a
		// secured text that comes without a timer (here from Bob's other device) stays for the default time.
		[Fact]
		public void SelfDestructingTextKeepsItsTime()
		{
			OpenChat(alice, "Bob");
			alice.Run("click etMessage right");
			alice.Run("item listView 1");
			var sent = DateTime.Now;
			alice.Send("j17 ten seconds");
			// A second login as Bob, on another resource, sends a Secured message with an empty
			// Par1, so it carries no timer.
			var bobElsewhere = new JabberWrapper();
			var signedIn = new ManualResetEventSlim();
			bobElsewhere.Authenticated += (s, e) => signedIn.Set();
			bobElsewhere.Reconnect(bobId, new List<string> { aliceId }, "j17 other device");
			Assert.True(signedIn.Wait(10000));
			bobElsewhere.SendMessage(aliceId, MessageUtil.Encode(new MessageClass { Type = Enums.MessageType.Secured, Body = "j17 no timer", Par1 = "" }));
			alice.WaitFor("\"j17 no timer\"");
			// Still shown a second later, so it does not go with the 10 s timer of the earlier
			// message.
			Assert.Contains("\"j17 no timer\"", alice.Run("wait 1000"));
			bobElsewhere.CloseConnectionLogin();
			Home(alice);
			// Leaves the chat until 5 s after sending, then reopens it. Math.Max keeps the wait
			// from going below zero if 5 s have already passed.
			alice.Run("wait " + Math.Max(0, (int)(sent.AddSeconds(5) - DateTime.Now).TotalMilliseconds));
			OpenChat(alice, "Bob");
			// The limit runs to 13 s after sending: the 10 s timer plus 3 s for delivery and
			// polling.
			alice.WaitGone("\"j17 ten seconds\"", (int)(sent.AddSeconds(13) - DateTime.Now).TotalMilliseconds);
		}

		// J18: a pull with nothing older keeps one date row for today's messages; a reopened chat shows its newest ten
		// messages; pulling down loads the older ones.
		[Fact]
		public void HistoryLoadsOlderMessages()
		{
			OpenChat(alice, "Carol");
			for (int i = 1; i <= 12; i++)
				alice.Send("j18 m" + i);
			// Pulling with nothing older to load must not add a second "Today" row, which the next
			// send shows.
			alice.Run("click swipe_refresh_layout");
			Assert.Single(Regex.Matches(alice.Send("j18 m13"), "#chatDate \"Today\""));
			// The reopened chat holds 13 messages and shows the newest ten (m4 to m13), so m12 is
			// there and m2 is not.
			string screen = OpenChat(alice, "Carol");
			Assert.Contains("\"j18 m12\"", screen);
			Assert.DoesNotContain("\"j18 m2\"", screen);
			alice.Run("click swipe_refresh_layout");
			alice.WaitFor("\"j18 m2\"");
		}

		// J19: messages that came while the chat was closed are counted unseen. Scrolled up to older ones, a new message
		// shows the "New messages" banner; its tap shows the last rows, hides it and marks the messages seen (the row
		// marking the first unseen one goes).
		[Fact]
		public void ReadingClearsTheUnseenCount()
		{
			// Bob stays on the dashboard, so these messages come while his chat is closed.
			Home(bob);
			OpenChat(alice, "Bob");
			for (int i = 1; i <= 9; i++)
				alice.Send("j19 m" + i);
			// unseenMark is the id-less "New messages" row above the first unseen message, not the
			// #tvNewMessages banner.
			string line = "#tvLastMessage \"j19 m9\"", unseenMark = "\\] TextView \"New messages\"\n";
			int n = AppPhone.Item(bob.WaitFor(line), "TextView " + line);
			// The unseen count is the item with the same index as the chat's last-message row, and
			// is at least 1.
			Assert.Matches("\\[" + n + "\\]\\s+TextView #tvUnseenMessages \"[1-9]\\d*\"\n", bob.Screen);
			Assert.Equal(1, Count(OpenFromList(bob, "j19 m9"), "j19 m1"));
			// Scrolling to the top puts the next message out of view, which is when the banner
			// shows.
			bob.Run("scroll lvChat 0");
			alice.Send("j19 new");
			Assert.Matches(unseenMark, bob.WaitFor("#tvNewMessages \"New messages\"\n"));
			var rows = Regex.Match(bob.Run("click tvNewMessages"), "#lvChat rows (\\d+)-(\\d+) of (\\d+)").Groups;
			Assert.Contains("#tvNewMessages \"New messages\" gone", bob.Screen);
			// Rows are counted from 0, so a view scrolled to the end shows e.g. rows 5-14 of 15.
			Assert.Equal(int.Parse(rows[3].Value) - 1, int.Parse(rows[2].Value));
			Assert.InRange(AppPhone.Item(bob.Screen, "TextView #chatSmsText \"j19 new\""), int.Parse(rows[1].Value), int.Parse(rows[2].Value));
			// Once seen, the marking row goes within 2.5 s.
			Assert.DoesNotMatch(unseenMark, bob.Run("wait 2500"));
			Home(bob);
			n = AppPhone.Item(bob.Run("tab 0"), "TextView " + line.Replace("m9", "new"));
			Assert.Matches("\\[" + n + "\\]\\s+TextView #tvUnseenMessages \"0\" gone", bob.Screen);
		}

		// J32: a long press copies a message to the clipboard, or deletes it for good.
		[Fact]
		public void LongPressCopiesAndDeletes()
		{
			OpenChat(alice, "Bob");
			alice.Send("j32 copy");
			alice.Send("j32 delete");
			alice.Run("longitem lvChat " + AppPhone.Item(alice.Screen, "TextView #chatSmsText \"j32 copy\""));
			Assert.Contains("clipboard: \"j32 copy\"", alice.Run("dialog positive"));
			alice.Run("longitem lvChat " + AppPhone.Item(alice.Screen, "TextView #chatSmsText \"j32 delete\""));
			// In the long-press dialog, positive copies, negative deletes and neutral forwards.
			Assert.DoesNotContain("\"j32 delete\"", alice.Run("dialog negative"));
			// Opening the chat again shows the delete reached storage.
			string screen = OpenChat(alice, "Bob");
			Assert.Contains("\"j32 copy\"", screen);
			Assert.DoesNotContain("\"j32 delete\"", screen);
		}

		// J33: forward picks another contact, whose chat opens and sends the message there.
		[Fact]
		public void ForwardSendsToAnotherChat()
		{
			OpenChat(alice, "Bob");
			alice.Send("j33 forward me");
			alice.Run("longitem lvChat " + AppPhone.Item(alice.Screen, "TextView #chatSmsText \"j33 forward me\""));
			alice.Run("dialog neutral");
			string screen = alice.Run("click filterContacts");
			alice.Run("item roster " + AppPhone.Item(screen, "TextView #tvContactName \"Carol\""));
			Assert.Contains("\"j33 forward me\"", alice.WaitFor("== ChatActivity"));
			Assert.Contains("\"j33 forward me\"", OpenFromList(carol, "j33 forward me"));
		}

		// J34: a message from someone not in the phone book: the chat offers to add the sender, which adds them.
		[Fact]
		public void UnknownSenderCanBeAdded()
		{
			OpenChat(alice, "Bob");
			alice.Send("j34 who am i");
			OpenFromList(bob, "j34 who am i");
			// Bob's phone book is empty, so Alice's chat offers to add her.
			bob.WaitFor("menu: add \"Add contact\",");
			Assert.Contains("intent: com.android.contacts.action.SHOW_OR_CREATE_CONTACT", bob.Run("menu add"));
			Home(bob);
			bob.Run("tab 1");
			Assert.Contains("#tvContactName \"Alice\"", bob.Run("click filterAllBtn"));
		}

		// J35 on a new 1:1 chat: its settings saved after the first message, the chat stays open.
		[Fact]
		public void NewChatSettingsAreSaved()
		{
			OpenChat(carol, "Bob");
			carol.Send("j35 first");
			carol.Run("menu settings");
			// Saving the settings of a new 1:1 chat leaves the chat open.
			carol.Run("menu chatSave");
			Assert.Contains("== ChatActivity", carol.Run("wait 500"));
		}

		// J14 (with J42's group creation): each member's phone shows each group message once.
		[Fact]
		public void GroupMessagesReachEveryMember()
		{
			OpenContact(alice, "Bob");
			string screen = alice.Run("click btnSendGroupMessage");
			alice.Run("item lvContacts " + AppPhone.Item(screen, "TextView #TxtName \"Carol\""));
			alice.Run("menu done");
			alice.Run("type etName Team 14");
			alice.Run("dialog positive");
			// Creating a group talks to GemServer and the room, so it gets 30 s.
			alice.WaitFor("== ChatActivity", 30000);
			alice.Send("j14 hi all");
			Assert.Equal(1, Count(OpenFromList(bob, "j14 hi all"), "j14 hi all"));
			Assert.Equal(1, Count(OpenFromList(carol, "j14 hi all"), "j14 hi all"));
			carol.Send("j14 from carol");
			Assert.Equal(1, Count(alice.WaitFor("\"j14 from carol\""), "j14 from carol"));
			// Carol's reply must not bring Alice's own message back a second time.
			Assert.Equal(1, Count(alice.Screen, "j14 hi all"));
			Assert.Equal(1, Count(bob.WaitFor("\"j14 from carol\""), "j14 from carol"));
		}

		// J54: a text sent while the phone is offline waits as sending, the peer has nothing; online again, it goes.
		[Fact]
		public void TextSentOfflineGoesWhenOnline()
		{
			Home(bob);
			OpenChat(alice, "Bob");
			alice.Run("offline");
			// The pause lets the app take in that it is offline before the send.
			alice.Run("wait 500");
			alice.Send("j54 offline");
			// An empty status means the message is still waiting to go.
			WaitStatus(alice, "j54 offline", "");
			Assert.DoesNotContain("j54 offline", bob.Run("wait 2000"));
			alice.Run("online");
			WaitStatus(alice, "j54 offline", "Delivered");
			bob.WaitFor("#tvLastMessage \"j54 offline\"");
		}

		// J51: messages sent to a phone that was off arrive when it starts again.
		[Fact]
		public void MessagesToAPhoneThatWasOffArrive()
		{
			Home(bob);
			bob.Run("quit");
			OpenChat(alice, "Bob");
			alice.Send("j51 while off");
			// "Sent" rather than "Delivered", since Bob's phone is off.
			WaitStatus(alice, "j51 while off", "Sent");
			bob.Restart();
			Home(bob);
			Assert.Contains("\"j51 while off\"", OpenFromList(bob, "j51 while off"));
		}
	}
}
