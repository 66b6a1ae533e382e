/*
 * Decodes GIF animations into Movie objects, either from app assets by name or from a URL via
 * UrlImageViewHelper's downloaded file, and keeps them in one static cache keyed by that name or
 * URL. SetMovie stores a movie and its size, then after a yield creates an offscreen bitmap and
 * canvas of that size. OnDraw picks the frame from uptime elapsed since the first draw, renders it
 * into the bitmap and scales it into a centred square. It then invalidates itself to keep
 * animating. Cleanup drops the movie and releases the canvas and bitmap before each new movie is
 * set.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;
using Android.Content;
using Android.Graphics;
using Android.OS;
using Android.Util;
using Android.Views;

namespace Gem.Droid
{
	public class GifAnimatedView : View
	{
		/// <summary>
		/// Shared by every instance, and nothing in this class removes entries, so each GIF is
		/// decoded once per process.
		/// </summary>
		static readonly Dictionary<string, Movie> cache = new Dictionary<string, Movie>();

		Context context;
		Movie movie;
		Bitmap tmpBitmap;
		Canvas tmpCanvas;
		long movieStart;
		long movieDuration;

		int movieWidth = 50;
		int movieHeight = 50;
		Rect srcRect;

		public GifAnimatedView(Context context) : base(context)
		{
			this.context = context;
		}

		public GifAnimatedView(Context context, IAttributeSet attrs) : base(context, attrs)
		{
			this.context = context;
		}

		public GifAnimatedView(Context context, IAttributeSet attrs, int defStyle) : base(context, attrs, defStyle)
		{
			this.context = context;
		}

		/// <summary>
		/// DeleteUtils nulls each field before releasing it, so repeated calls release nothing
		/// twice; the canvas goes before the bitmap it draws into.
		/// </summary>
		public void Cleanup()
		{
			movie = null;

			DeleteUtils.Delete(ref tmpCanvas, c =>
			                 {
				                 c.Dispose();
				           });

			DeleteUtils.Delete(ref tmpBitmap, b =>
			                 {
				                 b.Recycle();
				                 b.Dispose();
				           });
		}

		public void LoadByGifName(string name)
		{
			try
			{
				if (!cache.ContainsKey(name))
				{
					using (var strm = context.Assets.Open(string.Format("Gif/{0}.gif", name)))
					{
						cache[name] = Android.Graphics.Movie.DecodeStream(strm);
					}
				}

				Cleanup();
				SetMovie(cache[name]);
			}
			catch (Exception ex)
			{
				// Any failure, such as a missing asset, leaves the view blank.
				SetMovie(null);
			}
		}
		public async void LoadByGifUrl(string url)
		{
			try
			{
				if (!cache.ContainsKey(url))
				{
					await UrlImageViewHelper.LoadUrlDrawableAsync(context, url);
					var file = new Java.IO.File(UrlImageViewHelper.GetRealFilePath(url));

					// The whole downloaded file is read into memory and decoded in one piece.
					var datas = new byte[(int)file.Length()];

					var stream = new Java.IO.FileInputStream(file);
					try
					{
						stream.Read(datas);
					}
					finally
					{
						stream.Close();
					}
				
					cache[url] = Movie.DecodeByteArray(datas, 0, datas.Length);
				}

				if (cache.ContainsKey(url))
				{
					SetMovie(cache[url]);
				}

			}
			catch (Exception ex)
			{
				Log.Error("GifAnimatedView", ex.ToString());
				SetMovie(null);
			}
		}

		async void SetMovie(Movie m)
		{
			Cleanup();

			// A null or zero-sized movie is refused, leaving the view empty after the Cleanup
			// above.
			if (m == null || m.Height() == 0 || m.Width() == 0)
			{
				return;
			}
			movie  = m;
			movieDuration = movie.Duration();
			movieWidth = movie.Width();
			movieHeight = movie.Height();

			await Task.Yield();

			// Cleanup or another SetMovie ran meanwhile: that one decides the bitmap
			if (movie != m || tmpBitmap != null)
			{
				return;
			}

			tmpBitmap = Android.Graphics.Bitmap.CreateBitmap(movieWidth, movieHeight, Bitmap.Config.Argb8888);
			tmpCanvas = new Canvas(tmpBitmap);
			srcRect = new Rect(0, 0, movie.Width(), movie.Height());

			Invalidate();
		}

		protected override void OnDraw(Canvas canvas)
		{
			var clock = SystemClock.UptimeMillis();
			// Set only on the first draw, so every later frame time is measured from that moment.
			if (movieStart == 0)
			{
				movieStart = clock;
			}

			if (movie != null && tmpCanvas != null && tmpBitmap != null)
			{

				// A zero duration skips SetTime and the modulo by zero; otherwise, with duration
				// 1000 and 2500 ms elapsed, the frame time is 500.
				if (movieDuration != 0)
				{
					movie.SetTime((int)((clock - movieStart) % movieDuration));
				}

				tmpCanvas.DrawColor(Android.Graphics.Color.Transparent, PorterDuff.Mode.Clear);
				movie.Draw(tmpCanvas, 0, 0);

				// Fits the frame into a square of the smaller side, centred: for 300 by 200 the
				// size is 200, left is 50 and top is 0.
				var size = Math.Min(Width, Height);
				var left = (Width - size) / 2;
				var top = (Height - size) / 2;
				canvas.DrawBitmap(tmpBitmap,
				                  srcRect,
				                  new Rect(left, top, left + size, top + size),
				                  null);

				// Requests the next draw, so animation continues only while a movie and bitmap are
				// loaded.
				Invalidate();
			}
		}
	}
}
