/*
 * Replaces the stored unassigned drive time for one asset. It runs only when the command's
 * OriginalQuery is a GetUnassignedDriveTimeQuery, whose AssetId picks the rows. While holding a
 * lock on UnassignedOperationTimeRecord, PurgeDriveTimeForAsset first removes the asset's existing
 * records and their affected-log-date child rows. The handler then inserts the mapped new records
 * and, for each record, one UnassignedDriveTimeAffectedLogDates row per date, linked by ParentId.
 * The child table's lock is taken and released around each single child delete or insert, nested
 * inside the parent lock.
 */
using System;
using System.Linq;
using System.Linq.Expressions;
using System.Threading.Tasks;
using AutoMapper;
using DALSAFEN.Mobile.Modules.HoursOfService.Common.Models;
using DALSAFEN.Mobile.Modules.HoursOfService.Common.Queries;
using DALSAFEN.Mobile.Modules.HoursOfService.Data.Sqlite.Connections;
using DALSAFEN.Mobile.Modules.HoursOfService.Data.Sqlite.TableModels;
using DALSAFEN.Shared.Mobile.Framework.Common.Commands;
using DALSAFEN.Shared.Mobile.Framework.Common.Models;
using DALSAFEN.Shared.Mobile.Framework.Services;
using DALSAFEN.Shared.Mobile.Framework.Common.Queries;
using System.Collections.Generic;

namespace DALSAFEN.Mobile.Modules.HoursOfService.Data.Sqlite.CommandHandlers
{
    internal class LocalSaveUnassignedDriveTimeCommandHandler : ILocalCommandHandler<SaveEntityCommand<IEnumerable<IUnassignedOperationRecord>>>
    {
        private readonly IDbConnectionProvider _dbConnectionProvider;
        private readonly IMapper _mapper;

        public LocalSaveUnassignedDriveTimeCommandHandler(IDbConnectionProvider dbConnectionProvider, IMapper mapper)
        {
            _dbConnectionProvider = dbConnectionProvider;
            _mapper = mapper;
        }

        public async Task HandleAsync(SaveEntityCommand<IEnumerable<IUnassignedOperationRecord>> command)
        {
            string debugMessage = string.Empty;
            string description = string.Empty;
            // For a null command or any other query type, nothing is locked, deleted or written.
            if (command?.OriginalQuery is GetUnassignedDriveTimeQuery query)
            {
                try
                {
                    await _dbConnectionProvider.LockTable<UnassignedOperationTimeRecord>();
                    var dbConnection = await _dbConnectionProvider.GetConnectionAsync();
                    // The purge runs even when the command holds no entities, so an empty list
                    // clears the asset's drive time. Because the purge swallows its errors and
                    // returns 0, the inserts still go ahead after a failed purge.
                    var deletedRecordCount = await PurgeDriveTimeForAsset(dbConnection, query.AssetId);
                    if (command.Entity?.Any() == true)
                    {
                        var records = _mapper.Map<IEnumerable<UnassignedOperationTimeRecord>>(command.Entity);
                        
                        // Built before the insert so that the outer catch can include it. For
                        // example: "Deleted 3 | Found existing 0 records. Attepting to insert 2",
                        // where the existing count is read after the purge.
                        debugMessage = $"Deleted {deletedRecordCount} | Found existing {(await dbConnection.Table<UnassignedOperationTimeRecord>().CountAsync(record => record.AssetId == query.AssetId))} records. Attepting to insert {records?.Count()}";
                        await dbConnection.InsertAllAsync(records, true);

                        // The loop walks the same mapped objects that were passed to
                        // InsertAllAsync. Each child row takes its ParentId from record.Id as it
                        // stands on that object.
                        foreach(var record in (records ?? Enumerable.Empty<UnassignedOperationTimeRecord>()))
                        {
                            // Kept up to date for each record so that a child insert failure names
                            // the drive time it belongs to.
                            description = $"unassigned drive time for {record?.AssetName} [{record?.AssetId}] on {record?.EventOccurredOn}";
                            foreach(var date in record.AffectsLogDates ?? Enumerable.Empty<DateTimeOffset?>())
                            {
                                // Each date has its own try block, so one failed child insert is
                                // logged and the remaining dates and records are still saved.
                                try 
                                {
                                    await _dbConnectionProvider.LockTable<UnassignedDriveTimeAffectedLogDates>();
                                    await dbConnection.InsertAsync(new UnassignedDriveTimeAffectedLogDates 
                                    {
                                        ParentId = record.Id,
                                        AffectedLogDate = date
                                    });
                                }
                                catch (Exception exc)
                                {
                                    Log.Error(exc, $"While saving {description}");
                                }
                                finally
                                {
                                    _dbConnectionProvider.UnlockTable<UnassignedDriveTimeAffectedLogDates>();
                                }
                            }
                        }
                    }
                    
                }
                catch (Exception exc)
                {
                    Log.Error(exc, $"While saving unassigned drive time for asset [{query.AssetId}]. {debugMessage}");
                }
                finally
                {
                    _dbConnectionProvider.UnlockTable<UnassignedOperationTimeRecord>();
                }
            }
        }

        /// <summary>
        /// Returns the number of parent rows deleted for the asset, or 0 if anything throws. Each
        /// existing parent's child rows are deleted first, so no affected-log-date rows are left
        /// pointing at a purged parent. A failed child delete still releases its lock in the inner
        /// finally, then skips the remaining parents and the parent delete.
        /// </summary>
        private async Task<int> PurgeDriveTimeForAsset(IDbConnection dbConnection, int assetId)
        {
            try
            {
                var existing = await dbConnection.Table<UnassignedOperationTimeRecord>()?.Where(record => record.AssetId == assetId).ToListAsync();
                foreach(var driveTime in existing)
                {
                    try 
                    {
                        await _dbConnectionProvider.LockTable<UnassignedDriveTimeAffectedLogDates>();
                        var affectedLogDates = await dbConnection.Table<UnassignedDriveTimeAffectedLogDates>().DeleteAsync(record => record.ParentId == driveTime.Id);
                        Log.Verbose($"Deleted {affectedLogDates} affected day starts for unassigned drive time [{driveTime.Id}]");
                    }
                    finally
                    {
                        _dbConnectionProvider.UnlockTable<UnassignedDriveTimeAffectedLogDates>();
                    }
                }
                // Runs only after every child delete has succeeded. The count it returns becomes
                // the "Deleted" figure in the caller's debug message.
                return await dbConnection.Table<UnassignedOperationTimeRecord>()?.DeleteAsync(record => record.AssetId == assetId);
            }
            catch (Exception exc)
            {
                Log.Error(exc, "While purging drive time assignment records");
            }
            return 0;

        }
    }
}
