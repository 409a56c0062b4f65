/*
 * Repeats a callback on the Xamarin.Forms timer until it is stopped. A cancellation source that
 * Stop swaps out ends every run started before the swap, while later Start calls run afresh.
 */
using System;
using System.Threading;
using Xamarin.Forms;  
  
namespace CRM.Helpers  
{  
    public class Timer  
    {  
        private readonly TimeSpan _timeSpan;  
        private readonly Action _callback;
        /// <summary>
        /// Per instance. Stop on this instance replaces the source seen by its later Start calls.
        /// </summary>
        private CancellationTokenSource _cancellationTokenSource;
  
        public Timer(TimeSpan timeSpan, Action callback)  
        {  
            _timeSpan = timeSpan;  
            _callback = callback;  
            _cancellationTokenSource = new CancellationTokenSource();
        }  
  
        public void Start()  
        {  
            var cts = _cancellationTokenSource;
            Device.StartTimer(_timeSpan, () => {  
            // Checked before each callback; returning false ends the Device.StartTimer repetition.
            if (cts.IsCancellationRequested) return false;
                _callback.Invoke();  
                return true;  
            });  
        }
        public void Stop()
        {
            // Every earlier Start, even several, shares the old source and ends at its next tick.
            var cts = Interlocked.Exchange(ref _cancellationTokenSource, new CancellationTokenSource());
            cts.Cancel();
        }
    }  
}
