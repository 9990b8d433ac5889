/*
 * Writes the command's device id and enrollment short code into the single stored enrollment code
 * row. The table is left untouched when the command or its code is null. Errors are logged and not
 * rethrown.
 */
using System;
using System.Threading.Tasks;
using DALSAFEN.Mobile.Modules.Locate.Common.Commands;
using DALSAFEN.Mobile.Modules.Locate.Data.Sqlite.Connections;
using DALSAFEN.Mobile.Modules.Locate.Data.Sqlite.TableModels;
using DALSAFEN.Shared.Mobile.Framework.Common.Commands;
using DALSAFEN.Shared.Mobile.Framework.Services;


namespace DALSAFEN.Mobile.Modules.Locate.Data.Sqlite.CommandHandlers
{
    internal class LocalSaveEnrollmentCodeCommandHandler : ILocalCommandHandler<ISaveEnrollmentCode>
    {
        private readonly IDbConnectionProvider _connectionProvider;

        public LocalSaveEnrollmentCodeCommandHandler(IDbConnectionProvider connectionProvider)
        {
            _connectionProvider = connectionProvider;
        }
        public async Task HandleAsync(ISaveEnrollmentCode command)
        {
            if (command?.EnrollmentCode != null)
            {
                try
                {
                    var dbConnection = await _connectionProvider.GetConnectionAsync();
                    var existingTableRow = await dbConnection.Table<EnrollmentCode>().FirstOrDefaultAsync();
                    // No row is inserted here. The connection provider seeds an empty
                    // EnrollmentCode row when the table is empty, so the first row normally exists
                    // and is overwritten.
                    if (existingTableRow != null)
                    {
                        existingTableRow.DeviceId = command?.DeviceId;
                        // DeviceId is copied even when it is null, which clears any stored value.
                        existingTableRow.ShortCode = command?.EnrollmentCode?.ShortCode;
                        await dbConnection.UpdateAsync(existingTableRow);
                    }
                }
                catch (Exception e)
                {
                    Log.Error(e, "Error saving enrollment code");                    
                }
            }
        }
    }
}
