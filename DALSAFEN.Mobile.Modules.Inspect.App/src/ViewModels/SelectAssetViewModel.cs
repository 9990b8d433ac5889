/*
 * Loads all assets and the last-used asset ID when the page appears. It then serves them as a
 * two-group list, split into assets found by a Bluetooth scan and the rest, after applying a
 * debounced search filter. A SearchFilter change reaches the overridden OnPropertyChanged, which
 * cancels any pending delay and starts a new one. Only a delay that was not cancelled raises
 * notifications for FilteredGroups and ShowLastSelectedItem. Discovery gives the loaded list to
 * the scan service and collects serial-number matches for ScanTimeout before publishing them as
 * DiscoveredAssets. Selecting an asset records it as last used, then raises OnAssetSelected.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Collections.ObjectModel;
using System.Runtime.CompilerServices;
using System.Windows.Input;
using DALSAFEN.Mobile.Modules.Inspect.App.Views;
using DALSAFEN.Mobile.Modules.Inspect.Common.Models.Assets;
using DALSAFEN.Mobile.Modules.Inspect.Common.Services.Assets;
using DALSAFEN.Shared.Mobile.Framework.Common.Services;
using DALSAFEN.Shared.Mobile.Framework.Common.ViewModels;
using DALSAFEN.Shared.Mobile.Framework.Logging;
using DALSAFEN.Shared.Mobile.Framework.Services;
using DALSAFEN.Shared.Mobile.Framework.ViewModels;
using Xamarin.Forms;

namespace DALSAFEN.Mobile.Modules.Inspect.App.ViewModels
{
    internal class SelectAssetViewModel : BaseViewModel, IViewModelFor<SelectAssetView>
    {
        public AsyncEvent<ViewModelEventArgs> OnAssetSelected;

        public TimeSpan ScanTimeout { get; set; } = TimeSpan.FromSeconds(3);

        private List<IAsset> _newlyDiscoveredAssets = null;

        private IEnumerable<IAsset> _allAssets = [];
        /// <summary>
        /// Moves the last selected asset to the front without repeating it; for example, assets A,
        /// B, C with B last selected yield B, A, C.
        /// </summary>
        private IEnumerable<IAsset> _allAssetsWithLastUpdatedFirst
        {
            get
            {
                if (LastSelectedItem != null)
                {
                    return _allAssets
                        .Except([LastSelectedItem])
                        .Prepend(LastSelectedItem);
                }

                return _allAssets;
            }
        }

        private readonly IAssetService _assetService;
        private readonly ILastUsedAssetService _lastUsedAssetService;
        private readonly IAssetScanService _assetScanService;

        public string SearchFilter
        {
            get => base.GetValue<string>();
            set => base.SetValue(value);
        }

        public IAsset LastSelectedItem
        {
            get => base.GetValue<IAsset>();
            set
            {
                base.SetValue(value);
                OnPropertyChanged(nameof(ShowLastSelectedItem));
            }
        }

        public bool ShowLastSelectedItem
        {
            get => string.IsNullOrEmpty(SearchFilter) && LastSelectedItem != null;
        }

        public bool IsSearching
        {
            get => base.GetValue<bool>();
            set => base.SetValue(value);
        }

        /// <summary>
        /// The match is a case-insensitive substring test on Name or Plate, so "ab" matches a Name
        /// of "TAB-1". Assets with null names are skipped by the == true test. A blank or
        /// whitespace-only filter returns the whole list with the last selected asset first.
        /// </summary>
        public IEnumerable<IAsset> FilteredAssets
        {
            get
            {
                var lowerSearchTerm = SearchFilter?.ToLower();

                if (!string.IsNullOrWhiteSpace(SearchFilter))
                {
                    var result = _allAssets
                        ?.Where(asset => asset?.Name?.ToLower().Contains(lowerSearchTerm) == true || asset?.Plate?.ToLower().Contains(lowerSearchTerm) == true)
                        .ToList();
                    return result;
                }

                return _allAssetsWithLastUpdatedFirst;
            }
        }

        public IEnumerable<IAsset> DiscoveredAssets
        {
            get => base.GetValue<IEnumerable<IAsset>>();
            // The extra name passed to SetValue is FilteredGroups, the property derived from this
            // one.
            set => base.SetValue(value, nameof(DiscoveredAssets), nameof(FilteredGroups));
        }

        /// <summary>
        /// An observable list tagged with a Key; a null source list gives an empty group.
        /// </summary>
        public class Grouping<K, T> : ObservableCollection<T>
        {
            public K Key { get; set; }

            public Grouping(K key, IEnumerable<T> list)
            {
                Key = key;
                foreach (var item in list ?? Enumerable.Empty<T>())
                    this.Items.Add(item);
            }
        }

        /// <summary>
        /// Builds a new collection on each read. The group keyed true holds filtered assets whose
        /// Id is in DiscoveredAssets, and the group keyed false holds the others. For example,
        /// filtered IDs 1, 2, 3 with discovered {2} give true:[2], false:[1, 3]. Both groups exist
        /// even if one is empty, but no filtered assets gives no groups at all.
        /// </summary>
        public ObservableCollection<Grouping<bool, IAsset>> FilteredGroups
        {
            get
            {
                var discoveredIds = DiscoveredAssets?.Select(asset => asset.Id) ?? [];
                var filteredAssets = FilteredAssets?.ToArray();

                if (filteredAssets?.Any() == true)
                {
                    return new ObservableCollection<Grouping<bool, IAsset>>()
                    {
                        new Grouping<bool, IAsset>(
                            true,
                            filteredAssets?.Where(asset => discoveredIds.Contains(asset.Id))
                        ),
                        new Grouping<bool, IAsset>(
                            false,
                            filteredAssets?.Where(asset => !discoveredIds.Contains(asset.Id))
                        ),
                    };
                }

                return new ObservableCollection<Grouping<bool, IAsset>>();
            }
        }

        public ICommand SelectAssetCommand { get; set; }
        public ICommand SendLogsCommand { get; set; }

        public ICommand DiscoverBtAssetsCommand { get; set; }

        /// <summary>
        /// Debounce delays in milliseconds: 750 while a filter is typed, and 50 when the filter is
        /// cleared.
        /// </summary>
        internal int SEARCH_CLEAR_DELAY = 50;
        internal int SEARCH_DELAY = 750;
        /// <summary>
        /// Replaced on every SearchFilter change, so only the newest pending search can refresh the
        /// list.
        /// </summary>
        internal CancellationTokenSource _searchCancellationTokenSource = new CancellationTokenSource();

        public SelectAssetViewModel(IAssetService assetService, ILastUsedAssetService lastUsedAssetService, IAssetScanService assetScanService)
        {
            _assetService = assetService;
            _lastUsedAssetService = lastUsedAssetService;
            _assetScanService = assetScanService;

            base.IsLoading = true;
            SelectAssetCommand = new Command<IAsset>(SelectAsset);
            SendLogsCommand = new LoggingCommand(async () => await SendLogs(), "User tapped send logs", this);
            DiscoverBtAssetsCommand = new LoggingCommand(async () => await StartBluetoothDiscovery(), "User tapped retry discovery", this);
        }

        /// <summary>
        /// Because this method is async void, errors are logged here rather than thrown to the
        /// caller. IsLoading is cleared in finally whether or not loading succeeds.
        /// </summary>
        public override async void OnAppearing()
        {
            try
            {
                Log.Verbose($"SelectAssetViewModel.OnAppearing() started");
                base.IsLoading = true;
                var allAssets = await _assetService.GetAllAssetsAsync();
                // A null result becomes an empty list, so filtering and grouping still work.
                _allAssets = allAssets?.ToList() ?? [];

                var lastAssetId = await _lastUsedAssetService.GetLastUsedAssetIdAsync();
                // With no stored ID, the comparison uses the default value of the ID type.
                LastSelectedItem = _allAssets.FirstOrDefault(x => x.Id == lastAssetId.GetValueOrDefault());

                // FilteredGroups is computed from _allAssets, so the view must be told to reread
                // it.
                OnPropertyChanged(nameof(FilteredGroups));
            }
            catch (Exception ex)
            {
                Log.Error($"SelectAssetViewModel.OnAppearing() Exception: {ex}");
            }
            finally
            {
                base.IsLoading = false;
                Log.Verbose($"SelectAssetViewModel.OnAppearing() ended");
            }
        }

        /// <summary>
        /// The new search is not awaited. Typing "abc" quickly cancels the first two delays, so the
        /// list refreshes once, 750 ms after the last keystroke.
        /// </summary>
        private void TriggerSearch()
        {
            _searchCancellationTokenSource?.Cancel();
            _searchCancellationTokenSource?.Dispose();
            _searchCancellationTokenSource = new CancellationTokenSource();

            MonitorSearchTermAsync(_searchCancellationTokenSource.Token);
        }

        private async Task MonitorSearchTermAsync(CancellationToken token)
        {
            try
            {
                //only need a small delay before refreshing when clearing the filter
                if (!string.IsNullOrEmpty(SearchFilter))
                {
                    await Task.Delay(SEARCH_DELAY, token);
                }
                else
                {
                    await Task.Delay(SEARCH_CLEAR_DELAY, token);
                }

                // Guards against a cancellation that arrives after the delay has already finished.
                if (!token.IsCancellationRequested)
                {
                    OnPropertyChanged(nameof(FilteredGroups));
                    OnPropertyChanged(nameof(ShowLastSelectedItem));
                }
            }
            catch (TaskCanceledException)
            {
                //this is expected, ignore it
            }
            catch (Exception ex)
            {
                Log.Error(ex, $"Error in MonitorSearchTermAsync");
            }
        }

        /// <summary>
        /// Any SearchFilter notification that reaches here restarts the debounce; other names pass
        /// through unchanged.
        /// </summary>
        protected override void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            base.OnPropertyChanged(propertyName);

            if (propertyName == nameof(SearchFilter))
            {
                TriggerSearch();
            }
        }

        /// <summary>
        /// A null selection only logs. The asset is stored as last used before handlers run, and a
        /// missing handler awaits a completed task instead.
        /// </summary>
        private async void SelectAsset(IAsset selectedItem)
        {
            Log.Info($"SelectAssetViewModel.SelectAsset({selectedItem?.Name} [{selectedItem?.Id}]) started");

            if (selectedItem != null)
            {
                await _lastUsedAssetService.SetLastUsedAsset(selectedItem);
                await (OnAssetSelected?.InvokeAsync(this, new ViewModelEventArgs(selectedItem)) ?? Task.CompletedTask);
            }

            Log.Verbose($"SelectAssetViewModel.SelectAsset({selectedItem?.Name}) ended");
        }

        private Task SendLogs()
        {
            return Navigator.PushAsync<SendLogsPopupViewModel>(null);
        }

        /// <summary>
        /// IsSearching blocks overlapping scans, so a tap during a scan does nothing. If the scan
        /// throws, the error is logged and DiscoveredAssets keeps its previous value. IsSearching
        /// is reset either way.
        /// </summary>
        private async Task StartBluetoothDiscovery()
        {
            if (!IsSearching)
            {
                IsSearching = true;
                try
                {
                    // A fresh list per scan keeps earlier scan results from being merged in.
                    _newlyDiscoveredAssets = new List<IAsset>();

                    _assetScanService.SetAssetList(_allAssets);
                    _assetScanService.AssetDiscovered += AssetScanService_AssetDiscovered;

                    // The token cancels the scan after ScanTimeout, three seconds by default.
                    var tokenSource = new CancellationTokenSource(ScanTimeout);
                    await _assetScanService.ScanForAssets(tokenSource.Token);

                    _assetScanService.AssetDiscovered -= AssetScanService_AssetDiscovered;

                    DiscoveredAssets = _newlyDiscoveredAssets;
                    OnPropertyChanged(nameof(FilteredGroups));
                }
                catch (Exception ex)
                {
                    Log.Error(ex);
                }
                IsSearching = false;
            }
        }

        /// <summary>
        /// Maps a scanned device to the loaded asset with the same SerialNumber and ignores devices
        /// with no match. A repeated discovery adds the asset again, but FilteredGroups only tests
        /// ID membership, so the asset still appears once.
        /// </summary>
        private void AssetScanService_AssetDiscovered(DALSAFEN.Shared.Mobile.Framework.Common.Models.IAsset discoveredAsset)
        {
            var match = _allAssets?.FirstOrDefault(asset => asset.SerialNumber == discoveredAsset?.SerialNumber);
            if (match != null)
            {
                _newlyDiscoveredAssets?.Add(match);
            }
        }
    }
}
