using System.Threading.Tasks;
using DALSAFEN.Mobile.Modules.Locate.App.ViewModels;
using DALSAFEN.Shared.Mobile.Framework.ApplicationStates;

namespace DALSAFEN.Mobile.Modules.Locate.App.States
{
    /// <summary>
    /// The locate module's screen: enrollment code, pairing, permissions and the last position.
    /// The screen is refreshed each time the state is entered.
    /// </summary>
    public class LocateStatusState : BaseApplicationState, IStateViewModel<LocateStatusViewModel>
    {
        public override async Task StateEnteredAsync()
        {
            await base.StateEnteredAsync();
            if (CurrentViewModel is LocateStatusViewModel viewModel)
            {
                await viewModel.RefreshAsync();
            }
        }
    }
}
