/*
 * Issue raised against an asset, with status, source, mechanic sign-off and its activity feed.
 */
using System;
using System.Collections.Generic;

namespace DALSAFEN.Mobile.Modules.Inspect.Common.Models.Inspections
{
    public interface IIssueWithActivity
    {
        int Id { get; set; }
        string Name { get; set; }
        int StatusId { get; set; }
        string StatusText { get; set; }
        DateTimeOffset CreatedOn { get; set; }
        DateTimeOffset LastUpdatedOn { get; set; }
        DateTimeOffset LastActivityOn { get; set; }
        string OperatorText { get; set; }
        string AssetText { get; set; }
        string SourceName { get; set; }
        int SourceId { get; set; }
        int SourceSystemId { get; set; }
        /// <summary>
        /// Source details are optional; SourceDetailId is null when absent.
        /// </summary>
        long? SourceDetailId { get; set; }
        string SourceDetailText { get; set; }
        string MechanicText { get; set; }
        string BranchText { get; set; }
        string IconUrl { get; set; }
        string MechanicSignatureUrl { get; set; }
        /// <summary>
        /// Null until a mechanic has signed.
        /// </summary>
        DateTimeOffset? MechanicSignedOn { get; set; }
        string InspectionStage { get; set; }

        /// <summary>
        /// Ordered entries as IIssueActivity items.
        /// </summary>
        IEnumerable<IIssueActivity> Activity { get; set; }
    }
}
