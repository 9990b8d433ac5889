/*
 * Declares a separate stack of BaseSubViewModel screens, with its own root, push, pop and
 * result-returning push. The current Xamarin.Forms View is exposed through CurrentView, and a
 * Close call sits beside an OnClosed event.
 */
using System;
using System.Threading.Tasks;
using DALSAFEN.Shared.Mobile.Framework.ViewModels;
using Xamarin.Forms;

namespace DALSAFEN.Shared.Mobile.Framework.Services
{
    public interface ISubViewNavigation
    {
        event EventHandler OnClosed;

        Task SetRootAsync<T>(Action<T> initialize = null) where T : BaseSubViewModel;
        /// <summary>
        /// PopAll and Pop return void, while the push and root methods return tasks.
        /// </summary>
        void PopAll();
        void Pop();
        Task PushAsync<T>(Action<T> initialize = null) where T : BaseSubViewModel;
        Task<TResult> PushWithResultAsync<TViewModel, TResult>(Action<TViewModel> initalize = null)
            where TViewModel : BaseSubViewModel, IViewModelWithResult<TResult>;
        Task Close();

        View CurrentView { get; }
    }
}
