using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using Android.Content;
using Android.Graphics.Drawables;
using Android.Text;
using Android.Text.Style;

namespace Gem.Droid
{
    /// <summary>
    /// The animated smileys: each is written in a message as its code, and the code's place in Emoticons
    /// names its picture (Assets/Gif/&lt;n&gt;.gif).
    /// </summary>
    public static class SpannableToolsUtils
    {
        /// <summary>
        /// An entry's index is its picture's file number, so reordering entries changes which
        /// picture each code shows.
        /// </summary>
        public static readonly List<string> Emoticons = new List<string>
        {
            "(smile)", "(sad)", "(laugh)", "(wink)", "(cool)", "(surprised)", "(cry)", "(angry)", "(kiss)",
            "(love)", "(tongue)", "(blush)", "(sleepy)", "(confused)", "(thinking)", "(party)", "(thumbsup)", "(wave)"
        };

        // False when the text is only smiley codes (separated by commas), so that it is sent as animated smileys.
        public static bool ContainsText(string text)
        {
            // Each part is trimmed before the lookup: "(smile), (sad)" gives false and "(smile)
            // hi" gives true. An empty text gives true, as its one part is empty.
            return !text.Split(',').All(it => Emoticons.Contains(it.Trim()));
        }

        // The text with each smiley's picture over its code, for a text view.
        public static Java.Lang.ICharSequence GetSmiledText(Context context, Java.Lang.ICharSequence text)
        {
            var spannable = new SpannableString(text);
            AddSmiles(context, spannable);
            return spannable;
        }

        // The same for the text being typed, in place; the codes stay in the text that is sent.
        public static void AddSmiles(Context context, ISpannable text)
        {
            // Old image spans are dropped first so that calling this again as the text changes
            // doesn't stack pictures.
            foreach (var span in text.GetSpans(0, text.Length(), Java.Lang.Class.FromType(typeof(ImageSpan))))
            {
                text.RemoveSpan(span);
            }

            for (int i = 0; i < Emoticons.Count; i++)
            {
                // Escaped because the codes hold parentheses, which Regex would read as a group.
                foreach (Match match in Regex.Matches(text.ToString(), Regex.Escape(Emoticons[i])))
                {
                    text.SetSpan(new ImageSpan(LoadSmile(context, i)), match.Index, match.Index + match.Length, SpanTypes.ExclusiveExclusive);
                }
            }
        }

        // The smiley's picture, Assets/Gif/<index>.gif, sized for a line of text.
        static Drawable LoadSmile(Context context, int index)
        {
            string name = string.Format("Gif/{0}.gif", index);
            using (var strm = context.Assets.Open(name))
            {
                var drawable = Drawable.CreateFromStream(strm, name);
                drawable.SetBounds(0, 0, BitmapUtils.dpToPx(20), BitmapUtils.dpToPx(20));
                return drawable;
            }
        }
    }
}
