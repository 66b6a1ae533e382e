/*
 * Supplies grid cells that each play one named GIF, with the size converted from dp to pixels when
 * a cell is created. Each newly made view is remembered so that Release can free the pictures of
 * all of them at once. A recycled view is reused and only loads the new name.
 */
using System.Collections.Generic;
using Android.App;
using Android.Views;
using Android.Widget;

namespace Gem.Droid
{
    /// <summary>
    /// A grid of animated GIFs from the app's assets (Gif/&lt;name&gt;.gif), each width x height dp.
    /// </summary>
    public class AnimatedGifAdapter : BaseAdapter
    {
        private Activity context;
        private int width;
        private int height;
        private List<string> names;
        /// <summary>
        /// Grows only when a new view is made, since recycled convertViews are already in it;
        /// Release empties it.
        /// </summary>
        private List<GifAnimatedView> views = new List<GifAnimatedView>();

        public AnimatedGifAdapter(Activity context, int width, int height, List<string> names)
        {
            this.context = context;
            this.width = width;
            this.height = height;
            this.names = names;
        }

        public override int Count
        {
            get { return names.Count; }
        }

        public override Java.Lang.Object GetItem(int position)
        {
            return names[position];
        }

        public override long GetItemId(int position)
        {
            return position;
        }

        public override View GetView(int position, View convertView, ViewGroup parent)
        {
            // A null convertView, or one of another type, gives null here and a fresh view is
            // made.
            var view = convertView as GifAnimatedView;
            if (view == null)
            {
                view = new GifAnimatedView(context);
                view.LayoutParameters = new AbsListView.LayoutParams(BitmapUtils.dpToPx(width), BitmapUtils.dpToPx(height));
                views.Add(view);
            }

            view.LoadByGifName(names[position]);
            return view;
        }

        // Frees the pictures of every view it made.
        public void Release()
        {
            foreach (var view in views)
            {
                // After Cleanup, any view still on screen only shows a GIF again once GetView
                // loads one into it.
                view.Cleanup();
            }

            views.Clear();
        }
    }
}
