using System;
using System.Text.RegularExpressions;
using Gem.Rest;
using Xunit;

namespace Gem.Tests
{
	// The list jobs (issue 17) on the app through the launcher, against GemServer and Prosody from tests/run.sh. The screens
	// that only read share one signed-up phone whose phone book holds Bob (a GEM account) and Zed (not on GEM).
	public class ListsTests : IClassFixture<ListsTests.Gina>
	{
		/// <summary>
		/// This class fixture is created once and shared by every test in the class. Tests put the
		/// phone back on the dashboard so the next one starts from there.
		/// </summary>
		public sealed class Gina : IDisposable
		{
			public readonly AppPhone Phone = new AppPhone();
			public readonly string Account;

			public Gina()
			{
				// The contacts go into the phone book only after the home screen is up and before
				// sign-up, so they are there when signing up.
				Phone.WaitFor("#etPhoneNumberHome");
				Phone.Run("contact add Bob " + NewAccount());
				// This number has the same shape as an account number but is never signed up, so
				// Zed stays off GEM.
				Phone.Run("contact add Zed 1" + AppPhone.NewNumber());
				Account = Phone.SignUp(AppPhone.NewNumber(), "Gina");
				Phone.Run("tab 1");
				// The fixture is ready only once Bob shows among the contacts.
				Phone.WaitFor("#tvContactName \"Bob\"");
			}

			public void Dispose()
			{
				Phone.Dispose();
			}
		}

		readonly AppPhone gina;
		readonly string account;

		public ListsTests(Gina fixture)
		{
			gina = fixture.Phone;
			account = fixture.Account;
		}

		// A GEM account made on GemServer alone (no phone, no chat account).
		static string NewAccount(string nickname = "Bob")
		{
			string account = "1" + AppPhone.NewNumber(), raw;
			var sent = RestApiHelper.Instance.SendCode(account, "1", "1.0");
			// The guid from SendCode and the SMS code from AppPhone.SmsCode tie this sign-up to
			// that code request.
			RestApiHelper.Instance.SignUp(account, nickname, "test", "test-device", "1.0", AppPhone.SmsCode(account), sent.data.guid, out raw);
			return account;
		}

		// J7: the dashboard's four tabs; tab N shows its page.
		[Fact]
		public void DashboardTabsSwitch()
		{
			Assert.Contains("tabs: 0 \"Chats\", 1 \"Contacts\" (selected), 2 \"Games\", 3 \"Settings\"", gina.Run("tab 1"));
			Assert.Contains("#lvContacts", gina.Screen);
			Assert.Contains("#btnExit", gina.Run("tab 3"));
			Assert.Contains("#lvChats", gina.Run("tab 0"));
		}

		// J8: a peer's reply comes first in the chat list (with its name, text, time and unseen count), before an older
		// chat; a tap opens the chat.
		[Fact]
		public void ChatListShowsNewestChatFirst()
		{
			using (var bob = new AppPhone())
			using (var alice = new AppPhone())
			{
				string bobAccount = bob.SignUp(AppPhone.NewNumber(), "Bob");
				alice.WaitFor("#etPhoneNumberHome");
				alice.Run("contact add Cody " + NewAccount());
				alice.Run("contact add Bobby " + bobAccount);
				alice.SignUp(AppPhone.NewNumber(), "Alice");
				alice.Run("tab 1");
				alice.WaitFor("\"Cody\"");
				// Each entry is "contact list index, name". The index is the contact's row in
				// lvContacts.
				foreach (var to in new[] { "1 Cody", "0 Bobby" })
				{
					alice.Run("item lvContacts " + to.Split(' ')[0]);
					alice.Run("click btnSendMessage");
					alice.Send("hello " + to.Split(' ')[1]);
					alice.Run("back");
				}
				bob.WaitFor("\"hello Bobby\"");
				bob.Run("item lvChats 0");
				bob.Send("hi Alice");
				alice.Run("tab 0");
				// Bobby's chat is item 0 with the reply, an HH:mm time and one unseen message,
				// though Cody's chat was written to first.
				Assert.Matches("\\[0\\]\\s+TextView #tvContactName \"Bobby\"\\s+\\[0\\]\\s+TextView #tvLastMessage \"hi Alice\"\\s+\\[0\\]\\s+LinearLayout"
					+ "\\s+\\[0\\]\\s+TextView #tvDateTime \"\\d\\d:\\d\\d\"\\s+\\[0\\]\\s+TextView #tvUnseenMessages \"1\"", alice.WaitFor("\"hi Alice\""));
				Assert.Matches("\\[1\\]\\s+TextView #tvLastMessage \"hello Cody\"", alice.Screen);
				alice.Run("item lvChats 0");
				Assert.Contains("\"hi Alice\"", alice.WaitFor("== ChatActivity"));
			}
		}

