/*
 * Builds the view for a view model by reflection. The view type is the generic argument of the
 * IViewModelFor<> interface that the view model implements, created through its parameterless
 * constructor. The view model then becomes the binding context and gets a one-time
 * OnFirstAppearing hook and a ViewModelNavigator built over the new view's Navigation.
 */
using System;
using System.Linq;
using DALSAFEN.Shared.Mobile.Framework.Common.Services;
using DALSAFEN.Shared.Mobile.Framework.Navigation;
using DALSAFEN.Shared.Mobile.Framework.ViewModels;
using Rg.Plugins.Popup.Contracts;
using Xamarin.Forms;

namespace DALSAFEN.Shared.Mobile.Framework.StateMachines
{
    public class ViewFactory : IViewFactory
    {
        private IViewModelFactory _viewModelFactory;
        private IPopupNavigation _popupNavigation;
        private IPlatformServices _platformServices;

        public ViewFactory(IViewModelFactory viewModelFactory, IPopupNavigation popupNavigation, IPlatformServices platformServices)
        {
            _viewModelFactory = viewModelFactory;
            _popupNavigation = popupNavigation;
            _platformServices = platformServices;
        }

        public T GetViewForViewModel<T>(IViewModel viewModel)
            where T : VisualElement
        {
            // Example: EmptyViewModel implements IViewModelFor<ContentPage>, so a ContentPage is
            // created. Without such an interface, FirstOrDefault yields null and
            // Activator.CreateInstance throws ArgumentNullException. A view that is not a T fails
            // the cast.
            var view = (T)Activator.CreateInstance(viewModel.GetType().GetInterfaces()
                            .Where(xfc => xfc.IsGenericType)
                            .Where(xfc => typeof(IViewModelFor<>).Equals(xfc.GetGenericTypeDefinition()))
                            .Select(xfc => xfc.GetGenericArguments()[0]).FirstOrDefault());

            view.BindingContext = viewModel;

            // call OnFirstAppearing the first time the page appears
            var page = view as Page;
            if (page != null)
            {
                // The handler is declared null first so the lambda can refer to itself. It
                // unsubscribes before calling OnFirstAppearing, so the hook runs at most once per
                // page.
                EventHandler handler = null;
                handler = (sender, e) =>
                {
                    page.Appearing -= handler;
                    viewModel.OnFirstAppearing();
                };
                page.Appearing += handler;
            }

            // Each call replaces the view model's Navigator with one bound to the newest view.
            viewModel.Navigator = new ViewModelNavigator(this, _viewModelFactory, view.Navigation, _popupNavigation, new XamarinFormsShell(), _platformServices);
            return view;
        }
    }
}
