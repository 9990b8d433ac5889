/*
 * Holds the inspection history of the asset selected in the inspect context, with the company name
 * and the asset's name, plate and VIN for display. LoadData reads the selected asset's id and can
 * first ask the history service to download that asset's inspections. It then reads them back,
 * sorts them newest first and wraps each one in AssetHistoryInspection for binding. The Asset
 * setter re-announces the derived name, plate and VIN properties, and LoadData is virtual so
 * subclasses can extend loading.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using DALSAFEN.Mobile.Modules.Inspect.Common.Models.Assets;
using DALSAFEN.Mobile.Modules.Inspect.Common.Models.Inspections;
using DALSAFEN.Mobile.Modules.Inspect.Common.Services;
using DALSAFEN.Mobile.Modules.Inspect.Common.Services.Inspections;
using DALSAFEN.Shared.Mobile.Framework;
using DALSAFEN.Shared.Mobile.Framework.Extensions;
using DALSAFEN.Shared.Mobile.Framework.Security;
using DALSAFEN.Shared.Mobile.Framework.Services;
using DALSAFEN.Shared.Mobile.Framework.ViewModels;

namespace DALSAFEN.Mobile.Modules.Inspect.App.ViewModels
{
    internal class BaseAssetInspectionHistoryViewModel : BaseViewModel
    {
        protected ISecurityContextAccessor _securityContextAccessor;
        protected IInspectContextAccessor _contextAccessor;
        protected IAssetInspectionHistoryService _assetInspectionHistoryService;

        ObservableCollection<AssetHistoryInspection> _assetHistoryInspection;
        public ObservableCollection<AssetHistoryInspection> AssetHistoryInspections
        {
            get
            {
                return _assetHistoryInspection;
            }
            set
            {
                SetValue(ref _assetHistoryInspection, value);
            }
        }

        string _companyName;
        public string CompanyName
        {
            get
            {
                return _companyName;
            }
            set
            {
                SetValue(ref _companyName, value);
            }
        }

        IAsset _asset;
        public IAsset Asset
        {
            get
            {
                return _asset;
            }
            set
            {
                // The derived properties are re-announced only when SetValue reports that the
                // asset actually changed.
                if (SetValue(ref _asset, value))
                {
                    OnPropertyChanged(nameof(AssetName));
                    OnPropertyChanged(nameof(AssetPlate));
                    OnPropertyChanged(nameof(AssetVIN));
                }
            }
        }

        public string AssetName => Asset?.Name;
        /// <summary>
        /// Returns "None" when an asset is set but its plate is null or empty, and an empty string
        /// when no asset is set. AssetVIN follows the same rule for the VIN.
        /// </summary>
        public string AssetPlate
        {
            get
            {
                if (Asset != null)
                {
                    if (!string.IsNullOrEmpty(Asset.Plate))
                    {
                        return Asset.Plate;
                    }
                    else
                    {
                        return "None";
                    }
                }
                return string.Empty;
            }
        }
        public string AssetVIN
        {
            get
            {
                if (Asset != null)
                {
                    if (!string.IsNullOrEmpty(Asset.VIN))
                    {
                        return Asset.VIN;
                    }
                    else
                    {
                        return "None";
                    }
                }
                return string.Empty;
            }
        }

        bool _hasInspections;
        public bool HasInspections
        {
            get
            {
                return _hasInspections;
            }
            set
            {
                SetValue(ref _hasInspections, value);
            }
        }

        public BaseAssetInspectionHistoryViewModel(ISecurityContextAccessor securityContextAccessor,
            IInspectContextAccessor contextAccessor,
            IAssetInspectionHistoryService assetInspectionHistoryService)
        {
            _securityContextAccessor = securityContextAccessor;
            _contextAccessor = contextAccessor;
            _assetInspectionHistoryService = assetInspectionHistoryService;
        }

        /// <summary>
        /// Nothing is loaded without a selected asset. If downloadFirst is true, the download is
        /// awaited before the read, so the list that is read back already includes any downloaded
        /// inspections.
        /// </summary>
        public virtual async Task LoadData(bool downloadFirst = false)
        {
            // IsLoading is cleared when loading ends, whether it completes or either service call
            // throws.
            IsLoading = true;
            try
            {
                if (_contextAccessor?.SelectedAsset != null)
                {
                    var selectedAssetId = _contextAccessor?.SelectedAsset?.Id ?? 0;

                    if (downloadFirst)
                    {
                        await _assetInspectionHistoryService.DownloadInspections(selectedAssetId);
                    }

                    var inspections = await _assetInspectionHistoryService.GetInspections(selectedAssetId);
                    CompanyName = _securityContextAccessor?.MobileGroup?.Name;
                    // Assigned after both service calls, so the header fields change only once
                    // loading has succeeded.
                    Asset = _contextAccessor.SelectedAsset;
                    // Sorted by InspectedOn in descending order, so inspections dated day 9, day 2
                    // and day 5 are listed as 9, 5, 2.
                    AssetHistoryInspections = inspections.OrderByDescending(insp => insp?.InspectedOn).Select(insp => new AssetHistoryInspection(insp)).AsObservable();
                    // False for an empty result, which lets the view show an empty state.
                    HasInspections = AssetHistoryInspections?.Any() ?? false;
                }
                else
                {
                    // This branch leaves the previously loaded properties unchanged.
                    Log.Warning($"{nameof(BaseAssetInspectionHistoryViewModel)} - Attempted to load inspection history without a selected asset");
                }
            }
            finally
            {
                IsLoading = false;
            }
        }

        /// <summary>
        /// Wraps one inspection as a list row. Stage, Date and HasValidStage are read through
        /// Inspection, so replacing it re-announces all three.
        /// </summary>
        internal class AssetHistoryInspection : NotifyPropertyChangedBase
        {
            IInspection _inspection;
            public AssetHistoryInspection(IInspection inspection)
            {
                Inspection = inspection;
            }

            public IInspection Inspection
            {
                get
                {
                    return _inspection;
                }
                set
                {
                    if (SetValue(ref _inspection, value))
                    {
                        OnPropertyChanged(nameof(Stage));
                        OnPropertyChanged(nameof(Date));
                        OnPropertyChanged(nameof(HasValidStage));
                    }
                }
            }

            public string Stage => Inspection.InspectionStage;
            /// <summary>
            /// Takes the clock time of InspectedOn without its offset.
            /// </summary>
            public DateTime Date => Inspection.InspectedOn.DateTime;
            /// <summary>
            /// False for a null, empty or whitespace stage.
            /// </summary>
            public bool HasValidStage => !string.IsNullOrWhiteSpace(Stage);
        }
    }
}
