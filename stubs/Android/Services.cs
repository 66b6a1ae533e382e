// Stands in for Mono.Android's system services and device facts: the device's own state (SIM
// country, ids, network, location; kept in <data>/device.txt and set by the launcher's `sim`,
// `gps`, `online`, `offline`), TelephonyManager, LocationManager, ConnectivityManager,
// ClipboardManager, InputMethodManager, notifications (kept, and shown once on the next screen),
// PackageManager, Build, Android.OS.Environment (external storage is <data>/sdcard), the launcher's
// `contact` and `pick` commands, and Android.Runtime's AndroidEnvironment and [Register].
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Xml.Linq;
using Android.Content;
using Android.Content.PM;
using Android.Content.Res;
using Android.Locations;
using Android.Net;
using Android.Provider;
using Android.Telephony;
using Android.Views.InputMethods;
using Android.Widget;

namespace Android.App
{
	// The device's state the launcher sets: <data>/device.txt, key=value a line.
	static class DeviceState
	{
		static string FilePath => Path.Combine(Device.DataDir, "device.txt");

		static Dictionary<string, string> Load()
		{
			return File.Exists(FilePath) ? File.ReadAllLines(FilePath).Select(l => l.Split(new[] { '=' }, 2)).ToDictionary(f => f[0], f => f[1]) : new Dictionary<string, string>();
		}

		internal static string Get(string key)
		{
			lock (typeof(DeviceState))
			{
				var state = Load();
				if (state.TryGetValue(key, out string value))
					return value;
				var random = new Random();
				// The ids are made once, when first asked for; the rest has its factory default.
				value = key == "android_id" ? random.NextInt64().ToString("x16") : key == "device_id" ? "35" + random.NextInt64(1000000000000L, 9999999999999L)
					: key == "online" ? "true" : "";
				if (key.EndsWith("_id"))
					Set(key, value);
				return value;
			}
		}

		internal static void Set(string key, string value)
		{
			lock (typeof(DeviceState))
			{
				if (key == "online")
					AppContext.SetData("Android.Net.Online", value);
				var state = Load();
				state[key] = value;
				File.WriteAllLines(FilePath, state.Select(kv => kv.Key + "=" + kv.Value));
			}
		}

		// Adds this part's services and launcher commands to the device (when the assembly loads).
#pragma warning disable CA2255
		[ModuleInitializer]
#pragma warning restore CA2255
		internal static void Register()
		{
			Device.Services[Context.InputMethodService] = c => new InputMethodManager();
			Device.Services[Context.NotificationService] = c => NotificationManager.Instance;
			Device.Services[Context.TelephonyService] = c => new TelephonyManager();
			Device.Services[Context.ConnectivityService] = c => new ConnectivityManager();
			Device.Services[Context.ClipboardService] = c => new ClipboardManager();
			Device.Services[Context.LocationService] = c => new LocationManager();
			Device.Commands["contact"] = PhoneBook.Add;
			Device.Commands["sim"] = arg => Set("sim", arg.ToLowerInvariant());
			Device.Commands["online"] = arg => Set("online", "true");
			Device.Commands["offline"] = arg => Set("online", "false");
			Device.Commands["gps"] = arg => {
				var f = arg.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
				if (f.Length != 2 || !double.TryParse(f[0], NumberStyles.Float, CultureInfo.InvariantCulture, out _) || !double.TryParse(f[1], NumberStyles.Float, CultureInfo.InvariantCulture, out _))
					throw new CommandException("usage: gps LAT LON");
				Set("gps", f[0] + " " + f[1]);
			};
			Device.Commands["pick"] = Pick;
		}

		// Answers the pending camera, gallery or file request with a file, as the other app would.
		static void Pick(string path)
		{
			var intent = Device.PendingIntent ?? throw new CommandException("no camera, gallery or file request is pending");
			var target = intent.Action == Intent.ActionChooser ? (Intent)intent.GetParcelableExtra(Intent.ExtraIntent) : intent;
			if (!File.Exists(path))
				throw new CommandException("no file " + path);
			path = Path.GetFullPath(path);
			Intent data;
			if (target.Action == MediaStore.ActionImageCapture && target.GetParcelableExtra(MediaStore.ExtraOutput) is Android.Net.Uri output)
			{
				Directory.CreateDirectory(Path.GetDirectoryName(output.Path));
				File.Copy(path, output.Path, true);
				data = null;
			}
			else if (target.Action == MediaStore.ActionImageCapture || target.Action == Intent.ActionGetContent || target.Action == Intent.ActionPick)
				data = new Intent().SetData(MediaIndex.UriOf(path));
			else
				throw new CommandException("the pending request (" + intent + ") takes no file");
			Device.EndOtherApp(Result.Ok, data);
		}
	}

	public partial class Notification : Java.Lang.Object
	{
		internal string Title, Text;
		internal int Number;
		internal PendingIntent ContentIntent;
	}

