using Android.App;
using Android.Content;
using CRM.Services;
using System.Threading.Tasks;

[assembly: Xamarin.Forms.Dependency(typeof(CRM.Droid.Services.UPIPayment))]
namespace CRM.Droid.Services
{
    public class UPIPayment : IUPIPayment
    {
        private class ActivityResultListener
        {
            private TaskCompletionSource<string> Complete = new TaskCompletionSource<string>();
            public Task<string> Task
            {
                get
                {
                    return Complete.Task;
                }
            }

            public ActivityResultListener(MainActivity activity)
            {
                activity.ActivityResult += OnActivityResult;
            }

            /// <summary>
            /// Any result delivered completes the task, whatever its request code. A non-Ok result
            /// gives null; otherwise the value is the payment app's "response" extra, or null when
            /// no data came back.
            /// </summary>
            private void OnActivityResult(int requestCode, Result resultCode, Intent data)
            {
                MainActivity.Current.ActivityResult -= OnActivityResult;

                if (resultCode != Result.Ok)
                {
                    Complete.TrySetResult(null);
                    return;
                }
                Complete.TrySetResult(data?.GetStringExtra("response"));
            }
        }

        public Task<string> RequestUPIPayment(string PayeeVPA, string PayeeName, string Remarks, double Amount, string TransId)
        {
            // Parameters are interpolated as they are, the currency is fixed to INR, and the
            // transaction id fills both tid and tr.
            var url = $"upi://pay?pa={PayeeVPA}&pn=Galrezo&tn={Remarks}&am={Amount}&mam=null&cu=INR&tid={TransId}&tr={TransId}";
            var curActivity = MainActivity.Current;
            var listener = new ActivityResultListener(curActivity);

            var uri = Android.Net.Uri.Parse(url);

            var intent = new Intent(Intent.ActionView, uri);
            // The listener is attached before this call so that a result arriving quickly still
            // reaches it.
            curActivity.StartActivityForResult(intent, MainActivity.UpiResponseId);

            return listener.Task;
        }
    }
}
