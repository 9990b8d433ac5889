using DALSAFEN.Mobile.Modules.Locate.App.ViewModels;
using DALSAFEN.Shared.Mobile.Framework.ApplicationStates;

namespace DALSAFEN.Mobile.Modules.Locate.App.States
{
    /// <summary>
    /// Static tips on improving location accuracy; its view model's back request returns to the
    /// status screen through the base state.
    /// </summary>
    public class LocateTipsState : BaseApplicationState, IStateViewModel<LocateTipsViewModel>
    {
    }
}
