/*
 * Drives the inspection history screen. Once its view model is set, it subscribes to that view
 * model's start, select and refresh events, and each time the state is entered it reloads the
 * history from IInspectionHistoryService. Selecting an item passes that inspection to
 * ViewSingleHistoryState. Starting a new inspection moves to SelectAssetState with no data.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using DALSAFEN.Mobile.Modules.Inspect.App.ViewModels;
using DALSAFEN.Mobile.Modules.Inspect.App.Views;
using DALSAFEN.Mobile.Modules.Inspect.Common.Models.Inspections;
using DALSAFEN.Mobile.Modules.Inspect.Common.Services;
using DALSAFEN.Mobile.Modules.Inspect.Common.Services.Inspections;
using DALSAFEN.Shared.Mobile.Framework.Common.ViewModels;
using DALSAFEN.Shared.Mobile.Framework.ViewModels;
using DALSAFEN.Shared.Mobile.Framework.ApplicationStates;
using DALSAFEN.Shared.Mobile.Framework.Services;

namespace DALSAFEN.Mobile.Modules.Inspect.App.States
{
    internal class ViewInspectionHistoryState : BaseApplicationState,
        IStateViewModel<ViewInspectionHistoryViewModel>
    {
        private readonly IInspectionHistoryService _inspectionHistoryService;

        public ViewInspectionHistoryState(
            IInspectionHistoryService inspectionHistoryService,
            IInspectContextAccessor contextAccessor)
        {
            _inspectionHistoryService = inspectionHistoryService;
        }

        public override async Task SettingViewModelAsync(IViewModel viewModel)
        {
            await base.SettingViewModelAsync(viewModel);
            if (viewModel is ViewInspectionHistoryViewModel vm)
            {
                vm.OnStartInspection += StartInspection;
                vm.OnItemSelected += ViewSingleHistory;
                vm.OnRefreshRequested += RefreshInspectionHistory;
            }
        }

        public override async Task StateEnteredAsync()
        {
            await base.StateEnteredAsync();

            // Reloads on every entry, including a return from ViewSingleHistoryState. Passing null
            // source and arguments works because the refresh ignores both.
            await RefreshInspectionHistory(null, null);
        }

        private Task StartInspection(object source, ViewModelEventArgs e)
        {
            return StateContext.TransitionToAsync<SelectAssetState>(null);
        }

        private Task ViewSingleHistory(object source, ViewModelEventArgs e)
        {
            // If the event info is not an IInspection, selected is null and the transition still
            // happens with null data.
            IInspection selected = e.GetInfo() as IInspection;
            return StateContext.TransitionToAsync<ViewSingleHistoryState>(selected);
        }

        /// <summary>
        /// Does nothing unless the current view model is the history view model. The list is
        /// replaced with a new collection sorted newest first by InspectedOn. If the service call
        /// throws, the error is logged, the previous list stays, and the finally block still clears
        /// IsRefreshing.
        /// </summary>
        internal async Task RefreshInspectionHistory(object source, ViewModelEventArgs e)
        {
            IViewModel currentViewModel = CurrentViewModel;
            if (currentViewModel is ViewInspectionHistoryViewModel viewModel)
            {
                 try
                {
                    viewModel.IsRefreshing = true;
                    viewModel.Inspections = new ObservableCollection<IInspection>(
                        (await _inspectionHistoryService.GetInspectionHistoryAsync())
                        .OrderByDescending((insp) => { return insp.InspectedOn; }).ToList());
                }
                catch (Exception ex)
                {
                    Log.Error(ex, "RefreshInspectionHistory Exception");
                }
                finally
                {
                    viewModel.IsRefreshing = false;
                }
            }
        }
    }
}
