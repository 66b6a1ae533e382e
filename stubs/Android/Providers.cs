// Stands in for Mono.Android's content providers: Android.Database's cursor, the ContentResolver
// with the phone book (ContactsContract, kept in <data>/contacts.txt, filled by the launcher's
// `contact add` and by ApplyBatch), MediaStore and DocumentsContract over real files (the media
// index is <data>/media.txt: one path a line, its id is the line number), and Settings.Secure.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using Android.App;
using Android.Content.PM;
using Android.Database;
using Android.Provider;
using Uri = Android.Net.Uri;

namespace Android.Database
{
	public interface ICursor : IDisposable
	{
		int Count { get; }
		bool MoveToFirst();
		bool MoveToNext();
		int GetColumnIndex(string columnName);
		int GetColumnIndexOrThrow(string columnName);
		string GetString(int columnIndex);
		long GetLong(int columnIndex);
		int GetInt(int columnIndex);
		byte[] GetBlob(int columnIndex);
		void Close();
	}

	// A cursor over rows held in memory.
	public partial class MatrixCursor : Java.Lang.Object, ICursor
	{
		readonly string[] columns;
		readonly List<object[]> rows = new List<object[]>();
		int position = -1;

		public MatrixCursor(string[] columnNames)
		{
			columns = columnNames;
		}

		public void AddRow(object[] columnValues)
		{
			rows.Add(columnValues);
		}

		public int Count => rows.Count;
		public bool MoveToFirst() => (position = 0) < rows.Count;
		public bool MoveToNext() => ++position < rows.Count;
		public int GetColumnIndex(string columnName) => Array.IndexOf(columns, columnName);

		public int GetColumnIndexOrThrow(string columnName)
		{
			int i = GetColumnIndex(columnName);
			return i >= 0 ? i : throw new ArgumentException("column '" + columnName + "' does not exist");
		}

		object Cell(int i)
		{
			if (position < 0 || position >= rows.Count)
				throw new IndexOutOfRangeException("cursor index " + position + " of " + rows.Count);
			return rows[position][i];
		}

		public string GetString(int columnIndex) => Cell(columnIndex) is object v ? Convert.ToString(v, System.Globalization.CultureInfo.InvariantCulture) : null;
		public long GetLong(int columnIndex) => Cell(columnIndex) is object v && !(v is byte[]) ? Convert.ToInt64(v) : 0;
		public int GetInt(int columnIndex) => (int)GetLong(columnIndex);
		public byte[] GetBlob(int columnIndex) => Cell(columnIndex) as byte[];

		public void Close()
		{
		}
	}
}

namespace Android.Content
{
	public abstract partial class Context
	{
		public virtual ContentResolver ContentResolver => ContentResolver.Instance;
		public virtual PackageManager PackageManager => PackageManager.Instance;
	}

	public static partial class ContentUris
	{
		public static Uri WithAppendedId(Uri contentUri, long id)
		{
			return Uri.Parse(contentUri.ToString().TrimEnd('/') + "/" + id);
		}
	}

	public partial class ContentProviderOperation : Java.Lang.Object
	{
		internal Uri Uri;
		internal readonly Dictionary<string, object> Values = new Dictionary<string, object>();
		internal readonly Dictionary<string, int> BackReferences = new Dictionary<string, int>();

		public static Builder NewInsert(Uri uri)
		{
			return new Builder(new ContentProviderOperation { Uri = uri });
		}

		public partial class Builder : Java.Lang.Object
		{
			readonly ContentProviderOperation op;

			internal Builder(ContentProviderOperation op)
			{
				this.op = op;
			}

			public Builder WithValue(string key, object value) { op.Values[key] = value; return this; }
			public Builder WithValueBackReference(string key, int previousResult) { op.BackReferences[key] = previousResult; return this; }
			public ContentProviderOperation Build() => op;
		}
	}

