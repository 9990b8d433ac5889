/*
 * Extends a checkpoint with a response string and a set of dependent checkpoints. It answers
 * whether the dependency response is selected by handing itself to InspectHelpers.
 */
using DALSAFEN.Mobile.Modules.Inspect.Common.Models.Inspections;
using System.Collections.Generic;
using Newtonsoft.Json;
using DALSAFEN.Mobile.Modules.Inspect.Common;

namespace DALSAFEN.Mobile.Modules.Inspect.App.Models
{
    internal class BindableCheckPointWithDependencies : BindableCheckPoint, IInspectionCheckpointWithDependencies
    {
        /// <summary>
        /// Json.NET cannot build an instance for the interface-typed Dependencies property, so this
        /// constructor makes it deserialize the list as concrete BindableCheckPoint objects.
        /// </summary>
        [JsonConstructor]
        public BindableCheckPointWithDependencies(List<BindableCheckPoint> dependencies)
        {
            this.Dependencies = dependencies;
        }

        public BindableCheckPointWithDependencies()
        {
        }

        public string DependencyResponse
        {
            get => GetValue<string>();
            set => SetValue(value);
        }

        public IEnumerable<IInspectionCheckpoint> Dependencies
        {
            get => GetValue<IEnumerable<IInspectionCheckpoint>>();
            set => SetValue(value);
        }

        public bool IsDependencyResponseSelected()
        {
            return InspectHelpers.IsDependencyResponseSelected(this);
        }
    }
}
