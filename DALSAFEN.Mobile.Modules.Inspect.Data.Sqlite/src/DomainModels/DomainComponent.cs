/*
 * Wraps a CompletedComponent row as an inspection component for the domain layer. The constructor
 * copies the row's columns and starts Checkpoints as an empty sequence that callers replace by
 * assigning the property, while IssueWithActivity stays null until set.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using DALSAFEN.Mobile.Modules.Inspect.Common.Models.Inspections;
using DALSAFEN.Mobile.Modules.Inspect.Data.Sqlite.TableModels;

namespace DALSAFEN.Mobile.Modules.Inspect.Data.Sqlite.DomainModels
{
    internal class DomainComponent : IInspectionComponent
    {
        public DomainComponent(CompletedComponent record)
        {
            Id = record.Id;
            // A null ServerComponentId becomes 0.
            ServerComponentId = record.ServerComponentId.GetValueOrDefault();
            ExternalGuid = record.ExternalGuid;
            Name = record.Name;
            IconId = record.IconId;
            IconUrl = record.IconUrl;
            SortOrder = record.SortOrder;
            FormTemplateComponentId = record.FormTemplateComponentId;
            MechanicSignatureUrl = record.MechanicSignatureUrl;
            // Starting empty rather than null lets code such as DomainInspection.Status enumerate
            // checkpoints before any are assigned.
            Checkpoints = Enumerable.Empty<IInspectionCheckpointWithDependencies>();
        }

        public int Id { get; set; }

        public int ServerComponentId { get; set; }

        public Guid? ExternalGuid { get; set; }

        public string Name { get; private set; }

        public int IconId { get; private set; }

        public string IconUrl { get; private set; }

        /// <summary>
        /// Nothing here assigns IsFailed and its setter is private, so it reads false.
        /// </summary>
        public bool IsFailed { get; private set; }

        public int SortOrder { get; private set; }

        public string MechanicSignatureUrl { get; private set; }

        public int FormTemplateComponentId { get; set; }

        public IEnumerable<IInspectionCheckpointWithDependencies> Checkpoints { get; set; }

        public IIssueWithActivity IssueWithActivity { get; set; }
    }
}
