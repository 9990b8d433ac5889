/*
 * Keeps a foreground location service and its ongoing notification running while the tracking
 * manager says location should be tracked, and stops it otherwise. The static Update method makes
 * that decision each time. It runs on tracking status changes, when a location source is set, on
 * location mode changes, from the sync job, and every 30 seconds from the service's own loop.
 * OnStartCommand promotes the service and starts its receiver, loop, sync and wake lock; OnDestroy
 * tears these down. Static fields carry the state between the static and instance sides.
 */
using System;
using System.Threading;
using Android.Content;
using Android.Content.PM;
using Android.OS;
using Android.Runtime;
using Debug = System.Diagnostics.Debug;
using Xamarin.Essentials;
using PermissionStatus = Xamarin.Essentials.PermissionStatus;
using Application = Android.App.Application;
using System.Threading.Tasks;
using DALSAFEN.Shared.Mobile.Framework.Services;
using Android.App;
using Android.App.Job;
using DALSAFEN.Mobile.InTheField.Droid.Services;
using DALSAFEN.Shared.Mobile.Framework.Common.Services;
using DALSAFEN.Shared.Mobile.Framework.Common.Services.Background;
using Plugin.Geolocator;
using DALSAFEN.Mobile.InTheField.Droid.JobServices;

namespace DALSAFEN.Mobile.InTheField.Droid.JobServices
{
    [global::Android.App.Service(Name = "android.locationtrackingservice",
        ForegroundServiceType = ForegroundService.TypeLocation | ForegroundService.TypeDataSync)]
    public class LocationTrackingService : global::Android.App.Service
    {
        /// <summary>
        /// The same id is used for the foreground start and for later Notify calls, so a repost
        /// replaces the shown notification instead of adding another.
        /// </summary>
        const int notificationID = 1;
        const string _channelID = "com.calravan.inthefield.locate.notification";
        const string _channelName = "In The Field - Locate";

        /// <summary>
        /// Decides whether tracking should be on; while it is null, Update treats tracking as off
        /// and stops the service.
        /// </summary>
        private static ILocationTrackingManagerService _locationTrackingManagerService;

        private static ILocationSourceService _locationService;
        public static ILocationSourceService LocationSourceService
        {
            get => _locationService;
            // Setting a source reruns Update so the service state matches the new source at once.
            set
            {
                _locationService = value;
                Update(Application.Context);
            }
        }

        /// <summary>
        /// Created once and reused; each UpdateNotification call refreshes its content and builds a
        /// new Notification from it.
        /// </summary>
        private static Notification.Builder _notificationBuilder;

        /// <summary>
        /// Replaced on every UpdateNotification call; OnStartCommand promotes the service with
        /// whichever one was built last.
        /// </summary>
        public static Notification Notification { get; set; }

        public static void SetLocationTrackingManagerService(ILocationTrackingManagerService locationTrackingManagerService)
        {
            _locationTrackingManagerService = locationTrackingManagerService;
            // Any status change reruns Update with the application context, starting or stopping
            // the service to match.
            _locationTrackingManagerService.LocationTrackingStatusChanged += (status) => { Update(Application.Context); };
        }

        /// <summary>
        /// Set in OnStartCommand and cleared in OnDestroy; Update checks it so it does not request
        /// a start while the service is running.
        /// </summary>
        private static bool _isRunning;
        private LocationServicesBroadcastReceiver _lsBroadcastReceiver;
        private CancellationTokenSource _abortUpdateLoop;
        /// <summary>
        /// _notificationText holds the text of the latest built Notification, and
        /// _lastNotificationText holds the text last posted; Update reposts only when they differ.
        /// </summary>
        private static string _notificationText;
        private static string _lastNotificationText;

        private Android.OS.PowerManager.WakeLock _gpsWakelock;

