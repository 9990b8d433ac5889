/*
 * Application state shown while assets are being discovered. When the view model raises its
 * discovery timeout, the state leaves discovery and opens SelectAssetState, passing on the assets
 * found so far. The handler is attached when the state is entered and detached when it is exited,
 * so it is not left attached to the view model.
 */
using System.Threading.Tasks;
using DALSAFEN.Mobile.Modules.Inspect.App.ViewModels;
using DALSAFEN.Mobile.Modules.Inspect.Common.Models.Assets;
using DALSAFEN.Shared.Mobile.Framework.ApplicationStates;
using DALSAFEN.Shared.Mobile.Framework.Services;
using DALSAFEN.Shared.Mobile.Framework.ViewModels;

namespace DALSAFEN.Mobile.Modules.Inspect.App.States
{
    internal class AssetDiscoveryState : BaseApplicationState, IStateViewModel<AssetDiscoveryViewModel>
    {
        /// <summary>
        /// Returns false, so this state is not recorded in the navigation history.
        /// </summary>
        public override bool CanSaveInNavigateHistory => false;

        public override Task StateEnteredAsync()
        {
            if (CurrentViewModel is AssetDiscoveryViewModel discoveryVm)
            {
                discoveryVm.DiscoveryTimeout += DiscoveryVm_DiscoveryTimeout;
            }
            return base.StateEnteredAsync();
        }

        public override Task StateExitedAsync()
        {
            if (CurrentViewModel is AssetDiscoveryViewModel discoveryVm)
            {
                discoveryVm.DiscoveryTimeout -= DiscoveryVm_DiscoveryTimeout;
            }
            return base.StateExitedAsync();
        }

        /// <summary>
        /// Declared async void because it is an event handler, so no caller awaits it or sees its
        /// exceptions. The assets are read before any transition, while this state's view model is
        /// still current; null is passed on if that view model is not the discovery one. The state
        /// first pops itself off the stack and then moves to asset selection; this order matters.
        /// </summary>
        private async void DiscoveryVm_DiscoveryTimeout()
        {
            System.Collections.Generic.IEnumerable<IAsset> discoveredAssets = null;
            if (CurrentViewModel is AssetDiscoveryViewModel discoveryVm)
            {
                discoveredAssets = discoveryVm.DiscoveredAssets;
            }

            Log.Verbose($"{nameof(AssetDiscoveryState)} - Discovery complete, popping state from stack and moving to {nameof(SelectAssetState)}");
            await StateContext.TransitionToPreviousAsync(false);
            await StateContext.TransitionToAsync<SelectAssetState>(discoveredAssets, false);
        }
    }
}
