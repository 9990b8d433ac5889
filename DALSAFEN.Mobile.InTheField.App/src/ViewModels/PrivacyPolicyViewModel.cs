using System.Threading.Tasks;
using System.Windows.Input;
using DALSAFEN.Mobile.InTheField.App.Views;
using DALSAFEN.Shared.Mobile.Framework.Common.Services.Login;
using DALSAFEN.Shared.Mobile.Framework.Logging;
using DALSAFEN.Shared.Mobile.Framework.Services;
using DALSAFEN.Shared.Mobile.Framework.ViewModels;

namespace DALSAFEN.Mobile.InTheField.App.ViewModels
{
    /// <summary>
    /// The privacy policy shown after sign-in while it is not accepted: Agree records the acceptance
    /// and opens the modules; Disagree ends the session just begun and goes back to the login.
    /// </summary>
    internal class PrivacyPolicyViewModel : BaseViewModel, IViewModelFor<PrivacyPolicyView>
    {
        private readonly IPrivacyPolicyService _privacyPolicyService;
        private readonly ILoginService _loginService;

        public string PrivacyPolicyUrl { get => GetValue<string>(); set => SetValue(value); }

        public ICommand AgreeCommand { get; }
        public ICommand DisagreeCommand { get; }

        public PrivacyPolicyViewModel(IPrivacyPolicyService privacyPolicyService, ILoginService loginService)
        {
            _privacyPolicyService = privacyPolicyService;
            _loginService = loginService;
            AgreeCommand = new LoggingCommand(async () => await AgreeAsync(), "User agreed to the privacy policy", this);
            DisagreeCommand = new LoggingCommand(async () => await DisagreeAsync(), "User disagreed with the privacy policy", this);
        }

        public override async void OnFirstAppearing()
        {
            base.OnFirstAppearing();
            PrivacyPolicyUrl = await _privacyPolicyService.GetPrivacyPolicyUrl();
        }

        private async Task AgreeAsync()
        {
            IsLoading = true;
            await _privacyPolicyService.AcceptPrivacyPolicy();
            IsLoading = false;
            if (Xamarin.Forms.Application.Current is App app)
            {
                app.InitializeModuleNavigation();
            }
        }

        private async Task DisagreeAsync()
        {
            await _loginService.LogoutAsync(true);
            await Navigator.PopAsync();
        }
    }
}
