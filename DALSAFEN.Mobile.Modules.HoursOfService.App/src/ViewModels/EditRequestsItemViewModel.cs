/*
 * Shows a pending edit request against one day's log and lets the user switch between the original
 * log and the log with the request applied, then claim or reject the request.
 * RefreshAssignmentPreview splits the request group's entries by change type into AddedEntries and
 * DeletedEntries. It then builds DriverLogWithRequestApplied by removing deleted entry IDs from
 * Entries, adding the additions, and ordering the result by start time. The graph, list and
 * deletion properties each pick between the two views from IsOriginalVisible, and toggling that
 * flag raises notifications for all three.
 */
using AutoMapper;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Windows.Input;
using DALSAFEN.Mobile.Modules.HoursOfService.App.Extensions;
using DALSAFEN.Mobile.Modules.HoursOfService.App.Models;
using DALSAFEN.Mobile.Modules.HoursOfService.Common.Enums;
using DALSAFEN.Mobile.Modules.HoursOfService.Common.Models;
using DALSAFEN.Mobile.Modules.HoursOfService.Common.Services;
using DALSAFEN.Mobile.Modules.HoursOfService.App.Views;
using DALSAFEN.Shared.Mobile.Framework.Logging;
using DALSAFEN.Shared.Mobile.Framework.Services;
using DALSAFEN.Shared.Mobile.Framework.ViewModels;
using DALSAFEN.Shared.HoursOfService.Common.Models;
using DALSAFEN.Shared.HoursOfService.Common.Services;

namespace DALSAFEN.Mobile.Modules.HoursOfService.App.ViewModels
{
    internal class EditRequestsItemViewModel : ViewModels.BaseEditLogWithDiffViewModel, IViewModelFor<EditRequestsItemPage>
    {
        /// <summary>
        /// DriverLogWithRequestApplied stays null until a refresh has run with the original hidden.
        /// </summary>
        public override IEnumerable<IDriverLogEntry> GraphEntries => IsOriginalVisible ? Entries : DriverLogWithRequestApplied;

        public IEnumerable<IDriverLogEntry> DisplayedEntries => IsOriginalVisible ? Entries.Select(x => ConvertToEntryWithExemption(x)) : DriverLogWithRequestAppliedAndDeletes;
        /// <summary>
        /// The union puts removed entries back into the list so they can be shown, and orders
        /// everything by start time. If the applied log is null, the null-conditional operator
        /// makes the whole chain null.
        /// </summary>
        public IEnumerable<DriverLogEntryDisplay> DriverLogWithRequestAppliedAndDeletes => DriverLogWithRequestApplied?.Union(DeletedEntries)
                                                                                                                      .OrderBy(x => x.EventOccurredOn)
                                                                                                                      .Select(x => ConvertToEntryWithExemption(x));

        public IEnumerable<IDriverLogEntry> DriverLogWithRequestApplied { get; set; } = null;

        /// <summary>
        /// In original view the getter returns a new empty list each time, so that view shows no
        /// deletions. The setter always writes through to the base list.
        /// </summary>
        internal override List<IDriverLogEntry> DeletedEntries { get => IsOriginalVisible ? new List<IDriverLogEntry>() : base.DeletedEntries; set => base.DeletedEntries = value; }

        protected override void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            base.OnPropertyChanged(propertyName);

            if (propertyName == nameof(IsOriginalVisible))
            {
                OnPropertyChanged(nameof(GraphEntries));
                OnPropertyChanged(nameof(DisplayedEntries));
                OnPropertyChanged(nameof(DeletedEntries));
            }
        }

        public ICommand ClaimLogCommand { get; set; }
        public ICommand RejectLogCommand { get; set; }

        public EditRequestsItemViewModel(IDriverLogService driverLogService, IHosRulesService hosRulesService, IDutyExemptionService exemptionService, IMapper mapper, INetworkAccessAccessor networkAccessAccessor, IDutyDayService dutyDayService, IDriverLogEditRequestService editRequestService, IDriveTimeService driveTimeService, ICertificationService certificationService, IPopUpService popUpService, IViolationsService violationsService, IOperatorEditService operatorEditService, IDriverLogEditService driverLogEditService) : base(driverLogService, popUpService, hosRulesService, networkAccessAccessor, exemptionService, editRequestService, driveTimeService, violationsService, dutyDayService, certificationService, operatorEditService, driverLogEditService, mapper)
        {
            // The lambdas read _editRequestGroup when tapped, passing true for claim and false for
            // reject.
            ClaimLogCommand = new LoggingCommand(() => HandleEditRequest(true, _editRequestGroup), "User tapped Claim Log", this);
            RejectLogCommand = new LoggingCommand(() => HandleEditRequest(false, _editRequestGroup), "User tapped Reject Log", this);
        }

        public override async void InitReviewEditRequest(DateTimeOffset currentDate, IDriverLogEditRequestGroup editRequestGroup)
        {
            base.InitReviewEditRequest(currentDate, editRequestGroup);

            Title = string.Format(Strings.ReviewEditRequestEdited_Title, currentDate);

            await RefreshData();
        }

        protected override void RefreshAssignmentPreview()
        {
            base.RefreshAssignmentPreview();
            if (_editRequestGroup != null)
            {
                if (!IsOriginalVisible)
                {
                    // Create and Copy entries count as additions, while Remove and Modify count as
                    // deletions. A Modify entry therefore removes the original entry with the same
                    // EntryId from the applied log and is not added itself.
                    AddedEntries = _editRequestGroup.Entries.Where(x => x.ChangeType == DriverLogEditEntryChangeType.Create).ToList<IDriverLogEntry>();
                    DeletedEntries = _editRequestGroup.Entries.Where(x => x.ChangeType == DriverLogEditEntryChangeType.Remove).ToList<IDriverLogEntry>();
                    AddedEntries.AddRange(_editRequestGroup.Entries.Where(x => x.ChangeType == DriverLogEditEntryChangeType.Copy));
                    DeletedEntries.AddRange(_editRequestGroup.Entries.Where(x => x.ChangeType == DriverLogEditEntryChangeType.Modify));

                    // The query is deferred, so it is re-evaluated against the current contents of
                    // DeletedEntries, AddedEntries and the captured Entries each time it is
                    // enumerated. For example, with A at 08:00 and B at 12:00, a request to remove
                    // B and create C at 10:00 yields A, C.
                    var deletedEntryIds = DeletedEntries?.Select(entry => entry.EntryId) ?? Enumerable.Empty<Guid>();

                    DriverLogWithRequestApplied = Entries?
                        .Where(entry => !deletedEntryIds.Contains(entry.EntryId))
                        .Concat(AddedEntries)
                        .OrderBy(entry => entry.EventOccurredOn);
                }
            }

            // Both notifications are raised even when no group is loaded or the original is
            // visible, so the view always redraws after a refresh.
            OnPropertyChanged(nameof(DisplayedEntries));
            OnPropertyChanged(nameof(GraphEntries));
        }
    }
}
