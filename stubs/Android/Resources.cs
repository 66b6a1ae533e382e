// Stands in for Mono.Android's resources: Android.Content.Res.Resources and AssetManager, read
// from the app's generated Gem.Droid.Resource class and the resource files copied beside the app;
// the framework's own ids (Android.Resource); Android.Graphics.Color, Rect and the drawables.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;
using System.Xml.Linq;
using Android.Graphics;
using Android.Graphics.Drawables;

namespace Android
{
	// The framework's resources the app names (values as in Android's R).
	public sealed partial class Resource
	{
		public sealed partial class Id
		{
			public const int Home = 0x0102002c;
			public const int Text1 = 0x01020014;
			public const int Text2 = 0x01020015;
			public const int Content = 0x01020002;
			public const int List = 0x0102000a;
			public const int Empty = 0x01020004;
			public const int Message = 0x0102000b;
			public const int Title = 0x01020016;
			// Found by name only (GetIdentifier), as on a device.
			internal const int TitleDivider = 0x010200f0;
			internal const int AlertTitle = 0x010200f1;
		}

		public sealed partial class Layout
		{
			public const int SimpleListItem1 = 0x01090003;
			public const int SimpleSpinnerItem = 0x01090008;
			public const int SimpleSpinnerDropDownItem = 0x01090009;
			public const int SimpleDropDownItem1Line = 0x0109000a;
			public const int SimpleListItemMultipleChoice = 0x01090010;
		}

		public sealed partial class Color
		{
			public const int Black = 0x0106000c;
			public const int Transparent = 0x0106000d;
			public const int White = 0x0106000b;
			public const int HoloBlueDark = 0x01060013;
			public const int HoloGreenLight = 0x01060014;
			public const int HoloRedLight = 0x01060016;
			public const int HoloBlueBright = 0x0106001b;
		}

		public sealed partial class String
		{
			public const int Cancel = 0x01040000;
			public const int No = 0x01040009;
			public const int Ok = 0x0104000a;
			public const int Yes = 0x01040013;
		}

		public sealed partial class Style
		{
			public const int ThemeHoloLight = 0x0103006e;
		}
	}
}

namespace Android.Content.Res
{
	// The device's resource table: id <-> (kind, name) from the app's Resource class and the
	// framework's, values from Resources/values/*.xml, layouts and menus from their XML files.
	static class Res
	{
		internal static string Dir;
		static readonly Dictionary<int, (string Kind, string Name)> names = new Dictionary<int, (string, string)>();
		static readonly Dictionary<string, int> ids = new Dictionary<string, int>();
		static readonly Dictionary<string, int> idsIgnoringCase = new Dictionary<string, int>(StringComparer.OrdinalIgnoreCase);
		static readonly Dictionary<string, object> values = new Dictionary<string, object>();
		static readonly Dictionary<string, string> framework = new Dictionary<string, string> {
			["color/Black"] = "#ff000000", ["color/Transparent"] = "#00000000", ["color/White"] = "#ffffffff",
			["color/HoloBlueDark"] = "#ff0099cc", ["color/HoloGreenLight"] = "#ff99cc00", ["color/HoloRedLight"] = "#ffff4444",
			["color/HoloBlueBright"] = "#ff00ddff", ["string/Cancel"] = "Cancel", ["string/No"] = "No", ["string/Ok"] = "OK", ["string/Yes"] = "Yes"
		};

		internal static void Load(Assembly app, string dir)
		{
			Dir = dir;
			Add(typeof(Android.Resource), true);
			var resource = app.GetTypes().FirstOrDefault(t => t.Name == "Resource" && t.DeclaringType == null && t.Namespace != null && !t.Namespace.StartsWith("Android"));
			if (resource != null)
				Add(resource, false);
			var folder = Find("Resources", "values");
			if (folder == null)
				return;
			foreach (var file in Directory.GetFiles(folder, "*.xml").OrderBy(f => f))
			{
				foreach (var e in XDocument.Load(file).Root.Elements())
				{
					string kind = e.Name.LocalName, name = (string)e.Attribute("name");
					if (kind == "item")
						kind = (string)e.Attribute("type");
					if (kind.EndsWith("array"))
						values["array/" + name] = e.Elements("item").Select(i => i.Value).ToArray();
					else if (name != null)
						values[kind + "/" + name] = kind == "style" ? (object)e : e.Value;
				}
			}
		}

