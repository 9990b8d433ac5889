/*
 * Runs a timed scan for nearby assets each time the view appears, keeping only scan hits that
 * match an asset from the asset service's full list. OnAppearing loads the known assets, hands
 * them to the scan service, subscribes to AssetDiscovered and awaits the scan under a token
 * cancelled after ScanTimeout. It then unsubscribes and raises DiscoveryTimeout, after which
 * listeners can read DiscoveredAssets.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using DALSAFEN.Mobile.Modules.Inspect.App.Views;
using DALSAFEN.Mobile.Modules.Inspect.Common.Models.Assets;
using DALSAFEN.Mobile.Modules.Inspect.Common.Services.Assets;
using DALSAFEN.Shared.Mobile.Framework.Common.Services;
using DALSAFEN.Shared.Mobile.Framework.ViewModels;

namespace DALSAFEN.Mobile.Modules.Inspect.App.ViewModels
{
    internal class AssetDiscoveryViewModel : BaseViewModel,
        IViewModelFor<AssetDiscoveryView>
    {
        /// <summary>
        /// Raised once the scan call returns, for whatever reason it returned; it carries no data,
        /// so handlers read DiscoveredAssets.
        /// </summary>
        public event Action DiscoveryTimeout;

        IEnumerable<IAsset> _knownAssets;
        /// <summary>
        /// Replaced with a new list on every appearance, so earlier results are dropped; it is null
        /// until the first load completes.
        /// </summary>
        List<IAsset> _discoveredAssets;
        public IEnumerable<IAsset> DiscoveredAssets => _discoveredAssets;

        private readonly IAssetScanService _assetScanService;
        private readonly IAssetService _assetService;

        /// <summary>
        /// Read when the token source is created, so a change takes effect on the next appearance.
        /// </summary>
        public TimeSpan ScanTimeout { get; set; } = TimeSpan.FromSeconds(3);

        public AssetDiscoveryViewModel(
            IAssetScanService assetScanService,
            IAssetService assetService)
        {
            _assetScanService = assetScanService;
            _assetService = assetService;
        }

        public async override void OnAppearing()
        {
            base.OnAppearing();

            _knownAssets = await _assetService.GetAllAssetsAsync();
            _discoveredAssets = new List<IAsset>();

            _assetScanService.SetAssetList(_knownAssets);
            _assetScanService.AssetDiscovered += AssetScanService_AssetDiscovered;

            // The source cancels its token by itself once ScanTimeout elapses, three seconds by
            // default.
            var assetScanTimeout = new CancellationTokenSource(ScanTimeout);
            await _assetScanService.ScanForAssets(assetScanTimeout.Token);

            // Without this, every appearance would add one more handler, and each discovery would
            // be added once per handler.
            _assetScanService.AssetDiscovered -= AssetScanService_AssetDiscovered;
            DiscoveryTimeout?.Invoke();
        }

        private void AssetScanService_AssetDiscovered(Shared.Mobile.Framework.Common.Models.IAsset discoveredAsset)
        {
            // find known asset from AssetScanService
            var knownAsset = _knownAssets?.FirstOrDefault(asset => asset.SerialNumber == discoveredAsset?.SerialNumber);

            // if we find a match in the asset list we want to remain agnostic and only add from our list of known Assets
            if (knownAsset != null)
            {
                // The known instance is stored rather than the scanned one; a serial number
                // reported twice is added twice.
                _discoveredAssets?.Add(knownAsset);
            }
        }
    }
}
