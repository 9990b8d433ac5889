/*
 * Inserts a list of driver's license records into the local SQLite table, stamping each with the
 * current local time as its creation time. The mapping and insert run under a table lock that the
 * finally block releases, and any failure is logged with a short message instead of being thrown.
 */
using System;
using System.Linq;
using System.Threading.Tasks;

using AutoMapper;

using DALSAFEN.Mobile.Modules.HoursOfService.Common.Commands;
using DALSAFEN.Mobile.Modules.HoursOfService.Data.Sqlite.Connections;
using DALSAFEN.Mobile.Modules.HoursOfService.Data.Sqlite.TableModels;
using DALSAFEN.Shared.Mobile.Framework.Common.Commands;
using DALSAFEN.Shared.Mobile.Framework.Services;

namespace DALSAFEN.Mobile.Modules.HoursOfService.Data.Sqlite.CommandHandlers
{
    internal class LocalSaveDriversLicenseCommandHandler : ILocalCommandHandler<SaveDriversLicenseListCommand>
    {
        private readonly IDbConnectionProvider _dbConnectionProvider;
        private readonly IMapper _mapper;

        public LocalSaveDriversLicenseCommandHandler(IDbConnectionProvider dbConnectionProvider, IMapper mapper)
        {
            _dbConnectionProvider = dbConnectionProvider;
            _mapper = mapper;
        }

        public async Task HandleAsync(SaveDriversLicenseListCommand command)
        {
            try
            {
                var dbConnection = await _dbConnectionProvider.GetConnectionAsync();
                await _dbConnectionProvider.LockTable<DriversLicenseRecord>();
                var records = _mapper.Map<System.Collections.Generic.IEnumerable<DriversLicenseRecord>>(command.DriversLicenses);

                // A null mapping result is treated as empty here, so the loop does nothing. Each
                // record gets DateTime.Now read at its turn in the loop, which is local time
                // rather than UTC.
                foreach (var record in records ?? Enumerable.Empty<DriversLicenseRecord>())
                {
                    record.Created = DateTime.Now;
                }

                // Every record is inserted as a new row, with no check for rows already stored.
                await dbConnection.InsertAllAsync(records, runInTransaction: true);
            }
            catch (Exception ex)
            {
                Log.Error(ex, $"While saving driver's license records");
            }
            finally
            {
                _dbConnectionProvider.UnlockTable<DriversLicenseRecord>();
            }
        }
    }
}
