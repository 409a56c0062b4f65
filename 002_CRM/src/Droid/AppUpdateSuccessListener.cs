using Android.App;
using Android.Content;
using Com.Google.Android.Play.Core.Appupdate;
using Com.Google.Android.Play.Core.Install.Model;
using Com.Google.Android.Play.Core.Tasks;

namespace CRM.Droid
{
    /// <summary>
    /// Gets the store's update info for MainActivity and starts the immediate update flow only when
    /// the store has an update that may be installed that way. The flow reports back to the
    /// activity with the request code given.
    /// </summary>
    public class AppUpdateSuccessListener : Java.Lang.Object, IOnSuccessListener
    {
        private readonly IAppUpdateManager appUpdateManager;
        private readonly Activity activity;
        private readonly int updateRequest;

        public AppUpdateSuccessListener(IAppUpdateManager appUpdateManager, Activity activity, int updateRequest, Intent intent)
        {
            this.appUpdateManager = appUpdateManager;
            this.activity = activity;
            this.updateRequest = updateRequest;
        }

        public void OnSuccess(Java.Lang.Object result)
        {
            var info = result as AppUpdateInfo;
            if (info != null && info.UpdateAvailability() == UpdateAvailability.UpdateAvailable && info.IsUpdateTypeAllowed(AppUpdateType.Immediate))
            {
                appUpdateManager.StartUpdateFlowForResult(info, AppUpdateType.Immediate, activity, updateRequest);
            }
        }
    }
}
