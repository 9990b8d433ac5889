/*
 * Exposes an inspection to a result view and forwards checkpoint taps to subscribers of
 * OnCheckpointSelected. CheckpointSelectedCommand is created on first access and passes its
 * argument to DoSelectCheckpoint. That method raises the event only when the argument is an
 * IInspectionCheckpoint and there is a subscriber; otherwise it returns a completed task.
 */
using System.Threading.Tasks;
using System.Windows.Input;
using DALSAFEN.Mobile.Modules.Inspect.Common.Models.Inspections;
using DALSAFEN.Shared.Mobile.Framework.Common.ViewModels;
using DALSAFEN.Shared.Mobile.Framework.ViewModels;
using Xamarin.Forms;

namespace DALSAFEN.Mobile.Modules.Inspect.App.ViewModels
{
    internal class BaseInspectionResultViewModel : BaseViewModel,
        IHasInspection
    {
        public IInspection CurrentInspection
        {
            get
            {
                return GetValue<IInspection>();
            }
            set
            {
                SetValue(value);
            }
        }

        /// <summary>
        /// Mirrors CurrentInspection to satisfy IHasInspection.
        /// </summary>
        public IInspection Inspection => CurrentInspection;
        public AsyncEvent<ViewModelEventArgs> OnCheckpointSelected;

        ICommand _checkpointSelecedCommand;
        public ICommand CheckpointSelectedCommand => _checkpointSelecedCommand ?? (_checkpointSelecedCommand = new Command(async arg => await DoSelectCheckpoint(arg)));

        Task DoSelectCheckpoint(object arg)
        {
            var task = Task.CompletedTask;
            if (arg is IInspectionCheckpoint checkpoint && OnCheckpointSelected is not null)
            {
                task = OnCheckpointSelected?.InvokeAsync(this, new ViewModelEventArgs(checkpoint));
            }

            return task;
        }
    }
}
