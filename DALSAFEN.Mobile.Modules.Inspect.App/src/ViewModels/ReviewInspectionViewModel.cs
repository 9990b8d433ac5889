/*
 * Backs the review screen by adding edit and complete commands to the shared inspection-result
 * base. Neither command acts on its own. Each wraps its command parameter in `ViewModelEventArgs`
 * and raises the matching event, leaving navigation to the subscribers.
 */
using Rg.Plugins.Popup.Services;
using System;
using System.Threading.Tasks;
using System.Windows.Input;
using DALSAFEN.Mobile.Modules.Inspect.App.Views;
using DALSAFEN.Mobile.Modules.Inspect.Common.Models.Inspections;
using DALSAFEN.Mobile.Modules.Inspect.Common.Services;
using DALSAFEN.Shared.Mobile.Framework.Common.Services;
using DALSAFEN.Shared.Mobile.Framework.Common.ViewModels;
using DALSAFEN.Shared.Mobile.Framework.Services;
using DALSAFEN.Shared.Mobile.Framework.ViewModels;
using Xamarin.Forms;

namespace DALSAFEN.Mobile.Modules.Inspect.App.ViewModels
{
    internal class ReviewInspectionViewModel : BaseInspectionResultViewModel, IViewModelFor<ReviewInspectionView>
    {
        public AsyncEvent<ViewModelEventArgs> OnEditInspection;
        public AsyncEvent<ViewModelEventArgs> OnCompleteInspection;

        private ICommand _editInspectionCommand;

        /// <summary>
        /// Created on first access and cached, so bindings always receive the same command
        /// instance.
        /// </summary>
        public ICommand EditInspectionCommand => _editInspectionCommand ??= new Command(async (arg) => await DoEditInspection(arg));

        private ICommand _completeInspectionCommand;

        public ICommand CompleteInspectionCommand => _completeInspectionCommand ??= new Command(async (arg) => await DoCompleteInspection(arg));

        /// <summary>
        /// With no subscriber this returns a completed task, so awaiting it in the command never
        /// awaits null.
        /// </summary>
        private Task DoEditInspection(object arg) => OnEditInspection?.InvokeAsync(this, new ViewModelEventArgs(arg)) ?? Task.CompletedTask;

        private Task DoCompleteInspection(object arg) => OnCompleteInspection?.InvokeAsync(this, new ViewModelEventArgs(arg)) ?? Task.CompletedTask;
    }
}
