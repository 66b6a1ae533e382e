// Stands in for Mono.Android's Android.Content (Context, Intent, shared preferences kept in a file
// in the device's data folder, dialog interfaces), Android.Preferences and Android.Net.Uri.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using Android.App;
using Android.Content.Res;
using Android.OS;

namespace Android.Content
{
	public enum FileCreationMode
	{
		Private = 0,
		Append = 0x8000
	}

	[Flags]
	public enum ActivityFlags
	{
		ClearTask = 0x8000,
		NoAnimation = 0x10000,
		ReorderToFront = 0x20000,
		ForwardResult = 0x2000000,
		ClearTop = 0x4000000,
		MultipleTask = 0x8000000,
		NewTask = 0x10000000,
		SingleTop = 0x20000000,
		NoHistory = 0x40000000
	}

	public abstract partial class Context : Java.Lang.Object
	{
		public const string LayoutInflaterService = "layout_inflater";
		public const string InputMethodService = "input_method";
		public const string NotificationService = "notification";
		public const string TelephonyService = "phone";
		public const string ConnectivityService = "connectivity";
		public const string ClipboardService = "clipboard";

		public virtual Resources Resources => Device.Resources;
		public virtual AssetManager Assets => Device.Assets;
		public virtual Context ApplicationContext => Device.Application;
		public virtual string PackageName => Device.PackageName;

		public string GetString(int resId)
		{
			return Resources.GetString(resId);
		}

		public string GetString(int resId, params Java.Lang.Object[] formatArgs)
		{
			return Resources.GetString(resId, formatArgs);
		}

		public virtual Java.Lang.Object GetSystemService(string name)
		{
			return Device.Services.TryGetValue(name, out var make) ? make(this) : null;
		}

		public virtual void StartActivity(Intent intent)
		{
			Device.StartActivity(intent, null, -1);
		}

		public void StartActivity(Type type)
		{
			StartActivity(new Intent(this, type));
		}

		public virtual ISharedPreferences GetSharedPreferences(string name, FileCreationMode mode)
		{
			return SharedPreferences.Get(name);
		}
	}

	public partial class ContextWrapper : Context
	{
		public ContextWrapper()
		{
		}

		/// <summary>
		/// Unlike Android's ContextWrapper, which hands its calls on to the base context, this stub
		/// only keeps baseContext as BaseContext; Resources, Assets and the rest still come from
		/// Device.
		/// </summary>
		public ContextWrapper(Context baseContext)
		{
			BaseContext = baseContext;
		}

		public Context BaseContext { get; }
	}

	public partial class Intent : Java.Lang.Object, IParcelable
	{
		public const string ActionMain = "android.intent.action.MAIN";
		public const string ActionView = "android.intent.action.VIEW";
		public const string ActionSend = "android.intent.action.SEND";
		public const string ActionSendto = "android.intent.action.SENDTO";
		public const string ActionPick = "android.intent.action.PICK";
		public const string ActionGetContent = "android.intent.action.GET_CONTENT";
		public const string ActionChooser = "android.intent.action.CHOOSER";
		public const string CategoryOpenable = "android.intent.category.OPENABLE";
		public const string CategoryDefault = "android.intent.category.DEFAULT";
		public const string ExtraIntent = "android.intent.extra.INTENT";
		public const string ExtraTitle = "android.intent.extra.TITLE";
		public const string ExtraText = "android.intent.extra.TEXT";
		public const string ExtraStream = "android.intent.extra.STREAM";

		readonly List<string> categories = new List<string>();
		Bundle extras;

		public Intent()
		{
		}

		public Intent(Context packageContext, System.Type type)
		{
			Component = type;
		}

		public Intent(string action)
		{
			Action = action;
		}

		public Intent(string action, Android.Net.Uri uri)
		{
			Action = action;
			Data = uri;
		}

		public Intent(Intent o)
		{
			Component = o.Component;
			Action = o.Action;
			Data = o.Data;
			Type = o.Type;
			Flags = o.Flags;
			categories.AddRange(o.categories);
			if (o.extras != null)
				extras = new Bundle(o.extras);
		}

		// The activity class this intent starts; null for an intent meant for another app.
		internal System.Type Component { get; set; }

		public string Action { get; set; }
		public Android.Net.Uri Data { get; set; }
		public string Type { get; private set; }
		public ActivityFlags Flags { get; set; }

		Bundle Put(string name, object value)
		{
			(extras = extras ?? new Bundle())[name] = value;
			return extras;
		}

		public Intent SetAction(string action) { Action = action; return this; }
		public Intent SetData(Android.Net.Uri data) { Data = data; return this; }
		public Intent SetType(string type) { Type = type; return this; }
		public Intent AddCategory(string category) { categories.Add(category); return this; }
		public Intent AddFlags(ActivityFlags flags) { Flags |= flags; return this; }
		public Intent SetFlags(ActivityFlags flags) { Flags = flags; return this; }

