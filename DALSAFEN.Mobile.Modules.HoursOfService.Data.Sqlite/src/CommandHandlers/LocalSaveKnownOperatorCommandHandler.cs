/*
 * Records an operator's id and name in the known-operator table, but only when no row with that
 * operator id exists yet. Exceptions are logged and not rethrown.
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
    internal class LocalSaveKnownOperatorCommandHandler : ILocalCommandHandler<SaveKnownOperatorCommand>
    {
        #region - Private members -

        private readonly IDbConnectionProvider _dbConnectionProvider;

        #endregion

        #region - Construction -

        public LocalSaveKnownOperatorCommandHandler(IDbConnectionProvider dbConnectionProvider)
        {
            _dbConnectionProvider = dbConnectionProvider;
        }

        #endregion

        public async Task HandleAsync(SaveKnownOperatorCommand command)
        {
            try
            {
                var dbConnection = await _dbConnectionProvider.GetConnectionAsync();
                var existingRecords = await dbConnection.Table<KnownOperatorTableRecord>()
                    .Where(record => record.OperatorId == command.OperatorId)
                    .ToListAsync();

                // If a row already exists, nothing is written. A changed OperatorName for a known
                // id is therefore not stored, and a repeated command adds no duplicate row.
                if (!existingRecords.Any())
                {
                    var known = new KnownOperatorTableRecord {OperatorId = command.OperatorId, OperatorName = command.OperatorName};
                    await dbConnection.InsertAsync(known);
                }
            }
            catch (Exception e)
            {
                Log.Error(e, "While recording known operator");
            }
        }
    }
}