	public partial class ContentProviderResult : Java.Lang.Object
	{
		public ContentProviderResult(Uri uri)
		{
			Uri = uri;
		}

		public Uri Uri { get; }
	}

	public partial class ContentResolver : Java.Lang.Object
	{
		internal static readonly ContentResolver Instance = new ContentResolver();

		// The rows of a provider's table, filtered by a "column=?" selection; null for a provider
		// this device does not have (as Android answers).
		public ICursor Query(Uri uri, string[] projection, string selection, string[] selectionArgs, string sortOrder)
		{
			string[] columns;
			var rows = Rows(uri, out columns);
			if (rows == null)
				return null;
			// Only a selection of the single form "column=?" filters, matched against the first
			// argument; any other selection is ignored and every row is returned, and sortOrder is
			// never used, whereas Android applies both as SQL.
			var m = selection == null ? null : Regex.Match(selection, @"^\s*(\w+)\s*=\s*\?\s*$");
			if (m != null && m.Success)
				rows = rows.Where(r => Convert.ToString(r[Array.IndexOf(columns, m.Groups[1].Value)]) == selectionArgs[0]);
			projection = projection ?? columns;
			var cursor = new MatrixCursor(projection);
			foreach (var r in rows)
				cursor.AddRow(projection.Select(c => Array.IndexOf(columns, c) is int i && i >= 0 ? r[i] : null).ToArray());
			return cursor;
		}

		public Stream OpenInputStream(Uri uri)
		{
			var segments = uri.PathSegments;
			if (uri.Authority == ContactsContract.Authority && segments.Count == 3 && segments[2] == ContactsContract.Contacts.Photo.ContentDirectory)
			{
				var photo = PhoneBook.Load().FirstOrDefault(c => c.Id.ToString() == segments[1])?.Photo;
				return photo != null ? new MemoryStream(photo) : throw new FileNotFoundException("no photo: " + uri);
			}
			string path = MediaIndex.PathOf(uri) ?? throw new FileNotFoundException("no content provider for " + uri);
			return File.OpenRead(path);
		}

		public ContentProviderResult[] ApplyBatch(string authority, IList<ContentProviderOperation> operations)
		{
			if (authority != ContactsContract.Authority)
				throw new ArgumentException("unknown authority " + authority);
			var book = PhoneBook.Load();
			var results = new List<ContentProviderResult>();
			foreach (var op in operations)
			{
				var values = new Dictionary<string, object>(op.Values);
				foreach (var back in op.BackReferences)
					values[back.Key] = long.Parse(results[back.Value].Uri.LastPathSegment);
				if (op.Uri.Equals(ContactsContract.RawContacts.ContentUri))
				{
					// Raw contact inserts ignore their values, such as account type and name; the
					// new contact simply takes an id one above the highest.
					var contact = new PhoneBook.Contact { Id = book.Count == 0 ? 1 : book.Max(c => c.Id) + 1, Name = "" };
					book.Add(contact);
					results.Add(new ContentProviderResult(ContentUris.WithAppendedId(op.Uri, contact.Id)));
				}
				else if (op.Uri.Equals(ContactsContract.Data.ContentUri))
				{
					var contact = book.First(c => values.TryGetValue(ContactsContract.CommonDataKinds.Phone.InterfaceConsts.RawContactId, out object id) && c.Id == Convert.ToInt64(id));
					// A data row whose mime type is not name, phone or photo is accepted and its
					// values are dropped, whereas Android stores it.
					values.TryGetValue(ContactsContract.Data.InterfaceConsts.Mimetype, out object type);
					if ((string)type == ContactsContract.CommonDataKinds.StructuredName.ContentItemType)
						contact.Name = (string)values[ContactsContract.CommonDataKinds.StructuredName.InterfaceConsts.Data2] ?? "";
					else if ((string)type == ContactsContract.CommonDataKinds.Phone.ContentItemType)
						contact.Phones.Add((string)values[ContactsContract.CommonDataKinds.Phone.InterfaceConsts.Data1]);
					else if ((string)type == ContactsContract.CommonDataKinds.Photo.ContentItemType)
						contact.Photo = values[ContactsContract.CommonDataKinds.Photo.InterfaceConsts.Data15] as byte[];
					// Android returns the inserted data row's own uri; here the id is the contact
					// id times 100 plus its phone count, for example .../data/203 for a third
					// phone on contact 2, and name and photo rows get such an id too.
					results.Add(new ContentProviderResult(ContentUris.WithAppendedId(op.Uri, contact.Id * 100 + contact.Phones.Count)));
				}
				else
					throw new ArgumentException("cannot insert into " + op.Uri);
			}
			PhoneBook.Save(book);
			return results.ToArray();
		}

