/*
 * Popup view model that loads and lists the past inspections of one asset. LoadDataForDateAndAsset
 * looks the asset up by its core id and downloads its inspections when it is found. It then reads
 * the locally held inspections, keeps those on or after a cutoff, sorts them newest first, and
 * exposes them for binding. Selecting an inspection raises InspectionDetailsRequested through a
 * weak event manager. Both the cancel command and back navigation return to the previous state.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using DALSAFEN.Mobile.Modules.Inspect.App.Views;
using DALSAFEN.Mobile.Modules.Inspect.Common.Models.Assets;
using DALSAFEN.Mobile.Modules.Inspect.Common.Models.Inspections;
using DALSAFEN.Mobile.Modules.Inspect.Common.Services;
using DALSAFEN.Mobile.Modules.Inspect.Common.Services.Assets;
using DALSAFEN.Mobile.Modules.Inspect.Common.Services.Inspections;
using DALSAFEN.Shared.Mobile.Framework.Extensions;
using DALSAFEN.Shared.Mobile.Framework.Logging;
using DALSAFEN.Shared.Mobile.Framework.Security;
using DALSAFEN.Shared.Mobile.Framework.Services;
using DALSAFEN.Shared.Mobile.Framework.StateMachines;
using DALSAFEN.Shared.Mobile.Framework.ViewModels;
using Xamarin.CommunityToolkit.Helpers;

namespace DALSAFEN.Mobile.Modules.Inspect.App.ViewModels.Popups
{
    internal class AssetInspectionHistoryViewModel :
        BaseAssetInspectionHistoryViewModel,
        IViewModelFor<AssetInspectionHistoryView>,
        IHandleBackNavigation
    {
        /// <summary>
        /// Handlers are stored by a WeakEventManager, so subscribing does not keep the subscriber
        /// alive.
        /// </summary>
        public event EventHandler<IInspection> InspectionDetailsRequested
        {
            add => _inspectionDetailsEventManager?.AddEventHandler(value);
            remove => _inspectionDetailsEventManager?.RemoveEventHandler(value);
        }

        private readonly WeakEventManager<IInspection> _inspectionDetailsEventManager = new WeakEventManager<IInspection>();
        private readonly IStateMachine _stateMachine;
        private readonly IAssetService _assetService;

        public ICommand CancelCommand { get; set; }

        public ICommand InspectionSelectedCommand { get; set; }
        public DateTime SelectedDate { get => GetValue<DateTime>(); set => SetValue(value); }

        public Guid? AssetId { get; set; }

        public DateTimeOffset MaxHistoryDate { get; set; }

        public AssetInspectionHistoryViewModel(
            ISecurityContextAccessor securityContextAccessor,
            IInspectContextAccessor contextAccessor,
            IAssetInspectionHistoryService assetInspectionHistoryService,
            IStateMachine stateMachine,
            IAssetService assetService)
            : base(securityContextAccessor, contextAccessor, assetInspectionHistoryService)
        {
            CancelCommand = new LoggingCommand(async () => await Cancel(), "User closed Asset Inspection History", this);
            InspectionSelectedCommand = new LoggingCommand<AssetHistoryInspection>(InspectionSelected, "User selected an inspection", this);
            _stateMachine = stateMachine;
            _assetService = assetService;

            // Starts as an empty collection, so the final HasInspections check has something to
            // test when no asset id is given.
            AssetHistoryInspections = new ObservableCollection<AssetHistoryInspection>();
        }

        /// <summary>
        /// Sets IsLoading for the duration of the load and resets SelectedDate to today's date.
        /// When assetId is null, no inspections are read and the existing collection is kept.
        /// </summary>
        public async Task LoadDataForDateAndAsset(Guid? assetId, DateTimeOffset maxHistory)
        {
            IsLoading = true;

            AssetId = assetId;
            MaxHistoryDate = maxHistory;
            SelectedDate = DateTime.Now.Date;
            OnPropertyChanged("SelectedDate");

            if (AssetId != null)
            {
                var assets = await _assetService.GetAllAssetsAsync();
                // The lookup matches on CoreAssetId. The download and the local read that follow
                // use the matched asset's own Id.
                var asset = assets.FirstOrDefault(a => a.CoreAssetId == AssetId);
                IEnumerable<IInspection> localInspections = null;

                if (asset != null)
                {
                    await _assetInspectionHistoryService.DownloadInspections(asset.Id);
                    localInspections = await _assetInspectionHistoryService.GetInspections(asset.Id);
                }
                else
                {
                    // With no matching asset, nothing is downloaded, Asset becomes null, and the
                    // local inspections are read using the core asset id as the key.
                    Log.Warning($"{nameof(AssetInspectionHistoryViewModel)} - Did not find inspect asset by id ({AssetId}), " +
                        $"so could not download inspections or show asset details");
                    localInspections = await _assetInspectionHistoryService.GetInspections(AssetId.Value);
                }

                CompanyName = _securityContextAccessor?.MobileGroup?.Name;
                Asset = asset;
                // Keeps inspections whose InspectedOn is on or after the cutoff and sorts them
                // newest first. For example, with a cutoff at day 10, inspections on days 5, 10
                // and 12 become the list 12, then 10.
                AssetHistoryInspections = localInspections
                                            .Where(insp => insp.InspectedOn >= MaxHistoryDate)
                                            .OrderByDescending(insp => insp.InspectedOn)
                                            .Select(insp => new AssetHistoryInspection(insp))
                                            .AsObservable();
            }

            // Reflects whichever collection is current, including the one from before when AssetId
            // is null.
            HasInspections = AssetHistoryInspections.Any();
            IsLoading = false;
        }

        /// <summary>
        /// Back navigation is routed through CancelCommand, so both ways of closing the popup take
        /// the same path to the previous state.
        /// </summary>
        protected override void NavigateBack(object args)
        {
            CancelCommand?.Execute(null);
        }

        private async Task Cancel()
        {
            await _stateMachine.TransitionToPreviousAsync(true);
        }

        internal void InspectionSelected(AssetHistoryInspection completedInspection)
        {
            // A null selection raises the event with a null inspection.
            _inspectionDetailsEventManager.RaiseEvent(this, completedInspection?.Inspection, nameof(InspectionDetailsRequested));
        }
    }
}
