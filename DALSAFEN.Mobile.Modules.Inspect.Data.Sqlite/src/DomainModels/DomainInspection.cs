/*
 * Domain view of one completed inspection built from its CompletedInspection row. The constructor
 * copies the stored columns, converts the stored InspectedOn to local time and starts with no
 * components; callers assign Components afterwards, and Status is derived from them on every read.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using DALSAFEN.Mobile.Modules.Inspect.Common.Enums;
using DALSAFEN.Mobile.Modules.Inspect.Common.Models.Inspections;
using DALSAFEN.Mobile.Modules.Inspect.Data.Sqlite.TableModels;

namespace DALSAFEN.Mobile.Modules.Inspect.Data.Sqlite.DomainModels
{
    internal class DomainInspection : IInspection
    {
        public DomainInspection(CompletedInspection record)
        {
            Id = record.Id;
            // A missing server id becomes 0.
            ServerInspectionId = record.ServerInspectionId.GetValueOrDefault();
            MobileInspectionId = record.MobileInspectionId;
            FormTemplateName = record.FormTemplateName;
            // The stored value is treated as UTC whatever its Kind, then converted to device local
            // time and implicitly to a DateTimeOffset carrying the local offset; example: 12:00
            // stored on a UTC+2 device gives 14:00 +02:00.
            InspectedOn = DateTime.SpecifyKind(record.InspectedOn, DateTimeKind.Utc).ToLocalTime();
            InspectedBy = record.InspectedBy;
            InspectionStage = record.InspectionStage;
            OperatorId = record.OperatorId;
            AssetId = record.AssetId;
            CoreAssetId = record.CoreAssetId;
            HoursOfServiceAssetTripId = record.HoursOfServiceAssetTripId;
            AssetText = record.AssetText;
            AssetBranch = record.AssetBranch;
            Odometer = record.Odometer;
            OdometerReadingAsOf = record.OdometerReadingAsOf;
            EngineHours = record.EngineHours;
            EngineHoursReadingAsOf = record.EngineHoursReadingAsOf;
            FormTemplateId = record.FormTemplateId;
            HasUploadError = record.HasUploadError;
            UploadError = record.UploadError;
            TrailerNumber = record.TrailerNumber;
            InspectionType = record.InspectionType;
            // Starting with an empty sequence lets Status be read before components are assigned,
            // in which case it reports Passed.
            Components = Enumerable.Empty<DomainComponent>();
        }

        public int Id { get; set; }

        public int ServerInspectionId { get; private set; }

        public Guid? MobileInspectionId { get; set; }

        public string FormTemplateName { get; private set; }

        /// <summary>
        /// A null IsFailed counts as not failed, and only each component's own Checkpoints are
        /// checked, not their Dependencies lists.
        /// </summary>
        public string Status =>
            // Passed if no checkpoints are failed
            Components.Any(comp => comp.Checkpoints.Any(chkpt => chkpt.IsFailed.GetValueOrDefault())) ? "Failed"
            : "Passed";

        public DateTimeOffset InspectedOn { get; private set; }

        public string InspectedBy { get; private set; }

        public int OperatorId { get; private set; }

        public int AssetId { get; private set; }

        public Guid? CoreAssetId { get; set; }

        public Guid? HoursOfServiceAssetTripId { get; set; }

        public string AssetText { get; private set; }

        public string AssetBranch { get; private set; }

        public double? Odometer { get; set; }

        public DateTimeOffset? OdometerReadingAsOf { get; set; }

        public double? EngineHours { get; set; }

        public DateTimeOffset? EngineHoursReadingAsOf { get; set; }

        public bool HasUploadError { get; set; }

        public string UploadError { get; set; }

        public int FormTemplateId { get; private set; }

        public string InspectionStage { get; set; }

        public IEnumerable<IInspectionComponent> Components { get; set; }

        public DvirInspectionType? InspectionType { get; set; }

        public string TrailerNumber { get; set; }
    }
}
