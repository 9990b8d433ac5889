/*
 * Mutable record of a period in which an asset was used, with an optional trailer, a start time,
 * an end time that may be null, Bluetooth and sync flags, and a Guid MobileId.
 */
using System;
using Common = DALSAFEN.Mobile.Modules.HoursOfService.Common;

namespace DALSAFEN.Mobile.Modules.HoursOfService.Business.DomainModels
{
    internal class DomainVehicleHistoryEntry : Common.Models.IVehicleHistoryEntry
    {
        public int AssetId { get; set; }
        public int? TrailerId { get; set; }
        public string TrailerName { get; set; }
        public DateTimeOffset StartDateTime { get; set; }
        public DateTimeOffset? EndDateTime { get; set; }
        public bool IsBluetooth { get; set; }
        public bool IsSynced { get; set; }
        public Guid MobileId { get; set; }
    }
}
