/*
 * Extends the edit-logs tab with a toggle between a preview of the edited log and the original
 * entries. The preview merges the base entries with the added and deleted entries, sorts them by
 * occurrence time and maps them to display items. The original view shows the base entries alone.
 * Each toggle raises notifications for the toolbar text and combined list, and it refreshes the
 * assignment preview.
 */
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Windows.Input;
using AutoMapper;
using Rg.Plugins.Popup.Services;
using DALSAFEN.Mobile.Modules.HoursOfService.App.Models;
using DALSAFEN.Mobile.Modules.HoursOfService.App.ViewModels.Tabs;
using DALSAFEN.Mobile.Modules.HoursOfService.Common.Services;
using DALSAFEN.Shared.HoursOfService.Common.Models;
using DALSAFEN.Shared.HoursOfService.Common.Services;
using DALSAFEN.Shared.Mobile.Framework.Logging;
using DALSAFEN.Shared.Mobile.Framework.Services;

namespace DALSAFEN.Mobile.Modules.HoursOfService.App.ViewModels
{
    internal class BaseEditLogWithDiffViewModel : BaseEditLogsTabViewModel
    {
        public ICommand ShowOriginalCommand { get; set; }

        public bool IsOriginalVisible
        {
            get => GetValue<bool>();
            // ToolbarButtonText and CombinedEntries are computed from this flag, so they are
            // invalidated with it or the page would keep stale values.
            set => SetValue(value, additionalPropertyInvalidations: new[] { nameof(ToolbarButtonText), nameof(CombinedEntries) });
        }

        /// <summary>
        /// The button shows the label of the view it switches to, not the one on screen.
        /// </summary>
        public string ToolbarButtonText => IsOriginalVisible ? Strings.EditRequestItem_Preview : Strings.EditRequestItem_Original;

        /// <summary>
        /// A null Entries gives null, not an empty sequence. Union removes duplicates from the
        /// whole merged sequence by the entries' equality, so an entry found both in Entries and
        /// DeletedEntries appears once.
        /// </summary>
        public override IEnumerable<DriverLogEntryDisplay> CombinedEntries => Entries?
            .Concat(IsOriginalVisible ? Enumerable.Empty<IDriverLogEntry>() : AddedEntries)
            .Union(IsOriginalVisible ? Enumerable.Empty<IDriverLogEntry>() : DeletedEntries)
            .OrderBy(x => x.EventOccurredOn)
            .Select(x => ConvertToEntryWithExemption(x));
            
        public BaseEditLogWithDiffViewModel(IDriverLogService driverLogService, IPopUpService popUpService, IHosRulesService hosRulesService, INetworkAccessAccessor networkAccessAccessor, IDutyExemptionService exemptionService, IDriverLogEditRequestService editRequestService, IDriveTimeService driveTimeService, IViolationsService violationsService, IDutyDayService dutyDayService, ICertificationService certificationService, IOperatorEditService operatorEditService, IDriverLogEditService driverLogEditService, IMapper mapper) : base(driverLogService, popUpService, hosRulesService, networkAccessAccessor, exemptionService, editRequestService, driveTimeService, violationsService, dutyDayService, certificationService, operatorEditService, driverLogEditService, mapper)
        {
            IsOriginalVisible = false;

            ShowOriginalCommand = new LoggingCommand(() =>
            {
                IsOriginalVisible = !IsOriginalVisible;
            }, "User tapped Show Original", this);
        }

        protected override void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            base.OnPropertyChanged(propertyName);

            // CombinedEntries is derived from Entries, so replacing Entries also notifies the
            // combined list.
            if (propertyName == nameof(Entries))
            {
                OnPropertyChanged(nameof(CombinedEntries));
            }
            else if (propertyName == nameof(IsOriginalVisible))
            {
                RefreshAssignmentPreview();
            }
        }

        protected DriverLogEntryDisplay ConvertToEntryWithExemption(IDriverLogEntry entry)
        {
            return _mapper.Map<DriverLogEntryDisplay>(entry, opt =>
            {
                // PostMapConvert runs on each display item after AutoMapper has filled it.
                opt.AfterMap(PostMapConvert);
            });
        }

        protected override void RefreshAssignmentPreview()
        {
            base.RefreshAssignmentPreview();
            // The base refresh runs first on every toggle. The added and deleted lists are cleared
            // after it only while the original is shown.
            if (IsOriginalVisible)
            {
                AddedEntries?.Clear();
                DeletedEntries?.Clear();
            }
        }
    }
}
