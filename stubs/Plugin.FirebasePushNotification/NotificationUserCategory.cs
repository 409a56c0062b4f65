// Stand-in for Plugin.FirebasePushNotification's notification categories: the buttons a notification of
// a category carries.
using System.Collections.Generic;

namespace Plugin.FirebasePushNotification
{
    /// <summary>
    /// The plugin also defines AuthenticationRequired, Destructive and Reply action types; only
    /// these two exist here.
    /// </summary>
    public enum NotificationActionType
    {
        Default,
        Foreground,
    }

    public class NotificationUserAction
    {
        public NotificationUserAction(string id, string title, NotificationActionType type, string icon = "")
        {
            Id = id;
            Title = title;
            Type = type;
            Icon = icon;
        }

        public string Id { get; }
        public string Title { get; }
        public NotificationActionType Type { get; }
        public string Icon { get; }
    }

    public class NotificationUserCategory
    {
        public NotificationUserCategory(string category, List<NotificationUserAction> actions)
        {
            Category = category;
            UserActions = actions;
        }

        public string Category { get; }
        public List<NotificationUserAction> UserActions { get; }
    }
}
