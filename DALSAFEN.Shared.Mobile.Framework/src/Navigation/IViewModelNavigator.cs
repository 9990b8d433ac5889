/*
 * Declares navigation between view models rather than pages: callers name a view model type or
 * instance, may pass an initialize callback typed to it, and get back a Task to await. Several
 * members come in pairs that differ only by a Type argument versus a generic one, or by sync
 * versus async.
 */
using System;
using System.Threading.Tasks;
using DALSAFEN.Shared.Mobile.Framework.ViewModels;

namespace DALSAFEN.Shared.Mobile.Framework.Navigation
{
    public interface IViewModelNavigator
    {
        Task PopAsync(Type viewModelType, bool animated = true);
        Task PopAsync(IViewModel viewModel, bool animated = true);
        Task PopToAsync<T>(bool animated = true) where T : class, IViewModel;
        /// <summary>
        /// The Type-based overload takes Action&lt;object&gt;, so the callback has to cast to the
        /// concrete view model itself.
        /// </summary>
        Task PushAsync(Type viewModelType, Action<object> initialize = null, bool animated = true);
        Task PushAsync<T>(Action<T> initialize = null, bool animated = true) where T : class, IViewModel;
        Task PushModalAsync<T>(Action<T> initialize = null, bool animated = true) where T : class, IViewModel;
        void SetRoot<T>(Action<T> initialize = null) where T : class, IViewModel;
        Task SetRootAsync<T>(Action<T> initialize = null) where T : class, IViewModel;
        Task PopAsync(bool animate = true);
        Task PopModalAsync(bool animate = true);
        IViewModel GetTopViewModel();
        /// <summary>
        /// TResult appears in no parameter, so callers must give both type arguments explicitly,
        /// and the constraint makes the compiler reject a TResult the view model cannot produce.
        /// </summary>
        Task<TResult> PushWithResultAsync<TViewModel, TResult>(Action<TViewModel> initalize = null, bool animate = true) where TViewModel : class, IViewModelWithResult<TResult>;
        bool ViewStackContainsViewModel<T>() where T : class, IViewModel;
    }
}