		static IEnumerable<object[]> Rows(Uri uri, out string[] columns)
		{
			var segments = uri.PathSegments;
			columns = new[] { "_id", "_data", "_display_name" };
			if (uri.Authority == ContactsContract.Authority)
			{
				var book = PhoneBook.Load();
				if (uri.Equals(ContactsContract.Contacts.ContentUri))
				{
					columns = new[] { "_id", "display_name", "photo_id" };
					return book.Select(c => new object[] { c.Id, c.Name, c.Photo != null ? c.Id : 0 }).ToList();
				}
				if (uri.Equals(ContactsContract.CommonDataKinds.Phone.ContentUri))
				{
					columns = new[] { "_id", "contact_id", "display_name", "photo_id", "data1", "data2", "data3" };
					return book.SelectMany(c => c.Phones.Select((p, i) => new object[] { c.Id * 100 + i + 1, c.Id, c.Name, c.Photo != null ? c.Id : 0, p, (int)PhoneDataKind.Mobile, null })).ToList();
				}
				if (segments.Count == 3 && segments[0] == "contacts" && segments[2] == ContactsContract.Contacts.Photo.ContentDirectory)
				{
					columns = new[] { "data15" };
					return book.Where(c => c.Id.ToString() == segments[1] && c.Photo != null).Select(c => new object[] { c.Photo }).ToList();
				}
				return null;
			}
			string path = uri.Scheme == "content" ? MediaIndex.PathOf(uri) : null;
			if (path != null)
				return new[] { new object[] { MediaIndex.Id(path), path, System.IO.Path.GetFileName(path) } };
			if (uri.Scheme != "content" || uri.Authority != "media" && uri.Authority != "downloads")
				return null;
			if (int.TryParse(uri.LastPathSegment, out _))
				return new object[0][];
			return MediaIndex.Load().Select((p, i) => new object[] { i + 1, p, System.IO.Path.GetFileName(p) }).Where(r => MediaIndex.Kind((string)r[1]) == segments.ElementAtOrDefault(1) || uri.Authority == "downloads");
		}
	}

	// The device's phone book: <data>/contacts.txt, a contact a line: id, name, phones (;), photo (base64).
	static class PhoneBook
	{
		internal class Contact
		{
			internal long Id;
			internal string Name;
			internal List<string> Phones = new List<string>();
			internal byte[] Photo;
		}

		static string FilePath => System.IO.Path.Combine(Device.DataDir, "contacts.txt");

		internal static List<Contact> Load()
		{
			if (!File.Exists(FilePath))
				return new List<Contact>();
			return File.ReadAllLines(FilePath).Select(l => l.Split('\t')).Select(f => new Contact {
				Id = long.Parse(f[0]), Name = f[1], Phones = f[2].Split(new[] { ';' }, StringSplitOptions.RemoveEmptyEntries).ToList(),
				Photo = f[3].Length > 0 ? Convert.FromBase64String(f[3]) : null
			}).ToList();
		}

		internal static void Save(List<Contact> book)
		{
			File.WriteAllLines(FilePath, book.Select(c => c.Id + "\t" + c.Name.Replace('\t', ' ') + "\t" + string.Join(";", c.Phones) + "\t" + (c.Photo != null ? Convert.ToBase64String(c.Photo) : "")));
		}

