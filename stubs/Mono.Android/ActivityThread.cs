// Stand-in for what Android itself does to an app: create its Application and activities and run their lifecycle,
// start its services, deliver its broadcasts and the results other apps send back. This is no Android API:
// stubs/Launcher and the tests start the app through it, on the main thread (StandIn.MainLoop).
using System;
using System.Collections.Generic;
using System.Linq;
using Android.App;
using Android.Content;
using Android.Runtime;

namespace StandIn
{
    public static class ActivityThread
    {
        static readonly List<Activity> activities = new List<Activity>();
        static readonly Dictionary<Type, Service> services = new Dictionary<Type, Service>();
        static int lastStartId;
        internal static readonly Dictionary<Activity, int> Pending = new Dictionary<Activity, int>();

        /// <summary>The app's running activities, the top one last.</summary>
        public static IReadOnlyList<Activity> Activities { get { lock (activities) return activities.ToArray(); } }

        public static Activity Top => Activities.LastOrDefault();

        /// <summary>Starts the app's process: the calling thread becomes its main thread; creates the Application and calls OnCreate.</summary>
        public static T StartApplication<T>() where T : Application
        {
            // A new process: nothing of an earlier one is left queued, scheduled or running.
            // The calling thread runs the new process's loop, and its awaits come back to it (a test runner may have set another context since).
            MainLoop.Attach();
            MainLoop.Clear();
            Phone.ClearPrompts();
            ContextImpl.Instance.NewProcess();
            PendingIntent.NewProcess();
            lock (activities) activities.Clear();
            lock (services) services.Clear();
            Pending.Clear();
            var ctor = typeof(T).GetConstructor(new[] { typeof(IntPtr), typeof(JniHandleOwnership) });
            var app = ctor != null
                ? (T)ctor.Invoke(new object[] { IntPtr.Zero, JniHandleOwnership.DoNotTransfer })
                : Activator.CreateInstance<T>();
            _ = app.FilesDir;
            app.OnCreate();
            return app;
        }

        /// <summary>Launches an activity with the intent given (its Data is a deep link): created, started and resumed.</summary>
        public static T StartActivity<T>(Intent intent = null) where T : Activity => (T)StartActivity(typeof(T), intent);

        public static Activity StartActivity(Type type, Intent intent)
        {
            var activity = (Activity)Activator.CreateInstance(type);
            activity.Intent = intent ?? new Intent(Intent.ActionMain);
            lock (activities) activities.Add(activity);
            activity.PerformCreate(null);
            activity.PerformStart();
            activity.PerformResume();
            return activity;
        }

        /// <summary>The user presses back on the top activity.</summary>
        public static void Back() => Top?.OnBackPressed();

        internal static void Finish(Activity activity) => MainLoop.Post(() =>
        {
            if (activity.IsResumed) activity.PerformPause();
            activity.PerformStop();
            activity.PerformDestroy();
            lock (activities) activities.Remove(activity);
        });

        /// <summary>Another app answers the activity that started it for a result.</summary>
        public static void DeliverResult(Activity activity, Result resultCode, Intent data)
        {
            if (!Pending.TryGetValue(activity, out var requestCode)) return;
            Pending.Remove(activity);
            MainLoop.Post(() => activity.PerformActivityResult(requestCode, resultCode, data));
        }

        internal static void StartService(Type type, Intent intent) => MainLoop.Post(() =>
        {
            Service service;
            bool created = false;
            lock (services)
                if (!services.TryGetValue(type, out service))
                {
                    services[type] = service = (Service)Activator.CreateInstance(type);
                    created = true;
                }
            if (created) service.OnCreate();
            service.OnStartCommand(intent, 0, ++lastStartId);
        });

        /// <summary>A broadcast to a receiver of the app: a new receiver gets it on the main thread.</summary>
        internal static void SendBroadcast(Intent intent)
        {
            if (intent.Component == null) return;
            MainLoop.Post(() =>
            {
                var receiver = (BroadcastReceiver)Activator.CreateInstance(intent.Component.Type);
                receiver.OnReceive(Application.Context, intent);
            });
        }
    }
}
