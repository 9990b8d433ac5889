using System;
using System.Windows.Input;
using DALSAFEN.Mobile.Modules.HoursOfService.App.Views.Popups;
using DALSAFEN.Mobile.Modules.HoursOfService.Common.ViewModels;
using DALSAFEN.Shared.Mobile.Framework.Logging;
using DALSAFEN.Shared.Mobile.Framework.Services;
using DALSAFEN.Shared.Mobile.Framework.ViewModels;

namespace DALSAFEN.Mobile.Modules.HoursOfService.App.ViewModels
{
    /// <summary>
    /// Tells the driver that the office sent new edit requests or drive time assignments, and
    /// opens their lists on request.
    /// </summary>
    internal class DisplayPendingEditRequestsViewModel : BaseViewModel, IDisplayPendingEditRequestsViewModel, IViewModelFor<DisplayPendingEditRequestsPage>
    {
        public event Action Dismissed;

        public string Message => string.Format(Strings.PendingEditRequests_Message_Format, DriverLogEditRequestCount, DriveTimeAssignmentCount);

        public int DriverLogEditRequestCount
        {
            get => GetValue<int>();
            set => SetValue(value, additionalPropertyInvalidations: nameof(Message));
        }

        public int DriveTimeAssignmentCount
        {
            get => GetValue<int>();
            set => SetValue(value, additionalPropertyInvalidations: nameof(Message));
        }

        public ICommand DismissCommand { get; set; }
        public ICommand ReviewEditRequestsCommand { get; set; }
        public ICommand ReviewDriveTimesCommand { get; set; }

        public DisplayPendingEditRequestsViewModel()
        {
            DismissCommand = new LoggingCommand(async () => await CloseAsync(), "User dismissed new requests", this);
            ReviewEditRequestsCommand = new LoggingCommand(ReviewEditRequests, "User chose to review new edit requests", this);
            ReviewDriveTimesCommand = new LoggingCommand(ReviewDriveTimes, "User chose to review new drive time assignments", this);
        }

        /// <summary>The popup page's own navigation shows nothing: once it is closed, lists go on the page on screen.</summary>
        private Shared.Mobile.Framework.Navigation.IViewModelNavigator ScreenNavigator => Navigator.GetTopViewModel()?.Navigator ?? Navigator;

        private async System.Threading.Tasks.Task CloseAsync()
        {
            await Navigator.PopAsync(this);
            Dismissed?.Invoke();
        }

        private async void ReviewEditRequests()
        {
            await CloseAsync();
            await ScreenNavigator.PushAsync<EditRequestsViewModel>();
        }

        private async void ReviewDriveTimes()
        {
            await CloseAsync();
            await ScreenNavigator.PushAsync<DriveTimeAssignmentsListViewModel>();
        }
    }
}
