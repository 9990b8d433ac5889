/*
 * Inspection component model filled from JSON by Newtonsoft.Json. The server's "id" field lands in
 * ServerComponentId, and checkpoints are read as DomainCheckpoint objects behind the interface
 * type. The constructor marked JsonConstructor receives the issue-with-activity object as a
 * concrete DomainIssueWithActivity.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using DALSAFEN.Mobile.Modules.Inspect.Common.Models.Inspections;
using DALSAFEN.Mobile.Modules.Inspect.Data.Api.Dtos;
using DALSAFEN.Shared.Mobile.Framework.Common.Converters;

namespace DALSAFEN.Mobile.Modules.Inspect.Data.Api.DomainModels
{
    internal class DomainComponent : IInspectionComponent
    {
        public int Id { get; set; }

        // The id from the server
        [JsonProperty("id")]
        public int ServerComponentId { get; set; }

        public Guid? ExternalGuid { get; set; }
        public string Name { get; set; }
        public int IconId { get; set; }
        public string IconUrl { get; set; }
        public bool IsFailed { get; set; }
        public int SortOrder { get; set; }
        public string MechanicSignatureUrl { get; set; }
        public int FormTemplateComponentId { get; set; }

        /// <summary>
        /// The converter lets a JSON array fill this interface-typed property by reading it as
        /// List&lt;DomainCheckpoint&gt;. OnlineGetUnverifiedInspectionQueryHandler casts every
        /// checkpoint to DomainCheckpoint and depends on this.
        /// </summary>
        [JsonConverter(typeof(ConcreteListConverter<IEnumerable<IInspectionCheckpointWithDependencies>, List<DomainCheckpoint>>))]
        public IEnumerable<IInspectionCheckpointWithDependencies> Checkpoints { get; set; }
        public IIssueWithActivity IssueWithActivity { get; set; }

        [JsonConstructor]
        public DomainComponent(DomainIssueWithActivity issueWithActivity)
        {
            IssueWithActivity = issueWithActivity;
        }
    }
}
