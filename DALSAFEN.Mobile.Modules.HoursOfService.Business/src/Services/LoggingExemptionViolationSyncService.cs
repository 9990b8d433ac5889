/*
 * Keeps the current driver's locally stored air-mile exemption exceedances, each a DateTimeOffset,
 * in step with the server. UploadAsync sends each one as an online command and deletes its local
 * record only once that command reports success. PurgeHistory deletes local records older than
 * MaxHistoryAge. Both read through GetExistingDistanceViolations and delete through
 * DeleteLocalViolationRecords, and each step is skipped when the driver context has no current
 * driver, so nothing is read, sent or removed without one.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using DALSAFEN.Mobile.Modules.HoursOfService.Common.Commands;
using DALSAFEN.Mobile.Modules.HoursOfService.Common.Queries;
using DALSAFEN.Mobile.Modules.HoursOfService.Common.Services;
using DALSAFEN.Shared.Mobile.Framework.Common.DependencyInjector;

namespace DALSAFEN.Mobile.Modules.HoursOfService.Business.Services
{
    internal class LoggingExemptionViolationSyncService : ILoggingExemptionViolationSyncService
    {
        private readonly IDriverContextService _driverContextService;
        private readonly ICommandQueryRunner _commandQueryRunner;

        public TimeSpan MaxHistoryAge { get; set; } = TimeSpan.FromDays(30);

        public LoggingExemptionViolationSyncService(IDriverContextService driverContextService, 
                        ICommandQueryRunner commandQueryRunner)
        {
            _driverContextService = driverContextService;
            _commandQueryRunner = commandQueryRunner;
        }

        public async Task PurgeHistory()
        {
            var existingViolations = await GetExistingDistanceViolations();
            // The cutoff comes from the local clock at call time. Only records strictly earlier
            // than it count as old, so one exactly at the cutoff is kept.
            var oldestAllowed = DateTimeOffset.Now.Subtract(MaxHistoryAge);
            // The null-conditional guards against a null list from the local query; a null or
            // empty sequence makes DeleteLocalViolationRecords do nothing.
            var oldViolations = existingViolations?.Where(violation => violation < oldestAllowed);
            await DeleteLocalViolationRecords(oldViolations);
        }

        public async Task UploadAsync()
        {
            // Records still stored are the ones not yet confirmed by the server, because a
            // successful upload below deletes its record.
            var unsyncedViolations = await GetExistingDistanceViolations();
            if (unsyncedViolations != null && unsyncedViolations.Any())
            {
                if (_driverContextService?.CurrentDriver != null)
                {
                    foreach (var violation in unsyncedViolations)
                    {
                        // Each record is sent on its own and in turn; a null or unsuccessful
                        // result leaves that record stored for the next UploadAsync call while the
                        // loop moves on.
                        var result = await _commandQueryRunner.HandleOnlineCommand<MarkAirMileExemptionAsExceededCommand>(
                                         new MarkAirMileExemptionAsExceededCommand(violation, _driverContextService.CurrentDriver));
                        if (result?.IsSuccessful ?? false)
                        {
                            // Goes through the shared delete helper with a one-element array, so
                            // only the record just confirmed is removed.
                            await DeleteLocalViolationRecords(new DateTimeOffset[] { violation });
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Gives callers an empty sequence rather than null when there is no current driver; the
        /// local query's own result may still be null, which both callers allow for.
        /// </summary>
        private Task<IEnumerable<DateTimeOffset>> GetExistingDistanceViolations()
        {
            if (_driverContextService?.CurrentDriver != null)
            {
                var query = new GetAirMileExemptionExceededQuery(_driverContextService.CurrentDriver);
                return _commandQueryRunner.HandleLocalQuery<GetAirMileExemptionExceededQuery, IEnumerable<DateTimeOffset>>(query);
            }

            return Task.FromResult(Enumerable.Empty<DateTimeOffset>());
        }

        private async Task DeleteLocalViolationRecords(IEnumerable<DateTimeOffset> violations)
        {
            // Null and empty inputs are skipped, and the driver check is repeated because each
            // purge command is built with the current driver.
            if (violations?.Any() ?? false)
            {
                if (_driverContextService?.CurrentDriver != null)
                {
                    foreach (var violation in violations)
                    {
                        // One local purge command per timestamp, awaited one after another,
                        // identifies the record by its timestamp together with the driver.
                        await _commandQueryRunner.HandleLocalCommand<PurgeAirMileExemptionExceededCommand>(
                            new PurgeAirMileExemptionExceededCommand(violation, _driverContextService.CurrentDriver));
                    }
                }
            }
        }
    }
}
