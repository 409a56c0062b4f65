// Stand-in for Play Core's Appupdate: the update manager asks the app store (StandIn.AppStore) whether a newer version
// of the app is available; the store's update screen leaves the app (the phone shows it).
using System;
using System.Collections.Generic;
using Com.Google.Android.Play.Core.Common;
using Com.Google.Android.Play.Core.Install;
using Com.Google.Android.Play.Core.Install.Model;
using Com.Google.Android.Play.Core.Tasks;
using StandIn;

namespace Com.Google.Android.Play.Core.Appupdate
{
    public class AppUpdateInfo : global::Java.Lang.Object
    {
        readonly int? availableVersionCode;
        internal AppUpdateInfo(string packageName, int? availableVersionCode) { PackageName = packageName; this.availableVersionCode = availableVersionCode; }

        public string PackageName { get; }
        public int AvailableVersionCode() => availableVersionCode ?? 0;
        public int UpdateAvailability() => availableVersionCode.HasValue ? Install.Model.UpdateAvailability.UpdateAvailable : Install.Model.UpdateAvailability.UpdateNotAvailable;
        /// <summary>
        /// Both types are allowed whenever a version is offered; in Play Core the store decides
        /// each type.
        /// </summary>
        public bool IsUpdateTypeAllowed(int appUpdateType) => availableVersionCode.HasValue && (appUpdateType == AppUpdateType.Flexible || appUpdateType == AppUpdateType.Immediate);
    }

    public class AppUpdateOptions : global::Java.Lang.Object
    {
        readonly int appUpdateType;
        AppUpdateOptions(int appUpdateType) { this.appUpdateType = appUpdateType; }
        public int AppUpdateType() => appUpdateType;
    }

    public interface IAppUpdateManager : global::Android.Runtime.IJavaObject
    {
        Task AppUpdateInfo { get; }
        Task CompleteUpdate();
        void RegisterListener(IInstallStateUpdatedListener listener);
        void UnregisterListener(IInstallStateUpdatedListener listener);
        Task StartUpdateFlow(AppUpdateInfo appUpdateInfo, global::Android.App.Activity activity, AppUpdateOptions options);
        bool StartUpdateFlowForResult(AppUpdateInfo appUpdateInfo, global::Android.App.Activity activity, AppUpdateOptions options, int requestCode);
        bool StartUpdateFlowForResult(AppUpdateInfo appUpdateInfo, IIntentSenderForResultStarter starter, AppUpdateOptions options, int requestCode);
        bool StartUpdateFlowForResult(AppUpdateInfo appUpdateInfo, int appUpdateType, global::Android.App.Activity activity, int requestCode);
        bool StartUpdateFlowForResult(AppUpdateInfo appUpdateInfo, int appUpdateType, IIntentSenderForResultStarter starter, int requestCode);
    }

    public static class AppUpdateManagerFactory
    {
        public static IAppUpdateManager Create(global::Android.Content.Context context) => new StoreUpdateManager(context.PackageName);
    }

    internal sealed class StoreUpdateManager : global::Java.Lang.Object, IAppUpdateManager
    {
        readonly string packageName;
        readonly List<IInstallStateUpdatedListener> listeners = new List<IInstallStateUpdatedListener>();

        internal StoreUpdateManager(string packageName) { this.packageName = packageName; }

        public Task AppUpdateInfo => ResultTask.Succeeded(new AppUpdateInfo(packageName, AppStore.AvailableVersionCode));

        // Nothing was downloaded, so there is nothing to install.
        public Task CompleteUpdate() => ResultTask.Succeeded(null);

        /// <summary>
        /// Listeners are kept but never called; Play Core reports download and install states to
        /// them.
        /// </summary>
        public void RegisterListener(IInstallStateUpdatedListener listener) { lock (listeners) listeners.Add(listener); }
        public void UnregisterListener(IInstallStateUpdatedListener listener) { lock (listeners) listeners.Remove(listener); }

        /// <summary>Shows the store's update screen when the update is available for this type; false when not.</summary>
        bool Start(AppUpdateInfo info, int appUpdateType)
        {
            if (info.UpdateAvailability() != UpdateAvailability.UpdateAvailable || !info.IsUpdateTypeAllowed(appUpdateType)) return false;
            Phone.ShowOutside($"store: update {info.PackageName} to version {info.AvailableVersionCode()} ({(appUpdateType == AppUpdateType.Immediate ? "immediate" : "flexible")})");
            return true;
        }

        public Task StartUpdateFlow(AppUpdateInfo appUpdateInfo, global::Android.App.Activity activity, AppUpdateOptions options)
            => ResultTask.Succeeded(new global::Java.Lang.Integer(Start(appUpdateInfo, options.AppUpdateType()) ? (int)global::Android.App.Result.Ok : (int)global::Android.App.Result.Canceled));

        /// <summary>
        /// Nothing reaches the activity's OnActivityResult here, unlike Play Core, which reports
        /// the flow's outcome there.
        /// </summary>
        public bool StartUpdateFlowForResult(AppUpdateInfo appUpdateInfo, global::Android.App.Activity activity, AppUpdateOptions options, int requestCode) => Start(appUpdateInfo, options.AppUpdateType());
        public bool StartUpdateFlowForResult(AppUpdateInfo appUpdateInfo, IIntentSenderForResultStarter starter, AppUpdateOptions options, int requestCode) => Start(appUpdateInfo, options.AppUpdateType());
        public bool StartUpdateFlowForResult(AppUpdateInfo appUpdateInfo, int appUpdateType, global::Android.App.Activity activity, int requestCode) => Start(appUpdateInfo, appUpdateType);
        public bool StartUpdateFlowForResult(AppUpdateInfo appUpdateInfo, int appUpdateType, IIntentSenderForResultStarter starter, int requestCode) => Start(appUpdateInfo, appUpdateType);
    }
}
