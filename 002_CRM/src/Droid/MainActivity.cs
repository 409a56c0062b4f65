/*
 * Hosts the Xamarin.Forms app in one Android activity, which starts on launch and on matching
 * links. It sets up the Forms and plugin libraries and asks for storage and phone permissions.
 * When phone access is granted, it prepares the local database, loads the App with the launch
 * link, checks for Play updates and starts the sync job and the update service. Exceptions that
 * escape elsewhere are written by LogUnhandledException to a crash log file, which debug builds
 * can show. Other code reaches the running instance through Current and listens to ActivityResult
 * for the results of activities it starts.
 */
using Android;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.Content.Res;
using Android.Database;
using Android.Graphics;
using Android.OS;
using Android.Provider;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using Newtonsoft.Json;
using Plugin.FirebasePushNotification;
using Rg.Plugins.Popup;
using System;
using System.Diagnostics;
using System.IO;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using Xamarin.Essentials;
using System.Net.Http;
using CRM;
using CRM.Droid.Services;
using CRM.Effects;
using CRM.Services;
using Com.Google.Android.Play.Core.Appupdate;
using Com.Google.Android.Play.Core.Tasks;

namespace CRM.Droid
{
    /// <summary>
    /// SingleInstance keeps one instance in its own task. Because ScreenSize and Orientation
    /// changes are handled here, rotating the device does not recreate the activity, so OnCreate's
    /// permission and restore prompts do not run again on rotation. The intent filters let VIEW
    /// intents, and SEND intents for the http hosts, with a matching scheme and host open this
    /// activity; AutoVerify asks Android to verify the link domains.
    /// </summary>
    [Activity(Name = "in.live.MainActivity", Label = "Metro Connect", Theme = "@style/MainTheme", MainLauncher = true, ConfigurationChanges = ConfigChanges.ScreenSize | ConfigChanges.Orientation, LaunchMode = global::Android.Content.PM.LaunchMode.SingleInstance)]
    [IntentFilter(new[] { Intent.ActionView},
       Categories = new[] { Intent.CategoryDefault, Intent.CategoryBrowsable},
       DataScheme = "applinks",
       DataHost = "store-links.example",
       AutoVerify = true)
    ]
    [IntentFilter(new[] { Intent.ActionView, Intent.ActionSend },
       Categories = new[] { Intent.CategoryDefault, Intent.CategoryBrowsable },
       DataScheme = "http",
       DataHost = "*.portal-one.example",
       AutoVerify = true)
    ]
    [IntentFilter(new[] { Intent.ActionView, Intent.ActionSend },
       Categories = new[] { Intent.CategoryDefault, Intent.CategoryBrowsable },
       DataScheme = "http",
       DataHost = "*.metro-news.example",
       AutoVerify = true)
    ]
    [IntentFilter(new[] { Intent.ActionView, Intent.ActionSend },
       Categories = new[] { Intent.CategoryDefault, Intent.CategoryBrowsable },
       DataScheme = "http",
       DataHost = "*.learnsite.example",
       AutoVerify = true)
    ]
    [MetaData("android.app.shortcuts", Resource = "@xml/shortcuts")]
    public class MainActivity : FormsAppCompatActivity
    {
        // Created in OnCreate only after permission is granted, and stays null otherwise.
        private IAppUpdateManager appUpdateManager;
        // Request code passed to AppUpdateSuccessListener together with this activity and the
        // update manager.
        private const int Request_Update = 4711;
        private const int APP_UPDATE_TYPE_SUPPORTED = 1;

        // Request codes for activities started for a result; OnActivityResult passes the code
        // unchanged to ActivityResult listeners, which can tell results apart by it.
        public static readonly int PickImageId = 1000;
        public static readonly int UpiResponseId = 1001;
        // A string completion source, public so that code reaching the activity through Current
        // can keep a pending result here.
        public TaskCompletionSource<string> PickImageTaskCompletionSource { set; get; }

