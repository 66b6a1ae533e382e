// Stands in for Mono.Android's Android.Graphics (Bitmap, BitmapFactory, Canvas, Paint, Path, Matrix,
// RectF, PorterDuff, Typeface from assets, Movie), Android.Graphics.Drawables.BitmapDrawable and
// Android.Content.Res.ColorStateList. A bitmap is its size and the encoded bytes it was decoded from:
// decoding reads width and height from the PNG, JPEG or GIF header; scaling, cropping and rotating
// give the new size and keep the bytes, which Compress writes out. Drawing draws nothing.
using System;
using System.IO;
using Android.Content.Res;
using Android.Graphics.Drawables;

namespace Android.Graphics
{
	public partial class Bitmap : Java.Lang.Object
	{
		public enum Config
		{
			Alpha8 = 1,
			Rgb565 = 3,
			Argb4444 = 4,
			Argb8888 = 5
		}

		public enum CompressFormat
		{
			Jpeg = 0,
			Png = 1,
			Webp = 2
		}

		// The encoded image this bitmap came from; null for a blank one.
		internal readonly byte[] Encoded;

		internal Bitmap(int width, int height, byte[] encoded)
		{
			if (width <= 0 || height <= 0)
				throw new ArgumentException("width and height must be > 0");
			Width = width;
			Height = height;
			Encoded = encoded;
		}

		public int Width { get; }
		public int Height { get; }
		public int Density { get; set; } = 160;
		internal bool IsRecycled;

		public static Bitmap CreateBitmap(int width, int height, Config config)
		{
			return new Bitmap(width, height, null);
		}

		public static Bitmap CreateBitmap(Bitmap source, int x, int y, int width, int height)
		{
			return CreateBitmap(source, x, y, width, height, null, false);
		}

		// A region of source, transformed by m (scale and rotation change the size).
		public static Bitmap CreateBitmap(Bitmap source, int x, int y, int width, int height, Matrix m, bool filter)
		{
			if (x < 0 || y < 0 || x + width > source.Width || y + height > source.Height)
				throw new ArgumentException("the region " + x + "," + y + " " + width + "x" + height + " is outside the bitmap " + source.Width + "x" + source.Height);
			if (m == null)
				return new Bitmap(width, height, source.Encoded);
			double w = width * Math.Abs(m.ScaleX), h = height * Math.Abs(m.ScaleY), r = m.Degrees * Math.PI / 180;
			double cos = Math.Abs(Math.Cos(r)), sin = Math.Abs(Math.Sin(r));
			return new Bitmap((int)Math.Round(w * cos + h * sin), (int)Math.Round(w * sin + h * cos), source.Encoded);
		}

		public static Bitmap CreateScaledBitmap(Bitmap src, int dstWidth, int dstHeight, bool filter)
		{
			return new Bitmap(dstWidth, dstHeight, src.Encoded);
		}

		// Writes the encoded bytes (whatever the format asked); a blank bitmap has none to write.
		public bool Compress(CompressFormat format, int quality, Stream stream)
		{
			if (IsRecycled)
				throw new InvalidOperationException("Can't compress a recycled bitmap");
			if (Encoded == null)
				return false;
			stream.Write(Encoded, 0, Encoded.Length);
			return true;
		}

		public void Recycle()
		{
			IsRecycled = true;
		}

		public override string ToString()
		{
			return Width + "x" + Height + (Encoded == null ? " blank" : "") + " bitmap";
		}

		// Width and height from a PNG, GIF or JPEG header; false for anything else.
		internal static bool ReadSize(byte[] d, out int width, out int height)
		{
			width = height = -1;
			if (d.Length >= 24 && d[0] == 0x89 && d[1] == 'P' && d[2] == 'N' && d[3] == 'G')
			{
				width = d[16] << 24 | d[17] << 16 | d[18] << 8 | d[19];
				height = d[20] << 24 | d[21] << 16 | d[22] << 8 | d[23];
			}
			else if (d.Length >= 10 && d[0] == 'G' && d[1] == 'I' && d[2] == 'F')
			{
				width = d[6] | d[7] << 8;
				height = d[8] | d[9] << 8;
			}
			else if (d.Length >= 4 && d[0] == 0xFF && d[1] == 0xD8)
			{
				// Walk the JPEG's segments up to its frame header (SOFn: C0-CF but C4, C8, CC).
				for (int p = 2; p + 8 < d.Length && d[p] == 0xFF; )
				{
					int marker = d[p + 1];
					if (marker == 0xFF || marker == 0x01 || marker >= 0xD0 && marker <= 0xD7)
						p += marker == 0xFF ? 1 : 2;
					else if (marker >= 0xC0 && marker <= 0xCF && marker != 0xC4 && marker != 0xC8 && marker != 0xCC)
					{
						height = d[p + 5] << 8 | d[p + 6];
						width = d[p + 7] << 8 | d[p + 8];
						break;
					}
					else
						p += 2 + (d[p + 2] << 8 | d[p + 3]);
				}
			}
			return width > 0 && height > 0;
		}
	}

