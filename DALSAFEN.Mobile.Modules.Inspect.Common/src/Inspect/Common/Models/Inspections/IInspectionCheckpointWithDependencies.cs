/*
 * Checkpoint whose dependent checkpoints depend on its answer matching DependencyResponse.
 */
using System.Collections.Generic;

namespace DALSAFEN.Mobile.Modules.Inspect.Common.Models.Inspections
{
    public interface IInspectionCheckpointWithDependencies: IInspectionCheckpoint
    {
        string DependencyResponse { get; }
        IEnumerable<IInspectionCheckpoint> Dependencies { get; set; }

        /// <summary>
        /// InspectHelpers.IsDependencyResponseSelected makes the same test from DependencyResponse
        /// and IsFailed.
        /// </summary>
        bool IsDependencyResponseSelected();
    }
}
