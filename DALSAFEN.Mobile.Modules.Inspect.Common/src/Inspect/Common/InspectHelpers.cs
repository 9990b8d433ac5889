/*
 * Decides whether a checkpoint's answer matches the response that its dependent checkpoints depend
 * on.
 */
using System;
using DALSAFEN.Mobile.Modules.Inspect.Common.Models.Inspections;

namespace DALSAFEN.Mobile.Modules.Inspect.Common
{
    public static class InspectHelpers
    {
        public static bool IsDependencyResponseSelected(IInspectionCheckpointWithDependencies checkpoint)
        {
            bool? dependencyResponse = null;

            // DependencyResponse is text; anything that is not "true" or "false",
            // case-insensitive, leaves the value null.
            if (Boolean.TryParse(checkpoint.DependencyResponse, out var dependencyResponseValue))
            {
                dependencyResponse = dependencyResponseValue;
            }

            if (dependencyResponse.HasValue && checkpoint.IsFailed.HasValue)
            {
                // A pass counts as true: with DependencyResponse "true" and IsFailed false, true
                // == !false gives true. An unanswered checkpoint, where IsFailed is null, gives
                // false.
                return dependencyResponse.Value == !checkpoint.IsFailed;
            }


            return false;
        }
    }
}
