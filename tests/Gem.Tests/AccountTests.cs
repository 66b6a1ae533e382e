using System;
using System.IO;
using System.Text.RegularExpressions;
using Gem.Rest;
using Gem.SQLite.BL;
using Xunit;

namespace Gem.Tests
{
	// The account jobs (issue 16) on the app through the launcher, against GemServer and Prosody from tests/run.sh.
	public class AccountTests
	{
		static readonly RestApiHelper api = RestApiHelper.Instance;

		// The profile GemServer keeps for the account (read with a token of its own).
		static Profile ServerProfile(string account)
		{
			// Signs in separately for a token of its own, so the check does not depend on the
			// phone's session.
			return api.GetProfile(account, api.SignIn(account, "test", "test-device", "1.0").data.token).data;
		}

		// J2-J4: a new user picks a country and types a number (too short is refused on the spot), the SMS code
		// (a wrong one is refused), then a nickname and a picked, cropped avatar that reach GemServer; the dashboard.
		[Fact]
		public void NewUserSignsUpWithSmsCodeAndProfile()
		{
			using (var phone = new AppPhone())
			{
				phone.WaitFor("#etPhoneNumberHome");
				phone.Run("type etPhoneNumberHome 555");
				// A three-digit number must be refused on the field itself, before any
				// confirmation dialog opens.
				Assert.Contains("error=\"Bad phone number\"", phone.Run("click btnLogin"));
				Assert.DoesNotContain("dialog", phone.Screen);
				// The group holds the list index of the Germany row in the dump, used next to
				// scroll to that row and open it.
				string germany = Regex.Match(phone.Run("click ivPlus"), "\\[(\\d+)\\] TextView #tvEmoje \"Germany  \\(49\\)\"").Groups[1].Value;
				phone.Run("scroll lvSettings " + germany);
				Assert.Contains("#tvCountryCode \"(49)\"", phone.Run("item lvSettings " + germany));
				// GemServer and the SMS code are keyed by the full account: country code 49
				// followed by the number.
				string number = AppPhone.NewNumber(), account = "49" + number;
				phone.Run("click etPhoneNumberHome");
				phone.Run("type etPhoneNumberHome " + number);
				phone.Run("click btnLogin");
				phone.WaitFor("dialog \"Phone number\"");
				phone.Run("dialog positive");
				string code = AppPhone.SmsCode(account);
				phone.WaitFor("== RegistrationActivity");
				phone.WaitGone("Please wait");
				// Any code other than the real one will do as the wrong one, so 54321 is used when
				// the real code is 12345.
				phone.Run("type etSmsCode " + (code == "12345" ? "54321" : "12345"));
				phone.Run("click btnRegistrationContinue");
				phone.WaitFor("Wrong SMS code");
				phone.Run("type etSmsCode " + code);
				phone.Run("click btnRegistrationContinue");
				phone.WaitFor("#etName");
				phone.Run("click ivPicture");
				phone.Run("dialog negative");
				phone.Run("pick " + Path.Combine(AppContext.BaseDirectory, "Resources", "drawable", "btn_stop.png"));
				phone.Run("click btnSave");
				// Wait until the cropped picture is on screen, or Save could go ahead without an
				// avatar.
				phone.WaitFor("#ivPicture image=");
				phone.Run("type etName Alice");
				phone.Run("click btnContinue");
				Assert.Contains("Profile updated", phone.WaitFor("== DashboardActivity"));
				var profile = ServerProfile(account);
				Assert.Equal("Alice", profile.nickname);
				Assert.False(string.IsNullOrEmpty(profile.bigavatarurl));
			}
		}

		// J1: a signed-up phone, restarted, goes straight to the dashboard; offline with its token too.
		[Fact]
		public void StartAgainOpensTheDashboard()
		{
			using (var phone = new AppPhone())
			{
				phone.SignUp(AppPhone.NewNumber(), "Carol");
				phone.Restart();
				phone.WaitFor("== DashboardActivity");
				phone.Run("offline");
				phone.Restart();
				// With no network the stored token alone must still open the dashboard without a
				// crash.
				Assert.DoesNotContain("crash", phone.WaitFor("== DashboardActivity"));
			}
		}

