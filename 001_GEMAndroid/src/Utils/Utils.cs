/*
 * Holds task factories for the UI synchronization context and the thread pool, plus extension
 * methods for exceptions, string search and tasks. Init must run on the thread whose
 * synchronization context should take UI work before UIFactory or any WithProgressDialog is used.
 * WithProgressDialog shows a dialog through UIFactory and waits for both the task and that step.
 * It then hides the dialog on the UI scheduler and toasts any failure, returning the original task
 * unchanged.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Android.Widget;

namespace Gem.Droid
{
	public static class Utils
	{
		public static TaskScheduler UIScheduler = null;

		public static TaskFactory UIFactory;
		public static TaskFactory BackgroundFactory;

		public static void Init()
		{
			UIScheduler = TaskScheduler.FromCurrentSynchronizationContext();
			UIFactory = new TaskFactory(UIScheduler);

			BackgroundFactory = new TaskFactory(TaskScheduler.Default);
		}

		public static string ExtractMessage(this Exception self)
		{
			// Unwraps AggregateException through its first inner exception, recursively, until a
			// plain exception's message is reached.
			if (self is AggregateException && self.InnerException != null)
			{
				return self.InnerException.ExtractMessage();
			}
			return self.Message;
		}

		// Where value starts in self, each place in turn.
		public static IEnumerable<int> IndexesOf(this string self, string value)
		{
			// Each search resumes after the end of the previous match, so overlaps are skipped:
			// "aaaa" with "aa" yields 0 and 2.
			for (int i = self.IndexOf(value, StringComparison.Ordinal); i >= 0; i = self.IndexOf(value, i + value.Length, StringComparison.Ordinal))
			{
				yield return i;
			}
		}

		public static Task WithProgressDialog<T>(this T self, BaseFragmentActivity activity, int title, int message) where T : Task
		{
			// Resolves both resource IDs to strings and defers to the string overload.
			return self.WithProgressDialog(activity, activity.Resources.GetString(title), activity.Resources.GetString(message));
		}

		public static Task WithProgressDialog<T>(this T self, BaseFragmentActivity activity, string title, string message, string error = null) where T : Task
		{
			var t = UIFactory.StartNew(() => activity.ShowDialog(title, message));
			Task.WhenAll(self, t).ContinueWith(task =>
				{
					activity.HideDialog();
					if (task.IsFaulted)
					{
						DebugUtils.LogException(task.Exception);
						// Without a given error text, the toast shows the unwrapped failure
						// message.
						Toast.MakeText(activity, error ?? ExtractMessage(task.Exception), ToastLength.Short).Show();
					}

				}, UIScheduler);

			return self;
		}

		public static Task WithProgressDialog<T>(this T self, BaseActivity activity, int title, int message) where T : Task
		{
			return self.WithProgressDialog(activity, activity.Resources.GetString(title), activity.Resources.GetString(message));
		}

		public static Task WithProgressDialog<T>(this T self, BaseActivity activity, string title, string message, string error = null) where T : Task
		{
			var t = UIFactory.StartNew(() => activity.ShowDialog(title, message, false));
			// The continuation keeps the dialog up three seconds after both tasks finish, then
			// hides it; failures show a fixed message unless error is supplied.
			Task.WhenAll(self, t).ContinueWith(async task =>
				{
					await Task.Delay(3000);
					activity.HideDialog();

					if (task.IsFaulted)
					{
						DebugUtils.LogException(task.Exception);
						Toast.MakeText(activity, error ?? "Operation failed", ToastLength.Short).Show();
					}
				}, UIScheduler);

			return self;
		}

		public static void RunAsync<T>(this T self) where T : Task
		{
			
		}
	}
}
