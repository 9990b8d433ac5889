/*
 * Asset trip record exposed through IVehicleHistoryEntryWithOdometer. JsonProperty attributes map
 * the trailer and time fields to the API names trailerAssetId, trailerText, startingOn and
 * endingOn, and the other fields keep their C# names.
 */
using Newtonsoft.Json;
using System;
using DALSAFEN.Mobile.Modules.HoursOfService.Common.Models;

namespace DALSAFEN.Mobile.Modules.HoursOfService.Data.Api.Dtos
{
    class AssetTripDto : IVehicleHistoryEntryWithOdometer
    {
        public decimal? StartingOdometer { get;  set; }
        public decimal? EndingOdometer { get;  set; }
        public int AssetId { get;  set; }
        [JsonProperty("trailerAssetId")]
        public int? TrailerId { get;  set; }
        [JsonProperty("trailerText")]
        public string TrailerName { get;  set; }
        [JsonProperty("startingOn")]
        public DateTimeOffset StartDateTime { get;  set; }
        [JsonProperty("endingOn")]
        public DateTimeOffset? EndDateTime { get;  set; }
        public Guid MobileId { get;  set; }
        /// <summary>
        /// IsBluetooth and IsSynced are skipped by JSON serialization, so they hold only local
        /// state and stay false after deserialization.
        /// </summary>
        [JsonIgnore]
        public bool IsBluetooth { get; set; }
        [JsonIgnore]
        public bool IsSynced { get; set; }
    }
}
