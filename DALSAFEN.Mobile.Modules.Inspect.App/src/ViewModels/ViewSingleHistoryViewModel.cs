/*
 * View model for a single past inspection result. It adds a back command that raises OnBack for
 * subscribers and completes at once when none is attached.
 */
using System.Threading.Tasks;
using System.Windows.Input;
using DALSAFEN.Mobile.Modules.Inspect.App.Views;
using DALSAFEN.Shared.Mobile.Framework.Common.ViewModels;
using DALSAFEN.Shared.Mobile.Framework.ViewModels;
using Xamarin.Forms;

namespace DALSAFEN.Mobile.Modules.Inspect.App.ViewModels
{
    internal class ViewSingleHistoryViewModel : BaseInspectionResultViewModel, IViewModelFor<ViewSingleView>, IHandleBackNavigation
    {

        public AsyncEvent<ViewModelEventArgs> OnBack;
        private ICommand _backCommand;
        /// <summary>
        /// The command is created on first access and the same instance is reused after that.
        /// </summary>
        public ICommand BackCommand =>
            _backCommand ?? (_backCommand = new Command(async arg => await DoBackCommand(arg)));

        private Task DoBackCommand(object arg)
        {
            return OnBack?.InvokeAsync(this, new ViewModelEventArgs(arg)) ?? Task.CompletedTask;
        }
    }
}
