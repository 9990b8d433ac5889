/*
 * Replaces the locally stored vehicle list for one motor carrier. Under a lock on the
 * MotorCarrierVehicleRecord table, it deletes every row for the command's MotorCarrierId, maps
 * each asset in the command to a record and inserts them all in one InsertAllAsync call. Every
 * exception is logged and swallowed, and the lock is released in the finally block. When the
 * failure is a SQLite UNIQUE constraint error, DocumentAssetIdConflicts logs which asset ids
 * caused it: either ids repeated inside the command, or ids that match records already in the
 * table.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using AutoMapper;
using DALSAFEN.Mobile.Modules.HoursOfService.Common.Commands;
using DALSAFEN.Mobile.Modules.HoursOfService.Common.Models;
using DALSAFEN.Mobile.Modules.HoursOfService.Data.Sqlite.Connections;
using DALSAFEN.Mobile.Modules.HoursOfService.Data.Sqlite.TableModels;
using DALSAFEN.Shared.Mobile.Framework.Common.Commands;
using DALSAFEN.Shared.Mobile.Framework.Services;

namespace DALSAFEN.Mobile.Modules.HoursOfService.Data.Sqlite.CommandHandlers
{
    internal class LocalSaveMotorCarrierVehicleListCommandHandler : ILocalCommandHandler<ISaveMotorCarrierVehicleListCommand>
    {
        private readonly IDbConnectionProvider _dbConnectionProvider;
        private readonly IMapper _mapper;

        public LocalSaveMotorCarrierVehicleListCommandHandler(IDbConnectionProvider dbConnectionProvider, IMapper mapper)
        {
            _dbConnectionProvider = dbConnectionProvider;
            _mapper = mapper;
        }

        public async Task HandleAsync(ISaveMotorCarrierVehicleListCommand command)
        {
            IDbConnection dbConnection = null;
            try
            {
                dbConnection = await _dbConnectionProvider.GetConnectionAsync();
                await _dbConnectionProvider.LockTable<MotorCarrierVehicleRecord>();
                // The delete runs before the insert, so on success the carrier's rows are exactly
                // the command's assets.
                var deleted =
                    await dbConnection.Table<MotorCarrierVehicleRecord>().DeleteAsync(v => v.MotorCarrierId == command.MotorCarrierId);
                Log.Debug($"Updating motor carrier vehicle list - removed {deleted} old records for motor carrier id {command.MotorCarrierId}");
                // A null or empty asset list skips the insert, which leaves the carrier with no
                // vehicle rows after the delete.
                if (command?.Assets?.Any() == true)
                {
                    // The Select is lazy, so each asset is mapped while InsertAllAsync enumerates
                    // it, and a mapping exception also lands in the catch below.
                    var records = command.Assets.Select(asset => _mapper.Map<MotorCarrierVehicleRecord>(asset));
                    var inserted = await dbConnection.InsertAllAsync(records, true);
                    // An insert count of zero is only logged and does not count as a failure.
                    if (inserted == 0)
                    {
                        Log.Info($"No motor carrier vehicles recorded for motor carrier [{command.MotorCarrierId}]");
                    }
                }
            }
            catch (Exception exc)
            {
                Log.Error(exc, $"Failed updating local list of motor carrier vehicles");
                // The conflict is recognised by the exception's message text. Any other exception
                // is only logged, and nothing is rethrown, so the caller cannot tell that the save
                // failed.
                if (exc is SQLite.SQLiteException sqLiteExc && sqLiteExc.Message.Contains("UNIQUE constraint failed"))
                {
                    await DocumentAssetIdConflicts(command, dbConnection);
                }
            }
            finally
            {
                _dbConnectionProvider.UnlockTable<MotorCarrierVehicleRecord>();
            }
        }

        /// <summary>
        /// Writes log messages only and changes no data. Its own exceptions are logged and
        /// swallowed, so the handler's error path always completes.
        /// </summary>
        private async Task DocumentAssetIdConflicts(ISaveMotorCarrierVehicleListCommand command, IDbConnection dbConnection)
        {
            try
            {
                var commandGroupedByAssetId = command?.Assets?.GroupBy(asset => asset.Id);
                // Groups by asset Id and keeps groups with more than one member. For example, ids
                // [5, 7, 5] give one group, for 5, whose two asset names are logged, while 7 is
                // not reported.
                var dupeIds = commandGroupedByAssetId?.Where(group => group.Count() > 1);
                if (dupeIds?.Any() == true)
                {
                    Log.Error($"Failed to insert assets for motor carrier [{command.MotorCarrierId}]");
                    foreach (var dup in dupeIds)
                    {
                        var messageText = $"Duplicate asset ID [{dup.Key}]:\r\n";
                        foreach (var asset in dup)
                        {
                            messageText += $"{asset.Name}\r\n";
                        }
                        Log.Error(messageText);
                    }
                }
                else if (dbConnection != null)
                {
                    // If the asset list is null, the empty id list matches no rows, and only the
                    // header line is logged.
                    var insertIds = command?.Assets?.Select(asset => asset.Id) ?? Enumerable.Empty<int>();
                    var existingRejects = await dbConnection.Table<MotorCarrierVehicleRecord>()
                                                            .Where(record => insertIds.Contains(record.Id))
                                                            .ToArrayAsync();
                    var messageText = $"The following HOS assets already exist for a motor carrier and will not be inserted for motor carrier [{command.MotorCarrierId}]\r\n";
                    foreach (var rejectedAsset in existingRejects)
                    {
                        messageText += $"Asset [{rejectedAsset.Id}] {rejectedAsset.Name} exists in motor carrier [{rejectedAsset.MotorCarrierId}]\r\n";
                    }
                    Log.Error(messageText);
                }
            }
            catch (Exception exc)
            {
                Log.Error(exc);
            }
        }
    }
}
