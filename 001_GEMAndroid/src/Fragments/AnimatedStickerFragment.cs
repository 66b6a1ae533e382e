/*
 * Shows one sticker pack in a grid and sends a tapped sticker to the open chat. NewInstance stores
 * the pack id in the fragment's arguments, OnCreate builds the adapter from it, and OnCreateView
 * binds the grid, whose taps send through ChatActivity.Instance.
 */
using Android.OS;
using Android.Views;
using Android.Widget;
using Gem.SQLite.BL;
using static Gem.SQLite.BL.Enums;

namespace Gem.Droid
{
    /// <summary>
    /// The chat panel's tab for one pack of animated stickers: tapping one sends it (the GIF's link in the body).
    /// </summary>
    public class AnimatedStickerFragment : Android.Support.V4.App.Fragment
    {
        private static string stickerBoxIdConstant = "stickerBoxId";
        private StickerAdapter stickerAdapter;

        /// <summary>
        /// The pack id goes in Arguments, not a field, because Android restores a recreated
        /// fragment's arguments but not its fields.
        /// </summary>
        public static AnimatedStickerFragment NewInstance(int stickerBoxId)
        {
            var fragment = new AnimatedStickerFragment();
            var args = new Bundle();
            args.PutInt(stickerBoxIdConstant, stickerBoxId);
            fragment.Arguments = args;
            return fragment;
        }

        public override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            // OnCreate runs before OnCreateView, so the adapter exists when the grid is bound.
            stickerAdapter = new StickerAdapter(Activity, Arguments.GetInt(stickerBoxIdConstant));
        }

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            var view = inflater.Inflate(Resource.Layout.A_StickerTabFragment, container, false);

            var gvStickers = view.FindViewById<GridView>(Resource.Id.gvStickers);
            gvStickers.Adapter = stickerAdapter;
            gvStickers.ItemClick += (sender, args) =>
            {
                var message = new MessageClass { Type = MessageType.AnimatedSticker, Body = stickerAdapter.GetImageLink(args.Position) };
                // The chat type is read at tap time: Chat sends directly, any other type goes to
                // the group room.
                if (ChatActivity.Instance.ChatType == ChatType.Chat)
                {
                    ChatActivity.Instance.SendMessage(message);
                }
                else
                {
                    ChatActivity.Instance.SendGroupMessage(message);
                }
            };
            return view;
        }
    }
}
