/*
 * One asset operation period inside an assignment, with its start and end, statuses, location,
 * annotation, asset, odometer range and operator. The three enum properties are nullable, so a
 * value missing from the JSON leaves them null rather than at the enum's zero member.
 */
using Newtonsoft.Json;
using System;
using DALSAFEN.Mobile.Modules.HoursOfService.Common.Enums;

namespace DALSAFEN.Mobile.Modules.HoursOfService.Data.Api.Dtos
{
    class AssignmentEntryAssetOperationTimesDto
    {
        public int? Id { get; set; }
        /// <summary>
        /// Only this property is renamed, to the JSON name eventStartedOn; every other member uses
        /// its C# name.
        /// </summary>
        [JsonProperty("eventStartedOn")]
        public DateTimeOffset EventOccurredOn { get; set; }
        public DateTimeOffset EventEndedOn { get; set; }
        public AssetOperationTimeAssignmentStatus? AssignmentStatus { get; set; }
        public AssetOperationType? AssetOperationType { get; set; }
        public HosOperatorDutyStatus? OperatorDutyStatus { get; set; }

        public double Latitude { get; set; }
        public double Longitude { get; set; }
        public string EndingLocationDescription { get; set; }
        public string StartingLocationDescription { get; set; }
        public string StartingLocationDescriptionSource { get; set; }

        public string Annotation { get; set; }

        public AssetDto Asset { get; set; }
        public decimal? StartingOdometer { get; set; }
        public decimal? EndingOdometer { get; set; }
        public int OperatorId { get; set; }
    }
}
