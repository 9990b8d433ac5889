using DALSAFEN.Shared.Mobile.Framework.ViewModels;

namespace DALSAFEN.Shared.Mobile.Framework.ApplicationStates
{
    /// <summary>
    /// Names the view model a state shows; read by the ViewModelFactory.
    /// </summary>
    public interface IStateViewModel<TViewModel>
        where TViewModel : IViewModel
    {
    }
}
