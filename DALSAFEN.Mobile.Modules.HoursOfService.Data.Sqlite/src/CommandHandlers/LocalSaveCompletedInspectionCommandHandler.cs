/*
 * Saves a completed inspection by mapping the command's Inspection to a CompletedInspectionRecord
 * and writing it with insert-or-replace. The table is locked before the connection is fetched and
 * unlocked in finally. Exceptions are logged, not thrown.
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
    internal class LocalSaveCompletedInspectionCommandHandler
        : ILocalCommandHandler<SaveCompletedInspectionCommand>
    {
        private readonly IDbConnectionProvider _dbConnectionProvider;
        private readonly IMapper _mapper;

        public LocalSaveCompletedInspectionCommandHandler(
            IDbConnectionProvider dbConnectionProvider,
            IMapper mapper)
        {
            _dbConnectionProvider = dbConnectionProvider;
            _mapper = mapper;
        }

        public async Task HandleAsync(SaveCompletedInspectionCommand command)
        {
            try
            {
                await _dbConnectionProvider.LockTable<CompletedInspectionRecord>();

                var db = await _dbConnectionProvider.GetConnectionAsync();
                var record = _mapper.Map<CompletedInspectionRecord>(command.Inspection);
                // Insert-or-replace adds the row or overwrites the one with the same primary key;
                // the returned count tells how many rows were written.
                var insertOrUpdateCount = await db.InsertOrReplaceAsync(record);

                // A count of zero is not treated as an error: it is logged at info level and the
                // handler returns normally.
                if(insertOrUpdateCount == 0)
                    Log.Info("Inserted / updated 0 records for LocalSaveCompletedInspectionCommandHandler");
            }
            catch (Exception ex)
            {
                Log.Error(ex, "While saving completed HOS inspection");
            }
            finally
            {
                _dbConnectionProvider.UnlockTable<CompletedInspectionRecord>();
            }
        }
    }
}
