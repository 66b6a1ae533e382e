using System;
using System.IO;
using System.Linq;
using Gem.Rest;
using Xunit;

namespace Gem.Tests
{
	// The referral jobs (issue 21) on the app through the launcher, against GemServer and Prosody from tests/run.sh.
	public class ReferralTests
	{
		static readonly RestApiHelper api = RestApiHelper.Instance;

		// J43 from settings: a friend from the phone book gets the edited invitation text, a typed number is added
		// too, its SMS is sent again and it is rejected (gone on GemServer); the friend signs up and shows as joined,
		// without the SMS and reject buttons.
		[Fact]
		public void InviteFriendsFromSettings()
		{
			// Both numbers are in account form, with a leading "1", and neither has signed up.
			string friend = "1" + AppPhone.NewNumber(), other = "1" + AppPhone.NewNumber();
			using (var phone = new AppPhone())
			{
				phone.Run("contact add Zed " + friend);
				string me = phone.SignUp(AppPhone.NewNumber(), "Gina");
				phone.Run("tab 3");
				phone.Run("click referal_button");
				phone.WaitFor("\"Pending (0)\"");
				phone.Run("menu plus");
				phone.Run("item listView 0");
				phone.Run("type etName Join me!");
				phone.Run("dialog positive");
				phone.Run("item listView 1");
				// %2B is the URL-encoded "+" before the number.
				Assert.Contains("intent: android.intent.action.SENDTO smsto:%2B" + friend + " sms_body=\"Join me!\"", phone.Run("item lvContacts 0"));
				phone.Run("back");
				phone.Run("menu plus");
				phone.Run("item listView 2");
				phone.Run("type etName " + other);
				// The typed number joins the phone-book friend, so two are pending.
				Assert.Contains("\"Pending (2)\"", phone.Run("dialog positive"));
				Assert.Contains("smsto:%2B" + other + " sms_body=\"Join me!\"", phone.Run("click smsButton"));
				phone.Run("back");
				phone.Run("click rejectButton");
				Assert.Contains("\"Pending (1)\"", phone.Run("dialog positive"));
				// After the reject, only the friend is left on GemServer.
				Assert.Equal(new[] { friend }, api.GetReferals(me).Result.Select(r => r.phone));
				using (var second = new AppPhone())
					Assert.Equal(friend, second.SignUp(friend.Substring(1), "Zed"));
				phone.Run("back");
				phone.Run("click referal_button");
				Assert.Contains("#Nickname \"Zed\"", phone.WaitFor("\"Connected (1)\""));
				Assert.Contains("\"Pending (0)\"", phone.Screen);
				Assert.Matches("#smsButton gone\n.*#rejectButton gone", phone.Screen); // a joined friend has no invitation buttons
			}
		}

		// J43 from a non-GEM contact's details: one of its numbers is picked and invited; GemServer's other answers:
		// already invited, wrong number.
		[Fact]
		public void InviteFromContactDetails()
		{
			string number = "1" + AppPhone.NewNumber();
			using (var phone = new AppPhone())
			{
				// The contact has two numbers; item 1 in the chooser picks the second.
				phone.Run("contact add Ivy 15551230000");
				phone.Run("contact add Ivy " + number);
				phone.SignUp(AppPhone.NewNumber(), "Hugo");
				phone.Run("tab 1");
				phone.Run("click filterAllBtn");
				phone.Run("item lvContacts 0");
				phone.Run("click btnSendInvitation");
				phone.WaitFor("dialog \"Choose referral\"");
				Assert.Contains("smsto:%2B" + number + " sms_body=\"Join me on GEM", phone.Run("item listView 1"));
				Assert.Contains("#Nickname \"Ivy\"", phone.Screen);
				Assert.Contains("#Phone \"" + number + "\"", phone.Screen);
				phone.Run("back");
				phone.Run("menu plus");
				phone.Run("item listView 2");
				phone.Run("type etName " + number);
				Assert.Contains("toast: \"This referral already exists\"", phone.Run("dialog positive"));
				phone.Run("menu plus");
				phone.Run("item listView 2");
				phone.Run("type etName 12");
				Assert.Contains("toast: \"Wrong phone number for the referral\"", phone.Run("dialog positive"));
				Assert.Contains("\"Pending (1)\"", phone.Screen);
			}
		}

		// J47: the profile's Facebook import, with nobody signed in to Facebook, says so and brings back the profile
		// screen as it was (still editing: continue goes back to the dashboard).
		[Fact]
		public void FacebookImportNotSignedIn()
		{
			using (var phone = new AppPhone())
			{
				phone.SignUp(AppPhone.NewNumber(), "Iris");
				phone.Run("tab 3");
				phone.Run("click edit_profile_button");
				Assert.Contains("toast: \"Not signed in to Facebook\"", phone.Run("click btnFacebook"));
				Assert.Contains("#etName \"Iris\"", phone.WaitFor("== UserInfoActivity"));
				phone.Run("click btnContinue");
				phone.WaitFor("== DashboardActivity");
			}
		}

		// J53: signing out deletes the phone's push registration on GemServer by its GCM id (kept in the settings;
		// nothing in the app registers one, so it is put there and registered on GemServer here).
		[Fact]
		public void SignOutDeletesPushRegistration()
		{
			// Both AppPhones use this folder, so the second one starts with the first one's
			// sign-up and settings.
			string dir = Directory.CreateTempSubdirectory("gem-phone-").FullName, account;
			try
			{
				using (var phone = new AppPhone(dir))
					account = phone.SignUp(AppPhone.NewNumber(), "Jack");
				string prefs = Path.Combine(dir, "shared_prefs", "gem.droid_preferences.xml");
				// The registration id goes in just before the closing </map> of the preferences
				// file.
				File.WriteAllText(prefs, File.ReadAllText(prefs).Replace("</map>", "<string name=\"gemPushGcmRegistrationId\">gcm-" + account + "</string></map>"));
				string id = api.CreateOrUpdateRegistration("gcm-" + account, null, api.SignIn(account, "test", "test-device", "1.0").data.token, "gcm", "en").data.registrationId;
				using (var phone = new AppPhone(dir))
				{
					phone.WaitFor("== DashboardActivity");
					phone.Run("tab 3");
					phone.Run("click btnExit");
					phone.Run("dialog positive");
					phone.WaitFor("(no activity)");
				}
				// Registering again with the old id yields a new id, which shows the old
				// registration is gone.
				Assert.NotEqual(id, api.CreateOrUpdateRegistration("gcm-2", id, api.SignIn(account, "test", "test-device", "1.0").data.token, "gcm", "en").data.registrationId);
			}
			finally
			{
				// The temporary folder is removed even when the test fails.
				Directory.Delete(dir, true);
			}
		}
	}
}
