/*
 * Fetches one motor carrier vehicle from the local database by its Id. It holds the
 * MotorCarrierVehicleRecord table lock for the read and releases it in finally. There is no
 * IsTrailer filter, so a trailer's id is found as well. The result is null both when no row has
 * that id and when the read fails and the error is logged.
 */
using System;
using System.Threading.Tasks;
using DALSAFEN.Mobile.Modules.HoursOfService.Common.Models;
using DALSAFEN.Mobile.Modules.HoursOfService.Common.Queries;
using DALSAFEN.Mobile.Modules.HoursOfService.Data.Sqlite.Connections;
using DALSAFEN.Mobile.Modules.HoursOfService.Data.Sqlite.TableModels;
using DALSAFEN.Shared.Mobile.Framework.Common.Queries;
using DALSAFEN.Shared.Mobile.Framework.Services;

namespace DALSAFEN.Mobile.Modules.HoursOfService.Data.Sqlite.QueryHandlers
{
    internal class LocalGetMotorCarrierVehicleByIdQueryHandler : ILocalQueryHandler<GetMotorCarrierVehicleByIdQuery, IMotorCarrierVehicle>
    {
        private readonly IDbConnectionProvider _dbConnectionProvider;

        public LocalGetMotorCarrierVehicleByIdQueryHandler(IDbConnectionProvider dbConnectionProvider)
        {
            _dbConnectionProvider = dbConnectionProvider;
        }

        public async Task<IMotorCarrierVehicle> HandleAsync(GetMotorCarrierVehicleByIdQuery query)
        {
            try
            {
                IDbConnection dbConnection = await _dbConnectionProvider.GetConnectionAsync();
                await _dbConnectionProvider.LockTable<MotorCarrierVehicleRecord>();
                // FirstOrDefaultAsync takes the predicate directly and returns the first row whose
                // Id equals AssetId, or null.
                return await dbConnection
                    .Table<MotorCarrierVehicleRecord>()
                    .FirstOrDefaultAsync(vehicle => vehicle.Id == query.AssetId);
            }
            catch (Exception ex)
            {
                Log.Error(ex, $"Failed querying for motor carrier vehicle with id {query.AssetId}");
            }
            finally
            {
                _dbConnectionProvider.UnlockTable<MotorCarrierVehicleRecord>();
            }
            return null;
        }
    }
}
