// Stand-in for Mono.Android's Android.Provider.Settings: the overlay permission the user gave, and the phone's
// Android ID (made once at random and kept in the phone's storage, as Android does at first boot).
using System;
using System.IO;
using Android.Content;

namespace Android.Provider
{
    public class Settings : Java.Lang.Object
    {
        public static bool CanDrawOverlays(Context context) => StandIn.Phone.DrawOverlays;

        public class Secure : Java.Lang.Object
        {
            public const string AndroidId = "android_id";

            public static string GetString(ContentResolver resolver, string name)
            {
                if (name != AndroidId) return null;
                var path = Path.Combine(StandIn.Phone.StorageDir, "data", "android_id");
                if (File.Exists(path)) return File.ReadAllText(path).Trim();
                var id = Convert.ToHexString(BitConverter.GetBytes(Random.Shared.NextInt64())).ToLowerInvariant();
                Directory.CreateDirectory(Path.GetDirectoryName(path));
                File.WriteAllText(path, id);
                return id;
            }
        }
    }
}
