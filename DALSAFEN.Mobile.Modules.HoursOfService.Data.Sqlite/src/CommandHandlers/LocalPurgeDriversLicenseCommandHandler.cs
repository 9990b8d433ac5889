/*
 * Deletes driver's license rows in one query without taking a table lock, and logs any failure
 * instead of rethrowing it.
 */
using System;
using System.Threading.Tasks;
using DALSAFEN.Mobile.Modules.HoursOfService.Common.Commands;
using DALSAFEN.Mobile.Modules.HoursOfService.Data.Sqlite.Connections;
using DALSAFEN.Mobile.Modules.HoursOfService.Data.Sqlite.TableModels;
using DALSAFEN.Shared.Mobile.Framework.Common.Commands;
using DALSAFEN.Shared.Mobile.Framework.Services;

namespace DALSAFEN.Mobile.Modules.HoursOfService.Data.Sqlite.CommandHandlers
{
    internal class LocalPurgeDriversLicenseCommandHandler
        : ILocalCommandHandler<PurgeDriversLicenseCommand>
    {
        private readonly IDbConnectionProvider _dbConnectionProvider;

        public LocalPurgeDriversLicenseCommandHandler(
            IDbConnectionProvider dbConnectionProvider)
        {
            _dbConnectionProvider = dbConnectionProvider;
        }

        public async Task HandleAsync(PurgeDriversLicenseCommand command)
        {
            try
            {
                var db = await _dbConnectionProvider.GetConnectionAsync();
                // The two tests are joined by OR, so every row for the command's operator goes
                // regardless of age, and rows of any other operator go once Created is before the
                // cutoff. With a 1 March cutoff, another operator's row created 2 March stays,
                // while this operator's row from 2 March is removed.
                await db.Table<DriversLicenseRecord>()
                    ?.DeleteAsync(
                        record => record.OperatorId == command.OperatorId || 
                                  record.Created < command.PurgeDataOlderThan);
            }
            catch (Exception ex)
            {
                Log.Error(ex, "While purging old driver's license records");
            }
        }
    }
}
