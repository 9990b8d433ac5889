/*
 * Restarts the app's background work after the device boots. The receiver reacts to normal, locked
 * (direct boot) and quick boot intents, and initialises Xamarin.Forms and the popup plugin if
 * needed. It then builds an App instance, registers itself as that app's background holder and
 * updates the location tracking service. Init receives services and routes each by type to the
 * location tracking service or the data sync job service.
 */
using Android.App;
using Android.Content;
using Android.OS;
using DALSAFEN.Shared.Mobile.Framework.Services;
using DALSAFEN.Mobile.InTheField.Droid.JobServices;
using DALSAFEN.Shared.Mobile.Framework.Common.Services.Background;
using DALSAFEN.Shared.Mobile.Framework.Common.Services;
using Xamarin.Essentials;
using Xamarin.Forms;
using DALSAFEN.Mobile.InTheField.App;
using Application = Android.App.Application;

namespace DALSAFEN.Mobile.InTheField.Droid.Services
{
    [BroadcastReceiver(Enabled = true,
        Exported = true,
        DirectBootAware = true)]
    [IntentFilter(new[] { Intent.ActionBootCompleted, Intent.ActionLockedBootCompleted, Intent.ActionQuickbootPoweron, "com.htc.intent.action.QUICKBOOT_POWERON" })]
    public class AndroidRebootBroadcastReceiver : BroadcastReceiver, IBackgroundServiceHolder
    {
        const string TAG = "ITF - Boot Up";

        public void EnterBackgroundMode() { }

        public void EnterForegroundMode() { }

        // The type checks run in order and each match returns, so an object implementing several
        // interfaces is used only for the first match; a sync coordinator is handed to
        // DataSyncJobService and then started without awaiting.
        public void Init(object service)
        {
            if (service is ILocationSourceService locationSourceService)
            {
                LocationTrackingService.LocationSourceService = locationSourceService;
                return;
            }

            if (service is ILocationTrackingManagerService locationTrackingManagerService)
            {
                LocationTrackingService.SetLocationTrackingManagerService(locationTrackingManagerService);
                return;
            }

            if (service is IDataSyncCoordinator syncCoordinator)
            {
                Android.Util.Log.Info(TAG, $"Sync Coordinator was provided");
                DataSyncJobService.Init(syncCoordinator);
                syncCoordinator?.StartAsync();
            }
        }

        public override void OnReceive(Context context, Intent intent)
        {
            Android.Util.Log.Info(TAG, $"Detected boot up");
            
            // Forms is initialised here only if nothing else in the process did, because a boot
            // broadcast can arrive before any activity has started.
            if (!Forms.IsInitialized)
            {
                Forms.SetFlags("AppTheme_Experimental");
                Forms.Init(context, null);
                Rg.Plugins.Popup.Popup.Init(context);
            }

            // Accept only server certificates that validate without any policy errors
            System.Net.ServicePointManager.ServerCertificateValidationCallback += (sender, certificate, chain, sslPolicyErrors) =>
                sslPolicyErrors == System.Net.Security.SslPolicyErrors.None;

            var app = new DALSAFEN.Mobile.InTheField.App.App();
            app.SetBackgroundHolder(this);

            Log.Info("Detected device boot up");

            DALSAFEN.Mobile.InTheField.Droid.JobServices.LocationTrackingService.Update(context);

            Android.Util.Log.Info(TAG, $"Finished handling device boot up");
        }
    }
}
