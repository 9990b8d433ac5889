using System.Collections.ObjectModel;
using System.Threading.Tasks;
using System.Windows.Input;
using DALSAFEN.Mobile.InTheField.App.Views;
using DALSAFEN.Shared.Mobile.Framework.Common.Models;
using DALSAFEN.Shared.Mobile.Framework.Common.Models.MobileGroups;
using DALSAFEN.Shared.Mobile.Framework.Common.Services;
using DALSAFEN.Shared.Mobile.Framework.Common.Services.Login;
using DALSAFEN.Shared.Mobile.Framework.Common.ViewModels;
using DALSAFEN.Shared.Mobile.Framework.Logging;
using DALSAFEN.Shared.Mobile.Framework.Services;
using DALSAFEN.Shared.Mobile.Framework.ViewModels;

namespace DALSAFEN.Mobile.InTheField.App.ViewModels
{
    /// <summary>
    /// Company selection: a company is found by its PIN or picked from the cached ones, and the
    /// state moves on to the operator login; or the user signs in by email.
    /// </summary>
    internal class MobileGroupSelectionViewModel : UnauthorizedViewModel, IViewModelFor<MobileGroupSelectionView>
    {
        public AsyncEvent<ViewModelEventArgs> OnMobileGroupSelected;

        private readonly ILoginService _loginService;
        private readonly IPrivacyPolicyService _privacyPolicyService;
        private readonly IDalsafenEnvironmentManager _dalsafenEnvironmentManager;

        public ObservableCollection<IMobileGroup> MobileGroups { get => GetValue<ObservableCollection<IMobileGroup>>(); set => SetValue(value); }
        public string Pin { get => GetValue<string>(); set => SetValue(value); }
        public string LookupMessage { get => GetValue<string>(); set => SetValue(value); }

        public ICommand LookupCommand { get; }
        public ICommand SetSelectedCompanyCommand { get; }
        public ICommand LoginWithEmailCommand { get; }
        public ICommand EnableAppConfigSettingsCommand { get; }

        public MobileGroupSelectionViewModel(IAppInfoService appInfoService,
                                             ILoginService loginService,
                                             IPrivacyPolicyService privacyPolicyService,
                                             IDalsafenEnvironmentManager dalsafenEnvironmentManager)
            : base(appInfoService)
        {
            _loginService = loginService;
            _privacyPolicyService = privacyPolicyService;
            _dalsafenEnvironmentManager = dalsafenEnvironmentManager;

            LookupCommand = new LoggingCommand(async () => await LookupAsync(), "User tapped company lookup", this);
            SetSelectedCompanyCommand = new LoggingCommand<IMobileGroup>(async group => await SelectAsync(group), "User tapped a recent company", this);
            LoginWithEmailCommand = new LoggingCommand(async () => await LoginWithEmailAsync(), "User tapped login with email", this);
            EnableAppConfigSettingsCommand = new LoggingCommand(async () => await EnableAppConfigSettingsAsync(), "User tapped the version", this);
        }

        private async Task LookupAsync()
        {
            LookupMessage = null;
            if (string.IsNullOrWhiteSpace(Pin) || IsLoading)
            {
                return;
            }

            IsLoading = true;
            var result = await _loginService.TryLookupMobileGroupAsync(new MobileGroupLookupRequest { CompanyPIN = Pin });
            IsLoading = false;

            if (result.IsSuccessful && result.ReturnValue is IMobileGroup group)
            {
                Pin = null;
                await SelectAsync(group);
            }
            else
            {
                LookupMessage = string.Join(" ", result.Errors ?? new[] { "Company was not found" });
            }
        }

        private Task SelectAsync(IMobileGroup group)
        {
            return OnMobileGroupSelected?.InvokeAsync(this, new ViewModelEventArgs(group)) ?? Task.CompletedTask;
        }

        /// <summary>
        /// After an email sign-in, as after a PIN login: the privacy policy while it is not accepted,
        /// otherwise the modules.
        /// </summary>
        private async Task LoginWithEmailAsync()
        {
            IsLoading = true;
            var response = await _loginService.EmailLoginAsync();
            IsLoading = false;

            if (response != EmailLoginResponse.Success)
            {
                return;
            }

            if (!await _privacyPolicyService.HasAcceptedPrivacyPolicy() && !string.IsNullOrEmpty(await _privacyPolicyService.GetPrivacyPolicyUrl()))
            {
                await Navigator.PushAsync<PrivacyPolicyViewModel>();
            }
            else if (Xamarin.Forms.Application.Current is App app)
            {
                app.InitializeModuleNavigation();
            }
        }

        /// <summary>
        /// The hidden tap on the version label: the settings screen is offered from then on.
        /// </summary>
        private Task EnableAppConfigSettingsAsync()
        {
            _dalsafenEnvironmentManager.AllowAppConfigSettings = true;
            return _dalsafenEnvironmentManager.SaveAsync();
        }

        private class MobileGroupLookupRequest : IMobileGroupLookupRequest
        {
            public string CompanyPIN { get; set; }
        }
    }
}