	public partial class NotificationManager : Java.Lang.Object
	{
		internal static readonly NotificationManager Instance = new NotificationManager();
		// The notifications in the status bar, by id.
		internal readonly Dictionary<int, Notification> Shown = new Dictionary<int, Notification>();

		public void Notify(int id, Notification notification)
		{
			lock (Shown)
				Shown[id] = notification;
			Device.Note("notification " + id + ": " + TextView.Quote(notification.Title ?? "") + " " + TextView.Quote(notification.Text ?? "") + (notification.Number > 0 ? " (" + notification.Number + ")" : ""));
		}

		public void Cancel(int id)
		{
			lock (Shown)
				Shown.Remove(id);
		}

		public void CancelAll()
		{
			lock (Shown)
				Shown.Clear();
		}
	}

	[Flags]
	public enum PendingIntentFlags
	{
		UpdateCurrent = 0x8000000,
		CancelCurrent = 0x10000000,
		NoCreate = 0x20000000,
		OneShot = 0x40000000
	}

	public partial class PendingIntent : Java.Lang.Object
	{
		internal Intent Intent;

		public static PendingIntent GetActivity(Context context, int requestCode, Intent intent, PendingIntentFlags flags)
		{
			// Ignores requestCode and flags, so every call gives a new PendingIntent: NoCreate
			// never gives null, and UpdateCurrent or CancelCurrent change no earlier one. Android
			// matches existing pending intents and applies the flags.
			return new PendingIntent { Intent = intent };
		}
	}
}

namespace Android.Support.V4.App
{
	public partial class NotificationCompat : Java.Lang.Object
	{
		public partial class Builder : Java.Lang.Object
		{
			readonly Android.App.Notification n = new Android.App.Notification();

			public Builder(Context context)
			{
			}

			/// <summary>
			/// This and the other setters that return only this drop their value. Only title, text,
			/// content intent and number reach the Notification, whereas Android keeps icons,
			/// ticker, time, sound and defaults.
			/// </summary>
			public Builder SetSmallIcon(int icon) => this;
			public Builder SetLargeIcon(Android.Graphics.Bitmap icon) => this;
			public Builder SetAutoCancel(bool autoCancel) => this;
			public Builder SetTicker(string tickerText) => this;
			public Builder SetContentTitle(string title) { n.Title = title; return this; }
			public Builder SetContentText(string text) { n.Text = text; return this; }
			public Builder SetContentIntent(Android.App.PendingIntent intent) { n.ContentIntent = intent; return this; }
			public Builder SetWhen(long when) => this;
			public Builder SetNumber(int number) { n.Number = number; return this; }
			public Builder SetSound(Android.Net.Uri sound) => this;
			public Builder SetDefaults(int defaults) => this;
			public Android.App.Notification Build() => n;
		}
	}
}

namespace Android.Graphics
{
	public partial class Bitmap : Java.Lang.Object
	{
	}
}

namespace Android.Content
{
	public abstract partial class Context
	{
		public const string LocationService = "location";
	}

	public partial class ClipData : Java.Lang.Object
	{
		internal string Text;

		public static ClipData NewPlainText(string label, string text)
		{
			// The label is dropped, while Android keeps it in the clip's description.
			return new ClipData { Text = text };
		}
	}

	public partial class ClipboardManager : Java.Lang.Object
	{
		static ClipData clip;

		public ClipData PrimaryClip
		{
			get { return clip; }
			set
			{
				clip = value;
				Android.App.Device.Note("clipboard: " + TextView.Quote(value?.Text ?? ""));
			}
		}
	}
}

namespace Android.Content.PM
{
	[Flags]
	public enum PackageInfoFlags
	{
		Activities = 1,
		MetaData = 128,
		MatchDefaultOnly = 65536
	}

	public partial class PackageInfo : Java.Lang.Object
	{
		public string PackageName { get; internal set; }
		public string VersionName { get; internal set; }
		public int VersionCode { get; internal set; }
	}

	public partial class ResolveInfo : Java.Lang.Object
	{
	}

	public partial class PackageManager : Java.Lang.Object
	{
		internal static readonly PackageManager Instance = new PackageManager();

		// The app's version, from its manifest.
		public PackageInfo GetPackageInfo(string packageName, PackageInfoFlags flags)
		{
			// packageName is not checked, so any name gives this app's own manifest. Android
			// throws NameNotFoundException for a package that is not installed.
			string manifest = Android.Content.Res.Res.Find("AndroidManifest.xml");
			var root = manifest != null ? XDocument.Load(manifest).Root : new XElement("manifest");
			XNamespace android = "http://schemas.android.com/apk/res/android";
			return new PackageInfo { PackageName = packageName, VersionName = (string)root.Attribute(android + "versionName") ?? "1.0", VersionCode = (int?)root.Attribute(android + "versionCode") ?? 1 };
		}

		// Every intent has an activity to answer it: the app's own, or the launcher standing in for
		// the other apps (camera, gallery, files: `pick`).
		public IList<ResolveInfo> QueryIntentActivities(Intent intent, PackageInfoFlags flags)
		{
			// Ignores the intent and flags, unlike Android, which returns an empty list when no
			// activity matches.
			return new List<ResolveInfo> { new ResolveInfo() };
		}
	}
}

