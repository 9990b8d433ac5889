/*
 * Backs the Inspect module's welcome screen. On each appearance it rebuilds NavigationItems from
 * the submenu of the authorized module whose DisplayName is "Inspect". NavigateHomeCommand asks
 * the state machine to transition back to the root menu.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using DALSAFEN.Mobile.Modules.Inspect.App.Views;
using DALSAFEN.Shared.Mobile.Framework.Logging;
using DALSAFEN.Shared.Mobile.Framework.Security;
using DALSAFEN.Shared.Mobile.Framework.Services;
using DALSAFEN.Shared.Mobile.Framework.StateMachines;
using DALSAFEN.Shared.Mobile.Framework.ViewModels;
using Xamarin.Forms;

namespace DALSAFEN.Mobile.Modules.Inspect.App.ViewModels
{
    internal class InspectWelcomeViewModel : BaseViewModel,
        IViewModelFor<InspectWelcomeView>
    {
        readonly IStateMachine _stateMachine;
        readonly ISecurityContextAccessor _securityContextAccessor;
        public ObservableCollection<MenuItem> NavigationItems
        {
            get
            {
                return GetValue<ObservableCollection<MenuItem>>();
            }
            set
            {
                SetValue(value);
            }
        }

        public System.Windows.Input.ICommand NavigateHomeCommand {get; set;}

        public InspectWelcomeViewModel(IStateMachine stateMachine, ISecurityContextAccessor securityContextAccessor)
        {
            _stateMachine = stateMachine;
            _securityContextAccessor = securityContextAccessor;
            NavigationItems = new ObservableCollection<MenuItem>();
            NavigateHomeCommand = new LoggingCommand(NavigateHomeAsync, "Navigating away from Welcome Screen", this);
        }

        public override void OnAppearing()
        {
            base.OnAppearing();
            Log.Info($"{nameof(InspectWelcomeViewModel)}.{nameof(OnAppearing)}()");
            // Cleared first so that repeated appearances do not duplicate entries.
            NavigationItems.Clear();
            // Single throws unless exactly one authorized module has the display name "Inspect".
            _securityContextAccessor.GetAuthorizedModules()
                .Single(n => n.DisplayName == "Inspect")
                .GetSubMenuItems()
                .ToList()
                .ForEach(submodule => NavigationItems.Add(submodule));

            // Re-announces the whole property after the items are refilled, on top of the
            // collection's own per-item notifications.
            OnPropertyChanged(nameof(NavigationItems));
        }

        /// <summary>
        /// async void because the command takes a plain action; the transition is started without
        /// the caller waiting for it.
        /// </summary>
        private async void NavigateHomeAsync()
        {
            await _stateMachine.TransitionToRootMenuAsync();
        }
    }
}
