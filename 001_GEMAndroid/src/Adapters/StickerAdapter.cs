/*
 * Shows one sticker pack in a grid, chosen by matching the pack index to stickerBoxId, and loads
 * each sticker from its link. Decoded bitmaps go into a static dictionary keyed by URL and shared
 * by every instance, so a sticker already decoded is reused by later grids.
 */
using Android.Content;
using Android.Views;
using Android.Widget;
using Android.Webkit;
using Java.Lang;
using System;
using System.Collections.Generic;
using System.Linq;
using Gem.Rest;
using Gem.Core;
using Android.App;
using Android.Graphics;
using Java.IO;
using System.Runtime.CompilerServices;
using Android.Graphics.Drawables;

namespace Gem.Droid
{
    public class StickerAdapter : BaseAdapter
    {
        /// <summary>
        /// Static, so it outlives any one adapter and serves every pack.
        /// </summary>
        static readonly Dictionary<string, Bitmap> cache = new Dictionary<string, Bitmap>();
        private Activity context;
        int stickerBoxId;
        public List<Sticker> stickers = new List<Sticker>();
        public StickerAdapter(Activity c, int stickerBoxId)
        {
            context = c;
            this.stickerBoxId = stickerBoxId;
            // With no matching pack the list stays empty and the grid shows nothing.
            var pack = GemApp.Bootstrapper.Resolve<StickerUtils>().StaticStickers.Where(x => x.index == stickerBoxId).FirstOrDefault();
            if (pack != null)
                stickers = pack.stickers;
        }

        public override int Count
        {
            get { return stickers.Count; }
        }

        public override Java.Lang.Object GetItem(int position)
        {
            return null;
        }

        public override long GetItemId(int position)
        {
            return 0;
        }

        public string GetImageLink(int position)
        {
            return stickers[position].link;
        }

        public override View GetView(int position, View convertView, ViewGroup parent)
        {
            View vi = context.LayoutInflater.Inflate(Resource.Layout.GridLayout, parent, false);

            ImageView gridImage = (ImageView)vi.FindViewById(Resource.Id.myGridImage);
            gridImage.SetScaleType(ImageView.ScaleType.FitCenter);
            LoadByGifUrl(gridImage, stickers[position].link);

            return vi;
        }

        /// <summary>
        /// async void: GetView returns at once while the image loads, and exceptions cannot reach
        /// the caller, so the catch below absorbs them.
        /// </summary>
        public async void LoadByGifUrl(ImageView gridImage, string url)
        {
            try
            {
                // avoid multiple download
                if (!cache.ContainsKey(url))
                {
                    // The placeholder shows while UrlImageViewHelper downloads into its own file
                    // cache; that file is then read and decoded.
                    gridImage.SetImageResource(Resource.Drawable.icon_load);
                    await UrlImageViewHelper.LoadUrlDrawableAsync(context, url);

                    var file = new Java.IO.File(UrlImageViewHelper.GetRealFilePath(url));
                    // The buffer is sized to the whole file so it can be decoded in one piece.
                    var data = new byte[(int)file.Length()];
                    var stream = new Java.IO.FileInputStream(file);
                    try
                    {
                        stream.Read(data);
                    }
                    finally
                    {
                        stream.Close();
                    }
                    
                    cache[url] = BitmapFactory.DecodeByteArray(data, 0, data.Length);
                }

                // True after a fresh download too, so new and cached bitmaps reach the cell the
                // same way.
                if (cache.ContainsKey(url))
                {
                    gridImage.SetImageBitmap(cache[url]);
                }
            }
            catch (System.Exception ex)
            {
                // skip it
            }
        }
    }
}
