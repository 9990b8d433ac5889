using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using DALSAFEN.Mobile.Modules.Inspect.Common.Models.Assets;
using DALSAFEN.Mobile.Modules.Inspect.Data.Sqlite.Connections;
using DALSAFEN.Mobile.Modules.Inspect.Data.Sqlite.TableModels;
using DALSAFEN.Shared.Mobile.Framework.Common.Commands;
using DALSAFEN.Shared.Mobile.Framework.Security;

namespace DALSAFEN.Mobile.Modules.Inspect.Data.Sqlite.CommandHandlers
{
    /// <summary>
    /// Stores downloaded assets for the signed-in operator, one row per asset id and operator. An
    /// asset already stored is updated in place, so its LastSelected time is kept.
    /// </summary>
    internal class LocalSaveAssetsCommandHandler : ILocalCommandHandler<SaveEntityCommand<IEnumerable<IAsset>>>
    {
        private readonly IDbConnectionProvider _connectionProvider;
        private readonly ISecurityContextAccessor _securityContextAccessor;

        public LocalSaveAssetsCommandHandler(IDbConnectionProvider connectionProvider, ISecurityContextAccessor securityContextAccessor)
        {
            _connectionProvider = connectionProvider;
            _securityContextAccessor = securityContextAccessor;
        }

        public async Task HandleAsync(SaveEntityCommand<IEnumerable<IAsset>> command)
        {
            if (command?.Entity == null)
                return;

            var dbConnection = await _connectionProvider.GetConnectionAsync();

            // As in the other asset handlers, no signed-in user stores the rows under operator 0.
            var operatorId = _securityContextAccessor?.User?.Id ?? 0;
            var mobileGroupId = _securityContextAccessor?.MobileGroup?.Id ?? 0;

            foreach (var asset in command.Entity)
            {
                var savedAsset = await dbConnection.Table<OperatorAsset>().Where(ast => ast.Id == asset.Id && ast.OperatorId == operatorId).FirstOrDefaultAsync()
                    ?? new OperatorAsset { Id = asset.Id, OperatorId = operatorId };

                savedAsset.MobileGroupId = mobileGroupId;
                savedAsset.CoreAssetId = asset.CoreAssetId;
                savedAsset.Name = asset.Name;
                savedAsset.Description = asset.Description;
                savedAsset.ImageUrl = asset.ImageUrl;
                savedAsset.BranchText = asset.BranchText;
                savedAsset.VIN = asset.VIN;
                savedAsset.Plate = asset.Plate;
                savedAsset.Retrieved = asset.Retrieved;
                savedAsset.Odometer = asset.Odometer ?? 0;
                savedAsset.EngineHours = asset.EngineHours ?? 0;
                savedAsset.SerialNumber = asset.SerialNumber;

                if (savedAsset.LocalKey == 0)
                    await dbConnection.InsertAsync(savedAsset);
                else
                    await dbConnection.UpdateAsync(savedAsset);
            }
        }
    }
}