		static void Add(Type resource, bool isFramework)
		{
			foreach (var kindClass in resource.GetNestedTypes(BindingFlags.Public | BindingFlags.NonPublic))
			{
				string kind = kindClass.Name switch {
					"Dimension" => "dimen", "Attribute" => "attr", "Animation" => "anim", _ => kindClass.Name.ToLowerInvariant()
				};
				foreach (var f in kindClass.GetFields(BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Static))
				{
					if (f.FieldType != typeof(int))
						continue;
					int id = (int)f.GetValue(null);
					string key = (isFramework ? "android:" : "") + kind + "/" + f.Name;
					names[id] = (kind, (isFramework ? "android:" : "") + f.Name);
					ids[key] = id;
					if (isFramework)
						idsIgnoringCase[key.Replace("_", "")] = id;
					else
						idsIgnoringCase.TryAdd(key, id);
				}
			}
		}

		// A file or folder under the app's output folder, its names matched case-insensitively.
		internal static string Find(params string[] parts)
		{
			string path = Dir;
			foreach (var part in parts)
			{
				if (path == null || !Directory.Exists(path))
					return null;
				path = Directory.GetFileSystemEntries(path).FirstOrDefault(p => string.Equals(System.IO.Path.GetFileName(p), part, StringComparison.OrdinalIgnoreCase));
			}
			return path;
		}

		internal static (string Kind, string Name) Name(int id)
		{
			return names.TryGetValue(id, out var n) ? n : throw new Resources.NotFoundException("Resource ID #0x" + id.ToString("x"));
		}

		internal static string IdName(int id)
		{
			return names.TryGetValue(id, out var n) ? n.Name : id == 0 || id == -1 ? null : id.ToString();
		}

		// The id of kind/name ("android:" names the framework's); 0 if there is none.
		internal static int Id(string kind, string name)
		{
			bool fw = name.StartsWith("android:");
			string key = kind + "/" + (fw ? name.Substring(8) : name);
			if (fw)
				key = "android:" + key.Replace("_", "");
			return ids.TryGetValue(key, out int id) || idsIgnoringCase.TryGetValue(key, out id) || idsIgnoringCase.TryGetValue(key.Replace("_", ""), out id) ? id : 0;
		}

		// Resolves a reference like "@string/x", "@+id/x", "@android:color/y" to its id; 0 if it is none.
		internal static int Ref(string value)
		{
			var m = Regex.Match(value ?? "", @"^@\+?(android:)?(\w+)/(.+)$");
			return m.Success ? Id(m.Groups[2].Value, m.Groups[1].Value + m.Groups[3].Value) : 0;
		}

		internal static object Value(int id, string kind)
		{
			var n = Name(id);
			if (n.Kind != kind && !(kind == "array" && n.Kind == "array"))
				throw new Resources.NotFoundException(n.Kind + "/" + n.Name + " is not a " + kind);
			if (n.Name.StartsWith("android:"))
				return framework.TryGetValue(kind + "/" + n.Name.Substring(8), out string fv) ? fv : throw new Resources.NotFoundException(n.Name);
			return values.TryGetValue(kind + "/" + n.Name, out object v) ? v : throw new Resources.NotFoundException(kind + "/" + n.Name);
		}

		// A text attribute or value: a reference is looked up, a literal unescaped as aapt does.
		internal static string Text(string value)
		{
			if (value == null)
				return null;
			if (value.StartsWith("@"))
			{
				int id = Ref(value);
				return id != 0 ? Text((string)Value(id, Name(id).Kind)) : value;
			}
			value = value.Trim();
			if (value.Length > 1 && value.StartsWith("\"") && value.EndsWith("\""))
				value = value.Substring(1, value.Length - 2);
			return Regex.Replace(value, @"\\(u[0-9a-fA-F]{4}|.)", m => m.Groups[1].Value switch {
				"n" => "\n", "t" => "\t", var u when u.Length == 5 => ((char)Convert.ToInt32(u.Substring(1), 16)).ToString(), var c => c
			});
		}

