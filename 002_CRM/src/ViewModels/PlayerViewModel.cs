using System;
using System.Threading.Tasks;
using CRM.Services;
using Xamarin.Forms;

namespace CRM.ViewModels
{
    /// <summary>
    /// PlayerView's view model: plays the url through the platform's IAudioPlayerService, shows the
    /// elapsed and remaining time and the progress, and tells the page (MessengerKeys.Play) when
    /// playing starts and stops.
    /// </summary>
    public class PlayerViewModel : BindableObject
    {
        readonly string url;
        IAudioPlayerService player;
        TimeSpan duration;
        DateTime startedAt;
        bool playing;

        public PlayerViewModel(Page page, string title, string url)
        {
            Title = title;
            this.url = url;
        }

        public string Title { get; }

        public double Progress
        {
            get { return progress; }
            set { progress = value; OnPropertyChanged(); }
        }
        double progress;

        public TimeSpan StartTime
        {
            get { return startTime; }
            set { startTime = value; OnPropertyChanged(); }
        }
        TimeSpan startTime;

        public TimeSpan RemainTime
        {
            get { return remainTime; }
            set { remainTime = value; OnPropertyChanged(); }
        }
        TimeSpan remainTime;

        public Task LoadAsync()
        {
            // Without a registered IAudioPlayerService nothing plays and no Play message is sent,
            // yet the task still completes.
            player = DependencyService.Get<IAudioPlayerService>();
            if (player != null)
            {
                player.OnPrepared = d =>
                {
                    duration = d;
                    startedAt = DateTime.Now;
                    SetPlaying(true);
                    // Ticks every second until Tick returns false, that is once playing has been
                    // cleared by finishing or unloading.
                    Device.StartTimer(TimeSpan.FromSeconds(1), Tick);
                };
                player.OnFinishedPlaying = () => SetPlaying(false);
                player.Play(url);
            }
            return Task.CompletedTask;
        }

        public Task UnloadAsync()
        {
            player?.Stop();
            // Sends Play false even when playing never started.
            SetPlaying(false);
            return Task.CompletedTask;
        }

        bool Tick()
        {
            if (!playing)
                return false;
            var elapsed = DateTime.Now - startedAt;
            // Clamped so RemainTime never goes negative and Progress never passes 1. For example,
            // 95 s elapsed of a 90 s track shows 90 s played, 0 left and progress 1.
            if (elapsed > duration)
                elapsed = duration;
            StartTime = elapsed;
            RemainTime = duration - elapsed;
            // For example, 30 s of 120 s gives 0.25. A zero duration gives 0 instead of dividing
            // zero by zero.
            Progress = duration > TimeSpan.Zero ? elapsed.TotalMilliseconds / duration.TotalMilliseconds : 0;
            return true;
        }

        void SetPlaying(bool value)
        {
            playing = value;
            MessagingCenter.Send(MessengerKeys.App, MessengerKeys.Play, value);
        }
    }
}
