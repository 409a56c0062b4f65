// Stand-in for Mono.Android's Android.Content.PM: the package manager of a phone with one app installed (this one),
// its package and application info, the manifest enums and the permission result.
using System;
using System.Reflection;

namespace Android.Content.PM
{
    public enum Permission { Denied = -1, Granted = 0 }

    [Flags]
    public enum ConfigChanges { Orientation = 128, ScreenSize = 1024 }

    public enum LaunchMode { Multiple = 0, SingleTop = 1, SingleTask = 2, SingleInstance = 3 }

    [Flags]
    public enum PackageInfoFlags { Activities = 1 }

    public class PackageManager : Java.Lang.Object
    {
        public class NameNotFoundException : Exception
        {
            public NameNotFoundException(string name) : base(name) { }
        }

        public const string FeatureTelephony = "android.hardware.telephony";
        public const string FeatureLocationGps = "android.hardware.location.gps";

        /// <summary>The phone makes calls and has a GPS.</summary>
        public virtual bool HasSystemFeature(string name) => name == FeatureTelephony || name == FeatureLocationGps;

        /// <summary>Only the app itself is installed.</summary>
        public virtual PackageInfo GetPackageInfo(string packageName, PackageInfoFlags flags)
        {
            if (packageName != StandIn.Phone.PackageName) throw new NameNotFoundException(packageName);
            return new PackageInfo(packageName, StandIn.Phone.VersionName);
        }
    }

    public class PackageInfo : Java.Lang.Object
    {
        internal PackageInfo(string packageName, string versionName) { PackageName = packageName; VersionName = versionName; }
        public string PackageName { get; }
        public string VersionName { get; }
    }

    public class ApplicationInfo : Java.Lang.Object
    {
        internal ApplicationInfo(string packageName) { PackageName = packageName; }
        public string PackageName { get; }

        /// <summary>The label the app's [Application] attribute gives, else the package name.</summary>
        public string LoadLabel(PackageManager pm)
        {
            var app = Android.App.Application.Current;
            return app?.GetType().GetCustomAttribute<Android.App.ApplicationAttribute>()?.Label ?? PackageName;
        }
    }
}
