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
			return api.GetProfile(account, api.SingIn(account, "test", "test-device", "1.0").data.token).data;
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
				Assert.Contains("error=\"Bad phone number\"", phone.Run("click btnLogin"));
				Assert.DoesNotContain("dialog", phone.Screen);
				string germany = Regex.Match(phone.Run("click ivPlus"), "\\[(\\d+)\\] TextView #tvEmoje \"Germany  \\(49\\)\"").Groups[1].Value;
				Assert.Contains("#tvCountryCode \"(49)\"", phone.Run("item lvSettings " + germany));
				string number = AppPhone.NewNumber(), account = "49" + number;
				phone.Run("click etPhoneNumberHome");
				phone.Run("type etPhoneNumberHome " + number);
				phone.Run("click btnLogin");
				phone.WaitFor("dialog \"Phone number\"");
				phone.Run("dialog positive");
				string code = AppPhone.SmsCode(account);
				phone.WaitFor("== RegistrationActivity");
				phone.WaitGone("Please wait");
				phone.Run("type etSmsCode " + (code == "12345" ? "54321" : "12345"));
				Assert.Contains("Wrong SMS code", phone.Run("click btnRegistrationContinue"));
				phone.Run("type etSmsCode " + code);
				phone.Run("click btnRegistrationContinue");
				phone.WaitFor("#etName");
				phone.Run("click ivPicture");
				phone.Run("dialog negative");
				phone.Run("pick " + Path.Combine(AppContext.BaseDirectory, "Resources", "drawable", "btn_stop.png"));
				phone.Run("click btnSave");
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
				Assert.DoesNotContain("crash", phone.WaitFor("== DashboardActivity"));
			}
		}
	}
}
