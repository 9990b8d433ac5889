using System.Windows.Input;
using DALSAFEN.Mobile.InTheField.App.Views;
using DALSAFEN.Shared.Mobile.Framework.Common.Services;
using DALSAFEN.Shared.Mobile.Framework.Logging;
using DALSAFEN.Shared.Mobile.Framework.ViewModels;

namespace DALSAFEN.Mobile.InTheField.App.ViewModels
{
    /// <summary>
    /// The blocked version's screen: close the app or open the store (a beta build has no store page).
    /// </summary>
    internal class UpdateRequiredViewModel : BaseViewModel, IViewModelFor<UpdateRequiredView>
    {
        public bool IsBetaVersion
        {
            get => GetValue<bool>();
            set
            {
                SetValue(value);
                OnPropertyChanged(nameof(Description));
            }
        }

        public string Description => IsBetaVersion ? Strings.UpdateRequired_BetaDescription : Strings.UpdateRequired_Description;

        public ICommand CloseAppCommand { get; }
        public ICommand GoToStoreCommand { get; }

        public UpdateRequiredViewModel(IPlatformServices platformServices)
        {
            CloseAppCommand = new LoggingCommand(platformServices.CloseApp, "User tapped close app", this);
            GoToStoreCommand = new LoggingCommand(async () => await platformServices.GoToStoreAsync(), "User tapped view in store", this);
        }
    }
}
