/*
 * Trace does nothing. LogException passes an exception as a warning to the InsightsUtils resolved
 * from the app bootstrapper, and AddLogException attaches that logging to a task's fault.
 */
using System;
using System.Diagnostics;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;

namespace Gem.Droid
{
	public static class DebugUtils
	{
		public static void Trace(params object[] objs)
		{
		}

		public static void LogException(Exception ex)
		{
			GemApp.Bootstrapper.Resolve<InsightsUtils>().LogWarning(ex);
		}

		public static T AddLogException<T>(this T self) where T : Task
		{
			self.ContinueWith(task =>
				{
					if (task.Exception != null)
					{
						LogException(task.Exception);
					}
				}, TaskContinuationOptions.OnlyOnFaulted);
			return self;
		}
	}
}
