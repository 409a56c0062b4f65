using System;
using System.Threading.Tasks;

namespace CRM.CrossDevice
{
    /// <summary>
    /// The busy indicator laid over the screen while the app works: its message stays in Status
    /// until Dismiss (or the timeout), so the screen can show it.
    /// </summary>
    public sealed class CrossHUD : IDisposable
    {
        public static CrossHUD Current { get; } = new CrossHUD();

        int shown;

        /// <summary>The message on screen; null while nothing is shown.</summary>
        public string Status { get; private set; }

        /// <summary>Progress in percent; -1 for an indicator without progress.</summary>
        public double Progress { get; private set; } = -1;

        public void Show(string status = null, double progress = -1, TimeSpan? timeout = null, Action clickCallback = null, bool centered = true, Action cancelCallback = null)
        {
            var id = ++shown;
            Status = status ?? string.Empty;
            Progress = progress;
            if (timeout.HasValue)
                Task.Delay(timeout.Value).ContinueWith(_ => { if (shown == id) Dismiss(); });
        }

        public void Dismiss()
        {
            shown++;
            Status = null;
            Progress = -1;
        }

        public void Dispose() => Dismiss();
    }
}
