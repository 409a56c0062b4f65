/*
 * Holds process-wide state and helpers: the database path and context, the signed-in User, display
 * flags, and Android scheduling for location updates. App sets dbPath and fills db and User while
 * routing links; these are plain statics with no locking. Init must run before LoadResource.
 * DefineGeoUpdates and DefinePeriodicUpdate register a broadcast only when no matching
 * PendingIntent exists, so repeated calls don't stack duplicates.
 */
using Android.App;
using Android.Content;
using Android.Locations;
using Android.OS;
using CRM.CrossDevice;
using CRM.Droid;
using CRM.Pages;
using CRM.Services;
using CRM.Services.Api;
using CRM.Services.Database;
using CRM.ViewModels;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using Xamarin.Forms;
using User = CRM.Repositories.User;
using Path = System.IO.Path;

namespace CRM
{
    public static class CRMApp
    {
        /// <summary>
        /// Set by Init; LoadResource throws NullReferenceException until it is.
        /// </summary>
        static Assembly _reflectionAssembly;

        internal const string RetailerKey = "Retailer";
        internal const string DistributorKey = "Distributor";
        internal const string SalesmanKey = "Salesman";

        internal const string DefaultDistributors = "";

        /// <summary>
        /// Single throws during type initialization if DependencyService has no method named "Get"
        /// or has several, making every CRMApp member unusable.
        /// </summary>
        internal static readonly MethodInfo GetDependency = typeof(DependencyService)
            .GetRuntimeMethods().Single(method => method.Name.Equals("Get"));

        /// <summary>
        /// The two request codes keep the location and periodic PendingIntents apart, so each
        /// NoCreate lookup finds only its own registration.
        /// </summary>
        internal static int requestCodeLocation = 10;
        internal static int requestCodePeriodicUpdate = 11;

        internal static string dbPath;

        internal static DatabaseContext db;
        internal static User User;
        
        internal static int SignalStrength = 0;

        internal static bool ShowClosing = false;
        internal static bool ShowPrices = true;
        internal static bool ShowScheme = true;
        internal static bool EnableSchemeEdit = false;
        internal static bool EnableSchemePEdit = false;
        internal static bool EnableHalfScheme = false;
        
        public static void Init(Assembly assembly)
        {
            // Only the first non-null assembly is kept; later calls leave it unchanged.
            Interlocked.CompareExchange(ref _reflectionAssembly, assembly, null);
        }

        public static Stream LoadResource(string name)
        {
            return _reflectionAssembly.GetManifestResourceStream(name);
        }

        public static void Log(string text, params Object[] args)
        {
            try
            {
                // Appends to a file in the public Downloads folder; missing storage or permission
                // errors are swallowed by the catch.
                var path = Android.OS.Environment.GetExternalStoragePublicDirectory(Android.OS.Environment.DirectoryDownloads).AbsolutePath;
                using (StreamWriter writer = File.AppendText(Path.Combine(path, "livecommerce.log")))
                {
                    // Format is applied only when args are given, so text containing braces can be
                    // logged on its own without a FormatException.
                    if (args.Length > 0)
                    {
                        text = String.Format(text, args);
                    }
                    writer.WriteLine(String.Format("{0:dd-MM-yy HH:mm:ss.fff} {1}", DateTime.Now, text));
                    writer.Close();
                }
            }
            catch (System.Exception)
            {
                // ignored
            }
        }

        internal static void DefineGeoUpdates(Context context)
        {
            var notificationIntent = new Intent(context, typeof(LocationChange));
            // NoCreate returns the existing PendingIntent, or null when none exists; this is how
            // repeated calls avoid registering twice.
            var alarmIntent = PendingIntent.GetBroadcast(context, requestCodeLocation, notificationIntent, PendingIntentFlags.NoCreate);
            if (alarmIntent == null)
            {
                alarmIntent = PendingIntent.GetBroadcast(context, requestCodeLocation, notificationIntent, PendingIntentFlags.UpdateCurrent);
                var locationManager = (LocationManager)context.GetSystemService(Context.LocationService);
                var locationCriteria = new Criteria { Accuracy = Accuracy.Fine };
                // Requests fine-accuracy updates at most every 300000 ms (5 × 60 × 1000) or 250
                // metres of movement, each one broadcast to LocationChange.
                locationManager.RequestLocationUpdates(5 * 60 * 1000, 250, locationCriteria, alarmIntent);
            }

            notificationIntent = new Intent(context, typeof(PeriodicLocationUpdate));
            alarmIntent = PendingIntent.GetBroadcast(context, requestCodePeriodicUpdate, notificationIntent, PendingIntentFlags.NoCreate);
            if (alarmIntent == null)
            {
                alarmIntent = PendingIntent.GetBroadcast(context, requestCodePeriodicUpdate, notificationIntent, PendingIntentFlags.UpdateCurrent);
                var am = (AlarmManager)context.GetSystemService(Context.AlarmService);
                // A one-shot wakeup alarm 500 ms after now, counted in elapsed real time, so it
                // fires regardless of wall-clock changes.
                am.Set(AlarmType.ElapsedRealtimeWakeup, SystemClock.ElapsedRealtime() + 500, alarmIntent);
            }
        }

        internal static void DefinePeriodicUpdate(Context context)
        {
            var notificationIntent = new Intent(context, typeof(PeriodicLocationUpdate));
            // Same intent and request code as in DefineGeoUpdates, so an alarm already set there
            // makes this call do nothing.
            var alarmIntent = PendingIntent.GetBroadcast(context, requestCodePeriodicUpdate, notificationIntent, PendingIntentFlags.NoCreate);
            if (alarmIntent == null)
            {
                alarmIntent = PendingIntent.GetBroadcast(context, requestCodePeriodicUpdate, notificationIntent, PendingIntentFlags.UpdateCurrent);
                var am = (AlarmManager)context.GetSystemService(Context.AlarmService);
                // Fires once, 600000 ms (10 × 60 × 1000) from now.
                am.Set(AlarmType.ElapsedRealtimeWakeup, SystemClock.ElapsedRealtime() + (10 * 60 * 1000), alarmIntent);
            }
        }

        /// <summary>
        /// Looks up an ImageUrls property on each item by reflection and prefixes every entry in
        /// place with a host base. An item without that property, or whose value isn't a
        /// List&lt;string&gt;, is left alone. Calling twice prefixes twice.
        /// </summary>
        internal static List<T> BuildImageUrls<T>(List<T> list)
        {
            if (list == null)
            {
                return list;
            }

            foreach (var item in list)
            {
                var pi = item.GetType().GetProperty("ImageUrls");
                if(pi != null)
                {
                    var items = pi.GetValue(item) as List<string>;
                    if (items != null && items.Count > 0)
                    {
                        for (int i = 0; i < items.Count; i++)
                        {
                            items[i] = "http://images.example" + items[i];
                        }
                        pi.SetValue(item, items);
                    }
                }
            }

            return list;
        }
    }
}
