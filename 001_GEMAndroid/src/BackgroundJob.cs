using Android.App;
using Android.OS;
using System;
using System.Threading;

namespace Gem.Droid
{
    /// <summary>
    /// Cuncurency process manager.
    /// </summary>
	public class BackgroundJob
	{
        /// <summary>
        /// Local activity field.
        /// </summary>
        private MonitoredActivity activity;

        /// <summary>
        /// Progress dialog.
        /// </summary>
		private ProgressDialog progressDialog;

        /// <summary>
        /// Proceses.
        /// </summary>
        private Action job;

        /// <summary>
        /// Handler.
        /// </summary>
		private Handler handler;

        /// <summary>
        /// The activity's handlers, removed when the job ends.
        /// </summary>
		private EventHandler onDestroying, onStopping, onStarting;

        /// <summary>
        /// Follows the activity's lifecycle: the dialog is hidden on stop, shown again on start,
        /// and cleaned up on destroy. cleanUp unhooks all three handlers.
        /// </summary>
        public BackgroundJob (MonitoredActivity activity, Action job, ProgressDialog progressDialog, Handler handler)
		{
			this.activity = activity;
			this.progressDialog = progressDialog;
			this.job = job;
			this.handler = handler;

			activity.Destroying += onDestroying = (sender, e) =>
			{
				// On destroy it cleans up at once, then removes the cleanUp that Run may have
				// posted.
				cleanUp();
				handler.RemoveCallbacks(cleanUp);
			};
			activity.Stopping += onStopping = (sender, e) =>
			{
				progressDialog.Hide();
			};
			activity.Starting += onStarting = (sender, e) =>
			{
				progressDialog.Show();
			};
		}

        /// <summary>
        /// Starts background job.
        /// </summary>
        /// <param name="activity">Activity.</param>
        /// <param name="title">Title.</param>
        /// <param name="message">Message.</param>
        /// <param name="job">Job.</param>
        /// <param name="handler">Handler.</param>
		public static void StartBackgroundJob(MonitoredActivity activity, String title, String message, Action job, Handler handler)
		{
			// Show the progress dialog
			ProgressDialog dialog = ProgressDialog.Show(activity, title, message, true, false);
			// Start the background thread
			ThreadPool.QueueUserWorkItem (w => 
			{
				new BackgroundJob(activity, job, dialog, handler).Run();
			});
		}
	
        /// <summary>
        /// Run background job.
        /// </summary>
        public void Run() 
		{
			try 
			{
				job.Invoke();
			}
			finally 
			{
				// Posted even when the job throws, so the dialog is dismissed and the handlers are
				// unhooked either way.
				handler.Post(cleanUp);
			}
		}

        /// <summary>
        /// Cleanup this instance.
        /// </summary>
		private void cleanUp() 
		{
			activity.Destroying -= onDestroying;
			activity.Stopping -= onStopping;
			activity.Starting -= onStarting;
			// Dismisses only while the dialog still has a window, since it may already be gone.
			if (progressDialog.Window != null) 
			{
				progressDialog.Dismiss();
			}
		}
	}
}
