/*
 * Claims unassigned drive time for the driver and fetches a vehicle's unassigned operation
 * records. A claim first records the records locally through the driver log service, and its
 * callback sends the online claim command only when validation passes. A successful claim then
 * recalculates violation messages. Fetching asks the server for records within the active rule
 * set's week, fills in missing affected log dates, and saves them locally. It always answers from
 * the local store.
 */
using System.Threading.Tasks;
using DALSAFEN.Mobile.Modules.HoursOfService.Business.Services;
using DALSAFEN.Mobile.Modules.HoursOfService.Common.Commands;
using DALSAFEN.Mobile.Modules.HoursOfService.Common.Models;
using DALSAFEN.Mobile.Modules.HoursOfService.Common.Queries;
using DALSAFEN.Mobile.Modules.HoursOfService.Common.Services;
using DALSAFEN.Shared.Mobile.Framework.Common.Commands;
using DALSAFEN.Shared.Mobile.Framework.Common.DependencyInjector;
using DALSAFEN.Shared.Mobile.Framework.Common.Models;
using DALSAFEN.Shared.Mobile.Framework.Common.Queries;
using DALSAFEN.Shared.Mobile.Framework.Services;
using DALSAFEN.Shared.XamarinForms.MVVM;
using System;
using System.Linq;
using System.Collections.Generic;

namespace DALSAFEN.Mobile.Modules.HoursOfService.Business.Services
{
    class UnassignedDriveTimeService : IUnassignedDriveTimeService
    {
        private readonly IVehicleContextService _vehicleContextService;
        private readonly ICommandQueryRunner _runner;
        private readonly DALSAFEN.Mobile.Modules.HoursOfService.Common.Services.IDriverLogService _driverLogService;
        private readonly DALSAFEN.Mobile.Modules.HoursOfService.Common.Services.IHosRulesService _hosRulesService;
        private readonly DALSAFEN.Mobile.Modules.HoursOfService.Common.Services.IViolationsService _violationsService;

        public UnassignedDriveTimeService(IVehicleContextService vehicleContextService, ICommandQueryRunner runner, DALSAFEN.Mobile.Modules.HoursOfService.Common.Services.IDriverLogService driverLogService, DALSAFEN.Mobile.Modules.HoursOfService.Common.Services.IHosRulesService hosRulesService, DALSAFEN.Mobile.Modules.HoursOfService.Common.Services.IViolationsService violationsService)
        {
            _vehicleContextService = vehicleContextService;
            _runner = runner;
            _driverLogService = driverLogService;
            _hosRulesService = hosRulesService;
            _violationsService = violationsService;
        }

        /// <summary>
        /// The callback writes commandResult and hadConflicts, so they are read only after
        /// RecordUnassignedOperationTime has returned.
        /// </summary>
        public async Task<OfficeRequestUploadResult> ClaimUnassignedDriveTime(IEnumerable<IUnassignedOperationRecord> records)
        {
            // Stays null if the callback never runs or validation fails, which skips the violation
            // recalculation below.
            IOnlineResult commandResult = null;

            bool uploadOk = false;
            bool hadConflicts = false;

            //attempt upload only if local save is ok
            var insertedOk = await _driverLogService.RecordUnassignedOperationTime(records, async (validated) =>
            {
                if (validated)
                {
                    Log.Info($"{nameof(UnassignedDriveTimeService)} | Claiming drive times {string.Join(", ", records?.Select(record => $"{record?.EventOccurredOn} [{record?.Id}]"))}");
                    commandResult = await _runner.HandleOnlineCommand(new ClaimUnassignedDriveTimeCommand()
                    {
                        RecordsToClaim = records
                    });
                }
                else
                {
                    // A failed validation reports conflicts without any online call.
                    hadConflicts = true;

                    Log.Warning($"Failed to claim unassigned drive time originally recorded " + $"{records?.FirstOrDefault()?.EventOccurredOn} as validation failed.");
                }

                // Tells the driver log service whether the online claim succeeded. It is false
                // when validation failed, because commandResult is still null.
                return commandResult?.IsSuccessful ?? false;
            });

            if (commandResult?.IsSuccessful ?? false)
            {
                await _violationsService.CalculateViolationsMessages();

                uploadOk = true;
            }

            // Upload success needs a successful online claim. The conflict flag is set when
            // validation failed or the local insert returned false.
            return new OfficeRequestUploadResult(null, false, uploadOk, hadConflicts || !insertedOk);
        }

        public async Task<IEnumerable<IUnassignedOperationRecord>> GetUnassignedOperationRecords(IMotorCarrierVehicle asset = null)
        {
            // A null asset falls back to the current vehicle. If that is also null, the method
            // returns an empty sequence without querying anything.
            if (asset == null)
            {
                asset = _vehicleContextService.CurrentVehicle;
            }

            if (asset != null)
            {
                var activeRules = _hosRulesService.GetCurrentRuleSet();

                // The same query object keys both the local save and the final local query. For
                // example, a WeekDurationDays of 8 sets StartTime to 8 days before the current UTC
                // time.
                var query = new GetUnassignedDriveTimeQuery()
                {
                    AssetId = asset?.Id ?? 0,
                    StartTime = DateTimeOffset.UtcNow.AddDays(-activeRules.WeekDurationDays)
                };

                var onlineResult = await _runner.HandleOnlineQuery<GetUnassignedDriveTimeQuery, IEnumerable<IUnassignedOperationRecord>>(query);

                if (onlineResult?.IsSuccessful ?? false)
                {
                    foreach (var driveTime in onlineResult?.Result ?? Enumerable.Empty<IUnassignedOperationRecord>())
                    {
                        // This applies only to records whose AffectsLogDates is null or empty.
                        // Records that already carry dates keep them.
                        if (!driveTime?.AffectsLogDates?.Any() ?? true)
                        {
                            var affectedStartDate = await _hosRulesService.GetDutyDayStartForEvent(driveTime.EventOccurredOn);
                            var affectedEndDate = await _hosRulesService.GetDutyDayStartForEvent(driveTime.EventEndedOn);

                            // Distinct collapses the start and end into one date when both events
                            // fall in the same duty day.
                            driveTime.AffectsLogDates = new DateTimeOffset?[] { affectedStartDate, affectedEndDate }.Distinct();
                        }
                    }

                    // Saves only after a successful online query. On failure, the previously
                    // cached records stay as they are.
                    await _runner.HandleLocalCommand(new SaveEntityCommand<IEnumerable<IUnassignedOperationRecord>>(onlineResult.Result, query));
                }

                // Results always come from the local store, so records cached earlier are returned
                // even when the online query fails.
                return await _runner.HandleLocalQuery<GetUnassignedDriveTimeQuery, IEnumerable<IUnassignedOperationRecord>>(query);
            }

            return Enumerable.Empty<IUnassignedOperationRecord>();
        }
    }
}
