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

		static int Item(string screen, string line)
		{
			return int.Parse(Regex.Match(screen, "\\[(\\d+)\\]\\s+" + Regex.Escape(line)).Groups[1].Value);
		}

		static void Home(AppPhone phone)
		{
			for (int i = 0; i < 4 && !phone.Screen.Contains("== DashboardActivity"); i++)
				phone.Run("back");
			phone.WaitFor("== DashboardActivity");
		}

		// The account's group chat with this name on GemServer (null if it is in none).
		static GroupChat ServerChat(string account, string name)
		{
			var token = RestApiHelper.Instance.SingIn(account, "test", "test-device", "1.0").data.token;
			return RestApiHelper.Instance.GetMyGroupChats(token, "1.0").data.chats.FirstOrDefault(x => x.name == name);
		}

		// Alice's new group with these members (her phone-book names), from the first one's contact details; its chat open.
		string NewGroup(string name, params string[] members)
		{
			Home(alice);
			alice.Run("tab 1");
			alice.Run("click filterAllBtn");
			string line = "TextView #tvContactName \"" + members[0] + "\"";
			for (var end = DateTime.Now.AddSeconds(20); !alice.Run("click filterGemBtn").Contains(line) && DateTime.Now < end; )
				alice.Run("wait 200");
			alice.Run("item lvContacts " + Item(alice.Screen, line));
			string screen = alice.Run("click btnSendGroupMessage");
			foreach (var member in members.Skip(1))
				alice.Run("item lvContacts " + Item(screen, "TextView #TxtName \"" + member + "\""));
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
			phone.Run("item lvChats " + Item(phone.WaitFor(line), line));
			return phone.WaitFor("== ChatActivity");
		}

		static string Send(AppPhone phone, string text)
		{
			phone.Run("type etMessage " + text);
			return phone.Run("click ivSendMessage");
		}

		// J42: a group made from contact details is on GemServer with its members, and on each member's chat list.
		[Fact]
		public void CreateGroupReachesMembers()
		{
			Assert.Contains("TextView \"Bob, Carol, Alice\"", NewGroup("G42", "Bob", "Carol"));
			Assert.Contains("\"G42\"", OpenFromList(bob, "G42"));
			Home(carol);
			carol.Run("tab 0");
			carol.WaitFor("#tvContactName \"G42\"");
			var members = ServerChat(carolId, "G42").participants.Select(x => x.phone).ToList();
			Assert.Equal(3, members.Count);
			Assert.Contains(bobId, members);
		}

		// J35: a group's settings list its members with their nicknames and online state; a 1:1 chat's have no group rows.
		[Fact]
		public void SettingsShowMembers()
		{
			NewGroup("G35", "Bob", "Carol");
			alice.Run("menu settings");
			Assert.Contains("#tvParticipants \"Participants   (3)\"", alice.WaitFor("#tvNickName \"Carol\""));
			foreach (var member in new[] { "Alice", "Bob", "Carol" })
				Assert.Contains("#ivStatus image=status_online_on\n      TextView #tvNickName \"" + member + "\"", alice.WaitFor("status_online_on\n      TextView #tvNickName \"" + member + "\""));
			Home(alice);
			alice.Run("tab 1");
			alice.Run("item lvContacts " + Item(alice.Run("click filterGemBtn"), "TextView #tvContactName \"Bob\""));
			alice.Run("click btnSendMessage");
			Send(alice, "j35 hi");
			string screen = alice.Run("menu settings");
			Assert.Contains("#llChatName gone", screen);
			Assert.Contains("#llLeaveAndDelete gone", screen);
		}
	}
}
