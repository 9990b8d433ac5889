/*
 * Lists the components of an inspection that have failed checkbox checkpoints and lets the user
 * keep or clear each one as still failed. The result is passed to OnSaveUnresolvedComponents
 * subscribers. SetData builds one item per such component, and UnresolvedComponents returns the
 * server ids of items still marked failed. Before raising the event, the save command gathers the
 * prompts of failed critical checkpoints into FailedCheckpointNames. SetData must run before
 * saving, because saving reads FailedComponentItems directly.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using DALSAFEN.Mobile.Modules.Inspect.App.Views;
using DALSAFEN.Mobile.Modules.Inspect.Common.Models.Inspections;
using DALSAFEN.Shared.Mobile.Framework.Common.ViewModels;
using DALSAFEN.Shared.Mobile.Framework.ViewModels;
using Xamarin.Forms;

namespace DALSAFEN.Mobile.Modules.Inspect.App.ViewModels
{
    internal class FailedCheckpointsViewModel : BaseViewModel,
        IViewModelFor<FailedCheckpointsView>
    {
        public AsyncEvent<ViewModelEventArgs> OnSaveUnresolvedComponents;

        public void SetData(IInspection inspection)
        {
            // A null IsFailed counts as not failed, and checkpoints that are not checkboxes are
            // ignored. A component whose only checkbox has IsFailed null is therefore left out.
            FailedComponentItems = inspection.Components
                .Where(component => component.Checkpoints
                        .Any(checkpoint => checkpoint.Type == CheckpointType.Checkbox &&
                                            (checkpoint.IsFailed  != null ? (bool)checkpoint.IsFailed : false)))
                .Select(component => new FailedComponentItemViewModel(component)).ToList();
        }

        /// <summary>
        /// Returns an empty list before SetData runs. With items for ids 4 (still failed) and 7
        /// (cleared), it returns [4].
        /// </summary>
        public List<int> UnresolvedComponents => FailedComponentItems?
            .Where(x => x.IsFailed).Select(x => x.Component.ServerComponentId).ToList() ?? new List<int>();

        ICommand saveUnresolvedComponentsCommand;

        public ICommand SaveUnresolvedComponentsCommand =>
            saveUnresolvedComponentsCommand ?? (saveUnresolvedComponentsCommand = new Command(async arg => await DoSaveUnresolvedComponents()));

        public string FailedCheckpointNames { get; set; }
        async Task DoSaveUnresolvedComponents()
        {
            // Whether an item is critical is tested on all of its component's checkpoints, but the
            // names below come only from the item's failed checkbox checkpoints. A component whose
            // only critical checkpoint passed therefore contributes no name.
            IEnumerable<FailedComponentItemViewModel> failedCriticalComponents = FailedComponentItems
                .Where(x => x.IsFailed && x.Component.Checkpoints.Any(y => y.IsCritical ));

            if (failedCriticalComponents.Any(x => x.Component.Checkpoints.Any(y => y.IsCritical)))
            {
                IEnumerable<IInspectionCheckpoint> checkpoints = failedCriticalComponents
                    .Where(x => x.Component.Checkpoints.Any(y => y.IsCritical))
                    .SelectMany(x => x.Checkpoints.Where(y => y.IsCritical));
                
                // Prompts are separated by newlines. When no item qualifies, FailedCheckpointNames
                // keeps its earlier value.
                FailedCheckpointNames = string.Join("\n",checkpoints.Select(x => x.Prompt));
            }

            // The view model itself is the event payload, so handlers can read
            // UnresolvedComponents and FailedCheckpointNames.
            await OnSaveUnresolvedComponents?.InvokeAsync(this, new ViewModelEventArgs(this));
        }

        List<FailedComponentItemViewModel> failedComponentItems;
        public List<FailedComponentItemViewModel> FailedComponentItems
        {
            get
            {
                return failedComponentItems;
            }
            set
            {
                SetValue(ref failedComponentItems, value);
            }
        }

        public class FailedComponentItemViewModel : BaseViewModel
        {
            /// <summary>
            /// Uses the same failed-checkbox filter as SetData, so items built there always have at
            /// least one checkpoint.
            /// </summary>
            public FailedComponentItemViewModel(IInspectionComponent component)
            {
                Component = component;
                Name = component.Name;
                Checkpoints = component.Checkpoints.Where(
                    checkpoint => checkpoint.Type == CheckpointType.Checkbox &&
                        (checkpoint.IsFailed != null ? (bool)checkpoint.IsFailed : false)).ToList<IInspectionCheckpoint>();
            }
            public IInspectionComponent Component { get; set; }

            string name;
            public string Name
            {
                get
                {
                    return name;
                }
                set { SetValue(ref name, value); }
            }
            List<IInspectionCheckpoint> checkpoints;
            public List<IInspectionCheckpoint> Checkpoints
            {
                get
                {
                    return checkpoints;
                }
                set { SetValue(ref checkpoints, value); }
            }

            /// <summary>
            /// Starts true, so every item counts as unresolved until the user clears it.
            /// </summary>
            bool isFailed = true;
            public bool IsFailed
            {
                get
                {
                    return isFailed;
                }
                set { SetValue(ref isFailed, value); }
            }
        }
    }
}
