/*
 * Keeps the local asset store in step with the server and returns the merged asset list.
 * GetAllAssetsAsync reads local assets first. It sends the server the ids it already holds only
 * when the stored refresh record belongs to the current user and is younger than MaxAssetAge;
 * otherwise it sends none. Whatever the server returns as removed and new assets is applied to the
 * store and to the returned list. RefreshAssetAsync fetches one asset online and falls back to the
 * local copy. SelectAssetAsync only issues a local command. The nested query and command classes
 * just carry the arguments for these calls.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using DALSAFEN.Mobile.Modules.Inspect.Business.Models;
using DALSAFEN.Mobile.Modules.Inspect.Common.Commands;
using DALSAFEN.Mobile.Modules.Inspect.Common.Models.Assets;
using DALSAFEN.Mobile.Modules.Inspect.Common.Queries;
using DALSAFEN.Mobile.Modules.Inspect.Common.Services.Assets;
using DALSAFEN.Shared.Mobile.Framework.Common.Commands;
using DALSAFEN.Shared.Mobile.Framework.Common.DependencyInjector;
using DALSAFEN.Shared.Mobile.Framework.Common.Queries;
using DALSAFEN.Shared.Mobile.Framework.Common.Services;
using DALSAFEN.Shared.Mobile.Framework.Security;
using DALSAFEN.Shared.Mobile.Framework.Services;

namespace DALSAFEN.Mobile.Modules.Inspect.Business.Services.Assets
{
    internal class AssetService : IAssetService
    {
        #region Fields  

        /// <summary>
        /// One refresh record is kept under this key for all operators, so a full download by one
        /// user replaces another user's record.
        /// </summary>
        internal const string ASSET_REFRESH_KEY = "DALSAFEN.Mobile.Modules.Inspect.Business.Services.Assets.AssetService.ASSET_REFRESH_KEY";
        /// <summary>
        /// A stored refresh older than this, 20 hours by default, makes the next call ask the
        /// server for every asset.
        /// </summary>
        internal System.TimeSpan MaxAssetAge { get; set; } = System.TimeSpan.FromHours(20);

        private readonly IApplicationPropertiesManager<AssetRefresh> _refreshRepository;
        private readonly ISecurityContextAccessor _securityContextAccessor;
        private readonly ICommandQueryRunner _runner;

        #endregion

        #region Constructor  

        public AssetService(ICommandQueryRunner runner,
                            IApplicationPropertiesManager<AssetRefresh> refreshRepository,
                            ISecurityContextAccessor securityContextAccessor)
        {
            _runner = runner;
            _refreshRepository = refreshRepository;
            _securityContextAccessor = securityContextAccessor;
        }

        #endregion

        #region IAssetService  

        /// <summary>
        /// Any exception from the local read, the online query or the saves is logged, and the
        /// method returns an empty sequence, even if local assets had already been read.
        /// </summary>
        public async Task<IEnumerable<IAsset>> GetAllAssetsAsync()
        {
            try
            {
                Log.Verbose($"{nameof(AssetService)}.{nameof(GetAllAssetsAsync)}() entered");

                IEnumerable<IAsset> assets = await _runner.HandleLocalQuery<IGetAssetsQuery, IEnumerable<IAsset>>(new AssetQuery());
                // An empty id list asks the server for everything; a filled one lets it answer
                // with only new and removed assets.
                IEnumerable<int> assetIds = Enumerable.Empty<int>();

                var lastAssetRefresh = _refreshRepository.Load(ASSET_REFRESH_KEY);
                // With no stored record, the check below still fails because a null LastRefresh
                // never compares greater, so the ids stay empty.
                if (lastAssetRefresh?.OperatorId == _securityContextAccessor?.User?.Id)
                {
                    // Example: at 10:00 with the 20-hour default the cutoff is 14:00 the previous
                    // day, so a refresh at 15:00 then reuses local ids and one at 13:00 does not.
                    if (lastAssetRefresh?.LastRefresh > DateTimeOffset.Now.Subtract(MaxAssetAge))
                        assetIds = assets.Select(x => x.Id);
                }

                Log.Verbose($"{nameof(AssetService)}.{nameof(GetAllAssetsAsync)}() about to query online asset list");
                var onlineAssets = await _runner.HandleOnlineQuery<IGetSyncAssetsQuery, ISyncAssets<IAsset>>(new GetSyncAssetsQuery(assetIds));
                // When offline or given no result, the local assets are returned unchanged and the
                // refresh record is left as it was.
                if (!onlineAssets.IsOffine && onlineAssets.Result != null)
                {
                    var removedAssetIds = onlineAssets.Result.RemovedAssets;

                    Log.Verbose($"{nameof(AssetService)}.{nameof(GetAllAssetsAsync)}() Removing obsolete assets");
                    // Removed ids are deleted from the store before the new assets are saved.
                    await _runner.HandleLocalCommand<IRemoveAssetsCommand>(new RemoveAssetsCommand(removedAssetIds));

                    Log.Verbose($"{nameof(AssetService)}.{nameof(GetAllAssetsAsync)}() Saving new assets");
                    await _runner.HandleLocalCommand<SaveEntityCommand<IEnumerable<IAsset>>>(
                                new SaveEntityCommand<IEnumerable<IAsset>>(onlineAssets.Result.NewAssets, new AssetQuery()));

                    Log.Verbose($"{nameof(AssetService)}.{nameof(GetAllAssetsAsync)}() Saved assets locally");

                    // Local assets whose id also appears in NewAssets are dropped so the server's
                    // version replaces them instead of appearing twice.
                    var tempAssets = assets.Where(x => !onlineAssets.Result.NewAssets.Any(newAsset => newAsset.Id == x.Id)).ToList();

                    tempAssets.RemoveAll(asset => removedAssetIds.Contains(asset.Id));

                    tempAssets.AddRange(onlineAssets.Result.NewAssets);

                    // OrderBy is deferred; the Count at the exit log and the caller both enumerate
                    // it.
                    assets = tempAssets.OrderBy(asset => asset.Name);

                    // The time is stamped only when no ids were sent, so delta syncs do not extend
                    // the window and a full download recurs MaxAssetAge after the last full one.
                    if (!assetIds.Any())
                    {
                        // Without a user, the record is saved with operator id 0.
                        await _refreshRepository.SaveAsync(ASSET_REFRESH_KEY,
                                                                new AssetRefresh { LastRefresh = DateTimeOffset.Now, OperatorId = _securityContextAccessor?.User?.Id ?? 0 });
                    }
                }

                Log.Verbose($"{nameof(AssetService)}.{nameof(GetAllAssetsAsync)}() exiting successfully with {assets?.Count()} assets");

                return assets;
            }
            catch (System.Exception ex)
            {
                Log.Error(ex, "While getting all assets");
            }

            Log.Verbose($"{nameof(AssetService)}.{nameof(GetAllAssetsAsync)}() exiting with failure");
            return Enumerable.Empty<IAsset>();
        }


        /// <summary>
        /// Unlike GetAllAssetsAsync, this method has no try/catch, so exceptions from the runner
        /// reach the caller.
        /// </summary>
        public async Task<IAsset> RefreshAssetAsync(int assetId)
        {
            var refreshedResult = await _runner.HandleOnlineQuery<IGetAssetByIdQuery, IAsset>(new GetAssetByIdQuery() { AssetId = assetId });

            if (!refreshedResult.IsOffine && refreshedResult.Result != null)
            {
                // The single fetched asset is saved as a one-element list, without the AssetQuery
                // that GetAllAssetsAsync passes.
                await _runner.HandleLocalCommand<SaveEntityCommand<IEnumerable<IAsset>>>(new SaveEntityCommand<IEnumerable<IAsset>>(new[] { refreshedResult.Result }));
                return refreshedResult.Result;
            }

            // When offline, returns the local asset with that id, or null if it is absent or the
            // local query returns null.
            return (await _runner.HandleLocalQuery<IGetAssetsQuery, IEnumerable<IAsset>>(new AssetQuery()))?.FirstOrDefault(asset => asset.Id == assetId);
        }

        /// <summary>
        /// A null asset is ignored and no command is sent.
        /// </summary>
        public async Task SelectAssetAsync(IAsset asset)
        {
            if (asset != null)
            {
                await _runner.HandleLocalCommand<IUpdateAssetLastSelectedCommand>(new SelectAssetCommand() { SelectedAsset = asset });
            }
        }

        #endregion

        #region AssetQuery  

        /// <summary>
        /// Local asset query; this service never sets RecentAssetsOnly, so it stays false.
        /// </summary>
        private class AssetQuery : IGetAssetsQuery
        {
            #region Constructor

            public AssetQuery()
            {
            }

            #endregion

            #region Query

            public bool RecentAssetsOnly { get; set; }

            #endregion
        }
        #endregion


        #region GetSyncAssetsQuery  

        /// <summary>
        /// Carries the asset ids already held locally; an empty list requests a full download.
        /// </summary>
        private class GetSyncAssetsQuery : IGetSyncAssetsQuery
        {
            #region Fields 

            private IEnumerable<int> _assetIds;

            #endregion

            #region Constructor

            public GetSyncAssetsQuery(IEnumerable<int> assetIds)
            {
                _assetIds = assetIds;
            }

            #endregion

            #region Query

            public IEnumerable<int> AssetIds { get { return _assetIds; } set { _assetIds = value; } }

            #endregion
        }

        #endregion


        #region GetAssetByIdQuery  

        private class GetAssetByIdQuery : IGetAssetByIdQuery
        {

            #region Constructor

            public GetAssetByIdQuery()
            {
            }

            #endregion

            #region Query

            public int AssetId { get; set; }

            #endregion
        }

        #endregion


        #region RemoveAssetsCommand

        /// <summary>
        /// Carries the ids the server reported as removed, for deletion from the local store.
        /// </summary>
        private class RemoveAssetsCommand : IRemoveAssetsCommand
        {
            #region Fields 

            private IEnumerable<int> _assetIds;

            #endregion

            #region Constructor

            public RemoveAssetsCommand(IEnumerable<int> assetIds)
            {
                _assetIds = assetIds;
            }

            #endregion

            #region Command

            public IEnumerable<int> AssetIds { get { return _assetIds; } set { _assetIds = value; } }

            #endregion
        }

        #endregion


        #region SelectAssetCommand  

        /// <summary>
        /// Carries the asset whose last-selected state the local command updates.
        /// </summary>
        private class SelectAssetCommand : IUpdateAssetLastSelectedCommand
        {
            #region Constructor

            public SelectAssetCommand()
            {
            }

            #endregion

            #region Command

            public IAsset SelectedAsset { get; set; }

            #endregion
        }

        #endregion
    }
}
