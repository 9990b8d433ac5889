/*
 * State for the inspect welcome screen, adding nothing to the base state's behaviour.
 */
using DALSAFEN.Mobile.Modules.Inspect.App.ViewModels;
using DALSAFEN.Shared.Mobile.Framework.ApplicationStates;

namespace DALSAFEN.Mobile.Modules.Inspect.App.States
{
    internal class InspectWelcomeState:BaseApplicationState , IStateViewModel<InspectWelcomeViewModel>
    {
    }                
}