		public Intent PutExtra(string name, string value) { Put(name, value); return this; }
		public Intent PutExtra(string name, bool value) { Put(name, value); return this; }
		public Intent PutExtra(string name, int value) { Put(name, value); return this; }
		public Intent PutExtra(string name, IParcelable value) { Put(name, value); return this; }
		public Intent PutStringArrayListExtra(string name, IList<string> value) { Put(name, value?.ToList()); return this; }

		public string GetStringExtra(string name) => extras?.GetString(name);
		public bool GetBooleanExtra(string name, bool defaultValue) => extras == null ? defaultValue : extras.GetBoolean(name, defaultValue);
		public int GetIntExtra(string name, int defaultValue) => extras == null ? defaultValue : extras.GetInt(name, defaultValue);
		public IList<string> GetStringArrayListExtra(string name) => extras?.GetStringArrayList(name);
		public Java.Lang.Object GetParcelableExtra(string name) => extras?[name] as Java.Lang.Object;

		public static Intent CreateChooser(Intent target, string title)
		{
			return new Intent(ActionChooser).PutExtra(ExtraIntent, target).PutExtra(ExtraTitle, title);
		}

		/// <summary>
		/// Android's Intent.toString gives the form Intent { act=... }; this stub gives the
		/// component's class name, or else the action, data, type and string extras joined by
		/// spaces.
		/// </summary>
		public override string ToString()
		{
			var texts = extras?.KeySet().Where(k => extras[k] is string).Select(k => k + "=\"" + extras[k] + "\"");
			return Component != null ? Component.Name : string.Join(" ", new[] { Action, Data?.ToString(), Type }.Concat(texts ?? new string[0]).Where(s => s != null));
		}
	}

	public interface ISharedPreferences
	{
		IDictionary<string, object> All { get; }
		bool Contains(string key);
		string GetString(string key, string defValue);
		int GetInt(string key, int defValue);
		long GetLong(string key, long defValue);
		float GetFloat(string key, float defValue);
		bool GetBoolean(string key, bool defValue);
		ISharedPreferencesEditor Edit();
	}

	public interface ISharedPreferencesEditor
	{
		ISharedPreferencesEditor PutString(string key, string value);
		ISharedPreferencesEditor PutInt(string key, int value);
		ISharedPreferencesEditor PutLong(string key, long value);
		ISharedPreferencesEditor PutFloat(string key, float value);
		ISharedPreferencesEditor PutBoolean(string key, bool value);
		ISharedPreferencesEditor Remove(string key);
		ISharedPreferencesEditor Clear();
		bool Commit();
		void Apply();
	}

	// One preferences file, <data>/shared_prefs/<name>.xml, in Android's own <map> format.
	class SharedPreferences : Java.Lang.Object, ISharedPreferences
	{
		static readonly Dictionary<string, SharedPreferences> open = new Dictionary<string, SharedPreferences>();
		readonly Dictionary<string, object> map = new Dictionary<string, object>();
		readonly string path;

		SharedPreferences(string path)
		{
			this.path = path;
			if (!File.Exists(path))
				return;
			foreach (var e in XDocument.Load(path).Root.Elements())
			{
				string v = (string)e.Attribute("value");
				map[(string)e.Attribute("name")] = e.Name.LocalName switch {
					"int" => int.Parse(v), "long" => long.Parse(v), "float" => float.Parse(v, System.Globalization.CultureInfo.InvariantCulture),
					"boolean" => bool.Parse(v), _ => (object)e.Value
				};
			}
		}

		internal static SharedPreferences Get(string name)
		{
			lock (open)
			{
				if (!open.TryGetValue(name, out var prefs))
					open[name] = prefs = new SharedPreferences(Path.Combine(Device.Folder("shared_prefs").Path, name + ".xml"));
				return prefs;
			}
		}

		public IDictionary<string, object> All { get { lock (map) return new Dictionary<string, object>(map); } }
		public bool Contains(string key) { lock (map) return map.ContainsKey(key); }

		/// <summary>
		/// A stored value of another type gives defValue here, whereas Android's getters throw
		/// ClassCastException in that case.
		/// </summary>
		T Get<T>(string key, T defValue)
		{
			lock (map)
				return map.TryGetValue(key, out object v) && v is T t ? t : defValue;
		}

		public string GetString(string key, string defValue) => Get(key, defValue);
		public int GetInt(string key, int defValue) => Get(key, defValue);
		public long GetLong(string key, long defValue) => Get(key, defValue);
		public float GetFloat(string key, float defValue) => Get(key, defValue);
		public bool GetBoolean(string key, bool defValue) => Get(key, defValue);
		public ISharedPreferencesEditor Edit() => new Editor(this);

