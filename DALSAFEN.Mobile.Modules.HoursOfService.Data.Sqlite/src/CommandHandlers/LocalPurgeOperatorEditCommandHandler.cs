/*
 * Removes every stored operator edit record that shares the EditGroupId of the command's
 * OperatorEdit. The matching rows are read first and then deleted one by one, with no table lock.
 * An exception is logged and ends the loop, leaving any rows not yet deleted in place.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using DALSAFEN.Mobile.Modules.HoursOfService.Common.Commands;
using DALSAFEN.Mobile.Modules.HoursOfService.Data.Sqlite.Connections;
using DALSAFEN.Mobile.Modules.HoursOfService.Data.Sqlite.TableModels;
using DALSAFEN.Shared.Mobile.Framework.Common.Commands;
using DALSAFEN.Shared.Mobile.Framework.Services;

namespace DALSAFEN.Mobile.Modules.HoursOfService.Data.Sqlite.CommandHandlers
{
    internal class LocalPurgeOperatorEditCommandHandler
        : ILocalCommandHandler<PurgeOperatorEditCommand>
    {
        private readonly IDbConnectionProvider _dbConnectionProvider;

        public LocalPurgeOperatorEditCommandHandler(
            IDbConnectionProvider dbConnectionProvider)
        {
            _dbConnectionProvider = dbConnectionProvider;
        }

        public async Task HandleAsync(PurgeOperatorEditCommand command)
        {
            // A null command or a null OperatorEdit returns before any database work, so no group
            // id is ever read from a null edit.
            if (command?.OperatorEdit == null)
            {
                return;
            }

            try
            {
                var db = await _dbConnectionProvider.GetConnectionAsync();

                var recordsToDelete =
                    await db.Table<OperatorEditRecord>()
                        .Where(record =>
                            record.EditGroupId == command.OperatorEdit.EditGroupId)
                        .ToArrayAsync();

                foreach (var record in recordsToDelete)
                {
                    // DeleteAsync with a record deletes by its primary key and returns the number
                    // of rows removed; zero is only logged, and the loop moves on to the next
                    // record.
                    if (await db.DeleteAsync(record) == 0)
                    {
                        Log.Info("Failed to delete operator edit record");
                    }
                }
            }
            catch (Exception ex)
            {
                Log.Error(ex);
            }
        }
    }
}
