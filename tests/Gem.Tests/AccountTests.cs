using System;
using Gem.Rest;
using Xunit;

namespace Gem.Tests
{
	// The account jobs (issue 16) on the app through the launcher, against GemServer and Prosody from tests/run.sh.
	public class AccountTests
	{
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
