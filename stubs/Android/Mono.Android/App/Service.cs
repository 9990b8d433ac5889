// Stand-in for Android.App.Service and its manifest attributes (Mono.Android): a background component of the app,
// created and started by Context.StartService/StartForegroundService and destroyed by Context.StopService.
using System;
using Android.Content;
using Android.Content.PM;
using Android.OS;

namespace Android.App
{
    public enum StartCommandResult
    {
        StickyCompatibility = 0,
        NotSticky = 2,
        Sticky = 1,
        RedeliverIntent = 3
    }

    [Flags]
    public enum StartCommandFlags
    {
        Redelivery = 1,
        Retry = 2
    }

    public abstract class Service : Context
    {
        /// <summary>Set while the service runs in the foreground (its notification shown).</summary>
        public bool IsForeground { get; private set; }

        public virtual void OnCreate() { }

        public virtual StartCommandResult OnStartCommand(Intent intent, [Android.Runtime.GeneratedEnum] StartCommandFlags flags, int startId)
            => StartCommandResult.Sticky;

        public virtual void OnDestroy()
        {
            IsForeground = false;
        }

        public abstract IBinder OnBind(Intent intent);

        public virtual bool OnUnbind(Intent intent) => false;

        public virtual void OnRebind(Intent intent) { }

        public virtual void OnLowMemory() { }

        public virtual void OnTaskRemoved(Intent rootIntent) { }

        public virtual void OnTrimMemory([Android.Runtime.GeneratedEnum] TrimMemory level) { }

        public void StartForeground(int id, Notification notification)
        {
            NotificationManager.Instance.Notify(id, notification);
            IsForeground = true;
        }

        public void StartForeground(int id, Notification notification, [Android.Runtime.GeneratedEnum] ForegroundService foregroundServiceType)
            => StartForeground(id, notification);
    }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class ServiceAttribute : Attribute
    {
        public string Name { get; set; }
        public string Permission { get; set; }
        public bool Exported { get; set; }
        public ForegroundService ForegroundServiceType { get; set; }
    }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public sealed class IntentFilterAttribute : Attribute
    {
        public IntentFilterAttribute(string[] actions)
        {
            Actions = actions;
        }

        public string[] Actions { get; }
        public string[] Categories { get; set; }
    }
}
