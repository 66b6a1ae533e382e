/*
 * Base for the app's support fragments, supplying typefaces from the app assets and helpers that
 * tint a dialog's title divider red.
 */
using Android.App;
using Android.Content;
using Android.OS;
using Android.Runtime;
using Android.Support.V4.App;
using Android.Views;
using Android.Widget;
using Android.Graphics;
using Android.Support.V4.View;


namespace Gem.Droid
{
	public class BaseFragment : Android.Support.V4.App.Fragment
	{
		public BaseFragment() : base()
		{
		}

		/// <summary>
		/// Each get creates a new Typeface from the asset path in GemConstants; callers that use it
		/// often can keep the result.
		/// </summary>
		public global::Android.Graphics.Typeface BoldFont
		{
			get
			{
				return Typeface.CreateFromAsset(global::Android.App.Application.Context.Assets, GemConstants.BoldFont);
			}
		}

		public global::Android.Graphics.Typeface MediumFont
		{
			get
			{
                return Typeface.CreateFromAsset(global::Android.App.Application.Context.Assets, GemConstants.MediumFont);
            }
		}

        /// <summary>
        /// Finds the platform title divider by resource name; if the dialog has none, the
        /// null-conditional skips the tint. Uses the fragment's Resources, so the fragment must be
        /// attached.
        /// </summary>
        public void SetRedLineDialog(Android.App.Dialog dialog)
        {
            int dividerId = dialog.Context.Resources.GetIdentifier("android:id/titleDivider", null, null);
            View divider = dialog.FindViewById(dividerId);
            divider?.SetBackgroundColor(Resources.GetColor(Resource.Color.red));
        }

        /// <summary>
        /// Same lookup and tint for an AlertDialog.
        /// </summary>
        public void SetRedLineAlertDialog(Android.App.AlertDialog dialog)
        {
            int dividerId = dialog.Context.Resources.GetIdentifier("android:id/titleDivider", null, null);
            View divider = dialog.FindViewById(dividerId);
            divider?.SetBackgroundColor(Resources.GetColor(Resource.Color.red));
        }
    }
}
