/*
 * Lists a motor carrier's non-trailer vehicles from the local database, taking
 * MotorCarrierVehicleRecord rows with the carrier's id and IsTrailer false. The trailers handler
 * reads the complementary rows of the same table. The table lock is awaited before the read and
 * released in finally. Any logged failure yields an empty sequence rather than null.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using DALSAFEN.Mobile.Modules.HoursOfService.Common.Models;
using DALSAFEN.Mobile.Modules.HoursOfService.Common.Queries;
using DALSAFEN.Mobile.Modules.HoursOfService.Data.Sqlite.Connections;
using DALSAFEN.Mobile.Modules.HoursOfService.Data.Sqlite.TableModels;
using DALSAFEN.Shared.Mobile.Framework.Common.Queries;
using DALSAFEN.Shared.Mobile.Framework.Services;

namespace DALSAFEN.Mobile.Modules.HoursOfService.Data.Sqlite.QueryHandlers
{
    internal class LocalGetMotorCarrierVehicleListQueryHandler : ILocalQueryHandler<IGetMotorCarrierVehiclesQuery, IEnumerable<IMotorCarrierVehicle>>
    {
        private readonly IDbConnectionProvider _dbConnectionProvider;
        public LocalGetMotorCarrierVehicleListQueryHandler(IDbConnectionProvider dbConnectionProvider)
        {
            _dbConnectionProvider = dbConnectionProvider;
        }

        public async Task<IEnumerable<IMotorCarrierVehicle>> HandleAsync(IGetMotorCarrierVehiclesQuery query)
        {
            try
            {
                IDbConnection dbConnection = await _dbConnectionProvider.GetConnectionAsync();
                await _dbConnectionProvider.LockTable<MotorCarrierVehicleRecord>();
                // Awaiting here keeps the lock held until the list is loaded; returning the task
                // without awaiting it would let finally unlock first. A carrier id that matches no
                // rows gives an empty list.
                return await dbConnection
                    .Table<MotorCarrierVehicleRecord>()
                    .Where(vehicle => vehicle.MotorCarrierId == query.MotorCarrierId
                        && !vehicle.IsTrailer)
                    .ToListAsync();
            }
            catch(Exception ex)
            {
                Log.Error(ex, "Failed querying local list of motor carrier vehicles");
            }
            finally
            {
                _dbConnectionProvider.UnlockTable<MotorCarrierVehicleRecord>();
            }
            return Enumerable.Empty<IMotorCarrierVehicle>();
        }
    }
}
