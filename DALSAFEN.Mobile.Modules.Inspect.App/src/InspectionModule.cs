/*
 * Implements the inspection module's entry points: display metadata, three sub-menu commands that
 * move the shared state machine, and lifecycle hooks. Select Asset and New Inspection route to
 * either asset discovery or manual asset selection by asking the asset service whether any asset
 * has a serial number. New Inspection skips that check and goes straight to form template
 * selection when the inspect context already holds a selected asset. Init subscribes a handler
 * that refetches all assets whenever the security context reports an active session, and OnExiting
 * clears the selected asset so the next visit starts without one.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using DALSAFEN.Mobile.Modules.Inspect.App.States;
using DALSAFEN.Mobile.Modules.Inspect.App.Views.ValueConverters;
using DALSAFEN.Mobile.Modules.Inspect.Common.Models;
using DALSAFEN.Mobile.Modules.Inspect.Common.Services;
using DALSAFEN.Mobile.Modules.Inspect.Common.Services.Assets;
using DALSAFEN.Shared.Mobile.Framework;
using DALSAFEN.Shared.Mobile.Framework.Common.DependencyInjector;
using DALSAFEN.Shared.Mobile.Framework.Common.Models;
using DALSAFEN.Shared.Mobile.Framework.Common.Services;
using DALSAFEN.Shared.Mobile.Framework.Logging;
using DALSAFEN.Shared.Mobile.Framework.Models;
using DALSAFEN.Shared.Mobile.Framework.Security;
using DALSAFEN.Shared.Mobile.Framework.Services;
using DALSAFEN.Shared.Mobile.Framework.StateMachines;
using Xamarin.Forms;

namespace DALSAFEN.Mobile.Modules.Inspect.App
{
    public class InspectionModule : IModule
    {
        /// <summary>
        /// One flag shared by all three commands, so while any one of them is navigating, every
        /// command's can-execute check returns false.
        /// </summary>
        private bool _navigationInProgress;
        private readonly IStateMachine _stateMachine;
        /// <summary>
        /// Holds the selected asset. New Inspection reads it to choose its route and OnExiting
        /// resets it to null.
        /// </summary>
        private readonly IInspectContextAccessor _inspectContextAccessor;
        /// <summary>
        /// Used both for the serial-number routing check and for the fetch on session change.
        /// </summary>
        private readonly IAssetService _assetService;

        public string DisplayName => Strings.Inspect_Title;

        public Type DefaultState => typeof(InspectWelcomeState);

        public string ScopeName => "inspect:module";

        public double Sequence => 50;

        public string UnauthorizedMessage => Strings.Module_UnauthorizedMessage;


        public string MarketingUrl => "https://www.fleet-vendor.example/solutions/compliance-management/inspect-driver-vehicle-and-asset-inspection-report/";

        /// <summary>
        /// GetType().Assembly resolves against the runtime type, so a subclass in another assembly
        /// would look for the embedded image there.
        /// </summary>
        public ImageSource Image => ImageSource.FromResource("DALSAFEN.Mobile.Modules.Inspect.App.inspect.png", GetType().Assembly);

        public InspectionModule(IStateMachine stateMachine, IInspectContextAccessor inspectContextAccessor, IAssetService assetService)
        {
            _stateMachine = stateMachine;
            _inspectContextAccessor = inspectContextAccessor;
            _assetService = assetService;
        }

        public IEnumerable<MenuItem> GetSubMenuItems()
        {
            // Each command sets _navigationInProgress before awaiting and clears it after, and its
            // can-execute delegate returns false while it is set, so one tap's transition cannot
            // be started again by a second tap; the flag is cleared even if a transition throws.
            return new List<MenuItem>
            {
                new MenuItem()
                {
                    Text = Strings.Menu_SelectAsset,
                    IconImageSource = (ImageSource)"grey_circle",
                    Command =
                        new LoggingCommand(async () =>
                        {
                            _navigationInProgress = true;
                            try
                            {
                                // Any asset with a non-empty serial number sends the user to
                                // discovery. No such asset, or a null asset list, falls back to
                                // the manual selection state.
                                bool hasBluetoothAssets = await HasBluetoothAssetsAsync();

                                if (hasBluetoothAssets)
                                {
                                    Log.Verbose("InspectionModule - navigating to asset discovery");
                                    await _stateMachine.TransitionToAsync<AssetDiscoveryState>();
                                }
                                else
                                {
                                    await _stateMachine.TransitionToAsync<SelectAssetState>();
                                }
                            }
                            finally
                            {
                                _navigationInProgress = false;
                            }
                        }, () => { return !_navigationInProgress; }, "User tapped Select Asset sub menu item", this)
                },
                new MenuItem()
                {
                    Text = Strings.Menu_NewInspection,
                    IconImageSource = (ImageSource)"grey_circle",
                    Command =
                        new LoggingCommand(async () =>
                        {
                            _navigationInProgress = true;
                            try
                            {
                                // With an asset already chosen, no asset fetch happens. Otherwise
                                // the routing is the same as Select Asset.
                                if (_inspectContextAccessor.SelectedAsset != null)
                                {
                                    await _stateMachine.TransitionToAsync<SelectFormTemplateState>();
                                }
                                else
                                {
                                    bool hasBluetoothAssets = await HasBluetoothAssetsAsync();

                                    if (hasBluetoothAssets)
                                    {
                                        Log.Verbose("InspectionModule - navigating to asset discovery");
                                        await _stateMachine.TransitionToAsync<AssetDiscoveryState>();
                                    }
                                    else
                                    {
                                        await _stateMachine.TransitionToAsync<SelectAssetState>();
                                    }
                                }
                            }
                            finally
                            {
                                _navigationInProgress = false;
                            }
                        }, () => { return !_navigationInProgress; }, "User tapped New Inspection sub menu item", this)
                },
                new MenuItem()
                {
                    Text = Strings.Menu_DeviceInspectionHistory,
                    IconImageSource = (ImageSource)"grey_circle",
                    Command =
                        new LoggingCommand(async () =>
                        {
                            _navigationInProgress = true;
                            try
                            {
                                // History needs no selected asset, so this command transitions
                                // without checking anything.
                                await _stateMachine.TransitionToAsync<ViewInspectionHistoryState>();
                            }
                            finally
                            {
                                _navigationInProgress = false;
                            }
                        }, () => { return !_navigationInProgress; }, "User tapped Device Inspection History sub menu item", this)
                }
            };
        }

        public Task Init(IDependencyContainer container)
        {
            // Stored in a static property, so it applies to every RelativeImageLinkConverter
            // instance rather than to one.
            RelativeImageLinkConverter.ServiceUriProvider = container.GetInstance<IServiceUriProvider>();
            ISecurityContextAccessor securityContext = container.GetInstance<ISecurityContextAccessor>();

            // The lambda is async and its exceptions cannot flow back to whoever raised the event,
            // which is why the fetch below catches everything itself.
            securityContext.ActiveSessionChanged += async (sender, e) =>
            {
                if (securityContext.IsActiveSession())
                {
                    try
                    {
                        // The returned assets are discarded. Only the call's effect inside the
                        // asset service matters here.
                        await _assetService.GetAllAssetsAsync();
                    }
                    catch (Exception ex)
                    {
                        // The failure is logged at verbose level and swallowed, so a failed fetch
                        // never reaches the event raiser.
                        Log.Verbose($"InspectionModule - asset fetch on session change failed: {ex.Message}");
                    }
                }
            };

            return Task.CompletedTask;
        }

        public Task OnEntering()
        {
            return Task.CompletedTask;
        }

        public Task OnExiting()
        {
            // After this, New Inspection on the next entry must route through asset selection
            // again.
            _inspectContextAccessor.SelectedAsset = null;
            return Task.CompletedTask;
        }

        public Task RequestRequiredPermissions()
        {
            return Task.CompletedTask;
        }

        private async Task<bool> HasBluetoothAssetsAsync()
        {
            var assets = await _assetService.GetAllAssetsAsync();
            // A null list makes ?.Any yield null, and comparing with true turns that into false.
            // For example, serial numbers null, "" and "X" give true, while null and "" alone give
            // false.
            return assets?.Any(asset => !string.IsNullOrEmpty(asset.SerialNumber)) == true;
        }
    }
}
