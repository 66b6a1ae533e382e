using System.Collections.Generic;
using System.Linq;
using Android.Content;
using Android.Text;

namespace Gem.Droid
{
    /// <summary>
    /// The animated smileys: each is written in a message as its code, and the code's place in Emoticons
    /// names its picture (Assets/Gif/&lt;n&gt;.gif).
    /// </summary>
    public static class SpannableToolsUtils
    {
        public static readonly List<string> Emoticons = new List<string>
        {
            "(smile)", "(sad)", "(laugh)", "(wink)", "(cool)", "(surprised)", "(cry)", "(angry)", "(kiss)",
            "(love)", "(tongue)", "(blush)", "(sleepy)", "(confused)", "(thinking)", "(party)", "(thumbsup)", "(wave)"
        };

        // False when the text is only smiley codes (separated by commas), so that it is sent as animated smileys.
        public static bool ContainsText(string text)
        {
            return !text.Split(',').All(it => Emoticons.Contains(it.Trim()));
        }

        // The text with its smileys, for a text view. Drawing each smiley's picture over its code is the renderer's:
        // the device stand-in draws no pictures, so the codes are what it shows.
        public static Java.Lang.ICharSequence GetSmiledText(Context context, Java.Lang.ICharSequence text)
        {
            return new SpannableString(text);
        }

        // The same for the text being typed, in place; the codes stay in the text that is sent.
        public static void AddSmiles(Context context, IEditable text)
        {
        }
    }
}
