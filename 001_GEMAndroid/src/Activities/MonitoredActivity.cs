using System;
using Android.App;

namespace Gem.Droid
{
    /// <summary>
    /// Activity that tells its background jobs when it starts, stops and is destroyed.
    /// </summary>
    public class MonitoredActivity : Activity
    {
        public event EventHandler Destroying;

        public event EventHandler Stopping;

        public event EventHandler Starting;

        /// <summary>
        /// The events are raised after the base call, so handlers run once the activity has already
        /// started, stopped or been destroyed.
        /// </summary>
        protected override void OnStart()
        {
            base.OnStart();
            Starting?.Invoke(this, EventArgs.Empty);
        }

        protected override void OnStop()
        {
            base.OnStop();
            Stopping?.Invoke(this, EventArgs.Empty);
        }

        protected override void OnDestroy()
        {
            base.OnDestroy();
            Destroying?.Invoke(this, EventArgs.Empty);
        }
    }
}