		internal static XElement Xml(int id, string kind)
		{
			var n = Name(id);
			string file = n.Kind == kind ? Find("Resources", kind, n.Name + ".xml") : null;
			return file != null ? XDocument.Load(file).Root : throw new Resources.NotFoundException(kind + " #0x" + id.ToString("x") + " (" + n.Name + ")");
		}

		internal static Color ParseColor(string value)
		{
			return value.StartsWith("@") ? ParseColor((string)Value(Ref(value), "color")) : Color.ParseColor(value.Trim());
		}
	}

	public partial class Resources : Java.Lang.Object
	{
		public partial class NotFoundException : Exception
		{
			public NotFoundException(string message) : base(message)
			{
			}
		}

		internal Resources()
		{
		}

		public string GetString(int id)
		{
			return Res.Text((string)Res.Value(id, "string"));
		}

		public string GetString(int id, params Java.Lang.Object[] formatArgs)
		{
			return JavaFormat(GetString(id), formatArgs);
		}

		public string GetText(int id)
		{
			return GetString(id);
		}

		public string[] GetStringArray(int id)
		{
			return ((string[])Res.Value(id, "array")).Select(Res.Text).ToArray();
		}

		public Color GetColor(int id)
		{
			return Res.ParseColor((string)Res.Value(id, "color"));
		}

		public Drawable GetDrawable(int id)
		{
			var n = Res.Name(id);
			// Anything but a color becomes a drawable kept by name, whatever its file holds,
			// whereas Android inflates the real kind, such as a bitmap or shape drawable.
			return n.Kind == "color" ? new ColorDrawable(GetColor(id)) : new Drawable(n.Name);
		}

		public int GetIdentifier(string name, string defType, string defPackage)
		{
			var m = Regex.Match(name, @"^(?:(\w[\w.]*):)?(?:(\w+)/)?(.+)$");
			string package = m.Groups[1].Success ? m.Groups[1].Value : defPackage;
			string type = m.Groups[2].Success ? m.Groups[2].Value : defType;
			return type == null ? 0 : Res.Id(type, (package == "android" ? "android:" : "") + m.Groups[3].Value);
		}

		public Android.Util.DisplayMetrics DisplayMetrics { get; } = new Android.Util.DisplayMetrics();
		public Configuration Configuration { get; } = new Configuration();

		// Java's %s / %1$s / %d formats.
		internal static string JavaFormat(string format, object[] args)
		{
			int next = 0;
			// Flags, width and precision are matched but dropped, and x prints decimal, so %.2f of
			// 1.5 gives 1.5 and %x of 255 gives 255, where Java gives 1.50 and ff.
			return Regex.Replace(format, @"%(?:(\d+)\$)?([-+ 0,(#]*\d*(?:\.\d+)?)([sdfxX%n])", m => {
				if (m.Groups[3].Value == "%")
					return "%";
				if (m.Groups[3].Value == "n")
					return "\n";
				int i = m.Groups[1].Success ? int.Parse(m.Groups[1].Value) - 1 : next++;
				object a = args[i] is Java.Lang.Object o && o.Value != null ? o.Value : args[i];
				return Convert.ToString(a, CultureInfo.InvariantCulture);
			});
		}
	}

	public partial class Configuration : Java.Lang.Object
	{
		public Java.Util.Locale Locale => Java.Util.Locale.Default;
	}

	public partial class AssetManager : Java.Lang.Object
	{
		internal AssetManager()
		{
		}

		public Stream Open(string fileName)
		{
			// Names match case-insensitively here, whereas asset names on a device are
			// case-sensitive.
			string path = Res.Find(new[] { "Assets" }.Concat(fileName.Split('/')).ToArray());
			return path != null && File.Exists(path) ? File.OpenRead(path) : throw new FileNotFoundException(fileName);
		}

