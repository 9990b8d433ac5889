/*
 * Plain data holder for an issue together with its activity entries, filled entirely by property
 * assignment with no constructor logic. It can be attached to checkpoints and components through
 * their IssueWithActivity property, and Activity holds entries such as DomainIssueActivity.
 */
using System;
using System.Collections.Generic;

using DALSAFEN.Mobile.Modules.Inspect.Common.Models.Inspections;

namespace DALSAFEN.Mobile.Modules.Inspect.Data.Sqlite.DomainModels
{
    internal class DomainIssueWithActivity : IIssueWithActivity
    {
        public int Id { get; set; }

        public string Name { get; set; }

        public int StatusId { get; set; }

        public string StatusText { get; set; }

        public DateTimeOffset CreatedOn { get; set; }

        public DateTimeOffset LastUpdatedOn { get; set; }

        public DateTimeOffset LastActivityOn { get; set; }

        public string OperatorText { get; set; }

        public string AssetText { get; set; }

        public string SourceName { get; set; }

        public int SourceId { get; set; }

        public int SourceSystemId { get; set; }

        public long? SourceDetailId { get; set; }

        public string SourceDetailText { get; set; }

        public string MechanicText { get; set; }

        public string BranchText { get; set; }

        public string IconUrl { get; set; }

        public string MechanicSignatureUrl { get; set; }

        /// <summary>
        /// Unlike the other timestamps this one is nullable, so it can be absent.
        /// </summary>
        public DateTimeOffset? MechanicSignedOn { get; set; }

        public string InspectionStage { get; set; }

        public IEnumerable<IIssueActivity> Activity { get; set; }
    }
}
