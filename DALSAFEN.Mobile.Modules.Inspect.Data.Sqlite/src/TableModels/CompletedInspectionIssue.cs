using System;
using SQLite;

namespace DALSAFEN.Mobile.Modules.Inspect.Data.Sqlite.TableModels
{
    /// <summary>
    /// Represents an issue related to a Completed Inspection.
    /// </summary>
    internal class CompletedInspectionIssue
    {
        /// <summary>
        /// Gets or sets the id.
        /// </summary>
        /// <value>The id.</value>
        [PrimaryKey]
        public int Id { get; set; }

        /// <summary>
        /// Gets or sets the GUID that ties this to the CompletedInspection of which this is a part of.
        /// </summary>
        /// <value>The completed inspection GUID.</value>
        public Guid ParentGuid { get; set; }

        /// <summary>
        /// Gets or sets the name.
        /// </summary>
        /// <value>The name.</value>
        public string Name { get; set; }

        /// <summary>
        /// Gets or sets the status identifier.
        /// </summary>
        /// <value>The status identifier.</value>
        public int StatusId { get; set; }

        /// <summary>
        /// Gets or sets the status text.
        /// </summary>
        /// <value>The status text.</value>
        public string StatusText { get; set; }

        /// <summary>
        /// Gets or sets the created on.
        /// </summary>
        /// <value>The created on.</value>
        public DateTimeOffset CreatedOn { get; set; }

        /// <summary>
        /// Gets or sets the last updated on.
        /// </summary>
        /// <value>The last updated on.</value>
        public DateTimeOffset LastUpdatedOn { get; set; }

        /// <summary>
        /// Gets or sets the last activity on.
        /// </summary>
        /// <value>The last activity on.</value>
        public DateTimeOffset LastActivityOn { get; set; }

        /// <summary>
        /// Gets or sets the operator name.
        /// </summary>
        /// <value>The operator name.</value>
        public string OperatorText { get; set; }

        /// <summary>
        /// Gets or sets the asset name.
        /// </summary>
        /// <value>The asset name.</value>
        public string AssetText { get; set; }

        /// <summary>
        /// Gets or sets the name of the source.
        /// </summary>
        /// <value>The name of the source.</value>
        public string SourceName { get; set; }

        /// <summary>
        /// Gets or sets the source identifier.
        /// </summary>
        /// <value>The source identifier.</value>
        public int SourceId { get; set; }

        /// <summary>
        /// Gets or sets the source system identifier.
        /// </summary>
        /// <value>The source system identifier.</value>
        public int SourceSystemId { get; set; }

        /// <summary>
        /// Gets or sets the source detail id.
        /// </summary>
        /// <value>The source detail id.</value>
        public long? SourceDetailId { get; set; }

        /// <summary>
        /// Gets or sets the source detail text.
        /// </summary>
        /// <value>The SourceDetailText.</value>
        public string SourceDetailText { get; set; }

        /// <summary>
        /// Gets or sets the mechanic name.
        /// </summary>
        /// <value>The mechanic name.</value>
        public string MechanicText { get; set; }

        /// <summary>
        /// Gets or sets the branch name.
        /// </summary>
        /// <value>The branch name</value>
        public string BranchText { get; set; }

        /// <summary>
        /// Gets or sets the url to the icon for this issue.
        /// </summary>
        /// <value>The icon URL.</value>
        public string IconUrl { get; set; }

        /// <summary>
        /// Gets or sets the URL to the mechanic signature.
        /// </summary>
        /// <value>The mechanic signature URL.</value>
        public string MechanicSignatureUrl { get; set; }

        /// <summary>
        /// Gets or sets when the mechanic signed the issue.
        /// </summary>
        /// <value>The mechanic signed on date.</value>
        public DateTimeOffset? MechanicSignedOn { get; set; }

        /// <summary>
        /// Gets or sets the stage the issue was on when the inspection was submitted.
        /// </summary>
        /// <value>The inspection stage, valid stages are Pre, Post, Reinspection, Unknown</value>
        public string InspectionStage { get; set; }
    }
}