	public static partial class BitmapFactory
	{
		public partial class Options : Java.Lang.Object
		{
			public bool InJustDecodeBounds { get; set; }
			public int InSampleSize { get; set; }
			public bool InScaled { get; set; } = true;
			public int OutWidth { get; set; }
			public int OutHeight { get; set; }
		}

		// The size goes to opts; a bitmap comes back unless only the bounds were asked for, or the data
		// is no image (null, as on a device). The sample size is rounded down to a power of 2.
		static Bitmap Decode(byte[] data, Options opts)
		{
			int width = -1, height = -1;
			bool ok = data != null && Bitmap.ReadSize(data, out width, out height);
			if (opts != null)
			{
				opts.OutWidth = width;
				opts.OutHeight = height;
			}
			if (!ok || opts != null && opts.InJustDecodeBounds)
				return null;
			int sample = 1;
			while (opts != null && sample * 2 <= opts.InSampleSize)
				sample *= 2;
			return new Bitmap(Math.Max(1, width / sample), Math.Max(1, height / sample), data);
		}

		public static Bitmap DecodeByteArray(byte[] data, int offset, int length)
		{
			return DecodeByteArray(data, offset, length, null);
		}

		public static Bitmap DecodeByteArray(byte[] data, int offset, int length, Options opts)
		{
			var bytes = new byte[length];
			Array.Copy(data, offset, bytes, 0, length);
			return Decode(bytes, opts);
		}

		public static Bitmap DecodeFile(string pathName)
		{
			return DecodeFile(pathName, null);
		}

		public static Bitmap DecodeFile(string pathName, Options opts)
		{
			return Decode(System.IO.File.Exists(pathName) ? System.IO.File.ReadAllBytes(pathName) : null, opts);
		}

		public static Bitmap DecodeStream(Stream stream)
		{
			return DecodeStream(stream, null, null);
		}

		public static Bitmap DecodeStream(Stream stream, Rect outPadding, Options opts)
		{
			if (stream == null)
				return Decode(null, opts);
			var buffer = new MemoryStream();
			stream.CopyTo(buffer);
			return Decode(buffer.ToArray(), opts);
		}

		public static Bitmap DecodeResource(Resources res, int id)
		{
			return DecodeResource(res, id, null);
		}

		// The drawable's file in the app's Resources/drawable* folders.
		public static Bitmap DecodeResource(Resources res, int id, Options opts)
		{
			var name = Res.Name(id);
			string file = null;
			string resources = Res.Find("Resources");
			foreach (var dir in resources != null ? Directory.GetDirectories(resources, "drawable*") : new string[0])
			{
				foreach (var f in Directory.GetFiles(dir))
				{
					if (string.Equals(System.IO.Path.GetFileName(f).Split('.')[0], name.Name, StringComparison.OrdinalIgnoreCase))
						file = file ?? f;
				}
			}
			return Decode(file != null ? System.IO.File.ReadAllBytes(file) : null, opts);
		}
	}

	public partial class Matrix : Java.Lang.Object
	{
		internal float ScaleX = 1, ScaleY = 1, Degrees;

		public Matrix()
		{
		}

		public bool PreRotate(float degrees)
		{
			Degrees += degrees;
			return true;
		}

		public bool PreScale(float sx, float sy)
		{
			ScaleX *= sx;
			ScaleY *= sy;
			return true;
		}
	}

	public partial class RectF : Java.Lang.Object
	{
		public float Left, Top, Right, Bottom;

		public RectF(Rect r)
		{
			Left = r.Left;
			Top = r.Top;
			Right = r.Right;
			Bottom = r.Bottom;
		}
	}

	public partial class Path : Java.Lang.Object
	{
		public enum Direction
		{
			Cw = 0,
			Ccw = 1
		}

		public Path()
		{
		}

		public void AddCircle(float x, float y, float radius, Direction dir)
		{
		}
	}

	public partial class PorterDuff : Java.Lang.Object
	{
		public enum Mode
		{
			Clear = 0,
			Src = 1,
			Dst = 2,
			SrcOver = 3,
			DstOver = 4,
			SrcIn = 5,
			DstIn = 6,
			SrcOut = 7,
			DstOut = 8
		}
	}

	public partial class Xfermode : Java.Lang.Object
	{
	}

