/*
 * Three ImageView subclasses draw their bitmap clipped to a shape: a circle as wide as the view, a
 * circle 2 dp narrower, and a rounded rectangle with 10 px corners scaled to a 150 dp square. Each
 * OnDraw skips drawing when there is no bitmap or the view has no size yet, builds a new masked
 * bitmap with its static getCroppedBitmap, draws it at the top-left and recycles it. Masking
 * paints an opaque shape first, then draws the source with SrcIn so only pixels inside the shape
 * survive. The drawable must be a BitmapDrawable, since it is cast directly.
 */
namespace Gem.Droid {
  using Android.Content;
  using Android.Graphics;
  using Android.Graphics.Drawables;
  using Android.Media;
  using Android.OS;
  using Android.Runtime;
  using Android.Util;
  using Android.Views;
  using Android.Widget;
  using System;
  using System.Linq;
  using System.Reactive.Linq;
  using System.Reactive.Threading;
  using Gem.Core;
  using URI = Java.Net.URI;
  using HttpURLConnection = Java.Net.HttpURLConnection;
  using URL = Java.Net.URL;

  public class RoundedImageView : ImageView {
    public RoundedImageView(Context context) : base(context) {
    }

    public RoundedImageView(Context context, IAttributeSet attrs) : base(context, attrs) {
    }

    public RoundedImageView(Context context, IAttributeSet attrs, int defStyle) : base(context, attrs, defStyle) {
    }

    /// <summary>
    /// The base OnDraw is never called, so only the cropped bitmap appears.
    /// </summary>
    protected override void OnDraw(Canvas canvas) {
      var drawable = this.Drawable;

      if (drawable == null) {
        return;
      }

      if (((BitmapDrawable)drawable).Bitmap == null) {
        return;
      }

      if (Width == 0 || Height == 0) {
        return; // view probably not layed out yet
      }

      var b = ((BitmapDrawable)drawable).Bitmap;
      // Width alone sets the circle's diameter; Height is ignored, so in a taller view the circle
      // sits at the top.
      using (var croppedBmp = getCroppedBitmap(b, Width)) {
        canvas.DrawBitmap(croppedBmp, 0, 0, null);
        croppedBmp.Recycle();
      }
    }

    /// <summary>
    /// The radius argument is used as the side of the square output and as the circle's diameter.
    /// </summary>
    public static Bitmap getCroppedBitmap(Bitmap bmp, int radius) {
      // Scales so the shorter side equals radius while keeping the aspect ratio. Example: a
      // 200x100 bitmap with radius 50 gives factor 2 and a 100x50 bitmap; drawing it into the
      // 50x50 output keeps only its left 50x50 part.
      if (bmp.Width != radius || bmp.Height != radius) {
        float smallest = Math.Min(bmp.Width, bmp.Height);
        float factor = smallest / radius;
        bmp = Bitmap.CreateScaledBitmap(bmp, (int)(bmp.Width / factor), (int)(bmp.Height / factor), false);
      }

      Bitmap output = Bitmap.CreateBitmap(radius, radius, Bitmap.Config.Argb8888);
      Canvas canvas = new Canvas(output);

      Paint paint = new Paint();
      Rect rect = new Rect(0, 0, bmp.Width, bmp.Height);

      paint.AntiAlias = true;
      paint.FilterBitmap = true;
      paint.Dither = true;
      // Clears the output to fully transparent so pixels outside the circle stay see-through.
      canvas.DrawARGB(0, 0, 0, 0);
      paint.Color = Color.ParseColor("#BAB399");
      // With integer halving, a 50 px output gets centre 25.7 and radius 25.1; the grey colour
      // only marks the mask and is replaced by the image.
      canvas.DrawCircle(output.Width / 2 + 0.7f, output.Height / 2 + 0.7f,
          output.Width / 2 + 0.1f, paint);
      // SrcIn keeps source pixels only where the destination, the circle, is already opaque.
      paint.SetXfermode(new PorterDuffXfermode(PorterDuff.Mode.SrcIn));
      canvas.DrawBitmap(bmp, rect, rect, paint);

      bmp = null;
      return output;
    }
  }

  public class RoundedImageViewWithShadow : ImageView {
    public RoundedImageViewWithShadow(Context context) : base(context) {
    }

    public RoundedImageViewWithShadow(Context context, IAttributeSet attrs) : base(context, attrs) {
    }

