/*
 * Lists a motor carrier's trailers from the local database: the MotorCarrierVehicleRecord rows
 * with the carrier's id and IsTrailer set. The vehicle list handler reads the same table with
 * IsTrailer false, so the two queries split a carrier's rows between them. The table lock is
 * awaited before querying and released in finally. A logged failure gives an empty sequence.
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
    internal class LocalGetMotorCarrierTrailersQueryHandler : ILocalQueryHandler<GetMotorCarrierTrailersQuery, IEnumerable<IMotorCarrierAsset>>
    {
        private readonly IDbConnectionProvider _dbConnectionProvider;
        public LocalGetMotorCarrierTrailersQueryHandler(IDbConnectionProvider dbConnectionProvider)
        {
            _dbConnectionProvider = dbConnectionProvider;
        }

        public async Task<IEnumerable<IMotorCarrierAsset>> HandleAsync(GetMotorCarrierTrailersQuery query)
        {
            try
            {
                IDbConnection dbConnection = await _dbConnectionProvider.GetConnectionAsync();
                await _dbConnectionProvider.LockTable<MotorCarrierVehicleRecord>();
                // The query is awaited inside the try, so the finally that releases the lock runs
                // only after the rows are read.
                return await dbConnection
                    .Table<MotorCarrierVehicleRecord>()
                    .Where(vehicle => vehicle.MotorCarrierId == query.MotorCarrierId
                        && vehicle.IsTrailer)
                    .ToListAsync();
            }
            catch(Exception ex)
            {
                Log.Error(ex, "Failed querying local list of motor carrier trailers");
            }
            finally
            {
                _dbConnectionProvider.UnlockTable<MotorCarrierVehicleRecord>();
            }
            return Enumerable.Empty<IMotorCarrierAsset>();
        }
    }
}