		// J9: clearing a chat from the chat list's context menu empties it and its unseen count; its entry stays.
		[Fact]
		public void ClearChatKeepsItsEntry()
		{
			// Hal's phone is disposed before Gina clears the chat, so no new message can arrive
			// during the check.
			using (var hal = new AppPhone())
			{
				hal.Run("contact add Gina " + account);
				hal.SignUp(AppPhone.NewNumber(), "Hal");
				hal.Run("tab 1");
				hal.Run("item lvContacts " + AppPhone.Item(hal.WaitFor("\"Gina\""), "TextView #tvContactName \"Gina\""));
				hal.Run("click btnSendMessage");
				hal.Send("to be");
				hal.Send("cleared");
				gina.Run("tab 0");
				// Both messages from Hal are unseen, so the count is 2.
				Assert.Matches("\\[0\\]\\s+TextView #tvUnseenMessages \"2\"", gina.WaitFor("#tvLastMessage \"cleared\""));
			}
			Assert.Contains("0 \"Delete chat\"", gina.Run("contextmenu lvChats 0"));
			// After the chat is cleared, item 0 keeps its entry with an empty last message and a
			// hidden zero count.
			Assert.Matches("\\[0\\]\\s+TextView #tvLastMessage \"\"\\s+(\\[0\\].*\\s+)*\\[0\\]\\s+TextView #tvUnseenMessages \"0\" gone", gina.Run("menu 0"));
			Assert.DoesNotContain("cleared", gina.Run("item lvChats 0"));
			Assert.Contains("== ChatActivity", gina.Screen);
			// This returns to the dashboard for the next test that shares Gina's phone.
			gina.Run("back");
		}

		// J10, J52: the phone book merged with the GEM users GemServer's sync found: "GEM" shows Bob only, "all" both,
		// search by name; the add button opens the device's add-contact screen, and a GEM user added there shows on return.
		[Fact]
		public void ContactsFilterAndSearch()
		{
			gina.Run("tab 1");
			string gem = gina.Run("click filterGemBtn");
			Assert.Contains("#tvContactName \"Bob\"", gem);
			Assert.DoesNotContain("Zed", gem);
			Assert.Contains("#tvContactName \"Zed\"", gina.Run("click filterAllBtn"));
			Assert.Contains("#tvContactName \"Bob\"", gina.Screen);
			// "ze" matches Zed only.
			Assert.DoesNotContain("\"Bob\"", gina.Run("type etSearchContact ze"));
			Assert.Contains("#tvContactName \"Zed\"", gina.Screen);
			Assert.Contains("intent: com.android.contacts.action.SHOW_OR_CREATE_CONTACT", gina.Run("click btnAddContact"));
			// The contact is added while the add-contact screen is open; back returns to the list.
			gina.Run("contact add Eve " + NewAccount("Eve"));
			gina.Run("back");
			Assert.Contains("#tvContactName \"Eve\"", gina.Run("click filterAllBtn"));
			gina.Run("click filterGemBtn");
			// The GEM filter may need GemServer's sync before Eve shows, hence the wait.
			gina.WaitFor("#tvContactName \"Eve\"");
		}

		// J11: a GEM contact's details offer message (the chat) and group message (the members, the contact checked), also
		// for a contact whose second number is on GEM; a contact not on GEM offers the invitation (the referral screen).
		[Fact]
		public void ContactDetailsOfferChatOrInvitation()
		{
			gina.Run("tab 1");
			gina.Run("click btnAddContact");
			gina.Run("contact add Fay 1" + AppPhone.NewNumber());
			// Fay's second number is on GEM under the nickname Fiona; the first is not.
			gina.Run("contact add Fay " + NewAccount("Fiona"));
			gina.Run("back");
			gina.Run("click filterGemBtn");
			gina.WaitFor("#tvContactName \"Fay\"");
			string all = gina.Run("click filterAllBtn");
			// The GEM marker must be on the line right after Fay's name.
			Assert.Matches("#tvContactName \"Fay\"\\s+\\[\\d+\\]\\s+ImageView #ivMyGem\\r?\\n", all);
			string fay = gina.Run("item lvContacts " + AppPhone.Item(all, "TextView #tvContactName \"Fay\""));
			Assert.Contains("TextView \"Fay (Fiona)\"", fay);
			Assert.Contains("#btnSendInvitation gone", fay);
			gina.Run("back");
			string bob = gina.Run("item lvContacts 0");
			Assert.Contains("RelativeLayout #btnSendGroupMessage", bob);
			Assert.Contains("#btnSendInvitation gone", bob);
			Assert.Contains("== ChatActivity", gina.Run("click btnSendMessage"));
			Assert.Contains("TextView \"Bob\"", gina.Screen);
			gina.Run("back");
			gina.Run("item lvContacts 0");
			Assert.Contains("#checkBox \"\" checked", gina.Run("click btnSendGroupMessage"));
			Assert.Contains("#TxtName \"Bob\"", gina.Screen);
			gina.Run("back");
			// This reuses the row indices from the earlier "all" screen, so the list must not have
			// changed since.
			string zed = gina.Run("item lvContacts " + AppPhone.Item(all, "TextView #tvContactName \"Zed\""));
			Assert.Contains("#llGroupChat gone", zed);
			Assert.Contains("== ReferalActivity", gina.Run("click btnSendInvitation"));
			gina.Run("back");
		}

		// J44: settings' QR code shows the user's number and its code.
		[Fact]
		public void QRCodeShowsOwnNumber()
		{
			gina.Run("tab 3");
			Assert.Matches("#ivQRCode image=\\d+x\\d+ bitmap", gina.Run("click qr_code_button"));
			// The number is shown with a leading "+".
			Assert.Contains("#tvPhoneNumber \"+" + account + "\"", gina.Screen);
			gina.Run("back");
		}

		// J45: settings' about shows the app's name and version.
		[Fact]
		public void AboutShowsNameAndVersion()
		{
			gina.Run("tab 3");
			Assert.Contains("#tvAppName \"GEM\"", gina.Run("click aboutsection_btn"));
			Assert.Contains("#tvVersion \"1.0\"", gina.Screen);
			gina.Run("back");
		}

		// J46: the games tab shows its title.
		[Fact]
		public void GamesTabOpens()
		{
			Assert.Contains("#tvGamesTitle \"Games\"", gina.Run("tab 2"));
		}
	}
}
