// Stands in for the rest of Mono.Android's views the app calls: Android.Webkit's WebView (it keeps the
// URL it loads, for the screen), the window manager's display, text colours as ColorStateList, images
// from bitmaps, Android.Text.Html, and one type each for Android.Animation and Android.Text.Method,
// which the app only imports.
using System.Collections.Generic;
using System.Text.RegularExpressions;
using Android.Content;
using Android.Content.Res;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.Util;
using Android.Views;

namespace Android.Animation
{
	// Placeholder: the app only imports this namespace.
	public abstract partial class Animator : Java.Lang.Object
	{
	}
}

namespace Android.Text.Method
{
	// Placeholder: the app only imports this namespace.
	public partial class LinkMovementMethod : Java.Lang.Object
	{
	}
}

namespace Android.Text
{
	public static partial class Html
	{
		// The text of an HTML fragment: line breaks and paragraphs kept, tags dropped, entities decoded.
		public static ISpanned FromHtml(string source)
		{
			string text = Regex.Replace(source ?? "", @"<br\s*/?>|</p>", "\n", RegexOptions.IgnoreCase);
			return new SpannableString(System.Net.WebUtility.HtmlDecode(Regex.Replace(text, "<[^>]*>", "")));
		}
	}
}

namespace Android.Views
{
	public interface IWindowManager
	{
		Display DefaultDisplay { get; }
	}

	// The screen's size, from the device's display metrics.
	public partial class Display : Java.Lang.Object
	{
		internal Display()
		{
		}

		public int Width => Android.App.Device.Resources.DisplayMetrics.WidthPixels;
		public int Height => Android.App.Device.Resources.DisplayMetrics.HeightPixels;
	}

	class WindowManager : Java.Lang.Object, IWindowManager
	{
		public Display DefaultDisplay { get; } = new Display();
	}
}

namespace Android.App
{
	public partial class Activity
	{
		public IWindowManager WindowManager { get; } = new Android.Views.WindowManager();
	}
}

namespace Android.Widget
{
	public partial class TextView
	{
		public ColorStateList TextColors => ColorStateList.ValueOf(CurrentTextColor);

		public void SetTextColor(ColorStateList colors) => CurrentTextColor = colors.DefaultColor;
	}

	public partial class ImageView
	{
		public void SetImageBitmap(Bitmap bm) => SetImageDrawable(bm == null ? null : new BitmapDrawable(bm));
	}
}

namespace Android.Webkit
{
	public partial class WebSettings : Java.Lang.Object
	{
		public enum ZoomDensity
		{
			Far = 0,
			Medium = 1,
			Close = 2
		}

		internal WebSettings()
		{
		}

		public bool UseWideViewPort { get; set; }
		public bool LoadWithOverviewMode { get; set; }
		public bool BuiltInZoomControls { get; set; }
		public ZoomDensity DefaultZoom { get; set; }

		public void SetSupportZoom(bool support) { }
	}

	// Loads nothing: it keeps the URL, which the screen shows.
	public partial class WebView : Android.Widget.FrameLayout
	{
		public WebView(Context context) : base(context) { }
		public WebView(Context context, IAttributeSet attrs) : base(context, attrs) { }

		public WebSettings Settings { get; } = new WebSettings();
		public string Url { get; private set; }

		public void LoadUrl(string url) => Url = url;
		public void SetInitialScale(int scaleInPercent) { }

		internal override void Describe(List<string> parts)
		{
			if (Url != null)
				parts.Add("url=" + Android.Widget.TextView.Quote(Url));
		}
	}
}
