/*
 * Backs the send-logs popup. When the popup appears, it uploads all logs if the device reports
 * internet access. It sets an error message on any failure and always clears the loading flag. The
 * close command pops the popup through the view model navigator.
 */
using System;
using System.Threading.Tasks;
using System.Windows.Input;
using DALSAFEN.Shared.Mobile.Framework.Common.Services;
using DALSAFEN.Shared.Mobile.Framework.Services;
using DALSAFEN.Shared.Mobile.Framework.Logging;
using DALSAFEN.Shared.Mobile.Framework.Views;
using Xamarin.CommunityToolkit.ObjectModel;
using Xamarin.Essentials;

namespace DALSAFEN.Shared.Mobile.Framework.ViewModels
{
    public class SendLogsPopupViewModel : BaseViewModel, IViewModelFor<SendLogsPopupPage>
    {
        private readonly ILogUploader _logUploader;
        private readonly INetworkAccessAccessor _networkAccessAccessor;

        public string ErrorMessage
        {
            get { return GetValue<string>(); }
            set { SetValue(value); }
        }

        public ICommand CloseCommand { get; set; }

        public SendLogsPopupViewModel(ILogUploader logUploader,
                                      INetworkAccessAccessor networkAccessAccessor)
        : base()
        {
            _logUploader = logUploader;
            _networkAccessAccessor = networkAccessAccessor;
            CloseCommand = new LoggingCommand(async () => await Close(), "User closed send logs", this);

            // Loading starts true so the popup shows busy until OnAppearing finishes the upload
            // attempt.
            IsLoading = true;
        }

        /// <summary>
        /// Every appearance tries the upload again.
        /// </summary>
        public override async void OnAppearing()
        {
            base.OnAppearing();

            try
            {
                if (_networkAccessAccessor.NetworkAccess == NetworkAccess.Internet)
                {
                    string uploadError = await _logUploader.UploadAllLogsAsync();
                    // A non-empty string from the uploader means failure and is logged; null or
                    // empty means success and leaves ErrorMessage unchanged.
                    if (!string.IsNullOrEmpty(uploadError))
                    {
                        Log.Error(uploadError);
                        ErrorMessage = Strings.SendLogs_NoInternet;
                    }
                }
                else
                {
                    ErrorMessage = Strings.SendLogs_NoInternet;
                }
            }
            catch (Exception e)
            {
                // Exceptions from the network check or the upload are logged and shown as the
                // general error message.
                Log.Error(e);
                ErrorMessage = Strings.SendLogs_Error;
            }
            finally
            {
                // Loading is cleared on every path, including after an exception.
                IsLoading = false;
            }
        }

        private Task Close()
        {
            // Navigator is assigned by the view factory when the popup's view is built; the
            // command awaits this pop.
            return Navigator.PopAsync();
        }
    }
}