        // Set at the very start of OnCreate, before any await, so it is available as soon as the
        // activity is created; the private setter stops other code from replacing it.
        public static MainActivity Current { private set; get; }

        // Raised from OnActivityResult with the request code, the result code and the returned
        // intent; Android passes a null intent when the started activity returns none.
        public event Action<int, Result, Intent> ActivityResult;

        // This is async void, so the permission awaits hand control back to Android and the Forms
        // app is loaded only after the permission dialogs are answered; an exception thrown after
        // an await reaches no caller and surfaces as an unhandled exception.
        protected override async void OnCreate(Bundle savedInstanceState)
        {
            Current = this;
            // Subscribed before base.OnCreate so that failures during initialisation are also
            // written by LogUnhandledException.
            AppDomain.CurrentDomain.UnhandledException += CurrentDomainOnUnhandledException;
            TaskScheduler.UnobservedTaskException += TaskSchedulerOnUnobservedTaskException;

            // FormsAppCompatActivity reads these layout resources during base.OnCreate, so they
            // must be assigned first.
            TabLayoutResource = Resource.Layout.Tabbar;
            ToolbarResource = Resource.Layout.Toolbar;

            base.OnCreate(savedInstanceState);

            // Forms flags only take effect when they are set before Forms.Init.
            Forms.SetFlags("Shell_Experimental", "Visual_Experimental", "CollectionView_Experimental", "CarouselView_Experimental", "IndicatorView_Experimental", "SwipeView_Experimental", "Expander_Experimental");
            Xamarin.Essentials.Platform.Init(this, savedInstanceState);
            Forms.Init(this, savedInstanceState);
            Xamarin.FormsMaps.Init(this, savedInstanceState);
            FFImageLoading.Forms.Platform.CachedImageRenderer.Init(true);
            Popup.Init(this, savedInstanceState);
            XamEffects.Droid.Effects.Init();

            // status is reassigned with the phone result on the next line, so the branch below
            // depends on phone permission alone.
            var status = await Xamarin.Essentials.Permissions.RequestAsync<Xamarin.Essentials.Permissions.StorageWrite>();
            status = await Xamarin.Essentials.Permissions.RequestAsync<Xamarin.Essentials.Permissions.Phone>();

            if (status == PermissionStatus.Granted)
            {
                try
                {
                    var fileSystem = DependencyService.Resolve<IFileSystem>();
                    // MainApplication.OnCreate sets this path before any activity starts; this
                    // line only fills it in when it is still null.
                    if (CRMApp.dbPath == null)
                    {
                        CRMApp.dbPath = fileSystem.GetFilePath("Prompt.db");
                    }
                    // check database
                    var docsLoc = System.Environment.GetFolderPath(System.Environment.SpecialFolder.MyDocuments);

                    var appLocation = global::Android.App.Application.Context.FilesDir.AbsolutePath; ;

                    // A restore is offered only when the main database is missing and the backup
                    // that BackupDatabase writes exists. Any answer other than YES leaves the main
                    // database absent.
                    if (!System.IO.File.Exists(CRMApp.dbPath) && System.IO.File.Exists(fileSystem.GetFilePath("LiveCommerce.db")))
                    {
                        //Restore Database
                        var confirm = await new DialogAlert(this).Show("Restore Database", "Would you like to Restore Backup Database ?", PositiveButton: DialogAlert.MessageResult.YES, NegativeButton: DialogAlert.MessageResult.NO);
                        if (confirm == DialogAlert.MessageResult.YES)
                            fileSystem.RestoreDatabase();
                    }
                }
                catch (Exception ex)
                {
                    // A database failure is logged by its message only, and startup carries on to
                    // InitApp.
                    CRMApp.Log("Init DbContext: {0}", ex.Message);
                }
                InitApp();
                appUpdateManager = AppUpdateManagerFactory.Create(this);
                // The listener receives the manager, this activity, Request_Update and the launch
                // intent once update info has been fetched.
                appUpdateManager.AppUpdateInfo.AddOnSuccessListener(new AppUpdateSuccessListener(appUpdateManager, this, Request_Update, this.Intent));
                SyncService.DefineJob(this.ApplicationContext); // Service

                // Hands the launch intent to the push plugin so that a notification which started
                // the activity is processed.
                FirebasePushNotificationManager.ProcessIntent(this, this.Intent, true);
            }
            else
            {
                // On denial a notice is shown and the activity finishes at once; the next launch
                // runs OnCreate and asks again.
                var alertDialog = new AlertDialog.Builder(this).Create();
                alertDialog.SetTitle("Permissions");
                alertDialog.SetMessage("This app needs storage, location, phone, sms permissions!");
                alertDialog.SetButton("Ok", handllerDialogButton); //sets the button and the event for the 2nd (Neutral) button
                alertDialog.Show();
                this.Finish();
            }
        }

