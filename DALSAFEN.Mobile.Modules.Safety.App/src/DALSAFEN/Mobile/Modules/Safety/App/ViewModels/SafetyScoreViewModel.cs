/*
 * Backs the safety score screen: scoreboard figures, the two list panels, the time-frame choices
 * and the commands for sending logs and going home. Picking a time frame sets SelectedTime, which
 * raises OnSelectedDateChanged. SafetyScoreState listens to that event, reloads data for the
 * SelectedDateRange derived from the chosen text, and writes the results back here.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using DALSAFEN.Mobile.Modules.Safety.Common.Enums;
using DALSAFEN.Mobile.Modules.Safety.Common.Models;
using DALSAFEN.Shared.Mobile.Framework.Common.ViewModels;
using DALSAFEN.Shared.Mobile.Framework.Logging;
using DALSAFEN.Shared.Mobile.Framework.StateMachines;
using DALSAFEN.Shared.Mobile.Framework.ViewModels;

namespace DALSAFEN.Mobile.Modules.Safety.App.ViewModels
{
    using Views;
    using static DALSAFEN.Shared.Mobile.Framework.Common.ViewModels.ViewModelEventArgs;

    internal class SafetyScoreViewModel : BaseViewModel, IViewModelFor<SafetyScoreView>
    {
        /// <summary>
        /// SafetyScoreState subscribes to this on entry and removes its handler on exit. It is
        /// raised from the SelectedTime setter.
        /// </summary>
        public AsyncEvent<ViewModelEventArgs> OnSelectedDateChanged;

        private readonly IStateMachine _stateMachine;
        #region commands
        public ICommand SendLogsCommand { get; set; }
        public ICommand NavigateHomeCommand { get; set; }
        #endregion
        public int? OperatorRank 
        {
            get => GetValue<int?>();
            set => SetValue(value);
        }

        public int? TotalOperatorCount        
        {
            get => GetValue<int?>();
            set => SetValue(value);
        }

        public double? OperatorScore        
        {
            get => GetValue<double?>();
            set => SetValue(value);
        }

        public double? MilesDriven        
        {
            get => GetValue<double?>();
            set => SetValue(value);
        }

        public DateTimeOffset AsOfDate        
        {
            get => GetValue<DateTimeOffset>();
            set => SetValue(value);
        }

        public bool ScoreCardExists
        {
            get => GetValue<bool>();
            set => SetValue(value);
        }

        /// <summary>
        /// The setter goes through LoadData, so any sequence assigned here is stored as a new
        /// ObservableCollection.
        /// </summary>
        public IEnumerable<OperatorSafetyViewModel> Data
        {
            get => GetValue<IEnumerable<OperatorSafetyViewModel>>();
            set => LoadData(value);
        }
        public ObservableCollection<String> TimeFrame
        {
            get => GetValue<ObservableCollection<String>>();
            set => SetValue(value);
        }

        public String SelectedTime
        {
            get => GetValue<String>();
            set
            {
                // Also passes SelectedDateRange's name, because that property has no stored value
                // of its own and is computed from this string.
                SetValue(value, nameof(SelectedTime), nameof(SelectedDateRange));
                // Raised with null arguments on every set, and the returned task is not awaited.
                // During construction no handler is attached yet, so the null check skips it.
                OnSelectedDateChanged?.InvokeAsync(this, null);
            }
        }

        /// <summary>
        /// Matches the selected text against the same localized strings offered in TimeFrame.
        /// Unmatched text, including null, falls back to Yesterday.
        /// </summary>
        public DateRange SelectedDateRange 
        { 
            get
            {
                if (SelectedTime == Strings.SafetyScoreView_Yesterday)
                    return DateRange.Yesterday;
                else if (SelectedTime == Strings.SafetyScoreView_ThisWeek)
                    return DateRange.ThisWeek;
                else if (SelectedTime == Strings.SafetyScoreView_ThisMonth)
                    return DateRange.ThisMonth;
                else if (SelectedTime == Strings.SafetyScoreView_ThisQuarter)
                    return DateRange.ThisQuarter;
                else 
                    return DateRange.Yesterday;
            }
        }
        
        public SafetyScoreViewModel(IStateMachine stateMachine)
        {
            SendLogsCommand = new LoggingCommand(async () => await SendLogs(), message: "User tapped send logs", sender: this);
            NavigateHomeCommand = new LoggingCommand(NavigateHomeAsync, message: "Navigating away from Welcome Screen", sender: this);
            _stateMachine = stateMachine;
            Title = Strings.SafetyScoreView_PageTitle;
            TimeFrame = new ObservableCollection<string>(
                new List<string>
                {
                    Strings.SafetyScoreView_Yesterday,
                    Strings.SafetyScoreView_ThisWeek,
                    Strings.SafetyScoreView_ThisMonth,
                    Strings.SafetyScoreView_ThisQuarter,
                });
            // Starts on the first choice, Yesterday. This also sets SelectedDateRange before any
            // load runs.
            SelectedTime = TimeFrame?.FirstOrDefault();
        }

        /// <summary>
        /// A null value makes the ObservableCollection constructor throw.
        /// </summary>
        private void LoadData(IEnumerable<OperatorSafetyViewModel> value)
        {
            var newData = new ObservableCollection<OperatorSafetyViewModel>(value);
            SetValue(newData, nameof(Data));
        }

        private Task SendLogs()
        {
            return Navigator.PushAsync<SendLogsPopupViewModel>();
        }
        /// <summary>
        /// Returns to the root menu through the state machine. Being async void, it hands no task
        /// back to the command.
        /// </summary>
        private async void NavigateHomeAsync()
        {
            await _stateMachine.TransitionToRootMenuAsync();            
        }
    }
}
