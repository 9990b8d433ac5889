/*
 * Builds the in-memory checkpoint of a completed inspection from its CompletedCheckpoint row,
 * turning integer flag columns into booleans. When a list of checkpoint rows is passed, it also
 * builds a dependency tree: every row in that list whose DependsOnId equals this checkpoint's
 * FormTemplateComponentCheckpointId becomes a child, built recursively from the same list.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using DALSAFEN.Mobile.Modules.Inspect.Common;
using DALSAFEN.Mobile.Modules.Inspect.Common.Models.Inspections;
using DALSAFEN.Mobile.Modules.Inspect.Data.Sqlite.TableModels;

namespace DALSAFEN.Mobile.Modules.Inspect.Data.Sqlite.DomainModels
{
    internal class DomainCheckpoint : IInspectionCheckpointWithDependencies
    {
        public DomainCheckpoint(CompletedCheckpoint record, IEnumerable<CompletedCheckpoint> allCheckpoints = null)
        {
            Id = record.Id;
            ExternalGuid = record.ExternalGuid;
            ParentExternalGuid = record.ParentExternalGuid;
            Prompt = record.Prompt;
            Value = record.Value;
            TypeId = record.TypeId;
            IsFailed = record.IsFailure;
            SortOrder = record.SortOrder;
            LocalImageFile = record.LocalImageFile;
            ServerImageUrl = record.ServerImageUrl;
            // Integer flags count as true for any value above zero, so 1 maps to true and 0 or a
            // negative value to false.
            IsImageUploaded = (record.IsImageUploaded > 0);
            IsRequired = (record.IsRequired > 0);
            FormTemplateComponentCheckpointId = record.FormTemplateComponentCheckpointId;
            ShouldAlertOnFailure = (record.ShouldAlertOnFailure > 0);
            IsCritical = record.IsCritical;
            StatusText = record.StatusText;
            DependsOnId = record.DependsOnId;
            DependencyResponse = record.DependencyResponse;

            // Example: with FormTemplateComponentCheckpointId 7, two rows with DependsOnId 7
            // become children, and each then collects rows depending on its own template id; a row
            // with a null DependsOnId never equals a long, so it is never anyone's child.
            var dependencies = allCheckpoints?.Where(cp => cp.DependsOnId == FormTemplateComponentCheckpointId);

            // With no list passed, Dependencies stays null rather than empty. The children are built
            // once, so values set on them (issues, image files) stay.
            Dependencies = dependencies?.Select(cp => new DomainCheckpoint(cp, allCheckpoints)).ToList();
        }

        public int Id { get; set; }

        public Guid? ExternalGuid { get; set; }

        public Guid? ParentExternalGuid { get; set; }

        public string Prompt { get; private set; }

        public string Value { get; set; }

        public int TypeId { get; private set; }

        /// <summary>
        /// Computed from TypeId on each read rather than stored.
        /// </summary>
        public ICheckpointType Type => CheckpointType.FromTypeId(TypeId);

        public bool? IsFailed { get; set; }

        public int SortOrder { get; private set; }

        public string LocalImageFile { get; set; }

        public string ServerImageUrl { get; private set; }

        public bool IsImageUploaded { get; private set; }

        public bool IsRequired { get; private set; }

        public long? DependsOnId { get; private set; }

        public long FormTemplateComponentCheckpointId { get; private set; }

        public bool ShouldAlertOnFailure { get; private set; }

        public bool IsCritical { get; private set; }

        public string StatusText { get; private set; }

        public string DependencyResponse { get; private set; }

        public IEnumerable<IInspectionCheckpoint> Dependencies { get; set; }

        /// <summary>
        /// Not set by the constructor, so it stays null until a caller assigns an issue.
        /// </summary>
        public IIssueWithActivity IssueWithActivity { get; set; }

        public bool IsDependencyResponseSelected() => InspectHelpers.IsDependencyResponseSelected(this);

    }
}
