/*
 * Adapter for emoticon URLs followed by one trailing add button, so Count is the URL count plus
 * one and position urls.Count is the add button. GetView shows a placeholder and loads each URL
 * asynchronously. The result is applied on the UI scheduler only if the view's Tag still holds the
 * same URL, which guards recycled views. AddItem, DeleteItem and SetRange edit the list and notify
 * the view.
 */
using System;
using Android.Widget;
using Android.Views;
using Android.App;
using System.Collections.Generic;
using Android.Graphics.Drawables;
using Android.Graphics;

namespace Gem.Droid
{
    public class EmoticonsAdapter : BaseAdapter
    {
        /// <summary>
        /// GetItemId returns these to tell emoticon cells from the add cell.
        /// </summary>
        public const int EMOTICON_ITEM_ID = 1;
        public const int ADD_BUTTON_ITEM_ID = 2;

        private readonly Activity context;
        private readonly List<string> urls = new List<string> ();

        public EmoticonsAdapter (Activity c, List<string> list) 
        {
            context = c;
            urls = list;
        }

        public override int Count {
            get {
                return urls.Count + 1;
            }
        }

        public override Java.Lang.Object GetItem (int position)
        {
            // The string converts implicitly to Java.Lang.Object; the add-button position yields
            // null.
            return position < urls.Count ? urls [position] : null;
        }

        public override long GetItemId (int position)
        {
            // With 3 URLs, positions 0 to 2 return 1 and position 3 returns 2.
            return position < urls.Count ? EMOTICON_ITEM_ID : ADD_BUTTON_ITEM_ID;
        }

        public override View GetView (int position, View convertView, ViewGroup parent)
        {            
            var view = convertView ?? context.LayoutInflater.Inflate(Resource.Layout.EmoticonItemTemplate, parent, false);
            var ivAnimatedSmile = view.FindViewById<RoundedImageView>(Resource.Id.ivAnimatedSmile);
            if (position < urls.Count) {                
                var s = urls [position];
                ivAnimatedSmile.SetImageResource(Resource.Drawable.silhouette2);
                // Tag records the URL requested for this view, so a late download for an earlier
                // URL is ignored.
                ivAnimatedSmile.Tag = s;

                DebugUtils.AddLogException(UrlImageViewHelper.LoadUrlDrawableAsync(context, s)
                        .ContinueWith((task) => {
                            var urlStr = ivAnimatedSmile.Tag.ToString();
                            if (urlStr == task.Result.Item1) {
                                ivAnimatedSmile.SetImageDrawable(task.Result.Item2);
                            }           
                        }, Utils.UIScheduler));
            } else {
                ivAnimatedSmile.SetImageResource(Resource.Drawable.ic_add);
                // A pending download checks the Tag against its URL, so it no longer matches once
                // the view shows the plus icon.
                ivAnimatedSmile.Tag = "add_button";
            }
            return view;
        }

        public void AddItem(string item)
        {
            urls.Add(item);
            NotifyDataSetChanged();
        }

        /// <summary>
        /// Returns the removed URL to the caller; the add-button position is outside urls, so
        /// List.RemoveAt throws for it.
        /// </summary>
        public string DeleteItem(int position)
        {
            var emoticon = urls [position];
            urls.RemoveAt(position);
            NotifyDataSetChanged();
            return emoticon;
        }

        public string GetItemAt(int position)
        {
            return urls [position];
        }

        /// <summary>
        /// Clears and refills in place, so the list passed to the constructor changes as well.
        /// </summary>
        public void SetRange(List<string> items)
        {
            urls.Clear();
            urls.AddRange(items);
            NotifyDataSetChanged();
        }
    }
}
