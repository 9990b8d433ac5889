/*
 * Stores a driver's license locally by mapping the save command to a CachedDriversLicenseRecord
 * and writing it with insert-or-replace. No table lock is taken, and a failure is logged rather
 * than thrown.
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
    internal class LocalSaveCachedDriversLicenseCommandHandler
        : ILocalCommandHandler<SaveDriverLicenseCommand>
    {
        private readonly IDbConnectionProvider _dbConnectionProvider;
        private readonly IMapper _mapper;

        public LocalSaveCachedDriversLicenseCommandHandler(
            IDbConnectionProvider dbConnectionProvider,
            IMapper mapper)
        {
            _dbConnectionProvider = dbConnectionProvider;
            _mapper = mapper;
        }

        public async Task HandleAsync(SaveDriverLicenseCommand command)
        {
            try
            {
                var db = await _dbConnectionProvider.GetConnectionAsync();
                var record = _mapper.Map<CachedDriversLicenseRecord>(command);

                // If a row with the record's primary key already exists it is replaced rather than
                // duplicated; otherwise a new row is added.
                await db.InsertOrReplaceAsync(record);
            }
            catch (Exception ex)
            {
                Log.Error(ex, "While saving locally cached driver's license");
            }
        }
    }
}
