/*
 * Shows one sticker box as a grid and sends the tapped sticker as a sticker message. The box id
 * travels in the fragment's Arguments bundle, written by NewInstance and read back in OnCreate
 * before the adapter is built from it. A tap looks up the image link for its position and sends
 * through the one-to-one or group path depending on the host chat's type.
 */
using System;
using Android.Content;
using Android.OS;
using Android.Support.V4.App;
using Android.Views;
using Android.Widget;
using Java.Lang;
using Gem.SQLite.BL;
using static Gem.SQLite.BL.Enums;

namespace Gem.Droid
{
    public class StickerTabFragment : Fragment
    {
        /// <summary>
        /// Bundle key shared by NewInstance and OnCreate.
        /// </summary>
        private static string stickerBoxIdConstant = "stickerBoxId";
        private int _stickerBoxId;
        private StickerAdapter stickerAdapter;

        public ChatActivity Instance
        {
            get { return Activity as ChatActivity; }
        }

        /// <summary>
        /// Android recreates fragments through this constructor and restores Arguments, which is
        /// why the id is not passed here.
        /// </summary>
        public StickerTabFragment() {}

        public static StickerTabFragment NewInstance(int stickerBoxId)
        {
            var fragment = new StickerTabFragment();
            var args = new Bundle();
            args.PutInt(StickerTabFragment.stickerBoxIdConstant, stickerBoxId);
            fragment.Arguments = args;

            return fragment;
        }

        public override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            // Get our arguments
            _stickerBoxId = Arguments.GetInt(stickerBoxIdConstant);
            // The adapter is tied to the one box read above; GetInt yields 0 when the key is
            // absent.
            stickerAdapter = new StickerAdapter(Activity, _stickerBoxId);
        }

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            var view = inflater.Inflate(Resource.Layout.A_StickerTabFragment, container, false);

            var gvStickers = view.FindViewById<GridView>(Resource.Id.gvStickers);
            gvStickers.Adapter = stickerAdapter;

            gvStickers.ItemClick += (sender, args) =>
            {
                // The chat type is read from the hosting activity, while sending goes through
                // ChatActivity's static Instance member.
                var message = new MessageClass { Type = MessageType.Sticker, Image = stickerAdapter.GetImageLink(args.Position) };
                if (message != null)
                {
                    if (Instance.ChatType == ChatType.Chat)
                    {
                        ChatActivity.Instance.SendMessage(message);
                    }
                    else
                    {
                        ChatActivity.Instance.SendGroupMessage(message);
                    }
                }
            };
            return view;
        }
    }
}
