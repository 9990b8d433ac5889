/*
 * Hosts the hours-of-service tab bar as a collection of TabContentView objects, each built from a
 * view model via the view model factory and the view factory. It always creates Status, Logs,
 * Approvals and More tabs, and adds or removes a co-driver tab as the current co-driver changes,
 * keeping it through a driver/co-driver seat swap. Selecting a tab through SelectedTabIndex
 * updates IsActive, IsSelected and TabContent and calls the chosen tab's OnAppearing. The
 * Approvals badge tracks the sum of three pending-request counts. Appearing and disappearing are
 * forwarded to every tab. NavigateHome leaves for the root menu and unhooks tab view models from
 * HomeMenuPressed.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Windows.Input;
using DALSAFEN.Mobile.Modules.HoursOfService.App.ViewModels.Tabs;
using DALSAFEN.Mobile.Modules.HoursOfService.App.Views.Tabs;
using DALSAFEN.Mobile.Modules.HoursOfService.Common.Models;
using DALSAFEN.Mobile.Modules.HoursOfService.Common.Navigation;
using DALSAFEN.Mobile.Modules.HoursOfService.Common.Services;
using DALSAFEN.Shared.HoursOfService.Common.Models;
using DALSAFEN.Shared.Mobile.Framework.Models;
using DALSAFEN.Shared.Mobile.Framework.Services;
using DALSAFEN.Shared.Mobile.Framework.StateMachines;
using DALSAFEN.Shared.Mobile.Framework.ViewModels;
using DALSAFEN.Shared.XamarinForms.Controls.Dialog;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace DALSAFEN.Mobile.Modules.HoursOfService.App.ViewModels
{
    internal class HOSMainTabbedViewModel : BaseViewModel, ISubTabNavigation, IViewModelFor<HOSMainTabbedPage>
    {
        private readonly IDriverContextService _driverContextService;
        private readonly IPendingRequestsContext _pendingRequestsContext;
        private readonly IStateMachine _stateMachine;
        private readonly IViewModelFactory _viewModelFactory;
        private readonly IViewFactory _viewFactory;

        /// <summary>
        /// Backing store for Tabs; OnAppearing may replace it with a copy holding the same views.
        /// </summary>
        private ObservableCollection<TabContentView> _tabs = new ObservableCollection<TabContentView>();
        public ICommand TabTappedCommand { get; set; }

        public bool HasCoDriver => _driverContextService?.CurrentCoDriver != null;
        public ObservableCollection<TabContentView> Tabs
        {
            get => _tabs;
            set
            {
                SetValue(ref _tabs, value);
            }
        }

        public bool RefreshAssetState { get => GetValue<bool>(); set { SetValue(value); } }
        /// <summary>
        /// Setting the index also raises TabContent and sets IsActive only on the tab at that
        /// position; the OnPropertyChanged override below then updates IsSelected.
        /// </summary>
        public int SelectedTabIndex { get => GetValue<int>(); set { SetValue(value, additionalPropertyInvalidations: nameof(TabContent)); foreach (var tab in Tabs) { if (tab.BindingContext is ITabViewModel tabViewModel) { tabViewModel.IsActive = SelectedTabIndex == Tabs.IndexOf(tab); } } } }

        public int ApprovalsTabIndex
        {
            get
            {
                var approvalsTab = Tabs.FirstOrDefault(t => t.BindingContext is ApprovalsTabViewModel);
                if (approvalsTab != null)
                {
                    return Tabs.IndexOf(approvalsTab);
                }
                else
                {
                    // Callers need an Approvals tab present; without one this property throws
                    // instead of returning -1.
                    throw new Exception("Approvals tab not found");
                }
            }
        }

        /// <summary>
        /// Indexes Tabs directly, so SelectedTabIndex must lie within 0..Count-1 whenever this is
        /// read.
        /// </summary>
        public View TabContent => Tabs[SelectedTabIndex];

        /// <summary>
        /// Set only when CurrentCoDriverChanged adds the co-driver tab, and cleared by the next
        /// OnAppearing.
        /// </summary>
        private bool _coDriverTabAddedSinceLastAppearance = false;

        // ReSharper disable once InconsistentNaming
        public HOSMainTabbedViewModel(IViewFactory viewFactory, IViewModelFactory viewModelFactory,
            IDriverContextService driverContextService,
            IPendingRequestsContext pendingRequestsContext,
            IStateMachine stateMachine)
        {
            _driverContextService = driverContextService;
            _pendingRequestsContext = pendingRequestsContext;
            _stateMachine = stateMachine;
            _viewModelFactory = viewModelFactory;
            _viewFactory = viewFactory;
            // Finds the tab by reference; a view not in Tabs yields index -1.
            TabTappedCommand = new Command<TabContentView>(tab => SelectedTabIndex = Tabs.IndexOf(tab));

            // Insertion order sets the indices: Status 0, Logs 1, Approvals 2, More 3, and a
            // co-driver tab 4 when present at construction.
            AddTab<StatusTabViewModel>();
            AddTab<LogsTabViewModel>();
            AddTab<ApprovalsTabViewModel>();
            AddTab<MoreTabViewModel>();
            // AddTab already calls TabAdded and hooks HomeMenuPressed for this tab, which is why
            // OnFirstAppearing skips co-driver tabs.
            if (_driverContextService.CurrentCoDriver != null) AddTab<CoDriverTabViewModel>();

            _pendingRequestsContext.PropertyChanged += (sender, e) =>
            {
                try
                {
                    // Recomputed on any property change of the context; e.g. 2 uncertified logs, 1
                    // edit request and 0 drive time assignments give a badge of "3".
                    int approvalsCount = _pendingRequestsContext.UncertifiedLogsCount +
                             _pendingRequestsContext.EditRequestCount +
                             _pendingRequestsContext.DriveTimeAssignmentsCount;
                    var approvalsTab = Tabs?.FirstOrDefault(t => t.BindingContext is ApprovalsTabViewModel);
                    if (approvalsTab != null)
                    {
                        approvalsTab.BadgeText = approvalsCount.ToString();
                    }
                }
                catch (Exception ex)
                {
                    Log.Error(ex);
                }
            };

            _driverContextService.CurrentCoDriverChanged += (sender, e) =>
            {
                if (_driverContextService.CurrentCoDriver == null)
                {
                    // During a seat swap the co-driver is briefly null, and the tab is kept so it
                    // is not removed and added again.
                    if (!_driverContextService.IsSwitchingDriverAndCoDriver)
                    {
                        RemoveTab<CoDriverTabViewModel>();
                    }
                    else
                    {
                        Log.Verbose("Driver and CoDriver are swapping seats, skip removing CoDriver tab");
                    }
                }
                else
                {
                    // A co-driver tab kept through a seat swap, or added by the constructor, is
                    // not added twice.
                    if (!Tabs.Any(tab => tab.BindingContext is CoDriverTabViewModel))
                    {
                        AddTab<CoDriverTabViewModel>();
                        _coDriverTabAddedSinceLastAppearance = true;
                    }
                }
            };
        }

        private void RemoveTab<T>() where T : class, IViewModel
        {
            // Matches the exact runtime type, not subclasses, and removes only the first match.
            var tabToRemove = Tabs.FirstOrDefault(tab => tab.BindingContext?.GetType() == typeof(T));
            if (tabToRemove != null)
            {
                Tabs.Remove(tabToRemove);
            }
            // Raised even when no tab matched.
            OnPropertyChanged(nameof(Tabs));

            // The removed co-driver tab is told it was removed and unhooked, so it can no longer
            // trigger NavigateHome.
            if (tabToRemove?.BindingContext is CoDriverTabViewModel coDriverViewModel)
            {
                coDriverViewModel.TabRemoved();
                coDriverViewModel.HomeMenuPressed -= NavigateHome;
            }

        }

        public void AddTab<T>() where T : class, IViewModel
        {
            var vm = _viewModelFactory.GetViewModel<T>();
            var view = _viewFactory.GetViewForViewModel<TabContentView>(vm);
            Tabs.Add(view);
            OnPropertyChanged(nameof(Tabs));
            // Only co-driver tabs are wired here; the fixed tabs are wired once in
            // OnFirstAppearing.
            if (vm is CoDriverTabViewModel coDriverViewModel)
            {
                coDriverViewModel.TabAdded();
                coDriverViewModel.HomeMenuPressed += NavigateHome;
            }
        }
        
        public override void OnFirstAppearing()
        {
            base.OnFirstAppearing();
            // don't add co-driver tab here, because it gets added in the CurrentCoDriverChanged event
            foreach (var tab in Tabs)
            {
                // Co-driver tabs are skipped because AddTab already wired them, which avoids
                // hooking NavigateHome twice.
                if (tab.BindingContext is ITabViewModel tabViewModel && !(tab.BindingContext is CoDriverTabViewModel))
                {
                    tabViewModel.TabAdded();
                    tabViewModel.HomeMenuPressed += NavigateHome;
                }
            }
        }

        public override async void OnAppearing()
        {
            base.OnAppearing();

            // Flipping the value guarantees a change notification on every appearance.
            RefreshAssetState = !RefreshAssetState;

            if (_driverContextService?.CurrentMotorCarrier is null)
            {
                // Awaited, so tabs receive OnAppearing only after the carrier selection transition
                // completes.
                await _stateMachine.TransitionToAsync<SelectMotorCarrierState>();
            }

            // need to duplicate the localized tabs collection upon adding a co-driver, to refresh the header display
            if (_coDriverTabAddedSinceLastAppearance)
            {
                // A new collection holding the same views goes through the Tabs setter, giving
                // bindings a new instance.
                this.Tabs = new ObservableCollection<TabContentView>(_tabs);
                _coDriverTabAddedSinceLastAppearance = false;
            }

            foreach (var tab in Tabs)
            {
                if (tab.BindingContext is BaseViewModel tabViewModel)
                {
                    // Every tab is told, not just the selected one.
                    tabViewModel.OnAppearing();
                }
            }
        }

        public override void OnDisappearing()
        {
            base.OnDisappearing();
            foreach (var tab in Tabs)
            {
                if (tab.BindingContext is BaseViewModel tabViewModel)
                {
                    tabViewModel.OnDisappearing();
                }
            }
        }

        public void NavigateToTabs(params Type[] tabViewModelTypes)
        {
            // The first type picks a top-level tab and an optional second type picks a child tab
            // inside a DalsafenTabbedPageModel; further types are ignored.
            if (tabViewModelTypes.Length == 0)
            {
                return;
            }
            var mainTab = Tabs.FirstOrDefault(tab => tab.BindingContext?.GetType() == tabViewModelTypes[0]);
            if (mainTab != null)
            {
                // Going through the command runs the SelectedTabIndex setter, so IsActive and
                // TabContent update as for a user tap.
                TabTappedCommand.Execute(mainTab);

                if (mainTab.BindingContext is DalsafenTabbedPageModel dalsafenTabbedPageModel && tabViewModelTypes.Length > 1)
                {
                    var childTab = dalsafenTabbedPageModel.Tabs.FirstOrDefault(tab => tab.BindingContext?.GetType() == tabViewModelTypes[1]);
                    if (childTab != null)
                    {
                        dalsafenTabbedPageModel.TabTappedCommand.Execute(childTab);
                    }
                }
            }
        }

        public void NavigateHome(object sender, EventArgs e)
        {
            // The transition is not awaited; tabs are unwired right away, while it may still be
            // running.
            _ = _stateMachine?.TransitionToRootMenuAsync();
            foreach (var tab in Tabs)
            {
                if (tab.BindingContext is ITabViewModel tabViewModel)
                {
                    // Every tab, co-driver included, is told it was removed, unhooked and made
                    // inactive.
                    tabViewModel.TabRemoved();
                    tabViewModel.HomeMenuPressed -= NavigateHome;
                    tabViewModel.IsActive = false;
                }
            }
        }

        protected override void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            base.OnPropertyChanged(propertyName);
            if (propertyName == nameof(SelectedTabIndex))
            {
                // Guards an index left past the end, e.g. 4 after a five-tab bar loses its
                // co-driver tab, by skipping the update.
                if (SelectedTabIndex < Tabs.Count)
                {
                    // update all tabs whether or not this is the selected one
                    for (int i = 0; i < Tabs.Count; ++i)
                    {
                        Tabs[i].IsSelected = i == SelectedTabIndex;
                    }
                    if(Tabs[SelectedTabIndex]?.BindingContext is BaseViewModel vm)
                    {
                        // The selected tab gets OnAppearing on each selection, on top of the
                        // forwarding done when the host page appears.
                        vm?.OnAppearing();
                    }
                }
            }
        }
    }
}
