/*
 * Records when the current operator last picked an asset by stamping LastSelected on the matching
 * OperatorAsset row with the current UTC time. It only updates an existing row and never inserts
 * one.
 */
using System;
using DALSAFEN.Mobile.Modules.Inspect.Data.Sqlite.Connections;
using DALSAFEN.Mobile.Modules.Inspect.Data.Sqlite.TableModels;
using System.Threading.Tasks;
using DALSAFEN.Mobile.Modules.Inspect.Common.Commands;
using DALSAFEN.Shared.Mobile.Framework.Common.Commands;
using DALSAFEN.Shared.Mobile.Framework.Security;

namespace DALSAFEN.Mobile.Modules.Inspect.Data.Sqlite.CommandHandlers
{
    internal class LocalUpdateAssetLastSelectedCommandHandler : ILocalCommandHandler<IUpdateAssetLastSelectedCommand>
    {
        private readonly IDbConnectionProvider _connectionProvider;
        private readonly ISecurityContextAccessor _securityContextAccessor;

        public LocalUpdateAssetLastSelectedCommandHandler(IDbConnectionProvider connectionProvider, ISecurityContextAccessor securityContextAccessor)
        {
            _connectionProvider = connectionProvider;
            _securityContextAccessor = securityContextAccessor;
        }

        public async Task HandleAsync(IUpdateAssetLastSelectedCommand command)
        {
            if (command?.SelectedAsset == null)
                return;

            var dbConnection = await _connectionProvider.GetConnectionAsync();

            // With no signed-in user the operator id falls back to 0, so only rows stored with
            // OperatorId 0 can match.
            var operatorId = _securityContextAccessor?.User?.Id ?? 0;

            var savedAsset = await dbConnection.Table<OperatorAsset>().Where(ast => ast.Id == command.SelectedAsset.Id && ast.OperatorId == operatorId).FirstOrDefaultAsync();

            // If no row exists for this asset and operator, nothing is written and the selection
            // goes unrecorded.
            if (savedAsset == null)
                return;

            savedAsset.LastSelected = DateTime.UtcNow;

            await dbConnection.UpdateAsync(savedAsset);
        }
    }
}
