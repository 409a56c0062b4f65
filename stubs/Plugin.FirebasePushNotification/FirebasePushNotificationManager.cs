// Stand-in for Plugin.FirebasePushNotification: the app's push registration (its token and topics) and the
// notifications the user opens. Push delivery is the phone's: OpenNotification is the user opening a
// notification (the phone's `notify BODY`), which reaches the app through OnNotificationOpened.
using System;
using System.Collections.Generic;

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

        /// <summary>The user opens a notification with this body.</summary>
        public static void OpenNotification(string body)
        {
            Instance.OnNotificationOpened?.Invoke(Instance, new FirebasePushNotificationDataEventArgs(new Dictionary<string, object> { { "body", body } }));
        }
    }
}
