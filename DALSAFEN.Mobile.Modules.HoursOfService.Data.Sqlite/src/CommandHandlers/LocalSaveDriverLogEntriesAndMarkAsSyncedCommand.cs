using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using AutoMapper;
using DALSAFEN.Mobile.Modules.HoursOfService.Common.Commands;
using DALSAFEN.Mobile.Modules.HoursOfService.Data.Sqlite.Connections;
using DALSAFEN.Mobile.Modules.HoursOfService.Data.Sqlite.TableModels;
using DALSAFEN.Shared.Mobile.Framework.Common.Commands;
using DALSAFEN.Shared.Mobile.Framework.Services;

namespace DALSAFEN.Mobile.Modules.HoursOfService.Data.Sqlite.CommandHandlers
{
    /// <summary>
    /// <see cref="SaveDriverLogEntriesAndMarkAsSyncedCommand"/> handler for inserting new records in <see cref="DriverLogEntryRecord"/>,
    /// and preventing existing records with the same <see cref="Guid"/> from being overwritten.
    /// </summary>
    internal class LocalSaveDriverLogEntriesAndMarkAsSyncedCommand : ILocalCommandHandler<SaveDriverLogEntriesAndMarkAsSyncedCommand>
    {
        private readonly IDbConnectionProvider _dbConnectionProvider;
        private readonly IMapper _mapper;

        public LocalSaveDriverLogEntriesAndMarkAsSyncedCommand(IDbConnectionProvider dbConnectionProvider, IMapper mapper)
        {
            _dbConnectionProvider = dbConnectionProvider;
            _mapper = mapper;
        }

        public async Task HandleAsync(SaveDriverLogEntriesAndMarkAsSyncedCommand command)
        {
            try
            {
                // The lock is held from the existence check through the insert. Another lock
                // holder cannot add the same EntryId between the lookup and the insert.
                await _dbConnectionProvider.LockTable<DriverLogEntryRecord>();

                var dbConnection = await _dbConnectionProvider.GetConnectionAsync();

                var records = _mapper.Map<IEnumerable<DriverLogEntryRecord>>(
                    command.DriverLogEntries ?? Enumerable.Empty<Shared.HoursOfService.Common.Models.IDriverLogEntry>());

                // Everything in this command comes from the server, so every record is stored as
                // already synced.
                foreach (var record in records)
                {
                    record.IsSynced = true;
                }

                // These ids filter the table query, so only stored rows whose EntryId appears in
                // the command are read, not the whole table.
                var commandEntryIds = command.DriverLogEntries.Select(log => log.EntryId);

                // Fetch any DriverLogEntryRecord containing an existing entry from the driverlog
                // sent in our command
                var existingRecords = await dbConnection
                    .Table<DriverLogEntryRecord>()
                    .Where(existing => commandEntryIds.Contains(existing.EntryId))
                    ?.ToListAsync();

                // Don't attempt to modify an existing entry since the DriverLogEntry.EntryId
                // should be static across all moble devices and the server, enabling future modification
                var existingRecordIds = existingRecords.Select(log => log.EntryId);

                // Disable modification of existing record for the time being
                var noModificationPolicyRecords = records.Where(log => !existingRecordIds.Contains(log.EntryId));
                // Records with the same primary key value, but have a different server ID
                // i.e. data from the server is different than what we have locally
                var updatedRecords = records.Where(log => existingRecordIds.Contains(log.EntryId));

                // Finally save the new records
                if (noModificationPolicyRecords?.Any() ?? false)
                {
                    // Only entries whose EntryId is not stored yet are inserted. A stored entry
                    // keeps its local values even when the server sends different data. For
                    // example, if the command has ids A, B and C and B is already stored, A and C
                    // are inserted and B is counted as ignored.
                    var recordCount = await dbConnection.InsertAllAsync(noModificationPolicyRecords);
                    Log.Verbose($"Inserted {recordCount} remote driver log record(s)");
                }

                if (updatedRecords?.Any() ?? false)
                {
                    // Ignored entries are only logged and are not reported back to the caller.
                    Log.Debug($"Ignored {updatedRecords?.Count()} driver log record(s) with remote data where local GUIDs already existed");
                }
            }
            catch (Exception ex)
            {
                // Errors are logged, not rethrown, and the table lock is still released in
                // finally.
                Log.Error(ex);
            }
            finally
            {
                _dbConnectionProvider.UnlockTable<DriverLogEntryRecord>();
            }
        }
    }
}