		// The launcher's `contact add NAME PHONE`.
		internal static void Add(string args)
		{
			var words = args.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
			if (words.Length < 3 || words[0] != "add")
				throw new CommandException("usage: contact add NAME PHONE");
			var book = Load();
			book.Add(new Contact { Id = book.Count == 0 ? 1 : book.Max(c => c.Id) + 1, Name = string.Join(" ", words.Skip(1).Take(words.Length - 2)), Phones = { words.Last() } });
			Save(book);
		}
	}

	// The files the media provider knows (pictures, videos, audio and downloads picked on the device).
	static class MediaIndex
	{
		static string FilePath => System.IO.Path.Combine(Device.DataDir, "media.txt");

		internal static List<string> Load() => File.Exists(FilePath) ? File.ReadAllLines(FilePath).ToList() : new List<string>();

		internal static int Id(string path)
		{
			var all = Load();
			int i = all.IndexOf(path);
			if (i < 0)
			{
				File.AppendAllLines(FilePath, new[] { path });
				i = all.Count;
			}
			return i + 1;
		}

		internal static string Kind(string path)
		{
			switch (System.IO.Path.GetExtension(path).ToLowerInvariant())
			{
				case ".jpg": case ".jpeg": case ".png": case ".gif": case ".bmp": case ".webp":
					return "images";
				case ".mp4": case ".3gp": case ".mkv": case ".avi":
					return "video";
				case ".amr": case ".mp3": case ".ogg": case ".wav": case ".m4a":
					return "audio";
			}
			return "file";
		}

		// The uri a picker answers with for a file: a media document, or a download for other files.
		internal static Uri UriOf(string path)
		{
			int id = Id(path);
			string kind = Kind(path);
			return kind == "file" ? Uri.Parse("content://com.android.providers.downloads.documents/document/" + id)
				: Uri.Parse("content://com.android.providers.media.documents/document/" + kind.TrimEnd('s') + "%3A" + id);
		}

		// The real file behind a file:, media, download or document uri (null if it names none).
		internal static string PathOf(Uri uri)
		{
			if (uri.Scheme == "file")
				return uri.Path;
			string id = null;
			if (DocumentsContract.IsDocumentUri(null, uri))
			{
				string doc = DocumentsContract.GetDocumentId(uri);
				if (uri.Authority == "com.android.externalstorage.documents")
					return doc.StartsWith("primary:") ? System.IO.Path.Combine(Android.OS.Environment.ExternalStorageDirectory.Path, doc.Substring(8)) : null;
				id = doc.Substring(doc.IndexOf(':') + 1);
			}
			else if (uri.Scheme == "content" && (uri.Authority == "media" || uri.Authority == "downloads") && int.TryParse(uri.LastPathSegment, out _))
				id = uri.LastPathSegment;
			var all = Load();
			return int.TryParse(id, out int n) && n >= 1 && n <= all.Count ? all[n - 1] : null;
		}
	}
}

namespace Android.Provider
{
	public enum PhoneDataKind
	{
		Custom = 0,
		Home = 1,
		Mobile = 2,
		Work = 3
	}

	public static partial class ContactsContract
	{
		public const string Authority = "com.android.contacts";

		static Uri Content(string path) => Uri.Parse("content://" + Authority + "/" + path);

		public static partial class Contacts
		{
			public static Uri ContentUri => Content("contacts");

			public static partial class Photo
			{
				public const string ContentDirectory = "photo";
			}
		}

		public static partial class RawContacts
		{
			public static Uri ContentUri => Content("raw_contacts");

			public static partial class InterfaceConsts
			{
				public const string AccountType = "account_type";
				public const string AccountName = "account_name";
			}
		}

		public static partial class Data
		{
			public static Uri ContentUri => Content("data");

