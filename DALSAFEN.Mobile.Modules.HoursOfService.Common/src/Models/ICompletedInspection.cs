/*
 * Read-only record of a finished inspection that links operator, inspection, template and asset or
 * trailer, with flags for trailer and post-trip.
 */
using System;

namespace DALSAFEN.Mobile.Modules.HoursOfService.Common.Models
{
    public interface ICompletedInspection
    {
        DateTimeOffset InspectionCompletedTimestamp { get; }
        int OperatorId { get; }
        int InspectionId { get; }
        Guid? HoursOfServiceAssetTripId { get; }
        Guid? CoreAsssetId { get; }
        string AssetName { get; }
        int InspectionTemplateId { get; }
        string TrailerNumber { get; }
        bool IsTrailer { get; }
        bool IsPostTrip { get; }
        string BranchName { get; }
    }
}
