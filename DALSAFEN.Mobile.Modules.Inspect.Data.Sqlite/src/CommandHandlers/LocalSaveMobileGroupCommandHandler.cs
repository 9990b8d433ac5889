/*
 * Saves a mobile group into the local MobileGroup table keyed by its Id. A missing row is
 * inserted, and an existing one has its name and PIN overwritten. Any database failure is logged
 * with the group's name and id and not rethrown.
 */
using System;
using System.Threading.Tasks;
using DALSAFEN.Mobile.Modules.Inspect.Data.Sqlite.Connections;
using DALSAFEN.Mobile.Modules.Inspect.Data.Sqlite.TableModels;
using DALSAFEN.Shared.Mobile.Framework.Services;
using DALSAFEN.Mobile.InTheField.Common.Commands;
using DALSAFEN.Shared.Mobile.Framework.Common.Commands;
using DALSAFEN.Shared.Mobile.Framework.Extensions;

namespace DALSAFEN.Mobile.Modules.Inspect.Data.Sqlite.CommandHandlers
{
    internal class LocalSaveMobileGroupCommandHandler : ILocalCommandHandler<ISaveMobileGroupCommand>
    {
        private readonly IDbConnectionProvider _connectionProvider;

        public LocalSaveMobileGroupCommandHandler(IDbConnectionProvider connectionProvider)
        {
            _connectionProvider = connectionProvider;
        }

        public async Task HandleAsync(ISaveMobileGroupCommand command)
        {
            // A null group returns before the connection is opened, so nothing is logged either.
            if (command.MobileGroup == null)
                return;

            try
            {
                var dbConnection = await _connectionProvider.GetConnectionAsync();

                // The lookup by Id decides between insert and update. The command's PIN goes into
                // CompanyPIN exactly as received, with no hashing.
                var savedMobileGroup = await dbConnection.Table<MobileGroup>().Where(mg => mg.Id == command.MobileGroup.Id).FirstOrDefaultAsync();

                if (savedMobileGroup == null)
                {
                    savedMobileGroup = new MobileGroup()
                    {
                        Id = command.MobileGroup.Id,
                        Name = command.MobileGroup.Name,
                        CompanyPIN = command.MobileGroup.PIN
                    };

                    await dbConnection.InsertAsync(savedMobileGroup);
                    // Returning here keeps a freshly inserted row from being updated again below.
                    return;
                }

                savedMobileGroup.CompanyPIN = command.MobileGroup.PIN;
                savedMobileGroup.Name = command.MobileGroup.Name;
                await dbConnection.UpdateAsync(savedMobileGroup);
            }
            catch (Exception exc)
            {
                Log.Error(exc, $"While saving {command?.MobileGroup?.Name} [{command?.MobileGroup?.Id}]");
            }
        }
    }
}
