/*
 * Application state bound to UnfinishedItemsViewModel that, on entry, calls OnAppearing on its
 * current view model, when one exists, before running the base entry logic.
 */
using System.Threading.Tasks;
using DALSAFEN.Mobile.Modules.HoursOfService.App.ViewModels;
using DALSAFEN.Shared.Mobile.Framework.ApplicationStates;

namespace DALSAFEN.Mobile.Modules.HoursOfService.App.States
{
    public class UnfinishedItemsState : BaseApplicationState, IStateViewModel<UnfinishedItemsViewModel>
    {
        public override Task StateEnteredAsync()
        {
            CurrentViewModel?.OnAppearing();
            return base.StateEnteredAsync();
        }
    }
}
