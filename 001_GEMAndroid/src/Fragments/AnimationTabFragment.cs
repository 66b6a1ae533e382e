/*
 * Fragment that shows the SpannableToolsUtils emoticons as a grid built in code. Tapping one
 * inserts it into the hosting ChatActivity's message box at the cursor or over the selection.
 * Release hands the adapter to DeleteUtils.
 */
using System.Linq;
using Android.Widget;
using Android.Graphics;
using Android.OS;
using Android.Support.V4.App;
using Android.Views;
using Android.Animation;

namespace Gem.Droid
{
  public class AnimationTabFragment : Android.Support.V4.App.Fragment
  {
    AnimatedGifAdapter adapter;

    #region properties
    public ChatActivity Instance
    {
      get
      {
        return this.Activity as ChatActivity;
      }
    }
    #endregion

    public static AnimationTabFragment NewInstance()
    {
      return new AnimationTabFragment();
    }

    public override void OnCreate(Bundle savedInstanceState)
    {
      base.OnCreate(savedInstanceState);
    }

    public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
    {
      GridView gridView = new GridView(this.Activity);
      gridView.LayoutParameters = new ViewGroup.LayoutParams(ViewGroup.LayoutParams.MatchParent, ViewGroup.LayoutParams.MatchParent);
      gridView.SetColumnWidth(BitmapUtils.dpToPx(75));
      // -1 is GridView's auto-fit value, so the column count follows the 75 dp column width and
      // the available width.
      gridView.NumColumns = -1;
      gridView.StretchMode = StretchMode.StretchColumnWidth;
      gridView.SetGravity(GravityFlags.Center);
      // The items are only the indices 0..Count-1 as strings, and the click handler uses the
      // position to pick the emoticon.
      var l = Enumerable.Range(0, SpannableToolsUtils.Emoticons.Count).Select(it => it.ToString()).ToList();
      gridView.Adapter = adapter = new AnimatedGifAdapter(this.Activity, 70, 70, l);
      gridView.ItemClick += (sender, e) =>
        {
          // The work runs on the static ChatActivity.Instance's UI thread, while the text box
          // comes from this fragment's own Activity.
          ChatActivity.Instance.RunOnUiThread(() =>
          {
            EditText etMessage = Instance.etMessage;

            //Code currently inefficient since it uses internal functionality and rebuilds the string even if the cursor 
            // is sitting at the end of the message box.
            int initialSelectionStart = etMessage.SelectionStart;
            int initialSelectionEnd = etMessage.SelectionEnd;

            var emoji = Gem.Droid.SpannableToolsUtils.Emoticons[e.Position];

            // With no selection and the cursor at the end, the emoticon is appended; otherwise it
            // replaces the selection. For "hello" with 1..3 selected and ":)", the result is
            // "h:)lo" with the cursor at 3.
            if ((initialSelectionStart == initialSelectionEnd) && (initialSelectionStart == etMessage.Text.Length))
            {
              etMessage.Text += emoji;
              etMessage.SetSelection(initialSelectionStart + emoji.Length);
            }
            else
            {
              etMessage.Text = etMessage.Text.Substring(0, initialSelectionStart) + emoji + etMessage.Text.Substring(initialSelectionEnd, etMessage.Text.Length - initialSelectionEnd);
              etMessage.SetSelection(initialSelectionStart + emoji.Length);
            }
            //The keyboard sometimes goes away.
            etMessage.RequestFocus(FocusSearchDirection.Down);
          });
        };

      return gridView;
    }

    public void Release()
    {
      DeleteUtils.Delete(ref adapter, x => { x.Release(); });
    }
  }
}
