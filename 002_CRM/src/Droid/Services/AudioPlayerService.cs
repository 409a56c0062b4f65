/*
 * Plays a sound from a URI string through one reused MediaPlayer, exposed as a Xamarin.Forms
 * dependency. Play(path) stops current playback, resets the player and prepares the new source
 * asynchronously. Playback actually starts in the Prepared handler, which also reports the
 * duration. Pause, Stop and Play() control that same player. The _isStopped flag records when a
 * stopped player must be prepared again before it can start.
 */
using System;
using Android.Media;
using Plugin.CurrentActivity;
using CRM.Services;
using CRM.Services.Api;

[assembly: Xamarin.Forms.Dependency(typeof(CRM.Droid.Services.AudioPlayerService))]
namespace CRM.Droid.Services
{
    public class AudioPlayerService : IAudioPlayerService
    {
        public Action OnFinishedPlaying { get; set; }
        public Action<TimeSpan> OnPrepared { get; set; }

        MediaPlayer _mediaPlayer;
        bool _isStopped;


        public AudioPlayerService()
        {
        }

        /// <summary>
        /// Nothing is played when there is no current activity or the path cannot be parsed, though
        /// any earlier playback is still stopped.
        /// </summary>
        public void Play(string pathToSoundName)
        {
            var activity = CrossCurrentActivity.Current.Activity;
            if (_mediaPlayer != null)
            {
                // The Completion handler is detached before stopping and reattached in Prepared,
                // so it is never added twice.
                _mediaPlayer.Completion -= MediaPlayer_Completion;
                _mediaPlayer.Stop();
                _isStopped = true;
            }
            Android.Net.Uri localUri = null;
            try
            {
                localUri = Android.Net.Uri.Parse(pathToSoundName);
            }
            catch (Exception ex)
            {
                Console.WriteLine("Error parse uri: " + ex);
            }
            if (activity != null && localUri != null)
            {
                if (_mediaPlayer == null)
                {
                    _mediaPlayer = new MediaPlayer();
                    _mediaPlayer.SetWakeMode(activity, Android.OS.WakeLockFlags.ScreenDim);//ensures that your audio will continue to play as the screen times out
                    // Attached once, when the player is created, and reused for every later
                    // source.
                    _mediaPlayer.Prepared += (sender, args) => {

                        int durationInt = _mediaPlayer.Duration;
                        TimeSpan result = TimeSpan.Zero;
                        // Duration is -1 when unknown, which reports TimeSpan.Zero, while 3500
                        // reports 3.5 seconds.
                        if (durationInt > 0)
                        {
                            result = TimeSpan.FromMilliseconds(durationInt);
                        }
                        OnPrepared?.Invoke(result);
                        _mediaPlayer.Start();
                        _mediaPlayer.Completion += MediaPlayer_Completion;
                    };

                }

                // Reset returns the player to its idle state, so a new data source can be set
                // whatever state it was in.
                _mediaPlayer.Reset();
                _mediaPlayer.SetVolume(1f, 1f);
                _mediaPlayer.SetDataSource(activity, localUri);  
                _mediaPlayer.PrepareAsync();
                _isStopped = false;

            }

        }

        private void MediaPlayer_Completion(object sender, EventArgs e)
        {
            OnFinishedPlaying?.Invoke();
        }

        public void Pause()
        {
            _mediaPlayer?.Pause();
        }

        public void Stop()
        {
            _mediaPlayer?.Stop();
            _isStopped = _mediaPlayer != null;
        }

        public void Play()
        {
            // After Stop the player must be prepared again, and the Prepared handler then restarts
            // it. Otherwise Start resumes a paused player.
            if (_mediaPlayer != null && _isStopped)
            {
                _isStopped = false;
                _mediaPlayer.Completion -= MediaPlayer_Completion;
                _mediaPlayer.PrepareAsync();
                return;
            }
            _mediaPlayer?.Start();
        }
    }
}
