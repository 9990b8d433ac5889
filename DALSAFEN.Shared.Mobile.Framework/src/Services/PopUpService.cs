/*
 * Shows alerts and prompts on the app's main page from any thread. Each method queues the dialog
 * on the main thread and returns a TaskCompletionSource task that completes with the user's answer
 * once the dialog closes.
 */
using System;
using System.Threading.Tasks;
using DALSAFEN.Shared.Mobile.Framework.Common.DependencyInjector;
using DALSAFEN.Shared.Mobile.Framework.Common.Services;
using DALSAFEN.Shared.Mobile.Framework.StateMachines;
using Xamarin.Forms;

namespace DALSAFEN.Shared.Mobile.Framework.Services
{
    internal class PopUpService : IPopUpService
    {
        private readonly IDependencyContainer _container;
        private readonly IViewFactory _viewFactory;

        public PopUpService(IDependencyContainer container, IViewFactory viewFactory)
        {
            _container = container;
            _viewFactory = viewFactory;
        }

        public Task DisplayAlert(string title, string message, string cancel)
        {
            // The returned task completes only after the queued dialog finishes, not when
            // BeginInvokeOnMainThread returns.
            var mainThreadTask = new TaskCompletionSource<bool>();

            Device.BeginInvokeOnMainThread(new Action(async () =>
            {
                // With no application or main page the dialog is skipped and the task completes
                // straight away.
                await (Application.Current?.MainPage?.DisplayAlert(title, message, cancel) ?? Task.CompletedTask);
                mainThreadTask.SetResult(true);
                return;
            }));

            return mainThreadTask.Task;
        }

        public Task<bool> DisplayAlert(string title, string message, string accept, string cancel)
        {
            var mainThreadTask = new TaskCompletionSource<bool>();

            Device.BeginInvokeOnMainThread(new Action(async () =>
            {
                // The result is true for accept and false for cancel, or false when there is no
                // page to show the dialog on.
                var result = await (Application.Current?.MainPage?.DisplayAlert(title, message, accept, cancel) ?? Task.FromResult(false));
                mainThreadTask.SetResult(result);
                return;
            }));

            return mainThreadTask.Task;
        }

        public Task<string> DisplayPrompt(string title, string message, string accept, string cancel, string placeholder, int maxLength)
        {
            var mainThreadTask = new TaskCompletionSource<string>();
            Device.BeginInvokeOnMainThread(new Action(async () =>
            {
                // Returns the entered text, or an empty string when no page exists; the trailing
                // empty string is the prompt's initial value.
                var result = await (Application.Current?.MainPage?.DisplayPromptAsync(title, message, accept, cancel, placeholder, maxLength, null, "") ?? Task.FromResult(string.Empty));
                mainThreadTask.SetResult(result);
                return;
            }));

            return mainThreadTask.Task;
        }
    }
}
