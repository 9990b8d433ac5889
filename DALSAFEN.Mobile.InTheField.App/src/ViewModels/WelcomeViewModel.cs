using System.Collections.Generic;
using System.Linq;
using System.Windows.Input;
using DALSAFEN.Mobile.InTheField.App.ExternalModules;
using DALSAFEN.Mobile.InTheField.App.Views;
using DALSAFEN.Shared.Mobile.Framework.Common.Services;
using DALSAFEN.Shared.Mobile.Framework.Logging;
using DALSAFEN.Shared.Mobile.Framework.Models;
using DALSAFEN.Shared.Mobile.Framework.Security;
using DALSAFEN.Shared.Mobile.Framework.StateMachines;
using DALSAFEN.Shared.Mobile.Framework.ViewModels;

namespace DALSAFEN.Mobile.InTheField.App.ViewModels
{
    /// <summary>
    /// The home menu: the modules the signed-in user's scopes allow (a module superseded by another
    /// one the user has is left out), plus Settings where the side menu offers it; a tap opens the
    /// module, Log Out ends the session.
    /// </summary>
    internal class WelcomeViewModel : BaseViewModel, IViewModelFor<WelcomeView>
    {
        private readonly ISecurityContextAccessor _securityContextAccessor;
        private readonly IStateMachine _stateMachine;
        private readonly IEnumerable<IModule> _modules;
        private readonly IDalsafenEnvironmentManager _dalsafenEnvironmentManager;

        public string UserImageUrl { get => GetValue<string>(); set => SetValue(value); }
        public string UserInitial { get => GetValue<string>(); set => SetValue(value); }
        public IList<IModule> NavigationItems { get => GetValue<IList<IModule>>(); set => SetValue(value); }
        public string Version { get; }

        public ICommand SelectWelcomeNavigationItemCommand { get; }
        public ICommand LogoutCommand { get; }

        public WelcomeViewModel(ISecurityContextAccessor securityContextAccessor,
                                IStateMachine stateMachine,
                                IEnumerable<IModule> modules,
                                IDalsafenEnvironmentManager dalsafenEnvironmentManager,
                                IAppInfoService appInfoService)
        {
            _securityContextAccessor = securityContextAccessor;
            _stateMachine = stateMachine;
            _modules = modules;
            _dalsafenEnvironmentManager = dalsafenEnvironmentManager;
            Version = appInfoService.FriendlyVersionString;

            SelectWelcomeNavigationItemCommand = new LoggingCommand<IModule>(async module =>
            {
                IsLoading = true;
                await _stateMachine.TransitionToModuleAsync(module.GetType());
                IsLoading = false;
            }, "User tapped a module on the welcome menu", this);
            LogoutCommand = new LoggingCommand(async () =>
            {
                IsLoading = true;
                await _stateMachine.TransitionToLogout();
                IsLoading = false;
            }, "User tapped logout on the welcome menu", this);

            // One instance for the app's life: the menu follows each new session.
            _securityContextAccessor.ActiveSessionChanged += (sender, e) => Refresh();
            Refresh();
        }

        public override void OnAppearing()
        {
            base.OnAppearing();
            Refresh();
        }

        private void Refresh()
        {
            var user = _securityContextAccessor.User;
            UserImageUrl = user?.ImageUrl;
            UserInitial = string.IsNullOrWhiteSpace(user?.Name) ? "-" : user.Name.Trim().Substring(0, 1);

            var authorized = _securityContextAccessor.GetAuthorizedModules().ToList();
            var superseded = authorized.OfType<IModuleSupersedesOtherModule>().Select(m => m.LowerPriorityScope).ToList();
            var items = authorized.Where(m => !superseded.Contains(m.ScopeName)).ToList();

            if (_dalsafenEnvironmentManager.AllowAppConfigSettings || SettingsModule.DALSAFEN_MOBILE_GROUPS.Contains(_securityContextAccessor.MobileGroup?.Id ?? 0))
            {
                items.AddRange(_modules.OfType<SettingsModule>());
            }

            NavigationItems = items;
        }
    }
}
