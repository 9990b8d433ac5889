/*
 * Records co-driver changes in the hours-of-service log by reusing the base driver log service,
 * with its driver pointed at the current co-driver. Init hooks two events from the driver context
 * service. The before-change event records a removal while the outgoing co-driver is still
 * current, and the after-change event records an addition once the new one is set. The service
 * also reports the co-driver's latest duty status from the past seven days of events.
 */
using System.Linq;
using System.Threading.Tasks;
using AutoMapper;
using DALSAFEN.Mobile.Modules.HoursOfService.Common.Models;
using DALSAFEN.Mobile.Modules.HoursOfService.Common.Services;
using DALSAFEN.Shared.HoursOfService.Common.Enums;
using DALSAFEN.Shared.HoursOfService.Common.Services;
using DALSAFEN.Shared.Mobile.Framework.Common.DependencyInjector;
using DALSAFEN.Shared.Mobile.Framework.Common.Services;
using DALSAFEN.Shared.Mobile.Framework.Services;

namespace DALSAFEN.Mobile.Modules.HoursOfService.Business.Services
{
    internal class CoDriverLogService : BaseDriverLogService, ICoDriverLogService
    {
        private readonly IDriverContextService _driverContextService;
        /// <summary>
        /// The base class writes its log entries against this driver, so every record this service
        /// makes belongs to the current co-driver (the removal to the outgoing one), or to nobody when none is set.
        /// </summary>
        protected override IDriver Driver => _driverContextService?.CurrentCoDriver;

        public CoDriverLogService(
            IDriverContextService driverContextService, 
            IVehicleGatewayDataService vehicleGatewayDataService, 
            IHosRulesService hosRulesService, 
            IVehicleHistoryService vehicleHistoryService, 
            IHosCalculationService hosCalculationService, 
            IDutyExceptionDefinitionService exceptionDefinitionService, 
            IDutyExceptionHistoryService dutyExceptionHistoryService, 
            IMapper mapper, 
            ICommandQueryRunner runner, 
            ISequenceNumberService sequenceNumberService, 
            ILocationDescriptionService locationDescriptionService, 
            IAppInfoService appInfoService,
            IVehicleContextService vehicleContextService,
            IXamarinEssentialsGeolocationService geolocationService,
            ILocationPermissionsManager locationPermissionsManager)
            : base(vehicleGatewayDataService, hosRulesService, vehicleHistoryService, hosCalculationService, exceptionDefinitionService, dutyExceptionHistoryService, driverContextService, mapper, runner, sequenceNumberService, locationDescriptionService, appInfoService, vehicleContextService, geolocationService, locationPermissionsManager)
        {
            _driverContextService = driverContextService;
        }


        public void Init()
        {
            // Must run before any manual co-driver change is to be logged. Each call adds another
            // pair of subscriptions, so a second call would record every change twice.
            _driverContextService.UserManuallyChangingCoDriver += UserManuallyChangingCoDriver;
            _driverContextService.UserManuallyChangedCoDriver += UserManuallyChangedCoDriver;
        }

        public async Task<HosOperatorDutyStatus> GetOperatorDutyStatusAsync()
        {
            // Takes the events from seven days ago up to now and returns the status of the one
            // that occurred last. With no events, or a null list, it returns the enum's default
            // value.
            var events = await GetDriverDutyStatusEventsAsync(
                System.DateTimeOffset.UtcNow.AddDays(-7), System.DateTimeOffset.UtcNow);
            return events?.OrderBy(x => x.EventOccurredOn)?.LastOrDefault()?.Status ?? default(HosOperatorDutyStatus);
        }


        /// <summary>
        /// This fires before the co-driver is replaced, and only for manual changes. The outgoing
        /// co-driver, still current here, is handed to the record, which is stored after it is replaced.
        /// </summary>
        private async void UserManuallyChangingCoDriver(object sender, DALSAFEN.Mobile.Modules.HoursOfService.Common.Models.IDriver coDriver)
        {
            // A non-null value means a swap to another co-driver, which records no removal here;
            // only clearing the co-driver does.
            if (coDriver == null)
            {
                await RecordCoDriverRemoved(Driver);
            }
        }

        private async void UserManuallyChangedCoDriver(object sender, DALSAFEN.Mobile.Modules.HoursOfService.Common.Models.IDriver coDriver)
        {
            // This runs after CurrentCoDriver is set, so Driver is now the new co-driver. The
            // primary driver from the context service is the value passed to the record.
            if (coDriver != null)
            {
                await RecordCoDriverAdded(_driverContextService.CurrentDriver);
            }
        }
    }
}
