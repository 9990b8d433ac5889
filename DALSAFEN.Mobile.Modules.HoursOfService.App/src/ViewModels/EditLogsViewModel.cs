/*
 * Drives editing of one day's driver log, where the user adds events, deletes entries, and then
 * accepts or cancels the pending changes. Pending changes are kept in the base class's
 * AddedEntries and DeletedEntries lists. Each change is announced by raising CombinedEntries,
 * which in turn raises GraphEntries, so both the list and the graph redraw. Accepting runs the
 * base AcceptEditsAsync through the certification confirmation and closes the page on success, and
 * backing out with pending changes asks the user first. Compliance enforcement is on unless the
 * user holds the bypass scope, and it limits which entries can be edited or deleted.
 */
using System;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Windows.Input;
using AutoMapper;
using AutoMapper.Internal;
using DALSAFEN.Mobile.Modules.HoursOfService.App.Extensions;
using DALSAFEN.Mobile.Modules.HoursOfService.App.Models;
using DALSAFEN.Mobile.Modules.HoursOfService.App.ViewModels.Popups;
using DALSAFEN.Mobile.Modules.HoursOfService.Common.Services;
using DALSAFEN.Mobile.Modules.HoursOfService.App.Views;
using DALSAFEN.Shared.Mobile.Framework.Logging;
using DALSAFEN.Shared.Mobile.Framework.Security;
using DALSAFEN.Shared.Mobile.Framework.Services;
using DALSAFEN.Shared.Mobile.Framework.ViewModels;
using DALSAFEN.Shared.HoursOfService.Common.Models;
using DALSAFEN.Shared.HoursOfService.Common.Services;

namespace DALSAFEN.Mobile.Modules.HoursOfService.App.ViewModels
{
    internal class EditLogsViewModel : ViewModels.Tabs.BaseEditLogsTabViewModel, Models.IComplianceEnforcementStatus, IViewModelFor<EditLogsPage>, IHandleBackNavigation, IViewModel
    {
        /// <summary>
        /// Stays true while AddEvent's loop is running, so a second tap cannot start a parallel add
        /// flow; setting it to false ends the loop.
        /// </summary>
        private bool _isAddingEvent;

        public ICommand AddEventCommand { get; set; }
        public ICommand AcceptEditsCommand { get; set; }
        public ICommand CancelEditsCommand { get; set; }
        public LoggingCommand<IDriverLogEntry> DeleteEntryCommand { get; set; }

        private readonly ISecurityContextAccessor _securityContextAccessor;

        public const string COMPLIANCE_BYPASS_SCOPE = "hos:drivetime:edit";

        /// <summary>
        /// Enforcement is off only when some scope equals the bypass scope. An empty scope list
        /// gives true from All, and a null accessor, user or scope list falls through to true.
        /// </summary>
        public bool IsComplianceEnforced => _securityContextAccessor?.User?.MobileGroupScopes?.All(scope => scope != COMPLIANCE_BYPASS_SCOPE) ?? true;

        private readonly IDriverLogEditService _driverLogEditService;

        public EditLogsViewModel(IDriverLogService driverLogService, IPopUpService popUpService, IHosRulesService hosRulesService, INetworkAccessAccessor networkAccessAccessor, IDutyExemptionService exemptionService, IDriverLogEditRequestService editRequestService, IDriveTimeService driveTimeService, IViolationsService violationsService, IDutyDayService dutyDayService, ICertificationService certificationService, ISecurityContextAccessor securityContextAccessor, IOperatorEditService operatorEditService, IDriverLogEditService driverLogEditService, IMapper mapper) : base(driverLogService, popUpService, hosRulesService, networkAccessAccessor, exemptionService, editRequestService, driveTimeService, violationsService, dutyDayService, certificationService, operatorEditService, driverLogEditService, mapper)
        {
            _securityContextAccessor = securityContextAccessor;
            _driverLogEditService = driverLogEditService;

            AddEventCommand = new LoggingCommand(AddEvent, "User tapped add event", this);
            AcceptEditsCommand = new LoggingCommand(AcceptEdits, "User tapped accept edits", this);
            CancelEditsCommand = new LoggingCommand(CancelEdits, "User tapped cancel edits", this);
            DeleteEntryCommand = new LoggingCommand<IDriverLogEntry>(DeleteEntry, "User tapped delete entry", this);
        }

        public override void InitUserEdits(DateTimeOffset currentDate)
        {
            base.InitUserEdits(currentDate);

            Title = string.Format(Strings.EditedLogs_Title, currentDate);
        }

        protected override void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            base.OnPropertyChanged(propertyName);

            // Changes cascade from Entries to CombinedEntries to GraphEntries, because raising
            // CombinedEntries re-enters this method and raises GraphEntries.
            if (propertyName == nameof(Entries))
            {
                OnPropertyChanged(nameof(CombinedEntries));
                return;
            }

