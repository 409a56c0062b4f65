/*
 * Android creates this application object before any activity. Its OnCreate sets the database
 * path, registers notification categories with the Firebase push plugin and, on API 26 and later,
 * names the default notification channel. It also implements the activity lifecycle callbacks and
 * records the current activity in CrossCurrentActivity, which MainActivity reads when it starts
 * its update service.
 */
using System;

using Android.App;
using Android.Net;
using Android.OS;
using Android.Runtime;
using Android.Text;
using Android.Util;
using Android.Widget;

using Java.Lang;

using Newtonsoft.Json;

using Plugin.FirebasePushNotification;
using Plugin.CurrentActivity;

using Xamarin.Essentials;
using CRM.Services;
using CRM.Droid.Services;
using System.Collections.Generic;
using Application = Android.App.Application;

namespace CRM.Droid
{
    // You can specify additional application information in this attribute
    [Application(Theme = "@style/MainTheme", Label = "Metro Connect", Icon = "@drawable/car_512x512", SupportsRtl = true, Debuggable = false)]
    public class MainApplication : Application, Application.IActivityLifecycleCallbacks
    {
        /// <summary>
        /// Xamarin.Android needs this constructor to create the managed wrapper around the Java
        /// application object.
        /// </summary>
        public MainApplication(IntPtr handle, JniHandleOwnership transer)
          : base(handle, transer)
        {
        }

        public override void OnCreate()
        {
            base.OnCreate();

            // Registered first so that every activity created after this point is reported to the
            // callbacks below.
            RegisterActivityLifecycleCallbacks(this);
            IFileSystem fileSystem = new CRM.Droid.Services.FileSystem();
            CRMApp.dbPath = fileSystem.GetFilePath("Prompt.db");

            List<NotificationUserAction> actions = new List<NotificationUserAction>();
            actions.Add(new NotificationUserAction("Reply", "Reply", NotificationActionType.Foreground));
            actions.Add(new NotificationUserAction("Forward", "Forward", NotificationActionType.Foreground));

            List<NotificationUserCategory> notificationUserCategories = new List<NotificationUserCategory>();
            // Two categories are registered: "message", whose Reply and Forward actions open the
            // app in the foreground, and "request", whose Accept and Reject actions use the check
            // and cancel icons.
            notificationUserCategories.Add(new NotificationUserCategory("message", actions));
            actions = new List<NotificationUserAction>();
            actions.Add(new NotificationUserAction("Accept", "Accept", NotificationActionType.Default, "check"));
            actions.Add(new NotificationUserAction("Reject", "Reject", NotificationActionType.Default, "cancel"));
            notificationUserCategories.Add(new NotificationUserCategory("request", actions));

            FirebasePushNotificationManager.Initialize(this, notificationUserCategories.ToArray(), false, true, true);

            //Android 8 (API level 26) introduced notication channels for informing the user about the category of a notification
            //When using API level 26 and above the default Notification Channel has to be speciefed
            if ((int)Build.VERSION.SdkInt >= 26)
            {
                // Plugin defaults for the channel id and the visible channel name, set only on
                // versions that have channels.
                FirebasePushNotificationManager.DefaultNotificationChannelId = "Channel";
                FirebasePushNotificationManager.DefaultNotificationChannelName = "General";
            }
        }
        public override void OnTerminate()
        {
            base.OnTerminate();
            UnregisterActivityLifecycleCallbacks(this);
        }

        public void OnActivityCreated(Activity activity, Bundle savedInstanceState)
        {
            // Created, started and resumed all overwrite the current activity, so it tracks the
            // one most recently brought forward; paused, stopped and destroyed leave it unchanged.
            CrossCurrentActivity.Current.Activity = activity;
        }

        public void OnActivityDestroyed(Activity activity)
        {
        }

        public void OnActivityPaused(Activity activity)
        {
        }

        public void OnActivityResumed(Activity activity)
        {
            CrossCurrentActivity.Current.Activity = activity;
        }

        public void OnActivitySaveInstanceState(Activity activity, Bundle outState)
        {
        }

        public void OnActivityStarted(Activity activity)
        {
            CrossCurrentActivity.Current.Activity = activity;
        }

        public void OnActivityStopped(Activity activity)
        {
        }

    }
}
