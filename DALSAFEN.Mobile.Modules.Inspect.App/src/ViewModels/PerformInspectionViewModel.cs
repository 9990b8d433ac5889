/*
 * Runs an inspection as a sequence of steps, one component per step. The constructor maps the
 * context's active inspection into a bindable copy, starts at step 1 and picks that step's
 * component by `SortOrder`. Moving forward first checks the current component's required
 * checkpoints. It then writes the bindable inspection back to the context and either advances or,
 * on the last step, raises `OnGoToReview`. Moving back also stores the data, except at step 1,
 * where it clears the active inspection and asks to navigate back. Any change of step or
 * inspection recomputes progress and the command states.
 */
using AutoMapper;
using Plugin.Media.Abstractions;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using DALSAFEN.Mobile.Modules.Inspect.App.Models;
using DALSAFEN.Mobile.Modules.Inspect.App.Views;
using DALSAFEN.Mobile.Modules.Inspect.Common.Models.Inspections;
using DALSAFEN.Mobile.Modules.Inspect.Common.Services;
using DALSAFEN.Mobile.Modules.Inspect.Common.Services.Inspections;
using DALSAFEN.Shared.Mobile.Framework.Common.Services;
using DALSAFEN.Shared.Mobile.Framework.Common.ViewModels;
using DALSAFEN.Shared.Mobile.Framework.Logging;
using DALSAFEN.Shared.Mobile.Framework.Services;
using DALSAFEN.Shared.Mobile.Framework.ViewModels;
using Xamarin.Forms;

namespace DALSAFEN.Mobile.Modules.Inspect.App.ViewModels
{
    internal class PerformInspectionViewModel : BaseViewModel, IHasInspection, IViewModelFor<PerformInspectionView>
    {
        /// <summary>
        /// Raised when Next passes validation on the last step; its arguments carry null.
        /// </summary>
        public AsyncEvent<ViewModelEventArgs> OnGoToReview;

        private int _currentStepNumber;
        private float _inspectionProgress;

        private readonly IInspectContextAccessor _contextAccessor;
        private readonly IInspectionService _inspectionService;
        private readonly IPhotoCaptureService _photoCaptureService;
        private readonly IFileSystem _fileSystem;
        private readonly IPopUpService _popUpService;
        private readonly IMapper _mapper;

        public int CurrentStepNumber
        {
            get => _currentStepNumber;
            // `SetValue` returns true only when the value changes, so progress and command states
            // are recalculated only on a real step change.
            set { if (SetValue(ref _currentStepNumber, value)) { NotifyDerivedPropertiesChanged(); } }
        }

        public BindableComponent CurrentComponent
        {
            get => GetValue<BindableComponent>();
            set => SetValue(value);
        }

        public BindableInspection CurrentInspection
        {
            get => GetValue<BindableInspection>();
            // Unlike the step number, this recalculates derived state on every set, even if the
            // same instance is assigned.
            set { SetValue(value); NotifyDerivedPropertiesChanged(); }
        }

        public IInspection Inspection => CurrentInspection;

        public float InspectionProgress
        {
            get => _inspectionProgress;
            set => SetValue(ref _inspectionProgress, value);
        }

        public ICommand NextStepCommand { get; set; }
        public ICommand PreviousStepCommand { get; set; }
        public LoggingCommand<IInspectionCheckpoint> RequestPhotoCommand { get; set; }

        public PerformInspectionViewModel(IInspectContextAccessor contextAccessor, 
            IInspectionService inspectionService,
            IPhotoCaptureService photoCaptureService,
            IFileSystem fileSystem,
            IPopUpService popUpService,
            IMapper mapper)
        {
            _fileSystem = fileSystem;

            _contextAccessor = contextAccessor;
            _inspectionService = inspectionService;
            _photoCaptureService = photoCaptureService;
            _popUpService = popUpService;
            _mapper = mapper;

            // Only Next has a can-execute check; Previous is always enabled.
            NextStepCommand = new LoggingCommand(async () => await NextStep(), CanMoveToNextStep, "Moving to next step", this);
            PreviousStepCommand = new LoggingCommand(async () => await PreviousStep(), "Moving to previous step", this);
            RequestPhotoCommand = new LoggingCommand<IInspectionCheckpoint>(RequestPhotoCapture, "User tapped request photo capture", this);

            // Order matters: the commands must exist before the step setter refreshes them. While
            // `CurrentInspection` is still null, progress falls back to 1/1. Setting the
            // inspection then recomputes it, for example to 1/4 = 0.25 with four components. The
            // component lookup needs the inspection to be set.
            CurrentStepNumber = 1;
            CurrentInspection = _mapper.Map<BindableInspection>(_contextAccessor.ActiveInspection);
            UpdateCurrentComponent();
        }

