// Stand-in for Android.App.Notification, NotificationManager, NotificationChannel and PendingIntent (Mono.Android):
// posted notifications are kept by the notification manager, where the device host shows them.
using System;
using System.Collections.Generic;
using Android.Content;

namespace Android.App
{
    public enum NotificationImportance
    {
        None = 0,
        Min = 1,
        Low = 2,
        Default = 3,
        High = 4
    }

    [Flags]
    public enum PendingIntentFlags
    {
        Immutable = 0x04000000,
        UpdateCurrent = 0x08000000
    }

    public class Notification
    {
        public string ChannelId { get; internal set; }
        public string Title { get; internal set; }
        public string Text { get; internal set; }
        public int SmallIconResource { get; internal set; }
        public PendingIntent ContentIntent { get; internal set; }
        public bool AutoCancel { get; internal set; }

        public override string ToString() => $"{Title}: {Text}";

        public class Builder
        {
            private readonly Notification _notification = new Notification();

            public Builder(Context context) { }

            public Builder(Context context, string channelId)
            {
                _notification.ChannelId = channelId;
            }

            public Builder SetContentTitle(string title) { _notification.Title = title; return this; }
            public Builder SetContentText(string text) { _notification.Text = text; return this; }
            public Builder SetSmallIcon(int icon) { _notification.SmallIconResource = icon; return this; }
            public Builder SetSmallIcon(Android.Graphics.Drawables.Icon icon) { _notification.SmallIconResource = icon?.ResId ?? 0; return this; }
            public Builder SetContentIntent(PendingIntent intent) { _notification.ContentIntent = intent; return this; }
            public Builder SetOnlyAlertOnce(bool onlyAlertOnce) => this;
            public Builder SetLocalOnly(bool localOnly) => this;
            public Builder SetAutoCancel(bool autoCancel) { _notification.AutoCancel = autoCancel; return this; }
            public Builder SetStyle(Style style) => this;

            public Notification Build() => new Notification
            {
                ChannelId = _notification.ChannelId,
                Title = _notification.Title,
                Text = _notification.Text,
                SmallIconResource = _notification.SmallIconResource,
                ContentIntent = _notification.ContentIntent,
                AutoCancel = _notification.AutoCancel
            };
        }

        public abstract class Style { }

        public class BigTextStyle : Style
        {
            public BigTextStyle BigText(string text) => this;
        }
    }

    public class NotificationChannel
    {
        public NotificationChannel(string id, string name, NotificationImportance importance)
        {
            Id = id;
            Name = name;
            Importance = importance;
        }

        public string Id { get; }
        public string Name { get; }
        public NotificationImportance Importance { get; }
    }

    public class NotificationManager
    {
        internal static NotificationManager Instance { get; } = new NotificationManager();

        private readonly Dictionary<string, NotificationChannel> _channels = new Dictionary<string, NotificationChannel>();
        private readonly SortedDictionary<int, Notification> _posted = new SortedDictionary<int, Notification>();

        public NotificationChannel GetNotificationChannel(string channelId)
        {
            lock (_channels)
                return _channels.TryGetValue(channelId, out var channel) ? channel : null;
        }

        public void CreateNotificationChannel(NotificationChannel channel)
        {
            lock (_channels)
                _channels[channel.Id] = channel;
        }

        public void Notify(int id, Notification notification)
        {
            lock (_posted)
                _posted[id] = notification;
        }

        public void Cancel(int id)
        {
            lock (_posted)
                _posted.Remove(id);
        }

        /// <summary>The notifications shown now, by id (for the device host's status bar).</summary>
        public static IReadOnlyList<KeyValuePair<int, Notification>> GetActiveNotifications()
        {
            lock (Instance._posted)
                return new List<KeyValuePair<int, Notification>>(Instance._posted);
        }
    }

    public class PendingIntent
    {
        private PendingIntent(Intent intent)
        {
            Intent = intent;
        }

        public Intent Intent { get; }

        public static PendingIntent GetActivity(Context context, int requestCode, Intent intent, PendingIntentFlags flags)
            => new PendingIntent(intent);
    }
}
