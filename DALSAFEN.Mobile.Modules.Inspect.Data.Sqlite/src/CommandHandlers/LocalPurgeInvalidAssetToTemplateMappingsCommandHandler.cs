/*
 * Deletes every local asset-to-form-template mapping whose AssetId is 0 and logs how many rows
 * went. Any exception is logged and swallowed, so the caller's task completes normally even when
 * the delete fails.
 */
using System;
using DALSAFEN.Mobile.Modules.Inspect.Common.Commands;
using DALSAFEN.Shared.Mobile.Framework.Common.Commands;
using System.Threading.Tasks;
using DALSAFEN.Mobile.Modules.Inspect.Data.Sqlite.Connections;
using DALSAFEN.Mobile.Modules.Inspect.Data.Sqlite.TableModels;
using DALSAFEN.Shared.Mobile.Framework.Services;

namespace DALSAFEN.Mobile.Modules.Inspect.Data.Sqlite.CommandHandlers
{
    class LocalPurgeInvalidAssetToTemplateMappingsCommandHandler : ILocalCommandHandler<PurgeInvalidAssetToTemplateMappingsCommand>
    {
        private readonly IDbConnectionProvider _connectionProvider;

        public LocalPurgeInvalidAssetToTemplateMappingsCommandHandler(IDbConnectionProvider connectionProvider)
        {
            _connectionProvider = connectionProvider;
        }

        public async Task HandleAsync(PurgeInvalidAssetToTemplateMappingsCommand command)
        {
            try
            {
                var dbConnection = await _connectionProvider.GetConnectionAsync();
                // An AssetId of 0 is the int default, so these are mappings stored without an
                // asset. DeleteAsync returns the number of rows removed, which feeds the log line
                // below.
                var deleteCount = await dbConnection.Table<AssetFormTemplate>().DeleteAsync(mapping => mapping.AssetId == 0);
                Log.Info($"Deleted {deleteCount} AssetFormTemplate records without an asset ID");
            }
            catch(Exception ex)
            {
                Log.Error(ex, nameof(LocalPurgeInvalidAssetToTemplateMappingsCommandHandler));
            }
        }
    }
}
