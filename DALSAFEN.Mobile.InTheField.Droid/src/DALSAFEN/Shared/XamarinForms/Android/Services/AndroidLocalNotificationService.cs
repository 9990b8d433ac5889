using System;
using System.Threading;
using DALSAFEN.Shared.XamarinForms.Interfaces;
using DALSAFEN.Shared.XamarinForms.Models;
using AndroidApp = Android.App;
using AndroidContent = Android.Content;
using Icon = Android.Graphics.Drawables.Icon;

namespace DALSAFEN.Shared.XamarinForms.Android.Services
{
    /// <summary>
    /// Posts the app's own notifications on its channel (created on first use); tapping one opens
    /// ActivityHost. Each notification gets a new id, which is its Key.
    /// </summary>
    public abstract class AndroidLocalNotificationService : ILocalNotificationService
    {
        private static int _lastNotificationId = 1000;

        public abstract string ChannelID { get; }
        public abstract string ChannelName { get; }
        public abstract Icon NotificationIcon { get; }
        public abstract Type ActivityHost { get; }

        private static AndroidApp.NotificationManager NotificationManager =>
            (AndroidApp.NotificationManager)AndroidApp.Application.Context.GetSystemService(AndroidContent.Context.NotificationService);

        public ILocalNotification ShowNotification(string title, string body)
        {
            var context = AndroidApp.Application.Context;
            if (NotificationManager.GetNotificationChannel(ChannelID) == null)
            {
                NotificationManager.CreateNotificationChannel(new AndroidApp.NotificationChannel(ChannelID, ChannelName, AndroidApp.NotificationImportance.High));
            }

            var contentIntent = AndroidApp.PendingIntent.GetActivity(context, 0, new AndroidContent.Intent(context, ActivityHost),
                AndroidApp.PendingIntentFlags.UpdateCurrent | AndroidApp.PendingIntentFlags.Immutable);

            var notification = new AndroidApp.Notification.Builder(context, ChannelID)
                .SetContentTitle(title)
                .SetContentText(body)
                .SetSmallIcon(NotificationIcon)
                .SetContentIntent(contentIntent)
                .SetAutoCancel(true)
                .Build();

            var localNotification = new LocalNotification { Key = Interlocked.Increment(ref _lastNotificationId) };
            NotificationManager.Notify((int)localNotification.Key, notification);
            return localNotification;
        }

        public void HideNotification(ILocalNotification notification)
        {
            if (notification?.Key is int id)
            {
                NotificationManager.Cancel(id);
            }
        }

        class LocalNotification : ILocalNotification
        {
            public object Key { get; set; }
        }
    }
}