		// J2, J3: an existing account's number on an empty phone: XMPP knows it, the code is asked (a wrong one is
		// refused), and it signs in straight to the dashboard, with no new registration (the profile stays).
		[Fact]
		public void KnownUserSignsInOnANewPhone()
		{
			// The first phone is disposed before the second starts, so the second starts empty
			// while the account already exists.
			string number = AppPhone.NewNumber(), account;
			using (var first = new AppPhone())
				account = first.SignUp(number, "Bob");
			using (var phone = new AppPhone())
			{
				phone.WaitFor("#etPhoneNumberHome");
				phone.Run("type etPhoneNumberHome " + number);
				phone.Run("click btnLogin");
				phone.WaitFor("dialog \"Phone number\"");
				phone.Run("dialog positive");
				phone.WaitFor("== RegistrationActivity");
				phone.WaitGone("Please wait");
				string code = AppPhone.SmsCode(account);
				phone.Run("type etSmsCode " + (code == "12345" ? "54321" : "12345"));
				phone.Run("click btnRegistrationContinue");
				phone.WaitFor("Wrong SMS code");
				phone.Run("type etSmsCode " + code);
				phone.Run("click btnRegistrationContinue");
				phone.WaitFor("== DashboardActivity");
				Assert.Equal("Bob", ServerProfile(account).nickname);
			}
		}

		// J4 with EditFlag: settings' edit profile shows the saved nickname; a changed one reaches GemServer.
		[Fact]
		public void EditProfileFromSettings()
		{
			using (var phone = new AppPhone())
			{
				string account = phone.SignUp(AppPhone.NewNumber(), "Dave");
				phone.Run("tab 3");
				Assert.Contains("#etName \"Dave\"", phone.Run("click edit_profile_button"));
				phone.Run("type etName David");
				phone.Run("click btnContinue");
				phone.WaitFor("== DashboardActivity");
				Assert.Equal("David", ServerProfile(account).nickname);
			}
		}

		// J5: sign out from settings, confirmed: GemServer ends the token, the app closes, and the next start is a first start.
		[Fact]
		public void SignOutEndsTheSession()
		{
			using (var phone = new AppPhone())
			{
				string account = phone.SignUp(AppPhone.NewNumber(), "Erin");
				// The token is kept from before sign-out, so the same token can be checked as
				// expired afterwards.
				string token = phone.Token;
				Assert.True(api.GetProfile(account, token).isSuccess);
				phone.Run("tab 3");
				phone.Run("click btnExit");
				phone.Run("dialog positive");
				phone.WaitFor("(no activity)");
				Assert.True(api.GetProfile(account, token).isTokenExpired);
				phone.Restart();
				phone.WaitFor("== HomeActivity");
			}
		}

		// J6: settings' change number opens the phone-number screen, and back returns to the dashboard still signed in
		// (a chat goes through and leaving it keeps the app open); a new number, its SMS code and profile then make it
		// the phone's account on one dashboard: Gina gets a message from the new number, and her reply comes back.
		[Fact]
		public void ChangeNumberFromSettings()
		{
			using (var phone = new AppPhone())
			using (var gina = new AppPhone())
			{
				phone.WaitFor("#etPhoneNumberHome");
				// Gina signs up on her own phone first; her account becomes a contact before this
				// phone signs up.
				phone.Run("contact add Gina " + gina.SignUp(AppPhone.NewNumber(), "Gina"));
				string account = phone.SignUp(AppPhone.NewNumber(), "Finn");
				phone.Run("tab 3");
				// This first visit only backs out again, to check that leaving the screen keeps
				// the session.
				Assert.Contains("== HomeActivity", phone.Run("click change_code_button"));
				Assert.Contains("== DashboardActivity", phone.Run("back"));
				ChatTests.OpenChat(phone, "Gina");
				phone.Send("j6 before");
				gina.WaitFor("\"" + account + "\" \"j6 before\"");
				Assert.Contains("== DashboardActivity", phone.Run("back"));
				phone.Run("tab 3");
				phone.Run("click change_code_button");
				account = phone.SignUp(AppPhone.NewNumber(), "Fred");
				ChatTests.OpenChat(phone, "Gina");
				phone.Send("j6 after");
				gina.WaitFor("\"" + account + "\" \"j6 after\"");
				string line = "TextView #tvLastMessage \"j6 after\"";
				// Opens Gina's chat with the new number, found by its last message in her chat
				// list.
				gina.Run("item lvChats " + AppPhone.Item(gina.WaitFor(line), line));
				gina.Send("j6 reply");
				phone.WaitFor("#chatSmsText \"j6 reply\"");
				Assert.Contains("== DashboardActivity", phone.Run("back"));
				// A second back closing the app shows that only one dashboard is left on the
				// stack.
				Assert.Contains("(no activity)", phone.Run("back"));
			}
		}
	}
}
