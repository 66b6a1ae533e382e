/*
 * Android version of the core text and date helpers: the UTC offset of the device's default time
 * zone, and short toasts shown on the UI thread of the activity given to Initialize.
 */
namespace Gem.Droid {
  using Android.App;
  using Android.OS;
  using Android.Runtime;
  using Android.Views;
  using Android.Widget;
  using Java.Text;
  using Java.Util;
  using System;
  using Gem.Core;
  using Calendar = Java.Util.Calendar;

  public class TextAndDateUtils : Core.TextAndDateUtils {
    private Activity _context;

    public TextAndDateUtils() {
    }

    public void Initialize(Activity context) {
      _context = context;
    }

    public override double GetGMT() {
      Java.Util.TimeZone timeZone = Java.Util.TimeZone.Default;
      // The offset at the current instant includes daylight saving; milliseconds become hours, so
      // 19800000 ms gives 5.5.
      return timeZone.GetOffset(Java.Lang.JavaSystem.CurrentTimeMillis()) / 1000.0 / 60 / 60;
    }

    public override void ShowMessage(string message) {
      // Messages are dropped until Initialize has been called.
      if (_context != null) {
        _context.RunOnUiThread(() => {
          Toast.MakeText(_context, message, ToastLength.Short).Show();
        });
      }
    }
  }
}
