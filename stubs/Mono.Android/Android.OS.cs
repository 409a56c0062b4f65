// Stand-in for Mono.Android's Android.OS: Bundle, Build (this phone's identity), Environment (folders under
// the phone's storage), StatFs (the real disk's numbers), SystemClock, IBinder, IParcelable, WakeLockFlags,
// BatteryManager (the phone's charge).
using System;
using System.Collections.Generic;
using System.IO;

namespace Android.OS
{
    public interface IBinder : Android.Runtime.IJavaObject { }

    public interface IParcelable : Android.Runtime.IJavaObject { }

    public enum WakeLockFlags { Partial = 1, ScreenDim = 6, ScreenBright = 10, Full = 26 }

    public enum BuildVersionCodes { Lollipop = 21, M = 23, N = 24, O = 26, P = 28, Q = 29, R = 30 }

    public sealed class Bundle : Java.Lang.Object
    {
        internal readonly Dictionary<string, object> Values;
        public Bundle() : this(new Dictionary<string, object>()) { }
        internal Bundle(Dictionary<string, object> values) { Values = values; }

        public Java.Lang.Object Get(string key) => Values.TryGetValue(key, out var v) ? v as Java.Lang.Object : null;
        public string GetString(string key) => Values.TryGetValue(key, out var v) ? v as string : null;
        public ICollection<string> KeySet() => Values.Keys;
    }

    /// <summary>The phone's build: a stand-in phone on the current Android.</summary>
    public static class Build
    {
        public static string Board => "standin";
        public static string Brand => "standin";
        public static string Device => "standin";
        public static string Host => System.Environment.MachineName;
        public static string Id => "STANDIN";
        public static string Model => "Stand-in phone";
        public static string Product => "standin";
        public static string Type => "user";

        public static class VERSION
        {
            public static BuildVersionCodes SdkInt => BuildVersionCodes.Q;
            public static string Release => "10";
        }
    }

    /// <summary>The phone's folders, all under StandIn.Phone.StorageDir.</summary>
    public static class Environment
    {
        public static string DirectoryDownloads => "Download";

        static Java.IO.File Folder(params string[] parts)
        {
            var path = Path.Combine(StandIn.Phone.StorageDir, Path.Combine(parts));
            Directory.CreateDirectory(path);
            return new Java.IO.File(path);
        }

        /// <summary>The phone's data partition.</summary>
        public static Java.IO.File DataDirectory => Folder("data");

        public static Java.IO.File ExternalStorageDirectory => Folder("sdcard");

        public static Java.IO.File GetExternalStoragePublicDirectory(string type) => Folder("sdcard", type);
    }

    /// <summary>The numbers of the disk that holds the path.</summary>
    public class StatFs : Java.Lang.Object
    {
        const int blockSize = 4096;
        readonly DriveInfo drive;

        public StatFs(string path)
        {
            var full = Path.GetFullPath(path);
            DriveInfo best = null;
            foreach (var d in DriveInfo.GetDrives())
            {
                var root = d.RootDirectory.FullName;
                if (full.StartsWith(root, StringComparison.Ordinal) && (best == null || root.Length > best.RootDirectory.FullName.Length))
                    best = d;
            }
            drive = best ?? throw new ArgumentException("no file system holds " + path);
        }

        [Obsolete("deprecated")]
        public virtual int BlockSize => blockSize;
        public virtual int BlockCount => (int)Math.Min(int.MaxValue, drive.TotalSize / blockSize);
        public virtual int AvailableBlocks => (int)Math.Min(int.MaxValue, drive.AvailableFreeSpace / blockSize);
    }

    public enum BatteryProperty { Capacity = 4 }

    public class BatteryManager : Java.Lang.Object
    {
        internal BatteryManager() { }

        public virtual int GetIntProperty(int id) => id == (int)BatteryProperty.Capacity ? StandIn.Phone.BatteryPercent : int.MinValue;
    }

    public static class SystemClock
    {
        /// <summary>Milliseconds since the machine booted.</summary>
        public static long ElapsedRealtime() => System.Environment.TickCount64;
    }
}
