using System;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading;
using Android.Launcher;
using Xunit;

namespace Gem.Tests
{
	// One phone running the app through the launcher (servers from tests/run.sh), for the job tests:
	// new AppPhone() starts on a new temp data folder (deleted on Dispose), new AppPhone(dir) on a given one (kept).
	public sealed class AppPhone : IDisposable
	{
		/// <summary>
		/// A random start keeps numbers from separate test runs apart; Interlocked keeps them apart
		/// between tests of this run.
		/// </summary>
		static int last = new Random().Next(10000000);

		public readonly string Data;
		readonly bool own;
		Phone phone;

		public AppPhone(string data = null)
		{
			// Only a folder this class created is deleted on Dispose; a given folder is kept.
			own = data == null;
			Data = data ?? Directory.CreateTempSubdirectory("gem-phone-").FullName;
			phone = Launcher.Start(Path.Combine(AppContext.BaseDirectory, "Gem.Droid.dll"), Data);
		}

		// A 10-digit number no other test uses (typed after the country code, so the account is e.g. "1" + number).
		public static string NewNumber()
		{
			// The modulo keeps eight digits after "55": a counter of 1234568 gives "5501234568".
			return "55" + (Interlocked.Increment(ref last) % 100000000).ToString("D8");
		}

		// The screen after the last command.
		public string Screen => phone.Screen;

		// Runs one launcher command (README, stubs/Android.Launcher) and returns the screen after it.
		public string Run(string command)
		{
			return phone.Run(command);
		}

		// Polls with `wait` until the screen contains text (at most ms), and returns that screen.
		public string WaitFor(string text, int ms = 20000)
		{
			// The screen is checked before the first wait, so text already shown returns at once.
			for (var end = DateTime.Now.AddMilliseconds(ms); !Screen.Contains(text) && DateTime.Now < end; )
				Run("wait 200");
			// A timeout fails here with the last screen, rather than returning a screen without
			// the text.
			Assert.Contains(text, Screen);
			return Screen;
		}

		// Polls with `wait` while the screen contains text (a progress dialog, at most ms), and returns the screen after.
		public string WaitGone(string text, int ms = 20000)
		{
			for (var end = DateTime.Now.AddMilliseconds(ms); Screen.Contains(text) && DateTime.Now < end; )
				Run("wait 200");
			Assert.DoesNotContain(text, Screen);
			return Screen;
		}

		// The position N of the list item "[N] ... line" on the screen.
		public static int Item(string screen, string line)
		{
			// When the line is not on the screen, the group is empty and int.Parse throws.
			return int.Parse(Regex.Match(screen, "\\[(\\d+)\\]\\s+" + Regex.Escape(line)).Groups[1].Value);
		}

		// Types the text into the open chat's field and sends it; returns the screen after.
		public string Send(string text)
		{
			Run("type etMessage " + text);
			return Run("click ivSendMessage");
		}

		// The session token the app keeps in its preferences.
		public string Token => Regex.Match(File.ReadAllText(Path.Combine(Data, "shared_prefs", "gem.droid_preferences.xml")), "\"Token\">(\\w+)<").Groups[1].Value;

		// Ends the phone's process and starts the app again on the same data folder.
		public string Restart()
		{
			// The old process ends before the new one starts, so two processes never share the
			// data folder.
			phone.Dispose();
			phone = Launcher.Start(Path.Combine(AppContext.BaseDirectory, "Gem.Droid.dll"), Data);
			return Screen;
		}

		// The last SMS code GemServer sent to the account (its log: GEM_SERVER_LOG), waiting for it at most 20 s.
		public static string SmsCode(string account)
		{
			for (int i = 0; i < 100; i++)
			{
				// The log is read again on each try; Last takes the newest code when several went
				// to the account. 100 tries of 200 ms make the 20 s.
				var sms = Regex.Matches(File.ReadAllText(Environment.GetEnvironmentVariable("GEM_SERVER_LOG")), "SMS to " + account + ": your GEM code is (\\d+)");
				if (sms.Count > 0)
					return sms.Last().Groups[1].Value;
				Thread.Sleep(200);
			}
			throw new TimeoutException("no SMS to " + account);
		}

		// From the phone-number screen (country as shown): the number, confirmed, the SMS code, the nickname,
		// up to the dashboard; returns the account's user name (country code + number).
		public string SignUp(string number, string nickname)
		{
			// The country code comes from the screen's "(N)" label, so the account is that code
			// followed by the number.
			string code = Regex.Match(WaitFor("#etPhoneNumberHome"), "#tvCountryCode \"\\((\\d+)\\)\"").Groups[1].Value;
			Run("type etPhoneNumberHome " + number);
			Run("click btnLogin");
			WaitFor("dialog \"Phone number\"");
			Run("dialog positive");
			string sms = SmsCode(code + number);
			WaitFor("#etSmsCode");
			// The code is typed only once the "Please wait" dialog is gone.
			WaitGone("Please wait");
			Run("type etSmsCode " + sms);
			Run("click btnRegistrationContinue");
			WaitFor("#etName");
			Run("type etName " + nickname);
			Run("click btnContinue");
			WaitFor("== DashboardActivity");
			return code + number;
		}

		public void Dispose()
		{
			// The process ends before its folder is deleted.
			phone.Dispose();
			if (own)
				Directory.Delete(Data, true);
		}
	}
}