namespace Android.Telephony
{
	public partial class TelephonyManager : Java.Lang.Object
	{
		public string SimCountryIso => Android.App.DeviceState.Get("sim");
		public string DeviceId => Android.App.DeviceState.Get("device_id");
	}
}

namespace Android.Locations
{
	public partial class Location : Java.Lang.Object
	{
		public Location(string provider)
		{
			Provider = provider;
		}

		public string Provider { get; }
		public double Latitude { get; set; }
		public double Longitude { get; set; }
	}

	public partial class LocationManager : Java.Lang.Object
	{
		public const string GpsProvider = "gps";
		public const string NetworkProvider = "network";

		/// <summary>
		/// Always true for any provider name, while Android reports whether that provider is
		/// switched on.
		/// </summary>
		public bool IsProviderEnabled(string provider) => true;

		// The position the launcher's `gps LAT LON` set; null before any.
		public Location GetLastKnownLocation(string provider)
		{
			var f = Android.App.DeviceState.Get("gps").Split(' ');
			if (f.Length != 2)
				return null;
			return new Location(provider) { Latitude = double.Parse(f[0], CultureInfo.InvariantCulture), Longitude = double.Parse(f[1], CultureInfo.InvariantCulture) };
		}
	}
}

namespace Android.Net
{
	public partial class NetworkInfo : Java.Lang.Object
	{
		/// <summary>
		/// Fixed at true, where Android reports the network's current state; here being offline
		/// shows only as a null ActiveNetworkInfo.
		/// </summary>
		public bool IsConnected => true;
		public bool IsConnectedOrConnecting => true;
	}

	public partial class ConnectivityManager : Java.Lang.Object
	{
		// Null when the launcher set the device offline.
		public NetworkInfo ActiveNetworkInfo => Android.App.DeviceState.Get("online") == "true" ? new NetworkInfo() : null;
	}
}

namespace Android.Views.InputMethods
{
	[Flags]
	public enum HideSoftInputFlags
	{
		None = 0,
		ImplicitOnly = 1,
		NotAlways = 2
	}

	[Flags]
	public enum ShowFlags
	{
		Implicit = 1,
		Forced = 2
	}

	// The keyboard is not drawn: showing and hiding it change nothing on the screen.
	public partial class InputMethodManager : Java.Lang.Object
	{
		public bool HideSoftInputFromWindow(Android.OS.IBinder windowToken, HideSoftInputFlags flags) => true;
		public bool ShowSoftInput(Android.Views.View view, ShowFlags flags) => true;
	}
}

namespace Android.OS
{
	public enum BuildVersionCodes
	{
		IceCreamSandwich = 14,
		JellyBean = 16,
		Kitkat = 19,
		Lollipop = 21,
		M = 23
	}

	public static partial class Build
	{
		public static readonly string Manufacturer = "Android";
		public static readonly string Model = "Launcher Phone";

		public static partial class VERSION
		{
			/// <summary>
			/// Fixed at Kitkat (19) with release 4.4 whatever the host, while Android reports the
			/// device's own version.
			/// </summary>
			public static readonly BuildVersionCodes SdkInt = BuildVersionCodes.Kitkat;
			public static readonly string Release = "4.4";
		}
	}

	// External storage is the folder sdcard in the device's data folder.
	public static partial class Environment
	{
		public const string DirectoryPictures = "Pictures";
		public const string DirectoryDownloads = "Download";

		public static Java.IO.File ExternalStorageDirectory => Android.App.Device.Folder("sdcard");

		public static Java.IO.File GetExternalStoragePublicDirectory(string type)
		{
			return new Java.IO.File(ExternalStorageDirectory, type);
		}
	}
}

namespace Android.Runtime
{
	public partial class RaiseThrowableEventArgs : EventArgs
	{
		public RaiseThrowableEventArgs(Exception e)
		{
			Exception = e;
		}

		public Exception Exception { get; }
		public bool Handled { get; set; }
	}

	public static partial class AndroidEnvironment
	{
		public static event EventHandler<RaiseThrowableEventArgs> UnhandledExceptionRaiser;

		// An exception nothing caught on the UI thread goes to the app's handlers first.
		internal static void Raise(Exception e)
		{
			try { UnhandledExceptionRaiser?.Invoke(null, new RaiseThrowableEventArgs(e)); } catch (Exception) { }
		}
	}

	[AttributeUsage(AttributeTargets.Class | AttributeTargets.Interface | AttributeTargets.Method | AttributeTargets.Property | AttributeTargets.Constructor | AttributeTargets.Field)]
	public sealed partial class RegisterAttribute : Attribute
	{
		public RegisterAttribute(string name)
		{
			Name = name;
		}

		public string Name { get; }
		public bool DoNotGenerateAcw { get; set; }
	}
}
