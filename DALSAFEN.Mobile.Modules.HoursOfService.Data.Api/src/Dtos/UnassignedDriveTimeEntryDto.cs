/*
 * One unassigned asset operation period as returned by the paged query. It holds the timing, duty
 * status, operation type, assignment status, asset, coordinates, odometer range, start and end
 * locations, and affected log dates.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using DALSAFEN.Mobile.Modules.HoursOfService.Common.Enums;

namespace DALSAFEN.Mobile.Modules.HoursOfService.Data.Api.Dtos
{
    class UnassignedDriveTimeEntryDto
    {
        public int Id { get; set; }
        [JsonProperty("eventStartedOn")]
        public DateTimeOffset EventOccurredOn { get; set; }
        public DateTimeOffset EventEndedOn { get; set; }
        /// <summary>
        /// Unlike the assignment entry DTO, these enums are non-nullable, so a missing value
        /// becomes the enum's zero value.
        /// </summary>
        public HosOperatorDutyStatus OperatorDutyStatus { get; set; }
        /// <summary>
        /// Only the starting location is renamed, to LocationDescription; EndingLocationDescription
        /// keeps its JSON name.
        /// </summary>
        [JsonProperty("startingLocationDescription")]
        public string LocationDescription { get; set; }
        public string Annotation { get; set; }
        public AssetOperationType AssetOperationType { get; set; }
        public AssetOperationTimeAssignmentStatus AssignmentStatus { get; set; }

        public AssetDto Asset { get; set; }

        public double Latitude { get; set; }
        public double Longitude { get; set; }
        public decimal? StartingOdometer { get; set; }
        public decimal? EndingOdometer { get; set; }
        public string EndingLocationDescription { get; set; }

        public IEnumerable<DateTimeOffset?> AffectsLogDates { get; set; }

        
    }
}
