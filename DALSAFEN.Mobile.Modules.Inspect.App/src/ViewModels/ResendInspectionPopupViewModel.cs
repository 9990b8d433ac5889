/*
 * Drives a popup that retries uploading an inspection. `Init` must supply the inspection before
 * Retry can do anything. Retry uploads by `Id` while `IsLoading` shows progress, and it closes the
 * popup only after a successful upload. Cancel simply closes the popup.
 */
using Rg.Plugins.Popup.Services;
using System.Windows.Input;
using DALSAFEN.Mobile.Modules.Inspect.App.Views;
using DALSAFEN.Mobile.Modules.Inspect.Common.Models.Inspections;
using DALSAFEN.Mobile.Modules.Inspect.Common.Services;
using DALSAFEN.Mobile.Modules.Inspect.Common.Services.Uploaders;
using DALSAFEN.Shared.Mobile.Framework.Services;
using DALSAFEN.Shared.Mobile.Framework.ViewModels;
using Xamarin.Forms;

namespace DALSAFEN.Mobile.Modules.Inspect.App.ViewModels
{
    internal class ResendInspectionPopupViewModel : BaseViewModel, IViewModelFor<ResendInspectionPopupView>
    {
        /// <summary>
        /// Set by `Init`, not by the constructor, so it is null until `Init` runs.
        /// </summary>
        private IInspection _inspection;
        private readonly IInspectionUploader _inspectionUploader;

        public ICommand CancelCommand { get; set; }
        public ICommand RetryCommand { get; set; }
              
        public ResendInspectionPopupViewModel(IInspectionUploader inspectionUploader)
        {
            _inspectionUploader = inspectionUploader;

            CancelCommand = new Command(Cancel);
            RetryCommand = new Command(Retry);
        }
        public void Init(IInspection inspection)
        {
            _inspection = inspection;
        }

        private async void Cancel()
        {
             await Navigator.PopAsync(true);
        }

        private async void Retry()
        {
            // A null inspection or a non-positive `Id` makes Retry do nothing, and the popup stays
            // open.
            if (_inspection?.Id > 0)
            {
                IsLoading = true;
                // If the upload throws, the loading flag is cleared and the popup is not closed.
                try
                {
                    await _inspectionUploader.UploadInspectionById(_inspection.Id);
                }
                catch
                {
                    IsLoading = false;
                    return;
                }
                IsLoading = false;

                await Navigator.PopAsync(true);
            }
        }       
    }
}
