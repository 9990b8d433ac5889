/*
 * Saves a command's drive time assignments to the local SQLite store by replacing everything
 * stored for the command's operator. The handler first purges that operator's assignment rows and
 * their child rows, then for each assignment inserts its affected log dates, rewrites its entry
 * rows and finally inserts or replaces the assignment row itself. Table locks are taken through
 * the connection provider around each step and released in finally blocks. Failures are logged
 * rather than rethrown, and a running description of the current assignment gives the log messages
 * their context.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using AutoMapper;
using DALSAFEN.Mobile.Modules.HoursOfService.Common.Commands;
using DALSAFEN.Mobile.Modules.HoursOfService.Common.Models;
using DALSAFEN.Mobile.Modules.HoursOfService.Data.Sqlite.Connections;
using DALSAFEN.Mobile.Modules.HoursOfService.Data.Sqlite.TableModels;
using DALSAFEN.Shared.HoursOfService.Common.Models;
using DALSAFEN.Shared.Mobile.Framework.Common.Commands;
using DALSAFEN.Shared.Mobile.Framework.Services;

namespace DALSAFEN.Mobile.Modules.HoursOfService.Data.Sqlite.CommandHandlers
{
	/// <summary>
	/// Command handler used to save one or more drive time assignments locally
	/// </summary>
	internal class LocalSaveDriveTimeAssignmentsCommandHandler :
		ILocalCommandHandler<SaveDriveTimeAssignmentsCommand>
	{
		private readonly IDbConnectionProvider _dbConnectionProvider;
		private readonly IMapper _mapper;

		public LocalSaveDriveTimeAssignmentsCommandHandler(IDbConnectionProvider dbConnectionProvider, IMapper mapper)
		{
			_dbConnectionProvider = dbConnectionProvider;
			_mapper = mapper;
		}

		public async Task HandleAsync(SaveDriveTimeAssignmentsCommand command)
		{
			// A null command, null list or empty list returns before any lock is taken; the
			// finally block below repeats this test before unlocking the assignment table.
			if (command?.Assignments?.Any() != true)
				return;

			// Declared outside the try so the outer catch can name the assignment being processed;
			// it stays empty if the failure happens before the loop starts.
			string actionDescription = string.Empty;

			try
			{
				var dbConnection = await _dbConnectionProvider.GetConnectionAsync();

				await _dbConnectionProvider.LockTable<DriveTimeAssignmentRecord>();

				// The purge runs before any insert, so the save replaces the operator's whole set:
				// an assignment stored earlier but absent from this command is gone afterward.
				await PurgeAssignmentsForOperator(command.OperatorId);

				foreach (var assignment in command.Assignments)
				{
					// For an assignment with Id 7, this yields "assignment for <first affected
					// date> [7]".
					actionDescription = $"assignment for {assignment?.AffectsLogDates?.FirstOrDefault()} [{assignment?.Id}]";

					var affectedLogDates = assignment.AffectsLogDates ?? Enumerable.Empty<DateTimeOffset?>();

					foreach (var logDate in affectedLogDates)
					{
						// Each date has its own try, so a failed insert is logged and the
						// remaining dates are still written.
						try
						{
							await _dbConnectionProvider.LockTable<DriveTimeAssignmentAffectedLogDates>();
							await dbConnection.InsertAsync(new DriveTimeAssignmentAffectedLogDates
							{
								ParentId = assignment.Id,
								AffectedLogDate = logDate
							});
						}
						catch (Exception ex)
						{
							Log.Error(ex, $"While saving drive time assignment affected date: {logDate} on {actionDescription}");
						}
						finally
						{
							_dbConnectionProvider.UnlockTable<DriveTimeAssignmentAffectedLogDates>();
						}
					}

					try
					{
						// Both the delete and the two inserts below key entry rows by this id.
						int assignmentId = assignment?.Id ?? 0;
						await _dbConnectionProvider.LockTable<DriveTimeAssignmentLogEntryRecord>();
						// Existing entry rows for this assignment are removed first, so the two
						// inserts that follow leave exactly the command's added and deleted
						// entries.
						int numRecords = await dbConnection.Table<AssignmentEntryRecord>()
							.DeleteAsync(record => record.ParentId == assignmentId);

						Log.Debug($"LocalSaveDriveTimeAssignmentsCommandHandler | Deleted {numRecords} entries for {actionDescription}");

						await SaveAssignmentEntries(dbConnection, assignment?.AddedEntries, assignmentId, actionDescription, false);
						await SaveAssignmentEntries(dbConnection, assignment?.DeletedEntries, assignmentId, actionDescription, true);
					}
					catch (Exception ex)
					{
						Log.Error(ex, $"While recording entries for drive time assignment on {actionDescription}");
					}
					finally
					{
						_dbConnectionProvider.UnlockTable<DriveTimeAssignmentLogEntryRecord>();
					}

					// The assignment row is written last, after its dates and entries. A result
					// other than 1 only logs a warning, and the loop moves on to the next
					// assignment.
					var driveTimeAssignmentRecord = _mapper.Map<DriveTimeAssignmentRecord>(assignment);

					if (await dbConnection.InsertOrReplaceAsync(driveTimeAssignmentRecord) != 1)
					{
						Log.Warning($"Failed to insert or update drive time on {actionDescription}");
					}
				}
			}
			catch (Exception ex)
			{
				// Nothing is rethrown, so the caller cannot tell from the returned task that the
				// save failed partway.
				Log.Error(ex, $"While saving drive time assignments during {actionDescription}");
			}
			finally
			{
				if (command?.Assignments?.Any() == true)
				{
					_dbConnectionProvider.UnlockTable<DriveTimeAssignmentRecord>();
				}
			}
		}

		/// <summary>
		/// Purges all drive time assignments (and related data) for the given operator ID
		/// </summary>
		/// <param name="operatorId">The operator ID to filter on</param>
		/// <returns>An awaitable task object</returns>
		private async Task PurgeAssignmentsForOperator(int operatorId)
		{
			try
			{
				var dbConnection = await _dbConnectionProvider.GetConnectionAsync();
				// Old assignments are loaded first so that each one's child rows can be deleted by
				// its id before the parent rows are removed at the end.
				var recordsInDb = await dbConnection.Table<DriveTimeAssignmentRecord>()
					?.Where(record => record.OperatorId == operatorId)
					.ToListAsync();

				foreach (var oldAssignment in recordsInDb)
				{
					try
					{
						// An exception here skips the rest of the loop and goes to the outer
						// catch, but the finally still releases all three locks.
						await _dbConnectionProvider.LockTable<DriveTimeAssignmentLogEntryRecord>();
						await _dbConnectionProvider.LockTable<DriveTimeAssignmentAffectedLogDates>();
						await _dbConnectionProvider.LockTable<AssignmentEntryRecord>();

						await dbConnection.Table<DriveTimeAssignmentLogEntryRecord>()
							.DeleteAsync(record => record.ParentAssignmentId == oldAssignment.Id);

						int numDates = await dbConnection.Table<DriveTimeAssignmentAffectedLogDates>()
							.DeleteAsync(record => record.ParentId == oldAssignment.Id);

						Log.Verbose($"Deleted {numDates} affected day starts for assignment {oldAssignment.Id}");

						await dbConnection.Table<AssignmentEntryRecord>()
							.DeleteAsync(record => record.ParentId == oldAssignment.Id);
					}
					finally
					{
						_dbConnectionProvider.UnlockTable<DriveTimeAssignmentLogEntryRecord>();
						_dbConnectionProvider.UnlockTable<DriveTimeAssignmentAffectedLogDates>();
						_dbConnectionProvider.UnlockTable<AssignmentEntryRecord>();
					}
				}

				// Parent rows are deleted only after their child rows.
				await dbConnection.Table<DriveTimeAssignmentRecord>()
					?.DeleteAsync(record => record.OperatorId == operatorId);
			}
			catch (Exception ex)
			{
				// The error is swallowed, so the caller goes on to insert even when the purge
				// failed.
				Log.Error(ex, "While purging drive time assignment records");
			}
		}

		private async Task SaveAssignmentEntries(IDbConnection dbConnection,
			IEnumerable<IDriverLogEntry> entries, int assignmentId,
			string description, bool areDeleted)
		{
			if (entries?.Any() == true)
			{
				// The entries do not carry ParentId or IsDeleted, so both are stamped on each
				// mapped record from this call's arguments.
				var insertRecordSet = _mapper.Map<IEnumerable<AssignmentEntryRecord>>(entries);
				foreach (var insert in insertRecordSet)
				{
					insert.ParentId = assignmentId;
					insert.IsDeleted = areDeleted;
				}
				// The inserted count chooses the log message: a count below 1 logs a warning, and
				// any other count is logged as verbose.
				int numInserted = await dbConnection.InsertAllAsync(insertRecordSet, true);
				string entryDescription = areDeleted ? "deleted entries" : "added entries";

				if (numInserted < 1)
				{
					if (entries?.Any() == false)
					{
						Log.Verbose($"LocalSaveDriveTimeAssignmentsCommandHandler | Found no {entryDescription} to insert for {description}");
					}
					else
					{
						Log.Warning($"LocalSaveDriveTimeAssignmentsCommandHandler | Failed to insert {entryDescription} on {description}");
					}
				}
				else
				{
					Log.Verbose($"LocalSaveDriveTimeAssignmentsCommandHandler | Inserted {numInserted} {entryDescription} for {description}");
				}
			}
		}
	}
}
