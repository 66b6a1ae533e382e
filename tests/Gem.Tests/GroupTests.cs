using System;
using System.Linq;
using System.Text.RegularExpressions;
using Gem.Rest;
using Xunit;

namespace Gem.Tests
{
	// The group and chat-settings jobs (issue 20) on the app through the launcher, against GemServer and Prosody from
	// tests/run.sh: Alice (Bob and Carol in her phone book) makes a group per test.
	public class GroupTests : IClassFixture<ChatPhones>
	{
		/// <summary>
		/// IClassFixture is per class, so these phones and accounts are new, not the ones ChatTests
		/// uses.
		/// </summary>
		readonly AppPhone alice, bob, carol;
		readonly string bobId, carolId;

		public GroupTests(ChatPhones phones)
		{
			alice = phones.Alice;
			bob = phones.Bob;
			carol = phones.Carol;
			bobId = phones.BobId;
			carolId = phones.CarolId;
		}

		/// <summary>
		/// Unlike the ChatTests version, this one does not restart the app if back closes it.
		/// </summary>
		static void Home(AppPhone phone)
		{
			for (int i = 0; i < 4 && !phone.Screen.Contains("== DashboardActivity"); i++)
				phone.Run("back");
			phone.WaitFor("== DashboardActivity");
		}

		// The account's group chat with this name on GemServer (null if it is in none).
		static GroupChat ServerChat(string account, string name)
		{
			// Each call signs in again and uses a new token.
			var token = RestApiHelper.Instance.SignIn(account, "test", "test-device", "1.0").data.token;
			// FirstOrDefault gives null when the account is in no group of this name.
			return RestApiHelper.Instance.GetMyGroupChats(token, "1.0").data.chats.FirstOrDefault(x => x.name == name);
		}

		// Alice's new group with these members (her phone-book names), from the first one's contact details; its chat open.
		string NewGroup(string name, params string[] members)
		{
			Home(alice);
			alice.Run("tab 1");
			alice.Run("click filterAllBtn");
			string line = "TextView #tvContactName \"" + members[0] + "\"";
			// As in ChatTests, filterGemBtn is clicked again until GemServer has marked the
			// contact a GEM user.
			for (var end = DateTime.Now.AddSeconds(20); !alice.Run("click filterGemBtn").Contains(line) && DateTime.Now < end; )
				alice.Run("wait 200");
			alice.Run("item lvContacts " + AppPhone.Item(alice.Screen, line));
			string screen = alice.Run("click btnSendGroupMessage");
			foreach (var member in members.Skip(1))
				alice.Run("item lvContacts " + AppPhone.Item(screen, "TextView #TxtName \"" + member + "\""));
			alice.Run("menu done");
			alice.Run("type etName " + name);
			alice.Run("dialog positive");
			return alice.WaitFor("== ChatActivity", 30000);
		}

		// The group's chat from the phone's chat list, once it is there.
		static string OpenFromList(AppPhone phone, string name)
		{
			Home(phone);
			string line = "TextView #tvContactName \"" + name + "\"";
			phone.Run("tab 0");
			phone.Run("item lvChats " + AppPhone.Item(phone.WaitFor(line), line));
			return phone.WaitFor("== ChatActivity");
		}

		// J42: a group made from contact details is on GemServer with its members, and on each member's chat list.
		[Fact]
		public void CreateGroupReachesMembers()
		{
			// The title lists the members with Alice, the creator, last.
			Assert.Contains("TextView \"Bob, Carol, Alice\"", NewGroup("G42", "Bob", "Carol"));
			Assert.Contains("\"G42\"", OpenFromList(bob, "G42"));
			Home(carol);
			carol.Run("tab 0");
			carol.WaitFor("#tvContactName \"G42\"");
			var members = ServerChat(carolId, "G42").participants.Select(x => x.phone).ToList();
			// Three members: Bob, Carol and Alice.
			Assert.Equal(3, members.Count);
			Assert.Contains(bobId, members);
		}

		// J35: a group's settings list its members with their nicknames and online state, also offline; a 1:1 chat's have no
		// group rows.
		[Fact]
		public void SettingsShowMembers()
		{
			NewGroup("G35", "Bob", "Carol");
			alice.Run("menu settings");
			Assert.Contains("#tvParticipants \"Participants   (3)\"", alice.WaitFor("#tvNickName \"Carol\""));
			foreach (var member in new[] { "Alice", "Bob", "Carol" })
				Assert.Contains("#ivStatus image=status_online_on\n      TextView #tvNickName \"" + member + "\"", alice.WaitFor("status_online_on\n      TextView #tvNickName \"" + member + "\""));
			alice.Run("back");
			alice.Run("offline");
			// Taken offline, so the list comes from members stored on the phone.
			string offline = alice.Run("menu settings"); // offline, the members known on the phone
			alice.Run("online");
			Assert.Contains("#tvParticipants \"Participants   (3)\"", offline);
			Assert.Contains("#tvNickName \"Bob\"", offline);
			Home(alice);
			alice.Run("tab 1");
			alice.Run("item lvContacts " + AppPhone.Item(alice.Run("click filterGemBtn"), "TextView #tvContactName \"Bob\""));
			alice.Run("click btnSendMessage");
			alice.Send("j35 hi");
			string screen = alice.Run("menu settings");
			// A 1:1 chat hides the name and leave rows.
			Assert.Contains("#llChatName gone", screen);
			Assert.Contains("#llLeaveAndDelete gone", screen);
		}

