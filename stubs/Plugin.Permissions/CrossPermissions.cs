// Stand-in for Plugin.Permissions: sends the user to the app's settings screen, which leaves the app
// (the phone shows it as such).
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
            StandIn.Phone.ShowOutside("settings: the app's details (permissions)");
            return true;
        }
    }
}
