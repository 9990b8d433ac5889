/*
 * A welcome screen state that pairs WelcomeViewModel with the base state's behaviour and adds
 * nothing of its own.
 */
using DALSAFEN.Mobile.InTheField.App.ViewModels;
using DALSAFEN.Shared.Mobile.Framework.ApplicationStates;
using DALSAFEN.Shared.Mobile.Framework.Security;

namespace DALSAFEN.Mobile.InTheField.App.States
{
    internal class WelcomeState : BaseApplicationState, IStateViewModel<WelcomeViewModel>
    {
    }
}