        // Results of activities started for a result (the UPI app) go to ActivityResult's listeners.
        protected override void OnActivityResult(int requestCode, Result resultCode, Intent data)
        {
            base.OnActivityResult(requestCode, resultCode, data);
            ActivityResult?.Invoke(requestCode, resultCode, data);
        }

        protected override void OnDestroy()
        {
            base.OnDestroy();
        }

        protected override void OnResume()
        {
            base.OnResume();
            // Each += here is matched by one -= in OnPause; the subscriptions made in OnCreate are
            // separate from this pair.
            AppDomain.CurrentDomain.UnhandledException += CurrentDomainOnUnhandledException;
            TaskScheduler.UnobservedTaskException += TaskSchedulerOnUnobservedTaskException;
        }

        protected override void OnPause()
        {
            base.OnPause();
            AppDomain.CurrentDomain.UnhandledException -= CurrentDomainOnUnhandledException;
            TaskScheduler.UnobservedTaskException -= TaskSchedulerOnUnobservedTaskException;
        }

        public override bool OnOptionsItemSelected(IMenuItem item)
        {
            int id = item.ItemId;
            return base.OnOptionsItemSelected(item);
        }

        public override void OnBackPressed()
        {
            base.OnBackPressed();
        }

        // Returns true for every importance other than Foreground, for example Visible or Service.
        private bool isApplicationInTheBackground()
        {
            var appProcessInfo = new ActivityManager.RunningAppProcessInfo();
            ActivityManager.GetMyMemoryState(appProcessInfo);
            return (appProcessInfo.Importance != Importance.Foreground);
        }

        private void HandleSignalStrengthChanged(int strength)
        {
            // Stores the value in shared static state on CRMApp, where other code can read it.
            CRMApp.SignalStrength = strength;
        }

    private void handllerDialogButton(object sender, DialogClickEventArgs e)
    {
        // The as cast gives null if the sender is not an AlertDialog.
        var senderAlert = (sender as AlertDialog);
        senderAlert.Dismiss();
    }

        private void InitApp()
        {

            if (this.Intent != null && this.Intent.Data != null)
            {
                string pathVal = this.Intent.Data.Path;
            }

            // The full link that launched the activity is passed to the App constructor; it is
            // null when the app is started from the launcher.
            LoadApplication(new App(this.Intent?.DataString));

            SyncService.DefineJob(this); // Service

            try
            {
                // MainApplication's lifecycle callbacks keep CrossCurrentActivity up to date; the
                // application context is the fallback when no activity is recorded.
                Android.Content.Context context = Plugin.CurrentActivity.CrossCurrentActivity.Current.Activity;
                if (context == null)
                {
                    context = global::Android.App.Application.Context;
                }
                // Any exception while starting the UpdateApp service is swallowed by the empty
                // catch, so loading the app goes ahead regardless.
                context.StartService(new Intent(context, typeof(UpdateApp)));
                }

            catch (Exception ex)
            {
            }
        }

