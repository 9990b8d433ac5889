/*
 * Maps an incoming device status to a table row with AutoMapper and inserts it unless a stored row
 * already has the same Timestamp and Moving value. The check and the insert run under the
 * DeviceStatus table lock, which the remove handler also takes. Any failure is logged and
 * swallowed, so callers see no exception.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using AutoMapper;
using DALSAFEN.Mobile.Modules.Locate.Common.Commands;
using DALSAFEN.Mobile.Modules.Locate.Data.Sqlite.Connections;
using DALSAFEN.Mobile.Modules.Locate.Data.Sqlite.TableModels;
using DALSAFEN.Shared.Mobile.Framework.Common.Commands;
using DALSAFEN.Shared.Mobile.Framework.Services;
using Xamarin.CommunityToolkit;


namespace DALSAFEN.Mobile.Modules.Locate.Data.Sqlite.CommandHandlers
{
    internal class LocalSaveDeviceStatusCommandHandler : ILocalCommandHandler<ISaveDeviceStatusCommand>
    {
        private readonly IDbConnectionProvider _connectionProvider;
        private readonly IMapper _mapper;

        public LocalSaveDeviceStatusCommandHandler(IDbConnectionProvider connectionProvider,
            IMapper mapper)
        {
            _connectionProvider = connectionProvider;
            _mapper = mapper;
        }

        public async Task HandleAsync(ISaveDeviceStatusCommand command)
        {
            var dbConnection = await _connectionProvider.GetConnectionAsync();
            var parsedRecord = _mapper.Map<DeviceStatus>(command.DeviceStatus);
            try
            {
                await _connectionProvider.LockTable<DeviceStatus>();
                // Every stored row is loaded to test for a repeat. For example, if a stored row
                // has timestamp 10:00:00 and the new row has the same timestamp and the same
                // Moving value, nothing is inserted. The same timestamp with a different Moving
                // value is inserted.
                var records = await dbConnection.Table<DeviceStatus>().ToListAsync();
                if (!records.Any(existing => existing.Timestamp == parsedRecord.Timestamp && existing.Moving == parsedRecord.Moving)) // if this location is not just a repeat of already stored timestamp data
                {
                    await dbConnection.InsertAsync(parsedRecord);
                }
                else
                {
                    Log.Verbose("Not recording repeat location status data");
                }
            }
            catch (Exception e)
            {
                Log.Error(e);
            }
            finally
            {
                _connectionProvider.UnlockTable<DeviceStatus>();
            }
        }
    }
}
