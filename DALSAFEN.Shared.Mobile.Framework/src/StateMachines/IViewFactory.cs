/*
 * Declares view lookup for a view model, returned as whatever VisualElement subtype the caller
 * asks for.
 */
using DALSAFEN.Shared.Mobile.Framework.ViewModels;
using Xamarin.Forms;

namespace DALSAFEN.Shared.Mobile.Framework.StateMachines
{
    public interface IViewFactory
    {
        T GetViewForViewModel<T>(IViewModel viewModel)
            where T : VisualElement;
    }    
}
