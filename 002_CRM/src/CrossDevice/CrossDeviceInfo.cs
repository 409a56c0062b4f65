using Android.App;
using Android.OS;
using Android.Provider;
using Application = Android.App.Application;

namespace CRM.CrossDevice
{
    /// <summary>
    /// The phone and the installed app, as Android reports them.
    /// </summary>
    public sealed class CrossDeviceInfo
    {
        public static CrossDeviceInfo Current { get; } = new CrossDeviceInfo();

        /// <summary>The phone's Android ID.</summary>
        public string Id => Settings.Secure.GetString(Application.Context.ContentResolver, Settings.Secure.AndroidId);

        public string PackageName => Application.Context.PackageName;

        /// <summary>The app's version name, e.g. "1.2.3".</summary>
        public string AppVersion => Application.Context.PackageManager.GetPackageInfo(PackageName, 0).VersionName;

        /// <summary>The Android release, e.g. "10".</summary>
        public string Version => Build.VERSION.Release;

        public string Platform => "Android";
    }
}
