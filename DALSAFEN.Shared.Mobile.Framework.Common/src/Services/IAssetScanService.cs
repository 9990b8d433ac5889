/*
 * Scans for assets and raises AssetDiscovered for each one found. SetAssetList supplies the assets
 * to match against. The cancellation token is nullable and defaults to null.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using DALSAFEN.Shared.Mobile.Framework.Common.Models;

namespace DALSAFEN.Shared.Mobile.Framework.Common.Services
{
    public interface IAssetScanService
    {
        event Action<IAsset> AssetDiscovered;

        Task ScanForAssets(CancellationToken? cancellationToken = null);

        void SetAssetList(IEnumerable<IAsset> assetList);
    }
}
