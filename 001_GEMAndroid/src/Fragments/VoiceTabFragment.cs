/*
 * Runs a hold-to-talk voice message tab: pressing the "hold and talk" text starts recording to a
 * fresh file on external storage, and releasing it stops recording, after which play/stop and send
 * buttons appear. Button visibility follows the status stream of the shared AudioPlayerAndRecorder
 * singleton, and a second subscription drives the elapsed-time label and a blinking recording
 * icon. Touch presses and releases are chained through one task, each followed by a half-second
 * pause, so record and stop always run in order on the UI scheduler. A successful send clears the
 * current file path, which hides the buttons again.
 */
namespace Gem.Droid {
  using Android.App;
  using Android.OS;
  using Android.Util;
  using Android.Views;
  using Android.Widget;
  using Java.IO;
  using System;
  using System.Reactive.Disposables;
  using System.Reactive.Linq;
  using System.Threading.Tasks;
  using Gem;
  using Gem.Core;
  using MediaPlayer = Android.Media.MediaPlayer;

  public class VoiceTabFragment : BaseFragment,
    View.IOnTouchListener {
    /// <summary>
    /// Holds both status subscriptions made in OnCreateView; Clear empties it and keeps it usable
    /// for the next view, while Dispose in OnDestroy ends it for good.
    /// </summary>
    private readonly CompositeDisposable disposables = new CompositeDisposable();
    private Button btnSendVoice, btnPlayStopVoice;
    private TextView tvHoldAndTalk, tvVoiceTimer;
    private string _currentAudioFilePath;
    private ImageView ivRecording;

    /// <summary>
    /// Setting the path re-runs UpdateViews with the recorder's current status, so clearing it to
    /// null after a send hides the play and send buttons while stopped.
    /// </summary>
    string CurrentAudioFilePath {
      get {
        return _currentAudioFilePath;
      }
      set {
        _currentAudioFilePath = value;
        UpdateViews(AudioPlayerAndRecorder.Instance.Status);
      }
    }

    /// <summary>
    /// Tail of the chain of touch actions; it starts completed so the first press runs at once, and
    /// each later press or release waits for the previous step plus its 0.5 s delay.
    /// </summary>
    Task pushToTalkSpamFilter = Task.FromResult(0);


    /// <summary>
    /// Null when the host activity is not a ChatActivity.
    /// </summary>
    public ChatActivity Instance => Activity as ChatActivity;

    public static VoiceTabFragment NewInstance() {
      return new VoiceTabFragment();
    }

    public override void OnCreate(Bundle savedInstanceState) {
      base.OnCreate(savedInstanceState);
    }

    public override void OnDestroy() {
      base.OnDestroy();
      DebugUtils.Trace();
      disposables.Dispose();
    }

    // The subscriptions are made again with the next view.
    public override void OnDestroyView() {
      base.OnDestroyView();
      disposables.Clear();
    }

    public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState) {
      // Use this to return your custom view for this Fragment
      Utils.Init();
      View view = inflater.Inflate(Resource.Layout.tabVoiceLayout, container, false);

      btnSendVoice = view.FindViewById<Button>(Resource.Id.btnSendVoice);
      btnPlayStopVoice = view.FindViewById<Button>(Resource.Id.btnPlayStopVoice);
      tvHoldAndTalk = view.FindViewById<TextView>(Resource.Id.tvHoldAndTalk);
      tvVoiceTimer = view.FindViewById<TextView>(Resource.Id.tvVoiceTimer);
      ivRecording = view.FindViewById<ImageView>(Resource.Id.imageViewRecording);

      tvHoldAndTalk.SetOnTouchListener(this);
      tvHoldAndTalk.Typeface = MediumFont;
      tvVoiceTimer.Typeface = MediumFont;
      btnPlayStopVoice.Click += OnPlayStopVoiceClick;
      btnSendVoice.Click += OnSendVoiceClick;

      // Everything starts hidden until a status arrives through the subscriptions below.
      btnPlayStopVoice.SetBackgroundResource(Resource.Drawable.btn_play);
      btnPlayStopVoice.Visibility = ViewStates.Invisible;
      btnSendVoice.Visibility = ViewStates.Invisible;
      ivRecording.Visibility = ViewStates.Invisible;
      tvVoiceTimer.Visibility = ViewStates.Invisible;
      tvVoiceTimer.Text = "00:00";

      var rec = AudioPlayerAndRecorder.Instance;

      // CombineLatest re-emits the latest status on every 0.2 s interval tick (only once both
      // sources have emitted), Where drops Stopped, and Sample keeps at most one value per 0.2 s,
      // so OnTick runs about five times a second while playing or recording.
      disposables.Add(
          rec.Observable
          .CombineLatest(Observable.Interval(TimeSpan.FromSeconds(0.2)), (status, timer) => status)
          .Where(it => it != AudioPlayerAndRecorder.StatusTypes.Stopped)
          .Sample(TimeSpan.FromSeconds(0.2))
          .Subscribe(OnTick)
      );
      disposables.Add(
        rec.Observable.Subscribe(UpdateViews)
      );
      // Resets the shared recorder as the view is created; any status it publishes now reaches
      // UpdateViews through the subscription just added.
      rec.Stop();

      return view;
    }

