/*
 * Keeps the current driver's drive-time assignments in step between local storage and the server.
 * Receipt and acknowledgement stamps are written only locally, through one helper that saves the
 * records still missing the stamp and then raises AssignmentsEditedLocally. Approval and rejection
 * stamp the assignment, upload it, and write it locally only after the server accepts it. Approval
 * also runs inside the driver log service's acceptance step, whose callback decides whether the
 * upload happens.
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

namespace DALSAFEN.Mobile.Modules.HoursOfService.Business.Services
{
    internal class DriveTimeService : IDriveTimeService
    {
        /// <summary>
        /// Raised only by MarkAsAsync after a local save; approval and rejection never raise it.
        /// </summary>
        public event Action AssignmentsEditedLocally;

        private readonly IDriverContextService _driverContextService;
        private readonly ICommandQueryRunner _commandQueryRunner;
        private readonly IDriverLogService _driverLogService;

        public DriveTimeService(IDriverContextService driverContextService, ICommandQueryRunner commandQueryRunner, IDriverLogService driverLogService)
        {
            _driverContextService = driverContextService;
            _commandQueryRunner = commandQueryRunner;
            _driverLogService = driverLogService;
        }

        public Task<IEnumerable<IDriveTimeAssignment>> GetDriveTimeAssignmentsAsync()
        {
            GetDriveTimeAssignmentsQuery query = new GetDriveTimeAssignmentsQuery
            {
                Operator = _driverContextService.CurrentDriver,
            };

            return _commandQueryRunner.HandleLocalQuery<GetDriveTimeAssignmentsQuery, IEnumerable<IDriveTimeAssignment>>(query);
        }

        /// <summary>
        /// Only records with no ReceivedOn are stamped, so a repeat call keeps the first receipt
        /// time; a null input stays null and nothing is saved.
        /// </summary>
        public Task MarkAsReceivedAsync(IEnumerable<IDriveTimeAssignment> assignments)
            => MarkAsAsync(
                assignments?.Where(assignment => assignment.ReceivedOn is null),
                (record) => record.ReceivedOn = DateTimeOffset.Now);

        public Task MarkAsAcknowledgedAsync(IEnumerable<IDriveTimeAssignment> assignments)
            => MarkAsAsync(
                assignments?.Where(assignment => assignment.AcknowledgedOn is null),
                (record) => record.AcknowledgedOn = DateTimeOffset.Now);

        /// <summary>
        /// Reports the server reply (as IOfficeRequest when it is one), an obsolete flag, the
        /// upload flag and a conflict flag; a false return from AcceptTimeAssignment also counts as
        /// a conflict.
        /// </summary>
        public async Task<OfficeRequestUploadResult> ApproveAsync(IDriveTimeAssignment assignment)
        {
            DALSAFEN.Shared.Mobile.Framework.Common.Commands.IOnlineResult uploadResult = null;

            bool uploadOk = false, wasObsolete = false, hadConflicts = false;

            // Stamped before the command is built so that both the upload and the local save carry
            // it; it stays set on the object whatever the outcome.
            assignment.ApprovedOn = DateTimeOffset.Now;

            SaveDriveTimeAssignmentsCommand saveCommand = new SaveDriveTimeAssignmentsCommand
            {
                Assignments = [assignment],
            };

            // The flags are set inside this callback and read after the await; if the callback
            // never runs, they all stay false.
            var taSuccessfullyHandled = await _driverLogService.AcceptTimeAssignment(assignment, async (validated) =>
            {
                if(validated)
                {
                    Shared.Mobile.Framework.Services.Log.Info($"DriveTimeService | Accepting assignment [{assignment?.Id}] affecting {string.Join(", ", assignment?.AffectsLogDates)}");

                    uploadResult = await _commandQueryRunner.HandleOnlineCommand(saveCommand);
                    if (uploadResult?.IsSuccessful == true)
                    {
                        uploadOk = true;
                        await _commandQueryRunner.HandleLocalCommand(saveCommand);
                    }
                    else if (uploadResult?.IsSuccessful == false)
                    {
                        // Server-side check failed. It is safest to assume that it's because the assignment was obsolete —
                        // if there's a transport error, we can always retry. If there was a conflict, we now know about it.
                        // Don't purge the assignment as it's possible that data transfer was just interrupted.
                        if(uploadResult?.Result is not null) 
                        { 
                            wasObsolete = true;
                        }
                    }
                }
                else
                {
                    hadConflicts = true;
                }

                return uploadOk;
            });

            return new OfficeRequestUploadResult(uploadResult?.Result as IOfficeRequest, wasObsolete, uploadOk, hadConflicts || !taSuccessfullyHandled);
        }

        /// <summary>
        /// Uses the same order as approval but skips the driver log step: the local save and the
        /// true result need the server to accept.
        /// </summary>
        public async Task<bool> RejectAsync(IDriveTimeAssignment assignment)
        {
            assignment.RejectedOn = DateTimeOffset.Now;

            SaveDriveTimeAssignmentsCommand saveCommand = new SaveDriveTimeAssignmentsCommand
            {
                Assignments = [assignment],
            };

            var uploadResult = await _commandQueryRunner.HandleOnlineCommand(saveCommand);
            if (uploadResult?.IsSuccessful == true)
            {
                await _commandQueryRunner.HandleLocalCommand(saveCommand);
            }

            return uploadResult?.IsSuccessful == true;
        }

        private async Task MarkAsAsync(IEnumerable<IDriveTimeAssignment> assignments, Action<IDriveTimeAssignment> update)
        {
            // Any() runs the filter once, so a null or empty input skips the save and the event.
            if (assignments?.Any() == true)
            {
                // Callers pass a deferred Where on the very field being set, so enumerating it
                // again after stamping would yield nothing. The command would then get an empty
                // list.
                assignments = assignments.ToList();
                foreach (var record in assignments)
                {
                    update?.Invoke(record);
                }

                UpdateDriveTimeAssignmentCommand command = new UpdateDriveTimeAssignmentCommand(assignments);
                await _commandQueryRunner.HandleLocalCommand(command);

                AssignmentsEditedLocally?.Invoke();
            }
        }
    }
}
