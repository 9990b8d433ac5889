/*
 * Returns the motor carriers stored locally for a user by selecting MotorCarrierForOperatorRecord
 * rows whose UserId equals the query's UserId. The list of records is returned directly as the
 * interface sequence, with no mapping step and no table lock. Any exception is logged, and an
 * empty sequence is returned instead of null.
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
    internal class LocalGetMotorCarrierListQueryHandler : ILocalQueryHandler<IGetMotorCarrierListQuery, IEnumerable<IMotorCarrier>>
    {
        private readonly IDbConnectionProvider _dbConnectionProvider;

        public LocalGetMotorCarrierListQueryHandler(IDbConnectionProvider dbConnectionProvider)
        {
            _dbConnectionProvider = dbConnectionProvider;
        }

        public async Task<IEnumerable<IMotorCarrier>> HandleAsync(IGetMotorCarrierListQuery query)
        {
            try
            {
                IDbConnection dbConnection = await _dbConnectionProvider.GetConnectionAsync();
                // The awaited list is returned as IEnumerable<IMotorCarrier>, which compiles
                // because the record type implements IMotorCarrier. A user with no rows gets an
                // empty list.
                return await dbConnection
                    .Table<MotorCarrierForOperatorRecord>()
                    .Where(carrier => carrier.UserId == query.UserId)
                    .ToListAsync();
            }
            catch (Exception ex)
            {
                Log.Error(ex, "Failed querying local list of motor carriers");
            }
            return Enumerable.Empty<IMotorCarrier>();
        }
    }
}