        public static void Update(Context context)
        {
            // Rebuilt first so both the start request and the Notify below use current text.
            UpdateNotification();

            var notificationManager = context.GetSystemService(NotificationService) as NotificationManager;

            if (_locationTrackingManagerService?.IsTrackingLocation == true)
            {
                if (!_isRunning)
                {
                    Log.Info("Android LocationTrackingService - Should be tracking, starting service");

                    // From API 26 a start from the background goes through StartForegroundService,
                    // and the service must then call StartForeground. Without both location
                    // permissions nothing is started, _isRunning stays false, and a later Update
                    // tries again.
                    if ((int)Build.VERSION.SdkInt >= 26)
                    {
                        if (context.CheckSelfPermission(Android.Manifest.Permission.AccessFineLocation) == Permission.Granted &&
                            context.CheckSelfPermission(Android.Manifest.Permission.AccessCoarseLocation) == Permission.Granted)
                        {
                            try
                            {
                                // The start can throw; the error is only logged and _isRunning
                                // stays false, so a later Update retries.
                                context.StartForegroundService(new Intent(context, typeof(LocationTrackingService)));
                            }
                            catch(Exception ex)
                            {
                                Log.Error(ex, "While starting foreground service in Update()");
                            }
                        }
                        else
                        {
                            Log.Warning("Android LocationTrackingService - Location permission not granted, cannot start service");
                        }
                    }
                    else
                    {
                        context.StartService(new Intent(context, typeof(LocationTrackingService)));
                    }
                }

                // Example: if fine location permission is revoked, the text becomes "Location
                // Permission required" and the notification is reposted once; later calls with the
                // same text skip Notify.
                if (_lastNotificationText != _notificationText)
                {
                    notificationManager.Notify(notificationID, Notification);
                    _lastNotificationText = _notificationText;
                }
            }
            else
            {
                if (_isRunning)
                {
                    Log.Info("Android LocationTrackingService - Should not be tracking, stopping service");
                }
                else
                {
                    Log.Debug("Android LocationTrackingService - Should not be tracking, service seems to not be currently running");
                }

                // Reached in both branches, so a stop is requested even when _isRunning is false.
                context.StopService(new Intent(context, typeof(LocationTrackingService)));
            }
        }

        // The service is starting, due to a call to startService()
        [return: GeneratedEnum]
        public override StartCommandResult OnStartCommand(Intent intent, [GeneratedEnum] StartCommandFlags flags, int startId)
        {
            // Marked running first, so an Update that runs meanwhile does not request another
            // start.
            _isRunning = true;
            Log.Debug("Android LocationTrackingService - OnStartCommand() starting...");

            // If no Notification has been built yet, the service is not promoted to the
            // foreground.
            if (Notification != null)
            {
                try
                {
                    // API 30 and above take a foreground service type, which has to be among the
                    // types declared on the service attribute.
                    if ((int)Build.VERSION.SdkInt >= 30)
                    {
#pragma warning disable CA1416 // This call site is reachable on all platforms. 'StartForeground(int, Notification, ForegroundService)' is unsupported on: 'android' 23.0 and later
                        StartForeground(notificationID, Notification, ForegroundService.TypeLocation);
                        StartForeground(notificationID, Notification, ForegroundService.TypeLocation | ForegroundService.TypeDataSync);
#pragma warning restore CA1416 // This call site is reachable on all platforms. 'int.Number' is unsupported on: 'android' 23.0 and later
                    }
                    else
                    {
#pragma warning disable XA0001 // Find issues with Android API usage
                        StartForeground(notificationID, Notification);
#pragma warning restore XA0001 // Find issues with Android API usage
                    }
                    // Records the text now shown so the next Update does not repost an identical
                    // notification.
                    _lastNotificationText = _notificationText;
                }
                catch (Exception ex)
                {
                    Log.Error(ex, "While starting DALSAFEN Android LocationTrackingService");
                }
            }

            // Location updates start here only when MainActivity does not exist; the returned task
            // is not awaited.
            if (_locationService != null && !MainActivity.Exists)
            {
                _locationService.StartAsync();
            }

            // These null checks keep repeated OnStartCommand calls on one instance from
            // registering a second receiver or starting a second loop.
            if (_lsBroadcastReceiver == null)
            {
                _lsBroadcastReceiver = new LocationServicesBroadcastReceiver();
                _lsBroadcastReceiver.LocationModeChanged += LocationModeChanged;
                _lsBroadcastReceiver.StartListening();
            }

            if (_abortUpdateLoop == null)
            {
                _abortUpdateLoop = new CancellationTokenSource();

                // The loop reads _abortUpdateLoop itself, so the cancel in OnDestroy ends it after
                // its current delay.
                Task.Factory.StartNew(UpdateLoop, _abortUpdateLoop.Token, TaskCreationOptions.LongRunning,
                    TaskScheduler.Default);
            }

            Task.Run(LogStatus);

            // Starting background sync is handed to MainActivity each time a start command reaches
            // this point.
            MainActivity.StartBackgroundSync(this);

            try
            {
                Log.Verbose("Acquiring wake lock");
                var wakeLockManager = GetSystemService(PowerService) as PowerManager;
                // A partial wake lock is acquired once per service instance and released in
                // OnDestroy.
                if (_gpsWakelock == null)
                {
                    _gpsWakelock = wakeLockManager.NewWakeLock(WakeLockFlags.Partial, _channelName);
                    _gpsWakelock.Acquire();
                }
                Log.Verbose("Wake lock acquired");
            }
            catch(Exception ex)
            {
                Log.Error(ex, null);
            }

            Log.Debug("Android LocationTrackingService - OnStartCommand() completing");
            return base.OnStartCommand(intent, flags, startId);
        }