		public string[] List(string path)
		{
			string dir = Res.Find(new[] { "Assets" }.Concat(path.Split(new[] { '/' }, StringSplitOptions.RemoveEmptyEntries)).ToArray());
			return dir != null && Directory.Exists(dir) ? Directory.GetFileSystemEntries(dir).Select(System.IO.Path.GetFileName).OrderBy(s => s).ToArray() : new string[0];
		}
	}
}

namespace Android.Graphics
{
	public partial struct Color
	{
		readonly uint argb;

		public Color(int argb)
		{
			this.argb = unchecked((uint)argb);
		}

		public Color(int r, int g, int b) : this(r, g, b, 255)
		{
		}

		public Color(int r, int g, int b, int a)
		{
			argb = (uint)(a & 255) << 24 | (uint)(r & 255) << 16 | (uint)(g & 255) << 8 | (uint)(b & 255);
		}

		public byte A => (byte)(argb >> 24);
		public byte R => (byte)(argb >> 16);
		public byte G => (byte)(argb >> 8);
		public byte B => (byte)argb;

		public static Color Transparent => new Color(0);
		public static Color Black => new Color(unchecked((int)0xff000000));
		public static Color White => new Color(unchecked((int)0xffffffff));

		public int ToArgb()
		{
			return unchecked((int)argb);
		}

		public static Color ParseColor(string colorString)
		{
			string hex = colorString.TrimStart('#');
			// Three- and four-digit forms are widened here, #abc to #aabbcc, whereas Android's
			// Color.parseColor takes only six or eight hex digits or a color name; color names are
			// not known here.
			if (hex.Length <= 4)
				hex = string.Concat(hex.Select(c => new string(c, 2)));
			uint v = uint.Parse(hex, NumberStyles.HexNumber);
			return new Color(unchecked((int)(hex.Length == 6 ? v | 0xff000000 : v)));
		}

		public override string ToString()
		{
			return "#" + argb.ToString("x8");
		}
	}

	public partial class Rect : Java.Lang.Object
	{
		public int Left, Top, Right, Bottom;

		public Rect()
		{
		}

		public Rect(int left, int top, int right, int bottom)
		{
			Left = left;
			Top = top;
			Right = right;
			Bottom = bottom;
		}

		public int Width() => Right - Left;
		public int Height() => Bottom - Top;
	}
}

namespace Android.Graphics.Drawables
{
	// A drawable resource, kept by name (nothing is drawn).
	public partial class Drawable : Java.Lang.Object
	{
		internal readonly string Name;

		public Drawable()
		{
		}

		internal Drawable(string name)
		{
			Name = name;
			// Every named drawable is 48 by 48 here, whereas Android sizes a bitmap drawable from
			// its image.
			Bounds = new Rect(0, 0, 48, 48);
		}

		public Rect Bounds { get; set; } = new Rect();
		public int Alpha { get; private set; } = 255;
		/// <summary>
		/// Follows Bounds, so SetBounds changes it, whereas Android's base Drawable returns -1 and
		/// subclasses report their content's size regardless of bounds.
		/// </summary>
		public virtual int IntrinsicWidth => Bounds.Width();
		public virtual int IntrinsicHeight => Bounds.Height();

		public void SetAlpha(int alpha)
		{
			Alpha = alpha;
		}

		public void SetBounds(int left, int top, int right, int bottom)
		{
			Bounds = new Rect(left, top, right, bottom);
		}

		// Kept by its source name, e.g. an asset's path (nothing is decoded).
		public static Drawable CreateFromStream(Stream stream, string srcName)
		{
			// The stream is never read, so data that is not an image still gives a drawable,
			// whereas Android returns null when it cannot decode.
			return new Drawable(srcName);
		}

		public override string ToString()
		{
			return Name ?? GetType().Name;
		}
	}

	public partial class ColorDrawable : Drawable
	{
		public ColorDrawable(Color color)
		{
			Color = color;
		}

		public Color Color { get; set; }

		public override string ToString()
		{
			return Color.ToString();
		}
	}
}
