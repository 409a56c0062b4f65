// Stand-in for Mono.Android's Android.Content: Context and ContextWrapper, the app's own context (its files under
// the phone's storage, its system services), Intent, ComponentName, ContentResolver, BroadcastReceiver, dialog clicks.
// An intent for a class of the app starts it here; any other intent leaves the app: the phone shows it.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using Android.Content.PM;
using Android.Runtime;

namespace Android.Content
{
    public abstract class Context : Java.Lang.Object
    {
        public const string ActivityService = "activity";
        public const string AlarmService = "alarm";
        public const string JobSchedulerService = "jobscheduler";
        public const string LocationService = "location";
        public const string BatteryService = "batterymanager";
        public const string WindowService = "window";

        protected Context() { }
        protected Context(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer) { }

        public abstract Java.Lang.Object GetSystemService(string name);
        public abstract ComponentName StartService(Intent service);
        public abstract void StartActivity(Intent intent);
        public abstract ApplicationInfo ApplicationInfo { get; }
        public abstract Context ApplicationContext { get; }
        public abstract PackageManager PackageManager { get; }
        public abstract string PackageName { get; }
        public abstract Java.IO.File FilesDir { get; }
        public abstract ContentResolver ContentResolver { get; }
    }

    public class ContextWrapper : Context
    {
        Context baseContext;

        public ContextWrapper(Context @base) { baseContext = @base; }
        internal ContextWrapper() { baseContext = ContextImpl.Instance; }
        protected ContextWrapper(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer) { baseContext = ContextImpl.Instance; }

        public virtual Context BaseContext => baseContext;

        public override Java.Lang.Object GetSystemService(string name) => baseContext.GetSystemService(name);
        public override ComponentName StartService(Intent service) => baseContext.StartService(service);
        public override void StartActivity(Intent intent) => baseContext.StartActivity(intent);
        public override ApplicationInfo ApplicationInfo => baseContext.ApplicationInfo;
        public override Context ApplicationContext => baseContext.ApplicationContext;
        public override PackageManager PackageManager => baseContext.PackageManager;
        public override string PackageName => baseContext.PackageName;
        public override Java.IO.File FilesDir => baseContext.FilesDir;
        public override ContentResolver ContentResolver => baseContext.ContentResolver;
    }

    /// <summary>The app's own context: one app on this phone.</summary>
    internal sealed class ContextImpl : Context
    {
        internal static readonly ContextImpl Instance = new ContextImpl();
        readonly Dictionary<string, Java.Lang.Object> services = new Dictionary<string, Java.Lang.Object>();
        readonly PackageManager packageManager = new PackageManager();
        readonly ContentResolver contentResolver = new ContentResolver();

        /// <summary>The app's files folder; it is also the app's personal folder (SpecialFolder.Personal), as on Android.</summary>
        public override Java.IO.File FilesDir
        {
            get
            {
                var path = Path.Combine(StandIn.Phone.StorageDir, "data", "data", PackageName, "files");
                Directory.CreateDirectory(path);
                System.Environment.SetEnvironmentVariable("XDG_DOCUMENTS_DIR", path);
                return new Java.IO.File(path);
            }
        }

        internal void NewProcess()
        {
            lock (services) services.Clear();
        }

        public override string PackageName => StandIn.Phone.PackageName;
        public override PackageManager PackageManager => packageManager;
        public override ApplicationInfo ApplicationInfo => new ApplicationInfo(PackageName);
        public override Context ApplicationContext => Android.App.Application.Context;
        public override ContentResolver ContentResolver => contentResolver;

        public override Java.Lang.Object GetSystemService(string name)
        {
            lock (services)
            {
                if (!services.TryGetValue(name, out var service))
                {
                    service = name switch
                    {
                        ActivityService => new Android.App.ActivityManager(),
                        AlarmService => new Android.App.AlarmManager(),
                        JobSchedulerService => new Android.App.Job.JobScheduler(),
                        LocationService => new Android.Locations.LocationManager(),
                        WindowService => new Android.Views.WindowManager(),
                        BatteryService => new Android.OS.BatteryManager(),
                        _ => null,
                    };
                    if (service != null) services[name] = service;
                }
                return service;
            }
        }

        /// <summary>
        /// NewTask is never checked here; Android throws when a context that is not an activity
        /// starts an activity without it.
        /// </summary>
        public override void StartActivity(Intent intent)
        {
            if (intent.Component != null)
                StandIn.ActivityThread.StartActivity(intent.Component.Type, intent);
            else
                StandIn.Phone.ShowOutside(intent.ToString());
        }

        /// <summary>
        /// An implicit intent goes to the phone and gives null here; from Android 5 an implicit
        /// service intent throws.
        /// </summary>
        public override ComponentName StartService(Intent service)
        {
            if (service.Component == null)
            {
                StandIn.Phone.ShowOutside(service.ToString());
                return null;
            }
            StandIn.ActivityThread.StartService(service.Component.Type, service);
            return service.Component;
        }
    }

    [Flags]
    public enum ActivityFlags
    {
        GrantReadUriPermission = 1,
        ClearWhenTaskReset = 524288,
        NewTask = 268435456,
    }