        public async void RequestPhotoCapture(IInspectionCheckpoint checkpoint) 
        {
            var permissionGranted = await _photoCaptureService.CheckPermissions();
            // Without permission or a camera the request ends silently and the checkpoint is
            // unchanged.
            if (!permissionGranted || !_photoCaptureService.IsCameraAvailable)
            {
               return;
            }

            var filePath = await _photoCaptureService.StartPhotoCaptureAsync();
            if (!string.IsNullOrEmpty(filePath))
            {
                // The old path is read before it is overwritten, so the replaced file can be
                // deleted once the new one is assigned. An empty capture result keeps the existing
                // image.
                var existingLocalImage = checkpoint.LocalImageFile;

                checkpoint.LocalImageFile = filePath;

                if (!string.IsNullOrEmpty(existingLocalImage))
                {
                    if (_fileSystem.FileExists(existingLocalImage))
                    {
                      _fileSystem.DeleteFile(existingLocalImage);
                    }
                }
            }
        }

        private bool CanMoveToNextStep()
        {
            // This is a lifted nullable comparison, so a null inspection or component list gives
            // false and disables Next.
            return CurrentStepNumber <= CurrentInspection?.Components?.Count();
        }

        private async Task NextStep()
        {
            // on the last step and you go to the next step 
            // need to make sure that all is required is done.
            if (!AllRequiredEntered())
            {
                // The step stays where it is; nothing is stored.
                await _popUpService.DisplayAlert(string.Empty, "Required checks must be completed before proceeding", "OK");
            }
            // all is done Please review
            else if (CurrentStepNumber == _contextAccessor?.ActiveInspection?.Components?.Count())
            {
                // The answers are written to the context before review, so the review reads the
                // current values. The last-step test counts components on the context's
                // inspection, not on `CurrentInspection`.
                StoreInspectionData();

                OnGoToReview?.InvokeAsync(this, new ViewModelEventArgs(null));
            }
            else
            {
                StoreInspectionData();

                // The setter recomputes progress before the next component is selected.
                CurrentStepNumber++;

                UpdateCurrentComponent();
            }

        }

        private async Task PreviousStep()
        {
            // At step 1 the active inspection is cleared, so the entered answers are dropped from
            // the context before navigating back.
            if (CurrentStepNumber > 1)
            {
                StoreInspectionData();

                CurrentStepNumber--;

                UpdateCurrentComponent();
            }
            else
            {
                _contextAccessor.ActiveInspection = null;
                await OnNavigateBackRequested?.InvokeAsync(this, new ViewModelEventArgs(null));
            }
        }

        /// <summary>
        /// This uses `IsComplete` as the validator; the overload accepts any predicate.
        /// </summary>
        private bool AllRequiredEntered() => AllRequiredEntered(IsComplete);

        internal bool AllRequiredEntered(Func<IInspectionCheckpoint, bool> validateCheckpoint)
        {
            // Builds the required checkpoints of the current component plus the required
            // dependents of any checkpoint whose dependency response is selected. Example:
            // required A plus optional B, where B's selected response exposes required C and
            // optional D, gives the list A, C.
            var currentCheckpoints = CurrentComponent?.Checkpoints.Where(chkpt => chkpt.IsRequired)?.ToList<IInspectionCheckpoint>();

            var dependencyCheckpoints = CurrentComponent?.Checkpoints.Where(chkpt => chkpt?.IsDependencyResponseSelected() == true)
                .SelectMany((chkpt) => chkpt?.Dependencies)?.Where((dependentCheckpoint) => dependentCheckpoint.IsRequired).ToList();

            currentCheckpoints.AddRange(dependencyCheckpoints);

            // An empty list counts as complete.
            if (currentCheckpoints.Any() && currentCheckpoints.Any((checkpoint) => !validateCheckpoint.Invoke(checkpoint)))
            {
                return false;
            }

            return true;
        }


        /// <summary>
        /// Image checkpoints need a non-null `LocalImageFile`. Checkboxes need `IsFailed` set,
        /// whether true or false. All other types need a non-whitespace `Value`.
        /// </summary>
        internal bool IsComplete(IInspectionCheckpoint checkpoint)
        {
            if (checkpoint.Type.IsImageType)
            {
                if (checkpoint.LocalImageFile == null)
                {
                    return false;
                }
            }
            else if (checkpoint.Type.Equals(CheckpointType.Checkbox))
            {
                if (!checkpoint.IsFailed.HasValue)
                {
                    return false;
                }
            }
            else
            {
                if (string.IsNullOrWhiteSpace(checkpoint.Value))
                {
                    return false;
                }
            }
            return true;
        }

        private void NotifyDerivedPropertiesChanged()
        {
            // Example: step 2 of 4 gives 0.5. With no components the step divides by itself,
            // giving 1.
            InspectionProgress = (float)CurrentStepNumber / (CurrentInspection?.Components?.Count() ?? CurrentStepNumber);
            (NextStepCommand as Command)?.ChangeCanExecute();
            (PreviousStepCommand as Command)?.ChangeCanExecute();
        }

        private void UpdateCurrentComponent()
        {
            // Step N maps to zero-based index N-1 after sorting. An out-of-range step, or an
            // element that is not a `BindableComponent`, yields null.
            CurrentComponent = CurrentInspection?.Components?.OrderBy(component => component.SortOrder)
                .ElementAtOrDefault(CurrentStepNumber - 1) as BindableComponent;
        }

        private void StoreInspectionData()
        {
            // Stores the bindable instance itself as the context's active inspection.
            _contextAccessor.ActiveInspection = CurrentInspection;
        }

    }
}