    public RoundedImageViewWithShadow(Context context, IAttributeSet attrs, int defStyle) : base(context, attrs, defStyle) {
    }

    protected override void OnDraw(Canvas canvas) {
      var drawable = Drawable;

      if (drawable == null) {
        return;
      }

      if (((BitmapDrawable)drawable).Bitmap == null) {
        return;
      }

      if (Width == 0 || Height == 0) {
        return; // view probably not layed out yet
      }

      var b = ((BitmapDrawable)drawable).Bitmap;
      // Drawing 2 dp narrower than the view leaves a 2 dp strip free on the right and bottom.
      using (var croppedBmp = getCroppedBitmap(b, Width - BitmapUtils.dpToPx(2))) {
        canvas.DrawBitmap(croppedBmp, 0, 0, null);
        croppedBmp.Recycle();
      }
    }

    public static Bitmap getCroppedBitmap(Bitmap bmp, int radius) {
      if (bmp.Width != radius || bmp.Height != radius) {
        float smallest = Math.Min(bmp.Width, bmp.Height);
        float factor = smallest / radius;
        bmp = Bitmap.CreateScaledBitmap(bmp, (int)(bmp.Width / factor), (int)(bmp.Height / factor), false);
      }

      Bitmap output = Bitmap.CreateBitmap(radius, radius, Bitmap.Config.Argb8888);
      Canvas canvas = new Canvas(output);

      Paint paint = new Paint();
      Rect rect = new Rect(0, 0, bmp.Width, bmp.Height);

      paint.AntiAlias = true;
      paint.FilterBitmap = true;
      paint.Dither = true;
      canvas.DrawARGB(0, 0, 0, 0);
      paint.Color = Color.ParseColor("#BAB399");
      canvas.DrawCircle(output.Width / 2 + 0.7f, output.Height / 2 + 0.7f,
          output.Width / 2 + 0.1f, paint);
      paint.SetXfermode(new PorterDuffXfermode(PorterDuff.Mode.SrcIn));
      canvas.DrawBitmap(bmp, rect, rect, paint);

      bmp = null;
      return output;
    }
  }

  public class RoundedRectangleView : ImageView {
    public RoundedRectangleView(Context context) : base(context) {
    }

    public RoundedRectangleView(Context context, IAttributeSet attrs) : base(context, attrs) {
    }

    public RoundedRectangleView(Context context, IAttributeSet attrs, int defStyle) : base(context, attrs, defStyle) {
    }

    protected override void OnDraw(Canvas canvas) {
      var drawable = Drawable;

      if (drawable == null) {
        return;
      }

      if (((BitmapDrawable)drawable).Bitmap == null) {
        return;
      }

      if (Width == 0 || Height == 0) {
        return; // view probably not layed out yet
      }

      var b = ((BitmapDrawable)drawable).Bitmap;
      // The corner radius is a fixed 10 px regardless of view size.
      using (var croppedBmp = getCroppedBitmap(b, 10)) {
        canvas.DrawBitmap(croppedBmp, 0, 0, null);
        croppedBmp.Recycle();
      }
    }

    /// <summary>
    /// Unlike the circular versions, this masks the bitmap at full size and then scales the result
    /// to a 150 dp square, stretching sources that are not square.
    /// </summary>
    public static Bitmap getCroppedBitmap(Bitmap bitmap, int pixels) {
      Bitmap output = Bitmap.CreateBitmap(bitmap.Width, bitmap.Height, Bitmap.Config.Argb8888);
      Canvas canvas = new Canvas(output);

      Paint paint = new Paint();
      Rect rect = new Rect(0, 0, bitmap.Width, bitmap.Height);
      RectF rectF = new RectF(rect);
      float roundPx = pixels;

      paint.AntiAlias = true;
      canvas.DrawARGB(0, 0, 0, 0);

      paint.Color = Color.ParseColor("#BAB399");
      canvas.DrawRoundRect(rectF, roundPx, roundPx, paint);

      paint.SetXfermode(new PorterDuffXfermode(PorterDuff.Mode.SrcIn));
      canvas.DrawBitmap(bitmap, rect, rect, paint);

      output = Bitmap.CreateScaledBitmap(output, BitmapUtils.dpToPx(150), BitmapUtils.dpToPx(150), false);
      bitmap = null;
      return output;
    }
  }
}
