/*
 * Application state whose only addition to BaseApplicationState is binding it to
 * HOSMainTabbedViewModel.
 */
using DALSAFEN.Mobile.Modules.HoursOfService.App.ViewModels;
using DALSAFEN.Shared.Mobile.Framework.ApplicationStates;

namespace DALSAFEN.Mobile.Modules.HoursOfService.App.States
{
    public class HoursOfServiceState : BaseApplicationState, IStateViewModel<HOSMainTabbedViewModel>
    {
    }
}
