/*
 * Adapter that shows one square image tile per entry of ChangeBackground.imageBgId, with the side
 * length in pixels supplied by the caller. GetView reuses convertView when it is given, forces the
 * ImageView to width by width with FitXy stretching, and loads the drawable from
 * ChangeBackground.imageId at the same position. This means imageId needs at least as many entries
 * as imageBgId.
 */
using System;
using Android.Widget;
using Android.Views;
using Android.App;

namespace Gem.Droid 
{
    public class BackgroundAdapter : BaseAdapter 
    {        
        private Activity context;     
        private int width;   

        public BackgroundAdapter (Activity c, int w) 
        {
            context = c;
            width = w;
        }

        public override int Count {
            get {
                return ChangeBackground.imageBgId.Length;
            }
        }     
        
        public override Java.Lang.Object GetItem (int position)
        {           
            // No item object is exposed; callers work with positions only.
            return null;         
        }    
        
        public override long GetItemId (int position)
        {           
            return 0;         
        }   
        
        public override View GetView (int position, View convertView, ViewGroup parent)
        {            
            var view = convertView ?? context.LayoutInflater.Inflate(Resource.Layout.BackgroundItemTemplate, parent, false);
            ImageView ivBackground = view.FindViewById<ImageView>(Resource.Id.ivBackground);
            ivBackground.SetScaleType(ImageView.ScaleType.FitXy);
            ViewGroup.LayoutParams layoutParams = ivBackground.LayoutParameters; 
            layoutParams.Width = width;            
            layoutParams.Height = width;
            ivBackground.LayoutParameters = layoutParams;
            ivBackground.SetImageDrawable(context.Resources.GetDrawable(ChangeBackground.imageId[position]));
            return view;
        }
    }
}
