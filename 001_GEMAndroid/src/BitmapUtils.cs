/*
 * Static helpers for Android bitmaps and a blocking download. DecodeBitmapFromResource reads a
 * resource's size first, then decodes it at the reduced resolution that CalculateInSampleSize
 * picks. RoundedBitmap, GetSquaredBitmap and RotateBitmap each return a new bitmap built from the
 * one passed in. GetFileFromUrlWithCancellation runs a download and waits for it on the calling
 * thread, reporting progress and the result through callbacks.
 */
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Threading;
using Android.Content;
using Android.Graphics;
using Android.Util;
using Gem.Core;

namespace Gem.Droid
{
  public static class BitmapUtils
  {
    private static string tag = "GEM.BitmapHelper";

    public static Bitmap DecodeBitmapFromResource(Android.Content.Res.Resources res, int resId, int reqWidth, int reqHeight)
    {
      // First decode with inJustDecodeBounds=true to check dimensions
      var options = new BitmapFactory.Options
      {
        InJustDecodeBounds = true
      };

      // With InJustDecodeBounds set, this decode only fills OutWidth and OutHeight, which
      // CalculateInSampleSize reads.
      using (BitmapFactory.DecodeResource(res, resId, options))
      {
      }

      // Calculate inSampleSize
      options.InSampleSize = CalculateInSampleSize(options, reqWidth, reqHeight);

      // Decode bitmap with inSampleSize set
      options.InJustDecodeBounds = false;
      return BitmapFactory.DecodeResource(res, resId, options);
    }

    public static int CalculateInSampleSize(BitmapFactory.Options options, int reqWidth, int reqHeight)
    {
      // Raw height and width of image
      float height = options.OutHeight;
      float width = options.OutWidth;
      double inSampleSize = 1D;

      if (height > reqHeight || width > reqWidth)
      {
        // The shorter side is divided by its requested size and truncated. A 4000x3000 image with
        // a 500x500 request gives 3000 / 500 = 6, and a ratio below 1 truncates to 0.
        inSampleSize = width > height ? height / reqHeight : width / reqWidth;
      }

      return (int)inSampleSize;
    }

    public static Bitmap RoundedBitmap(Bitmap scaleBitmapImage, int targetWidth, int targetHeight)
    {
      var target = Bitmap.CreateBitmap(targetWidth, targetHeight, Bitmap.Config.Argb8888);
      var canvas = new Canvas(target);
      var path = new Android.Graphics.Path();
      // The clip circle is centred on the target with a radius of half the shorter side. For
      // 100x80, the centre is (49.5, 39.5) and the radius is 40.
      path.AddCircle(((targetWidth - 1) / 2.0f),
                     ((targetHeight - 1) / 2.0f),
                     Math.Min(((float)targetWidth),
                          ((float)targetHeight)) / 2,
                     Android.Graphics.Path.Direction.Ccw);

      canvas.ClipPath(path);
      // The whole source is stretched to the target rectangle before the circle clips it.
      canvas.DrawBitmap(scaleBitmapImage,
        new Rect(0, 0, scaleBitmapImage.Width,
        scaleBitmapImage.Height),
        new Rect(0, 0, targetWidth,
        targetHeight), null);
      return target;
    }

    public static void GetFileFromUrlWithCancellation(Action<object, DownloadProgressChangedEventArgs> action, Action<byte[]> actionComplete, string url, CancellationToken ct)
    {
      byte[] data = null;

      try
      {
        using (var client = new WebClientEx())
        {
          // If the token is already cancelled, the outer catch only logs this, and neither
          // callback runs.
          ct.ThrowIfCancellationRequested();

          client.DownloadDataCompleted += (sender, e) =>
          {
            if (e.Cancelled)
              return;
            try
            {
              // Reading Result throws when the download failed, so the catch hands the caller
              // null.
              data = e.Result;
              actionComplete(data);
            }
            catch (Exception ex)
            {
              GemApp.Bootstrapper.Resolve<InsightsUtils>().LogWarning(ex);
              actionComplete(null);
            }
          };

          client.DownloadProgressChanged += (sender, e) =>
          {
            if (action != null)
              action(sender, e);
            // Cancellation is only noticed when a progress event arrives.
            if (ct.IsCancellationRequested)
              client.CancelAsync();
          };

          client.DownloadDataAsync(new Uri(url));

          // This blocks for at least 500 ms and then polls every 100 ms, so the method returns
          // only after the download ends.
          Thread.Sleep(500);
          while (client.IsBusy)
          {
            Thread.Sleep(100);
          }
        }
      }
      catch (OperationCanceledException)
      {
        Log.Info(tag, "User cancel operation");
      }
      catch (Exception ex)
      {
        Log.Error(tag, "Error loading file url = " + url + " | " + ex.Message);
        GemApp.Bootstrapper.Resolve<InsightsUtils>().LogWarning(ex);
      }
    }

    public static Bitmap GetSquaredBitmap(Bitmap resizedBitmap, int width, int height)
    {
      if (resizedBitmap.Width >= resizedBitmap.Height)
      {
        // This is a centre crop to a square of the shorter side. A 400x300 bitmap yields the
        // 300x300 region starting at x = 200 - 150 = 50.
        resizedBitmap = Bitmap.CreateBitmap(
          resizedBitmap,
          resizedBitmap.Width / 2 - resizedBitmap.Height / 2,
          0,
          resizedBitmap.Height,
          resizedBitmap.Height);
      }
      else
      {
        resizedBitmap = Bitmap.CreateBitmap(
          resizedBitmap,
          0,
          resizedBitmap.Height / 2 - resizedBitmap.Width / 2,
          resizedBitmap.Width,
          resizedBitmap.Width);
      }

      return resizedBitmap;
    }

    public static Bitmap RotateBitmap(Bitmap image, int rotate)
    {
      var matrix = new Matrix();
      matrix.PreRotate(rotate);
      image = Bitmap.CreateBitmap(image, 0, 0, image.Width, image.Height, matrix, false);
      matrix.Dispose();
      matrix = null;
      return image;
    }

    public static int dpToPx(int dp)
    {
      var density = AndroidBootstrapper._context.Resources.DisplayMetrics.Density;
      // For example, 75 dp at density 2.0 gives 150 px, rounded rather than truncated.
      return (int)System.Math.Round(dp * density);
    }
  }
}
