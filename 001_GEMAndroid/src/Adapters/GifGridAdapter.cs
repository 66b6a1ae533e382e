/*
 * Supplies a grid with a fixed number of cells, each a WebView playing one bundled GIF chosen by
 * the cell's position; GetItem and GetItemId carry no data.
 */
using Android.App;
using Android.Content;
using Android.Graphics;
using Android.Views;
using Android.Webkit;
using Android.Widget;
using Java.Lang;

namespace Gem.Droid
{
    public class GifGridAdapter : BaseAdapter
    {
        private Activity context;
        /// <summary>
        /// Each position maps to one numbered asset file, so this count must not exceed the GIFs
        /// numbered from 0.
        /// </summary>
        private int count = 18;

        public GifGridAdapter(Activity c)
        {
            context = c;
        }

        public override int Count
        {
            get { return count; }
        }

        public override Object GetItem(int position)
        {
            return null;
        }

        public override long GetItemId(int position)
        {
            return 0;
        }

        public override View GetView(int position, View convertView, ViewGroup parent)
        {
            View vi = convertView ?? context.LayoutInflater.Inflate(Resource.Layout.GifLayout, parent, false);

            WebView webView = vi.FindViewById<WebView>(Resource.Id.gifView);
            // The position is the file name, so position 5 loads Gif/5.gif.
            webView.LoadUrl("file:///android_asset/Gif/" + position + ".gif");
            // Color(0) is ARGB zero, a fully transparent background.
            webView.SetBackgroundColor(new Color(0));

            return vi;
        }
    }
}