		void Save()
		{
			var root = new XElement("map");
			foreach (var kv in map.OrderBy(kv => kv.Key))
			{
				if (kv.Value is string s)
					root.Add(new XElement("string", new XAttribute("name", kv.Key), s));
				else
					root.Add(new XElement(kv.Value is bool ? "boolean" : kv.Value is int ? "int" : kv.Value is long ? "long" : "float",
						new XAttribute("name", kv.Key), new XAttribute("value", Convert.ToString(kv.Value, System.Globalization.CultureInfo.InvariantCulture).ToLowerInvariant())));
			}
			// Written whole, then put in place, so a phone stopped mid-write keeps its last preferences.
			new XDocument(root).Save(path + ".new");
			File.Move(path + ".new", path, true);
		}

		class Editor : Java.Lang.Object, ISharedPreferencesEditor
		{
			readonly SharedPreferences prefs;
			readonly Dictionary<string, object> changes = new Dictionary<string, object>();
			bool clear;

			internal Editor(SharedPreferences prefs)
			{
				this.prefs = prefs;
			}

			ISharedPreferencesEditor Put(string key, object value) { changes[key] = value; return this; }
			public ISharedPreferencesEditor PutString(string key, string value) => Put(key, value);
			public ISharedPreferencesEditor PutInt(string key, int value) => Put(key, value);
			public ISharedPreferencesEditor PutLong(string key, long value) => Put(key, value);
			public ISharedPreferencesEditor PutFloat(string key, float value) => Put(key, value);
			public ISharedPreferencesEditor PutBoolean(string key, bool value) => Put(key, value);
			public ISharedPreferencesEditor Remove(string key) => Put(key, null);
			public ISharedPreferencesEditor Clear() { clear = true; return this; }

			public bool Commit()
			{
				lock (prefs.map)
				{
					if (clear)
						prefs.map.Clear();
					foreach (var kv in changes)
					{
						if (kv.Value == null)
							prefs.map.Remove(kv.Key);
						else
							prefs.map[kv.Key] = kv.Value;
					}
					prefs.Save();
				}
				return true;
			}

			/// <summary>
			/// Android's apply writes to disk in the background; here it commits, saving the file,
			/// before it returns.
			/// </summary>
			public void Apply()
			{
				Commit();
			}
		}
	}

	public interface IDialogInterface
	{
		void Cancel();
		void Dismiss();
	}

	public interface IDialogInterfaceOnDismissListener
	{
		void OnDismiss(IDialogInterface dialog);
	}

	public interface IDialogInterfaceOnCancelListener
	{
		void OnCancel(IDialogInterface dialog);
	}

	public partial class DialogClickEventArgs : EventArgs
	{
		public DialogClickEventArgs(int which)
		{
			Which = which;
		}

		public int Which { get; }
	}
}

namespace Android.Preferences
{
	public static partial class PreferenceManager
	{
		public static Android.Content.ISharedPreferences GetDefaultSharedPreferences(Android.Content.Context context)
		{
			return context.GetSharedPreferences(context.PackageName + "_preferences", Android.Content.FileCreationMode.Private);
		}
	}
}

namespace Android.Net
{
	public partial class Uri : Java.Lang.Object, IParcelable
	{
		readonly string text;

		Uri(string text)
		{
			this.text = text;
			int colon = text.IndexOf(':');
			int slash = text.IndexOf('/');
			string rest = text;
			if (colon > 0 && (slash < 0 || colon < slash))
			{
				Scheme = text.Substring(0, colon);
				rest = text.Substring(colon + 1);
			}
			int end = rest.IndexOfAny(new[] { '?', '#' });
			if (end >= 0)
				rest = rest.Substring(0, end);
			if (rest.StartsWith("//"))
			{
				int p = rest.IndexOf('/', 2);
				Authority = p < 0 ? rest.Substring(2) : rest.Substring(2, p - 2);
				rest = p < 0 ? "" : rest.Substring(p);
			}
			Path = System.Uri.UnescapeDataString(rest);
		}

		public string Scheme { get; }
		public string Authority { get; }
		public string Path { get; }
		public string LastPathSegment => PathSegments.LastOrDefault();
		public IList<string> PathSegments => Path.Split(new[] { '/' }, StringSplitOptions.RemoveEmptyEntries);

		public static Uri Parse(string uriString)
		{
			return new Uri(uriString);
		}

		public static Uri FromFile(Java.IO.File file)
		{
			return new Uri("file://" + file.AbsolutePath);
		}

		/// <summary>
		/// Android's withAppendedPath adds the segment as already encoded; this stub encodes it, so
		/// a/b becomes a%2Fb.
		/// </summary>
		public static Uri WithAppendedPath(Uri baseUri, string pathSegment)
		{
			return new Uri(baseUri.text.TrimEnd('/') + "/" + Encode(pathSegment));
		}

		/// <summary>
		/// EscapeDataString also escapes ! ' ( ) *, which Android's Uri.encode leaves as they are:
		/// (smile) gives %28smile%29 here.
		/// </summary>
		public static string Encode(string s)
		{
			return System.Uri.EscapeDataString(s);
		}

		public override string ToString()
		{
			return text;
		}

		public override bool Equals(object obj)
		{
			return obj is Uri u && u.text == text;
		}

		public override int GetHashCode()
		{
			return text.GetHashCode();
		}
	}
}
