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
		public sealed class Gina : IDisposable
		{
			public readonly AppPhone Phone = new AppPhone();
			public readonly string Account;

			public Gina()
			{
				Phone.WaitFor("#etPhoneNumberHome");
				Phone.Run("contact add Bob " + NewAccount());
				Phone.Run("contact add Zed 1" + AppPhone.NewNumber());
				Account = Phone.SignUp(AppPhone.NewNumber(), "Gina");
				Phone.Run("tab 1");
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
		static string NewAccount()
		{
			string account = "1" + AppPhone.NewNumber(), raw;
			var sent = RestApiHelper.Instance.SendCode(account, "1", "1.0");
			RestApiHelper.Instance.SingUp(account, "Bob", "test", "test-device", "1.0", AppPhone.SmsCode(account), sent.data.guid, out raw);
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
				Assert.Matches("\\[0\\]\\s+TextView #tvContactName \"Bobby\"\\s+\\[0\\]\\s+TextView #tvLastMessage \"hi Alice\"\\s+\\[0\\]\\s+LinearLayout"
					+ "\\s+\\[0\\]\\s+TextView #tvDateTime \"\\d\\d:\\d\\d\"\\s+\\[0\\]\\s+TextView #tvUnseenMessages \"1\"", alice.WaitFor("\"hi Alice\""));
				Assert.Matches("\\[1\\]\\s+TextView #tvLastMessage \"hello Cody\"", alice.Screen);
				alice.Run("item lvChats 0");
				Assert.Contains("\"hi Alice\"", alice.WaitFor("== ChatActivity"));
			}
		}

		// J9: clearing a chat from the chat list's context menu empties it; its entry stays.
		[Fact]
		public void ClearChatKeepsItsEntry()
		{
			gina.Run("tab 1");
			gina.Run("click filterGemBtn");
			gina.Run("item lvContacts 0");
			gina.Run("click btnSendMessage");
			gina.Send("to be cleared");
			gina.Run("back");
			gina.Run("tab 0");
			Assert.Contains("\"to be cleared\"", gina.WaitFor("#tvContactName \"Bob\""));
			Assert.Contains("0 \"Delete chat\"", gina.Run("contextmenu lvChats 0"));
			Assert.Contains("#tvLastMessage \"\"", gina.Run("menu 0"));
			Assert.Contains("#tvContactName \"Bob\"", gina.Screen);
			Assert.DoesNotContain("to be cleared", gina.Run("item lvChats 0"));
			Assert.Contains("== ChatActivity", gina.Screen);
			gina.Run("back");
		}

		// J10, J52: the phone book merged with the GEM users GemServer's sync found: "GEM" shows Bob only, "all" both,
		// search by name; the add button opens the device's add-contact screen.
		[Fact]
		public void ContactsFilterAndSearch()
		{
			gina.Run("tab 1");
			string gem = gina.Run("click filterGemBtn");
			Assert.Contains("#tvContactName \"Bob\"", gem);
			Assert.DoesNotContain("Zed", gem);
			Assert.Contains("#tvContactName \"Zed\"", gina.Run("click filterAllBtn"));
			Assert.Contains("#tvContactName \"Bob\"", gina.Screen);
			Assert.DoesNotContain("\"Bob\"", gina.Run("type etSearchContact ze"));
			Assert.Contains("#tvContactName \"Zed\"", gina.Screen);
			Assert.Contains("intent: com.android.contacts.action.SHOW_OR_CREATE_CONTACT", gina.Run("click btnAddContact"));
		}

		// J11: a GEM contact's details offer message (the chat) and group message (the members, the contact checked); a
		// contact not on GEM offers the invitation (the referral screen).
		[Fact]
		public void ContactDetailsOfferChatOrInvitation()
		{
			gina.Run("tab 1");
			gina.Run("click filterAllBtn");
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
			string zed = gina.Run("item lvContacts 1");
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
