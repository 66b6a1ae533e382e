/*
 * Keeps a single shared player and recorder, and every start first stops whatever was running, so
 * at most one of playback and recording is active. Start stamps StartTime and publishes the new
 * status through a Reactive subject. Stop releases the native objects, sets Stopped and publishes
 * that too. Playback that reaches its end stops itself through the Completion handler.
 */
using System;
using System.Reactive.Subjects;
using Android.Media;

namespace Gem.Droid
{
    /// <summary>
    /// Plays and records voice messages, one thing at a time; Observable tells each change of Status.
    /// </summary>
    public class AudioPlayerAndRecorder
    {
        public enum StatusTypes
        {
            Stopped,
            Playing,
            Recording
        }

        public static readonly AudioPlayerAndRecorder Instance = new AudioPlayerAndRecorder();

        private readonly Subject<StatusTypes> subject = new Subject<StatusTypes>();
        private MediaPlayer player;
        private MediaRecorder recorder;

        public StatusTypes Status { get; private set; }

        public IObservable<StatusTypes> Observable
        {
            get { return subject; }
        }

        public bool IsPlaying
        {
            get { return Status == StatusTypes.Playing; }
        }

        // When the playing or recording started.
        public DateTime StartTime { get; private set; }

        public void Play(string path)
        {
            Stop();
            var started = new MediaPlayer();
            // The check against the captured player ignores completion of a player that a later
            // Play or Stop has already replaced.
            started.Completion += (sender, e) =>
            {
                if (player == started)
                {
                    Stop();
                }
            };
            try
            {
                started.SetDataSource(path);
                started.Prepare();
            }
            catch
            {
                started.Release();
                throw;
            }
            player = started;
            // Status is published before playback begins, so observers see Playing before any
            // Completion can report Stopped.
            Start(StatusTypes.Playing);
            started.Start();
        }

        public void Record(string path)
        {
            Stop();
            recorder = new MediaRecorder();
            recorder.SetAudioSource(AudioSource.Mic);
            recorder.SetOutputFormat(OutputFormat.AmrNb);
            recorder.SetAudioEncoder(AudioEncoder.AmrNb);
            recorder.SetOutputFile(path);
            // If Prepare or Start throws, the recorder stays in the field and the next Stop
            // releases it.
            recorder.Prepare();
            recorder.Start();
            Start(StatusTypes.Recording);
        }

        public void Stop()
        {
            // Serialises Stop calls, so no player or recorder is stopped or released twice.
            lock (subject)
            {
                if (player != null)
                {
                    player.Stop();
                    player.Release();
                    player = null;
                }

                if (recorder != null)
                {
                    try
                    {
                        recorder.Stop();
                    }
                    catch (Exception)
                    {
                        // Nothing was recorded: stopped at once, or never started.
                    }
                    recorder.Release();
                    recorder = null;
                }

                Status = StatusTypes.Stopped;
            }

            // Published outside the lock, and on every call, even when nothing was running.
            subject.OnNext(StatusTypes.Stopped);
        }

        private void Start(StatusTypes status)
        {
            StartTime = DateTime.Now;
            Status = status;
            subject.OnNext(status);
        }
    }
}
