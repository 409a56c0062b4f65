// Stand-in for Mono.Android's Android.App: Application and its activity callbacks, Activity, Service, the manifest
// attributes, AlertDialog (put to the user through StandIn.Phone), PendingIntent, AlarmManager (fires on the main
// loop after the delay asked for) and ActivityManager.
using System;
using System.Collections.Generic;
using System.Linq;
using Android.Content;
using Android.Content.PM;
using Android.OS;
using Android.Runtime;
using StandIn;

namespace Android.App
{
    public enum Result { Canceled = 0, Ok = -1, FirstUser = 1 }

    public class Application : ContextWrapper
    {
        internal static Application Current;
        readonly List<IActivityLifecycleCallbacks> callbacks = new List<IActivityLifecycleCallbacks>();

        /// <summary>The app's context: the running application, or the app's own context before it exists.</summary>
        public static Context Context => (Context)Current ?? ContextImpl.Instance;

        public Application() { Current = this; }
        public Application(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer) { Current = this; }

        public virtual void OnCreate() { }
        public virtual void OnTerminate() { }

        public void RegisterActivityLifecycleCallbacks(IActivityLifecycleCallbacks callback) { lock (callbacks) callbacks.Add(callback); }
        public void UnregisterActivityLifecycleCallbacks(IActivityLifecycleCallbacks callback) { lock (callbacks) callbacks.Remove(callback); }

        internal static void Dispatch(Action<IActivityLifecycleCallbacks> call)
        {
            var app = Current;
            if (app == null) return;
            IActivityLifecycleCallbacks[] list;
            lock (app.callbacks) list = app.callbacks.ToArray();
            foreach (var c in list) call(c);
        }

        public interface IActivityLifecycleCallbacks : IJavaObject
        {
            void OnActivityCreated(Activity activity, Bundle savedInstanceState);
            void OnActivityDestroyed(Activity activity);
            void OnActivityPaused(Activity activity);
            void OnActivityResumed(Activity activity);
            void OnActivitySaveInstanceState(Activity activity, Bundle outState);
            void OnActivityStarted(Activity activity);
            void OnActivityStopped(Activity activity);
        }
    }

    public class Activity : Android.Views.ContextThemeWrapper
    {
        public Activity() { }
        protected Activity(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer) { }

        public virtual Intent Intent { get; set; }
        public bool IsFinishing { get; private set; }
        internal bool IsResumed { get; set; }

        protected virtual void OnCreate(Bundle savedInstanceState) => Application.Dispatch(c => c.OnActivityCreated(this, savedInstanceState));
        protected virtual void OnStart() => Application.Dispatch(c => c.OnActivityStarted(this));
        protected virtual void OnResume() => Application.Dispatch(c => c.OnActivityResumed(this));
        protected virtual void OnPause() => Application.Dispatch(c => c.OnActivityPaused(this));
        protected virtual void OnStop() => Application.Dispatch(c => c.OnActivityStopped(this));
        protected virtual void OnDestroy() => Application.Dispatch(c => c.OnActivityDestroyed(this));
        protected virtual void OnActivityResult(int requestCode, Result resultCode, Intent data) { }

        internal void PerformCreate(Bundle state) => OnCreate(state);
        internal void PerformStart() => OnStart();
        internal void PerformResume() { IsResumed = true; OnResume(); }
        internal void PerformPause() { IsResumed = false; OnPause(); }
        internal void PerformStop() => OnStop();
        internal void PerformDestroy() => OnDestroy();
        internal void PerformActivityResult(int requestCode, Result resultCode, Intent data) => OnActivityResult(requestCode, resultCode, data);

        public virtual bool OnOptionsItemSelected(Android.Views.IMenuItem item) => false;
        public virtual void OnBackPressed() => Finish();
        public virtual void OnRequestPermissionsResult(int requestCode, string[] permissions, [GeneratedEnum] Permission[] grantResults) { }

        /// <summary>The phone asks the user; the answer comes back through OnRequestPermissionsResult on the main thread.</summary>
        public void RequestPermissions(string[] permissions, int requestCode)
        {
            Phone.Ask("Permission", "Allow the app: " + string.Join(", ", permissions) + "?", "Allow", "Deny").ContinueWith(answer =>
            {
                var result = answer.Result == "Allow" ? Permission.Granted : Permission.Denied;
                // Every permission gets the one answer. Android asks for each permission or group
                // on its own, and answers for a granted one without asking.
                MainLoop.Post(() => OnRequestPermissionsResult(requestCode, permissions, permissions.Select(_ => result).ToArray()));
            });
        }

        public virtual void Finish()
        {
            if (IsFinishing) return;
            IsFinishing = true;
            ActivityThread.Finish(this);
        }

        /// <summary>Finishes this activity and those below it in its task: here, every activity of the app.</summary>
        public void FinishAffinity()
        {
            foreach (var a in ActivityThread.Activities) a.Finish();
        }

