/*
 * Records a driver's log edits locally as grouped sets of entry ids and uploads them later.
 * SaveOperatorEditAsync turns the added, modified, deleted and original entries into a
 * DomainOperatorEdit stamped with the current driver's id and stores it with a local command.
 * UploadAsync reads the current driver's stored edits and, for each one, first has
 * IDriverLogEntrySyncService upload every referenced entry. The edit itself is sent online only
 * when that call reports true, and it is purged locally only after a successful send. Edits that
 * are held back or fail stay stored for the next call.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using DALSAFEN.Mobile.Modules.HoursOfService.Business.DomainModels;
using DALSAFEN.Mobile.Modules.HoursOfService.Common.Commands;
using DALSAFEN.Mobile.Modules.HoursOfService.Common.Models;
using DALSAFEN.Mobile.Modules.HoursOfService.Common.Queries;
using DALSAFEN.Mobile.Modules.HoursOfService.Common.Services;
using DALSAFEN.Shared.HoursOfService.Common.Models;
using DALSAFEN.Shared.Mobile.Framework.Common.Commands;
using DALSAFEN.Shared.Mobile.Framework.Common.DependencyInjector;
using DALSAFEN.Shared.Mobile.Framework.Common.Services;
using DALSAFEN.Shared.Mobile.Framework.Services;

namespace DALSAFEN.Mobile.Modules.HoursOfService.Business.Services
{
    internal class OperatorEditService : IOperatorEditService
    {
        private readonly ICommandQueryRunner _runner;
        private readonly IDriverContextService _driverContext;
        private readonly IDriverLogEntrySyncService _driverLogEntrySyncService;

        public OperatorEditService(ICommandQueryRunner runner, 
                        IDriverContextService driverContext, 
                        IDriverLogEntrySyncService driverLogEntrySyncService)
        {
            _runner = runner;
            _driverContext = driverContext;
            _driverLogEntrySyncService = driverLogEntrySyncService;
        }

        public Task SaveOperatorEditAsync(Guid editGroupId, 
                                            int? driverLogId,
                                            IEnumerable<IDriverLogEntry?>? addedItems, 
                                            IEnumerable<IDriverLogEntry?>? modifiedItems,
                                            IEnumerable<IDriverLogEntry?>? deletedItems,
                                            IEnumerable<IDriverLogEntry?>? originalEntryIds)
        {
            // Each null item list becomes an empty id sequence, so none of the stored id lists is
            // null; a null current driver gives operator id 0.
            var edit = new DomainOperatorEdit
                       {
                           EditGroupId = editGroupId,
                           DriverLogId = driverLogId,
                           DeletedEntryIds = deletedItems?.Select(item => item.EntryId) ?? Enumerable.Empty<Guid>(),
                           InsertedEntryIds = addedItems?.Select(item => item.EntryId) ?? Enumerable.Empty<Guid>(),
                           ModifiedEntryIds = modifiedItems?.Select(item => item.EntryId) ?? Enumerable.Empty<Guid>(),
                           OriginalEntryIds = originalEntryIds?.Select(item => item.EntryId) ?? Enumerable.Empty<Guid>(),
                           OperatorID = _driverContext.CurrentDriver?.Id ?? 0
                       };


            // The edit is only saved locally here; nothing goes to the server until UploadAsync
            // runs.
            return _runner.HandleLocalCommand<SaveEntityCommand<IOperatorEdit>>(new SaveEntityCommand<IOperatorEdit>(edit));
        }

        public Task DownloadAsync()
        {
            // Completes immediately without querying or storing anything.
            return Task.CompletedTask;
        }

        public async Task UploadAsync()
        {
            // Fetches only the current driver's edits; without a driver, the query uses operator
            // id 0.
            var edits = await _runner.HandleLocalQuery<GetOperatorEditsByOperatorQuery, IEnumerable<IOperatorEdit?>?>(
                            new GetOperatorEditsByOperatorQuery(_driverContext.CurrentDriver?.Id ?? 0));

            foreach(var edit in edits ?? Enumerable.Empty<IOperatorEdit>())
            {
                // Ids from all four lists are collected, so the edit waits on every entry it
                // refers to, including original and deleted ones. An id that appears in more than
                // one list is added more than once.
                var entriesToUpload = new List<Guid>();
                entriesToUpload.AddRange(edit.OriginalEntryIds);
                entriesToUpload.AddRange(edit.ModifiedEntryIds);
                entriesToUpload.AddRange(edit.InsertedEntryIds);
                entriesToUpload.AddRange(edit.DeletedEntryIds);

                // A true result is taken to mean the listed entries are all uploaded, and it gates
                // the edit upload below.
                var allEntriesUploaded = await _driverLogEntrySyncService.UploadEntriesById(entriesToUpload);
                if (allEntriesUploaded)
                {
                    var workflowResult = await _runner.HandleOnlineCommand<SaveEntityCommand<IOperatorEdit>>(new SaveEntityCommand<IOperatorEdit>(edit));
                    // A failed online save leaves the edit stored locally, so the next UploadAsync
                    // retries it along with its entries.
                    if (workflowResult.IsSuccessful)
                    {
                        await _runner.HandleLocalCommand<PurgeOperatorEditCommand>(new PurgeOperatorEditCommand(edit));
                    }
                }
                else
                {
                    // The delay is logged rather than thrown, so the loop moves on to the
                    // remaining edits while this one stays stored for a later attempt.
                    Log.Warning($"Delayed upload of edit to driver log {edit.DriverLogId} as not all related entries have been uploaded yet.");
                }
            }
        }
    }
}
