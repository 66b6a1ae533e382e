#region

using System;

#endregion

namespace Gem.Droid
{
    using System.IO;
    using Android.Content;
    using Android.Database;
    using Android.Graphics;
    using Android.Net;
    using Android.OS;
    using Android.Provider;
    public class UriUtils
	{	
		public UriUtils()
		{
		}


		/// <summary>
		/// A file path for uri, or null when none is found: unknown authorities and schemes,
		/// non-primary volumes and rows without _data all give null.
		/// </summary>
		public static String getPath(Context context, Uri uri) {
			// DocumentsContract exists from API 19; older versions give only content and file
			// URIs.
			bool isKitKat = (int)Build.VERSION.SdkInt >= 19;

			if (isKitKat && DocumentsContract.IsDocumentUri(context, uri))
			{
				// ExternalStorageProvider
				if (isExternalStorageDocument(uri)) {
					string docId = DocumentsContract.GetDocumentId(uri);
					// A docId such as "primary:DCIM/a.jpg" maps to the external storage directory
					// plus "/DCIM/a.jpg"; other volumes fall through to null.
					string[] split = docId.Split(':');
					string type = split[0];

					if ("primary".Equals(type))
					{
						return Android.OS.Environment.ExternalStorageDirectory.Path + "/" + split[1];
					}
				}
				// DownloadsProvider
				else if (isDownloadsDocument(uri)) {
					string id = DocumentsContract.GetDocumentId(uri);
					// Newer versions give "raw:" and the path, or an id that is not a plain number (e.g. "msf:12").
					if (id.StartsWith("raw:"))
						return id.Substring(4);
					long number;
					if (!long.TryParse(id, out number))
						return getDataColumn(context, uri, null, null);
                    Uri contentUri = ContentUris.WithAppendedId(
						Uri.Parse("content://downloads/public_downloads"), number);

					return getDataColumn(context, contentUri, null, null);
				}
				// MediaProvider
				else if (isMediaDocument(uri)) {
					string docId = DocumentsContract.GetDocumentId(uri);
					// docId has the form "type:id"; "image:42" queries the images table for _id
					// 42.
					string[] split = docId.Split(':');
					string type = split[0];

                    Uri contentUri = null;
					if ("image".Equals(type)) {
						contentUri = MediaStore.Images.Media.ExternalContentUri;
					} else if ("video".Equals(type)) {
						contentUri = MediaStore.Video.Media.ExternalContentUri;
					} else if ("audio".Equals(type)) {
						contentUri = MediaStore.Audio.Media.ExternalContentUri;
					} else {
						return getDataColumn(context, uri, null, null);
					}

					string selection = "_id=?";
					string[] selectionArgs = new string[] {
				split[1]
			};

					return getDataColumn(context, contentUri, selection, selectionArgs);
				}
			}
			// MediaStore (and general)
			else if ("content".Equals(uri.Scheme)) {

				// Return the remote address
				if (isGooglePhotosUri(uri))
					return uri.LastPathSegment;

				return getDataColumn(context, uri, null, null);
			}
			// File
			else if ("file".Equals(uri.Scheme))
			{
				return uri.Path;
			}

			return null;
		}

		/// <summary>
		/// The _data column of the first row, or null when the query gives no cursor or no rows;
		/// the cursor is closed even when reading throws.
		/// </summary>
		public static String getDataColumn(Context context, Uri uri, String selection,
				String[] selectionArgs)
		{
			ICursor cursor = null;
			string column = "_data";
			string[] projection = {
				column
			};

			try {
				cursor = context.ContentResolver.Query(uri, projection, selection, selectionArgs,
						null);
				if (cursor != null && cursor.MoveToFirst()) {
                    int index = cursor.GetColumnIndexOrThrow(column);
					return cursor.GetString(index);
				}
			} finally {
				if (cursor != null)
					cursor.Close();
			}
			return null;
		}

		/**
     * @param uri The Uri to check.
     * @return Whether the Uri authority is ExternalStorageProvider.
     */
		public static bool isExternalStorageDocument(Android.Net.Uri uri)
		{
			return "com.android.externalstorage.documents".Equals(uri.Authority);
		}

		/**
     * @param uri The Uri to check.
     * @return Whether the Uri authority is DownloadsProvider.
     */
		public static bool isDownloadsDocument(Android.Net.Uri uri)
		{
			return "com.android.providers.downloads.documents".Equals(uri.Authority);
		}

		/**
     * @param uri The Uri to check.
     * @return Whether the Uri authority is MediaProvider.
     */
		public static bool isMediaDocument(Android.Net.Uri uri)
		{
			return "com.android.providers.media.documents".Equals(uri.Authority);
		}

		/**
     * @param uri The Uri to check.
     * @return Whether the Uri authority is Google Photos.
     */
		public static bool isGooglePhotosUri(Android.Net.Uri uri)
		{
			return "com.google.android.apps.photos.content".Equals(uri.Authority);
		}
	}
}
