// Stand-in for Xamarin.Essentials' Android Platform: the activity that permission requests go through, and the
// results that activity passes back.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Android.App;
using Android.Content.PM;
using Android.OS;

namespace Xamarin.Essentials
{
    public static class Platform
    {
        static Activity activity;
        static int nextRequestCode = 1100;
        static readonly Dictionary<int, TaskCompletionSource<bool>> requests = new Dictionary<int, TaskCompletionSource<bool>>();

        /// <summary>
        /// Only the activity given is kept, while Essentials follows whichever activity is current
        /// through the application's lifecycle callbacks.
        /// </summary>
        public static void Init(Activity activity, Bundle bundle) => Platform.activity = activity;

        public static void OnRequestPermissionsResult(int requestCode, string[] permissions, Permission[] grantResults)
        {
            TaskCompletionSource<bool> request;
            lock (requests)
                if (!requests.Remove(requestCode, out request)) return;
            request.TrySetResult(grantResults.Length > 0 && grantResults.All(result => result == Permission.Granted));
        }

        /// <summary>True once the user allows the permission.</summary>
        internal static Task<bool> RequestPermission(string permission)
        {
            var current = activity == null || activity.IsFinishing
                ? throw new InvalidOperationException("No activity: call Xamarin.Essentials.Platform.Init(activity, bundle) first.")
                : activity;
            var request = new TaskCompletionSource<bool>(TaskCreationOptions.RunContinuationsAsynchronously);
            int code;
            lock (requests) requests[code = nextRequestCode++] = request;
            current.RequestPermissions(new[] { permission }, code);
            return request.Task;
        }
    }
}
