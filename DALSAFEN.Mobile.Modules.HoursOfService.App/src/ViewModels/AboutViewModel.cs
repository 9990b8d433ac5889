/*
 * Backs the about page by showing the app version and the signed-in user's name, initial and
 * image, and by letting the user upload error logs. User details are read again each time the page
 * appears and whenever the security context reports a changed active session. Sending logs moves
 * through three flags, so the page can show a busy state and then either a success or a failure
 * result.
 */
using System.Windows.Input;
using DALSAFEN.Mobile.Modules.HoursOfService.App.Views;
using DALSAFEN.Shared.Mobile.Framework;
using DALSAFEN.Shared.Mobile.Framework.Common.Services;
using DALSAFEN.Shared.Mobile.Framework.Logging;
using DALSAFEN.Shared.Mobile.Framework.Security;
using DALSAFEN.Shared.Mobile.Framework.Services;
using DALSAFEN.Shared.Mobile.Framework.ViewModels;

namespace DALSAFEN.Mobile.Modules.HoursOfService.App.ViewModels
{
    internal class AboutViewModel : BaseViewModel,
        IViewModelFor<AboutPage>
    {
        private readonly IAppInfoService _appInfoService;
        private readonly ILogUploader _logUploader;
        private readonly ISecurityContextAccessor _securityContextAccessor;

        public string Version => _appInfoService?.FriendlyVersionString;

        public bool IsSendingLogs { get => GetValue<bool>(); set => SetValue(value); }
        public bool LogsSentOk { get => GetValue<bool>(); set => SetValue(value); }
        public bool LogsFailedToSend { get => GetValue<bool>(); set => SetValue(value); }

        public string UserImageUrl { get => GetValue<string>(); set => SetValue(value); }
        public string UserInitial { get => GetValue<string>(); set => SetValue(value); }
        public string UserFullName { get => GetValue<string>(); set => SetValue(value); }

        public ICommand SendLogsCommand { get; set; }

        public AboutViewModel(IAppInfoService appInfoService, ILogUploader logUploader, ISecurityContextAccessor securityContextAccessor )
        {
            _appInfoService = appInfoService;
            _logUploader = logUploader;
            _securityContextAccessor = securityContextAccessor;
            // Re-reads the user on every session switch, not only when the page appears.
            _securityContextAccessor.ActiveSessionChanged += (sender, e) => RefreshUserInfo();
            SendLogsCommand = new LoggingCommand(SendLogs, "User requested to send error logs", this);
        }

        private async void SendLogs()
        {
            IsSendingLogs = true;
            // Both result flags are reset before the upload, so an earlier outcome is not shown
            // while the new one is in progress.
            LogsSentOk = false;
            LogsFailedToSend = false;
            var errorMessage = await _logUploader.UploadAllLogsAsync();
            // A null or empty message from the uploader counts as success, and any text counts as
            // failure.
            LogsSentOk = string.IsNullOrEmpty(errorMessage);
            LogsFailedToSend = !LogsSentOk;
            IsSendingLogs = false;
        }

        public override void OnAppearing()
        {
            base.OnAppearing();
            RefreshUserInfo();
        }

        private void RefreshUserInfo()
        {
            UserImageUrl = _securityContextAccessor.User?.ImageUrl;
            // Uses the first character of the trimmed name, so "  Ann Lee" gives "A". A missing
            // user or a null, empty or whitespace-only name gives "-".
            UserInitial = string.IsNullOrWhiteSpace(_securityContextAccessor.User?.Name)
                ? "-"
                : _securityContextAccessor.User.Name.Trim()[..1];
            UserFullName = _securityContextAccessor.User?.Name;
        }
    }
}