    public class Intent : Java.Lang.Object
    {
        public const string ActionMain = "android.intent.action.MAIN";
        public const string ActionBootCompleted = "android.intent.action.BOOT_COMPLETED";
        public const string ActionSend = "android.intent.action.SEND";
        public const string ActionView = "android.intent.action.VIEW";
        public const string ActionCall = "android.intent.action.CALL";
        public const string ActionDial = "android.intent.action.DIAL";
        public const string CategoryBrowsable = "android.intent.category.BROWSABLE";
        public const string CategoryDefault = "android.intent.category.DEFAULT";
        public const string ExtraEmail = "android.intent.extra.EMAIL";
        public const string ExtraStream = "android.intent.extra.STREAM";
        public const string ExtraSubject = "android.intent.extra.SUBJECT";
        public const string ExtraText = "android.intent.extra.TEXT";

        readonly Dictionary<string, object> extras = new Dictionary<string, object>();

        public Intent() { }
        public Intent(string action) { Action = action; }
        public Intent(string action, Android.Net.Uri uri) { Action = action; Data = uri; }
        public Intent(Context packageContext, Type type) { Component = new ComponentName(packageContext, Java.Lang.Class.FromType(type)); }

        public string Action { get; set; }
        public Android.Net.Uri Data { get; set; }
        public string DataString => Data?.ToString();
        public string Type { get; private set; }
        public ActivityFlags Flags { get; private set; }
        public ComponentName Component { get; set; }

        /// <summary>The extras, or null when there are none (as on Android).</summary>
        public Android.OS.Bundle Extras => extras.Count == 0 ? null : new Android.OS.Bundle(extras);

        public Intent SetDataAndType(Android.Net.Uri data, string type) { Data = data; Type = type; return this; }
        public Intent SetType(string type) { Type = type; Data = null; return this; }
        public Intent SetFlags(ActivityFlags flags) { Flags = flags; return this; }
        public Intent PutExtra(string name, string value) { extras[name] = value; return this; }
        public Intent PutExtra(string name, string[] value) { extras[name] = value; return this; }
        public Intent PutExtra(string name, Android.OS.IParcelable value) { extras[name] = value; return this; }
        public string GetStringExtra(string name) => extras.TryGetValue(name, out var v) ? v as string : null;
        public Java.Lang.Object GetParcelableExtra(string name) => extras.TryGetValue(name, out var v) ? v as Java.Lang.Object : null;

        internal Intent Copy()
        {
            var copy = new Intent(Action) { Data = Data, Type = Type, Flags = Flags, Component = Component };
            copy.FillIn(this);
            return copy;
        }

        /// <summary>
        /// Only extras are taken; Android's fillIn also sets the action, data, type and categories
        /// this intent lacks.
        /// </summary>
        internal void FillIn(Intent other)
        {
            foreach (var e in other.extras) extras[e.Key] = e.Value;
        }

        /// <summary>The intent as the phone shows it: action, data, type, extras.</summary>
        public override string ToString()
        {
            var sb = new StringBuilder("intent");
            if (Action != null) sb.Append(" action=").Append(Action);
            if (Component != null) sb.Append(" component=").Append(Component.ClassName);
            if (Data != null) sb.Append(" data=").Append(Data);
            if (Type != null) sb.Append(" type=").Append(Type);
            foreach (var e in extras)
                sb.Append(' ').Append(e.Key).Append('=').Append(e.Value is string[] a ? "[" + string.Join(", ", a) + "]" : e.Value?.ToString());
            return sb.ToString();
        }
    }

    public sealed class ComponentName : Java.Lang.Object
    {
        public ComponentName(Context pkg, Java.Lang.Class cls) { PackageName = pkg.PackageName; Type = cls.Type; }
        internal Type Type { get; }
        public string PackageName { get; }
        public string ClassName => Type.FullName;
    }

    public class ContentResolver : Java.Lang.Object
    {
        static readonly Dictionary<string, string> mimeTypes = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase)
        {
            [".pdf"] = "application/pdf", [".jpg"] = "image/jpeg", [".jpeg"] = "image/jpeg", [".png"] = "image/png",
            [".gif"] = "image/gif", [".txt"] = "text/plain", [".csv"] = "text/csv", [".html"] = "text/html",
            [".mp3"] = "audio/mpeg", [".mp4"] = "video/mp4", [".xls"] = "application/vnd.ms-excel",
            [".xlsx"] = "application/vnd.openxmlformats-officedocument.spreadsheetml.sheet", [".zip"] = "application/zip",
        };

        /// <summary>The MIME type of the content, from its file extension.</summary>
        public string GetType(Android.Net.Uri url)
        {
            // Android asks the URI's content provider and gives null when no type is known. Here a
            // fixed extension table decides, and the fallback is never null.
            var ext = Path.GetExtension(url?.Path ?? "");
            return mimeTypes.TryGetValue(ext, out var type) ? type : "application/octet-stream";
        }
    }

    public abstract class BroadcastReceiver : Java.Lang.Object
    {
        public abstract void OnReceive(Context context, Intent intent);
    }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class BroadcastReceiverAttribute : Attribute
    {
        public string Name { get; set; }
        public bool Enabled { get; set; }
        public bool Exported { get; set; }
        public bool DirectBootAware { get; set; }
    }

    public class DialogClickEventArgs : EventArgs
    {
        public DialogClickEventArgs(int which) { Which = which; }
        public int Which { get; }
    }

    public abstract class ContentProvider : Java.Lang.Object { }
}
