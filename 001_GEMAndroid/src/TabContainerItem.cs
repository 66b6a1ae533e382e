using Android.Views;
using Android.Widget;

namespace Gem.Droid
{
    /// <summary>
    /// One tab of the chat's smiley/sticker panel: its fragment, its tab view and icon, the icons for the
    /// active and inactive states (or, for a custom sticker pack, the URLs of its tab images).
    /// </summary>
    public class TabContainerItem
    {
        /// <summary>
        /// Plain data; nothing here checks that the fields agree, such as custom being set together
        /// with its two links.
        /// </summary>
        public Android.Support.V4.App.Fragment fragment;
        public View layout;
        public ImageView icon;
        public int activeIcon;
        public int unactiveIcon;
        public bool custom;
        public string activeTabLink;
        public string passiveTabLink;
        public bool visible;
    }
}
