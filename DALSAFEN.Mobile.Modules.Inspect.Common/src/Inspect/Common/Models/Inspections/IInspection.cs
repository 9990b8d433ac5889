/*
 * Full inspection record shared across the module. It holds local and server ids, asset and
 * template references, odometer and engine-hour readings with their timestamps, DVIR type and
 * trailer, upload error state, and the components that hold its checkpoints.
 */
using System;
using System.Collections.Generic;
using DALSAFEN.Mobile.Modules.Inspect.Common;
using DALSAFEN.Mobile.Modules.Inspect.Common.Enums;

namespace DALSAFEN.Mobile.Modules.Inspect.Common.Models.Inspections
{
    public interface IInspection
    {
        /// <summary>
        /// Id is the local id and ServerInspectionId the server's id; commands update the latter
        /// once known.
        /// </summary>
        int Id { get; set; }
        int ServerInspectionId { get; }
        Guid? MobileInspectionId { get; set; }
        string FormTemplateName { get; }
        string Status { get; }
        DateTimeOffset InspectedOn { get; }
        string InspectedBy { get; }
        int OperatorId { get; }
        int AssetId { get; }
        Guid? CoreAssetId { get; set; }
        Guid? HoursOfServiceAssetTripId { get; set; }
        string AssetText { get; }
        string AssetBranch { get; }
        double? Odometer { get; set; }
        /// <summary>
        /// Each reading has its own as-of time; both are nullable when no reading was taken.
        /// </summary>
        DateTimeOffset? OdometerReadingAsOf { get; set; }
        double? EngineHours { get; set; }
        DateTimeOffset? EngineHoursReadingAsOf { get; set; }
        int FormTemplateId { get; }
        /// <summary>
        /// Null when the inspection is not a DVIR inspection.
        /// </summary>
        DvirInspectionType? InspectionType { get; set; }
        string TrailerNumber { get; set; }
        string InspectionStage { get; set; }
        /// <summary>
        /// HasUploadError and UploadError are set and cleared together by the upload-error
        /// commands.
        /// </summary>
        bool HasUploadError { get; set; }
        string UploadError { get; set; }

        IEnumerable<IInspectionComponent> Components { get; }
   }
}
