// Stand-in for Android.App.Notification, Notification.Builder and NotificationManager (Mono.Android): a notification
// posted by the app stays in the device's notification shade (Android.Device.Notifications) until its tap
// (Android.Device.TapNotification) starts its content intent, or the app cancels it.
using Android.Content;

namespace Android.App
{
    public class Notification : Java.Lang.Object
    {
        public string Title { get; internal set; }
        public string Text { get; internal set; }
        internal PendingIntent ContentIntent;
        internal bool AutoCancel;
        internal int Id;
        internal bool Shown; // printed by the host

        public override string ToString() => "\"" + Title + "\" \"" + Text + "\"" + (ContentIntent != null ? " -> " + ContentIntent.Intent : "");

        public class Builder : Java.Lang.Object
        {
            readonly Notification _built = new Notification();

            public Builder(Context context)
            {
            }

            public virtual Builder SetSmallIcon(int icon) => this;
            public virtual Builder SetContentTitle(string title) { _built.Title = title; return this; }
            public virtual Builder SetContentText(string text) { _built.Text = text; return this; }
            public virtual Builder SetAutoCancel(bool autoCancel) { _built.AutoCancel = autoCancel; return this; }
            public virtual Builder SetContentIntent(PendingIntent intent) { _built.ContentIntent = intent; return this; }
            public virtual Notification Build() => _built;
        }
    }

    public class NotificationManager : Java.Lang.Object
    {
        /// <summary>Shows the notification (one with the same id is replaced).</summary>
        public virtual void Notify(int id, Notification notification)
        {
            notification.Id = id;
            lock (Device.Notifications)
            {
                Device.Notifications.RemoveAll(n => n.Id == id);
                Device.Notifications.Add(notification);
            }
        }

        public virtual void Cancel(int id)
        {
            lock (Device.Notifications)
                Device.Notifications.RemoveAll(n => n.Id == id);
        }
    }
}
