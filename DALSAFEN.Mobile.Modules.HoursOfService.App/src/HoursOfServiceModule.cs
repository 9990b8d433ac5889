/*
 * Registers the hours-of-service module with the app's module framework. Init pulls services from
 * the dependency container, links them to each other, hands the rules and vehicle services to
 * static UI helpers and starts their change listeners. Several services go into static fields so
 * that static members and property getters can reach them after Init. Before Init,
 * ShouldTrackLocation reads false and RequestRequiredPermissions does nothing. A static event lets
 * any caller of SkipNextHosLogout set a flag on the driver log service that Init captured.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using DALSAFEN.Mobile.Modules.HoursOfService.App.States;
using DALSAFEN.Mobile.Modules.HoursOfService.Common.Services;
using DALSAFEN.Shared.Mobile.Framework.Common.DependencyInjector;
using DALSAFEN.Shared.Mobile.Framework.Common.Models;
using DALSAFEN.Shared.Mobile.Framework.Common.Services;
using DALSAFEN.Shared.Mobile.Framework.Models;
using Xamarin.Forms;

namespace DALSAFEN.Mobile.Modules.HoursOfService.App
{
    public class HoursOfServiceModule : IModule, IShouldTrackLocation
    {
        private readonly IDriverContextService _driverContextService;
        /// <summary>
        /// Static so that the static SkipNextHosLogout can reach the driver log service, which
        /// exists only as a local inside Init. Each Init call adds one more handler.
        /// </summary>
        private static event Action SignalSkipNextHosLogout;
        public string DisplayName => Strings.Module_Title;
        public string ScopeName => "hos:module";
        /// <summary>
        /// Opens the main hours-of-service state only when a current motor carrier is set. A null
        /// driver context service or a null carrier leads to carrier selection instead.
        /// </summary>
        public Type DefaultState => _driverContextService?.CurrentMotorCarrier != null ? typeof(HoursOfServiceState) : typeof(SelectMotorCarrierState);
        public double Sequence => 120;
        public string UnauthorizedMessage => Strings.Module_UnauthorizedMessage;
        public string MarketingUrl => "https://info.example/l/hours-of-service";

        public ImageSource Image => ImageSource.FromResource("DALSAFEN.Mobile.Modules.HoursOfService.App.hoursofservice.png", this.GetType().Assembly);

        /// <summary>
        /// Null propagation plus the fallback make this false until Init has stored the security
        /// accessor, and false whenever the accessor reports no active session.
        /// </summary>
        public bool ShouldTrackLocation => _securityContextAccessor?.IsActiveSession() ?? false;
        public event Action<bool> ShouldTrackLocationChanged;

        private static ILocationPermissionsManager _locationPermissionsManager;
        private static IHOSRequestsNotificationService _crossModuleNotificationService;
        private static IInspectionService _inspectionService;
        private static DALSAFEN.Shared.Mobile.Framework.Security.ISecurityContextAccessor _securityContextAccessor;
        private static ICertificationService _certificationService;
        private static IDriverLogEntrySyncService _driverLogEntrySyncService;

        public HoursOfServiceModule(IDriverContextService driverContextService)
        {
            _driverContextService = driverContextService;
        }

        /// <summary>
        /// Every looked-up service is null-checked before use, so a missing registration only skips
        /// the steps that need it. The method does all its work synchronously and returns an
        /// already completed task.
        /// </summary>
        public Task Init(IDependencyContainer container)
        {
            var driverLogService = container.GetInstance<IDriverLogService>();
            var coDriverLogService = container.GetInstance<ICoDriverLogService>();
            var driverContextService = container.GetInstance<IDriverContextService>();
            var vehicleContextService = container.GetInstance<IVehicleContextService>();
            var vehicleHistoryService = container.GetInstance<IVehicleHistoryService>();
            var driversLicenseService = container.GetInstance<IDriversLicenseService>();
            var dutyStatusMonitoringService = container.GetInstance<IDutyStatusMonitoringService>();
            var hosRulesService = container.GetInstance<IHosRulesService>();
            var dutyExceptionSyncService = container.GetInstance<IDutyExceptionSyncService>();
            var motorCarrierListService = container.GetInstance<IMotorCarrierListService>();
            var loggingExemptionViolationService = container.GetInstance<ILoggingExemptionViolationService>();
            var driveTimeSyncService = container.GetInstance<IDriveTimeSyncService>();
            var vehicleScanner = container.GetInstance<IVehicleScanner>();
            var pendingLoggingExemptionService = container.GetInstance<IPendingLoggingExemptionService>();
            _locationPermissionsManager = container.GetInstance<ILocationPermissionsManager>();
            _crossModuleNotificationService = container.GetInstance<IHOSRequestsNotificationService>();
            _inspectionService = container.GetInstance<IInspectionService>();
            _securityContextAccessor = container.GetInstance<DALSAFEN.Shared.Mobile.Framework.Security.ISecurityContextAccessor>();
            _certificationService = container.GetInstance<ICertificationService>();
            _driverLogEntrySyncService = container.GetInstance<IDriverLogEntrySyncService>();

            // The lambda captures this Init call's driverLogService, so raising the event sets
            // SkipNextLogout on that instance.
            HoursOfServiceModule.SignalSkipNextHosLogout += () =>
            {
                driverLogService.SkipNextLogout = true;
            };

            vehicleHistoryService?.StartRecordingVehicleContextChanges();
            // These static setters give the converters and controls the same rules service that
            // the module resolved.
            DALSAFEN.Mobile.Modules.HoursOfService.App.ValueConverters.RuleSetTimeZoneConverter.RulesService = hosRulesService;
            DALSAFEN.Mobile.Modules.HoursOfService.App.Controls.HOSDateControl.RulesService = hosRulesService;
            DALSAFEN.Mobile.Modules.HoursOfService.App.Controls.HOSGraphControl.RulesService = hosRulesService;
            DALSAFEN.Mobile.Modules.HoursOfService.App.Views.HOS_TitleView.VehicleContext = vehicleContextService;

            // The license service is attached only when both services resolved; otherwise the
            // driver context keeps whatever it had.
            if (driverContextService != null && driversLicenseService != null)
            {
                driverContextService.DriversLicenseService = driversLicenseService;
            }

            // The driver log service is initialised and given its pending exemption service before
            // it is passed to duty status monitoring below.
            driverLogService?.Init();
            coDriverLogService?.Init();
            if (driverLogService != null)
            {
                driverLogService.PendingLoggingExemptionService = container.GetInstance<IPendingLoggingExemptionService>();
            }
            dutyStatusMonitoringService?.StartMonitoring(driverLogService);
            _driverLogEntrySyncService?.StartListeningForChanges();
            dutyExceptionSyncService?.StartListeningForChanges();
            dutyExceptionSyncService?.StartListeningForLogin();
            motorCarrierListService?.StartListeningForChanges();
            loggingExemptionViolationService?.StartListeningForChanges();
            driveTimeSyncService?.StartListeningForChanges();
            _certificationService?.StartListeningForChanges();
            pendingLoggingExemptionService?.StartListeningForChanges();
            _crossModuleNotificationService?.Init();
            _inspectionService?.Init();
            // The connection loop's task is not awaited here, so Init returns while the loop keeps
            // running.
            vehicleContextService?.StartAutoConnectionLoopAsync(vehicleScanner);
            vehicleContextService?.SetDutyStatusMonitoringService(dutyStatusMonitoringService);
            // The duty day service is fetched inline, and the null-conditional call skips linking
            // when it is not registered.
            container.GetInstance<IDutyDayService>()?.SetDriverLogEntrySyncService(_driverLogEntrySyncService);

            return Task.CompletedTask;
        }

        public IEnumerable<MenuItem> GetSubMenuItems() => Enumerable.Empty<MenuItem>();

        public Task OnEntering()
        {
            return Task.CompletedTask;
        }

        public Task OnExiting()
        {
            return Task.CompletedTask;
        }

        public async Task RequestRequiredPermissions()
        {
            // When Init has not set the manager yet, no permission is requested and the task
            // completes at once.
            if (_locationPermissionsManager != null)
            {
                var hasPermission = await  _locationPermissionsManager.CheckLocationPermissionStatusAsync();
                // Each pass requests permission and then checks again. The task completes only
                // once the check reports permission granted.
                while (!hasPermission)
                {
                    await _locationPermissionsManager.RequestLocationPermissionAsNeeded();
                    hasPermission = await _locationPermissionsManager.CheckLocationPermissionStatusAsync();
                }
                
            }
        }

        /// <summary>
        /// Raises the static event. With no subscriber, because Init has not run, the
        /// null-conditional invoke does nothing.
        /// </summary>
        public static void SkipNextHosLogout()
        {
            SignalSkipNextHosLogout?.Invoke();
        }
    }
}
