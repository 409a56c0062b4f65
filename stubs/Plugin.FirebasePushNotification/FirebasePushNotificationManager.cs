// Stand-in for Plugin.FirebasePushNotification: the app's push registration (its token and topics) and the
// notifications the user opens. Push delivery is the phone's: OpenNotification is the user opening a
// notification (the phone's `notify BODY`), which reaches the app through OnNotificationOpened.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using Android.App;
using Android.Content;

namespace Plugin.FirebasePushNotification
{
    public class FirebasePushNotificationTokenEventArgs : EventArgs
    {
        public FirebasePushNotificationTokenEventArgs(string token)
        {
            Token = token;
        }

        public string Token { get; }
    }

    public class FirebasePushNotificationDataEventArgs : EventArgs
    {
        public FirebasePushNotificationDataEventArgs(IDictionary<string, object> data)
        {
            Data = data;
        }

        public IDictionary<string, object> Data { get; }
    }

    public interface IFirebasePushNotification
    {
        string Token { get; }
        void Subscribe(string topic);
        event EventHandler<FirebasePushNotificationTokenEventArgs> OnTokenRefresh;
        event EventHandler<FirebasePushNotificationDataEventArgs> OnNotificationOpened;
        event EventHandler<FirebasePushNotificationDataEventArgs> OnNotificationDeleted;
    }

    public static class CrossFirebasePushNotification
    {
        public static IFirebasePushNotification Current => FirebasePushNotificationManager.Instance;
    }

    public class FirebasePushNotificationManager : IFirebasePushNotification
    {
        internal static readonly FirebasePushNotificationManager Instance = new FirebasePushNotificationManager();

        public static string DefaultNotificationChannelId { get; set; }
        public static string DefaultNotificationChannelName { get; set; }

        readonly HashSet<string> topics = new HashSet<string>();

        /// <summary>The registration token the push service gave this install; null until registered.</summary>
        public string Token { get; private set; }

        /// <summary>The topics the app listens to.</summary>
        public IReadOnlyCollection<string> Topics
        {
            get { lock (topics) return new List<string>(topics); }
        }

        public void Subscribe(string topic)
        {
            lock (topics) topics.Add(topic);
        }

        public event EventHandler<FirebasePushNotificationTokenEventArgs> OnTokenRefresh;
        public event EventHandler<FirebasePushNotificationDataEventArgs> OnNotificationOpened;

        /// <summary>The phone never has the user swipe a notification away, so nothing raises this.</summary>
        public event EventHandler<FirebasePushNotificationDataEventArgs> OnNotificationDeleted
        {
            add { }
            remove { }
        }

        /// <summary>The notification categories (and their buttons) the app declared.</summary>
        public static IReadOnlyList<NotificationUserCategory> Categories { get; private set; } = new NotificationUserCategory[0];

        static string TokenFile => Path.Combine(StandIn.Phone.StorageDir, "data", "fcm_token");

        /// <summary>Declares the categories and registers the install with the push service: the token it was given
        /// before is kept in the app's data; a new one (the first time, or on reset) reaches OnTokenRefresh.</summary>
        public static void Initialize(Context context, NotificationUserCategory[] categories, bool resetToken, bool createDefaultNotificationChannel = true, bool autoRegistration = true)
        {
            Categories = categories ?? new NotificationUserCategory[0];
            if (resetToken && File.Exists(TokenFile))
                File.Delete(TokenFile);
            if (!autoRegistration) return;
            if (File.Exists(TokenFile))
            {
                Instance.Token = File.ReadAllText(TokenFile).Trim();
                return;
            }
            var token = Convert.ToHexString(RandomNumberGenerator.GetBytes(32)).ToLowerInvariant();
            Directory.CreateDirectory(Path.GetDirectoryName(TokenFile));
            File.WriteAllText(TokenFile, token);
            Instance.Token = token;
            // The service answers after start-up, once the app has subscribed.
            StandIn.MainLoop.Post(() => Instance.OnTokenRefresh?.Invoke(Instance, new FirebasePushNotificationTokenEventArgs(token)));
        }

        /// <summary>An activity started by opening a notification carries the notification's data as extras:
        /// they reach OnNotificationOpened. Other intents carry none and pass.</summary>
        public static void ProcessIntent(Activity activity, Intent intent, bool enableDelayedResponse = true)
        {
            var extras = intent?.Extras;
            if (extras == null) return;
            Open(extras.KeySet().ToDictionary(k => k, k => (object)extras.GetString(k) ?? extras.Get(k)));
        }

        /// <summary>The user opens a notification with this body while the app runs. (To open one that starts
        /// the app, the phone puts the body in the launch intent's "body" extra.)</summary>
        public static void OpenNotification(string body)
        {
            Open(new Dictionary<string, object> { { "body", body } });
        }

        static void Open(IDictionary<string, object> data)
        {
            Instance.OnNotificationOpened?.Invoke(Instance, new FirebasePushNotificationDataEventArgs(data));
        }
    }
}
