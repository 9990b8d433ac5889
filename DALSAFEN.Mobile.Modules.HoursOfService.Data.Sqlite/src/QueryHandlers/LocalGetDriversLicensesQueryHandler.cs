/*
 * Reads the drivers license records whose OperatorId matches the query's driver and returns them
 * as IDriversLicense. Any exception, including one caused by a null query, is logged and turned
 * into an empty sequence, so a failure looks the same as having no licenses.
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
    internal class LocalGetDriversLicensesQueryHandler :
        ILocalQueryHandler<GetDriversLicensesQuery, IEnumerable<IDriversLicense>>
    {
        private IDbConnectionProvider _dbConnectionProvider;

        public LocalGetDriversLicensesQueryHandler(IDbConnectionProvider dbConnectionProvider)
        {
            _dbConnectionProvider = dbConnectionProvider;
        }

        public async Task<IEnumerable<IDriversLicense>> HandleAsync(GetDriversLicensesQuery query)
        {
            try
            {
                var dbConnection = await _dbConnectionProvider.GetConnectionAsync();

                // A missing driver falls back to 0, so the lookup then returns only records stored
                // with OperatorId 0 instead of throwing.
                var driverId = query.Driver?.Id ?? 0;

                var driversLicenses = await
                    dbConnection.Table<DriversLicenseRecord>()?
                        .Where(record => record.OperatorId == driverId)?
                        .ToListAsync();

                // The list is returned as is, so no match gives an empty list rather than null.
                return driversLicenses;
            }
            catch (Exception ex)
            {
                Log.Error(ex, "While querying local drivers licenses");
            }

            return Enumerable.Empty<IDriversLicense>();
        }

    }
}