	public partial class PorterDuffXfermode : Xfermode
	{
		public PorterDuffXfermode(PorterDuff.Mode mode)
		{
		}
	}

	public partial class Paint : Java.Lang.Object
	{
		public Paint()
		{
		}

		public bool AntiAlias { get; set; }
		public bool FilterBitmap { get; set; }
		public bool Dither { get; set; }
		public Color Color { get; set; }

		public Xfermode SetXfermode(Xfermode xfermode)
		{
			return xfermode;
		}
	}

	public partial class Canvas
	{
		public Canvas(Bitmap bitmap)
		{
			if (bitmap.IsRecycled)
				throw new InvalidOperationException("Canvas: trying to use a recycled bitmap");
		}

		public bool ClipPath(Path path) => true;
		public void DrawBitmap(Bitmap bitmap, Rect src, Rect dst, Paint paint) { }
		public void DrawBitmap(Bitmap bitmap, float left, float top, Paint paint) { }
		public void DrawARGB(int a, int r, int g, int b) { }
		public void DrawCircle(float cx, float cy, float radius, Paint paint) { }
		public void DrawRoundRect(RectF rect, float rx, float ry, Paint paint) { }
		public void DrawColor(Color color, PorterDuff.Mode mode) { }
	}

	// A font from the app's assets (the asset must exist; its contents are not read).
	public partial class Typeface
	{
		internal string Asset;

		public static Typeface CreateFromAsset(AssetManager mgr, string path)
		{
			using (mgr.Open(path))
				return new Typeface { Asset = path };
		}

		public override string ToString()
		{
			return Asset ?? base.ToString();
		}
	}

	// An animated GIF: its size and length (the frames' delays); playing draws nothing.
	public partial class Movie : Java.Lang.Object
	{
		readonly int width, height, duration;

		Movie(int width, int height, int duration)
		{
			this.width = width;
			this.height = height;
			this.duration = duration;
		}

		public int Width() => width;
		public int Height() => height;
		public int Duration() => duration;
		public bool SetTime(int relativeMilliseconds) => relativeMilliseconds <= duration;
		public void Draw(Canvas canvas, float x, float y) { }

		public static Movie DecodeStream(Stream stream)
		{
			var buffer = new MemoryStream();
			stream.CopyTo(buffer);
			return Decode(buffer.ToArray());
		}

		public static Movie DecodeByteArray(byte[] data, int offset, int length)
		{
			var bytes = new byte[length];
			Array.Copy(data, offset, bytes, 0, length);
			return Decode(bytes);
		}

		// Walks the GIF's blocks, adding up the graphic control extensions' delays (1/100 s each).
		static Movie Decode(byte[] d)
		{
			if (d.Length < 13 || d[0] != 'G' || d[1] != 'I' || d[2] != 'F' || !Bitmap.ReadSize(d, out int w, out int h))
				return null;
			int duration = 0, p = 13 + ((d[10] & 0x80) != 0 ? 3 << ((d[10] & 7) + 1) : 0);
			while (p < d.Length && (d[p] == 0x21 || d[p] == 0x2C))
			{
				if (d[p] == 0x21)
				{
					if (p + 5 < d.Length && d[p + 1] == 0xF9)
						duration += (d[p + 4] | d[p + 5] << 8) * 10;
					p += 2;
				}
				else
					p += 10 + ((d[p + 9] & 0x80) != 0 ? 3 << ((d[p + 9] & 7) + 1) : 0) + 1;
				while (p < d.Length && d[p] != 0)
					p += d[p] + 1;
				p++;
			}
			return new Movie(w, h, duration);
		}
	}
}

namespace Android.Graphics.Drawables
{
	public partial class BitmapDrawable : Drawable
	{
		public BitmapDrawable(Bitmap bitmap)
		{
			Bitmap = bitmap;
			if (bitmap != null)
				Bounds = new Rect(0, 0, bitmap.Width, bitmap.Height);
		}

		public Bitmap Bitmap { get; }

		public override string ToString()
		{
			return Bitmap?.ToString() ?? base.ToString();
		}
	}
}

namespace Android.Content.Res
{
	public partial class ColorStateList : Java.Lang.Object
	{
		ColorStateList(Android.Graphics.Color color)
		{
			DefaultColor = color;
		}

		internal readonly Android.Graphics.Color DefaultColor;

		internal static ColorStateList ValueOf(Android.Graphics.Color color) => new ColorStateList(color);

		public ColorStateList WithAlpha(int alpha)
		{
			var c = DefaultColor;
			return new ColorStateList(new Android.Graphics.Color(c.R, c.G, c.B, alpha));
		}
	}
}
