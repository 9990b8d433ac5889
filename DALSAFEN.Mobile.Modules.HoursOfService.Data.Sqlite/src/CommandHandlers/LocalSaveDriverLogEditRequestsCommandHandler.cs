/*
 * Saves edit request groups, each with its entries, into the local SQLite tables and marks every
 * saved request as synced. Each group is handled in its own try block while both tables are
 * locked. If one group fails, its id is logged and the loop goes on to the next group. The finally
 * block releases both locks after each group.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using AutoMapper;
using DALSAFEN.Mobile.Modules.HoursOfService.Common.Models;
using DALSAFEN.Mobile.Modules.HoursOfService.Data.Sqlite.Connections;
using DALSAFEN.Mobile.Modules.HoursOfService.Data.Sqlite.TableModels;
using DALSAFEN.Shared.Mobile.Framework.Common.Commands;
using DALSAFEN.Shared.Mobile.Framework.Services;

namespace DALSAFEN.Mobile.Modules.HoursOfService.Data.Sqlite.CommandHandlers
{
    internal class LocalSaveDriverLogEditRequestsCommandHandler
        : ILocalCommandHandler<SaveEntityCommand<IEnumerable<IDriverLogEditRequestGroup>>>
    {
        private readonly IDbConnectionProvider _dbConnectionProvider;
        private readonly IMapper _mapper;

        public LocalSaveDriverLogEditRequestsCommandHandler(IDbConnectionProvider dbConnectionProvider, IMapper mapper)
        {
            _dbConnectionProvider = dbConnectionProvider;
            _mapper = mapper;
        }

        public async Task HandleAsync(SaveEntityCommand<IEnumerable<IDriverLogEditRequestGroup>> command)
        {
            // A null command, a null entity or an empty collection does nothing, and no connection
            // is opened.
            if (command?.Entity?.Any() ?? false)
            {
                var dbConnection = await _dbConnectionProvider.GetConnectionAsync();

                foreach (var request in command.Entity)
                {
                    try
                    {
                        await _dbConnectionProvider.LockTable<DriverLogEditRequestRecord>();
                        await _dbConnectionProvider.LockTable<DriverLogEditEntryRecord>();

                        // Select is deferred, so this mapping runs when InsertAllAsync enumerates
                        // it; AfterMap sets each entry record's EditRequestId to the group's Id to
                        // link it to its request.
                        var editRequestEntries = request.Entries
                            .Select( entry =>
                                _mapper
                                    .Map<IDriverLogEditEntry, DriverLogEditEntryRecord>(
                                        entry,
                                        options => options.AfterMap( ( source, record) =>
                                            record.EditRequestId = request.Id)));

                        var editRequestRecord = _mapper.Map<DriverLogEditRequestRecord>(request);
                        // All requests in this collection have been synced to the remote datasource
                        editRequestRecord.IsSynced = true;

                        // InsertOrReplaceAsync replaces any row with the same primary key, so
                        // saving a request again updates it in place.
                        var rowsAffected = await dbConnection.InsertOrReplaceAsync(editRequestRecord);

                        // The request's stored entries are deleted before the mapped ones are
                        // inserted, so the table holds the incoming set rather than piling up
                        // duplicates across saves.
                        await dbConnection
                            .Table<DriverLogEditEntryRecord>()
                            .DeleteAsync(record => record.EditRequestId == request.Id);


                        var entryAdded = await dbConnection.InsertAllAsync(editRequestEntries);

                        // Logs only when something was written; for example, a request with 3
                        // entries logs "Inserted 1 edit request(s) with 3 entries".
                        if (entryAdded > 0 || rowsAffected > 0)
                        {
                            Log.Info($"Inserted {rowsAffected} edit request(s) with {entryAdded} entries");
                        }

                        editRequestEntries = null;
                        editRequestRecord = null;
                    }
                    catch (Exception ex)
                    {
                        Log.Error(ex, $"Failed while saving edit request {request?.Id}");
                    }
                    finally
                    {
                        _dbConnectionProvider.UnlockTable<DriverLogEditRequestRecord>();
                        _dbConnectionProvider.UnlockTable<DriverLogEditEntryRecord>();
                    }
                }
            }
        }
    }
}
