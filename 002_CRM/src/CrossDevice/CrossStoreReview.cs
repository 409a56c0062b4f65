using Android.App;
using Android.Content;
using Application = Android.App.Application;

namespace CRM.CrossDevice
{
    public sealed class CrossStoreReview
    {
        public static CrossStoreReview Current { get; } = new CrossStoreReview();

        /// <summary>Opens the app store's page of the app.</summary>
        public void OpenStoreListing(string appId)
        {
            var intent = new Intent(Intent.ActionView, Android.Net.Uri.Parse("market://details?id=" + appId));
            // The application context is not an activity, so Android requires NewTask to start an
            // activity from it.
            intent.SetFlags(ActivityFlags.NewTask);
            Application.Context.StartActivity(intent);
        }
    }
}