        /// <summary>The other app's answer comes back through StandIn.ActivityThread.DeliverResult.</summary>
        public virtual void StartActivityForResult(Intent intent, int requestCode)
        {
            ActivityThread.Pending[this] = requestCode;
            StartActivity(intent);
        }
    }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class ActivityAttribute : Attribute
    {
        public string Name { get; set; }
        public string Label { get; set; }
        public string Theme { get; set; }
        public string Icon { get; set; }
        public bool MainLauncher { get; set; }
        public ConfigChanges ConfigurationChanges { get; set; }
        public LaunchMode LaunchMode { get; set; }
    }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class ApplicationAttribute : Attribute
    {
        public string Theme { get; set; }
        public string Label { get; set; }
        public string Icon { get; set; }
        public bool SupportsRtl { get; set; }
        public bool Debuggable { get; set; }
    }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class ServiceAttribute : Attribute
    {
        public string Name { get; set; }
        public bool DirectBootAware { get; set; }
        public bool Enabled { get; set; }
        public bool Exported { get; set; }
        public string Permission { get; set; }
    }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public sealed class IntentFilterAttribute : Attribute
    {
        public IntentFilterAttribute(string[] actions) { Actions = actions; }
        public string[] Actions { get; }
        public string[] Categories { get; set; }
        public string DataScheme { get; set; }
        public string DataHost { get; set; }
        public bool AutoVerify { get; set; }
    }

    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Assembly, AllowMultiple = true)]
    public sealed class MetaDataAttribute : Attribute
    {
        public MetaDataAttribute(string name) { Name = name; }
        public string Name { get; }
        public string Resource { get; set; }
        public string Value { get; set; }
    }

    [Flags]
    public enum StartCommandFlags { Redelivery = 1, Retry = 2 }

    public enum StartCommandResult { StickyCompatibility = 0, Sticky = 1, NotSticky = 2, RedeliverIntent = 3 }

    public abstract class Service : ContextWrapper
    {
        public Service() { }
        public abstract IBinder OnBind(Intent intent);
        public virtual void OnCreate() { }
        public virtual void OnDestroy() { }
        [return: GeneratedEnum]
        public virtual StartCommandResult OnStartCommand(Intent intent, [GeneratedEnum] StartCommandFlags flags, int startId) => StartCommandResult.Sticky;
    }

    public class Dialog : Java.Lang.Object
    {
        internal string Title;
        public bool IsShowing { get; private set; }
        public void SetTitle(string title) => Title = title;
        public virtual void Show() => IsShowing = true;
        public void Dismiss() => IsShowing = false;
    }

    /// <summary>Shown to the user as a question whose answers are the buttons with a label (Android hides the others).</summary>
    public class AlertDialog : Dialog
    {
        public const int ButtonPositive = -1, ButtonNegative = -2, ButtonNeutral = -3;
        internal string Message;
        internal bool Cancelable = true;
        internal int IconAttribute;
        // Left to right as Android lays them out: neutral, negative, positive.
        internal readonly List<(int Which, string Text, EventHandler<DialogClickEventArgs> Handler)> Buttons = new List<(int, string, EventHandler<DialogClickEventArgs>)>();

        internal AlertDialog() { }

        public void SetMessage(string message) => Message = message;

        [Obsolete("deprecated")]
        public void SetButton(string text, EventHandler<DialogClickEventArgs> handler) => SetButton(ButtonPositive, text, handler);

        internal void SetButton(int which, string text, EventHandler<DialogClickEventArgs> handler)
        {
            Buttons.RemoveAll(b => b.Which == which);
            Buttons.Add((which, text, handler));
            Buttons.Sort((a, b) => a.Which.CompareTo(b.Which));
        }

        public override void Show()
        {
            base.Show();
            var labels = Buttons.Where(b => !string.IsNullOrEmpty(b.Text)).Select(b => b.Text).ToArray();
            Phone.Ask(Title, Message, labels).ContinueWith(t => MainLoop.Post(() => Answered(t.Result)));
        }

        void Answered(string answer)
        {
            if (!IsShowing) return;
            var button = Buttons.FirstOrDefault(b => !string.IsNullOrEmpty(b.Text) && b.Text == answer);
            if (button.Text == null)
            {
                // Not a button: back or a tap outside, which only a cancelable dialog heeds.
                if (Cancelable) Dismiss(); else Show();
                return;
            }
            button.Handler?.Invoke(this, new DialogClickEventArgs(button.Which));
            Dismiss();
        }

        public class Builder : Java.Lang.Object
        {
            readonly AlertDialog dialog = new AlertDialog();

            /// <summary>
            /// The context is ignored here; Android takes the dialog's theme from it.
            /// </summary>
            public Builder(Context context) { }

            public Builder SetTitle(string title) { dialog.SetTitle(title); return this; }
            public Builder SetMessage(string message) { dialog.SetMessage(message); return this; }
            public Builder SetPositiveButton(string text, EventHandler<DialogClickEventArgs> handler) { dialog.SetButton(ButtonPositive, text, handler); return this; }
            public Builder SetNegativeButton(string text, EventHandler<DialogClickEventArgs> handler) { dialog.SetButton(ButtonNegative, text, handler); return this; }
            public Builder SetNeutralButton(string text, EventHandler<DialogClickEventArgs> handler) { dialog.SetButton(ButtonNeutral, text, handler); return this; }
            public virtual Builder SetCancelable(bool cancelable) { dialog.Cancelable = cancelable; return this; }
            public virtual Builder SetIconAttribute(int attrId) { dialog.IconAttribute = attrId; return this; }
            /// <summary>
            /// Create always gives the same dialog; Android builds a new one on each call.
            /// </summary>
            public virtual AlertDialog Create() => dialog;

            public virtual AlertDialog Show()
            {
                var d = Create();
                d.Show();
                return d;
            }
        }
    }

    [Flags]
    public enum PendingIntentFlags { OneShot = 1073741824, NoCreate = 536870912, CancelCurrent = 268435456, UpdateCurrent = 134217728, Immutable = 67108864 }

    /// <summary>A broadcast the app hands to the system to send later (an alarm, a location update).</summary>
    public sealed class PendingIntent : Java.Lang.Object
    {
        static readonly Dictionary<(int, string), PendingIntent> live = new Dictionary<(int, string), PendingIntent>();
        readonly (int, string) key;
        Intent intent;
        internal bool Cancelled { get; private set; }

        PendingIntent((int, string) key, Intent intent) { this.key = key; this.intent = intent; }

        internal static void NewProcess()
        {
            lock (live) live.Clear();
        }

        /// <summary>Null with NoCreate when none exists for this request code and target.</summary>
        public static PendingIntent GetBroadcast(Context context, int requestCode, Intent intent, PendingIntentFlags flags)
        {
            // Android matches on action, data, type, target class and categories. Here only the
            // request code and the class (else the action) count, so intents that differ only in
            // data or type share one entry.
            var key = (requestCode, intent.Component?.ClassName ?? intent.Action);
            lock (live)
            {
                if (live.TryGetValue(key, out var existing))
                {
                    if ((flags & PendingIntentFlags.CancelCurrent) != 0) existing.Cancel();
                    else
                    {
                        if ((flags & PendingIntentFlags.UpdateCurrent) != 0) existing.intent = intent;
                        return existing;
                    }
                }
                if ((flags & PendingIntentFlags.NoCreate) != 0) return null;
                var created = new PendingIntent(key, intent);
                live[key] = created;
                return created;
            }
        }

        public void Cancel()
        {
            Cancelled = true;
            lock (live) if (live.TryGetValue(key, out var p) && p == this) live.Remove(key);
        }

        /// <summary>Sends the broadcast, with the extras of <paramref name="fillIn"/> added.</summary>
        internal void Send(Intent fillIn = null)
        {
            // OneShot is never enforced here, so the broadcast can be sent again; Android lets a
            // one-shot intent go only once.
            if (Cancelled) return;
            var sent = intent.Copy();
            if (fillIn != null) sent.FillIn(fillIn);
            ActivityThread.SendBroadcast(sent);
        }
    }

    public enum AlarmType { RtcWakeup = 0, Rtc = 1, ElapsedRealtimeWakeup = 2, ElapsedRealtime = 3 }

    public class AlarmManager : Java.Lang.Object
    {
        readonly Dictionary<PendingIntent, long> armed = new Dictionary<PendingIntent, long>();
        long lastArming;

        internal AlarmManager() { }

        /// <summary>Sends the broadcast at the time given; a later Set for the same intent replaces this one.</summary>
        public virtual void Set(AlarmType type, long triggerAtMillis, PendingIntent operation)
        {
            var now = type == AlarmType.ElapsedRealtime || type == AlarmType.ElapsedRealtimeWakeup
                ? SystemClock.ElapsedRealtime() : DateTimeOffset.UtcNow.ToUnixTimeMilliseconds();
            long arming;
            lock (armed) armed[operation] = arming = ++lastArming;
            // The broadcast goes at the exact time asked for; from API 19 Android treats Set as
            // inexact and may defer it or batch it with others.
            MainLoop.Post(() =>
            {
                lock (armed)
                {
                    if (!armed.TryGetValue(operation, out var current) || current != arming) return;
                    armed.Remove(operation);
                }
                operation.Send();
            }, TimeSpan.FromMilliseconds(Math.Max(0, triggerAtMillis - now)));
        }
    }

    public enum Importance { Foreground = 100, Visible = 200, Service = 300, Background = 400, Gone = 1000 }

    public class ActivityManager : Java.Lang.Object
    {
        internal ActivityManager() { }

        public static void GetMyMemoryState(RunningAppProcessInfo outState)
            => outState.Importance = ActivityThread.Activities.Any(a => a.IsResumed) ? Importance.Foreground : Importance.Background;

        public class RunningAppProcessInfo : Java.Lang.Object
        {
            public Importance Importance { get; set; }
        }
    }
}
