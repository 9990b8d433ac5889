/*
 * Represents one inspection component: a named, ordered group of checkpoints with its own failure
 * flag, icon, signature link and issue record. As in the checkpoint models, every property lives
 * in the inherited GetValue/SetValue store. The checkpoints are exposed only through the
 * IInspectionCheckpointWithDependencies interface, so other code can read them without knowing the
 * bindable type.
 */
using System;
using DALSAFEN.Mobile.Modules.Inspect.Common.Models.Inspections;
using DALSAFEN.Shared.Mobile.Framework;
using System.Collections.Generic;
using Newtonsoft.Json;

namespace DALSAFEN.Mobile.Modules.Inspect.App.Models
{
    internal class BindableComponent : NotifyPropertyChangedBase, IInspectionComponent
    {
        /// <summary>
        /// Lets Json.NET fill Checkpoints with concrete BindableCheckPointWithDependencies items,
        /// which it could not create from the property's interface element type.
        /// </summary>
        [JsonConstructor]
        public BindableComponent(List<BindableCheckPointWithDependencies> checkpoints)
        {
            this.Checkpoints = checkpoints;
        }

        public BindableComponent()
        {
        }

        public int Id
        {
            get => GetValue<int>();
            set => SetValue(value);
        }

        public int ServerComponentId
        {
            get => GetValue<int>();
            set => SetValue(value);
        }

        public Guid? ExternalGuid
        {
            get => GetValue<Guid?>();
            set => SetValue(value);
        }

        public string Name
        {
            get => GetValue<string>();
            set => SetValue(value);
        }

        public int IconId
        {
            get => GetValue<int>();
            set => SetValue(value);
        }

        public string IconUrl
        {
            get => GetValue<string>();
            set => SetValue(value);
        }

        /// <summary>
        /// A plain bool, so a component is either failed or not; nothing in this class derives it
        /// from the checkpoints' own IsFailed values.
        /// </summary>
        public bool IsFailed
        {
            get => GetValue<bool>();
            set => SetValue(value);
        }

        public int SortOrder
        {
            get => GetValue<int>();
            set => SetValue(value);
        }

        public string MechanicSignatureUrl
        {
            get => GetValue<string>();
            set => SetValue(value);
        }

        public int FormTemplateComponentId
        {
            get => GetValue<int>();
            set => SetValue(value);
        }

        public IEnumerable<IInspectionCheckpointWithDependencies> Checkpoints
        {
            get => GetValue<IEnumerable<IInspectionCheckpointWithDependencies>>();
            set => SetValue(value);
        }

        public IIssueWithActivity IssueWithActivity
        {
            get => GetValue<IIssueWithActivity>();
            set => SetValue(value);
        }
    }
}
