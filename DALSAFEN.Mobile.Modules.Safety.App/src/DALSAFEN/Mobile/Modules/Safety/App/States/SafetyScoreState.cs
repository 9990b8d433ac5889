/*
 * Drives the safety score screen. On entry it hooks the view model's date-change event and starts
 * a load; on exit it unhooks it. Each load first asks the scorecard service whether any scorecard
 * exists. If one does, it fetches the scoreboard figures and the event and monthly-trend lists for
 * the view model's selected date range in parallel. Results are written straight onto the shared
 * SafetyScoreViewModel, along with its loading flag.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using DALSAFEN.Mobile.Modules.Safety.App.ViewModels;
using DALSAFEN.Mobile.Modules.Safety.Common.Enums;
using DALSAFEN.Mobile.Modules.Safety.Common.Services;
using DALSAFEN.Shared.Mobile.Framework.ApplicationStates;
using DALSAFEN.Shared.Mobile.Framework.Common.ViewModels;
using DALSAFEN.Shared.Mobile.Framework.ViewModels;

namespace DALSAFEN.Mobile.Modules.Safety.App.States
{
    public class SafetyScoreState : BaseApplicationState, IStateViewModel<SafetyScoreViewModel>
    {
        private readonly IScoreCardService _scorecardService;
        /// <summary>
        /// Turns trend labels given as month numbers into localized month names. Keys have no
        /// leading zero, so a label such as "03" is left unchanged.
        /// </summary>
        Dictionary<string, string> MonthNameMapping = new Dictionary<string, string>
        {
            {"1", Strings.SafetyScoreView_January },
            {"2", Strings.SafetyScoreView_February },
            {"3", Strings.SafetyScoreView_March },
            {"4", Strings.SafetyScoreView_April },
            {"5", Strings.SafetyScoreView_May },
            {"6", Strings.SafetyScoreView_June },
            {"7", Strings.SafetyScoreView_July },
            {"8", Strings.SafetyScoreView_August },
            {"9", Strings.SafetyScoreView_September },
            {"10", Strings.SafetyScoreView_October },
            {"11", Strings.SafetyScoreView_November },
            {"12", Strings.SafetyScoreView_December }
        };
        public SafetyScoreState(IScoreCardService scorecardService) 
        {
            _scorecardService = scorecardService;
        }
        /// <summary>
        /// Subscribes before starting the first load, so a date picked while that load runs
        /// triggers another refresh. The load is not awaited. Its continuation reads the exception
        /// only on fault, which marks the exception as observed.
        /// </summary>
        public async override Task StateEnteredAsync()
        {
            await base.StateEnteredAsync();
            if (CurrentViewModel is SafetyScoreViewModel vm)
            {
                vm.OnSelectedDateChanged += SelectedDateChanged;
            }
            _ = RefreshViewModel().ContinueWith(t => t.Exception, TaskContinuationOptions.OnlyOnFaulted);
        }
        /// <summary>
        /// Removes the handler added on entry, so date changes after leaving this state no longer
        /// reload data through it.
        /// </summary>
        public override Task StateExitedAsync() 
        {
            if (CurrentViewModel is SafetyScoreViewModel vm)
            {
                vm.OnSelectedDateChanged -= SelectedDateChanged;
            }
            return base.StateExitedAsync();
        }

        /// <summary>
        /// Reloads everything for the range now selected on the view model.
        /// </summary>
        internal async Task SelectedDateChanged(object source, ViewModelEventArgs args)
        {
            await RefreshViewModel();
        }

        private async Task RefreshViewModel()
        {
            if (CurrentViewModel is SafetyScoreViewModel viewModel)
            {
                // The finally block below clears this flag again even when a service call throws.
                viewModel.IsLoading = true;
                try
                {
                    var anyScoreCardExists = await _scorecardService.CheckIfScoreCardExists();
                    if(anyScoreCardExists)
                    {
                        // Both fetches start before either is awaited, so they run together. When
                        // no scorecard exists, earlier figures and panels stay as they were and
                        // only ScoreCardExists changes.
                        var refreshScoreboard = RefreshScoreboardAsync();
                        var refreshSafetyScore = RefreshSafetyScoresAsync();
                        await Task.WhenAll(refreshScoreboard, refreshSafetyScore);
                    }
                    if (viewModel != null)
                        viewModel.ScoreCardExists = anyScoreCardExists;
                }
                finally
                {
                    viewModel.IsLoading = false;
                }
            }
        }

        private async Task RefreshScoreboardAsync()
        {
            if (CurrentViewModel is SafetyScoreViewModel viewModel)
            {
                if (_scorecardService != null)
                {
                    var scorecard = await _scorecardService.GetScoreCardAsync(viewModel.SelectedDateRange);
                    // A null scorecard sets each figure to null rather than leaving old values in
                    // place.
                    viewModel.OperatorRank = scorecard?.OperatorRank;
                    viewModel.TotalOperatorCount = scorecard?.TotalOperatorCount;
                    viewModel.OperatorScore = scorecard?.OperatorScore;
                    // Shows the day before the last update, in local time, so an update stamped on
                    // day N reads as day N-1. With no scorecard the date becomes
                    // DateTimeOffset.MinValue.
                    viewModel.AsOfDate = scorecard?.LastUpdated_UTC.ToLocalTime().AddDays(-1) ?? DateTimeOffset.MinValue;
                    viewModel.MilesDriven = scorecard?.MilesDriven;
                }
            }
        }

        private async Task RefreshSafetyScoresAsync()
        {
            if (CurrentViewModel is SafetyScoreViewModel viewModel)
            {
                // These two service calls run one after the other, not in parallel.
                var infractions = await _scorecardService.GetSafetyScoreEventsAsync(viewModel.SelectedDateRange);
                var trending = await _scorecardService.GetSafetyScoreTrendingAsync(viewModel.SelectedDateRange);
                foreach(var trend in trending ?? Enumerable.Empty<Common.Models.INamedCount>())
                {
                    // Renames trend items in place. For example, DisplayName "7" becomes the
                    // localized July string, while names outside 1–12 are kept.
                    if(MonthNameMapping.ContainsKey(trend.DisplayName))
                    {
                        trend.DisplayName = MonthNameMapping[trend.DisplayName];
                    }
                }

                // Replaces both panels at once: column 0 lists events and column 1 lists the
                // monthly trend. A null result from the service becomes an empty list.
                viewModel.Data = new List<OperatorSafetyViewModel>
                {
                    new OperatorSafetyViewModel(infractions ?? new List<Common.Models.INamedCount>())
                    {
                        Column = 0,
                        Title = Strings.SafetyScoreView_Title1,
                        Header1 = Strings.SafetyScoreView_Header1_Event,
                        Header2 = Strings.SafetyScoreView_Header2_Event
                    },
                    new OperatorSafetyViewModel(trending ?? new List<Common.Models.INamedCount>())
                    {
                        Column = 1,
                        Title = Strings.SafetyScoreView_Title2,
                        Header1 = Strings.SafetyScoreView_Header1_Month,
                        Header2 = Strings.SafetyScoreView_Score
                    }
                };
            }
        }
    }
}
