/*
 * Stores a batch of driver log entries in the local SQLite table, first replacing any ID field
 * below 1 with null and logging which fields were changed. Under a table lock, it maps the entries
 * to table records, looks up which entry IDs already exist, inserts the rest and updates the
 * existing ones with their synced flag cleared. Errors inside the locked section are logged rather
 * than thrown, and the finally block always releases the lock.
 */
using AutoMapper;

using System.Linq;

using DALSAFEN.Mobile.Modules.HoursOfService.Common.Commands;
using DALSAFEN.Mobile.Modules.HoursOfService.Data.Sqlite.Connections;
using DALSAFEN.Mobile.Modules.HoursOfService.Data.Sqlite.TableModels;
using DALSAFEN.Shared.HoursOfService.Common.Models;
using DALSAFEN.Shared.Mobile.Framework.Common.Commands;
using DALSAFEN.Shared.Mobile.Framework.Services;
using System;
using System.Threading.Tasks;
using System.Collections.Generic;

namespace DALSAFEN.Mobile.Modules.HoursOfService.Data.Sqlite.CommandHandlers
{
	internal class LocalSaveDriverLogEntryCommandHandler : ILocalCommandHandler<SaveDriverLogEntriesCommand>
	{
		private readonly IDbConnectionProvider _dbConnectionProvider;
		private readonly IMapper _mapper;

		public LocalSaveDriverLogEntryCommandHandler(IDbConnectionProvider dbConnectionProvider, IMapper mapper)
		{
			_dbConnectionProvider = dbConnectionProvider;
			_mapper = mapper;
		}

		public async Task HandleAsync(SaveDriverLogEntriesCommand command)
		{
			// The projection is lazy, so this clean-up runs each time the sequence is enumerated
			// below. A null ID stays null because a lifted comparison with null is false; AssetId
			// 0 and MotorCarrierId -1 both become null and the log lists "Asset ID Motor Carrier
			// ID ".
			command.DriverLogEntries = command.DriverLogEntries.Select(entry => {
				var squashErrors = false;
				string squashedAttributes = string.Empty;
				if (entry?.AssetId < 1) { entry.AssetId = null; squashedAttributes += "Asset ID "; squashErrors = true; }
				if (entry?.CoOperatorId < 1) { entry.CoOperatorId = null; squashedAttributes += "CoOperator ID "; squashErrors = true; }
				if (entry?.MotorCarrierId < 1) { entry.MotorCarrierId = null; squashedAttributes += "Motor Carrier ID "; squashErrors = true; }
				if (entry?.EditRequestedBy < 1) { entry.EditRequestedBy = null; squashedAttributes += "Requested by "; squashErrors = true; }

                if(squashErrors){
                    Log.Error($"Detected zero or negative ID during LocalSaveDriverLogEntryCommandHandler HandleAsync\r\n" +
                    $"Entry {entry.EntryId} {entry.EventOccurredOn} is Missing valid: {squashedAttributes}. Now set to NULL.\r\n" +
                    $"Entry {entry.EntryId} WAS saved locally." + Environment.StackTrace);
                }
				return entry;
            });
			try
			{
				// Taken inside the try so the finally block releases it even when the lookup or a
				// write fails.
				await _dbConnectionProvider.LockTable<DriverLogEntryRecord>();
                var dbConnection = await _dbConnectionProvider.GetConnectionAsync();

                var records = _mapper.Map<IEnumerable<DriverLogEntryRecord>>(command.DriverLogEntries ?? Enumerable.Empty<IDriverLogEntry>());

                var commandEntryIds = command.DriverLogEntries.Select(log => log.EntryId);
                var existingRecords = await dbConnection.Table<DriverLogEntryRecord>()
                                                        .Where(existing => commandEntryIds.Contains(existing.EntryId))
														?.ToListAsync();
                var existingRecordIds = existingRecords.Select(log => log.EntryId);

				// Records are split by EntryId: those not yet in the table are inserted, and those
				// found are updated below.
				var newRecords = records.Where(log => !existingRecordIds.Contains(log.EntryId));
				if (newRecords != null && newRecords.Any())
				{
                    var result = await dbConnection.InsertAllAsync(newRecords, runInTransaction: true);
					Log.Verbose($"Inserted {result} new driver log record(s)");
				}

				var updatedRecords = records.Where(log => existingRecordIds.Contains(log.EntryId));

				if (updatedRecords?.Any() ?? false)
				{
					foreach (var updatedRecord in updatedRecords)
					{
						// Updated rows are marked as not synced, while inserted records keep
						// whatever flag the mapping gave them.
						updatedRecord.IsSynced = false;
					}

					var result = await dbConnection.UpdateAllAsync(updatedRecords, runInTransaction: true);
					Log.Verbose($"Updated {result} driver log record(s)");
				}
			}
			catch(Exception ex)
			{
				// The exception is logged and swallowed, so the caller's task completes normally.
				Log.Error(ex);
			}
            finally
            {
				_dbConnectionProvider.UnlockTable<DriverLogEntryRecord>();
            }
		}
	}
}
