/*
 * Saves one vehicle history entry locally while holding a lock on the VehicleHistoryRecord table,
 * which the finally block releases. Data that is already a VehicleHistoryRecord is updated in
 * place, while any other data is mapped to a new record and inserted. Null data writes nothing,
 * and every error is logged and swallowed.
 */
using System;
using System.Threading.Tasks;
using AutoMapper;
using DALSAFEN.Mobile.Modules.HoursOfService.Common.Commands;
using DALSAFEN.Mobile.Modules.HoursOfService.Data.Sqlite.Connections;
using DALSAFEN.Mobile.Modules.HoursOfService.Data.Sqlite.TableModels;
using DALSAFEN.Shared.Mobile.Framework.Common.Commands;
using DALSAFEN.Shared.Mobile.Framework.Services;

namespace DALSAFEN.Mobile.Modules.HoursOfService.Data.Sqlite.CommandHandlers
{
    internal class LocalSaveVehicleHistoryCommandHandler : ILocalCommandHandler<SaveVehicleHistoryCommand>
    {
        private readonly IDbConnectionProvider _dbConnectionProvider;
        private readonly IMapper _mapper;

        public LocalSaveVehicleHistoryCommandHandler(IDbConnectionProvider dbConnectionProvider, IMapper mapper)
        {
            _dbConnectionProvider = dbConnectionProvider;
            _mapper = mapper;
        }

        public async Task HandleAsync(SaveVehicleHistoryCommand command)
        {
            try
            {
                var connection = await _dbConnectionProvider.GetConnectionAsync();
                await _dbConnectionProvider.LockTable<VehicleHistoryRecord>();
                if (command?.Data is VehicleHistoryRecord localData)
                {
                    // A null command IsSynced keeps the record's current flag, while true or false
                    // replaces it before the update.
                    localData.IsSynced = command.IsSynced ?? localData.IsSynced;
                    await connection.UpdateAsync(localData);
                }
                else if (command?.Data != null)
                {
                    var vehicleHistory = _mapper.Map<VehicleHistoryRecord>(command.Data);
                    // The driver id becomes 0 when the command has no driver, and that 0 is stored
                    // on the new record.
                    vehicleHistory.DriverId = command?.Driver?.Id ?? 0;
                    await connection.InsertAsync(vehicleHistory);
                }
            }
            catch (Exception exc)
            {
                Log.Error(exc);
            }
            finally
            {
                _dbConnectionProvider.UnlockTable<VehicleHistoryRecord>();
            }
        }
    }
}
