/*
 * Resolves view models from the dependency container. It maps an application state to its view
 * model type through the IStateViewModel<> interface implemented by the state's class.
 */
using System;
using System.Linq;
using DALSAFEN.Shared.Mobile.Framework.ApplicationStates;
using DALSAFEN.Shared.Mobile.Framework.Common.DependencyInjector;
using DALSAFEN.Shared.Mobile.Framework.ViewModels;

namespace DALSAFEN.Shared.Mobile.Framework.StateMachines
{
    public class ViewModelFactory : IViewModelFactory
    {
        private readonly IDependencyContainer _container;

        public ViewModelFactory(IDependencyContainer container)
        {
            _container = container;
        }

        public T GetViewModel<T>() where T : class, IViewModel
        {
           return _container.GetInstance<T>();
        }

        public object GetViewModel(Type vmType)
        {
            return _container.GetInstance(vmType);
        }

        /// <summary>
        /// Also stores the new instance on the state, so the state's CurrentViewModel is set before
        /// the caller continues.
        /// </summary>
        public IViewModel GetViewModelForState(IApplicationState state)
        {
            var viewModelType = GetViewModelTypeForState(state);
            IViewModel viewModel = (IViewModel)_container.GetInstance(viewModelType);

            state.CurrentViewModel = viewModel;

            return viewModel;
        }

        public Type GetViewModelTypeForState(IApplicationState state)
        {
            // Returns the generic argument of the first IStateViewModel<> found, or null when none
            // is implemented. GetInterfaces returns interfaces in no guaranteed order, so a state
            // with several matches has no fixed result.
            return state.GetType().GetInterfaces()
                           .Where(xfc => xfc.IsGenericType)
                           .Where(xfc => typeof(IStateViewModel<>).Equals(xfc.GetGenericTypeDefinition()))
                           .Select(xfc => xfc.GetGenericArguments()[0])
                           .FirstOrDefault();
        }
    }
}
