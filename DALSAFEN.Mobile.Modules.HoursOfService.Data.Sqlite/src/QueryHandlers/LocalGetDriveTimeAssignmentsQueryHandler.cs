/*
 * Loads every drive time assignment stored for the query's operator, ordered by LogStartedOn, and
 * fills each one with its affected log dates and its added and deleted entries from two child
 * tables linked by ParentId. All three tables are locked before reading and unlocked in a finally
 * block, so any other user of the same provider's locks waits until the whole load finishes. A
 * null query or operator, or any failure while reading, yields an empty sequence.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Threading.Tasks;

using DALSAFEN.Mobile.Modules.HoursOfService.Common.Models;
using DALSAFEN.Mobile.Modules.HoursOfService.Common.Queries;
using DALSAFEN.Mobile.Modules.HoursOfService.Data.Sqlite.Connections;
using DALSAFEN.Mobile.Modules.HoursOfService.Data.Sqlite.TableModels;
using DALSAFEN.Shared.Mobile.Framework.Common.Queries;
using DALSAFEN.Shared.Mobile.Framework.Services;

namespace DALSAFEN.Mobile.Modules.HoursOfService.Data.Sqlite.QueryHandlers
{
    internal class LocalGetDriveTimeAssignmentsQueryHandler :
        ILocalQueryHandler<GetDriveTimeAssignmentsQuery, IEnumerable<IDriveTimeAssignment>>
    {
        private IDbConnectionProvider _dbConnectionProvider;

        public LocalGetDriveTimeAssignmentsQueryHandler(IDbConnectionProvider dbConnectionProvider)
        {
            _dbConnectionProvider = dbConnectionProvider;
        }

        public async Task<IEnumerable<IDriveTimeAssignment>> HandleAsync(GetDriveTimeAssignmentsQuery query)
        {
            // Without an operator there is nothing to filter on, so no lock is taken and the empty
            // result at the end is returned.
            if (query?.Operator != null)
            {
                await _dbConnectionProvider.LockTable<DriveTimeAssignmentRecord>();
                await _dbConnectionProvider.LockTable<DriveTimeAssignmentAffectedLogDates>();
                await _dbConnectionProvider.LockTable<AssignmentEntryRecord>();
                try
                {
                    var dbConnection = await _dbConnectionProvider.GetConnectionAsync();
                    var assignmentRecords = 
                        await dbConnection.Table<DriveTimeAssignmentRecord>()
                            .Where(record => record.OperatorId == query.Operator.Id)
                            .OrderBy(record => record.LogStartedOn)
                            .ToListAsync();

                    // Each assignment costs two more queries under the same locks, so three
                    // assignments mean six child reads.
                    foreach (var assignment in assignmentRecords)
                    {
                        var affectsLogDates = 
                            await dbConnection.Table<DriveTimeAssignmentAffectedLogDates>()
                                .Where(affected => affected.ParentId == assignment.Id)
                                .ToListAsync();
                        // The projection is deferred over the already loaded list, so only the
                        // dates themselves are exposed on the assignment.
                        assignment.AffectsLogDates = affectsLogDates?.Select(affected => affected.AffectedLogDate);

                        var entries =
                            await dbConnection.Table<AssignmentEntryRecord>()
                                .Where(record => record.ParentId == assignment.Id)
                                .ToArrayAsync();
                        // The same array is split by the IsDeleted flag: an entry goes to
                        // AddedEntries only when the flag is false and to DeletedEntries only when
                        // it is true.
                        assignment.AddedEntries = entries?.Where(entry => entry.IsDeleted == false);
                        assignment.DeletedEntries = entries?.Where(entry => entry.IsDeleted == true);
                    }

                    return assignmentRecords;
                }
                catch (Exception ex)
                {
                    // The error is logged and swallowed; after the finally block releases the
                    // locks, control falls through to the empty result.
                    Log.Error(ex, "While getting local drive time assignment records");
                }
                finally
                {
                    _dbConnectionProvider.UnlockTable<DriveTimeAssignmentRecord>();
                    _dbConnectionProvider.UnlockTable<DriveTimeAssignmentAffectedLogDates>();
                    _dbConnectionProvider.UnlockTable<AssignmentEntryRecord>();
                }
            }

            return Enumerable.Empty<IDriveTimeAssignment>();
        }

    }
}
