using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Input;
using DALSAFEN.Mobile.Modules.HoursOfService.App.Views.Popups;
using DALSAFEN.Mobile.Modules.HoursOfService.Common.Services;
using DALSAFEN.Shared.HoursOfService.Common.Enums;
using DALSAFEN.Shared.HoursOfService.Common.Models;
using DALSAFEN.Shared.Mobile.Framework.Logging;
using DALSAFEN.Shared.Mobile.Framework.Services;
using DALSAFEN.Shared.Mobile.Framework.ViewModels;

namespace DALSAFEN.Mobile.Modules.HoursOfService.App.ViewModels.Popups
{
    /// <summary>
    /// Lists the duty exceptions the driver may claim now and claims the one chosen, with the
    /// comment the exception asks for.
    /// </summary>
    internal class ClaimExceptionViewModel : BaseViewModel, IViewModelFor<ClaimExceptionView>
    {
        private readonly IDutyExceptionService _dutyExceptionService;

        public IEnumerable<ExceptionMode> ExceptionModes
        {
            get => GetValue<IEnumerable<ExceptionMode>>();
            set => SetValue(value);
        }

        public ExceptionMode SelectedExceptionMode
        {
            get => GetValue<ExceptionMode>();
            set => SetValue(value, additionalPropertyInvalidations: new[]
            {
                nameof(IsExceptionModeSelected), nameof(SelectedExceptionModeName), nameof(DetailsText),
                nameof(UserCommentRequired), nameof(RequestComment)
            });
        }

        public bool IsExceptionModeSelected => SelectedExceptionMode != null;
        public string SelectedExceptionModeName => SelectedExceptionMode?.Name;
        public bool UserCommentRequired => SelectedExceptionMode?.Source?.ClaimCommentRequired == true;
        public bool RequestComment => IsExceptionModeSelected;

        /// <summary>
        /// What the selected exception does, for the known exception types.
        /// </summary>
        public string DetailsText
        {
            get
            {
                switch ((HosDutyException?)SelectedExceptionMode?.Source?.ExceptionTypeId)
                {
                    case HosDutyException.AdverseDrivingConditions:
                        return Strings.ClaimedExceptionExplainer_AdverseDrivingConditions;
                    case HosDutyException.OversizeLoad:
                        return Strings.ClaimedExceptionExplainer_OversizeLoad;
                    case HosDutyException.SixteenHourShortHaul:
                        return Strings.ClaimedExceptionExplainer_ShortHaul;
                    default:
                        return null;
                }
            }
        }

        public string UserComment
        {
            get => GetValue<string>();
            set => SetValue(value);
        }

        public ICommand SelectExceptionModeCommand { get; set; }
        public ICommand RequestExceptionModeCommand { get; set; }
        public ICommand CancelCommand { get; set; }

        public ClaimExceptionViewModel(IDutyExceptionService dutyExceptionService)
        {
            _dutyExceptionService = dutyExceptionService;

            SelectExceptionModeCommand = new LoggingCommand<ExceptionMode>(SelectExceptionMode, "User selected an exception", this);
            RequestExceptionModeCommand = new LoggingCommand(RequestExceptionMode, "User claimed an exception", this);
            CancelCommand = new LoggingCommand(Cancel, "User canceled claiming an exception", this);
        }

        public override async void OnFirstAppearing()
        {
            base.OnFirstAppearing();

            IsLoading = true;
            try
            {
                var available = await _dutyExceptionService.GetAvailableClaimsAsync();
                ExceptionModes = available?.Select(exception => new ExceptionMode(exception)).ToList()
                                 ?? new List<ExceptionMode>();
            }
            catch (Exception ex)
            {
                Log.Error(ex);
                ExceptionModes = new List<ExceptionMode>();
            }
            finally
            {
                IsLoading = false;
            }
        }

        private void SelectExceptionMode(ExceptionMode mode)
        {
            foreach (var exceptionMode in ExceptionModes ?? Enumerable.Empty<ExceptionMode>())
                exceptionMode.IsSelected = exceptionMode == mode;

            SelectedExceptionMode = mode;
        }

        private async void RequestExceptionMode()
        {
            // A required comment must hold text before the claim is sent.
            if (IsLoading || SelectedExceptionMode == null ||
                (UserCommentRequired && string.IsNullOrWhiteSpace(UserComment)))
                return;

            IsLoading = true;
            try
            {
                await _dutyExceptionService.ClaimAsync(SelectedExceptionMode.Source, UserComment);
            }
            catch (Exception ex)
            {
                Log.Error(ex);
            }
            finally
            {
                IsLoading = false;
            }

            await Navigator.PopAsync(this);
        }

        private async void Cancel()
        {
            await Navigator.PopAsync(this);
        }

        /// <summary>
        /// One claimable exception as a selectable row.
        /// </summary>
        internal class ExceptionMode : BaseViewModel
        {
            public IHosRuleException Source { get; }

            public string Name => Source?.DisplayName;

            public bool IsSelected
            {
                get => GetValue<bool>();
                set => SetValue(value);
            }

            public ExceptionMode(IHosRuleException source)
            {
                Source = source;
            }
        }
    }
}
