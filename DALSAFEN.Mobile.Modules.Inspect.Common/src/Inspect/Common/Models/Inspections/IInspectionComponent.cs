/*
 * One component of an inspection: identity, display data, failure state, its checkpoints and a
 * linked issue.
 */
using System;
using System.Collections.Generic;

namespace DALSAFEN.Mobile.Modules.Inspect.Common.Models.Inspections
{
    public interface IInspectionComponent
    {
        /// <summary>
        /// Id and ExternalGuid are local identifiers; ServerComponentId is the server's id.
        /// </summary>
        int Id { get; set; }
        int ServerComponentId { get; }
        Guid? ExternalGuid { get; set; }
        string Name { get; }
        int IconId { get; }
        string IconUrl { get; }
        bool IsFailed { get; }
        int SortOrder { get; }
        string MechanicSignatureUrl { get; }
        /// <summary>
        /// Refers back to the template component this component was built from.
        /// </summary>
        int FormTemplateComponentId { get; }
        /// <summary>
        /// Settable, so the checkpoint list can be replaced after loading.
        /// </summary>
        IEnumerable<IInspectionCheckpointWithDependencies> Checkpoints { get; set; }
        IIssueWithActivity IssueWithActivity { get; set; }
    }
}