			public static partial class InterfaceConsts
			{
				public const string Mimetype = "mimetype";
				public const string IsSuperPrimary = "is_super_primary";
			}
		}

		public static partial class CommonDataKinds
		{
			public static partial class Phone
			{
				public const string ContentItemType = "vnd.android.cursor.item/phone_v2";
				public static Uri ContentUri => Content("data/phones");

				public static partial class InterfaceConsts
				{
					public const string Id = "_id";
					public const string DisplayName = "display_name";
					public const string PhotoId = "photo_id";
					public const string Number = "data1";
					public const string Data1 = "data1";
					public const string Data2 = "data2";
					public const string Data3 = "data3";
					public const string RawContactId = "raw_contact_id";
				}
			}

			public static partial class StructuredName
			{
				public const string ContentItemType = "vnd.android.cursor.item/name";

				public static partial class InterfaceConsts
				{
					public const string Data2 = "data2";
				}
			}

			public static partial class Event
			{
				public static partial class InterfaceConsts
				{
					public const string RawContactId = "raw_contact_id";
				}
			}

			public static partial class Email
			{
				public static partial class InterfaceConsts
				{
					public const string RawContactId = "raw_contact_id";
				}
			}

			public static partial class Photo
			{
				public const string ContentItemType = "vnd.android.cursor.item/photo";

				public static partial class InterfaceConsts
				{
					public const string RawContactId = "raw_contact_id";
					public const string Data15 = "data15";
				}
			}
		}
	}

	public static partial class MediaStore
	{
		public const string ActionImageCapture = "android.media.action.IMAGE_CAPTURE";
		public const string ExtraOutput = "output";

		public static partial class Images
		{
			public static partial class Media
			{
				public static Uri ExternalContentUri => Uri.Parse("content://media/external/images/media");
			}

			public static partial class ImageColumns
			{
				public const string Data = "_data";
			}
		}

		public static partial class Video
		{
			public static partial class Media
			{
				public static Uri ExternalContentUri => Uri.Parse("content://media/external/video/media");
			}
		}

		public static partial class Audio
		{
			public static partial class Media
			{
				public static Uri ExternalContentUri => Uri.Parse("content://media/external/audio/media");
			}
		}
	}

	public static partial class DocumentsContract
	{
		static readonly string[] providers = { "com.android.externalstorage.documents", "com.android.providers.downloads.documents", "com.android.providers.media.documents" };

		/// <summary>
		/// The context is ignored and only these three authorities count, with a two-segment
		/// document path; Android asks the package manager whether the authority is a documents
		/// provider and also accepts tree document uris.
		/// </summary>
		public static bool IsDocumentUri(Android.Content.Context context, Uri uri)
		{
			var segments = uri?.PathSegments;
			return uri != null && uri.Scheme == "content" && providers.Contains(uri.Authority) && segments.Count == 2 && segments[0] == "document";
		}

		public static string GetDocumentId(Uri documentUri)
		{
			if (!IsDocumentUri(null, documentUri))
				throw new ArgumentException("not a document: " + documentUri);
			return documentUri.PathSegments[1];
		}
	}

	public static partial class Settings
	{
		public static partial class Secure
		{
			public const string AndroidId = "android_id";

			public static string GetString(Android.Content.ContentResolver resolver, string name)
			{
				// Any name but android_id gives null here, whereas Android returns the stored
				// value of any secure setting.
				return name == AndroidId ? DeviceState.Get("android_id") : null;
			}
		}
	}
}

namespace Android.App
{
	public partial class Activity
	{
		public Android.Database.ICursor ManagedQuery(Uri uri, string[] projection, string selection, string[] selectionArgs, string sortOrder)
		{
			// Only runs the query, whereas Android's managedQuery also has the activity
			// deactivate, requery and close the cursor along with its lifecycle.
			return ContentResolver.Query(uri, projection, selection, selectionArgs, sortOrder);
		}
	}
}
