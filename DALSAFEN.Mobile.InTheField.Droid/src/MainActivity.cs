using System.Linq;
using Android.App;
using Android.App.Job;
using Android.Content;
using Android.Content.PM;
using Android.OS;
using Android.Provider;
using Plugin.CurrentActivity;
using Rg.Plugins.Popup.Services;
using DALSAFEN.Mobile.InTheField.Droid.JobServices;
using DALSAFEN.Mobile.InTheField.Droid.Services;
using DALSAFEN.Shared.Mobile.Framework.Common.MessageHandler;
using DALSAFEN.Shared.Mobile.Framework.Common.Services;
using DALSAFEN.Shared.Mobile.Framework.Common.Services.Background;
using DALSAFEN.Shared.Mobile.Framework.Services;
using Xamarin.Forms.Platform.Android;

namespace DALSAFEN.Mobile.InTheField.Droid
{
    [Activity(Label = "In The Field", Icon = "@mipmap/ic_launcher", MainLauncher = true,
        ConfigurationChanges = ConfigChanges.ScreenSize | ConfigChanges.Orientation | ConfigChanges.UiMode | ConfigChanges.ScreenLayout | ConfigChanges.SmallestScreenSize)]
    public class MainActivity : FormsAppCompatActivity, IBackgroundServiceHolder
    {
        /// <summary>
        /// True while the activity is alive; without it the location tracking service starts the
        /// location source itself.
        /// </summary>
        public static bool Exists { get; private set; }

        private static JobInfo _backgroundSyncJob;
        private AndroidRotationLockObserver _rotationLockObserver;

        /// <summary>
        /// Schedules the periodic data-sync job, cancelling the one this process scheduled before.
        /// </summary>
        public static void StartBackgroundSync(Context context)
        {
            var jobScheduler = new AndroidJobScheduler((JobScheduler)context.GetSystemService(JobSchedulerService));
            jobScheduler.CancelJob(_backgroundSyncJob, "rescheduling");
            _backgroundSyncJob = jobScheduler.ScheduleJobForComponent(context.GetComponentNameForJobService<DataSyncJobService>());
        }

        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            Exists = true;

            Xamarin.Essentials.Platform.Init(this, savedInstanceState);
            Rg.Plugins.Popup.Popup.Init(this);
            CrossCurrentActivity.Current.Init(this, savedInstanceState);
            Xamarin.Forms.Forms.SetFlags("AppTheme_Experimental");
            Xamarin.Forms.Forms.Init(this, savedInstanceState);

            var app = new App.App();
            app.SetBackgroundHolder(this);
            LoadApplication(app);

            _rotationLockObserver = new AndroidRotationLockObserver();
            ContentResolver.RegisterContentObserver(Settings.System.GetUriFor(Settings.System.AccelerometerRotation), false, _rotationLockObserver);

            StartBackgroundSync(this);
        }

        protected override void OnDestroy()
        {
            ContentResolver.UnregisterContentObserver(_rotationLockObserver);
            Exists = false;
            base.OnDestroy();
        }

        public void Init(object service)
        {
            switch (service)
            {
                case ILocationSourceService locationSourceService:
                    LocationTrackingService.LocationSourceService = locationSourceService;
                    locationSourceService.StartAsync();
                    break;
                case ILocationTrackingManagerService locationTrackingManagerService:
                    LocationTrackingService.SetLocationTrackingManagerService(locationTrackingManagerService);
                    break;
                case IDataSyncCoordinator dataSyncCoordinator:
                    DataSyncJobService.Init(dataSyncCoordinator);
                    dataSyncCoordinator.StartAsync();
                    break;
                case IMessageDispatcher messageDispatcher:
                    FirebasePushMessagingService.MessageDispatcher = messageDispatcher;
                    break;
            }
        }

        public void EnterBackgroundMode() { }

        public void EnterForegroundMode() { }

        public override void OnRequestPermissionsResult(int requestCode, string[] permissions, Permission[] grantResults)
        {
            Xamarin.Essentials.Platform.OnRequestPermissionsResult(requestCode, permissions, grantResults);
            LocationServicesBroadcastReceiver.OnPermissionsChanged();
            base.OnRequestPermissionsResult(requestCode, permissions, grantResults);
        }

        protected override void OnActivityResult(int requestCode, Result resultCode, Intent data)
        {
            base.OnActivityResult(requestCode, resultCode, data);
            AndroidBluetoothAdapterService.HandleResult(requestCode);
        }

        /// <summary>
        /// A popup on top gets the back press first and closes unless it handles it.
        /// </summary>
        public override void OnBackPressed()
        {
            var popup = PopupNavigation.Instance.PopupStack.LastOrDefault();
            if (popup == null)
            {
                base.OnBackPressed();
            }
            else if (!popup.SendBackButtonPressed())
            {
                PopupNavigation.Instance.PopAsync();
            }
        }
    }
}
