/*
 * Drives navigation by view model across three stacks: popups, modal pages and the regular
 * navigation stack, with the shell's current page as the fallback. A push asks the view-model
 * factory for a view model and lets the caller initialize it. It then gets a page from the view
 * factory and puts the page on a stack, calling OnDisappearing on the page it covers before the
 * push and OnAppearing on the new page after. Pops take the topmost non-empty stack in the order
 * popup, modal, navigation. They call OnDisappearing on the removed page, then OnAppearing and
 * OnReappearing on the page revealed. The popup service and the list of tracked popups are static,
 * so all instances share them.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Rg.Plugins.Popup.Contracts;
using Rg.Plugins.Popup.Events;
using Rg.Plugins.Popup.Pages;
using DALSAFEN.Shared.Mobile.Framework.Common.Services;
using DALSAFEN.Shared.Mobile.Framework.Services;
using DALSAFEN.Shared.Mobile.Framework.StateMachines;
using DALSAFEN.Shared.Mobile.Framework.ViewModels;
using Xamarin.Forms;

using Shell = Xamarin.Forms.Shell;

namespace DALSAFEN.Shared.Mobile.Framework.Navigation
{
    public class ViewModelNavigator : IViewModelNavigator
    {
        private IViewFactory _viewFactory;
        private IViewModelFactory _viewModelFactory;

        private INavigation _navigation;
        private IShell _shell;
        private IPlatformServices _platformServices;

        /// <summary>
        /// Shared by every instance. The constructor moves the Popped subscription only when a
        /// different service is passed, so at most one RG_Popped handler is attached at a time.
        /// </summary>
        private static IPopupNavigation _popUpNavigation;
        /// <summary>
        /// Popups pushed here that have not yet had OnDisappearing called. InvokeOnDisappearing
        /// removes the entry when it fires the hook, so a popup gets the hook once whether the pop
        /// is seen first by PopAsync or by the Popped event.
        /// </summary>
        private static List<PopupPage> _popupPages = new List<PopupPage>();

        public ViewModelNavigator() { }

        public ViewModelNavigator(IViewFactory viewFactory, 
            IViewModelFactory viewModelFactory, 
            INavigation navigation,
            IPopupNavigation popUpNavigation,
            IShell shell,
            IPlatformServices platformServices)
        {
            _viewFactory = viewFactory;
            _viewModelFactory = viewModelFactory;
            _navigation = navigation;
            _shell = shell;
            _platformServices = platformServices;

            if (_popUpNavigation != popUpNavigation)
            {
                if (_popUpNavigation != null)
                {
                    _popUpNavigation.Popped -= RG_Popped;
                }

                _popUpNavigation = popUpNavigation;

                _popUpNavigation.Popped += RG_Popped;
            }
        }

        /// <summary>
        /// Pops until the top view's binding context is a T. If a pop leaves the same top view, for
        /// example when only the shell page remains, the loop stops instead of spinning forever.
        /// </summary>
        public async Task PopToAsync<T>(bool animated) where T : class, IViewModel
        {
            var view = GetTopView();
            while (!(view?.BindingContext is T))
            {
                await PopAsync(animated);
                var nextView = GetTopView();
                if (nextView == view)
                {
                    break;
                }
                view = nextView;
            }
        }

        public Task PushAsync<T>(Action<T> initialize, bool animated) where T : class, IViewModel
        {
            // A view model that is not a T reaches initialize as null.
            return PushAsync(typeof(T), (vm) => initialize?.Invoke(vm as T), animated);
        }

        public async Task PushAsync(Type viewModelType, Action<Object> initialize = null, bool animated = true)
        {
            var page = GetPage(viewModelType, initialize);

            var popupPage = page as PopupPage;
            if (popupPage != null)
            {
                // Compares page types, not instances. A second popup of the same page type is not
                // pushed and gets no hooks, although its view model was already created and
                // initialized by GetPage.
                if (_popUpNavigation.PopupStack.Any(view => view.GetType() == page.GetType()))
                {
                    Log.Info("Popup page already exists in the stack. Not pushing again.");
                    return;
                }

                // Must run before the push, because afterwards GetTopView would return the new
                // page instead of the one being covered.
                InvokeOnDisappearing();
                await _popUpNavigation.PushAsync(popupPage, animated);

                _popupPages.Add(popupPage);
            }
            else
            {
                InvokeOnDisappearing();
                await _navigation_PushAsync(page, animated);
            }

            InvokeOnAppearing(page);
        }

        public async Task<TResult> PushWithResultAsync<TViewModel, TResult>(Action<TViewModel> initalize = null, bool animate = true)
            where TViewModel : class, IViewModelWithResult<TResult>
        {
            // Starts as an already completed default task. The callback runs inside GetPage before
            // the push and swaps in the view model's GetResult task, so this method completes only
            // when that view model produces its result.
            var result = Task.FromResult(default(TResult));
            await PushAsync<TViewModel>(newViewModel => { initalize?.Invoke(newViewModel); result = newViewModel.GetResult; }, animate);

            return await result;
        }

        public async Task PushModalAsync<T>(Action<T> initialize, bool animated) where T : class, IViewModel
        {
            var page = GetPage(initialize);
            InvokeOnDisappearing();

            await _navigation_PushModalAsync(page, animated);
            InvokeOnAppearing(page);
        }

        /// <summary>
        /// Fire-and-forget wrapper: callers cannot await an async void method, so exceptions are
        /// logged here instead of being lost.
        /// </summary>
        public async void SetRoot<T>(Action<T> initialize) where T : class, IViewModel
        {
            try
            {
                await SetRootAsync(initialize);
            }
            catch (Exception e)
            {
                Log.Error(e);
            }
        }

        public async Task SetRootAsync<T>(Action<T> initialize = null) where T : class, IViewModel
        {
            // Clears every popup first, one PopAsync at a time, so each popup gets its
            // disappearing hook and the revealed page gets its reappearing hooks.
            while (_popUpNavigation?.PopupStack?.Any() == true)
            {
                await PopAsync(true);
            }

            var page = GetPage(initialize);
            // Skips OnDisappearing when the new root is already on top, so that page does not get
            // OnDisappearing right before OnAppearing.
            if (GetTopView() != page) { InvokeOnDisappearing(); }

            // Relies on the Xamarin.Forms implicit conversion from a page to a ShellItem.
            _shell.CurrentItem = page as ContentPage;
            InvokeOnAppearing(page);
        }

        public async Task PopAsync(bool animate = true)
        {
            Page pageToDisappear = null;
            if (_popUpNavigation.PopupStack?.Any() == true)
            {
                pageToDisappear = _popUpNavigation.PopupStack?.Last();
                await _popUpNavigation.PopAsync(animate);
            }
            else if (_navigation.ModalStack?.Any() == true)
            {
                pageToDisappear = _navigation.ModalStack?.Last();
                await _navigation.PopModalAsync(animate);
            }
            else if (_navigation.NavigationStack?.Any() == true)
            {
                pageToDisappear = _navigation.NavigationStack?.Last();
                await _navigation.PopAsync(animate);    
            }

            // Nothing is popped when all three stacks are empty, and then no hooks run.
            if (pageToDisappear != null)
            {
                InvokeOnDisappearing(pageToDisappear);
                InvokeOnReappearing();
            }
        }

        public async Task PopModalAsync(bool animate = true)
        {
            // The page is read before the pop because the stack no longer holds it afterwards.
            var page = _navigation.ModalStack?.Last();
            await _navigation.PopModalAsync(animate);
            InvokeOnDisappearing(page);
            InvokeOnReappearing();
        }

        /// <summary>
        /// Pops only when the top of a stack has exactly this view-model type; subclasses do not
        /// match. Stacks are checked in popup, modal, navigation order. If the top popup has
        /// another type, the top modal page can still be popped beneath it.
        /// </summary>
        public async Task PopAsync(Type viewModelType, bool animated = true)
        {
            Page page = null;
            if (_popUpNavigation.PopupStack?.LastOrDefault()?.BindingContext?.GetType() == viewModelType)
            {
                page = _popUpNavigation.PopupStack?.Last();
                await _popUpNavigation.PopAsync(animated);
            }
            else if (_navigation.ModalStack?.LastOrDefault()?.BindingContext?.GetType() == viewModelType)
            {
                page = _navigation.ModalStack?.Last();
                await _navigation.PopModalAsync(animated);
            }
            else if (_navigation.NavigationStack?.LastOrDefault()?.BindingContext?.GetType() == viewModelType)
            {
                page = _navigation.NavigationStack?.Last();
                await _navigation.PopAsync(animated);
            }

            if (page != null)
            {
                InvokeOnDisappearing(page);
                InvokeOnReappearing();
            }
        }

        public Task PopAsync(IViewModel viewModel, bool animated = true)
        {
            return PopAsync(viewModel?.GetType(), animated);
        }

        public IViewModel GetTopViewModel()
        {
            return GetTopView()?.BindingContext as IViewModel;
        }

        public bool ViewStackContainsViewModel<T>() where T : class, IViewModel
        {
            return ViewStackContainsViewModel(typeof(T));
        }

        /// <summary>
        /// Unlike PopAsync(Type), this searches whole stacks rather than only their tops. It also
        /// accepts subclasses and implementations through IsAssignableFrom, and finally checks the
        /// shell's current page.
        /// </summary>
        bool ViewStackContainsViewModel(Type viewModelType)
        {
            bool ContainsViewModelType(BindableObject view)
            {
                return view != null
                      && view.BindingContext != null
                      && viewModelType.IsAssignableFrom(view?.BindingContext?.GetType());
            }

            return 
                _popUpNavigation?.PopupStack?.Any(view => ContainsViewModelType(view)) == true
                || _navigation?.ModalStack?.Any(view => ContainsViewModelType(view)) == true
                || _navigation?.NavigationStack?.Any(view => ContainsViewModelType(view)) == true
                || ContainsViewModelType(_shell?.CurrentPage);
        }

        /// <summary>
        /// initialize runs before the view is built, so the view is created for the already
        /// initialized view model.
        /// </summary>
        Page GetPage<T>(Action<T> initialize = null) where T : class, IViewModel
        {
            var viewModel = _viewModelFactory.GetViewModel<T>();
            initialize?.Invoke(viewModel);
            return _viewFactory.GetViewForViewModel<Page>(viewModel);
        }

        Page GetPage(Type vmType, Action<Object> initialize = null)
        {
            var viewModel = _viewModelFactory.GetViewModel(vmType);
            initialize?.Invoke(viewModel);
            return _viewFactory.GetViewForViewModel<Page>(viewModel as IViewModel);
        }

        void InvokeOnAppearing(Page page)
        {
            (page?.BindingContext as IViewModel)?.OnAppearing();
        }

        /// <summary>
        /// With no page given, the current top view is used. For popups, the hook fires only if the
        /// popup is still tracked in _popupPages; otherwise it already fired or will fire from
        /// RG_Popped.
        /// </summary>
        void InvokeOnDisappearing(Page page = null)
        {
            if (page == null)
            {
                page = GetTopView();
            }

            var popUpPage = page as PopupPage;
            if (popUpPage != null)
            {
                if (_popupPages.Contains(popUpPage))
                {
                    _popupPages.Remove(popUpPage);
                }
                else
                {
                    //It could have been popped and we don't know yet. call OnDisappearing after it get popped.
                    return;
                }
            }

            (page?.BindingContext as IViewModel)?.OnDisappearing();
        }

        /// <summary>
        /// The revealed page gets both hooks: OnAppearing first, then OnReappearing.
        /// </summary>
        void InvokeOnReappearing()
        {
            var page = GetTopView();
            (page?.BindingContext as IViewModel)?.OnAppearing();
            (page?.BindingContext as IViewModel)?.OnReappearing();
        }

        /// <summary>
        /// Resolves in the same order PopAsync pops: popup, modal, navigation. It falls back to the
        /// shell's current page when all three are empty.
        /// </summary>
        Page GetTopView()
        {
            Page view = null;

            if (_popUpNavigation?.PopupStack?.Any() == true)
            {
                view = _popUpNavigation.PopupStack?.Last();
            }
            else if (_navigation?.ModalStack?.Any() == true)
            {
                view = _navigation.ModalStack?.Last();
            }
            else if (_navigation.NavigationStack?.Any() == true)
            {
                view = _navigation.NavigationStack?.Last();
            }

            if (view == null)
            {
                view = _shell.CurrentPage;
            }

            return view;
        }

        /// <summary>
        /// Also covers popups removed outside this class, such as a user dismissing one. The
        /// _popupPages check keeps the hook from firing twice.
        /// </summary>
        void RG_Popped(object sender, PopupNavigationEventArgs e)
        {
            //Have to invoke on disappearing here as we don't know when it will be called.
            InvokeOnDisappearing(e.Page);
        }

        /// <summary>
        /// Schedules the push on the main thread and returns a task that completes once that push
        /// has finished, so callers can await it from any thread.
        /// </summary>
        Task _navigation_PushAsync(Page page, bool animated)
        {
            var pushComplete = new TaskCompletionSource<bool>();
            _platformServices.BeginInvokeOnMainThread(async () => {
                await _navigation.PushAsync(page, animated);
                pushComplete.TrySetResult(true);
            });

            return pushComplete.Task;
        }

        /// <summary>
        /// Same main-thread pattern as _navigation_PushAsync, for modal pushes.
        /// </summary>
        Task _navigation_PushModalAsync(Page page, bool animated)
        {
            var pushComplete = new TaskCompletionSource<bool>();
            _platformServices.BeginInvokeOnMainThread(async () => {
                await _navigation.PushModalAsync(page, animated);
                pushComplete.TrySetResult(true);
            });

            return pushComplete.Task;
        }
    }

}
