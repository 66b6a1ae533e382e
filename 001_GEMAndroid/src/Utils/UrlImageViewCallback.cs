/*
 * Wraps a delegate as an IUrlImageViewCallback so image loads can report back without their own
 * class.
 */
namespace Gem.Droid {
  using Android.Graphics.Drawables;
  using Android.Widget;
  using System;

  internal class UrlImageViewCallback : IUrlImageViewCallback {
    Action<ImageView, Drawable, string, bool, int> callback;

    public UrlImageViewCallback(Action<ImageView, Drawable, string, bool, int> callback) {
      this.callback = callback;
    }

    /// <summary>
    /// This form passes on only the drawable and url, dropping the view, cache flag and position.
    /// </summary>
    public UrlImageViewCallback(Action<Drawable, string> callback) {
      this.callback = (img, draw, url, load, pos) => callback(draw, url);
    }

    public void OnLoaded(ImageView imageView, Drawable loadedDrawable, string url, bool loadedFromCache, int position) {
      // Exceptions thrown by the delegate are logged and not passed back to the caller of
      // OnLoaded.
      try {
        if (callback != null) {
          callback(imageView, loadedDrawable, url, loadedFromCache, position);
        }
      } catch (Exception ex) {
        DebugUtils.LogException(ex);
      }
    }
  }
}