        /// <summary>
        /// Raised by the receiver on location mode or permission changes; rerunning Update makes
        /// the notification text and service state follow the new setting.
        /// </summary>
        private void LocationModeChanged(object sender, EventArgs e)
        {
            Log.Debug("Android LocationTrackingService - Location Services mode changed");
            Task.Run(LogStatus);
            Update(this);
        }

        public override void OnDestroy()
        {
            try
            {
                Log.Debug("Android LocationTrackingService - OnDestroy()");

                // base.OnDestroy runs first, and the cleanup below still follows; any exception is
                // only logged.
                base.OnDestroy();

                if (_lsBroadcastReceiver != null)
                {
                    _lsBroadcastReceiver.LocationModeChanged -= LocationModeChanged;
                    _lsBroadcastReceiver.StopListening();
                    _lsBroadcastReceiver = null;
                }

                _abortUpdateLoop?.Cancel();
                _isRunning = false;

                // Releases the lock taken in OnStartCommand, if one was taken.
                _gpsWakelock?.Release();

                Task.Run(LogStatus);
            }
            catch(Exception ex)
            {
                Android.Util.Log.Warn("ITF - LocationTrackingService", ex.ToString());
                Log.Warning(ex, null);
            }
        }

        public override IBinder OnBind(Intent intent)
        {
            Log.Warning("Android LocationTrackingService - OnBind() called unexpectedly");
            // We don't provide binding, so return null
            return null;
        }

        public override void OnLowMemory()
        {
            Log.Warning("Android LocationTrackingService - OnLowMemory()");
            base.OnLowMemory();
        }

        public override void OnRebind(Intent intent)
        {
            Log.Warning("Android LocationTrackingService - OnRebind()");
            base.OnRebind(intent);
        }

        public override void OnTaskRemoved(Intent rootIntent)
        {
            Log.Warning("Android LocationTrackingService - OnTaskRemoved()");
            base.OnTaskRemoved(rootIntent);
        }

        public override void OnTrimMemory([GeneratedEnum] TrimMemory level)
        {
            Log.Warning("Android LocationTrackingService - OnTrimMemory()");
            base.OnTrimMemory(level);
        }

        public override bool OnUnbind(Intent intent)
        {
            Log.Warning("Android LocationTrackingService - OnUnbind()");
            var result = base.OnUnbind(intent);
            return result;
        }

