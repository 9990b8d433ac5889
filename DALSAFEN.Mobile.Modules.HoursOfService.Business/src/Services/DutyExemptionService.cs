/*
 * Manages a driver's hours-of-service duty exemptions: which ones can be claimed under the current
 * rule set, claiming one, ending the open one, and listing claims that overlap a time window.
 * Claiming and disengaging both turn the exemption's drive-time and on-duty-time omission flags
 * into an operator duty status, which is passed to the monitoring service. Availability and
 * disengagement look only at the last shift of the current log cycle. An exemption there with no
 * end timestamp counts as still active.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using DALSAFEN.Mobile.Modules.HoursOfService.Common.Models;
using DALSAFEN.Mobile.Modules.HoursOfService.Common.Services;
using DALSAFEN.Shared.HoursOfService.Common.Enums;
using DALSAFEN.Shared.HoursOfService.Common.Models;
using DALSAFEN.Shared.HoursOfService.Common.Services;
using DALSAFEN.Shared.Mobile.Framework.Services;

namespace DALSAFEN.Mobile.Modules.HoursOfService.Business.Services
{
    internal class DutyExemptionService : IDutyExemptionService
    {
        private readonly IHosRulesService _hosRulesService;
        private readonly IDriverLogService _driverLogService;
        private readonly IVehicleContextService _vehicleContextService;
        private readonly IVehicleGatewayDataService _vehicleGatewayDataService;
        private readonly IDutyStatusMonitoringService _dutyStatusMonitoringService;
        private readonly IDutyExceptionDefinitionService _dutyExceptionDefinitionService;

        public DutyExemptionService(
            IHosRulesService rulesService,
            IDriverLogService driverLogService,
            IVehicleContextService vehicleContextService,
            IVehicleGatewayDataService vehicleGatewayDataService,
            IDutyStatusMonitoringService dutyStatusMonitoringService,
            IDutyExceptionDefinitionService dutyExceptionDefinitionService)
        {
            _hosRulesService = rulesService;
            _driverLogService = driverLogService;
            _vehicleContextService = vehicleContextService;
            _vehicleGatewayDataService = vehicleGatewayDataService;
            _dutyExceptionDefinitionService = dutyExceptionDefinitionService;
            _dutyStatusMonitoringService = dutyStatusMonitoringService;
        }

        /// <summary>
        /// Maps an exemption type, as an int, to a check on the rule set, and a null rule set gives
        /// false. The indexer lookup in GetAvailableClaimsAsync throws KeyNotFoundException for a
        /// type with no entry, so every type the definition service returns needs an entry here.
        /// </summary>
        private static readonly Dictionary<int, Func<IHosRuleSet,bool>> _exceptionRuleMapping
            = new Dictionary<int, Func<IHosRuleSet, bool>>
            {
                {
                    (int) HosDutyExemption.PersonalConveyance,
                    rules => rules?.AllowPersonalConveyance ?? false
                },
                {
                    (int) HosDutyExemption.YardMove,
                    rules => rules?.AllowYardMove ?? false
                },
            };

        public async Task ClaimAsync(IHosDutyExemption exemptionClaim, string comment)
        {
            var newStatus = GetAssociatedDutyStatus(exemptionClaim);
            // A null status means the operator status is left unchanged, but the claim is still
            // recorded with that null status.
            if (newStatus.HasValue)
            {
                _dutyStatusMonitoringService.TrySetOperatorStatus(newStatus.Value);
            }

            await _driverLogService.RecordExemptionChange(
                exemptionClaim.ExemptionType,
                comment,
                newStatus);

            Log.Info($"User claimed exemption: {exemptionClaim.DisplayName}");
        }

        public async Task DisengageExemptionAsync(IHosDutyExemption exemption)
        {
            var currentCycle = await _driverLogService.GetCurrentDriverLogCycleAsync();
            // Any null in the chain counts as no open exemption. If nothing is open, the call
            // neither records anything nor changes the status.
            if (currentCycle?.Shifts?.LastOrDefault()?.DutyExemptions?.Any(ex => !ex.EndTimestampUtc.HasValue) ?? false)
            {
                await _driverLogService.RecordLastExemptionCleared();

                // Only an exemption that omits both drive and on-duty time, the kind
                // GetAssociatedDutyStatus maps to OffDuty, changes status on exit. Other
                // exemptions leave the status as it is.
                if (exemption.OmittedFromDriveTime && exemption.OmittedFromOnDutyTime)
                {
                    var statusToSet = HosOperatorDutyStatus.OffDuty;
                    if (_vehicleContextService.CurrentVehicle is IConnectedMotorCarrierVehicle vehicle)
                    {
                        var lastEngineReading = _vehicleGatewayDataService.GetLastKnownEngineReading(vehicle.Id);
                        // Driving is chosen only for a positive speed read less than five minutes
                        // ago. A reading of speed 30 taken six minutes ago still leaves OffDuty,
                        // as does a vehicle that is not IConnectedMotorCarrierVehicle.
                        if (lastEngineReading.Speed > 0 && DateTimeOffset.UtcNow - lastEngineReading.Timestamp < TimeSpan.FromMinutes(5))
                        {
                            statusToSet = HosOperatorDutyStatus.Driving;
                        }
                    }

                    _dutyStatusMonitoringService.TrySetOperatorStatus(statusToSet);
                }
            }
        }

        public async Task<IEnumerable<IHosDutyExemption>> GetAvailableClaimsAsync()
        {
            var rules = _hosRulesService.GetCurrentRuleSet();
            var knownDutyExemptions = _dutyExceptionDefinitionService.GetAllDefinedDutyExemptionTypes();
            var currentCycle = await _driverLogService.GetCurrentDriverLogCycleAsync();

            var availableClaims = new List<IHosDutyExemption>();
            var currentExemptions = currentCycle?.Shifts?.LastOrDefault()?.DutyExemptions;
            // Claims are offered only when the last shift has no open exemption. Otherwise the
            // empty list is returned.
            if (currentExemptions == null ||
                !currentExemptions.Any() ||
                currentExemptions.All(ex => ex.EndTimestampUtc.HasValue))
            {
                foreach (var potentialExemption in knownDutyExemptions)
                {
                    if (_exceptionRuleMapping[(int) potentialExemption.ExemptionType].Invoke(rules))
                        availableClaims.Add(potentialExemption);
                }
            }
            return availableClaims;
        }

        public async Task<IEnumerable<IShiftDutyExemption>> GetClaimedExemptionsAsync(
            DateTimeOffset? start = null, 
            DateTimeOffset? end = null)
        {
            // Keeps exemptions that overlap the window: they started at or before end, and are
            // either still open or ended at or after start. A missing bound means no limit. With
            // start 10:00 and end 12:00, an exemption from 09:00 to 10:30 is kept and one ending
            // at 09:59 is not. The result is null if the log returns no cycles.
            return (await _driverLogService.GetDriverLogCyclesAsync())
                ?.SelectMany(c => c.Shifts)
                ?.Where(shift => shift.DutyExemptions != null)
                ?.SelectMany(shift => shift.DutyExemptions)
                ?.Where(ex => ex.StartTimestampUtc <= (end ?? DateTimeOffset.MaxValue) &&
                             (!ex.EndTimestampUtc.HasValue || ex.EndTimestampUtc >= (start ?? DateTimeOffset.MinValue)))
                ?.ToList();
        }

        /// <summary>
        /// Drive-time-only omission gives OnDuty, and omission of both gives OffDuty. Any other
        /// combination, or a null exemption, gives null.
        /// </summary>
        public HosOperatorDutyStatus? GetAssociatedDutyStatus(IHosDutyExemption exemption)
        {
            HosOperatorDutyStatus? newStatus = null;

            if (exemption != null)
            {
                if (exemption.OmittedFromDriveTime && !exemption.OmittedFromOnDutyTime)
                {
                    newStatus = HosOperatorDutyStatus.OnDuty;
                }
                else if (exemption.OmittedFromDriveTime && exemption.OmittedFromOnDutyTime)
                {
                    newStatus = HosOperatorDutyStatus.OffDuty;
                }
            }

            return newStatus;
        }
    }
}
