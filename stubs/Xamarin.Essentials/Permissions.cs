// Stand-in for Xamarin.Essentials' Permissions: a request is put to the phone's user (StandIn.Phone.Ask),
// who allows or denies it; an allowed permission stays granted, as Android keeps it.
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
            /// <summary>What the app asks to do, as the phone's dialog words it.</summary>
            protected internal abstract string Purpose { get; }
        }

        public class StorageWrite : BasePermission { protected internal override string Purpose => "access photos, media and files on your device"; }
        public class Phone : BasePermission { protected internal override string Purpose => "make and manage phone calls"; }
        public class LocationWhenInUse : BasePermission { protected internal override string Purpose => "access this device's location"; }

        static readonly HashSet<Type> granted = new HashSet<Type>();

        public static Task<PermissionStatus> CheckStatusAsync<TPermission>() where TPermission : BasePermission, new()
        {
            lock (granted) return Task.FromResult(granted.Contains(typeof(TPermission)) ? PermissionStatus.Granted : PermissionStatus.Denied);
        }

        public static async Task<PermissionStatus> RequestAsync<TPermission>() where TPermission : BasePermission, new()
        {
            if (await CheckStatusAsync<TPermission>() == PermissionStatus.Granted) return PermissionStatus.Granted;
            var answer = await StandIn.Phone.Ask("Permission", $"Allow this app to {new TPermission().Purpose}?", "Allow", "Deny");
            if (answer != "Allow") return PermissionStatus.Denied;
            lock (granted) granted.Add(typeof(TPermission));
            return PermissionStatus.Granted;
        }
    }
}
