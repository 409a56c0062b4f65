// Stand-in for Plugin.Permissions: sends the user to the app's settings screen, which leaves the app (the
// phone shows the intent). The app asks for permissions through Xamarin.Essentials, not through this plugin.
using Android.App;
using Android.Content;
using Android.Content.PM;
using Plugin.Permissions.Abstractions;

namespace Plugin.Permissions.Abstractions
{
    public interface IPermissions
    {
        bool OpenAppSettings();
    }
}

namespace Plugin.Permissions
{
    public static class CrossPermissions
    {
        public static IPermissions Current => PermissionsImplementation.Current;
    }

    public class PermissionsImplementation : IPermissions
    {
        public static PermissionsImplementation Current { get; } = new PermissionsImplementation();

        public bool OpenAppSettings()
        {
            var uri = Android.Net.Uri.Parse("package:" + StandIn.Phone.PackageName);
            Application.Context.StartActivity(new Intent("android.settings.APPLICATION_DETAILS_SETTINGS", uri));
            return true;
        }

        /// <summary>The answer to a permission request. The app makes none through this plugin, so none is waiting for it.</summary>
        public void OnRequestPermissionsResult(int requestCode, string[] permissions, Permission[] grantResults)
        {
        }
    }
}