            if (propertyName == nameof(CombinedEntries))
            {
                OnPropertyChanged(nameof(GraphEntries));
            }
        }

        protected override async void NavigateBack(object args)
        {
            if (IsUserEdit)
            {
                // The prompt appears only in user-edit mode with pending adds or deletes. A false
                // result keeps the page open so the user can review the changes.
                if (AddedEntries.Any() || DeletedEntries.Any())
                {
                    var shouldAbandon = await _popUpService.DisplayAlert(Strings.Title_UnsavedChanges, Strings.EditedLogs_UnsavedChanges_Message, Strings.Button_Abandon, Strings.Button_Review);

                    if (!shouldAbandon)
                        return;
                }
            }

            await Navigator.PopAsync();
        }

        private async void AcceptEdits()
        {
            // Stops a second submission while a certification is already in progress.
            if (IsLoading)
                return;

            // Null-safe check: there is nothing to save when both lists are null or empty.
            if (!(AddedEntries?.Any() ?? false) && !(DeletedEntries?.Any() ?? false))
                return;

            IsLoading = true;

            // AcceptEditsAsync is handed to the certification flow for the day's date, and the
            // page closes only when that flow reports success.
            var successful = await _certificationService.ConfirmCertify(CurrentDate.Date, AcceptEditsAsync);

            if (successful)
            {
                await Navigator.PopAsync();
            }

            IsLoading = false;
        }

        private void CancelEdits()
        {
            if (IsLoading)
                return;

            // Dropping both pending lists and raising CombinedEntries puts the displayed log back
            // to its unedited state.
            AddedEntries.Clear();
            DeletedEntries.Clear();

            OnPropertyChanged(nameof(CombinedEntries));
        }

        private async void AddEvent()
        {
            if (IsLoading || _isAddingEvent)
                return;

            _isAddingEvent = true;

            IDriverLogEntry entryToDuplicate = null;

            // Each pass opens the add page. A null result means the user backed out and ends the
            // loop. A rejected entry shows an alert, and the loop then opens the page again,
            // prefilled with that entry so it can be corrected.
            while (_isAddingEvent)
            {
                // The lambda reads entryToDuplicate when the page opens. A retry is initialised
                // from the previous attempt and its exemption claim, while the first pass starts
                // from the current date and the claimed exemptions.
                entryToDuplicate = await Navigator.PushWithResultAsync<AddEditOperatorLogEntryViewModel, IDriverLogEntry>((addVM) => {
                    if (entryToDuplicate != null)
                        addVM.Init(entryToDuplicate, GetAssociatedExemptionClaim(entryToDuplicate));
                    else
                        addVM.Init(CurrentDate.DateTime, ClaimedExemptions);
                });

                if (entryToDuplicate != null)
                {
                    var newEntry = _mapper.Map<IAutoRecordedEvent>(entryToDuplicate);

                    // The new event ends where the first later combined entry begins. For example,
                    // with entries at 08:00 and 12:00, an event at 10:00 ends at 12:00; if no
                    // entry is later, it is open-ended at MaxValue.
                    newEntry.EventEndedOn = CombinedEntries?.FirstOrDefault(e => e.EventOccurredOn > newEntry.EventOccurredOn)?.EventOccurredOn ?? DateTimeOffset.MaxValue;

                    // Overwrite is used only as a validity check, and a null result counts as a
                    // failure. Only the entry returned by the page is added to AddedEntries.
                    var result = _driverLogEditService.Overwrite(CombinedEntries, new IAutoRecordedEvent[] { newEntry });

                    if (result?.EditSuccessful ?? false)
                    {
                        AddedEntries.Add(entryToDuplicate);
                        OnPropertyChanged(nameof(CombinedEntries));
                        _isAddingEvent = false;
                    }
                    else
                    {
                        await _popUpService.DisplayAlert(Strings.EditedLog_InvalidAddPopup_Title,
                            Strings.EditedLog_InvalidAddPopup_Message,
                            Strings.EditedLog_InvalidAddPopup_OK);
                    }
                }
                else
                {
                    _isAddingEvent = false;
                }
            }
        }

        private async void DeleteEntry(IDriverLogEntry entry)
        {
            // Deletion is allowed when the entry is a display entry flagged CanDelete, or when it
            // is editable under the current enforcement. A null entry passes neither check.
            if (!(entry is DriverLogEntryDisplay displayEntry && displayEntry.CanDelete) && !(entry?.CanEdit(IsComplianceEnforced) ?? false))
                return;

            await DeleteEntryAsync(entry);
        }

        protected override void EditEntry(IDriverLogEntry entry)
        {
            // Uses the same edit gate as deletion; null or non-editable entries are ignored.
            if (!(entry?.CanEdit(IsComplianceEnforced) ?? false))
                return;

            base.EditEntry(entry);
        }
    }
}
