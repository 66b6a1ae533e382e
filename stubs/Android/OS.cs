// Stands in for Mono.Android's Android.OS: the main thread's Looper with its timed message queue,
// Handler, Bundle and SystemClock.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Threading;

namespace Android.OS
{
	public interface IParcelable
	{
	}

	public interface IBinder
	{
	}

	public static partial class SystemClock
	{
		static readonly Stopwatch clock = Stopwatch.StartNew();

		public static long UptimeMillis()
		{
			// Counts milliseconds from the first use of this class, not from boot as Android's
			// SystemClock does, so values start near zero.
			return clock.ElapsedMilliseconds;
		}
	}

	// The UI thread: runs posted actions in time order; a SynchronizationContext posts to it.
	public sealed partial class Looper : Java.Lang.Object
	{
		class Message
		{
			internal long When, Seq;
			internal Action Action;
			internal object Token;
		}

		readonly List<Message> queue = new List<Message>();
		readonly Thread thread;
		long seq;
		bool busy, quit;

		internal Looper(string name)
		{
			var started = new ManualResetEventSlim();
			thread = new Thread(() => Loop(started)) { Name = name, IsBackground = true };
			thread.Start();
			started.Wait();
		}

		public static Looper MainLooper { get; internal set; }

		internal bool IsCurrent => System.Threading.Thread.CurrentThread == thread;

		/// <summary>
		/// Returns the main looper only while on its thread and null on every other thread, whereas
		/// Android returns whatever looper the calling thread has prepared.
		/// </summary>
		public static Looper MyLooper()
		{
			return MainLooper != null && MainLooper.IsCurrent ? MainLooper : null;
		}

		internal void Post(Action action, long delayMs, object token)
		{
			lock (queue)
			{
				var m = new Message { When = SystemClock.UptimeMillis() + Math.Max(0, delayMs), Seq = seq++, Action = action, Token = token };
				int i = queue.FindIndex(q => q.When > m.When);
				queue.Insert(i < 0 ? queue.Count : i, m);
				Monitor.PulseAll(queue);
			}
		}

		internal void Remove(Action action, object token)
		{
			lock (queue)
				queue.RemoveAll(m => m.Token == token && (action == null || Equals(m.Action, action)));
		}

		// Nothing is running and nothing is due now (timed posts for later do not count).
		internal bool IsIdle
		{
			get
			{
				lock (queue)
					return !busy && (queue.Count == 0 || queue[0].When > SystemClock.UptimeMillis());
			}
		}

		internal void Quit()
		{
			lock (queue)
			{
				quit = true;
				Monitor.PulseAll(queue);
			}
		}

		// Runs an action on this thread and waits for it (a TimeoutException if it is stuck).
		internal T Send<T>(Func<T> func, int timeoutMs = -1)
		{
			if (IsCurrent)
				return func();
			T result = default(T);
			Exception error = null;
			var done = new ManualResetEventSlim();
			Post(() => {
				try { result = func(); } catch (Exception e) { error = e; } finally { done.Set(); }
			}, 0, null);
			if (!done.Wait(timeoutMs))
				throw new TimeoutException("the UI thread does not answer");
			if (error != null)
				throw new InvalidOperationException(error.Message, error);
			return result;
		}

		void Loop(ManualResetEventSlim started)
		{
			SynchronizationContext.SetSynchronizationContext(new LooperSynchronizationContext(this));
			started.Set();
			while (true)
			{
				Message m;
				lock (queue)
				{
					busy = false;
					while (!quit && (queue.Count == 0 || queue[0].When > SystemClock.UptimeMillis()))
						Monitor.Wait(queue, queue.Count == 0 ? 1000 : (int)Math.Max(1, queue[0].When - SystemClock.UptimeMillis()));
					if (quit)
						return;
					m = queue[0];
					queue.RemoveAt(0);
					busy = true;
				}
				try
				{
					m.Action();
				}
				catch (Exception e)
				{
					Android.App.Device.Crash(e);
				}
			}
		}
	}

	class LooperSynchronizationContext : SynchronizationContext
	{
		readonly Looper looper;

		internal LooperSynchronizationContext(Looper looper)
		{
			this.looper = looper;
		}

		public override void Post(SendOrPostCallback d, object state)
		{
			looper.Post(() => d(state), 0, null);
		}

		public override void Send(SendOrPostCallback d, object state)
		{
			looper.Send(() => { d(state); return 0; });
		}

		public override SynchronizationContext CreateCopy()
		{
			return this;
		}
	}

	public partial class Handler : Java.Lang.Object
	{
		readonly Looper looper;

		/// <summary>
		/// Off the main thread this falls back to the main looper, whereas Android's parameterless
		/// Handler constructor throws on a thread that has no looper.
		/// </summary>
		public Handler() : this(Looper.MyLooper() ?? Looper.MainLooper)
		{
		}

		public Handler(Looper looper)
		{
			this.looper = looper;
		}

		public Looper Looper => looper;

		public bool Post(Action action)
		{
			looper.Post(action, 0, this);
			// Always true here, even after Quit, whereas Android's post returns false once the
			// looper is exiting.
			return true;
		}

		public bool PostDelayed(Action action, long delayMillis)
		{
			looper.Post(action, delayMillis, this);
			return true;
		}

		public void RemoveCallbacks(Action action)
		{
			looper.Remove(action, this);
		}

	}

	public partial class Bundle : Java.Lang.Object
	{
		readonly Dictionary<string, object> map = new Dictionary<string, object>();

		public Bundle()
		{
		}

		public Bundle(Bundle other)
		{
			if (other != null)
				PutAll(other);
		}

		internal object this[string key]
		{
			get { return map.TryGetValue(key, out object v) ? v : null; }
			set { map[key] = value; }
		}

		public ICollection<string> KeySet() => map.Keys;
		public int Size() => map.Count;
		public bool IsEmpty => map.Count == 0;
		public bool ContainsKey(string key) => map.ContainsKey(key);
		public void Remove(string key) => map.Remove(key);
		public void Clear() => map.Clear();

		public void PutAll(Bundle other)
		{
			foreach (var kv in other.map)
				map[kv.Key] = kv.Value;
		}

		public void PutInt(string key, int value) => map[key] = value;
		public void PutBoolean(string key, bool value) => map[key] = value;
		public void PutString(string key, string value) => map[key] = value;
		public void PutStringArrayList(string key, IList<string> value) => map[key] = value;

		T Get<T>(string key, T defaultValue) => map.TryGetValue(key, out object v) && v is T t ? t : defaultValue;

		public int GetInt(string key) => Get(key, 0);
		public int GetInt(string key, int defaultValue) => Get(key, defaultValue);
		public bool GetBoolean(string key) => Get(key, false);
		public bool GetBoolean(string key, bool defaultValue) => Get(key, defaultValue);
		public string GetString(string key) => Get<string>(key, null);
		public string GetString(string key, string defaultValue) => Get(key, defaultValue);
		public IList<string> GetStringArrayList(string key) => Get<IList<string>>(key, null);
	}
}
