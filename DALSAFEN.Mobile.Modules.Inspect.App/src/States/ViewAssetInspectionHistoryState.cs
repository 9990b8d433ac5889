/*
 * Shows the inspection history of the asset selected in the shared inspect context and lets the
 * operator open one past inspection or start a new one. On entry the asset is taken from a static
 * cache shared by all instances. On a cache miss it is instead refreshed from the asset service
 * and stored in both the context and the cache, and its history is downloaded when none is stored
 * locally. The view model then loads its data; any failure in these steps is logged and the load
 * is skipped.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using DALSAFEN.Mobile.Modules.Inspect.App.Models;
using DALSAFEN.Mobile.Modules.Inspect.App.ViewModels;
using DALSAFEN.Mobile.Modules.Inspect.Common.Models.Assets;
using DALSAFEN.Mobile.Modules.Inspect.Common.Models.Inspections;
using DALSAFEN.Mobile.Modules.Inspect.Common.Services;
using DALSAFEN.Mobile.Modules.Inspect.Common.Services.Assets;
using DALSAFEN.Mobile.Modules.Inspect.Common.Services.Downloaders;
using DALSAFEN.Mobile.Modules.Inspect.Common.Services.Inspections;
using DALSAFEN.Shared.Mobile.Framework.ApplicationStates;
using DALSAFEN.Shared.Mobile.Framework.Common.ViewModels;
using DALSAFEN.Shared.Mobile.Framework.Services;
using DALSAFEN.Shared.Mobile.Framework.ViewModels;

namespace DALSAFEN.Mobile.Modules.Inspect.App.States
{
    internal class ViewAssetInspectionHistoryState :
        BaseApplicationState,
        IStateViewModel<ViewAssetInspectionHistoryViewModel>
    {
        /// <summary>
        /// A single cache is shared by every instance of this state, keyed by asset id and created
        /// with a capacity of 10.
        /// </summary>
        private static int _maxCacheSize = 10;
        private static readonly ConcurrentMaxCache<int, IAsset> _assetCache = new ConcurrentMaxCache<int, IAsset>(_maxCacheSize);

        private readonly IAssetService _assetService;
        private readonly IInspectContextAccessor _contextAccessor;
        private readonly IAssetInspectionHistoryService _assetInspectionHistoryService;
        private readonly IInspectionDownloader _inspectionDownloader;

        public ViewAssetInspectionHistoryState(
            IAssetService assetService,
            IAssetInspectionHistoryService assetInspectionHistoryService,
            IInspectContextAccessor contextAccessor,
            IInspectionDownloader inspectionDownloader)
        {
            this._assetService = assetService;
            this._assetInspectionHistoryService = assetInspectionHistoryService;
            this._contextAccessor = contextAccessor;
            this._inspectionDownloader = inspectionDownloader;
        }

		public override async Task StateEnteredAsync()
		{
            try
            {
                await base.StateEnteredAsync();
                IViewModel currentViewModel = this.CurrentViewModel;
                if (currentViewModel is ViewAssetInspectionHistoryViewModel viewModel)
                {
                    // get the asset from the cache, or else from the asset service, based on the id we have now    
                    IAsset asset = _assetCache.Get(_contextAccessor.SelectedAsset.Id);
                    if(asset == null)
                    {
                        asset = await _assetService.RefreshAssetAsync(_contextAccessor.SelectedAsset?.Id ?? 0);
                        // The refreshed asset replaces the context's selection, so the history
                        // lookups below use its id.
                        _contextAccessor.SelectedAsset = asset;
                        _assetCache.Add(asset.Id, asset);

                        // Check to see if we have history for the asset. If not, get it
                        var inspections = await _assetInspectionHistoryService.GetInspections(_contextAccessor.SelectedAsset.Id);
                        // Null or empty local history triggers a download for this one asset only.
                        if(inspections == null || !inspections.Any())
                        {
                            await _inspectionDownloader.DownloadSingleAssetHistory(_contextAccessor.SelectedAsset);
                        }
                    }
                    else
                    {
                        _contextAccessor.SelectedAsset = asset;
                    }

                    // Runs for both cache hits and misses, once the context holds the asset.
                    await viewModel.LoadData(false);
                }
            }
            catch(Exception e)
            {
                Log.Error(e);
            }
		}

        public override async Task SettingViewModelAsync(IViewModel viewModel)
        {
            await base.SettingViewModelAsync(viewModel);

            if (this.CurrentViewModel is ViewAssetInspectionHistoryViewModel vm)
            {
                vm.OnItemTapped += ViewSingleHistory;
                vm.OnStartInspection += StartInspection;
            }
        }

        /// <summary>
        /// Empties the shared cache, so the next entry for any asset refreshes it from the service
        /// and checks its history again.
        /// </summary>
        internal void ClearCache()
        {
            _assetCache.Clear();
        }
        private async Task StartInspection(object source, ViewModelEventArgs e)
        {
            // Starting an inspection goes to template selection with no initial data; the selected
            // asset stays in the context for that state to use.
            await this.StateContext.TransitionToAsync<SelectFormTemplateState>(null, false);
        }

        /// <summary>
        /// Passes the tapped inspection to the single-history state, or null if the payload is not
        /// an IInspection.
        /// </summary>
        private Task ViewSingleHistory(object source, ViewModelEventArgs e)
        {
            var inspection = e.GetInfo() as IInspection;
            // Go to view a single inspection history page
            return this.StateContext.TransitionToAsync<ViewSingleHistoryState>(inspection, false);
        }
    }
}
