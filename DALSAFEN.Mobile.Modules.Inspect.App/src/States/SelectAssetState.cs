/*
 * Asset picker state: when the view model is set it subscribes to asset selection, and on entry it
 * passes any assets given as initial data to the view model. A selection stores the asset in the
 * shared inspect context, tells the asset service, and moves to the asset's inspection history.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using DALSAFEN.Mobile.Modules.Inspect.App.ViewModels;
using DALSAFEN.Mobile.Modules.Inspect.Common.Models.Assets;
using DALSAFEN.Mobile.Modules.Inspect.Common.Services;
using DALSAFEN.Mobile.Modules.Inspect.Common.Services.Assets;
using DALSAFEN.Shared.Mobile.Framework.ApplicationStates;
using DALSAFEN.Shared.Mobile.Framework.Common.ViewModels;
using DALSAFEN.Shared.Mobile.Framework.Services;
using DALSAFEN.Shared.Mobile.Framework.ViewModels;

namespace DALSAFEN.Mobile.Modules.Inspect.App.States
{
    internal class SelectAssetState : BaseApplicationState, IStateViewModel<SelectAssetViewModel>
    {
        /// <summary>
        /// Shared inspect context that receives the selected asset.
        /// </summary>
        IInspectContextAccessor _contextAccessor;
        IAssetService _assetService;

        public SelectAssetState(IInspectContextAccessor contextAccessor,
                                 IAssetService assetService)
        {
            _contextAccessor = contextAccessor;
            _assetService = assetService;
        }


        #region Overriden Methods
        public override async Task SettingViewModelAsync(IViewModel viewModel)
        {
            Log.Verbose("SelectAssetState.SettingViewModelAsync() started");
            await base.SettingViewModelAsync(viewModel);

            if (CurrentViewModel is SelectAssetViewModel vm)
            {
                // Selection is handled by AssetSelected below.
                vm.OnAssetSelected += AssetSelected;
            }

            Log.Verbose("SelectAssetState.SettingViewModelAsync() ended");
        }

        public override Task StateEnteredAsync()
        {
            if (CurrentViewModel is SelectAssetViewModel vm)
            {
                // Only an IAsset sequence is shown; any other initial data leaves DiscoveredAssets
                // unchanged.
                if (InitialData is IEnumerable<IAsset> discoveredAssets)
                {
                    vm.DiscoveredAssets = discoveredAssets;
                }

            }
            return base.StateEnteredAsync();
        }

        #endregion

        #region Internal Methods

        // This event is called when the user clicks on an asset
        async Task AssetSelected(object source, ViewModelEventArgs e)
        {
            Log.Verbose("SelectAssetState.AssetSelected(" + (e?.GetInfo() as IAsset)?.Name + ") started");
            // Info that is not an IAsset gives null, which is then stored in the context and
            // passed to the asset service.
            IAsset selectedAsset = e.GetInfo() as IAsset;
            // The context is updated before the service call and the transition, so the next state
            // can read the chosen asset from it.
            _contextAccessor.SelectedAsset = selectedAsset;

            await _assetService.SelectAssetAsync(selectedAsset);
            await StateContext.TransitionToAsync<ViewAssetInspectionHistoryState>(null, true);

            Log.Verbose("SelectAssetState.AssetSelected(" + (e?.GetInfo() as IAsset)?.Name + ") ended");
        }

        #endregion
    }
}
