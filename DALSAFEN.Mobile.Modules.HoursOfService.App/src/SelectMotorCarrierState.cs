/*
 * An application state with no members of its own, tied to SelectMotorCarrierViewModel through
 * IStateViewModel.
 */
namespace DALSAFEN.Mobile.Modules.HoursOfService.App
{
    using DALSAFEN.Mobile.Modules.HoursOfService.App.ViewModels;
    using DALSAFEN.Shared.Mobile.Framework.ApplicationStates;
    using DALSAFEN.Shared.Mobile.Framework.Common;

    public class SelectMotorCarrierState : BaseApplicationState, IStateViewModel<SelectMotorCarrierViewModel>
    {
    }
}
