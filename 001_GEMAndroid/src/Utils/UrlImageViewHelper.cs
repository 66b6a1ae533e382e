namespace Gem.Droid {
  using Android.Content;
  using Android.Graphics;
  using Android.Graphics.Drawables;
  using Android.Widget;
  using System;
  using System.Collections.Generic;
  using System.IO;
  using System.Net.Http;
  using System.Runtime.CompilerServices;
  using System.Security.Cryptography;
  using System.Text;
  using System.Threading.Tasks;

  public interface IUrlImageViewCallback {
    void OnLoaded(ImageView imageView, Drawable loadedDrawable, string url, bool loadedFromCache, int position);
  }

  // Shows the image at a URL in an ImageView: from memory (UrlImageCache), else from its file in the app's
  // image folder while that is younger than the cache duration, else downloaded into that file. The callback
  // hears of images that arrive later (not of those already in memory, which are shown at once).
  public static class UrlImageViewHelper {
    /// <summary>
    /// 24 * 60 * 60 * 1000 = 86,400,000 ms.
    /// </summary>
    public const long CACHE_DURATION_ONE_DAY = 24L * 60 * 60 * 1000;

    private static readonly HttpClient client = new HttpClient();
    /// <summary>
    /// One running task per URL; the entry is removed when the task ends, so a failed load is tried
    /// afresh on the next request.
    /// </summary>
    private static readonly Dictionary<string, Task<Tuple<string, Drawable>>> loading = new Dictionary<string, Task<Tuple<string, Drawable>>>();
    // The URL each view is waiting for; an older download does not overwrite a newer request.
    private static readonly ConditionalWeakTable<ImageView, string> wanted = new ConditionalWeakTable<ImageView, string>();

    public static void SetUrlDrawable(ImageView imageView, string url, int defaultResource = 0, long cacheDurationMs = CACHE_DURATION_ONE_DAY, IUrlImageViewCallback callback = null, int position = 0) {
      // Recorded before anything else, so even a memory hit or an empty url supersedes a download
      // still running for this view.
      wanted.AddOrUpdate(imageView, url);
      var drawable = string.IsNullOrEmpty(url) ? null : UrlImageCache.Instance.Get(url);
      if (drawable != null) {
        imageView.SetImageDrawable(drawable);
        return;
      }
      // The default shows only while the image is not in memory, and it stays if the load fails or
      // the file doesn't decode.
      if (defaultResource != 0) {
        imageView.SetImageResource(defaultResource);
      }
      if (string.IsNullOrEmpty(url)) {
        return;
      }
      Load(url, cacheDurationMs).ContinueWith(task => {
        if (task.IsFaulted) {
          DebugUtils.LogException(task.Exception);
        } else if (task.Result.Item2 != null) {
          // Continuations run off the UI thread; Post moves the update to the view's thread, where
          // the wanted URL is checked again.
          imageView.Post(() => {
            string current;
            if (wanted.TryGetValue(imageView, out current) && current == url) {
              imageView.SetImageDrawable(task.Result.Item2);
              if (callback != null) {
                callback.OnLoaded(imageView, task.Result.Item2, url, false, position);
              }
            }
          });
        }
      });
    }

    public static Task<Tuple<string, Drawable>> LoadUrlDrawableAsync(Context context, string url) {
      return Load(url, CACHE_DURATION_ONE_DAY);
    }

    // The file that keeps the image at url.
    public static string GetRealFilePath(string url) {
      var folder = System.IO.Path.Combine(System.Environment.GetFolderPath(System.Environment.SpecialFolder.Personal), "UrlImageCache");
      Directory.CreateDirectory(folder);
      // The file name is the MD5 of the UTF-8 url as 32 hex digits, so a URL always maps to the
      // same file.
      return System.IO.Path.Combine(folder, Convert.ToHexString(MD5.HashData(Encoding.UTF8.GetBytes(url))));
    }

    // One download at a time for each URL.
    private static Task<Tuple<string, Drawable>> Load(string url, long cacheDurationMs) {
      lock (loading) {
        Task<Tuple<string, Drawable>> task;
        if (!loading.TryGetValue(url, out task)) {
          task = loading[url] = Task.Run(() => LoadAsync(url, cacheDurationMs));
          task.ContinueWith(t => { lock (loading) loading.Remove(url); });
        }
        return task;
      }
    }

    private static async Task<Tuple<string, Drawable>> LoadAsync(string url, long cacheDurationMs) {
      var path = GetRealFilePath(url);
      var file = new FileInfo(path);
      // Downloaded only when the file is missing or older than cacheDurationMs; a failed download
      // faults the task even when an older file exists.
      if (!file.Exists || DateTime.UtcNow - file.LastWriteTimeUtc > TimeSpan.FromMilliseconds(cacheDurationMs)) {
        var data = await client.GetByteArrayAsync(url).ConfigureAwait(false);
        // Written aside and then moved over the old file, so the final name never holds a partial
        // download.
        File.WriteAllBytes(path + ".tmp", data);
        File.Move(path + ".tmp", path, true);
      }
      var bitmap = BitmapFactory.DecodeFile(path);
      // DecodeFile gives null for data that isn't an image; such a result is not put in memory.
      Drawable drawable = bitmap == null ? null : new BitmapDrawable(bitmap);
      if (drawable != null) {
        UrlImageCache.Instance.Put(url, drawable);
      }
      return Tuple.Create(url, drawable);
    }
  }
}