    /// <summary>
    /// Marshals to the UI thread because it is called from the status stream and from the path
    /// setter. The recording icon is always hidden here; only OnTick shows it.
    /// </summary>
    void UpdateViews(AudioPlayerAndRecorder.StatusTypes status) {
      Activity.RunOnUiThread(() => {
        ivRecording.Visibility = ViewStates.Invisible;

        // Stopped with a recorded path shows play and send; without one (nothing recorded yet, or
        // just sent) both stay hidden.
        if (status == AudioPlayerAndRecorder.StatusTypes.Stopped) {
          btnPlayStopVoice.SetBackgroundResource(Resource.Drawable.btn_play);
          btnPlayStopVoice.Visibility = (CurrentAudioFilePath == null) ? ViewStates.Invisible : ViewStates.Visible;
          btnSendVoice.Visibility = CurrentAudioFilePath == null ? ViewStates.Invisible : ViewStates.Visible;
        } else if (status == AudioPlayerAndRecorder.StatusTypes.Playing) {
          btnPlayStopVoice.SetBackgroundResource(Resource.Drawable.btn_stop);
          btnPlayStopVoice.Visibility = ViewStates.Visible;
          btnSendVoice.Visibility = ViewStates.Invisible;
          tvVoiceTimer.Visibility = ViewStates.Visible;
          tvVoiceTimer.Text = "00:00";
        } else if (status == AudioPlayerAndRecorder.StatusTypes.Recording) {
          btnPlayStopVoice.Visibility = ViewStates.Invisible;
          btnSendVoice.Visibility = ViewStates.Invisible;
          tvVoiceTimer.Visibility = ViewStates.Visible;
          tvVoiceTimer.Text = "00:00";
        }
      });
    }

    void OnPlayStopVoiceClick(object sender, EventArgs e) {
      var rec = AudioPlayerAndRecorder.Instance;

      // Acts as a toggle: stops playback if playing, otherwise plays the last recording when one
      // exists.
      if (rec.IsPlaying) {
        rec.Stop();
      } else if (CurrentAudioFilePath != null) {
        rec.Play(CurrentAudioFilePath);
      } else {
        DebugUtils.Trace("CurrentAudioFilePath == null");
      }
    }

    void OnSendVoiceClick(object sender, EventArgs e) {
      // Shows a progress dialog while the activity sends the file; only on success is the path
      // cleared on the UI scheduler, so after a fault the recording stays available to send again.
      Utils.WithProgressDialog(Instance.SendVoiceMessageAsync(CurrentAudioFilePath), Instance, Resources.GetString(Resource.String.send_voice_message), Resources.GetString(Resource.String.please_wait), Resources.GetString(Resource.String.Something_bad_happened_try_again_later))
      .ContinueWith(task => {
        if (!task.IsFaulted) {
          CurrentAudioFilePath = null;
        }
      }, Utils.UIScheduler);
    }

    bool View.IOnTouchListener.OnTouch(View v, MotionEvent e) {
      var rec = AudioPlayerAndRecorder.Instance;

      if (v.Id == Resource.Id.tvHoldAndTalk) {
        if (e.Action == MotionEventActions.Down) {
          // Once earlier actions finish, picks a fresh file, starts recording into it, then holds
          // the chain for 0.5 s before any release can stop it.
          pushToTalkSpamFilter = pushToTalkSpamFilter.ContinueWith(task => {
            CurrentAudioFilePath = GetAudioFileName();
            rec.Record(CurrentAudioFilePath);
            return Task.Delay(TimeSpan.FromSeconds(0.5));
          }, Utils.UIScheduler).Unwrap();
          // Consuming the down event makes Android deliver the matching up event to this listener.
          return true;
        } else if (e.Action == MotionEventActions.Up) {
          // The label stays disabled until the stop and its 0.5 s pause complete, then the last
          // continuation enables it again.
          tvHoldAndTalk.Enabled = false;
          pushToTalkSpamFilter = pushToTalkSpamFilter.ContinueWith(task => {
            rec.Stop();
            return Task.Delay(TimeSpan.FromSeconds(0.5));
          }, Utils.UIScheduler).Unwrap()
          .ContinueWith(task => {
            tvHoldAndTalk.Enabled = true;
          }, Utils.UIScheduler);
          return true;
        }
      }
      return false;
    }

    void OnTick(AudioPlayerAndRecorder.StatusTypes status) {
      var rec = AudioPlayerAndRecorder.Instance;
      // Elapsed time since the recorder's start. Example: 75.3 s shows "01:15" and Milliseconds
      // 300 is under 500, so the icon is visible; at 75.7 s it is hidden, giving a one-second
      // blink while recording.
      var span = (DateTime.Now - rec.StartTime);

      Activity.RunOnUiThread(() => {
        tvVoiceTimer.Visibility = ViewStates.Visible;
        // Casting TotalMinutes truncates; past 99 minutes the minutes part grows to three digits.
        tvVoiceTimer.Text = ((int)span.TotalMinutes).ToString("00") + ":" + span.Seconds.ToString("00");
        ivRecording.Visibility = status != AudioPlayerAndRecorder.StatusTypes.Recording 
          ? ViewStates.Invisible 
          : span.Milliseconds < 500 ? ViewStates.Visible : ViewStates.Invisible;
      });
    }

    /// <summary>
    /// Returns the first usable path tmp_voice_message_N.amr in an app-named folder under the
    /// public Downloads directory, deleting any existing file first; if deleting throws or the file
    /// remains, N grows, so a locked _0 yields _1. The loop only ends when a path is free.
    /// </summary>
    private string GetAudioFileName() {
      var dir = new Java.IO.File(Android.OS.Environment.GetExternalStoragePublicDirectory(Android.OS.Environment.DirectoryDownloads), Resources.GetString(Resource.String.app_name));
      string folder = dir.AbsolutePath;
      int counter = 0;
      string file;

      while (true) {
        file = System.IO.Path.Combine(folder, "tmp_voice_message_" + counter + ".amr");
        try {
          if (System.IO.File.Exists(file)) {
            System.IO.File.Delete(file);
          }

          if (System.IO.File.Exists(file) == false) {
            return file;
          }
        } catch (Exception ex) {
          DebugUtils.LogException(ex);
        }

        counter++;
      }
    }
  }
}
