/*
 * One answered checkpoint of an inspection, with its value, pass or fail state, image files and
 * any linked issue.
 */
using System;

namespace DALSAFEN.Mobile.Modules.Inspect.Common.Models.Inspections
{
    public interface IInspectionCheckpoint
    {
        int Id { get; set; }
        Guid? ExternalGuid { get; set; }
        Guid? ParentExternalGuid { get; set; }
        string Prompt { get; }
        string Value { get; set; }
        int TypeId { get; }
        /// <summary>
        /// CheckpointType.FromTypeId maps a TypeId to such an object, falling back to Unknown for
        /// ids it does not know.
        /// </summary>
        ICheckpointType Type { get; }
        /// <summary>
        /// Null means no pass or fail answer yet.
        /// </summary>
        bool? IsFailed { get; set; }
        int SortOrder { get; }
        string LocalImageFile { get; set; }
        string ServerImageUrl { get; }
        /// <summary>
        /// LocalImageFile holds the image before upload; ServerImageUrl holds it after.
        /// </summary>
        bool IsImageUploaded { get; }
        bool IsRequired { get; }
        long FormTemplateComponentCheckpointId { get; }
        bool ShouldAlertOnFailure { get; }
        bool IsCritical { get; }
        string StatusText { get; }

        IIssueWithActivity IssueWithActivity { get; set; }
    }
}
