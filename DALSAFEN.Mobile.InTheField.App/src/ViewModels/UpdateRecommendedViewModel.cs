using System.Threading.Tasks;
using System.Windows.Input;
using DALSAFEN.Mobile.InTheField.App.Views;
using DALSAFEN.Shared.Mobile.Framework.Common.Services;
using DALSAFEN.Shared.Mobile.Framework.Common.ViewModels;
using DALSAFEN.Shared.Mobile.Framework.Logging;
using DALSAFEN.Shared.Mobile.Framework.ViewModels;

namespace DALSAFEN.Mobile.InTheField.App.ViewModels
{
    /// <summary>
    /// The out-of-date version's screen: continue without updating, or open the store.
    /// </summary>
    internal class UpdateRecommendedViewModel : BaseViewModel, IViewModelFor<UpdateRecommendedView>
    {
        public AsyncEvent<ViewModelEventArgs> OnContinue;

        public ICommand ContinueCommand { get; }
        public ICommand GoToStoreCommand { get; }

        public UpdateRecommendedViewModel(IPlatformServices platformServices)
        {
            ContinueCommand = new LoggingCommand(async () => await (OnContinue?.InvokeAsync(this, new ViewModelEventArgs(null)) ?? Task.CompletedTask), "User tapped continue without updating", this);
            GoToStoreCommand = new LoggingCommand(async () => await platformServices.GoToStoreAsync(), "User tapped view in store", this);
        }
    }
}
