/*
 * Removes the current operator's local OperatorAsset rows for a list of asset ids, deleting in
 * batches of 300 and summing the per-batch row counts. A null or empty id list does nothing, and a
 * mismatch between requested and deleted counts is only logged as a warning. Failures inside the
 * try block are logged and swallowed, but an exception from obtaining the connection reaches the
 * caller.
 */
using System;
using System.Linq;
using DALSAFEN.Mobile.Modules.Inspect.Data.Sqlite.TableModels;
using DALSAFEN.Mobile.Modules.Inspect.Data.Sqlite.Connections;
using System.Threading.Tasks;
using DALSAFEN.Mobile.Modules.Inspect.Common.Commands;
using DALSAFEN.Shared.Mobile.Framework.Common.Commands;
using DALSAFEN.Shared.Mobile.Framework.Security;
using DALSAFEN.Shared.Mobile.Framework.Services;

namespace DALSAFEN.Mobile.Modules.Inspect.Data.Sqlite.CommandHandlers
{
    class LocalRemoveAssetsCommandHandler : ILocalCommandHandler<IRemoveAssetsCommand>
    {
        private readonly IDbConnectionProvider _connectionProvider;
        private readonly ISecurityContextAccessor _securityContextAccessor;

        public LocalRemoveAssetsCommandHandler(IDbConnectionProvider connectionProvider, ISecurityContextAccessor securityContextAccessor)
        {
            _connectionProvider = connectionProvider;
            _securityContextAccessor = securityContextAccessor;
        }

        public async Task HandleAsync(IRemoveAssetsCommand command)
        {
            var dbConnection = await _connectionProvider.GetConnectionAsync();

            try
            {
                if (command?.AssetIds?.Any() == true)
                {
                    Log.Verbose($"LocalRemoveAssetsCommandHandler - Starting to clear old asset records");

                    var assetCount = command.AssetIds.Count();
                    const int batchSize = 300;
                    var deletedRecords = 0;

                    // With no signed-in user the id falls back to 0, so only rows stored with
                    // OperatorId 0 can match.
                    var operatorId = _securityContextAccessor?.User?.Id ?? 0;

                    // Example: 650 ids give batches at skip 0, 300 and 600, covering 300, 300 and
                    // 50 ids in three deletes.
                    for (var skipCount = 0; skipCount < assetCount; skipCount += batchSize)
                    {
                        var batchIds = command.AssetIds.Skip(skipCount).Take(batchSize);
                        deletedRecords += await dbConnection.Table<OperatorAsset>().DeleteAsync(x => batchIds.Contains(x.Id) && x.OperatorId == operatorId);
                    }

                    // Ids that belong to another operator, or that are no longer stored, are not
                    // deleted, so the total can fall short of the requested count.
                    if (deletedRecords != command.AssetIds?.Count())
                    {
                        Log.Warning($"LocalRemoveAssetsCommandHandler - Attempted to delete {command.AssetIds?.Count()} records, but deleted {deletedRecords}");
                    }
                    Log.Verbose($"LocalRemoveAssetsCommandHandler - Finished clearing old asset records");
                }
            }
            catch (Exception ex)
            {
                Log.Error(ex);
            }
        }
    }
}
