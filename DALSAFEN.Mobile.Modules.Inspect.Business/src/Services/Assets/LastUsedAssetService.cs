/*
 * Remembers the last asset each user picked, storing its id in application properties under
 * KEY_PREFIX plus the user's id. When the stored id changes to a non-null asset, it also starts a
 * form template query for that asset to pre-load its templates. Both public methods need a current
 * user; without one they log a warning and store nothing.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using DALSAFEN.Mobile.Modules.Inspect.Common.Models.Assets;
using DALSAFEN.Mobile.Modules.Inspect.Common.Models.FormTemplates;
using DALSAFEN.Mobile.Modules.Inspect.Common.Queries;
using DALSAFEN.Mobile.Modules.Inspect.Common.Services.Assets;
using DALSAFEN.Shared.Mobile.Framework.Common.Queries;
using DALSAFEN.Shared.Mobile.Framework.Security;
using DALSAFEN.Shared.Mobile.Framework.Services;

namespace DALSAFEN.Mobile.Modules.Inspect.Business.Services.Assets
{
    internal class LastUsedAssetService : ApplicationPropertiesManager<int?>, ILastUsedAssetService
    {
        #region Private Fields

        /// <summary>
        /// Example: for user id 42 the key is this prefix followed by "42".
        /// </summary>
        public const string KEY_PREFIX = "DALSAFEN.Mobile.Modules.Inspect.Business.Services.Assets.LastSelectedAssetService.";

        private readonly ISecurityContextAccessor _securityContextAccessor;
        private IOnlineThenLocalQueryHandler<IGetFormTemplatesQuery, IEnumerable<IFormTemplate>> _templateQueryHandler;

        #endregion

        #region Constructor

        public LastUsedAssetService(ISecurityContextAccessor securityContextAccessor,
                                     IOnlineThenLocalQueryHandler<IGetFormTemplatesQuery, IEnumerable<IFormTemplate>> templateQueryHandler)
        {
            _securityContextAccessor = securityContextAccessor;
            _templateQueryHandler = templateQueryHandler;
        }

        #endregion

        #region ILastUsedAssetService  

        public Task<int?> GetLastUsedAssetIdAsync()
        {
            if (_securityContextAccessor.User != null)
            {
                return LoadAsync(KEY_PREFIX + _securityContextAccessor.User.Id);
            }
            else
            {
                Log.Warning($"Tried to get last selected asset when {nameof(_securityContextAccessor)}.{nameof(_securityContextAccessor.User)} is null");
                // Returns a completed Task with a null id, so a caller that awaits this
                // with no user gets null.
                return Task.FromResult<int?>(null);
            }
        }


        public async Task SetLastUsedAsset(IAsset asset)
        {
            if (_securityContextAccessor.User != null)
            {
                var currentId = await GetLastUsedAssetIdAsync();
                // The change is measured before saving; a null asset with no stored id counts as
                // unchanged.
                bool changed = currentId != asset?.Id;

                // The id is saved even when unchanged; a null asset stores null.
                await SaveAsync(KEY_PREFIX + _securityContextAccessor.User.Id, asset?.Id);

                try
                {
                    if (changed && asset != null)
                    {
                        // The returned task is not awaited, so this method does not wait for
                        // templates to load, and the catch only sees exceptions raised before
                        // HandleAsync returns.
                        _templateQueryHandler.HandleAsync(new RefreshQuery(asset?.Id ?? 0));
                    }
                }
                catch (Exception ex)
                {
                    Log.Error(ex, $"While attempting to pre-load templates for asset {asset?.Name} [{asset?.Id}]");
                }
            }
            else
            {
                Log.Warning($"Tried to save last selected asset when {nameof(_securityContextAccessor)}.{nameof(_securityContextAccessor.User)} is null");
            }
        }


        /// <summary>
        /// Asks for the templates of one asset with components included, since SkipComponents is
        /// always false.
        /// </summary>
        private class RefreshQuery : IGetFormTemplatesQuery
        {
            public int AssetId { get; set; }
            public bool SkipComponents => false;
            public RefreshQuery(int assetId)
            {
                AssetId = assetId;
            }
        }

        #endregion
    }
}
