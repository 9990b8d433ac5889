/*
 * Holds sign-off state for a prior inspection. Start and stop commands toggle a signing flag, and
 * a loaded flag turns on once CurrentInspection is notified. A completed signature clears the
 * signing flag, then raises OnSignOffCompleted with the command argument. The resolve-issues
 * command passes its argument on to OnResolveIssues.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using System.Runtime.CompilerServices;
using System.Windows.Input;
using DALSAFEN.Mobile.Modules.Inspect.Common.Models.Inspections;
using DALSAFEN.Mobile.Modules.Inspect.App.Views;
using DALSAFEN.Shared.Mobile.Framework.Common.ViewModels;
using DALSAFEN.Mobile.Modules.Inspect.Common.Services;
using DALSAFEN.Shared.Mobile.Framework.Logging;
using DALSAFEN.Shared.Mobile.Framework.ViewModels;
using Xamarin.Forms;

namespace DALSAFEN.Mobile.Modules.Inspect.App.ViewModels
{
    internal class SignOffPriorInspectionViewModel : BaseInspectionResultViewModel, IViewModelFor<SignOffPriorInspectionView>
    {
        //use field to suppress the Set PropertyName warning
        private bool hasFailures;
        public bool HasFailures
        {
            get => hasFailures;
            set => SetValue(ref hasFailures, value);
        }

        private bool _isSigning = false;
        public bool IsSigning
        {
            get => _isSigning;
            set => SetValue(ref _isSigning, value);
        }

        private bool _hasLoaded = false;

        public bool HasLoaded
        {
            get => _hasLoaded;
            set => SetValue(ref _hasLoaded, value);
        }

        private ICommand _startSigningCommand;
        /// <summary>
        /// Each command is created on first read and cached through ??=, so later bindings receive
        /// the same instance.
        /// </summary>
        public ICommand StartSigningCommand => _startSigningCommand ??= new Command(DoStartSigning);

        private ICommand _stopSigningCommand;
        public ICommand StopSigningCommand => _stopSigningCommand ??= new Command(DoStopSigning);

        private ICommand _getSignatureCommand;
        public ICommand SignatureCompleteCommand => _getSignatureCommand ??= new Command(async (arg) => await DoSignatureComplete(arg));

        private ICommand _resolveIssuesCommand;
        public ICommand ResolveIssuesCommand => _resolveIssuesCommand ??= new Command(async (arg) => await ResolveIssues(arg));

        public AsyncEvent<ViewModelEventArgs> OnSignOffCompleted;

        public AsyncEvent<ViewModelEventArgs> OnResolveIssues;

        private void DoStartSigning(object arg)
        {
            IsSigning = true;
        }

        private void DoStopSigning(object arg)
        {
            IsSigning = false;
        }

        /// <summary>
        /// HasLoaded becomes true at the first CurrentInspection notification, and nothing here
        /// sets it back to false.
        /// </summary>
        protected override void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            base.OnPropertyChanged(propertyName);

            if (propertyName == nameof(CurrentInspection))
            {
                HasLoaded = true;
            }
        }

        /// <summary>
        /// IsSigning is cleared before handlers run, so the view leaves signing mode while sign-off
        /// is processed. The argument, such as the captured signature, is wrapped in
        /// ViewModelEventArgs.
        /// </summary>
        private async Task DoSignatureComplete(object arg)
        {
            IsSigning = false;
            await this.OnSignOffCompleted?.InvokeAsync(this, new ViewModelEventArgs(arg));
        }

        /// <summary>
        /// Passes the command argument unchanged to OnResolveIssues handlers and waits for them to
        /// finish.
        /// </summary>
        private async Task ResolveIssues(object arg)
        {
            await this.OnResolveIssues?.InvokeAsync(this, new ViewModelEventArgs(arg));
        }
    }
}
