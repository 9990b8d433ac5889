/*
 * Decides whether a driver may log out or switch seats with the co-driver, based on the current
 * hours-of-service duty status. A driver who is driving without the right to override status is
 * refused with an alert. A driver who is driving with that right, or is on duty, is asked to go
 * off duty first. If they agree, the method requests off duty and waits for the driver log to
 * record the change or for a timeout. Any other status, or a declined prompt, lets logout go
 * ahead.
 */
using System.Threading.Tasks;
using DALSAFEN.Mobile.Modules.HoursOfService.Common.Services;
using DALSAFEN.Shared.HoursOfService.Common.Enums;
using DALSAFEN.Shared.Mobile.Framework.Common.DependencyInjector;
using DALSAFEN.Shared.Mobile.Framework.Common.Services;
using DALSAFEN.Shared.Mobile.Framework.Services;
using static DALSAFEN.Shared.Mobile.Framework.Services.Log;

namespace DALSAFEN.Mobile.Modules.HoursOfService.Business.Services
{
    class BlockLogoutWhenDrivingOrOnDutyService : IBlockLogoutWhenService, IRegisterInCollection
    {
        private readonly IDutyStatusMonitoringService _dutyStatusMonitoringService;
        private readonly IPopUpService _popupService;
        private readonly IDriverLogService _driverLogService;
        private readonly IDriverContextService _driverContextService;

        public BlockLogoutWhenDrivingOrOnDutyService(IDutyStatusMonitoringService dutyStatusMonitoringService, IPopUpService popupService, IDriverLogService driverLogService, IDriverContextService driverContextService)
        {
            _dutyStatusMonitoringService = dutyStatusMonitoringService;
            _popupService = popupService;
            _driverLogService = driverLogService;
            _driverContextService = driverContextService;
        }

        public async Task<bool> AllowLogoutAsync()
        {
            // The hard block applies only while driving without override rights; here the method
            // shows the alert and returns false before any prompt.
            if (_dutyStatusMonitoringService.CurrentOperatorStatus == HosOperatorDutyStatus.Driving && !_dutyStatusMonitoringService.UserCanOverrideStatus)
            {
                Info($"User attempted to log out while driving, but was blocked");
                await _popupService.DisplayAlert(Strings.PopUp_CannotLogOff_Title, Strings.PopUp_CannotLogOff_Message, Strings.PopUp_CannotLogOff_Button);
                return false;
            }
            // Driving can reach this branch only when an override is allowed, since the case
            // without one has already returned.
            if (_dutyStatusMonitoringService.CurrentOperatorStatus == HosOperatorDutyStatus.Driving || _dutyStatusMonitoringService.CurrentOperatorStatus == HosOperatorDutyStatus.OnDuty)
            {
                // The action text is used only for the log messages, not the popup, which picks
                // its own wording.
                string action = _driverContextService.IsSwitchingDriverAndCoDriver ? "switch seats with codriver" : "log out";
                Info($"User attempted to {action} while {_dutyStatusMonitoringService.CurrentOperatorStatus}, and was asked to go off duty");
                // Declining the prompt skips the status change, but the method still falls through
                // to return true.
                if (await PromptToChangeDutyStatusFirst())
                {
                    Info($"BlockLogoutWhenDrivingOrOnDutyService | User consented to switching to Off Duty before " + action);
                    var driverLogUpdated = new TaskCompletionSource<bool>();
                    // The handler is subscribed before the status change is requested, so an entry
                    // added during the TrySetOperatorStatus call is not missed.
                    _driverLogService.EntryAdded += SignalTaskCompletionOnOffDuty;
                    _dutyStatusMonitoringService.TrySetOperatorStatus(HosOperatorDutyStatus.OffDuty);
                    // This waits at most 5000 ms; in both cases the method then returns true,
                    // whether or not the entry arrived.
                    await Task.WhenAny(Task.Delay(5000), driverLogUpdated.Task);

                    // The local function captures driverLogUpdated and removes itself from
                    // EntryAdded after its first matching entry. TrySetResult does not throw if a
                    // result is already set.
                    void SignalTaskCompletionOnOffDuty(object sender, Shared.HoursOfService.Common.Models.IDriverLogEntry e)
                    {
                        if(e.EventType == DALSAFEN.Shared.HoursOfService.Common.Enums.HosEventType.OperatorDutyStatusChange && e.EventCode == 1)//1== off duty
                        {
                            driverLogUpdated.TrySetResult(true);
                            _driverLogService.EntryAdded -= SignalTaskCompletionOnOffDuty;
                        }
                    }
                }
            }
            return true;
        }

        /// <summary>
        /// Title and message depend on whether seats are being switched, while the two button
        /// labels are the same in both cases. The returned task carries the popup's answer.
        /// </summary>
        private Task<bool> PromptToChangeDutyStatusFirst()
        {
            var title = _driverContextService.IsSwitchingDriverAndCoDriver ? Strings.PopUp_SwitchSeatsWarning_Title : Strings.PopUp_LogOffWarning_Title;
            var text = _driverContextService.IsSwitchingDriverAndCoDriver ? Strings.PopUp_SwitchSeatsWarning_SwitchToOffDuty : Strings.PopUp_LogOffWarning_SwitchToOffDuty;
            return _popupService.DisplayAlert(title, text, Strings.PopUp_LogOffWarning_SwitchToOffDuty_ButtonYes, Strings.PopUp_LogOffWarning_SwitchToOffDuty_ButtonNo);
        }
    }
}
