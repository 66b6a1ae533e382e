// Stands in for Mono.Android's Android.Media (the recorder writes a placeholder AMR file as long as
// the recording; the player plays nothing but reports completion after the file's duration), and
// the Java namespaces the app only imports or names in aliases (Java.Net, Java.Text, Java.Security).
using System;
using System.IO;
using Android.OS;

namespace Android.Media
{
	public enum RingtoneType
	{
		Ringtone = 1,
		Notification = 2,
		Alarm = 4,
		All = 7
	}

	public static partial class RingtoneManager
	{
		public static Android.Net.Uri GetDefaultUri(RingtoneType type)
		{
			return Android.Net.Uri.Parse("content://settings/system/" + type.ToString().ToLowerInvariant() + "_sound");
		}
	}

	public enum AudioSource
	{
		Default = 0,
		Mic = 1
	}

	public enum OutputFormat
	{
		Default = 0,
		ThreeGpp = 1,
		Mpeg4 = 2,
		AmrNb = 3
	}

	public enum AudioEncoder
	{
		Default = 0,
		AmrNb = 1
	}

	// AMR-NB 12.2 kbit/s: a 6-byte header, then one 32-byte frame per 20 ms.
	public partial class MediaRecorder : Java.Lang.Object
	{
		internal const string Header = "#!AMR\n";
		internal const int FrameBytes = 32, FrameMs = 20;
		string path;
		long started = -1;

		public void SetAudioSource(AudioSource source) { }
		public void SetOutputFormat(OutputFormat format) { }
		public void SetAudioEncoder(AudioEncoder encoder) { }
		public void SetOutputFile(string path) { this.path = path; }
		public void Prepare() { }

		public void Start()
		{
			if (path == null)
				throw new InvalidOperationException("no output file");
			File.WriteAllText(path, Header);
			started = SystemClock.UptimeMillis();
		}

		// Writes silent frames for the time recorded.
		public void Stop()
		{
			if (started < 0)
				throw new InvalidOperationException("stop called before start");
			var frames = new byte[(SystemClock.UptimeMillis() - started) / FrameMs * FrameBytes];
			for (int i = 0; i < frames.Length; i += FrameBytes)
				frames[i] = 0x3c;
			using (var f = new FileStream(path, FileMode.Append))
				f.Write(frames, 0, frames.Length);
			started = -1;
		}

		public void Reset() { path = null; started = -1; }
		public void Release() { }
	}

	public partial class MediaPlayer : Java.Lang.Object
	{
		string path;
		Handler handler;

		public event EventHandler Completion;

		public bool IsPlaying { get; private set; }

		// In milliseconds, from the file's size.
		public int Duration => path == null ? 0 : (int)Math.Max(0, (new FileInfo(path).Length - MediaRecorder.Header.Length) / MediaRecorder.FrameBytes * MediaRecorder.FrameMs);

		public void SetDataSource(string path)
		{
			if (!File.Exists(path))
				throw new IOException("no file " + path);
			this.path = path;
		}

		public void Prepare() { }

		public void Start()
		{
			IsPlaying = true;
			handler = handler ?? new Handler(Looper.MainLooper);
			handler.PostDelayed(Complete, Duration);
		}

		void Complete()
		{
			IsPlaying = false;
			Completion?.Invoke(this, EventArgs.Empty);
		}

		public void Stop()
		{
			IsPlaying = false;
			handler?.RemoveCallbacks(Complete);
		}

		public void Reset() { Stop(); path = null; }
		public void Release() { Stop(); }
	}
}

namespace Java.Net
{
	public partial class URI : Java.Lang.Object
	{
	}

	public partial class URL : Java.Lang.Object
	{
	}

	public partial class HttpURLConnection : Java.Lang.Object
	{
	}
}

namespace Java.Text
{
	public partial class SimpleDateFormat : Java.Lang.Object
	{
	}
}

namespace Java.Security
{
	public partial class MessageDigest : Java.Lang.Object
	{
	}
}

namespace Android.Text.Method
{
	public partial class DigitsKeyListener : Java.Lang.Object
	{
	}
}
