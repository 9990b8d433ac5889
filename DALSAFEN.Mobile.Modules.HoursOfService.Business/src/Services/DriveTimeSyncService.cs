/*
 * Keeps the current driver's drive-time assignments in step between the online service and the
 * local store. DownloadAsync fetches records from the history window, merges in local sync flags
 * and timestamps, saves them locally and marks them received. UploadAsync sends each unsynced
 * local assignment on its own and marks it synced only when the online save succeeds. PurgeHistory
 * deletes local records older than the same window. StartListeningForChanges ties downloads to
 * driver changes and uploads to local edits, and each call adds another pair of handlers.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using DALSAFEN.Mobile.Modules.HoursOfService.Common.Commands;
using DALSAFEN.Mobile.Modules.HoursOfService.Common.Models;
using DALSAFEN.Mobile.Modules.HoursOfService.Common.Queries;
using DALSAFEN.Mobile.Modules.HoursOfService.Common.Services;
using DALSAFEN.Shared.Mobile.Framework.Common.DependencyInjector;
using DALSAFEN.Shared.Mobile.Framework.Common.Services;

namespace DALSAFEN.Mobile.Modules.HoursOfService.Business.Services
{
    class DriveTimeSyncService :
        IDriveTimeSyncService,
        IDataSyncService<IDriveTimeAssignment>,
        IPurgeHistoryService
    {
        private readonly IDriverContextService _driverContextService;
        private readonly IDriveTimeService _driveTimeService;
        private readonly ICommandQueryRunner _commandQueryRunner;

        /// <summary>
        /// This single window sets both the download start and the purge cutoff, so both use now
        /// minus 184 days by default.
        /// </summary>
        public TimeSpan MaxHistoryAge { get; set; } = TimeSpan.FromDays(184);

        public DriveTimeSyncService(
            IDriverContextService driverContextService,
            IDriveTimeService driveTimeService,
            ICommandQueryRunner commandQueryRunner)
        {
            _driverContextService = driverContextService;
            _driveTimeService = driveTimeService;
            _commandQueryRunner = commandQueryRunner;
        }

        public void StartListeningForChanges()
        {
            _driverContextService.CurrentDriverChanged += async (e, driver) => await DownloadAsync();
            _driveTimeService.AssignmentsEditedLocally += async () => await UploadAsync();
        }

        public async Task DownloadAsync()
        {
            // With no current driver, nothing is fetched or saved.
            if (_driverContextService?.CurrentDriver == null) return;

            var query = new TimeRangeWithOperatorQuery
            {
                Start = DateTimeOffset.Now.Subtract(MaxHistoryAge),
            };

            var onlineResult = await _commandQueryRunner.HandleOnlineQuery<
                TimeRangeWithOperatorQuery,
                IEnumerable<IDriveTimeAssignment>>(query);

            // A failed query or an empty result returns before any local write, so existing local
            // records stay as they are.
            if (onlineResult?.IsSuccessful != true ||
                onlineResult.Result?.Any() != true)
            {
                return;
            }

            var currentLocalAssignments = await GetCurrentOperatorLocalAssignments();

            foreach (var onlineRecord in onlineResult.Result)
            {
                // Records are matched by Id against this operator's local list, with a linear
                // search for each online record.
                var localRecord = currentLocalAssignments.FirstOrDefault(record => record.Id == onlineRecord.Id);

                if (localRecord != null)
                {
                    // The local IsSynced flag is kept so that unsent local edits stay pending for
                    // upload. Server timestamps win when present, and local ones fill the gaps.
                    // For example, an online AcknowledgedOn of null with a local value keeps the
                    // local value.
                    onlineRecord.IsSynced = localRecord.IsSynced;
                    onlineRecord.AcknowledgedOn = onlineRecord.AcknowledgedOn ?? localRecord.AcknowledgedOn;
                    onlineRecord.ApprovedOn = onlineRecord.ApprovedOn ?? localRecord.ApprovedOn;
                    onlineRecord.ReceivedOn = onlineRecord.ReceivedOn ?? localRecord.ReceivedOn;
                    onlineRecord.RejectedOn = onlineRecord.RejectedOn ?? localRecord.RejectedOn;
                }
                else
                {
                    // Records that exist only on the server are already in step with it.
                    onlineRecord.IsSynced = true;
                }
            }

            var saveCommand = new SaveDriveTimeAssignmentsCommand
            {
                OperatorId = _driverContextService?.CurrentDriver?.Id ?? 0,
                Assignments = onlineResult.Result
            };

            await _commandQueryRunner.HandleLocalCommand(saveCommand);
            // Receipt is marked only after the local save has finished.
            await _driveTimeService.MarkAsReceivedAsync(onlineResult.Result);
        }

        public async Task UploadAsync()
        {
            var localAssignments = await GetCurrentOperatorLocalAssignments();
            // The filter is deferred, so it is evaluated again at Any and again in the loop.
            var assignmentsToSync = localAssignments?.Where(assignment => assignment.IsSynced == false);

            if (assignmentsToSync == null || assignmentsToSync.Any() == false) return;

            foreach (var assignment in assignmentsToSync)
            {
                var saveCommand = new SaveDriveTimeAssignmentsCommand
                {
                    OperatorId = _driverContextService?.CurrentDriver?.Id ?? 0,
                    Assignments = new[] {assignment}
                };

                // Sending one assignment at a time means a failure leaves only that assignment
                // unsynced, and the next upload retries it.
                var onlineCommandResult = await _commandQueryRunner.HandleOnlineCommand(saveCommand);

                if (onlineCommandResult?.IsSuccessful == true)
                {
                    await _commandQueryRunner.HandleLocalCommand(new MarkAsSyncedCommand<IDriveTimeAssignment>(assignment));
                }
            }
        }

        public Task PurgeHistory()
        {
            var cutoffDate = DateTimeOffset.Now.Subtract(MaxHistoryAge);

            var command = new PurgeDriveTimeAssignmentsByDateCommand(cutoffDate);

            return _commandQueryRunner.HandleLocalCommand(command);
        }

        private Task<IEnumerable<IDriveTimeAssignment>> GetCurrentOperatorLocalAssignments()
        {
            // CurrentDriver is read as it is and may be null when called from UploadAsync.
            var query = new GetDriveTimeAssignmentsQuery
            {
                Operator = _driverContextService.CurrentDriver
            };

            return _commandQueryRunner.HandleLocalQuery<GetDriveTimeAssignmentsQuery, IEnumerable<IDriveTimeAssignment>>(query);
        }
    }
}
