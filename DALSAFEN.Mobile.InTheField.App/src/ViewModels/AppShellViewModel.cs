/*
 * Drives the app shell's flyout: the header shows the user's name, picture and initial, and the
 * menu lists the available actions. On every active-session change it refreshes the user info.
 * Only while a session is active does it rebuild the menu: the injected modules come first in
 * sequence order, each followed by its sub-items, then settings when permitted, then privacy
 * policy and log out. Module taps pass a scope check before navigating through the state machine,
 * and opening the flyout dismisses the keyboard.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DALSAFEN.Mobile.InTheField.App.States;
using DALSAFEN.Shared.Mobile.Framework.Common.Services;
using DALSAFEN.Shared.Mobile.Framework.Common.Services.Login;
using DALSAFEN.Shared.Mobile.Framework.Extensions;
using DALSAFEN.Shared.Mobile.Framework.Logging;
using DALSAFEN.Shared.Mobile.Framework.Models;
using DALSAFEN.Shared.Mobile.Framework.Security;
using DALSAFEN.Shared.Mobile.Framework.Services;
using DALSAFEN.Shared.Mobile.Framework.StateMachines;
using DALSAFEN.Shared.Mobile.Framework.ViewModels;
using DALSAFEN.Shared.XamarinForms.Interfaces;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace DALSAFEN.Mobile.InTheField.App.ViewModels
{
    class AppShellViewModel : BaseViewModel, IViewModelFor<AppShell>
    {
        public string UserFullName { get => GetValue<string>(); set => SetValue(value); }
        public string UserImageUrl { get => GetValue<string>(); set => SetValue(value); }
        public string UserInitial { get => GetValue<string>(); set => SetValue(value); }
        /// <summary>
        /// Computed from UserImageUrl, so RefreshUserInfo raises this notification by hand after
        /// setting the URL.
        /// </summary>
        public bool HasUserImageUrl { get => !string.IsNullOrEmpty(UserImageUrl); }
        public bool FlyoutIsPresented { 
            get => GetValue<bool>(); 
            set { 
                SetValue(value);
                // Only opening the flyout dismisses the keyboard; closing it does nothing extra.
                if (value)
                {
                    _keyboardAccessor?.DismissKeyboard();
                }
            }
        }
        IList<ShellItem> _items = new List<ShellItem>();
        /// <summary>
        /// The setter replaces the whole list, which is how RefreshToolbarItems publishes a rebuilt
        /// menu.
        /// </summary>
        public IList<ShellItem> Items { get => _items; set => SetValue(ref _items, value); }
        public string Version { get; }

        private readonly ISecurityContextAccessor _securityContextAccessor;
        private readonly IAppInfoService _appInfoService;
        private readonly IPopUpService _popUpService;
        private readonly IStateMachine _stateMachine;
        private readonly IEnumerable<IModule> _modules;
        private readonly IDalsafenEnvironmentManager _dalsafenEnvironmentManager;
        private readonly IPrivacyPolicyService _privacyPolicyService;
        private readonly ILoginService _loginService;
        private readonly IKeyboardAccessor _keyboardAccessor;

        private readonly MenuItem _environmentSettingsOption;
        private readonly MenuItem _logOutOption;
        private readonly MenuItem _privacyPolicy;

        public AppShellViewModel(
            IAppInfoService appInfoService,
            ISecurityContextAccessor securityContextAccessor,
            IStateMachine stateMachine,
            ILoginService loginService,
            IEnumerable<IModule> modules,
            IDalsafenEnvironmentManager dalsafenEnvironmentManager,
            IPrivacyPolicyService privacyPolicyService,
            IPopUpService popUpService,
            IKeyboardAccessor keyboardAccessor)
        {
            _securityContextAccessor = securityContextAccessor;
            _appInfoService = appInfoService;
            _modules = modules;
            _popUpService = popUpService;
            _stateMachine = stateMachine;
            _privacyPolicyService = privacyPolicyService;
            _loginService = loginService;
            _dalsafenEnvironmentManager = dalsafenEnvironmentManager;
            _keyboardAccessor = keyboardAccessor;

            // Every session change refreshes the header; the menu itself is rebuilt only when a
            // session is active.
            _securityContextAccessor.ActiveSessionChanged += (sender, e) => RefreshUserInfo();

            Version = $"v{_appInfoService.FriendlyVersionString}";

            var environmentSettingsFontImageSource = new FontImageSource()
            {
                Glyph = "\uF013",
                FontFamily = "FA-Solid",
                Size = 20d,
            };

            _environmentSettingsOption = new MenuItem()
            {
                Text = Strings.Settings,
                IconImageSource = environmentSettingsFontImageSource,
                Command = new LoggingCommand(async () =>
                {
                    // The flyout closes only after the settings transition has finished.
                    await _stateMachine.TransitionToAsync<AppConfigSettingsState>();
                    FlyoutIsPresented = false;
                }, "User tapped settings", this)
            };

            var logOutFontImageSource = new FontImageSource()
            {
                Glyph = "\uF2F5",
                FontFamily = "FA-Solid",
                Size = 20d
            };

            var privacyPolicyFontImageSource = new FontImageSource()
            {
                Glyph = "\uF46D",
                FontFamily = "FA-Solid",
                Size = 20d,
            };

            _logOutOption = new MenuItem()
            {
                Text = Strings.LogOut,
                IconImageSource = logOutFontImageSource,
                Command = new LoggingCommand(() =>
                {
                    LogOut();
                }, "User tapped logout", this)
            };

            _privacyPolicy = new MenuItem()
            {
                Text = Strings.PrivacyPolicy,
                IconImageSource = privacyPolicyFontImageSource,
                Command = new LoggingCommand(OpenPrivacyPolicy, "User tapped privacy policy", this)
            };

            // Skipped when there is no current application. Otherwise each icon uses the Primary
            // resource (black if it is missing) in the light theme and white in the dark theme.
            if (Application.Current != null)
            {
                environmentSettingsFontImageSource.SetAppThemeColor(FontImageSource.ColorProperty, Application.Current.GetResource("Primary", Color.Black), Color.White);
                logOutFontImageSource.SetAppThemeColor(FontImageSource.ColorProperty, Application.Current.GetResource("Primary", Color.Black), Color.White);
                privacyPolicyFontImageSource.SetAppThemeColor(FontImageSource.ColorProperty, Application.Current.GetResource("Primary", Color.Black), Color.White);
            }

            RefreshUserInfo();
        }

        private void RefreshUserInfo()
        {
            UserFullName = _securityContextAccessor.User?.Name;
            UserImageUrl = _securityContextAccessor.User?.ImageUrl;
            // A null or blank name gives "-"; otherwise this takes the first character of the
            // trimmed name, so " abc" yields "a".
            UserInitial = string.IsNullOrWhiteSpace(_securityContextAccessor.User?.Name) ? "-" : _securityContextAccessor.User.Name.Trim().Substring(0, 1);
            OnPropertyChanged(nameof(HasUserImageUrl));

            // Without an active session the previous menu list is kept unchanged.
            if (_securityContextAccessor.IsActiveSession())
            {
                RefreshToolbarItems();
            }
        }

        void RefreshToolbarItems()
        {
            // A new list is built and assigned in one step, so bindings only ever see a complete
            // menu.
            var newItems = new List<ShellItem>();

            // Modules are sorted by Sequence. The check compares exact runtime types, so a
            // SettingsModule is left out but a subclass of it would still appear.
            foreach (var module in _modules.OrderBy(x => x.Sequence).Where(x => typeof(SettingsModule) != x?.GetType()))
            {
                newItems.Add(new MenuItem()
                {
                    Text = module.DisplayName,
                    IconImageSource = module.Image,
                    Command = new LoggingCommand<IModule>(MenuItemSelected, $"User tapped module {module.DisplayName}", this),
                    CommandParameter = module
                });

                // Sub-items follow their module directly, and each gets a Clicked handler that
                // closes the flyout.
                foreach (var subMenuItem in module.GetSubMenuItems())
                {
                    subMenuItem.Clicked += (sender, e) =>
                    {
                        FlyoutIsPresented = false;
                    };

                    newItems.Add(subMenuItem);
                }
            }

            // Settings appears if the environment manager allows it or the user's mobile group id
            // is in the settings group list; with no group, id 0 is checked.
            if (_dalsafenEnvironmentManager.AllowAppConfigSettings || SettingsModule.DALSAFEN_MOBILE_GROUPS.Contains(_securityContextAccessor?.MobileGroup?.Id ?? 0))
            {
                newItems.Add(_environmentSettingsOption);
            }

            // Privacy policy and log out are added on every rebuild, in that order, at the end of
            // the list.
            newItems.Add(_privacyPolicy);
            newItems.Add(_logOutOption);

            Items = newItems;
        }

        async void MenuItemSelected(IModule module)
        {
            // The == true test turns a missing user, scope list or module into false, so such taps
            // get the unauthorized alert.
            if (_securityContextAccessor?.User?.MobileGroupScopes?.Contains(module?.ScopeName) == true)
            {
                // Navigation uses the module's runtime type, and the flyout closes only after the
                // transition completes.
                await _stateMachine.TransitionToModuleAsync(module.GetType());
                FlyoutIsPresented = false;
            }
            else
            {
                await _popUpService.DisplayAlert(module.DisplayName, module.UnauthorizedMessage, Strings.Button_OK);
            }
        }

        private void LogOut()
        {
            try
            {
                // The logout task is discarded, so the catch sees only exceptions thrown before
                // the task is returned; the flyout closes in either case.
                _ = _stateMachine.TransitionToLogout(null);
            }
            catch (Exception e)
            {
                Log.Error(e, "Error logging out");
            }

            FlyoutIsPresented = false;
        }

        private async void OpenPrivacyPolicy()
        {
            // An exception from this async void method is caught and logged here.
            try
            {
                // The URL is fetched first and then opened in the system's preferred browser mode.
                await Browser.OpenAsync(await _privacyPolicyService.GetPrivacyPolicyUrl(), BrowserLaunchMode.SystemPreferred);
            }
            catch (Exception e)
            {
                Log.Error(e, "Error opening privacy policy");
            }
        }
    }
}
