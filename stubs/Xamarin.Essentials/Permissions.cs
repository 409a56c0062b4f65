// Stand-in for Xamarin.Essentials' Permissions: a request goes through the activity given to Platform.Init, whose
// phone asks the user; an allowed permission stays granted to the app on that phone, as Android keeps it.
using System;
using System.Collections.Generic;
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

        // Grants belong to the install: each phone (its own storage) keeps its own.
        static readonly HashSet<(string, Type)> granted = new HashSet<(string, Type)>();

        public static Task<PermissionStatus> CheckStatusAsync<TPermission>() where TPermission : BasePermission, new()
        {
            lock (granted) return Task.FromResult(granted.Contains((StandIn.Phone.StorageDir, typeof(TPermission))) ? PermissionStatus.Granted : PermissionStatus.Denied);
        }

        public static async Task<PermissionStatus> RequestAsync<TPermission>() where TPermission : BasePermission, new()
        {
            if (await CheckStatusAsync<TPermission>() == PermissionStatus.Granted) return PermissionStatus.Granted;
            if (!await Platform.RequestPermission(new TPermission().AndroidPermission)) return PermissionStatus.Denied;
            lock (granted) granted.Add((StandIn.Phone.StorageDir, typeof(TPermission)));
            return PermissionStatus.Granted;
        }
    }
}
