/*
 * Declares how view models are created, by generic type or by runtime Type. It also finds the view
 * model, or just its type, for an application state.
 */
using System;
using DALSAFEN.Shared.Mobile.Framework.ApplicationStates;
using DALSAFEN.Shared.Mobile.Framework.ViewModels;

namespace DALSAFEN.Shared.Mobile.Framework.StateMachines
{
    public interface IViewModelFactory
    {
        T GetViewModel<T>() 
            where T : class, IViewModel;

        /// <summary>
        /// Returns object, so callers must cast the result.
        /// </summary>
        object GetViewModel(Type vmType);

        IViewModel GetViewModelForState(IApplicationState state);

        Type GetViewModelTypeForState(IApplicationState state);
        
    }
}