        /// <summary>
        /// Logs one line that sums up the permission level, the location services state and whether
        /// tracking is wanted. Example: with when-in-use permission, services on and tracking
        /// wanted, it logs "Location permission: While In Use | Location services: Enabled | Module
        /// should be tracking: True".
        /// </summary>
        private async void LogStatus()
        {
            var locationAlwaysPermissionStatus = await Permissions.CheckStatusAsync<Permissions.LocationAlways>();
            bool locationAlwaysPermission = locationAlwaysPermissionStatus == PermissionStatus.Granted;

            var locationPermissionStatus = await Permissions.CheckStatusAsync<Permissions.LocationWhenInUse>();
            bool hasLocationPermission = locationPermissionStatus == PermissionStatus.Granted;
            bool hasLocationService = _lsBroadcastReceiver?.LocationServiceIsAvailable ?? false;
            bool moduleShouldBeTracking = (_locationTrackingManagerService?.IsTrackingLocation ?? false);

            string msg = "Android LocationTrackingService - Location permission: ";
            if (locationAlwaysPermission)
                msg += "Always";
            else if (hasLocationPermission)
                msg += "While In Use";
            else
                msg += "Unavailable";

            msg += " | Location services: ";
            // With no location permission, and since the receiver reports it cannot detect
            // services without one, the state is logged as Inaccessible rather than Disabled.
            if ((_lsBroadcastReceiver?.CanDetectLocationServiceWithoutPermission ?? false) ||
                locationAlwaysPermission || hasLocationPermission)
            {
                msg += hasLocationService ? "Enabled" : "Disabled";
            }
            else
            {
                msg += "Inaccessible";
            }

            msg += $" | Module should be tracking: {moduleShouldBeTracking}";

            Log.Info(msg);
        }

        /// <summary>
        /// Example: if OnDestroy cancels during a delay, the loop still calls Update once more
        /// before the next check ends it.
        /// </summary>
        private async void UpdateLoop()
        {
            // Android (as of 9) sometimes gets into a loop where it calls OnStartCommand repeatedly.
            // The loop runs more than 30 times per second for an unknown period before moving on.
            // This sometimes occurs when configuration changes, then can occur for an extended period
            // after the service is stopped. We can't rely on Update being called to check status.

            while (!_abortUpdateLoop.IsCancellationRequested)
            {
                await Task.Delay(30000);
                Update(Application.Context);
            }
        }

        /// <summary>
        /// Creates the channel and builder on the first call only. On every call it refreshes the
        /// text, icon and tap intent and stores a newly built Notification.
        /// </summary>
        private static void UpdateNotification()
        {
            var context = Application.Context;
            var notificationIntent = new Intent(context, typeof(MainActivity));
            // Tapping the notification opens MainActivity. UpdateCurrent refreshes an existing
            // pending intent, and apps targeting API 31 or above must give a mutability flag such
            // as Immutable.
            var pendingIntent = PendingIntent.GetActivity(context, 0, notificationIntent, PendingIntentFlags.UpdateCurrent | PendingIntentFlags.Immutable);

            if (_notificationBuilder == null)
            {
                if ((int)Build.VERSION.SdkInt >= 26)
                {
                    var notificationManager = context.GetSystemService(NotificationService) as NotificationManager;
                    // Created only when absent; low importance keeps the ongoing notification
                    // silent.
                    if (notificationManager.GetNotificationChannel(_channelID) == null)
                    {
                        var channel = new NotificationChannel(_channelID, _channelName, NotificationImportance.Low);

                        notificationManager.CreateNotificationChannel(channel);
                    }

                    _notificationBuilder = new Notification.Builder(context, _channelID);
                }
                else
                {
                    _notificationBuilder = new Notification.Builder(context);
                }
            }

            _notificationText = GetNotificationText();

            // SetOnlyAlertOnce keeps reposts from alerting again, and BigTextStyle lets the longer
            // messages show in full.
            _notificationBuilder
                .SetContentTitle("In The Field")
                .SetContentText(_notificationText)
                .SetSmallIcon(Resource.Mipmap.ic_launcher)
                .SetContentIntent(pendingIntent)
                .SetOnlyAlertOnce(true)
                .SetLocalOnly(true)
                .SetStyle(new Notification.BigTextStyle().BigText(_notificationText));

            Notification = _notificationBuilder.Build();
        }

        /// <summary>
        /// Fine location permission is checked first, so a missing permission takes priority over
        /// disabled location services; otherwise the default tracking message stands.
        /// </summary>
        private static string GetNotificationText()
        {
            var text = "In The Field is tracking your location";
            if(Application.Context.CheckSelfPermission(global::Android.Manifest.Permission.AccessFineLocation) != Permission.Granted)
            {
                text = "Location Permission required";
            }
            else if(!CrossGeolocator.IsSupported || !CrossGeolocator.Current.IsGeolocationAvailable || !CrossGeolocator.Current.IsGeolocationEnabled)
            {
                text = "Your location is unavailable - Please enable location services";
            }
            return text;
        }
    }
}
