using System;
using System.IO;
using Android.Launcher;
using Xunit;

namespace Gem.Tests
{
	// The app (built beside the tests, with the launcher program) on the device stand-in, one child process per phone.
	public class AppStartTests
	{
		// First launch on an empty data folder: Splash leads to the phone-number screen.
		[Fact]
		public void FirstStartOpensPhoneNumberScreen()
		{
			string data = Directory.CreateTempSubdirectory("gem-phone-").FullName;
			try
			{
				// using ends the process before finally deletes the folder, also when an assertion
				// fails.
				using (var phone = Launcher.Start(Path.Combine(AppContext.BaseDirectory, "Gem.Droid.dll"), data))
				{
					// Half a second lets Splash hand over to the phone-number screen.
					string screen = phone.Run("wait 500");
					Assert.Contains("== HomeActivity", screen);
					Assert.Contains("EditText #etPhoneNumberHome", screen);
					Assert.DoesNotContain("crash", screen);
				}
			}
			finally
			{
				Directory.Delete(data, true);
			}
		}
	}
}