        public override void OnRequestPermissionsResult(int requestCode,
                        string[] permissions,
                        [GeneratedEnum] Android.Content.PM.Permission[] grantResults)
        {
            // Forwarding to Xamarin.Essentials is what completes the RequestAsync awaits in
            // OnCreate; Plugin.Permissions gets the same result for its own pending requests.
            Xamarin.Essentials.Platform.OnRequestPermissionsResult(requestCode, permissions, grantResults);
            Plugin.Permissions.PermissionsImplementation.Current.OnRequestPermissionsResult(requestCode, permissions, grantResults);

            base.OnRequestPermissionsResult(requestCode, permissions, grantResults);
        }

        private static void TaskSchedulerOnUnobservedTaskException(object sender, UnobservedTaskExceptionEventArgs unobservedTaskExceptionEventArgs)
        {
            // Wraps the task exception so that the logged outer message names this handler. For
            // example, a faulted task that is never awaited is logged as an Exception whose
            // message is TaskSchedulerOnUnobservedTaskException, with the original as its inner
            // exception.
            LogUnhandledException(new Exception(nameof(TaskSchedulerOnUnobservedTaskException), unobservedTaskExceptionEventArgs.Exception));
        }

        private static void CurrentDomainOnUnhandledException(object sender, UnhandledExceptionEventArgs unhandledExceptionEventArgs)
        {
            // ExceptionObject is cast with as, so a thrown object that is not an Exception leaves
            // the inner exception null.
            LogUnhandledException(new Exception(nameof(CurrentDomainOnUnhandledException), unhandledExceptionEventArgs.ExceptionObject as Exception));
        }

        // WriteAllText replaces Fatal.log each time, so only the latest crash is kept; the same
        // text also goes to logcat under the Crash Report tag.
        internal static void LogUnhandledException(Exception exception)
        {
            try
            {
                var errorFilePath = System.IO.Path.Combine(System.Environment.GetFolderPath(System.Environment.SpecialFolder.MyDocuments), "Fatal.log");
                var errorMessage = $"Time: {DateTime.Now}\r\nError: Unhandled Exception\r\n{exception}";
                File.WriteAllText(errorFilePath, errorMessage);
                Android.Util.Log.Error("Crash Report", errorMessage);
            }
            catch
            {
                // just suppress any error logging exceptions
            }
        }

        /// <summary>
        /// Shows the saved crash log, if there is one
        /// </summary>
        [Conditional("DEBUG")]
        private void DisplayCrashReport()
        {
            // Conditional DEBUG removes every call to this method from release builds; it reads
            // the same file that LogUnhandledException writes.
            var errorFilePath = System.IO.Path.Combine(System.Environment.GetFolderPath(System.Environment.SpecialFolder.MyDocuments), "Fatal.log");

            if (!File.Exists(errorFilePath))
            {
                return;
            }

            var errorText = File.ReadAllText(errorFilePath);

            // Clear deletes the log so the report is not shown again, while Close leaves the file
            // in place.
            new AlertDialog.Builder(this)
                .SetPositiveButton("Clear", (sender, args) => {File.Delete(errorFilePath);})
                .SetNegativeButton("Close", (sender, args) => {})
                .SetMessage(errorText)
                .SetTitle("Crash Report")
                .Show();
        }

        // Follows the same pattern as DisplayCrashReport for location.log, and calls to it are
        // compiled only in DEBUG builds.
        [Conditional("DEBUG")]
        private void DisplayLocationReport()
        {
            var appDir = System.Environment.GetFolderPath(System.Environment.SpecialFolder.MyDocuments);
            var logFilePath = System.IO.Path.Combine(appDir, "location.log");

            if (!File.Exists(logFilePath))
            {
                return;
            }

            var logText = File.ReadAllText(logFilePath);

            new AlertDialog.Builder(this)
                .SetPositiveButton("Clear", (sender, args) => { File.Delete(logFilePath); })
                .SetNegativeButton("Close", (sender, args) => { })
                .SetMessage(logText)
                .SetTitle("Location Report")
                .Show();
        }
    }
}
