// Stands in for Mono.Android's Java.Lang, Java.IO and Java.Util bindings: the base object, char
// sequences, and files that are real files on this machine.
using System;
using System.Globalization;
using System.IO;
using System.Linq;

namespace Java.Lang
{
	public interface ICharSequence
	{
		int Length();
		char CharAt(int index);
	}

	// The base of every binding object. Strings and ints stored in Tag or returned from GetItem are
	// wrapped in it, and come back out with ToString() and (int).
	public partial class Object : IDisposable
	{
		internal object Value;

		public Object()
		{
		}

		internal Object(object value)
		{
			Value = value;
		}

		public static implicit operator Object(string value)
		{
			return value == null ? null : new Object(value);
		}

		public static implicit operator Object(int value)
		{
			return new Object(value);
		}

		public static implicit operator Object(long value)
		{
			return new Object(value);
		}

		public static implicit operator Object(bool value)
		{
			return new Object(value);
		}

		public static explicit operator int(Object value)
		{
			return Convert.ToInt32(value.Value);
		}

		public static explicit operator long(Object value)
		{
			return Convert.ToInt64(value.Value);
		}

		public static explicit operator bool(Object value)
		{
			return (bool)value.Value;
		}

		public static explicit operator string(Object value)
		{
			return value?.ToString();
		}

		public override string ToString()
		{
			return Value != null ? Convert.ToString(Value, CultureInfo.InvariantCulture) : base.ToString();
		}

		public override bool Equals(object obj)
		{
			return Value != null && obj is Object o ? Equals(Value, o.Value) : base.Equals(obj);
		}

		public override int GetHashCode()
		{
			return Value != null ? Value.GetHashCode() : base.GetHashCode();
		}

		public void Dispose()
		{
			Dispose(true);
		}

		protected virtual void Dispose(bool disposing)
		{
		}
	}

	// A plain text char sequence (Java's String as seen through ICharSequence).
	internal class CharSequence : Object, ICharSequence
	{
		internal CharSequence(string text) : base(text ?? "")
		{
		}

		public int Length()
		{
			return ToString().Length;
		}

		public char CharAt(int index)
		{
			return ToString()[index];
		}
	}

	// A Java class, named by the binding type it stands for.
	public partial class Class : Object
	{
		internal readonly Type Type;

		Class(Type type)
		{
			Type = type;
		}

		public static Class FromType(Type type) => new Class(type);
	}

	public static partial class JavaSystem
	{
		public static long CurrentTimeMillis()
		{
			return DateTimeOffset.UtcNow.ToUnixTimeMilliseconds();
		}
	}
}

namespace Java.IO
{
	public partial class File : Java.Lang.Object
	{
		public static readonly string Separator = "/";

		public File(string path)
		{
			Path = path;
		}

		public File(File dir, string name) : this(System.IO.Path.Combine(dir.Path, name))
		{
		}

		public File(string dir, string name) : this(System.IO.Path.Combine(dir, name))
		{
		}

		public string Path { get; }
		public string AbsolutePath => System.IO.Path.GetFullPath(Path);
		/// <summary>
		/// Gives the same as AbsolutePath; Java's canonical path also resolves symbolic links,
		/// which this stub does not.
		/// </summary>
		public string CanonicalPath => System.IO.Path.GetFullPath(Path);
		public string Name => System.IO.Path.GetFileName(Path);
		public bool IsFile => System.IO.File.Exists(Path);
		public bool IsDirectory => Directory.Exists(Path);

		public bool Exists()
		{
			return IsFile || IsDirectory;
		}

		public bool Mkdirs()
		{
			if (Exists())
				return false;
			Directory.CreateDirectory(Path);
			return true;
		}

		/// <summary>
		/// A directory that still holds entries makes Directory.Delete throw an IOException in this
		/// stub, where Java's File.delete returns false.
		/// </summary>
		public bool Delete()
		{
			if (IsFile)
				System.IO.File.Delete(Path);
			else if (IsDirectory)
				Directory.Delete(Path);
			else
				return false;
			return true;
		}

		public long Length()
		{
			return IsFile ? new FileInfo(Path).Length : 0;
		}

		public File[] ListFiles()
		{
			// Entries come back sorted by path, an order Java does not guarantee.
			return IsDirectory ? Directory.GetFileSystemEntries(Path).OrderBy(p => p).Select(p => new File(p)).ToArray() : null;
		}

		public override string ToString()
		{
			return Path;
		}
	}

	public partial class FileInputStream : Java.Lang.Object
	{
		readonly FileStream stream;

		public FileInputStream(File file)
		{
			stream = System.IO.File.OpenRead(file.Path);
		}

		public int Read(byte[] buffer)
		{
			int n = stream.Read(buffer, 0, buffer.Length);
			return n == 0 ? -1 : n;
		}

		public void Close()
		{
			stream.Dispose();
		}
	}
}

namespace Java.Util
{
	public partial class Locale : Java.Lang.Object
	{
		public Locale(string language) : this(language, "")
		{
		}

		public Locale(string language, string country)
		{
			Language = (language ?? "").ToLowerInvariant();
			Country = (country ?? "").ToUpperInvariant();
		}

		// The device's locale.
		public static Locale Default { get; set; } = new Locale("en", "US");

		public string Language { get; }
		public string Country { get; }

		/// <summary>
		/// The locale argument is ignored and the name is always the .NET English region name,
		/// where Java names the country in the given locale's language.
		/// </summary>
		public string GetDisplayCountry(Locale locale)
		{
			// The regions of the phone-number list that .NET has no name for.
			string other = Country == "001" ? "World" : Country == "AC" ? "Ascension Island" : Country == "TA" ? "Tristan da Cunha" : Country == "EH" ? "Western Sahara" : null;
			if (other != null)
				return other;
			try { return Country.Length == 2 ? new RegionInfo(Country).EnglishName : Country; } catch (ArgumentException) { return Country; }
		}

		public string GetDisplayCountry() => GetDisplayCountry(Default);

		public override string ToString()
		{
			return Country.Length > 0 ? Language + "_" + Country : Language;
		}
	}

	public partial class TimeZone : Java.Lang.Object
	{
		readonly TimeZoneInfo zone;

		TimeZone(TimeZoneInfo zone)
		{
			this.zone = zone;
		}

		public static TimeZone Default => new TimeZone(TimeZoneInfo.Local);

		public string ID => zone.Id;

		// The offset from UTC, in milliseconds, at the given time (ms since the epoch).
		public int GetOffset(long date)
		{
			return (int)zone.GetUtcOffset(DateTimeOffset.FromUnixTimeMilliseconds(date)).TotalMilliseconds;
		}
	}

	public partial class Calendar : Java.Lang.Object
	{
	}
}
