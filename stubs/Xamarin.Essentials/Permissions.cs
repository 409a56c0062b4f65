// Stand-in for Xamarin.Essentials' Permissions: a request goes through the activity given to Platform.Init, whose
// phone asks the user; an allowed permission stays granted to the app on that phone, kept in its storage as Android keeps it.
using System.IO;
using System.Linq;
using System.Threading.Tasks;

namespace Xamarin.Essentials
{
    public enum PermissionStatus { Unknown, Denied, Disabled, Granted, Restricted }

    public static partial class Permissions
    {
        public abstract class BasePermission
        {
            /// <summary>The Android permission asked for.</summary>
            protected internal abstract string AndroidPermission { get; }
        }

        public class StorageWrite : BasePermission { protected internal override string AndroidPermission => "android.permission.WRITE_EXTERNAL_STORAGE"; }
        public class Phone : BasePermission { protected internal override string AndroidPermission => "android.permission.CALL_PHONE"; }
        public class LocationWhenInUse : BasePermission { protected internal override string AndroidPermission => "android.permission.ACCESS_FINE_LOCATION"; }

        // Grants belong to the install: each phone keeps its own in its storage, one permission a line.
        static string Granted => Path.Combine(StandIn.Phone.StorageDir, "granted-permissions");

        public static Task<PermissionStatus> CheckStatusAsync<TPermission>() where TPermission : BasePermission, new()
        {
            return Task.FromResult(File.Exists(Granted) && File.ReadLines(Granted).Contains(new TPermission().AndroidPermission) ? PermissionStatus.Granted : PermissionStatus.Denied);
        }

        public static async Task<PermissionStatus> RequestAsync<TPermission>() where TPermission : BasePermission, new()
        {
            if (await CheckStatusAsync<TPermission>() == PermissionStatus.Granted) return PermissionStatus.Granted;
            if (!await Platform.RequestPermission(new TPermission().AndroidPermission)) return PermissionStatus.Denied;
            File.AppendAllLines(Granted, new[] { new TPermission().AndroidPermission });
            return PermissionStatus.Granted;
        }
    }
}
