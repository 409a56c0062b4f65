using System;

namespace CRM.Services
{
    public interface IAudioPlayerService
    {
        Action OnFinishedPlaying { get; set; }
        /// <summary>
        /// OnPrepared receives a TimeSpan once the sound is ready.
        /// </summary>
        Action<TimeSpan> OnPrepared { get; set; }
        void Play(string pathToSoundName);
        void Play();
        void Pause();
        void Stop();
    }
}