		// J36: a member's new name (the dialog shows the old one) reaches GemServer, the chat's title and the other members' lists.
		[Fact]
		public void RenameReachesMembers()
		{
			NewGroup("G36", "Bob");
			OpenFromList(bob, "G36");
			bob.Run("menu settings");
			// The rename dialog starts with the current name.
			Assert.Contains("#etName \"G36\"", bob.Run("click llChatName"));
			bob.Run("type etName G36 renamed");
			bob.Run("dialog positive");
			Assert.Contains("TextView \"G36 renamed\"", bob.Run("menu chatSave"));
			Assert.Contains("TextView \"G36 renamed\"", OpenFromList(alice, "G36 renamed"));
			Assert.NotNull(ServerChat(bobId, "G36 renamed"));
		}

		// J37: the picked background is kept for the chat and shown in its settings.
		[Fact]
		public void BackgroundIsKept()
		{
			NewGroup("G37", "Bob");
			alice.Run("menu settings");
			alice.Run("click llChatBackground");
			// Item 2 is the third background, saved as chat_background_3.
			Assert.Contains("#ivBackground image=30x30 bitmap", alice.Run("item gvBackgrounds 2"));
			alice.Run("menu chatSave");
			Assert.Contains("#ivBackground image=chat_background_3", alice.Run("menu settings"));
		}

		// J38: a member added from the settings (current members not offered) is on GemServer and gets the group.
		[Fact]
		public void AddedMemberGetsTheGroup()
		{
			NewGroup("G38", "Bob");
			alice.Run("menu settings");
			alice.WaitFor("#tvNickName \"Bob\"");
			// Bob, already a member, is not offered.
			Assert.DoesNotContain("\"Bob\"", alice.Run("click llAddParticipants"));
			alice.Run("item lvContacts " + AppPhone.Item(alice.Screen, "TextView #TxtName \"Carol\""));
			Assert.Contains("\"Participants   (3)\"", alice.Run("menu done"));
			Assert.Contains("TextView \"Alice, Bob, Carol\"", alice.Run("menu chatSave"));
			OpenFromList(carol, "G38");
			Assert.NotNull(ServerChat(carolId, "G38"));
		}

		// J39: a muted group's message comes in without a notification.
		[Fact]
		public void MutedGroupRaisesNoNotification()
		{
			NewGroup("G39", "Bob");
			OpenFromList(bob, "G39");
			bob.Run("menu settings");
			// After the click, the checkbox line ends right after its label.
			Assert.Contains("#cbNotifications \"Notifications\"\n", bob.Run("click cbNotifications"));
			bob.Run("menu chatSave");
			Home(bob);
			alice.Send("j39 quiet");
			string seen = "";
			// Every screen is kept, so a notification on any of them is caught, not just on the
			// last.
			for (var end = DateTime.Now.AddSeconds(20); !seen.Contains("\"j39 quiet\"") && DateTime.Now < end; )
				seen += bob.Run("wait 200");
			Assert.Contains("#tvLastMessage \"j39 quiet\"", seen + bob.Run("wait 1000"));
			Assert.DoesNotContain("notification", seen + bob.Screen);
		}

		// J40: clearing the history from the settings empties the chat, also when it opens again.
		[Fact]
		public void ClearHistoryEmptiesTheChat()
		{
			NewGroup("G40", "Bob");
			Assert.Contains("\"j40 gone\"", alice.Send("j40 gone"));
			alice.Run("menu settings");
			Assert.DoesNotContain("j40 gone", alice.Run("click llCleanHistory"));
			Assert.DoesNotContain("j40 gone", OpenFromList(alice, "G40"));
		}

		// J41: a member who leaves loses the group (from the list, GemServer and the room: later messages miss them).
		[Fact]
		public void LeaveDeletesTheGroup()
		{
			NewGroup("G41", "Bob", "Carol");
			OpenFromList(bob, "G41");
			bob.Run("menu settings");
			bob.WaitFor("#tvNickName \"Carol\"");
			bob.Run("click llLeaveAndDelete");
			// Leaving returns to the dashboard, with G41 gone from the list.
			Assert.DoesNotContain("\"G41\"", bob.WaitFor("== DashboardActivity"));
			Assert.Null(ServerChat(bobId, "G41"));
			Assert.NotNull(ServerChat(carolId, "G41"));
			alice.Send("j41 after");
			OpenFromList(carol, "G41");
			carol.WaitFor("\"j41 after\"");
			// Alice's later message brings nothing of G41 back to Bob.
			Assert.DoesNotContain("G41", bob.Run("wait 1000"));
		}
	}
}
