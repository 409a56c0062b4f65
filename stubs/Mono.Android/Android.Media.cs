// Stand-in for Mono.Android's Android.Media.MediaPlayer. The phone has no speaker: what is played leaves the app
// (the phone shows it), a track's length is unknown here (-1, as for a stream), and it completes once started.
using System;
using System.IO;
using Android.Content;
using Android.OS;
using StandIn;

namespace Android.Media
{
    public class MediaPlayer : Java.Lang.Object
    {
        enum State { Idle, Initialized, Preparing, Prepared, Started, Paused, Stopped }
        State state = State.Idle;
        Android.Net.Uri source;

        public MediaPlayer() { }

        public event EventHandler Prepared;
        public event EventHandler Completion;

        public virtual int Duration => -1;

        public virtual void SetWakeMode(Context context, WakeLockFlags mode) { }
        public virtual void SetVolume(float leftVolume, float rightVolume) { }

        public virtual void Reset() { state = State.Idle; source = null; }

        public virtual void SetDataSource(Context context, Android.Net.Uri uri)
        {
            if (state != State.Idle) throw new InvalidOperationException("SetDataSource in state " + state);
            var scheme = uri.Scheme;
            if ((scheme == null || scheme == "file") && !File.Exists(uri.Path)) throw new IOException("no file " + uri.Path);
            source = uri;
            state = State.Initialized;
        }

        public virtual void PrepareAsync()
        {
            if (state != State.Initialized && state != State.Stopped) throw new InvalidOperationException("PrepareAsync in state " + state);
            state = State.Preparing;
            MainLoop.Post(() =>
            {
                if (state != State.Preparing) return;
                state = State.Prepared;
                Prepared?.Invoke(this, EventArgs.Empty);
            });
        }

        public virtual void Start()
        {
            if (state != State.Prepared && state != State.Paused) return;
            state = State.Started;
            Phone.ShowOutside("audio: playing " + source);
            MainLoop.Post(() =>
            {
                if (state != State.Started) return;
                state = State.Prepared;
                Completion?.Invoke(this, EventArgs.Empty);
            });
        }

        public virtual void Pause() { if (state == State.Started) state = State.Paused; }
        public virtual void Stop() { if (state != State.Idle) state = State.Stopped; }
    }
}
