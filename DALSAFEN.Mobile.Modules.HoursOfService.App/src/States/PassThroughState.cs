/*
 * Generic application state that adds nothing to BaseApplicationState and binds to whatever view
 * model type T is given.
 */
using DALSAFEN.Shared.Mobile.Framework.ApplicationStates;
using DALSAFEN.Shared.Mobile.Framework.ViewModels;

namespace DALSAFEN.Mobile.Modules.HoursOfService.App.States
{
    internal class PassThroughState<T> : BaseApplicationState, IStateViewModel<T>
        where T : IViewModel
    {
    }
}
