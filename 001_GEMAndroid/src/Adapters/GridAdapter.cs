/*
 * Fills a grid with fixed-size image cells, one per drawable id in a hard-coded array. The array
 * length sets the cell count, and each position shows the drawable at the same index.
 */
using Android.Content;
using Android.Views;
using Android.Widget;
using Java.Lang;

namespace Gem.Droid
{
    public class GridAdapter : BaseAdapter
    {
        private Context context;
        /// <summary>
        /// Adding an id here adds a cell.
        /// </summary>
        private int[] thumbIds = { Resource.Drawable.ic_launcher, Resource.Drawable.ic_launcher, Resource.Drawable.ic_launcher};

        public GridAdapter(Context c)
        {
            context = c;
        }

        public override int Count
        {
            get { return thumbIds.Length; }
       }

        public override Object GetItem(int position)
        {
            return null;
        }

        public override long GetItemId(int position)
        {
            return 0;
        }

        // create a new ImageView for each item referenced by the Adapter
        public override View GetView(int position, View convertView, ViewGroup parent)
        {
            ImageView imageView;
            if (convertView == null)
            {  // if it's not recycled, initialize some attributes
                imageView = new ImageView(context);
                // Cells are 150 by 150 pixels, cropped to fill and padded by 8 on each side; only
                // new views need this, since recycled ones already carry it.
                imageView.LayoutParameters = new AbsListView.LayoutParams(150, 150);
                imageView.SetScaleType(ImageView.ScaleType.CenterCrop);
                imageView.SetPadding(8, 8, 8, 8);
            }
            else
            {
                imageView = (ImageView)convertView;
            }

            // Runs for recycled views too, which still show their previous position's image.
            imageView.SetImageResource(thumbIds[position]);
            return imageView;
        }
    }
}
