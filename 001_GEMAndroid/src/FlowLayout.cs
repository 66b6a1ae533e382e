using Android.Content;
using Android.Util;
using Android.Views;

namespace Gem.Droid
{
    /// <summary>
    /// The row of a message's animated smileys, one after another (placing them on the screen is the renderer's).
    /// </summary>
    public class FlowLayout : ViewGroup
    {
        public FlowLayout(Context context) : base(context)
        {
        }

        /// <summary>
        /// The constructor taking attributes is what lets this layout be inflated from XML; the
        /// third one also takes a default style.
        /// </summary>
        public FlowLayout(Context context, IAttributeSet attrs) : base(context, attrs)
        {
        }

        public FlowLayout(Context context, IAttributeSet attrs, int defStyle) : base(context, attrs, defStyle)
        {
        }
    }
}
